// Stand-in for DevExpress WinForms v19.1 grids (DevExpress.XtraGrid and its Views, Columns): only the
// members this project calls. A view shows its DataSource rows in a DataGridView; a row's list
// property is shown as the detail view of the focused row, below its master.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.StandIn;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraGrid
{
    public class ViewOperationEventArgs : EventArgs
    {
        public ViewOperationEventArgs(BaseView view) { View = view; }

        public BaseView View { get; }
    }

    public delegate void ViewOperationEventHandler(object sender, ViewOperationEventArgs e);

    public class ViewRepositoryCollection : Collection<BaseView>
    {
        public void AddRange(BaseView[] views) { foreach (var v in views) Add(v); }
    }

    /// <summary>
    /// Rules added here are kept but never read, so no cell is formatted by them, unlike
    /// DevExpress, where a view's format rules apply conditional formatting to its cells.
    /// </summary>
    public class GridFormatRuleCollection : Collection<object> { }

    /// <summary>Shows MainView and, below it, the detail views of the focused rows.</summary>
    public class GridControl : Control, ISupportInitialize, IPrintableTable
    {
        private readonly TableLayoutPanel _layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1 };
        private object _dataSource;
        private BaseView _mainView;
        private BaseView _focusedView;
        private int _lock;

        public GridControl() { Controls.Add(_layout); }

        public object DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; RefreshViews(); }
        }

        public BaseView MainView
        {
            get { return _mainView; }
            set
            {
                _mainView = value;
                if (value != null) value.GridControl = this;
                RefreshViews();
            }
        }

        public ViewRepositoryCollection ViewCollection { get; } = new ViewRepositoryCollection();
        public object MenuManager { get; set; }

        /// <summary>The view the user last worked in: the main view or a detail view.</summary>
        public BaseView FocusedView
        {
            get { return _focusedView != null && Chain.Contains(_focusedView) ? _focusedView : _mainView; }
            internal set { _focusedView = value; }
        }

        public event ViewOperationEventHandler ViewRegistered;

        public void BeginUpdate() { _lock++; }

        public void EndUpdate()
        {
            if (_lock > 0 && --_lock == 0) RefreshViews();
        }

        /// <summary>Reads the rows of DataSource again.</summary>
        public void RefreshDataSource() { RefreshViews(); }

        internal bool Locked => _lock > 0;

        internal void RefreshViews() { if (!Locked) _mainView?.RefreshData(); }

        internal void OnViewRegistered(BaseView view) { ViewRegistered?.Invoke(this, new ViewOperationEventArgs(view)); }

        private List<GridView> Chain
        {
            get
            {
                var chain = new List<GridView>();
                for (var view = _mainView as GridView; view != null; view = view.Detail) chain.Add(view);
                return chain;
            }
        }

        /// <summary>Lays the main view and its open detail views out one below the other.</summary>
        internal void Relayout()
        {
            var chain = Chain;
            _layout.SuspendLayout();
            _layout.Controls.Clear();
            _layout.RowStyles.Clear();
            _layout.RowCount = chain.Count;
            for (var i = 0; i < chain.Count; i++)
            {
                _layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / chain.Count));
                _layout.Controls.Add(chain[i].Host, 0, i);
            }
            _layout.ResumeLayout();
        }

        public void ExportToXlsx(string path) { _mainView?.ExportToXlsx(path); }
        public void ExportToXlsx(string path, XlsxExportOptions options) { _mainView?.ExportToXlsx(path, options); }
        public void ExportToPdf(string path) { _mainView?.ExportToPdf(path); }
        public void ExportToRtf(string path) { _mainView?.ExportToRtf(path); }
        public void ExportToHtml(string path) { _mainView?.ExportToHtml(path); }
        public void ExportToDocx(string path) { _mainView?.ExportToDocx(path); }

        ExportTable IPrintableTable.GetExportTable() { return _mainView?.GetExportTable() ?? new ExportTable(); }
        void IPrintableTable.OnPrintInitialize(PrintingSystemBase printingSystem) { _mainView?.OnPrintInitialize(printingSystem); }

        /// <summary>
        /// BeginInit and EndInit do nothing in this stub; in DevExpress, EndInit ends the
        /// initialization that BeginInit defers.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
    }

    /// <summary>A column: the field it shows, its caption, visibility, position, width and display format.</summary>
    public class GridColumn
    {
        private static int _counter;
        private string _caption = "";
        private bool _visible;
        private double _order = int.MaxValue;
        private int _width = 75;

        public string FieldName { get; set; } = "";
        public string Name { get; set; } = "";
        public DevExpress.Data.UnboundColumnType UnboundType { get; set; }
        public bool ShowUnboundExpressionMenu { get; set; }
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();

        public string Caption
        {
            get { return _caption; }
            set { _caption = value ?? ""; View?.Changed(); }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (value && !_visible) _order = int.MaxValue / 2 + _counter++;
                _visible = value;
                View?.Changed();
            }
        }

        /// <summary>The column's position among the shown columns; -1 when hidden.</summary>
        public int VisibleIndex
        {
            get { return _visible && View != null ? View.VisibleColumns.IndexOf(this) : -1; }
            set
            {
                _visible = value >= 0;
                _order = value - 0.5;
                View?.Changed();
            }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; View?.Changed(); }
        }

        internal double Order => _order;

        /// <summary>Applies a saved layout's visibility, position and width without redrawing.</summary>
        internal void Apply(bool? visible, int? index, int? width)
        {
            if (index.HasValue) { _visible = index.Value >= 0; _order = index.Value; }
            if (visible.HasValue) _visible = visible.Value;
            if (width.HasValue && width.Value > 0) _width = width.Value;
        }
        internal GridView View { get; set; }
        internal string HeaderText => string.IsNullOrEmpty(Caption) ? FieldName : Caption;

        /// <summary>
        /// An unbound column gives null here, whatever its UnboundType, unlike DevExpress, which
        /// gives the value from the column's unbound expression or from a CustomUnboundColumnData
        /// handler.
        /// </summary>
        internal object Value(object row) { return UnboundType == DevExpress.Data.UnboundColumnType.Bound ? DataAccess.Value(row, FieldName) : null; }
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        private readonly GridView _view;

        internal GridColumnCollection(GridView view) { _view = view; }

        /// <summary>The column showing the field (or named so); null when there is none.</summary>
        public GridColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName) ?? this.FirstOrDefault(c => c.Name == fieldName);

        public GridColumn AddField(string fieldName)
        {
            var column = new GridColumn { FieldName = fieldName, Name = "col" + fieldName };
            Add(column);
            return column;
        }

        protected override void InsertItem(int index, GridColumn item) { item.View = _view; base.InsertItem(index, item); _view.Changed(); }
        protected override void RemoveItem(int index) { this[index].View = null; base.RemoveItem(index); _view.Changed(); }
        protected override void ClearItems() { foreach (var c in this) c.View = null; base.ClearItems(); _view.Changed(); }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
        {
            PrevFocusedRowHandle = prevFocusedRowHandle;
            FocusedRowHandle = focusedRowHandle;
        }

        public int PrevFocusedRowHandle { get; }
        public int FocusedRowHandle { get; }
    }

    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    public class PrintInitializeEventArgs : EventArgs
    {
        public PrintInitializeEventArgs(PrintingSystemBase printingSystem) { PrintingSystem = printingSystem; }

        public PrintingSystemBase PrintingSystem { get; }
    }

    public delegate void PrintInitializeEventHandler(object sender, PrintInitializeEventArgs e);

    /// <summary>A way of showing a GridControl's data.</summary>
    public abstract class BaseView : Component, ISupportInitialize
    {
        private int _lock;

        public GridControl GridControl { get; set; }
        public string Name { get; set; }

        /// <summary>The main view's rows come from the grid control; a detail view's from its master row.</summary>
        public virtual object DataSource => GridControl?.DataSource;

        public event PrintInitializeEventHandler PrintInitialize;
        public event KeyEventHandler KeyDown;

        public void BeginUpdate() { _lock++; }

        public void EndUpdate()
        {
            if (_lock > 0 && --_lock == 0) RefreshData();
        }

        internal bool Locked => _lock > 0 || (GridControl?.Locked ?? false);

        public virtual void RefreshData() { }

        internal abstract ExportTable GetExportTable();

        internal void OnPrintInitialize(PrintingSystemBase printingSystem) { PrintInitialize?.Invoke(this, new PrintInitializeEventArgs(printingSystem)); }

        internal void OnKeyDown(KeyEventArgs e) { KeyDown?.Invoke(this, e); }

        public void ExportToXlsx(string path) { Exporter.ToXlsx(GetExportTable(), path); }
        /// <summary>
        /// The options are ignored in this stub, unlike DevExpress, which applies them to the
        /// exported workbook.
        /// </summary>
        public void ExportToXlsx(string path, XlsxExportOptions options) { ExportToXlsx(path); }
        public void ExportToPdf(string path) { Exporter.ToPdf(GetExportTable(), path, true); }
        /// <summary>
        /// The PDF options are ignored in this stub, unlike DevExpress, which applies them to the
        /// exported document.
        /// </summary>
        public void ExportToPdf(string path, PdfExportOptions options) { ExportToPdf(path); }
        public void ExportToRtf(string path) { Exporter.ToRtf(GetExportTable(), path); }
        public void ExportToHtml(string path) { Exporter.ToHtml(GetExportTable(), path); }
        public void ExportToDocx(string path) { Exporter.ToDocx(GetExportTable(), path); }

        /// <summary>
        /// Both are empty here; in DevExpress, EndInit ends the initialization that BeginInit
        /// defers.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public class GridHitInfo
    {
        public bool InRow { get; internal set; }
        public bool InRowCell { get; internal set; }
        public int RowHandle { get; internal set; } = int.MinValue;
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DetailMode { Default, Embedded }

    public enum GridBestFitMode { Default, Full }

    public enum GroupFooterShowMode { Hidden, VisibleIfExpanded, VisibleAlways }

    public class GridViewMenu : DXPopupMenu { }

    public class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(GridViewMenu menu, GridHitInfo hitInfo) { Menu = menu; HitInfo = hitInfo; }

        public GridViewMenu Menu { get; }
        public GridHitInfo HitInfo { get; }
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class MasterRowGetRelationNameEventArgs : EventArgs
    {
        public MasterRowGetRelationNameEventArgs(int rowHandle, int relationIndex, string relationName)
        {
            RowHandle = rowHandle;
            RelationIndex = relationIndex;
            RelationName = relationName;
        }

        public int RowHandle { get; }
        public int RelationIndex { get; }
        public string RelationName { get; set; }
    }

    public delegate void MasterRowGetRelationNameEventHandler(object sender, MasterRowGetRelationNameEventArgs e);

    public class MasterRowEmptyEventArgs : EventArgs { }

    public delegate void MasterRowEmptyEventHandler(object sender, MasterRowEmptyEventArgs e);

    public class GridOptionsBehavior
    {
        /// <summary>
        /// Editable and ReadOnly change nothing in this stub, since the DataGridView is always
        /// created read-only; in DevExpress an editable view lets the user change cell values.
        /// </summary>
        public bool Editable { get; set; } = true;
        public bool ReadOnly { get; set; }
        public DefaultBoolean AllowAddRows { get; set; }
        public DefaultBoolean AllowDeleteRows { get; set; }
        public bool AllowIncrementalSearch { get; set; }
        public bool AutoSelectAllInEditor { get; set; } = true;
    }

    /// <summary>
    /// None of these options changes what this stub shows; DevExpress shows a group panel above the
    /// column headers by default and a footer row when ShowFooter is set.
    /// </summary>
    public class GridOptionsView
    {
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowFooter { get; set; }
        public GridBestFitMode BestFitMode { get; set; }
        public GroupFooterShowMode GroupFooterShowMode { get; set; } = GroupFooterShowMode.VisibleIfExpanded;
    }

    public class GridOptionsSelection
    {
        public bool EnableAppearanceFocusedCell { get; set; } = true;
        public bool EnableAppearanceFocusedRow { get; set; } = true;
        public bool MultiSelect { get; set; }
    }

    /// <summary>
    /// These are never read here, so the user cannot move, filter, group or hide columns, unlike
    /// DevExpress, where each of these is allowed by default.
    /// </summary>
    public class GridOptionsCustomization
    {
        public bool AllowColumnMoving { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
        public bool AllowGroup { get; set; } = true;
        public bool AllowQuickHideColumns { get; set; } = true;
    }

    public class GridOptionsDetail
    {
        public DetailMode DetailMode { get; set; }
        public DefaultBoolean ShowEmbeddedDetailIndent { get; set; }
    }

    public class OptionsColumnLayout
    {
        public bool StoreAllOptions { get; set; }
    }

    public class OptionsLayoutGrid
    {
        public bool StoreAllOptions { get; set; }
        public bool StoreFormatRules { get; set; }
        public string LayoutVersion { get; set; } = "";
        public OptionsColumnLayout Columns { get; } = new OptionsColumnLayout();
    }

    public class GridOptionsMenu
    {
        public bool ShowConditionalFormattingItem { get; set; }
    }

    /// <summary>
    /// Rows of the data source in a DataGridView, one column per visible GridColumn. The first list
    /// property of the focused row opens as a detail view below.
    /// </summary>
    public class GridView : BaseView
    {
        private List<object> _rows = new List<object>();
        private int _focused = int.MinValue;
        private DataGridView _grid;
        private Panel _host;
        private Label _caption;
        private bool _filling;
        private object _detailSource;
        private string _relationCaption;

        public GridView() { Columns = new GridColumnCollection(this); }

        public GridColumnCollection Columns { get; }
        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
        public GridOptionsDetail OptionsDetail { get; } = new GridOptionsDetail();
        public OptionsLayoutGrid OptionsLayout { get; } = new OptionsLayoutGrid();
        public GridOptionsMenu OptionsMenu { get; } = new GridOptionsMenu();
        public GridFormatRuleCollection FormatRules { get; } = new GridFormatRuleCollection();
        public BorderStyles BorderStyle { get; set; }
        public string ChildGridLevelName { get; set; }

        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event MasterRowGetRelationNameEventHandler MasterRowGetRelationDisplayCaption;
        /// <summary>
        /// This event is never raised in this stub; DevExpress raises it to ask whether a master
        /// row's detail is empty.
        /// </summary>
        public event MasterRowEmptyEventHandler MasterRowEmpty;

        public override object DataSource => Master != null ? _detailSource : base.DataSource;

        /// <summary>The index of the focused row in the data source; int.MinValue when there are no rows.</summary>
        public int FocusedRowHandle
        {
            get { return _focused; }
            set
            {
                if (value < 0 || value >= _rows.Count || value == _focused) return;
                SetFocusedRow(value);
                ShowFocus();
            }
        }

        public int RowCount => _rows.Count;

        public object GetRow(int rowHandle) { return rowHandle >= 0 && rowHandle < _rows.Count ? _rows[rowHandle] : null; }

        public object GetRowCellValue(int rowHandle, GridColumn column) { return column?.Value(GetRow(rowHandle)); }
        public object GetRowCellValue(int rowHandle, string fieldName) { return DataAccess.Value(GetRow(rowHandle), fieldName); }
        public object GetFocusedRowCellValue(string fieldName) { return GetRowCellValue(_focused, fieldName); }
        public object GetFocusedRowCellValue(GridColumn column) { return GetRowCellValue(_focused, column); }

        /// <summary>The open detail view of that row and relation; null when it is not open.</summary>
        public BaseView GetDetailView(int rowHandle, int relationIndex)
        {
            // Only the focused row's first relation is ever open in this stub, so any other row or
            // relation index gives null, unlike DevExpress, where several master rows can be
            // expanded at once.
            return Detail != null && Detail.MasterRowHandle == rowHandle && relationIndex == 0 ? Detail : null;
        }

        public void BestFitColumns() { _grid?.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells); }

        public GridHitInfo CalcHitInfo(Point point)
        {
            var info = new GridHitInfo();
            if (_grid == null) return info;
            var hit = _grid.HitTest(point.X, point.Y);
            info.InRowCell = hit.Type == DataGridViewHitTestType.Cell;
            info.InRow = info.InRowCell || hit.Type == DataGridViewHitTestType.RowHeader;
            if (info.InRow) info.RowHandle = (int)_grid.Rows[hit.RowIndex].Tag;
            return info;
        }

        internal GridView Master { get; private set; }
        internal GridView Detail { get; private set; }
        internal int MasterRowHandle { get; private set; }

        /// <summary>Reads the rows again, shows them and opens the focused row's detail.</summary>
        public override void RefreshData()
        {
            if (Locked) return;
            _rows = DataAccess.Rows(DataSource);
            if (Columns.Count == 0 && DataSource != null)
                foreach (var field in DataAccess.Fields(DataSource)) Columns.AddField(field).Visible = true;
            if (_rows.Count == 0) _focused = int.MinValue;
            else if (_focused < 0 || _focused >= _rows.Count) _focused = 0;
            Fill();
            OpenDetail();
        }

        private void SetFocusedRow(int rowHandle)
        {
            var previous = _focused;
            _focused = rowHandle;
            if (GridControl != null) GridControl.FocusedView = this;
            FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(previous, rowHandle));
            OpenDetail();
        }

        private void OpenDetail()
        {
            var relations = DataAccess.Relations(DataSource);
            var row = GetRow(_focused);
            Detail = null;
            if (relations.Count > 0 && row != null)
            {
                var e = new MasterRowGetRelationNameEventArgs(_focused, 0, relations[0].Name);
                MasterRowGetRelationDisplayCaption?.Invoke(this, e);
                Detail = new GridView { GridControl = GridControl, Master = this, MasterRowHandle = _focused, _detailSource = relations[0].GetValue(row), _relationCaption = e.RelationName };
                // No pattern views are set up for the relations, so the detail is a clone of its master and raises its menu.
                Detail.PopupMenuShowing = PopupMenuShowing;
                Detail.LoadRows();
                GridControl?.OnViewRegistered(Detail);
                Detail.RefreshData();
            }
            GridControl?.Relayout();
        }

        private void LoadRows()
        {
            var hold = _filling;
            _filling = true;
            if (Columns.Count == 0) foreach (var field in DataAccess.Fields(DataSource)) Columns.AddField(field).Visible = true;
            _filling = hold;
        }

        internal List<GridColumn> VisibleColumns => ShownColumns().ToList();

        internal virtual IEnumerable<GridColumn> ShownColumns() { return Columns.Where(c => c.Visible).OrderBy(c => c.Order); }

        internal virtual string HeaderText(GridColumn column) { return column.HeaderText; }

        /// <summary>A column or option changed: show the rows again.</summary>
        internal void Changed() { if (!_filling && !Locked) Fill(); }

        internal Panel Host
        {
            get
            {
                if (_host != null) return _host;
                _grid = new DataGridView
                {
                    Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
                    SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = OptionsSelection.MultiSelect,
                    ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize, BindingContext = new BindingContext()
                };
                // With a binding context of its own the grid keeps its current row when Relayout moves it: Mono rebinds a
                // grid that inherits its parent's context and puts the current cell on the first row.
                _grid.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.True;
                _grid.CurrentCellChanged += (s, e) =>
                {
                    if (!_filling && _grid.CurrentRow?.Tag is int handle && handle != _focused) SetFocusedRow(handle);
                };
                _grid.Enter += (s, e) => { if (GridControl != null) GridControl.FocusedView = this; };
                // Each cell is painted from its row, so a row changed in place shows its new values at the next paint.
                _grid.CellFormatting += (s, e) =>
                {
                    if (_filling || e.RowIndex < 0 || !(_grid.Rows[e.RowIndex].Tag is int handle) || handle >= _rows.Count || !(_grid.Columns[e.ColumnIndex].Tag is GridColumn column)) return;
                    e.Value = column.DisplayFormat.Format(column.Value(_rows[handle]));
                    e.FormattingApplied = true;
                };
                _grid.KeyDown += (s, e) => OnKeyDown(e);
                _grid.MouseUp += (s, e) => { if (e.Button == MouseButtons.Right) ShowMenu(e.Location); };
                _grid.ColumnWidthChanged += (s, e) => { if (!_filling && e.Column.Tag is GridColumn c) c.Apply(null, null, e.Column.Width); };
                _caption = new Label { Dock = DockStyle.Top, Text = _relationCaption, Visible = Master != null };
                _host = new Panel { Dock = DockStyle.Fill, Margin = new Padding(Master == null ? 0 : 16, 0, 0, 0) };
                _host.Controls.Add(_grid);
                _host.Controls.Add(_caption);
                Fill();
                return _host;
            }
        }

        private void Fill()
        {
            if (_grid == null) return;
            _filling = true;
            try
            {
                _grid.Rows.Clear();
                _grid.Columns.Clear();
                var columns = VisibleColumns;
                foreach (var column in columns)
                    _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = HeaderText(column), Width = column.Width, SortMode = DataGridViewColumnSortMode.NotSortable, Tag = column });
                if (columns.Count == 0) return;
                for (var i = 0; i < _rows.Count; i++)
                {
                    var index = _grid.Rows.Add(columns.Select(c => (object)c.DisplayFormat.Format(c.Value(_rows[i]))).ToArray());
                    _grid.Rows[index].Tag = i;
                }
            }
            finally { _filling = false; }
            ShowFocus();
        }

        private void ShowFocus()
        {
            if (_grid == null || _focused < 0 || _focused >= _grid.Rows.Count || _grid.Columns.Count == 0) return;
            _filling = true;
            try { _grid.CurrentCell = _grid.Rows[_focused].Cells[0]; }
            finally { _filling = false; }
        }

        private void ShowMenu(Point location)
        {
            var hit = CalcHitInfo(location);
            if (hit.InRow) FocusedRowHandle = hit.RowHandle;
            var menu = new GridViewMenu();
            PopupMenuShowing?.Invoke(this, new PopupMenuShowingEventArgs(menu, hit));
            if (menu.Items.Count > 0) menu.CreateContextMenu().Show(_grid, location);
        }

        internal override ExportTable GetExportTable()
        {
            var table = new ExportTable();
            var columns = VisibleColumns;
            table.Headers.AddRange(columns.Select(HeaderText));
            foreach (var row in _rows)
            {
                var values = columns.Select(c => c.Value(row)).ToArray();
                table.Values.Add(values);
                table.Texts.Add(columns.Select((c, i) => c.DisplayFormat.Format(values[i])).ToArray());
            }
            return table;
        }

        public void SaveLayoutToStream(Stream stream)
        {
            LayoutXml.Save(stream, "View", "Columns", Columns.Select(c => (IDictionary<string, object>)new Dictionary<string, object>
            {
                ["FieldName"] = c.FieldName, ["Name"] = c.Name, ["Caption"] = c.Caption, ["Visible"] = c.Visible, ["VisibleIndex"] = c.VisibleIndex, ["Width"] = c.Width
            }));
        }

        public void SaveLayoutToXml(string xmlFile)
        {
            using (var file = File.Create(xmlFile)) SaveLayoutToStream(file);
        }

        /// <summary>Applies the visibility, order, width and caption of each column the layout names; other XML is ignored.</summary>
        public void RestoreLayoutFromStream(Stream stream)
        {
            var items = LayoutXml.Load(stream);
            var hold = _filling;
            _filling = true;
            try
            {
                foreach (var item in items)
                {
                    item.TryGetValue("Name", out var name);
                    item.TryGetValue("FieldName", out var field);
                    var column = Columns.FirstOrDefault(c => !string.IsNullOrEmpty(name) && c.Name == name) ?? Columns.FirstOrDefault(c => field != null && c.FieldName == field);
                    if (column == null) continue;
                    column.Apply(LayoutXml.Bool(item, "Visible"), LayoutXml.Int(item, "VisibleIndex"), LayoutXml.Int(item, "Width"));
                    if (item.TryGetValue("Caption", out var caption) && !string.IsNullOrEmpty(caption)) column.Caption = caption;
                }
            }
            finally { _filling = hold; }
            Changed();
        }

        public void RestoreLayoutFromXml(string xmlFile)
        {
            using (var file = File.OpenRead(xmlFile)) RestoreLayoutFromStream(file);
        }
    }
}

namespace DevExpress.XtraGrid.Views.BandedGrid
{
    public class BandedGridColumn : GridColumn
    {
        internal GridBand OwnerBand { get; set; }
    }

    public class GridBandColumnCollection : Collection<BandedGridColumn>
    {
        private readonly GridBand _band;

        internal GridBandColumnCollection(GridBand band) { _band = band; }

        protected override void InsertItem(int index, BandedGridColumn item) { item.OwnerBand = _band; base.InsertItem(index, item); }
    }

    /// <summary>A captioned group of columns.</summary>
    public class GridBand
    {
        public GridBand() { Columns = new GridBandColumnCollection(this); }

        public string Name { get; set; }
        public string Caption { get; set; }
        public int VisibleIndex { get; set; }
        public GridBandColumnCollection Columns { get; }
    }

    public class GridBandCollection : Collection<GridBand>
    {
        public void AddRange(GridBand[] bands) { foreach (var b in bands) Add(b); }
    }

    /// <summary>A grid view whose columns are shown band by band, each header led by its band's caption.</summary>
    public class BandedGridView : GridView
    {
        public GridBandCollection Bands { get; } = new GridBandCollection();

        internal override IEnumerable<GridColumn> ShownColumns()
        {
            if (Bands.Count == 0) return base.ShownColumns();
            return Bands.SelectMany(b => b.Columns.Where(c => c.Visible && Columns.Contains(c)).OrderBy(c => c.Order)).Cast<GridColumn>();
        }

        internal override string HeaderText(GridColumn column)
        {
            var band = (column as BandedGridColumn)?.OwnerBand;
            return string.IsNullOrEmpty(band?.Caption) ? column.HeaderText : band.Caption + " - " + column.HeaderText;
        }
    }
}
