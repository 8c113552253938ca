/*
 * Reads the program's settings from a SQL Server database after making sure its settings, user and
 * version tables exist and, when the version check asks for it, adding columns and recreating
 * database objects. The constructor drives the work through Load: it creates missing tables,
 * upgrades when needed, reads the single settings row into Data, then fills the security
 * restrictions. The helpers shown here open and close the one connection held in _unikdb around
 * each command, so they run one after another, never nested. GetProcedureHandling compares the
 * start of a stored object definition with a version string to decide whether that object needs
 * creating, recreating or nothing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Mime;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Opkraevningstjek.Classes;
using BririZa.Legacy.Security.SqlInitializer;
using KonvBririZaToolbox.Db;
using MessageBox = DevExpress.XtraEditors.XtraMessageBox;

namespace Opkraevningstjek
{
    public partial class Indstillinger
    {
        /// <summary>
        /// Holds the one database connection that every helper here uses; each helper opens it
        /// before its command and closes it in a finally block, so it must be closed between calls,
        /// since opening an SqlConnection that is already open throws.
        /// </summary>
        private readonly BririZaDatabase _unikdb;
        /// <summary>
        /// Each database object name is paired with a version string of the same --VersionNNN form
        /// that GetProcedureHandling compares with the first text of a stored definition.
        /// </summary>
        public const string Lejerstoredprocedurename = "Spunikkonvprg_GetLejeAfstemningPrLejer";
        private const string LejerstoredprocedurenameVersion = "--Version015";
        public const string Ejendomstoredprocedurename = "Spunikkonvprg_GetLejeAfstemningPrejendom";
        private const string EjendomstoredprocedurenameVersion = "--Version010";
        

        private const string LejerSaldoBefore = "ValdafenKonvPrg_LejerSaldoBeforeDato";
        private const string LejerSaldoBeforeVersion = "--Version002";
        private const string VarsletFunkVersion = "--Version010";
        private const string VarsletFunk = "Dsfn_GetVarling";

        private const string VarsletLejerFunkVersion = "--Version001";
        private const string VarsletLejerFunk = "Dsfn_GetKunLejerVarling";
        private const string VarsletEngangFunkVersion = "--Version008";
        private const string VarsletEngangFunk = "Dsfn_GetEngangVarling";
        private const string VarsletLejerEngangFunkVersion = "--Version001";
        private const string VarsletLejerEngangFunk = "Dsfn_GetKunLejerEngangVarling";
        private const string EngangFunkVersion = "--Version008";
        public const string EngangFunk = "DsBolig_LejerOrdinaerEngangPrDato";
        private const string LejerEngangFunkVersion = "--Version001";
        public const string LejerEngangFunk = "DsBolig_KunLejerOrdinaerEngangPrDato";
        private const string OrdinaerFunkVersion = "--Version010";
        public const string OrdinaerFunk = "DSBolig_LejerOrdinaerPrDato";
        private const string LejerOrdinaerFunkVersion = "--Version001";
        public const string LejerOrdinaerFunk = "DSBolig_KunLejerOrdinaerPrDato";
        private const string AutoreguleringFunkVersion = "--Version001";
        public const string AutoreguleringFunk = "Dsfn_GetAutoregulering";
        private const string GodkendJaNejFunkVersion = "--Version005";
        public const string GodkendJaNejFunk = "Dsfn_GetGodkendFromOpkraevning";
        public const string GetYdelseFromLaanVersion = "--Version001";
        public const string GetYdelseFromLaanFunk = "DSBolig_LaanPrDato";

        public const string GetSenesteAutoRegVersion = "--Version002";
        public const string GetSenesteAutoRegFunk = "DSSenestAutoReg";
        public Indstillinger()
        {
            // The database object is built before Load runs because every check and query in Load
            // goes through it.
            _unikdb = new BririZaDatabase(Program.DbId);
            Load();
        }

        private Classes.BrugerData LaesBrugerData(SqlDataReader dataReader)
        {
            // SafeGet gets a fallback for each column, an empty string for the two text columns
            // and 0 for the admin column, read by ordinal in the order of the select in
            // UpdateBrugere.
            var b = new BrugerData()
            {
                BrugerNavn = dataReader.SafeGet<string>(0, string.Empty), 
                BrugerInit = dataReader.SafeGet<string>(1, string.Empty),
                Administration = dataReader.SafeGet<int>(2, 0)
            };
            // Sets BrugerNavn to an empty string if it is still null after SafeGet, so callers can
            // use it without a null check.
            if (b.BrugerNavn == null) b.BrugerNavn = string.Empty;
            return b;
        }

        private IndstillingerData LaeIndstillingerData(SqlDataReader dataReader)
        {
            // Columns are read by ordinal, so they must stay in the order of the select in Load,
            // from 0 OpkrTyper to 16 VisEjendommeAdministrationJN. A DB null leaves the property
            // at its default, and the int flag columns become true only for the value 1, so 0 and
            // 2 both give false.
            var d = new IndstillingerData();
            if (!Convert.IsDBNull(dataReader[0])) d.OpkrTyper = dataReader.GetFieldValue<string>(0);
            if (!Convert.IsDBNull(dataReader[1])) d.Konti = dataReader.GetFieldValue<string>(1);
            if (!Convert.IsDBNull(dataReader[2])) d.UiSetting = dataReader.GetFieldValue<string>(2);
            if (!Convert.IsDBNull(dataReader[3])) d.OpkrTyper2 = dataReader.GetFieldValue<string>(3);
            if (!Convert.IsDBNull(dataReader[4])) d.AdminAdrFunk = dataReader.GetFieldValue<int>(4);
            if (!Convert.IsDBNull(dataReader[5])) d.MedtagEngangopkraevninger = dataReader.GetFieldValue<int>(5) == 1;
            if (!Convert.IsDBNull(dataReader[6])) d.MedtagAutoreguleringer = dataReader.GetFieldValue<int>(6) == 1;
            if (!Convert.IsDBNull(dataReader[8])) d.BenytOpkrFoersteDato = dataReader.GetFieldValue<int>(8) == 1;
            if (!Convert.IsDBNull(dataReader[9])) d.MedtagLaan = dataReader.GetFieldValue<int>(9) == 1;
            // Ordinal 7 is MedtagIkkeBoligposterUdenfor in the select, so this read is correct
            // even though it comes after ordinals 8 and 9.
            if (!Convert.IsDBNull(dataReader[7])) d.MedtagIkkeBoligposterUdenfor  = dataReader.GetFieldValue<int>(7) == 1;
            if (!Convert.IsDBNull(dataReader[10])) d.TomgangJN  = dataReader.GetFieldValue<int>(10) == 1;
            if (!Convert.IsDBNull(dataReader[11])) d.VisKunGodkendteVarslinger  = dataReader.GetFieldValue<int>(11) == 1;
            if (!Convert.IsDBNull(dataReader[12])) d.IndflytperiodeJN = dataReader.GetFieldValue<int>(12) == 1;
            if (!Convert.IsDBNull(dataReader[13])) d.VisKunLejersVarslinger = dataReader.GetFieldValue<int>(13) == 1;
            if (!Convert.IsDBNull(dataReader[14])) d.BenytEnhedsgruppeopsaetning = dataReader.GetFieldValue<int>(14) == 1;
            // A new, empty dictionary is made for every row read, and LoadSecurity adds its two
            // entries to it afterwards.
            d.SikkerhedsAfgraensning = new Dictionary<SikkerhedsNiveau, string>();
            if (!Convert.IsDBNull(dataReader[15])) d.BoligMoms = dataReader.GetFieldValue<int>(15) == 1;
            if (!Convert.IsDBNull(dataReader[16])) d.VisEjendommeAdministration = dataReader.GetFieldValue<int>(16) == 1;
            return d;
        }

        /// <summary>
        /// Stays null until the select in Load runs, and is still null after it when
        /// DsLejeafstemSetting has no rows.
        /// </summary>
        public IndstillingerData Data { get; set; }

        private bool ShouldUpdateDb()
        {
            // Without the version table there is nothing to compare against, so an upgrade is
            // always requested; otherwise ValidateVersionUtil decides.
            if (!TypeExists("DsVersionData", "U")) return true;
            return ValidateVersionUtil.ShouldUpdateDb(_unikdb);
        }

        private void EnsureTables()
        {
        }

        private void Load()
        {
            

            // Missing tables are created first so that the version check and the upgrade below
            // find them.
            if (!TypeExists("DsLejeafstemSetting", "U"))
            {
                CreateSettings();
            }
            if (!TypeExists("DsBrugerOpsaetning", "U"))
            {
                CreateUserSettings();
            }
            
            if (!TypeExists("DsVersionData", "U"))
            {
                CreateDsVersionData();
            }
            // The schema upgrade runs before the settings are read, so the columns that
            // sp_opretfelt adds are there for the select below, also on a fresh database.
            if (ShouldUpdateDb())
            {
                UpdateCommenTable();
                UpdateDb();
                ReCreateStoredProcedures();
            }
            // FirstOrDefault takes the first row only and returns null when the settings table has
            // no rows.
            Data = BririZaDatabase.GetData<IndstillingerData>(_unikdb.DbConnection, "Select OpkrTyper, Konti, UiSetting, OpkrTyper2, AdminAdrFunk, MedtagEngangopkraevninger, MedtagAutoreguleringer, MedtagIkkeBoligposterUdenfor ,  OpkrFoersteDatoJN, MedtagLaan, TomgangJN, VisKunGodkendteVarslinger, IndflytperiodeJN, VisKunLejersVarslingerJN, BenytEnhedsgruppeopsaetningJN, BoligMomsJN, VisEjendommeAdministrationJN from DsLejeafstemSetting (NOLOCK)", LaeIndstillingerData, true).FirstOrDefault();

            // LoadSecurity reads Data.BenytEnhedsgruppeopsaetning and adds to
            // Data.SikkerhedsAfgraensning, so it has to run after the select has set Data.
            LoadSecurity();
        }

        public void UpdateBrugere()
        {
            // Replaces the whole user list instead of adding to it, relies on Data having been set
            // by Load, and returns the rows sorted by initials.
            Data.Brugere = BririZaDatabase.GetData<BrugerData>(_unikdb.DbConnection,
                "Select BrugerNavn, Brugerinit, Admin from DsBrugerOpsaetning (NOLOCK) order by BrugerInit",
                LaesBrugerData, true);
        }

        private void ExecuteUpdate(string sql)
        {
             
            // The connection is closed in finally, so it is closed again even when the command
            // throws, and the exception still reaches the caller.
            _unikdb.DbConnection.Open();
            try
            {
                var c = new SqlCommand(sql, _unikdb.DbConnection);
                c.ExecuteNonQuery();

            }
            finally
            {
                _unikdb.DbConnection.Close();
            }
        }

        private void LoadSecurity()
        {
            var sec = new SecurityInitializer(_unikdb.Connectionstring, Program.Brugernavn, true);
            if (Data.BenytEnhedsgruppeopsaetning)
            {
                // With unit-group setup turned on, the company and property restrictions are SQL
                // fragments from the security module, built for the user name passed to
                // SecurityInitializer above.
                Data.SikkerhedsAfgraensning.Add(SikkerhedsNiveau.Selskab, sec.SecurityModule.EjendomSecurity.GetSelskabSql(""));
                Data.SikkerhedsAfgraensning.Add(SikkerhedsNiveau.Ejendom, sec.SecurityModule.EjendomSecurity.GetEjendomSql(""));
            }
            else
            {
                // Without unit-group setup both levels get 1=1, a condition that is true for every
                // row, so a query that adds it is not narrowed. Dictionary.Add throws on a key
                // that is already there, so this depends on the fresh dictionary made in
                // LaeIndstillingerData.
                Data.SikkerhedsAfgraensning.Add(SikkerhedsNiveau.Selskab, "1=1");
                Data.SikkerhedsAfgraensning.Add(SikkerhedsNiveau.Ejendom, "1=1");
            }
        }

        /// <summary>
        /// Creates the table that ShouldUpdateDb checks for; Load calls this only when that table
        /// is missing.
        /// </summary>
        private void CreateDsVersionData()
        {
            var sql = new StringBuilder();
            // CreateDsVersionId is an identity column that starts at 1 and steps by 1, and the
            // other three columns allow null.
            sql.AppendLine("CREATE TABLE [dbo].[DsVersionData](");
            sql.AppendLine("	[CreateDsVersionId] [int] IDENTITY(1,1) NOT NULL,");
            sql.AppendLine("	[ProgramCode] [nvarchar](max) NULL,");
            sql.AppendLine("	[Navn] [nvarchar](max) NULL,");
            sql.AppendLine(" [Data] [xml] NULL ");
            sql.AppendLine(")");
            _unikdb.DbConnection.Open();
            try
            {
                var c = new SqlCommand( sql.ToString(), _unikdb.DbConnection);
                c.ExecuteNonQuery();
            }
            finally
            {
                _unikdb.DbConnection.Close();
            }
        }

        private void UpdateDb()
        {

            // Each call is a separate command with its own open and close of the connection, so if
            // one throws, the calls after it do not run. The arguments give table, column, SQL
            // type and nullability.
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemSetting,OpkrTyper2, 'nvarchar(MAX)', 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemSetting,AdminAdrFunk, int, 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemSetting,AdminAdrFunk, int, 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemGodkendelse, AcceptAf, 'nvarchar(40)', 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemGodkendelse, AcceptDato, date, 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemGodkendelse, AcceptTekst, 'nvarchar(MAX)', 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemGodkendelse, LejemaalNr, 'int', 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemKommentar, OpkrtypeNr, 'nvarchar(40)', 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemSetting, MedtagEngangopkraevninger, int, 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemSetting, MedtagAutoreguleringer, int, 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemSetting, MedtagIkkeBoligposterUdenfor, int, 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemSetting, OpkrFoersteDatoJN, int, 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemSetting, MedtagLaan, int, 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemSetting, VisIkkeGodkendteEjendomme, int, 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemSetting, TomgangJN, int, 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemSetting, VisKunGodkendteVarslinger, int, 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemSetting, IndflytperiodeJN, int, 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemSetting, VisKunLejersVarslingerJN, int, 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemSetting, BenytEnhedsgruppeopsaetningJN, int, 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemSetting, BoligMomsJN, int, 'NULL'");
            ExecuteUpdate("dbo.sp_opretfelt DsLejeafstemSetting, VisEjendommeAdministrationJN, int, 'NULL'");
        }

        /// <summary>
        /// Builds and runs one dynamic T-SQL batch that alters SelskabNr, EjendomNr and LejemaalNr
        /// in DsLejeafstemKommentar to int, adding NULL to each statement when the checked column
        /// is not nullable.
        /// </summary>
        private void UpdateCommenTable()
        {
            var sql = new StringBuilder();
            sql.AppendLine("DECLARE @sql NVARCHAR(MAX);");
            sql.AppendLine("DECLARE @nullable NVARCHAR(3);");
            sql.AppendLine("");
            sql.AppendLine("");
            sql.AppendLine("-- Check if the column is currently nullable");
            sql.AppendLine("SELECT @nullable = IS_NULLABLE");
            sql.AppendLine("FROM INFORMATION_SCHEMA.COLUMNS");
            sql.AppendLine("WHERE TABLE_NAME = 'DsLejeafstemKommentar'");
            // IS_NULLABLE is read for the columns at ordinal positions 2, 3 and 4. When several
            // rows match, the variable keeps the value of one of them, and that one value decides
            // all three statements. When no row matches, @nullable stays NULL, the CASE falls to
            // ELSE and the statements have no nullability keyword.
            sql.AppendLine("  AND ORDINAL_POSITION IN (2,3, 4)");
            sql.AppendLine("");
            sql.AppendLine("-- Construct the ALTER TABLE statement based on the column's current nullability");
            // For example, with @nullable = 'NO' the text built is ALTER TABLE
            // DsLejeafstemKommentar ALTER COLUMN SelskabNr int NULL, then CR LF and the same
            // statement for EjendomNr, then for LejemaalNr.
            sql.AppendLine("SET @sql = ");
            sql.AppendLine("    'ALTER TABLE DsLejeafstemKommentar ' +");
            sql.AppendLine("    'ALTER COLUMN SelskabNr int ' +");
            sql.AppendLine("    CASE");
            sql.AppendLine("        WHEN @nullable = 'NO' THEN 'NULL'");
            sql.AppendLine("        ELSE ''");
            sql.AppendLine("    END");
            sql.AppendLine("+ CHAR(13) + CHAR(10) +' ALTER TABLE DsLejeafstemKommentar ' +");
            sql.AppendLine("    'ALTER COLUMN EjendomNr int ' +");
            sql.AppendLine("    CASE");
            sql.AppendLine("        WHEN @nullable = 'NO' THEN 'NULL'");
            sql.AppendLine("        ELSE ''");
            sql.AppendLine("    END");
            sql.AppendLine("");
            sql.AppendLine("+ CHAR(13) + CHAR(10) +' ALTER TABLE DsLejeafstemKommentar ' +");
            sql.AppendLine("    'ALTER COLUMN LejemaalNr int ' +");
            sql.AppendLine("    CASE");
            sql.AppendLine("        WHEN @nullable = 'NO' THEN 'NULL'");
            sql.AppendLine("        ELSE ''");
            sql.AppendLine("    END;");
            sql.AppendLine("");
            sql.AppendLine("-- Execute the dynamic SQL");
            sql.AppendLine("");
            // All three statements run as one dynamic batch inside the single command that
            // ExecuteUpdate sends.
            sql.AppendLine("EXEC sp_executesql @sql;");
            ExecuteUpdate(sql.ToString());
        }

        // Kodedokumentationsoversigt:
        // Navn: TypeExists
        // Funktionalitet: Checker om en type eksisterer i databasen
        //    Arguments: name:string
        //    Arguments: type:string (Procedure,function,Type)
        //    Arguments: Returns: boolean
        private bool TypeExists(string name, string type)
        {
            var retur = false;
            var sql = new StringBuilder();
            // The query returns one row when an object with this name and type exists and no rows
            // otherwise, so a successful Read means the object is there; Load passes 'U' to look
            // for user tables.
            sql.AppendLine("select 1 where exists (select * from SysObjects where name = @name and type = @type)");
            _unikdb.DbConnection.Open();
            try
            {
                var c = new SqlCommand( sql.ToString(), _unikdb.DbConnection);
                // A null argument is sent as an empty string, so the parameter always has a value.
                c.Parameters.AddWithValue("@name", name ?? string.Empty);
                c.Parameters.AddWithValue("@type", type ?? string.Empty);
                SqlDataReader r = c.ExecuteReader();
                if (r.Read()) retur = true;
            }
            finally
            {
                _unikdb.DbConnection.Close();
            }
            return retur;
        }

        /// <summary>
        /// Tells the caller whether a database object needs Create, Recreate or DoNothing by
        /// looking up the start of its stored definition in sys.syscomments.
        /// </summary>
        private ProcedureHandlingType GetProcedureHandling(string name, string type, string version)
        {
            // Recreate is returned when a definition exists but does not start with the version
            // string.
            var retur = ProcedureHandlingType.Recreate;
            var sql = new StringBuilder();
            // colid = 1 picks only the first chunk of the stored definition text, and that is
            // where a leading version comment sits.
            sql.AppendLine("select text from sys.syscomments");
            sql.AppendLine("where id = (select id from SysObjects where name = @name and type = @type)");
            sql.AppendLine("and colid = 1");
            _unikdb.DbConnection.Open();
            try
            {
                var c = new SqlCommand( sql.ToString(), _unikdb.DbConnection);
                c.Parameters.AddWithValue("@name", name ?? string.Empty);
                c.Parameters.AddWithValue("@type", type ?? string.Empty);
                SqlDataReader r = c.ExecuteReader();
                if (r.Read())
                {
                    // For example, with version --Version015 a stored text that begins
                    // --Version015 gives DoNothing, and one that begins --Version014 gives
                    // Recreate.
                    var dbversion = r.GetFieldValue<string>(0);
                    // A definition that starts with the given version string maps to DoNothing and
                    // any other text maps to Recreate. Create is returned only when no definition
                    // row is found.
                    retur = dbversion.StartsWith(version) ? ProcedureHandlingType.DoNothing : ProcedureHandlingType.Recreate;
                }
                else retur = ProcedureHandlingType.Create;
            }
            finally
            {
                _unikdb.DbConnection.Close();
            }
            return retur;
        }
    }
}
