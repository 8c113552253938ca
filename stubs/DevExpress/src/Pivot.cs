// Stand-in for DevExpress WinForms v19.1 pivot grid (DevExpress.XtraPivotGrid): only the members this
// project calls. The DataSource rows are grouped by the row- and column-area fields, each data field is
// summed per cell, totals are added per OptionsView, and the result is shown in a DataGridView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.PivotGrid;
using DevExpress.Export;
using DevExpress.StandIn;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraPivotGrid
{
    /// <summary>
    /// Setting DataSource, a field's Caption or any OptionsView flag calls RefreshData, which
    /// BeginUpdate holds back until the outermost EndUpdate. RefreshData picks the visible fields
    /// of each area in AreaIndex order and turns every source row into a Record of row key, column
    /// key and data values. It then builds the row and column items with Axis and caches the
    /// records behind each row item. GetExportTable asks CellInfo for each cell and runs
    /// CustomCellDisplayText, and that one table feeds the DataGridView, printing and every export.
    /// Layouts save and restore field placement as XML.
    /// </summary>
    public enum PivotArea { RowArea, ColumnArea, FilterArea, DataArea }

    public class PivotGridFieldOptionsEx
    {
        public bool ShowUnboundExpressionMenu { get; set; }
        public bool AllowRunTimeSummaryChange { get; set; }
    }

    public class PivotGridField
    {
        public PivotGridField() { }
        public PivotGridField(string fieldName, PivotArea area) { FieldName = fieldName; Area = area; }

        public string FieldName { get; set; } = "";
        public PivotArea Area { get; set; } = PivotArea.FilterArea;
        public int AreaIndex { get; set; } = -1;
        private string _caption = "";

        public string Caption
        {
            get { return _caption; }
            set { _caption = value ?? ""; Owner?.RefreshData(); }
        }

        public string Name { get; set; } = "";
        public PivotSummaryType SummaryType { get; set; } = PivotSummaryType.Sum;
        public bool Visible { get; set; } = true;
        public string UnboundFieldName { get; set; } = "";
        public DevExpress.Data.UnboundColumnType UnboundType { get; set; }
        public PivotGridFieldOptionsEx Options { get; } = new PivotGridFieldOptionsEx();
        public FormatInfo CellFormat { get; } = new FormatInfo();
        /// <summary>
        /// Stored and saved in the layout but never applied to the grid's columns in this stub,
        /// unlike DevExpress, where it sets the field's width on screen.
        /// </summary>
        public int Width { get; set; } = 100;

        internal string HeaderText => string.IsNullOrEmpty(Caption) ? FieldName : Caption;
        internal PivotGridControl Owner { get; set; }

        internal object Value(object row)
        {
            // Unbound fields always give null in this stub, so their cells stay empty, while
            // DevExpress computes them from the field's expression or its CustomUnboundFieldData
            // event.
            var value = UnboundType == DevExpress.Data.UnboundColumnType.Bound ? DataAccess.Value(row, FieldName) : null;
            return value is DBNull ? null : value;
        }
    }

    public class PivotGridFieldCollection : Collection<PivotGridField>
    {
        internal PivotGridControl Owner { get; set; }

        public void AddRange(PivotGridField[] fields) { foreach (var f in fields) Add(f); }

        protected override void InsertItem(int index, PivotGridField item) { item.Owner = Owner; base.InsertItem(index, item); }
    }

    /// <summary>
    /// Rules added here are only held: this stub draws no cell differently for them, unlike
    /// DevExpress, which applies its format rules to the matching cells.
    /// </summary>
    public class PivotGridFormatRuleCollection : Collection<object> { }

    public class PivotCellEventArgs : EventArgs
    {
        public PivotCellEventArgs(int columnIndex, int rowIndex, PivotGridField dataField, object value)
        {
            ColumnIndex = columnIndex;
            RowIndex = rowIndex;
            DataField = dataField;
            Value = value;
        }

        public int ColumnIndex { get; }
        public int RowIndex { get; }
        public PivotGridField DataField { get; }
        public object Value { get; }
    }

    public class PivotCellDisplayTextEventArgs : PivotCellEventArgs
    {
        public PivotCellDisplayTextEventArgs(int columnIndex, int rowIndex, PivotGridField dataField, object value, string displayText)
            : base(columnIndex, rowIndex, dataField, value)
        {
            DisplayText = displayText;
        }

        public string DisplayText { get; set; }
    }

    public delegate void PivotCellDisplayTextEventHandler(object sender, PivotCellDisplayTextEventArgs e);

    public class PivotGridMenu : DXPopupMenu { }

    public class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(PivotGridMenu menu) { Menu = menu; }

        public PivotGridMenu Menu { get; }
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    /// <summary>The source rows behind one pivot cell.</summary>
    public class PivotDrillDownDataSource
    {
        private readonly List<object> _rows;

        internal PivotDrillDownDataSource(List<object> rows) { _rows = rows; }

        public int RowCount => _rows.Count;

        /// <summary>The row's value of any member of the data source; null for a name it lacks.</summary>
        public object GetValue(int rowIndex, string fieldName) { return DataAccess.Value(_rows[rowIndex], fieldName); }
    }

    public class PivotXlsxExportOptions : XlsxExportOptions
    {
        public ExportType ExportType { get; set; }
    }

    public class PivotGridOptionsView
    {
        private readonly Action _changed;
        private bool _columnGrandTotalHeader = true, _columnGrandTotals = true, _columnTotals = true;
        private bool _rowGrandTotalHeader = true, _rowGrandTotals = true, _rowTotals = true;

        internal PivotGridOptionsView(Action changed) { _changed = changed; }

        public bool ShowColumnGrandTotalHeader { get { return _columnGrandTotalHeader; } set { _columnGrandTotalHeader = value; _changed(); } }
        public bool ShowColumnGrandTotals { get { return _columnGrandTotals; } set { _columnGrandTotals = value; _changed(); } }
        public bool ShowColumnTotals { get { return _columnTotals; } set { _columnTotals = value; _changed(); } }
        public bool ShowRowGrandTotalHeader { get { return _rowGrandTotalHeader; } set { _rowGrandTotalHeader = value; _changed(); } }
        public bool ShowRowGrandTotals { get { return _rowGrandTotals; } set { _rowGrandTotals = value; _changed(); } }
        public bool ShowRowTotals { get { return _rowTotals; } set { _rowTotals = value; _changed(); } }
    }

    public class PivotGridPageSettings
    {
        public bool Landscape { get; set; }
    }

    public class PivotGridOptionsPrint
    {
        public PivotGridPageSettings PageSettings { get; } = new PivotGridPageSettings();
    }

    public class PivotGridCells
    {
        private readonly PivotGridControl _owner;

        internal PivotGridCells(PivotGridControl owner) { _owner = owner; }

        /// <summary>The focused data cell: its column and row index among the data cells, and its value.</summary>
        public PivotCellEventArgs GetFocusedCellInfo() { return _owner.CellInfo(_owner.FocusedColumn, _owner.FocusedRow); }
    }

    /// <summary>
    /// A pivot table of its DataSource. Rows and columns are the distinct value combinations of the
    /// row- and column-area fields (sorted), with totals after each group and a grand total last.
    /// Each column holds one cell per data field: the sum of that field over the matching rows.
    /// </summary>
    public class PivotGridControl : Control, ISupportInitialize, IPrintableTable
    {
        private readonly DataGridView _grid = new DataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.CellSelect, ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize
        };
        private object _dataSource;
        private int _lock;
        private bool _filling;
        private List<Record> _records = new List<Record>();
        private List<List<Record>> _rowRecords = new List<List<Record>>();
        private List<PivotGridField> _rowFields = new List<PivotGridField>(), _columnFields = new List<PivotGridField>(), _dataFields = new List<PivotGridField>();
        private List<object[]> _rowItems = new List<object[]>(), _columnItems = new List<object[]>();

        public PivotGridControl()
        {
            Cells = new PivotGridCells(this);
            Fields.Owner = this;
            OptionsView = new PivotGridOptionsView(RefreshData);
            Controls.Add(_grid);
            _grid.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.True;
            _grid.CurrentCellChanged += (s, e) =>
            {
                if (_filling || _grid.CurrentCell == null) return;
                FocusedColumn = Math.Max(0, _grid.CurrentCell.ColumnIndex - HeaderColumns);
                FocusedRow = _grid.CurrentCell.RowIndex;
                FocusedCellChanged?.Invoke(this, EventArgs.Empty);
            };
            _grid.KeyDown += (s, e) => OnKeyDown(e);
            _grid.MouseUp += (s, e) => { if (e.Button == MouseButtons.Right) ShowMenu(e.Location); };
        }

        public object DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; RefreshData(); }
        }

        public PivotGridFieldCollection Fields { get; } = new PivotGridFieldCollection();
        public PivotGridCells Cells { get; }
        public PivotGridOptionsView OptionsView { get; }
        public PivotGridOptionsPrint OptionsPrint { get; } = new PivotGridOptionsPrint();
        public PivotGridFormatRuleCollection FormatRules { get; } = new PivotGridFormatRuleCollection();

        public event PivotCellDisplayTextEventHandler CustomCellDisplayText;
        public event EventHandler FocusedCellChanged;
        public event PopupMenuShowingEventHandler PopupMenuShowing;

        internal int FocusedColumn { get; private set; }
        internal int FocusedRow { get; private set; }

        public void BeginUpdate() { _lock++; }

        public void EndUpdate()
        {
            if (_lock > 0 && --_lock == 0) RefreshData();
        }

        /// <summary>Groups and sums the data source again and shows the result.</summary>
        public void RefreshData()
        {
            if (_lock > 0) return;
            _rowFields = AreaFields(PivotArea.RowArea);
            _columnFields = AreaFields(PivotArea.ColumnArea);
            _dataFields = AreaFields(PivotArea.DataArea);
            _records = DataAccess.Rows(_dataSource).Select(r => new Record
            {
                Row = r,
                RowKey = _rowFields.Select(f => f.Value(r)).ToArray(),
                ColumnKey = _columnFields.Select(f => f.Value(r)).ToArray(),
                Data = _dataFields.Select(f => f.Value(r)).ToArray()
            }).ToList();
            _rowItems = Axis(_records.Select(r => r.RowKey).ToList(), _rowFields.Count, OptionsView.ShowRowTotals, OptionsView.ShowRowGrandTotals);
            _columnItems = Axis(_records.Select(r => r.ColumnKey).ToList(), _columnFields.Count, OptionsView.ShowColumnTotals, OptionsView.ShowColumnGrandTotals);
            _rowRecords = _rowItems.Select(item => _records.Where(r => Matches(r.RowKey, item)).ToList()).ToList();
            Fill();
        }

        /// <summary>The source rows behind the data cell at that column and row; none outside the table.</summary>
        public PivotDrillDownDataSource CreateDrillDownDataSource(int columnIndex, int rowIndex)
        {
            return new PivotDrillDownDataSource(CellRecords(columnIndex, rowIndex).Select(r => r.Row).ToList());
        }

        private List<PivotGridField> AreaFields(PivotArea area)
        {
            return Fields.Where(f => f.Visible && f.Area == area).Select((f, i) => new { f, i })
                .OrderBy(x => x.f.AreaIndex < 0 ? int.MaxValue : x.f.AreaIndex).ThenBy(x => x.i).Select(x => x.f).ToList();
        }

        /// <summary>The axis items: each a prefix of field values; shorter prefixes are totals, the empty one the grand total.</summary>
        private static List<object[]> Axis(List<object[]> keys, int fieldCount, bool totals, bool grandTotal)
        {
            var items = new List<object[]>();
            if (fieldCount == 0)
            {
                items.Add(new object[0]);
                return items;
            }
            keys.Sort(CompareKeys);
            void Emit(object[] prefix, List<object[]> candidates)
            {
                var depth = prefix.Length;
                foreach (var group in candidates.GroupBy(k => k[depth]))
                {
                    var next = prefix.Concat(new[] { group.Key }).ToArray();
                    if (depth == fieldCount - 1) items.Add(next);
                    else
                    {
                        Emit(next, group.ToList());
                        if (totals) items.Add(next);
                    }
                }
            }
            Emit(new object[0], keys);
            if (grandTotal) items.Add(new object[0]);
            return items;
        }

        private static int CompareKeys(object[] a, object[] b)
        {
            for (var i = 0; i < a.Length; i++)
            {
                if (a[i] == null || b[i] == null)
                {
                    if (a[i] != b[i]) return a[i] == null ? -1 : 1;
                    continue;
                }
                var c = a[i] is IComparable x && a[i].GetType() == b[i].GetType() ? x.CompareTo(b[i]) : string.CompareOrdinal(a[i].ToString(), b[i].ToString());
                if (c != 0) return c;
            }
            return 0;
        }

        private static bool Matches(object[] key, object[] prefix)
        {
            for (var i = 0; i < prefix.Length; i++)
                if (!Equals(key[i], prefix[i])) return false;
            return true;
        }

        private int DataCount => Math.Max(1, _dataFields.Count);

        private List<Record> CellRecords(int column, int row)
        {
            if (row < 0 || row >= _rowItems.Count || column < 0 || column >= _columnItems.Count * DataCount) return new List<Record>();
            var item = _columnItems[column / DataCount];
            return _rowRecords[row].Where(r => Matches(r.ColumnKey, item)).ToList();
        }

        /// <summary>Sum of a numeric field; zero for a field that is not numeric; nothing for no rows or a custom summary.</summary>
        internal PivotCellEventArgs CellInfo(int column, int row)
        {
            var index = column % DataCount;
            var field = index < _dataFields.Count ? _dataFields[index] : null;
            object value = null;
            // Every summary type but Custom is summed in this stub and Custom cells stay empty,
            // while DevExpress counts, averages or takes the minimum or maximum as the field's
            // SummaryType says and fills Custom cells through its CustomSummary event.
            if (field != null && field.SummaryType != PivotSummaryType.Custom)
            {
                var values = CellRecords(column, row).Select(r => r.Data[index]).Where(v => v != null).ToList();
                if (values.Count > 0) value = values.All(DataAccess.IsNumber) ? values.Sum(Convert.ToDecimal) : 0m;
            }
            return new PivotCellEventArgs(column, row, field, value);
        }

        private sealed class Record
        {
            public object Row;
            public object[] RowKey, ColumnKey, Data;
        }

        private int HeaderColumns => Math.Max(1, _rowFields.Count);

        private string ItemText(List<PivotGridField> fields, object[] item, int level, bool grandTotalHeader)
        {
            if (item.Length == 0) return level == 0 && fields.Count > 0 && grandTotalHeader ? "Grand Total" : "";
            if (level >= item.Length) return "";
            var text = fields[level].CellFormat.Format(item[level]);
            return level == item.Length - 1 && item.Length < fields.Count ? text + " Total" : text;
        }

        /// <summary>What the pivot shows: row header columns, then one column per column item and data field.</summary>
        internal ExportTable GetExportTable()
        {
            var table = new ExportTable();
            for (var i = 0; i < HeaderColumns; i++) table.Headers.Add(i < _rowFields.Count ? _rowFields[i].HeaderText : "");
            foreach (var column in _columnItems)
                for (var d = 0; d < DataCount; d++)
                {
                    var parts = Enumerable.Range(0, _columnFields.Count).Select(l => ItemText(_columnFields, column, l, OptionsView.ShowColumnGrandTotalHeader)).Where(t => t.Length > 0).ToList();
                    if (_dataFields.Count > 0 && (_dataFields.Count > 1 || parts.Count == 0)) parts.Add(_dataFields[d].HeaderText);
                    table.Headers.Add(string.Join(" - ", parts));
                }
            for (var r = 0; r < _rowItems.Count; r++)
            {
                var values = new List<object>();
                var texts = new List<string>();
                for (var i = 0; i < HeaderColumns; i++)
                {
                    values.Add(null);
                    texts.Add(ItemText(_rowFields, _rowItems[r], i, OptionsView.ShowRowGrandTotalHeader));
                }
                for (var c = 0; c < _columnItems.Count * DataCount; c++)
                {
                    var cell = CellInfo(c, r);
                    var text = cell.Value == null ? "" : (cell.DataField?.CellFormat.Format(cell.Value) ?? "");
                    if (CustomCellDisplayText != null)
                    {
                        var e = new PivotCellDisplayTextEventArgs(c, r, cell.DataField, cell.Value, text);
                        CustomCellDisplayText(this, e);
                        text = e.DisplayText;
                    }
                    values.Add(cell.Value);
                    texts.Add(text);
                }
                table.Values.Add(values.ToArray());
                table.Texts.Add(texts.ToArray());
            }
            return table;
        }

        private void Fill()
        {
            var table = GetExportTable();
            _filling = true;
            try
            {
                _grid.Rows.Clear();
                _grid.Columns.Clear();
                foreach (var header in table.Headers)
                    _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = header, SortMode = DataGridViewColumnSortMode.NotSortable });
                for (var i = 0; i < HeaderColumns; i++) _grid.Columns[i].DefaultCellStyle.BackColor = SystemColors.Control;
                foreach (var row in table.Texts) _grid.Rows.Add(row.Cast<object>().ToArray());
                if (FocusedRow >= _grid.Rows.Count || FocusedColumn + HeaderColumns >= _grid.Columns.Count) FocusedRow = FocusedColumn = 0;
                if (FocusedRow < _grid.Rows.Count && FocusedColumn + HeaderColumns < _grid.Columns.Count)
                    _grid.CurrentCell = _grid.Rows[FocusedRow].Cells[FocusedColumn + HeaderColumns];
            }
            finally { _filling = false; }
        }

        private void ShowMenu(Point location)
        {
            var hit = _grid.HitTest(location.X, location.Y);
            if (hit.Type == DataGridViewHitTestType.Cell) _grid.CurrentCell = _grid.Rows[hit.RowIndex].Cells[hit.ColumnIndex];
            var menu = new PivotGridMenu();
            PopupMenuShowing?.Invoke(this, new PopupMenuShowingEventArgs(menu));
            if (menu.Items.Count > 0) menu.CreateContextMenu().Show(_grid, location);
        }

        ExportTable IPrintableTable.GetExportTable() { return GetExportTable(); }
        void IPrintableTable.OnPrintInitialize(PrintingSystemBase printingSystem) { }

        public void ExportToXlsx(string path) { Exporter.ToXlsx(GetExportTable(), path); }
        /// <summary>
        /// The options, ExportType included, are ignored in this stub and the file is written as
        /// without them, unlike DevExpress, which applies them to the export.
        /// </summary>
        public void ExportToXlsx(string path, XlsxExportOptions options) { ExportToXlsx(path); }
        public void ExportToPdf(string path) { Exporter.ToPdf(GetExportTable(), path, OptionsPrint.PageSettings.Landscape); }
        /// <summary>
        /// The options are ignored in this stub, unlike DevExpress, which applies them to the PDF
        /// it writes; only OptionsPrint's Landscape shapes the page.
        /// </summary>
        public void ExportToPdf(string path, PdfExportOptions options) { ExportToPdf(path); }
        public void ExportToRtf(string path) { Exporter.ToRtf(GetExportTable(), path); }
        public void ExportToHtml(string path) { Exporter.ToHtml(GetExportTable(), path); }
        public void ExportToDocx(string path) { Exporter.ToDocx(GetExportTable(), path); }

        public void SaveLayoutToStream(Stream stream)
        {
            LayoutXml.Save(stream, "PivotGrid", "Fields", Fields.Select(f => (IDictionary<string, object>)new Dictionary<string, object>
            {
                ["FieldName"] = f.FieldName, ["Name"] = f.Name, ["Caption"] = f.Caption, ["Area"] = f.Area, ["AreaIndex"] = AreaFields(f.Area).IndexOf(f), ["Visible"] = f.Visible, ["Width"] = f.Width
            }));
        }

        public void SaveLayoutToXml(string xmlFile)
        {
            using (var file = File.Create(xmlFile)) SaveLayoutToStream(file);
        }

        /// <summary>Applies the area, position, visibility, width and caption of each field the layout names; other XML is ignored.</summary>
        public void RestoreLayoutFromStream(Stream stream)
        {
            foreach (var item in LayoutXml.Load(stream))
            {
                item.TryGetValue("Name", out var name);
                item.TryGetValue("FieldName", out var fieldName);
                var field = Fields.FirstOrDefault(f => !string.IsNullOrEmpty(name) && f.Name == name) ?? Fields.FirstOrDefault(f => fieldName != null && f.FieldName == fieldName);
                if (field == null) continue;
                if (item.TryGetValue("Area", out var area) && Enum.TryParse(area, out PivotArea parsed)) field.Area = parsed;
                field.AreaIndex = LayoutXml.Int(item, "AreaIndex") ?? field.AreaIndex;
                field.Visible = LayoutXml.Bool(item, "Visible") ?? field.Visible;
                field.Width = LayoutXml.Int(item, "Width") ?? field.Width;
                if (item.TryGetValue("Caption", out var caption) && !string.IsNullOrEmpty(caption)) field.Caption = caption;
            }
            RefreshData();
        }

        public void RestoreLayoutFromXml(string xmlFile)
        {
            using (var file = File.OpenRead(xmlFile)) RestoreLayoutFromStream(file);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
