/*
 * ReadSecurity ignores its input, GetAsSql returns an empty string and IsVisible returns false for
 * every input; IsActive starts false.
 */
using System.Collections.Generic;
using BririZa.Legacy.Security.Interfaces;
using BririZa.Legacy.Security.Model;

namespace BririZa.Legacy.Security.SecurityModules;

public class SecKonto : ISecKonto
{
    public bool IsActive { get; set; }

    public void ReadSecurity(List<SecurityItem> securityItems)
    {
    }

    public string GetAsSql(string alias = "")
    {
        return string.Empty;
    }

    public bool IsVisible(int finSelskabNr, string art)
    {
        return false;
    }
}
