/*
 * Builds, as one text, the T-SQL script that creates a SQL Server scalar function. That function
 * returns the sum of one-off charge line amounts in force on a given date for a single tenant. The
 * C# side only appends fixed lines to a StringBuilder and returns the result, and no value is
 * spliced in, so every call yields the same text. All filtering happens inside the SQL. Charge
 * lines are matched to the tenant by company, property, tenancy and tenant number, then narrowed
 * by an optional charge type list and group, by precedence of tenant-attached lines and by latest
 * start date.
 */
using System;
using System.Text;

namespace Opkraevningstjek
{
    public partial class Indstillinger
    {
        /// <summary>
        /// Each AppendLine adds Environment.NewLine, so the returned text holds one SQL line per
        /// call.
        /// </summary>
        private string GetEngangLejerOrdinaerPrDato()
        {
            StringBuilder script = new StringBuilder();

            // The version marker is a SQL comment line placed ahead of CREATE, so it is part of
            // the returned text but ignored by the server when executed.
            script.AppendLine("--Version002");
            script.AppendLine("Create FUNCTION [dbo].[DsBolig_KunLejerOrdinaerEngangPrDato](");
            script.AppendLine("  @SelskabNr INT,");
            script.AppendLine("  @EjendomNr INT,");
            script.AppendLine("  @LejemaalNr INT,");
            script.AppendLine("  @LejerNr INT,");
            script.AppendLine("  @Dato DateTime,");
            script.AppendLine("  @FraDato DateTime,");
            script.AppendLine("  @TermPrAar INT,");
            script.AppendLine("  @OpkrTyper VARCHAR(4000),");
            script.AppendLine("  @OpkrTypeGruppe INT,");
            script.AppendLine("  @RealiseretJN varchar(5))");

            script.AppendLine("  RETURNS Decimal(18,2)");
            script.AppendLine("AS BEGIN");
            script.AppendLine("  DECLARE @Res DECIMAL(18,2)");
            script.AppendLine("");
            // An empty @OpkrTyper and a zero @OpkrTypeGruppe are turned into NULL so that the IS
            // NULL branches further down switch those filters off; passing '' or 0 therefore means
            // no filter.
            script.AppendLine("  IF @OpkrTyper = ''");
            script.AppendLine("    SET @OpkrTyper = NULL");
            script.AppendLine("  IF @OpkrTypeGruppe = 0");
            script.AppendLine("    SET @OpkrTypeGruppe = NULL");
            script.AppendLine("   declare @checkMonth int = DatePart(month,@FraDato)");
            script.AppendLine("");
            // SUM over no matching rows yields NULL, which the final RETURN turns into 0.
            script.AppendLine("  SET @Res = (SELECT SUM(OL.Belob) ");
            script.AppendLine("              FROM   Lejer         L  (NOLOCK)");
            script.AppendLine("                     JOIN OpkrLin  OL (NOLOCK) ON ( L.SelskabNr  = OL.SelskabNr");
            script.AppendLine("                                               AND  L.EjendomNr  = OL.EjendomNr");
            script.AppendLine("                                               AND  L.LejemaalNr = OL.LejemaalNr");
            // A charge line with no LejerNr applies to every tenant of the tenancy; one with a
            // LejerNr applies only to that tenant.
            script.AppendLine("                                               AND  L.LejerNr    = COALESCE(OL.LejerNr, L.LejerNr) )");
            script.AppendLine("                     JOIN Lejemaal LM (NOLOCK) ON ( L.SelskabNr  = LM.SelskabNr");
            script.AppendLine("                                               AND  L.EjendomNr  = LM.EjendomNr");
            script.AppendLine("                                               AND  L.LejemaalNr = LM.LejemaalNr )");
            script.AppendLine("                     JOIN OpkrType OT (NOLOCK) ON ( OL.OpkrTypeNr = OT.OpkrTypeNr )");
            script.AppendLine("          WHERE  L.SelskabNr   = @SelskabNr");
            script.AppendLine("            AND  L.EjendomNr   = @EjendomNr");
            script.AppendLine("            AND  L.LejemaalNr  = @LejemaalNr ");
            script.AppendLine("            AND  L.LejerNr     = @LejerNr");
            // A line is in force on @Dato when it has started and either has no SlutDato or ends
            // on or after @Dato, so the end date is inclusive.
            script.AppendLine("            AND  OL.StartDato <= @Dato");
            script.AppendLine("            AND  @Dato <= COALESCE(OL.SlutDato, @Dato)");
            // Only one-off lines booked and defined at level 14 are summed, and only for charge
            // types flagged for inclusion in the rent calculation.
            script.AppendLine("            AND  OL.BogforingsNiveau = 14");
            script.AppendLine("            AND  OL.Definitionsniveau = 14");
            script.AppendLine("            AND  OL.EngangsOpkrJN    = 'J'");
            // When IndflyttetEfterDato is set, the line counts only for tenants who moved in on or
            // after it; when it is NULL the move-in date is compared with itself and the line
            // passes.
            script.AppendLine("            AND  L.IndflytDato      >= COALESCE(OL.IndflyttetEfterDato, L.IndflytDato)");
            script.AppendLine("            AND  OT.MedtagOpkrTypeILejeberegningJN = 'J'");
            script.AppendLine("            ");
            // @OpkrTyper is a ';'-separated list split by StrListToTable; for example '10;12'
            // keeps only lines whose OpkrTypeNr matches 10 or 12 through the String column.
            script.AppendLine("            AND  ( @OpkrTyper IS NULL");
            script.AppendLine("                   OR");
            script.AppendLine("                   EXISTS (SELECT *");
            script.AppendLine("                           FROM   StrListToTable(@OpkrTyper, ';') ");
            script.AppendLine("                           WHERE  String = OL.OpkrTypeNr ))");
            script.AppendLine("            ");
            // With a group given, a charge type passes only if a group row for that type applies
            // to this tenant, meaning each scope column of the group row is either NULL, standing
            // for any, or equal to the tenant's key.
            script.AppendLine("            AND  ( @OpkrTypeGruppe IS NULL");
            script.AppendLine("                   OR");
            script.AppendLine("                   EXISTS (SELECT *");
            script.AppendLine("                           FROM   OpkrTypeGruppe G (NOLOCK)");
            script.AppendLine("                           WHERE  G.OpkrTypeNr                            = OL.OpkrTypeNr");
            script.AppendLine("                             AND  G.OpkrTypeGruppe                        = @OpkrTypeGruppe");
            script.AppendLine("                             AND  COALESCE(G.SelskabNr    , L.SelskabNr)  = L.SelskabNr");
            script.AppendLine("                             AND  COALESCE(G.EjendomNr    , L.EjendomNr)  = L.EjendomNr");
            script.AppendLine("                             AND  COALESCE(G.LejemaalNr   , L.LejemaalNr) = L.LejemaalNr");
            script.AppendLine("                             AND  COALESCE(G.LejerNr      , L.LejerNr)    = L.LejerNr");
            // A group row with a VarslingsType applies only when KodeKrydsRef links the tenancy's
            // VarslingsGruppe to that type.
            script.AppendLine("                             AND  ( G.VarslingsType IS NULL");
            script.AppendLine("                                    OR");
            script.AppendLine("                                    EXISTS (SELECT *");
            script.AppendLine("                                            FROM   KodeKrydsRef (NOLOCK)");
            script.AppendLine("                                            WHERE  KodeIdFra =  LM.VarslingsGruppe");
            script.AppendLine("                                              AND  KodeIdTil =  G.VarslingsType))");
            script.AppendLine("                             AND  MedtagJN                                = 'J'");
            // Among applicable group rows, the one with the highest Niveau decides. A row with
            // MedtagJN = 'J' is ignored if any applicable row for the same type and group has a
            // higher Niveau, whatever that row's MedtagJN is, so a higher-level row set to
            // anything but 'J' excludes the type.
            script.AppendLine("                             AND  NOT EXISTS (SELECT *");
            script.AppendLine("                                              FROM   OpkrTypeGruppe (NOLOCK)");
            script.AppendLine("                                              WHERE  OpkrTypeNr                         = G.OpkrTypeNr");
            script.AppendLine("                                                AND  OpkrTypeGruppe                     = G.OpkrTypeGruppe");
            script.AppendLine("                                                AND  COALESCE(SelskabNr , L.SelskabNr)  = L.SelskabNr");
            script.AppendLine("                                                AND  COALESCE(EjendomNr , L.EjendomNr)  = L.EjendomNr");
            script.AppendLine("                                                AND  COALESCE(LejemaalNr, L.LejemaalNr) = L.LejemaalNr");
            script.AppendLine("                                                AND  COALESCE(LejerNr   , L.LejerNr)    = L.LejerNr");
            script.AppendLine("                                                AND  ( VarslingsType IS NULL");
            script.AppendLine("                                                       OR");
            script.AppendLine("                                                       EXISTS (SELECT *");
            script.AppendLine("                                                               FROM   KodeKrydsRef (NOLOCK)");
            script.AppendLine("                                                               WHERE  KodeIdFra =  LM.VarslingsGruppe");
            script.AppendLine("                                                                 AND  KodeIdTil =  VarslingsType))");
            script.AppendLine("                                                AND  Niveau                             > G.Niveau)))");
            script.AppendLine("  ");
            // Gives precedence to tenant-attached lines. A row with TilknytNiveau 14 passes this
            // test at once, while a line attached at another level is dropped when this exact
            // tenant has an in-force level-14 one-off line of the same type. Lines with a NULL
            // LejerNr never match in the subquery, because LejerNr is compared directly rather
            // than through COALESCE.
            script.AppendLine("  AND  ( TilknytNiveau = 14");
            script.AppendLine("         OR");
            script.AppendLine("         NOT EXISTS (SELECT *");
            script.AppendLine("                     FROM   OpkrLin (NOLOCK)");
            script.AppendLine("                     WHERE  SelskabNr         = L.SelskabNr");
            script.AppendLine("                       AND  EjendomNr         = L.EjendomNr");
            script.AppendLine("                       AND  LejemaalNr        = L.LejemaalNr");
            script.AppendLine("                       AND  LejerNr           = L.LejerNr");
            script.AppendLine("                       AND  OpkrTypeNr        = OL.OpkrTypeNr");
            script.AppendLine("                       AND  StartDato        <= @Dato");
            script.AppendLine("                       AND  @Dato <= COALESCE(SlutDato, @Dato)");
            script.AppendLine("                       AND  BogforingsNiveau  = 14");
            script.AppendLine("                       AND  TilknytNiveau     = 14");
            script.AppendLine("                       AND  EngangsOpkrJN     = 'J'))");
            script.AppendLine("  ");
            // Keeps only the latest-starting line per charge type and attachment level. Example:
            // two in-force lines of one type start on 1 January (100.00) and 1 March (150.00),
            // with @Dato on 15 April. The January line has a later sibling and is dropped, so the
            // sum is 150.00. Lines sharing the same StartDato are all kept.
            script.AppendLine("  AND  NOT EXISTS (SELECT *");
            script.AppendLine("                   FROM   OpkrLin (NOLOCK)");
            script.AppendLine("                   WHERE  L.SelskabNr  = SelskabNr");
            script.AppendLine("                     AND  L.EjendomNr       = EjendomNr");
            script.AppendLine("                     AND  L.LejemaalNr      = LejemaalNr");
            script.AppendLine("                     AND  L.LejerNr         = COALESCE(LejerNr, L.LejerNr)");
            script.AppendLine("                     AND  TilknytNiveau     = OL.TilknytNiveau");
            script.AppendLine("                     AND  OpkrTypeNr        = OL.OpkrTypeNr");
            script.AppendLine("                     AND  StartDato         > OL.StartDato");
            script.AppendLine("                     AND  StartDato        <= @Dato");
            script.AppendLine("                     AND  @Dato <= COALESCE(SlutDato, @Dato)");
            script.AppendLine("                     AND  BogforingsNiveau  = 14");
            script.AppendLine("                    AND  EngangsOpkrJN     = 'J')");
            script.AppendLine(")");

            // COALESCE turns the empty-sum NULL into 0, and ROUND keeps two decimals to match the
            // declared DECIMAL(18,2) return type.
            script.AppendLine("  RETURN ROUND(COALESCE(@Res, 0), 2)");
            script.AppendLine("END");

            return script.ToString();

        }
    }
}
