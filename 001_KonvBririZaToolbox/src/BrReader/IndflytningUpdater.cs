/*
 * Turns one record loaded through BrReader into a single text of "name=value|" entries. The
 * constructor only stores the connection details. CreateUpdateData opens a BrReader with them,
 * keeps the first loaded record in _brData, then calls GetValue once per entry, so the entries
 * appear in exactly the order of the Append calls. GetValue reads _brData, so it works only after
 * CreateUpdateData has set that field.
 */
using System.Text;

namespace KonvBririZaToolbox.BrReader
{
    public class IndflytningUpdater
    {
        private readonly string _server;
        private readonly string _database;
        private readonly string _user;
        private readonly string _psw;
        private readonly bool _integrated;
        private readonly string _connectionString;
        private BrData _brData;
        private readonly KonvToolbox.IoC _ioccontainer;
        /// <summary>
        /// The integrated flag chooses between two connection-string forms: one with Integrated
        /// Security and no user or password, and one that embeds user and password.
        /// </summary>
        public IndflytningUpdater(string server, string database, string user, string psw, bool integrated = false)
        {
            _server = server;
            _database = database;
            _user = user;
            _psw = psw;
            _integrated = integrated;
            _connectionString = integrated ? "Persist Security Info=False;Integrated Security=True;Initial Catalog=" + database + ";Data Source=" + server : "Persist Security Info=False;User ID=" + user + ";Password=" + psw + ";Initial Catalog=" + database + ";Data Source=" + server;
        }

        /// <summary>
        /// Looks up brFieldname, or field itself when brFieldname is null or empty, and labels the
        /// result with field. For example, GetValue("Brev1Nr", "0", "Brev1BrevNr") reads
        /// Brev1BrevNr from _brData, passing "0" as the default, and yields
        /// "Brev1Nr=&lt;value&gt;|". With addSep false the trailing "|" is left out.
        /// </summary>
        private string GetValue(string field, string defaultvalue, string brFieldname = "", bool addSep = true)
        {
            string brname = brFieldname;
            if (string.IsNullOrEmpty(brname)) brname = field;
            if (addSep)
                return field + "=" + _brData.GetValue(brname, defaultvalue) + "|";
            else
                return field + "=" + _brData.GetValue(brname, defaultvalue);
        }

        /// <summary>
        /// Every call below keeps addSep at true, so the returned text ends with "|" after the last
        /// entry.
        /// </summary>
        public string CreateUpdateData(int forrstatid)
        {
            BrReader brReader = new BrReader(_server, _database, _user, _psw, _integrated);
            // Only the first loaded record is used; an empty result throws on brDatas[0].
            var brDatas = brReader.LoadforrDefByForrStatId(forrstatid);
            // Must come before the first GetValue call, since GetValue reads _brData; a later call
            // replaces the record from the previous call.
            _brData = brDatas[0];
            StringBuilder data = new StringBuilder("");
            // Brev
            data.Append(GetValue("Brev1Nr", "0", "Brev1BrevNr"));
            data.Append(GetValue("Brev2Nr", "0", "Brev2BrevNr"));
            data.Append(GetValue("Brev3Nr", "0", "Brev3BrevNr"));
            data.Append(GetValue("Brev4Nr", "0", "Brev4BrevNr"));
            data.Append(GetValue("Brev5Nr", "0", "Brev5BrevNr"));
            data.Append(GetValue("Brev6Nr", "0", "Brev6BrevNr"));
            data.Append(GetValue("Brev7Nr", "0", "Brev7BrevNr"));
            data.Append(GetValue("Brev8Nr", "0", "Brev8BrevNr"));
            data.Append(GetValue("Brev9Nr", "0", "Brev9BrevNr"));
            data.Append(GetValue("Brev10Nr", "0", "Brev10BrevNr"));
            data.Append(GetValue("Brev11Nr", "0", "Brev11BrevNr"));
            data.Append(GetValue("Brev12Nr", "0", "Brev12BrevNr"));
            data.Append(GetValue("Brev13Nr", "0", "Brev13BrevNr"));
            data.Append(GetValue("Brev14Nr", "0", "Brev14BrevNr"));
            data.Append(GetValue("Brev15Nr", "0", "Brev15BrevNr"));
            data.Append(GetValue("Brev16Nr", "0", "Brev16BrevNr"));
            data.Append(GetValue("Brev17Nr", "0", "Brev17BrevNr"));
            data.Append(GetValue("Brev18Nr", "0", "Brev18BrevNr"));
            data.Append(GetValue("Brev19Nr", "0", "Brev19BrevNr"));
            data.Append(GetValue("Brev20Nr", "0", "Brev20BrevNr"));
            // Konto
            data.Append(GetValue("BogforFraflytter", "0", "BogforFraflytter"));
            data.Append(GetValue("FraflytSynsFristPeriodeKode", "0"));
            data.Append(GetValue("OpkrForsteTermin", "0"));
            data.Append(GetValue("OpkrForsteTerminSeparat", "0"));
            // Kontrakt
            data.Append(GetValue("LejeKontraktBrevNr", "0"));
            data.Append(GetValue("LejeKontraktRykkerBrevNr", "0"));
            data.Append(GetValue("LejeKontraktAnnullerBrevNr", "0"));
            data.Append(GetValue("IndflytOpkrBrevNr", "0"));
            data.Append(GetValue("IndflytOpkrOrdinaerBrevNr", "0"));
            data.Append(GetValue("IndflytOpkrRykkerBrevNr", "0"));
            data.Append(GetValue("NoglerUdleveretBrevNr", "0"));
            // IndflytningLejeaftale
            data.Append(GetValue("AdresseFunktionAfsnit2", "0"));
            data.Append(GetValue("AdresseFunktionAfsnit3", "0"));
            data.Append(GetValue("DigitalSignaturBenyttes", "0"));
            data.Append(GetValue("AdresseFunktionAfsnit3", "0"));
            data.Append(GetValue("AdresseFunktionAfsnit3", "0"));
            data.Append(GetValue("AdresseFunktionAfsnit3", "0"));
            data.Append(GetValue("AdresseFunktionAfsnit3", "0"));
            return data.ToString();
        }
    }
}
