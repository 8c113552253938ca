/*
 * Builds and fills a DevExpress pivot grid for a chosen year and month. HentData picks a data mode
 * from the selskab and ejendom selections, builds the display field list, turns it into pivot
 * fields in LavKolonner, loads rows asynchronously and binds them to the grid. Grid layouts are
 * stored in the database by level and name: CreateLayout inserts a row, SaveLayout writes the
 * serialized layout into it, and UpdateLayout reads it back and remembers the name in program
 * settings. The remaining handlers fill the selskab and ejendom combos, export the grid to a
 * temporary file and open it, and print or preview the grid.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Data.PivotGrid;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraPivotGrid;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Preview;
using KonvToolbox;
using KonvUiToolbox;
using KonvBririZaToolbox.Db;
using Opkraevningstjek.Classes;
using static Opkraevningstjek.Classes.EnumTypes;
using Opkraevningstjek.DisplayClasses;

namespace Opkraevningstjek
{
    public partial class AlmenForm : RibbonForm
    {
        /// <summary>
        /// Builds the field list used by the selskab and all-data views. Three captions carry
        /// Danish month names so the columns can tell the previous month from the selected one.
        /// LavKolonner must run afterwards, because it reads _displayFields.
        /// </summary>
        private void CreateEjendomDisplayFields()
        {
            var maaned = new DateTime(_valgtaar, _valgtmaaned, 1);
            // AddMonths handles the year change: month 1 of a year steps back to month 12 of the
            // year before.
            maaned = maaned.AddMonths(-1);
            var forrigemaanedsnavn = maaned.ToString("MMMM", new CultureInfo("da-DK"));
            // Resets to the selected month, because maaned was shifted one month back above.
            maaned = new DateTime(_valgtaar, _valgtmaaned, 1);
            var denneneMaanedsnavn = maaned.ToString("MMMM", new CultureInfo("da-DK"));


            // Cleared first so that repeated fetches do not pile up duplicate fields.
            _displayFields.Clear();
            AddField("opkrtypedisplayTekst", "Opkrævningstype", PivotDisplayArea.DaNone, FormatType.None, "");
            AddField("opkravetlast", $"Boligberegnet {forrigemaanedsnavn}", PivotDisplayArea.DaNone, FormatType.Numeric, "n2");
            AddField("opkravetinperiode", $"Ændringer efter godkendelse {forrigemaanedsnavn}", PivotDisplayArea.DaNone, FormatType.Numeric, "n2");
            AddField("opkravetnow", $"Boligberegnet {denneneMaanedsnavn}", PivotDisplayArea.DaNone, FormatType.Numeric, "n2");
            // In LavKolonner, DaData fields go to the data area, DaColumn to the column area and
            // DaGroup to the row area. DaNone fields land in the filter area and are hidden.
            AddField("difference1", "Difference1", PivotDisplayArea.DaData, FormatType.Numeric, "n2");
            AddField("difference2", "Difference2", PivotDisplayArea.DaData, FormatType.Numeric, "n2");
            AddField("opkrGruppe", "Opkrævningsgruppe", PivotDisplayArea.DaColumn, FormatType.None, "");
            AddField("opkrtype", "Opkrævningstypenr", PivotDisplayArea.DaColumn, FormatType.None, "");
            AddField("selskab", "Selskabnr", PivotDisplayArea.DaGroup, FormatType.Numeric, "n0");
            AddField("ejendom", "Ejendomnr", PivotDisplayArea.DaGroup, FormatType.Numeric, "n0");
            AddField("opkrtekst", "Opkrævningstypetekst", PivotDisplayArea.DaColumn, FormatType.None, "");
            AddField("godkendtaf", "Godkendt af", PivotDisplayArea.DaData, FormatType.None, "");
            AddField("godkendt", "Godkendt", PivotDisplayArea.DaData, FormatType.None, "");
            AddField("godkendttekst", "Kommentar", PivotDisplayArea.DaData, FormatType.None, "");
            AddField("oldersum", "Sum gl. Poster", PivotDisplayArea.DaData, FormatType.Numeric, "n2");
            AddField("calculatednow", "Varslet " + denneneMaanedsnavn, PivotDisplayArea.DaNone, FormatType.Numeric, "n2");
            // An empty database name makes LavKolonner create an unbound decimal field with a
            // custom summary and an expression menu. The captions must differ, because each one
            // becomes the unbound field name and part of the control name.
            AddField("", "Frit felt", PivotDisplayArea.DaNone, FormatType.Numeric, "n2");
            AddField("", "Frit felt1", PivotDisplayArea.DaNone, FormatType.Numeric, "n2");
            AddField("", "Frit felt2", PivotDisplayArea.DaNone, FormatType.Numeric, "n2");
            
        }
        /// <summary>
        /// Binds the lejer rows inside BeginUpdate/EndUpdate so the grid redraws once. It starts
        /// layoutloadtimer inside the same block, then calls RefreshData after EndUpdate so the
        /// grid aggregates the new source.
        /// </summary>
        private void RefreshLejerDisplayData()
        {
            pivotgrid.BeginUpdate();
            try
            {
                pivotgrid.DataSource = _lejerDisplaydata;
                layoutloadtimer.Start();
            }
            finally
            {
                pivotgrid.EndUpdate();
            }

            pivotgrid.RefreshData();
        }
        /// <summary>
        /// Builds a settings key that is separate for each level. For example, level Ejendom and
        /// input "Layout" give "Ejendom_A_Layout", using the enum name.
        /// </summary>
        private string GetLevelPrefix(string input)
        {
            return _selectedLevel + "_A_" + input;
        }

        /// <summary>
        /// Restores a named layout from the database, and does nothing for a null or empty name.
        /// Level Ejendom reads from the "DsOaEjendom" set and any other level from "DsOaLejer". The
        /// shared connection is opened here and closed in finally, so it must be closed on entry,
        /// since SqlConnection.Open throws on an open connection.
        /// </summary>
        private void UpdateLayout(string filename)
        {
            if (string.IsNullOrEmpty(filename)) return;
            var sql = DbClass.GetLayout("Opkraevningstjek", "MainForm", _selectedLevel == AfstemningsLevel.Ejendom ? "DsOaEjendom" : "DsOaLejer", filename);
            _unikdb.DbConnection.Open();

            try
            {
                var sqlCommand = new SqlCommand(sql, _unikdb.DbConnection);
                var dataReader = sqlCommand.ExecuteReader();
                // Only the first row is used. When no row is found, the grid keeps its current
                // layout.
                if (dataReader.Read())
                {
                    try
                    {
                        var layoutStream = dataReader.GetStream(0);

                        // Format rules are cleared first, so the restored layout starts with no
                        // rules left over from the previous one.
                        pivotgrid.FormatRules.Clear();
                        pivotgrid.RestoreLayoutFromStream(layoutStream);
                        RenameCaptions();
                        DoTotals();

                        // The layout name is stored only after the restore and the two follow-up
                        // calls finish. Any exception in this block skips the save and keeps the
                        // earlier setting.
                        Program.Settings.AddSetting(GetLevelPrefix("Layout"), filename);
                        Program.Settings.Save();
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                _unikdb.DbConnection.Close();
            }
        }

        /// <summary>
        /// Maps each result row by column position, so the query must return its columns in exactly
        /// the order 0 to 15 with matching types. Only column 14 is read as a nullable date.
        /// </summary>
        public static async Task<List<EjendomDisplayData>> GetSelskabDisplayData(string connectionstring, string sql)
        {
            var displayData = await BririZaDatabase.GetDataAsync(connectionstring, sql, dataReader =>
            {
                var ejendomDisplayData = new EjendomDisplayData
                {
                    SelskabNr = dataReader.GetFieldValue<int>(0),
                    EjendomNr = dataReader.GetFieldValue<int>(1),
                    EjendomNavn = dataReader.GetFieldValue<string>(2),
                    OpkrTypeDisplayTekst = dataReader.GetFieldValue<string>(3),
                    OpkrGruppe = dataReader.GetFieldValue<int>(4),
                    Opkrtype = dataReader.GetFieldValue<int>(5),
                    OpkrTekst = dataReader.GetFieldValue<string>(6),
                    Godkendt = dataReader.GetFieldValue<int>(7),
                    GodkendtAf = dataReader.GetFieldValue<string>(8),
                    GodkendtTekst = dataReader.GetFieldValue<string>(9),
                    OpkravetLast = dataReader.GetFieldValue<decimal>(10),
                    OpkravetInPeriode = dataReader.GetFieldValue<decimal>(11),
                    OpkravetNow = dataReader.GetFieldValue<decimal>(12),
                    CalculatedNow = dataReader.GetFieldValue<decimal>(13),
                    OpkraevetDato = dataReader.GetFieldValue<DateTime?>(14),
                    OldersSum = dataReader.GetFieldValue<decimal>(15)
                };
                // Called after every field is assigned, so it runs on the fully filled object.
                ejendomDisplayData.SetDifference();
                return ejendomDisplayData;
            });
            return displayData;
        }
        /// <summary>
        /// Reads only the first three columns, in the order that GetEjendomSql returns them.
        /// </summary>
        private EjendomData LaesEjendomData(SqlDataReader dataReader)
        {
            var ejendomdata = new EjendomData
            {
                SelskabNr = dataReader.GetFieldValue<int>(0),
                EjendomNr = dataReader.GetFieldValue<int>(1),
                EjendomNavn = dataReader.GetFieldValue<string>(2),
                
            };
            return ejendomdata;
        }



        /// <summary>
        /// Loads all ejendomme into _ejendomme. VisEjendomme later filters this list in memory by
        /// selskab, without another query.
        /// </summary>
        private void GetEjendomme()
        {
            _ejendomme = BririZaDatabase.GetData(_unikdb.DbConnection, DbClass.GetEjendomSql(), LaesEjendomData, true);
        }

        /// <summary>
        /// Rebuilds the ejendom combo. The combo is cleared first and stays empty when no selskab
        /// is chosen. Otherwise an "Alle" item with a null value comes first, followed by each
        /// ejendom of that selskab.
        /// </summary>
        private void VisEjendomme()
        {
            ejendomcb.Items.Clear();

            if (selskabCb.EditValue == null) return;
            // Convert.ToInt32 throws when EditValue cannot be converted to a number.
            var selskabNr = Convert.ToInt32(selskabCb.EditValue);
            var ejendomlist = _ejendomme.Where(e => e.SelskabNr == selskabNr);
            var item = new ImageComboBoxItem("Alle");
            item.Value = null;
            ejendomcb.Items.Add(item);
            foreach (var ejendomData in ejendomlist)
            {
                item = new ImageComboBoxItem($"{ejendomData.EjendomNr} {ejendomData.EjendomNavn}");
                item.Value = ejendomData.EjendomNr;
                ejendomcb.Items.Add(item);


            }
        }
        private void RefreshEjendomDisplayData()
        {
            pivotgrid.BeginUpdate();
            try
            {
                pivotgrid.DataSource = _ejendomDisplayData;
                layoutloadtimer.Start();
            }
            finally
            {
                pivotgrid.EndUpdate();
            }

            pivotgrid.RefreshData();
        }
        /// <summary>
        /// Loads the selskaber and appends an "Alle" item with a null value, then one item per
        /// selskab. Items are appended and not cleared, so each call adds another full set.
        /// </summary>
        private void GetSelskaber()
        {
            _selskaber = BririZaDatabase.GetData(_unikdb.DbConnection, DbClass.GetSelskabSql(), LaesSelskabData, true);
            var item = new ImageComboBoxItem("Alle");
            item.Value = null;
            selskabercb.Items.Add(item);
             
            foreach (var selskabData in _selskaber)
            {
                item = new ImageComboBoxItem($"{selskabData.SelskabNr} {selskabData.SelskabNavn}");
                item.Value = selskabData.SelskabNr;
                selskabercb.Items.Add(item);


            }
        }

        private SelskabData LaesSelskabData(SqlDataReader dataReader)
        {
            var selskabData = new SelskabData
            {
                SelskabNr = dataReader.GetFieldValue<int>(0),
                SelskabNavn = dataReader.GetFieldValue<string>(1)
            };
            return selskabData;
        }

        /// <summary>
        /// Copies the chosen value into selskabCb. Choosing "Alle" copies null, which leaves the
        /// ejendom combo empty.
        /// </summary>
        private void selskabercb_SelectedIndexChanged(object sender, EventArgs e)
        {
            selskabCb.EditValue = ((DevExpress.XtraEditors.BaseEdit)sender).EditValue;
            VisEjendomme();
        }
        /// <summary>
        /// Sets the form caption. For example, title "T", month 3 and gl true give "T", the year,
        /// "marts" and " gl. poster", with the month name taken from the da-DK culture.
        /// </summary>
        private void MakeTitle(string title, int aar, int maaned, bool gl)
        {
            var maanedsnavn = new DateTime(aar, maaned, 1).ToString("MMMM", new CultureInfo("da-DK"));
            var gltekst = gl ? " gl. poster" : "";
            Text =
                $"{title} {aar} {maanedsnavn}{gltekst}";
        }
        /// <summary>
        /// Chooses the mode from the selections. An empty selskab gives All, a selskab without an
        /// ejendom gives Selskab, and both together give Ejendom. Because _dataMode is set before
        /// the checks and the branches never change it, exactly one branch runs. funktionergrp is
        /// disabled during loading and re-enabled only in the Selskab and All branches.
        /// </summary>
        private async Task HentData()
        {
           if (!string.IsNullOrEmpty(selskabCb.EditValue?.ToString()))
            {
                _dataMode = DataMode.Selskab;
                if (!string.IsNullOrEmpty(ejendomNrcb.EditValue?.ToString()))
                {
                    _dataMode = DataMode.Ejendom;
                }
            }
            else _dataMode = DataMode.All;

            funktionergrp.Enabled = false;


            if (_dataMode == DataMode.Ejendom)
            {
                // Ejendom mode shows lejer rows. The steps run in this order: field list, pivot
                // columns, query, awaited load, then binding, so the columns exist before the data
                // arrives.
                MakeTitle(string.Format("{0} {1}-{2}", _titleLabel, selskabCb.EditValue, ejendomNrcb.EditValue), _valgtaar, _valgtmaaned, Convert.ToBoolean(medtagglchk.EditValue));
                CreateLejerDisplayFields();
                LavKolonner();
                var sql = DbClass.GetLejerBelobSql(selskabCb.EditValue, ejendomNrcb.EditValue, _valgtaar, _valgtmaaned, Convert.ToBoolean(medtagglchk.EditValue), administratoredt.EditValue ,Convert.ToBoolean(maanedchk.EditValue));

                _lejerDisplaydata = await GetLejeMaal(_unikdb.Connectionstring, sql);

                RefreshLejerDisplayData();
                kommentarrpg.Visible = true;
                funktionergrp.Visible = false;

            }

            if (_dataMode == DataMode.Selskab)
            {
                MakeTitle(string.Format("{0} {1}", _titleLabel, selskabCb.EditValue), _valgtaar, _valgtmaaned, Convert.ToBoolean(medtagglchk.EditValue));
                CreateEjendomDisplayFields();
                LavKolonner();
                // Selskab and All modes build the same query from selskabCb.EditValue. In All mode
                // that value is null or empty.
                var sql = DbClass.GetSelskabSql(selskabCb.EditValue, _valgtaar, _valgtmaaned, Convert.ToBoolean(medtagglchk.EditValue), administratoredt.EditValue, Convert.ToBoolean(maanedchk.EditValue));

                _ejendomDisplayData = await GetEjendomAsync(_unikdb.Connectionstring, sql);
                funktionergrp.Enabled = true;
                RefreshEjendomDisplayData();
                kommentarrpg.Visible = false;
                funktionergrp.Visible = true;

            }

            if (_dataMode == DataMode.All)
            {
                MakeTitle(_titleLabel + " ", _valgtaar, _valgtmaaned, Convert.ToBoolean(medtagglchk.EditValue));
                CreateEjendomDisplayFields();
                LavKolonner();
                var sql = DbClass.GetSelskabSql(selskabCb.EditValue, _valgtaar, _valgtmaaned, Convert.ToBoolean(medtagglchk.EditValue), administratoredt.EditValue, Convert.ToBoolean(maanedchk.EditValue));

                _ejendomDisplayData = await GetEjendomAsync(_unikdb.Connectionstring, sql);
                funktionergrp.Enabled = true;
                RefreshEjendomDisplayData();
                kommentarrpg.Visible = false;
                funktionergrp.Visible = true;
            }
            
        }

        /// <summary>
        /// Replaces every pivot field with one built from _displayFields. This runs inside
        /// BeginUpdate/EndUpdate so the grid rebuilds once.
        /// </summary>
        private void LavKolonner()
        {
            pivotgrid.BeginUpdate();
            try
            {
                pivotgrid.Fields.Clear();

                foreach (var field in _displayFields)
                {
                    // Acts as the default for DaNone. Those fields stay in the filter area and are
                    // hidden below.
                    var area = PivotArea.FilterArea;
                    switch (field.DataArea)
                    {
                        case PivotDisplayArea.DaData:
                            area = PivotArea.DataArea;
                            break;
                        case PivotDisplayArea.DaColumn:
                            area = PivotArea.ColumnArea;
                            break;
                        case PivotDisplayArea.DaGroup:
                            area = PivotArea.RowArea;
                            break;
                    }
                    var newField = new PivotGridField(field.DbFieldName , area);
                    newField.SummaryType = field.SummmaryType;
                    // An empty database name marks a free field. It becomes unbound, keyed by its
                    // caption, with a custom summary that overrides the one set above.
                    if (field.DbFieldName.Length <= 0)
                    {
                        newField.UnboundFieldName = field.DisplayName;
                        newField.UnboundType = DevExpress.Data.UnboundColumnType.Decimal;
                        newField.Options.ShowUnboundExpressionMenu = true;
                        newField.SummaryType = PivotSummaryType.Custom;
                        // Every name gets the "fieldname" prefix. pivotgrid_CustomCellDisplayText
                        // checks these names for "godkendt".
                        newField.Name = "fieldname" + newField.UnboundFieldName;
                        
                    }
                    else newField.Name = "fieldname" + field.DbFieldName;
                    newField.Caption = field.DisplayName;
                  
                    newField.Options.AllowRunTimeSummaryChange = true;
                    switch (field.DataArea)
                    {
                        case PivotDisplayArea.DaNone:
                            newField.Visible = false;
                            break;
                    }
                    // Formatting applies only when a type was set. AddField sets the type only
                    // when it is given a non-empty format string.
                    if (field.Formattype != FormatType.None)
                    {
                        newField.CellFormat.FormatType = field.Formattype;
                        newField.CellFormat.FormatString = field.FormatString;
                    }
                    
                   
                   


                    pivotgrid.Fields.AddRange(new[] { newField });
                }
            }
            finally
            {
                pivotgrid.EndUpdate();
            }
        }

        /// <summary>
        /// Adds a field definition to _displayFields. The format argument is ignored when
        /// formatString is empty, so Formattype keeps its default in that case.
        /// </summary>
        private void AddField(string dbname, string caption, PivotDisplayArea displayArea, FormatType format = FormatType.None, string formatString = "")
        {
            var newField = new PivotGridDisplayField
            {
                DbFieldName = dbname,
                DisplayName = caption,
                DataArea = displayArea
            };
            if (!string.IsNullOrEmpty(formatString))
            {
                newField.Formattype = format;
                newField.FormatString = formatString;
            }

            _displayFields.Add(newField);
        }

        /// <summary>
        /// Runs as async void, so exceptions from the awaited fetch are caught here and shown in an
        /// error box. The finally block hides the progress panel and sets the status whether or not
        /// the fetch succeeded.
        /// </summary>
        private async void DoHentData()
        {
            try
            {
                _valgtaar = Convert.ToInt32(aaredt.EditValue);
                _valgtmaaned = Convert.ToInt32(maanededt.EditValue);
                await HentData();
            }
            catch (Exception ex)
            {
                KonvUiToolbox.Dialogs.ErrorBox(ex.Message, "");
            }
            finally
            {
                progresspanel.Visible = false;
                SetStatus("Data hentet...", true);
            }
        }

        /// <summary>
        /// Level Ejendom always passes. Level Lejer needs both selskab and ejendom, and any other
        /// level fails.
        /// </summary>
        private bool InputOk()
        {
            if (_selectedLevel == AfstemningsLevel.Ejendom) return true;
            // som lejer skal både selskabsnr og ejendom nr angives
            if (_selectedLevel == AfstemningsLevel.Lejer)
                if (selskabCb.EditValue == null || ejendomNrcb.EditValue == null)
                {
                    SetStatus("Vælg venligst en ejendom", true);
                    return false;
                }
                else return true;

            return false;
        }

        /// <summary>
        /// The progress panel is shown before DoHentData starts. DoHentData returns at its first
        /// await, and the panel stays visible until its finally block runs.
        /// </summary>
        private void barButtonItem1_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (InputOk())
            {
                progressPanel1.Caption = "Vent venligst";
                progressPanel1.Description = @"Henter data...";
                progresspanel.Visible = true;
                DoHentData();
            }
            
        }
        /// <summary>
        /// Inserts a new layout row. The faelles flag is passed on to the SQL builder. For a new
        /// name this must run before SaveLayout, which only updates an existing row.
        /// </summary>
        private void CreateLayout(string name, bool faelles)
        {
            var sql = DbClass.GetSaveLayout("Opkraevningstjek", "MainForm", _selectedLevel == AfstemningsLevel.Ejendom ? "DsOaEjendom" : "DsOaLejer", name, faelles);

            _unikdb.DbConnection.Open();
            try
            {
                using (var sqlCommand = new SqlCommand(sql, _unikdb.DbConnection))
                {
                    sqlCommand.ExecuteNonQuery();
                }
            }
            finally
            {
                _unikdb.DbConnection.Close();
            }
        }
        /// <summary>
        /// Serializes the current grid layout into memory and writes it to the row with the given
        /// name for the current level.
        /// </summary>
        private void SaveLayout(string name)
        {
            using (Stream layoutStream = new MemoryStream())
            {
                pivotgrid.SaveLayoutToStream(layoutStream);
                _unikdb.DbConnection.Open();
                try
                {
                    // Rewinds the stream, because SaveLayoutToStream leaves the position at the
                    // end and the parameter reads from the current position.
                    layoutStream.Position = 0;
                    using (var sqlCommand = new SqlCommand(
                        DbClass.GetUpdateLayout("Opkraevningstjek", "MainForm", _selectedLevel == AfstemningsLevel.Ejendom ? "DsOaEjendom" : "DsOaLejer", name), _unikdb.DbConnection))
                    {
                        sqlCommand.Parameters.AddWithValue("@layoutsettings", layoutStream);
                        sqlCommand.ExecuteNonQuery();
                    }

                }
                finally
                {
                    _unikdb.DbConnection.Close();
                }
            }
        }
        /// <summary>
        /// When a layout is selected, Yes overwrites it, No opens the new-name dialog, and Cancel
        /// does nothing. When none is selected, the dialog opens directly.
        /// </summary>
        private void barButtonItem2_ItemClick(object sender, ItemClickEventArgs e)
        {
            var dolayoutadd = false;
            if (layoutcbe.EditValue!=null)
            {
               var drres= KonvUiToolbox.Dialogs.QuestionBox($"Overskriv {layoutcbe.EditValue}", "Gem...", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                switch (drres)
                {
                    case System.Windows.Forms.DialogResult.Cancel:
                        break;
                    case System.Windows.Forms.DialogResult.Yes:
                        SaveLayout(layoutcbe.EditValue.ToString());
                        break;
                    case System.Windows.Forms.DialogResult.No:
                        dolayoutadd = true;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                if (drres == DialogResult.Yes)
                {
                    SaveLayout(layoutcbe.EditValue.ToString());
                }
            }
            else dolayoutadd = true;

            if (dolayoutadd)
            {
                // After OK, the row is created, the layout saved, the list reloaded and the new
                // name selected, in that order, because SaveLayout needs the row to exist.
                _layoutDlg = new LayoutDlg(layoutcbe.EditValue?.ToString());
                _layoutDlg.Closing += Dlg_Closing;

                
                if (_layoutDlg.ShowDialog() == DialogResult.OK)
                {
                    CreateLayout(_layoutDlg.LayoutName, _layoutDlg.Faelles);
                    SaveLayout(_layoutDlg.LayoutName);
                    LoadLayouts();
                    layoutcbe.EditValue = _layoutDlg.LayoutName; 
                }
            }
        }

        /// <summary>
        /// Keeps the layout dialog open when the entered name already exists, by setting e.Cancel.
        /// A cancelled dialog skips the check. String.Equals compares ordinally, so names that
        /// differ only in case pass.
        /// </summary>
        private void Dlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_layoutDlg.Cancelled) return;
            var layoutlist = GetLayoutList();
            if (layoutlist.Any(n => n.Equals(_layoutDlg.LayoutName)))
            {
                KonvUiToolbox.Dialogs.ErrorBox("Layout " + _layoutDlg.LayoutName + " findes allerede","");
                e.Cancel = true;
            }
        }

        private void barButtonItem4_ItemClick(object sender, ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(ExportToPivotType.EttExcel, pivotgrid);
        }

        private void barButtonItem5_ItemClick(object sender, ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(ExportToPivotType.EttPdf, pivotgrid);
        }

        private void barButtonItem9_ItemClick(object sender, ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(ExportToPivotType.EttHtml, pivotgrid);
        }

        private void barButtonItem6_ItemClick(object sender, ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(ExportToPivotType.EttRtf, pivotgrid);
        }

        private void barButtonItem10_ItemClick(object sender, ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(ExportToPivotType.EttWord, pivotgrid);
        }

        /// <summary>
        /// Maps the export type to a file extension, writes the grid to a random file name with
        /// that extension and opens the file. An unknown type throws before any file is written.
        /// </summary>
        public static void ExportPivotGridDialogExecute(ExportToPivotType aType, PivotGridControl aGrid)
        {
            string lExt;
            switch (aType)
            {
                case ExportToPivotType.EttExcel:
                    lExt = "xlsx";
                    break;
                case ExportToPivotType.EttPdf:
                    lExt = "pdf";
                    break;
                case ExportToPivotType.EttRtf:
                    lExt = "rtf";
                    break;
                case ExportToPivotType.EttHtml:
                    lExt = "html";
                    break;
                case ExportToPivotType.EttWord:
                    lExt = "docx";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(aType));
            }

            var filename = PathHelper.GetRandomFileName(lExt);
            switch (aType)
            {
                case ExportToPivotType.EttExcel:
                    // WYSIWYG export keeps the grid's on-screen layout in the workbook.
                    var lsXlsxOptions = new PivotXlsxExportOptions {ExportType = DevExpress.Export.ExportType.WYSIWYG};
                    aGrid.ExportToXlsx(filename, lsXlsxOptions);
                    break;
                case ExportToPivotType.EttPdf:
                    var pdfOptions = new PdfExportOptions();

                    // Sets landscape on the grid's own print options, so the setting stays in
                    // place for later exports and prints of the same grid.
                    aGrid.OptionsPrint.PageSettings.Landscape = true;
                    aGrid.ExportToPdf(filename, pdfOptions);
                    break;
                case ExportToPivotType.EttRtf:
                    aGrid.ExportToRtf(filename);
                    break;
                case ExportToPivotType.EttHtml:
                    aGrid.ExportToHtml(filename);
                    break;
                case ExportToPivotType.EttWord:
                    aGrid.ExportToDocx(filename);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(aType));
            }

            ExportedFile.Open(filename);
        }

        /// <summary>
        /// Does nothing while _ps is null. Otherwise it builds a new link for the grid on each
        /// call, with landscape orientation, 50 on every margin and the page dialog enabled, then
        /// creates the document.
        /// </summary>
        private void Print(bool apreview)
        {
            if (_ps == null) return;
            _pcl = new PrintableComponentLink(_ps)
            {
                Component = pivotgrid,
                Landscape = true,
                Margins =
                {
                    Left = 50,
                    Right = 50,
                    Top = 50,
                    Bottom = 50
                },
                EnablePageDialog = true
    };

            _pcl.CreateDocument();
            _pcl.PaperKind = PaperKind.A4;

            // True shows a modal preview owned by this form, and false prints directly.
            if (apreview)
                _ps.PreviewFormEx.ShowDialog(this);
            else
                _ps.Print();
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
        /// Shows a formatted zero in empty data cells, except in fields whose Name contains
        /// "godkendt". That exception covers "fieldnamegodkendt", "fieldnamegodkendtaf" and
        /// "fieldnamegodkendttekst", so the approval text columns stay blank. The zero follows the
        /// current culture's "n2" format.
        /// </summary>
        private void pivotgrid_CustomCellDisplayText(object sender, PivotCellDisplayTextEventArgs e)
        {
            if (e.DisplayText.Length == 0)
                if (e.DataField != null)
                    if (!e.DataField.Name.Contains("godkendt")) e.DisplayText = 0.ToString("n2");
        }
    }
}
