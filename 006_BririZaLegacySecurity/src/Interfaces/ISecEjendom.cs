/*
 * Contract for property security: rules are read from security items, then a company and property
 * pair is tested, or SQL filters for properties or companies are produced with an optional alias.
 */
using System.Collections.Generic;
using BririZa.Legacy.Security.Model;

namespace BririZa.Legacy.Security.Interfaces
{
    public interface ISecEjendom
    {
        bool IsActive { get; set; }

        void ReadSecurity(List<SecurityItem> securityString);
        string GetEjendomSql(string alias = "");
        string GetSelskabSql(string alias = "");
        bool IsVisible(int selskabNr, int ejendomNr);
    }
}
