/*
 * Contract for account security: after its rules are read, it tests a financial-unit number
 * together with an art value, or produces an SQL filter.
 */
using System.Collections.Generic;
using BririZa.Legacy.Security.Model;

namespace BririZa.Legacy.Security.Interfaces
{
    public interface ISecKonto
    {
        bool IsActive { get; set; }
        void ReadSecurity(List<SecurityItem> securityItems);

        string GetAsSql(string alias = "");
        bool IsVisible(int finSelskabNr, string art);
    }
}
