/*
 * Handles the form's comment, layout and button-state actions on the focused cell of the pivot
 * grid. Each comment action reads the keys and existing comments from the first drill-down record
 * behind that cell, opens a dialog, writes the result into matching rows of _lejerDisplaydata,
 * persists it through CommentClass for the selected year and month, and then refreshes the grid.
 * HandleButtons recomputes which ribbon items are enabled whenever the focused cell changes.
 * Layouts are listed, loaded and deleted per view level through _unikdb, or saved to and restored
 * from XML files. The in-memory rows and the stored comments are changed in the same call, so the
 * grid shows the new state without reloading data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraPivotGrid;
using KonvToolbox;
using KonvUiToolbox;
using KonvBririZaToolbox.Db;
using RennoBex;
using ModuleHandling;
using Opkraevningstjek.Classes;
using static Opkraevningstjek.Classes.EnumTypes;
using BririZa.Legacy.Security;
using BririZa.Legacy.Security.SqlInitializer;
namespace Opkraevningstjek
{
    public partial class AlmenForm : DevExpress.XtraBars.Ribbon.RibbonForm
    {
        #region Methods
        /// <summary>
        /// Adds or replaces a comment on an opkrtype at one of four levels chosen in the dialog: 1
        /// or any other value for the whole opkrtype, 2 for a lejemaal, 3 for a lejer, 4 for an
        /// ejendom. The dictionary keys match those level numbers, so the dialog can show the
        /// comment already stored at each level.
        /// </summary>
        private void KommentOpkraevningstype()
        {
            Dictionary<int,string> kommentarer = new Dictionary<int, string>();
            // Only the first record behind the focused cell is used, so a cell aggregating several
            // lejemaal takes its keys from whichever record comes first.
            PivotCellEventArgs focus = pivotgrid.Cells.GetFocusedCellInfo();
            PivotDrillDownDataSource dt = pivotgrid.CreateDrillDownDataSource(focus.ColumnIndex, focus.RowIndex);
            if (dt.RowCount > 0)
            {
                // Convert.ToInt32 turns a null value into 0, so a missing key fails the
                // greater-than-zero check below instead of throwing.
                int selskab = Convert.ToInt32(dt.GetValue(0, "selskab"));
                int ejendom = Convert.ToInt32(dt.GetValue(0, "ejendom"));
                int lejemaal = Convert.ToInt32(dt.GetValue(0, "lejemaal"));
                int lejer = Convert.ToInt32(dt.GetValue(0, "lejer"));
                // Convert.ToString gives an empty string for null, which the opkrtype != "" check
                // then rejects.
                string opkrtype = Convert.ToString(dt.GetValue(0, "opkrtype"));
                object kommentar = dt.GetValue(0, "OpkrtypenrKommentar");
                object kommentarLejemal = dt.GetValue(0, "OpkrtypeLejemaalKommentar");
                object kommentarLejer = dt.GetValue(0, "OpkrtypeLejerKommentar");
                object kommentarEjendom = dt.GetValue(0, "OpkrtypeEjendomKommentar");
                kommentarer.Add(1, kommentar == null ? null : kommentar.ToString());
                kommentarer.Add(2, kommentarLejemal == null ? null : kommentarLejemal.ToString());
                kommentarer.Add(3, kommentarLejer == null ? null : kommentarLejer.ToString());
                kommentarer.Add(4, kommentarEjendom == null ? null : kommentarEjendom.ToString());
                // All four keys and the opkrtype must be present; a cell at a summary level, where
                // some key is 0, opens no dialog.
                if (selskab > 0 && ejendom > 0 && lejemaal>0 && lejer>0 && opkrtype != "")
                {
                    // The comment is written by the current user today.
                    string kommentarAf = Program.Brugernavn;
                    // Time of day is dropped, so every comment written on the same day gets the
                    // same date.
                    DateTime kommentarDato = DateTime.Today;
                    GodkendDlg dlg = new GodkendDlg(kommentarAf, kommentarDato,kommentarer);
                    dlg.Text = $"Kommentar selskab {selskab},  ejendom {ejendom}, lejemaal {lejemaal}, lejer {lejer}, Opkrtypenr {opkrtype}";
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // The in-memory rows are updated and the comment is saved only in Ejendom
                        // mode; in any other mode an OK in the dialog changes nothing.
                        if (_dataMode == DataMode.Ejendom)
                        {
                            switch (dlg.kommentarniveau)
                            {
                                // Level 2 matches every lejer of the same selskab, ejendom and
                                // lejemaal with this opkrtype, so all of them show the lejemaal
                                // comment.
                                case 2:
                                    var src = _lejerDisplaydata.Where(lml => lml.selskab == selskab && lml.ejendom == ejendom && lml.lejemaal==lejemaal && lml.opkrtype == opkrtype);
                                    foreach (LejerDisplayData dta in src)
                                    {
                                        dta.OpkrtypeLejemaalKommentarDato = kommentarDato;
                                        dta.OpkrtypeLejemaalKommentarAf = kommentarAf;
                                        dta.OpkrtypeLejemaalKommentar = dlg.Kommentar;
                                    }
                                    break;
                                // Level 3 also matches lejer, so only that lejer's rows for this
                                // opkrtype change.
                                case 3:
                                    var srk = _lejerDisplaydata.Where(ljr => ljr.selskab == selskab && ljr.ejendom == ejendom && ljr.lejemaal == lejemaal && ljr.lejer==lejer && ljr.opkrtype == opkrtype);
                                    foreach (LejerDisplayData dta in srk)
                                    {
                                        dta.OpkrtypeLejerKommentarDato = kommentarDato;
                                        dta.OpkrtypeLejerKommentarAf = kommentarAf;
                                        dta.OpkrtypeLejerKommentar = dlg.Kommentar;
                                    }
                                    break;
                                // Level 4 ignores lejemaal and lejer; for example selskab 5,
                                // ejendom 12 updates every row of that ejendom with the same
                                // opkrtype.
                                case 4:
                                    var srs = _lejerDisplaydata.Where(ejd => ejd.selskab == selskab && ejd.ejendom == ejendom && ejd.opkrtype==opkrtype);
                                    foreach (LejerDisplayData dta in srs)
                                    {
                                        dta.OpkrtypeEjendomKommentarDato = kommentarDato;
                                        dta.OpkrtypeEjendomKommentarAf = kommentarAf;
                                        dta.OpkrtypeEjendomKommentar = dlg.Kommentar;
                                    }
                                    break;
                                // The whole-opkrtype level matches on opkrtype alone, so rows of
                                // every selskab and ejendom in _lejerDisplaydata get the comment.
                                default:
                                    var sr = _lejerDisplaydata.Where(opkr => opkr.opkrtype == opkrtype);
                                    foreach (LejerDisplayData dta in sr)
                                    {
                                        dta.OpkrtypenrKommentarDato = kommentarDato;
                                        dta.OpkrtypenrKommentarAf = kommentarAf;
                                        dta.OpkrtypenrKommentar = dlg.Kommentar;
                                    }
                                    break;
                            }
                            // All keys are passed whatever the level; the level argument is passed
                            // along with them, together with the selected year and month.
                            CommentClass.SaveOpkrtypeComment(_unikdb, selskab, ejendom, lejemaal, lejer, opkrtype, kommentarAf, kommentarDato, dlg.Kommentar, _valgtaar, _valgtmaaned,dlg.kommentarniveau);
                            // RefreshData makes the pivot grid re-read the modified
                            // LejerDisplayData objects, since they were changed in place.
                            pivotgrid.RefreshData();
                            SetStatus("Kommentar opdateret", true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds or edits the single comment on an ejendom; it does nothing unless the form is in
        /// Ejendom mode.
        /// </summary>
        private void KommentEjendom()
        {
            if (_dataMode != DataMode.Ejendom) return;
            PivotCellEventArgs focus = pivotgrid.Cells.GetFocusedCellInfo();
            PivotDrillDownDataSource dt = pivotgrid.CreateDrillDownDataSource(focus.ColumnIndex, focus.RowIndex);
            if (dt.RowCount > 0)
            {
                int selskab = Convert.ToInt32(dt.GetValue(0, "selskab"));
                int ejendom = Convert.ToInt32(dt.GetValue(0, "ejendom"));
                if (selskab > 0 && ejendom > 0)
                {
                    object muligAf = dt.GetValue(0, "EjendomKommentarAf");
                    // An empty author falls back to the current user; an existing author is kept,
                    // so editing a comment does not change who it is credited to.
                    if (string.IsNullOrEmpty(muligAf?.ToString())) muligAf = Program.Brugernavn;
                    object muligDate = dt.GetValue(0, "EjendomKommentarDato");
                    DateTime kommentarDato = DateTime.Today;
                    // An existing date is kept as well; only a new comment gets today's date.
                    if (muligDate != null) kommentarDato = Convert.ToDateTime(muligDate);
                    object muligKommentar = dt.GetValue(0, "EjendomKommentar");
                    // Normalises a null or empty comment to an empty string so the dialog receives
                    // text in every case.
                    if (!string.IsNullOrEmpty(muligKommentar?.ToString())) muligKommentar = dt.GetValue(0, "EjendomKommentar").ToString(); else muligKommentar = string.Empty;
                    GodkendDlg dlg = new GodkendDlg(muligAf.ToString(), kommentarDato, muligKommentar.ToString());
                    dlg.Text = $"Kommentar selskab {selskab},  ejendom {ejendom}";
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        if (_dataMode == DataMode.Ejendom)
                        {
                            // Every lejer row of the ejendom carries a copy of the ejendom
                            // comment, so all of them are updated to keep the grid consistent.
                            var src = _lejerDisplaydata.Where(ejd => ejd.selskab == selskab && ejd.ejendom == ejendom);
                            foreach (LejerDisplayData dta in src)
                            {
                                dta.EjendomKommentarDato = kommentarDato;
                                dta.EjendomKommentarAf = muligAf.ToString();
                                dta.EjendomKommentar = dlg.Kommentar;
                            }
                            // Saves with the author and date shown in the dialog, which for an
                            // existing comment are the stored ones rather than the current user
                            // and today.
                            CommentClass.SaveEjendomComment(_unikdb, selskab, ejendom, muligAf.ToString(), kommentarDato, dlg.Kommentar,_valgtaar,_valgtmaaned);
                            pivotgrid.RefreshData();
                            SetStatus("Kommentar opdateret", true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes an opkrtype comment at the level the user picks in the dialog, clearing the
        /// matching in-memory rows and the stored comment.
        /// </summary>
        private void AfKommentOpkrtype()
        {
            Dictionary<int,string> kommentarer = new Dictionary<int, string>();
            // Runs only in Ejendom mode; the dictionary created above stays empty otherwise.
            if (_dataMode != DataMode.Ejendom) return;
            PivotCellEventArgs focus = pivotgrid.Cells.GetFocusedCellInfo();
            PivotDrillDownDataSource dt = pivotgrid.CreateDrillDownDataSource(focus.ColumnIndex, focus.RowIndex);
            if (dt.RowCount > 0)
            {
                int selskab = Convert.ToInt32(dt.GetValue(0, "selskab"));
                int ejendom = Convert.ToInt32(dt.GetValue(0, "ejendom"));
                int lejemaal = Convert.ToInt32(dt.GetValue(0, "lejemaal"));
                int lejer = Convert.ToInt32(dt.GetValue(0, "lejer"));
                string opkrtype = Convert.ToString(dt.GetValue(0, "opkrtype"));
                // Only selskab, ejendom and opkrtype are required here; lejemaal and lejer may be
                // 0 and are then used as they are in the level 2 and 3 filters.
                if (selskab > 0 && ejendom > 0 && opkrtype!="")
                {
                    kommentarer.Add(1, Convert.ToString(dt.GetValue(0, "OpkrtypenrKommentar")));
                    kommentarer.Add(2, Convert.ToString(dt.GetValue(0, "OpkrtypeLejemaalKommentar")));
                    kommentarer.Add(3, Convert.ToString(dt.GetValue(0, "OpkrtypeLejerKommentar")));
                    kommentarer.Add(4, Convert.ToString(dt.GetValue(0, "OpkrtypeEjendomKommentar")));
                    // The dialog receives the current comment of each level under the same keys 1
                    // to 4 that KommentOpkraevningstype uses.
                    FjernKommentarUdvidet dlg = new FjernKommentarUdvidet(kommentarer);
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        switch (dlg.kommentarniveau)
                        {
                            // Level 2 passes lejer as null to RemoveOpkrComment, mirroring the
                            // in-memory filter that ignores lejer.
                            case 2:
                                var src = _lejerDisplaydata.Where(ejd => ejd.selskab == selskab && ejd.ejendom == ejendom && ejd.lejemaal==lejemaal && ejd.opkrtype.Equals(opkrtype));
                                foreach (LejerDisplayData dta in src)
                                {
                                    // Text, author and date are all set to null so the row shows
                                    // no trace of the removed comment.
                                    dta.OpkrtypeLejemaalKommentar = null;
                                    dta.OpkrtypeLejemaalKommentarAf = null;
                                    dta.OpkrtypeLejemaalKommentarDato = null;
                                }
                                CommentClass.RemoveOpkrComment(_unikdb, selskab, ejendom, lejemaal, null, opkrtype, _valgtaar, _valgtmaaned);
                                pivotgrid.RefreshData();
                                SetStatus("Kommentar fjernet", true);
                                break;
                            // Level 3 passes every key, matching the in-memory filter on the
                            // single lejer.
                            case 3:
                                var srk = _lejerDisplaydata.Where(ejd => ejd.selskab == selskab && ejd.ejendom == ejendom && ejd.lejemaal==lejemaal && ejd.lejer==lejer && ejd.opkrtype.Equals(opkrtype));
                                foreach (LejerDisplayData dta in srk)
                                {
                                    dta.OpkrtypeLejerKommentarAf = null;
                                    dta.OpkrtypeLejerKommentar = null;
                                    dta.OpkrtypeLejerKommentarDato = null;
                                }
                                CommentClass.RemoveOpkrComment(_unikdb, selskab, ejendom, lejemaal, lejer, opkrtype, _valgtaar, _valgtmaaned);
                                pivotgrid.RefreshData();
                                SetStatus("Kommentar fjernet", true);
                                break;
                            // Level 4 passes lejemaal and lejer as null, matching the in-memory
                            // filter on selskab, ejendom and opkrtype.
                            case 4:
                                var sra = _lejerDisplaydata.Where(ejd => ejd.selskab == selskab && ejd.ejendom == ejendom && ejd.opkrtype.Equals(opkrtype));
                                foreach (LejerDisplayData dta in sra)
                                {
                                    dta.OpkrtypeEjendomKommentarAf = null;
                                    dta.OpkrtypeEjendomKommentar = null;
                                    dta.OpkrtypeEjendomKommentarDato = null;
                                }
                                CommentClass.RemoveOpkrComment(_unikdb, selskab, ejendom, null, null, opkrtype, _valgtaar, _valgtmaaned);
                                pivotgrid.RefreshData();
                                SetStatus("Kommentar fjernet", true);
                                break;
                            // The whole-opkrtype level passes all four keys as null and clears the
                            // comment from every row with this opkrtype.
                            default:
                                // Equals is called on each row's opkrtype, so a row whose opkrtype
                                // is null would throw here.
                                var sr = _lejerDisplaydata.Where(ejd => ejd.opkrtype.Equals(opkrtype));
                                foreach (LejerDisplayData dta in sr)
                                {
                                    dta.OpkrtypenrKommentarAf = null;
                                    dta.OpkrtypenrKommentar = null;
                                    dta.OpkrtypenrKommentarDato = null;
                                }
                                CommentClass.RemoveOpkrComment(_unikdb, null, null, null, null, opkrtype, _valgtaar, _valgtmaaned);
                                pivotgrid.RefreshData();
                                SetStatus("Kommentar fjernet", true);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the ejendom comment after a yes/no confirmation showing the selskab and ejendom
        /// numbers.
        /// </summary>
        private void AfKommentEjendom()
        {
            PivotCellEventArgs focus = pivotgrid.Cells.GetFocusedCellInfo();
            PivotDrillDownDataSource dt = pivotgrid.CreateDrillDownDataSource(focus.ColumnIndex, focus.RowIndex);
            if (dt.RowCount > 0)
            {
                int selskab = Convert.ToInt32(dt.GetValue(0, "selskab"));
                int ejendom = Convert.ToInt32(dt.GetValue(0, "ejendom"));
                // Both keys must be positive; summary cells whose first record lacks them do
                // nothing.
                if (selskab > 0 && ejendom > 0)
                {
                    if (Dialogs.QuestionBox($"Ønsker du at fjerne kommentar for selskab {selskab} ejendom {ejendom}", "Fjern kommentar", MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                    {
                        // The mode is checked only after confirmation, so outside Ejendom mode the
                        // question is asked but nothing is removed.
                        if (_dataMode == DataMode.Ejendom)
                        {
                            var src = _lejerDisplaydata.Where(ejd => ejd.selskab == selskab && ejd.ejendom == ejendom);
                            foreach (LejerDisplayData dta in src)
                            {
                                dta.EjendomKommentar = null;
                                dta.EjendomKommentarAf = null;
                                dta.EjendomKommentarDato = null;
                            }
                            // Passes null for the two remaining key arguments along with the
                            // selected year and month.
                            CommentClass.RemoveComment(_unikdb, selskab, ejendom,null,null, _valgtaar, _valgtmaaned);
                            pivotgrid.RefreshData();
                            SetStatus("Kommentar fjernet", true);
                        }
                    }
                }
            }
        }

        
        #endregion

        /// <summary>
        /// Forwards the ribbon click to Godkend.
        /// </summary>
        private void barButtonItem11_ItemClick(object sender, ItemClickEventArgs e)
        {
            Godkend();
        }

        /// <summary>
        /// Forwards the ribbon click to Afgodkend.
        /// </summary>
        private void barButtonItem12_ItemClick(object sender, ItemClickEventArgs e)
        {
            Afgodkend();
        }

        /// <summary>
        /// Applies the layout named in layoutcbe only when autopaatrykchk is checked; the name may
        /// be null when nothing is selected.
        /// </summary>
        private void LoadLayout()
        {
            if (Convert.ToBoolean(autopaatrykchk.EditValue))
            {
                UpdateLayout(layoutcbe.EditValue?.ToString());
                // RenameCaptions runs after UpdateLayout so its captions apply to the layout just
                // loaded.
                RenameCaptions();
            }
        }

        /// <summary>
        /// The timer is stopped first, so each Start leads to exactly one layout load.
        /// </summary>
        private void layoutloadtimer_Tick(object sender, EventArgs e)
        {
            layoutloadtimer.Stop();
            LoadLayout();
        }

        /// <summary>
        /// Enables each pair of ribbon items from the focused cell's first record: in each pair one
        /// item is enabled when a value is empty and the other when it is set, so exactly one of
        /// the two is usable. A cell with no records leaves every item as it was.
        /// </summary>
        private void HandleButtons()
        {
            PivotCellEventArgs focus = pivotgrid.Cells.GetFocusedCellInfo();
            PivotDrillDownDataSource dt = pivotgrid.CreateDrillDownDataSource(focus.ColumnIndex, focus.RowIndex);
            if (dt.RowCount > 0)
            {
                object muligaf = dt.GetValue(0, "godkendtaf");
                // An empty godkendtaf enables godkendbtn and disables fjerngodkendbtn; a filled
                // one does the opposite.
                godkendbtn.Enabled = string.IsNullOrEmpty(muligaf?.ToString());
                fjerngodkendbtn.Enabled = !godkendbtn.Enabled;
                object skommentar = dt.GetValue(0, "lmlkommentaraf");
                barButtonItem14.Enabled = string.IsNullOrEmpty(skommentar?.ToString());
                barButtonItem20.Enabled = !barButtonItem14.Enabled;
                object skommentar1 = dt.GetValue(0, "EjendomKommentar");
                barButtonItem26.Enabled = string.IsNullOrEmpty(skommentar1?.ToString());
                barButtonItem27.Enabled = !barButtonItem26.Enabled;
                object skommentar2 = dt.GetValue(0, "kommentaraf");
                barButtonItem12.Enabled = string.IsNullOrEmpty(skommentar2?.ToString());
                barButtonItem13.Enabled = !barButtonItem12.Enabled;
                // Both flags start true and are cleared only when all four opkrtype comments are
                // filled or all four are empty.
                bool komIkkeFindesOpk = true;
                bool komEksisterer = true;
                object skommentarOpk1 = dt.GetValue(0, "OpkrtypenrKommentar");
                object skommentarOpk2 = dt.GetValue(0, "OpkrtypeLejemaalKommentar");
                object skommentarOpk3 = dt.GetValue(0, "OpkrtypeLejerKommentar");
                object skommentarOpk4 = dt.GetValue(0, "OpkrtypeEjendomKommentar");
                // All four levels filled clears komIkkeFindesOpk, so barButtonItem24 is disabled.
                if (!string.IsNullOrEmpty(skommentarOpk1?.ToString()) && !string.IsNullOrEmpty(skommentarOpk2?.ToString()) &&
                    !string.IsNullOrEmpty(skommentarOpk3?.ToString()) && !string.IsNullOrEmpty(skommentarOpk4?.ToString()))
                {
                    komIkkeFindesOpk = false;
                }

                // All four empty clears komEksisterer, so barButtonItem25 is disabled; with a mix,
                // for example only the lejemaal level filled, both items stay enabled.
                if (string.IsNullOrEmpty(skommentarOpk1?.ToString()) && string.IsNullOrEmpty(skommentarOpk2?.ToString()) &&
                    string.IsNullOrEmpty(skommentarOpk3?.ToString()) && string.IsNullOrEmpty(skommentarOpk4?.ToString()))
                {
                    komEksisterer = false;
                }

                barButtonItem24.Enabled = komIkkeFindesOpk;
                barButtonItem25.Enabled = komEksisterer;
            }
        }
        /// <summary>
        /// Recomputes button states each time the focused cell moves.
        /// </summary>
        private void pivotgrid_FocusedCellChanged(object sender, EventArgs e)
        {
            HandleButtons();
        }

        /// <summary>
        /// Forwards the click to GodkendAlle.
        /// </summary>
        private void barButtonItem11_ItemClick_1(object sender, ItemClickEventArgs e)
        {
            GodkendAlle();
        }

        /// <summary>
        /// Forwards the click to KommentLejer.
        /// </summary>
        private void barButtonItem12_ItemClick_1(object sender, ItemClickEventArgs e)
        {
            KommentLejer();
        }

        /// <summary>
        /// Forwards the click to AfKomment.
        /// </summary>
        private void barButtonItem13_ItemClick(object sender, ItemClickEventArgs e)
        {
            AfKomment();
        }

        /// <summary>
        /// Re-applies the totals settings when the edit value changes.
        /// </summary>
        private void barEditItem2_EditValueChanged(object sender, EventArgs e)
        {
            DoTotals();
        }

        /// <summary>
        /// Asks for confirmation before KommentOpkraevningstype when CommentClass reports an
        /// existing comment for this opkrtype in the selected year and month.
        /// </summary>
        private void barButtonItem24_ItemClick(object sender, ItemClickEventArgs e)
        {
            PivotCellEventArgs focus = pivotgrid.Cells.GetFocusedCellInfo();
            PivotDrillDownDataSource dt = pivotgrid.CreateDrillDownDataSource(focus.ColumnIndex, focus.RowIndex);
            // A cell with no underlying records has no charge type to comment on.
            if (dt.RowCount == 0) return;
            string opkrtype = Convert.ToString(dt.GetValue(0, "opkrtype"));
            // The four key parts are passed as null, so the check is made with opkrtype alone and
            // not with the focused cell's selskab or ejendom.
            if (CommentClass.CheckIfOpkrCommentExists(_unikdb,null,null,null,null,opkrtype, _valgtaar, _valgtmaaned))
            {
                DialogResult svar = MessageBox.Show("Ønsker du at oprette den samme kommentar flere gange?", "Bekræft", MessageBoxButtons.OKCancel);
                if (svar == DialogResult.OK)
                {
                    KommentOpkraevningstype();
                }
            }
            else
            {
                KommentOpkraevningstype();
            }
        }

        /// <summary>
        /// Forwards the click to AfKommentOpkrtype.
        /// </summary>
        private void barButtonItem25_ItemClick(object sender, ItemClickEventArgs e)
        {
            AfKommentOpkrtype();
        }

        /// <summary>
        /// Forwards the click to KommentEjendom.
        /// </summary>
        private void barButtonItem26_ItemClick(object sender, ItemClickEventArgs e)
        {
            KommentEjendom();
        }

        /// <summary>
        /// Forwards the click to AfKommentEjendom.
        /// </summary>
        private void barButtonItem27_ItemClick(object sender, ItemClickEventArgs e)
        {
            AfKommentEjendom();
        }
        /// <summary>
        /// All six row and column total options follow the one value of totalchk, so totals are
        /// either all shown or all hidden.
        /// </summary>
        private void DoTotals()
        {
            pivotgrid.OptionsView.ShowColumnGrandTotalHeader = Convert.ToBoolean(totalchk.EditValue);
            pivotgrid.OptionsView.ShowColumnGrandTotals = Convert.ToBoolean(totalchk.EditValue);
            pivotgrid.OptionsView.ShowColumnTotals = Convert.ToBoolean(totalchk.EditValue);
            pivotgrid.OptionsView.ShowRowGrandTotalHeader = Convert.ToBoolean(totalchk.EditValue);
            pivotgrid.OptionsView.ShowRowGrandTotals = Convert.ToBoolean(totalchk.EditValue);
            pivotgrid.OptionsView.ShowRowTotals = Convert.ToBoolean(totalchk.EditValue);
        }

        /// <summary>
        /// Forwards the click to KommentLejemaal.
        /// </summary>
        private void barButtonItem14_ItemClick_1(object sender, ItemClickEventArgs e)
        {
            KommentLejemaal();
        }

        private void layoutcb_SelectedIndexChanged(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Row reader for GetLayoutList: takes the layout name from the first column of each row as
        /// a string.
        /// </summary>
        private string LaesLayoutData(SqlDataReader dataReader)
        {
            return dataReader.GetFieldValue<string>(0);
        }
        /// <summary>
        /// Rebuilds layoutcb from the stored layout names, each added with the same text and value
        /// and image index 0.
        /// </summary>
        private void LoadLayouts()
        {
            layoutcb.Items.Clear();
            List<string> layoutnavne = GetLayoutList();
            foreach (string naam in layoutnavne)
            {
                layoutcb.Items.Add(naam, naam, 0);
            }
            // A final blank entry with a null value and image index -1 lets the user choose no
            // layout.
            layoutcb.Items.Add("", null, -1);
            
        }

        /// <summary>
        /// Layouts are stored per form and per view: the Ejendom level reads those saved under
        /// DsOaEjendom, any other level those under DsOaLejer.
        /// </summary>
        private List<string> GetLayoutList()
        {
            return BririZaDatabase.GetData(_unikdb.DbConnection,
                DbClass.GetLayouts("Opkraevningstjek", "MainForm", _selectedLevel == AfstemningsLevel.Ejendom ? "DsOaEjendom" : "DsOaLejer"), LaesLayoutData,true);
        }

        /// <summary>
        /// Applies the chosen layout on demand; with nothing selected the click is ignored.
        /// </summary>
        private void barButtonItem15_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (!string.IsNullOrEmpty(layoutcbe.EditValue?.ToString())) UpdateLayout(layoutcbe.EditValue.ToString());
        }
        /// <summary>
        /// Keeps the progress panel centred whenever the form is resized.
        /// </summary>
        private void MainForm_Resize(object sender, EventArgs e)
        {
            SetProgressPosition();
        }

        /// <summary>
        /// Centres with integer division; for example a form 1000 wide and a panel 200 wide gives
        /// Left = 500 - 100 = 400.
        /// </summary>
        private void SetProgressPosition()
        {
            progresspanel.Left = Width / 2 - progresspanel.Width / 2;
            progresspanel.Top = Height / 2 - progresspanel.Height / 2;
        }

        /// <summary>
        /// Loads a layout from an XML file the user picks and refreshes the grid so the data is
        /// laid out again under it.
        /// </summary>
        private void barButtonItem3_ItemClick_1(object sender, ItemClickEventArgs e)
        {
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                pivotgrid.RestoreLayoutFromXml(openFileDialog.FileName);
                pivotgrid.RefreshData();
            }
        }

        /// <summary>
        /// Writes the grid's current layout to the XML file the user names; cancelling the dialog
        /// writes nothing.
        /// </summary>
        private void barButtonItem16_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                pivotgrid.SaveLayoutToXml(saveFileDialog.FileName);
            }
        }

        /// <summary>
        /// Deletes the stored layout selected in layoutcbe for the current view level after the
        /// user confirms.
        /// </summary>
        private void barButtonItem17_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (layoutcbe.EditValue != null)
            {
                var svar = Dialogs.QuestionBox($"Slet layout {layoutcbe.EditValue}", "Slet...", MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if (svar == DialogResult.OK)
                {
                    // The delete targets the same form and view names that GetLayoutList reads, so
                    // the selected name is removed from the list it came from.
                    string sqlSletLayout = DbClass.GetSletLayout("Opkraevningstjek", "MainForm", _selectedLevel == AfstemningsLevel.Ejendom ? "DsOaEjendom" : "DsOaLejer", layoutcbe.EditValue?.ToString());
                    // The connection is opened here and closed in finally, so a failing delete
                    // still leaves it closed.
                    _unikdb.DbConnection.Open();
                    try
                    {
                        var cmd = new SqlCommand(sqlSletLayout, _unikdb.DbConnection);
                        cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        _unikdb.DbConnection.Close();
                    }
                }
            }
        }
    }
}
