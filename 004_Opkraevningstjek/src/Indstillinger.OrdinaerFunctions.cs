/*
 * Builds, as text, the T-SQL source of three SQL Server scalar functions that total the OpkrLin
 * lines of one Lejer row as of a date. Each private method fills a StringBuilder line by line and
 * returns the script without running it. All three take the same ten parameters and share one
 * WHERE skeleton: key match, line in force on @Dato, BogforingsNiveau 14, optional type list and
 * type group, and NOT EXISTS tests that keep one prevailing line per type. The two for
 * EngangsOpkrJN = 'N' annualise each amount, apply a due-month factor and divide by @TermPrAar;
 * the one for 'J' returns the plain sum.
 */
namespace Opkraevningstjek
{
    public partial class Indstillinger
    {
        private string GetOrdinaerPrDato()
        {
            System.Text.StringBuilder OrdinaerPrDatoFunc = new System.Text.StringBuilder();
            // The version tag is an SQL line comment. AppendLine ends it with a newline, so CREATE
            // FUNCTION on the next line stays live code. Joining these fragments without line
            // breaks would turn the whole statement into part of the comment.
            OrdinaerPrDatoFunc.AppendLine("--Version011");
            // This is CREATE, not ALTER, so running the script raises an error if dbo already
            // holds an object of this name.
            OrdinaerPrDatoFunc.AppendLine("CREATE FUNCTION [dbo].[DSBolig_LejerOrdinaerPrDato](");
            OrdinaerPrDatoFunc.AppendLine(" @SelskabNr INT,");
            OrdinaerPrDatoFunc.AppendLine("  @EjendomNr INT,");
            OrdinaerPrDatoFunc.AppendLine("  @LejemaalNr INT,");
            OrdinaerPrDatoFunc.AppendLine("  @LejerNr INT,");
            // @Dato selects the lines in force and the month tested for a due term. @FraDato only
            // supplies @checkMonth and the date used by the two supersession tests at the end.
            OrdinaerPrDatoFunc.AppendLine("  @Dato DateTime,");
            OrdinaerPrDatoFunc.AppendLine("  @FraDato DateTime,");
            OrdinaerPrDatoFunc.AppendLine("  @TermPrAar INT,");
            OrdinaerPrDatoFunc.AppendLine("  @OpkrTyper VARCHAR(4000),");
            OrdinaerPrDatoFunc.AppendLine("  @OpkrTypeGruppe INT,");
            OrdinaerPrDatoFunc.AppendLine("  @RealiseretJN varchar(5)");
            OrdinaerPrDatoFunc.AppendLine("  )");
            OrdinaerPrDatoFunc.AppendLine("  RETURNS Decimal(18,2)");
            OrdinaerPrDatoFunc.AppendLine("AS BEGIN");
            // @Res is DECIMAL(18,2), so the yearly total is rounded to two decimals when assigned
            // and rounded again after the division in RETURN.
            OrdinaerPrDatoFunc.AppendLine("  DECLARE @Res DECIMAL(18,2)");
            OrdinaerPrDatoFunc.AppendLine("");
            // An empty type list and group 0 are turned into NULL because the two filters below
            // are skipped exactly when their parameter IS NULL. Passing NULL directly has the same
            // effect.
            OrdinaerPrDatoFunc.AppendLine("  IF @OpkrTyper = ''");
            OrdinaerPrDatoFunc.AppendLine("    SET @OpkrTyper = NULL");
            OrdinaerPrDatoFunc.AppendLine("  IF @OpkrTypeGruppe = 0");
            OrdinaerPrDatoFunc.AppendLine("    SET @OpkrTypeGruppe = NULL");
            // @checkMonth, the month of @FraDato, is the first due month of the term cycle tested
            // by the CASE below.
            OrdinaerPrDatoFunc.AppendLine("  declare @checkMonth int = DatePart(month,@FraDato)");
            OrdinaerPrDatoFunc.AppendLine("");
            // Each line is scaled to a yearly amount: Belob × 12 / MaanederPrBelob, with NULL
            // treated as 1. Example: Belob 300 with MaanederPrBelob 3 gives 1200 a year, and Belob
            // 500 with NULL gives 6000. A MaanederPrBelob of 0 makes the division raise a
            // divide-by-zero error.
            OrdinaerPrDatoFunc.AppendLine("  SET @Res = (SELECT SUM(OL.Belob * 12 /  COALESCE(OL.MaanederPrBelob, 1)) * ");
            OrdinaerPrDatoFunc.AppendLine("");

            // The factor is picked once for the whole sum, not per line. Both branches of the
            // inner CASE yield COALESCE(MIN(TerminerPrAar), 12), so the outer CASE is keyed on the
            // smallest TerminerPrAar among the summed lines, or on 12 when every one is NULL. With
            // no qualifying rows SUM is NULL, the product is NULL, and RETURN turns it into 0.
            OrdinaerPrDatoFunc.AppendLine("  case (  case COALESCE(min(ol.TerminerPrAar),12) when @TermPrAar then @TermPrAar else COALESCE(min(ol.TerminerPrAar),12) end )");
            // Twelve terms a year: every month is due, so the factor is 1.
            OrdinaerPrDatoFunc.AppendLine("        when 12  then 1");
            // Six terms: the due months are @checkMonth plus 0, 2, 4, 6, 8 and 10, wrapped into
            // 1..12 by ((m + k − 1) % 12) + 1. For @checkMonth 3 that gives 3, 5, 7, 9, 11 and 1,
            // since (3 + 10 − 1) % 12 + 1 = 1. The inner SELECT returns 1 when @Dato's month is in
            // the set and no row otherwise, and COALESCE turns that into 0.
            OrdinaerPrDatoFunc.AppendLine("        when 6 then  coalesce((select 1 where coalesce(datepart(month, @Dato),1) in ((((@checkMonth +0 -1) % 12) +1) , (((@checkMonth +2 -1)%12) +1), (((@checkMonth +4 -1)%12 ) +1),(((@checkMonth +6 -1)%12) +1),(((@checkMonth +8 -1)%12) +1),(((@checkMonth +10 -1)%12) +1))),0)");
            // Four terms, in steps of 3 months: for @checkMonth 11 the due months are 11, 2, 5 and
            // 8.
            OrdinaerPrDatoFunc.AppendLine("        when 4 then  coalesce((select 1 where coalesce(datepart(month, @Dato),1) in ((((@checkMonth +0 -1) % 12) +1) , (((@checkMonth +3 -1)%12) +1), (((@checkMonth +6 -1)%12 ) +1),(((@checkMonth +9 -1)%12) +1))),0)");
            // Three terms, in steps of 4 months: for @checkMonth 3 the due months are 3, 7 and 11.
            OrdinaerPrDatoFunc.AppendLine("        when 3 then  coalesce((select 1 where coalesce(datepart(month, @Dato),1) in ((((@checkMonth +0 -1) % 12) +1) , (((@checkMonth +4 -1)%12) +1), (((@checkMonth +8 -1)%12 ) +1))),0)");
            // Two terms: @checkMonth and the month six later, e.g. 3 and 9.
            OrdinaerPrDatoFunc.AppendLine("        when 2 then  coalesce((select 1 where coalesce(datepart(month, @Dato),1) in ((((@checkMonth +0 -1) % 12) +1) , (((@checkMonth +6 -1)%12) +1))),0)");
            // One term: only @checkMonth itself is due.
            OrdinaerPrDatoFunc.AppendLine("        when 1 then  coalesce((select 1 where coalesce(datepart(month, @Dato),1) in ((((@checkMonth +0 -1) % 12) +1))),0)  ");
            OrdinaerPrDatoFunc.AppendLine("\t\t\t\t ");
            // Any other TerminerPrAar, such as 5, gives factor 0, so the function returns 0.00 for
            // every date.
            OrdinaerPrDatoFunc.AppendLine("\t\t\t\t else ");
            OrdinaerPrDatoFunc.AppendLine("\t\t\t\t 0");
            OrdinaerPrDatoFunc.AppendLine("\t\t\t\t end");
            OrdinaerPrDatoFunc.AppendLine("\t");


            // OpkrLin joins the Lejer row on the three lease keys, and on LejerNr only when that
            // is set. A line with NULL LejerNr is therefore counted for every Lejer on that
            // Lejemaal. Lejemaal supplies VarslingsGruppe for the group filter, and OpkrType
            // supplies the MedtagOpkrTypeILejeberegningJN flag.
            OrdinaerPrDatoFunc.AppendLine("              FROM   Lejer         L  (NOLOCK)");
            OrdinaerPrDatoFunc.AppendLine("                     JOIN OpkrLin  OL (NOLOCK) ON ( L.SelskabNr  = OL.SelskabNr");
            OrdinaerPrDatoFunc.AppendLine("                                               AND  L.EjendomNr  = OL.EjendomNr");
            OrdinaerPrDatoFunc.AppendLine("                                               AND  L.LejemaalNr = OL.LejemaalNr");
            OrdinaerPrDatoFunc.AppendLine("                                               AND  L.LejerNr    = COALESCE(OL.LejerNr, L.LejerNr) )");
            OrdinaerPrDatoFunc.AppendLine("                     JOIN Lejemaal LM (NOLOCK) ON ( L.SelskabNr  = LM.SelskabNr");
            OrdinaerPrDatoFunc.AppendLine("                                               AND  L.EjendomNr  = LM.EjendomNr");
            OrdinaerPrDatoFunc.AppendLine("                                               AND  L.LejemaalNr = LM.LejemaalNr )");
            OrdinaerPrDatoFunc.AppendLine("                     JOIN OpkrType OT (NOLOCK) ON ( OL.OpkrTypeNr = OT.OpkrTypeNr )");
            OrdinaerPrDatoFunc.AppendLine("          WHERE  L.SelskabNr   = @SelskabNr");
            OrdinaerPrDatoFunc.AppendLine("            AND  L.EjendomNr   = @EjendomNr");
            OrdinaerPrDatoFunc.AppendLine("            AND  L.LejemaalNr  = @LejemaalNr ");
            OrdinaerPrDatoFunc.AppendLine("            AND  L.LejerNr     = @LejerNr");
            // The line must be in force on @Dato, with both ends inclusive; a NULL SlutDato leaves
            // the line open-ended.
            OrdinaerPrDatoFunc.AppendLine("            AND  OL.StartDato <= @Dato");
            OrdinaerPrDatoFunc.AppendLine("            AND  @Dato <= COALESCE(OL.SlutDato, @Dato)");
            // Only BogforingsNiveau 14 lines are summed, and the precedence subqueries below
            // compare only against lines of that same BogforingsNiveau.
            OrdinaerPrDatoFunc.AppendLine("            AND  OL.BogforingsNiveau = 14");
            // Only recurring lines are summed here. One-off lines ('J') are summed by
            // DsBolig_LejerOrdinaerEngangPrDato instead.
            OrdinaerPrDatoFunc.AppendLine("            AND  OL.EngangsOpkrJN    = 'N'");
            // A NULL @RealiseretJN accepts every line whose RealiseretJN is set. A line with NULL
            // RealiseretJN never passes, because equality with NULL is not true.
            OrdinaerPrDatoFunc.AppendLine("            AND  OL.RealiseretJN    = COALESCE(@RealiseretJN, OL.RealiseretJN)");
            // When IndflyttetEfterDato is set, the line counts only if the Lejer row's IndflytDato
            // is on or after it; NULL imposes no limit.
            OrdinaerPrDatoFunc.AppendLine("            AND  L.IndflytDato      >= COALESCE(OL.IndflyttetEfterDato, L.IndflytDato)");
            OrdinaerPrDatoFunc.AppendLine("            AND  OT.MedtagOpkrTypeILejeberegningJN = 'J'");
            // Type list filter: @OpkrTyper is handed to StrListToTable with ';' as separator. The
            // line passes when one of the returned String values equals its OpkrTypeNr.
            OrdinaerPrDatoFunc.AppendLine("            AND  ( @OpkrTyper IS NULL");
            OrdinaerPrDatoFunc.AppendLine("                   OR");
            OrdinaerPrDatoFunc.AppendLine("                   EXISTS (SELECT *");
            OrdinaerPrDatoFunc.AppendLine("                           FROM   StrListToTable(@OpkrTyper, ';') ");
            OrdinaerPrDatoFunc.AppendLine("                           WHERE  String = OL.OpkrTypeNr ))");
            OrdinaerPrDatoFunc.AppendLine("            ");
            // Group filter: the line's OpkrTypeNr must have an OpkrTypeGruppe row for
            // @OpkrTypeGruppe. Each of that row's SelskabNr, EjendomNr, LejemaalNr and LejerNr
            // must be NULL, matching any value, or equal to the Lejer row's value.
            OrdinaerPrDatoFunc.AppendLine("            AND  ( @OpkrTypeGruppe IS NULL");
            OrdinaerPrDatoFunc.AppendLine("                   OR");
            OrdinaerPrDatoFunc.AppendLine("                   EXISTS (SELECT *");
            OrdinaerPrDatoFunc.AppendLine("                           FROM   OpkrTypeGruppe G (NOLOCK)");
            OrdinaerPrDatoFunc.AppendLine("                           WHERE  G.OpkrTypeNr                            = OL.OpkrTypeNr");
            OrdinaerPrDatoFunc.AppendLine("                             AND  G.OpkrTypeGruppe                        = @OpkrTypeGruppe");
            OrdinaerPrDatoFunc.AppendLine("                             AND  COALESCE(G.SelskabNr    , L.SelskabNr)  = L.SelskabNr");
            OrdinaerPrDatoFunc.AppendLine("                             AND  COALESCE(G.EjendomNr    , L.EjendomNr)  = L.EjendomNr");
            OrdinaerPrDatoFunc.AppendLine("                             AND  COALESCE(G.LejemaalNr   , L.LejemaalNr) = L.LejemaalNr");
            OrdinaerPrDatoFunc.AppendLine("                             AND  COALESCE(G.LejerNr      , L.LejerNr)    = L.LejerNr");
            // A group row with VarslingsType set applies only when KodeKrydsRef links the
            // Lejemaal's VarslingsGruppe to that type.
            OrdinaerPrDatoFunc.AppendLine("                             AND  ( G.VarslingsType IS NULL");
            OrdinaerPrDatoFunc.AppendLine("                                    OR");
            OrdinaerPrDatoFunc.AppendLine("                                    EXISTS (SELECT *");
            OrdinaerPrDatoFunc.AppendLine("                                            FROM   KodeKrydsRef (NOLOCK)");
            OrdinaerPrDatoFunc.AppendLine("                                            WHERE  KodeIdFra =  LM.VarslingsGruppe");
            OrdinaerPrDatoFunc.AppendLine("                                              AND  KodeIdTil =  G.VarslingsType))");
            // The matching row must be marked MedtagJN = 'J'. The NOT EXISTS below also requires
            // that no other applicable row for the same type and group has a higher Niveau, so the
            // highest-Niveau applicable row decides. Example: an applicable Niveau 1 row with 'J'
            // is overruled by an applicable Niveau 3 row, and the type is then kept only if that
            // Niveau 3 row is 'J'.
            OrdinaerPrDatoFunc.AppendLine("                             AND  MedtagJN                                = 'J'");
            OrdinaerPrDatoFunc.AppendLine("                             AND  NOT EXISTS (SELECT *");
            OrdinaerPrDatoFunc.AppendLine("                                              FROM   OpkrTypeGruppe (NOLOCK)");
            OrdinaerPrDatoFunc.AppendLine("                                              WHERE  OpkrTypeNr                         = G.OpkrTypeNr");
            OrdinaerPrDatoFunc.AppendLine("                                                AND  OpkrTypeGruppe                     = G.OpkrTypeGruppe");
            OrdinaerPrDatoFunc.AppendLine("                                                AND  COALESCE(SelskabNr , L.SelskabNr)  = L.SelskabNr");
            OrdinaerPrDatoFunc.AppendLine("                                                AND  COALESCE(EjendomNr , L.EjendomNr)  = L.EjendomNr");
            OrdinaerPrDatoFunc.AppendLine("                                                AND  COALESCE(LejemaalNr, L.LejemaalNr) = L.LejemaalNr");
            OrdinaerPrDatoFunc.AppendLine("                                                AND  COALESCE(LejerNr   , L.LejerNr)    = L.LejerNr");
            OrdinaerPrDatoFunc.AppendLine("                                                AND  ( VarslingsType IS NULL");
            OrdinaerPrDatoFunc.AppendLine("                                                       OR");
            OrdinaerPrDatoFunc.AppendLine("                                                       EXISTS (SELECT *");
            OrdinaerPrDatoFunc.AppendLine("                                                               FROM   KodeKrydsRef (NOLOCK)");
            OrdinaerPrDatoFunc.AppendLine("                                                               WHERE  KodeIdFra =  LM.VarslingsGruppe");
            OrdinaerPrDatoFunc.AppendLine("                                                                 AND  KodeIdTil =  VarslingsType))");
            OrdinaerPrDatoFunc.AppendLine("                                                AND  Niveau                             > G.Niveau)))");
            OrdinaerPrDatoFunc.AppendLine("  ");

            // Level precedence: a line is kept when its TilknytNiveau is 14. Otherwise it is kept
            // only if this Lejer has no other recurring BogforingsNiveau-14 line of the same type
            // with a higher TilknytNiveau in force on @FraDato. Example: lines of one type at
            // TilknytNiveau 10 and 12, both in force, leave only the 12 line. LejerNr must match
            // exactly here, so lines with NULL LejerNr never count as higher.
            OrdinaerPrDatoFunc.AppendLine(" AND  ( OL.TilknytNiveau    = 14");
            OrdinaerPrDatoFunc.AppendLine("           OR");
            OrdinaerPrDatoFunc.AppendLine("           NOT EXISTS (SELECT *");
            OrdinaerPrDatoFunc.AppendLine("                       FROM   OpkrLin (NOLOCK)");
            OrdinaerPrDatoFunc.AppendLine("                       WHERE  SelskabNr         = L.SelskabNr");
            OrdinaerPrDatoFunc.AppendLine("                         AND  EjendomNr         = L.EjendomNr");
            OrdinaerPrDatoFunc.AppendLine("                         AND  LejemaalNr        = L.LejemaalNr");
            OrdinaerPrDatoFunc.AppendLine("                         AND  LejerNr           = L.LejerNr");
            OrdinaerPrDatoFunc.AppendLine("                         AND  OpkrTypeNr        = OL.OpkrTypeNr");
            OrdinaerPrDatoFunc.AppendLine("                         AND  TilknytNiveau     > OL.TilknytNiveau");
            OrdinaerPrDatoFunc.AppendLine("                         AND  StartDato        <= @FraDato");
            OrdinaerPrDatoFunc.AppendLine("                         AND  ( SlutDato >= @FraDato OR");
            OrdinaerPrDatoFunc.AppendLine("                                Slutdato IS Null)");
            OrdinaerPrDatoFunc.AppendLine("                         AND  BogforingsNiveau  = 14");
            OrdinaerPrDatoFunc.AppendLine("                         AND  EngangsOpkrJN     = 'N'))");

            // Supersession within a level: the line is dropped when another recurring line of the
            // same type and TilknytNiveau starts later and is in force on @FraDato. That other
            // line may belong to this Lejer or have a NULL LejerNr. Example: an earlier-starting
            // and a later-starting line, both in force on @FraDato, leave only the later one. The
            // later line need not pass the outer filters, such as @RealiseretJN or the type list.
            OrdinaerPrDatoFunc.AppendLine("    AND  NOT EXISTS (SELECT *");
            OrdinaerPrDatoFunc.AppendLine("                     FROM   OpkrLin (NOLOCK)");
            OrdinaerPrDatoFunc.AppendLine("                     WHERE  SelskabNr       = L.SelskabNr");
            OrdinaerPrDatoFunc.AppendLine("                       AND  EjendomNr       = L.EjendomNr");
            OrdinaerPrDatoFunc.AppendLine("                       AND  LejemaalNr      = L.LejemaalNr");
            OrdinaerPrDatoFunc.AppendLine("                       AND  (LejerNr = L.LejerNr OR LejerNr IS NULL)");
            OrdinaerPrDatoFunc.AppendLine("                       AND  TilknytNiveau     = OL.TilknytNiveau");
            OrdinaerPrDatoFunc.AppendLine("                       AND  OpkrTypeNr        = OL.OpkrTypeNr");
            OrdinaerPrDatoFunc.AppendLine("                       AND  StartDato         > OL.StartDato");
            OrdinaerPrDatoFunc.AppendLine("                       AND  StartDato        <= @FraDato");
            OrdinaerPrDatoFunc.AppendLine("                       AND  ( SlutDato >= @FraDato OR");
            OrdinaerPrDatoFunc.AppendLine("                              Slutdato IS Null)");
            OrdinaerPrDatoFunc.AppendLine("                       AND  BogforingsNiveau  = 14");
            OrdinaerPrDatoFunc.AppendLine("                       AND  EngangsOpkrJN     = 'N')");
            // Closes the scalar subquery assigned to @Res.
            OrdinaerPrDatoFunc.AppendLine(")");
            // Divides the yearly total by @TermPrAar and rounds to two decimals; no qualifying
            // rows yields 0. Example: 1200 with @TermPrAar 12 gives 100.00, and with 4 gives
            // 300.00. @TermPrAar must not be 0, because it is the divisor.
            OrdinaerPrDatoFunc.AppendLine("  RETURN ROUND(COALESCE(@Res, 0) / @TermPrAar, 2)");
            OrdinaerPrDatoFunc.AppendLine("END");
            return OrdinaerPrDatoFunc.ToString();
        }
        private string GetLejerOrdinaerPrDato()
        {
            System.Text.StringBuilder LejerOrdinaerPrDatoFunc = new System.Text.StringBuilder();
            LejerOrdinaerPrDatoFunc.AppendLine("--Version002");
            LejerOrdinaerPrDatoFunc.AppendLine("CREATE FUNCTION [dbo].[DSBolig_KunLejerOrdinaerPrDato](");
            LejerOrdinaerPrDatoFunc.AppendLine(" @SelskabNr INT,");
            LejerOrdinaerPrDatoFunc.AppendLine("  @EjendomNr INT,");
            LejerOrdinaerPrDatoFunc.AppendLine("  @LejemaalNr INT,");
            LejerOrdinaerPrDatoFunc.AppendLine("  @LejerNr INT,");
            LejerOrdinaerPrDatoFunc.AppendLine("  @Dato DateTime,");
            LejerOrdinaerPrDatoFunc.AppendLine("  @FraDato DateTime,");
            LejerOrdinaerPrDatoFunc.AppendLine("  @TermPrAar INT,");
            LejerOrdinaerPrDatoFunc.AppendLine("  @OpkrTyper VARCHAR(4000),");
            LejerOrdinaerPrDatoFunc.AppendLine("  @OpkrTypeGruppe INT,");
            LejerOrdinaerPrDatoFunc.AppendLine("  @RealiseretJN varchar(5)");
            LejerOrdinaerPrDatoFunc.AppendLine("  )");
            LejerOrdinaerPrDatoFunc.AppendLine("  RETURNS Decimal(18,2)");
            LejerOrdinaerPrDatoFunc.AppendLine("AS BEGIN");
            LejerOrdinaerPrDatoFunc.AppendLine("  DECLARE @Res DECIMAL(18,2)");
            LejerOrdinaerPrDatoFunc.AppendLine("");
            LejerOrdinaerPrDatoFunc.AppendLine("  IF @OpkrTyper = ''");
            LejerOrdinaerPrDatoFunc.AppendLine("    SET @OpkrTyper = NULL");
            LejerOrdinaerPrDatoFunc.AppendLine("  IF @OpkrTypeGruppe = 0");
            LejerOrdinaerPrDatoFunc.AppendLine("    SET @OpkrTypeGruppe = NULL");
            LejerOrdinaerPrDatoFunc.AppendLine("  declare @checkMonth int = DatePart(month,@FraDato)");
            LejerOrdinaerPrDatoFunc.AppendLine("");
            LejerOrdinaerPrDatoFunc.AppendLine("  SET @Res = (SELECT SUM(OL.Belob * 12 /  COALESCE(OL.MaanederPrBelob, 1)) * ");
            LejerOrdinaerPrDatoFunc.AppendLine("");

            // This is the same term-factor table as in GetOrdinaerPrDato, but the copies are
            // separate strings, so a change to one does not reach the other.
            LejerOrdinaerPrDatoFunc.AppendLine("  case (  case COALESCE(min(ol.TerminerPrAar),12) when @TermPrAar then @TermPrAar else COALESCE(min(ol.TerminerPrAar),12) end )");
            LejerOrdinaerPrDatoFunc.AppendLine("        when 12  then 1");
            LejerOrdinaerPrDatoFunc.AppendLine("        when 6 then  coalesce((select 1 where coalesce(datepart(month, @Dato),1) in ((((@checkMonth +0 -1) % 12) +1) , (((@checkMonth +2 -1)%12) +1), (((@checkMonth +4 -1)%12 ) +1),(((@checkMonth +6 -1)%12) +1),(((@checkMonth +8 -1)%12) +1),(((@checkMonth +10 -1)%12) +1))),0)");
            LejerOrdinaerPrDatoFunc.AppendLine("        when 4 then  coalesce((select 1 where coalesce(datepart(month, @Dato),1) in ((((@checkMonth +0 -1) % 12) +1) , (((@checkMonth +3 -1)%12) +1), (((@checkMonth +6 -1)%12 ) +1),(((@checkMonth +9 -1)%12) +1))),0)");
            LejerOrdinaerPrDatoFunc.AppendLine("        when 3 then  coalesce((select 1 where coalesce(datepart(month, @Dato),1) in ((((@checkMonth +0 -1) % 12) +1) , (((@checkMonth +4 -1)%12) +1), (((@checkMonth +8 -1)%12 ) +1))),0)");
            LejerOrdinaerPrDatoFunc.AppendLine("        when 2 then  coalesce((select 1 where coalesce(datepart(month, @Dato),1) in ((((@checkMonth +0 -1) % 12) +1) , (((@checkMonth +6 -1)%12) +1))),0)");
            LejerOrdinaerPrDatoFunc.AppendLine("        when 1 then  coalesce((select 1 where coalesce(datepart(month, @Dato),1) in ((((@checkMonth +0 -1) % 12) +1))),0)  ");
            LejerOrdinaerPrDatoFunc.AppendLine("\t\t\t\t ");
            LejerOrdinaerPrDatoFunc.AppendLine("\t\t\t\t else ");
            LejerOrdinaerPrDatoFunc.AppendLine("\t\t\t\t 0");
            LejerOrdinaerPrDatoFunc.AppendLine("\t\t\t\t end");
            LejerOrdinaerPrDatoFunc.AppendLine("\t");


            LejerOrdinaerPrDatoFunc.AppendLine("              FROM   Lejer         L  (NOLOCK)");
            LejerOrdinaerPrDatoFunc.AppendLine("                     JOIN OpkrLin  OL (NOLOCK) ON ( L.SelskabNr  = OL.SelskabNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                                               AND  L.EjendomNr  = OL.EjendomNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                                               AND  L.LejemaalNr = OL.LejemaalNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                                               AND  L.LejerNr    = COALESCE(OL.LejerNr, L.LejerNr) )");
            LejerOrdinaerPrDatoFunc.AppendLine("                     JOIN Lejemaal LM (NOLOCK) ON ( L.SelskabNr  = LM.SelskabNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                                               AND  L.EjendomNr  = LM.EjendomNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                                               AND  L.LejemaalNr = LM.LejemaalNr )");
            LejerOrdinaerPrDatoFunc.AppendLine("                     JOIN OpkrType OT (NOLOCK) ON ( OL.OpkrTypeNr = OT.OpkrTypeNr )");
            LejerOrdinaerPrDatoFunc.AppendLine("          WHERE  L.SelskabNr   = @SelskabNr");
            LejerOrdinaerPrDatoFunc.AppendLine("            AND  L.EjendomNr   = @EjendomNr");
            LejerOrdinaerPrDatoFunc.AppendLine("            AND  L.LejemaalNr  = @LejemaalNr ");
            LejerOrdinaerPrDatoFunc.AppendLine("            AND  L.LejerNr     = @LejerNr");
            LejerOrdinaerPrDatoFunc.AppendLine("            AND  OL.StartDato <= @Dato");
            LejerOrdinaerPrDatoFunc.AppendLine("            AND  @Dato <= COALESCE(OL.SlutDato, @Dato)");
            LejerOrdinaerPrDatoFunc.AppendLine("            AND  OL.BogforingsNiveau = 14");
            // Only lines with Definitionsniveau 14 pass, which narrows this sum compared with
            // DSBolig_LejerOrdinaerPrDato.
            LejerOrdinaerPrDatoFunc.AppendLine("            AND  OL.Definitionsniveau = 14");
            LejerOrdinaerPrDatoFunc.AppendLine("            AND  OL.EngangsOpkrJN    = 'N'");
            LejerOrdinaerPrDatoFunc.AppendLine("            AND  OL.RealiseretJN    = COALESCE(@RealiseretJN, OL.RealiseretJN)");
            LejerOrdinaerPrDatoFunc.AppendLine("            AND  L.IndflytDato      >= COALESCE(OL.IndflyttetEfterDato, L.IndflytDato)");
            LejerOrdinaerPrDatoFunc.AppendLine("            AND  OT.MedtagOpkrTypeILejeberegningJN = 'J'");
            LejerOrdinaerPrDatoFunc.AppendLine("            AND  OL.DefinitionsNiveau = 14");

            LejerOrdinaerPrDatoFunc.AppendLine("\t\t\tAND  ( @OpkrTyper IS NULL");
            LejerOrdinaerPrDatoFunc.AppendLine("                   OR");
            LejerOrdinaerPrDatoFunc.AppendLine("                   EXISTS (SELECT *");
            LejerOrdinaerPrDatoFunc.AppendLine("                           FROM   StrListToTable(@OpkrTyper, ';') ");
            LejerOrdinaerPrDatoFunc.AppendLine("                           WHERE  String = OL.OpkrTypeNr ))");
            LejerOrdinaerPrDatoFunc.AppendLine("            ");
            LejerOrdinaerPrDatoFunc.AppendLine("            AND  ( @OpkrTypeGruppe IS NULL");
            LejerOrdinaerPrDatoFunc.AppendLine("                   OR");
            LejerOrdinaerPrDatoFunc.AppendLine("                   EXISTS (SELECT *");
            LejerOrdinaerPrDatoFunc.AppendLine("                           FROM   OpkrTypeGruppe G (NOLOCK)");
            LejerOrdinaerPrDatoFunc.AppendLine("                           WHERE  G.OpkrTypeNr                            = OL.OpkrTypeNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                             AND  G.OpkrTypeGruppe                        = @OpkrTypeGruppe");
            LejerOrdinaerPrDatoFunc.AppendLine("                             AND  COALESCE(G.SelskabNr    , L.SelskabNr)  = L.SelskabNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                             AND  COALESCE(G.EjendomNr    , L.EjendomNr)  = L.EjendomNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                             AND  COALESCE(G.LejemaalNr   , L.LejemaalNr) = L.LejemaalNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                             AND  COALESCE(G.LejerNr      , L.LejerNr)    = L.LejerNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                             AND  ( G.VarslingsType IS NULL");
            LejerOrdinaerPrDatoFunc.AppendLine("                                    OR");
            LejerOrdinaerPrDatoFunc.AppendLine("                                    EXISTS (SELECT *");
            LejerOrdinaerPrDatoFunc.AppendLine("                                            FROM   KodeKrydsRef (NOLOCK)");
            LejerOrdinaerPrDatoFunc.AppendLine("                                            WHERE  KodeIdFra =  LM.VarslingsGruppe");
            LejerOrdinaerPrDatoFunc.AppendLine("                                              AND  KodeIdTil =  G.VarslingsType))");
            LejerOrdinaerPrDatoFunc.AppendLine("                             AND  MedtagJN                                = 'J'");
            LejerOrdinaerPrDatoFunc.AppendLine("                             AND  NOT EXISTS (SELECT *");
            LejerOrdinaerPrDatoFunc.AppendLine("                                              FROM   OpkrTypeGruppe (NOLOCK)");
            LejerOrdinaerPrDatoFunc.AppendLine("                                              WHERE  OpkrTypeNr                         = G.OpkrTypeNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                                                AND  OpkrTypeGruppe                     = G.OpkrTypeGruppe");
            LejerOrdinaerPrDatoFunc.AppendLine("                                                AND  COALESCE(SelskabNr , L.SelskabNr)  = L.SelskabNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                                                AND  COALESCE(EjendomNr , L.EjendomNr)  = L.EjendomNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                                                AND  COALESCE(LejemaalNr, L.LejemaalNr) = L.LejemaalNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                                                AND  COALESCE(LejerNr   , L.LejerNr)    = L.LejerNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                                                AND  ( VarslingsType IS NULL");
            LejerOrdinaerPrDatoFunc.AppendLine("                                                       OR");
            LejerOrdinaerPrDatoFunc.AppendLine("                                                       EXISTS (SELECT *");
            LejerOrdinaerPrDatoFunc.AppendLine("                                                               FROM   KodeKrydsRef (NOLOCK)");
            LejerOrdinaerPrDatoFunc.AppendLine("                                                               WHERE  KodeIdFra =  LM.VarslingsGruppe");
            LejerOrdinaerPrDatoFunc.AppendLine("                                                                 AND  KodeIdTil =  VarslingsType))");
            LejerOrdinaerPrDatoFunc.AppendLine("                                                AND  Niveau                             > G.Niveau)))");
            LejerOrdinaerPrDatoFunc.AppendLine("  ");

            // Unlike GetOrdinaerPrDato, this subquery has no TilknytNiveau > condition. A line not
            // at TilknytNiveau 14 is kept only when this Lejer has no recurring
            // BogforingsNiveau-14 line of the same type, in force on @Dato, whose RealiseretJN
            // equals @RealiseretJN. The outer line itself can be such a line (exact LejerNr,
            // matching flag), and in that case it passes only at TilknytNiveau 14.
            LejerOrdinaerPrDatoFunc.AppendLine("  AND  ( TilknytNiveau = 14");
            LejerOrdinaerPrDatoFunc.AppendLine("         OR");
            LejerOrdinaerPrDatoFunc.AppendLine("         NOT EXISTS (SELECT *");
            LejerOrdinaerPrDatoFunc.AppendLine("                     FROM   OpkrLin (NOLOCK)");
            LejerOrdinaerPrDatoFunc.AppendLine("                     WHERE  SelskabNr         = L.SelskabNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                       AND  EjendomNr         = L.EjendomNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                       AND  LejemaalNr        = L.LejemaalNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                       AND  LejerNr           = L.LejerNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                       AND  OpkrTypeNr        = OL.OpkrTypeNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                       AND  StartDato        <= @Dato");
            LejerOrdinaerPrDatoFunc.AppendLine("                       AND  @Dato <= COALESCE(SlutDato, @Dato)");
            // When @RealiseretJN is NULL this equality is never true, so the subquery finds
            // nothing and the NOT EXISTS passes; the same holds in the supersession test below.
            LejerOrdinaerPrDatoFunc.AppendLine("                       AND  RealiseretJN  = @RealiseretJN");
            LejerOrdinaerPrDatoFunc.AppendLine("                     AND  BogforingsNiveau  = 14");
            LejerOrdinaerPrDatoFunc.AppendLine("                       AND  EngangsOpkrJN     = 'N'))");

            LejerOrdinaerPrDatoFunc.AppendLine("  ");
            // Drops the line when a later-starting line of the same type and TilknytNiveau is in
            // force on @Dato with RealiseretJN equal to @RealiseretJN. That later line may belong
            // to this Lejer or have a NULL LejerNr.
            LejerOrdinaerPrDatoFunc.AppendLine("  AND  NOT EXISTS (SELECT *");
            LejerOrdinaerPrDatoFunc.AppendLine("                   FROM   OpkrLin (NOLOCK)");
            LejerOrdinaerPrDatoFunc.AppendLine("                   WHERE  L.SelskabNr  = SelskabNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                     AND  L.EjendomNr       = EjendomNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                     AND  L.LejemaalNr      = LejemaalNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                     AND  L.LejerNr         = COALESCE(LejerNr, L.LejerNr)");

            LejerOrdinaerPrDatoFunc.AppendLine("                     AND  TilknytNiveau     = OL.TilknytNiveau");
            LejerOrdinaerPrDatoFunc.AppendLine("                     AND  OpkrTypeNr        = OL.OpkrTypeNr");
            LejerOrdinaerPrDatoFunc.AppendLine("                     AND  StartDato         > OL.StartDato");
            LejerOrdinaerPrDatoFunc.AppendLine("                     AND  StartDato        <= @Dato");
            LejerOrdinaerPrDatoFunc.AppendLine("                     AND  @Dato <= COALESCE(SlutDato, @Dato)");
            LejerOrdinaerPrDatoFunc.AppendLine("                       AND  RealiseretJN  = @RealiseretJN");
            LejerOrdinaerPrDatoFunc.AppendLine("                     AND  BogforingsNiveau  = 14");
            LejerOrdinaerPrDatoFunc.AppendLine("                    AND  EngangsOpkrJN     = 'N')");
            LejerOrdinaerPrDatoFunc.AppendLine(")");
            // Uses the same per-term division and rounding as the first function, so @TermPrAar
            // must not be 0 here either.
            LejerOrdinaerPrDatoFunc.AppendLine("  RETURN ROUND(COALESCE(@Res, 0) / @TermPrAar, 2)");
            LejerOrdinaerPrDatoFunc.AppendLine("END");
            return LejerOrdinaerPrDatoFunc.ToString();
        }
        private string GetEngangOrdinaerPrDato()
        {
            System.Text.StringBuilder OrdinaerPrDatoEngang = new System.Text.StringBuilder();
            OrdinaerPrDatoEngang.AppendLine("--Version009");
            OrdinaerPrDatoEngang.AppendLine("Create FUNCTION [dbo].[DsBolig_LejerOrdinaerEngangPrDato](");
            OrdinaerPrDatoEngang.AppendLine("  @SelskabNr INT,");
            OrdinaerPrDatoEngang.AppendLine("  @EjendomNr INT,");
            OrdinaerPrDatoEngang.AppendLine("  @LejemaalNr INT,");
            OrdinaerPrDatoEngang.AppendLine("  @LejerNr INT,");
            OrdinaerPrDatoEngang.AppendLine("  @Dato DateTime,");
            OrdinaerPrDatoEngang.AppendLine("  @FraDato DateTime,");
            OrdinaerPrDatoEngang.AppendLine("  @TermPrAar INT,");
            OrdinaerPrDatoEngang.AppendLine("  @OpkrTyper VARCHAR(4000),");
            OrdinaerPrDatoEngang.AppendLine("  @OpkrTypeGruppe INT,");
            OrdinaerPrDatoEngang.AppendLine("  @RealiseretJN varchar(5))");
            OrdinaerPrDatoEngang.AppendLine("  RETURNS Decimal(18,2)");
            OrdinaerPrDatoEngang.AppendLine("AS BEGIN");
            OrdinaerPrDatoEngang.AppendLine("  DECLARE @Res DECIMAL(18,2)");
            OrdinaerPrDatoEngang.AppendLine("");
            OrdinaerPrDatoEngang.AppendLine("  IF @OpkrTyper = ''");
            OrdinaerPrDatoEngang.AppendLine("    SET @OpkrTyper = NULL");
            OrdinaerPrDatoEngang.AppendLine("  IF @OpkrTypeGruppe = 0");
            OrdinaerPrDatoEngang.AppendLine("    SET @OpkrTypeGruppe = NULL");
            OrdinaerPrDatoEngang.AppendLine("   declare @checkMonth int = DatePart(month,@FraDato)");
            OrdinaerPrDatoEngang.AppendLine("");
            // This is a plain sum: a one-off line counts in full on every @Dato inside its
            // StartDato–SlutDato range, whatever the month.
            OrdinaerPrDatoEngang.AppendLine("  SET @Res = (SELECT SUM(OL.Belob) ");
            OrdinaerPrDatoEngang.AppendLine("              FROM   Lejer         L  (NOLOCK)");
            OrdinaerPrDatoEngang.AppendLine("                     JOIN OpkrLin  OL (NOLOCK) ON ( L.SelskabNr  = OL.SelskabNr");
            OrdinaerPrDatoEngang.AppendLine("                                               AND  L.EjendomNr  = OL.EjendomNr");
            OrdinaerPrDatoEngang.AppendLine("                                               AND  L.LejemaalNr = OL.LejemaalNr");
            OrdinaerPrDatoEngang.AppendLine("                                               AND  L.LejerNr    = COALESCE(OL.LejerNr, L.LejerNr) )");
            OrdinaerPrDatoEngang.AppendLine("                     JOIN Lejemaal LM (NOLOCK) ON ( L.SelskabNr  = LM.SelskabNr");
            OrdinaerPrDatoEngang.AppendLine("                                               AND  L.EjendomNr  = LM.EjendomNr");
            OrdinaerPrDatoEngang.AppendLine("                                               AND  L.LejemaalNr = LM.LejemaalNr )");
            OrdinaerPrDatoEngang.AppendLine("                     JOIN OpkrType OT (NOLOCK) ON ( OL.OpkrTypeNr = OT.OpkrTypeNr )");
            OrdinaerPrDatoEngang.AppendLine("          WHERE  L.SelskabNr   = @SelskabNr");
            OrdinaerPrDatoEngang.AppendLine("            AND  L.EjendomNr   = @EjendomNr");
            OrdinaerPrDatoEngang.AppendLine("            AND  L.LejemaalNr  = @LejemaalNr ");
            OrdinaerPrDatoEngang.AppendLine("            AND  L.LejerNr     = @LejerNr");
            OrdinaerPrDatoEngang.AppendLine("            AND  OL.StartDato <= @Dato");
            OrdinaerPrDatoEngang.AppendLine("            AND  @Dato <= COALESCE(OL.SlutDato, @Dato)");
            OrdinaerPrDatoEngang.AppendLine("            AND  OL.BogforingsNiveau = 14");
            OrdinaerPrDatoEngang.AppendLine("            AND  OL.EngangsOpkrJN    = 'J'");
            OrdinaerPrDatoEngang.AppendLine("            AND  L.IndflytDato      >= COALESCE(OL.IndflyttetEfterDato, L.IndflytDato)");
            OrdinaerPrDatoEngang.AppendLine("            AND  OT.MedtagOpkrTypeILejeberegningJN = 'J'");
            OrdinaerPrDatoEngang.AppendLine("            ");
            OrdinaerPrDatoEngang.AppendLine("            AND  ( @OpkrTyper IS NULL");
            OrdinaerPrDatoEngang.AppendLine("                   OR");
            OrdinaerPrDatoEngang.AppendLine("                   EXISTS (SELECT *");
            OrdinaerPrDatoEngang.AppendLine("                           FROM   StrListToTable(@OpkrTyper, ';') ");
            OrdinaerPrDatoEngang.AppendLine("                           WHERE  String = OL.OpkrTypeNr ))");
            OrdinaerPrDatoEngang.AppendLine("            ");
            OrdinaerPrDatoEngang.AppendLine("            AND  ( @OpkrTypeGruppe IS NULL");
            OrdinaerPrDatoEngang.AppendLine("                   OR");
            OrdinaerPrDatoEngang.AppendLine("                   EXISTS (SELECT *");
            OrdinaerPrDatoEngang.AppendLine("                           FROM   OpkrTypeGruppe G (NOLOCK)");
            OrdinaerPrDatoEngang.AppendLine("                           WHERE  G.OpkrTypeNr                            = OL.OpkrTypeNr");
            OrdinaerPrDatoEngang.AppendLine("                             AND  G.OpkrTypeGruppe                        = @OpkrTypeGruppe");
            OrdinaerPrDatoEngang.AppendLine("                             AND  COALESCE(G.SelskabNr    , L.SelskabNr)  = L.SelskabNr");
            OrdinaerPrDatoEngang.AppendLine("                             AND  COALESCE(G.EjendomNr    , L.EjendomNr)  = L.EjendomNr");
            OrdinaerPrDatoEngang.AppendLine("                             AND  COALESCE(G.LejemaalNr   , L.LejemaalNr) = L.LejemaalNr");
            OrdinaerPrDatoEngang.AppendLine("                             AND  COALESCE(G.LejerNr      , L.LejerNr)    = L.LejerNr");
            OrdinaerPrDatoEngang.AppendLine("                             AND  ( G.VarslingsType IS NULL");
            OrdinaerPrDatoEngang.AppendLine("                                    OR");
            OrdinaerPrDatoEngang.AppendLine("                                    EXISTS (SELECT *");
            OrdinaerPrDatoEngang.AppendLine("                                            FROM   KodeKrydsRef (NOLOCK)");
            OrdinaerPrDatoEngang.AppendLine("                                            WHERE  KodeIdFra =  LM.VarslingsGruppe");
            OrdinaerPrDatoEngang.AppendLine("                                              AND  KodeIdTil =  G.VarslingsType))");
            OrdinaerPrDatoEngang.AppendLine("                             AND  MedtagJN                                = 'J'");
            OrdinaerPrDatoEngang.AppendLine("                             AND  NOT EXISTS (SELECT *");
            OrdinaerPrDatoEngang.AppendLine("                                              FROM   OpkrTypeGruppe (NOLOCK)");
            OrdinaerPrDatoEngang.AppendLine("                                              WHERE  OpkrTypeNr                         = G.OpkrTypeNr");
            OrdinaerPrDatoEngang.AppendLine("                                                AND  OpkrTypeGruppe                     = G.OpkrTypeGruppe");
            OrdinaerPrDatoEngang.AppendLine("                                                AND  COALESCE(SelskabNr , L.SelskabNr)  = L.SelskabNr");
            OrdinaerPrDatoEngang.AppendLine("                                                AND  COALESCE(EjendomNr , L.EjendomNr)  = L.EjendomNr");
            OrdinaerPrDatoEngang.AppendLine("                                                AND  COALESCE(LejemaalNr, L.LejemaalNr) = L.LejemaalNr");
            OrdinaerPrDatoEngang.AppendLine("                                                AND  COALESCE(LejerNr   , L.LejerNr)    = L.LejerNr");
            OrdinaerPrDatoEngang.AppendLine("                                                AND  ( VarslingsType IS NULL");
            OrdinaerPrDatoEngang.AppendLine("                                                       OR");
            OrdinaerPrDatoEngang.AppendLine("                                                       EXISTS (SELECT *");
            OrdinaerPrDatoEngang.AppendLine("                                                               FROM   KodeKrydsRef (NOLOCK)");
            OrdinaerPrDatoEngang.AppendLine("                                                               WHERE  KodeIdFra =  LM.VarslingsGruppe");
            OrdinaerPrDatoEngang.AppendLine("                                                                 AND  KodeIdTil =  VarslingsType))");
            OrdinaerPrDatoEngang.AppendLine("                                                AND  Niveau                             > G.Niveau)))");
            OrdinaerPrDatoEngang.AppendLine("  ");
            // Precedence for one-off lines: a line below TilknytNiveau 14 is dropped when this
            // Lejer (exact LejerNr) has a BogforingsNiveau-14 one-off line of the same type at
            // TilknytNiveau 14 in force on @Dato. Example: one-off lines of one type at
            // TilknytNiveau 12 and 14 leave only the 14 line.
            OrdinaerPrDatoEngang.AppendLine("  AND  ( TilknytNiveau = 14");
            OrdinaerPrDatoEngang.AppendLine("         OR");
            OrdinaerPrDatoEngang.AppendLine("         NOT EXISTS (SELECT *");
            OrdinaerPrDatoEngang.AppendLine("                     FROM   OpkrLin (NOLOCK)");
            OrdinaerPrDatoEngang.AppendLine("                     WHERE  SelskabNr         = L.SelskabNr");
            OrdinaerPrDatoEngang.AppendLine("                       AND  EjendomNr         = L.EjendomNr");
            OrdinaerPrDatoEngang.AppendLine("                       AND  LejemaalNr        = L.LejemaalNr");
            OrdinaerPrDatoEngang.AppendLine("                       AND  LejerNr           = L.LejerNr");
            OrdinaerPrDatoEngang.AppendLine("                       AND  OpkrTypeNr        = OL.OpkrTypeNr");
            OrdinaerPrDatoEngang.AppendLine("                       AND  StartDato        <= @Dato");
            OrdinaerPrDatoEngang.AppendLine("                       AND  @Dato <= COALESCE(SlutDato, @Dato)");
            OrdinaerPrDatoEngang.AppendLine("                       AND  BogforingsNiveau  = 14");
            OrdinaerPrDatoEngang.AppendLine("                       AND  TilknytNiveau     = 14");
            OrdinaerPrDatoEngang.AppendLine("                       AND  EngangsOpkrJN     = 'J'))");
            OrdinaerPrDatoEngang.AppendLine("  ");
            // Supersession among one-off lines: the line is dropped when a later-starting one-off
            // line of the same type and TilknytNiveau is in force on @Dato. That later line may
            // belong to this Lejer or have a NULL LejerNr.
            OrdinaerPrDatoEngang.AppendLine("  AND  NOT EXISTS (SELECT *");
            OrdinaerPrDatoEngang.AppendLine("                   FROM   OpkrLin (NOLOCK)");
            OrdinaerPrDatoEngang.AppendLine("                   WHERE  L.SelskabNr  = SelskabNr");
            OrdinaerPrDatoEngang.AppendLine("                     AND  L.EjendomNr       = EjendomNr");
            OrdinaerPrDatoEngang.AppendLine("                     AND  L.LejemaalNr      = LejemaalNr");
            OrdinaerPrDatoEngang.AppendLine("                     AND  L.LejerNr         = COALESCE(LejerNr, L.LejerNr)");
            OrdinaerPrDatoEngang.AppendLine("                     AND  TilknytNiveau     = OL.TilknytNiveau");
            OrdinaerPrDatoEngang.AppendLine("                     AND  OpkrTypeNr        = OL.OpkrTypeNr");
            OrdinaerPrDatoEngang.AppendLine("                     AND  StartDato         > OL.StartDato");
            OrdinaerPrDatoEngang.AppendLine("                     AND  StartDato        <= @Dato");
            OrdinaerPrDatoEngang.AppendLine("                     AND  @Dato <= COALESCE(SlutDato, @Dato)");
            OrdinaerPrDatoEngang.AppendLine("                     AND  BogforingsNiveau  = 14");
            OrdinaerPrDatoEngang.AppendLine("                    AND  EngangsOpkrJN     = 'J')");
            OrdinaerPrDatoEngang.AppendLine(")");
            // Returns the whole rounded sum, not a per-term share, and 0 when no line qualifies.
            OrdinaerPrDatoEngang.AppendLine("  RETURN ROUND(COALESCE(@Res, 0), 2)");
            OrdinaerPrDatoEngang.AppendLine("END");
            return OrdinaerPrDatoEngang.ToString();
        }
    }
}
