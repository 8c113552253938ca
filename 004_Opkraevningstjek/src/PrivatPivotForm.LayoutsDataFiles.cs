/*
 * Handles the pivot form's user actions and the helpers behind them. It covers navigation to a
 * company, property, unit or tenant through BririZaKald, and opening a tenant-level copy of the
 * form. It covers approval and comment buttons, which HandleButtons enables from the selected
 * row's fields. It covers layouts kept in the database or in XML files, and saving and loading the
 * display data as XML through a cached XmlSerializer. It also covers the older acceptance flow,
 * which edits _displayData rows and stores them through AcceptClass. Most actions call GetSelected
 * first and stop on null; after data changes they call RefreshData, SetStatus and HandleButtons in
 * that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraPivotGrid;
using Opkraevningstjek.Classes;
using Opkraevningstjek.Data;
using BririZa.Legacy.Security;
using KonvUiToolbox;
using KonvBririZaToolbox.Bolig4Integration;
using KonvBririZaToolbox.Db;

namespace Opkraevningstjek
{
    /// <summary>
    /// Pivot/datagrid visning af opsummerings view
    /// Ejendom, lejemål, lejer
    /// med mulighed for at godkende her
    /// </summary>
    public partial class PrivatPivotForm : DevExpress.XtraBars.Ribbon.RibbonForm
    {
        /// <summary>
        /// Builds the hyphen-joined key for the chosen level. Example: company 12, property 3, unit
        /// 45, tenant 2 gives "12-3-45-2" for Lejer. Each call replaces _bririZaKald with a new
        /// instance for Program.DbId.
        /// </summary>
        private void DoNaviger(EnumTypes.NavigateTo whereto)
        {
            // With no selection the method returns before a BririZaKald instance is created, so
            // the previous _bririZaKald stays in place.
            var selected = GetSelected();
            
            if (selected == null)
            {
                return;
            }

            _bririZaKald = new BririZaKald(Program.DbId);

            switch (whereto)
            {
                case EnumTypes.NavigateTo.Selskab :
                    _bririZaKald.VisSelskab(string.Format("{0}", selected.SelskabNr));
                    break;
                case EnumTypes.NavigateTo.Ejendom:
                    _bririZaKald.VisEjendom(string.Format("{0}-{1}", selected.SelskabNr, selected.EjendomNr));
                    break;
                case EnumTypes.NavigateTo.Lejemaal:
                    _bririZaKald.VisLejemaal(string.Format("{0}-{1}-{2}", selected.SelskabNr, selected.EjendomNr, selected.LejemaalNr));
                    break;
                case EnumTypes.NavigateTo.Lejer:
                    _bririZaKald.VisLejer(string.Format("{0}-{1}-{2}-{3}", selected.SelskabNr, selected.EjendomNr, selected.LejemaalNr, selected.LejerNr));
                    break;
                default :
                    // Any enum value outside the four handled levels throws, naming the parameter
                    // and carrying the bad value.
                    throw new ArgumentOutOfRangeException("whereto", whereto, null);
            }
        }

        /// <summary>
        /// Opens a second PrivatPivotForm at Lejer level for the selected row's company and
        /// property. It passes the current year, month, housing-type selection, months-back value
        /// and due-date checkbox.
        /// </summary>
        private void Visaction(object sender, EventArgs e)
        {
            var selected = GetSelected();
            if (selected == null)
            {
                return;
            }

            var selectedrow = selected.Row;

            // Company and property numbers are read from the selected item's underlying DataRow
            // through SafeGet, not from its typed properties.
            int selskabnr = selectedrow.SafeGet<int>("SelskabNr");
            int ejendomnr = selectedrow.SafeGet<int>("EjendomNr");

            var lejerform = new PrivatPivotForm(EnumTypes.AfstemningsLevel.Lejer);

            // MdiParent is set before Show, so the new form opens inside the same MDI container.
            // ShowInfo runs only after the form is visible.
            lejerform.MdiParent = MdiParent;
            lejerform.Show();

            lejerform.ShowInfo(selskabnr, ejendomnr, _valgtaar, _valgtmaaned, boligtype.EditValue, GetBagud, hentmedforfaldchk.Checked);
        }

        private void Gokendaction(object sender, EventArgs e)
        {
            Godkend();
        }

        /// <summary>
        /// Writes the status text and pumps the message loop so the label repaints before any long
        /// step that follows. With autotimeout set, the next infotimer tick clears the text again.
        /// </summary>
        private void SetStatus(string info, bool autotimeout)
        {
            statuslbl.Caption = info;
            Application.DoEvents();
            if (autotimeout) infotimer.Start();
        }

        private void infotimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so the clear happens once; the SetStatus call with false
            // does not restart it.
            infotimer.Stop();

            SetStatus("", false);
        }

        #region Godkend

        private void barButtonItem11_ItemClick(object sender, ItemClickEventArgs e)
        {
            Godkend();
        }

        private void barButtonItem12_ItemClick(object sender, ItemClickEventArgs e)
        {
            Afgodkend();
        }


        #endregion

        /// <summary>
        /// Applies the chosen layout only when the auto-apply checkbox is true; an empty combo
        /// passes null to UpdateLayout. RenameCaptions runs after UpdateLayout, so it works on the
        /// columns as the restored layout left them.
        /// </summary>
        private void LoadLayout()
        {
            if (Convert.ToBoolean(autopaatrykchk.EditValue))
            {
                UpdateLayout(layoutcbe.EditValue?.ToString());
                RenameCaptions();
            }
        }

        private void layoutloadtimer_Tick(object sender, EventArgs e)
        {
            // Works as a one-shot timer: it stops itself before loading, so each start applies the
            // layout once.
            layoutloadtimer.Stop();

            LoadLayout();
        }

        /// <summary>
        /// Enables or disables ribbon buttons in complementary pairs from the selected row, so
        /// exactly one button of each pair is active. With no selection the buttons keep their
        /// previous state.
        /// </summary>
        private void HandleButtons()
        {
            var selected = GetSelected();

            if (selected == null)
            {
                return;
            }

            // At Ejendom level only the approval pair (Godkendtaf1) and the older acceptance pair
            // (AcceptAf) are set. Every other level uses the comment and second-approval buttons.
            if (_selectedLevel == EnumTypes.AfstemningsLevel.Ejendom)
            {
                godkendbtn.Enabled = string.IsNullOrEmpty(selected.Godkendtaf1);
                fjerngodkendbtn.Enabled = !godkendbtn.Enabled;

                barButtonItem22.Enabled = string.IsNullOrEmpty(selected.AcceptAf);
                barButtonItem23.Enabled = !barButtonItem22.Enabled;
            }
            else
            {
                barButtonItem14.Enabled = string.IsNullOrEmpty(selected.Godkendtaf2);
                barButtonItem20.Enabled = !barButtonItem14.Enabled;

                bool enabledCC = true;
                bool enabledSC = true;

                // enabledCC turns false only when all four charge-type comments are filled, and
                // enabledSC only when all four are empty. With a mix, for example only
                // OpkrtypeKommentar set, both buttons stay enabled.
                if (!string.IsNullOrEmpty(selected.OpkrtypeKommentar) &&
                    !string.IsNullOrEmpty(selected.OpkrtypeLejemaalKommentar) &&
                    !string.IsNullOrEmpty(selected.OpkrtypeLejerKommentar) &&
                    !string.IsNullOrEmpty(selected.OpkrtypeEjendomKommentar))
                {
                    enabledCC = false;
                }

                if (string.IsNullOrEmpty(selected.OpkrtypeKommentar) &&
                    string.IsNullOrEmpty(selected.OpkrtypeLejemaalKommentar) &&
                    string.IsNullOrEmpty(selected.OpkrtypeLejerKommentar) &&
                    string.IsNullOrEmpty(selected.OpkrtypeEjendomKommentar))
                {
                    enabledSC = false;
                }
                barButtonItem24.Enabled = enabledCC;
                barButtonItem25.Enabled = enabledSC;

                // The property-comment pair flips on whether EjendomKommentar is empty.
                barButtonItem26.Enabled = string.IsNullOrEmpty(selected.EjendomKommentar);
                
                barButtonItem27.Enabled = !barButtonItem26.Enabled;

                // This pair is keyed on Godkendtaf1, while the first pair in this branch uses
                // Godkendtaf2.
                barButtonItem12.Enabled = string.IsNullOrEmpty(selected.Godkendtaf1);
                barButtonItem13.Enabled = !barButtonItem12.Enabled;
            }

            
        }

        #region accept

        private void barButtonItem11_ItemClick_1(object sender, ItemClickEventArgs e)
        {
            GodkendAlle();
        }

        #endregion

        #region Kommentar

        #endregion

        /// <summary>
        /// Looks for an existing comment for this tenant in the chosen year and month. If one
        /// exists, the user must confirm before a duplicate is made; Cancel does nothing.
        /// </summary>
        private void barButtonItem12_ItemClick_1(object sender, ItemClickEventArgs e)
        {
            var selected = GetSelected();
            if (selected == null)
            {
                return;
            }
            if (CommentClass.CheckIfOpkrCommentExists(_unikdb, selected.SelskabNr, selected.EjendomNr, selected.LejemaalNr, selected.LejerNr, null, _valgtaar, _valgtmaaned))
            {
                var dr = MessageBox.Show("Ønsker du at oprette den samme kommentar flere gange?", "Bekræft", MessageBoxButtons.OKCancel);
                if (dr == DialogResult.OK)
                {
                    KommentLejer();
                }
            }
            else
            {
                KommentLejer();
            }
        }

        private void barButtonItem13_ItemClick(object sender, ItemClickEventArgs e)
        {
            AfKomment();
        }

        private void barEditItem2_EditValueChanged(object sender, EventArgs e)
        {
            DoTotals();
        }

        #region Layout
        
        #endregion

        /// <summary>
        /// One checkbox drives all six row and column total options together. A null EditValue
        /// converts to false and hides every total.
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
        /// Same duplicate check as the tenant comment, but at unit level: the tenant argument is
        /// null, so any unit-level comment for the period counts.
        /// </summary>
        private void barButtonItem14_ItemClick_1(object sender, ItemClickEventArgs e)
        {

            var selected = GetSelected();
            if (selected == null)
            {
                return;
            }
            if (CommentClass.CheckIfOpkrCommentExists(_unikdb, selected.SelskabNr, selected.EjendomNr, selected.LejemaalNr, null, null, _valgtaar, _valgtmaaned))
            {
                var dr = MessageBox.Show("Ønsker du at oprette den samme kommentar flere gange?", "Bekræft", MessageBoxButtons.OKCancel);
                if (dr == DialogResult.OK)
                {
                    KommentLejemaal();
                }
            }
            else
            {
                KommentLejemaal();
            }

        }

        private void layoutcb_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private string LaesLayoutData(SqlDataReader dataReader)
        {
            // Column 0 of each result row carries the layout name.
            return dataReader.GetFieldValue<string>(0);   // layout
        }

        /// <summary>
        /// Rebuilds the layout combo from the database, using each name as both value and
        /// description. A blank entry with a null value is appended last so the user can pick no
        /// layout.
        /// </summary>
        private void LoadLayouts()
        {
            layoutcb.Items.Clear();

            var layouts = GetLayoutList();
            foreach (var lay in layouts)
            {
                layoutcb.Items.Add(lay, lay,0);
            }

            layoutcb.Items.Add("", null, 0);
            
        }

        private void RemovelayoutFromList(string name)
        {
            ImageComboBoxItem found = null;

            // The loop keeps the last matching item and removes only that one. The blank entry's
            // null value never equals a name.
            foreach (ImageComboBoxItem cbi in layoutcb.Items)
            {
                // ReSharper disable once ImplicitlyCapturedClosure
                if (cbi.Value?.ToString() == name)
                {
                    found = cbi;
                }
            }

            if (found != null) layoutcb.Items.Remove(found);
        }

        private List<string> GetLayoutList()
		{
		    // Layouts are keyed by application, form name and a data-source key chosen by level:
		    // DsOaEjendom at Ejendom level, DsOaLejer at every other level.
		    return BririZaDatabase.GetData<string>(_unikdb.DbConnection,
		        DbClass.GetLayouts("Opkraevningstjek", "ErhvervPivotForm", _selectedLevel == EnumTypes.AfstemningsLevel.Ejendom ? "DsOaEjendom" : "DsOaLejer"),
				LaesLayoutData, true);
		}

        private void barButtonItem15_ItemClick(object sender, ItemClickEventArgs e)
        {
            // A layout is applied only when a non-empty name is selected.
            if (!string.IsNullOrEmpty(layoutcbe.EditValue?.ToString()))
                UpdateLayout(layoutcbe.EditValue.ToString());
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            SetProgressPosition();
        }

        private void SetProgressPosition()
        {
            // Centres the progress panel with integer division. Example: form width 1000 and panel
            // width 300 give Left = 500 - 150 = 350.
            progresspanel.Left = Width / 2 - progresspanel.Width / 2;
            progresspanel.Top = Height / 2 - progresspanel.Height / 2;
        }

        private void barButtonItem3_ItemClick_1(object sender, ItemClickEventArgs e)
        {
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The layout file is restored first, then RefreshData recalculates the grid under
                // the new field arrangement.
                pivotgrid.RestoreLayoutFromXml(openFileDialog.FileName);
                pivotgrid.RefreshData();
            }
        }

        private void barButtonItem16_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                pivotgrid.SaveLayoutToXml(saveFileDialog.FileName);
            }
        }


        #region Layout

        /// <summary>
        /// Deletes the selected layout after confirmation, using the same three keys as
        /// GetLayoutList so it removes an entry from the same set that is listed.
        /// </summary>
        private void barButtonItem17_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (layoutcbe.EditValue != null)
            {
                var dr = Dialogs.QuestionBox($"Slet layout {layoutcbe.EditValue}", "Slet...", MessageBoxButtons.OKCancel);
                if (dr == DialogResult.OK)
                {
                    var sqldel = DbClass.GetSletLayout("Opkraevningstjek", "ErhvervPivotForm", _selectedLevel == EnumTypes.AfstemningsLevel.Ejendom ? "DsOaEjendom" : "DsOaLejer", layoutcbe.EditValue?.ToString());
                    // The shared connection is opened by hand and closed in finally, so it is
                    // released even if ExecuteNonQuery throws. The combo entry is removed only
                    // after the delete command succeeds.
                    _unikdb.DbConnection.Open();
                    try
                    {
                        var cmdrem = new SqlCommand(sqldel, _unikdb.DbConnection);
                        cmdrem.ExecuteNonQuery();

                        RemovelayoutFromList(layoutcbe.EditValue.ToString());
                    }
                    finally
                    {
                        _unikdb.DbConnection.Close();
                    }
                }
            }
        }
        #endregion

        private void barButtonItem18_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (saveDataDialog.ShowDialog() == DialogResult.OK)
            {
                // Writes _displayData together with the company, property, year and month to the
                // chosen XML file.
                var savedata = new SaveDataTable();

                savedata.Data = _displayData;
                // Casting to int? turns a null EditValue into null; a value that is not a boxed
                // int throws InvalidCastException.
                savedata.EjendomNr = (int?) ejendomNrcb.EditValue;
                savedata.SelskabNr = (int?) selskabCb.EditValue;
                savedata.ValgtAar = _valgtaar;
                savedata.ValgtMaaned = _valgtmaaned;

                var serializer = CreateDefaultXmlSerializer(typeof(SaveDataTable));
                
                using (var sw = XmlWriter.Create(saveDataDialog.FileName))
                {
                    serializer.Serialize(sw, savedata);
                }
            }
        }

        /// <summary>
        /// Returns one serializer per Type from XmlSerializerCache and builds it only on a cache
        /// miss. A serializer made from an XmlTypeMapping is not cached by the framework, which
        /// otherwise generates a new assembly for each one.
        /// </summary>
        public static XmlSerializer CreateDefaultXmlSerializer(Type type)
        {
            if (XmlSerializerCache.TryGetValue(type, out var serializer))
            {
                return serializer;
            }

            var importer = new XmlReflectionImporter();

            // The mapping is imported with no overrides and no default namespace.
            var mapping = importer.ImportTypeMapping(type, null, null);
            serializer = new XmlSerializer(mapping);

            // The assignment stores the new serializer and returns it in one expression.
            return XmlSerializerCache[type] = serializer;
        }

        /// <summary>
        /// Loads a saved data file. The progress panel is shown and painted with DoEvents before
        /// deserializing.
        /// </summary>
        private void barButtonItem19_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (openDataDialog.ShowDialog() == DialogResult.OK)
            {
                progressPanel1.Caption = "Vent venligst";
                progressPanel1.Description = "Loader data...";
                progresspanel.Visible = true;
                Application.DoEvents();

                try
                {
                    var serializer = CreateDefaultXmlSerializer(typeof(SaveDataTable));
                    //read xml
                    SaveDataTable data;
                    using (var sr = XmlReader.Create(openDataDialog.FileName))
                    {
                        data = (SaveDataTable) serializer.Deserialize(sr);
                    }

                    if (data != null)
                    {
                        // The company is set and VisEjendomme runs before the property value is
                        // assigned.
                        selskabCb.EditValue = data.SelskabNr;
                        VisEjendomme();

                        ejendomNrcb.EditValue = data.EjendomNr;
                        aaredt.EditValue = data.ValgtAar;
                        // The editors receive the raw nullable year and month, while the fields
                        // fall back to 0 through GetValueOrDefault.
                        _valgtaar = data.ValgtAar.GetValueOrDefault();
                        maanededt.EditValue = data.ValgtMaaned;
                        _valgtmaaned = data.ValgtMaaned.GetValueOrDefault();


                        // Display fields are created first, then columns, then the displayed data
                        // is refreshed.
                        CreateDisplayFields();
                        LavKolonner();
                        RefreshDisplayData();
                    }


                }
                finally
                {
                    // The panel is hidden in finally, so a file that fails to deserialize does not
                    // leave it on screen.
                    progresspanel.Visible = false;
                }
            }
        }

        private void ribbon_Merge(object sender, DevExpress.XtraBars.Ribbon.RibbonMergeEventArgs e)
        {

        }

        private void barButtonItem20_ItemClick(object sender, ItemClickEventArgs e)
        {
            AfKommentLml();
        }

        private void repositoryItemButtonEdit1_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            // The dual-list dialog is seeded with the current company and housing-type selection;
            // only OK writes its result back.
            var dlg = new DoublieListBoxDlg(_unikdb, selskabCb.EditValue, boligtype.EditValue);

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                boligtype.EditValue = dlg.Selected;
            }
        }

        /// <summary>
        /// A comma-separated selection shows its count, so "1,4,7" gives "3 Valgt". A null or empty
        /// value shows "Alle".
        /// </summary>
        private void repositoryItemButtonEdit1_CustomDisplayText(object sender, DevExpress.XtraEditors.Controls.CustomDisplayTextEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Value?.ToString()))
            {
                var list = e.Value.ToString().Split(',');
                e.DisplayText = $"{list.Length} Valgt";
            }
            else
                e.DisplayText = "Alle";
        }

        /// <summary>
        /// Months-back value with a default of 3. Example: "6" gives 6. "abc" fails to parse,
        /// leaving 0, which becomes 3, and "0" also becomes 3. Negative numbers are returned as
        /// they are.
        /// </summary>
        private int GetBagud
        {
            get
            {
                int bagud = 3;

                if (!string.IsNullOrEmpty(bagudedt.EditValue?.ToString()))
                {
                    int.TryParse(bagudedt.EditValue.ToString(), out bagud);
                    if (bagud == 0)
                    {
                        bagud = 3;
                    }
                }

                return bagud;
            }
        }

        /// <summary>
        /// Scans from start up to the months-back limit. It returns the first column whose sum,
        /// changes, fiktiv and engangfiktiv values add up to non-zero, or -1 if none does.
        /// </summary>
        private int GetFirstValueCol(DataRow row, int start)
        {
            int col = start;
            int bagud = GetBagud;

            while (true)
            {
                int antal = row.SafeGet<int>("OpkrStdAntalTerminer");
                // A row with 12 standard terms returns start at once, without looking at any
                // amounts.
                if (antal == 12)
                {
                    return col;
                }

                decimal sum = row.SafeGet<decimal>($"sum{col}");
                decimal chg = row.SafeGet<decimal>($"changes{col}");
                decimal fik = row.SafeGet<decimal>($"fiktiv{col}");
                decimal engang = row.SafeGet<decimal>($"engangfiktiv{col}");
                // Example: start 1, limit 3, all column-1 amounts 0 and sum2 = 50 gives 2.
                if (sum + chg + fik + engang != 0)
                {
                    return col;
                }

                col++;
                // The bound is checked only after a column is tested, so start itself is always
                // examined even when it exceeds the limit.
                if (col > bagud) return -1;
            }
        }

        #region Pivotgrid

        private void datagv_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            // Each focus change re-evaluates which buttons are enabled for the new row.
            HandleButtons();
        }

        private void datagv_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl shortcuts mirror the pivot popup menu: D opens details, G approves, and S, E, M
            // and L navigate to company, property, unit and tenant.
            if (e.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.D:
                        Visaction(sender, e);
                        break;
                    case Keys.G:
                        Gokendaction(sender, e);
                        break;
                    case Keys.S:
                        Selskabaction(sender, e);
                        break;
                    case Keys.E:
                        Ejdaction(sender, e);
                        break;
                    case Keys.M:
                        Lmlaction(sender, e);
                        break;
                    case Keys.L:
                        Ljraction(sender, e);
                        break;
                }
            }
        }

        private void datagv_PrintInitialize(object sender, DevExpress.XtraGrid.Views.Base.PrintInitializeEventArgs e)
        {
            // Printing from the data grid is forced to landscape pages.
            e.PrintingSystem.PageSettings.Landscape = true;
        }

        private void pivotgrid_CustomCellDisplayText(object sender, PivotCellDisplayTextEventArgs e)
        {
            // Empty cells show zero formatted as n2 in the current culture. Data fields whose name
            // contains "godkendt" (case-sensitive) stay blank.
            if (e.DisplayText.Length == 0)
            {
                if (e.DataField != null)
                {
                    if (!e.DataField.Name.Contains("godkendt")) e.DisplayText = 0.ToString("n2");
                }
            }
        }

        private void pivotgrid_FocusedCellChanged(object sender, EventArgs e)
        {
            HandleButtons();
        }

        private void pivotgrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Unlike the popup handler, there is no branch that sets All here, so with no company
            // chosen _dataMode keeps its previous value.
            var selected = GetSelected();

            if (!string.IsNullOrEmpty(selskabCb.EditValue?.ToString()))
            {
                _dataMode = EnumTypes.DataMode.Selskab;
                if (!string.IsNullOrEmpty(ejendomNrcb.EditValue?.ToString()))
                {
                    _dataMode = EnumTypes.DataMode.Ejendom;
                }
            }


            if (e.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.D:
                        Visaction(sender, e);
                        break;
                    case Keys.G:
                        // Ctrl+G approves only outside property mode and only when a row is
                        // selected, matching the popup menu, which omits Godkend in that mode.
                        if (_dataMode != EnumTypes.DataMode.Ejendom && selected != null)
                        {
                            Gokendaction(sender, e);
                        }
                        break;
                    case Keys.S:
                        Selskabaction(sender, e);
                        break;
                    case Keys.E:
                        Ejdaction(sender, e);
                        break;
                    case Keys.M:
                        Lmlaction(sender, e);
                        break;
                    case Keys.L:
                        Ljraction(sender, e);
                        break;
                }
            }
        }

        /// <summary>
        /// Works out the data mode from the company and property combos: All, Selskab, or Ejendom
        /// when both are set. It then builds the context menu, with each item tagged with the
        /// sending control.
        /// </summary>
        private void pivotgrid_PopupMenuShowing(object sender, DevExpress.XtraPivotGrid.PopupMenuShowingEventArgs e)
        {
            if (!string.IsNullOrEmpty(selskabCb.EditValue?.ToString()))
            {
                _dataMode = EnumTypes.DataMode.Selskab;
                if (!string.IsNullOrEmpty(ejendomNrcb.EditValue?.ToString()))
                {
                    _dataMode = EnumTypes.DataMode.Ejendom;
                }
            }
            else
                _dataMode = EnumTypes.DataMode.All;

            var item = new DXMenuItem("Detaljer", Visaction) {Shortcut = Shortcut.CtrlD, BeginGroup = true, Tag = sender};
            e.Menu.Items.Add(item);

            // Godkend is left out of the menu when a single property is chosen.
            if (_dataMode != EnumTypes.DataMode.Ejendom)
            {
                item = new DXMenuItem("Godkend", Gokendaction) {Shortcut = Shortcut.CtrlG, Tag = sender};
                e.Menu.Items.Add(item);
            }


            var navmenu = new DXSubMenuItem("Naviger til...") { Tag = sender };

            item = new DXMenuItem("Selskab", Selskabaction) { Shortcut = Shortcut.CtrlS, Tag = sender };
            navmenu.Items.Add(item);

            item = new DXMenuItem("Ejendom", Ejdaction) { Shortcut = Shortcut.CtrlE, Tag = sender };
            navmenu.Items.Add(item);

            item = new DXMenuItem("Lejemål", Lmlaction) { Shortcut = Shortcut.CtrlM, Tag = sender };
            navmenu.Items.Add(item);

            item = new DXMenuItem("Lejer", Ljraction) { Shortcut = Shortcut.CtrlL, Tag = sender };
            navmenu.Items.Add(item);

            e.Menu.Items.Add(navmenu);
        }

        #endregion


        #region // Before 2023


        /// <summary>
        /// Older acceptance of one company and property, which requires both numbers to be
        /// positive. The dialog is prefilled from the row's existing acceptance, or from the
        /// current user and today's date.
        /// </summary>
        private void GodkendBefore()
        {
            var selected = GetSelected();
            if (selected == null)
            {
                return;
            }

            if (selected.SelskabNr > 0 && selected.EjendomNr > 0)
            {
                string user = selected.AcceptAf;
                if (string.IsNullOrEmpty(user)) user = Program.Brugernavn;

                var dt = selected.Accept;
                DateTime acceptDato = DateTime.Today;
                if (dt != null) acceptDato = Convert.ToDateTime(dt);

                string txt = selected.AcceptTekst;
                if (string.IsNullOrEmpty(txt)) txt = string.Empty;

                var dlg = new GodkendDlg(user, acceptDato, txt) {Text = $"Godkend til boligberegning selskab {selected.SelskabNr}, ejendom {selected.EjendomNr}"};

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // The new user, date and comment are written into every display row with the
                    // same company and property numbers. Only the dialog's comment comes from the
                    // dialog; user and date are the prefilled values.
                    int row = 0;
                    foreach (DataRow drow in _displayData.Rows)
                    {
                        var selsk = Convert.ToInt32(drow["SelskabNr"]);
                        var ejn = Convert.ToInt32(drow["EjendomNr"]);

                        var nrow = pivotgrid.CreateDrillDownDataSource(0, row++);

                        if (selsk == selected.SelskabNr && ejn == selected.EjendomNr)
                        {
                            drow["AcceptDato"] = acceptDato;
                            drow["AcceptAf"] = user;
                            drow["AcceptTekst"] = dlg.Kommentar;
                        }
                    }

                    // Stored once for the pair after the rows are updated; RefreshData then shows
                    // the new values.
                    AcceptClass.SaveAcceptanceBefore(_unikdb, selected.SelskabNr, selected.EjendomNr, user, acceptDato, dlg.Kommentar, _valgtaar, _valgtmaaned);
                    pivotgrid.RefreshData();
                    SetStatus("Accept oprettet", true);
                    HandleButtons();
                }
            }
            
        }

        /// <summary>
        /// Applies one dialog to every display row. The current user, today's date and the dialog's
        /// comment are written to each row.
        /// </summary>
        private void GodkendAlleBefore()
        {
            string user = Program.Brugernavn;
            DateTime acceptDato = DateTime.Today;
            string txt = string.Empty;

            var dlg = new GodkendDlg(user, acceptDato, txt) { Text = "Godkend alle til boligberegning" };

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                int row = 0;
                foreach (DataRow drow in _displayData.Rows)
                {
                    // The drill-down source for data index 0 and the row's running index is what
                    // GetSelected reads. Rows that yield null are skipped.
                    var nrow = pivotgrid.CreateDrillDownDataSource(0, row++);
                    var selected = GetSelected(nrow);
                    if (selected == null)
                    {
                        continue;
                    }

                    drow["AcceptAf"] = user;
                    drow["AcceptDato"] = acceptDato;
                    drow["AcceptTekst"] = dlg.Kommentar;

                    // Saves once per row, so a company and property that appear on several rows
                    // are saved that many times.
                    AcceptClass.SaveAcceptanceBefore(_unikdb, selected.SelskabNr, selected.EjendomNr, user, acceptDato, dlg.Kommentar, _valgtaar, _valgtmaaned);
                }

                pivotgrid.RefreshData();
                SetStatus("Accept oprettet", true);
                HandleButtons();
            }
        }

        /// <summary>
        /// Removes the older acceptance after confirmation. Every display row matching the selected
        /// company and property has its three acceptance columns set to DBNull.
        /// </summary>
        private void AfgodkendBefore()
        {
            var selected = GetSelected();
            if (selected == null)
            {
                return;
            }

            if (selected.SelskabNr > 0 && selected.EjendomNr > 0)
            {
                if (Dialogs.QuestionBox(
                    $"Ønsker du at fjerne godkendelse for selskab {selected.SelskabNr} ejendom {selected.EjendomNr}",
                    "Fjern godkendelse", MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    int row = 0;
                    foreach (DataRow drow in _displayData.Rows)
                    {
                        var nrow = pivotgrid.CreateDrillDownDataSource(0, row++);

                        var nselected = GetSelected(nrow);
                        if (nselected == null)
                        {
                            continue;
                        }

                        if (nselected.SelskabNr == selected.SelskabNr && nselected.EjendomNr == selected.EjendomNr)
                        {
                            drow["AcceptDato"] = Convert.DBNull;
                            drow["AcceptAf"] = Convert.DBNull;
                            drow["AcceptTekst"] = Convert.DBNull;
                        }
                    }

                    // Passing null user, date and text stores the removal for that company and
                    // property in the chosen period.
                    AcceptClass.SaveAcceptanceBefore(_unikdb, selected.SelskabNr, selected.EjendomNr, null, null, null, _valgtaar, _valgtmaaned);

                    pivotgrid.RefreshData();
                    SetStatus("Accept fjernet", true);
                    HandleButtons();
                }
            }
        }


        #endregion // before

        #region accept

        private void barButtonItem22_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Ribbon entry for the older single acceptance. The buttons below call accept-all and
            // remove-acceptance.
            GodkendBefore();
        }

        private void barButtonItem21_ItemClick(object sender, ItemClickEventArgs e)
        {
            GodkendAlleBefore();
        }

        private void barButtonItem23_ItemClick(object sender, ItemClickEventArgs e)
        {
            AfgodkendBefore();
        }

        #endregion
    }
}
