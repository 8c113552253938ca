/*
 * A company number, an AllEjendomme flag and the company's list of Ejendom entries.
 */
using System.Collections.Generic;
using BririZa.Legacy.Security.Model;

namespace BririZa.Legacy.Security.Interfaces
{
    public interface ISelskab
    {
        int SelskabNr { get; set; }
        bool AllEjendomme { get; set; }
        List<Ejendom> Ejendomme { get; set; }
    }
}
