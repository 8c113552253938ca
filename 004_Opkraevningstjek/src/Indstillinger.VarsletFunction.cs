/*
 * Builds, as one string, the T-SQL script that creates the scalar function dbo.Dsfn_GetVarling,
 * and returns it without running it. The function takes the amount from
 * dbo.DSBolig_LejerOrdinaerPrDato for one tenant and scales it by a factor chosen from the term
 * count, the move-in and move-out dates and a day-count group read from table Kode through
 * @DageKonv. For 12 terms it prorates within the @fradato to @tildato window. For 6, 4, 3, 2 or 1
 * terms it first checks whether the month of @fradato is a charging month counted from
 * @Opkrstdstartdato. It then prorates against @periodefradato to @periodetildato.
 */
using System.Windows.Forms;
namespace Opkraevningstjek
{
    public partial class Indstillinger
    {
        #region Metoder

        /// <summary>
        /// Takes no input and reads no state, so every call returns the same script text. It is
        /// assembled line by line, and the SQL comments inside it are kept verbatim.
        /// </summary>
        private string GetVarsletFunkSql()
        {
            // AppendLine ends each fragment with Environment.NewLine, so the "--" comments inside
            // the script end at their own line and do not swallow the SQL after them.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // A SQL comment ahead of CREATE FUNCTION is allowed, because CREATE FUNCTION must be
            // the first statement of its batch and comments do not count as statements.
            sb.AppendLine("--Version013");
            sb.AppendLine("CREATE FUNCTION [dbo].[Dsfn_GetVarling]");
            // Every parameter is required by the signature. The three key numbers and @LejerNr,
            // @OpkrTypeNr and @RealiseretJN are passed on unchanged to
            // dbo.DSBolig_LejerOrdinaerPrDato. Only the dates, @DageKonv and the term count steer
            // the proration.
            sb.AppendLine("(@SelskabNr            INT, ");
            sb.AppendLine("                                @EjendomNr            INT, ");
            sb.AppendLine("                                @LejemaalNr           INT, ");
            sb.AppendLine("                                @LejerNr              INT, ");
            sb.AppendLine("                                @DageKonv             INT, ");
            sb.AppendLine("                                @OpkrStdAntalTerminer INT, ");
            sb.AppendLine("                                @Opkrstdstartdato     DATETIME, ");
            sb.AppendLine("                                @IndflytDato          DATETIME, ");
            sb.AppendLine("                                @FraFlytFrigordato    DATETIME, ");
            sb.AppendLine("                                @fradato              DATETIME, ");
            sb.AppendLine("                                @tildato              DATETIME, ");
            sb.AppendLine("                                @periodefradato              DATETIME, ");
            sb.AppendLine("                                @periodetildato              DATETIME, ");
            sb.AppendLine("                                @OpkrTypeNr           VARCHAR(MAX),");
            sb.AppendLine("                                @RealiseretJN           VARCHAR(5))");
            sb.AppendLine("RETURNS DECIMAL(18, 2)");
            sb.AppendLine("AS");
            sb.AppendLine("     BEGIN");
            // Assigning to DECIMAL(18, 2) rounds each prorated product to two decimals, for
            // example 1000 * 16 / 31 becomes 516.13.
            sb.AppendLine("         DECLARE @result DECIMAL(18, 2);");
            // A NULL term count is treated as 12. All six IF blocks test the same coalesced value,
            // so at most one sets @result. For any other count none runs and @result, never
            // assigned, is returned as NULL.
            sb.AppendLine("\t\t if (COALESCE(@OpkrStdAntalTerminer, 12) = 12)");
            sb.AppendLine("\t\t begin");
            sb.AppendLine("\t\t\t SET @result =  CASE --IndflytDato");
            sb.AppendLine("");
            // With no move-out date the comparison is against @tildato. So moving in on @tildato
            // itself, e.g. 31 March in a 1 to 31 March window, gives 0.
            sb.AppendLine("\t\t\t\t\t\t\t\t\t\t WHEN @IndflytDato >= COALESCE(@FraFlytFrigordato, @tildato)");
            sb.AppendLine("\t\t\t\t\t\t\t\t\t\t THEN 0 --fraflyttet før indflyttet");
            sb.AppendLine("");
            // Reached only when move-in is before the move-out date (or @tildato), so a move-in on
            // or before the window start counts as present from @fradato.
            sb.AppendLine("\t\t\t\t\t\t\t\t\t\t WHEN @IndflytDato <= @fradato");
            sb.AppendLine("\t\t\t\t\t\t\t\t\t\t THEN  --indflyttet før måned start");
            sb.AppendLine("\t\t\t\t\t\t\t\t\t CASE");
            // A missing move-out date coalesces to @tildato and passes this test, as does a
            // move-out exactly on @tildato. Both give the full amount.
            sb.AppendLine("\t\t\t\t\t\t\t\t\t\t WHEN COALESCE(@FraFlytFrigordato, @tildato) >= @tildato");
            sb.AppendLine("\t\t\t\t\t\t\t\t\t\t THEN --udflyttet efter måned slut");
            sb.AppendLine("");
            // Full amount, unscaled. The term count is coalesced to 12 here too, so the called
            // function sees the same count that chose this block.
            sb.AppendLine("\t\t\t\t\t\t\t\t\t dbo.DSBolig_LejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN)");
            sb.AppendLine("\t\t\t\t\t\t\t\t\t\t ELSE dbo.DSBolig_LejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL,@RealiseretJN) * (CASE COALESCE(");
            sb.AppendLine("\t\t\t (");
            // The inner coalesce turns both a missing Kode row and a NULL Kodetabelgruppe into 1.
            // An unmatched @DageKonv therefore lands on group 1 and gives the flat half.
            sb.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sb.AppendLine("\t\t\t\t FROM Kode(NOLOCK)");
            sb.AppendLine("\t\t\t\t WHERE kodeid = @DageKonv),1)");
            sb.AppendLine("\t\t\t ), 0)");
            // Group 1 is a flat half of the amount, whatever the dates. Group 2 counts the tenant's
            // days in the month, the move-out day included, over 30 days. For example, with @fradato
            // on 1 March and move-out on 15 March, the factor is 15 / 30 = 0.5. Group 8 divides by
            // the days of the month: 1 to 31 March is 31 days, so the factor is 15 / 31. Any other
            // group gives the full amount.
            sb.AppendLine("\t\t\t\t\tWHEN 1");
            sb.AppendLine("\t\t\t\t\tTHEN 0.5");
            sb.AppendLine("\t\t\t\t\tWHEN 2");
            sb.AppendLine("\t\t\t\t\tTHEN((DATEDIFF(day, @fradato, @FraFlytFrigordato) + 1) * 1.0) / 30.0");
            sb.AppendLine("\t\t\t\t\tWHEN 8");
            sb.AppendLine("\t\t\t\t\tTHEN((DATEDIFF(day, @fradato, @FraFlytFrigordato) + 1) * 1.0) / ((DATEDIFF(day, @fradato, @tildato) + 1) * 1.0)");
            sb.AppendLine("\t\t\t\t\tELSE 1");
            sb.AppendLine("\t\t\t\t\tEND)");
            sb.AppendLine("\t\t\t\t\t\t\t\t\t END");
            // Only reached when move-in is strictly after @fradato and still before the move-out
            // date or @tildato.
            sb.AppendLine("\t\t\t\t\t\t\t\t\t\t WHEN @IndflytDato > @fradato");
            sb.AppendLine("\t\t\t\t\t\t\t\t\t\t THEN  --indflyttet efter måned start");
            sb.AppendLine("");
            sb.AppendLine("\t\t\t CASE");
            // A move-in on or after @tildato still gives 0 here when a later move-out date let it
            // past the first WHEN.
            sb.AppendLine(" WHEN @IndflytDato >= @tildato");
            sb.AppendLine("\t\t\t\t THEN 0");
            // A move-in within the month is prorated from the move-in to the move-out, or to
            // @tildato when the tenant stays past it. The factor comes from the same day-count
            // group lookup as in the move-out branch.
            sb.AppendLine("\t\t\t\t ELSE");
            sb.AppendLine("\t\t\t dbo.DSBolig_LejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN) * (CASE COALESCE(");
            sb.AppendLine("\t\t\t (");
            sb.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sb.AppendLine("\t\t\t\t FROM Kode(NOLOCK)");
            sb.AppendLine("\t\t\t\t WHERE kodeid = @DageKonv),1)");
            sb.AppendLine("\t\t\t ), 0)");
            sb.AppendLine("\t\t\t\tWHEN 1");
            sb.AppendLine("\t\t\t\tTHEN 0.5");
            sb.AppendLine("\t\t\t\tWHEN 2");
            // The end day is the move-out date if it is before @tildato, otherwise @tildato. A
            // NULL move-out makes the comparison not true, so @tildato is used. Example: move-in
            // 16 March, no move-out, window ending 31 March gives 15 + 1 = 16 days, and 16 / 30 is
            // about 0.53.
            sb.AppendLine("\t\t\t\tTHEN ((DATEDIFF(day, @IndflytDato, CASE WHEN @FraFlytFrigordato < @tildato THEN @FraFlytFrigordato ELSE @tildato END) + 1) * 1.0) / 30.0");
            sb.AppendLine("\t\t\t\tWHEN 8");
            // The same 16 days over the 31 days from 1 to 31 March give 16 / 31, about 0.52.
            sb.AppendLine("\t\t\t\tTHEN((DATEDIFF(day, @IndflytDato, CASE WHEN @FraFlytFrigordato < @tildato THEN @FraFlytFrigordato ELSE @tildato END) + 1) * 1.0) / ((DATEDIFF(day, @fradato, @tildato) + 1) * 1.0)");
            sb.AppendLine("\t\t\t\tELSE 1");
            sb.AppendLine("\t\t\tEND)");
            sb.AppendLine("\t\t\t END");
            // Neither comparison above is true when @IndflytDato or @fradato is NULL. For example,
            // a NULL move-in date falls through to this full, unprorated amount.
            sb.AppendLine("\t\t\t\tELSE dbo.DSBolig_LejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato, @periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN)");
            sb.AppendLine("\t\t\t\tEND");
            sb.AppendLine("");
            sb.AppendLine("     END ");
            sb.AppendLine("\t");
            // Six terms: the tenant is charged every second month, counted from the month of
            // @Opkrstdstartdato.
            sb.AppendLine("\tIF (COALESCE(@OpkrStdAntalTerminer, 12) = 6)");
            sb.AppendLine("\tBEGIN");
            sb.AppendLine("\t\tSET @result = CASE");
            // The list holds the @fradato month plus 0, 2, …, 10, all mod 12, so the test holds
            // when both months have the same parity. Example: start in January (1), @fradato in
            // March gives {3,5,7,9,11,1}, which contains 1, so it charges. @fradato in February
            // gives {2,4,6,8,10,0}, so the result is 0. A NULL start date makes the test not true
            // and also gives 0.
            sb.AppendLine("\t\t\tWHEN DATEPART(month, @Opkrstdstartdato) % 12 IN(((DATEPART(month, @fradato) + 0) % 12), ((DATEPART(month, @fradato) + 2) % 12), ((DATEPART(month, @fradato) + 4) % 12), ((DATEPART(month, @fradato) + 6) % 12), ((DATEPART(month, @fradato) + 8) % 12), ((DATEPART(month, @fradato) + 10) % 12))");
            sb.AppendLine("\t\t\tTHEN \t\t\t");
            // The base amount is fetched with the same arguments as in the monthly block. Only the
            // multiplier after it differs between term counts.
            sb.AppendLine("\t\t\t     dbo.DSBolig_LejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato, @periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN)");
            sb.AppendLine("\t\t\t\t *");
            // Move-out is tested before move-in. A tenant who moves both in and out within the
            // period gets only the move-out factor. A NULL move-out coalesces to @periodetildato
            // and fails this test.
            sb.AppendLine("\t\t\t\t\t       (CASE WHEN COALESCE(@FraFlytFrigordato, @periodetildato) < @periodetildato THEN ");
            sb.AppendLine("\t\t\t\t\t\t\t\t(CASE COALESCE(");
            sb.AppendLine("\t\t\t\t\t\t\t\t (");
            sb.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sb.AppendLine("\t\t\t\t FROM Kode(NOLOCK)");
            sb.AppendLine("\t\t\t\t WHERE kodeid = @DageKonv),1)");
            sb.AppendLine("\t\t\t ), 0)");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tWHEN 1");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tTHEN 0.5");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tWHEN 2");
            // The divisor 60 is 30 days times the 2 months per term. The count runs from the
            // move-out date to @periodetildato with no +1. Example: move-out 1 March, period
            // ending 31 March gives 30 / 60 = 0.5.
            sb.AppendLine("\t\t\t\t\t\t\t\t\tTHEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / 60.0");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tWHEN 8");
            // Group 8 divides the day count by itself, so the factor is 1 for any nonzero count
            // and the amount is not reduced.
            sb.AppendLine("\t\t\t\t\t\t\t\t\tTHEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / (DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0)");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tELSE 1");
            sb.AppendLine("\t\t\t\t\t\t\t\tEND)");
            // Only a move-in strictly after @periodefradato is prorated. A move-in on the period
            // start day falls to the ELSE and pays in full.
            sb.AppendLine("\t\t\t\t\t\t      WHEN @IndflytDato > @periodefradato THEN ");
            sb.AppendLine("\t\t\t\t\t\t\t  (CASE COALESCE(");
            sb.AppendLine("\t\t\t (");
            sb.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sb.AppendLine("\t\t\t\t FROM Kode(NOLOCK)");
            sb.AppendLine("\t\t\t\t WHERE kodeid = @DageKonv),1)");
            sb.AppendLine("\t\t\t ), 0)");
            sb.AppendLine("\t\t\t\tWHEN 1");
            sb.AppendLine("\t\t\t\tTHEN 0.5");
            sb.AppendLine("\t\t\t\tWHEN 2");
            sb.AppendLine("\t\t\t\tTHEN (DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / 60.0");
            sb.AppendLine("\t\t\t\tWHEN 8");
            sb.AppendLine("\t\t\t\tTHEN(DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / (DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0)");
            sb.AppendLine("\t\t\t\tELSE 1");
            sb.AppendLine("\t\t\tEND)");
            // Neither move-out nor move-in inside the period: factor 1, the full amount.
            sb.AppendLine("\t\t\t\t\t\t   ELSE 1 END)");
            // The @fradato month is not a charging month for this term count, so nothing is due.
            sb.AppendLine("\t\t\tELSE 0");
            sb.AppendLine("\t\t\tEND");
            sb.AppendLine("\t\t");
            sb.AppendLine("\tEND");
            sb.AppendLine("");
            sb.AppendLine("");
            // Four terms: charging months repeat every 3 months from the month of
            // @Opkrstdstartdato.
            sb.AppendLine("\tIF (COALESCE(@OpkrStdAntalTerminer, 12) = 4)");
            sb.AppendLine("\tBEGIN");
            sb.AppendLine("\t\tSET @result =");
            sb.AppendLine("\t\t\tCASE");
            // Example: start in February (2). @fradato in May gives {5,8,11,2}, which contains 2,
            // so it charges. @fradato in June gives {6,9,0,3}, which gives 0.
            sb.AppendLine("\t\t\t\t\t WHEN DATEPART(month, @Opkrstdstartdato) % 12 IN(((DATEPART(month, @fradato) + 0) % 12), ((DATEPART(month, @fradato) + 3) % 12), ((DATEPART(month, @fradato) + 6) % 12), ((DATEPART(month, @fradato) + 9) % 12))");
            sb.AppendLine("\t\t\t\t\t   THEN dbo.DSBolig_LejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN)*");
            sb.AppendLine("\t\t\t\t\t       (CASE WHEN COALESCE(@FraFlytFrigordato, @periodetildato) < @periodetildato THEN ");
            sb.AppendLine("\t\t\t\t\t\t\t\t(CASE COALESCE(");
            sb.AppendLine("\t\t\t\t\t\t\t\t (");
            sb.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sb.AppendLine("\t\t\t\t FROM Kode(NOLOCK)");
            sb.AppendLine("\t\t\t\t WHERE kodeid = @DageKonv),1)");
            sb.AppendLine("\t\t\t ), 0)");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tWHEN 1");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tTHEN 0.5");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tWHEN 2");
            // 90 is 30 days times the 3 months per term. The rest of this multiplier follows the
            // six-term block.
            sb.AppendLine("\t\t\t\t\t\t\t\t\tTHEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / 90.0");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tWHEN 8");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tTHEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / (DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0)");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tELSE 1");
            sb.AppendLine("\t\t\t\t\t\t\t\tEND)");
            sb.AppendLine("\t\t\t\t\t\t      WHEN @IndflytDato > @periodefradato THEN ");
            sb.AppendLine("\t\t\t\t\t\t\t  (CASE COALESCE(");
            sb.AppendLine("\t\t\t (");
            sb.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sb.AppendLine("\t\t\t\t FROM Kode(NOLOCK)");
            sb.AppendLine("\t\t\t\t WHERE kodeid = @DageKonv),1)");
            sb.AppendLine("\t\t\t ), 0)");
            sb.AppendLine("\t\t\t\tWHEN 1");
            sb.AppendLine("\t\t\t\tTHEN 0.5");
            sb.AppendLine("\t\t\t\tWHEN 2");
            // Move-in proration for four terms, on the same 90-day basis, counting from
            // @IndflytDato to @periodetildato.
            sb.AppendLine("\t\t\t\tTHEN (DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / 90.0");
            sb.AppendLine("\t\t\t\tWHEN 8");
            sb.AppendLine("\t\t\t\tTHEN(DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / (DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0)");
            sb.AppendLine("\t\t\t\tELSE 1");
            sb.AppendLine("\t\t\tEND)");
            sb.AppendLine("\t\t\t\t\t\t   ELSE 1 END)");
            sb.AppendLine("\t\t\t\t\t ELSE 0");
            sb.AppendLine("\t\t\t\t END");
            sb.AppendLine("    END");
            // Three terms: charging months repeat every 4 months.
            sb.AppendLine("    IF (COALESCE(@OpkrStdAntalTerminer, 12) = 3)");
            sb.AppendLine("\tBEGIN");
            sb.AppendLine("\t\tSET @result =  CASE");
            // Example: start in January (1), @fradato in September gives {9,1,5}, which contains
            // 1, so it charges. @fradato in October gives {10,2,6}, which gives 0.
            sb.AppendLine("\t\t\t\t\t WHEN DATEPART(month, @Opkrstdstartdato) % 12 IN(((DATEPART(month, @fradato) + 0) % 12), ((DATEPART(month, @fradato) + 4) % 12), ((DATEPART(month, @fradato) + 8) % 12))");
            sb.AppendLine("\t\t\t\t\t THEN dbo.DSBolig_LejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL ,@RealiseretJN)");
            sb.AppendLine("\t\t\t\t\t *");
            sb.AppendLine("\t\t\t\t\t       (CASE WHEN COALESCE(@FraFlytFrigordato, @periodetildato) < @periodetildato THEN ");
            sb.AppendLine("\t\t\t\t\t\t\t\t(CASE COALESCE(");
            sb.AppendLine("\t\t\t\t\t\t\t\t (");
            sb.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sb.AppendLine("\t\t\t\t FROM Kode(NOLOCK)");
            sb.AppendLine("\t\t\t\t WHERE kodeid = @DageKonv),1)");
            sb.AppendLine("\t\t\t ), 0)");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tWHEN 1");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tTHEN 0.5");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tWHEN 2");
            // 120 is 30 days times the 4 months per term.
            sb.AppendLine("\t\t\t\t\t\t\t\t\tTHEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / 120.0");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tWHEN 8");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tTHEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / (DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0)");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tELSE 1");
            sb.AppendLine("\t\t\t\t\t\t\t\tEND)");
            sb.AppendLine("\t\t\t\t\t\t      WHEN @IndflytDato > @periodefradato THEN ");
            sb.AppendLine("\t\t\t\t\t\t\t  (CASE COALESCE(");
            sb.AppendLine("\t\t\t (");
            sb.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sb.AppendLine("\t\t\t\t FROM Kode(NOLOCK)");
            sb.AppendLine("\t\t\t\t WHERE kodeid = @DageKonv),1)");
            sb.AppendLine("\t\t\t ), 0)");
            sb.AppendLine("\t\t\t\tWHEN 1");
            sb.AppendLine("\t\t\t\tTHEN 0.5");
            sb.AppendLine("\t\t\t\tWHEN 2");
            sb.AppendLine("\t\t\t\tTHEN(DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / 120.0");
            sb.AppendLine("\t\t\t\tWHEN 8");
            sb.AppendLine("\t\t\t\tTHEN(DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / (DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0)");
            sb.AppendLine("\t\t\t\tELSE 1");
            sb.AppendLine("\t\t\tEND)");
            sb.AppendLine("\t\t\t\t\t\t   ELSE 1 END)");
            sb.AppendLine("\t\t\t\t\t ELSE 0");
            sb.AppendLine("\t\t\t\t END");
            sb.AppendLine("\t\t");
            sb.AppendLine("\tEND");
            // Two terms: the @fradato month and the month six later charge.
            sb.AppendLine("    IF (COALESCE(@OpkrStdAntalTerminer, 12) = 2)");
            sb.AppendLine("\tBEGIN");
            sb.AppendLine("\t\tSET @result = CASE");
            // Example: start in December (12 mod 12 = 0), @fradato in June gives {6,0}, which
            // contains 0, so it charges. @fradato in July gives {7,1}, which gives 0.
            sb.AppendLine("\t\t\t\t\t WHEN DATEPART(month, @Opkrstdstartdato) % 12 IN(((DATEPART(month, @fradato) + 0) % 12), ((DATEPART(month, @fradato) + 6) % 12))");
            sb.AppendLine("\t\t\t\t\t THEN dbo.DSBolig_LejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN)*");
            sb.AppendLine("\t\t\t\t\t       (CASE WHEN COALESCE(@FraFlytFrigordato, @periodetildato) < @periodetildato THEN ");
            sb.AppendLine("\t\t\t\t\t\t\t\t(CASE COALESCE(");
            sb.AppendLine("\t\t\t\t\t\t\t\t (");
            sb.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sb.AppendLine("\t\t\t\t FROM Kode(NOLOCK)");
            sb.AppendLine("\t\t\t\t WHERE kodeid = @DageKonv),1)");
            sb.AppendLine("\t\t\t ), 0)");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tWHEN 1");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tTHEN 0.5");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tWHEN 2");
            // 180 is 30 days times the 6 months per term.
            sb.AppendLine("\t\t\t\t\t\t\t\t\tTHEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / 180.0");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tWHEN 8");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tTHEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / (DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0)");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tELSE 1");
            sb.AppendLine("\t\t\t\t\t\t\t\tEND)");
            sb.AppendLine("\t\t\t\t\t\t      WHEN @IndflytDato > @periodefradato THEN ");
            sb.AppendLine("\t\t\t\t\t\t\t  (CASE COALESCE(");
            sb.AppendLine("\t\t\t (");
            sb.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sb.AppendLine("\t\t\t\t FROM Kode(NOLOCK)");
            sb.AppendLine("\t\t\t\t WHERE kodeid = @DageKonv),1)");
            sb.AppendLine("\t\t\t ), 0)");
            sb.AppendLine("\t\t\t\tWHEN 1");
            sb.AppendLine("\t\t\t\tTHEN 0.5");
            sb.AppendLine("\t\t\t\tWHEN 2");
            sb.AppendLine("\t\t\t\tTHEN(DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / 180.0");
            sb.AppendLine("\t\t\t\tWHEN 8");
            sb.AppendLine("\t\t\t\tTHEN(DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / (DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0)");
            sb.AppendLine("\t\t\t\tELSE 1");
            sb.AppendLine("\t\t\tEND)");
            sb.AppendLine("\t\t\t\t\t\t   ELSE 1 END)");
            sb.AppendLine("\t\t\t\t\t ELSE 0");
            sb.AppendLine("\t\t\t");
            sb.AppendLine("\t\tEND");
            sb.AppendLine("     END");
            // One term: only the month matching the month of @Opkrstdstartdato charges.
            sb.AppendLine("    IF (COALESCE(@OpkrStdAntalTerminer, 12) = 1)");
            sb.AppendLine("\tBEGIN");
            sb.AppendLine("\t\tSET @result =CASE");
            // A plain month comparison needs no mod 12, because there is only one charging month
            // in the year. A NULL start date makes it not true, giving 0.
            sb.AppendLine("\t\t\t\t\t WHEN DATEPART(month, @Opkrstdstartdato) = DATEPART(month, @fradato)");
            sb.AppendLine("\t\t\t\t\t THEN dbo.DSBolig_LejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN)*");
            sb.AppendLine("\t\t\t\t\t       (CASE WHEN COALESCE(@FraFlytFrigordato, @periodetildato) < @periodetildato THEN ");
            sb.AppendLine("\t\t\t\t\t\t\t\t(CASE COALESCE(");
            sb.AppendLine("\t\t\t\t\t\t\t\t (");
            sb.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sb.AppendLine("\t\t\t\t FROM Kode(NOLOCK)");
            sb.AppendLine("\t\t\t\t WHERE kodeid = @DageKonv),1)");
            sb.AppendLine("\t\t\t ), 0)");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tWHEN 1");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tTHEN 0.5");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tWHEN 2");
            // 360 is 30 days times 12 months. A move-out on 1 December with the period ending 31
            // December gives 30 / 360, about 0.08.
            sb.AppendLine("\t\t\t\t\t\t\t\t\tTHEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / 360.0");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tWHEN 8");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tTHEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / (DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0)");
            sb.AppendLine("\t\t\t\t\t\t\t\t\tELSE 1");
            sb.AppendLine("\t\t\t\t\t\t\t\tEND)");
            sb.AppendLine("\t\t\t\t\t\t      WHEN @IndflytDato > @periodefradato THEN ");
            sb.AppendLine("\t\t\t\t\t\t\t  (CASE COALESCE(");
            sb.AppendLine("\t\t\t (");
            sb.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sb.AppendLine("\t\t\t\t FROM Kode(NOLOCK)");
            sb.AppendLine("\t\t\t\t WHERE kodeid = @DageKonv),1)");
            sb.AppendLine("\t\t\t ), 0)");
            sb.AppendLine("\t\t\t\tWHEN 1");
            sb.AppendLine("\t\t\t\tTHEN 0.5");
            sb.AppendLine("\t\t\t\tWHEN 2");
            sb.AppendLine("\t\t\t\tTHEN(DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / 360.0");
            sb.AppendLine("\t\t\t\tWHEN 8");
            sb.AppendLine("\t\t\t\tTHEN(DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / (DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0)");
            sb.AppendLine("\t\t\t\tELSE 1");
            sb.AppendLine("\t\t\tEND)");
            sb.AppendLine("\t\t\t\t\t\t   ELSE 1 END)");
            sb.AppendLine("\t\t\t\t\t ELSE 0");
            sb.AppendLine("\t\t\t\t END");
            sb.AppendLine("\t\t");
            sb.AppendLine("\tEND");
            // The value is NULL when the term count matched no block. Otherwise it is the amount
            // set by the one block that ran.
            sb.AppendLine("    RETURN @result;");
            sb.AppendLine("END");
            // The caller gets the whole CREATE FUNCTION text in one piece, ready to send to SQL
            // Server as a single batch.
            return sb.ToString();
        }
        #endregion
    }
}
