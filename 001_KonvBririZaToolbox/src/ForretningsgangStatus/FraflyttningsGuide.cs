/*
 * Starts and updates a move-out guide for a tenant. StartGuide has ForrStat create a guide copy
 * and loads it as a ForretningsgangStatus. It then clears the copy's fields and guide phases,
 * writes the move-out values both to the Lejer row and to the "LejerL" folder, copies letter
 * numbers from the guide definition, and saves. UpdateGuide reloads an existing guide by id and
 * repeats only the Lejer and folder update, without the resets. UpdateLetter stamps the sent date
 * of one of eight letters on the Lejer row, and private helpers compute due dates for one-off
 * items and look up day codes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using KonvToolbox;
using System.Windows.Forms;
using KonvBririZaToolbox.BrReader;
using TalbeTix;
using KonvBririZaToolbox.Db;
using KonvBririZaToolbox.Generel;
using KonvBririZaToolbox.Kode;

namespace KonvBririZaToolbox.ForretningsgangStatus
{
    /// <summary>
    /// Holds the connection values used by the public methods. Helpers that build BririZaDatabase
    /// with no arguments connect through that class's defaults instead.
    /// </summary>
    public class FraflytningsGuideClass
    {
        private readonly string _server;
        private readonly string _database;
        private readonly string _username;
        private readonly string _password;
        /// <summary>
        /// Passed on unchanged as the isIntegrated flag to every BririZaDatabase built from the
        /// constructor values.
        /// </summary>
        private readonly bool _integrated;

        /// <summary>
        /// The {0} placeholder takes the letter number, so letter 3 updates
        /// FraflytBrev3AfsendtDato. Only the column name is formatted in; the tenant id and the
        /// date go in as parameters.
        /// </summary>
        private const string LejerUpdateDateSql = "Update Lejer Set FraflytBrev{0}AfsendtDato = @AfsendtDato where lejerid = @lejerid ";

        /// <summary>
        /// Items named here keep their value when ResetFields writes "0" into the items of a string
        /// object.
        /// </summary>
        private readonly List<string> _ignoreList = new List<string> { "StatusSLVersion" };
        /// <summary>
        /// Items of the "LejerL" object with these names are set back to their default by
        /// ResetFields, not to "0".
        /// </summary>
        private readonly List<string> _resetList = new List<string> { "LejerAdresseID", "Jur2AdresseID", "SamleverAdresseID", "IfErindringIdKontraktRetur", "IfErindringIdLejerBetaling" };

        public FraflytningsGuideClass(string server, string database, string username, string password, bool isIntegrated)
        {
            _server = server;
            _database = database;
            _username = username;
            _password = password;
            _integrated = isIntegrated;
        }

        /// <summary>
        /// Returns messages instead of throwing. A failed Validate yields only its validation
        /// error, and a missing move-out date yields an error with id -1. Success yields a message
        /// carrying the new guide copy's id.
        /// </summary>
        public InfoMessages StartGuide(Fraflytningsdata data)
        {
            var infomessages = new InfoMessages();
            if (Validate(infomessages, data))
                try
                {
                    var db = new BririZaDatabase(_server, _database, _username, _password, _integrated);

                    var service = new BrReader.ForrStat(db.Server, db.Database, db.UserName, db.Password, false);
                    // Checked before CreateFraflytGuideCopy, so no guide copy is made when the
                    // date is missing.
                    if (data.FraflytningDato == null)
                    {
                        infomessages.AddError("Create Error fraflytningsdato skal udfyldes", "Lejer oprettelse", -1);
                        return infomessages;
                    }
                    // The null check above means this cast cannot fail. The copy is created with
                    // the day after the move-out date, while the Lejer columns later receive the
                    // date itself. Example: a move-out on day 14 gives the copy day 15.
                    var fraflytDato = (DateTime)(data.FraflytningDato?.AddDays(1)); 
                    var id = service.CreateFraflytGuideCopy(data.LejerId, fraflytDato, data.BrugerInit,null);

                    var forretningsgangStatus = new ForretningsgangStatus(db.Server, db.Database, db.UserName, db.Password, false);

                    // The copy is read back by the id CreateFraflytGuideCopy returned, and every
                    // later step changes this in-memory object until Save.
                    forretningsgangStatus.LoadById(id);

                    // The resets run first so that UpdateData and UpdateForrStatFromforrDef write
                    // their values afterwards and are not cleared again. UpdateData updates the
                    // Lejer row through its own command, so a failure after it leaves that row
                    // changed even though Save is never reached.
                    ResetFields(forretningsgangStatus);
                    ResetGuideStatus(forretningsgangStatus);
                    UpdateData(db, forretningsgangStatus, data, true);
                    UpdateForrStatFromforrDef(db, forretningsgangStatus, data.FraflytningDato);
                    forretningsgangStatus.Save();
                    infomessages.AddSucces("Start fraflytningsguide","", id);
                }
                catch (Exception e)
                {
                    infomessages.AddError("Create Error",e.FlattenException(), -1);
                }

            return infomessages;
        }

        /// <summary>
        /// Needs a positive id of an existing guide. data.LejerId is not checked here and is not
        /// used for the update, because UpdateLejer picks the Lejer row by the loaded guide's
        /// RecordId.
        /// </summary>
        public InfoMessages UpdateGuide(int forrStatId, Fraflytningsdata data)
        {
            var infomessages = new InfoMessages();
            if (forrStatId <= 0)
            {
                infomessages.AddError("Input validation error", "forrStatId cannot be empty", -1);
                return infomessages;
            }

            try
            {
                var db = new BririZaDatabase(_server, _database, _username, _password, _integrated);
                var forretningsgangStatus = new ForretningsgangStatus(db.Server, db.Database, db.UserName, db.Password, false);
                forretningsgangStatus.LoadById(forrStatId);
                // Called with reset false, so the FraflytJur1 fields and GemData are kept; it uses
                // the constructor's connection values.
                UpdateData(db, forretningsgangStatus, data, false);
                forretningsgangStatus.Save();
                infomessages.AddSucces("Update fraflytningsguide","", forrStatId);
            }
            catch (Exception e)
            {
                infomessages.AddError("Create Error", e.FlattenException(), -1);
            }

            return infomessages;
        }

        /// <summary>
        /// Only LejerId is checked here; StartGuide checks the move-out date separately.
        /// </summary>
        private bool Validate(InfoMessages infomessages, Fraflytningsdata data)
        {
            if (data.LejerId <= 0)
            {
                infomessages.AddError("Input validation error", "Lejerid and Lejerkey cannot be empty", -1);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false both for an out-of-range letter number and for any database error, so
        /// callers cannot tell the two apart. Uses the connection values given to the
        /// constructor.
        /// </summary>
        public bool UpdateLetter(int lejerid, int letterno, DateTime? date)
        {
            try
            {
                // The bound keeps the formatted column name between FraflytBrev1AfsendtDato and
                // FraflytBrev8AfsendtDato. Values such as 0 or 9 return false before any
                // connection is made.
                if (letterno < 1 || letterno > 8) return false;

                var db = new BririZaDatabase(_server, _database, _username, _password, _integrated);

                using (var dbConnection = db.DbConnection)
                {
                    var sql = string.Format(LejerUpdateDateSql, letterno);

                    using (var cmd = new SqlCommand(sql, dbConnection))
                    {
                        cmd.Parameters.Add("@lejerid", SqlDbType.Int).Value = lejerid;
                        // A null date is sent as DBNull, so the column is cleared rather than the
                        // update skipped.
                        cmd.Parameters.Add("@AfsendtDato", SqlDbType.DateTime).Value = date.HasValue ? (object)date.Value : DBNull.Value;
                        dbConnection.Open();
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        finally
                        {
                            // Close sits in finally so the connection is closed even when the
                            // update throws. The exception then reaches the outer catch and
                            // becomes false.
                            dbConnection.Close();
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the guide's definition by ForrDefId and updates the Lejer row. When reset is true,
        /// as in StartGuide, it also sets the FraflytJur1 address id to "0", empties its email and
        /// names, and removes GemData from "LejerL".
        /// </summary>
        private void UpdateData(BririZaDatabase db, ForretningsgangStatus forretningsgangStatus, Fraflytningsdata data, bool reset)
        {
            var brReader = new BrReader.BrReader(db.Server, db.Database, db.UserName, db.Password, false);
            var brDatas = brReader.LoadById(forretningsgangStatus.ForrDefId);
            // Only the first definition row is used; it is passed on to UpdateLejer.
            var brData = brDatas[0];

            UpdateLejer(db, brData, forretningsgangStatus, data);

            if (reset) ChangeForrstatValue(forretningsgangStatus, "LejerL", "FraflytJur1AdresseID", "0", Brconsts.BrTypeInteger);
            if (reset) ChangeForrstatValue(forretningsgangStatus, "LejerL", "FraflytJur1EMail", "", Brconsts.BrTypeString8);
            if (reset) ChangeForrstatValue(forretningsgangStatus, "LejerL", "FraflytJur1Navn1", "", Brconsts.BrTypeString8);
            if (reset) ChangeForrstatValue(forretningsgangStatus, "LejerL", "FraflytJur1Navn2", "", Brconsts.BrTypeString8);
            if (reset) RemoveForrstatValue(forretningsgangStatus, "LejerL", "GemData");
        }

        /// <summary>
        /// Same as the four-argument overload, but connects through BririZaDatabase's parameterless
        /// constructor rather than the values given to this class.
        /// </summary>
        private void UpdateData(ForretningsgangStatus forretningsgangStatus, Fraflytningsdata data, bool reset)
        {
            var db = new BririZaDatabase();
            UpdateData(db, forretningsgangStatus, data, reset);
        }

        private void UpdateForrStatFromforrDef(ForretningsgangStatus forretningsgangStatus, DateTime? fraflytDato)
        {
            var db = new BririZaDatabase();
            UpdateForrStatFromforrDef(db, forretningsgangStatus, fraflytDato);
        }

        /// <summary>
        /// Copies the letter numbers of the guide definition into "LejerL", mostly under a shorter
        /// name: Brev1BrevNr becomes Brev1Nr and FraflytOpgBrevNr becomes BrevOpsigelseNr. "0" is
        /// passed as the default to GetValue. Afterwards the address-update and posting flags are
        /// set to False.
        /// </summary>
        private void UpdateForrStatFromforrDef(BririZaDatabase db, ForretningsgangStatus forretningsgangStatus, DateTime? fraflytDato)
        {
            var brReader = new BrReader.BrReader(db.Server, db.Database, db.UserName, db.Password, false);
            var brDatas = brReader.LoadById(forretningsgangStatus.ForrDefId);
            var brData = brDatas[0];

            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev1Nr", "Brev1BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev2Nr", "Brev2BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev3Nr", "Brev3BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev4Nr", "Brev4BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev5Nr", "Brev5BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev6Nr", "Brev6BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev7Nr", "Brev7BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev8Nr", "Brev8BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "BrevOpsigelseNr", "FraflytOpgBrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "BrevSynNr", "BrevSynBrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "BrevIstandNr", "BrevIstandBrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev8Nr", "Brev8BrevNr", "0", Brconsts.BrTypeInteger);

            ChangeForrstatValue(forretningsgangStatus, "LejerL", "FraflytAdresseOpdateret", "False", Brconsts.BrTypeBooleanFalse);
            ChangeForrstatValue(forretningsgangStatus, "LejerL", "FraflytBogfort", "False", Brconsts.BrTypeBooleanFalse);
        }

        /// <summary>
        /// Walks every object of the guide but acts only on components whose data list class is
        /// TGuideFase, compared in any letter case. Other components keep their Done state.
        /// </summary>
        private void ResetGuideStatus(ForretningsgangStatus forretningsgangStatus)
        {
            foreach (var tuObjekt in forretningsgangStatus)
            {
                if (tuObjekt.ObjektType != ObjektTyper.OtKomponent) continue;
                if (!tuObjekt.ForrStatDataList.ClassName.ToLower().Equals("tguidefase")) continue;
                //Reset kun guide faser

                var di = forretningsgangStatus.GetProperty(tuObjekt.Id, "Done");
                // Done is reset to its default, while the user initials and timestamp items are
                // removed outright. As a result, neither who completed a phase nor when is kept.
                if (di != null) di.SetToDefault();

                var itemDoneUserInit = forretningsgangStatus.GetProperty(tuObjekt.Id, "DoneUserInit");
                if (itemDoneUserInit != null) tuObjekt.ForrStatDataList.Remove(itemDoneUserInit);

                var itemDoneDateTime = forretningsgangStatus.GetProperty(tuObjekt.Id, "DoneDateTime");
                if (itemDoneDateTime != null) tuObjekt.ForrStatDataList.Remove(itemDoneDateTime);
            }
        }

        private void RemoveForrstatValue(ForretningsgangStatus forretningsgangStatus, string mappeid, string field)
        {
            forretningsgangStatus.RemoveValue(mappeid, field);
        }

        /// <summary>
        /// Tries to change an existing value first. When ChangeValue returns false, a DataItem with
        /// the same name, type and value is added to the folder instead.
        /// </summary>
        private void ChangeForrstatValue(ForretningsgangStatus forretningsgangStatus, string mappeid, string field, string valuestr, Brconsts valuetype)
        {
            if (!forretningsgangStatus.ChangeValue(mappeid, field, valuestr, valuetype))
            {
                var di = new DataItem { PropName = field, PropType = (byte)valuetype, PropValue = valuestr };
                forretningsgangStatus.AddValue(mappeid, di);
            }
        }

        /// <summary>
        /// Differs from ChangeForrstatValue only in calling the ChangeValue overload without a
        /// type. The type is still used when a new item has to be added.
        /// </summary>
        private void ChangeForrstatValueDateTime(ForretningsgangStatus forretningsgangStatus, string mappeid, string field, string valuestr, Brconsts valuetype)
        {
            if (!forretningsgangStatus.ChangeValue(mappeid, field, valuestr))
            {
                var di = new DataItem { PropName = field, PropType = (byte)valuetype, PropValue = valuestr };
                forretningsgangStatus.AddValue(mappeid, di);
            }
        }

        /// <summary>
        /// For the "LejerL" object, the names in _resetList go back to their defaults. For each
        /// object of type OtStrenge, all items except those in _ignoreList get the text "0". Both
        /// checks run for every object, so a "LejerL" object of type OtStrenge would receive both
        /// treatments.
        /// </summary>
        private void ResetFields(ForretningsgangStatus forretningsgangStatus)
        {
            foreach (var tuObjekt in forretningsgangStatus)
            {
                if (tuObjekt.Id == "LejerL")
                    foreach (var dataItem in tuObjekt.ForrStatDataList)
                        if (_resetList.Contains(dataItem.PropName))
                        {
                            dataItem.SetToDefault();
                        }

                if (tuObjekt.ObjektType != ObjektTyper.OtStrenge) continue;
                foreach (var dataItem in tuObjekt.ForrStatDataList)
                    if (!_ignoreList.Contains(dataItem.PropName))
                    {
                        dataItem.PropValue = "0";
                    }
            }
        }

        /// <summary>
        /// Reads fromName from the definition, with fromDefault as the fallback argument, and
        /// writes it to toName in the folder. A new item is added when ChangeValue returns false.
        /// </summary>
        private static void ChangeOrAddValue(ForretningsgangStatus forretningsgangStatus, BrData brData, string mappeid, string toName, string fromName, string fromDefault,
            Brconsts toType)
        {
            if (!forretningsgangStatus.ChangeValue(mappeid, toName, brData.GetValue(fromName, fromDefault), toType))
            {
                var di = new DataItem { PropName = toName, PropType = (byte)toType, PropValue = brData.GetValue(fromName, fromDefault) };
                // This applies only on the add path: a boolean target type is switched to match
                // the definition's text. "J" stored with BrTypeBooleanFalse becomes true, and "N"
                // stored with BrTypeBooleanTrue becomes false. The change path passes toType
                // unchanged.
                if (toType == Brconsts.BrTypeBooleanFalse)
                {
                    if (di.PropValue.ToString() == "J") di.PropType = (byte)Brconsts.BrTypeBooleanTrue;
                }

                if (toType == Brconsts.BrTypeBooleanTrue)
                {
                    if (di.PropValue.ToString() == "N") di.PropType = (byte)Brconsts.BrTypeBooleanFalse;
                }

                forretningsgangStatus.AddValue(mappeid, di);
            }
        }


        /// <summary>
        /// Falls back to today when no move-out date is given.
        /// </summary>
        private DateTime BeregnFrigorDato(DateTime? fraflytDato)
        {
            return fraflytDato ?? DateTime.Today;
        }

        /// <summary>
        /// Builds the SET list only from the fields of data that are not null, so a null field
        /// leaves its column unchanged. LejerStatus is set on every call, to the first code of
        /// table Lejerstatus in group 4.
        /// </summary>
        private void UpdateLejer(BririZaDatabase db, BrData brData, ForretningsgangStatus forretningsgangStatus, Fraflytningsdata data)
        {
            var sb = new StringBuilder("");
            // Each later part adds a comma only when something comes before it. Example: with only
            // the move-out date and its reason set, the list becomes "FraflytFrigorDato =
            // @FraflytFrigorDato, FraflytFrigorDatoNy = @FraflytFrigorDato,FraflytFrigorAarsag =
            // @FraflytFrigorAarsag,LejerStatus = ...".
            if (data.OpsigelsesDato != null) sb.Append("FraflytOpsagtDato = @FraflytOpsagtDato");
            if (data.FraflytningDato != null)
            {
                if (sb.Length > 0) sb.Append(",");
                // Both release date columns take the same parameter value.
                sb.Append("FraflytFrigorDato = @FraflytFrigorDato, FraflytFrigorDatoNy = @FraflytFrigorDato");
            }

            if (data.FraflytningsAarsag != null)
            {
                if (sb.Length > 0) sb.Append(",");
                sb.Append("FraflytFrigorAarsag = @FraflytFrigorAarsag");
            }

            if (data.IstandPeriode != null)
            {
                if (sb.Length > 0) sb.Append(",");
                sb.Append("FraflytIstandPeriode = @FraflytIstandPeriode");
            }

            if (data.OpsigelsesAarsag != null)
            {
                if (sb.Length > 0) sb.Append(",");
                sb.Append("FraflytOpsigAarsag = @FraflytOpsigAarsag");
            }

            if (data.OpsigelsesVarsel != null)
            {
                if (sb.Length > 0) sb.Append(",");
                sb.Append("FraflytOpsigVarsel = @FraflytOpsigVarsel");
            }

            if (sb.Length > 0) sb.Append(",");
            // The trailing space separates this subquery from the "where" appended when the
            // statement is assembled.
            sb.Append("LejerStatus = (select top 1 kodeid from kode (NOLOCK) where kodetabel = 'Lejerstatus' and kodetabelgruppe = 4) ");

            if (sb.Length > 0)
            {
                var sql = "Update Lejer Set " + sb + "where lejerid = @lejerid ";
                using (var dbConnection = db.DbConnection)
                {
                    using (var cmd = new SqlCommand(sql, dbConnection))
                    {
                        // The row is picked by the guide's RecordId, not by data.LejerId. Each
                        // parameter is added under the same null check that added its column, so
                        // every placeholder in the statement has a value.
                        cmd.Parameters.Add("@lejerid", SqlDbType.Int).Value = forretningsgangStatus.RecordId;
                        if (data.FraflytningDato != null)
                            cmd.Parameters.Add("@FraflytFrigorDato", SqlDbType.DateTime).Value = data.FraflytningDato;
                        if (data.OpsigelsesDato != null)
                            cmd.Parameters.Add("@FraflytOpsagtDato", SqlDbType.DateTime).Value = data.OpsigelsesDato;
                        if (data.FraflytningsAarsag != null)
                            cmd.Parameters.Add("@FraflytFrigorAarsag", SqlDbType.Int).Value = data.FraflytningsAarsag;
                        if (data.IstandPeriode != null)
                            cmd.Parameters.Add("@FraflytIstandPeriode", SqlDbType.Int).Value = data.IstandPeriode;
                        if (data.OpsigelsesAarsag != null)
                            cmd.Parameters.Add("@FraflytOpsigAarsag", SqlDbType.Int).Value = data.OpsigelsesAarsag;
                        if (data.OpsigelsesVarsel != null)
                            cmd.Parameters.Add("@FraflytOpsigVarsel", SqlDbType.Int).Value = data.OpsigelsesVarsel;

                        dbConnection.Open();
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        finally
                        {
                            dbConnection.Close();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Same as the four-argument overload, but connects through BririZaDatabase's defaults.
        /// </summary>
        private void UpdateLejer(BrData brData, ForretningsgangStatus forretningsgangStatus, Fraflytningsdata data)
        {
            var db = new BririZaDatabase();
            UpdateLejer(db, brData, forretningsgangStatus, data);
        }

        /// <summary>
        /// Finds the Lobedage of an earlier tenant in the same lease, matched on SelskabNr,
        /// EjendomNr and LejemaalNr with a lower LejerNr. No row is returned when the given
        /// tenant's status equals the group 7 code.
        /// </summary>
        private int? GetFraflytterLobeDage(int lejerId)
        {
            var sql = new StringBuilder();
            //Overtaget bolig
            sql.AppendLine("select P.Lobedage from Lejer P (NOLOCK)");
            sql.AppendLine("  join Lejer L (NOLOCK) on (P.SelskabNr = L.SelskabNr and P.EjendomNr = L.EjendomNr and P.LejemaalNr = L.LejemaalNr ");
            sql.AppendLine("  and P.LejerNr < L.LejerNr and L.LejerID = @lejerId)");
            sql.AppendLine(" where L.LejerStatus <> (select top 1 kodeid from kode k (NOLOCK) where kodetabel = 'LEJERSTATUS' and kodetabelgruppe = 7)");
            // Descending order puts the nearest predecessor first, and GetValueFromSql reads only
            // that row. Example: for tenants 1, 2 and 3 in one lease, the id of tenant 3 yields
            // tenant 2's Lobedage.
            sql.AppendLine(" order by P.LejerNr Desc");
            return GetValueFromSql(sql.ToString(), new SqlParameter("@lejerId", SqlDbType.Int) { Value = lejerId });
        }

        /// <summary>
        /// Returns the Lobedage of the Ejendom row matching the tenant's SelskabNr and EjendomNr.
        /// </summary>
        private int? GetEjendomLobeDage(int lejerId)
        {
            var sql = new StringBuilder();
            //Ejendom
            sql.AppendLine("select  E.Lobedage from   Ejendom E (NOLOCK)");
            sql.AppendLine("  join Lejer L (NOLOCK) on (E.SelskabNr = L.SelskabNr and E.EjendomNr = L.EjendomNr and L.LejerID = @lejerId)");
            return GetValueFromSql(sql.ToString(), new SqlParameter("@lejerId", SqlDbType.Int) { Value = lejerId });
        }

        /// <summary>
        /// Runs the query through BririZaDatabase's default connection and reads column 0 of the
        /// first row as an int. No row, or a NULL value, gives 0, so the int? callers never receive
        /// null.
        /// </summary>
        private int GetValueFromSql(string sql, params SqlParameter[] parameters)
        {
            var ret = 0;
            var db = new BririZaDatabase();
            using (var dbConnection = db.DbConnection)
            {
                using (var cmd = new SqlCommand(sql, dbConnection))
                {
                    cmd.Parameters.AddRange(parameters);
                    dbConnection.Open();
                    try
                    {
                        var sqlDataReader = cmd.ExecuteReader();
                        // Any further rows are ignored.
                        if (sqlDataReader.Read())
                        {
                            if (!sqlDataReader.IsDBNull(0))
                                ret = sqlDataReader.GetInt32(0);
                        }
                    }
                    finally
                    {
                        dbConnection.Close();
                    }
                }
            }

            return ret;
        }

        private DateTime? GetDateTimeFieldValue(string fieldname)
        {
            return null;
        }

        /// <summary>
        /// Looks up a code by id through Koder on the default connection string.
        /// BeregnEngangsForfald uses the returned code's TagTekst as a relative date rule.
        /// </summary>
        private Kode.Kode GetKodeFromId(int id)
        {
            var db = new BririZaDatabase();
            var kodeClass = new Koder(db.Connectionstring);
            return kodeClass.GetKoderByKodeId(id);
        }

        /// <summary>
        /// Picks the due date for one-off items in order of precedence. First comes the tenant's
        /// move-in Lobedage code, when rykForfaldTilLejerLobedage is set and the code is positive.
        /// Next come the lobedageForEngangsPoster code and then the tidligsteForfaldEngangsPoster
        /// code; if none applies, dato is returned unchanged. Each code's TagTekst is applied to
        /// dato through DateFunctions.RelativeDate.
        /// </summary>
        private DateTime BeregnEngangsForfald(DateTime dato, bool rykForfaldTilLejerLobedage, string lobedageForEngangsPoster, string tidligsteForfaldEngangsPoster, int indflytLobedage)
        {
            // When the flag is set but indflytLobedage is 0 or less, the method falls through to
            // the next rules instead of returning dato.
            if (rykForfaldTilLejerLobedage)
                //Forfaldsdato rykkes til lejens forfaldsdato i indflyt
                if (indflytLobedage > 0)
                {
                    var tekst = GetKodeFromId(indflytLobedage).TagTekst;
                    var dfClass = new DateFunctions();
                    return dfClass.RelativeDate(dato, tekst);
                }

            if (!string.IsNullOrEmpty(lobedageForEngangsPoster))
            {
                // Convert.ToInt32 throws on text that is not a whole number. A value of 0 or less
                // skips this rule.
                var lobedage = Convert.ToInt32(lobedageForEngangsPoster);
                if (lobedage > 0)
                {
                    var tekst = GetKodeFromId(lobedage).TagTekst;
                    var dfClass = new DateFunctions();
                    return dfClass.RelativeDate(dato, tekst);
                }
            }

            //Fra ejendommen
            if (!string.IsNullOrEmpty(tidligsteForfaldEngangsPoster))
            {
                var tidligsteForfald = Convert.ToInt32(tidligsteForfaldEngangsPoster);
                if (tidligsteForfald > 0)
                {
                    var tekst = this.GetKodeFromId(tidligsteForfald).TagTekst;
                    var dfClass = new DateFunctions();
                    var ret = dfClass.RelativeDate(dato, tekst);
                    // Only this rule keeps dato as a lower bound. Example: with dato on day 10, a
                    // rule giving day 5 returns day 10, while a rule giving day 20 returns day 20.
                    return dato > ret ? dato : ret;
                }
            }

            return dato;
        }
    }

    /// <summary>
    /// Input to StartGuide and UpdateGuide. Each nullable field left null leaves its Lejer column
    /// unchanged in UpdateLejer.
    /// </summary>
    public class Fraflytningsdata
    {
        public int LejerId { get; set; }

        public int? OpsigelsesAarsag { get; set; }

        public int? OpsigelsesVarsel { get; set; }

        public int? FraflytningsAarsag { get; set; }

        public int? IstandPeriode { get; set; }

        /// <summary>
        /// Passed to CreateFraflytGuideCopy, and used only in StartGuide.
        /// </summary>
        public string BrugerInit { get; set; }

        /// <summary>
        /// Required by StartGuide, where it is also shifted by one day for the guide copy.
        /// UpdateGuide accepts it as null.
        /// </summary>
        public DateTime? FraflytningDato { get; set; }

        public DateTime? OpsigelsesDato { get; set; }
    }
}
