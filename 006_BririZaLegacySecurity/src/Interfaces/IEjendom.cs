/*
 * A property identified by company number and property number, the pair the property security
 * check tests.
 */
namespace BririZa.Legacy.Security.Interfaces
{
    public interface IEjendom
    {
        int SelskabNr { get; set; }
        int EjendomNr { get; set; }
    }
}
