/*
 * Contract for financial-unit security. Reading rules takes a MellemregningsStruktur alongside the
 * items, and results are tested per unit number or rendered as SQL.
 */
using System.Collections.Generic;
using BririZa.Legacy.Security.Mellemregning;
using BririZa.Legacy.Security.Model;

namespace BririZa.Legacy.Security.Interfaces
{
    public interface ISecFinansEnhed
    {
        bool IsActive { get; set; }

        void ReadSecurity(List<SecurityItem> securityItems, MellemregningsStruktur mellemregningsStruktur);

        string GetAsSql(string alias = "");
        bool IsVisible(int finSelskabNr);
    }
}
