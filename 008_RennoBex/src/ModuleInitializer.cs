/// <summary>
/// Hooks the embedded-assembly resolver into the current app domain when Run is called.
/// </summary>
static class ModuleInitializer
{
	public static void Run()
	{
		Costura.AssemblyLoader.Attach();
	}
}
