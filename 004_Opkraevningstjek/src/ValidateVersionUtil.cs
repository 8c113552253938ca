/*
 * Compares the entry assembly's version with a version stored as XML in DsVersionData, under the
 * name Opkrævningstjek and ProgramCode 42009. The static entry points each build a private
 * instance and read the stored VersionsData through GetVersionDataFromDb. ValidateVersion can then
 * write the newer version back through SaveVersionsDataToDb. Both database methods swallow every
 * exception: a failed read looks like an empty record, and a failed save goes unnoticed by the
 * caller.
 */
using System;
using System.Data.SqlClient;
using KonvToolbox;
using KonvBririZaToolbox.Db;
using KonvBririZaToolbox.MultiServer;

namespace Opkraevningstjek
{
    public class ValidateVersionUtil
    {
        private readonly BririZaDatabase _valdafenDb;

        public static bool ShouldUpdateDb(BririZaDatabase bririZaDatabase)
        {
            var util = new ValidateVersionUtil(bririZaDatabase);
            var result = new VersionValidateData { MyVersion = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version };
            var dbdata = util.GetVersionDataFromDb();

            // A blank stored version is treated as equal to the running version, so the
            // greater-than test below cannot fire on it. The separate blank check after that test
            // still returns true.
            if (string.IsNullOrWhiteSpace(dbdata.ProgramVersion?.Value))
                result.DbVersion = result.MyVersion;
            else
                result.DbVersion = new Version((string)dbdata.ProgramVersion);

            if (result.MyVersion > result.DbVersion)
                return true;

            if (string.IsNullOrWhiteSpace(dbdata.ProgramVersion?.Value))
                return true;

            if (result.MyVersion == null) return true;
            
            return false;
        }

        /// <summary>
        /// Builds the same version pair as ShouldUpdateDb and then sets VersionOk. With allowUpdate
        /// false, nothing is written to the database.
        /// </summary>
        public static VersionValidateData ValidateVersion(BririZaDatabase bririZaDatabase,
            bool allowUpdate = true)
        {
            var util = new ValidateVersionUtil(bririZaDatabase);
            var result = new VersionValidateData { MyVersion = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version };
            var dbdata = util.GetVersionDataFromDb();

            if (string.IsNullOrWhiteSpace(dbdata.ProgramVersion?.Value))
                result.DbVersion = result.MyVersion;
            else
                result.DbVersion = new Version((string)dbdata.ProgramVersion);

            if (allowUpdate)
            {
                WithAllowUpdate(result, dbdata, util);
            }
            else
            {
                // When the running version is newer than the stored one, VersionOk keeps its
                // default enum value.
                if (result.MyVersion <= result.DbVersion)
                {
                    result.VersionOk = VersionOklevel.Ok;
                }
            }
            return result;
        }

        private ValidateVersionUtil(BririZaDatabase bririZaDatabase)
        {
            _valdafenDb = bririZaDatabase;
        }

        /// <summary>
        /// Stores the running version whenever it is newer than the stored one or none is stored.
        /// It then sets DbVersion to match, so a mismatch afterwards can only mean the stored
        /// version is newer than this build.
        /// </summary>
        private static void WithAllowUpdate(VersionValidateData result, VersionsData dbdata,
            ValidateVersionUtil util)
        {
            if (result.MyVersion > result.DbVersion ||
                string.IsNullOrWhiteSpace(dbdata.ProgramVersion?.Value))
            {
                if (result.MyVersion != null) dbdata.ProgramVersion = new CData(result.MyVersion.ToString());
                util.SaveVersionsDataToDb(dbdata);
                result.DbVersion = result.MyVersion;
            }

            // The same mismatch is reported as Outdated when AdHelper.IsValdafenDomain() is true,
            // and as Warn otherwise.
            if (AdHelper.IsValdafenDomain())
                result.VersionOk = result.MyVersion == result.DbVersion
                    ? VersionOklevel.Ok
                    : VersionOklevel.Outdated;
            else
                result.VersionOk = result.MyVersion == result.DbVersion
                    ? VersionOklevel.Ok
                    : VersionOklevel.Warn;
        }

       

        /// <summary>
        /// Returns a fresh, empty VersionsData when no row exists, when the Data column is empty,
        /// or when connecting, reading or deserializing throws.
        /// </summary>
        public VersionsData GetVersionDataFromDb()
        {
            var ret = new VersionsData();
            try
            {
                using (SqlConnection conn = new SqlConnection(_valdafenDb.Connectionstring))
                {
                    conn.Open();
                    var sql = "SELECT Data from DsVersionData (NOLOCK) where " +
                              "Navn=" + ("Opkrævningstjek").ConvertToSqlString() +
                              " and  ProgramCode=42009";
                    SqlCommand com = new SqlCommand(sql, conn);
                    using (SqlDataReader reader = com.ExecuteReader())
                    {
                        // Only the first returned row is read.
                        if (reader.Read())
                        {
                            var data = reader.SafeGet<string>("Data", "");
                            if (!string.IsNullOrEmpty(data))
                                ret = SerializerHelper.LoadXmlString<VersionsData>(data);
                        }
                    }
                    conn.Close();
                }
            }
            catch
            {
                /* ignored */
            }
            return ret;
        }

        public void SaveVersionsDataToDb(VersionsData settings)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_valdafenDb.Connectionstring))
                {
                    var sqlscript = new System.Text.StringBuilder();

                    // A single batch inserts the row when it is missing and updates the Data
                    // column when it exists, keyed on the same name and ProgramCode that
                    // GetVersionDataFromDb reads.
                    sqlscript.AppendLine("if not exists (select * from DsVersionData (NOLOCK) where Navn=" +
                                         "Opkrævningstjek".ConvertToSqlString());
                    sqlscript.AppendLine(" and  ProgramCode=42009 )");
                    sqlscript.AppendLine(" begin");
                    sqlscript.AppendLine(" insert into DsVersionData");
                    sqlscript.AppendLine(" (Navn, ProgramCode, Data)");
                    sqlscript.AppendLine(" values (" + "Opkrævningstjek".ConvertToSqlString() + ", 42009, @data)");
                    sqlscript.AppendLine(" end");
                    sqlscript.AppendLine(" else ");
                    sqlscript.AppendLine(" begin");
                    sqlscript.AppendLine("Update DsVersionData ");
                    sqlscript.AppendLine("Set Data = @data");
                    sqlscript.AppendLine(" where Navn=" + "Opkrævningstjek".ConvertToSqlString());
                    sqlscript.AppendLine("and  ProgramCode=42009");
                    sqlscript.AppendLine("end");

                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(sqlscript.ToString(), conn))
                    {
                        var xml = SerializerHelper.SaveToXmlString(settings);
                        cmd.Parameters.Add(new SqlParameter("@data", xml));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch
            {
                /* ignored */
            }
        }
    }

    /// <summary>
    /// Holds the outcome of ValidateVersion: the running version, the stored (or just saved)
    /// version, and the resulting VersionOk level.
    /// </summary>
    public class VersionValidateData
    {
        public VersionOklevel VersionOk { get; set; }
        public Version MyVersion { get; set; }
        public Version DbVersion { get; set; }

        public VersionValidateData()
        {
        }
    }
}
