/*
 * Groups the property, financial-unit and two account security handlers with the SQL source that
 * their settings and rules are read through.
 */
namespace BririZa.Legacy.Security.Interfaces
{
    public interface ISecurityModule
    {
        ISecEjendom EjendomSecurity { get; set; }
        ISecFinansEnhed FinansEnhedSecurity { get; set; }
        ISecKonto KontoSecurity { get; set; }
        ISecKonto StdKontoSecurity { get; set; }
        ISecuritySql SecuritySql { get; set; }
    }
}
