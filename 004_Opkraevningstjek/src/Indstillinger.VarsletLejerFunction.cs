/*
 * Builds, as one string, the T-SQL script that creates the scalar function
 * dbo.Dsfn_GetKunLejerVarling, which prices one tenant's ordinary charge for one month. The
 * function takes an amount from dbo.DSBolig_KunLejerOrdinaerPrDato and multiplies it by a factor.
 * That factor comes from the tenant's move-in and move-out dates and from a proration rule looked
 * up in the Kode table through @DageKonv. The charge-term count, with NULL treated as 12, picks
 * one of six IF blocks. The monthly block prorates within @fradato to @tildato; the other blocks
 * first check that the month lies on the charge schedule and then prorate within @periodefradato
 * to @periodetildato. The method runs nothing itself and only returns the text.
 */
using System.Text;

namespace Opkraevningstjek
{
    public partial class Indstillinger
    {

		/// <summary>
		/// Each fragment is added with AppendLine, and the line breaks matter: the SQL carries
		/// inline -- comments, such as the one after THEN 0, which would otherwise comment out
		/// whatever followed on the same line. The script uses CREATE rather than ALTER, so running
		/// it raises an error in a database where the function already exists.
		/// </summary>
		private string GetVarsletLejerFunkSql()
		{
			StringBuilder sql = new StringBuilder();
			sql.AppendLine("--Version003");
			// T-SQL scalar functions take their arguments by position, so the order of these
			// parameters must match every call of the function.
			sql.AppendLine("CREATE FUNCTION [dbo].[Dsfn_GetKunLejerVarling]");
			sql.AppendLine("(@SelskabNr            INT, ");
			sql.AppendLine("                                @EjendomNr            INT, ");
			sql.AppendLine("                                @LejemaalNr           INT, ");
			sql.AppendLine("                                @LejerNr              INT, ");
			sql.AppendLine("                                @DageKonv             INT, ");
			sql.AppendLine("                                @OpkrStdAntalTerminer INT, ");
			sql.AppendLine("                                @Opkrstdstartdato     DATETIME, ");
			sql.AppendLine("                                @IndflytDato          DATETIME, ");
			sql.AppendLine("                                @FraFlytFrigordato    DATETIME, ");
			sql.AppendLine("                                @fradato              DATETIME, ");
			sql.AppendLine("                                @tildato              DATETIME, ");
			sql.AppendLine("                                @periodefradato              DATETIME, ");
			sql.AppendLine("                                @periodetildato              DATETIME, ");
			// The function does not read @OpkrTypeNr or @RealiseretJN itself; both, like the four
			// key numbers, pass straight through to dbo.DSBolig_KunLejerOrdinaerPrDato.
			sql.AppendLine("                                @OpkrTypeNr           VARCHAR(MAX),");
			sql.AppendLine("                                @RealiseretJN           VARCHAR(5))");
			// DECIMAL(9, 2) rounds the product of amount and factor to two places. Example: 1000
			// times 10 / 31 returns 322.58.
			sql.AppendLine("RETURNS DECIMAL(9, 2)");
			sql.AppendLine("AS");
			sql.AppendLine("     BEGIN");
			// @result starts as NULL. When the term count is none of 12, 6, 4, 3, 2 or 1, no IF
			// block assigns it, and the function returns NULL.
			sql.AppendLine("         DECLARE @result DECIMAL(9, 2);");
			// A NULL term count is treated as monthly, here and in every later test. The same
			// COALESCE value is passed on to the amount function.
			sql.AppendLine("		 if (COALESCE(@OpkrStdAntalTerminer, 12) = 12)");
			sql.AppendLine("		 begin");
			// The WHENs are tried in order and the first true one wins. With no move-out date,
			// COALESCE compares against @tildato, so a move-in on or after the month end gives 0.
			sql.AppendLine("			 SET @result =  CASE --IndflytDato");
			sql.AppendLine("");
			sql.AppendLine("								WHEN @IndflytDato >= COALESCE(@FraFlytFrigordato, @tildato)");
			sql.AppendLine("								THEN 0 --fraflyttet før indflyttet");
			sql.AppendLine("");
			sql.AppendLine("								WHEN @IndflytDato <= @fradato");
			sql.AppendLine("								THEN  --indflyttet før måned start");
			sql.AppendLine("							 CASE");
			// A tenant who moved in on or before @fradato pays the full month when there is no
			// move-out or the move-out is on or after @tildato. Only an earlier move-out reaches
			// the prorated ELSE, so @FraFlytFrigordato is never NULL inside it.
			sql.AppendLine("								WHEN COALESCE(@FraFlytFrigordato, @tildato) >= @tildato");
			sql.AppendLine("								THEN --udflyttet efter måned slut");
			sql.AppendLine("");
			sql.AppendLine("							dbo.DSBolig_KunLejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN)");
			sql.AppendLine("								 ELSE dbo.DSBolig_KunLejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL,@RealiseretJN) * (CASE COALESCE(");
			sql.AppendLine("		( ");
            // The proration rule comes from Kode.Kodetabelgruppe for @DageKonv. If no row matches,
            // the inner COALESCE gives 1, so half a month is charged. If the row exists but its
            // group is NULL, the outer COALESCE gives 0, which falls to ELSE and charges the full
            // amount. Group 2 counts the tenant's days in the month over 30 and group 8 over the
            // days of the month.
            sql.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sql.AppendLine("				FROM Kode(NOLOCK)");
            sql.AppendLine("				WHERE kodeid = @DageKonv),1)");
			sql.AppendLine("			), 0)");
			sql.AppendLine("					WHEN 1");
			sql.AppendLine("					THEN 0.5");
			sql.AppendLine("					WHEN 2");
			// Example: @fradato on the 1st and move-out on the 15th gives 15 / 30 = 0.5 of the
			// monthly amount.
			sql.AppendLine("					THEN((DATEDIFF(day, @fradato, @FraFlytFrigordato) + 1) * 1.0) / 30.0");
			sql.AppendLine("					WHEN 8");
			// Example: a 31-day month running from the 1st to the 31st (@tildato), with move-out on
			// the 10th, gives 10 / 31 = 0.3226.
			sql.AppendLine("					THEN((DATEDIFF(day, @fradato, @FraFlytFrigordato) + 1) * 1.0) / ((DATEDIFF(day, @fradato, @tildato) + 1) * 1.0)");
			sql.AppendLine("					ELSE 1");
			sql.AppendLine("					END)");
			sql.AppendLine("							 END");
			// Move-in falls after the month start. A move-in on or after @tildato charges nothing.
			sql.AppendLine("								WHEN @IndflytDato > @fradato");
			sql.AppendLine("								THEN  --indflyttet efter måned start");
			sql.AppendLine("");
			sql.AppendLine("			 CASE");
			sql.AppendLine(" WHEN @IndflytDato >= @tildato");
			sql.AppendLine("				THEN 0");
			sql.AppendLine("				ELSE");
			// The move-in lies inside the month here, so the day count starts at @IndflytDato
			// instead of @fradato, while group 8 still divides by the full length of the month.
			sql.AppendLine("			 dbo.DSBolig_KunLejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN) * (CASE COALESCE(");
			sql.AppendLine("			 ( ");
            sql.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sql.AppendLine("				FROM Kode(NOLOCK)");
            sql.AppendLine("				WHERE kodeid = @DageKonv),1)");
			sql.AppendLine("			 ), 0)");
			sql.AppendLine("				WHEN 1");
			sql.AppendLine("				THEN 0.5");
			sql.AppendLine("				WHEN 2");
			// The days from the move-in to the move-out, or to @tildato when the tenant stays past
			// it, both included.
			sql.AppendLine("				THEN((DATEDIFF(day, @IndflytDato, CASE WHEN @FraFlytFrigordato < @tildato THEN @FraFlytFrigordato ELSE @tildato END) + 1) * 1.0) / 30.0");
			sql.AppendLine("				WHEN 8");
			// Example: a month from the 1st to the 30th, a move-in on the 21st and no move-out.
			// The inner CASE is unknown for the NULL move-out and picks @tildato, so the factor is
			// 10 / 30 = 0.3333.
			sql.AppendLine("				THEN((DATEDIFF(day, @IndflytDato, CASE WHEN @FraFlytFrigordato < @tildato THEN @FraFlytFrigordato ELSE @tildato END) + 1) * 1.0) / ((DATEDIFF(day, @fradato, @tildato) + 1) * 1.0)");
			sql.AppendLine("				ELSE 1");
			sql.AppendLine("			END)");
			sql.AppendLine("			 END");
			// Reached when @IndflytDato or @fradato is NULL, since for two known dates one of the
			// two tests above always holds; the full amount is then charged.
			sql.AppendLine("				ELSE dbo.DSBolig_KunLejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato, @periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN)");
			sql.AppendLine("				END");
			sql.AppendLine("");
			sql.AppendLine("     END ");
			sql.AppendLine("	");
			// The non-monthly blocks charge only in months on the schedule that starts at
			// @Opkrstdstartdato, and every other month returns 0. Their group 2 divisor is 30 days
			// times the months per term: 60 here, then 90, 120, 180 and 360 below.
			sql.AppendLine("	IF (COALESCE(@OpkrStdAntalTerminer, 12) = 6)");
			sql.AppendLine("	BEGIN");
			sql.AppendLine("		SET @result = CASE");
			// Both sides are taken modulo 12, so December becomes 0 on each side alike. Example: a
			// start in March (3) and @fradato in May (5) give the set {5, 7, 9, 11, 1, 3}, which
			// holds 3, so May is charged. June gives {6, 8, 10, 0, 2, 4} and returns 0.
			sql.AppendLine("			WHEN DATEPART(month, @Opkrstdstartdato) % 12 IN(((DATEPART(month, @fradato) + 0) % 12), ((DATEPART(month, @fradato) + 2) % 12), ((DATEPART(month, @fradato) + 4) % 12), ((DATEPART(month, @fradato) + 6) % 12), ((DATEPART(month, @fradato) + 8) % 12), ((DATEPART(month, @fradato) + 10) % 12))");
			sql.AppendLine("			THEN 			");
			sql.AppendLine("			     dbo.DSBolig_KunLejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato, @periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN)");
			sql.AppendLine("				 *");
			// The move-out test comes first, so a tenant who both moves in and moves out inside
			// the period is prorated by the move-out alone. With no move-out, COALESCE makes this
			// test false and the CASE goes on to the move-in test.
			sql.AppendLine("					       (CASE WHEN COALESCE(@FraFlytFrigordato, @periodetildato) < @periodetildato THEN ");
			sql.AppendLine("							(CASE COALESCE(");
			sql.AppendLine("							 ( ");
            sql.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sql.AppendLine("				FROM Kode(NOLOCK)");
            sql.AppendLine("				WHERE kodeid = @DageKonv),1)");
			sql.AppendLine("			 ), 0)");
			sql.AppendLine("								WHEN 1");
			sql.AppendLine("								THEN 0.5");
			sql.AppendLine("								WHEN 2");
			// Unlike the monthly block, this counts the days from the move-out to the period end
			// and adds no 1. Example: a move-out 20 days before @periodetildato gives 20 / 60 =
			// 0.3333.
			sql.AppendLine("								THEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / 60.0");
			sql.AppendLine("								WHEN 8");
			// Group 8 divides the day count by itself, so it gives 1 whenever that count is not
			// zero.
			sql.AppendLine("								THEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / (DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0)");
			sql.AppendLine("								ELSE 1");
			sql.AppendLine("							END)");
			// Reached only when no move-out falls before the period end. A move-in after
			// @periodefradato is prorated from the move-in to the period end; otherwise the factor
			// is 1.
			sql.AppendLine("					      WHEN @IndflytDato > @periodefradato THEN ");
			sql.AppendLine("						  (CASE COALESCE(");
			sql.AppendLine("		 ( ");
            sql.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sql.AppendLine("				FROM Kode(NOLOCK)");
            sql.AppendLine("				WHERE kodeid = @DageKonv),1)");
			sql.AppendLine("			 ), 0)");
			sql.AppendLine("				WHEN 1");
			sql.AppendLine("				THEN 0.5");
			sql.AppendLine("				WHEN 2");
			sql.AppendLine("				THEN (DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / 60.0");
			sql.AppendLine("				WHEN 8");
			sql.AppendLine("				THEN(DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / (DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0)");
			sql.AppendLine("				ELSE 1");
			sql.AppendLine("			END)");
			sql.AppendLine("						   ELSE 1 END)");
			// A month off the schedule charges nothing, whatever the tenant's dates are.
			sql.AppendLine("			ELSE 0");
			sql.AppendLine("			END");
			sql.AppendLine("		");
			sql.AppendLine("	END");
			sql.AppendLine("");
			sql.AppendLine("");
			// A quarterly schedule uses offsets of 0, 3, 6 and 9 months. Example: a start in
			// February (2) and @fradato in November (11) give {11, 2, 5, 8}, so November is
			// charged.
			sql.AppendLine("	IF (COALESCE(@OpkrStdAntalTerminer, 12) = 4)");
			sql.AppendLine("	BEGIN");
			sql.AppendLine("		SET @result =");
			sql.AppendLine("			CASE");
			sql.AppendLine("					 WHEN DATEPART(month, @Opkrstdstartdato) % 12 IN(((DATEPART(month, @fradato) + 0) % 12), ((DATEPART(month, @fradato) + 3) % 12), ((DATEPART(month, @fradato) + 6) % 12), ((DATEPART(month, @fradato) + 9) % 12))");
			sql.AppendLine("					   THEN dbo.DSBolig_KunLejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN)*");
			sql.AppendLine("					       (CASE WHEN COALESCE(@FraFlytFrigordato, @periodetildato) < @periodetildato THEN ");
			sql.AppendLine("							(CASE COALESCE(");
			sql.AppendLine("							 ( ");
            sql.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sql.AppendLine("				FROM Kode(NOLOCK)");
            sql.AppendLine("				WHERE kodeid = @DageKonv),1)");
			sql.AppendLine("			 ), 0)");
			sql.AppendLine("								WHEN 1");
			sql.AppendLine("								THEN 0.5");
			sql.AppendLine("								WHEN 2");
			// Example: a move-out 45 days before @periodetildato gives 45 / 90 = 0.5.
			sql.AppendLine("								THEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / 90.0");
			sql.AppendLine("								WHEN 8");
			sql.AppendLine("								THEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / (DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0)");
			sql.AppendLine("								ELSE 1");
			sql.AppendLine("							END)");
			sql.AppendLine("					      WHEN @IndflytDato > @periodefradato THEN ");
			sql.AppendLine("						  (CASE COALESCE(");
			sql.AppendLine("		 ( ");
            sql.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sql.AppendLine("				FROM Kode(NOLOCK)");
            sql.AppendLine("				WHERE kodeid = @DageKonv),1)");
			sql.AppendLine("			 ), 0)");
			sql.AppendLine("				WHEN 1");
			sql.AppendLine("				THEN 0.5");
			sql.AppendLine("				WHEN 2");
			sql.AppendLine("				THEN (DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / 90.0");
			sql.AppendLine("				WHEN 8");
			sql.AppendLine("				THEN(DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / (DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0)");
			sql.AppendLine("				ELSE 1");
			sql.AppendLine("			END)");
			sql.AppendLine("						   ELSE 1 END)");
			sql.AppendLine("					 ELSE 0");
			sql.AppendLine("				 END");
			sql.AppendLine("    END");
			// Three terms a year use offsets of 0, 4 and 8 months. Example: a start in January (1)
			// and @fradato in September (9) give {9, 1, 5}, so September is charged.
			sql.AppendLine("    IF (COALESCE(@OpkrStdAntalTerminer, 12) = 3)");
			sql.AppendLine("	BEGIN");
			sql.AppendLine("		SET @result =  CASE");
			sql.AppendLine("					 WHEN DATEPART(month, @Opkrstdstartdato) % 12 IN(((DATEPART(month, @fradato) + 0) % 12), ((DATEPART(month, @fradato) + 4) % 12), ((DATEPART(month, @fradato) + 8) % 12))");
			sql.AppendLine("					 THEN dbo.DSBolig_KunLejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL ,@RealiseretJN)");
			sql.AppendLine("					 *");
			sql.AppendLine("					       (CASE WHEN COALESCE(@FraFlytFrigordato, @periodetildato) < @periodetildato THEN ");
			sql.AppendLine("							(CASE COALESCE(");
			sql.AppendLine("							 ( ");
            sql.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sql.AppendLine("				FROM Kode(NOLOCK)");
            sql.AppendLine("				WHERE kodeid = @DageKonv),1)");
			sql.AppendLine("			 ), 0)");
			sql.AppendLine("								WHEN 1");
			sql.AppendLine("								THEN 0.5");
			sql.AppendLine("								WHEN 2");
			// The divisor 120 is 30 days times the four months of a term, so 60 days to the period
			// end gives 0.5.
			sql.AppendLine("								THEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / 120.0");
			sql.AppendLine("								WHEN 8");
			sql.AppendLine("								THEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / (DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0)");
			sql.AppendLine("								ELSE 1");
			sql.AppendLine("							END)");
			sql.AppendLine("					      WHEN @IndflytDato > @periodefradato THEN ");
			sql.AppendLine("						  (CASE COALESCE(");
			sql.AppendLine("		 ( ");
            sql.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sql.AppendLine("				FROM Kode(NOLOCK)");
            sql.AppendLine("				WHERE kodeid = @DageKonv),1)");
			sql.AppendLine("			 ), 0)");
			sql.AppendLine("				WHEN 1");
			sql.AppendLine("				THEN 0.5");
			sql.AppendLine("				WHEN 2");
			sql.AppendLine("				THEN(DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / 120.0");
			sql.AppendLine("				WHEN 8");
			sql.AppendLine("				THEN(DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / (DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0)");
			sql.AppendLine("				ELSE 1");
			sql.AppendLine("			END)");
			sql.AppendLine("						   ELSE 1 END)");
			sql.AppendLine("					 ELSE 0");
			sql.AppendLine("				 END");
			sql.AppendLine("		");
			sql.AppendLine("	END");
			// Two terms a year use offsets of 0 and 6. Example: a start in December, which is 0
			// after the modulo, and @fradato in June (6) give {6, 0}, so June is charged.
			sql.AppendLine("    IF (COALESCE(@OpkrStdAntalTerminer, 12) = 2)");
			sql.AppendLine("	BEGIN");
			sql.AppendLine("		SET @result = CASE");
			sql.AppendLine("					 WHEN DATEPART(month, @Opkrstdstartdato) % 12 IN(((DATEPART(month, @fradato) + 0) % 12), ((DATEPART(month, @fradato) + 6) % 12))");
			sql.AppendLine("					 THEN dbo.DSBolig_KunLejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN)*");
			sql.AppendLine("					       (CASE WHEN COALESCE(@FraFlytFrigordato, @periodetildato) < @periodetildato THEN ");
			sql.AppendLine("							(CASE COALESCE(");
			sql.AppendLine("							 ( ");
            sql.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sql.AppendLine("				FROM Kode(NOLOCK)");
            sql.AppendLine("				WHERE kodeid = @DageKonv),1)");
			sql.AppendLine("			 ), 0)");
			sql.AppendLine("								WHEN 1");
			sql.AppendLine("								THEN 0.5");
			sql.AppendLine("								WHEN 2");
			// Example: 90 days from the move-out to the period end gives 90 / 180 = 0.5.
			sql.AppendLine("								THEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / 180.0");
			sql.AppendLine("								WHEN 8");
			sql.AppendLine("								THEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / (DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0)");
			sql.AppendLine("								ELSE 1");
			sql.AppendLine("							END)");
			sql.AppendLine("					      WHEN @IndflytDato > @periodefradato THEN ");
			sql.AppendLine("						  (CASE COALESCE(");
			sql.AppendLine("		 ( ");
            sql.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sql.AppendLine("				FROM Kode(NOLOCK)");
            sql.AppendLine("				WHERE kodeid = @DageKonv),1)");
			sql.AppendLine("			 ), 0)");
			sql.AppendLine("				WHEN 1");
			sql.AppendLine("				THEN 0.5");
			sql.AppendLine("				WHEN 2");
			sql.AppendLine("				THEN(DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / 180.0");
			sql.AppendLine("				WHEN 8");
			sql.AppendLine("				THEN(DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / (DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0)");
			sql.AppendLine("				ELSE 1");
			sql.AppendLine("			END)");
			sql.AppendLine("						   ELSE 1 END)");
			sql.AppendLine("					 ELSE 0");
			sql.AppendLine("			");
			sql.AppendLine("		END");
			sql.AppendLine("     END");
			// With one term a year the months are compared directly, without the modulo, so only
			// an @fradato in the start month is charged.
			sql.AppendLine("    IF (COALESCE(@OpkrStdAntalTerminer, 12) = 1)");
			sql.AppendLine("	BEGIN");
			sql.AppendLine("		SET @result =CASE");
			sql.AppendLine("					 WHEN DATEPART(month, @Opkrstdstartdato) = DATEPART(month, @fradato)");
			sql.AppendLine("					 THEN dbo.DSBolig_KunLejerOrdinaerPrDato(@SelskabNr, @EjendomNr, @LejemaalNr, @LejerNr, @fradato,@periodefradato, COALESCE(@OpkrStdAntalTerminer, 12), @OpkrTypeNr, NULL, @RealiseretJN)*");
			sql.AppendLine("					       (CASE WHEN COALESCE(@FraFlytFrigordato, @periodetildato) < @periodetildato THEN ");
			sql.AppendLine("							(CASE COALESCE(");
			sql.AppendLine("							 ( ");
            sql.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sql.AppendLine("				FROM Kode(NOLOCK)");
            sql.AppendLine("				WHERE kodeid = @DageKonv),1)");
			sql.AppendLine("			 ), 0)");
			sql.AppendLine("								WHEN 1");
			sql.AppendLine("								THEN 0.5");
			sql.AppendLine("								WHEN 2");
			// The divisor 360 counts a year as 360 days, so 120 days gives 0.3333.
			sql.AppendLine("								THEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / 360.0");
			sql.AppendLine("								WHEN 8");
			sql.AppendLine("								THEN(DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0) / (DATEDIFF(day, @FraFlytFrigordato, @periodetildato) * 1.0)");
			sql.AppendLine("								ELSE 1");
			sql.AppendLine("							END)");
			sql.AppendLine("					      WHEN @IndflytDato > @periodefradato THEN ");
			sql.AppendLine("						  (CASE COALESCE(");
			sql.AppendLine("		 ( ");
            sql.AppendLine("        coalesce((SELECT Kodetabelgruppe");
            sql.AppendLine("				FROM Kode(NOLOCK)");
            sql.AppendLine("				WHERE kodeid = @DageKonv),1)");
			sql.AppendLine("			 ), 0)");
			sql.AppendLine("				WHEN 1");
			sql.AppendLine("				THEN 0.5");
			sql.AppendLine("				WHEN 2");
			sql.AppendLine("				THEN(DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / 360.0");
			sql.AppendLine("				WHEN 8");
			sql.AppendLine("				THEN(DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0) / (DATEDIFF(day, @IndflytDato, @periodetildato) * 1.0)");
			sql.AppendLine("				ELSE 1");
			sql.AppendLine("			END)");
			sql.AppendLine("						   ELSE 1 END)");
			sql.AppendLine("					 ELSE 0");
			sql.AppendLine("				 END");
			sql.AppendLine("		");
			sql.AppendLine("	END");
			// Each IF tests a different term count, so at most one block has assigned @result by
			// this point.
			sql.AppendLine("    RETURN @result;");
			sql.AppendLine("END");

			// The text ends with the function's closing END and holds no GO separator, so it has
			// to be sent as a batch of its own.
			return sql.ToString();
		}
		
    }
}
