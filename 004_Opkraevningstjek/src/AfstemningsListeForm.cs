/*
 * Shows a ribbon form that loads approvals and comments for two kinds of check, labelled
 * Opkrævningskontrol and Boligberegningskontrol in the ribbon, and lets the user edit or remove
 * them. The constructor reads the company, property and administrator lookups once into the filter
 * combos. The Hent button passes the current filter values to the SQL builder and reads flat rows
 * asynchronously. MakeDataTree then groups those rows into a three-level tree of property, lease
 * and tenant entries that becomes the grid's data source. Approval and comment actions update the
 * in-memory entries of the focused rows and call the save or remove helpers. The grid can also be
 * exported, printed or previewed, and its context menu opens the chosen company, property, lease
 * or tenant through an external call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPivotGrid;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraRichEdit;
using KonvToolbox;
using Opkraevningstjek.Classes;
using Opkraevningstjek.DisplayClasses;
using System.Collections;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using KonvUiToolbox;
using System.Threading.Tasks;
using FormatType = DevExpress.Utils.FormatType;

namespace Opkraevningstjek
{
    /// <summary>
    /// Ribbon form that owns the database handle, the lookup lists, the loaded approval tree and
    /// the grid that shows it; each Hent click rebuilds the column lists and the tree, while the
    /// lookups are read only once, at construction.
    /// </summary>
    public class AfstemningsListeForm : DevExpress.XtraBars.Ribbon.RibbonForm
    {
        /// <summary>
        /// Database wrapper created once in the constructor from Program.DbId; its connection feeds
        /// the lookup queries, and its connection string feeds the async approval query and the
        /// save and remove helpers.
        /// </summary>
        private readonly KonvBririZaToolbox.Db.BririZaDatabase _unikdb;
        /// <summary>
        /// Flat rows from the last query, one per result row; each load replaces the list, and
        /// MakeDataTree is its only reader.
        /// </summary>
        List<OpkrtypeDisplayData> _displayData;
        List<SelskabData> _selskaber;
        /// <summary>
        /// All properties of all companies, read once at start; VisEjendomme filters this list in
        /// memory whenever the company changes instead of querying again.
        /// </summary>
        List<EjendomData> _ejendomme;
        /// <summary>
        /// Grid data source with one entry per company, property, year and month, each holding its
        /// leases and their tenants; the list object is cleared and refilled in place, so the grid
        /// keeps the same reference across loads.
        /// </summary>
        readonly List<EjendomGodkendelseData> _ejendomDisplayData = new List<EjendomGodkendelseData>();
        /// <summary>
        /// Column definitions for the property level; CreateDisplayFields refills it on each load
        /// and LavKolonner builds the master view's columns from it.
        /// </summary>
        readonly List<GridDisplayField> _ejddisplayFields = new List<GridDisplayField>();
        /// <summary>
        /// Caption definitions for the lease and tenant levels, which RenameCaption uses when a
        /// detail view is registered.
        /// </summary>
        readonly List<GridDisplayField> _lmldisplayFields = new List<GridDisplayField>();
        readonly List<GridDisplayField> _ljrdisplayFields = new List<GridDisplayField>();
        /// <summary>
        /// Printing system shared by every print and preview; Print attaches a new component link
        /// to it on each call and keeps that link in _pcl.
        /// </summary>
        readonly PrintingSystem _ps = new PrintingSystem();
        PrintableComponentLink _pcl;

        private RibbonControl ribbon;
        private RibbonPage ribbonPage1;
        private RibbonPageGroup ribbonPageGroup1;
        private RibbonStatusBar ribbonStatusBar;
        private BarButtonItem barButtonItem1;
        /// <summary>
        /// Year filter; its raw edit value is handed unchanged to DbClass.GetAcceptSql.
        /// </summary>
        private BarEditItem aaredt;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit1;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox1;
        private BarButtonItem barButtonItem2;
        private BarButtonItem barButtonItem3;
        private RibbonPageGroup ribbonPageGroup2;
        private DevExpress.XtraEditors.Repository.RepositoryItemDateEdit repositoryItemDateEdit1;
        private DevExpress.XtraEditors.Repository.RepositoryItemDateEdit repositoryItemDateEdit2;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit2;
        /// <summary>
        /// Month filter whose items carry null for "Alle" and 1 to 12 for the months, so the SQL
        /// builder receives either null or a month number.
        /// </summary>
        private BarEditItem maanededt;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryItemImageComboBox1;
        /// <summary>
        /// Company filter; its value is null for "Alle" or a company number, and picking a company
        /// refills the property filter.
        /// </summary>
        private BarEditItem selskabCb;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox selskabercb;
        /// <summary>
        /// Property filter, rebuilt from _ejendomme for the chosen company, with "Alle" mapped to
        /// null.
        /// </summary>
        private BarEditItem ejendomNrcb;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox ejendomcb;
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repositoryItemLookUpEdit1;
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
        /// <summary>
        /// Status bar label written by SetStatus; messages shown with auto-timeout are cleared by
        /// infotimer after 5000 ms.
        /// </summary>
        private BarStaticItem statuslbl;
        private System.Windows.Forms.Timer infotimer;
        private BarButtonItem fjerngodkendbtn;
        private RibbonPageGroup funktionergrp;
        private System.Windows.Forms.Timer layoutloadtimer;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
        /// <summary>
        /// Grid whose main view, view1, lists property entries; view2 and view3 are the registered
        /// banded views for the lease and tenant levels.
        /// </summary>
        private GridControl datagridctrl1;
        private BandedGridView view2;
        private GridBand gridBand2;
        private BandedGridView view3;
        private GridBand gridBand3;
        private GridView view1;
        private BarButtonItem barButtonItem11;
        private BarButtonItem barButtonItem12;
        private BarButtonItem barButtonItem13;
        private RibbonPageGroup ribbonPageGroup4;
        /// <summary>
        /// Wait overlay shown while a load runs; SetProgressPosition keeps it centred on the form.
        /// </summary>
        private DevExpress.XtraEditors.PanelControl progresspanel;
        private TableLayoutPanel tableLayoutPanel1;
        private DevExpress.XtraWaitForm.ProgressPanel progressPanel1;
        private RibbonPageGroup ribbonPageGroup5;
        private BarButtonItem barButtonItem14;
        private BarButtonItem barButtonItem15;
        /// <summary>
        /// Administrator filter filled by GetInitialer; its caption is replaced with the code text
        /// from the settings when that code is found.
        /// </summary>
        private BarEditItem administratoredt;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryItemImageComboBox2;
        private IContainer components = null;

        /// <summary>
        /// The lookups must run after InitializeComponent, because they add items to the repository
        /// combos it creates, and after _unikdb is assigned, because every lookup reads through it.
        /// GetInitialer may preselect the current user, so the administrator filter can already
        /// hold a value when the form first shows.
        /// </summary>
        public AfstemningsListeForm()
        {
            InitializeComponent();
            _unikdb = new KonvBririZaToolbox.Db.BririZaDatabase(Program.DbId);
            GetSelskaber();
            GetEjendomme();
            GetInitialer();
            SetProgressPosition();
        }
        private void UpdateLayout(string filename)
        {
        }

        private EjendomData LaesEjendomData(SqlDataReader dataReader)
        {
            // Maps one property row by column position: 0 is the company number, 1 the property
            // number and 2 the name. A NULL in any of these makes GetFieldValue throw, so the SQL
            // has to return all three.
            var ejendom = new EjendomData { SelskabNr = dataReader.GetFieldValue<int>(0), EjendomNr = dataReader.GetFieldValue<int>(1), EjendomNavn = dataReader.GetFieldValue<string>(2) };
            return ejendom;
        }
        
        private void GetEjendomme()
        {
            // Runs the property SQL from DbClass once and maps each row with LaesEjendomData.
            _ejendomme = KonvBririZaToolbox.Db.BririZaDatabase.GetData(_unikdb.DbConnection, DbClass.GetEjendomSql(), LaesEjendomData, true);
        }

        /// <summary>
        /// Refills the property combo for the selected company. When the company is "Alle" (null),
        /// it returns without touching the list, so the properties of the previously chosen company
        /// stay listed.
        /// </summary>
        private void VisEjendomme()
        {
            if (selskabCb.EditValue == null) return;
            var selskabNr = Convert.ToInt32(selskabCb.EditValue);
                
            // For example, company 12 keeps only properties whose SelskabNr is 12; the query is
            // lazy and is enumerated by the loop below.
            var ejendomme = _ejendomme.Where(e => e.SelskabNr == selskabNr);
            // Clearing first stops the list from growing across company changes, and the first
            // item is always "Alle" with value null.
            ejendomcb.Items.Clear();
            var item = new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Alle");
            item.Value = null;
            ejendomcb.Items.Add(item);
            foreach (var i in ejendomme)
            {
                // The item shows number and name, for example "3" followed by the property name,
                // while its value is the number alone; the SQL builder receives that number.
                item = new DevExpress.XtraEditors.Controls.ImageComboBoxItem(string.Format("{0} {1}", i.EjendomNr, i.EjendomNavn));
                item.Value = i.EjendomNr;
                ejendomcb.Items.Add(item);
            }
        }

         private SelskabData LaesSelskabData(SqlDataReader dataReader)
         {
             // Maps a company row: column 0 is the number and column 1 the name.
             var selskab = new SelskabData { SelskabNr = dataReader.GetFieldValue<int>(0), SelskabNavn = dataReader.GetFieldValue<string>(1) };
             return selskab;
         }
        /// <summary>
        /// Unlike VisEjendomme, this appends without clearing first. It runs once, from the
        /// constructor; a second call would add every company again after the existing items.
        /// </summary>
        private void GetSelskaber()
        {
            _selskaber = KonvBririZaToolbox.Db.BririZaDatabase.GetData(_unikdb.DbConnection, DbClass.GetSelskabSql(), LaesSelskabData, true);
            var item = new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Alle");
            item.Value = null;
            selskabercb.Items.Add(item);
            foreach (var i in _selskaber)
            {
                item = new DevExpress.XtraEditors.Controls.ImageComboBoxItem(string.Format("{0} {1}", i.SelskabNr, i.SelskabNavn));
                item.Value = i.SelskabNr;
                selskabercb.Items.Add(item);
            }
        }

        /// <summary>
        /// Rebuilds the three column lists, clearing each one first so that repeated loads do not
        /// duplicate entries. The first argument of each AddField is the bound property name and
        /// must match the data classes exactly, including case, as in "Kommentardato". The width
        /// and default-visibility arguments are stored, but LavKolonner reads only the name and the
        /// caption.
        /// </summary>
        private void CreateDisplayFields()
        {
            _ejddisplayFields.Clear();
            AddField(_ejddisplayFields, "selskab", "Selskabnr", 50, true, FormatType.None, "");
            AddField(_ejddisplayFields, "ejendom", "Ejendomnr", 50, true, FormatType.None, "");
            AddField(_ejddisplayFields, "godkendt", "Godkendt dato", 50, true, FormatType.None, "");
            AddField(_ejddisplayFields, "godkendtaf", "Godkendt af", 50, true, FormatType.None, "");
            AddField(_ejddisplayFields, "godkendttekst", "Kommentar", 350, true, FormatType.None, "");
            AddField(_ejddisplayFields, "accept", "Accept dato", 50, true, FormatType.None, "");
            AddField(_ejddisplayFields, "acceptaf", "Accept af", 50, true, FormatType.None, "");
            AddField(_ejddisplayFields, "accepttekst", "Accept tekst", 350, true, FormatType.None, "");
            AddField(_ejddisplayFields, "aar", "År", 50, false, FormatType.None, "");
            AddField(_ejddisplayFields, "maaned", "Månednr", 50, false, FormatType.None, "");
            AddField(_ejddisplayFields, "maanedtekst", "Måned", 50, false, FormatType.None, "");

            _lmldisplayFields.Clear();
            AddField(_lmldisplayFields, "selskab", "Selskabnr", 50, true, FormatType.None, "");
            AddField(_lmldisplayFields, "ejendom", "Ejendomnr", 50, true, FormatType.None, "");
            AddField(_lmldisplayFields, "lejemaal", "Lejemålnr", 50, true, FormatType.None, "");
            AddField(_lmldisplayFields, "Kommentardato", "Kommentar dato", 50, true, FormatType.None, "");
            AddField(_lmldisplayFields, "Kommentaraf", "Kommentar af", 50, true, FormatType.None, "");
            AddField(_lmldisplayFields, "Kommentar", "Kommentar", 350, true, FormatType.None, "");
            AddField(_lmldisplayFields, "aar", "År", 50, false, FormatType.None, "");
            AddField(_lmldisplayFields, "maaned", "Månednr", 50, false, FormatType.None, "");
            AddField(_lmldisplayFields, "maanedtekst", "Måned", 50, false, FormatType.None, "");

            _ljrdisplayFields.Clear();
            AddField(_ljrdisplayFields, "selskab", "Selskabnr", 50, true, FormatType.None, "");
            AddField(_ljrdisplayFields, "ejendom", "Ejendomnr", 50, true, FormatType.None, "");
            AddField(_ljrdisplayFields, "lejemaal", "Lejemålnr", 50, true, FormatType.None, "");
            AddField(_ljrdisplayFields, "lejer", "Lejernr", 50, true, FormatType.None, "");
            AddField(_ljrdisplayFields, "Kommentardato", "Kommentar dato", 50, true, FormatType.None, "");
            AddField(_ljrdisplayFields, "Kommentaraf", "Kommentar af", 50, true, FormatType.None, "");
            AddField(_ljrdisplayFields, "Kommentar", "Kommentar", 350, true, FormatType.None, "");
            AddField(_ljrdisplayFields, "aar", "År", 50, false, FormatType.None, "");
            AddField(_ljrdisplayFields, "maaned", "Månednr", 50, false, FormatType.None, "");
            AddField(_ljrdisplayFields, "maanedtekst", "Måned", 50, false, FormatType.None, "");
        }

        private OpkrtypeDisplayData LaesData(SqlDataReader dataReader)
        {
            var data = new OpkrtypeDisplayData {selskab = dataReader.GetFieldValue<int>(0), ejendom = dataReader.GetFieldValue<int>(1), aar = dataReader.GetFieldValue<int>(4), maaned = dataReader.GetFieldValue<int>(5)};
            data.maanedtekst = new DateTime(2010, data.maaned, 1).ToString("MMMM", new CultureInfo("da-DK"));
            if (!Convert.IsDBNull(dataReader[2])) data.lejemaal = dataReader.GetFieldValue<int>(2);
            if (!Convert.IsDBNull(dataReader[3])) data.lejer = dataReader.GetFieldValue<int>(3);
            if (!Convert.IsDBNull(dataReader[6])) data.godkendtaf = dataReader.GetFieldValue<string>(6);
            if (!Convert.IsDBNull(dataReader[7])) { data.godkendt = dataReader.GetFieldValue<DateTime>(7); }
            if (!Convert.IsDBNull(dataReader[8])) data.godkendttekst = dataReader.GetFieldValue<string>(8);
            if (!Convert.IsDBNull(dataReader[9])) data.boligposid = dataReader.GetFieldValue<int?>(9);
            return data;
        }

        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
        /// <summary>
        /// Fills the administrator filter from users linked to the code configured in the program
        /// settings. When that code is 0, it returns before adding anything, so the combo has no
        /// items at all, not even "Alle".
        /// </summary>
        private void GetInitialer()
        {
            if (Program.ProgramIndstillinger.Data.AdminAdrFunk == 0) return;
            var koder = new KonvBririZaToolbox.Kode.Koder(_unikdb.Connectionstring);
            var kode = koder.GetKoderByKodeId(Program.ProgramIndstillinger.Data.AdminAdrFunk);
            if (kode != null) administratoredt.Caption = kode.KodeTekst.SafeSubstring(0, 30);
            // Loads pairs of initials and name for the configured code; LaesBrugere puts the
            // initials in Key and the name in Value.
            var adminList = KonvBririZaToolbox.Db.BririZaDatabase.GetData(_unikdb.DbConnection, DbClass.GetBrugerSql(Program.ProgramIndstillinger.Data.AdminAdrFunk), LaesBrugere, true);
            var item = new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Alle");
            item.Value = null;
            var showuser = string.Empty;
            repositoryItemImageComboBox2.Items.Add(item);
            foreach (var i in adminList)
            {

                // The item shows the name but stores the initials, so the filter value that
                // reaches the SQL builder is either initials or null.
                item = new DevExpress.XtraEditors.Controls.ImageComboBoxItem(i.Value);
                item.Value = i.Key;
                // Compares the login name with the initials without regard to case, so login "ABC"
                // matches key "abc"; the last match wins, and the combo is set only after the
                // loop.
                if (Program.Brugernavn.ToLower().Equals(i.Key.ToLower())) showuser = i.Key;
                repositoryItemImageComboBox2.Items.Add(item);
            }
            if (!string.IsNullOrEmpty(showuser))
                administratoredt.EditValue = showuser;
        }
        private KeyValuePair<string, string> LaesBrugere(SqlDataReader dataReader)
        {
            // Column 0 holds the initials and column 1 the display name.
            var initialeKode = dataReader.GetFieldValue<string>(0);
            var navn = dataReader.GetFieldValue<string>(1);
            return new KeyValuePair<string, string>(initialeKode, navn);
        }
        /// <summary>
        /// Turns the flat rows of the last query into the property → lease → tenant tree bound to
        /// the grid. Each level is found with a linear FirstOrDefault over the list gathered so
        /// far, so the cost grows with rows times entries.
        /// </summary>
        private void MakeDataTree()
        {
            // The list is cleared in place because the grid is bound to this same object.
            _ejendomDisplayData.Clear();
            foreach (var i in _displayData)
            {
                int? sel = i.selskab;
                int? ejd = i.ejendom;
                var aar = i.aar;
                var maaned = i.maaned;
                // The key is company, property, year and month, so a property appears once for
                // each month loaded, and all rows with that key share one entry.
                var ejendomData = _ejendomDisplayData.FirstOrDefault(se => se.selskab == sel && se.ejendom == ejd && se.aar == aar && se.maaned == maaned);
                if (ejendomData == null)
                {
                    // Only the row that first creates an entry supplies its approval and
                    // acceptance fields, and only when that row has no lease. For example, if the
                    // first row for company 12, property 3 in a given month carries lease 45, the
                    // entry starts with empty approval fields, and later rows with the same key
                    // never overwrite them. A null boligposid becomes 0.
                    ejendomData = new EjendomGodkendelseData
                                      {
                                          aar = i.aar,
                                          maaned = i.maaned,
                                          maanedtekst = i.maanedtekst,
                                          godkendtaf = i.lejemaal == null ? i.godkendtaf : "",
                                          godkendt = i.lejemaal == null ? i.godkendt : null,
                                          godkendttekst = i.lejemaal == null ? i.godkendttekst : "",
                                          acceptaf = i.lejemaal == null ? i.acceptaf : "",
                                          accept = i.lejemaal == null ? i.accept : null,
                                          accepttekst = i.lejemaal == null ? i.accepttekst : "",
                                          ejendom = i.ejendom.Value,
                                          selskab = i.selskab.Value,
                                          boligposid = i.boligposid ?? 0
                                      };
                    _ejendomDisplayData.Add(ejendomData);
                }
                // Rows without a lease belong to the property level only, so the loop moves on.
                if (i.lejemaal == null) continue;
                {
                    int lml = i.lejemaal.Value;
                    // The lease entry follows the same first-row rule: its comment fields come
                    // from the creating row only when that row has no tenant.
                    var lejemaalData = ejendomData.Lejemaal.FirstOrDefault(se => se.selskab == sel && se.ejendom == ejd && se.lejemaal == lml && se.aar == aar && se.maaned == maaned);
                    if (lejemaalData == null)
                    {
                        lejemaalData = new LejemaalGodkendelseData
                                           {
                                               Kommentaraf = i.lejer == null ? i.godkendtaf : "",
                                               Kommentardato = i.lejer == null ? i.godkendt : null,
                                               Kommentar = i.lejer == null ? i.godkendttekst : "",
                                               aar = i.aar,
                                               maaned = i.maaned,
                                               maanedtekst = i.maanedtekst,
                                               lejemaal = i.lejemaal.Value,
                                               ejendom = i.ejendom.Value,
                                               selskab = i.selskab.Value
                                           };
                        ejendomData.Lejemaal.Add(lejemaalData);
                    }
                    // Lease-only rows stop here; rows that also carry a tenant go on to the third
                    // level.
                    if (i.lejer == null) continue;
                    int ljr = i.lejer.Value;
                    // Year and month are already fixed by the parent property entry, so matching
                    // on the four numbers is enough. A repeated tenant row is skipped, which keeps
                    // the comment from the first row.
                    var lejerData = lejemaalData.Lejer.FirstOrDefault(se => se.selskab == sel && se.ejendom == ejd && se.lejemaal == lml && se.lejer == ljr);
                    if (lejerData != null) continue;
                    // A tenant entry always takes its comment fields from the row that creates it.
                    lejerData = new LejerGodkendelseData
                                    {
                                        lejer = i.lejer.Value,
                                        lejemaal = i.lejemaal.Value,
                                        aar = i.aar,
                                        Kommentaraf = i.godkendtaf,
                                        Kommentardato = i.godkendt,
                                        maaned = i.maaned,
                                        maanedtekst = i.maanedtekst,
                                        Kommentar = i.godkendttekst,
                                        ejendom = i.ejendom.Value,
                                        selskab = i.selskab.Value
                                    };
                    lejemaalData.Lejer.Add(lejerData);
                }
            }
        }
        /// <summary>
        /// Runs the approval SQL on its own connection and maps every row into an
        /// OpkrtypeDisplayData. The using blocks dispose the reader, the command and the connection
        /// on every exit path, including exceptions, and the list is returned only after the reader
        /// has closed.
        /// </summary>
        public static async Task<List<OpkrtypeDisplayData>> GetGodkendelseDisplayData(string connectionstring, string sql)
        {
            var connection = new SqlConnection(connectionstring);
            var displayData = new List<OpkrtypeDisplayData>();
            using (connection)
            {
                await connection.OpenAsync();
                using (var command = new SqlCommand(sql, connection))
                {
                    // A CommandTimeout of 0 lets the query run without a time limit in ADO.NET.
                    command.CommandTimeout = 0;
                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        while ((await reader.ReadAsync()))
                        {
                            // Columns 0, 1, 4 and 5 are read without a NULL check, so the SQL must
                            // never return NULL there; columns 2, 3 and 6 to 12 are optional.
                            var data = new OpkrtypeDisplayData { selskab = reader.GetFieldValue<int>(0), ejendom = reader.GetFieldValue<int>(1), aar = reader.GetFieldValue<int>(4), maaned = reader.GetFieldValue<int>(5) };
                            // The year 2010 only carries the month so that its Danish name can be
                            // formatted; month 3 gives "marts". A month outside 1 to 12 makes the
                            // DateTime constructor throw, which ends the whole load.
                            data.maanedtekst = new DateTime(2010, data.maaned, 1).ToString("MMMM", new CultureInfo("da-DK"));
                            // Columns 2 and 3 decide the tree level: both NULL gives a property
                            // row, a lease alone gives a lease row, and both together give a
                            // tenant row.
                            if (!Convert.IsDBNull(reader[2])) data.lejemaal = reader.GetFieldValue<int>(2);
                            if (!Convert.IsDBNull(reader[3])) data.lejer = reader.GetFieldValue<int>(3);
                            if (!Convert.IsDBNull(reader[6])) data.godkendtaf = reader.GetFieldValue<string>(6);
                            if (!Convert.IsDBNull(reader[7])) data.godkendt = reader.GetFieldValue<DateTime>(7);
                            if (!Convert.IsDBNull(reader[8])) data.godkendttekst = reader.GetFieldValue<string>(8);
                            // Columns 9 to 11 hold the Boligberegningskontrol acceptance, and
                            // column 12 holds boligposid.
                            if (!Convert.IsDBNull(reader[9])) data.acceptaf = reader.GetFieldValue<string>(9);
                            if (!Convert.IsDBNull(reader[10])) data.accept = reader.GetFieldValue<DateTime>(10);
                            if (!Convert.IsDBNull(reader[11])) data.accepttekst = reader.GetFieldValue<string>(11);
                            if (!Convert.IsDBNull(reader[12])) data.boligposid = reader.GetFieldValue<int?>(12);
                            displayData.Add(data);
                        }
                    }
                }
                return displayData;
            }
        }
        /// <summary>
        /// The field lists must exist before LavKolonner builds the master columns and before
        /// detail views are renamed on registration. The filters are read at call time, and "Alle"
        /// selections arrive as null. After the await, execution resumes on the UI thread, which
        /// MakeDataTree and RefreshData need because the tree is bound to the grid.
        /// </summary>
        private async Task HentData()
        {
            CreateDisplayFields();
            LavKolonner();
            var sql = DbClass.GetAcceptSql(selskabCb.EditValue, ejendomNrcb.EditValue, aaredt.EditValue, maanededt.EditValue, administratoredt.EditValue);
            _displayData = await GetGodkendelseDisplayData(_unikdb.Connectionstring, sql);
            MakeDataTree();
            RefreshData();
        }
        /// <summary>
        /// Rebinds the grid to the rebuilt tree. BeginUpdate and EndUpdate batch the change, and
        /// the finally block makes sure EndUpdate runs even if binding throws, so the grid does not
        /// stay in update mode.
        /// </summary>
        private void RefreshData()
        { 
            datagridctrl1.BeginUpdate();
            view1.BeginUpdate();
            try
            {
                datagridctrl1.DataSource = _ejendomDisplayData;
                datagridctrl1.RefreshDataSource();
            }
            finally
            {
                view1.EndUpdate();
                datagridctrl1.EndUpdate();
            }
            // GetDetailView(0, 0) gives the detail of the first master row's first relation, and
            // only when that detail exists. Only that view has the company and property columns
            // hidden, because they repeat the parent's values.
            var detailView = view1.GetDetailView(0, 0) as GridView;
            if (detailView != null)
            {
                detailView.Columns["selskab"].Visible = false;
                detailView.Columns["ejendom"].Visible = false;
                var lejemaalView = detailView.GetDetailView(0, 0) as GridView;
                if (lejemaalView != null)
                {
                    lejemaalView.Columns["selskab"].Visible = false;
                    lejemaalView.Columns["ejendom"].Visible = false;
                    lejemaalView.Columns["lejemaal"].Visible = false;
                }
            }
        }
        /// <summary>
        /// Recreates the master view's columns in the order of _ejddisplayFields, with captions
        /// from that list. Every column is made visible regardless of DefaultVisible, and Width is
        /// not applied.
        /// </summary>
        private void LavKolonner()
        {
            view1.Columns.Clear();
            foreach (var feld in _ejddisplayFields)
            {
                var col = view1.Columns.AddField(feld.DbFieldName);
                col.Visible = true;
                col.Caption = feld.DisplayName;
            }
        }
        private void AddField(List<GridDisplayField> list, string dbname, string caption, int width, bool defaultVisible, FormatType format, string formatString)
        {
            // The format type and format string are copied only when formatString is not empty;
            // otherwise the field keeps its defaults.
            var field = new GridDisplayField { DbFieldName = dbname, DisplayName = caption, Width = width, DefaultVisible = defaultVisible };
            if (!string.IsNullOrEmpty(formatString))
            {
                field.Formattype = format;
                field.FormatString = formatString;
            }
            list.Add(field);
        }
        /// <summary>
        /// The Hent handler is async void, so the awaited load sits entirely inside the try block.
        /// Query or mapping errors therefore appear as a message box instead of escaping the event,
        /// and the finally block hides the overlay on both success and failure.
        /// </summary>
        private async void barButtonItem1_ItemClick(object sender, ItemClickEventArgs e)
        {
            progressPanel1.Caption = "Vent venligst";
            progressPanel1.Description = "Henter data...";
            progresspanel.Visible = true;
            try
            {
                await HentData();
                // The status text clears after the infotimer interval of 5000 ms.
                SetStatus("Data hentet...", true);
            }
            catch (Exception ex)
            {
                Dialogs.ErrorBox(ex.Message, "");
            }
            finally
            {
                progresspanel.Visible = false; 
            }
        }
        private void barButtonItem2_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Saves only view1's layout as XML; the Layout group holding this button is hidden in
            // the designer.
            if (saveFileDialog.ShowDialog() == DialogResult.OK) view1.SaveLayoutToXml(saveFileDialog.FileName);
        }
        private void barButtonItem3_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (openFileDialog.ShowDialog() == DialogResult.OK) view1.RestoreLayoutFromXml(openFileDialog.FileName);
        }
        private void barButtonItem4_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Each export button passes the same grid, and only the format differs.
            ExportPivotGridDialogExecute(ExportToPivotType.EttExcel, datagridctrl1);
        }
        private void barButtonItem5_ItemClick(object sender, ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(ExportToPivotType.EttPdf, datagridctrl1);
        }
        private void barButtonItem9_ItemClick(object sender, ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(ExportToPivotType.EttHtml, datagridctrl1);
        }
        private void barButtonItem6_ItemClick(object sender, ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(ExportToPivotType.EttRtf, datagridctrl1);
        }

        private void barButtonItem10_ItemClick(object sender, ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(ExportToPivotType.EttWord, datagridctrl1);
        }

        /// <summary>
        /// Export formats that ExportPivotGridDialogExecute maps to a file extension and an
        /// exporter.
        /// </summary>
        public enum ExportToPivotType
        {
            EttExcel,
            EttPdf,
            EttRtf,
            EttHtml,
            EttWord
        }

        /// <summary>
        /// Exports the grid to a randomly named file and opens it; no file dialog is shown. The
        /// first switch chooses the extension and the second runs the matching exporter. Both throw
        /// for an unknown value, which keeps the extension and the exporter paired, and the
        /// extension is needed first because the file name is built before the export.
        /// </summary>
        public static void ExportPivotGridDialogExecute(ExportToPivotType aType, GridControl aGrid)
        {
            string ending;
            switch (aType)
            {
                case (ExportToPivotType.EttExcel):
                    ending = "xlsx";
                    break;
                case (ExportToPivotType.EttPdf):
                    ending = "pdf";
                    break;
                case (ExportToPivotType.EttRtf):
                    ending = "rtf";
                    break;
                case (ExportToPivotType.EttHtml):
                    ending = "html";
                    break;
                case (ExportToPivotType.EttWord):
                    ending = "docx";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("aType");
            }
            var filnavn = PathHelper.GetRandomFileName(ending);
            switch (aType)
            {
                case (ExportToPivotType.EttExcel):
                    // The Excel export uses WYSIWYG mode, so the file follows the grid as it is
                    // displayed.
                    aGrid.ExportToXlsx(filnavn, new PivotXlsxExportOptions { ExportType = DevExpress.Export.ExportType.WYSIWYG });
                    break;
                case (ExportToPivotType.EttPdf):
                    aGrid.ExportToPdf(filnavn);
                    break;
                case (ExportToPivotType.EttRtf):
                    aGrid.ExportToRtf(filnavn);
                    break;
                case (ExportToPivotType.EttHtml):
                    aGrid.ExportToHtml(filnavn);
                    break;
                case (ExportToPivotType.EttWord):
                    aGrid.ExportToDocx(filnavn);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("aType");
            }
            // The file is opened only after the exporter has written it.
            ExportedFile.Open(filnavn);
        }

        /// <summary>
        /// Prints the grid in landscape with 50 hundredths of an inch on every margin, with the
        /// page setup dialog enabled. Each call creates a new link on the shared printing system
        /// and builds the document before output. With apreview set, it shows the preview modally,
        /// owned by this form; otherwise it prints directly.
        /// </summary>
        private void Print(bool apreview)
        {
            if (_ps == null) return;
            //Add link instance to PrintingSystem
            _pcl = new PrintableComponentLink(_ps)
            {
                Component = datagridctrl1,
                Landscape = true,
                Margins = { Left = 50, Right = 50, Top = 50, Bottom = 50 },
                EnablePageDialog = true
            };
            
            _pcl.CreateDocument();
            _pcl.PaperKind = PaperKind.A4; 
            if (apreview) _ps.PreviewFormEx.ShowDialog(this);
            else _ps.Print();
        }

        private void barButtonItem7_ItemClick(object sender, ItemClickEventArgs e)
        {
            Print(true);
        }

        private void barButtonItem8_ItemClick(object sender, ItemClickEventArgs e)
        {
            Print(false);
        }

        private void pivotgrid_CustomCellDisplayText(object sender, PivotCellDisplayTextEventArgs e)
        {
            if (e.DisplayText.Length != 0) return;
            if (!e.DataField.Name.Contains("Kommentardato")) e.DisplayText = 0.ToString("n2");           
        }

        private void view1_PopupMenuShowing(object sender, DevExpress.XtraGrid.Views.Grid.PopupMenuShowingEventArgs e)
        {
            // A "Naviger til..." submenu is added each time the menu opens. Every item's Tag is
            // the view that raised the menu, which can be a detail view, so DoNaviger reads the
            // keys from the level the user clicked in.
            var menu = new DevExpress.Utils.Menu.DXSubMenuItem("Naviger til...") { Tag = sender };
            // The Ctrl+S, Ctrl+E, Ctrl+M and Ctrl+L shortcuts are set on the menu items
            // themselves.
            var navigateToSelskab = new DevExpress.Utils.Menu.DXMenuItem("Selskab", Selskabaction) { Shortcut = Shortcut.CtrlS };
            navigateToSelskab.Tag = sender;
            menu.Items.Add(navigateToSelskab);
            var navigateToEjd = new DevExpress.Utils.Menu.DXMenuItem("Ejendom", Ejdaction) { Shortcut = Shortcut.CtrlE };
            navigateToEjd.Tag = sender;
            menu.Items.Add(navigateToEjd);
            var navigateTolml = new DevExpress.Utils.Menu.DXMenuItem("Lejemål", Lmlaction) { Shortcut = Shortcut.CtrlM };
            navigateTolml.Tag = sender;
            menu.Items.Add(navigateTolml);
            var navigateToljr = new DevExpress.Utils.Menu.DXMenuItem("Lejer", Ljraction) { Shortcut = Shortcut.CtrlL };
            navigateToljr.Tag = sender;
            menu.Items.Add(navigateToljr);

            e.Menu.Items.Add(menu);
        }

        private void Selskabaction(object sender, EventArgs e)
        {
            // The four menu handlers differ only in the navigation target passed to DoNaviger.
            DoNaviger(sender, NavigateTo.Selskab);
        }

        private void Ejdaction(object sender, EventArgs e)
        {
            DoNaviger(sender, NavigateTo.Ejendom);
        }

        private void Lmlaction(object sender, EventArgs e)
        {
            DoNaviger(sender, NavigateTo.Lejemaal);
        }

        private void Ljraction(object sender, EventArgs e)
        {
            DoNaviger(sender, NavigateTo.Lejer);
        }
        /// <summary>
        /// Navigation targets; each one decides how many keys DoNaviger joins.
        /// </summary>
        private enum NavigateTo{Selskab,Ejendom,Lejemaal,Lejer}

        /// <summary>
        /// Always reads view1, so it returns the master property entry even while focus is in a
        /// lease or tenant view; every caller returns when it is null.
        /// </summary>
        private EjendomGodkendelseData GetSelectedRow()
        {
            return (EjendomGodkendelseData)view1.GetRow(view1.FocusedRowHandle);
        }

        /// <summary>
        /// Builds dash-joined keys from the focused row of the view that raised the menu (the menu
        /// item's Tag). For example, company 12, property 3 and lease 45 give "12-3-45".
        /// </summary>
        private void DoNaviger(object sender, NavigateTo whereto)
        {
            // The sender is the menu item, and its Tag holds the grid view set in
            // view1_PopupMenuShowing.
            var view = (GridView)((DevExpress.Utils.Menu.DXMenuItem)sender).Tag;
            var selskab = view.GetFocusedRowCellValue("selskab");
            var ejendom = view.GetFocusedRowCellValue("ejendom");
            var lejemaal = view.GetFocusedRowCellValue("lejemaal");
            var lejer = view.GetFocusedRowCellValue("lejer");
            // A new navigation call object is created per action, using the same Program.DbId as
            // the database wrapper.
            var kald = new KonvBririZaToolbox.Bolig4Integration.BririZaKald(Program.DbId);
            switch (whereto)
            {
                case NavigateTo.Selskab:
                    kald.VisSelskab(string.Format("{0}", selskab));
                    break;
                case NavigateTo.Ejendom:
                    kald.VisEjendom(string.Format("{0}-{1}", selskab, ejendom));
                    break;
                case NavigateTo.Lejemaal:
                    kald.VisLejemaal(string.Format("{0}-{1}-{2}", selskab, ejendom, lejemaal));
                    break;
                case NavigateTo.Lejer:
                    kald.VisLejer(string.Format("{0}-{1}-{2}-{3}", selskab, ejendom, lejemaal, lejer));
                    break;
                default:
                    // Only reachable with a value outside the four defined targets.
                    throw new ArgumentOutOfRangeException("whereto", whereto, null);
            }
        }
        /// <summary>
        /// Application.DoEvents lets the label repaint at once, even when more work follows in the
        /// same handler. With autotimeout set, infotimer is started so the text clears 5000 ms
        /// later.
        /// </summary>
        private void SetStatus(string info, bool autotimeout)
        {
            statuslbl.Caption = info;
            Application.DoEvents();
            if (autotimeout) infotimer.Start();
        }
        private void infotimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire once, and the clearing call passes false so it
            // does not start the timer again.
            infotimer.Stop();
            SetStatus("", false);
        }

        /// <summary>
        /// Clears the approval on every loaded entry for the same company and property in the
        /// focused row's year and month, which the removal call receives.
        /// </summary>
        private void Afgodkend()
        {
            var currow = GetSelectedRow();
            // Nothing is done when view1 has no focused row.
            if (currow == null) return;
            // The user confirms with OK, which is also the default button; Cancel leaves
            // everything unchanged.
            if (Dialogs.QuestionBox(string.Format("Ønsker du at fjerne opkrævningskontrol godkendelsen for selskab {0} ejendom {1}", currow.selskab, currow.ejendom), "Fjern opkrævningskontrol godkendelse", MessageBoxButtons.OKCancel,
                                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
            {
                // Entries are matched on the focused row's company, property, year and month, so
                // every loaded entry with that key is cleared.
                var egdl = _ejendomDisplayData.Where(ejd => ejd.selskab == currow.selskab && ejd.ejendom == currow.ejendom && ejd.aar == currow.aar && ejd.maaned == currow.maaned);
                foreach (var i in egdl)
                {
                    i.godkendt = null;
                    i.godkendtaf = null;
                    i.godkendttekst = null;
                }
                // The removal call runs after the local entries have been cleared.
                AcceptClass.RemoveAcceptance(_unikdb, currow.selskab, currow.ejendom, currow.aar, currow.maaned);
            }
        }

        /// <summary>
        /// Edits the Opkrævningskontrol approval of the focused property. The dialog is prefilled
        /// with the current approver, date (today when there is none) and text. On OK, each entry
        /// with the same company, property, year and month is stamped with today's date, the
        /// current user, the dialog's comment and its level, and SaveAcceptance is called inside
        /// that loop with the focused row's keys and boligposid.
        /// </summary>
        private void EditGodkendelse()
        {
            var currow = GetSelectedRow();
            if (currow == null) return;
            var dlg = new GodkendDlg(currow.godkendtaf, currow.godkendt ?? DateTime.Today, currow.godkendttekst) {Text = "Rediger opkrævningskontrol godkendelse"};
            if (dlg.ShowDialog() != DialogResult.OK) return;
            var egdl = _ejendomDisplayData.Where(ejd => ejd.selskab == currow.selskab && ejd.ejendom == currow.ejendom && ejd.aar == currow.aar && ejd.maaned == currow.maaned);
            foreach (var i in egdl)
            {
                i.godkendt = DateTime.Today;
                i.godkendtaf = Program.Brugernavn;
                i.godkendttekst = dlg.Kommentar;
                i.godkendelsesniveau = dlg.kommentarniveau;
                AcceptClass.SaveAcceptance(_unikdb, currow.selskab, currow.ejendom, Program.Brugernavn, DateTime.Today, dlg.Kommentar, currow.aar, currow.maaned, currow.boligposid.Value);                
            }
        }
        /// <summary>
        /// This handler is wired to fjerngodkendbtn ("Fjern godkendelse"), not to barButtonItem12.
        /// </summary>
        private void barButtonItem12_ItemClick(object sender, ItemClickEventArgs e)
        {
            Afgodkend();
        }

        private void LoadLayout()
        {
            UpdateLayout("godkendelse.lay");
        }

        private void layoutloadtimer_Tick(object sender, EventArgs e)
        {
            layoutloadtimer.Stop();
            LoadLayout();
        }

        private void LjrView_MasterRowEmpty(object sender, MasterRowEmptyEventArgs e)
        {
        }

        /// <summary>
        /// The sender is the combo editor in the ribbon. Its value is copied into selskabCb before
        /// VisEjendomme runs, because VisEjendomme reads the company from selskabCb.EditValue.
        /// </summary>
        private void selskabercb_SelectedIndexChanged(object sender, EventArgs e)
        {
            selskabCb.EditValue = ((DevExpress.XtraEditors.BaseEdit)sender).EditValue;
            VisEjendomme();
        }

        private void view1_MasterRowGetRelationDisplayCaption(object sender, MasterRowGetRelationNameEventArgs e)
        {
            // Every relation of the master view gets the tab caption "Lejemål".
            e.RelationName = "Lejemål";
        }

        private void barButtonItem11_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Wired to "Rediger godkendelse" in the Opkrævningskontrol group.
            EditGodkendelse();
        }

        /// <summary>
        /// barButtonItem12 ("Rediger" in the Kommentar group) is wired to this handler.
        /// </summary>
        private void barButtonItem12_ItemClick_1(object sender, ItemClickEventArgs e)
        {
            EditComment();
        }
        /// <summary>
        /// Edits the comment of the focused lease or tenant row. Keys are read by scanning the
        /// columns of whichever view has focus, so a key without a column stays 0. On a property
        /// row, the lease stays 0 and the method returns. A tenant above 0 edits the tenant
        /// comment; otherwise the lease comment is edited.
        /// </summary>
        private void EditComment()
        {
            int selskab = 0;
            int ejendom = 0;
            int lejemaal = 0;
            int lejer = 0;
            int aar = 0;
            int maaned = 0;
            var view = datagridctrl1.FocusedView as GridView;
            foreach (GridColumn col in view.Columns)
            {
                // Convert.ToInt32 turns a null cell value into 0, which the later checks treat as
                // missing.
                if (col.FieldName.Equals("selskab")) selskab = Convert.ToInt32(view.GetRowCellValue(view.FocusedRowHandle, col));
                if (col.FieldName.Equals("ejendom")) ejendom = Convert.ToInt32(view.GetRowCellValue(view.FocusedRowHandle, col));
                if (col.FieldName.Equals("lejemaal")) lejemaal = Convert.ToInt32(view.GetRowCellValue(view.FocusedRowHandle, col));
                if (col.FieldName.Equals("lejer")) lejer = Convert.ToInt32(view.GetRowCellValue(view.FocusedRowHandle, col));
                if (col.FieldName.Equals("aar")) aar = Convert.ToInt32(view.GetRowCellValue(view.FocusedRowHandle, col));
                if (col.FieldName.Equals("maaned")) maaned = Convert.ToInt32(view.GetRowCellValue(view.FocusedRowHandle, col));
            }
            // The lease is looked up under the master view's focused property entry, not under the
            // view that has focus.
            var currow = GetSelectedRow();
            if (currow == null) return;
            if (selskab <= 0 || ejendom <= 0 || lejemaal <= 0) return;
            // Matching on the lease number alone is enough, because the parent entry already fixes
            // company, property, year and month.
            var lmldata = currow.Lejemaal.FirstOrDefault(l => l.lejemaal == lejemaal);
            if (lmldata == null) return;
            if (lejer > 0)
            {
                var ljrdata = lmldata.Lejer.FirstOrDefault(l => l.lejer == lejer);
                if (ljrdata == null) return;
                var dlg = new GodkendDlg(ljrdata.Kommentaraf, ljrdata.Kommentardato ?? DateTime.Today, ljrdata.Kommentar);
                if (dlg.ShowDialog() != DialogResult.OK) return;
                // The new comment is stamped with today's date and the current user, not with the
                // values shown in the dialog, and only the dialog's text is kept.
                ljrdata.Kommentardato = DateTime.Today;
                ljrdata.Kommentaraf = Program.Brugernavn;
                ljrdata.Kommentar = dlg.Kommentar;
                // The save receives the keys read from the focused view, including the year and
                // month columns.
                CommentClass.SaveComment(_unikdb, selskab, ejendom, lejemaal, lejer, ljrdata.Kommentaraf, DateTime.Today, ljrdata.Kommentar, aar, maaned);
                SetStatus("Kommentar opdateret", true);
            }
            else
            {
                var dlg = new GodkendDlg(lmldata.Kommentaraf, lmldata.Kommentardato ?? DateTime.Today, lmldata.Kommentar);
                if (dlg.ShowDialog() != DialogResult.OK) return;
                lmldata.Kommentardato = DateTime.Today;
                lmldata.Kommentaraf = Program.Brugernavn;
                lmldata.Kommentar = dlg.Kommentar;
                CommentClass.SaveLejemaalComment(_unikdb, selskab, ejendom, lejemaal, lmldata.Kommentaraf, DateTime.Today, lmldata.Kommentar, aar, maaned);
                SetStatus("Kommentar opdateret", true);
            }
        }

        private void barButtonItem13_ItemClick(object sender, ItemClickEventArgs e)
        {
            RemoveComment();
        }

        /// <summary>
        /// Removes the comment of the focused lease or tenant after confirmation. Keys are read the
        /// same way as in EditComment, and a tenant of 0 means the lease comment is removed.
        /// </summary>
        private void RemoveComment()
        {
            int selskab = 0;
            int ejendom = 0;
            int lejemaal = 0;
            int lejer = 0;
            int aar = 0;
            int maaned = 0;
            var view = datagridctrl1.FocusedView as GridView;
            foreach (GridColumn col in view.Columns)
            {
                if (col.FieldName.Equals("selskab")) selskab = Convert.ToInt32(view.GetRowCellValue(view.FocusedRowHandle, col));
                if (col.FieldName.Equals("ejendom")) ejendom = Convert.ToInt32(view.GetRowCellValue(view.FocusedRowHandle, col));
                if (col.FieldName.Equals("lejemaal")) lejemaal = Convert.ToInt32(view.GetRowCellValue(view.FocusedRowHandle, col));
                if (col.FieldName.Equals("lejer")) lejer = Convert.ToInt32(view.GetRowCellValue(view.FocusedRowHandle, col));
                if (col.FieldName.Equals("aar")) aar = Convert.ToInt32(view.GetRowCellValue(view.FocusedRowHandle, col));
                if (col.FieldName.Equals("maaned")) maaned = Convert.ToInt32(view.GetRowCellValue(view.FocusedRowHandle, col));
            }
            var currow = GetSelectedRow();
            if (currow == null) return;

            if (selskab <= 0 || ejendom <= 0 || lejemaal <= 0) return;
            var lmldata = currow.Lejemaal.FirstOrDefault(l => l.lejemaal == lejemaal);
            if (lmldata == null) return;
            if (lejer > 0)
            {
                var ljrdata = lmldata.Lejer.FirstOrDefault(l => l.lejer == lejer);
                if (ljrdata == null) return;
                if (Dialogs.QuestionBox(string.Format("Ønsker du at fjerne kommentar for selskab {0} ejendom {1} lejemaal {2} lejer {3}", selskab, ejendom, lejemaal, lejer), "Fjern kommentar", MessageBoxButtons.OKCancel,
                                        MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                {
                    // The removal call runs before the local fields are cleared, so if the call
                    // throws, the tenant entry keeps its comment.
                    CommentClass.RemoveComment(_unikdb, selskab, ejendom, lejemaal, lejer, aar, maaned);
                    ljrdata.Kommentardato = null;
                    ljrdata.Kommentaraf = string.Empty;
                    ljrdata.Kommentar = string.Empty;
                    SetStatus("Kommentar fjernet", true);
                }
            }
            else
            {
                if (Dialogs.QuestionBox(string.Format("Ønsker du at fjerne kommentar for selskab {0} ejendom {1} lejemaal {2}", selskab, ejendom, lejemaal), "Fjern kommentar", MessageBoxButtons.OKCancel,
                                       MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                {
                    // Passing null as the tenant addresses the lease-level comment.
                    CommentClass.RemoveComment(_unikdb, selskab, ejendom, lejemaal, null, aar, maaned);
                    lmldata.Kommentardato = null;
                    lmldata.Kommentaraf = string.Empty;
                    lmldata.Kommentar = string.Empty;
                    SetStatus("Kommentar fjernet", true);
                }
            }
        }

        private void AfstemningsListeForm_Resize(object sender, EventArgs e)
        {
            SetProgressPosition();
        }

        /// <summary>
        /// Centres the overlay using whole-number division. With a form width of 1485 and a panel
        /// width of 225, Left = 742 - 112 = 630, which matches the designer position.
        /// </summary>
        private void SetProgressPosition()
        {
            progresspanel.Left = Width / 2 - (progresspanel).Width / 2;
            progresspanel.Top = (Height / 2 - (progresspanel).Height / 2);
        }

        /// <summary>
        /// Maps a field name to its caption, chosen by the type of list the view is bound to; for
        /// example, "Kommentardato" in a lease view becomes "Kommentar dato". Any other view or
        /// unknown field keeps the field name unchanged.
        /// </summary>
        private string RenameCaption(GridView gv, string input)
        {
            if (gv.DataSource is List<LejemaalGodkendelseData>)
            {
                var lmlcol = _lmldisplayFields.FirstOrDefault(c => c.DbFieldName.Equals(input));
                if (lmlcol != null)
                {
                    return lmlcol.DisplayName;
                }
            }
            if (gv.DataSource is List<LejerGodkendelseData>)
            {
                var ljrcol = _ljrdisplayFields.FirstOrDefault(c => c.DbFieldName.Equals(input));
                if (ljrcol != null)
                {
                    return ljrcol.DisplayName;
                }
            }

            return input;
        }
        /// <summary>
        /// Runs each time the grid registers a view, for example when a detail view is created for
        /// an expanded row, and renames every column of that view through RenameCaption.
        /// </summary>
        private void datagridctrl1_ViewRegistered(object sender, ViewOperationEventArgs e)
        {
            var gv = e.View as GridView;
            if (gv != null)
            {
                foreach (GridColumn col in gv.Columns)
                {
                    col.Caption = RenameCaption(gv, col.FieldName);
                }
            }
        }

        /// <summary>
        /// Same flow as EditGodkendelse, but for the Boligberegningskontrol acceptance fields. No
        /// level or boligposid is stored, and SaveAcceptanceBefore is called once for each matching
        /// entry.
        /// </summary>
        private void EditGodkendelseBefore()
        {
            var currow = GetSelectedRow();
            if (currow == null) return;
            var dlg = new GodkendDlg(currow.acceptaf, currow.accept ?? DateTime.Today, currow.accepttekst) { Text = "Rediger boligberegningskontrol godkendelse" };
            if (dlg.ShowDialog() != DialogResult.OK) return;
            var egdl = _ejendomDisplayData.Where(ejd => ejd.selskab == currow.selskab && ejd.ejendom == currow.ejendom && ejd.aar == currow.aar && ejd.maaned == currow.maaned);
            foreach (var i in egdl)
            {
                i.accept = DateTime.Today;
                i.acceptaf = Program.Brugernavn;
                i.accepttekst = dlg.Kommentar;
                AcceptClass.SaveAcceptanceBefore(_unikdb, currow.selskab, currow.ejendom, Program.Brugernavn, DateTime.Today, dlg.Kommentar, currow.aar, currow.maaned);
            }
        }
        /// <summary>
        /// Clears the acceptance fields on every loaded entry with the focused row's company,
        /// property, year and month. It then persists the removal by calling SaveAcceptanceBefore
        /// with null user, date and text rather than a separate removal call.
        /// </summary>
        private void AfgodkendBefore()
        {
            var currow = GetSelectedRow();
            if (currow == null) return;
            if (Dialogs.QuestionBox(string.Format("Ønsker du at fjerne boligberegningskontrol godkendelsen for selskab {0} ejendom {1}", currow.selskab, currow.ejendom), "Fjern boligberegningskontrol godkendelse", MessageBoxButtons.OKCancel,
                                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
            {
                var egdl = _ejendomDisplayData.Where(ejd => ejd.selskab == currow.selskab && ejd.ejendom == currow.ejendom && ejd.aar == currow.aar && ejd.maaned == currow.maaned);
                foreach (var i in egdl)
                {
                    i.accept = null;
                    i.acceptaf = null;
                    i.accepttekst = null;
                }
                AcceptClass.SaveAcceptanceBefore(_unikdb, currow.selskab, currow.ejendom, null, null, null, currow.aar, currow.maaned);
            }
        }

        private void barButtonItem14_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Wired to "Rediger godkendelse" in the Boligberegningskontrol group.
            EditGodkendelseBefore();
        }

        private void barButtonItem15_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Wired to "Fjern godkendelse" in the Boligberegningskontrol group.
            AfgodkendBefore();
        }

        protected override void Dispose(bool disposing)
        {
            // The components container owns the two timers, so disposing it stops and releases
            // them.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout: view1 as the master view with embedded detail views, view2
        /// and view3 as banded views for the lease and tenant levels, the ribbon groups and
        /// filters, and the hidden progress overlay. It also sets infotimer to 5000 ms and
        /// layoutloadtimer to 400 ms. Note the event wiring: fjerngodkendbtn uses
        /// barButtonItem12_ItemClick, while barButtonItem12 uses barButtonItem12_ItemClick_1.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var resources = new ComponentResourceManager(typeof(AfstemningsListeForm));
            view2 = new BandedGridView();
            gridBand2 = new GridBand();
            datagridctrl1 = new GridControl();
            view1 = new GridView();
            ribbon = new RibbonControl();
            barButtonItem1 = new BarButtonItem();
            aaredt = new BarEditItem();
            repositoryItemTextEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            barButtonItem2 = new BarButtonItem();
            barButtonItem3 = new BarButtonItem();
            maanededt = new BarEditItem();
            repositoryItemImageComboBox1 = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            selskabCb = new BarEditItem();
            selskabercb = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            ejendomNrcb = new BarEditItem();
            ejendomcb = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            barButtonItem4 = new BarButtonItem();
            barButtonItem5 = new BarButtonItem();
            barButtonItem6 = new BarButtonItem();
            barButtonItem7 = new BarButtonItem();
            barButtonItem8 = new BarButtonItem();
            barButtonItem9 = new BarButtonItem();
            barButtonItem10 = new BarButtonItem();
            statuslbl = new BarStaticItem();
            fjerngodkendbtn = new BarButtonItem();
            barButtonItem11 = new BarButtonItem();
            barButtonItem12 = new BarButtonItem();
            barButtonItem13 = new BarButtonItem();
            barButtonItem14 = new BarButtonItem();
            barButtonItem15 = new BarButtonItem();
            ribbonPage1 = new RibbonPage();
            ribbonPageGroup1 = new RibbonPageGroup();
            ribbonPageGroup5 = new RibbonPageGroup();
            funktionergrp = new RibbonPageGroup();
            ribbonPageGroup4 = new RibbonPageGroup();
            ribbonPageGroup3 = new RibbonPageGroup();
            ribbonPageGroup2 = new RibbonPageGroup();
            administratoredt = new BarEditItem();
            repositoryItemImageComboBox2 = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            repositoryItemDateEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
            repositoryItemDateEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
            repositoryItemTextEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            repositoryItemComboBox1 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            repositoryItemLookUpEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
            repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            ribbonStatusBar = new RibbonStatusBar();
            view3 = new BandedGridView();
            gridBand3 = new GridBand();
            saveFileDialog = new SaveFileDialog();
            openFileDialog = new OpenFileDialog();
            infotimer = new System.Windows.Forms.Timer(components);
            layoutloadtimer = new System.Windows.Forms.Timer(components);
            progresspanel = new DevExpress.XtraEditors.PanelControl();
            tableLayoutPanel1 = new TableLayoutPanel();
            progressPanel1 = new DevExpress.XtraWaitForm.ProgressPanel();
            ((ISupportInitialize)view2).BeginInit();
            ((ISupportInitialize)datagridctrl1).BeginInit();
            ((ISupportInitialize)view1).BeginInit();
            ((ISupportInitialize)ribbon).BeginInit();
            ((ISupportInitialize)repositoryItemTextEdit1).BeginInit();
            ((ISupportInitialize)repositoryItemImageComboBox1).BeginInit();
            ((ISupportInitialize)selskabercb).BeginInit();
            ((ISupportInitialize)ejendomcb).BeginInit();
            ((ISupportInitialize)repositoryItemDateEdit1).BeginInit();
            ((ISupportInitialize)repositoryItemDateEdit1.CalendarTimeProperties).BeginInit();
            ((ISupportInitialize)repositoryItemDateEdit2).BeginInit();
            ((ISupportInitialize)repositoryItemDateEdit2.CalendarTimeProperties).BeginInit();
            ((ISupportInitialize)repositoryItemTextEdit2).BeginInit();
            ((ISupportInitialize)repositoryItemComboBox1).BeginInit();
            ((ISupportInitialize)repositoryItemImageComboBox2).BeginInit();
            ((ISupportInitialize)repositoryItemLookUpEdit1).BeginInit();
            ((ISupportInitialize)repositoryItemCheckEdit1).BeginInit();
            ((ISupportInitialize)view3).BeginInit();
            ((ISupportInitialize)progresspanel).BeginInit();
            progresspanel.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // view2
            view2.Bands.AddRange(new GridBand[] { gridBand2 });
            view2.ChildGridLevelName = "Level2";
            view2.GridControl = datagridctrl1;
            view2.Name = "view2";
            view2.OptionsBehavior.Editable = false;
            view2.OptionsDetail.DetailMode = DetailMode.Embedded;
            view2.OptionsDetail.ShowEmbeddedDetailIndent = DevExpress.Utils.DefaultBoolean.True;
            view2.MasterRowEmpty += LjrView_MasterRowEmpty;
            // gridBand2
            gridBand2.Caption = "Lejemål";
            gridBand2.Name = "gridBand2";
            gridBand2.VisibleIndex = 0;
            // datagridctrl1
            datagridctrl1.Dock = DockStyle.Fill;
            datagridctrl1.Location = new System.Drawing.Point(0, 122);
            datagridctrl1.MainView = view1;
            datagridctrl1.MenuManager = ribbon;
            datagridctrl1.Name = "datagridctrl1";
            datagridctrl1.Size = new System.Drawing.Size(1485, 573);
            datagridctrl1.TabIndex = 5;
            datagridctrl1.ViewCollection.AddRange(new BaseView[] { view1, view3, view2 });
            datagridctrl1.ViewRegistered += datagridctrl1_ViewRegistered;
            // view1
            view1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            view1.ChildGridLevelName = "Level1";
            view1.GridControl = datagridctrl1;
            view1.Name = "view1";
            view1.OptionsBehavior.Editable = false;
            view1.OptionsDetail.DetailMode = DetailMode.Embedded;
            view1.OptionsDetail.ShowEmbeddedDetailIndent = DevExpress.Utils.DefaultBoolean.True;
            view1.MasterRowGetRelationDisplayCaption += view1_MasterRowGetRelationDisplayCaption;
            view1.PopupMenuShowing += view1_PopupMenuShowing;
            // ribbon
            ribbon.ExpandCollapseItem.Id = 0;
            ribbon.Items.AddRange(new BarItem[] {
                ribbon.ExpandCollapseItem,
                ribbon.SearchEditItem,
                barButtonItem1,
                aaredt,
                barButtonItem2,
                barButtonItem3,
                maanededt,
                selskabCb,
                ejendomNrcb,
                administratoredt,
                barButtonItem4,
                barButtonItem5,
                barButtonItem6,
                barButtonItem7,
                barButtonItem8,
                barButtonItem9,
                barButtonItem10,
                statuslbl,
                fjerngodkendbtn,
                barButtonItem11,
                barButtonItem12,
                barButtonItem13,
                barButtonItem14,
                barButtonItem15});
            ribbon.Location = new System.Drawing.Point(0, 0);
            ribbon.MaxItemId = 33;
            ribbon.Name = "ribbon";
            ribbon.Pages.AddRange(new RibbonPage[] { ribbonPage1 });
            ribbon.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
                repositoryItemDateEdit1,
                repositoryItemDateEdit2,
                repositoryItemTextEdit1,
                repositoryItemTextEdit2,
                repositoryItemComboBox1,
                repositoryItemImageComboBox1,
                repositoryItemImageComboBox2,
                selskabercb,
                ejendomcb,
                repositoryItemLookUpEdit1,
                repositoryItemCheckEdit1});
            ribbon.ShowApplicationButton = DevExpress.Utils.DefaultBoolean.False;
            ribbon.ShowDisplayOptionsMenuButton = DevExpress.Utils.DefaultBoolean.False;
            ribbon.ShowExpandCollapseButton = DevExpress.Utils.DefaultBoolean.False;
            ribbon.ShowPageHeadersMode = ShowPageHeadersMode.Hide;
            ribbon.ShowToolbarCustomizeItem = false;
            ribbon.Size = new System.Drawing.Size(1485, 122);
            ribbon.StatusBar = ribbonStatusBar;
            ribbon.Toolbar.ShowCustomizeItem = false;
            // barButtonItem1
            barButtonItem1.Caption = "Hent";
            barButtonItem1.Id = 3;
            barButtonItem1.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem1.ImageOptions.SvgImage");
            barButtonItem1.Name = "barButtonItem1";
            barButtonItem1.ItemClick += barButtonItem1_ItemClick;
            // aaredt
            aaredt.Caption = "År       ";
            aaredt.Edit = repositoryItemTextEdit1;
            aaredt.EditWidth = 100;
            aaredt.Id = 4;
            aaredt.Name = "aaredt";
            // repositoryItemTextEdit1
            repositoryItemTextEdit1.AutoHeight = false;
            repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
            // barButtonItem2
            barButtonItem2.Caption = "Gem";
            barButtonItem2.Id = 7;
            barButtonItem2.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem2.ImageOptions.SvgImage");
            barButtonItem2.Name = "barButtonItem2";
            barButtonItem2.ItemClick += barButtonItem2_ItemClick;
            // barButtonItem3
            barButtonItem3.Caption = "Hent";
            barButtonItem3.Id = 8;
            barButtonItem3.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem3.ImageOptions.SvgImage");
            barButtonItem3.Name = "barButtonItem3";
            barButtonItem3.ItemClick += barButtonItem3_ItemClick;
            // maanededt
            maanededt.Caption = "Måned";
            maanededt.Edit = repositoryItemImageComboBox1;
            maanededt.EditWidth = 100;
            maanededt.Id = 9;
            maanededt.Name = "maanededt";
            // repositoryItemImageComboBox1
            repositoryItemImageComboBox1.AutoHeight = false;
            repositoryItemImageComboBox1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            repositoryItemImageComboBox1.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Alle", null, -1),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Januar", 1, -1),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Februar", 2, -1),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Marts", 3, -1),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("April", 4, -1),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Maj", 5, -1),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Juni", 6, -1),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Juli", 7, -1),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("August", 8, -1),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("September", 9, -1),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Oktober", 10, -1),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("November", 11, -1),
                new DevExpress.XtraEditors.Controls.ImageComboBoxItem("December", 12, -1)});
            repositoryItemImageComboBox1.Name = "repositoryItemImageComboBox1";
            // selskabCb
            selskabCb.Caption = "Selskab    ";
            selskabCb.Edit = selskabercb;
            selskabCb.EditWidth = 250;
            selskabCb.Id = 10;
            selskabCb.Name = "selskabCb";
            // selskabercb
            selskabercb.AutoHeight = false;
            selskabercb.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            selskabercb.Name = "selskabercb";
            selskabercb.SelectedIndexChanged += selskabercb_SelectedIndexChanged;
            // ejendomNrcb
            ejendomNrcb.Caption = "Ejendom  ";
            ejendomNrcb.Edit = ejendomcb;
            ejendomNrcb.EditWidth = 250;
            ejendomNrcb.Id = 11;
            ejendomNrcb.Name = "ejendomNrcb";
            // ejendomcb
            ejendomcb.AutoHeight = false;
            ejendomcb.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            ejendomcb.Name = "ejendomcb";
            // administratoredt
            administratoredt.Caption = "Administrator";
            administratoredt.Edit = repositoryItemImageComboBox2;
            administratoredt.EditWidth = 250;
            administratoredt.Id = 53;
            administratoredt.Name = "administratoredt";
            // repositoryItemImageComboBox2
            repositoryItemImageComboBox2.AutoHeight = false;
            repositoryItemImageComboBox2.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            repositoryItemImageComboBox2.Name = "repositoryItemImageComboBox2";
            // barButtonItem4
            barButtonItem4.Caption = "Excel";
            barButtonItem4.Id = 13;
            barButtonItem4.ImageOptions.Image = (System.Drawing.Image)resources.GetObject("barButtonItem4.ImageOptions.Image");
            barButtonItem4.ImageOptions.LargeImage = (System.Drawing.Image)resources.GetObject("barButtonItem4.ImageOptions.LargeImage");
            barButtonItem4.Name = "barButtonItem4";
            barButtonItem4.ItemClick += barButtonItem4_ItemClick;
            // barButtonItem5
            barButtonItem5.Caption = "Pdf";
            barButtonItem5.Id = 14;
            barButtonItem5.ImageOptions.Image = (System.Drawing.Image)resources.GetObject("barButtonItem5.ImageOptions.Image");
            barButtonItem5.ImageOptions.LargeImage = (System.Drawing.Image)resources.GetObject("barButtonItem5.ImageOptions.LargeImage");
            barButtonItem5.Name = "barButtonItem5";
            barButtonItem5.ItemClick += barButtonItem5_ItemClick;
            // barButtonItem6
            barButtonItem6.Caption = "Rtf";
            barButtonItem6.Id = 15;
            barButtonItem6.ImageOptions.Image = (System.Drawing.Image)resources.GetObject("barButtonItem6.ImageOptions.Image");
            barButtonItem6.ImageOptions.LargeImage = (System.Drawing.Image)resources.GetObject("barButtonItem6.ImageOptions.LargeImage");
            barButtonItem6.Name = "barButtonItem6";
            barButtonItem6.ItemClick += barButtonItem6_ItemClick;
            // barButtonItem7
            barButtonItem7.Caption = "Vis udskrift";
            barButtonItem7.Id = 16;
            barButtonItem7.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem7.ImageOptions.SvgImage");
            barButtonItem7.Name = "barButtonItem7";
            barButtonItem7.ItemClick += barButtonItem7_ItemClick;
            // barButtonItem8
            barButtonItem8.Caption = "Udskriv";
            barButtonItem8.Id = 17;
            barButtonItem8.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem8.ImageOptions.SvgImage");
            barButtonItem8.Name = "barButtonItem8";
            barButtonItem8.ItemClick += barButtonItem8_ItemClick;
            // barButtonItem9
            barButtonItem9.Caption = "Html";
            barButtonItem9.Id = 18;
            barButtonItem9.ImageOptions.Image = (System.Drawing.Image)resources.GetObject("barButtonItem9.ImageOptions.Image");
            barButtonItem9.ImageOptions.LargeImage = (System.Drawing.Image)resources.GetObject("barButtonItem9.ImageOptions.LargeImage");
            barButtonItem9.Name = "barButtonItem9";
            barButtonItem9.ItemClick += barButtonItem9_ItemClick;
            // barButtonItem10
            barButtonItem10.Caption = "Word";
            barButtonItem10.Id = 19;
            barButtonItem10.ImageOptions.Image = (System.Drawing.Image)resources.GetObject("barButtonItem10.ImageOptions.Image");
            barButtonItem10.ImageOptions.LargeImage = (System.Drawing.Image)resources.GetObject("barButtonItem10.ImageOptions.LargeImage");
            barButtonItem10.Name = "barButtonItem10";
            barButtonItem10.ItemClick += barButtonItem10_ItemClick;
            // statuslbl
            statuslbl.Id = 20;
            statuslbl.Name = "statuslbl";
            // fjerngodkendbtn
            fjerngodkendbtn.Caption = "Fjern godkendelse";
            fjerngodkendbtn.Id = 22;
            fjerngodkendbtn.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("fjerngodkendbtn.ImageOptions.SvgImage");
            fjerngodkendbtn.Name = "fjerngodkendbtn";
            fjerngodkendbtn.ItemClick += barButtonItem12_ItemClick;
            // barButtonItem11
            barButtonItem11.Caption = "Rediger godkendelse";
            barButtonItem11.Id = 28;
            barButtonItem11.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem11.ImageOptions.SvgImage");
            barButtonItem11.Name = "barButtonItem11";
            barButtonItem11.ItemClick += barButtonItem11_ItemClick;
            // barButtonItem12
            barButtonItem12.Caption = "Rediger";
            barButtonItem12.Id = 29;
            barButtonItem12.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem12.ImageOptions.SvgImage");
            barButtonItem12.Name = "barButtonItem12";
            barButtonItem12.ItemClick += barButtonItem12_ItemClick_1;
            // barButtonItem13
            barButtonItem13.Caption = "Fjern";
            barButtonItem13.Id = 30;
            barButtonItem13.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem13.ImageOptions.SvgImage");
            barButtonItem13.Name = "barButtonItem13";
            barButtonItem13.ItemClick += barButtonItem13_ItemClick;
            // barButtonItem14
            barButtonItem14.Caption = "Rediger godkendelse";
            barButtonItem14.Id = 31;
            barButtonItem14.ImageOptions.SvgImage = Properties.Resources.editnames;
            barButtonItem14.Name = "barButtonItem14";
            barButtonItem14.ItemClick += barButtonItem14_ItemClick;
            // barButtonItem15
            barButtonItem15.Caption = "Fjern godkendelse";
            barButtonItem15.Id = 32;
            barButtonItem15.ImageOptions.SvgImage = Properties.Resources.bo_rules1;
            barButtonItem15.Name = "barButtonItem15";
            barButtonItem15.ItemClick += barButtonItem15_ItemClick;
            // ribbonPage1
            ribbonPage1.Groups.AddRange(new RibbonPageGroup[] {
                ribbonPageGroup1,
                ribbonPageGroup5,
                funktionergrp,
                ribbonPageGroup4,
                ribbonPageGroup3,
                ribbonPageGroup2});
            ribbonPage1.Name = "ribbonPage1";
            ribbonPage1.Text = "Afgrænsning";
            // ribbonPageGroup1
            ribbonPageGroup1.ItemLinks.Add(selskabCb);
            ribbonPageGroup1.ItemLinks.Add(ejendomNrcb);
            ribbonPageGroup1.ItemLinks.Add(administratoredt);
            ribbonPageGroup1.ItemLinks.Add(aaredt, true);
            ribbonPageGroup1.ItemLinks.Add(maanededt);
            ribbonPageGroup1.ItemLinks.Add(barButtonItem1);
            ribbonPageGroup1.Name = "ribbonPageGroup1";
            ribbonPageGroup1.Text = "Afgrænsning";
            // ribbonPageGroup5
            ribbonPageGroup5.ItemLinks.Add(barButtonItem14);
            ribbonPageGroup5.ItemLinks.Add(barButtonItem15);
            ribbonPageGroup5.Name = "ribbonPageGroup5";
            ribbonPageGroup5.Text = "Boligberegningskontrol";
            // funktionergrp
            funktionergrp.ItemLinks.Add(barButtonItem11, true);
            funktionergrp.ItemLinks.Add(fjerngodkendbtn);
            funktionergrp.Name = "funktionergrp";
            funktionergrp.Text = "Opkrævningskontrol";
            // ribbonPageGroup4
            ribbonPageGroup4.ItemLinks.Add(barButtonItem12);
            ribbonPageGroup4.ItemLinks.Add(barButtonItem13);
            ribbonPageGroup4.Name = "ribbonPageGroup4";
            ribbonPageGroup4.Text = "Kommentar";
            // ribbonPageGroup3
            ribbonPageGroup3.ItemLinks.Add(barButtonItem4);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem5);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem10);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem6);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem9);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem7, true);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem8);
            ribbonPageGroup3.Name = "ribbonPageGroup3";
            ribbonPageGroup3.Text = "Export";
            // ribbonPageGroup2
            ribbonPageGroup2.ItemLinks.Add(barButtonItem2);
            ribbonPageGroup2.ItemLinks.Add(barButtonItem3);
            ribbonPageGroup2.Name = "ribbonPageGroup2";
            ribbonPageGroup2.Text = "Layout";
            ribbonPageGroup2.Visible = false;
            // repositoryItemDateEdit1
            repositoryItemDateEdit1.AutoHeight = false;
            repositoryItemDateEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            repositoryItemDateEdit1.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            repositoryItemDateEdit1.Name = "repositoryItemDateEdit1";
            // repositoryItemDateEdit2
            repositoryItemDateEdit2.AutoHeight = false;
            repositoryItemDateEdit2.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            repositoryItemDateEdit2.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            repositoryItemDateEdit2.Name = "repositoryItemDateEdit2";
            // repositoryItemTextEdit2
            repositoryItemTextEdit2.AutoHeight = false;
            repositoryItemTextEdit2.Name = "repositoryItemTextEdit2";
            // repositoryItemComboBox1
            repositoryItemComboBox1.AutoHeight = false;
            repositoryItemComboBox1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            repositoryItemComboBox1.Items.AddRange(new object[] {
                "Januar",
                "Februar",
                "Marts",
                "April",
                "Maj",
                "Juni",
                "Juli",
                "August",
                "September",
                "Oktober",
                "November",
                "December"});
            repositoryItemComboBox1.Name = "repositoryItemComboBox1";
            // repositoryItemLookUpEdit1
            repositoryItemLookUpEdit1.AutoHeight = false;
            repositoryItemLookUpEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            repositoryItemLookUpEdit1.Name = "repositoryItemLookUpEdit1";
            // repositoryItemCheckEdit1
            repositoryItemCheckEdit1.AutoHeight = false;
            repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            // ribbonStatusBar
            ribbonStatusBar.ItemLinks.Add(statuslbl);
            ribbonStatusBar.Location = new System.Drawing.Point(0, 695);
            ribbonStatusBar.Name = "ribbonStatusBar";
            ribbonStatusBar.Ribbon = ribbon;
            ribbonStatusBar.Size = new System.Drawing.Size(1485, 31);
            // view3
            view3.Bands.AddRange(new GridBand[] { gridBand3 });
            view3.ChildGridLevelName = "Level2";
            view3.GridControl = datagridctrl1;
            view3.Name = "view3";
            view3.OptionsBehavior.Editable = false;
            // gridBand3
            gridBand3.Caption = "Lejer";
            gridBand3.Name = "gridBand3";
            gridBand3.VisibleIndex = 0;
            // saveFileDialog
            saveFileDialog.DefaultExt = "lay";
            saveFileDialog.Filter = "Layout fil|*.lay|Alle filer|*.*";
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.Title = "Gem layout";
            // openFileDialog
            openFileDialog.DefaultExt = "lay";
            openFileDialog.Filter = "Layout fil|*.lay|Alle filer|*.*";
            openFileDialog.Title = "Indlæs Layoutfil";
            // infotimer
            infotimer.Interval = 5000;
            infotimer.Tick += infotimer_Tick;
            // layoutloadtimer
            layoutloadtimer.Interval = 400;
            layoutloadtimer.Tick += layoutloadtimer_Tick;
            // progresspanel
            progresspanel.Controls.Add(tableLayoutPanel1);
            progresspanel.Location = new System.Drawing.Point(630, 328);
            progresspanel.Name = "progresspanel";
            progresspanel.Size = new System.Drawing.Size(225, 70);
            progresspanel.TabIndex = 12;
            progresspanel.Visible = false;
            // tableLayoutPanel1
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(progressPanel1, 0, 0);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(2, 2);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.Padding = new Padding(0, 14, 0, 14);
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new System.Drawing.Size(221, 66);
            tableLayoutPanel1.TabIndex = 2;
            // progressPanel1
            progressPanel1.Appearance.BackColor = System.Drawing.Color.Transparent;
            progressPanel1.Appearance.Options.UseBackColor = true;
            progressPanel1.AppearanceCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            progressPanel1.AppearanceCaption.Options.UseFont = true;
            progressPanel1.AppearanceDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            progressPanel1.AppearanceDescription.Options.UseFont = true;
            progressPanel1.BarAnimationElementThickness = 2;
            progressPanel1.Dock = DockStyle.Fill;
            progressPanel1.ImageHorzOffset = 20;
            progressPanel1.Location = new System.Drawing.Point(0, 17);
            progressPanel1.Margin = new Padding(0, 3, 0, 3);
            progressPanel1.Name = "progressPanel1";
            progressPanel1.Size = new System.Drawing.Size(221, 32);
            progressPanel1.TabIndex = 0;
            progressPanel1.Text = "progressPanel1";
            // AfstemningsListeForm
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1485, 726);
            Controls.Add(progresspanel);
            Controls.Add(datagridctrl1);
            Controls.Add(ribbonStatusBar);
            Controls.Add(ribbon);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "AfstemningsListeForm";
            Ribbon = ribbon;
            StatusBar = ribbonStatusBar;
            Text = "Godkendelser";
            Resize += AfstemningsListeForm_Resize;
            ((ISupportInitialize)view2).EndInit();
            ((ISupportInitialize)datagridctrl1).EndInit();
            ((ISupportInitialize)view1).EndInit();
            ((ISupportInitialize)ribbon).EndInit();
            ((ISupportInitialize)repositoryItemTextEdit1).EndInit();
            ((ISupportInitialize)repositoryItemImageComboBox1).EndInit();
            ((ISupportInitialize)repositoryItemImageComboBox2).EndInit();
            ((ISupportInitialize)selskabercb).EndInit();
            ((ISupportInitialize)ejendomcb).EndInit();
            ((ISupportInitialize)repositoryItemDateEdit1.CalendarTimeProperties).EndInit();
            ((ISupportInitialize)repositoryItemDateEdit1).EndInit();
            ((ISupportInitialize)repositoryItemDateEdit2.CalendarTimeProperties).EndInit();
            ((ISupportInitialize)repositoryItemDateEdit2).EndInit();
            ((ISupportInitialize)repositoryItemTextEdit2).EndInit();
            ((ISupportInitialize)repositoryItemComboBox1).EndInit();
            ((ISupportInitialize)repositoryItemLookUpEdit1).EndInit();
            ((ISupportInitialize)repositoryItemCheckEdit1).EndInit();
            ((ISupportInitialize)view3).EndInit();
            ((ISupportInitialize)progresspanel).EndInit();
            progresspanel.ResumeLayout(false);
            progresspanel.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
