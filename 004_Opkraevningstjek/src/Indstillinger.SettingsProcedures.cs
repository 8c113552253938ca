/*
 * Produces and installs the database objects for a rent reconciliation. GetPrejdSql returns the
 * T-SQL for a stored procedure that totals tenant postings per company, property and charge type
 * for one month. GetValdafenBeforeSql returns the T-SQL for the scalar function that this
 * procedure calls for older balances. Neither method executes anything. CreateSettings and
 * CreateUserSettings run their CREATE TABLE scripts directly on _unikdb.DbConnection, opening it
 * themselves and closing it in a finally block. The procedure reads the first DsLejeafstemSetting
 * row and the DsLejeafstemGodkendelse approvals, so those tables and the function must exist
 * before the procedure is run.
 */
using KonvBririZaToolbox.Db;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BririZa.Legacy.Security;

namespace Opkraevningstjek
{
    public partial class Indstillinger
    {
        /// <summary>
        /// Returns the CREATE PROCEDURE script as one string, built line by line. The only dynamic
        /// parts are the texts from GetIndFlytDageBeregnSql and GetUdFlytDageBeregnSql, which are
        /// spliced in right after each prorated Bolig_LejerOrdinaerPrDato call. The query has three
        /// levels. The tmp level holds one row per lease, tenant and charge type. The mdl level
        /// adds the expected amount. The outer level rolls rows up to company, property and charge
        /// type.
        /// </summary>
        private String GetPrejdSql()
        {
            StringBuilder sb = new StringBuilder();


            sb.AppendLine("--Version012");
            // A NULL @selskabnr lets every company through. @olddata is only passed on to
            // ValdafenKonvPrg_LejerSaldoBeforeDato. A NULL or empty @admin disables the property
            // filter. @kunmaaned = 1 keeps only tenants on 12 terms a year.
            sb.AppendLine("CREATE PROCEDURE [dbo].[Spunikkonvprg_GetLejeAfstemningPrejendom] @lastdate  DATE, ");
            sb.AppendLine("     @nextdate  DATE, ");
            sb.AppendLine("     @selskabnr INT  = NULL, ");
            sb.AppendLine("     @olddata   INT  = 0,");
            sb.AppendLine("     @admin varchar(40) = null,");
            sb.AppendLine("    @kunmaaned INT = 0");
            sb.AppendLine("AS");
            sb.AppendLine("    BEGIN");
            // @LejerDate is the last day of @nextdate's month. For example, with @nextdate on the
            // 1st of a month, move-ins and postings are accepted from @lastdate through that
            // month's last day.
            sb.AppendLine("        DECLARE @LejerDate DATE= EOMONTH(@nextdate);");
            sb.AppendLine("        DECLARE @table TABLE(string VARCHAR(MAX));");
            sb.AppendLine("        DECLARE @NowDate datetime = dbo.fn_Dato();");

            // The charge types to reconcile come from splitting OpkrTyper of the first settings
            // row on ';'. Further down, OpkrType is joined only on membership in this list, so
            // types outside it never appear in the result.
            sb.AppendLine("        INSERT INTO @table");
            sb.AppendLine("               SELECT string");
            sb.AppendLine("               FROM dbo.StrListToTable");
            sb.AppendLine("               (");
            sb.AppendLine("               (");
            sb.AppendLine("                   SELECT TOP 1 OpkrTyper");
            sb.AppendLine("                   FROM DsLejeafstemSetting(NOLOCK)");
            sb.AppendLine("               ), ';'");
            sb.AppendLine("               );");


            // The outermost level sums the amounts of every lease and tenant in a property per
            // charge type. MAX picks one value for the approval and text fields, which hold ''
            // rather than NULL when nothing is approved.
            sb.AppendLine("        SELECT *");
            sb.AppendLine("        FROM");
            sb.AppendLine("        (");
            sb.AppendLine("            SELECT SelskabNr, ");
            sb.AppendLine("                   EjendomNr, ");
            sb.AppendLine("                   OpkrTypeNr, ");
            sb.AppendLine("                   OpkrTypeNavn, ");
            sb.AppendLine("                   SUM(KontoSum) KontoSum, ");
            sb.AppendLine("                   SUM(KontoSumFiktiv) KontoSumFiktiv, ");
            sb.AppendLine("                   SUM(Kontosumlast) Kontosumlast, ");
            sb.AppendLine("                   SUM(KontoDiff) KontoDiff, ");
            sb.AppendLine("                   MAX(GodkendtAf) GodkendtAf, ");
            sb.AppendLine("                   MAX(GodkendtDato) GodkendtDato, ");
            sb.AppendLine("                   MAX(GodkendtTekst) GodkendtTekst, ");
            sb.AppendLine("                   MAX(BoligposId) BoligposId, ");
            sb.AppendLine("                   MAX(opkrgruppe) opkrgruppe, ");
            sb.AppendLine("                   SUM(OlderDataSum) OlderDataSum");
            sb.AppendLine("            FROM");
            sb.AppendLine("            (");
            sb.AppendLine("");

            // The mdl level passes tmp's totals through and adds KontoSumFiktiv, the amount
            // expected for the month when nothing was actually booked.
            sb.AppendLine("                SELECT SelskabNr, ");
            sb.AppendLine("                       EjendomNr, ");
            sb.AppendLine("                       LejemaalNr, ");
            sb.AppendLine("                       LejerNr, ");
            sb.AppendLine("                       OpkrTypeNr, ");
            sb.AppendLine("                       OpkrTypeNavn, ");
            sb.AppendLine("                       KontoSum, ");
            // tmp.BoligPosid is the highest id in the whole BoligPos table, so it is the same on
            // every row. It becomes 0 only when that table is empty.
            sb.AppendLine("                       coalesce(BoligPosid,0) BoligPosid,");
            // A tenant that already has a non-zero KontoSum gets no expected amount. The nested
            // cases below only decide what a tenant without bookings should have been charged.
            sb.AppendLine("                       CASE");
            sb.AppendLine("                           WHEN KontoSum <> 0");
            sb.AppendLine("                           THEN 0");
            sb.AppendLine("                           ELSE CASE");
            // This branch covers a tenant with a move-out date on or before @nextdate. It also
            // covers a tenant with no move-out date at all, because the COALESCE falls back to
            // @nextdate.
            sb.AppendLine("                                    WHEN COALESCE(FraFlytFrigordatoNy, FraFlytFrigordato, @nextdate) <= @nextdate");
            sb.AppendLine("                                    THEN CASE");
            // If a later tenant (higher LejerNr) on the same lease has moved in by month-end and
            // has not moved out before @lastdate, this tenant gets 0. The lease's amount is then
            // expected only on that tenant's own row.
            sb.AppendLine("                                             WHEN(COALESCE(");
            sb.AppendLine("                (");
            sb.AppendLine("                    SELECT 1");
            sb.AppendLine("                    WHERE EXISTS");
            sb.AppendLine("                    (");
            sb.AppendLine("                        SELECT *");
            sb.AppendLine("                        FROM LEJER LC(NOLOCK)");
            sb.AppendLine("                        WHERE lc.SelskabNr = tmp.SelskabNr");
            sb.AppendLine("                              AND lc.EjendomNr = tmp.EjendomNr");
            sb.AppendLine("                              AND lc.LejemaalNr = tmp.LejemaalNr");
            sb.AppendLine("                              AND lc.LejerNr > tmp.LejerNr");
            sb.AppendLine("                              AND lc.IndflytDato <= @LejerDate");
            sb.AppendLine("                              AND COALESCE(lc.FraflytFrigorDatoNy, lc.Fraflytfrigordato, @lastdate) >= @lastdate");
            sb.AppendLine("                    )");
            sb.AppendLine("                ), 0)) = 1");
            sb.AppendLine("                                             THEN 0");
            sb.AppendLine("                                             ELSE CASE");
            // A move-out on or before the move-in date gives 0.
            sb.AppendLine("                                                      WHEN COALESCE(FraFlytFrigordatoNy, FraFlytFrigordato) <= tmp.IndflytDato");
            sb.AppendLine("                                                      THEN 0");
            sb.AppendLine("                                                      ELSE CASE");
            // Proration applies when the move-out falls from @nextdate up to, but not including,
            // the month's last day, or when the tenant moves in after @nextdate. Missing move-out
            // dates become '2099-12-31', so they never fall inside that range.
            sb.AppendLine("                                                               WHEN(COALESCE(FraFlytFrigordatoNy, FraFlytFrigordato, '2099-12-31') < @LejerDate");
            sb.AppendLine("                                                                    AND COALESCE(FraFlytFrigordatoNy, FraFlytFrigordato, '2099-12-31') >= @nextdate)");
            sb.AppendLine("                                                                   OR (IndflytDato > @nextdate)");
            sb.AppendLine("                                                      THEN ");
            // For a tenant moving in after @nextdate, for example on the 15th, the ordinary rent
            // is priced at the move-in date and the move-in fragment is applied inside the same
            // parentheses. Otherwise the rent is priced at @nextdate with the move-out fragment.
            // Both results are cast to Decimal(12,2).
            sb.AppendLine("\tCASE WHEN IndflytDato > @nextdate THEN");
            sb.AppendLine(" cast((dbo.Bolig_LejerOrdinaerPrDato(SelskabNr, EjendomNr, LejemaalNr, LejerNr, IndflytDato, coalesce(OpkrStdAntalTerminer, 12), OpkrTypeNr, NULL) " + GetIndFlytDageBeregnSql() + ") as Decimal(12, 2))");
            sb.AppendLine("\tELSE");
            sb.AppendLine(" cast((dbo.Bolig_LejerOrdinaerPrDato(SelskabNr, EjendomNr, LejemaalNr, LejerNr, @nextdate, coalesce(OpkrStdAntalTerminer, 12), OpkrTypeNr, NULL) " + GetUdFlytDageBeregnSql() + ") as Decimal(12, 2))");
            sb.AppendLine("\tEND");
            // All remaining tenants get the full ordinary amount at @nextdate. tmp has already
            // defaulted OpkrStdAntalTerminer to 12.
            sb.AppendLine("                                                               ELSE dbo.Bolig_LejerOrdinaerPrDato(SelskabNr, EjendomNr, LejemaalNr, LejerNr, @nextdate, OpkrStdAntalTerminer, OpkrTypeNr, NULL)");
            sb.AppendLine("                                                           END");
            sb.AppendLine("                                                  END");
            sb.AppendLine("");
            sb.AppendLine("                                         END");
            // This branch covers a move-out strictly after @nextdate. The rules are the same as
            // above, except that there is no check for a later tenant.
            sb.AppendLine("                                    ELSE CASE");
            sb.AppendLine("                                             WHEN COALESCE(FraFlytFrigordatoNy, FraFlytFrigordato) <= tmp.IndflytDato");
            sb.AppendLine("                                             THEN 0");
            sb.AppendLine("                                             ELSE CASE");
            sb.AppendLine("                                                      WHEN(COALESCE(FraFlytFrigordatoNy, FraFlytFrigordato, '2099-12-31') < @LejerDate");
            sb.AppendLine("                                                           AND COALESCE(FraFlytFrigordatoNy, FraFlytFrigordato, '2099-12-31') >= @nextdate)");
            sb.AppendLine("                                                          OR (IndflytDato > @nextdate)");
            sb.AppendLine("                                                      THEN ");
            sb.AppendLine("\tCASE WHEN IndflytDato > @nextdate THEN");
            sb.AppendLine(" cast((dbo.Bolig_LejerOrdinaerPrDato(SelskabNr, EjendomNr, LejemaalNr, LejerNr, IndflytDato, coalesce(OpkrStdAntalTerminer, 12), OpkrTypeNr, NULL) " + GetIndFlytDageBeregnSql() + ") as Decimal(12, 2))");
            sb.AppendLine("\tELSE");
            sb.AppendLine(" cast((dbo.Bolig_LejerOrdinaerPrDato(SelskabNr, EjendomNr, LejemaalNr, LejerNr, @nextdate, coalesce(OpkrStdAntalTerminer, 12), OpkrTypeNr, NULL) " + GetUdFlytDageBeregnSql() + ") as Decimal(12, 2))");
            sb.AppendLine("\tEND");
            sb.AppendLine("                                                      ELSE dbo.Bolig_LejerOrdinaerPrDato(SelskabNr, EjendomNr, LejemaalNr, LejerNr, @nextdate, OpkrStdAntalTerminer, OpkrTypeNr, NULL)");
            sb.AppendLine("                                                  END");
            sb.AppendLine("                                         END\t\t");
            sb.AppendLine("                                END");
            sb.AppendLine("                       END AS KontoSumFiktiv, ");
            sb.AppendLine("                       Kontosumlast, ");
            sb.AppendLine("                       KontoDiff, ");
            sb.AppendLine("                       GodkendtAf, ");
            sb.AppendLine("                       GodkendtDato, ");
            sb.AppendLine("                       GodkendtTekst, ");
            sb.AppendLine("                       opkrgruppe, ");
            sb.AppendLine("                       OlderDataSum");
            sb.AppendLine("                FROM");
            sb.AppendLine("                (");
            // Each row joins a lease, its tenant, a listed charge type and that tenant's postings
            // in the window. The SUMs therefore add posting amounts, and the MAXes collapse values
            // that repeat on every posting row of the group.
            sb.AppendLine("                    SELECT LM.SelskabNr, ");
            sb.AppendLine("                           LM.EjendomNr, ");
            sb.AppendLine("                           LM.LejemaalNr, ");
            sb.AppendLine("                           L.LejerNr, ");
            // The day convention is taken from the tenant first, then the lease, then the
            // property. It is not selected further out, so within mdl only the spliced fragments
            // can use it.
            sb.AppendLine(" coalesce(MAX(l.DageKonvention), MAX(lm.DageKonvention), MAX(e.DAGEKONVENTION)) as DageKonv,");
            sb.AppendLine("                           MAX(L.IndflytDato) IndflytDato, ");
            // This subquery is not correlated with the row, so it returns the table-wide highest
            // posting id.
            sb.AppendLine("                           (select MAX(BoligPosid) from boligpos (NOLOCK)) BoligPosid, ");
            sb.AppendLine("                           MAX(L.FraFlytFrigordatoNy) AS FraFlytFrigordatoNy, ");
            sb.AppendLine("                           MAX(L.FraFlytFrigordato) AS FraFlytFrigordato, ");
            sb.AppendLine("                           T.OpkrTypeNr, ");
            sb.AppendLine("                           MAX(COALESCE(T.OpkrTypeNavn, '')) AS OpkrTypeNavn, ");
            sb.AppendLine("                           MAX(COALESCE(L.OpkrStdAntalTerminer, 12)) AS OpkrStdAntalTerminer, ");
            // If the tenant moved in within @nextdate's month, only postings booked exactly on the
            // move-in date count. Otherwise only postings booked exactly on @nextdate count. For
            // example, a move-in on the 10th counts that tenant's postings dated the 10th.
            sb.AppendLine("                           SUM(CASE");
            sb.AppendLine("                                   WHEN((l.IndflytDato >= @nextdate)");
            sb.AppendLine("                                        AND (l.IndflytDato <= @LejerDate))");
            sb.AppendLine("                                   THEN CASE");
            // Postings registered after the current month's approval are left out. With no
            // approval, the cap is the largest INT, so every posting id passes.
            sb.AppendLine("                                            WHEN p.boligposid <= COALESCE(G.boligposid, 2147483647)");
            sb.AppendLine("                                                 --\tAND BogforingsDato >= @lastdate");
            sb.AppendLine("                                                 AND BogforingsDato = l.IndflytDato");
            sb.AppendLine("                                                 AND p.OpkrTypeNr = T.Opkrtypenr");
            sb.AppendLine("                                            THEN p.belob");
            sb.AppendLine("                                            ELSE 0");
            sb.AppendLine("                                        END");
            sb.AppendLine("                                   ELSE CASE");
            sb.AppendLine("                                            WHEN p.boligposid <= COALESCE(G.boligposid, 2147483647)");
            sb.AppendLine("                                                 --\tAND BogforingsDato >= @lastdate");
            sb.AppendLine("                                                 AND BogforingsDato = @nextdate");
            sb.AppendLine("                                                 AND p.OpkrTypeNr = T.Opkrtypenr");
            sb.AppendLine("                                            THEN p.belob");
            sb.AppendLine("                                            ELSE 0");
            sb.AppendLine("                                        END");
            sb.AppendLine("                               END) KontoSum,");
            // Kontosumlast holds postings from @lastdate up to, but not including, @nextdate whose
            // id is at or below G1's id, which belongs to the approval for @lastdate's month.
            sb.AppendLine("                           SUM(CASE");
            sb.AppendLine("                                   WHEN p.boligposid <= COALESCE(G1.boligposid, 2147483647)");
            sb.AppendLine("                                        AND P.BogforingsDato < @nextdate");
            sb.AppendLine("                                        AND p.OpkrTypeNr = T.Opkrtypenr");
            sb.AppendLine("                                   THEN p.belob");
            sb.AppendLine("                                   ELSE 0");
            sb.AppendLine("                               END) Kontosumlast,");
            sb.AppendLine("                           --   SUM(dbo.ValdafenKonvPrg_LejerSaldoLargeBetweenDato(LM.SelskabNr, LM.EjendomNr, lm.LejemaalNr, L.LejerNr, @lastdate, @nextdate, T.OpkrTypeNr, COALESCE(G.boligposid, 2147483647))) KontoDiff,");
            // KontoDiff holds the postings in the same window with ids above G1's, meaning
            // postings registered after the previous month was approved. With no G1 approval, the
            // cap is the largest INT and KontoDiff is 0.
            sb.AppendLine("                           SUM(CASE");
            sb.AppendLine("                                   WHEN p.boligposid > COALESCE(G1.boligposid, 2147483647)");
            sb.AppendLine("                                        AND (BogforingsDato < @nextdate)");
            sb.AppendLine("                                        AND p.OpkrTypeNr = T.Opkrtypenr");
            sb.AppendLine("                                   THEN p.belob");
            sb.AppendLine("                                   ELSE 0");
            sb.AppendLine("                               END) KontoDiff, ");
            // OlderDataSum comes from ValdafenKonvPrg_LejerSaldoBeforeDato. When @olddata = 0, that
            // function returns 0 without reading postings.
            sb.AppendLine(" MAX(dbo.ValdafenKonvPrg_LejerSaldoBeforeDato(LM.SelskabNr, LM.EjendomNr, lm.LejemaalNr, L.LejerNr, @lastdate, T.OpkrTypeNr, COALESCE(G.boligposid, 2147483647), @olddata)) as OlderDataSum , ");
            // The approval fields are coalesced to '', and the approval date is cast to text, so
            // these columns never come out NULL.
            sb.AppendLine("                           MAX(COALESCE(g.GodkendtAf, '')) AS GodkendtAf, ");
            sb.AppendLine("                           MAX(COALESCE(CAST(g.GodkendtDato AS VARCHAR(100)), '')) AS GodkendtDato, ");
            sb.AppendLine("                           MAX(COALESCE(G.GodkendtTekst, '')) AS GodkendtTekst, ");
            // Looks up the code text for the type's OpkrGruppe. It gives '' when no kode row
            // matches.
            sb.AppendLine("                           COALESCE(");
            sb.AppendLine("                    (");
            sb.AppendLine("                        SELECT Kodetekst");
            sb.AppendLine("                        FROM kode K(NOLOCK)");
            sb.AppendLine("                        WHERE kodeid = MAX(T.OpkrGruppe)");
            sb.AppendLine("                    ), '') AS opkrgruppe");
            sb.AppendLine("                    FROM lejemaal lm(NOLOCK)");
            sb.AppendLine("                         JOIN Lejer l(NOLOCK) ON(lm.SelskabNr = l.SelskabNr");
            sb.AppendLine("                                                 AND lm.EjendomNr = l.EjendomNr");
            sb.AppendLine("                                                 AND lm.LejemaalNr = l.LejemaalNr)");
            sb.AppendLine("                         JOIN Ejendom E(NOLOCK) ON(E.SelskabNr = lm.SelskabNr");
            sb.AppendLine("                                                   AND E.ejendomNr = lm.EjendomNr)");
            // The join condition only tests list membership, so every listed charge type is paired
            // with every tenant row. The EXISTS test in WHERE then drops the pairs with no
            // activity.
            sb.AppendLine("                         LEFT JOIN OpkrType T(NOLOCK) ON(t.opkrtypenr IN(SELECT string");
            sb.AppendLine("                                                                         FROM @table))");
            // Postings are matched to the tenant through TABELNAVN 'LEJER' and LejerId, and are
            // limited to bookings from @lastdate through @LejerDate.
            sb.AppendLine("                         LEFT JOIN BoligPos P(NOLOCK) ON ( P.TABELNAVN = 'LEJER'");
            sb.AppendLine("                                             and P.recordid = l.LejerId");
            sb.AppendLine("                                                         AND P.OpkrTypeNr = T.OpkrTypeNr");
            sb.AppendLine("                                                         AND P.BogforingsDato <= @LejerDate");
            sb.AppendLine("                                                         AND P.BogforingsDato >= @lastdate)");
            // G1 is the approval for @lastdate's month and G is the approval for @nextdate's
            // month, both matched on the posting's company and property. A tenant without postings
            // therefore gets no approval row.
            sb.AppendLine("                         LEFT JOIN DsLejeafstemGodkendelse G1(NOLOCK) ON(G1.SelskabNr = P.SelskabNr");
            sb.AppendLine("                                                                       AND G1.ejendomNr = P.EjendomNr");
            sb.AppendLine("                                                                       AND G1.Aar = DATEPART(yyyy, @lastdate)");
            sb.AppendLine("                                                                       AND g1.Maaned = DATEPART(Month, @lastdate))");
            sb.AppendLine("                         LEFT JOIN DsLejeafstemGodkendelse G(NOLOCK) ON(G.SelskabNr = P.SelskabNr");
            sb.AppendLine("                                                                      AND G.ejendomNr = P.EjendomNr");
            sb.AppendLine("                                                                      AND G.Aar = DATEPART(yyyy, @nextdate)");
            sb.AppendLine("                                                                      AND g.Maaned = DATEPART(Month, @nextdate))");
            // The lease must overlap @lastdate..@nextdate, the tenant must have moved in by
            // month-end, and the tenant must not have moved out before @lastdate. Missing dates
            // count as inside the period.
            sb.AppendLine("                    WHERE 1 = 1");
            sb.AppendLine("                          AND COALESCE(lm.LejemaalSlut, @lastdate) >= @lastdate");
            sb.AppendLine("                          AND COALESCE(lm.LejemaalStart, @nextdate) <= @nextdate");
            sb.AppendLine("                          AND l.IndflytDato <= @LejerDate");
            sb.AppendLine("                          AND COALESCE(l.FraflytFrigorDatoNy, l.Fraflytfrigordato, @lastdate) >= @lastdate");
            // A NULL @selskabnr turns this into a comparison of the column with itself.
            sb.AppendLine("                          AND l.selskabnr = COALESCE(@selskabnr, l.selskabnr)");
            // When @kunmaaned is 1, only tenants with 12 terms (NULL counts as 12) pass. Any other
            // value compares the term count with itself.
            sb.AppendLine("     AND COALESCE(L.OpkrStdAntalTerminer, 12) = case @kunmaaned when 1 then 12 else COALESCE(L.OpkrStdAntalTerminer, 12) end");
            // With @admin set, the property must be linked through AdrFunk to the address of the
            // user with initials @admin. The link must use the function named in the settings row,
            // and both AdrFunk rows must be valid at the database's current date from dbo.fn_Dato.
            sb.AppendLine("     and ((coalesce(@admin,'') = '') or ");
            sb.AppendLine("\t  (E.Ejendomid in  (");
            sb.AppendLine("\tselect Recordid from AdrFunk af (NOLOCK)");
            sb.AppendLine("\twhere Tabelnavn = 'EJENDOM'");
            sb.AppendLine("\tand coalesce(af.Fradato, @NowDate) <= @NowDate");
            sb.AppendLine("\tand  coalesce(af.Tildato, @NowDate) >= @NowDate");
            sb.AppendLine("\tand Funktion  = (select top 1 adminadrFunk from DsLejeafstemSetting (NOLOCK)) ");
            sb.AppendLine("\tand Adresseident in (");
            sb.AppendLine("  \tselect Adresseident from AdrFunk af1 (NOLOCK) where Tabelnavn = 'BRUGER' ");
            sb.AppendLine("     and coalesce(af1.Fradato, @NowDate) <= @NowDate");
            sb.AppendLine("\t and  coalesce(af1.Tildato, @NowDate) >= @NowDate");
            sb.AppendLine("  and af1.RecordID = (select top 1 brugerid from Bruger (NOLOCK) where BrugerInit = @admin)))))");
            // Only properties under administration at that current date are included.
            sb.AppendLine("                          AND COALESCE(E.AdmstartDato, @NowDate) <= @NowDate");
            sb.AppendLine("                          AND COALESCE(E.AdmstopDato, @NowDate) >= @NowDate");
            // A tenant and type pair is kept only if it has a posting in the window or the lease
            // has an Opkrlin line for that type with BogforingsNiveau 14.
            sb.AppendLine("              and(exists(select * from BoligPos BP (NOLOCK) where BP.OpkrTypeNr = T.OpkrTypeNr and BP.TabelNavn = 'LEJER' and BP.RecordId = l.lejerid  AND BP.BogforingsDato <= @LejerDate AND BP.BogforingsDato >= @lastdate)");
            sb.AppendLine("              or exists(select * from Opkrlin OL (NOLOCK) where OL.OpkrTypeNr = T.OpkrTypeNr and OL.BogforingsNiveau = 14 and OL.SelskabNr = l.Selskabnr and OL.EjendomNr = l.EjendomNr and OL.LejemaalNr = l.LejemaalNr))");
            sb.AppendLine("                    GROUP BY LM.SelskabNr, ");
            sb.AppendLine("                             LM.EjendomNr, ");
            sb.AppendLine("                             LM.LejemaalNr, ");
            sb.AppendLine("                             L.LejerNr, ");
            sb.AppendLine("                             T.OpkrTypeNr, ");
            sb.AppendLine("                             T.OpkrTypeNavn");
            sb.AppendLine("                ) tmp");
            sb.AppendLine("            ) mdl");
            sb.AppendLine("            GROUP BY SelskabNr, ");
            sb.AppendLine("                     EjendomNr, ");
            sb.AppendLine("                     OpkrTypeNr, ");
            sb.AppendLine("                     OpkrTypeNavn");
            sb.AppendLine("        ) AllData");
            // Company, property and type rows where all five totals are zero are dropped.
            sb.AppendLine("        WHERE KontoSum <> 0");
            sb.AppendLine("              OR KontoSumFiktiv <> 0");
            sb.AppendLine("              OR Kontosumlast <> 0");
            sb.AppendLine("              OR KontoDiff <> 0");
            sb.AppendLine("              OR OlderDataSum <> 0;");
            sb.AppendLine("    END;");


            return sb.ToString();
        }
        /// <summary>
        /// Creates the settings, approval, comment and window-layout tables, seeds one settings row
        /// and runs sp_opretindex. The scripts run in sequence without a transaction, so a failure
        /// leaves the earlier objects in place, and the exception still reaches the caller after
        /// the connection is closed. A second run fails at the first CREATE TABLE because the table
        /// already exists.
        /// </summary>
        private void CreateSettings()
        {
            StringBuilder sbCreateTable = new StringBuilder();
            sbCreateTable.AppendLine("CREATE TABLE [dbo].[DsLejeafstemSetting](");
            sbCreateTable.AppendLine("\t[DsLejeafstemSettingId] [int] IDENTITY(1,1) NOT NULL,");
            sbCreateTable.AppendLine("\t[OpkrTyper] [nvarchar](max) NULL,");
            sbCreateTable.AppendLine("\t[Konti] [nvarchar](max) NULL,");
            sbCreateTable.AppendLine("\t[UiSetting] [nvarchar](max) NULL,");
            sbCreateTable.AppendLine(") ");

            StringBuilder sbInsertInto = new StringBuilder();
            sbInsertInto.AppendLine();
            // Seeds the single settings row that the procedure reads with TOP 1. Both of its list
            // columns start as NULL.
            sbInsertInto.AppendLine("insert into DsLejeafstemSetting");
            sbInsertInto.AppendLine("(OpkrTyper, Konti)");
            sbInsertInto.AppendLine("values(null,null) ");


            StringBuilder sbCreateTable2 = new StringBuilder();
            sbCreateTable2.AppendLine("CREATE TABLE [dbo].[DsLejeafstemGodkendelse](");
            sbCreateTable2.AppendLine("\t[DsLejeafstemGodkendelseId] [int] IDENTITY(1,1) NOT NULL,");
            sbCreateTable2.AppendLine("\t[SelskabNr] [int] NOT NULL,");
            sbCreateTable2.AppendLine("\t[EjendomNr] [int] NOT NULL,");
            sbCreateTable2.AppendLine("\t[Aar] [int] NOT NULL,");
            sbCreateTable2.AppendLine("\t[Maaned] [int] NOT NULL,");
            // GodkendtAf uses the user-defined type [dbo].[Initialer], which must exist in the
            // database before this script runs.
            sbCreateTable2.AppendLine("\t[GodkendtAf] [dbo].[Initialer] NULL,");
            sbCreateTable2.AppendLine("\t[GodkendtDato] [date] NULL,");
            sbCreateTable2.AppendLine("\t[GodkendtTekst] [nvarchar](max) NULL,");
            sbCreateTable2.AppendLine("\t[BoligposId] [int] NULL");
            sbCreateTable2.AppendLine(")");

            StringBuilder sbCreateTable3 = new StringBuilder();
            sbCreateTable3.AppendLine("CREATE TABLE [dbo].[DsLejeafstemKommentar](");
            sbCreateTable3.AppendLine("\t[DsLejeafstemGodkendelseId] [int] IDENTITY(1,1) NOT NULL,");
            sbCreateTable3.AppendLine("\t[SelskabNr] [int] NULL,");
            sbCreateTable3.AppendLine("\t[EjendomNr] [int] NULL,");
            sbCreateTable3.AppendLine("\t[LejemaalNr] [int] NULL,");
            sbCreateTable3.AppendLine("\t[OpkrTypeNr] [nvarchar](40) NULL,");
            sbCreateTable3.AppendLine("\t[LejerNr] [int] NULL,");
            sbCreateTable3.AppendLine("\t[Aar] [int] NOT NULL,");
            sbCreateTable3.AppendLine("\t[Maaned] [int] NOT NULL,");
            sbCreateTable3.AppendLine("\t[KommentarAf] [dbo].[Initialer] NULL,");
            sbCreateTable3.AppendLine("\t[KommentarDato] [date] NULL,");
            sbCreateTable3.AppendLine("\t[KommentarTekst] [nvarchar](max) NULL");
            sbCreateTable3.AppendLine(")");


            StringBuilder sbCreateTable4 = new StringBuilder();
            sbCreateTable4.AppendLine("CREATE TABLE [dbo].[DsVinduesOpsaetning](");
            sbCreateTable4.AppendLine("\t[DsVinduesOpsaetningId] [int] IDENTITY(1,1) NOT NULL,");
            sbCreateTable4.AppendLine("\t[Program] [nvarchar](max) NULL,");
            sbCreateTable4.AppendLine("\t[Navn] [nvarchar](max) NULL,");
            sbCreateTable4.AppendLine("\t[FormNavn] [nvarchar](max) NULL,");
            sbCreateTable4.AppendLine("\t[GridNavn]  [nvarchar](max) NULL,");
            sbCreateTable4.AppendLine("\t[Bruger] [nvarchar](max) NULL,");
            sbCreateTable4.AppendLine("\t[Settings] varbinary(MAX) ");
            sbCreateTable4.AppendLine(")");

            StringBuilder sbCreateTable5 = new StringBuilder();
            // Calls sp_opretindex with the approval table, an index name, 'unique' and the
            // company, property, year and month columns. It must run after that table has been
            // created.
            sbCreateTable5.AppendLine(" sp_opretindex 'DsLejeafstemGodkendelse', 'DsLejeafstemGodkendelseNogle', 'unique', null,'SelskabNr', 'EjendomNr', 'Aar', 'Maaned'");


            // SqlConnection.Open throws if the connection is already open, so callers must hand
            // over a closed connection.
            _unikdb.DbConnection.Open();
            try
            {
                SqlCommand cmd = new SqlCommand(sbCreateTable.ToString(), _unikdb.DbConnection);
                cmd.ExecuteNonQuery();


                cmd = new SqlCommand(sbInsertInto.ToString(), _unikdb.DbConnection);
                cmd.ExecuteNonQuery();


                cmd = new SqlCommand(sbCreateTable2.ToString(), _unikdb.DbConnection);
                cmd.ExecuteNonQuery();

                // This runs immediately after the approval table is created, because the command
                // names that table.
                cmd = new SqlCommand(sbCreateTable5.ToString(), _unikdb.DbConnection);
                cmd.ExecuteNonQuery();

                cmd = new SqlCommand(sbCreateTable3.ToString(), _unikdb.DbConnection);
                cmd.ExecuteNonQuery();

                cmd = new SqlCommand(sbCreateTable4.ToString(), _unikdb.DbConnection);
                cmd.ExecuteNonQuery();
            }
            finally
            {
                // The connection is closed whether or not a command threw.
                _unikdb.DbConnection.Close();
            }

        }
        /// <summary>
        /// Creates the DsBrugerOpsaetning table on the same connection, with the same open and
        /// finally-close handling as CreateSettings. It fails if the table already exists.
        /// </summary>
        private void CreateUserSettings()
        {

            StringBuilder sbCreateTable2 = new StringBuilder();
            sbCreateTable2.AppendLine("CREATE TABLE [dbo].[DsBrugerOpsaetning](");
            sbCreateTable2.AppendLine("\t[DsBrugerOpsaetningId] [int] IDENTITY(1,1) NOT NULL,");
            sbCreateTable2.AppendLine("\t[BrugerInit] [nvarchar](10) NULL,");
            sbCreateTable2.AppendLine("\t[BrugerNavn] [nvarchar](40) NULL,");
            sbCreateTable2.AppendLine("\t[Admin] [int] NOT NULL");
            sbCreateTable2.AppendLine(")");



            _unikdb.DbConnection.Open();
            try
            {
                SqlCommand cmd = new SqlCommand(sbCreateTable2.ToString(), _unikdb.DbConnection);
                cmd.ExecuteNonQuery();
            }
            finally
            {
                _unikdb.DbConnection.Close();
            }

        }
        private String GetValdafenBeforeSql()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("--Version003");
            sb.AppendLine("CREATE FUNCTION dbo.ValdafenKonvPrg_LejerSaldoBeforeDato (");
            sb.AppendLine("  @SelskabNr INT,");
            sb.AppendLine("  @EjendomNr INT,");
            sb.AppendLine("  @LejemaalNr INT,");
            sb.AppendLine("  @LejerNr INT,");
            sb.AppendLine("  @Dato DateTime,");
            sb.AppendLine("  @OpkrType VARCHAR(40),");
            sb.AppendLine("  @boligposid INT = null,");
            sb.AppendLine("  @Olddata int = 0)");
            sb.AppendLine("  RETURNS Decimal(18,2)");
            sb.AppendLine("AS BEGIN");
            sb.AppendLine("  DECLARE @Res DECIMAL(18,2)");
            // Any @Olddata other than 0 runs the sum.
            sb.AppendLine("IF(@Olddata = 0)");
            sb.AppendLine("SET @Res = 0");
            sb.AppendLine("else");
            sb.AppendLine("  SET @Res = (SELECT SUM(B.Belob)");
            sb.AppendLine("              FROM   BoligPos B (NOLOCK)");
            // This matches BoligPos on its own company, property, lease and tenant columns rather
            // than on RecordId. It counts only rows with Enhed 1 that are not annulled.
            sb.AppendLine("              WHERE  B.Enhed           = 1");
            sb.AppendLine("                AND  B.SelskabNr       = @SelskabNr");
            sb.AppendLine("                AND  B.EjendomNr       = @EjendomNr");
            sb.AppendLine("                AND  B.LejemaalNr      = @LejemaalNr ");
            sb.AppendLine("                AND  B.LejerNr         = @LejerNr");
            sb.AppendLine("                AND  B.BogforingsDato < @Dato");
            sb.AppendLine("                AND  B.AnnulleretJN    = 'N'                ");
            sb.AppendLine("                AND  B.OpkrTypeNr =  @OpkrType");
            // Only postings with an id above @boligposid count. For example, with 5000 passed in,
            // postings 4990 and 5010 before @Dato contribute only 5010. A NULL id becomes the
            // largest INT, so nothing matches.
            sb.AppendLine("\t\t\t\tAND  B.BoligPosID > COALESCE(@boligposid, 2147483647))");
            // An empty SUM is NULL, so COALESCE turns it into 0 before rounding to two decimals.
            sb.AppendLine("  RETURN ROUND(COALESCE(@Res, 0), 2) ");
            sb.AppendLine("END");

            return sb.ToString();
        }
    }
}
