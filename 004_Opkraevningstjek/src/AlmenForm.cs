/*
 * A DevExpress ribbon form for one reconciliation level, with its main view in a pivot grid. The
 * constructor configures the UI for the chosen level and fills the month, company, property and
 * administrator pickers. It then defaults the period to next month and applies stored user
 * settings. GetLejerDisplayData builds the tenant-level rows on a worker thread and adjusts the
 * previous-month and current-month amounts per row. CreateLejerDisplayFields and RenameCaptions
 * both take Danish month names from _valgtaar and _valgtmaaned, so those two fields must hold a
 * valid year and a month from 1 to 12 before either method runs, or the DateTime constructor
 * throws.
 */
using System;
using System.Collections.Generic;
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
using DevExpress.XtraPivotGrid;
using DevExpress.XtraPrinting;
using DevExpress.XtraWaitForm;
using KonvToolbox;
using KonvBririZaToolbox.Bolig4Integration;
using KonvBririZaToolbox.Db;
using KonvBririZaToolbox.Kode;
using ModuleHandling;
using Opkraevningstjek.Classes;
using static Opkraevningstjek.Classes.EnumTypes;
using Opkraevningstjek.DisplayClasses;
// ReSharper disable PossibleNullReferenceException

namespace Opkraevningstjek
{
    public partial class AlmenForm : RibbonForm
    {
        /// <summary>
        /// Selected year and month. They are read by CreateLejerDisplayFields and RenameCaptions to
        /// build the previous-month and current-month captions.
        /// </summary>
        private int _valgtaar;
        private int _valgtmaaned;
        /// <summary>
        /// Created once in the constructor from Program.DbId. Its connection string and connection
        /// are used to load codes and users in GetInitialer.
        /// </summary>
        private readonly BririZaDatabase _unikdb;
        /// <summary>
        /// Field definitions rebuilt by CreateLejerDisplayFields. The list is cleared first on each
        /// call, so the definitions never pile up across calls.
        /// </summary>
        private readonly List<PivotGridDisplayField> _displayFields = new List<PivotGridDisplayField>();
        private BririZaKald _bririZaKald;
        private List<LejerDisplayData> _lejerDisplaydata;
        private List<EjendomDisplayData> _ejendomDisplayData;
        private List<SelskabData> _selskaber;
        private List<EjendomData> _ejendomme;
        /// <summary>
        /// Starts as DataMode.All until something in the form changes it.
        /// </summary>
        private DataMode _dataMode = DataMode.All;
        private readonly PrintingSystem _ps = new PrintingSystem();
        private PrintableComponentLink _pcl;
        /// <summary>
        /// Set once in the constructor. It decides whether the property picker and the data group
        /// are shown.
        /// </summary>
        private readonly AfstemningsLevel _selectedLevel;
        private LayoutDlg _layoutDlg;
        /// <summary>
        /// Defaults to "Ejendom" and is replaced in the constructor for every level other than
        /// AfstemningsLevel.Ejendom.
        /// </summary>
        private readonly string _titleLabel = "Ejendom";

        /// <summary>
        /// Controls created by the designer; InitializeComponent assigns them, so they are null
        /// until it has run.
        /// </summary>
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
        private BarButtonItem barButtonItem4;
        private BarButtonItem barButtonItem5;
        private BarButtonItem barButtonItem6;
        private BarButtonItem barButtonItem7;
        private BarButtonItem barButtonItem8;
        private RibbonPageGroup ribbonPageGroup3;
        private BarButtonItem barButtonItem9;
        private BarButtonItem barButtonItem10;
        private BarButtonItem barButtonItem24;
        private BarButtonItem barButtonItem25;
        private BarButtonItem barButtonItem26;
        private BarButtonItem barButtonItem27;
        private BarStaticItem statuslbl;
        private Timer infotimer;
        private BarButtonItem godkendbtn;
        private BarButtonItem fjerngodkendbtn;
        private RibbonPageGroup funktionergrp;
        private Timer layoutloadtimer;
        private BarButtonItem barButtonItem11;
        private RepositoryItemCheckEdit repositoryItemCheckEdit1;
        private PivotGridControl pivotgrid;
        private BarEditItem medtagglchk;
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
        private RepositoryItemButtonEdit repositoryItemButtonEdit1;
        private BarEditItem administratoredt;
        private RepositoryItemImageComboBox administratorcb;
        private BarEditItem maanedchk;
        private RepositoryItemCheckEdit repositoryItemCheckEdit5;
        private IContainer components = null;

        public AlmenForm(AfstemningsLevel ejendomlevel)
        {
            // InitializeComponent must run first, because every following line reads or changes
            // designer controls such as datagb and ejendomNrcb.
            InitializeComponent();
            _selectedLevel = ejendomlevel;
            // The data group is hidden by default and shown only at Ejendom level, where the
            // property-number picker is hidden instead.
            datagb.Visible = false;
            if (_selectedLevel == AfstemningsLevel.Ejendom)
            {
                ejendomNrcb.Visibility = BarItemVisibility.Never;
                datagb.Visible = true;
            }
            else
                _titleLabel = "lejemål/Lejer";
            
            // The database object must exist before GetInitialer runs, since that method reads
            // _unikdb.
            _unikdb = new BririZaDatabase(Program.DbId);

            repositoryItemImageComboBox1.Items.Clear();
            // Range(1, 12) yields values 1 to 12, while MonthNames is zero-based, hence i - 1. For
            // i = 1 the text is MonthNames[0], title-cased in the current culture, and the stored
            // value is 1.
            var maaneder = Enumerable.Range(1, 12).Select(i => new ImageComboBoxItem(CultureInfo.CurrentCulture.TextInfo.ToTitleCase(CultureInfo.CurrentCulture.DateTimeFormat.MonthNames[i - 1]), i, -1)).ToList();
            repositoryItemImageComboBox1.Items.AddRange(maaneder);
            GetSelskaber();
            GetEjendomme();
            GetInitialer();

            // AddMonths(1) carries over the year. In December the year becomes the next year and
            // the month becomes 1, so the year and month always form a valid pair.
            aaredt.EditValue = DateTime.Today.AddMonths(1).Year;
            maanededt.EditValue = DateTime.Today.AddMonths(1).Month;
            LoadLayouts();
            SetProgressPosition();
            LoadUserSettings();
        }

        private void LoadUserSettings()
        {
            // The setting key is built per level by GetLevelPrefix. When no value is stored under
            // that key, the layout picker keeps whatever value it already had.
            if (Program.Settings.HasSetting(GetLevelPrefix("Layout")))
                layoutcbe.EditValue = Program.Settings.GetSetting(GetLevelPrefix("Layout"));
        }

        /// <summary>
        /// Row reader passed to BririZaDatabase.GetData by GetInitialer. It reads column 0 as the
        /// key (the login compared with Program.Brugernavn) and column 1 as the displayed value.
        /// Both columns are read as strings.
        /// </summary>
        private KeyValuePair<string, string> LaesBrugere(SqlDataReader dataReader)
        {
            var adm = dataReader.GetFieldValue<string>(0);
            var initialer = dataReader.GetFieldValue<string>(1);
            return new KeyValuePair<string, string>(adm, initialer);
        }

        private void GetInitialer()
        {
            // When AdminAdrFunk is 0, the administrator caption and list are left untouched and no
            // user query runs.
            if (Program.ProgramIndstillinger.Data.AdminAdrFunk != 0)
            {
                var koder = new Koder(_unikdb.Connectionstring);
                var kode = koder.GetKoderByKodeId(Program.ProgramIndstillinger.Data.AdminAdrFunk);
                // The code lookup may return null. In that case the caption stays as designed;
                // otherwise it is set from the code text cut with SafeSubstring(0, 30).
                if (kode != null)
                    administratoredt.Caption = kode.KodeTekst.SafeSubstring(0, 30);

                // Loads the key/value pairs for the configured AdminAdrFunk, using LaesBrugere as
                // the row mapper.
                var alleBrugere = BririZaDatabase.GetData(_unikdb.DbConnection, DbClass.GetBrugerSql(Program.ProgramIndstillinger.Data.AdminAdrFunk), LaesBrugere, true);

                // The "Alle" entry comes first and carries a null value, so selecting it sets the
                // edit value to null rather than to a login.
                var item = new ImageComboBoxItem("Alle") { Value = null };
                var foundAdm = string.Empty;
                administratorcb.Items.Add(item);
                foreach (var adm in alleBrugere)
                {
                    item = new ImageComboBoxItem(adm.Value) { Value = adm.Key };
                    // The login is compared case-insensitively by lowering both sides, and only
                    // against the key. If several keys match, the last match wins.
                    if (Program.Brugernavn.ToLower().Equals(adm.Key.ToLower()))
                        foundAdm = adm.Key;

                    administratorcb.Items.Add(item);
                }
                // The current user is preselected only when found. Otherwise the administrator
                // edit value stays as it was.
                if (!string.IsNullOrEmpty(foundAdm))
                    administratoredt.EditValue = foundAdm;
            }
        }

        /// <summary>
        /// Sets all filter values and then runs the same handler as the load button. The company is
        /// set before VisEjendomme is called, and the property number only after that call.
        /// </summary>
        public void ShowInfo(int selskabnr, int ejendomnr, int aar, int maaned, string admin)
        {
            selskabCb.EditValue = selskabnr;
            VisEjendomme();
            ejendomNrcb.EditValue = ejendomnr;
            aaredt.EditValue = aar;
            administratoredt.EditValue = admin;
            maanededt.EditValue = maaned;
            // The click handler is invoked directly with null as its event arguments.
            barButtonItem1_ItemClick(this, null);
        }

        /// <summary>
        /// Runs the query inside Task.Run so the calling thread is not held while rows are read.
        /// The list is only filled inside the row callback and is returned after the await
        /// completes.
        /// </summary>
        public static async Task<List<LejerDisplayData>> GetLejerDisplayData(string connectionstring, string sql)
        {
            var data = new List<LejerDisplayData>();

            await Task.Run(() =>
            {
                BririZaDatabase.GetData(connectionstring, sql, r =>
                {
                    var p = new LejerDisplayData(r);
                    // Adds the sums of the attached entries onto the previous-month amount. For
                    // example, Opkravetlast 1000 with entries of 50 and -20 becomes 1030. When
                    // Opkrvaegter is null, the amount is kept as read.
                    if (p.Opkrvaegter != null)
                        p.Opkravetlast = p.Opkravetlast + p.Opkrvaegter.Sum(w => w.Sum);
                    // Calculatednowdata is summed without a null check, so every row is expected
                    // to carry that collection.
                    var sum = p.Calculatednowdata.Sum(o => o.Value);
                    // Type 103 is the only charge type whose current amount is sign-flipped. The
                    // sum is rounded to 2 places with decimal.Round's
                    // default banker's rounding. For example, values 100.125 and 50 give 150.125,
                    // which becomes 150.12, or -150.12 for type 103.
                    p.Opkravetnow = p.Opkrtype == 103 ? decimal.Round(-1 * sum, 2) : decimal.Round(sum, 2);
                    data.Add(p);
                    // Returning true for every row means no row is rejected here, and each mapped
                    // row is added.
                    return true;
                });
            });

            return data;
        }

        /// <summary>
        /// Gives existing pivot fields Danish captions that include month names. It matches on
        /// FieldName, and a name not listed in the switch keeps its current caption.
        /// </summary>
        private void RenameCaptions()
        {
            // ym is the first day of the month before the selected one. For month 1, this is
            // December of the previous year.
            var ym = new DateTime(_valgtaar, _valgtmaaned, 1).AddMonths(-1);
            // The da-DK culture is fixed, so month names are Danish whatever the current culture
            // is.
            var mdLast = ym.ToString("MMMM", new CultureInfo("da-DK"));

            var yn = new DateTime(_valgtaar, _valgtmaaned, 1);
            var mdcurrent = yn.ToString("MMMM", new CultureInfo("da-DK"));

            foreach (PivotGridField field in pivotgrid.Fields)
            {
                // The switch is case-sensitive. That is why both "difference1" and "Difference1"
                // are listed, and each gets the same month-based caption.
                switch (field.FieldName)
                {
                    case "opkrtypedisplayTekst":
                        field.Caption = "Opkrævningstype";
                        break;
                    case "lejemaalstreng":
                        field.Caption = "Lejemål";
                        break;
                    case "lejerstreng":
                        field.Caption = "Lejer";
                        break;
                    case "opkravetlast":
                        field.Caption = "Boligberegnet " + mdLast;
                        break;
                    case "opkravetinperiode":
                        field.Caption = "Ændringer efter godkendelse " + mdLast;
                        break;
                    case "opkravetnow":
                        field.Caption = "Boligberegnet " + mdcurrent;
                        break;
                    case "difference1":
                        field.Caption = "Forskel " + mdLast + " til " + mdcurrent;
                        break;
                    case "difference2":
                        field.Caption = "Forskel " + mdLast + " til varslet " + mdcurrent;
                        break;
                    case "opkrGruppe":
                        field.Caption = "Opkrævningsgruppe";
                        break;
                    case "opkrtype":
                        field.Caption = "Opkrævningstypenr";
                        break;
                    case "selskab":
                        field.Caption = "Selskabnr";
                        break;
                    case "ejendom":
                        field.Caption = "Ejendomnr";
                        break;
                    case "lejemaal":
                        field.Caption = "Lejemålnr";
                        break;
                    case "lejer":
                        field.Caption = "Lejernr";
                        break;
                    case "opkrtekst":
                        field.Caption = "Opkrævningstypetekst";
                        break;
                    case "calculatednow":
                        field.Caption = "Varslet " + mdcurrent;
                        break;
                    case "kommentaraf":
                        field.Caption = "Lejer kommentar af";
                        break;
                    case "kommentardato":
                        field.Caption = "Lejer kommentar dato";
                        break;
                    case "kommentartekst":
                        field.Caption = "Lejer kommentar tekst";
                        break;
                    case "lmlkommentaraf":
                        field.Caption = "Lejemål kommentar af";
                        break;
                    case "oldersum":
                        field.Caption = "Sum gl. Poster";
                        break;
                    case "lmlkommentardato":
                        field.Caption = "Lejemål kommentar dato";
                        break;
                    case "lmlkommentartekst":
                        field.Caption = "Lejemål kommentar";
                        break;
                    // These cases match field names that are themselves caption texts and replace
                    // them with texts holding the actual month names.
                    case "Boligberegnet seneste måned":
                        field.Caption = "Boligberegnet " + mdLast;
                        break;
                    case "Boligberegnet denne måned":
                        field.Caption = "Boligberegnet " + mdcurrent;
                        break;
                    case "Beregnet denne måned":
                        field.Caption = "Varslet " + mdcurrent;
                        break;
                    case "Ændringer":
                        field.Caption = "Ændringer efter godkendelse " + mdLast;
                        break;
                    case "Difference1":
                        field.Caption = "Forskel " + mdLast + " til " + mdcurrent;
                        break;
                    case "Difference2":
                        field.Caption = "Forskel " + mdLast + " til varslet " + mdcurrent;
                        break;
                    // The OpkrtypeEjendomKommentar fields created in CreateLejerDisplayFields have
                    // no case here, so they keep their original captions.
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
                }
            }
        }

        /// <summary>
        /// Rebuilds the tenant-level field list in a fixed order through AddField. It uses the same
        /// month-name derivation as RenameCaptions, so it has the same need for a valid selected
        /// year and month.
        /// </summary>
        private void CreateLejerDisplayFields()
        {
            var ym = new DateTime(_valgtaar, _valgtmaaned, 1).AddMonths(-1);
            var mdLast = ym.ToString("MMMM", new CultureInfo("da-DK"));

            var yn = new DateTime(_valgtaar, _valgtmaaned, 1);
            var mdcurrent = yn.ToString("MMMM", new CultureInfo("da-DK"));

            // Clearing first keeps repeated calls from adding duplicate definitions.
            _displayFields.Clear();

            // Only the charge-type text and the tenant text go to the group area. The six amount
            // fields go to the data area, and all other fields start in no area.
            AddField("opkrtypedisplayTekst", "Opkrævningstype", PivotDisplayArea.DaGroup);
            AddField("lejemaalstreng", "Lejemål", PivotDisplayArea.DaNone);
            AddField("lejerstreng", "Lejer", PivotDisplayArea.DaGroup);
            // The amount fields use the "n2" format, giving two decimals, while the number fields
            // below use "n0", giving whole numbers.
            AddField("opkravetlast", "Boligberegnet " + mdLast, PivotDisplayArea.DaData, FormatType.Numeric, "n2");
            AddField("opkravetinperiode", "Ændringer efter godkendelse " + mdLast, PivotDisplayArea.DaData, FormatType.Numeric, "n2");
            AddField("opkravetnow", "Boligberegnet " + mdcurrent, PivotDisplayArea.DaData, FormatType.Numeric, "n2");
            // The captions here stay literal. RenameCaptions gives fields named difference1 and
            // difference2 month-based captions such as "Forskel <last month> til <current month>".
            AddField("difference1", "Difference1", PivotDisplayArea.DaData, FormatType.Numeric, "n2");
            AddField("difference2", "Difference2", PivotDisplayArea.DaData, FormatType.Numeric, "n2");
            AddField("opkrGruppe", "Opkrævningsgruppe", PivotDisplayArea.DaNone);
            AddField("opkrtype", "Opkrævningstypenr", PivotDisplayArea.DaNone);
            AddField("selskab", "Selskabnr", PivotDisplayArea.DaNone, FormatType.Numeric, "n0");
            AddField("ejendom", "Ejendomnr", PivotDisplayArea.DaNone, FormatType.Numeric, "n0");
            AddField("lejemaal", "Lejemålnr", PivotDisplayArea.DaNone, FormatType.Numeric, "n0");
            AddField("lejer", "Lejernr", PivotDisplayArea.DaNone, FormatType.Numeric, "n0");
            AddField("opkrtekst", "Opkrævningstypetekst", PivotDisplayArea.DaNone);
            AddField("calculatednow", "Varslet " + mdcurrent, PivotDisplayArea.DaNone, FormatType.Numeric, "n2");
            // These comment captions differ from the ones RenameCaptions sets for the same field
            // names, so the text shown depends on whether RenameCaptions has run afterwards.
            AddField("kommentaraf", "Kommentar af", PivotDisplayArea.DaNone);
            AddField("kommentardato", "Kommentar dato", PivotDisplayArea.DaNone);
            AddField("kommentartekst", "Kommentar", PivotDisplayArea.DaNone);
            AddField("lmlkommentaraf", "Lejemålkommentar af", PivotDisplayArea.DaNone);
            AddField("lmlkommentardato", "Lejemålkommentar dato", PivotDisplayArea.DaNone);
            AddField("lmlkommentartekst", "Lejemålkommentar", PivotDisplayArea.DaNone);
            AddField("OpkrtypenrKommentar", "Opkrævningstype kommentar tekst", PivotDisplayArea.DaNone);
            AddField("OpkrtypenrKommentarDato", "Opkrævningstype kommentar dato", PivotDisplayArea.DaNone);
            AddField("OpkrtypenrKommentarAf", "Opkrævningstype kommentar af", PivotDisplayArea.DaNone);
            AddField("OpkrtypeLejemaalKommentar", "Opkrævningstype lejemål kommentar tekst", PivotDisplayArea.DaNone);
            AddField("OpkrtypeLejemaalKommentarDato", "Opkrævningstype lejemål kommentar dato", PivotDisplayArea.DaNone);
            AddField("OpkrtypeLejemaalKommentarAf", "Opkrævningstype lejemål kommentar af", PivotDisplayArea.DaNone);
            AddField("OpkrtypeLejerKommentar", "Opkrævningstype lejer kommentar tekst", PivotDisplayArea.DaNone);
            AddField("OpkrtypeLejerKommentarDato", "Opkrævningstype lejer kommentar dato", PivotDisplayArea.DaNone);
            AddField("OpkrtypeLejerKommentarAf", "Opkrævningstype lejer kommentar af", PivotDisplayArea.DaNone);
            AddField("OpkrtypeEjendomKommentar", "Opkrævningstype ejendom kommentar tekst", PivotDisplayArea.DaNone);
            AddField("OpkrtypeEjendomKommentarDato", "Opkrævningstype ejendom kommentar dato", PivotDisplayArea.DaNone);
            AddField("OpkrtypeEjendomKommentarAf", "Opkrævningstype ejendom kommentar af", PivotDisplayArea.DaNone);
            AddField("EjendomKommentar", "Ejendommens kommentar", PivotDisplayArea.DaNone);
            AddField("EjendomKommentarDato", "Ejendommens kommentar dato", PivotDisplayArea.DaNone);
            AddField("EjendomKommentarAf", "Ejendommens kommentar af", PivotDisplayArea.DaNone);
            // oldersum is the sixth and last field placed in the data area.
            AddField("oldersum", "Sum gl. Poster", PivotDisplayArea.DaData, FormatType.Numeric, "n2");
            // Three fields with an empty field name, told apart only by their captions. All three
            // start in no area and use two-decimal number formatting.
            AddField("", "Frit felt", PivotDisplayArea.DaNone, FormatType.Numeric, "n2");
            AddField("", "Frit felt1", PivotDisplayArea.DaNone, FormatType.Numeric, "n2");
            AddField("", "Frit felt2", PivotDisplayArea.DaNone, FormatType.Numeric, "n2");
        }
    }
}
