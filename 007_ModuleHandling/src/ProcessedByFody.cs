/// <summary>
/// Records, as constants, the Fody and Costura versions that processed this assembly.
/// </summary>
internal class ProcessedByFody
{
    internal const string FodyVersion = "3.3.5.0";
    internal const string Costura = "3.3.2.0";
}
