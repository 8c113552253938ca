/*
 * Exposes the financial-unit number that financial-unit security checks key on.
 */
namespace BririZa.Legacy.Security.Interfaces
{
    public interface IFinansEnhed
    {
        int FinSelskabNr { get; set; }
    }
}
