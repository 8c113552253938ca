/*
 * Company entry for property security: a company number, an AllEjendomme flag, its Ejendom list
 * and a CompareDirection, which defaults to Equals because that is the enum's zero value.
 */
using System.Collections.Generic;
using BririZa.Legacy.Security.Enum;
using BririZa.Legacy.Security.Interfaces;

namespace BririZa.Legacy.Security.Model
{
    public class Selskab : ISelskab
    {
        public int SelskabNr { get; set; }
        public bool AllEjendomme { get; set; }
        public Direction CompareDirection { get; set; }
        public List<Ejendom> Ejendomme { get; set; } = new List<Ejendom>();
    }
}
