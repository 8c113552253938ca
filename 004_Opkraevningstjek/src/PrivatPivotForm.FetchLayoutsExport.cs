/*
 * Loads company and property lists into combo boxes, fetches the main data set with SQL built from
 * the current selections and program settings, and fills computed total and difference columns
 * into that DataTable. It then turns the table's columns into display-field descriptions, turns
 * those into pivot grid fields, and binds the table to the grid. On a fetch the order matters:
 * CalcValues writes the computed columns, CreateDisplayFields reads every column, LavKolonner
 * builds grid fields from that list, and RefreshDisplayData binds. Layouts are stored as database
 * rows keyed by program, form name and a data set name that follows the selected level. Exports
 * write the grid to a randomly named file and open it, and printing goes through a printable
 * component link.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraPrinting;
using KonvBririZaToolbox.Db;
using Opkraevningstjek.Classes;
using Opkraevningstjek.DisplayClasses;

namespace Opkraevningstjek
{
    public partial class PrivatPivotForm : DevExpress.XtraBars.Ribbon.RibbonForm
    {
        #region Display fields

        /// <summary>
        /// Rebuilds _displayFields from the columns of _displayData, skipping any column listed in
        /// _dontshow. It must run after CalcValues so the computed columns exist, and before
        /// LavKolonner, which only reads this list.
        /// </summary>
        private void CreateDisplayFields()
        {
            _displayFields.Clear();

            foreach (DataColumn column in _displayData.Columns)
            {
                if (!_dontshow.Contains(column.ColumnName))
                {
                    // Value columns are recognised by name prefix, and every one of them gets "n2"
                    // numeric formatting. Because "coldiffpct" also starts with "coldiff", a
                    // column such as coldiffpct0 goes to the data area like colsum0 and coldiff0.
                    // Columns such as sum0, changes0, fiktiv0 and engangfiktiv0 are added hidden
                    // with DaNone.
                    if (column.ColumnName.StartsWith("sum")
                        || column.ColumnName.StartsWith("changes")
                        || column.ColumnName.StartsWith("fiktiv")
                        || column.ColumnName.StartsWith("engangfiktiv")
                        || column.ColumnName.StartsWith("colsum")
                        || column.ColumnName.StartsWith("coldiff")
                        || column.ColumnName.StartsWith("coldiffpct"))
                    {
                        if (column.ColumnName.StartsWith("colsum") || column.ColumnName.StartsWith("coldiff")) 
                            AddField(column.ColumnName, column.ColumnName, PivotDisplayArea.DaData, FormatType.Numeric, "n2");
                        else AddField(column.ColumnName, column.ColumnName, PivotDisplayArea.DaNone, FormatType.Numeric, "n2");
                    }
                    else
                    {
                        // Other columns go to the row area only if they appear in _defaultVisible.
                        // All the rest are passed to AddColumn with DaNone.
                        if (_defaultVisible.Contains(column.ColumnName)) AddColumn(column, PivotDisplayArea.DaGroup); 
                        else AddColumn(column, PivotDisplayArea.DaNone);
                    }
                }
            }
            // These three entries have an empty database name. LavKolonner turns each one into an
            // unbound decimal field whose expression menu is enabled, and names it from this
            // caption.
            AddField("", "Frit felt", PivotDisplayArea.DaNone, FormatType.Numeric, "n2");
            AddField("", "Frit felt1", PivotDisplayArea.DaNone, FormatType.Numeric, "n2");
            AddField("", "Frit felt2", PivotDisplayArea.DaNone, FormatType.Numeric, "n2");
        }

        /// <summary>
        /// Binds the table between BeginUpdate and EndUpdate, so the grid rebuilds once instead of
        /// once per change. The finally block ends the update even if binding throws.
        /// layoutloadtimer is started only after the new data source is set.
        /// </summary>
        private void RefreshDisplayData()
        {
            pivotgrid.BeginUpdate();
            try
            {
                pivotgrid.DataSource = _displayData;
                layoutloadtimer.Start();
            }
            finally
            {
                pivotgrid.EndUpdate();
            }
        }

        #endregion Display fields

        #region Layout

        /// <summary>
        /// Builds a settings key scoped to the selected level. String concatenation uses the enum
        /// name, so with level Ejendom and input "Layout" the key is "Ejendom_Q_Layout".
        /// </summary>
        private string GetLevelPrefix(string input)
        {
            return _selectedLevel + "_Q_" + input;
        }

        /// <summary>
        /// Restores a named layout from the database, and does nothing for a null or empty name.
        /// The data set name is "DsOaEjendom" at Ejendom level and "DsOaLejer" at any other level.
        /// Only the first column of the first returned row is read, as a stream.
        /// </summary>
        private void UpdateLayout(string filename)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                var sql = DbClass.GetLayout("Opkraevningstjek", "ErhvervPivotForm", 
                    _selectedLevel == EnumTypes.AfstemningsLevel.Ejendom ? "DsOaEjendom" : "DsOaLejer", filename);
                //Load layout
                _unikdb.DbConnection.Open();
                try
                {
                    var cmd = new SqlCommand(sql, _unikdb.DbConnection);
                    var dataReader = cmd.ExecuteReader();
                    // If no row matches, the grid is left unchanged and the stored setting is not
                    // touched.
                    if (dataReader.Read())
                    {
                        try
                        {
                            Stream stream = dataReader.GetStream(0);
                            // Existing format rules are removed before the restore, so rules from
                            // the previously shown layout are not left on the grid.
                            pivotgrid.FormatRules.Clear();
                            pivotgrid.RestoreLayoutFromStream(stream);
                            RenameCaptions();
                            DoTotals();
                            // The name is recorded as this level's layout only after the restore,
                            // RenameCaptions and DoTotals have all succeeded. Any exception in
                            // this block is swallowed, so a failed restore is silent, and the
                            // setting keeps its old value if the failure happens before this line.
                            Program.Settings.AddSetting(GetLevelPrefix("Layout"), filename);
                            Program.Settings.Save();
                        }
                        catch
                        {
                            //do nothing
                        }
                    }
                }
                finally
                {
                    // The connection is opened and closed inside this method, so it must be closed
                    // on entry. SqlConnection.Open throws when the connection is already open.
                    _unikdb.DbConnection.Close();
                }
            }
        }

        #endregion Layout

        #region Fill Data Functions

        /// <summary>
        /// Row mapper used by GetEjendomme. Columns 0, 1 and 2 must be int, int and string in that
        /// order. GetFieldValue throws on a NULL or on a value of a different type.
        /// </summary>
        private EjendomData LaesEjendomData(SqlDataReader dataReader)
        {
            EjendomData ed = new EjendomData
            {
                SelskabNr = dataReader.GetFieldValue<int>(0),
                EjendomNr = dataReader.GetFieldValue<int>(1),
                EjendomNavn = dataReader.GetFieldValue<string>(2)
            };
            return ed;
        }

        private void GetEjendomme()
        {
            // Reads every property once into _ejendomme. VisEjendomme later filters that list in
            // memory for the chosen company, without querying again.
            _ejendomme = BririZaDatabase.GetData<EjendomData>(_unikdb.DbConnection, DbClass.GetEjendomSql(), LaesEjendomData, true);
        }

        /// <summary>
        /// Refills ejendomcb with the properties of the company in selskabCb. If no company is
        /// chosen, the list stays empty. Otherwise "Alle" with a null value comes first, then one
        /// item per property, for example "12 Navn" with value 12.
        /// </summary>
        private void VisEjendomme()
        {
            ejendomcb.Items.Clear();
            if (selskabCb.EditValue == null) return;
            // Convert.ToInt32 requires the company value to be convertible to an int.
            var selskabNr = Convert.ToInt32(this.selskabCb.EditValue);
            var elist = _ejendomme.Where(e => e.SelskabNr == selskabNr);

            ImageComboBoxItem cbi = new ImageComboBoxItem("Alle") { Value = null };
            ejendomcb.Items.Add(cbi);
            foreach (var ed in elist)
            {
                cbi = new ImageComboBoxItem($"{ed.EjendomNr} {ed.EjendomNavn}") { Value = ed.EjendomNr };
                ejendomcb.Items.Add(cbi);
            }
        }

        private void GetSelskaber()
        {
            // Items are appended to selskabercb without clearing it first, so each call adds
            // another "Alle" entry and another full set of companies.
            _selskaber = BririZaDatabase.GetData<SelskabData>(_unikdb.DbConnection, DbClass.GetSelskabSql(), LaesSelskabData, true);
            
            // The "Alle" entry has a null value. When it is selected, the change handler copies
            // null into selskabCb.
            ImageComboBoxItem cbi = new ImageComboBoxItem("Alle") { Value = null };
            this.selskabercb.Items.Add(cbi);
            foreach (var sd in _selskaber)
            {
                cbi = new ImageComboBoxItem($"{sd.SelskabNr} {sd.SelskabNavn}") { Value = sd.SelskabNr };
                this.selskabercb.Items.Add(cbi);
            }
        }

        /// <summary>
        /// Row mapper for companies: column 0 must be the int company number and column 1 the
        /// string name.
        /// </summary>
        private SelskabData LaesSelskabData(SqlDataReader dataReader)
        {
            SelskabData sd = new SelskabData
            {
                SelskabNr = dataReader.GetFieldValue<int>(0),
                SelskabNavn = dataReader.GetFieldValue<string>(1)
            };
            return sd;
        }

        private void selskabercb_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Copies the chosen company into selskabCb, which InputOk and HentData read, and then
            // rebuilds the property list for that company.
            selskabCb.EditValue = ((DevExpress.XtraEditors.BaseEdit)sender).EditValue;
            VisEjendomme();
        }

        private void MakeTitle(string title, int aar, int maaned, bool medforfald)
        {
            // The month name is always Danish, whatever the machine's culture; for example maaned
            // 3 gives "marts". A maaned outside 1 to 12 makes the DateTime constructor throw
            // ArgumentOutOfRangeException.
            string maanedsnavn = (new DateTime(aar, maaned, 1)).ToString("MMMM", new CultureInfo("da-DK"));
            // When medforfald is set, the lowercased caption of hentmedforfaldchk is appended
            // directly after the month name, with no space added between them.
            var medforfaldtekst = medforfald ? hentmedforfaldchk.Caption.ToLower() : string.Empty;
            Text = $"{title} {aar} {maanedsnavn}{medforfaldtekst}";
        }

        /// <summary>
        /// First chooses _dataMode. At Ejendom level, a chosen company gives Selskab, and a value
        /// in ejendomNrcb as well raises it to Ejendom; with no company the mode is All. At any
        /// other level the mode is always Ejendom. Exactly one of the three branches below then
        /// runs.
        /// </summary>
        private async Task HentData(bool medforfald, bool prboligtype, bool prterminer)
        {
            if (_selectedLevel == EnumTypes.AfstemningsLevel.Ejendom)
            {
                if (!string.IsNullOrEmpty(this.selskabCb.EditValue?.ToString()))
                {
                    _dataMode = EnumTypes.DataMode.Selskab;
                    if (!string.IsNullOrEmpty(this.ejendomNrcb.EditValue?.ToString()))
                    {
                        this._dataMode = EnumTypes.DataMode.Ejendom;
                    }
                    else if ((!string.IsNullOrEmpty(this.selskabCb.EditValue?.ToString())) &&
                             !string.IsNullOrEmpty(this.ejendomNrcb.EditValue?.ToString()))
                    {
                        this._dataMode = EnumTypes.DataMode.Ejendom;
                    }
                }
                else this._dataMode = EnumTypes.DataMode.All;
            }
            else
            {
                this._dataMode = EnumTypes.DataMode.Ejendom;
            }
            
            // Both groups are disabled while fetching. Only the Selskab and All branches enable
            // and show them again; the Ejendom branch hides them and shows kommentarrpg instead.
            funktionergrp.Enabled = false;
            godkendrg.Enabled = false;
            SaveUserSelection();
            // Uses the selected code if there is one, otherwise the first entry in kodelist. First
            // throws InvalidOperationException when kodelist is empty and kode is null.
            var dagekonvkodeid = kode != null ? kode.KodeId : kodelist.First().KodeId;
            if (_dataMode == EnumTypes.DataMode.Ejendom)
            {
                // For a single property the title reads company-property, for example "... 5-12".
                // The SQL call passes true as its first argument, passes the property number, and
                // passes true in place of the caller's prboligtype and prterminer flags.
                MakeTitle($"{_titleLabel} {selskabCb.EditValue}-{this.ejendomNrcb.EditValue}", _valgtaar, _valgtmaaned, hentmedforfaldchk.Checked); 
                string sql = DbClass.GetErhvervSql(true, this.selskabCb.EditValue, this.ejendomNrcb.EditValue, _valgtaar, _valgtmaaned,
                    GetBagud, boligtype.EditValue, administratoredt.EditValue, medforfald, true, true, dagekonvkodeid,
                    Program.ProgramIndstillinger.Data.MedtagEngangopkraevninger,
                    Program.ProgramIndstillinger.Data.MedtagAutoreguleringer,
                    Program.ProgramIndstillinger.Data.MedtagIkkeBoligposterUdenfor,
                    Program.ProgramIndstillinger.Data.BenytOpkrFoersteDato,
                    Program.ProgramIndstillinger.Data.MedtagLaan,
                    Program.ProgramIndstillinger.Data.IndflytperiodeJN,
                    Program.ProgramIndstillinger.Data.TomgangJN,
                    Program.ProgramIndstillinger.Data.VisKunGodkendteVarslinger,
                    Program.ProgramIndstillinger.Data.VisKunLejersVarslinger,
                    Program.ProgramIndstillinger.Data.BoligMoms,
                    Program.ProgramIndstillinger.Data.VisEjendommeAdministration
                    );
                // The await resumes on the UI thread through the WinForms synchronization context,
                // so the grid and ribbon updates that follow run on the thread that owns them.
                _displayData = await GetDisplayData(_unikdb.Connectionstring, sql);
                CalcValues(_displayData);
                CreateDisplayFields();
                LavKolonner();
                RefreshDisplayData();
                kommentarrpg.Visible = true;
                funktionergrp.Visible = false;
                godkendrg.Visible = false;
            }
            if (_dataMode == EnumTypes.DataMode.Selskab)
            {
                MakeTitle($"{_titleLabel} {selskabCb.EditValue}", _valgtaar, _valgtmaaned, hentmedforfaldchk.Checked); 
                // At company level the SQL call passes false and a null property, and passes on
                // the caller's prboligtype and prterminer flags unchanged.
                string sql = DbClass.GetErhvervSql(false, this.selskabCb.EditValue, null, _valgtaar, _valgtmaaned,
                    GetBagud, boligtype.EditValue, administratoredt.EditValue, medforfald, prboligtype, prterminer, dagekonvkodeid, 
                    Program.ProgramIndstillinger.Data.MedtagEngangopkraevninger, 
                    Program.ProgramIndstillinger.Data.MedtagAutoreguleringer,
                    Program.ProgramIndstillinger.Data.MedtagIkkeBoligposterUdenfor,
                    Program.ProgramIndstillinger.Data.BenytOpkrFoersteDato,
                    Program.ProgramIndstillinger.Data.MedtagLaan,
                    Program.ProgramIndstillinger.Data.IndflytperiodeJN,
                    Program.ProgramIndstillinger.Data.TomgangJN,
                    Program.ProgramIndstillinger.Data.VisKunGodkendteVarslinger,
                    Program.ProgramIndstillinger.Data.VisKunLejersVarslinger,
                    Program.ProgramIndstillinger.Data.BoligMoms,
                    Program.ProgramIndstillinger.Data.VisEjendommeAdministration
                );
                this._displayData = await GetDisplayData(_unikdb.Connectionstring, sql);
                CalcValues(_displayData);
                CreateDisplayFields();
                LavKolonner();
                // The groups are enabled before binding, so they are usable as soon as the new
                // data is shown.
                funktionergrp.Enabled = true;
                godkendrg.Enabled = true;
                RefreshDisplayData();
                kommentarrpg.Visible = false;
                funktionergrp.Visible = true;
                godkendrg.Visible = true;
            }
            if (_dataMode == EnumTypes.DataMode.All)
            {
                // Here selskabCb has no value, so the title carries no company. The SQL call
                // receives the same empty or null company value the mode check found.
                MakeTitle($"{_titleLabel} ", _valgtaar, _valgtmaaned, hentmedforfaldchk.Checked); 
                string sql = DbClass.GetErhvervSql(false, this.selskabCb.EditValue, null, _valgtaar, _valgtmaaned,
                    GetBagud, boligtype.EditValue, administratoredt.EditValue, medforfald, prboligtype, prterminer, dagekonvkodeid, 
                    Program.ProgramIndstillinger.Data.MedtagEngangopkraevninger, 
                    Program.ProgramIndstillinger.Data.MedtagAutoreguleringer,
                    Program.ProgramIndstillinger.Data.MedtagIkkeBoligposterUdenfor,
                    Program.ProgramIndstillinger.Data.BenytOpkrFoersteDato,
                    Program.ProgramIndstillinger.Data.MedtagLaan,
                    Program.ProgramIndstillinger.Data.IndflytperiodeJN,
                    Program.ProgramIndstillinger.Data.TomgangJN,
                    Program.ProgramIndstillinger.Data.VisKunGodkendteVarslinger,
                    Program.ProgramIndstillinger.Data.VisKunLejersVarslinger,
                    Program.ProgramIndstillinger.Data.BoligMoms,
                    Program.ProgramIndstillinger.Data.VisEjendommeAdministration
                );
                this._displayData = await GetDisplayData(_unikdb.Connectionstring, sql);
                CalcValues(_displayData);
                CreateDisplayFields();
                LavKolonner();
                funktionergrp.Enabled = true;
                godkendrg.Enabled = true;
                RefreshDisplayData();
                kommentarrpg.Visible = false;
                funktionergrp.Visible = true;
                godkendrg.Visible = true;
            }
        }

        /// <summary>
        /// Clears ReadOnly on every column so computed values can be written. For each row, the
        /// total for index 0 is sum0 + changes0 + fiktiv0 + engangfiktiv0. It is compared with the
        /// same total at the index GetFirstValueCol returns when started at 1. Then colsum{n} is
        /// written for each n from GetBagud down to 0. The columns coldiff0, coldiffpct0 and
        /// colsumN must already exist, because the DataRow indexer throws ArgumentException for a
        /// missing column.
        /// </summary>
        private void CalcValues(DataTable displayData)
        {
            foreach (DataColumn dc in displayData.Columns) dc.ReadOnly = false;
            foreach (DataRow displayDataRow in displayData.Rows)
            {
                //beregn col 0
                var i = 0;
                {
                    // First
                    var first = displayDataRow.SafeGet<decimal>($"sum{i}");
                    var ch = displayDataRow.SafeGet<decimal>($"changes{i}");
                    var fiktiv = displayDataRow.SafeGet<decimal>($"fiktiv{i}");
                    var engang = displayDataRow.SafeGet<decimal>($"engangfiktiv{i}");

                    var firstResult = first + ch + fiktiv + engang;

                    // Last
                    var lastParameterIndex = GetFirstValueCol(displayDataRow, i + 1);
                    // The comparison is made only when the returned index is positive.
                    if (lastParameterIndex > 0)
                    {
                        var last = displayDataRow.SafeGet<decimal>($"sum{lastParameterIndex}");
                        ch = displayDataRow.SafeGet<decimal>($"changes{lastParameterIndex}");
                        fiktiv = displayDataRow.SafeGet<decimal>($"fiktiv{lastParameterIndex}");
                        engang = displayDataRow.SafeGet<decimal>($"engangfiktiv{lastParameterIndex}");

                        var lastResult = last + ch + fiktiv + engang;

                        // Difference
                        displayDataRow["coldiff0"] = firstResult - lastResult;
                        // Worked example: a first total of 1100 and a last total of 1000 give
                        // coldiff0 = 100 and coldiffpct0 = 100 / 1000 * 100 = 10. A last total of
                        // 0 avoids dividing by zero by setting the percentage to a fixed 100.
                        if (lastResult != 0)
                            displayDataRow["coldiffpct0"] = (firstResult - lastResult) / lastResult * 100;
                        else displayDataRow["coldiffpct0"] = 100.0d;
                    }
                    else
                    {
                        // Without a positive index there is nothing to compare against, so the
                        // difference is the first total itself and the percentage is 0.
                        displayDataRow["coldiff0"] = firstResult;
                        displayDataRow["coldiffpct0"] = 0.0d;
                    }
                }
                
                //Beregn de andre
                for (var bag = GetBagud; bag >= 0; bag--)
                {
                    var sum = displayDataRow.SafeGet<decimal>($"sum{bag}");
                    var ch = displayDataRow.SafeGet<decimal>($"changes{bag}");
                    var fiktiv = displayDataRow.SafeGet<decimal>($"fiktiv{bag}");
                    var engang = displayDataRow.SafeGet<decimal>($"engangfiktiv{bag}");

                    var res = sum + ch + fiktiv + engang;
                    displayDataRow[$"colsum{bag}"] = res;
                }

            }

        }

        /// <summary>
        /// Replaces all pivot fields with new ones built from _displayFields. DaData maps to
        /// DataArea, DaColumn to ColumnArea and DaGroup to RowArea; anything else stays in
        /// FilterArea, and DaNone fields are also made invisible. Any exception is swallowed, so a
        /// failure leaves the grid with whatever fields were added before it.
        /// </summary>
        private void LavKolonner()
        {
            try
            {
                pivotgrid.BeginUpdate();
                try
                {
                    pivotgrid.Fields.Clear();
                    if (pivotgrid.Fields.Count <= 0)
                    {
                        foreach (var dsField in _displayFields)
                        {
                            DevExpress.XtraPivotGrid.PivotArea da = DevExpress.XtraPivotGrid.PivotArea.FilterArea;
                            switch (dsField.DataArea)
                            {
                                case PivotDisplayArea.DaData:
                                    da = DevExpress.XtraPivotGrid.PivotArea.DataArea;
                                    break;
                                case PivotDisplayArea.DaColumn:
                                    da = DevExpress.XtraPivotGrid.PivotArea.ColumnArea;
                                    break;
                                case PivotDisplayArea.DaGroup:
                                    da = DevExpress.XtraPivotGrid.PivotArea.RowArea;
                                    break;
                            }
                            var newField = new DevExpress.XtraPivotGrid.PivotGridField(dsField.DbFieldName, da)
                            {
                                SummaryType = dsField.SummmaryType
                            };

                            // An empty DbFieldName marks an unbound field, such as the "Frit felt"
                            // entries. It gets decimal type, a custom summary and the name
                            // "fieldname" plus its caption, for example "fieldnameFrit felt1". A
                            // bound field is named from its column, for example
                            // "fieldnamecolsum0", so the names come out the same on every rebuild.
                            if (dsField.DbFieldName.Length <= 0)
                            {
                                newField.UnboundFieldName = dsField.DisplayName;
                                newField.UnboundType = DevExpress.Data.UnboundColumnType.Decimal;
                                newField.Options.ShowUnboundExpressionMenu = true;
                                newField.SummaryType = DevExpress.Data.PivotGrid.PivotSummaryType.Custom;
                                newField.Name = "fieldname" + newField.UnboundFieldName;
                            }
                            else 
                                newField.Name = "fieldname" + dsField.DbFieldName;
                            newField.Caption = dsField.DisplayName;
                            // Users may change the summary type of any field at runtime.
                            newField.Options.AllowRunTimeSummaryChange = true;

                            switch (dsField.DataArea)
                            {
                                case PivotDisplayArea.DaNone:
                                    newField.Visible = false;
                                    break;
                            }

                            // Formatting is applied only when a format type is set. AddField sets
                            // one only when it is given a non-empty format string.
                            if (dsField.Formattype != FormatType.None)
                            {
                                newField.CellFormat.FormatType = dsField.Formattype;
                                newField.CellFormat.FormatString = dsField.FormatString;
                            }

                            pivotgrid.Fields.AddRange(new[] { newField });

                        }
                    }
                }
                finally
                {
                    pivotgrid.EndUpdate();
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Builds one display-field description and appends it to _displayFields. Formattype and
        /// FormatString are set only when formatString is non-empty; otherwise they keep the
        /// defaults of PivotGridDisplayField.
        /// </summary>
        private void AddField(string dbname, string caption, PivotDisplayArea displayArea, FormatType format, string formatString, int bandno = -2)
        {
            var pfield = new PivotGridDisplayField()
            {
                DbFieldName = dbname,
                DisplayName = caption,
                DataArea = displayArea
            };
            if (!string.IsNullOrEmpty(formatString))
            {
                pfield.Formattype = format;
                pfield.FormatString = formatString;
            }
            _displayFields.Add(pfield);
        }

        /// <summary>
        /// Entry point for a fetch, declared async void so the ribbon click does not wait for it.
        /// Year and month are read into _valgtaar and _valgtmaaned before HentData, which uses
        /// them. Any exception, from conversion or from the awaited fetch, is shown in an error box
        /// instead of escaping. The finally block hides the progress panel and sets the "Data
        /// hentet..." status even when the fetch failed.
        /// </summary>
        private async void DoHentData(bool medforfald, bool prboligtype, bool prterminer)
        {
            try
            {
                _valgtaar = Convert.ToInt32(aaredt.EditValue);
                _valgtmaaned = Convert.ToInt32(maanededt.EditValue);
                await HentData(medforfald, prboligtype, prterminer);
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

        #endregion Fill Data Functions

        #region Ribbon Events

        /// <summary>
        /// At Ejendom level input always passes. At Lejer level it needs a company or an
        /// administrator, and shows a status message when both are missing. Any other level fails
        /// without a message.
        /// </summary>
        private bool InputOk()
        {
            if (_selectedLevel == EnumTypes.AfstemningsLevel.Ejendom) return true;
            
            else if (_selectedLevel == EnumTypes.AfstemningsLevel.Lejer)
            {
                if (selskabCb.EditValue == null && this.administratoredt.EditValue == null)
                {
                    SetStatus("Vælg venligst en ejendom", true);
                    return false;
                }
                else return true;
            }

            return false;
        }
        /// <summary>
        /// Shows the progress panel, which DoHentData hides again when it finishes. It then starts
        /// the fetch with the checkbox's medforfald value and both per-flags set to true. The call
        /// is not awaited, so this handler returns at once.
        /// </summary>
        private void barButtonItem1_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (InputOk())
            {
                progressPanel1.Caption = "Vent venligst";
                progressPanel1.Description = "Henter data...";
                progresspanel.Visible = true;
                DoHentData(hentmedforfaldchk.Checked, true, true);
            }
        }

        /// <summary>
        /// Runs the insert SQL for a new layout name with its shared flag. SaveLayout then writes
        /// the layout content, so for a new name this call has to come first.
        /// </summary>
        private void CreateLayout(string name, bool faelles)
        {
            var sql = DbClass.GetSaveLayout("Opkraevningstjek", "ErhvervPivotForm", _selectedLevel == EnumTypes.AfstemningsLevel.Ejendom ? "DsOaEjendom" : "DsOaLejer", name, faelles);
            _unikdb.DbConnection.Open();
            try
            {
                using (var cmd = new SqlCommand(sql, _unikdb.DbConnection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                _unikdb.DbConnection.Close();
            }
        }

        /// <summary>
        /// Serializes the current grid layout into memory and stores it for the given name at the
        /// current level.
        /// </summary>
        private void SaveLayout(string name)
        {
            using (Stream stream = new MemoryStream()) //Creates stream with settings from gridcontrol
            {
                pivotgrid.SaveLayoutToStream(stream);
                //Save layout
                _unikdb.DbConnection.Open();
                try
                {
                    // Writing the layout leaves the stream positioned at its end. Resetting it to
                    // 0 means the parameter reads the whole layout rather than nothing.
                    stream.Position = 0;

                    using (var cmd = new SqlCommand(DbClass.GetUpdateLayout("Opkraevningstjek", "ErhvervPivotForm", 
                        _selectedLevel == EnumTypes.AfstemningsLevel.Ejendom ? "DsOaEjendom" : "DsOaLejer", name), _unikdb.DbConnection))
                    {
                        cmd.Parameters.AddWithValue("@layoutsettings", stream);
                        cmd.ExecuteNonQuery();
                    }
                }
                finally
                {
                    _unikdb.DbConnection.Close();
                }
            }
        }

        /// <summary>
        /// If a layout is selected, the user is asked whether to overwrite it: Yes saves to that
        /// name, No falls through to the new-layout dialog, and Cancel does nothing. With nothing
        /// selected, the dialog opens directly. On OK in the dialog, the record is created, the
        /// content saved, the list reloaded and the new name selected.
        /// </summary>
        private void barButtonItem2_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {

            var newdlg = false;
            if (layoutcbe.EditValue != null)
            {
                var result = KonvUiToolbox.Dialogs.QuestionBox($"Overskriv {layoutcbe.EditValue}", "Gem...", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1);
                switch (result)
                {
                    case DialogResult.Cancel:
                        break;
                    case DialogResult.Yes:
                        SaveLayout(layoutcbe.EditValue.ToString());
                        break;
                    case DialogResult.No:
                        newdlg = true;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                if (result == DialogResult.Yes)
                {
                    SaveLayout(layoutcbe.EditValue.ToString());
                }
            }
            else newdlg = true;

            if (newdlg)
            {
                _layoutDlg = new LayoutDlg(layoutcbe.EditValue?.ToString());
                // The closing handler checks the name before the dialog is allowed to close, so
                // ShowDialog returns OK only for a name that is not already in use.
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
        /// Unless the dialog was cancelled, looks for an exact, case-sensitive match of the entered
        /// name among the existing layout names. On a match it shows an error and cancels the
        /// close, which keeps the dialog open for another name.
        /// </summary>
        private void Dlg_Closing(object sender, CancelEventArgs e)
        {
            if (!_layoutDlg.Cancelled)
            {
                var list = GetLayoutList();
                if (list.Any(n => n.Equals(_layoutDlg.LayoutName)))
                {
                    KonvUiToolbox.Dialogs.ErrorBox("Layout " + _layoutDlg.LayoutName + " findes allerede", "");
                    e.Cancel = true;
                }
            }
        }


        #endregion Ribbon Events

        #region Export

        /// <summary>
        /// Each export button passes its own format to ExportPivotGridDialogExecute: Excel, PDF,
        /// HTML, RTF and Word.
        /// </summary>
        private void barButtonItem4_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(EnumTypes.ExportToPivotType.EttExcel, pivotgrid);
        }

        private void barButtonItem5_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(EnumTypes.ExportToPivotType.EttPdf, pivotgrid);
        }

        private void barButtonItem9_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(EnumTypes.ExportToPivotType.EttHtml, pivotgrid);
        }

        private void barButtonItem6_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(EnumTypes.ExportToPivotType.EttRtf, pivotgrid);
        }

        private void barButtonItem10_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            ExportPivotGridDialogExecute(EnumTypes.ExportToPivotType.EttWord, pivotgrid);
        }

        /// <summary>
        /// Static, so it works on any pivot grid passed in. It maps the export type to a file
        /// extension, asks for a random file name with that extension, exports the grid to that
        /// file and opens it. An unknown type throws before any file is written.
        /// </summary>
        public static void ExportPivotGridDialogExecute(EnumTypes.ExportToPivotType aType,
            DevExpress.XtraPivotGrid.PivotGridControl aGrid)
        {
            string exportFileType;
            switch (aType)
            {
                case EnumTypes.ExportToPivotType.EttExcel:
                    exportFileType = "xlsx";
                    break;
                case EnumTypes.ExportToPivotType.EttPdf:
                    exportFileType = "pdf";
                    break;
                case EnumTypes.ExportToPivotType.EttRtf:
                    exportFileType = "rtf";
                    break;
                case EnumTypes.ExportToPivotType.EttHtml:
                    exportFileType = "html";
                    break;
                case EnumTypes.ExportToPivotType.EttWord:
                    exportFileType = "docx";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(aType));
            }

            var fileName = KonvToolbox.PathHelper.GetRandomFileName(exportFileType);

            switch (aType)
            {
                case EnumTypes.ExportToPivotType.EttExcel:
                    // WYSIWYG export makes the Excel file follow the grid's on-screen layout.
                    var xlsxOptionsEx = new DevExpress.XtraPivotGrid.PivotXlsxExportOptions
                    { ExportType = DevExpress.Export.ExportType.WYSIWYG };
                    aGrid.ExportToXlsx(fileName, xlsxOptionsEx);
                    break;
                case EnumTypes.ExportToPivotType.EttPdf:
                    var pdfOptions = new DevExpress.XtraPrinting.PdfExportOptions();
                    // Landscape is set on the grid's own print options, so it stays on the grid
                    // after this export.
                    aGrid.OptionsPrint.PageSettings.Landscape = true;
                    aGrid.ExportToPdf(fileName, pdfOptions);
                    break;
                case EnumTypes.ExportToPivotType.EttRtf:
                    aGrid.ExportToRtf(fileName);
                    break;
                case EnumTypes.ExportToPivotType.EttHtml:
                    aGrid.ExportToHtml(fileName);
                    break;
                case EnumTypes.ExportToPivotType.EttWord:
                    aGrid.ExportToDocx(fileName);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(aType));
            }
            ExportedFile.Open(fileName);

        }

        #endregion

        #region Printing

        /// <summary>
        /// Does nothing when _ps is null. Each call builds a new link for the grid, in landscape
        /// with margins of 50 on every side. It then either shows a modal preview owned by this
        /// form or prints straight away.
        /// </summary>
        private void Print(bool apreview)
        {
            if (_ps == null) return;
            _pcl = new PrintableComponentLink(_ps)
            {
                Component = pivotgrid,
                Landscape = true,
                Margins = { Left = 50, Right = 50, Top = 50, Bottom = 50 },
                EnablePageDialog = true
            };
            _pcl.CreateDocument();
            _pcl.PaperKind = PaperKind.A4;
            if (apreview)
                _ps.PreviewFormEx.ShowDialog(this);
            else _ps.Print();
        }


        #endregion Printing

        private void barButtonItem7_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Opens the print preview.
            Print(true);
        }

        private void barButtonItem8_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Prints directly, without a preview.
            Print(false);
        }
    }
}
