/*
 * Lists approval records by company, property, year and month, loaded from a SQL query built from
 * the ribbon filters and shown as a three-level master-detail grid. The constructor fills the
 * company, property and administrator pickers from the database. The fetch button runs HentData,
 * which reads flat rows, groups them in MakeDataTree into property groups with lease and tenant
 * children, and binds the result. Two pairs of ribbon commands edit or clear either the godkendt
 * or the accept approval for the focused row: each changes every loaded group of that property and
 * month in memory, then writes through AcceptClass. Other commands export or print the grid, save
 * or restore its layout, and open the focused row's entity through BririZaKald.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPivotGrid;
using DevExpress.XtraPrinting;
using DevExpress.XtraWaitForm;
using DevExpress.Export;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Views.BandedGrid;
using KonvBririZaToolbox.Bolig4Integration;
using KonvBririZaToolbox.Db;
using KonvBririZaToolbox.Kode;
using Opkraevningstjek.Classes;
using Opkraevningstjek.DisplayClasses;
using KonvToolbox;
using KonvUiToolbox;

namespace Opkraevningstjek
{
    public class AfstemningsListeFormTjek : RibbonForm
    {
        /// <summary>
        /// Built from Program.DbId. Supplies both the open connection used by the synchronous
        /// lookups and the connection string used by the async fetch and by Koder.
        /// </summary>
        private readonly BririZaDatabase _unikdb;

        /// <summary>
        /// Flat rows from the last fetch, one per query row. It is null until the first fetch;
        /// MakeDataTree reads it.
        /// </summary>
        private List<GenerelGodkendelsesData> _displayData;
        /// <summary>
        /// The grid's data source: one entry per distinct company, property, year, month and
        /// status, with leases and tenants nested inside. The same list instance is cleared and
        /// refilled on each fetch, so the edit commands change objects the grid is already bound
        /// to.
        /// </summary>
        private readonly List<GenerelGodkendelsesData> _godkendelsesDisplayData = new List<GenerelGodkendelsesData>();

        /// <summary>
        /// LavKolonner builds the top-level grid columns from this list after CreateDisplayFields
        /// refills it.
        /// </summary>
        private readonly List<GridDisplayField> _generelGodkendelsedisplayFields = new List<GridDisplayField>();
        private readonly List<GridDisplayField> _lmldisplayFields = new List<GridDisplayField>();
        private readonly List<GridDisplayField> _ljrdisplayFields = new List<GridDisplayField>();

        /// <summary>
        /// Shared by every Print call; each call attaches a new link to it.
        /// </summary>
        private readonly PrintingSystem _ps = new PrintingSystem();

        private PrintableComponentLink _pcl;
        
        /// <summary>
        /// Companies and properties are loaded once in the constructor. VisEjendomme filters
        /// _ejendomme in memory when the company changes, so changing the picker sends no new
        /// query.
        /// </summary>
        private List<SelskabData> _selskaber;
        private List<EjendomData> _ejendomme;
        
        /// <summary>
        /// InitializeComponent must run first, because the Get methods add items to its editors,
        /// and _unikdb must exist before any lookup runs.
        /// </summary>
        public AfstemningsListeFormTjek()
        {
            InitializeComponent();
            _unikdb = new BririZaDatabase(Program.DbId);


            GetSelskaber();
            GetEjendomme();
            GetInitialer();

            SetProgressPosition();
        }

        private void UpdateLayout(string filename)
        {
        }
        
        /// <summary>
        /// Row mapper passed to BririZaDatabase.GetData. It reads by position: column 0 is the
        /// company number, 1 the property number and 2 the name.
        /// </summary>
        private EjendomData LaesEjendomData(SqlDataReader dataReader)
        {
            var retVal = new EjendomData
            {
                SelskabNr = dataReader.GetFieldValue<int>(0),
                EjendomNr = dataReader.GetFieldValue<int>(1),
                EjendomNavn = dataReader.GetFieldValue<string>(2)
            };

            return retVal;
        }


        private void GetEjendomme()
        {
            // Read once; VisEjendomme later filters this cached list by company.
            _ejendomme = BririZaDatabase.GetData(_unikdb.DbConnection, DbClass.GetEjendomSql(), LaesEjendomData);
        }

        /// <summary>
        /// Rebuilds the property picker from the cached list for the chosen company. With no
        /// company chosen it returns early, and the picker keeps its previous items.
        /// </summary>
        private void VisEjendomme()
        {
            if(selskabCb.EditValue == null) return;
            // The editor value is the SelskabNr int stored in the chosen item, so Convert.ToInt32
            // just unboxes it.
            var selskabNr = Convert.ToInt32(selskabCb.EditValue);

            var data = _ejendomme.Where(e => e.SelskabNr == selskabNr);


            ejendomcb.Items.Clear();


            // "Alle" goes first with a null Value, so choosing it sets the property filter to null
            // when HentData builds the SQL.
            ImageComboBoxItem item = new ImageComboBoxItem("Alle") { Value = null };
            ejendomcb.Items.Add(item);

            foreach (var i in data)
            {
                // The text joins number and name, so property 12 shows as "12 " followed by its
                // name, while the item's value stays the int 12.
                item = new ImageComboBoxItem($"{i.EjendomNr} {i.EjendomNavn}") { Value = i.EjendomNr };
                ejendomcb.Items.Add(item);
            }
        }
        
        /// <summary>
        /// Column 0 is the company number and column 1 the name.
        /// </summary>
        private SelskabData LaesSelskabData(SqlDataReader dataReader)
        {
            var retVal = new SelskabData
            {
                SelskabNr = dataReader.GetFieldValue<int>(0),
                SelskabNavn = dataReader.GetFieldValue<string>(1),
            };

            return retVal;
        }
        
        /// <summary>
        /// "Alle" with a null Value comes first, then one item per company, whose value is its
        /// number.
        /// </summary>
        private void GetSelskaber()
        {
            _selskaber = BririZaDatabase.GetData(_unikdb.DbConnection, DbClass.GetSelskabSql(), LaesSelskabData);

            ImageComboBoxItem item = new ImageComboBoxItem("Alle") { Value = null };
            selskabercb.Items.Add(item);

            foreach (var i in _selskaber)
            {
                item = new ImageComboBoxItem($"{i.SelskabNr} {i.SelskabNavn}") { Value = i.SelskabNr };
                selskabercb.Items.Add(item);
            }

        }

        /// <summary>
        /// Runs on every fetch. Each list is cleared first, so repeated fetches do not add
        /// duplicate fields. The first name in each entry must match a property of the bound data
        /// class. Year and month entries are marked as not shown by default. Every call passes an
        /// empty format string, so AddField leaves the format unset.
        /// </summary>
        private void CreateDisplayFields()
        {
            _generelGodkendelsedisplayFields.Clear();
            AddField(_generelGodkendelsedisplayFields, "godkendelsesstatus", "Godkendelsesstatus",350, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "administrator", "Administrator",50, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "selskab", "Selskabnr", 50, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "ejendom", "Ejendomnr", 50, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "godkendt", "Godkendt dato", 50, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "godkendtaf", "Godkendt af", 50, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "godkendttekst", "Kommentar", 350, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "accept", "Accept dato", 50, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "acceptaf", "Accept af", 50, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "accepttekst", "Accept tekst", 350, true, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "aar", "År", 50, false, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "maaned", "Månednr", 50, false, FormatType.None, "");
            AddField(_generelGodkendelsedisplayFields, "maanedtekst", "Måned", 50, false, FormatType.None, "");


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

        /// <summary>
        /// Groups the flat rows into three levels. A top-level group is keyed by company, property,
        /// year, month and status. A lease child is keyed by lease within its group, and a tenant
        /// child by tenant within its lease. Rows that share a key merge into one node.
        /// </summary>
        private void MakeDataTree()
        {
            _godkendelsesDisplayData.Clear();

            //Genrer datastruktur
            foreach (var li in _displayData)
            {
                var sel = li.selskab;
                var ejd = li.ejendom;
                var status = li.godkendelsesstatus;
                var aar = li.aar;
                var maaned = li.maaned;

                // Linear search of the groups built so far; null means this key has not been seen
                // yet.
                GenerelGodkendelsesData ejendomData = _godkendelsesDisplayData.FirstOrDefault(se => se.selskab == sel && se.ejendom == ejd && se.aar == aar && se.maaned == maaned && se.godkendelsesstatus == status);
                if (ejendomData == null)
                {
                    // Only the row that creates a group fills these fields. Approval and
                    // acceptance values are copied only when that row has no lease, meaning it is
                    // a property-level row; a lease row leaves them empty. A later row with the
                    // same key does not overwrite them.
                    ejendomData = new GenerelGodkendelsesData
                    {
                        aar = li.aar,
                        maaned = li.maaned,
                        maanedtekst = li.maanedtekst,
                        godkendtaf = li.lejemaal == null ? li.godkendtaf : "",
                        godkendt = li.lejemaal == null ? li.godkendt : null,
                        godkendttekst = li.lejemaal == null ? li.godkendttekst : "",
                        acceptaf = li.lejemaal == null ? li.acceptaf : "",
                        accept = li.lejemaal == null ? li.accept : null,
                        accepttekst = li.lejemaal == null ? li.accepttekst : "",
                        administrator = li.administrator,
                        ejendom = li.ejendom,
                        selskab = li.selskab,
                        boligposid = li.boligposid,
                        godkendelsesstatus = li.godkendelsesstatus
                    };
                    _godkendelsesDisplayData.Add(ejendomData);
                }

                // Rows with a lease also add or reuse a lease child under the group found above.
                if (li.lejemaal != null)
                {
                    var lml = li.lejemaal ?? 0;
                    var lmlRow = ejendomData.Lejemaal.FirstOrDefault(se => se.selskab == sel && se.ejendom == ejd && se.lejemaal == lml);
                    if (lmlRow == null)
                    {
                        // The lease's comment fields come only from a row that has no tenant,
                        // which is the lease-level row; a tenant row creates the lease with blank
                        // comments.
                        lmlRow = new LejemaalGodkendelseData
                        {
                            Kommentaraf = li.lejer == null ? li.godkendtaf : "",
                            Kommentardato = li.lejer == null ? li.godkendt : null,
                            Kommentar = li.lejer == null ? li.godkendttekst : "",
                            aar = li.aar,
                            maaned = li.maaned,
                            maanedtekst = li.maanedtekst,
                            lejemaal = li.lejemaal ?? 0,
                            ejendom = li.ejendom,
                            selskab = li.selskab
                        };
                        ejendomData.Lejemaal.Add(lmlRow);
                    }

                    // A tenant row adds its own child, copying that row's approval values as the
                    // tenant's comment.
                    if (li.lejer != null)
                    {
                        var ljr = li.lejer ?? 0;
                        var ljrRow = lmlRow.Lejer.FirstOrDefault(se => se.selskab == sel && se.ejendom == ejd && se.lejemaal == lml && se.lejer == ljr);
                        if (ljrRow == null)
                        {
                            ljrRow = new LejerGodkendelseData
                            {
                                aar = li.aar,
                                Kommentaraf = li.godkendtaf,
                                Kommentardato = li.godkendt,
                                maaned = li.maaned,
                                maanedtekst = li.maanedtekst,
                                Kommentar = li.godkendttekst,
                                lejer = li.lejer ?? 0,
                                lejemaal = li.lejemaal ?? 0,
                                ejendom = li.ejendom,
                                selskab = li.selskab
                            };
                            lmlRow.Lejer.Add(ljrRow);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Opens its own connection, so it can run without touching the form's shared DbConnection.
        /// Columns are read by position: 0 status, 1 administrator, 2 company, 3 property, 4 lease,
        /// 5 tenant, 6 year, 7 month, 8 approved by, 9 approved date, 10 approved text, 11 accepted
        /// by, 12 accepted date, 13 accepted text, 14 boligposid.
        /// </summary>
        public static async Task<List<GenerelGodkendelsesData>> GetGodkendelseDisplayData(string connectionstring, string sql)
        {
            using (var connection = new SqlConnection(connectionstring))
            {
                var retdata = new List<GenerelGodkendelsesData>();

                await connection.OpenAsync();
                using (var command = new SqlCommand(sql, connection))
                {
                    // A CommandTimeout of 0 lets the query run with no time limit.
                    command.CommandTimeout = 0;
                    using (var dataReader = await command.ExecuteReaderAsync())
                        while (await dataReader.ReadAsync())
                        {
                            var data = new GenerelGodkendelsesData
                            {
                                administrator = dataReader.GetFieldValue<string>(1),
                                selskab = dataReader.GetFieldValue<int>(2),
                                ejendom = dataReader.GetFieldValue<int>(3)
                            };

                            // A null column is skipped, and the field keeps its default; a missing
                            // year stays 0, which Valgt later treats as "none".
                            if (!Convert.IsDBNull(dataReader[6]))
                                data.aar = dataReader.GetFieldValue<int>(6);

                            if (!Convert.IsDBNull(dataReader[7]))
                            {
                                data.maaned = dataReader.GetFieldValue<int>(7);
                                // The year 2010 only serves to build a valid date for formatting.
                                // For example, month 3 formats as "marts" under da-DK. A month
                                // outside 1 to 12 makes the DateTime constructor throw
                                // ArgumentOutOfRangeException, which ends the fetch and reaches
                                // the error box in the fetch button's handler.
                                data.maanedtekst = new DateTime(2010, data.maaned, 1).ToString("MMMM", new System.Globalization.CultureInfo("da-DK"));
                            }

                            if (!Convert.IsDBNull(dataReader[4]))
                                data.lejemaal = dataReader.GetFieldValue<int>(4);

                            if (!Convert.IsDBNull(dataReader[5]))
                                data.lejer = dataReader.GetFieldValue<int>(5);

                            if (!Convert.IsDBNull(dataReader[10]))
                                data.godkendttekst = dataReader.GetFieldValue<string>(10);

                            if (!Convert.IsDBNull(dataReader[8]))
                                data.godkendtaf = dataReader.GetFieldValue<string>(8);

                            if (!Convert.IsDBNull(dataReader[9]))
                                data.godkendt = dataReader.GetFieldValue<DateTime>(9);

                            if (!Convert.IsDBNull(dataReader[11]))
                                data.acceptaf = dataReader.GetFieldValue<string>(11);

                            if (!Convert.IsDBNull(dataReader[12]))
                                data.accept = dataReader.GetFieldValue<DateTime>(12);

                            if (!Convert.IsDBNull(dataReader[13]))
                                data.accepttekst = dataReader.GetFieldValue<string>(13);

                            if (!Convert.IsDBNull(dataReader[0]))
                                data.godkendelsesstatus = dataReader.GetFieldValue<string>(0);


                            if (!Convert.IsDBNull(dataReader[14]))
                                data.boligposid = dataReader.GetFieldValue<int>(14);

                            retdata.Add(data);
                        }
                }
                return retdata;
            }
        }

        /// <summary>
        /// The order matters: fields, then columns, then the SQL built from the five raw filter
        /// values (null where "Alle" is chosen), then the fetch, grouping and binding. The await
        /// keeps the UI responsive, and the code after it resumes on the UI thread, where the grid
        /// may be touched.
        /// </summary>
        private async Task HentData()
        {
            CreateDisplayFields();
            LavKolonner();

            string sql = DbClass.GetIkkeGodkendteEjendommeSQL(selskabCb.EditValue,ejendomNrcb.EditValue,aaredt.EditValue, maanededt.EditValue, administratoredt.EditValue);

            _displayData = await GetGodkendelseDisplayData(_unikdb.Connectionstring, sql);


            MakeDataTree();

            RefreshData();
        }

        /// <summary>
        /// Binding inside BeginUpdate and EndUpdate redraws the grid once. The try/finally makes
        /// sure EndUpdate runs even if binding throws.
        /// </summary>
        private void RefreshData()
        {
            datagridctrl1.BeginUpdate();
            view1.BeginUpdate();

            try
            {
                datagridctrl1.DataSource = _godkendelsesDisplayData;
                datagridctrl1.RefreshDataSource();
            }
            finally
            {
                view1.EndUpdate();
                datagridctrl1.EndUpdate();
            }

            // Hides key columns in the detail view of the first row and in that view's own first
            // detail. When no detail view exists for row 0, the cast yields null and this step is
            // skipped.
            var typedview = view1.GetDetailView(0, 0) as GridView;
            if (typedview != null)
            {
                typedview.Columns["selskab"].Visible = false;
                typedview.Columns["ejendom"].Visible = false;

                var typedview2 = typedview.GetDetailView(0, 0) as GridView;

                if (typedview2 != null)
                {
                    typedview2.Columns["selskab"].Visible = false;
                    typedview2.Columns["ejendom"].Visible = false;
                    typedview2.Columns["lejemaal"].Visible = false;
                }

            }

        }

        /// <summary>
        /// Columns are rebuilt from scratch on every fetch. Each is bound by field name, titled
        /// with the caption and shown.
        /// </summary>
        private void LavKolonner()
        {
            view1.Columns.Clear();
            foreach (var field in _generelGodkendelsedisplayFields)
            {
                var col = view1.Columns.AddField(field.DbFieldName);
                col.Visible = true;
                col.Caption = field.DisplayName;
            }
        }

        /// <summary>
        /// The format is set only when a format string is given; otherwise Formattype and
        /// FormatString keep their defaults.
        /// </summary>
        private void AddField(List<GridDisplayField> list, string dbname, string caption, int width, bool defaultVisible, FormatType format, string formatString)
        {
            GridDisplayField field = new GridDisplayField { DbFieldName = dbname, DisplayName = caption, Width = width, DefaultVisible = defaultVisible };
            if (!string.IsNullOrEmpty(formatString))
            {
                field.Formattype = format;
                field.FormatString = formatString;
            }
            list.Add(field);
        }

        /// <summary>
        /// An async void event handler. Because HentData is awaited inside the try, its exceptions
        /// land in the catch and are shown in an error box. The finally hides the progress panel
        /// whether the fetch succeeds or fails.
        /// </summary>
        private async void barButtonItem1_ItemClick(object sender, ItemClickEventArgs e)
        {
            progressPanel1.Caption = "Vent venligst";
            progressPanel1.Description = "Henter data...";
            progresspanel.Visible = true;

            try
            {
                await HentData();
                // The status text clears itself after infotimer's 5000 ms interval.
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

        /// <summary>
        /// Saves the top-level view's layout as XML to the chosen file. The Layout group holding
        /// this button is hidden in InitializeComponent.
        /// </summary>
        private void barButtonItem2_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
                view1.SaveLayoutToXml(saveFileDialog.FileName);
        }

        /// <summary>
        /// Restores a layout saved by the handler above.
        /// </summary>
        private void barButtonItem3_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (openFileDialog.ShowDialog() == DialogResult.OK)
                view1.RestoreLayoutFromXml(openFileDialog.FileName);
        }

        private void barButtonItem4_ItemClick(object sender, ItemClickEventArgs e)
        {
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
        /// The first switch picks the file extension, the second runs the matching exporter. An
        /// unknown value throws before any file name is made. Excel export uses WYSIWYG mode. The
        /// written path is then handed to ExportedFile.Open.
        /// </summary>
        public static void ExportPivotGridDialogExecute(ExportToPivotType aType, GridControl aGrid)
        {
            string ext;
            switch (aType)
            {
                case ExportToPivotType.EttExcel:
                    ext = "xlsx";
                    break;
                case ExportToPivotType.EttPdf:
                    ext = "pdf";
                    break;
                case ExportToPivotType.EttRtf:
                    ext = "rtf";
                    break;
                case ExportToPivotType.EttHtml:
                    ext = "html";
                    break;
                case ExportToPivotType.EttWord:
                    ext = "docx";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("aType");
            }
            // A fresh random name with the chosen extension, so each export goes to a new file.
            string path = KonvToolbox.PathHelper.GetRandomFileName(ext);
            switch (aType)
            {
                case ExportToPivotType.EttExcel:
                    PivotXlsxExportOptions options = new PivotXlsxExportOptions();
                    options.ExportType = ExportType.WYSIWYG;
                    aGrid.ExportToXlsx(path, options);
                    break;
                case ExportToPivotType.EttPdf:
                    aGrid.ExportToPdf(path);
                    break;
                case ExportToPivotType.EttRtf:
                    aGrid.ExportToRtf(path);
                    break;
                case ExportToPivotType.EttHtml:
                    aGrid.ExportToHtml(path);
                    break;
                case ExportToPivotType.EttWord:
                    aGrid.ExportToDocx(path);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("aType");
            }
            ExportedFile.Open(path);
        }


        /// <summary>
        /// Builds a new link on every call, so the output reflects the grid's current state:
        /// landscape, 50-unit margins on every side, A4 paper, page dialog enabled. A preview opens
        /// modally, owned by this form; otherwise the document prints directly.
        /// </summary>
        private void Print(bool apreview)
        {
            if (_ps == null) return;
            _pcl = new PrintableComponentLink(_ps)
            {
                Component = datagridctrl1,
                Landscape = true,
                Margins = { Left = 50, Right = 50, Top = 50, Bottom = 50 },
                EnablePageDialog = true
            };

            _pcl.CreateDocument();
            _pcl.PaperKind = System.Drawing.Printing.PaperKind.A4;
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

        /// <summary>
        /// Returns the top-level group at view1's focused row handle. The result is null when
        /// nothing is focused, and every caller checks for that.
        /// </summary>
        private GenerelGodkendelsesData GetSelectedRow()
        {
            return (GenerelGodkendelsesData)view1.GetRow(view1.FocusedRowHandle);
        }

        private void view1_PopupMenuShowing(object sender, DevExpress.XtraGrid.Views.Grid.PopupMenuShowingEventArgs e)
        {
            // As in AfstemningsListeForm, every menu item carries the view that raised the menu in Tag.
            var menu = new DXSubMenuItem("Naviger til...") { Tag = sender };
            // The click lambda passes its own sender, the menu item, to DoNaviger, which reads the
            // view from its Tag. Each entry also has a Ctrl shortcut.
            menu.Items.Add(new DXMenuItem("Selskab", (s, a) => DoNaviger(s, NavigateTo.Selskab)) { Shortcut = Shortcut.CtrlS, Tag = sender });
            menu.Items.Add(new DXMenuItem("Ejendom", (s, a) => DoNaviger(s, NavigateTo.Ejendom)) { Shortcut = Shortcut.CtrlE, Tag = sender });
            menu.Items.Add(new DXMenuItem("Lejemål", (s, a) => DoNaviger(s, NavigateTo.Lejemaal)) { Shortcut = Shortcut.CtrlM, Tag = sender });
            menu.Items.Add(new DXMenuItem("Lejer", (s, a) => DoNaviger(s, NavigateTo.Lejer)) { Shortcut = Shortcut.CtrlL, Tag = sender });
            e.Menu.Items.Add(menu);
        }

        /// <summary>
        /// Joins the focused row's keys with hyphens, in the depth the target needs. For example,
        /// company 5, property 12 and lease 3 give "5-12-3" for a lease.
        /// </summary>
        private void DoNaviger(object sender, NavigateTo whereto)
        {
            // The keys come from the focused row of the view that raised the menu.
            var view = (GridView)((DXMenuItem)sender).Tag;
            var selskab = view.GetFocusedRowCellValue("selskab");
            var ejendom = view.GetFocusedRowCellValue("ejendom");
            var lejemaal = view.GetFocusedRowCellValue("lejemaal");
            var lejer= view.GetFocusedRowCellValue("lejer");
         
            var ukald = new BririZaKald(Program.DbId);
            switch (whereto)
            {
                case NavigateTo.Selskab:
                    ukald.VisSelskab($"{selskab}");
                    break;
                case NavigateTo.Ejendom:
                    ukald.VisEjendom($"{selskab}-{ejendom}");
                    break;
                case NavigateTo.Lejemaal:
                    ukald.VisLejemaal($"{selskab}-{ejendom}-{lejemaal}");
                    break;
                case NavigateTo.Lejer:
                    ukald.VisLejer($"{selskab}-{ejendom}-{lejemaal}-{lejer}");
                    break;
                default:
                    // NavigateTo has exactly four values, all handled above, so this only catches
                    // an unexpected cast value.
                    throw new ArgumentOutOfRangeException(nameof(whereto), whereto, null);
            }

        }

        public enum ExportToPivotType
        {
            EttExcel, EttPdf, EttRtf, EttHtml, EttWord
        }

        private enum NavigateTo
        {
            Selskab, Ejendom, Lejemaal, Lejer
        }

        /// <summary>
        /// DoEvents lets the status label repaint at once. With autotimeout set, infotimer clears
        /// the text after 5000 ms.
        /// </summary>
        private void SetStatus(string info, bool autotimeout)
        {
            statuslbl.Caption = info;
            Application.DoEvents();
            if (autotimeout) infotimer.Start();

        }

        /// <summary>
        /// Stops first so it fires only once; SetStatus with false does not restart the timer.
        /// </summary>
        private void infotimer_Tick(object sender, EventArgs e)
        {
            infotimer.Stop();
            SetStatus("", false);
        }

        /// <summary>
        /// Asks for confirmation, clears the approval fields on the matching groups in memory, then
        /// removes the stored approval.
        /// </summary>
        private void Afgodkend()
        {
            var currow = GetSelectedRow();
            if (currow == null) return;

            if (Dialogs.QuestionBox($"Ønsker du at fjerne opkrævningskontrol godkendelsen for selskab {currow.selskab} ejendom {currow.ejendom}", "Fjern opkrævningskontrol godkendelse", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
            {
                // The change applies to every loaded group of the property in the focused row's
                // year and month, whatever its status, as the database call removes.
                var sellist = _godkendelsesDisplayData.Where(ejd => ejd.selskab == currow.selskab && ejd.ejendom == currow.ejendom && ejd.aar == currow.aar && ejd.maaned == currow.maaned);

                foreach (var se in sellist)
                {
                    se.godkendt = null;
                    se.godkendtaf = null;
                    se.godkendttekst = null;
                }
                // The removal is keyed by the focused row's company, property, year and month
                // exactly as loaded.
                AcceptClass.RemoveAcceptance(_unikdb, currow.selskab, currow.ejendom,currow.aar, currow.maaned);
            }
        }

        /// <summary>
        /// Runs only when AdminAdrFunk is non-zero. The editor's caption comes from that code's
        /// text, cut to 30 characters. The picker gets "Alle" plus one item per user, keyed by
        /// login. The current user is preselected when a key equals Program.Brugernavn, ignoring
        /// case; for example, "ABC" matches "abc".
        /// </summary>
        private void GetInitialer()
        {
            if (Program.ProgramIndstillinger.Data.AdminAdrFunk != 0)
            {
                var koder = new Koder(_unikdb.Connectionstring);
                var kode = koder.GetKoderByKodeId(Program.ProgramIndstillinger.Data.AdminAdrFunk);

                if (kode != null)
                    administratoredt.Caption = kode.KodeTekst.SafeSubstring(0, 30);

                var data = BririZaDatabase.GetData(_unikdb.DbConnection, DbClass.GetBrugerSql(Program.ProgramIndstillinger.Data.AdminAdrFunk), LaesBrugere);

                ImageComboBoxItem item = new ImageComboBoxItem("Alle") { Value = null };

                var standarduser = string.Empty;

                repositoryItemImageComboBox2.Items.Add(item);
                foreach (var i in data)
                {
                    item = new ImageComboBoxItem(i.Value) { Value = i.Key };
                    if (Program.Brugernavn.ToLower().Equals(i.Key.ToLower())) standarduser = i.Key;
                    repositoryItemImageComboBox2.Items.Add(item);
                }

                if (!string.IsNullOrEmpty(standarduser))
                    administratoredt.EditValue = standarduser;
            }

        }

        /// <summary>
        /// Column 0 is the stored key and column 1 the text shown in the picker.
        /// </summary>
        private KeyValuePair<string, string> LaesBrugere(SqlDataReader dataReader)
        {
            var data = dataReader.GetFieldValue<string>(0);
            var tekst = dataReader.GetFieldValue<string>(1);

            return new KeyValuePair<string, string>(data, tekst);
        }


        /// <summary>
        /// Opens the dialog prefilled with the stored approver, date (today when none) and comment.
        /// On OK, only the dialog's comment is used; the date is always today and the user is
        /// always Program.Brugernavn.
        /// </summary>
        private void EditGodkendelse()
        {
            var currow = GetSelectedRow();
            if (currow != null)
            {
                GodkendDlg gdlg = new GodkendDlg(currow.godkendtaf,currow.godkendt??DateTime.Today,currow.godkendttekst) {Text = "Rediger opkrævningskontrol godkendelse" };
                if (gdlg.ShowDialog()==DialogResult.OK)
                {
                    // Every loaded group of the same property and month gets the new approval,
                    // whatever its status.
                    var sellist = _godkendelsesDisplayData.Where(ejd => ejd.selskab == currow.selskab && ejd.ejendom == currow.ejendom && ejd.aar == currow.aar && ejd.maaned == currow.maaned);

                    foreach (var se in sellist)
                    {
                        se.godkendt = DateTime.Today;
                        se.godkendtaf = Program.Brugernavn;
                        se.godkendttekst = gdlg.Kommentar;

                        // The save runs once per matching group but always with the focused row's
                        // year, month and id, so the same record is written repeatedly.
                        AcceptClass.SaveAcceptance(_unikdb, currow.selskab, currow.ejendom, Program.Brugernavn, DateTime.Today, gdlg.Kommentar, Valgt(currow.aar, aaredt), Valgt(currow.maaned, maanededt), currow.boligposid ?? 0);
                    }
                }
            }
        }

        private void barButtonItem12_ItemClick(object sender, ItemClickEventArgs e)
        {
            Afgodkend();
        }

        /// <summary>The row's year or month; a property listed as "Ikke godkendt" has none, so the chosen one is used.</summary>
        private static int Valgt(int vaerdi, BarEditItem editor) => vaerdi != 0 ? vaerdi : Convert.ToInt32(editor.EditValue);


        private void LoadLayout()
        {
            UpdateLayout("godkendelse.lay");
        }


        /// <summary>
        /// Stops itself first, so each Start causes exactly one LoadLayout call.
        /// </summary>
        private void layoutloadtimer_Tick(object sender, EventArgs e)
        {
            layoutloadtimer.Stop();
            LoadLayout();
        }

        private void LjrView_MasterRowEmpty(object sender, MasterRowEmptyEventArgs e)
        {
        }

        /// <summary>
        /// Copies the picker's new value into the bar item directly, so VisEjendomme reads the new
        /// choice at once rather than waiting for the bar item to take the editor's value.
        /// </summary>
        private void selskabercb_SelectedIndexChanged(object sender, EventArgs e)
        {
            selskabCb.EditValue = ((DevExpress.XtraEditors.BaseEdit)sender).EditValue;
            VisEjendomme();
        }

        /// <summary>
        /// Sets the caption of the detail tab shown under each top-level row.
        /// </summary>
        private void view1_MasterRowGetRelationDisplayCaption(object sender, MasterRowGetRelationNameEventArgs e)
        {
            e.RelationName = "Lejemål";
        }

        private void barButtonItem11_ItemClick(object sender, ItemClickEventArgs e)
        {
            EditGodkendelse();
        }

        private void AfstemningsListeForm_Resize(object sender, EventArgs e)
        {
            SetProgressPosition();
        }

        /// <summary>
        /// Centres the progress panel on the form's outer size. It runs at construction and on
        /// every resize, so the panel stays centred.
        /// </summary>
        private void SetProgressPosition()
        {
            progresspanel.Left = Width / 2 - progresspanel.Width / 2;
            progresspanel.Top = Height / 2 - progresspanel.Height / 2;

        }

        /// <summary>
        /// Mirrors EditGodkendelse for the accept fields. It writes through SaveAcceptanceBefore,
        /// which takes no boligposid. Each loop pass saves with the focused row's keys.
        /// </summary>
        private void EditGodkendelseBefore()
        {
            var currow = GetSelectedRow();
            if (currow != null)
            {
                GodkendDlg gdlg = new GodkendDlg(currow.acceptaf, currow.accept ?? DateTime.Today, currow.accepttekst) { Text = "Rediger boligberegningskontrol godkendelse" };
                if (gdlg.ShowDialog() == DialogResult.OK)
                {
                    var sellist = _godkendelsesDisplayData.Where(ejd => ejd.selskab == currow.selskab && ejd.ejendom == currow.ejendom && ejd.aar == currow.aar && ejd.maaned == currow.maaned);

                    foreach (var se in sellist)
                    {
                        se.accept = DateTime.Today;
                        se.acceptaf = Program.Brugernavn;
                        se.accepttekst = gdlg.Kommentar;

                        AcceptClass.SaveAcceptanceBefore(_unikdb, currow.selskab, currow.ejendom, Program.Brugernavn, DateTime.Today, gdlg.Kommentar, Valgt(currow.aar, aaredt), Valgt(currow.maaned, maanededt));
                    }
                }
            }
        }

        /// <summary>
        /// Clears the accept fields in memory, then stores the cleared state by calling
        /// SaveAcceptanceBefore with a null user, date and text; there is no separate remove call.
        /// </summary>
        private void AfgodkendBefore()
        {
            var currow = GetSelectedRow();
            if (currow == null) return;

            if (Dialogs.QuestionBox($"Ønsker du at fjerne boligberegningskontrol godkendelsen for selskab {currow.selskab} ejendom {currow.ejendom}", "Fjern boligberegningskontrol godkendelse", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
            {
                var sellist = _godkendelsesDisplayData.Where(ejd => ejd.selskab == currow.selskab && ejd.ejendom == currow.ejendom && ejd.aar == currow.aar && ejd.maaned == currow.maaned);

                foreach (var se in sellist)
                {
                    se.accept = null;
                    se.acceptaf = null;
                    se.accepttekst = null;
                }
                // Unlike the edit path, this passes the row's year and month as loaded, without
                // Valgt.
                AcceptClass.SaveAcceptanceBefore(_unikdb, currow.selskab, currow.ejendom, null, null, null, currow.aar, currow.maaned);
            }
        }

        private void barButtonItem14_ItemClick(object sender, ItemClickEventArgs e)
        {
            EditGodkendelseBefore();
        }

        private void barButtonItem15_ItemClick(object sender, ItemClickEventArgs e)
        {
            AfgodkendBefore();
        }

        private IContainer components = null;

        /// <summary>
        /// Disposing components also disposes the two timers, since both were created with that
        /// container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout. view1 is the top-level grid view, and view2 and view3 are banded
        /// views captioned "Lejemål" and "Lejer". The month picker holds "Alle" (null) and then the
        /// values 1 to 12. fjerngodkendbtn is wired to barButtonItem12_ItemClick, which calls
        /// Afgodkend. infotimer ticks after 5000 ms and layoutloadtimer after 400 ms.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AfstemningsListeFormTjek));
            view2 = new BandedGridView();
            gridBand2 = new GridBand();
            datagridctrl1 = new GridControl();
            view1 = new GridView();
            ribbon = new RibbonControl();
            barButtonItem1 = new BarButtonItem();
            aaredt = new BarEditItem();
            repositoryItemTextEdit1 = new RepositoryItemTextEdit();
            barButtonItem2 = new BarButtonItem();
            barButtonItem3 = new BarButtonItem();
            maanededt = new BarEditItem();
            repositoryItemImageComboBox1 = new RepositoryItemImageComboBox();
            selskabCb = new BarEditItem();
            selskabercb = new RepositoryItemImageComboBox();
            ejendomNrcb = new BarEditItem();
            ejendomcb = new RepositoryItemImageComboBox();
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
            ribbonPageGroup3 = new RibbonPageGroup();
            ribbonPageGroup2 = new RibbonPageGroup();
            repositoryItemDateEdit1 = new RepositoryItemDateEdit();
            repositoryItemDateEdit2 = new RepositoryItemDateEdit();
            repositoryItemTextEdit2 = new RepositoryItemTextEdit();
            repositoryItemComboBox1 = new RepositoryItemComboBox();
            repositoryItemLookUpEdit1 = new RepositoryItemLookUpEdit();
            repositoryItemCheckEdit1 = new RepositoryItemCheckEdit();
            repositoryItemButtonEdit1 = new RepositoryItemButtonEdit();
            administratoredt = new BarEditItem();
            repositoryItemImageComboBox2 = new RepositoryItemImageComboBox();
            ribbonStatusBar = new RibbonStatusBar();
            view3 = new BandedGridView();
            gridBand3 = new GridBand();
            ribbonPageGroup4 = new RibbonPageGroup();
            saveFileDialog = new SaveFileDialog();
            openFileDialog = new OpenFileDialog();
            infotimer = new Timer(components);
            layoutloadtimer = new Timer(components);
            progresspanel = new PanelControl();
            tableLayoutPanel1 = new TableLayoutPanel();
            progressPanel1 = new ProgressPanel();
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
            ((ISupportInitialize)repositoryItemLookUpEdit1).BeginInit();
            ((ISupportInitialize)repositoryItemCheckEdit1).BeginInit();
            ((ISupportInitialize)repositoryItemButtonEdit1).BeginInit();
            ((ISupportInitialize)repositoryItemImageComboBox2).BeginInit();
            ((ISupportInitialize)view3).BeginInit();
            ((ISupportInitialize)progresspanel).BeginInit();
            progresspanel.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // view2
            // 
            view2.Bands.AddRange(new GridBand[] { gridBand2 });
            view2.ChildGridLevelName = "Level2";
            view2.GridControl = datagridctrl1;
            view2.Name = "view2";
            view2.OptionsBehavior.Editable = false;
            view2.OptionsDetail.DetailMode = DetailMode.Embedded;
            view2.OptionsDetail.ShowEmbeddedDetailIndent = DefaultBoolean.True;
            view2.MasterRowEmpty += new MasterRowEmptyEventHandler(LjrView_MasterRowEmpty);
            // 
            // gridBand2
            // 
            gridBand2.Caption = "Lejemål";
            gridBand2.Name = "gridBand2";
            gridBand2.VisibleIndex = 0;
            // 
            // datagridctrl1
            // 
            datagridctrl1.Dock = DockStyle.Fill;
            datagridctrl1.Location = new Point(0, 122);
            datagridctrl1.MainView = view1;
            datagridctrl1.MenuManager = ribbon;
            datagridctrl1.Name = "datagridctrl1";
            datagridctrl1.Size = new Size(1485, 604);
            datagridctrl1.TabIndex = 5;
            datagridctrl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { view1, view3, view2 });
            // 
            // view1
            // 
            view1.BorderStyle = BorderStyles.NoBorder;
            view1.ChildGridLevelName = "Level1";
            view1.GridControl = datagridctrl1;
            view1.Name = "view1";
            view1.OptionsBehavior.Editable = false;
            view1.OptionsDetail.DetailMode = DetailMode.Embedded;
            view1.OptionsDetail.ShowEmbeddedDetailIndent = DefaultBoolean.True;
            view1.MasterRowGetRelationDisplayCaption += new MasterRowGetRelationNameEventHandler(view1_MasterRowGetRelationDisplayCaption);
            view1.PopupMenuShowing += view1_PopupMenuShowing;
            // 
            // ribbon
            // 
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
            ribbon.Location = new Point(0, 0);
            ribbon.MaxItemId = 38;
            ribbon.Name = "ribbon";
            ribbon.Pages.AddRange(new RibbonPage[] { ribbonPage1 });
            ribbon.RepositoryItems.AddRange(new RepositoryItem[] {
                repositoryItemDateEdit1,
                repositoryItemDateEdit2,
                repositoryItemTextEdit1,
                repositoryItemTextEdit2,
                repositoryItemComboBox1,
                repositoryItemImageComboBox1,
                selskabercb,
                ejendomcb,
                repositoryItemLookUpEdit1,
                repositoryItemCheckEdit1,
                repositoryItemButtonEdit1});
            ribbon.ShowApplicationButton = DefaultBoolean.False;
            ribbon.ShowDisplayOptionsMenuButton = DefaultBoolean.False;
            ribbon.ShowExpandCollapseButton = DefaultBoolean.False;
            ribbon.ShowPageHeadersMode = ShowPageHeadersMode.Hide;
            ribbon.ShowToolbarCustomizeItem = false;
            ribbon.Size = new Size(1485, 122);
            ribbon.StatusBar = ribbonStatusBar;
            ribbon.Toolbar.ShowCustomizeItem = false;
            // 
            // barButtonItem1
            // 
            barButtonItem1.Caption = "Hent";
            barButtonItem1.Id = 3;
            barButtonItem1.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem1.ImageOptions.SvgImage");
            barButtonItem1.Name = "barButtonItem1";
            barButtonItem1.ItemClick += new ItemClickEventHandler(barButtonItem1_ItemClick);
            // 
            // aaredt
            // 
            aaredt.Caption = "År       ";
            aaredt.Edit = repositoryItemTextEdit1;
            aaredt.EditWidth = 100;
            aaredt.Id = 4;
            aaredt.Name = "aaredt";
            // 
            // repositoryItemTextEdit1
            // 
            repositoryItemTextEdit1.AutoHeight = false;
            repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
            // 
            // barButtonItem2
            // 
            barButtonItem2.Caption = "Gem";
            barButtonItem2.Id = 7;
            barButtonItem2.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem2.ImageOptions.SvgImage");
            barButtonItem2.Name = "barButtonItem2";
            barButtonItem2.ItemClick += new ItemClickEventHandler(barButtonItem2_ItemClick);
            // 
            // barButtonItem3
            // 
            barButtonItem3.Caption = "Hent";
            barButtonItem3.Id = 8;
            barButtonItem3.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem3.ImageOptions.SvgImage");
            barButtonItem3.Name = "barButtonItem3";
            barButtonItem3.ItemClick += new ItemClickEventHandler(barButtonItem3_ItemClick);
            // 
            // maanededt
            // 
            maanededt.Caption = "Måned";
            maanededt.Edit = repositoryItemImageComboBox1;
            maanededt.EditWidth = 100;
            maanededt.Id = 9;
            maanededt.Name = "maanededt";
            // 
            // administratoredt
            // 
            administratoredt.Caption = "Administrator";
            administratoredt.Edit = repositoryItemImageComboBox2;
            administratoredt.EditWidth = 250;
            administratoredt.Id = 53;
            administratoredt.Name = "administratoredt";
            // 
            // repositoryItemImageComboBox2
            // 
            repositoryItemImageComboBox2.AutoHeight = false;
            repositoryItemImageComboBox2.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            repositoryItemImageComboBox2.Name = "repositoryItemImageComboBox2";
            // 
            // repositoryItemImageComboBox1
            // 
            repositoryItemImageComboBox1.AutoHeight = false;
            repositoryItemImageComboBox1.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            repositoryItemImageComboBox1.Items.AddRange(new ImageComboBoxItem[] {
                new ImageComboBoxItem("Alle", null, -1),
                new ImageComboBoxItem("Januar", 1, -1),
                new ImageComboBoxItem("Februar", 2, -1),
                new ImageComboBoxItem("Marts", 3, -1),
                new ImageComboBoxItem("April", 4, -1),
                new ImageComboBoxItem("Maj", 5, -1),
                new ImageComboBoxItem("Juni", 6, -1),
                new ImageComboBoxItem("Juli", 7, -1),
                new ImageComboBoxItem("August", 8, -1),
                new ImageComboBoxItem("September", 9, -1),
                new ImageComboBoxItem("Oktober", 10, -1),
                new ImageComboBoxItem("November", 11, -1),
                new ImageComboBoxItem("December", 12, -1)});
            repositoryItemImageComboBox1.Name = "repositoryItemImageComboBox1";
            // 
            // selskabCb
            // 
            selskabCb.Caption = "Selskab    ";
            selskabCb.Edit = selskabercb;
            selskabCb.EditWidth = 250;
            selskabCb.Id = 10;
            selskabCb.Name = "selskabCb";
            // 
            // selskabercb
            // 
            selskabercb.AutoHeight = false;
            selskabercb.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            selskabercb.Name = "selskabercb";
            selskabercb.SelectedIndexChanged += new EventHandler(selskabercb_SelectedIndexChanged);
            // 
            // ejendomNrcb
            // 
            ejendomNrcb.Caption = "Ejendom  ";
            ejendomNrcb.Edit = ejendomcb;
            ejendomNrcb.EditWidth = 250;
            ejendomNrcb.Id = 11;
            ejendomNrcb.Name = "ejendomNrcb";
            // 
            // ejendomcb
            // 
            ejendomcb.AutoHeight = false;
            ejendomcb.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            ejendomcb.Name = "ejendomcb";
            // 
            // barButtonItem4
            // 
            barButtonItem4.Caption = "Excel";
            barButtonItem4.Id = 13;
            barButtonItem4.ImageOptions.Image = (Image)resources.GetObject("barButtonItem4.ImageOptions.Image");
            barButtonItem4.ImageOptions.LargeImage = (Image)resources.GetObject("barButtonItem4.ImageOptions.LargeImage");
            barButtonItem4.Name = "barButtonItem4";
            barButtonItem4.ItemClick += new ItemClickEventHandler(barButtonItem4_ItemClick);
            // 
            // barButtonItem5
            // 
            barButtonItem5.Caption = "Pdf";
            barButtonItem5.Id = 14;
            barButtonItem5.ImageOptions.Image = (Image)resources.GetObject("barButtonItem5.ImageOptions.Image");
            barButtonItem5.ImageOptions.LargeImage = (Image)resources.GetObject("barButtonItem5.ImageOptions.LargeImage");
            barButtonItem5.Name = "barButtonItem5";
            barButtonItem5.ItemClick += new ItemClickEventHandler(barButtonItem5_ItemClick);
            // 
            // barButtonItem6
            // 
            barButtonItem6.Caption = "Rtf";
            barButtonItem6.Id = 15;
            barButtonItem6.ImageOptions.Image = (Image)resources.GetObject("barButtonItem6.ImageOptions.Image");
            barButtonItem6.ImageOptions.LargeImage = (Image)resources.GetObject("barButtonItem6.ImageOptions.LargeImage");
            barButtonItem6.Name = "barButtonItem6";
            barButtonItem6.ItemClick += new ItemClickEventHandler(barButtonItem6_ItemClick);
            // 
            // barButtonItem7
            // 
            barButtonItem7.Caption = "Vis udskrift";
            barButtonItem7.Id = 16;
            barButtonItem7.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem7.ImageOptions.SvgImage");
            barButtonItem7.Name = "barButtonItem7";
            barButtonItem7.ItemClick += new ItemClickEventHandler(barButtonItem7_ItemClick);
            // 
            // barButtonItem8
            // 
            barButtonItem8.Caption = "Udskriv";
            barButtonItem8.Id = 17;
            barButtonItem8.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem8.ImageOptions.SvgImage");
            barButtonItem8.Name = "barButtonItem8";
            barButtonItem8.ItemClick += new ItemClickEventHandler(barButtonItem8_ItemClick);
            // 
            // barButtonItem9
            // 
            barButtonItem9.Caption = "Html";
            barButtonItem9.Id = 18;
            barButtonItem9.ImageOptions.Image = (Image)resources.GetObject("barButtonItem9.ImageOptions.Image");
            barButtonItem9.ImageOptions.LargeImage = (Image)resources.GetObject("barButtonItem9.ImageOptions.LargeImage");
            barButtonItem9.Name = "barButtonItem9";
            barButtonItem9.ItemClick += new ItemClickEventHandler(barButtonItem9_ItemClick);
            // 
            // barButtonItem10
            // 
            barButtonItem10.Caption = "Word";
            barButtonItem10.Id = 19;
            barButtonItem10.ImageOptions.Image = (Image)resources.GetObject("barButtonItem10.ImageOptions.Image");
            barButtonItem10.ImageOptions.LargeImage = (Image)resources.GetObject("barButtonItem10.ImageOptions.LargeImage");
            barButtonItem10.Name = "barButtonItem10";
            barButtonItem10.ItemClick += new ItemClickEventHandler(barButtonItem10_ItemClick);
            // 
            // statuslbl
            // 
            statuslbl.Id = 20;
            statuslbl.Name = "statuslbl";
            // 
            // fjerngodkendbtn
            // 
            fjerngodkendbtn.Caption = "Fjern godkendelse";
            fjerngodkendbtn.Id = 22;
            fjerngodkendbtn.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("fjerngodkendbtn.ImageOptions.SvgImage");
            fjerngodkendbtn.Name = "fjerngodkendbtn";
            fjerngodkendbtn.ItemClick += new ItemClickEventHandler(barButtonItem12_ItemClick);
            // 
            // barButtonItem11
            // 
            barButtonItem11.Caption = "Rediger godkendelse";
            barButtonItem11.Id = 28;
            barButtonItem11.ImageOptions.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("barButtonItem11.ImageOptions.SvgImage");
            barButtonItem11.Name = "barButtonItem11";
            barButtonItem11.ItemClick += new ItemClickEventHandler(barButtonItem11_ItemClick);
            // 
            // barButtonItem12
            // 
            barButtonItem12.Id = 36;
            barButtonItem12.Name = "barButtonItem12";
            // 
            // barButtonItem13
            // 
            barButtonItem13.Id = 37;
            barButtonItem13.Name = "barButtonItem13";
            // 
            // barButtonItem14
            // 
            barButtonItem14.Caption = "Rediger godkendelse";
            barButtonItem14.Id = 31;
            barButtonItem14.ImageOptions.SvgImage = Properties.Resources.editnames;
            barButtonItem14.Name = "barButtonItem14";
            barButtonItem14.ItemClick += new ItemClickEventHandler(barButtonItem14_ItemClick);
            // 
            // barButtonItem15
            // 
            barButtonItem15.Caption = "Fjern godkendelse";
            barButtonItem15.Id = 32;
            barButtonItem15.ImageOptions.SvgImage = Properties.Resources.bo_rules1;
            barButtonItem15.Name = "barButtonItem15";
            barButtonItem15.ItemClick += new ItemClickEventHandler(barButtonItem15_ItemClick);
            // 
            // ribbonPage1
            // 
            ribbonPage1.Groups.AddRange(new RibbonPageGroup[] { ribbonPageGroup1, ribbonPageGroup5, funktionergrp, ribbonPageGroup3, ribbonPageGroup2 });
            ribbonPage1.Name = "ribbonPage1";
            ribbonPage1.Text = "Afgrænsning";
            // 
            // ribbonPageGroup1
            // 
            ribbonPageGroup1.ItemLinks.Add(selskabCb);
            ribbonPageGroup1.ItemLinks.Add(ejendomNrcb);
            ribbonPageGroup1.ItemLinks.Add(administratoredt);
            ribbonPageGroup1.ItemLinks.Add(maanededt);
            ribbonPageGroup1.ItemLinks.Add(aaredt);
            ribbonPageGroup1.ItemLinks.Add(barButtonItem1);
            ribbonPageGroup1.Name = "ribbonPageGroup1";
            ribbonPageGroup1.Text = "Afgrænsning";
            // 
            // ribbonPageGroup5
            // 
            ribbonPageGroup5.ItemLinks.Add(barButtonItem14);
            ribbonPageGroup5.ItemLinks.Add(barButtonItem15);
            ribbonPageGroup5.Name = "ribbonPageGroup5";
            ribbonPageGroup5.Text = "Boligberegningskontrol";
            // 
            // funktionergrp
            // 
            funktionergrp.ItemLinks.Add(barButtonItem11, true);
            funktionergrp.ItemLinks.Add(fjerngodkendbtn);
            funktionergrp.Name = "funktionergrp";
            funktionergrp.Text = "Opkrævningskontrol";
            // 
            // ribbonPageGroup3
            // 
            ribbonPageGroup3.ItemLinks.Add(barButtonItem4);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem5);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem10);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem6);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem9);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem7, true);
            ribbonPageGroup3.ItemLinks.Add(barButtonItem8);
            ribbonPageGroup3.Name = "ribbonPageGroup3";
            ribbonPageGroup3.Text = "Export";
            // 
            // ribbonPageGroup2
            // 
            ribbonPageGroup2.ItemLinks.Add(barButtonItem2);
            ribbonPageGroup2.ItemLinks.Add(barButtonItem3);
            ribbonPageGroup2.Name = "ribbonPageGroup2";
            ribbonPageGroup2.Text = "Layout";
            ribbonPageGroup2.Visible = false;
            // 
            // repositoryItemDateEdit1
            // 
            repositoryItemDateEdit1.AutoHeight = false;
            repositoryItemDateEdit1.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            repositoryItemDateEdit1.CalendarTimeProperties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            repositoryItemDateEdit1.Name = "repositoryItemDateEdit1";
            // 
            // repositoryItemDateEdit2
            // 
            repositoryItemDateEdit2.AutoHeight = false;
            repositoryItemDateEdit2.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            repositoryItemDateEdit2.CalendarTimeProperties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            repositoryItemDateEdit2.Name = "repositoryItemDateEdit2";
            // 
            // repositoryItemTextEdit2
            // 
            repositoryItemTextEdit2.AutoHeight = false;
            repositoryItemTextEdit2.Name = "repositoryItemTextEdit2";
            // 
            // repositoryItemComboBox1
            // 
            repositoryItemComboBox1.AutoHeight = false;
            repositoryItemComboBox1.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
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
            // 
            // repositoryItemLookUpEdit1
            // 
            repositoryItemLookUpEdit1.AutoHeight = false;
            repositoryItemLookUpEdit1.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            repositoryItemLookUpEdit1.Name = "repositoryItemLookUpEdit1";
            // 
            // repositoryItemCheckEdit1
            // 
            repositoryItemCheckEdit1.AutoHeight = false;
            repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            // 
            // repositoryItemButtonEdit1
            // 
            repositoryItemButtonEdit1.AutoHeight = false;
            repositoryItemButtonEdit1.Buttons.AddRange(new EditorButton[] { new EditorButton() });
            repositoryItemButtonEdit1.Name = "repositoryItemButtonEdit1";
            // 
            // ribbonStatusBar
            // 
            ribbonStatusBar.ItemLinks.Add(statuslbl);
            ribbonStatusBar.Location = new Point(0, 695);
            ribbonStatusBar.Name = "ribbonStatusBar";
            ribbonStatusBar.Ribbon = ribbon;
            ribbonStatusBar.Size = new Size(1485, 31);
            // 
            // view3
            // 
            view3.Bands.AddRange(new GridBand[] { gridBand3 });
            view3.ChildGridLevelName = "Level2";
            view3.GridControl = datagridctrl1;
            view3.Name = "view3";
            view3.OptionsBehavior.Editable = false;
            // 
            // gridBand3
            // 
            gridBand3.Caption = "Lejer";
            gridBand3.Name = "gridBand3";
            gridBand3.VisibleIndex = 0;
            // 
            // ribbonPageGroup4
            // 
            ribbonPageGroup4.ItemLinks.Add(barButtonItem12);
            ribbonPageGroup4.ItemLinks.Add(barButtonItem13);
            ribbonPageGroup4.Name = "ribbonPageGroup4";
            ribbonPageGroup4.Text = "Kommentar";
            // 
            // saveFileDialog
            // 
            saveFileDialog.DefaultExt = "lay";
            saveFileDialog.Filter = "Layout fil|*.lay|Alle filer|*.*";
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.Title = "Gem layout";
            // 
            // openFileDialog
            // 
            openFileDialog.DefaultExt = "lay";
            openFileDialog.Filter = "Layout fil|*.lay|Alle filer|*.*";
            openFileDialog.Title = "Indlæs Layoutfil";
            // 
            // infotimer
            // 
            infotimer.Interval = 5000;
            infotimer.Tick += new EventHandler(infotimer_Tick);
            // 
            // layoutloadtimer
            // 
            layoutloadtimer.Interval = 400;
            layoutloadtimer.Tick += new EventHandler(layoutloadtimer_Tick);
            // 
            // progresspanel
            // 
            progresspanel.Controls.Add(tableLayoutPanel1);
            progresspanel.Location = new Point(630, 328);
            progresspanel.Name = "progresspanel";
            progresspanel.Size = new Size(225, 70);
            progresspanel.TabIndex = 12;
            progresspanel.Visible = false;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel1.BackColor = Color.Transparent;
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(progressPanel1, 0, 0);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(2, 2);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 14, 0, 14);
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new Size(221, 66);
            tableLayoutPanel1.TabIndex = 2;
            // 
            // progressPanel1
            // 
            progressPanel1.Appearance.BackColor = Color.Transparent;
            progressPanel1.Appearance.Options.UseBackColor = true;
            progressPanel1.AppearanceCaption.Font = new Font("Microsoft Sans Serif", 12F);
            progressPanel1.AppearanceCaption.Options.UseFont = true;
            progressPanel1.AppearanceDescription.Font = new Font("Microsoft Sans Serif", 8.25F);
            progressPanel1.AppearanceDescription.Options.UseFont = true;
            progressPanel1.BarAnimationElementThickness = 2;
            progressPanel1.Dock = DockStyle.Fill;
            progressPanel1.ImageHorzOffset = 20;
            progressPanel1.Location = new Point(0, 17);
            progressPanel1.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            progressPanel1.Name = "progressPanel1";
            progressPanel1.Size = new Size(221, 32);
            progressPanel1.TabIndex = 0;
            progressPanel1.Text = "progressPanel1";
            // 
            // AfstemningsListeFormTjek
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1485, 726);
            Controls.Add(progresspanel);
            Controls.Add(ribbonStatusBar);
            Controls.Add(datagridctrl1);
            Controls.Add(ribbon);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "AfstemningsListeFormTjek";
            Ribbon = ribbon;
            StatusBar = ribbonStatusBar;
            Text = "Godkendelser";
            Resize += new EventHandler(AfstemningsListeForm_Resize);
            ((ISupportInitialize)view2).EndInit();
            ((ISupportInitialize)datagridctrl1).EndInit();
            ((ISupportInitialize)view1).EndInit();
            ((ISupportInitialize)ribbon).EndInit();
            ((ISupportInitialize)repositoryItemTextEdit1).EndInit();
            ((ISupportInitialize)repositoryItemImageComboBox1).EndInit();
            ((ISupportInitialize)selskabercb).EndInit();
            ((ISupportInitialize)ejendomcb).EndInit();
            ((ISupportInitialize)repositoryItemImageComboBox2).EndInit();
            ((ISupportInitialize)repositoryItemDateEdit1.CalendarTimeProperties).EndInit();
            ((ISupportInitialize)repositoryItemDateEdit1).EndInit();
            ((ISupportInitialize)repositoryItemDateEdit2.CalendarTimeProperties).EndInit();
            ((ISupportInitialize)repositoryItemDateEdit2).EndInit();
            ((ISupportInitialize)repositoryItemTextEdit2).EndInit();
            ((ISupportInitialize)repositoryItemComboBox1).EndInit();
            ((ISupportInitialize)repositoryItemLookUpEdit1).EndInit();
            ((ISupportInitialize)repositoryItemCheckEdit1).EndInit();
            ((ISupportInitialize)repositoryItemButtonEdit1).EndInit();
            ((ISupportInitialize)view3).EndInit();
            ((ISupportInitialize)progresspanel).EndInit();
            progresspanel.ResumeLayout(false);
            progresspanel.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        private RibbonControl ribbon;
        private RibbonPage ribbonPage1;
        private RibbonPageGroup ribbonPageGroup1;
        private RibbonStatusBar ribbonStatusBar;
        private BarButtonItem barButtonItem1;
        /// <summary>
        /// A plain text editor; its raw value goes into the SQL builder, and Valgt converts it to
        /// int.
        /// </summary>
        private BarEditItem aaredt;
        private RepositoryItemTextEdit repositoryItemTextEdit1;
        private RepositoryItemComboBox repositoryItemComboBox1;
        private BarButtonItem barButtonItem2;
        private BarButtonItem barButtonItem3;
        private RibbonPageGroup ribbonPageGroup2;
        private RepositoryItemDateEdit repositoryItemDateEdit1;
        private RepositoryItemDateEdit repositoryItemDateEdit2;
        private RepositoryItemTextEdit repositoryItemTextEdit2;
        /// <summary>
        /// Its value is null for "Alle", or a month number from 1 to 12.
        /// </summary>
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
        private BarStaticItem statuslbl;
        private Timer infotimer;
        /// <summary>
        /// Its click runs barButtonItem12_ItemClick, which calls Afgodkend.
        /// </summary>
        private BarButtonItem fjerngodkendbtn;
        private RibbonPageGroup funktionergrp;
        private Timer layoutloadtimer;
        private RepositoryItemCheckEdit repositoryItemCheckEdit1;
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
        private PanelControl progresspanel;
        private TableLayoutPanel tableLayoutPanel1;
        private ProgressPanel progressPanel1;
        private RibbonPageGroup ribbonPageGroup5;
        private BarButtonItem barButtonItem14;
        private BarButtonItem barButtonItem15;
        private RepositoryItemButtonEdit repositoryItemButtonEdit1;
        /// <summary>
        /// GetInitialer fills its items and may preselect the current user.
        /// </summary>
        private BarEditItem administratoredt;
        private RepositoryItemImageComboBox repositoryItemImageComboBox2;
    }
}
