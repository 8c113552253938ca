/*
 * Shows opkrævning figures in a DevExpress pivot grid, either per ejendom or per lejemål/lejer,
 * depending on the level passed to the constructor. The constructor fills the ribbon editors for
 * month, period, selskab, ejendom and administrator. It defaults the year and month to next month,
 * restores saved user choices and loads BOLIGTYPE codes. GetDisplayData runs a SQL query
 * asynchronously into a DataTable and uses UpdateKodetabel to swap code ids for code texts in the
 * opkrgruppe and boligtype columns. RenameCaptions gives pivot fields Danish captions, working out
 * month names from the selected year and month, and AddColumn turns data columns into formatted
 * display-field descriptions.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraWaitForm;

using KonvToolbox;
using KonvBririZaToolbox;
using KonvBririZaToolbox.Db;
using KonvBririZaToolbox.Kode;

using KonvUiToolbox;
using ModuleHandling;
using Opkraevningstjek.Classes;
using static Opkraevningstjek.Classes.EnumTypes;
using Opkraevningstjek.DisplayClasses;
using System.Collections.Generic;
using DevExpress.XtraPivotGrid;

namespace Opkraevningstjek
{
    /// <summary>
    /// Display all Opkrævning details for this ejendom
    /// </summary>
    public partial class PrivatPivotForm : RibbonForm
    {

        /// <summary>
        /// Display-field descriptions collected by AddColumn, one per data column passed in;
        /// AddColumn only appends, so calling it twice for the same column gives two entries.
        /// </summary>
        readonly List<PivotGridDisplayField> _displayFields = new List<PivotGridDisplayField>();
        /// <summary>
        /// Base year and month for RenameCaptions, which builds a DateTime from them with day 1, so
        /// the month must be 1 to 12 before captions are renamed or the constructor throws.
        /// </summary>
        private int _valgtaar;
        private int _valgtmaaned;
        /// <summary>
        /// Created once in the constructor from Program.DbId; its connection string feeds both
        /// Koder instances and its connection serves the administrator-user query in GetInitialer.
        /// </summary>
        private readonly BririZaDatabase _unikdb;
        private KonvBririZaToolbox.Bolig4Integration.BririZaKald _bririZaKald;
        private DataTable _displayData;
        private List<SelskabData> _selskaber;
        private List<EjendomData> _ejendomme;
        private DataMode _dataMode = DataMode.All;
        readonly PrintingSystem _ps = new PrintingSystem();
        private PrintableComponentLink _pcl;
        /// <summary>
        /// Set once in the constructor; it decides which ribbon items show, the title label, and
        /// whether GetInitialer preselects the current user as administrator.
        /// </summary>
        private readonly AfstemningsLevel _selectedLevel;
        /// <summary>
        /// Readonly, so only the constructor can change it; non-Ejendom levels replace it with
        /// "lejemål/Lejer".
        /// </summary>
        readonly string _titleLabel = "Ejendom";
        private Koder koder;
        private List<Kode> kodelist;
        /// <summary>
        /// Static and so shared by every instance, and reassigned by each constructor; the static
        /// GetDisplayData reads it, so at least one form must be constructed before GetDisplayData
        /// is called, or it is still null there.
        /// </summary>
        private static Koder staticKode;
        private Kode kode;
        private LayoutDlg _layoutDlg;
        /// <summary>
        /// Column names kept as a list of defaults; the first is the opkrgruppe column that
        /// UpdateKodetabel rewrites with code texts.
        /// </summary>
        private List<string> _defaultVisible = new List<string>
        { "opkrgruppe", "SelskabNr", "EjendomNr", "LejemaalNr", "LejerNr", "OpkrTypeNr" };
        private List<string> _dontshow = new List<string>
        {
            "LastBoligPosid"
        };

        /// <summary>
        /// Designer-created controls, assigned in InitializeComponent; the constructor and handlers
        /// reach the ribbon editors and the pivot grid through these fields.
        /// </summary>
        private IContainer components = null;
        private RibbonControl ribbon;
        private RibbonPage ribbonPage1;
        private RibbonPageGroup ribbonPageGroup1;
        private RibbonStatusBar ribbonStatusBar;
        private BarButtonItem barButtonItem1;
        private BarEditItem aaredt;
        private RepositoryItemTextEdit repositoryItemTextEdit1;
        private RepositoryItemComboBox repositoryItemComboBox1;
        private BarButtonItem barButtonItem2;
        private RibbonPageGroup ribbonPageGroup2;
        private RepositoryItemDateEdit repositoryItemDateEdit1;
        private RepositoryItemDateEdit repositoryItemDateEdit2;
        private RepositoryItemTextEdit repositoryItemTextEdit2;
        private BarEditItem maanededt;
        private RepositoryItemImageComboBox repositoryItemImageComboBox1;
        private BarEditItem selskabCb;
        private RepositoryItemImageComboBox selskabercb;
        private BarEditItem ejendomNrcb;
        private RepositoryItemImageComboBox ejendomcb;
        private RepositoryItemLookUpEdit repositoryItemLookUpEdit1;
        private SaveFileDialog saveFileDialog;
        private OpenFileDialog openFileDialog;
        private BarButtonItem barButtonItem7;
        private BarButtonItem barButtonItem8;
        private RibbonPageGroup ribbonPageGroup3;
        private BarStaticItem statuslbl;
        private Timer infotimer;
        private BarButtonItem godkendbtn;
        private BarButtonItem fjerngodkendbtn;
        private RibbonPageGroup funktionergrp;
        private Timer layoutloadtimer;
        private BarButtonItem barButtonItem11;
        private RepositoryItemCheckEdit repositoryItemCheckEdit1;
        private RepositoryItemCheckEdit repositoryItemCheckEdit2;
        private BarButtonItem barButtonItem12;
        private RibbonPageGroup kommentarrpg;
        private BarButtonItem barButtonItem13;
        private BarEditItem totalchk;
        private RepositoryItemCheckEdit repositoryItemCheckEdit3;
        private BarButtonItem barButtonItem14;
        private BarStaticItem executinglbl;
        private BarEditItem layoutcbe;
        private RepositoryItemImageComboBox layoutcb;
        private BarButtonItem barButtonItem15;
        private BarEditItem autopaatrykchk;
        private RepositoryItemCheckEdit repositoryItemCheckEdit4;
        private PanelControl progresspanel;
        private TableLayoutPanel tableLayoutPanel1;
        private ProgressPanel progressPanel1;
        private BarButtonItem barButtonItem3;
        private BarButtonItem barButtonItem16;
        private BarButtonItem barButtonItem17;
        private BarButtonItem barButtonItem18;
        private SaveFileDialog saveDataDialog;
        private OpenFileDialog openDataDialog;
        private BarButtonItem barButtonItem19;
        private RibbonPageGroup datagb;
        private BarButtonItem barButtonItem20;
        private BarLinkContainerItem barLinkContainerItem1;
        private RepositoryItemImageComboBox lmltypecb;
        private BarEditItem bagudedt;
        private RepositoryItemImageComboBox repositoryItemImageComboBox3;
        private BarEditItem boligtype;
        private RepositoryItemButtonEdit administratorcb;
        private BarButtonItem barButtonItem4;
        private BarButtonItem barButtonItem5;
        private BarButtonItem barButtonItem6;
        private BarButtonItem barButtonItem9;
        private BarButtonItem barButtonItem10;
        private RepositoryItemButtonEdit repositoryItemButtonEdit2;
        private RepositoryItemCheckEdit medforfaldchk;
        private BarEditItem administratoredt;
        private RepositoryItemImageComboBox repositoryItemImageComboBox2;
        private BarCheckItem hentmedforfaldchk;
        private PivotGridControl pivotgrid;
        private BarButtonItem barButtonItem21;
        private BarButtonItem barButtonItem22;
        private BarButtonItem barButtonItem23;
        private RibbonPageGroup godkendrg;
        private BarButtonItem barButtonItem24;
        private BarButtonItem barButtonItem25;
        private BarButtonItem barButtonItem26;
        private BarButtonItem barButtonItem27;
        private RepositoryItemCheckEdit repositoryItemCheckEdit5;
        private DevExpress.XtraRichEdit.Design.RepositoryItemRichEditStyleEdit repositoryItemRichEditStyleEdit1;
        private RepositoryItemCheckEdit repositoryItemCheckEdit6;
        private BarEditItem barEditItem1;

        /// <summary>
        /// Display all Opkrævning details for this ejendom
        /// </summary>
        /// <param name="ejendomlevel">on what level should we do the afstemning</param>
        public PrivatPivotForm(AfstemningsLevel ejendomlevel)
        {

           

            // Must come first, because every following line touches controls that
            // InitializeComponent creates.
            this.InitializeComponent();
            _selectedLevel = ejendomlevel;
            datagb.Visible = false;
            // At Ejendom level the ejendom picker is hidden; at the lejemål/lejer level the
            // hent-med-forfald check is shown in the default ribbon style and the title changes.
            if (_selectedLevel == AfstemningsLevel.Ejendom)
            {
                ejendomNrcb.Visibility = BarItemVisibility.Never;
            }
            else
            {
                hentmedforfaldchk.RibbonStyle = RibbonItemStyles.Default;       
                _titleLabel = "lejemål/Lejer";
            }
            // Created before GetInitialer and the Koder instances below, which both depend on its
            // connection.
            _unikdb = new BririZaDatabase(Program.DbId);

            repositoryItemImageComboBox1.Items.Clear();
            // Builds one item per month, with the current culture's month name in title case as
            // text and 1 to 12 as value; for i = 1 the text comes from MonthNames[0]. Image index
            // -1 means the item shows no image.
            var maaneder = Enumerable.Range(1, 12).Select(i => new ImageComboBoxItem
                (
                    CultureInfo.CurrentCulture.TextInfo.ToTitleCase(CultureInfo.CurrentCulture.DateTimeFormat.MonthNames[i - 1]),
                    i,
                    -1
                )
            ).ToList();
            repositoryItemImageComboBox1.Items.AddRange(maaneder);
            
            // Period choices whose values are month counts, from 12 down to 1.
            repositoryItemImageComboBox3.Items.Clear();
            
            repositoryItemImageComboBox3.Items.Add(new ImageComboBoxItem("1 år", 12, -1));
            repositoryItemImageComboBox3.Items.Add(new ImageComboBoxItem("½ år", 6, -1));
            repositoryItemImageComboBox3.Items.Add(new ImageComboBoxItem("4 måneder", 4, -1));
            repositoryItemImageComboBox3.Items.Add(new ImageComboBoxItem("3 måneder", 3, -1));
            repositoryItemImageComboBox3.Items.Add(new ImageComboBoxItem("2 måneder", 2, -1));
            repositoryItemImageComboBox3.Items.Add(new ImageComboBoxItem("1 måned", 1, -1));

            // Default of 3 matches the value of the "3 måneder" item above, so the editor shows
            // that text.
            bagudedt.EditValue = 3;

            // These loads fill the selskab, ejendom and administrator editors; GetInitialer needs
            // _unikdb, created above.
            GetSelskaber();
            GetEjendomme();
            GetInitialer();
            // Year and month both come from the same shifted date; in December AddMonths(1) lands
            // in January of the next year, so taking the year from Today instead would pair
            // January with the old year.
            aaredt.EditValue = DateTime.Today.AddMonths(1).Year;
            maanededt.EditValue = DateTime.Today.AddMonths(1).Month;
            LoadLayouts();
            SetProgressPosition();

            // Runs after the editors have their defaults, so a saved layout or hent-med-forfald
            // value replaces them.
            LoadUserSettings();
            // Two separate Koder instances on the same connection string: koder serves this
            // instance, staticKode serves the static GetDisplayData.
            koder = new Koder(_unikdb.Connectionstring);
            staticKode =  new Koder(_unikdb.Connectionstring);
            // BOLIGTYPE codes sorted by text; kode becomes the first one flagged as default, or
            // null if none is flagged.
            kodelist = koder.GetKoderByKodeTabel("BOLIGTYPE").OrderBy(k => k.KodeTekst).ToList();
            kode = kodelist.FirstOrDefault(k => k.KodeDefault);
        }

        /// <summary>
        /// Only keys that exist are read, so on first use both editors keep the defaults set in the
        /// constructor; every key goes through GetLevelPrefix with the level-specific name.
        /// </summary>
        private void LoadUserSettings()
        {
            if (Program.Settings.HasSetting(GetLevelPrefix("Layout")))
                layoutcbe.EditValue = Program.Settings.GetSetting(GetLevelPrefix("Layout"));
            if (Program.Settings.HasSetting(GetLevelPrefix("hentmedforfald")))
                hentmedforfaldchk.Checked = Program.Settings.GetSetting<bool>(GetLevelPrefix("hentmedforfald"));
        }

        /// <summary>
        /// Stores only the hent-med-forfald choice; Save is needed to persist the setting added
        /// just before it.
        /// </summary>
        private void SaveUserSelection()
        {

            Program.Settings.AddSetting(GetLevelPrefix("hentmedforfald"), hentmedforfaldchk.Checked.ToString());
            Program.Settings.Save();
        }

        /// <summary>
        /// Row reader handed to BririZaDatabase.GetData: column 0 becomes the key (user name) and
        /// column 1 the value (initials), so the query must return them in that order.
        /// </summary>
        KeyValuePair<string, string> LaesBrugere(SqlDataReader dataReader)
        {
            
            var brugernavn = dataReader.GetFieldValue<string>(0);
            var initialer = dataReader.GetFieldValue<string>(1);
                
            return new KeyValuePair<string, string>(brugernavn, initialer);
        }

        /// <summary>
        /// Does nothing when AdminAdrFunk is 0, leaving the administrator editor without items.
        /// </summary>
        private void GetInitialer()
        {
            if (Program.ProgramIndstillinger.Data.AdminAdrFunk != 0)
            {

                var koder = new Koder(_unikdb.Connectionstring);
                // The code for the configured admin function supplies the editor caption; if no
                // code is found, the designer caption stays.
                var kode = koder.GetKoderByKodeId(Program.ProgramIndstillinger.Data.AdminAdrFunk);
                if (kode != null)
                    administratoredt.Caption = kode.KodeTekst.SafeSubstring(0, 30);


                // Loads the users tied to that admin function as name/initials pairs through
                // LaesBrugere.
                var brugere = BririZaDatabase.GetData(_unikdb.DbConnection,
                    DbClass.GetBrugerSql(Program.ProgramIndstillinger.Data.AdminAdrFunk), LaesBrugere, true);
                
                // An "Alle" entry with a null value is added first, so choosing it sets the editor
                // value to null rather than to a user name.
                var item = new ImageComboBoxItem("Alle")
                {
                    Value = null
                };
                var foundAdm = string.Empty;

                repositoryItemImageComboBox2.Items.Add(item);

                // Each user appears with initials as text and user name as value; the comparison
                // with Program.Brugernavn ignores case, and if several match, the last one wins.
                foreach (var bruger in brugere)
                {
                    
                    item = new ImageComboBoxItem(bruger.Value)
                    {
                        Value = bruger.Key
                    };
                    if (Program.Brugernavn.ToLower().Equals(bruger.Key.ToLower()))
                        foundAdm = bruger.Key;
                    repositoryItemImageComboBox2.Items.Add(item);
                }
                
                // Only the Ejendom level preselects the logged-in user; at other levels, or when
                // no user matches, the editor stays unset.
                if (_selectedLevel == AfstemningsLevel.Ejendom)
                {
                    if (!string.IsNullOrEmpty(foundAdm))
                        administratoredt.EditValue = foundAdm;
                }

                
            }
        }

        /// <summary>
        /// Menu choose to unit specific selskab and ejendom
        /// </summary>
        /// <param name="selskabnr">Selskab to openup</param>
        /// <param name="ejendomnr">Ejendom to display</param>
        /// <param name="aar"></param>
        /// <param name="maaned"></param>
        /// <param name="lejemaalstype"></param>
        /// <param name="bagud"></param>
        /// <param name="medforfald"></param>
        public void ShowInfo(int selskabnr, int ejendomnr, int aar, int maaned, object lejemaalstype, int bagud, bool medforfald)
        {
            // Sets every filter editor from the arguments and then calls the load button's handler
            // directly with null event args, so that handler must not rely on its event argument.
            // VisEjendomme runs after the selskab is set and before the ejendom number is set.
            selskabCb.EditValue = selskabnr;
            VisEjendomme();
            ejendomNrcb.EditValue = ejendomnr;
            aaredt.EditValue = aar;
            maanededt.EditValue = maaned;
            boligtype.EditValue = lejemaalstype;
            bagudedt.EditValue = bagud;
            hentmedforfaldchk.Checked = medforfald;
            barButtonItem1_ItemClick(this, null);

        }
        
        /// <summary>
        /// Code lists are read before the connection opens. CommandTimeout 0 lets the query run
        /// with no time limit. DataTable.Load and the code replacement run inside Task.Run, and the
        /// reader stays open because the task is awaited inside its using block.
        /// </summary>
        public static async Task<DataTable> GetDisplayData(string connectionstring, string sql)
        {


            var opkrgrupper = staticKode.GetKoderByKodeTabel("OPKRGRUPPE").ToList();
            var boligtyper = staticKode.GetKoderByKodeTabel("BOLIGTYPE").ToList();

           
            using (var connection = new SqlConnection(connectionstring))
            {
                await connection.OpenAsync();

                using (var command = new SqlCommand(sql, connection))
                {
                    command.CommandTimeout = 0;

                    using (var dataReader = await command.ExecuteReaderAsync())
                    {
                        var svar = await Task.Run(() =>
                        {
                            var dt = new DataTable("Tabel");
                            dt.Load(dataReader);
                            UpdateKodetabel(opkrgrupper, dt, "opkrgruppe");
                            UpdateKodetabel(boligtyper, dt, "boligtype");
                            return dt;
                        });
                        return svar;
                    }
                }

            }
        }

        /// <summary>
        /// Replaces numeric code ids in column name with their code texts; the column must exist,
        /// and ToDictionary throws if two codes share a KodeId. ReadOnly and MaxLength are changed
        /// first so that longer text can be written over the loaded values.
        /// </summary>
        private static void UpdateKodetabel(List<Kode> koder, DataTable table, string name)
        {
            var kodetekster = koder.ToDictionary(k => k.KodeId, k => k.KodeTekst);

            table.Columns[name].ReadOnly = false;
            table.Columns[name].MaxLength = 200;
            foreach (DataRow row in table.Rows)
            {
                // Null cells and values that do not parse as an integer are skipped; text already
                // replaced does not parse, so a second run leaves the row unchanged. A cell "7"
                // whose id 7 is in the list becomes that code's KodeTekst, and an unknown id stays
                // as it is.
                if (row[name] == DBNull.Value) continue;

                if (int.TryParse(row[name]?.ToString() ?? string.Empty, out var kode))
                {
                    if(kodetekster.TryGetValue(kode, out var kodetekst))
                    {
                        if (row[name].Equals(kodetekst)) continue;

                        row[name] = kodetekst;
                    }
                }
            }
            // Clears the row states, so the replacements count as original data rather than
            // pending edits.
            table.AcceptChanges();
        }

        
        /// <summary>
        /// Fields whose names carry a prefix plus a number get a caption naming a month: the
        /// number, negated, is a month offset from the selected year and month. With month 3
        /// selected, "sum2" gives offset -2, month 1 of the same year, shown in Danish as full
        /// month name plus two-digit year with the first letter upper-cased.
        /// </summary>
        private void RenameCaptions()
        {

            foreach (PivotGridField field in pivotgrid.Fields)
            {

                
                // A bare "sum" with no digits makes Convert.ToInt32 of an empty string throw;
                // "sum0" names the selected month itself. "colsum" fields do not start with "sum",
                // so they reach only the next branch.
                if (field.FieldName.StartsWith("sum"))
                {
                    var maaned = -Convert.ToInt32(field.FieldName.Replace("sum", ""));

                    // tilføj  .Month til at fortælle hvilken kolonne vi er ude i
                    var dt = new DateTime(_valgtaar, _valgtmaaned, 1);
                    dt = dt.AddMonths(maaned);
                    var feltmd = dt.ToString("MMMMyy", new CultureInfo("da-DK"));

                    field.Caption = (feltmd + " boligberegnet").FirstCharToUpper();
                }
                if (field.FieldName.StartsWith("colsum"))
                {
                    var maaned = -Convert.ToInt32(field.FieldName.Replace("colsum", ""));

                    // tilføj  .Month til at fortælle hvilken kolonne vi er ude i
                    var dt = new DateTime(_valgtaar, _valgtmaaned, 1);
                    dt = dt.AddMonths(maaned);
                    var feltmd = dt.ToString("MMMMyy", new CultureInfo("da-DK"));

                    field.Caption = (feltmd + " Total").FirstCharToUpper();
                }
                // "coldiffpct" also starts with "coldiff", so it first gets "Difference" and is
                // then overwritten by the next check; the order of these two checks matters.
                if (field.FieldName.StartsWith("coldiff"))
                {
                    field.Caption = "Difference".FirstCharToUpper();
                }
                if (field.FieldName.StartsWith("coldiffpct"))
                {
                    field.Caption = "Difference %".FirstCharToUpper();
                }
                if (field.FieldName.StartsWith("changes"))
                {
                    var maaned = -Convert.ToInt32(field.FieldName.Replace("changes", ""));

                    // tilføj  .Month til at fortælle hvilken kolonne vi er ude i
                    var dt = new DateTime(_valgtaar, _valgtmaaned, 1);
                    dt = dt.AddMonths(maaned);
                    var feltmd = dt.ToString("MMMMyy", new CultureInfo("da-DK"));

                    field.Caption = (feltmd + " ændringer efter godkendelse ").FirstCharToUpper();
                }
                if (field.FieldName.StartsWith("fiktiv"))
                {
                    var maaned = -Convert.ToInt32(field.FieldName.Replace("fiktiv", ""));

                    // tilføj  .Month til at fortælle hvilken kolonne vi er ude i
                    var dt = new DateTime(_valgtaar, _valgtmaaned, 1);
                    dt = dt.AddMonths(maaned);
                    var feltmd = dt.ToString("MMMMyy", new CultureInfo("da-DK"));

                    field.Caption = (feltmd + " varslet").FirstCharToUpper();
                }
                // "engangfiktiv" does not start with "fiktiv", so it matches only this branch.
                if (field.FieldName.StartsWith("engangfiktiv"))
                {
                    var maaned = -Convert.ToInt32(field.FieldName.Replace("engangfiktiv", ""));

                    // tilføj  .Month til at fortælle hvilken kolonne vi er ude i
                    var dt = new DateTime(_valgtaar, _valgtmaaned, 1);
                    dt = dt.AddMonths(maaned);
                    var feltmd = dt.ToString("MMMMyy", new CultureInfo("da-DK"));

                    field.Caption = (feltmd + " engangsvarsling").FirstCharToUpper();
                }
                // Fixed column names get plain Danish captions; names not listed keep whatever
                // caption they already had, including one set by the prefix checks above.
                switch (field.FieldName)
                {
                    
                    case "SelskabNr":
                        field.Caption = "Selskab";
                        break;
                    case "EjendomNr":
                        field.Caption = "Ejendom";
                        break;
                    case "LejemaalNr":
                        field.Caption = "Lejemål";
                        break;
                    case "LejerNr":
                        field.Caption = "Lejer";
                        break;
                    case "BoligType":
                        field.Caption = "Boligtype";
                        break;
                    case "DageKonv":
                        field.Caption = "Dagekonv";
                        break;
                    case "IndflytDato":
                        field.Caption = "Indflytningsdato";
                        break;
                    case "FraflytFrgorDato":
                        field.Caption = "Fraflytnings frigørelsesdato";
                        break;
                    case "opkrgruppe":
                        field.Caption = "Opkrævningsgruppe";
                        break;
                    case "OpkrTypeNr":
                        field.Caption = "Opkrævningstype nummer";
                        break;
                    case "OpkrStdAntalTerminer":
                        field.Caption = "Terminer";
                        break;
                    case "OpkrTypeNavn":
                        field.Caption = "Opkrævningstype";
                        break;
                    case "LejerKommentarAf":
                        field.Caption = "Lejer kommentar";
                        break;
                    case "LejerKommentarDato":
                        field.Caption = "Lejer kommentar dato";
                        break;
                    case "LejerKommentarTekst":
                        field.Caption = "Lejer kommentar tekst";
                        break;
                    case "LejemaalKommentarAf":
                        field.Caption = "Lejemål kommentar";
                        break;
                    case "LejemaalKommentarDato":
                        field.Caption = "Lejemål kommentar dato";
                        break;
                    case "LejemaalKommentarTekst":
                        field.Caption = "Lejemål kommentar tekst";
                        break;
                    case "OpkrtypenrKommentar":
                        field.Caption = "Opkrævningstypens kommentar tekst";
                        break;
                    case "OpkrtypenrKommentarAf":
                        field.Caption = "Opkrævningstypens kommentar";
                        break;
                    case "OpkrtypenrKommentarDato":
                        field.Caption = "Opkrævningstypens kommentar dato";
                        break;
                    case "OpkrtypeLejemaalKommentar":
                        field.Caption = "Opkrævningstypens lejemål kommentar tekst";
                        break;
                    case "OpkrtypeLejemaalKommentarAf":
                        field.Caption = "Opkrævningstypens lejemål kommentar af";
                        break;
                    case "OpkrtypeLejemaalKommentarDato":
                        field.Caption = "Opkrævningstypens lejemål kommentar dato";
                        break;
                    case "OpkrtypeLejerKommentar":
                        field.Caption = "Opkrævningstypens lejer kommentar tekst";
                        break;
                    case "OpkrtypeLejerKommentarAf":
                        field.Caption = "Opkrævningstypens lejer kommentar af";
                        break;
                    case "OpkrtypeLejerKommentarDato":
                        field.Caption = "Opkrævningstypens lejer kommentar dato";
                        break;
                    case "EjendomKommentar":
                        field.Caption = "Ejendom kommentar tekst";
                        break;
                    case "EjendomKommentarAf":
                        field.Caption = "Ejendom kommentar af";
                        break;
                    case "EjendomKommentarDato":
                        field.Caption = "Ejendom kommentar dato";
                        break;
                    case "HasAutoregulering":
                        field.Caption = "Indeholder autoregulering";
                        break;
                    case "SenestAutoReg":
                        field.Caption = "Dato for seneste autoregulering";
                        break;
                    case "Opkraevningsmetode":
                        field.Caption = "Opkrævningsmetode";
                        break;

                }

            }
        }

        /// <summary>
        /// Builds a display-field description from a data column, with the column name as both
        /// database field name and display name, and adds it to _displayFields; nothing is added to
        /// the pivot grid here.
        /// </summary>
        private void AddColumn(DataColumn column, PivotDisplayArea displayArea, int bandno = -2)
        {
            var field = new PivotGridDisplayField()
            {
                DbFieldName = column.ColumnName,
                DisplayName = column.ColumnName,
                DataArea = displayArea
            };
            // decimal columns show two decimals ("n2"), int columns no decimals ("n0"), and
            // DateTime columns get no format type and an empty format string; other types keep the
            // defaults of PivotGridDisplayField.
            var type = column.DataType;
            if (type == typeof(decimal))
            {
                field.Formattype = FormatType.Numeric;
                field.FormatString = "n2";
            }

            if (type == typeof(int))
            {
                field.Formattype = FormatType.Numeric;
                field.FormatString = "n0";
            }

            if (type == typeof(DateTime))
            {
                field.Formattype = FormatType.None;
                field.FormatString = "";
            }

            

            _displayFields.Add(field);
        }

        
    }
}
