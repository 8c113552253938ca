/*
 * Groups the Ejendom, FinansEnhed and two account filters plus a SQL helper behind one object,
 * each filter created with its defaults. ActivateModule turns one filter on or off by a setting
 * name.
 */
using System.Text;
using BririZa.Legacy.Security.Interfaces;
using BririZa.Legacy.Security.Model;
using BririZa.Legacy.Security.SecurityModules;

namespace BririZa.Legacy.Security;

public class SecurityModule : ISecurityModule
{
    public SecurityModule()
    {
        // Registers the code-page encoding provider for the whole process so Encoding.GetEncoding
        // can return legacy code pages on .NET Core and later.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    public void ActivateModule(SecurityActivation securityActivation)
    {
        // Names match case-insensitively through ToLower; unknown names are ignored and a null
        // Name throws.
        switch (securityActivation.Name.ToLower())
        {
            case "secejendomactive":
                EjendomSecurity.IsActive = securityActivation.IsEnabled;
                break;
            case "secenhedskontoactive":
                KontoSecurity.IsActive = securityActivation.IsEnabled;
                break;
            case "secfinansenhedactive":
                FinansEnhedSecurity.IsActive = securityActivation.IsEnabled;
                break;
            case "secstandardkontoactive":
                StdKontoSecurity.IsActive = securityActivation.IsEnabled;
                break;
        }
    }

    public ISecEjendom EjendomSecurity { get; set; } = new SecEjendom();

    public ISecFinansEnhed FinansEnhedSecurity { get; set; } = new SecFinansEnhed();

    public ISecKonto KontoSecurity { get; set; } = new SecKonto();

    public ISecKonto StdKontoSecurity { get; set; } = new SecKonto();

    public ISecuritySql SecuritySql { get; set; } = new SecuritySql();
}
