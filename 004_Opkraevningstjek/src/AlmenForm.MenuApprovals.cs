/*
 * Builds the pivot grid's right-click menu and carries out its actions: details, approval, and
 * navigation to a selskab, ejendom, lejemål or lejer through BririZaKald. Each action reads the
 * focused pivot cell, creates a drill-down data source for it and takes its key fields from the
 * first drill-down row only. Approval and comment edits first stamp the matching rows of the
 * in-memory lists _ejendomDisplayData or _lejerDisplaydata. They then persist the change through
 * AcceptClass or CommentClass for the selected _valgtaar and _valgtmaaned, refresh the grid and
 * post a status text that infotimer later clears. _dataMode is recomputed from the selskab and
 * ejendom pickers every time the menu opens, and it decides which items appear and which branch an
 * edit takes.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraPrinting;
using DevExpress.XtraPivotGrid;
using KonvUiToolbox;
using KonvBririZaToolbox;
using KonvBririZaToolbox.Bolig4Integration;
using Opkraevningstjek.Classes;
using KonvBririZaToolbox.Db;
using DevExpress.XtraEditors;
namespace Opkraevningstjek
{
    public partial class AlmenForm : RibbonForm
    {
        private void pivotgrid_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
        {
            // The mode comes from the two pickers: a selskab alone gives Selskab, and a selskab
            // plus an ejendom gives Ejendom. An empty selskab gives All even when an ejendom is
            // still filled in. For example, selskab 12 with no ejendom gives Selskab.
            if (!string.IsNullOrEmpty(selskabCb.EditValue?.ToString()))
            {
                _dataMode = EnumTypes.DataMode.Selskab;
                if (!string.IsNullOrEmpty(ejendomNrcb.EditValue?.ToString()))
                {
                    _dataMode = EnumTypes.DataMode.Ejendom;
                }
            }
            else
            {
                _dataMode = EnumTypes.DataMode.All;
            }
            // Every item carries the grid as Tag, and each handler returns early when the clicked
            // item is not a DXMenuItem or its Tag is not a PivotGridControl.
            DXMenuItem item = new DXMenuItem("Detaljer", new EventHandler(Visaction))
            {
                Shortcut = Shortcut.CtrlD,
                BeginGroup = true,
                Tag = sender
            };
            e.Menu.Items.Add(item);

            // Approval is left out of the menu in Ejendom mode. Godkend itself also writes only in
            // Selskab or All mode.
            if (_dataMode != EnumTypes.DataMode.Ejendom)
            {
                item = new DXMenuItem("Godkend", new EventHandler(Gokendaction))
                {
                    Shortcut = Shortcut.CtrlG,
                    Tag = sender
                };
                e.Menu.Items.Add(item);
            }

            // The navigation submenu holds four items, from the widest level (selskab) to the
            // narrowest (lejer), each with its own Ctrl shortcut.
            DXSubMenuItem subitem = new DXSubMenuItem("Naviger til...")
            {
                Tag = sender
            };
            DXMenuItem subsubitem = new DXMenuItem("Selskab", new EventHandler(Selskabaction))
            {
                Shortcut = Shortcut.CtrlS,
                Tag = sender
            };
            subitem.Items.Add(subsubitem);
            subsubitem = new DXMenuItem("Ejendom", new EventHandler(Ejdaction))
            {
                Shortcut = Shortcut.CtrlE,
                Tag = sender
            };
            subitem.Items.Add(subsubitem);
            subsubitem = new DXMenuItem("Lejemål", new EventHandler(Lmlaction))
            {
                Shortcut = Shortcut.CtrlM,
                Tag = sender
            };
            subitem.Items.Add(subsubitem);
            subsubitem = new DXMenuItem("Lejer", new EventHandler(Ljraction))
            {
                Shortcut = Shortcut.CtrlL,
                Tag = sender
            };
            subitem.Items.Add(subsubitem);
            e.Menu.Items.Add(subitem);
        }

        /// <summary>
        /// Each of the four navigation handlers only maps its item to a NavigateTo value and lets
        /// DoNaviger do the work.
        /// </summary>
        private void Selskabaction(object sender, EventArgs e)
        {
            DoNaviger(sender, EnumTypes.NavigateTo.Selskab);
        }

        private void Ejdaction(object sender, EventArgs e)
        {
            DoNaviger(sender, EnumTypes.NavigateTo.Ejendom);
        }

        private void Lmlaction(object sender, EventArgs e)
        {
            DoNaviger(sender, EnumTypes.NavigateTo.Lejemaal);
        }

        private void Ljraction(object sender, EventArgs e)
        {
            DoNaviger(sender, EnumTypes.NavigateTo.Lejer);
        }

        /// <summary>
        /// Returns the field as an int, or 0 when the value is DBNull or when reading or converting
        /// throws, such as for a field absent from the drill-down data. A 0 therefore means either
        /// a null value or a missing field.
        /// </summary>
        int TryGetValue(PivotDrillDownDataSource data, int row, string fieldname)
        {
            try
            {
                if (!Convert.IsDBNull(data.GetValue(row, fieldname)))
                    return Convert.ToInt32(data.GetValue(row, fieldname));
            }
            catch
            {
                //swallow en fejl hvis feltet ikke findes i data
            }
            return 0;
        }
        /// <summary>
        /// Opens the chosen level in the external system for the record behind the focused cell.
        /// Nothing happens when the sender is not a menu item, when its Tag is not a grid, or when
        /// the cell has no drill-down rows.
        /// </summary>
        private void DoNaviger(object sender, EnumTypes.NavigateTo whereto)
        {
            var itm = sender as DXMenuItem;
            if (itm == null)
                return;

            PivotGridControl grid = itm.Tag as PivotGridControl;
            if (grid == null) return;

            // A new BririZaKald is created for each navigation, bound to the current database
            // id.
            _bririZaKald = new BririZaKald(Program.DbId);
            // The focused cell is read from the form's pivotgrid, and the drill-down source holds
            // the source rows aggregated into that cell.
            PivotCellEventArgs cellInfo = pivotgrid.Cells.GetFocusedCellInfo();
            PivotDrillDownDataSource odata = pivotgrid.CreateDrillDownDataSource(cellInfo.ColumnIndex, cellInfo.RowIndex);
            if (odata.RowCount > 0)
            {
                // TryGetValue is used here so that a level missing from the current data becomes 0
                // instead of throwing.
                int selskab = TryGetValue(odata, 0, "selskab");
                int ejdnr = TryGetValue(odata, 0, "ejendom");
                int lejmaal = TryGetValue(odata, 0, "lejemaal");
                int lejernr = TryGetValue(odata, 0, "lejer");

                // The key grows one hyphen-separated segment per level. For example, selskab 12,
                // ejendom 3 and lejemaal 45 give "12-3-45" for a lejemål. If ejendom is missing,
                // the key for Ejendom becomes "12-0".
                switch (whereto)
                {
                    case EnumTypes.NavigateTo.Selskab:
                        _bririZaKald.VisSelskab($@"{selskab}");
                        break;
                    case EnumTypes.NavigateTo.Ejendom:
                        _bririZaKald.VisEjendom($@"{selskab}-{ejdnr}");
                        break;
                    case EnumTypes.NavigateTo.Lejemaal:
                        _bririZaKald.VisLejemaal($@"{selskab}-{ejdnr}-{lejmaal}");
                        break;
                    case EnumTypes.NavigateTo.Lejer:
                        _bririZaKald.VisLejer($@"{selskab}-{ejdnr}-{lejmaal}-{lejernr}");
                        break;
                    // Any NavigateTo value other than these four throws
                    // ArgumentOutOfRangeException.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(whereto), whereto, null);
                }
            }

        }
        /// <summary>
        /// Opens a new AlmenForm at Lejer level as an MDI sibling for the selskab and ejendom of
        /// the focused cell. The selected year, month and administrator text are passed on to it.
        /// </summary>
        private void Visaction(object sender, EventArgs e)
        {
            var itm = sender as DXMenuItem;
            if (itm == null)
                return;

            PivotGridControl grid = itm.Tag as PivotGridControl;
            if (grid == null) return;

            PivotCellEventArgs cellInfo = pivotgrid.Cells.GetFocusedCellInfo();
            PivotDrillDownDataSource odata = pivotgrid.CreateDrillDownDataSource(cellInfo.ColumnIndex, cellInfo.RowIndex);

            if (odata.RowCount > 0)
            {
                // Unlike TryGetValue, these conversions are not guarded, so a DBNull value here
                // throws InvalidCastException.
                int selskab = Convert.ToInt32(odata.GetValue(0, "selskab"));
                int ejendom = Convert.ToInt32(odata.GetValue(0, "ejendom"));
                var lejerform = new AlmenForm(EnumTypes.AfstemningsLevel.Lejer);
                lejerform.MdiParent = this.MdiParent;
                // The new form is shown first and is only filled afterwards through ShowInfo.
                lejerform.Show();
                lejerform.ShowInfo(selskab, ejendom, _valgtaar, _valgtmaaned, administratoredt.EditValue?.ToString());
            }


        }

        /// <summary>
        /// Checks the sender and its Tag like the other handlers, then leaves everything else to
        /// Godkend, which reads the focused cell itself.
        /// </summary>
        private void Gokendaction(object sender, EventArgs e)
        {
            var itm = sender as DXMenuItem;
            if (itm == null)
                return;

            PivotGridControl grid = itm.Tag as PivotGridControl;
            if (grid == null) return;
            Godkend();
        }


        /// <summary>
        /// Shows a status text in the ribbon label. DoEvents processes pending window messages so
        /// that the new caption is painted at once.
        /// </summary>
        private void SetStatus(string info, bool autotimeout)
        {
            statuslbl.Caption = info;
            Application.DoEvents();
            // With autotimeout the timer is started, and its Tick clears the label. Without it the
            // text stays until the next SetStatus call.
            if (autotimeout)
                infotimer.Start();
        }

        /// <summary>
        /// Stopping the timer first makes the clearing happen once. The clearing call passes false
        /// so it does not start the timer again.
        /// </summary>
        private void infotimer_Tick(object sender, EventArgs e)
        {
            infotimer.Stop();
            SetStatus("", false);
        }

        /// <summary>
        /// Removes the comment of one lejer after an OK/Cancel confirmation. All four keys must be
        /// positive, or no question is asked.
        /// </summary>
        private void AfKomment()
        {
            PivotCellEventArgs cellInfo = pivotgrid.Cells.GetFocusedCellInfo();
            PivotDrillDownDataSource odata = pivotgrid.CreateDrillDownDataSource(cellInfo.ColumnIndex, cellInfo.RowIndex);
            if (odata.RowCount > 0)
            {
                int selskab = Convert.ToInt32(odata.GetValue(0, "selskab"));
                int ejendom = Convert.ToInt32(odata.GetValue(0, "ejendom"));
                int lejemaal = Convert.ToInt32(odata.GetValue(0, "lejemaal"));
                int lejer = Convert.ToInt32(odata.GetValue(0, "lejer"));
                if (selskab > 0 && ejendom > 0 && lejemaal > 0 && lejer > 0)
                {
                    var result = Dialogs.QuestionBox(
                        $@"Ønsker du at fjerne kommentar for selskab {selskab} ejendom {ejendom} lejemaal {lejemaal} lejer {lejer}",
                        "Fjern kommentar",
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (result == DialogResult.OK)
                    {
                        // The in-memory rows and the stored comment are cleared only in Ejendom
                        // mode. In Selskab or All mode, answering OK changes nothing.
                        if (_dataMode == EnumTypes.DataMode.Ejendom)
                        {
                            // Every row with the same four keys is cleared, not just the
                            // drill-down row. The three comment fields are set to null before
                            // RemoveComment deletes the stored comment for the selected year and
                            // month.
                            var fraElems = _lejerDisplaydata.Where(ejd => ejd.selskab == selskab && ejd.ejendom == ejendom && ejd.lejemaal == lejemaal && ejd.lejer == lejer);
                            foreach (var ejd in fraElems)
                            {
                                ejd.kommentardato = null;
                                ejd.kommentaraf = null;
                                ejd.kommentartekst = null;
                            }
                            CommentClass.RemoveComment(_unikdb, selskab, ejendom, lejemaal, lejer, _valgtaar, _valgtmaaned);
                            // RefreshData makes the pivot re-read the changed list so that the
                            // cleared comment disappears from the grid.
                            pivotgrid.RefreshData();
                            SetStatus("Kommentar fjernet",true);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Removes the approval of one ejendom after confirmation. Both selskab and ejendom must be
        /// positive.
        /// </summary>
        private void Afgodkend()
        {
            PivotCellEventArgs cellInfo = pivotgrid.Cells.GetFocusedCellInfo();
            PivotDrillDownDataSource odata = pivotgrid.CreateDrillDownDataSource(cellInfo.ColumnIndex, cellInfo.RowIndex);
            if (odata.RowCount > 0)
            {
                int selskab = Convert.ToInt32(odata.GetValue(0, "selskab"));
                int ejendom = Convert.ToInt32(odata.GetValue(0, "ejendom"));
                if (selskab > 0 && ejendom > 0)
                {
                    var result = Dialogs.QuestionBox(
                        $@"Ønsker du at fjerne godkendelsen for selskab {selskab} ejendom {ejendom}",
                        "Fjern godkendelse",
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (result == DialogResult.OK)
                    {
                        // The Selskab and All branches do the same work on _ejendomDisplayData. In
                        // Ejendom mode, answering OK changes nothing.
                        if (_dataMode == EnumTypes.DataMode.Selskab)
                        {
                            // The date, user and text fields of every matching ejendom row are set
                            // to null, then the stored acceptance for the selected year and month
                            // is removed.
                            var fraElems = _ejendomDisplayData.Where(ejd => ejd.selskab == selskab && ejd.ejendom == ejendom);
                            foreach (var ejd in fraElems)
                            {
                                ejd.godkendt = null;
                                ejd.godkendtaf = null;
                                ejd.godkendttekst = null;
                            }
                            AcceptClass.RemoveAcceptance(_unikdb, selskab, ejendom, _valgtaar, _valgtmaaned);
                            pivotgrid.RefreshData();
                            SetStatus("Godkendelse fjernet", true);

                        }
                        if (_dataMode == EnumTypes.DataMode.All)
                        {
                            var fraElems = _ejendomDisplayData.Where(ejd => ejd.selskab == selskab && ejd.ejendom == ejendom);
                            foreach (var ejd in fraElems)
                            {
                                ejd.godkendt = null;
                                ejd.godkendtaf = null;
                                ejd.godkendttekst = null;
                            }
                            AcceptClass.RemoveAcceptance(_unikdb, selskab, ejendom, _valgtaar, _valgtmaaned);
                            pivotgrid.RefreshData();
                            SetStatus("Godkendelse fjernet", true);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Approves every row in _ejendomDisplayData with a single dialog. The dialog is filled
        /// with the current user, today's date and an empty text.
        /// </summary>
        private void GodkendAlle()
        {
            string afbruger = Program.Brugernavn;
            DateTime dato = DateTime.Today;

            string tekst = string.Empty;
            var frm = new GodkendDlg(afbruger, dato, tekst);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                //Godkendelse på ejendomsformen. altså alle ejendomme for det valgte selskab
                if (_dataMode == EnumTypes.DataMode.Selskab)
                {
                    // Each row is stamped and saved with its own selskab, ejendom and boligposid,
                    // so one SaveAcceptance call is made per row. The user and date saved are the
                    // values passed into the dialog, and only Kommentar is read back from it.
                    foreach (var ejd in _ejendomDisplayData)
                    {
                        ejd.godkendt = dato;
                        ejd.godkendtaf = afbruger;
                        ejd.godkendttekst = frm.Kommentar;
                        AcceptClass.SaveAcceptance(_unikdb, ejd.selskab, ejd.ejendom, afbruger, dato, frm.Kommentar, _valgtaar, _valgtmaaned, ejd.boligposid);
                    }
                    pivotgrid.RefreshData();
                    SetStatus("Godkendelse oprettet", true);

                }
                //Godkendelse på det almene niveau. Altså alle ejendomme fra alle selskaber
                if (_dataMode == EnumTypes.DataMode.All)
                {
                    // The All branch runs the same loop over the same list as the Selskab branch.
                    // In Ejendom mode nothing is approved.
                    foreach (var ejd in _ejendomDisplayData)
                    {
                        ejd.godkendt = dato;
                        ejd.godkendtaf = afbruger;
                        ejd.godkendttekst = frm.Kommentar;
                        AcceptClass.SaveAcceptance(_unikdb, ejd.selskab, ejd.ejendom, afbruger, dato, frm.Kommentar, _valgtaar, _valgtmaaned, ejd.boligposid);
                    }
                    pivotgrid.RefreshData();
                    SetStatus("Godkendelse oprettet", true);
                }
            }
        }

        /// <summary>
        /// Creates or edits the comment for one lejer. It runs only in Ejendom mode and only when
        /// all four keys of the first drill-down row are positive.
        /// </summary>
        private void KommentLejer()
        {
            if (_dataMode != EnumTypes.DataMode.Ejendom)
                return;

            PivotCellEventArgs cellInfo = pivotgrid.Cells.GetFocusedCellInfo();
            PivotDrillDownDataSource odata = pivotgrid.CreateDrillDownDataSource(cellInfo.ColumnIndex, cellInfo.RowIndex);
            if (odata.RowCount > 0)
            {
                int selskab = Convert.ToInt32(odata.GetValue(0, "selskab"));
                int ejendom = Convert.ToInt32(odata.GetValue(0, "ejendom"));
                int lejemaal = Convert.ToInt32(odata.GetValue(0, "lejemaal"));
                int lejer = Convert.ToInt32(odata.GetValue(0, "lejer"));
                if (selskab > 0 && ejendom > 0 && lejemaal > 0 && lejer > 0)
                {
                    // An existing comment supplies its author. A null or empty author falls back
                    // to the logged-in user.
                    var afbruger = odata.GetValue(0, "kommentaraf");
                    if (string.IsNullOrEmpty(afbruger?.ToString()))
                        afbruger = Program.Brugernavn;

                    // A non-null comment date from the row replaces today's date.
                    var dato = odata.GetValue(0, "kommentardato");
                    var kommentardato = DateTime.Today;
                    if (dato != null)
                        kommentardato = Convert.ToDateTime(dato);

                    // A null or empty comment text becomes an empty string, so the dialog always
                    // receives a string.
                    var tekst = odata.GetValue(0, "kommentartekst");
                    if (!string.IsNullOrEmpty(tekst?.ToString()))
                        tekst = odata.GetValue(0, "kommentartekst").ToString();
                    else
                        tekst = string.Empty;

                    // The dialog starts with the existing or default values. Only its Kommentar is
                    // read back, and the saved author and date are the values it was filled with.
                    var frm = new GodkendDlg(afbruger.ToString(), kommentardato, tekst.ToString());
                    frm.Text = $@"Kommentar selskab {selskab},  ejendom {ejendom}, lejemaal {lejemaal}, lejer {lejer}";
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        if (_dataMode == EnumTypes.DataMode.Ejendom)
                        {
                            // Every lejer row with the same four keys gets the new comment before
                            // SaveComment stores it for the selected year and month. RefreshData
                            // then shows the change in the pivot.
                            var frmElems = _lejerDisplaydata.Where(ejd => ejd.selskab == selskab && ejd.ejendom == ejendom && ejd.lejemaal == lejemaal && ejd.lejer == lejer);
                            foreach (var ejd in frmElems)
                            {
                                ejd.kommentardato = kommentardato;
                                ejd.kommentaraf = afbruger.ToString();
                                ejd.kommentartekst = frm.Kommentar;
                            }
                            CommentClass.SaveComment(_unikdb, selskab, ejendom, lejemaal, lejer, afbruger.ToString(), kommentardato, frm.Kommentar,
                                _valgtaar, _valgtmaaned);
                            pivotgrid.RefreshData();
                            SetStatus("Kommentar opdateret", true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like KommentLejer one level up, using the lml comment fields. It needs only
        /// selskab, ejendom and lejemaal to be positive.
        /// </summary>
        private void KommentLejemaal()
        {
            if (_dataMode != EnumTypes.DataMode.Ejendom)
                return;

            PivotCellEventArgs cellInfo = pivotgrid.Cells.GetFocusedCellInfo();
            PivotDrillDownDataSource odata = pivotgrid.CreateDrillDownDataSource(cellInfo.ColumnIndex, cellInfo.RowIndex);
            if (odata.RowCount > 0)
            {
                int selskab = Convert.ToInt32(odata.GetValue(0, "selskab"));
                int ejendom = Convert.ToInt32(odata.GetValue(0, "ejendom"));
                int lejemaal = Convert.ToInt32(odata.GetValue(0, "lejemaal"));
                if (selskab > 0 && ejendom > 0 && lejemaal > 0)
                {
                    var afbruger = odata.GetValue(0, "lmlkommentaraf");
                    if (string.IsNullOrEmpty(afbruger?.ToString()))
                        afbruger = Program.Brugernavn;

                    var dato = odata.GetValue(0, "lmlkommentardato");
                    var kommentardato = DateTime.Today;
                    if (dato != null)
                        kommentardato = Convert.ToDateTime(dato);

                    var tekst = odata.GetValue(0, "lmlkommentartekst");
                    if (!string.IsNullOrEmpty(tekst?.ToString()))
                        tekst = odata.GetValue(0, "lmlkommentartekst").ToString();
                    else
                        tekst = string.Empty;

                    var frm = new GodkendDlg(afbruger.ToString(), kommentardato, tekst.ToString());
                    frm.Text = $@"Kommentar selskab {selskab},  ejendom {ejendom}, lejemaal {lejemaal}";
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        if (_dataMode == EnumTypes.DataMode.Ejendom)
                        {
                            // The match ignores lejer, so every lejer row under the same lejemål
                            // gets the comment. For example, two tenant rows under lease 12-3-45
                            // both receive the same lml comment text.
                            var frmElems = _lejerDisplaydata.Where(ejd => ejd.selskab == selskab && ejd.ejendom == ejendom && ejd.lejemaal == lejemaal);
                            foreach (var ejd in frmElems)
                            {
                                ejd.lmlkommentardato = kommentardato;
                                ejd.lmlkommentaraf = afbruger.ToString();
                                ejd.lmlkommentartekst = frm.Kommentar;
                            }
                            // The comment is stored once per lejemål through SaveLejemaalComment,
                            // without a lejer key.
                            CommentClass.SaveLejemaalComment(_unikdb, selskab, ejendom, lejemaal, afbruger.ToString(), kommentardato, frm.Kommentar,
                                _valgtaar, _valgtmaaned);
                            pivotgrid.RefreshData();
                            SetStatus("Kommentar opdateret", true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Approves the single ejendom behind the focused cell. The dialog is filled with any
        /// approval the row already has, or else with the current user, today's date and an empty
        /// text.
        /// </summary>
        private void Godkend()
        {
            PivotCellEventArgs cellInfo = pivotgrid.Cells.GetFocusedCellInfo();
            PivotDrillDownDataSource odata = pivotgrid.CreateDrillDownDataSource(cellInfo.ColumnIndex, cellInfo.RowIndex);
            if (odata.RowCount > 0)
            {
                int selskab = Convert.ToInt32(odata.GetValue(0, "selskab"));
                int ejendom = Convert.ToInt32(odata.GetValue(0, "ejendom"));
                // boligposid is read for SaveAcceptance but is not part of the positivity check
                // below.
                int boligpostid = Convert.ToInt32(odata.GetValue(0, "boligposid"));
                if (selskab > 0 && ejendom > 0)
                {
                    var afbruger = odata.GetValue(0, "godkendtaf");
                    if (string.IsNullOrEmpty(afbruger?.ToString()))
                        afbruger = Program.Brugernavn;

                    var dato = odata.GetValue(0, "godkendt");
                    var godkendtDato = DateTime.Today;
                    if (dato != null)
                        godkendtDato = Convert.ToDateTime(dato);

                    var tekst = odata.GetValue(0, "godkendttekst");
                    if (!string.IsNullOrEmpty(tekst?.ToString()))
                        tekst = odata.GetValue(0, "godkendttekst").ToString();
                    else
                        tekst = string.Empty;

                    var frm = new GodkendDlg(afbruger.ToString(), godkendtDato, tekst.ToString());
                    frm.Text = $@"Godkend selskab {selskab}, ejendom {ejendom}";
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        //Godkendelse på ejendomsformen
                        if (_dataMode == EnumTypes.DataMode.Selskab)
                        {
                            var frmElems = _ejendomDisplayData.Where(ejd => ejd.selskab == selskab && ejd.ejendom == ejendom);
                            foreach (var ejd in frmElems)
                            {
                                ejd.godkendt = godkendtDato;
                                ejd.godkendtaf = afbruger.ToString();
                                ejd.godkendttekst = frm.Kommentar;
                            }
                            AcceptClass.SaveAcceptance(_unikdb, selskab, ejendom, afbruger.ToString(), godkendtDato, frm.Kommentar,
                                _valgtaar, _valgtmaaned, boligpostid);
                            pivotgrid.RefreshData();
                            SetStatus("Godkendelse oprettet", true);

                        }
                        //Godkendelse på det almene niveau
                        if (_dataMode == EnumTypes.DataMode.All)
                        {
                            var frmElems = _ejendomDisplayData.Where(ejd => ejd.selskab == selskab && ejd.ejendom == ejendom);
                            foreach (var ejd in frmElems)
                            {
                                ejd.godkendt = godkendtDato;
                                ejd.godkendtaf = afbruger.ToString();
                                ejd.godkendttekst = frm.Kommentar;
                            }
                            AcceptClass.SaveAcceptance(_unikdb, selskab, ejendom, afbruger.ToString(), godkendtDato, frm.Kommentar,
                                _valgtaar, _valgtmaaned, boligpostid);
                            pivotgrid.RefreshData();
                            SetStatus("Godkendelse oprettet", true);
                        }



                    }
                }
            }
        }

    }
}
