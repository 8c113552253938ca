/*
 * Builds T-SQL command text for a monthly rent reconciliation check and returns it as strings;
 * nothing here opens a connection or runs a query, so callers execute the text themselves. Several
 * data queries append one of two static security filters read from the program settings, so those
 * settings must be loaded before the class is first used. Most optional filters are added only
 * when their argument's text is non-empty, and values are spliced in as text. A separate group
 * saves, lists, loads, updates and deletes named grid layouts, and one method lists administrator
 * users.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using KonvBririZaToolbox.Db;

namespace Opkraevningstjek
{
    public class DbClass
    {
        /// <summary>
        /// Company-level restriction from the settings' SikkerhedsAfgraensning entry, prefixed with
        /// "AND " so it can follow a "where 1=1" directly. It is computed once when the type is
        /// initialized, so later changes to the settings are not seen by this class.
        /// </summary>
        private static string SelskabSikkerhed = "AND " + Program.ProgramIndstillinger.Data.SikkerhedsAfgraensning[Indstillinger.SikkerhedsNiveau.Selskab];
        /// <summary>
        /// Property-level restriction built the same way. It is appended after "where 1=1", inside
        /// a subquery on Ejendom, or into the ON clause of the Ejendom join, so the settings text
        /// has to fit wherever it lands.
        /// </summary>
        private static string EjendomSikkerhed = "AND " + Program.ProgramIndstillinger.Data.SikkerhedsAfgraensning[Indstillinger.SikkerhedsNiveau.Ejendom];

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted T-SQL literal; for
        /// example it's becomes it''s. A null value stays null, and concatenating null in C# adds
        /// nothing, so callers end up with the empty literal '' rather than SQL NULL.
        /// </summary>
        private static string SqlTekst(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Returns approval rows, one per property and month with NULL lease and tenant, together
        /// with comment rows from DsLejeafstemKommentar. The result is restricted by the property
        /// security filter and by each optional argument whose text is non-empty. Numbers are
        /// inserted as their ToString text, so callers pass numeric values; administrator is a
        /// user's initials.
        /// </summary>
        public static string GetAcceptSql(object selskabnr, object ejendomnr, object aar, object maaned, object administrator)
        {
            var sql = new StringBuilder();

            // Only the optional administrator block reads @NowDate, but T-SQL needs the
            // declaration before any use, so it opens the batch. dbo.fn_Dato supplies the date the
            // database treats as today.
            sql.AppendLine("DECLARE @NowDate datetime = dbo.fn_Dato()");

            sql.AppendLine("Select * from (");
            sql.AppendLine("SELECT SelskabNr, ");
            sql.AppendLine("       EjendomNr, ");
            // Placeholder NULLs keep this branch the same width as the comment branch. UNION ALL
            // pairs columns by position and takes names from this first branch, so any column
            // added to one branch needs a partner at the same position in the other.
            sql.AppendLine("       NULL AS LejemaalNr, ");
            sql.AppendLine("       NULL AS LejerNr, ");
            sql.AppendLine("       Aar, ");
            sql.AppendLine("       Maaned, ");
            sql.AppendLine("       GodkendtAf Initialer, ");
            sql.AppendLine("       GodkendtDato Dato, ");
            sql.AppendLine("       GodkendtTekst Kommentar, ");
            sql.AppendLine("       AcceptAf AcceptInitialer, ");
            sql.AppendLine("       AcceptDato AcceptDato, ");
            sql.AppendLine("       AcceptTekst AcceptKommentar, ");
            sql.AppendLine("       Boligposid");
            sql.AppendLine("FROM DsLejeafstemGodkendelse(NOLOCK)");
            // UNION ALL keeps every row from both tables, duplicates included. A property with one
            // approval and two comments for a month therefore yields three rows.
            sql.AppendLine("UNION ALL");
            sql.AppendLine("SELECT SelskabNr, ");
            sql.AppendLine("       EjendomNr, ");
            sql.AppendLine("       LejemaalNr, ");
            sql.AppendLine("       LejerNr, ");
            sql.AppendLine("       Aar, ");
            sql.AppendLine("       Maaned, ");
            sql.AppendLine("       KommentarAf Initialer, ");
            sql.AppendLine("       KommentarDato Dato, ");
            sql.AppendLine("       KommentarTekst Kommentar,");
            // Comment rows carry no acceptance data, so the three accept columns and Boligposid
            // are filled with NULL.
            sql.AppendLine("       null AcceptInitialer, ");
            sql.AppendLine("       null AcceptDato, ");
            sql.AppendLine("       null AcceptKommentar, ");
            sql.AppendLine("   null as Boligposid");
            // The inner join on company and property number gives the filters an E alias for the
            // security text and for EjendomId. Rows whose property is missing from Ejendom drop
            // out.
            sql.AppendLine("FROM DsLejeafstemKommentar(NOLOCK)) as Tmp JOIN Ejendom E (NOLOCK) ON Tmp.SelskabNr = E.SelskabNr AND Tmp.EjendomNr = E.EjendomNr");
            // "where 1=1" lets the security text and every optional filter begin with AND,
            // whichever of them are present.
            sql.AppendLine("where 1=1");
            sql.AppendLine(EjendomSikkerhed ?? "");
            // The test is on the text. A null reference, or a value whose ToString is empty such
            // as DBNull.Value, leaves the filter out, so the query then spans all companies.
            if (!String.IsNullOrEmpty(selskabnr?.ToString()))
            {
                sql.AppendLine($" and tmp.SelskabNr = {selskabnr}");
            }
            if (!String.IsNullOrEmpty(ejendomnr?.ToString()))
            {
                sql.AppendLine($" and tmp.EjendomNr = {ejendomnr}");
            }
            if (!String.IsNullOrEmpty(aar?.ToString()))
            {
                sql.AppendLine($" and tmp.Aar = {aar}");
            }
            if (!String.IsNullOrEmpty(maaned?.ToString()))
            {
                sql.AppendLine($" and tmp.Maaned = {maaned}");
            }
            if (!String.IsNullOrEmpty(administrator?.ToString()))
            {
                // Keeps properties where the configured administrator function (AdminAdrFunk) is
                // currently tied to the same address identity as the user with these initials. A
                // null from or to date is replaced by @NowDate, so open periods count as current:
                // with Fradato and Tildato both NULL, each test compares @NowDate with itself and
                // passes.
                sql.AppendLine("\tAND  E.Ejendomid in  (");
                sql.AppendLine("\tselect Recordid from AdrFunk af (NOLOCK)");
                sql.AppendLine("\twhere Tabelnavn = 'EJENDOM'");
                sql.AppendLine("\tand coalesce(af.Fradato, @NowDate) <= @NowDate");
                sql.AppendLine("\tand  coalesce(af.Tildato, @NowDate) >= @NowDate");
                // The function code from the settings is inserted as text, unquoted.
                sql.AppendLine($"\tand Funktion  = {Program.ProgramIndstillinger.Data.AdminAdrFunk}");
                sql.AppendLine("\tand Adresseident in (");
                sql.AppendLine("\tselect Adresseident from AdrFunk af1 (NOLOCK) where Tabelnavn = 'BRUGER' ");
                sql.AppendLine("     and coalesce(af1.Fradato, @NowDate) <= @NowDate");
                sql.AppendLine("\t and  coalesce(af1.Tildato, @NowDate) >= @NowDate");
                // TOP 1 without ORDER BY picks one user when several share the initials. When no
                // user has them, the subquery yields NULL, equality with NULL is never true, and
                // the query returns no rows. SqlHelper.ConvertToSqlString turns the initials into
                // a literal.
                sql.AppendLine("and af1.RecordID = (select top 1 brugerid from Bruger (NOLOCK) where BrugerInit = " + SqlHelper.ConvertToSqlString(administrator) + ")))");
            }
            // SQL Server sorts NULLs first in ascending order. Within a company and property,
            // approval rows, whose lease and tenant are NULL, therefore come ahead of comments
            // that name a lease.
            sql.AppendLine(" order by tmp.SelskabNr, tmp.EjendomNr, tmp.LejemaalNr, tmp.LejerNr ");

            return sql.ToString();
        }

        public static string GetAcceptUdvidetSql(object selskabnr, object ejendomnr, object opkrtypenr, object aar, object maaned)
        {
            var sql = new StringBuilder();
            sql.AppendLine("Select * from (");
            sql.AppendLine("SELECT SelskabNr, ");
            sql.AppendLine("       EjendomNr, ");
            sql.AppendLine("       LejemaalNr, ");
            sql.AppendLine("       LejerNr,");
            sql.AppendLine("\t   OpkrTypeNr, ");
            sql.AppendLine("       Aar, ");
            sql.AppendLine("       Maaned, ");
            sql.AppendLine("       KommentarAf Initialer, ");
            sql.AppendLine("       KommentarDato Dato, ");
            sql.AppendLine("       KommentarTekst Kommentar,");
            sql.AppendLine("       null AcceptInitialer, ");
            sql.AppendLine("       null AcceptDato, ");
            sql.AppendLine("       null AcceptKommentar, ");
            sql.AppendLine("   null as Boligposid");
            sql.AppendLine("FROM DsLejeafstemKommentar(NOLOCK)) as Tmp");
            sql.AppendLine("where 1=1");
            sql.AppendLine(EjendomSikkerhed ?? "");
            if (!String.IsNullOrEmpty(selskabnr?.ToString()))
            {
                sql.AppendLine($" and tmp.SelskabNr = {selskabnr}");
            }
            if (!String.IsNullOrEmpty(ejendomnr?.ToString()))
            {
                sql.AppendLine($" and tmp.EjendomNr = {ejendomnr}");
            }
            // The charge-type filter exists only in this variant. As with the others, it is
            // dropped when the argument's text is empty.
            if (!String.IsNullOrEmpty(opkrtypenr?.ToString()))
            {
                sql.AppendLine($" and tmp.OpkrTypeNr = {opkrtypenr}");
            }
            if (!String.IsNullOrEmpty(aar?.ToString()))
            {
                sql.AppendLine($" and tmp.Aar = {aar}");
            }
            if (!String.IsNullOrEmpty(maaned?.ToString()))
            {
                sql.AppendLine($" and tmp.Maaned = {maaned}");
            }
            // Charge type is the last sort key, so comments for the same tenant line up by type.
            sql.AppendLine(" order by SelskabNr,EjendomNr, LejemaalNr, LejerNr, OpkrtypeNr ");

            return sql.ToString();
        }

        /// <summary>
        /// Lists each property's approval state for a period. It adds a placeholder row for every
        /// property that has neither an approval nor a comment matching the period, so unapproved
        /// properties appear too. Each row gets a status label and the current administrator, and
        /// DISTINCT removes identical rows.
        /// </summary>
        public static string GetIkkeGodkendteEjendommeSQL(object selskab, object ejendom, object aar, object maaned, object administrator)
        {
            var sql = new StringBuilder();

            sql.AppendLine("DECLARE @NowDate datetime = dbo.fn_Dato()");
            sql.AppendLine("select distinct ");
            // The status depends on which dates are set. Both Dato and AcceptDato give the
            // combined label, only Dato gives the billing label, only AcceptDato gives the
            // housing-calculation label, and neither gives 'Ikke godkendt'. Placeholder rows have
            // both dates NULL, so they always take the last case. The embedded line breaks only
            // lay out the text.
            sql.AppendLine("CASE WHEN Dato is not null and AcceptDato is not null\r\n      THEN 'Godkendt til opkrævning og boligberegning.'\r\n      WHEN Dato is not null \r\n      THEN 'Godkendt til Opkrævning.'\r\n      WHEN AcceptDato is not null \r\n      THEN 'Godkendt til boligberegning.'\r\n      ELSE 'Ikke godkendt'\r\n      END as GodkendtStatus,");

            // Scalar subquery giving the initials and name, two spaces apart, of one user who
            // currently holds the administrator function on the row's property e, linked through a
            // shared address identity. GROUP BY collapses duplicates from several matching address
            // rows before TOP 1, and COALESCE turns "no such user" into an empty string.
            sql.AppendLine("COALESCE((");

            sql.AppendLine("select top 1 CONCAT(b.BrugerInit, '  ', b.BrugerNavn) from Bruger b (NOLOCK)");
            sql.AppendLine("     join AdrFunk AF1 (NOLOCK) on (AF1.Tabelnavn = 'BRUGER' and af1.RecordID = b.BrugerId)");
            sql.AppendLine("     join AdrFunk AF2 (NOLOCK) on (AF1.AdresseIdent = AF2.AdresseIdent and AF2.Tabelnavn = 'EJENDOM'");
            sql.AppendLine($"and AF2.Funktion = {Program.ProgramIndstillinger.Data.AdminAdrFunk} and e.ejendomid = af2.RecordID)");
            sql.AppendLine("     where coalesce(af1.Fradato, @NowDate) <= @NowDate");
            sql.AppendLine("\t and  coalesce(af1.Tildato, @NowDate) >= @NowDate");
            sql.AppendLine("     and coalesce(af2.Fradato, @NowDate) <= @NowDate");
            sql.AppendLine("\t and  coalesce(af2.Tildato, @NowDate) >= @NowDate  ");
            sql.AppendLine("\t    group by b.brugerinit, b.BrugerNavn");
            sql.AppendLine(" ),'') As Administrator,");

            // The star expands to every column of both Tmp and the joined Ejendom row, and
            // DISTINCT compares all of them, including the status and administrator columns.
            sql.AppendLine("* from (");

            sql.AppendLine("SELECT SelskabNr, ");
            sql.AppendLine("       EjendomNr, ");
            sql.AppendLine("       NULL AS LejemaalNr, ");
            sql.AppendLine("       NULL AS LejerNr, ");
            sql.AppendLine("       Aar, ");
            sql.AppendLine("       Maaned, ");
            sql.AppendLine("       GodkendtAf Initialer, ");
            sql.AppendLine("       GodkendtDato Dato, ");
            sql.AppendLine("       GodkendtTekst Kommentar, ");
            sql.AppendLine("       AcceptAf AcceptInitialer, ");
            sql.AppendLine("       AcceptDato AcceptDato, ");
            sql.AppendLine("       AcceptTekst AcceptKommentar, ");
            sql.AppendLine("       Boligposid");
            // Real approval rows for any period. Their period filter comes later, through tmp.Aar
            // and tmp.Maaned.
            sql.AppendLine("FROM DsLejeafstemGodkendelse DSG (NOLOCK)");
            sql.AppendLine("UNION ALL");
            sql.AppendLine("SELECT SelskabNr, ");
            sql.AppendLine("       EjendomNr, ");
            sql.AppendLine("       null LejemaalNr, ");
            sql.AppendLine("       null LejerNr, ");
            // Year and month are NULL in placeholder rows. The later COALESCE(tmp.Aar, aar) = aar
            // tests therefore let them through whatever period is asked for.
            sql.AppendLine("       null Aar, ");
            sql.AppendLine("       null Maaned, ");
            sql.AppendLine("       null Initialer, ");
            sql.AppendLine("       null Dato, ");
            sql.AppendLine("       null Kommentar,");
            sql.AppendLine("       null AcceptInitialer, ");
            sql.AppendLine("       null AcceptDato, ");
            sql.AppendLine("       null AcceptKommentar, ");
            sql.AppendLine("   null as Boligposid");
            // A property gets a placeholder only if no approval row matches it for the period.
            // With aar = 2024, an approval for 2023 does not count, but one with Aar NULL does,
            // because COALESCE(dslg.Aar, 2024) = 2024 holds for it. With no year or month given,
            // any approval row at all suppresses the placeholder.
            sql.AppendLine("FROM Ejendom (NOLOCK) E \r\n      where NOT exists \r\n      (\r\n      select * From DsLejeafstemGodkendelse DSLG (NOLOCK) \r\n      where DSLG.SelskabNr = e.SelskabNr and dslg.EjendomNr =e.EjendomNr");
            if (!String.IsNullOrEmpty(aar?.ToString()))
            {
                sql.AppendLine($" and COALESCE(dslg.Aar, {aar}) = {aar}");
            }
            if (!String.IsNullOrEmpty(maaned?.ToString()))
            {
                sql.AppendLine($" and COALESCE(dslg.Maaned, {maaned}) = {maaned}");
            }
            // The same test runs against the comment table, so a property with only a comment for
            // the period gets no placeholder either. The alias DSLG is reused, and each subquery
            // has its own scope.
            sql.AppendLine(") \r\n      AND NOT exists (\r\n      select * From DsLejeafstemKommentar DSLG (NOLOCK) \r\n      where DSLG.SelskabNr = e.SelskabNr and dslg.EjendomNr =e.EjendomNr");
            if (!String.IsNullOrEmpty(aar?.ToString()))
            {
                sql.AppendLine($" and COALESCE(dslg.Aar, {aar}) = {aar}");
            }

            if (!String.IsNullOrEmpty(maaned?.ToString()))
            {
                sql.AppendLine($" and COALESCE(dslg.Maaned, {maaned}) = {maaned}");
            }
            sql.AppendLine(")");
            sql.AppendLine(") as Tmp  ");

            // Conditions appended before the WHERE below become part of this inner join's ON
            // clause. For an inner join, that filters rows the same way a WHERE would.
            sql.AppendLine("      JOIN Ejendom E (NOLOCK) ON Tmp.SelskabNr = E.SelskabNr AND Tmp.EjendomNr = E.EjendomNr ");
            sql.AppendLine(EjendomSikkerhed ?? "");
            // Chooses the administration-period check by which arguments are non-null. With maaned
            // 3 and aar 2024, the text '01-3-2024' is read with style 105 (dd-mm-yyyy) as 1 March
            // 2024. The property must have started administration on or before that date and not
            // stopped before it; a NULL start or stop date counts as open.
            if (maaned != null && aar != null)
            {
                sql.AppendLine($@"AND COALESCE(e.AdmStartDato, convert(datetime, '01-{maaned}-{aar}', 105)) <= convert(datetime, '01-{maaned}-{aar}', 105)  ");
                sql.AppendLine($@"AND COALESCE(e.AdmStopDato, convert(datetime, '01-{maaned}-{aar}', 105)) >= convert(datetime, '01-{maaned}-{aar}', 105)  ");
            }
            else if (aar != null)
            {
                // With a year only, the reference date is 1 January of that year.
                sql.AppendLine($@"AND COALESCE(e.AdmStartDato, convert(datetime, '01-01-{aar}', 105)) <= convert(datetime, '01-01-{aar}', 105)  ");
                sql.AppendLine($@"AND COALESCE(e.AdmStopDato, convert(datetime, '01-01-{aar}', 105)) >= convert(datetime, '01-01-{aar}', 105)  ");
            }
            else
            {
                // With no period, only properties whose administration has not stopped as of
                // fn_dato are kept; the start date is not checked.
                sql.AppendLine("AND COALESCE(e.AdmStopDato, dbo.fn_dato()) >= dbo.fn_dato()  ");
            }
            // The WHERE starts with 1=1 so every later filter can begin with AND.
            sql.AppendLine("where 1=1");

            // Same user-to-property restriction as in GetAcceptSql, using the @NowDate declared at
            // the batch start.
            if (!String.IsNullOrEmpty(administrator?.ToString()))
            {
                sql.AppendLine("AND\t E.Ejendomid in  (");
                sql.AppendLine("\tselect Recordid from AdrFunk af (NOLOCK)");
                sql.AppendLine("\twhere Tabelnavn = 'EJENDOM'");
                sql.AppendLine("\tand coalesce(af.Fradato, @NowDate) <= @NowDate");
                sql.AppendLine("\tand  coalesce(af.Tildato, @NowDate) >= @NowDate");
                sql.AppendLine($"\tand Funktion  = {Program.ProgramIndstillinger.Data.AdminAdrFunk}");
                sql.AppendLine("\tand Adresseident in (");
                sql.AppendLine("\tselect Adresseident from AdrFunk af1 (NOLOCK) where Tabelnavn = 'BRUGER' ");
                sql.AppendLine("     and coalesce(af1.Fradato, @NowDate) <= @NowDate");
                sql.AppendLine("\t and  coalesce(af1.Tildato, @NowDate) >= @NowDate");
                sql.AppendLine("and af1.RecordID = (select top 1 brugerid from Bruger (NOLOCK) where BrugerInit = " + SqlHelper.ConvertToSqlString(administrator) + "))) ");
            }

            // Placeholder rows carry NULL year and month and pass these tests. Approval rows must
            // match the requested year and month exactly.
            if (!String.IsNullOrEmpty(aar?.ToString()))
            {
                sql.AppendLine($" and COALESCE(tmp.Aar, {aar}) = {aar}");
            }

            if (!String.IsNullOrEmpty(maaned?.ToString()))
            {
                sql.AppendLine($" and COALESCE(tmp.Maaned, {maaned}) = {maaned}");
            }
            // Company and property filters are added for any non-null argument, using its text as
            // it is.
            if (selskab != null)
            {
                sql.AppendLine($"and tmp.Selskabnr ={selskab}");
            }
            if (ejendom != null)
            {
                sql.AppendLine($"and tmp.Ejendomnr ={ejendom}");
            }
            sql.AppendLine("  order by GodkendtStatus desc, tmp.SelskabNr asc, tmp.EjendomNr asc, tmp.LejemaalNr asc, tmp.LejerNr asc");
            return sql.ToString();
        }

        /// <summary>
        /// Companies allowed by the current security text, ordered by number.
        /// </summary>
        public static string GetSelskabSql()
        {
            return "Select SelskabNr, SelskabNavn from Selskab (NOLOCK) where 1=1 " + SelskabSikkerhed + " order by SelskabNr";
        }

        /// <summary>
        /// Properties allowed by the security text, sorted by company and then property number.
        /// </summary>
        public static string GetEjendomSql()
        {
            return "Select SelskabNr, EjendomNr, EjendomNavn from Ejendom (NOLOCK) where 1=1 " + EjendomSikkerhed + " order by SelskabNr,ejendomNr";
        }

        /// <summary>
        /// Every charge type, with no security filter.
        /// </summary>
        public static string GetOpkrTypeSql()
        {
            return "select OT.OpkrTypeNr, OT.OpkrTypeNavn from  OpkrType OT (NOLOCK)";
        }

        /// <summary>
        /// Builds a batch that computes two reconciliation dates and calls
        /// dbo.Spunikkonvprg_GetLejeAfstemningPrLejer. The arguments are positional, so their order
        /// here must match the procedure's parameter list.
        /// </summary>
        public static string GetLejerBelobSql(object selskabnr, object ejendomnr, int aar, int maaned, bool medtagglposter, object admin, bool kunmaaned)
        {
            var sql = new StringBuilder();
            sql.AppendLine("declare @beregndato date, @afstemdato date");
            // @afstemdato is the first day of the selected month: EOMONTH of the 1st with offset
            // -1 is the last day of the month before, plus one day. For maaned 3 and aar 2024 that
            // is 2024-02-29 + 1 = 2024-03-01.
            sql.AppendLine($"SELECT @afstemdato = DATEADD(DAY,1,EOMONTH(CONVERT(date, '01-{maaned}-{aar}', 105),-1))");
            // @beregndato is the first day of the month before: offset -2 gives 2024-01-31, and
            // one more day gives 2024-02-01.
            sql.AppendLine($"SELECT @beregndato = DATEADD(DAY, 1,EOMONTH(CONVERT(date, '01-{maaned}-{aar}', 105),-2))");

            // An empty or missing company or property becomes the literal NULL, leaving the
            // procedure to decide what that means. Otherwise the value's text is inserted.
            string ssknr = "NULL";
            if (!String.IsNullOrEmpty(selskabnr?.ToString()))
            {
                ssknr = $"{selskabnr}";
            }

            string ejdnr = "NULL";
            if (!String.IsNullOrEmpty(ejendomnr?.ToString()))
            {
                ejdnr = $"{ejendomnr}";
            }

            string adminnummer = "NULL";
            if (!String.IsNullOrEmpty(admin?.ToString()))
            {
                // Initials go through SqlHelper.ConvertToSqlString to become a literal; empty
                // initials stay NULL.
                adminnummer = SqlHelper.ConvertToSqlString(admin.ToString());
            }

            // Both flags are sent as 1 or 0, in the positions the call below expects.
            int medtagglposterBit = medtagglposter ? 1 : 0;
            int kunmaanedBit = kunmaaned ? 1 : 0;
            sql.AppendLine(@"EXEC dbo.Spunikkonvprg_GetLejeAfstemningPrLejer @beregndato, @afstemdato, " + ssknr + ", " + ejdnr + ", " + medtagglposterBit + ", " + adminnummer +", " + kunmaanedBit);

            return sql.ToString();
        }

        /// <summary>
        /// Property-level counterpart of GetLejerBelobSql. It uses the same date variables and
        /// flags but has no property argument, and it calls
        /// dbo.Spunikkonvprg_GetLejeAfstemningPrejendom with the arguments in that procedure's
        /// order.
        /// </summary>
        public static string GetSelskabSql(object selskabnr, int aar, int maaned, bool medtagglposter, object admin, bool kunmaaned)
        {
            var sql = new StringBuilder();
            sql.AppendLine("declare @beregndato date, @afstemdato date");
            sql.AppendLine($"SELECT @afstemdato = DATEADD(DAY,1,EOMONTH(CONVERT(date, '01-{maaned}-{aar}', 105),-1))");
            sql.AppendLine($"SELECT @beregndato = DATEADD(DAY, 1,EOMONTH(CONVERT(date, '01-{maaned}-{aar}', 105),-2))");

            string ssknr = "NULL";
            if (!String.IsNullOrEmpty(selskabnr?.ToString()))
            {
                ssknr = $"{selskabnr}";
            }

            string adminnummer = "NULL";
            if (!String.IsNullOrEmpty(admin?.ToString()))
            {
                adminnummer = SqlHelper.ConvertToSqlString(admin.ToString());
            }

            int medtagglposterBit = medtagglposter ? 1 : 0;
            int kunmaanedBit = kunmaaned ? 1 : 0;

            sql.AppendLine(@"EXEC dbo.Spunikkonvprg_GetLejeAfstemningPrejendom @beregndato, @afstemdato, " + ssknr + ", " + medtagglposterBit + ", " + adminnummer + ", " + kunmaanedBit);

            return sql.ToString();
        }

        /// <summary>
        /// Builds the multi-month reconciliation report. For each lease, tenant and configured
        /// charge type, it sums postings for the selected month and earlier months and splits them
        /// at the month's approval snapshot. Where nothing was posted, it adds an expected amount.
        /// With lejer true it returns one row per tenant with comment columns; otherwise rows are
        /// summed per property and charge type with approval columns. medtagengangsopkr appends a
        /// one-off branch by UNION ALL.
        /// </summary>
        public static string GetErhvervSql(bool lejer, object selskabnr, object ejendomnr, int aar, int maaned, object bagud,
                                           object lejemaalstype, object admin, bool medforfald,
                                           bool prboligtype, bool prterminer, int dagekonvkodeid, bool medtagengangsopkr,
                                           bool medtagautoreguleringer, bool medtagBoligposterUdenfor, bool benytOpkrfoersteDato,
                                           bool medtaglaan, bool visIkkeIndflyt, bool TomgangJN, bool VisKunGodkendteVarslinger, bool VisKunLejersVarslinger, bool VisBoligMoms, bool VisEjendommeAdm)
        {
            // Number of earlier months, default 3. Every per-month loop runs from this value down
            // to 0, so 3 yields four column sets: sum3 for the oldest month through sum0 for the
            // selected one. int.TryParse sets the value to 0 when the text is not a number, which
            // leaves only the selected month.
            int antalmaaneder = 3;
            if (!String.IsNullOrEmpty(bagud?.ToString()))
            {
                int.TryParse(bagud?.ToString(), out antalmaaneder);
            }

            // Last argument passed to the expected-amount functions: the literal 'J' when only
            // approved notices are wanted, SQL NULL otherwise.
            string VisGodkendtVarslinger = "null";
            if (VisKunGodkendteVarslinger)
                VisGodkendtVarslinger = "'J'";

            // The NULL literal feeds @selskabnr, whose COALESCE filter then matches every company.
            string ssknr = "NULL";
            if (!String.IsNullOrEmpty(selskabnr?.ToString()))
            {
                ssknr = $"{selskabnr}";
            }

            // The property text is used only when given; @ejendomnr is declared and filtered under
            // that same condition.
            string ejdnr = "NULL";
            if (!String.IsNullOrEmpty(ejendomnr?.ToString()))
            {
                ejdnr = $"{ejendomnr}";
            }

            // Chooses the tenant column that becomes OpkrDato. In the due-date filter, that
            // column's month is where the tenant's billing cycle starts.
            string opkrkey = $"OpkrStdStartDato";
            if (benytOpkrfoersteDato)
                opkrkey = $"OpkrForsteDato";

            var sql = new StringBuilder();

            // @fradato is the first day of the oldest month. With aar 2024, maaned 3 and 3 months
            // back, EOMONTH offset -4 gives 2023-11-30, and one more day gives 2023-12-01.
            sql.AppendLine($@"declare @fradato  DATE= DATEADD(DAY,1,EOMONTH(CONVERT(date,  '01-{maaned}-{aar}', 105),-{antalmaaneder + 1}))");
            // @tildate is the first day of the selected month, 2024-03-01 in that example. Its
            // year and month select the approval and comment rows.
            sql.AppendLine($@"declare @tildate  DATE= DATEADD(DAY, 1,EOMONTH(CONVERT(date, '01-{maaned}-{aar}', 105),-1))");
            // @LejerDate is the last day of the selected month, 2024-03-31. It bounds posting
            // dates and the move-in check.
            sql.AppendLine("declare @LejerDate  Date = EOMONTH(@tildate)");

            sql.AppendLine("DECLARE @NowDate datetime = dbo.fn_Dato()");

            // Always declared. When it is NULL, the filter COALESCE(@selskabnr, l.selskabnr)
            // compares each tenant's company with itself and keeps all of them.
            sql.AppendLine($"declare     @selskabnr INT = {ssknr}");
            // Declared only when a property is given, and the filter that reads it is emitted
            // under the same test. The two must stay paired, or the batch refers to an undeclared
            // variable.
            if (!String.IsNullOrEmpty(ejendomnr?.ToString())) sql.AppendLine($"    declare @ejendomnr INT = {ejdnr}");
            sql.AppendLine("");
            sql.AppendLine("");

            // Table of charge type numbers, split on ';' from OpkrTyper2 of one settings row (TOP
            // 1, no ordering). The later LEFT JOIN to OpkrType pairs every lease with each of
            // them.
            sql.AppendLine("\tDECLARE @table TABLE(string VARCHAR(MAX));");

            sql.AppendLine(" INSERT INTO @table");
            sql.AppendLine("               SELECT string");
            sql.AppendLine("               FROM dbo.StrListToTable");
            sql.AppendLine("               (");
            sql.AppendLine("               (");
            sql.AppendLine("                   SELECT TOP 1 OpkrTyper2");
            sql.AppendLine("                   FROM DsLejeafstemSetting(NOLOCK)");
            sql.AppendLine("               ), ';'");
            sql.AppendLine("               );");

            // The ids of properties the given user currently administers are gathered once into
            // @ejdIds. The WHERE of each branch reads the table under the same condition.
            if (!String.IsNullOrEmpty(admin?.ToString()))
            {
                sql.AppendLine("DECLARE @ejdIds TABLE(id int);");
                sql.AppendLine("INSERT INTO @ejdIds");
                sql.AppendLine("select Recordid from AdrFunk af (NOLOCK)");
                sql.AppendLine("                      where Tabelnavn = 'EJENDOM'");
                sql.AppendLine("                      and coalesce(af.Fradato, @NowDate) <= @NowDate");
                sql.AppendLine("                      and  coalesce(af.Tildato, @NowDate) >= @NowDate");
                sql.AppendLine($"                      and Funktion  = {Program.ProgramIndstillinger.Data.AdminAdrFunk}");
                sql.AppendLine("                      and Adresseident in (");
                sql.AppendLine("                      select Adresseident from AdrFunk af1 (NOLOCK) where Tabelnavn = 'BRUGER' ");
                sql.AppendLine("     and coalesce(af1.Fradato, @NowDate) <= @NowDate");
                sql.AppendLine("                      and  coalesce(af1.Tildato, @NowDate) >= @NowDate");
                sql.AppendLine("and af1.RecordID = (select top 1 brugerid from Bruger (NOLOCK) where BrugerInit = " + SqlHelper.ConvertToSqlString(admin) + "))");
                sql.AppendLine(" ");
            }

            // Loan type codes from the two groups listed here. Only the loan clause added when
            // medtaglaan is set reads them.
            sql.AppendLine("DECLARE @laankoder TABLE(id int);");
            sql.AppendLine(" ");
            sql.AppendLine("insert into @laankoder");
            sql.AppendLine("select KodeId from Kode (NOLOCK) where KodeTabel = 'LAANTYPE' and KodeTabelGruppe IN (1,5)");
            sql.AppendLine(" ");
            // Function codes of group 3. JuridiskLejer1 takes the first current address name
            // linked to the tenant through one of these functions.
            sql.AppendLine("DECLARE @funkGrp3 TABLE(id int);");
            sql.AppendLine(" ");
            sql.AppendLine("insert into @funkGrp3");
            sql.AppendLine("select kodeid from kode (NOLOCK) where kodetabel = 'FUNKTION' and KodeTabelGruppe = 3");
            sql.AppendLine(" ");
            // Highest posting id at run time, returned as LastBoligPosid on every first-branch
            // row.
            sql.AppendLine("declare @moxboligposid int = (select MAX(BoligPosid) from BoligPos BP (NOLOCK))");

            sql.AppendLine(" ");
            // In property mode, this outer layer groups tenant rows to property and charge type,
            // plus BoligType or OpkrStdAntalTerminer when asked. It sums the money columns and
            // takes MAX of the rest. Columns not asked for are still emitted as NULL, so the
            // layout stays fixed and still lines up with the second branch of the UNION ALL.
            if (!lejer)
            {
                string boligtype = prboligtype ? "BoligType," : "cast(null as Varchar(20)) as BoligType,";
                string terminer = prterminer ? "OpkrStdAntalTerminer," : "null as OpkrStdAntalTerminer,";
                sql.AppendLine("\t   select 'N' as Engang, SelskabNr, EjendomNr, OpkrTypeNr,  " + boligtype + " " + terminer + " ");
                // Rows with no posting id show 0.
                sql.AppendLine("  coalesce(MAX(LastBoligPosid), 0) LastBoligPosid,");
                sql.AppendLine(" cast(MAX(OpkrGruppe) as Varchar(20)) AS opkrgruppe,");
                sql.AppendLine("       MAX(OpkrTypeNavn) as OpkrTypeNavn, ");
                sql.AppendLine("\t\t   MAX(GodkendtAf) as GodkendtAf, ");
                sql.AppendLine("\t\t   MAX(GodkendtDato) as GodkendtDato, ");
                sql.AppendLine("\t\t   MAX(AcceptAf) as AcceptAf, ");
                sql.AppendLine("\t\t   MAX(AcceptDato) as AcceptDato, ");
                sql.AppendLine("\t\t   MAX(AcceptTekst) as AcceptTekst, ");
                sql.AppendLine("\t\t   MAX(HasAutoregulering) as HasAutoregulering, ");
                // This month loop mirrors the inner layers. colsum, coldiff0 and coldiffpct0 are
                // constant 0.00 columns that the query itself never fills.
                for (int i = antalmaaneder; i >= 0; i--)
                {
                    sql.AppendLine($"\t\t\tSUM(sum{i}) as sum{i}, ");
                    sql.AppendLine($"\t\t\tSUM(changes{i})  as changes{i},");
                    sql.AppendLine($"\t\t\tSUM(fiktiv{i})  as fiktiv{i}, ");
                    sql.AppendLine($"\t\t\tSUM(engangfiktiv{i})  as engangfiktiv{i}, ");
                    sql.AppendLine($"\t\t\t0.00  as colsum{i}, ");
                }
                sql.AppendLine("\t\t\t0.00  as coldiff0, ");
                sql.AppendLine("\t\t\t0.00  as coldiffpct0, ");
                sql.AppendLine("\t\t  MAX(GodkendtTekst) as GodkendtTekst,");
                sql.AppendLine("\t\t   MAX(Opkraevningsmetode) as Opkraevningsmetode ");
                sql.AppendLine("    from (");
            }
            else
                sql.AppendLine("\t   select 'N' as Engang, * from ( ");

            // Middle layer: reads the grouped rows from tmp and derives the expected amount fiktiv
            // for each month.
            sql.AppendLine("\t   select SelskabNr, ");
            sql.AppendLine("       EjendomNr, ");
            sql.AppendLine("       LejemaalNr, ");
            sql.AppendLine("       LejerNr, ");
            sql.AppendLine("       GodkendJaNej, ");
            if (lejer)
            {
                // Current tenant name: Navn1 of the first current address tied to the tenant id
                // through a group-3 function, or NULL if there is none.
                sql.AppendLine("(select top 1 adr.Navn1 from Adresse adr (NOLOCK) JOIN AdrFunk adrf (NOLOCK) ON (adr.AdresseIdent = adrf.AdresseIdent and adr.FraDato <= @NowDate AND COALESCE(Adr.TilDato, @NowDate) >= @NowDate) where adrf.RecordId = Lejerid and adrf.Funktion IN (select id from @funkgrp3)  and adrf.FraDato <= @NowDate AND COALESCE(adrf.TilDato, @NowDate) >= @NowDate) as JuridiskLejer1,");
            }


            if (prboligtype) sql.AppendLine("       cast( BoligType as Varchar(20)) BoligType, ");
            sql.AppendLine("\t\t   DageKonv,");
            if (lejer) sql.AppendLine("\t\t   OpkrDato,");
            sql.AppendLine("\t\t   IndflytDato,");
            sql.AppendLine("\t\t   FraFlytFrigordato, ");

            sql.AppendLine("\t\t   opkrgruppe,");

            sql.AppendLine("       OpkrTypeNr, ");
            sql.AppendLine("      LastBoligPosid, ");
            if (prterminer) sql.AppendLine("      OpkrStdAntalTerminer,");
            // Month bounds are computed in C#. For i = 1 with March 2024 selected, maanedens_start
            // is 2024-02-01 and maanedens_slut is 2024-02-29; both are inserted as literals
            // through SqlHelper.ConvertToSqlString.
            for (int i = antalmaaneder; i >= 0; i--)
            {
                var maanedens_start = new DateTime(aar, maaned, 1).AddMonths(-i);

                var maanedens_slut = maanedens_start.AddMonths(1).AddDays(-1);

                sql.AppendLine($"\t\t\tcoalesce(sum{i},0.00) as sum{i}, ");
                sql.AppendLine($"\t\t\tcoalesce(changes{i},0.00) as changes{i},");

                // The expected amount applies only when nothing was posted for the month, and a
                // tenant who moved out before the month began gets 0. A NULL move-out date becomes
                // the month start, which is not before itself, so such tenants reach the function
                // call.
                sql.AppendLine($"\t\t\tcast(case coalesce(sum{i},0.00) when 0.00 then ");
                sql.AppendLine("case when coalesce(FraFlytFrigordato, " + SqlHelper.ConvertToSqlString(maanedens_start) + ") < " + SqlHelper.ConvertToSqlString(maanedens_start) + " then 0");
                sql.AppendLine("else ");
                // When loans are included, a loan term in the month, either by term date or by an
                // overlapping term period, switches to the loan amount function. Otherwise the
                // notice function below is used.
                if (medtaglaan)
                {
                    sql.AppendLine("case when exists (select * from Laan l (NOLOCK) JOIN LaanTermin LT (NOLOCK) ON l.LaanId = LT.LaanId where l.OpkrtypeAfdrag = OpkrTypeNr AND l.RecordId = LejerID AND  ((lt.TerminsDato >= " + SqlHelper.ConvertToSqlString(maanedens_start));
                    sql.AppendLine("                                                 AND lt.TerminsDato <=  " + SqlHelper.ConvertToSqlString(maanedens_slut) + ")");
                    sql.AppendLine("                                                 or ( lt.PeriodeFra <= " + SqlHelper.ConvertToSqlString(maanedens_slut) + " AND lt.PeriodeTil >= " + SqlHelper.ConvertToSqlString(maanedens_start) + " ))) then ");

                    sql.AppendLine("dbo.DSBolig_LaanPrDato(SelskabNr, EjendomNr, LejemaalNr, LejerNr, @fradato, OpkrTypeNr, null, " + SqlHelper.ConvertToSqlString(maanedens_start) + ",  " + SqlHelper.ConvertToSqlString(maanedens_slut) + ")");
                    sql.AppendLine("else");
                    sql.AppendLine("\t\tdbo.Dsfn_GetVarling(SelskabNr, EjendomNr, LejemaalNr, LejerNr,DageKonv, coalesce(OpkrStdAntalTerminer, 12),OpkrDato,IndflytDato,");
                    sql.AppendLine(" FraFlytFrigordato," + SqlHelper.ConvertToSqlString(maanedens_start) + ",  " + SqlHelper.ConvertToSqlString(maanedens_slut) + ", @fradato,  @LejerDate,OpkrTypeNr, " + VisGodkendtVarslinger + "  ) ");
                }
                else if (VisKunLejersVarslinger)
                {
                    // Tenant-only notice function, chosen when loans are excluded and
                    // VisKunLejersVarslinger is set.
                    sql.AppendLine("\t\tdbo.Dsfn_GetKunLejerVarling(SelskabNr, EjendomNr, LejemaalNr, LejerNr,DageKonv, coalesce(OpkrStdAntalTerminer, 12),OpkrDato,IndflytDato,");
                    sql.AppendLine(" FraFlytFrigordato," + SqlHelper.ConvertToSqlString(maanedens_start) + ",  " + SqlHelper.ConvertToSqlString(maanedens_slut) + ", @fradato,  @LejerDate,OpkrTypeNr, " + VisGodkendtVarslinger + "  ) ");
                } 
                else
                {
                    sql.AppendLine("\t\tdbo.Dsfn_GetVarling(SelskabNr, EjendomNr, LejemaalNr, LejerNr,DageKonv, coalesce(OpkrStdAntalTerminer, 12),OpkrDato,IndflytDato,");
                    sql.AppendLine(" FraFlytFrigordato," + SqlHelper.ConvertToSqlString(maanedens_start) + ",  " + SqlHelper.ConvertToSqlString(maanedens_slut) + ", @fradato,  @LejerDate,OpkrTypeNr, " + VisGodkendtVarslinger + "  ) ");
                }
                // Closes the CASE on the move-out date. The loan branch opened one more CASE,
                // which the extra end below closes, so the two must change together.
                sql.AppendLine("\t\t   end");
                if (medtaglaan)
                {
                    sql.AppendLine("\t\t   end");
                }
                sql.AppendLine("\t\t\telse");
                sql.AppendLine("\t\t\t  0.00");
                // The expected amount is cast to decimal(12,2) and is 0.00 when the month has
                // postings. engangfiktiv is always 0 in this recurring branch.
                sql.AppendLine($"\t\t\tend as Decimal(12, 2)) fiktiv{i}, ");
                sql.AppendLine($"\t\tcast(0 as Decimal(12, 2)) engangfiktiv{i}, ");
                // Tenant mode adds colsum here; property mode adds it at the outer layer instead.
                if (lejer)
                {
                    sql.AppendLine($"\t\t\t0.00  as colsum{i}, ");
                }
            }

            sql.AppendLine("       OpkrTypeNavn, ");
            // The flag becomes 'Ja' or 'Nej'. In property mode, the outer MAX then shows 'Ja' only
            // when every tenant row says 'Ja', because 'Nej' sorts after 'Ja'.
            sql.AppendLine("       case HasAutoregulering when 1 then 'Ja' else 'Nej' end as HasAutoregulering, ");
            // Tenant mode passes on the comment columns of all six levels, the administrator and
            // SenestAutoReg; property mode passes the approval columns.
            if (lejer)
            {
                sql.AppendLine("\t\t\t0.00  as coldiff0, ");
                sql.AppendLine("\t\t\t0.00  as coldiffpct0, ");
                sql.AppendLine("\t\t   LejerKommentarAf, ");
                sql.AppendLine("\t\t   LejerKommentarDato, ");
                sql.AppendLine("\t\t   LejerKommentarTekst, ");
                sql.AppendLine("\t\t\t LejemaalKommentarAf, ");
                sql.AppendLine("       LejemaalKommentarDato,");
                sql.AppendLine("       LejemaalKommentarTekst,");
                sql.AppendLine("\t\t\t OpkrtypenrKommentar, ");
                sql.AppendLine("       OpkrtypenrKommentarAf,");
                sql.AppendLine("       OpkrtypenrKommentarDato,");
                sql.AppendLine("\t\t\t OpkrtypeLejemaalKommentar, ");
                sql.AppendLine("       OpkrtypeLejemaalKommentarAf,");
                sql.AppendLine("       OpkrtypeLejemaalKommentarDato,");
                sql.AppendLine("\t\t\t OpkrtypeLejerKommentar, ");
                sql.AppendLine("       OpkrtypeLejerKommentarAf,");
                sql.AppendLine("       OpkrtypeLejerKommentarDato,");
                sql.AppendLine("       EjendomKommentar,");
                sql.AppendLine("       EjendomKommentarAf,");
                sql.AppendLine("       EjendomKommentarDato,");
                sql.AppendLine("\t     OpkrtypeEjendomKommentar,");
                sql.AppendLine("       OpkrtypeEjendomKommentarAf,");
                sql.AppendLine("       OpkrtypeEjendomKommentarDato,");
                sql.AppendLine("       Administrator,");
                sql.AppendLine("       SenestAutoReg,");
            }
            else
            {
                sql.AppendLine("\t\t   GodkendtAf, ");
                sql.AppendLine("\t\t   GodkendtDato, ");
                sql.AppendLine("\t\t   GodkendtTekst, ");
                sql.AppendLine("\t\t   AcceptAf, ");
                sql.AppendLine("\t\t   AcceptDato, ");
                sql.AppendLine("\t\t   AcceptTekst, ");

            }
            sql.AppendLine("\t\t   Opkraevningsmetode ");
            sql.AppendLine("\t\t    from (");


            // Innermost layer: one row per lease, tenant and charge type, with money columns for
            // each month, grouped at the end.
            sql.AppendLine("        SELECT LM.SelskabNr, ");
            sql.AppendLine("               LM.EjendomNr, ");
            sql.AppendLine("               LM.LejemaalNr, ");
            sql.AppendLine("               L.LejerNr, ");
            // Approval flag from dbo.dsfn_GetGodkendFromOpkraevning for the highest OpkrLinId
            // among the row's joined postings.
            sql.AppendLine("       (select dbo.dsfn_GetGodkendFromOpkraevning(MAX(BP.OpkrLinId), @LejerDate)) as GodkendJaNej, ");
            sql.AppendLine("                L.LejerId,");
            sql.AppendLine($"               MAX(L.{opkrkey}) OpkrDato, ");
            if (prboligtype) sql.AppendLine("               MAX(lm.BoligType) BoligType, ");
            // Day convention precedence: tenant, then lease, then property, then the caller's
            // default dagekonvkodeid.
            sql.AppendLine($" coalesce(MAX(l.DageKonvention), MAX(lm.DageKonvention), MAX(e.DAGEKONVENTION), {dagekonvkodeid}) as DageKonv,");
            sql.AppendLine("         MAX(L.IndflytDato) IndflytDato,");
            // The newer move-out date column wins over the older one.
            sql.AppendLine("\t\t\t  coalesce(MAX( L.FraFlytFrigordatoNy),MAX( L.FraFlytFrigordato)) as FraFlytFrigordato, ");

            if (!lejer)
            {
                sql.AppendLine("     MAX(T.OpkrGruppe) as opkrgruppe,");
            }
            else
            {
                sql.AppendLine("cast(MAX(T.opkrgruppe) as Varchar(20)) AS opkrgruppe,");
            }
            // Append adds no line break, but the next fragment starts with tabs, so the comma and
            // T.OpkrTypeNr stay separated.
            sql.Append($"COALESCE( cast(MAX(e.OpkrMetode) as Varchar(20)), '') AS Opkraevningsmetode,");

            sql.AppendLine("\t\tT.OpkrTypeNr, ");
            // A missing term count defaults to 12.
            sql.AppendLine("\t\tMAX(COALESCE(L.OpkrStdAntalTerminer, 12))  AS OpkrStdAntalTerminer,");

            // Splits each month's postings at the approval snapshot: a posting with an id up to
            // G.boligposid counts in sum{i}, and a later one in changes{i}. With snapshot 5000,
            // postings 4990 and 5010 go to sum and changes respectively. Without an approval row,
            // COALESCE uses 2147483647, the largest int, so everything lands in sum and changes
            // stays 0.
            for (int i = antalmaaneder; i >= 0; i--)
            {
                var month = new DateTime(aar, maaned, 1).AddMonths(-i);
                var monthEnd = month.AddMonths(1).AddDays(-1);
                sql.AppendLine("SUM(");
                sql.AppendLine("\t\t CASE");
                sql.AppendLine(@"                                            WHEN bp.boligposid <= COALESCE(G.boligposid, 2147483647)");
                
                    // Date rule. With postings outside the month included, a posting counts if it
                    // is booked in the month or its period overlaps the month. Otherwise the due
                    // date must fall in the month when medforfald is set, and the booking date
                    // when it is not. AND binds tighter than OR, so the grouping is (booked in
                    // month) OR (period overlaps).
                    if (medtagBoligposterUdenfor)
                    {
                    sql.AppendLine("                                                 AND (bp.BogforingsDato >= " + SqlHelper.ConvertToSqlString(month));
                    sql.AppendLine("                                                 AND bp.BogforingsDato <=  " + SqlHelper.ConvertToSqlString(monthEnd));
                    sql.AppendLine("                                                 or ( bp.PeriodeFraDato <= " + SqlHelper.ConvertToSqlString(monthEnd) + " AND bp.PeriodeTilDato >= " + SqlHelper.ConvertToSqlString(month) + " ))");
                    }
                    else
                    {
                        if (medforfald)
                        {
                        sql.AppendLine("                                                 AND bp.forfaldsdato >= " + SqlHelper.ConvertToSqlString(month));
                        sql.AppendLine("                                                 AND bp.forfaldsdato <=  " + SqlHelper.ConvertToSqlString(monthEnd));
                        }
                        else
                        {
                        sql.AppendLine("                                                 AND bp.BogforingsDato >= " + SqlHelper.ConvertToSqlString(month));
                        sql.AppendLine("                                                 AND bp.BogforingsDato <=  " + SqlHelper.ConvertToSqlString(monthEnd));
                        }
                    }
                // The charge type must match, repeating the LEFT JOIN condition for each posting.
                sql.AppendLine("                                                 AND coalesce(bp.OpkrTypeNr,'') = T.Opkrtypenr");
                // With VAT display, the posting's VAT flag must equal the lease's; NULL on either
                // side counts as 'J'.
                if (VisBoligMoms)
                {
                    sql.AppendLine("                                                 AND COALESCE(bp.BeregnetMomsJn, 'J') = COALESCE(lm.Momspligtig,'J')");
                }
                // Only postings marked for billing and not one-off count here. The one-off branch
                // tests EngangsOpkrJN = 'J' instead.
                sql.AppendLine("                                                 AND bp.OpkraevesJN = 'J'");
                sql.AppendLine("                                                 AND bp.EngangsOpkrJN = 'N'");
                sql.AppendLine("                                            THEN bp.belob");
                // Every posting that fails a test adds 0. Because the CASE has this ELSE, a lease
                // with no matching postings sums to 0.
                sql.AppendLine("                                            ELSE 0");
                sql.AppendLine("                                        END)");
                sql.AppendLine($"\t\t\t   as sum{i},");
                sql.AppendLine("SUM(");
                sql.AppendLine("\t\t CASE");
                sql.AppendLine(@"                                            WHEN bp.boligposid > COALESCE(G.boligposid, 2147483647)");
           
                    if (medtagBoligposterUdenfor)
                    {
                    sql.AppendLine("                                                 AND (bp.BogforingsDato >= " + SqlHelper.ConvertToSqlString(month));
                    sql.AppendLine("                                                 AND bp.BogforingsDato <=  " + SqlHelper.ConvertToSqlString(monthEnd));
                    sql.AppendLine("                                                 or ( bp.PeriodeFraDato <= " + SqlHelper.ConvertToSqlString(monthEnd) + " AND bp.PeriodeTilDato >= " + SqlHelper.ConvertToSqlString(month) + " ))");
                    }
                    else
                    {
                        if (medforfald)
                        {
                        sql.AppendLine("                                                 AND bp.forfaldsdato >= " + SqlHelper.ConvertToSqlString(month));
                        sql.AppendLine("                                                 AND bp.forfaldsdato <=  " + SqlHelper.ConvertToSqlString(monthEnd));
                        }
                        else
                        {
                        sql.AppendLine("                                                 AND bp.BogforingsDato >= " + SqlHelper.ConvertToSqlString(month));
                        sql.AppendLine("                                                 AND bp.BogforingsDato <=  " + SqlHelper.ConvertToSqlString(monthEnd));
                        }
                    }
                sql.AppendLine("                                                 AND coalesce(bp.OpkrTypeNr,'') = T.Opkrtypenr");
                if (VisBoligMoms)
                {
                    sql.AppendLine("                                                 AND COALESCE(bp.BeregnetMomsJn, 'J') = COALESCE(lm.Momspligtig,'J')");
                }
                sql.AppendLine("                                                 AND bp.OpkraevesJN = 'J'");
                sql.AppendLine("                                                 AND bp.EngangsOpkrJN = 'N'");
                sql.AppendLine("                                            THEN bp.belob");
                sql.AppendLine("                                            ELSE 0");
                sql.AppendLine("                                        END)");
                sql.AppendLine($"\t\t\t\t as changes{i},");

                // Placeholders; the middle layer computes the real expected amounts.
                sql.AppendLine($" 0 as fiktiv{i},");
                sql.AppendLine($" 0 as engangfiktiv{i},");
            }

            sql.AppendLine("\t\tMAX(COALESCE(T.OpkrTypeNavn, '')) AS OpkrTypeNavn, ");
            // The same value on every row, taken from the variable set at the batch start.
            sql.AppendLine("        @moxboligposid as LastBoligPosid,");
            // Auto-regulation flag from dbo.Dsfn_GetAutoregulering over the whole period, or 0
            // when not requested.
            if (medtagautoreguleringer)
                sql.AppendLine("dbo.Dsfn_GetAutoregulering(lm.SelskabNr, lm.EjendomNr, lm.LejemaalNr, MAX(l.LejerID), T.OpkrTypeNr, @fradato, @tildate) as HasAutoregulering, ");
            else
                sql.AppendLine(" 0 as HasAutoregulering, ");
            // Comment columns come from the six comment joins below. MAX picks one value when
            // several comments match.
            if (lejer)
            {
                sql.AppendLine("\t       MAX(COALESCE(K.KommentarAf, '')) AS LejerKommentarAf, ");
                sql.AppendLine("      MAX(K.KommentarDato) AS LejerKommentarDato, ");
                sql.AppendLine("      MAX(COALESCE(K.KommentarTekst, '')) AS LejerKommentarTekst, ");
                sql.AppendLine("      MAX(COALESCE(K1.KommentarAf, '')) AS LejemaalKommentarAf, ");
                sql.AppendLine("      MAX(K1.KommentarDato) AS LejemaalKommentarDato,");
                sql.AppendLine("      MAX(COALESCE(K1.KommentarTekst, '')) AS LejemaalKommentarTekst, ");
                sql.AppendLine("");
                sql.AppendLine("");
                sql.AppendLine("\t  MAX(COALESCE(K2.KommentarTekst, '')) as OpkrtypenrKommentar,");
                sql.AppendLine("\t  MAX(COALESCE(K2.KommentarAf, '')) as OpkrtypenrKommentarAf,");
                sql.AppendLine("\t  MAX(k2.KommentarDato) as OpkrtypenrKommentarDato,");

                sql.AppendLine("      MAX(COALESCE(K3.KommentarTekst, '')) as OpkrtypeLejemaalKommentar,");
                sql.AppendLine("\t  MAX(COALESCE(K3.KommentarAf, '')) as OpkrtypeLejemaalKommentarAf,");
                sql.AppendLine("\t  MAX(K3.KommentarDato) as OpkrtypeLejemaalKommentarDato,");

                sql.AppendLine("\t  MAX(COALESCE(K4.KommentarTekst, '')) as OpkrtypeLejerKommentar,");
                sql.AppendLine("\t  MAX(COALESCE(K4.KommentarAf, '')) as OpkrtypeLejerKommentarAf,");
                sql.AppendLine("\t  MAX(K4.KommentarDato) as OpkrtypeLejerKommentarDato,");

                sql.AppendLine("\t  MAX(COALESCE(K5.KommentarTekst, '')) as EjendomKommentar,");
                sql.AppendLine("\t  MAX(COALESCE(K5.KommentarAf, '')) as EjendomKommentarAf,");
                sql.AppendLine("\t  MAX(K5.KommentarDato) as EjendomKommentarDato,");


                sql.AppendLine(" MAX(COALESCE(K6.KommentarTekst, '')) as OpkrtypeEjendomKommentar,");
                sql.AppendLine("\t  MAX(COALESCE(K6.KommentarAf, '')) as OpkrtypeEjendomKommentarAf,");
                sql.AppendLine("\t  MAX(K6.KommentarDato) as OpkrtypeEjendomKommentarDato,");
                sql.AppendLine("\t (select dbo.DSSenestAutoReg(lm.SelskabNr,lm.ejendomnr,lm.LejemaalNr,null, T.OpkrtypeNr ,@NowDate)) as SenestAutoReg,");
            }
            else
            {
                // Approval columns from G; NULL texts become empty strings.
                sql.AppendLine("    MAX(COALESCE(G.GodkendtAf, '')) AS GodkendtAf, ");
                sql.AppendLine("  MAX(G.GodkendtDato) AS GodkendtDato, ");
                sql.AppendLine("        MAX(COALESCE(G.GodkendtTekst, '')) AS GodkendtTekst, ");
                sql.AppendLine("    MAX(COALESCE(G.AcceptAf, '')) AS AcceptAf, ");
                sql.AppendLine("  MAX(G.AcceptDato) AS AcceptDato, ");
                sql.AppendLine("        MAX(COALESCE(G.AcceptTekst, '')) AS AcceptTekst, ");

            }
            //Danner administrator ud fra brugerinit og brugernavn, hvor der tjekkes, hvilke brugere der har adgang til denne ejendom/funktion.
            sql.AppendLine("COALESCE((select top 1 CONCAT(b.BrugerInit, '  ', b.BrugerNavn) from Bruger b (NOLOCK)");
            sql.AppendLine("     join AdrFunk AF1 (NOLOCK) on (AF1.Tabelnavn = 'BRUGER' and af1.RecordID = b.BrugerId)");
            sql.AppendLine("     join AdrFunk AF2 (NOLOCK) on (AF1.AdresseIdent = AF2.AdresseIdent and AF2.Tabelnavn = 'EJENDOM'");
            // The property id is wrapped in MAX because this subquery sits in the grouped SELECT
            // and e.ejendomid is not a GROUP BY column.
            sql.AppendLine($"and AF2.Funktion = {Program.ProgramIndstillinger.Data.AdminAdrFunk} and MAX(e.ejendomid) = af2.RecordID)");
            sql.AppendLine("     where coalesce(af1.Fradato, @NowDate) <= @NowDate");
            sql.AppendLine("\t and  coalesce(af1.Tildato, @NowDate) >= @NowDate");
            sql.AppendLine("     and coalesce(af2.Fradato, @NowDate) <= @NowDate");
            sql.AppendLine("\t and  coalesce(af2.Tildato, @NowDate) >= @NowDate  ");
            sql.AppendLine("\t    group by b.brugerinit, b.BrugerNavn");
            sql.AppendLine(" ),'') As Administrator");
            // Core rows: each lease joined to its tenants and its property.
            sql.AppendLine("          FROM lejemaal lm(NOLOCK)");
            sql.AppendLine("             JOIN Lejer l(NOLOCK) ON(lm.SelskabNr = l.SelskabNr");
            sql.AppendLine("                                     AND lm.EjendomNr = l.EjendomNr");
            sql.AppendLine("                                     AND lm.LejemaalNr = l.LejemaalNr)");
            sql.AppendLine("             JOIN Ejendom E(NOLOCK) ON(E.SelskabNr = lm.SelskabNr");
            sql.AppendLine("                                       AND E.ejendomNr = lm.EjendomNr)");
            sql.AppendLine("");

            // This join is not tied to the lease, so every lease and tenant row is paired with
            // each configured charge type. The EXISTS test below drops pairs with nothing to show.
            sql.AppendLine("\t\t\t  LEFT JOIN OpkrType T(NOLOCK) ON ( t.opkrtypenr in (\t SELECT string    FROM @table))\t");
            // Postings of the tenant for that charge type, booked between @fradato and @LejerDate.
            // A posting booked outside that span never reaches the per-month CASE, even when its
            // due date or period would match.
            sql.AppendLine(@"LEFT JOIN BOLIGPOS BP (NOLOCK) on (BP.TABELNAVN = 'LEJER'");
            sql.AppendLine("                 and BP.recordid = l.LejerId");
            sql.AppendLine("\t\t\t\t and coalesce(BP.OpkrTypeNr,'') = T.OpkrTypeNr");
            sql.AppendLine("                 AND BP.BogforingsDato >= @fradato");
            sql.AppendLine("\t\t\t\t AND BP.BogforingsDato <= @LejerDate");
            sql.AppendLine("\t\t\t )");

            // Approval row of the selected month. Its boligposid is the snapshot, and its texts
            // feed property mode.
            sql.AppendLine("             LEFT JOIN DsLejeafstemGodkendelse G (NOLOCK) ON (G.SelskabNr = LM.SelskabNr");
            sql.AppendLine("                       AND G.ejendomNr = LM.EjendomNr");
            sql.AppendLine("                       AND G.Aar = DATEPART(yyyy, @tildate)");
            sql.AppendLine("                       AND g.Maaned = DATEPART(Month, @tildate))");

            // Comment levels, each for the selected month: K is tenant, K1 lease, K2 charge type
            // alone, K3 lease and charge type, K4 tenant and charge type, K5 property, K6 property
            // and charge type. NULL key columns mark which level a comment belongs to.
            if (lejer)
            {
                sql.AppendLine("           LEFT JOIN DsLejeafstemKommentar K (NOLOCK) ON (K.SelskabNr = LM.SelskabNr");
                sql.AppendLine("                  AND K.ejendomNr = LM.EjendomNr");
                sql.AppendLine("                  AND K.LejemaalNr = LM.LejemaalNr");
                sql.AppendLine("                  AND K.LejerNr = L.LejerNr");
                sql.AppendLine("\t\t\t\t\t        AND K.OpkrTypeNr Is null");
                sql.AppendLine("                  AND K.Aar = DATEPART(yyyy, @tildate)");
                sql.AppendLine("                  AND K.Maaned = DATEPART(Month, @tildate))");
                sql.AppendLine("           LEFT JOIN DsLejeafstemKommentar K1 (NOLOCK) ON (K1.SelskabNr = LM.SelskabNr");
                sql.AppendLine("                  AND K1.ejendomNr = LM.EjendomNr");
                sql.AppendLine("                  AND K1.LejemaalNr = LM.LejemaalNr");
                sql.AppendLine("                  AND K1.LejerNr IS NULL");
                sql.AppendLine("\t\t\t\t\t        AND K1.OpkrTypeNr Is null");
                sql.AppendLine("                  AND K1.Aar = DATEPART(yyyy, @tildate)");
                sql.AppendLine("                  AND K1.Maaned = DATEPART(Month, @tildate))");
                sql.AppendLine(" \t\t\t     LEFT JOIN DsLejeafstemKommentar K2 (NOLOCK) ON (K2.SelskabNr is null");
                sql.AppendLine("\t\t\t\t\t        AND K2.EjendomNr is null");
                sql.AppendLine("\t\t\t\t\t        AND K2.LejemaalNr is null");
                sql.AppendLine("\t\t\t\t\t        AND K2.LejerNr is null");
                sql.AppendLine("\t\t\t\t\t        AND K2.OpkrTypeNr = T.OpkrTypeNr");
                sql.AppendLine("                  AND K2.Aar = DATEPART(yyyy, @tildate)");
                sql.AppendLine("                  AND K2.Maaned = DATEPART(Month, @tildate))");
                sql.AppendLine("\t\t\t     LEFT JOIN DsLejeafstemKommentar K3 (NOLOCK) ON (K3.SelskabNr = LM.SelskabNr");
                sql.AppendLine("\t\t\t\t\t        AND K3.EjendomNr = LM.EjendomNr");
                sql.AppendLine("\t\t\t\t\t        AND K3.LejemaalNr = LM.LejemaalNr");
                sql.AppendLine("                  AND K3.LejerNr IS NULL");
                sql.AppendLine("\t\t\t\t\t        AND K3.OpkrTypeNr = T.OpkrTypeNr");
                sql.AppendLine("                  AND K3.Aar = DATEPART(yyyy, @tildate)");
                sql.AppendLine("                  AND K3.Maaned = DATEPART(Month, @tildate))");
                sql.AppendLine("\t\t\t     LEFT JOIN DsLejeafstemKommentar K4 (NOLOCK) ON (K4.SelskabNr = LM.Selskabnr");
                sql.AppendLine("                  AND K4.Ejendomnr = LM.Ejendomnr");
                sql.AppendLine("                  AND K4.LejemaalNr = LM.LejemaalNr");
                sql.AppendLine("                  AND K4.LejerNr = L.LejerNr");
                sql.AppendLine("\t\t\t\t\t        AND K4.OpkrTypeNr = T.OpkrTypeNr");
                sql.AppendLine("\t\t\t\t\t        AND K4.Aar = DATEPART(yyyy, @tildate)");
                sql.AppendLine("                  AND K4.Maaned = DATEPART(Month, @tildate))");
                sql.AppendLine("\t\t\t     LEFT JOIN DsLejeafstemKommentar K5 (NOLOCK) ON (K5.SelskabNr = lm.SelskabNr");
                sql.AppendLine("                  AND K5.EjendomNr = lm.EjendomNr");
                sql.AppendLine("\t\t\t\t\t        AND K5.LejemaalNr is null");
                sql.AppendLine("\t\t\t\t\t        AND K5.LejerNr is null");
                sql.AppendLine("\t\t\t\t\t        AND K5.OpkrTypeNr is null");
                sql.AppendLine("\t\t\t\t\t        AND K5.Aar = DATEPART(yyyy, @tildate)");
                sql.AppendLine("                  AND K5.Maaned = DATEPART(Month, @tildate))");
                sql.AppendLine("\t          LEFT JOIN DsLejeafstemKommentar K6 (NOLOCK) ON (K6.SelskabNr = LM.SelskabNr");
                sql.AppendLine("                  AND K6.ejendomNr = LM.EjendomNr");
                sql.AppendLine("\t\t\t\t\t        AND K6.LejemaalNr is null");
                sql.AppendLine("\t\t\t\t\t        AND K6.LejerNr is null");
                sql.AppendLine("\t\t\t\t\t        AND K6.OpkrTypeNr = T.OpkrTypeNr");
                sql.AppendLine("\t\t\t\t\t        AND K6.Aar = DATEPART(yyyy, @tildate)");
                sql.AppendLine("                  AND K6.Maaned = DATEPART(Month, @tildate))");
            }


            // The lease must overlap the period: not ended before @fradato and not started after
            // @tildate. NULL ends count as open.
            sql.AppendLine("        WHERE 1 = 1");
            sql.AppendLine("              AND COALESCE(lm.LejemaalSlut, @fradato) >= @fradato");
            sql.AppendLine("              AND COALESCE(lm.LejemaalStart, @tildate) <= @tildate");
            // Unless tenants not yet moved in are wanted, the move-in date must be on or before
            // the month's last day. A NULL move-in date fails this test.
            if (!visIkkeIndflyt)
            {
                sql.AppendLine("              AND l.IndflytDato <= @LejerDate");
            }
            // The security filter is applied through a subquery on Ejendom.
            sql.AppendLine(" AND e.ejendomid IN (select ejendomid from Ejendom (NOLOCK) where 1=1 " + EjendomSikkerhed + ")");
            // Without TomgangJN, only tenants with an even tenant number are kept.
            if (!TomgangJN)
            {
                sql.AppendLine("              AND l.lejernr % 2 = 0");
            }
            // A NULL @selskabnr makes this compare each company with itself.
            sql.AppendLine("              AND l.selskabnr = COALESCE(@selskabnr, l.selskabnr)");
            // The tenant must not have moved out before the period began; NULL dates pass.
            sql.AppendLine("              AND COALESCE(l.FraflytFrigorDatoNy, l.Fraflytfrigordato, @fradato) >= @fradato");
            // Due-date mode keeps a tenant only when its billing-start month is one the cycle
            // reaches from the selected month. Each expression ((m + k - 1) % 12) + 1 steps k
            // months from m and wraps after December. For month 3 with 4 terms the months are 3,
            // 6, 9 and 12, so a tenant whose start month is one of these stays. A term count of 12
            // always passes, a count not listed gives 0 and drops the row, and a NULL start date
            // counts as January.
            if (medforfald)
            {
                var currentmonthdate = new DateTime(aar, maaned, 1);
                sql.AppendLine("and 1 = case coalesce(OpkrStdAntalTerminer, 12) ");
                sql.AppendLine(@"         when 12 then 1");
                sql.AppendLine($@"        when 6 then  (select 1 where coalesce(datepart(month, L.{opkrkey}),1) in (((({currentmonthdate.Month} +0 -1) % 12) +1) , ((({currentmonthdate.Month} +2 -1)%12) +1), ((({currentmonthdate.Month} +4 -1)%12 ) +1),((({currentmonthdate.Month} +6 -1)%12) +1),((({currentmonthdate.Month} +8 -1)%12) +1),((({currentmonthdate.Month} +10 -1)%12) +1)))");
                sql.AppendLine($@"        when 4 then  (select 1 where coalesce(datepart(month, L.{opkrkey}),1) in (((({currentmonthdate.Month} +0 -1) % 12) +1) , ((({currentmonthdate.Month} +3 -1)%12) +1), ((({currentmonthdate.Month} +6 -1)%12 ) +1),((({currentmonthdate.Month} +9 -1)%12) +1)))");
                sql.AppendLine($@"        when 3 then  (select 1 where coalesce(datepart(month, L.{opkrkey}),1) in (((({currentmonthdate.Month} +0 -1) % 12) +1) , ((({currentmonthdate.Month} +4 -1)%12) +1), ((({currentmonthdate.Month} +8 -1)%12 ) +1)))");
                sql.AppendLine($@"        when 2 then  (select 1 where coalesce(datepart(month, L.{opkrkey}),1) in (((({currentmonthdate.Month} +0 -1) % 12) +1) , ((({currentmonthdate.Month} +6 -1)%12) +1)))");
                sql.AppendLine($@"        when 1 then  (select 1 where coalesce(datepart(month, L.{opkrkey}),1) in (((({currentmonthdate.Month} +0 -1) % 12) +1)))");
                sql.AppendLine("\t\t\t\t else");
                sql.AppendLine("\t\t\t\t    0");
                sql.AppendLine("\t\t\t\t end");
            }
            // Property filter using the variable, which is declared only in this case.
            if (!String.IsNullOrEmpty(ejendomnr?.ToString()))
                sql.AppendLine("              AND l.EjendomNr = COALESCE(@ejendomnr, l.EjendomNr)");

            // The type list is inserted raw between the parentheses, so it must already be valid
            // SQL list text.
            if (!String.IsNullOrEmpty(lejemaalstype?.ToString()))
            {
                sql.AppendLine($"\t\t AND lm.BoligType in ({lejemaalstype})");
            }

            // Keeps only properties of the chosen administrator, taken from @ejdIds.
            if (!String.IsNullOrEmpty(admin?.ToString()))
            {
                sql.AppendLine("             AND  E.Ejendomid in  (\r\n                   select id from @ejdIds)");
            }

            // Unless all properties are wanted, only those under administration today count.
            if (!VisEjendommeAdm)
            {
                sql.AppendLine("\t\t\t  AND COALESCE(E.AdmstartDato, @NowDate) <= @NowDate");
                sql.AppendLine("              AND COALESCE(E.AdmstopDato, @NowDate) >= @NowDate");
            }

            // For the charge-type comment K2, a row survives only when its id is the highest among
            // comments with the same month number and charge type, or when no K2 comment matched.
            // This keeps a single global comment per charge type.
            if (lejer)
            {
                sql.AppendLine(" AND (k2.DsLejeafstemGodkendelseId IN (select top 1 DsLejeafstemGodkendelseId from DsLejeafstemKommentar dobbelt (NOLOCK) where dobbelt.Maaned = k2.Maaned AND dobbelt.OpkrtypeNr = k2.OpkrtypeNr order by DsLejeafstemGodkendelseId desc) OR k2.DsLejeafstemGodkendelseId is null)");
            }
            // A lease and charge-type pair stays only when the tenant has a posting of that type
            // in the period, or a billing line at BogforingsNiveau 14 exists for the lease. When
            // loans are included, any loan with that type as its payment type and a listed loan
            // type also qualifies, without reference to the tenant. The closing parenthesis after
            // the optional clause ends this OR group.
            sql.AppendLine("              and(exists(select * from BoligPos BP (NOLOCK) where BP.OpkrTypeNr = T.OpkrTypeNr and BP.TabelNavn = 'LEJER' and BP.RecordId = l.lejerid  AND BP.BogforingsDato <= @LejerDate AND BP.BogforingsDato >= @fradato)");
            sql.AppendLine("              or exists(select * from Opkrlin OL (NOLOCK) where OL.OpkrTypeNr = T.OpkrTypeNr and OL.BogforingsNiveau = 14 and OL.SelskabNr = l.Selskabnr and OL.EjendomNr = l.EjendomNr and OL.LejemaalNr = l.LejemaalNr)");


            if (medtaglaan)
            {
                sql.AppendLine("              or exists (select * from Laan L (NOLOCK) where L.OpkrtypeYdelse = T.OpkrTypeNr and l.LaanType IN (select id from @laankoder))");
            }
            sql.AppendLine(")");
            // VAT mode: the lease's VAT flag, defaulting to 'N', must be 'J' when the charge type
            // has both VAT numbers and 'N' otherwise.
            if (VisBoligMoms)
            {
                sql.AppendLine("   AND COALESCE(lm.Momspligtig,'N') = (CASE WHEN t.MomsNr is not null and t.MomsNrIndgaaende is not null then 'J' else 'N' end)");
            }
            // Grouping keys of the innermost layer; all other columns are aggregated.
            sql.AppendLine("        GROUP BY LM.SelskabNr, ");
            sql.AppendLine("                LM.EjendomNr, ");
            sql.AppendLine("                 LM.LejemaalNr, ");
            sql.AppendLine("                 L.LejerID,");
            sql.AppendLine("                 L.LejerNr, ");
            sql.AppendLine("                 T.OpkrTypeNr, ");
            sql.AppendLine("                 T.OpkrTypeNavn ) tmp");

            // Drops rows where every month's sum, changes, fiktiv and engangfiktiv are zero, with
            // the loop placing " or " between months. In property mode, this test runs on tenant
            // rows before the outer GROUP BY. NULL values compare as unknown and do not keep a row
            // on their own.
            sql.AppendLine("\t   ) mdl where");
            if (!lejer)
            {
                for (int i = antalmaaneder; i >= 0; i--)
                {
                    if (antalmaaneder != i)
                        sql.AppendLine(" or ");
                    sql.AppendLine($"\t\t\tsum{i} <> 0 ");
                    sql.AppendLine($"\t\t\tor changes{i} <> 0");
                    sql.AppendLine($"\t\t\tor fiktiv{i} <> 0");
                    sql.AppendLine($"\t\t\tor engangfiktiv{i} <> 0");
                }
                var and_boligtype = prboligtype ? ",BoligType" : "";
                var and_terminer = prterminer ? ",OpkrStdAntalTerminer" : "";

                // Property-mode grouping, extended with BoligType and the term count only when
                // those columns were asked for, matching the outer SELECT.
                sql.AppendLine("   group by  SelskabNr, EjendomNr, OpkrTypeNr  " + and_boligtype + " " + and_terminer + "  ");
            }
            else
            {
                for (int i = antalmaaneder; i >= 0; i--)
                {
                    if (antalmaaneder != i)
                        sql.AppendLine(" or ");
                    sql.AppendLine($"\t\t\tsum{i} <> 0 ");
                    sql.AppendLine($"\t\t\tor changes{i} <> 0");
                    sql.AppendLine($"\t\t\tor fiktiv{i} <> 0");
                    sql.AppendLine($"\t\t\tor engangfiktiv{i} <> 0");
                }
            }

            // One-off branch: the same three layers with Engang 'J', counting postings with
            // EngangsOpkrJN = 'J'. fiktiv is not computed here, and engangfiktiv comes from the
            // one-off notice functions. UNION ALL pairs columns by position, so any column added
            // to or moved in the first branch has to be mirrored here.
            if (medtagengangsopkr)
            {

                sql.AppendLine("UNION ALL ");
                if (!lejer)
                {
                    string boligtype = prboligtype ? "BoligType," : "cast(null as Varchar(20)) as BoligType,";
                    string terminer = prterminer ? "OpkrStdAntalTerminer," : "null as OpkrStdAntalTerminer,";
                    sql.AppendLine("\t   select 'J' as Engang, SelskabNr, EjendomNr, OpkrTypeNr,  " + boligtype + " " + terminer + " ");
                    sql.AppendLine("  coalesce(MAX(LastBoligPosid), 0) LastBoligPosid,");
                    sql.AppendLine(" cast(MAX(OpkrGruppe) as Varchar(20)) AS opkrgruppe,");
                    sql.AppendLine("       MAX(OpkrTypeNavn) as OpkrTypeNavn, ");
                    sql.AppendLine("\t\t   MAX(GodkendtAf) as GodkendtAf, ");
                    sql.AppendLine("\t\t   MAX(GodkendtDato) as GodkendtDato, ");
                    sql.AppendLine("\t\t   MAX(AcceptAf) as AcceptAf, ");
                    sql.AppendLine("\t\t   MAX(AcceptDato) as AcceptDato, ");
                    sql.AppendLine("\t\t   MAX(AcceptTekst) as AcceptTekst, ");
                    sql.AppendLine("\t\t   MAX(HasAutoregulering) as HasAutoregulering, ");
                    for (int i = antalmaaneder; i >= 0; i--)
                    {
                        sql.AppendLine($"\t\t\tSUM(sum{i}) as sum{i}, ");
                        sql.AppendLine($"\t\t\tSUM(changes{i})  as changes{i},");
                        sql.AppendLine($"\t\t\tSUM(fiktiv{i})  as fiktiv{i}, ");
                        sql.AppendLine($"\t\t\tSUM(engangfiktiv{i})  as engangfiktiv{i}, ");

                        sql.AppendLine($"\t\t\t0.00  as colsum{i}, ");
                    }
                    sql.AppendLine("\t\t\t0.00  as coldiff0, ");
                    sql.AppendLine("\t\t\t0.00  as coldiffpct0, ");
                    sql.AppendLine("\t\t  MAX(GodkendtTekst) as GodkendtTekst,");
                    sql.AppendLine("\t\t   MAX(Opkraevningsmetode) as Opkraevningsmetode ");
                    sql.AppendLine("    from (");
                }
                else
                    sql.AppendLine("\t   select 'J' as Engang, * from ( ");

                sql.AppendLine("\t   select SelskabNr, ");
                sql.AppendLine("       EjendomNr, ");
                sql.AppendLine("       LejemaalNr, ");
                sql.AppendLine("       LejerNr, ");
                sql.AppendLine("       GodkendJaNej, ");
                if (lejer)
                {
                    sql.AppendLine("(select top 1 adr.Navn1 from Adresse adr (NOLOCK) JOIN AdrFunk adrf (NOLOCK) ON (adr.AdresseIdent = adrf.AdresseIdent and adr.FraDato <= @NowDate AND COALESCE(Adr.TilDato, @NowDate) >= @NowDate) where adrf.RecordId = Lejerid and adrf.Funktion IN (select id from @funkgrp3)  and adrf.FraDato <= @NowDate AND COALESCE(adrf.TilDato, @NowDate) >= @NowDate) as JuridiskLejer1,");
                }
                if (prboligtype) sql.AppendLine("        cast( BoligType as Varchar(20)) BoligType, ");
                sql.AppendLine("\t\t   DageKonv,");
                if (lejer) sql.AppendLine("\t\t   OpkrDato,");
                sql.AppendLine("\t\t   IndflytDato,");
                sql.AppendLine("\t\t   FraFlytFrigordato, ");
                sql.AppendLine("\t\t   opkrgruppe,");

                sql.AppendLine("       OpkrTypeNr, ");
                sql.AppendLine("      LastBoligPosid, ");
                if (prterminer) sql.AppendLine("      OpkrStdAntalTerminer,");
                for (int i = antalmaaneder; i >= 0; i--)
                {
                    var maanedens_start = new DateTime(aar, maaned, 1).AddMonths(-i);
                    var maanedens_slut = maanedens_start.AddMonths(1).AddDays(-1);

                    sql.AppendLine($"\t\t\tcoalesce(sum{i},0.00) as sum{i}, ");
                    sql.AppendLine($"\t\t\tcoalesce(changes{i},0.00) as changes{i},");
                    // This CASE has no ELSE, so fiktiv is 0.00 when the month has no postings and
                    // NULL when it has some.
                    sql.AppendLine($"\t\t\tcast(case coalesce(sum{i},0.00) when 0.00 then ");
                    sql.AppendLine("\t\t\t  0.00");
                    sql.AppendLine($"\t\t\tend as Decimal(12, 2)) fiktiv{i}, ");

                    sql.AppendLine($"\t\t\tcast(case coalesce(sum{i},0.00) when 0.00 then ");
                    sql.AppendLine("case when coalesce(FraFlytFrigordato, " + SqlHelper.ConvertToSqlString(maanedens_start) + ") < " + SqlHelper.ConvertToSqlString(maanedens_start) + " then 0");
                    sql.AppendLine("else ");
                    // Tenant-only one-off notice function when VisKunLejersVarslinger is set. This
                    // branch has no loan variant.
                    if (VisKunLejersVarslinger)
                    {
                        sql.AppendLine("\t\tdbo.Dsfn_GetKunLejerEngangVarling(SelskabNr, EjendomNr, LejemaalNr, LejerNr,DageKonv, coalesce(OpkrStdAntalTerminer, 12),OpkrDato,IndflytDato,");
                        sql.AppendLine(" FraFlytFrigordato," + SqlHelper.ConvertToSqlString(maanedens_start) + ",  " + SqlHelper.ConvertToSqlString(maanedens_slut) + ", @fradato,  @LejerDate,OpkrTypeNr, " + VisGodkendtVarslinger + " ) ");
                        sql.AppendLine("\t\t   end");
                        sql.AppendLine("\t\t\telse");
                        sql.AppendLine("\t\t\t  0.00");
                        sql.AppendLine($"\t\t\tend as Decimal(12, 2)) engangfiktiv{i}, ");
                    }
                    else
                    {
                        sql.AppendLine("\t\tdbo.Dsfn_GetEngangVarling(SelskabNr, EjendomNr, LejemaalNr, LejerNr,DageKonv, coalesce(OpkrStdAntalTerminer, 12),OpkrDato,IndflytDato,");
                        sql.AppendLine(" FraFlytFrigordato," + SqlHelper.ConvertToSqlString(maanedens_start) + ",  " + SqlHelper.ConvertToSqlString(maanedens_slut) + ", @fradato,  @LejerDate,OpkrTypeNr, " + VisGodkendtVarslinger + " ) ");
                        sql.AppendLine("\t\t   end");
                        sql.AppendLine("\t\t\telse");
                        sql.AppendLine("\t\t\t  0.00");
                        sql.AppendLine($"\t\t\tend as Decimal(12, 2)) engangfiktiv{i}, ");
                    }
                    if (lejer)
                    {
                        sql.AppendLine($"\t\t\t0.00  as colsum{i}, ");
                    }
                }

                sql.AppendLine("       OpkrTypeNavn, ");
                sql.AppendLine("       case HasAutoregulering when 1 then 'Ja' else 'Nej' end as HasAutoregulering, ");
                if (lejer)
                {
                    sql.AppendLine("\t\t\t0.00  as coldiff0, ");
                    sql.AppendLine("\t\t\t0.00  as coldiffpct0, ");
                    sql.AppendLine("\t\t   LejerKommentarAf, ");
                    sql.AppendLine("\t\t   LejerKommentarDato, ");
                    sql.AppendLine("\t\t   LejerKommentarTekst, ");
                    sql.AppendLine("\t\t\t LejemaalKommentarAf, ");
                    sql.AppendLine("       LejemaalKommentarDato,");
                    sql.AppendLine("       LejemaalKommentarTekst,");
                    sql.AppendLine("\t\t\t OpkrtypenrKommentar, ");
                    sql.AppendLine("       OpkrtypenrKommentarAf,");
                    sql.AppendLine("       OpkrtypenrKommentarDato,");
                    sql.AppendLine("\t\t\t OpkrtypeLejemaalKommentar, ");
                    sql.AppendLine("       OpkrtypeLejemaalKommentarAf,");
                    sql.AppendLine("       OpkrtypeLejemaalKommentarDato,");
                    sql.AppendLine("\t\t\t OpkrtypeLejerKommentar, ");
                    sql.AppendLine("       OpkrtypeLejerKommentarAf,");
                    sql.AppendLine("       OpkrtypeLejerKommentarDato,");
                    sql.AppendLine("       EjendomKommentar,");
                    sql.AppendLine("       EjendomKommentarAf,");
                    sql.AppendLine("       EjendomKommentarDato,");
                    sql.AppendLine("\t   OpkrtypeEjendomKommentar,");
                    sql.AppendLine("       OpkrtypeEjendomKommentarAf,");
                    sql.AppendLine("       OpkrtypeEjendomKommentarDato,");
                    sql.AppendLine("\t     Administrator,");
                    sql.AppendLine("\t     SenestAutoReg,");
                }
                else
                {
                    sql.AppendLine("\t\t   GodkendtAf, ");
                    sql.AppendLine("\t\t   GodkendtDato, ");
                    sql.AppendLine("\t\t   GodkendtTekst, ");
                    sql.AppendLine("\t\t   AcceptAf, ");
                    sql.AppendLine("\t\t   AcceptDato, ");
                    sql.AppendLine("\t\t   AcceptTekst, ");
                }
                sql.AppendLine("\t\t   Opkraevningsmetode ");
                sql.AppendLine("\t\t    from (");

                sql.AppendLine("        SELECT LM.SelskabNr, ");
                sql.AppendLine("               LM.EjendomNr, ");
                sql.AppendLine("               LM.LejemaalNr, ");
                sql.AppendLine("               L.LejerNr, ");
                sql.AppendLine("       (select dbo.dsfn_GetGodkendFromOpkraevning(MAX(BP.OpkrLinId), @LejerDate)) as GodkendJaNej, ");
                sql.AppendLine("                L.LejerId,");
                sql.AppendLine($"               MAX(L.{opkrkey}) OpkrDato, ");
                if (prboligtype) sql.AppendLine("               MAX(lm.BoligType) BoligType, ");
                sql.AppendLine($" coalesce(MAX(l.DageKonvention), MAX(lm.DageKonvention), MAX(e.DAGEKONVENTION), {dagekonvkodeid}) as DageKonv,");
                // When tenants not yet moved in are wanted, this branch shows a move-in date only
                // if it falls between @fradato and @tildate, and NULL otherwise. That value is
                // what the one-off functions receive.
                if (!visIkkeIndflyt)
                {
                    sql.AppendLine("         MAX(L.IndflytDato) IndflytDato,");
                }
                else
                {
                    sql.AppendLine("    CASE WHEN (MAX(L.IndflytDato) >= @fradato AND MAX(L.IndflytDato) <= @tildate) Then");
                    sql.AppendLine("\t\t MAX(L.IndflytDato)");
                    sql.AppendLine("\t\t ELSE");
                    sql.AppendLine("\t\t Null");
                    sql.AppendLine("\t\t End as IndflytDato,");
                }
                sql.AppendLine("\t\t\t  coalesce(MAX( L.FraFlytFrigordatoNy),MAX( L.FraFlytFrigordato)) as FraFlytFrigordato, ");

                if (!lejer)
                {
                    sql.AppendLine("     MAX(T.OpkrGruppe) as opkrgruppe,");
                }
                else
                {
                    sql.AppendLine("cast(MAX(T.opkrgruppe) as Varchar(20)) AS opkrgruppe,");
                }
                sql.Append($"COALESCE( cast(MAX(e.OpkrMetode) as Varchar(20)), '') AS Opkraevningsmetode,");

                sql.AppendLine("\t\tT.OpkrTypeNr, ");
                sql.AppendLine("\t\tMAX(COALESCE(L.OpkrStdAntalTerminer, 12))  AS OpkrStdAntalTerminer,");

                for (int i = antalmaaneder; i >= 0; i--)
                {
                    var month = new DateTime(aar, maaned, 1).AddMonths(-i);
                    var monthEnd = month.AddMonths(1).AddDays(-1);
                    sql.AppendLine("SUM(");
                    sql.AppendLine("\t\t CASE");
                    sql.AppendLine(@"                                            WHEN bp.boligposid <= COALESCE(G.boligposid, 2147483647)");
                    
                        if (medtagBoligposterUdenfor)
                        {
                        sql.AppendLine("                                                 AND (bp.BogforingsDato >= " + SqlHelper.ConvertToSqlString(month));
                        sql.AppendLine("                                                 AND bp.BogforingsDato <=  " + SqlHelper.ConvertToSqlString(monthEnd));
                        sql.AppendLine("                                                 or ( bp.PeriodeFraDato <= " + SqlHelper.ConvertToSqlString(monthEnd) + " AND bp.PeriodeTilDato >= " + SqlHelper.ConvertToSqlString(month) + " ))");
                        }
                        else
                        {
                            if (medforfald)
                            {
                            sql.AppendLine("                                                 AND bp.forfaldsdato >= " + SqlHelper.ConvertToSqlString(month));
                            sql.AppendLine("                                                 AND bp.forfaldsdato <=  " + SqlHelper.ConvertToSqlString(monthEnd));
                            }
                            else
                            {
                            sql.AppendLine("                                                 AND bp.BogforingsDato >= " + SqlHelper.ConvertToSqlString(month));
                            sql.AppendLine("                                                 AND bp.BogforingsDato <=  " + SqlHelper.ConvertToSqlString(monthEnd));
                            }
                        }
                    sql.AppendLine("                                                 AND coalesce(bp.OpkrTypeNr,'') = T.Opkrtypenr");
                    if (VisBoligMoms)
                    {
                        sql.AppendLine("                                                 AND COALESCE(bp.BeregnetMomsJn, 'J') = COALESCE(lm.Momspligtig,'J')");
                    }
                    sql.AppendLine("                                                 AND bp.OpkraevesJN = 'J'");
                    // One-off postings only; apart from that, the month split matches the
                    // recurring branch.
                    sql.AppendLine("                                                 AND bp.EngangsOpkrJN = 'J'");
                    sql.AppendLine("                                            THEN bp.belob");
                    sql.AppendLine("                                            ELSE 0");
                    sql.AppendLine("                                        END)");
                    sql.AppendLine($"\t\t\t   as sum{i},");
                    sql.AppendLine("SUM(");
                    sql.AppendLine("\t\t CASE");
                    sql.AppendLine(@"                                            WHEN bp.boligposid > COALESCE(G.boligposid, 2147483647)");
               
                        if (medtagBoligposterUdenfor)
                        {
                        sql.AppendLine("                                                 AND (bp.BogforingsDato >= " + SqlHelper.ConvertToSqlString(month));
                        sql.AppendLine("                                                 AND bp.BogforingsDato <=  " + SqlHelper.ConvertToSqlString(monthEnd));
                        sql.AppendLine("                                                 or ( bp.PeriodeFraDato <= " + SqlHelper.ConvertToSqlString(monthEnd) + " AND bp.PeriodeTilDato >= " + SqlHelper.ConvertToSqlString(month) + " ))");
                        }
                        else
                        {
                            if (medforfald)
                            {
                            sql.AppendLine("                                                 AND bp.forfaldsdato >= " + SqlHelper.ConvertToSqlString(month));
                            sql.AppendLine("                                                 AND bp.forfaldsdato <=  " + SqlHelper.ConvertToSqlString(monthEnd));
                            }
                            else
                            {
                            sql.AppendLine("                                                 AND bp.BogforingsDato >= " + SqlHelper.ConvertToSqlString(month));
                            sql.AppendLine("                                                 AND bp.BogforingsDato <=  " + SqlHelper.ConvertToSqlString(monthEnd));
                            }
                        }
                    sql.AppendLine("                                                 AND coalesce(bp.OpkrTypeNr,'') = T.Opkrtypenr");
                    if (VisBoligMoms)
                    {
                        sql.AppendLine("                                                 AND COALESCE(bp.BeregnetMomsJn, 'J') = COALESCE(lm.Momspligtig,'J')");
                    }
                    sql.AppendLine("                                                 AND bp.OpkraevesJN = 'J'");
                    sql.AppendLine("                                                 AND bp.EngangsOpkrJN = 'J'");
                    sql.AppendLine("                                            THEN bp.belob");
                    sql.AppendLine("                                            ELSE 0");
                    sql.AppendLine("                                        END)");
                    sql.AppendLine($"\t\t\t\t as changes{i},");

                    sql.AppendLine($" 0 as fiktiv{i},");
                    sql.AppendLine($" 0 as engangfiktiv{i},");
                }

                sql.AppendLine("\t\tMAX(COALESCE(T.OpkrTypeNavn, '')) AS OpkrTypeNavn, ");
                // Same value as @moxboligposid, computed here by a subquery.
                sql.AppendLine("        (select MAX(BoligPosid) from BoligPos BP (NOLOCK)) as LastBoligPosid,");
                if (medtagautoreguleringer)
                    sql.AppendLine("dbo.Dsfn_GetAutoregulering(lm.SelskabNr, lm.EjendomNr, lm.LejemaalNr, MAX(l.LejerID), T.OpkrTypeNr, @fradato, @tildate) as HasAutoregulering, ");
                else
                    sql.AppendLine(" 0 as HasAutoregulering, ");
                if (lejer)
                {
                    sql.AppendLine("\t       MAX(COALESCE(K.KommentarAf, '')) AS LejerKommentarAf, ");
                    sql.AppendLine("      MAX(K.KommentarDato) AS LejerKommentarDato, ");
                    sql.AppendLine("      MAX(COALESCE(K.KommentarTekst, '')) AS LejerKommentarTekst, ");
                    sql.AppendLine("      MAX(COALESCE(K1.KommentarAf, '')) AS LejemaalKommentarAf, ");
                    sql.AppendLine("      MAX(K1.KommentarDato) AS LejemaalKommentarDato,");
                    sql.AppendLine("      MAX(COALESCE(K1.KommentarTekst, '')) AS LejemaalKommentarTekst, ");
                    sql.AppendLine("");
                    sql.AppendLine("");
                    sql.AppendLine("\t  MAX(COALESCE(K2.KommentarTekst, '')) as OpkrtypenrKommentar,");
                    sql.AppendLine("\t  MAX(COALESCE(K2.KommentarAf, '')) as OpkrtypenrKommentarAf,");
                    sql.AppendLine("\t  MAX(k2.KommentarDato) as OpkrtypenrKommentarDato,");

                    sql.AppendLine("      MAX(COALESCE(K3.KommentarTekst, '')) as OpkrtypeLejemaalKommentar,");
                    sql.AppendLine("\t  MAX(COALESCE(K3.KommentarAf, '')) as OpkrtypeLejemaalKommentarAf,");
                    sql.AppendLine("\t  MAX(K3.KommentarDato) as OpkrtypeLejemaalKommentarDato,");

                    sql.AppendLine("\t  MAX(COALESCE(K4.KommentarTekst, '')) as OpkrtypeLejerKommentar,");
                    sql.AppendLine("\t  MAX(COALESCE(K4.KommentarAf, '')) as OpkrtypeLejerKommentarAf,");
                    sql.AppendLine("\t  MAX(K4.KommentarDato) as OpkrtypeLejerKommentarDato,");

                    sql.AppendLine("\t  MAX(COALESCE(K5.KommentarTekst, '')) as EjendomKommentar,");
                    sql.AppendLine("\t  MAX(COALESCE(K5.KommentarAf, '')) as EjendomKommentarAf,");
                    sql.AppendLine("\t  MAX(K5.KommentarDato) as EjendomKommentarDato,");

                    sql.AppendLine(" MAX(COALESCE(K6.KommentarTekst, '')) as OpkrtypeEjendomKommentar,");
                    sql.AppendLine("\t  MAX(COALESCE(K6.KommentarAf, '')) as OpkrtypeEjendomKommentarAf,");
                    sql.AppendLine("\t  MAX(K6.KommentarDato) as OpkrtypeEjendomKommentarDato,");
                    sql.AppendLine("\t (select dbo.DSSenestAutoReg(lm.SelskabNr,lm.ejendomnr,lm.LejemaalNr,null, T.OpkrtypeNr ,@NowDate)) as SenestAutoReg,");
                }
                else
                {
                    sql.AppendLine("    MAX(COALESCE(G.GodkendtAf, '')) AS GodkendtAf, ");
                    sql.AppendLine("  MAX(G.GodkendtDato) AS GodkendtDato, ");
                    sql.AppendLine("        MAX(COALESCE(G.GodkendtTekst, '')) AS GodkendtTekst, ");
                    sql.AppendLine("    MAX(COALESCE(G.AcceptAf, '')) AS AcceptAf, ");
                    sql.AppendLine("  MAX(G.AcceptDato) AS AcceptDato, ");
                    sql.AppendLine("        MAX(COALESCE(G.AcceptTekst, '')) AS AcceptTekst, ");
                }
                //Danner administrator ud fra brugerinit og brugernavn, hvor der tjekkes, hvilke brugere der har adgang til denne ejendom/funktion.
                sql.AppendLine("COALESCE((select top 1 CONCAT(b.BrugerInit, '  ', b.BrugerNavn) from Bruger b (NOLOCK)");
                sql.AppendLine("     join AdrFunk AF1 (NOLOCK) on (AF1.Tabelnavn = 'BRUGER' and af1.RecordID = b.BrugerId)");
                sql.AppendLine("     join AdrFunk AF2 (NOLOCK) on (AF1.AdresseIdent = AF2.AdresseIdent and AF2.Tabelnavn = 'EJENDOM'");
                sql.AppendLine($"and AF2.Funktion = {Program.ProgramIndstillinger.Data.AdminAdrFunk} and MAX(e.ejendomid) = af2.RecordID)");
                sql.AppendLine("     where coalesce(af1.Fradato, @NowDate) <= @NowDate");
                sql.AppendLine("\t and  coalesce(af1.Tildato, @NowDate) >= @NowDate");
                sql.AppendLine("     and coalesce(af2.Fradato, @NowDate) <= @NowDate");
                sql.AppendLine("\t and  coalesce(af2.Tildato, @NowDate) >= @NowDate  ");
                sql.AppendLine("\t    group by b.brugerinit, b.BrugerNavn");
                sql.AppendLine(" ),'') As Administrator");
                sql.AppendLine("          FROM lejemaal lm(NOLOCK)");
                sql.AppendLine("             JOIN Lejer l(NOLOCK) ON(lm.SelskabNr = l.SelskabNr");
                sql.AppendLine("                                     AND lm.EjendomNr = l.EjendomNr");
                sql.AppendLine("                                     AND lm.LejemaalNr = l.LejemaalNr)");
                sql.AppendLine("             JOIN Ejendom E(NOLOCK) ON(E.SelskabNr = lm.SelskabNr");
                sql.AppendLine("                                       AND E.ejendomNr = lm.EjendomNr)");
                sql.AppendLine("");

                sql.AppendLine("\t\t\t  LEFT JOIN OpkrType T(NOLOCK) ON ( t.opkrtypenr in (\t SELECT string    FROM @table))\t");
                sql.AppendLine(@"LEFT JOIN BOLIGPOS BP (NOLOCK) on (BP.TABELNAVN = 'LEJER'");
                sql.AppendLine("                 and BP.recordid = l.LejerId");
                sql.AppendLine("\t\t\t\t and coalesce(BP.OpkrTypeNr,'') = T.OpkrTypeNr");
                sql.AppendLine("                 AND BP.BogforingsDato >= @fradato");
                sql.AppendLine("\t\t\t\t AND BP.BogforingsDato <= @LejerDate");
                sql.AppendLine("\t\t\t )");

                sql.AppendLine("             LEFT JOIN DsLejeafstemGodkendelse G (NOLOCK) ON (G.SelskabNr = LM.SelskabNr");
                sql.AppendLine("                       AND G.ejendomNr = LM.EjendomNr");
                sql.AppendLine("                       AND G.Aar = DATEPART(yyyy, @tildate)");
                sql.AppendLine("                       AND g.Maaned = DATEPART(Month, @tildate))");

                if (lejer)
                {
                    sql.AppendLine("           LEFT JOIN DsLejeafstemKommentar K (NOLOCK) ON (K.SelskabNr = LM.SelskabNr");
                    sql.AppendLine("                  AND K.ejendomNr = LM.EjendomNr");
                    sql.AppendLine("                  AND K.LejemaalNr = LM.LejemaalNr");
                    sql.AppendLine("                  AND K.LejerNr = L.LejerNr");
                    sql.AppendLine("\t\t\t\t\t        AND K.OpkrTypeNr Is null");
                    sql.AppendLine("                  AND K.Aar = DATEPART(yyyy, @tildate)");
                    sql.AppendLine("                  AND K.Maaned = DATEPART(Month, @tildate))");
                    sql.AppendLine("           LEFT JOIN DsLejeafstemKommentar K1 (NOLOCK) ON (K1.SelskabNr = LM.SelskabNr");
                    sql.AppendLine("                  AND K1.ejendomNr = LM.EjendomNr");
                    sql.AppendLine("                  AND K1.LejemaalNr = LM.LejemaalNr");
                    sql.AppendLine("                  AND K1.LejerNr IS NULL");
                    sql.AppendLine("\t\t\t\t\t        AND K1.OpkrTypeNr Is null");
                    sql.AppendLine("                  AND K1.Aar = DATEPART(yyyy, @tildate)");
                    sql.AppendLine("                  AND K1.Maaned = DATEPART(Month, @tildate))");
                    sql.AppendLine(" \t\t\t     LEFT JOIN DsLejeafstemKommentar K2 (NOLOCK) ON (K2.SelskabNr is null");
                    sql.AppendLine("\t\t\t\t\t        AND K2.EjendomNr is null");
                    sql.AppendLine("\t\t\t\t\t        AND K2.LejemaalNr is null");
                    sql.AppendLine("\t\t\t\t\t        AND K2.LejerNr is null");
                    sql.AppendLine("\t\t\t\t\t        AND K2.OpkrTypeNr = T.OpkrTypeNr");
                    sql.AppendLine("                  AND K2.Aar = DATEPART(yyyy, @tildate)");
                    sql.AppendLine("                  AND K2.Maaned = DATEPART(Month, @tildate))");
                    sql.AppendLine("\t\t\t     LEFT JOIN DsLejeafstemKommentar K3 (NOLOCK) ON (K3.SelskabNr = LM.SelskabNr");
                    sql.AppendLine("\t\t\t\t\t        AND K3.EjendomNr = LM.EjendomNr");
                    sql.AppendLine("\t\t\t\t\t        AND K3.LejemaalNr = LM.LejemaalNr");
                    sql.AppendLine("                  AND K3.LejerNr IS NULL");
                    sql.AppendLine("\t\t\t\t\t        AND K3.OpkrTypeNr = T.OpkrTypeNr");
                    sql.AppendLine("                  AND K3.Aar = DATEPART(yyyy, @tildate)");
                    sql.AppendLine("                  AND K3.Maaned = DATEPART(Month, @tildate))");
                    sql.AppendLine("\t\t\t     LEFT JOIN DsLejeafstemKommentar K4 (NOLOCK) ON (K4.SelskabNr = LM.Selskabnr");
                    sql.AppendLine("                  AND K4.Ejendomnr = LM.Ejendomnr");
                    sql.AppendLine("                  AND K4.LejemaalNr = LM.LejemaalNr");
                    sql.AppendLine("                  AND K4.LejerNr = L.LejerNr");
                    sql.AppendLine("\t\t\t\t\t        AND K4.OpkrTypeNr = T.OpkrTypeNr");
                    sql.AppendLine("\t\t\t\t\t        AND K4.Aar = DATEPART(yyyy, @tildate)");
                    sql.AppendLine("                  AND K4.Maaned = DATEPART(Month, @tildate))");
                    sql.AppendLine("\t\t\t     LEFT JOIN DsLejeafstemKommentar K5 (NOLOCK) ON (K5.SelskabNr = lm.SelskabNr");
                    sql.AppendLine("                  AND K5.EjendomNr = lm.EjendomNr");
                    sql.AppendLine("\t\t\t\t\t        AND K5.LejemaalNr is null");
                    sql.AppendLine("\t\t\t\t\t        AND K5.LejerNr is null");
                    sql.AppendLine("\t\t\t\t\t        AND K5.OpkrTypeNr is null");
                    sql.AppendLine("\t\t\t\t\t        AND K5.Aar = DATEPART(yyyy, @tildate)");
                    sql.AppendLine("                  AND K5.Maaned = DATEPART(Month, @tildate))");
                    sql.AppendLine("\t          LEFT JOIN DsLejeafstemKommentar K6 (NOLOCK) ON (K6.SelskabNr = LM.SelskabNr");
                    sql.AppendLine("                  AND K6.ejendomNr = LM.EjendomNr");
                    sql.AppendLine("\t\t\t\t\t        AND K6.LejemaalNr is null");
                    sql.AppendLine("\t\t\t\t\t        AND K6.LejerNr is null");
                    sql.AppendLine("\t\t\t\t\t        AND K6.OpkrTypeNr = T.OpkrTypeNr");
                    sql.AppendLine("\t\t\t\t\t        AND K6.Aar = DATEPART(yyyy, @tildate)");
                    sql.AppendLine("                  AND K6.Maaned = DATEPART(Month, @tildate))");
                }


                sql.AppendLine("        WHERE 1 = 1");
                sql.AppendLine("              AND COALESCE(lm.LejemaalSlut, @fradato) >= @fradato");
                sql.AppendLine("              AND COALESCE(lm.LejemaalStart, @tildate) <= @tildate");
                if (!visIkkeIndflyt)
                {
                    sql.AppendLine("              AND l.IndflytDato <= @LejerDate");
                }
                sql.AppendLine(" AND e.ejendomid IN (select ejendomid from Ejendom (NOLOCK) where 1=1 " + EjendomSikkerhed + ")");
                if (!TomgangJN)
                {
                    sql.AppendLine("              AND l.lejernr % 2 = 0");
                }
                // These two conditions appear in the reverse order from the first branch; as ANDed
                // terms, the order has no effect.
                sql.AppendLine("              AND COALESCE(l.FraflytFrigorDatoNy, l.Fraflytfrigordato, @fradato) >= @fradato");
                sql.AppendLine("              AND l.selskabnr = COALESCE(@selskabnr, l.selskabnr)");
                if (medforfald)
                {
                    var currentmonthdate = new DateTime(aar, maaned, 1);
                    sql.AppendLine("and 1 = case coalesce(OpkrStdAntalTerminer, 12) ");
                    sql.AppendLine("         when 12 then 1");
                    sql.AppendLine($@"        when 6 then  (select 1 where coalesce(datepart(month, L.{opkrkey}),1) in (((({currentmonthdate.Month} +0 -1) % 12) +1) , ((({currentmonthdate.Month} +2 -1)%12) +1), ((({currentmonthdate.Month} +4 -1)%12 ) +1),((({currentmonthdate.Month} +6 -1)%12) +1),((({currentmonthdate.Month} +8 -1)%12) +1),((({currentmonthdate.Month} +10 -1)%12) +1)))");
                    sql.AppendLine($@"        when 4 then  (select 1 where coalesce(datepart(month, L.{opkrkey}),1) in (((({currentmonthdate.Month} +0 -1) % 12) +1) , ((({currentmonthdate.Month} +3 -1)%12) +1), ((({currentmonthdate.Month} +6 -1)%12 ) +1),((({currentmonthdate.Month} +9 -1)%12) +1)))");
                    sql.AppendLine($@"        when 3 then  (select 1 where coalesce(datepart(month, L.{opkrkey}),1) in (((({currentmonthdate.Month} +0 -1) % 12) +1) , ((({currentmonthdate.Month} +4 -1)%12) +1), ((({currentmonthdate.Month} +8 -1)%12 ) +1)))");
                    sql.AppendLine($@"        when 2 then  (select 1 where coalesce(datepart(month, L.{opkrkey}),1) in (((({currentmonthdate.Month} +0 -1) % 12) +1) , ((({currentmonthdate.Month} +6 -1)%12) +1)))");
                    sql.AppendLine($@"        when 1 then  (select 1 where coalesce(datepart(month, L.{opkrkey}),1) in (((({currentmonthdate.Month} +0 -1) % 12) +1)))");
                    sql.AppendLine("\t\t\t\t else");
                    sql.AppendLine("\t\t\t\t    0");
                    sql.AppendLine("\t\t\t\t end");
                }
                if (!String.IsNullOrEmpty(ejendomnr?.ToString()))
                    sql.AppendLine("              AND l.EjendomNr = COALESCE(@ejendomnr, l.EjendomNr)");

                if (!String.IsNullOrEmpty(admin?.ToString()))
                {
                    sql.AppendLine("             AND  E.Ejendomid in  (\r\n                   select id from @ejdIds)");
                }
                if (!String.IsNullOrEmpty(lejemaalstype?.ToString()))
                {
                    sql.AppendLine($"\t\t AND lm.BoligType in ({lejemaalstype})");
                }
                if (!VisEjendommeAdm)
                {
                    sql.AppendLine("\t\t\t  AND COALESCE(E.AdmstartDato, @NowDate) <= @NowDate");
                    sql.AppendLine("              AND COALESCE(E.AdmstopDato, @NowDate) >= @NowDate");
                }
                if (lejer)
                {
                    sql.AppendLine(" AND (k2.DsLejeafstemGodkendelseId IN (select top 1 DsLejeafstemGodkendelseId from DsLejeafstemKommentar dobbelt (NOLOCK) where dobbelt.Maaned = k2.Maaned AND dobbelt.OpkrtypeNr = k2.OpkrtypeNr order by DsLejeafstemGodkendelseId desc) OR k2.DsLejeafstemGodkendelseId is null)");
                }
                // This branch has no loan clause, so the second line closes the OR group itself.
                sql.AppendLine("              and(exists(select * from BoligPos BP (NOLOCK) where BP.OpkrTypeNr = T.OpkrTypeNr and BP.TabelNavn = 'LEJER' and BP.RecordId = l.lejerid  AND BP.BogforingsDato <= @LejerDate AND BP.BogforingsDato >= @fradato)");
                sql.AppendLine("              or exists(select * from Opkrlin OL (NOLOCK) where OL.OpkrTypeNr = T.OpkrTypeNr and OL.BogforingsNiveau = 14 and OL.SelskabNr = l.Selskabnr and OL.EjendomNr = l.EjendomNr and OL.LejemaalNr = l.LejemaalNr))");
                if (VisBoligMoms)
                {
                    sql.AppendLine("   AND COALESCE(lm.Momspligtig,'N') = (CASE WHEN t.MomsNr is not null and t.MomsNrIndgaaende is not null then 'J' else 'N' end)");
                }
                sql.AppendLine("        GROUP BY LM.SelskabNr, ");
                sql.AppendLine("                LM.EjendomNr, ");
                sql.AppendLine("                 LM.LejemaalNr, ");
                sql.AppendLine("                 L.LejerID,");
                sql.AppendLine("                 L.LejerNr, ");
                sql.AppendLine("                 T.OpkrTypeNr, ");
                sql.AppendLine("                 T.OpkrTypeNavn ) tmp");

                sql.AppendLine("\t   ) mdl where");
                if (!lejer)
                {
                    for (int i = antalmaaneder; i >= 0; i--)
                    {
                        if (antalmaaneder != i)
                            sql.AppendLine(" or ");
                        sql.AppendLine($"\t\t\tsum{i} <> 0 ");
                        sql.AppendLine($"\t\t\tor changes{i} <> 0");
                        sql.AppendLine($"\t\t\tor fiktiv{i} <> 0");
                        sql.AppendLine($"\t\t\tor engangfiktiv{i} <> 0");
                    }
                    var and_boligtype = prboligtype ? ",BoligType" : "";
                    var and_terminer = prterminer ? ",OpkrStdAntalTerminer" : "";

                    sql.AppendLine("   group by  SelskabNr, EjendomNr, OpkrTypeNr  " + and_boligtype + " " + and_terminer + "  ");

                }
                else
                {
                    for (int i = antalmaaneder; i >= 0; i--)
                    {
                        if (antalmaaneder != i)
                            sql.AppendLine(" or ");
                        sql.AppendLine($"\t\t\tsum{i} <> 0 ");
                        sql.AppendLine($"\t\t\tor changes{i} <> 0");
                        sql.AppendLine($"\t\t\tor fiktiv{i} <> 0");
                        sql.AppendLine($"\t\t\tor engangfiktiv{i} <> 0");
                    }
                }
            }
            // Both branches end with their WHERE on mdl, and no ORDER BY is added, so row order is
            // left to the server.
            return sql.ToString();
        }

        /// <summary>
        /// Inserts a named layout row for a program, form and grid. The Settings column is not
        /// written here; GetUpdateLayout sets it afterwards. A public layout is stored with Bruger
        /// NULL, a private one with the current user name.
        /// </summary>
        public static string GetSaveLayout(string programNavn, string classname, string gridnavn, string name, bool ispublic)
        {
            // Public layouts get the literal NULL; private ones get the current user name in
            // quotes.
            string brugerSql = ispublic ? "NULL" : $"'{Program.Brugernavn}'";
            var sql = new StringBuilder();
            sql.AppendLine("insert into DsVinduesOpsaetning");
            sql.AppendLine("( Program, Navn, FormNavn, GridNavn, Bruger)");
            // Every argument passes through SqlTekst, so a null argument becomes the empty literal
            // '' rather than SQL NULL.
            sql.AppendLine("values('" + SqlTekst(programNavn) + "','" + SqlTekst(name) + "', '" + SqlTekst(classname) + "','" + SqlTekst(gridnavn) + "'," + brugerSql + ")");
            return sql.ToString();
        }

        /// <summary>
        /// Names of layouts the current user can see. A NULL Bruger is replaced by the user's own
        /// name, so public rows and the user's own rows match, and other users' rows do not.
        /// </summary>
        public static string GetLayouts(string programNavn, string classname, string gridnavn)
        {
            var sql = new StringBuilder();

            sql.AppendLine("select Navn from DsVinduesOpsaetning (NOLOCK)");
            sql.AppendLine(" where Program = '" + SqlTekst(programNavn) + "'");
            sql.AppendLine(" and FormNavn = '" + SqlTekst(classname) + "'");
            sql.AppendLine(" and GridNavn = '" + SqlTekst(gridnavn) + "'");
            sql.AppendLine(" and coalesce(Bruger, '" + Program.Brugernavn + "')  = '" + Program.Brugernavn + "'");
            sql.AppendLine(" order by Navn");
            return sql.ToString();
        }

        /// <summary>
        /// Loads Settings for an exact program, form, grid and name with no user condition. Every
        /// row with that name comes back, whoever owns it.
        /// </summary>
        public static string GetLayout(string programNavn, string classname, string gridnavn, string name)
        {
            var sql = new StringBuilder();

            sql.AppendLine("select Settings from DsVinduesOpsaetning (NOLOCK)");
            sql.AppendLine(" where Program = '" + SqlTekst(programNavn) + "'");
            sql.AppendLine(" and FormNavn = '" + SqlTekst(classname) + "'");
            sql.AppendLine(" and GridNavn = '" + SqlTekst(gridnavn) + "'");
            sql.AppendLine(" and Navn = '" + SqlTekst(name) + "'");
            return sql.ToString();
        }

        /// <summary>
        /// Deletes every row with that program, form, grid and name, whoever owns it.
        /// </summary>
        public static string GetSletLayout(string programNavn, string classname, string gridnavn, string name)
        {
            var sql = new StringBuilder();

            sql.AppendLine("delete from DsVinduesOpsaetning");
            sql.AppendLine(" where Program = '" + SqlTekst(programNavn) + "'");
            sql.AppendLine(" and FormNavn = '" + SqlTekst(classname) + "'");
            sql.AppendLine(" and GridNavn = '" + SqlTekst(gridnavn) + "'");
            sql.AppendLine(" and Navn = '" + SqlTekst(name) + "'");
            return sql.ToString();
        }

        public static string GetUpdateLayout(string programNavn, string classname, string gridnavn, string name)
        {
            var sql = new StringBuilder();

            sql.AppendLine("Update DsVinduesOpsaetning");
            sql.AppendLine("Set Settings = @layoutsettings");
            sql.AppendLine(" where Program = '" + SqlTekst(programNavn) + "'");
            sql.AppendLine(" and FormNavn = '" + SqlTekst(classname) + "'");
            sql.AppendLine(" and GridNavn = '" + SqlTekst(gridnavn) + "'");
            sql.AppendLine(" and Navn = '" + SqlTekst(name) + "'");
            return sql.ToString();
        }

        /// <summary>
        /// Users who currently hold function kodeid on at least one property under administration
        /// today. Each user appears once, thanks to GROUP BY, as initials plus an unnamed display
        /// column of initials and name.
        /// </summary>
        public static string GetBrugerSql(int kodeid)
        {
            var sql = new StringBuilder();

            sql.AppendLine("DECLARE @NowDate datetime = dbo.fn_Dato()");
            sql.AppendLine("     select B.BrugerInit, CONCAT(b.BrugerInit, '  ', b.BrugerNavn) from Bruger b (NOLOCK)");
            sql.AppendLine("     join AdrFunk AF1 (NOLOCK) on (AF1.Tabelnavn = 'BRUGER' and AF1.RecordID = b.BrugerId)");
            sql.AppendLine("     join AdrFunk AF2 (NOLOCK) on (AF1.AdresseIdent = AF2.AdresseIdent and AF2.Tabelnavn = 'EJENDOM'");
            // AF2 links the user's address identity to a property through the function code
            // kodeid.
            sql.AppendLine($"and AF2.Funktion = {kodeid})");
            sql.AppendLine("\t join Ejendom E (NOLOCK) on (E.EjendomID = AF2.RecordID)");
            sql.AppendLine("     where coalesce(af1.Fradato, @NowDate) <= @NowDate");
            sql.AppendLine("\t and  coalesce(af1.Tildato, @NowDate) >= @NowDate");
            sql.AppendLine("     and coalesce(af2.Fradato, @NowDate) <= @NowDate");
            sql.AppendLine("\t and  coalesce(af2.Tildato, @NowDate) >= @NowDate  ");
            // The property's administration window is checked against @NowDate; NULL dates count
            // as open.
            sql.AppendLine("     and coalesce(e.AdmstartDato, @NowDate) <= @NowDate");
            sql.AppendLine("\t and  coalesce(e.AdmStopDAto, @NowDate) >= @NowDate   ");
            sql.AppendLine("\t    group by b.brugerinit, b.BrugerNavn");

            return sql.ToString();
        }
    }
}
