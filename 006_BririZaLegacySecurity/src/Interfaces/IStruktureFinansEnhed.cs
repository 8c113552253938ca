/*
 * Financial-unit row used to build the inter-company structure; its fields match the columns of
 * MellemregningsStruktur.GetSql, with MellemregningFinSelskabNr naming the parent unit and
 * FinSumSelskabNJ marking sum units.
 */
namespace BririZa.Legacy.Security.Interfaces
{
    public interface IStruktureFinansEnhed : IFinansEnhed
    {
        int FinSelskabId { get; set; }
        int? FinKtoPlanStdId { get; set; }
        string FinSelskabNavn { get; set; }
        string MellemregningArtFra { get; set; }
        int? MellemregningFinSelskabNr { get; set; }
        string MellemregningArtTil { get; set; }
        bool FinSumSelskabNJ { get; set; }
        bool IsMapped { get; set; }
    }
}
