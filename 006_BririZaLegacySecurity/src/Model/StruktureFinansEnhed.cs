/*
 * Concrete financial-unit row for the inter-company structure, adding the IStruktureFinansEnhed
 * fields to FinansEnhed. MellemregningsStruktur.Parse reads FinSumSelskabNJ and
 * MellemregningFinSelskabNr to place the row, and it sets IsMapped only on sum units.
 */
using BririZa.Legacy.Security.Interfaces;

namespace BririZa.Legacy.Security.Model
{
    public class StruktureFinansEnhed : FinansEnhed, IStruktureFinansEnhed
    {
        public int FinSelskabId { get; set; }
        public int? FinKtoPlanStdId { get; set; }
        public string FinSelskabNavn { get; set; }
        public string MellemregningArtFra { get; set; }
        public int? MellemregningFinSelskabNr { get; set; }
        public string MellemregningArtTil { get; set; }
        public bool FinSumSelskabNJ { get; set; }
        public bool IsMapped { get; set; }
    }
}
