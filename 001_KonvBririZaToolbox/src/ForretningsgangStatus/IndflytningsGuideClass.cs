/*
 * StartGuide creates a guide copy for a lease through ForrStat and loads it as a
 * ForretningsgangStatus. It then clears and refills its LejerL values from an Indflytningsdata,
 * resets the status of every tguidefase component, and copies settings from the linked definition
 * before saving. Along the way UpdateLejer writes terms, start month, Lobedage and a one-off due
 * date straight into the Lejer row with formatted SQL. It takes Lobedage from the previous tenant,
 * the property or the definition, and derives the due date from code tag texts. UpdateLetter
 * separately stamps one of twenty BrevNAfsendtDato columns. Each database step builds its own
 * BririZaDatabase from the stored settings, and the two public methods report failures as
 * InfoMessages or false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using KonvToolbox;
using KonvBririZaToolbox.BrReader;
using KonvBririZaToolbox.Db;
using KonvBririZaToolbox.Forretningsgang;
using KonvBririZaToolbox.Generel;
using KonvBririZaToolbox.Kode;
using TalbeTix;

namespace KonvBririZaToolbox.ForretningsgangStatus
{
    public class IndflytningsGuideClass
    {
        #region Private Fields

        /// <summary>
        /// Connection settings kept as given; each database step builds a fresh BririZaDatabase
        /// from them rather than sharing one connection.
        /// </summary>
        private readonly string _server;
        private readonly string _database;
        private readonly string _username;
        private readonly string _password;
        private readonly bool _integrated;
        /// <summary>
        /// Placeholders: {0} tenant id, {1} an already formatted SQL date or the word null, {2} the
        /// letter number spliced into the column name, so letterno 3 targets Brev3AfsendtDato.
        /// </summary>
        private const string LejerUpdateDateSql =
            @"Update Lejer Set Brev{2}AfsendtDato = {1} where lejerid = {0} ";

        /// <summary>
        /// Filled by UpdateLejer: {0} RecordId, {1} terms, {2} the start-month code's
        /// KodeTabelGruppe, {3} method, {4} resolved Lobedage, {5} FraflytIstandPeriode code, {6}
        /// the one-off due date as SQL text.
        /// </summary>
        private const string LjerUpdateSql =
            @"Update Lejer Set OpkrStdAntalTerminer = {1},   OpkrStdStartMd = {2}, OpkrMetode = {3}, Lobedage = {4}, FraflytIstandPeriode={5}, IndflytOpkrEngangDato = {6} where lejerid = {0} ";

        /// <summary>
        /// Names in OtStrenge folders that ResetFields leaves untouched while setting every other
        /// item there to "0".
        /// </summary>
        private readonly List<string> _ignoreList = new List<string>{"StatusSLVersion"};
        /// <summary>
        /// LejerL items that ResetFields returns to their default value.
        /// </summary>
        private readonly List<string> _resetList = new List<string>{ "LejerAdresseID", "Jur2AdresseID", "SamleverAdresseID", "IfErindringIdKontraktRetur", "IfErindringIdLejerBetaling"};

        #endregion Private Fields

        #region Constructor
        public IndflytningsGuideClass(string server, string database, string username, string password, bool isIntegrated)
        {
            _server = server;
            _database = database;
            _username = username;
            _password = password;
            _integrated = isIntegrated;
        }
        #endregion Constructor

        #region public Methods

        /// <summary>
        /// Returns an InfoMessages holding a success entry with the new status id, or one error
        /// entry with id -1 if any step throws; nothing is rethrown.
        /// </summary>
        public InfoMessages StartGuide(Indflytningsdata data)
        {
            InfoMessages infoMessages = new InfoMessages();
            try
            {
                BririZaDatabase db = new BririZaDatabase(_server, _database,_username,_password,_integrated);
                BrReader.ForrStat forrStat = new BrReader.ForrStat(db.Server, db.Database, db.UserName, db.Password, false);
                int forrStatId=0;
                // A given LejemaalId takes precedence; otherwise the lease is located by
                // SelskabNr, EjendomNr and LejemaalNr.
                if (data.LejemaalId != null)
                {
                    forrStatId = forrStat.CreateIndflytGuideCopy(data.LejemaalId, data.BogforFraflytterDato,
                        data.BrugerInit, null, false);
                }
                else
                {
                    forrStatId = forrStat.CreateIndflytGuideCopy(data.SelskabNr, data.EjendomNr, data.LejemaalNr, data.BogforFraflytterDato,
                        data.BrugerInit, null, false);
                }

                // The copy is reloaded by its id, and the following steps edit its folders in
                // memory until Save.
                ForretningsgangStatus forretningsgangStatus = new ForretningsgangStatus(db.Server, db.Database, db.UserName, db.Password, false);
                forretningsgangStatus.LoadById(forrStatId);

                // Import oplysninger fra Lejemaal til guiden
                ResetFields(forretningsgangStatus);
                // These writes come after ResetFields, which zeroes OtStrenge items and defaults
                // the reset list, so they must stay after it to keep their values; each one
                // changes the LejerL item or adds it when ChangeValue reports false.
                ChangeForrstatValue(forretningsgangStatus, "LejerL", "IndflytJur1Navn1", data.IndflytJur1Navn1, Brconsts.BrTypeString8Encoding);
                ChangeForrstatValue(forretningsgangStatus, "LejerL", "IndflytJur1Navn2", data.IndflytJur1Navn2, Brconsts.BrTypeString8Encoding);
                ChangeForrstatValue(forretningsgangStatus, "LejerL", "IndflytJur1Adresse1", data.IndflytJur1Adresse1, Brconsts.BrTypeString8Encoding);
                ChangeForrstatValue(forretningsgangStatus, "LejerL", "IndflytJur1Adresse2", data.IndflytJur1Adresse2, Brconsts.BrTypeString8Encoding);
                ChangeForrstatValue(forretningsgangStatus, "LejerL", "IndflytJur1PostNr", data.IndflytJur1PostNr, Brconsts.BrTypeString8);
                ChangeForrstatValue(forretningsgangStatus, "LejerL", "IndflytJur1CPRNr", data.IndflytJur1CprNr, Brconsts.BrTypeString8);
                ChangeForrstatValue(forretningsgangStatus, "LejerL", "IndflytJur1TelefonPrivat", data.IndflytJur1TelefonPrivat, Brconsts.BrTypeString8);
                ChangeForrstatValue(forretningsgangStatus, "LejerL", "IndflytJur1EMail", data.IndflytJur1EMail, Brconsts.BrTypeString8Encoding);
                ChangeForrstatValue(forretningsgangStatus, "LejerL", "IndflytJur1TelefonMobil", data.IndflytJur1TelefonMobil, Brconsts.BrTypeString8);
                // Boolean values carry their state in the type code as well as the text, so "True"
                // pairs with BrTypeBooleanTrue and "False" with BrTypeBooleanFalse.
                ChangeForrstatValue(forretningsgangStatus, "LejerL", "BogforFraflytter", "True", Brconsts.BrTypeBooleanTrue);
                // The date is turned into text with the current UI culture and goes through the
                // ChangeValue overload that takes no type.
                ChangeForrstatValueDateTime(forretningsgangStatus, "LejerL", "BogforFraflytterDato", data.BogforFraflytterDato.ToString(CultureInfo.CurrentUICulture), Brconsts.BrTypeDateTime);
                ChangeForrstatValue(forretningsgangStatus, "LejerL", "KontraktTeksterHentet", "False", Brconsts.BrTypeBooleanFalse);
                ChangeForrstatValue(forretningsgangStatus, "LejerL", "IndflytLinierDannet", "False", Brconsts.BrTypeBooleanFalse);
                ChangeForrstatValue(forretningsgangStatus, "LejerL", "IndflytAdresseOpdateret", "False", Brconsts.BrTypeBooleanFalse);
                ChangeForrstatValue(forretningsgangStatus, "LejerL", "IndflytAdresseFlytning", "aftSkalFlytte", Brconsts.BrTypeString8A);
                ChangeForrstatValue(forretningsgangStatus, "LejerL", "AdresseFraTilbud", "False", Brconsts.BrTypeBooleanFalse);
                ChangeForrstatValue(forretningsgangStatus, "LejerL", "IndflytJur1AdresseID", "0", Brconsts.BrTypeInteger);
                
                // Only touches tguidefase components, so the LejerL values written above are not
                // affected.
                ResetGuideStatus(forretningsgangStatus);
                // Also runs the SQL update of the Lejer row on its own connection before Save, so
                // a later failure in Save leaves that row already changed.
                UpdateForrStatFromforrDef(forretningsgangStatus, data.BogforFraflytterDato);
                forretningsgangStatus.Save();
                infoMessages.AddSucces("Start indflytningsguide", "", forrStatId);
            }
            catch (Exception exp)
            {
                // Any exception, such as an empty definition list, ends here with id -1 and
                // without Save.
                infoMessages.AddError("Create Error", WinApiHelper.FlattenException(exp), -1);
            }
            return infoMessages;
        }

        /// <summary>
        /// Sets Brev{letterno}AfsendtDato for the tenant; letterno outside 1 to 20 returns false
        /// before any SQL is built, which keeps the spliced column name within Brev1 to Brev20. A
        /// null date writes SQL NULL, and any exception yields false.
        /// </summary>
        public bool UpdateLetter(int lejerid, int letterno, DateTime? date)
        {
            try
            {
                if (letterno < 1 || letterno > 20) return false;

                string datevalue = date == null ? "null" : SqlHelper.ConvertToSqlString(date);
                BririZaDatabase db = new BririZaDatabase(_server, _database, _username, _password, _integrated);
                using (SqlConnection con = db.DbConnection)
                {
                    string sql = string.Format(LejerUpdateDateSql, lejerid, datevalue, letterno);
                    using (SqlCommand command = new SqlCommand(sql, con))
                    {
                        con.Open();
                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        finally
                        {
                            con.Close();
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
        #endregion public Methods

        #region private Methods

        /// <summary>
        /// Reads the definition linked by ForrDefId and uses only its first BrData, so an empty
        /// list throws here. It updates the Lejer row, then copies each definition value into
        /// LejerL under its status name, falling back to the given default when the definition
        /// lacks it.
        /// </summary>
        private void UpdateForrStatFromforrDef(ForretningsgangStatus forretningsgangStatus, DateTime? indflytDato)
        {
            BririZaDatabase db = new BririZaDatabase(_server, _database, _username, _password, _integrated);
            BrReader.BrReader brReader = new BrReader.BrReader(db.Server, db.Database, db.UserName, db.Password, false);
            var list = brReader.LoadById(forretningsgangStatus.ForrDefId);
            BrReader.BrData brData = list[0];

            UpdateLejer(brData, forretningsgangStatus, indflytDato);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "BogforEngangPaaHovedlejemaal", "HovedlejerOpkrEngangsposter", "N", Brconsts.BrTypeBooleanFalse);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "BogforEngangPaaHovedlejemaal", "HovedlejerOpkrEngangsposter", "N", Brconsts.BrTypeBooleanFalse);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "DigitalSignaturBenyttes", "DigitalSignaturBenyttes", "N", Brconsts.BrTypeBooleanFalse);
            
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "OpkrForsteTermin", "OpkrForsteTermin", "N", Brconsts.BrTypeBooleanFalse);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "OpkrForsteTerminSeparat", "OpkrForsteTerminSeparat", "N", Brconsts.BrTypeBooleanFalse);
            // Letter numbers 1 to 20 are copied one by one with default 0; the names differ
            // between the definition (BrevNBrevNr) and the status (BrevNNr).
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev1Nr", "Brev1BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev2Nr", "Brev2BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev3Nr", "Brev3BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev4Nr", "Brev4BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev5Nr", "Brev5BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev6Nr", "Brev6BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev7Nr", "Brev7BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev8Nr", "Brev8BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev9Nr", "Brev9BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev10Nr", "Brev10BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev11Nr", "Brev11BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev12Nr", "Brev12BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev13Nr", "Brev13BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev14Nr", "Brev14BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev15Nr", "Brev15BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev16Nr", "Brev16BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev17Nr", "Brev17BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev18Nr", "Brev18BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev19Nr", "Brev19BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "Brev20Nr", "Brev20BrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "IndflytOpkrBrevNr", "IndflytOpkrBrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "IndflytOpkrOrdinaerBrevNr", "IndflytOpkrOrdinaerBrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "LejeKontraktAnnullerBrevNr", "LejekontraktAnnullerBrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "LejeKontraktRykkerBrevNr", "LejekontraktRykkerBrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "IndflytOpkrRykkerBrevNr", "IndflytOpkrRykkerBrevNr", "0", Brconsts.BrTypeInteger);
            ChangeOrAddValue(forretningsgangStatus, brData, "LejerL", "NoglerUdleveretBrevNr", "NoglerUdleveretBrevNr", "0", Brconsts.BrTypeInteger);
        }

        /// <summary>
        /// For each component whose class name is tguidefase, compared case-insensitively, Done
        /// goes back to its default and DoneUserInit and DoneDateTime are removed, so every phase
        /// of the copy starts without a completion mark.
        /// </summary>
        private void ResetGuideStatus(ForretningsgangStatus forretningsgangStatus)
        {
            foreach (BrReader.TuObjektMappe tuObjektMappe in forretningsgangStatus)
            {
                if (tuObjektMappe.ObjektType == BrReader.ObjektTyper.OtKomponent)
                {
                    if (tuObjektMappe.ForrStatDataList.ClassName.ToLower().Equals("tguidefase"))
                    {
                        BrReader.DataItem item = forretningsgangStatus.GetProperty(tuObjektMappe.Id, "Done");
                        if (item != null) item.SetToDefault();
                        BrReader.DataItem itemDoneUserInit = forretningsgangStatus.GetProperty(tuObjektMappe.Id, "DoneUserInit");
                        if (itemDoneUserInit != null) tuObjektMappe.ForrStatDataList.Remove(itemDoneUserInit);
                        BrReader.DataItem itemDoneDateTime = forretningsgangStatus.GetProperty(tuObjektMappe.Id, "DoneDateTime");
                        if (itemDoneDateTime != null) tuObjektMappe.ForrStatDataList.Remove(itemDoneDateTime);
                    }
                }
            }
        }

        /// <summary>
        /// Writes valuestr with its type code into the named folder; when ChangeValue returns
        /// false, a new DataItem with the same name, the type code as a byte and the value is added
        /// to that folder.
        /// </summary>
        private void ChangeForrstatValue(ForretningsgangStatus forretningsgangStatus, string mappeid, string field, string valuestr, Brconsts valuetype)
        {
            if (!forretningsgangStatus.ChangeValue(mappeid, field, valuestr, valuetype))
            {
                BrReader.DataItem item = new BrReader.DataItem
                {
                    PropName = field,
                    PropType = (byte)valuetype,
                    PropValue = valuestr
                };
                forretningsgangStatus.AddValue(mappeid, item);
            }
        }

        /// <summary>
        /// Same change-or-add pattern, but ChangeValue is called without the type, while an added
        /// item still records valuetype.
        /// </summary>
        private void ChangeForrstatValueDateTime(ForretningsgangStatus forretningsgangStatus, string mappeid, string field, string valuestr, Brconsts valuetype)
        {
            if (!forretningsgangStatus.ChangeValue(mappeid, field, valuestr))
            {
                BrReader.DataItem item = new BrReader.DataItem
                {
                    PropName = field,
                    PropType = (byte)valuetype,
                    PropValue = valuestr
                };
                forretningsgangStatus.AddValue(mappeid, item);
            }
        }

        /// <summary>
        /// Two tests per folder: in LejerL, names in _resetList go back to default; in any
        /// OtStrenge folder, every item not in _ignoreList gets the text "0". A LejerL folder is
        /// checked by both tests.
        /// </summary>
        private void ResetFields(ForretningsgangStatus forretningsgangStatus)
        {
            foreach (BrReader.TuObjektMappe tuObjektMappe in forretningsgangStatus)
            {
                if (tuObjektMappe.Id == "LejerL")
                {
                    foreach (BrReader.DataItem item in tuObjektMappe.ForrStatDataList)
                    {
                        if (_resetList.Contains(item.PropName))
                        {
                            item.SetToDefault();
                        }
                    }
                }
                if (tuObjektMappe.ObjektType == BrReader.ObjektTyper.OtStrenge)
                {
                    foreach (BrReader.DataItem item in tuObjektMappe.ForrStatDataList)
                    {
                        if (!_ignoreList.Contains(item.PropName))
                        {
                            item.PropValue = "0";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes fromName's value from the definition, falling back to fromDefault, and writes it
        /// to toName in the status with toType; only the added-item path adjusts the boolean type
        /// code, while the ChangeValue path passes toType as given.
        /// </summary>
        private static void ChangeOrAddValue(ForretningsgangStatus forretningsgangStatus, BrReader.BrData brData, string mappeid, string toName, string fromName, string fromDefault, Brconsts toType)
        {
            if (!forretningsgangStatus.ChangeValue(mappeid, toName, brData.GetValue(fromName, fromDefault), toType))
            {
                BrReader.DataItem item = new BrReader.DataItem
                {
                    PropName = toName,
                    PropType = (byte)toType,
                    PropValue = brData.GetValue(fromName, fromDefault)
                };
                // Booleans are stored through their type code, so a J value (read as "true") flips a
                // default-false type to true and N flips true to false.
                if (toType == Brconsts.BrTypeBooleanFalse)
                {
                    if (item.PropValue.ToString() == "true")
                        item.PropType = (byte)Brconsts.BrTypeBooleanTrue;
                }
                if (toType == Brconsts.BrTypeBooleanTrue)
                {
                    if (item.PropValue.ToString() == "N")
                        item.PropType = (byte)Brconsts.BrTypeBooleanFalse;
                }
                forretningsgangStatus.AddValue(mappeid, item);
            }
        }

        /// <summary>
        /// Reads terms, start month, method, Lobedage, FraflytIstandPeriode and the one-off due
        /// settings from the definition with defaults, resolves Lobedage and the due date, then
        /// writes them to the Lejer row whose id is the status RecordId.
        /// </summary>
        private void UpdateLejer(BrReader.BrData brData, ForretningsgangStatus forretningsgangStatus, DateTime? indflytDato)
        {
            string opkrAntalTerminer = brData.GetValue("IndflytAntalTerminer", "12");
            string opkrStdStartMd = brData.GetValue("OpkrStdStartMd", "1");
            // Convert.ToInt32 throws on non-numeric text; the code's KodeTabelGruppe, not its id,
            // goes into OpkrStdStartMd.
            Kode.Kode startMdKode = GetKodeFromId(Convert.ToInt32(opkrStdStartMd));
            string opkrMetode = brData.GetValue("IndflytOpkrMetode", "0");
            string lobedage = brData.GetValue("IndflytLobedage", "0");
            string fraFlyt = brData.GetValue("FraflytIstandPeriodePeriodeKode", "0");
            // Compared case-insensitively with "true" below; any other text, including the default
            // "false", turns off the shift to the tenant's Lobedage.
            string rykForfaldTilLejerLobedage =  brData.GetValue("RykForfaldTilLejerLobedage", "false");
            string lobedageForEngangsPoster =  brData.GetValue("LobedageForEngangsPoster", "0");
            string tidligsteForfaldEngangsPoster =  brData.GetValue("TidligsteForfaldEngangsPoster", "0");

            int? fraflytterLobeDage = GetFraflytterLobeDage(forretningsgangStatus.RecordId);
            int? ejendomLobeDage = GetEjendomLobeDage(forretningsgangStatus.RecordId);
            var iLobedage = GetLoebeDage(brData, fraflytterLobeDage, ejendomLobeDage, Convert.ToInt32(lobedage));

            // A null move-in date falls back to today; StartGuide passes BogforFraflytterDato,
            // which is not nullable.
            var engangsDato = BeregnEngangsForfald(indflytDato ?? DateTime.Today, rykForfaldTilLejerLobedage.Equals("true", StringComparison.InvariantCultureIgnoreCase), lobedageForEngangsPoster,
                tidligsteForfaldEngangsPoster, iLobedage);

            BririZaDatabase db = new BririZaDatabase(_server, _database, _username, _password, _integrated);
            using (SqlConnection con = db.DbConnection)
            {
                // Values are placed into the SQL text unquoted, so each must already be valid SQL:
                // numbers as text, and the date through SqlHelper.ConvertToSqlString.
                string sql = string.Format(LjerUpdateSql, forretningsgangStatus.RecordId, opkrAntalTerminer, startMdKode.KodeTabelGruppe,  opkrMetode, iLobedage, fraFlyt, SqlHelper.ConvertToSqlString(engangsDato));
                using (SqlCommand command = new SqlCommand(sql, con))
                {
                    con.Open();
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    finally
                    {
                        con.Close();
                    }
                }
            }

        }

        /// <summary>
        /// Lobedage of an earlier tenant on the same lease (same SelskabNr, EjendomNr and
        /// LejemaalNr with a lower LejerNr); ordering by LejerNr descending makes the first row,
        /// the only one read, the nearest predecessor. No row comes back when the current tenant's
        /// status equals the LEJERSTATUS code in group 7.
        /// </summary>
        private int? GetFraflytterLobeDage(int lejerId)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("select P.Lobedage from Lejer P (NOLOCK)");
            sb.AppendLine("  join Lejer L (NOLOCK) on (P.SelskabNr = L.SelskabNr and P.EjendomNr = L.EjendomNr and P.LejemaalNr = L.LejemaalNr ");
            sb.AppendLine(string.Format("  and P.LejerNr < L.LejerNr and L.LejerID = {0})", lejerId));
            sb.AppendLine(" where L.LejerStatus <> (select top 1 kodeid from kode k (NOLOCK) where kodetabel = 'LEJERSTATUS' and kodetabelgruppe = 7)");
            sb.AppendLine(" order by P.LejerNr Desc");
            // GetValueFromSql returns a plain int, so this is 0 rather than null when no row or a
            // NULL is found.
            return GetValueFromSql(sb.ToString());
        }

        /// <summary>
        /// Lobedage of the property that matches the tenant's SelskabNr and EjendomNr.
        /// </summary>
        private int? GetEjendomLobeDage(int lejerId)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("select  E.Lobedage from   Ejendom E (NOLOCK)");
            sb.AppendLine(string.Format("  join Lejer L (NOLOCK) on (E.SelskabNr = L.SelskabNr and E.EjendomNr = L.EjendomNr and L.LejerID = {0})", lejerId));
            return GetValueFromSql(sb.ToString());
        }

        /// <summary>
        /// Reads only the first column of the first row as an int; no row or a DBNull gives 0, and
        /// a column that is not an int throws from GetInt32.
        /// </summary>
        private int GetValueFromSql(string sql)
        {
            int result = 0;
            BririZaDatabase db = new BririZaDatabase(_server, _database, _username, _password, _integrated);
            using (SqlConnection con = db.DbConnection)
            {
                using (SqlCommand command = new SqlCommand(sql, con))
                {
                    con.Open();
                    try
                    {
                        var reader = command.ExecuteReader();
                        if (reader.Read())
                        {
                            if (!reader.IsDBNull(0))
                                result = reader.GetInt32(0);
                        }
                    }
                    finally
                    {
                        con.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Looks up a Kode by its KodeId through a Koder built on the same connection string.
        /// </summary>
        private Kode.Kode GetKodeFromId(int id)
        {
            BririZaDatabase db = new BririZaDatabase(_server, _database, _username, _password, _integrated);
            Koder koder = new Koder(db.Connectionstring);
            return koder.GetKoderByKodeId(id);
        }

        /// <summary>
        /// Chooses Lobedage by the definition's IndflytAntalTerminer: pvIngen returns 0 at once;
        /// pvFraflytter and pvEjendom take that source; pvEjendomPrio prefers a non-zero
        /// predecessor value, else the property value; any other text keeps 0. A 0 then falls back
        /// to indflytLobedage, and if a Kode with that id exists its KodeId is returned, otherwise
        /// the number itself. Example: pvEjendomPrio, predecessor 0, property 14 gives 14.
        /// </summary>
        private int GetLoebeDage(BrReader.BrData brData, int? fraflytterLobeDage, int? ejendomLobeDage, int indflytLobedage)
        {
            int lobedage = 0;
            var antalTerminer = brData.GetValue("IndflytAntalTerminer", "12");
            if (antalTerminer != "pvIngen")
            {
                if (antalTerminer == "pvFraflytter")
                {
                    if (fraflytterLobeDage != null)
                    {
                        lobedage = Convert.ToInt32(fraflytterLobeDage);
                    }
                }
                else if (antalTerminer == "pvEjendom")
                {
                    if (ejendomLobeDage != null)
                    {
                        lobedage = Convert.ToInt32(ejendomLobeDage);
                    }
                }
                else if (antalTerminer == "pvEjendomPrio")
                {
                    if (fraflytterLobeDage != null && fraflytterLobeDage != 0)
                    {
                        lobedage = Convert.ToInt32(fraflytterLobeDage);
                    }
                    else if (ejendomLobeDage != null)
                    {
                        lobedage = Convert.ToInt32(ejendomLobeDage);
                    }
                }
                if (lobedage == 0) lobedage = indflytLobedage;
                Kode.Kode kode = GetKodeFromId(lobedage);
                if (kode != null) return kode.KodeId;
            }
            return lobedage;
        }

        /// <summary>
        /// Priority order: with the shift flag set and a positive Lobedage, the date moves by that
        /// code's TagTekst; otherwise a positive LobedageForEngangsPoster code moves it; otherwise
        /// a positive TidligsteForfaldEngangsPoster code gives the later of dato and the moved
        /// date; otherwise dato is returned unchanged.
        /// </summary>
        private DateTime BeregnEngangsForfald(DateTime dato, bool rykForfaldTilLejerLobedage, string lobedageForEngangsPoster, string tidligsteForfaldEngangsPoster, int indflytLobedage)
        {
            if (rykForfaldTilLejerLobedage)
            {
                if (indflytLobedage > 0)
                {
                    string tagtekst = GetKodeFromId(indflytLobedage).TagTekst;
                    DateFunctions df = new DateFunctions();
                    return df.RelativeDate(dato, tagtekst);
                }
            }
            // Also reached when the flag is set but Lobedage is 0; Convert.ToInt32 throws on
            // non-numeric text, and a value of 0 skips this step.
            if (!string.IsNullOrEmpty(lobedageForEngangsPoster))
            {
                int lpos = Convert.ToInt32(lobedageForEngangsPoster);
                if (lpos > 0)
                {
                    string tagtekst = GetKodeFromId(lpos).TagTekst;
                    DateFunctions df = new DateFunctions();
                    return df.RelativeDate(dato, tagtekst);
                }
            }
            if (!string.IsNullOrEmpty(tidligsteForfaldEngangsPoster))
            {
                int tpos = Convert.ToInt32(tidligsteForfaldEngangsPoster);
                if (tpos > 0)
                {
                    string tagtekst = GetKodeFromId(tpos).TagTekst;
                    DateFunctions df = new DateFunctions();
                    DateTime dtf = df.RelativeDate(dato, tagtekst);
                    return dato > dtf ? dato : dtf;
                }
            }
            return dato;
        }

        #endregion private Methods
    }

    /// <summary>
    /// Input to StartGuide; when LejemaalId is set, SelskabNr, EjendomNr and LejemaalNr are not
    /// used to find the lease.
    /// </summary>
    public class Indflytningsdata
    {
        public int SelskabNr { get; set; }
        public int EjendomNr { get; set; }
        public int LejemaalNr { get; set; }
        public int? LejemaalId { get; set; }
        public string IndflytJur1Navn1 { get; set; }
        public string IndflytJur1Navn2 { get; set; }
        public string IndflytJur1Adresse1 { get; set; }
        public string IndflytJur1Adresse2 { get; set; }
        public string IndflytJur1PostNr { get; set; }
        public string IndflytJur1CprNr { get; set; }
        public string IndflytJur1TelefonPrivat { get; set; }
        public string IndflytJur1EMail { get; set; }
        public string IndflytJur1TelefonMobil { get; set; }
        public string BrugerInit { get; set; }
        /// <summary>
        /// Passed to the guide copy, written into BogforFraflytterDato, and used as the base date
        /// for the one-off due date.
        /// </summary>
        public DateTime BogforFraflytterDato { get; set; }
    }
}
