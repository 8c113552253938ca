// Stand-in for DevExpress WinForms v19.1 editors (DevExpress.XtraEditors, .Repository, .Controls):
// only the members this project calls, each editor a plain WinForms control with an EditValue.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Ellipsis, Combo }

    public enum BorderStyles { Default, NoBorder }

    public class EditorButton
    {
        public EditorButton() : this(ButtonPredefines.Ellipsis) { }
        public EditorButton(ButtonPredefines kind) { Kind = kind; }

        public ButtonPredefines Kind { get; set; }
    }

    public class EditorButtonCollection : Collection<EditorButton>
    {
        public void AddRange(EditorButton[] buttons) { foreach (var b in buttons) Add(b); }
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }

        public EditorButton Button { get; }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public class CustomDisplayTextEventArgs : EventArgs
    {
        public CustomDisplayTextEventArgs(object value, string displayText) { Value = value; DisplayText = displayText; }

        public object Value { get; }
        public string DisplayText { get; set; }
    }

    public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);

    /// <summary>Raised after an item's check state has changed.</summary>
    public class ItemCheckEventArgs : EventArgs
    {
        public ItemCheckEventArgs(int index, CheckState state) { Index = index; State = state; }

        public int Index { get; }
        public CheckState State { get; }
    }

    public delegate void ItemCheckEventHandler(object sender, ItemCheckEventArgs e);

    /// <summary>A collection that tells its editors when it changes.</summary>
    public class NotifyingCollection<T> : Collection<T>
    {
        internal event EventHandler Changed;

        public void AddRange(IEnumerable<T> items) { foreach (var i in items.ToList()) Items.Add(i); OnChanged(); }

        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); OnChanged(); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); OnChanged(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); OnChanged(); }
        protected override void ClearItems() { base.ClearItems(); OnChanged(); }

        internal void OnChanged() { Changed?.Invoke(this, EventArgs.Empty); }
    }

    /// <summary>An entry of an image combo box: the text shown and the value it stands for.</summary>
    public class ImageComboBoxItem
    {
        public ImageComboBoxItem(string description) : this(description, null, -1) { }
        /// <summary>The second argument is the image index: the item's Value stays null.</summary>
        public ImageComboBoxItem(string description, int imageIndex) : this(description, null, imageIndex) { }
        public ImageComboBoxItem(string description, object value) : this(description, value, -1) { }
        public ImageComboBoxItem(string description, object value, int imageIndex)
        {
            Description = description;
            Value = value;
            ImageIndex = imageIndex;
        }

        public string Description { get; set; }
        public object Value { get; set; }
        public int ImageIndex { get; set; }

        public override string ToString() { return Description ?? Convert.ToString(Value); }
    }

    public class ImageComboBoxItemCollection : NotifyingCollection<ImageComboBoxItem>
    {
        public void Add(string description, object value, int imageIndex) { Add(new ImageComboBoxItem(description, value, imageIndex)); }
    }

    public class ComboBoxItemCollection : NotifyingCollection<object>
    {
        public void AddRange(object[] items) { base.AddRange(items); }
    }

    public class CheckedListBoxItem
    {
        public CheckedListBoxItem(object value, string description, object tag)
        {
            Value = value;
            Description = description;
            Tag = tag;
        }

        public object Value { get; set; }
        public string Description { get; set; }
        public object Tag { get; set; }
        public CheckState CheckState { get; set; }

        public override string ToString() { return Description ?? Convert.ToString(Value); }
    }

    public class CheckedListBoxItemCollection : NotifyingCollection<CheckedListBoxItem>
    {
        public void AddRange(CheckedListBoxItem[] items) { base.AddRange(items); }
    }

    /// <summary>The items of a list box; a collection made on its own is a plain list.</summary>
    public class ListBoxItemCollection : IEnumerable
    {
        private readonly List<object> _items = new List<object>();
        private readonly ListBox _box;

        public ListBoxItemCollection() { }
        internal ListBoxItemCollection(ListBox box) { _box = box; }

        public int Count => _items.Count;
        public object this[int index] => _items[index];

        public int Add(object item)
        {
            _items.Add(item);
            _box?.Items.Add(item);
            return _items.Count - 1;
        }

        public void Remove(object item)
        {
            var i = _items.IndexOf(item);
            if (i < 0) return;
            _items.RemoveAt(i);
            _box?.Items.RemoveAt(i);
        }

        public void Clear()
        {
            _items.Clear();
            _box?.Items.Clear();
        }

        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>The settings of an editor kind; BarEditItem and the editors create their control from it.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        /// <summary>
        /// AutoHeight is stored only: editors keep the size they are given, unlike DevExpress,
        /// which fits the editor's height to its font when this is true.
        /// </summary>
        public bool AutoHeight { get; set; } = true;
        public string Name { get; set; }

        /// <summary>
        /// Only editors that keep the base ShowValue (text, memo and button editors) raise this
        /// here; the image combo, check, time and checked combo editors never do, unlike
        /// DevExpress.
        /// </summary>
        public event CustomDisplayTextEventHandler CustomDisplayText;

        public virtual BaseEdit CreateEditor() { return new TextEdit(this); }

        internal string GetDisplayText(object sender, object value, string text)
        {
            if (CustomDisplayText == null) return text;
            var e = new CustomDisplayTextEventArgs(value, text);
            CustomDisplayText(sender, e);
            return e.DisplayText;
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RepositoryItemCollection : Collection<RepositoryItem>
    {
        public void AddRange(RepositoryItem[] items) { foreach (var i in items) Add(i); }
    }

    public class RepositoryItemTextEdit : RepositoryItem { }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
        /// <summary>
        /// Appearance is stored only; the memo's look does not change, unlike DevExpress.
        /// </summary>
        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public override BaseEdit CreateEditor() { return new MemoEdit(this); }
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();

        public event ButtonPressedEventHandler ButtonClick;

        public override BaseEdit CreateEditor() { return new ButtonEdit(this); }

        /// <summary>
        /// ButtonEdit shows one "..." button whatever Buttons holds, so every press reports the
        /// first button, or a new Ellipsis one when Buttons is empty; DevExpress draws each button
        /// and reports the one pressed.
        /// </summary>
        internal void RaiseButtonClick(object sender) { ButtonClick?.Invoke(sender, new ButtonPressedEventArgs(Buttons.FirstOrDefault() ?? new EditorButton())); }
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        /// <summary>
        /// This kind keeps the button editor, so its Items never appear as a drop-down list, unlike
        /// the DevExpress combo box.
        /// </summary>
        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
    }

    /// <summary>
    /// Made as a button editor: no lookup list is shown, unlike DevExpress LookUpEdit.
    /// </summary>
    public class RepositoryItemLookUpEdit : RepositoryItemButtonEdit { }

    public class RepositoryItemImageComboBox : RepositoryItemButtonEdit
    {
        public ImageComboBoxItemCollection Items { get; } = new ImageComboBoxItemCollection();

        public event EventHandler SelectedIndexChanged;

        public override BaseEdit CreateEditor() { return new ImageComboBoxEdit(this); }

        internal void RaiseSelectedIndexChanged(object sender) { SelectedIndexChanged?.Invoke(sender, EventArgs.Empty); }
    }

    public class RepositoryItemTimeEdit : RepositoryItemButtonEdit
    {
        /// <summary>
        /// AllowNullInput and NullText are stored only; TimeEdit never shows NullText, and a null
        /// value leaves the last time on screen, whereas DevExpress shows NullText for a null
        /// value.
        /// </summary>
        public DefaultBoolean AllowNullInput { get; set; } = DefaultBoolean.Default;
        public string NullText { get; set; }

        public override BaseEdit CreateEditor() { return new TimeEdit(this); }
    }

    /// <summary>
    /// Made as a button editor: no calendar drops down here, unlike the DevExpress date editor, and
    /// CalendarTimeProperties is stored only.
    /// </summary>
    public class RepositoryItemDateEdit : RepositoryItemButtonEdit
    {
        public RepositoryItemTimeEdit CalendarTimeProperties { get; } = new RepositoryItemTimeEdit();
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        public override BaseEdit CreateEditor() { return new CheckEdit(this); }
    }

    public class RepositoryItemCheckedComboBoxEdit : RepositoryItemButtonEdit
    {
        public CheckedListBoxItemCollection Items { get; } = new CheckedListBoxItemCollection();
        public char SeparatorChar { get; set; } = ',';

        public override BaseEdit CreateEditor() { return new CheckedComboBoxEdit(this); }
    }
}

namespace DevExpress.XtraRichEdit.Design
{
    public class RepositoryItemRichEditStyleEdit : RepositoryItem { }
}

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form { }

    public class XtraUserControl : UserControl { }

    /// <summary>Only imported as an alias; nothing calls it.</summary>
    public static class XtraMessageBox { }

    public class PanelControl : Panel, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class GroupControl : GroupBox, ISupportInitialize
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class LabelControl : Label
    {
        public LabelControl() { AutoSize = true; }
    }

    public class SimpleButton : Button { }

    /// <summary>
    /// An editor: one WinForms control inside, the value in EditValue. A change made in the control
    /// sets EditValue, raises EditValueChanged and then the repository item's own event.
    /// </summary>
    public class BaseEdit : Control
    {
        private object _editValue;
        private bool _updating;

        internal BaseEdit(RepositoryItem properties, Control inner)
        {
            Properties = properties;
            Inner = inner;
            inner.Dock = DockStyle.Fill;
            Controls.Add(inner);
            Size = new Size(100, 20);
        }

        public RepositoryItem Properties { get; }
        internal Control Inner { get; }

        public virtual object EditValue
        {
            get { return _editValue; }
            set
            {
                if (Equals(_editValue, value)) return;
                _editValue = value;
                Display();
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler EditValueChanged;

        public override string Text
        {
            get { return Inner.Text; }
            set { EditValue = value; }
        }

        /// <summary>Shows EditValue in the inner control without reporting it back as a change.</summary>
        internal void Display()
        {
            _updating = true;
            try { ShowValue(_editValue); }
            finally { _updating = false; }
        }

        protected virtual void ShowValue(object value) { Inner.Text = Properties.GetDisplayText(this, value, Convert.ToString(value)); }

        /// <summary>A change made in the inner control.</summary>
        protected void UserChanged(object value)
        {
            if (_updating) return;
            EditValue = value;
            OnUserChanged();
        }

        protected virtual void OnUserChanged() { }
    }

    public class TextEdit : BaseEdit
    {
        public TextEdit() : this(new RepositoryItemTextEdit()) { }
        internal TextEdit(RepositoryItem properties) : base(properties, new TextBox())
        {
            Inner.TextChanged += (s, e) => UserChanged(Inner.Text);
        }

        public new RepositoryItemTextEdit Properties => (RepositoryItemTextEdit)base.Properties;
    }

    public class MemoEdit : TextEdit
    {
        public MemoEdit() : this(new RepositoryItemMemoEdit()) { }
        internal MemoEdit(RepositoryItem properties) : base(properties)
        {
            var box = (TextBox)Inner;
            box.Multiline = true;
            box.ScrollBars = ScrollBars.Vertical;
        }

        public new RepositoryItemMemoEdit Properties => (RepositoryItemMemoEdit)base.Properties;

        protected override void ShowValue(object value) { base.ShowValue(Convert.ToString(value)?.Replace("\r\n", "\n").Replace("\n", "\r\n")); }
    }

    /// <summary>A drop-down list of ImageComboBoxItem: EditValue is the chosen item's Value.</summary>
    public class ImageComboBoxEdit : BaseEdit
    {
        public ImageComboBoxEdit() : this(new RepositoryItemImageComboBox()) { }
        /// <summary>
        /// Items show only their Description; ImageIndex is never drawn, unlike DevExpress, which
        /// draws the item's image.
        /// </summary>
        internal ImageComboBoxEdit(RepositoryItemImageComboBox properties) : base(properties, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList })
        {
            properties.Items.Changed += (s, e) => { FillList(); Display(); };
            Combo.SelectedIndexChanged += (s, e) => { if (Combo.SelectedIndex >= 0) UserChanged(((ImageComboBoxItem)Combo.SelectedItem).Value); };
            FillList();
        }

        public new RepositoryItemImageComboBox Properties => (RepositoryItemImageComboBox)base.Properties;
        private ComboBox Combo => (ComboBox)Inner;

        private void FillList()
        {
            Combo.Items.Clear();
            foreach (var item in Properties.Items) Combo.Items.Add(item);
        }

        protected override void ShowValue(object value)
        {
            var item = Properties.Items.FirstOrDefault(i => Equals(i.Value, value));
            Combo.SelectedIndex = item == null ? -1 : Properties.Items.IndexOf(item);
        }

        protected override void OnUserChanged() { Properties.RaiseSelectedIndexChanged(this); }
    }

    public class CheckEdit : BaseEdit
    {
        internal CheckEdit(RepositoryItem properties) : base(properties, new CheckBox())
        {
            Box.CheckedChanged += (s, e) => UserChanged(Box.Checked);
        }

        private CheckBox Box => (CheckBox)Inner;

        protected override void ShowValue(object value) { Box.Checked = value is bool b && b; }
    }

    /// <summary>A read-only text showing the value (through CustomDisplayText) and a button raising ButtonClick.</summary>
    public class ButtonEdit : BaseEdit
    {
        internal ButtonEdit(RepositoryItemButtonEdit properties) : base(properties, new TextBox { ReadOnly = true })
        {
            var button = new Button { Text = "...", Dock = DockStyle.Right, Width = 24 };
            button.Click += (s, e) => properties.RaiseButtonClick(this);
            Controls.Add(button);
            Display();
        }
    }

    public class TimeEdit : BaseEdit
    {
        public TimeEdit() : this(new RepositoryItemTimeEdit()) { }
        internal TimeEdit(RepositoryItemTimeEdit properties) : base(properties, new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true })
        {
            Picker.ValueChanged += (s, e) => UserChanged(Picker.Value);
        }

        public new RepositoryItemTimeEdit Properties => (RepositoryItemTimeEdit)base.Properties;
        private DateTimePicker Picker => (DateTimePicker)Inner;

        public DateTime Time
        {
            get { return EditValue is DateTime d ? d : DateTime.MinValue; }
            set { EditValue = value; }
        }

        protected override void ShowValue(object value) { if (value is DateTime d && d >= Picker.MinDate) Picker.Value = d; }
    }

    /// <summary>
    /// A drop-down of check boxes. EditValue is the checked items' values joined by SeparatorChar and a
    /// space, e.g. "JAN, FEB"; setting it checks those items.
    /// </summary>
    public class CheckedComboBoxEdit : BaseEdit
    {
        private readonly ToolStripDropDown _dropDown = new ToolStripDropDown();
        private readonly CheckedListBox _list = new CheckedListBox { CheckOnClick = true, BorderStyle = BorderStyle.None };

        public CheckedComboBoxEdit() : this(new RepositoryItemCheckedComboBoxEdit()) { }
        internal CheckedComboBoxEdit(RepositoryItemCheckedComboBoxEdit properties) : base(properties, new TextBox { ReadOnly = true })
        {
            var button = new Button { Text = "v", Dock = DockStyle.Right, Width = 20 };
            button.Click += (s, e) => ShowDropDown();
            Controls.Add(button);
            _dropDown.Items.Add(new ToolStripControlHost(_list) { AutoSize = false, Size = new Size(200, 200) });
            _dropDown.Closed += (s, e) =>
            {
                for (var i = 0; i < _list.Items.Count; i++) Properties.Items[i].CheckState = _list.GetItemCheckState(i);
                UserChanged(JoinChecked());
            };
        }

        public new RepositoryItemCheckedComboBoxEdit Properties => (RepositoryItemCheckedComboBoxEdit)base.Properties;

        private string JoinChecked()
        {
            return string.Join(Properties.SeparatorChar + " ", Properties.Items.Where(i => i.CheckState == CheckState.Checked).Select(i => Convert.ToString(i.Value)));
        }

        private void ShowDropDown()
        {
            _list.Items.Clear();
            foreach (var item in Properties.Items) _list.Items.Add(item, item.CheckState == CheckState.Checked);
            _dropDown.Show(this, new Point(0, Height));
        }

        protected override void ShowValue(object value)
        {
            var values = (Convert.ToString(value) ?? "").Split(Properties.SeparatorChar).Select(v => v.Trim()).ToList();
            foreach (var item in Properties.Items)
                item.CheckState = values.Contains(Convert.ToString(item.Value)) ? CheckState.Checked : CheckState.Unchecked;
            Inner.Text = string.Join(Properties.SeparatorChar + " ", Properties.Items.Where(i => i.CheckState == CheckState.Checked));
        }
    }

    /// <summary>A list box whose Items is a ListBoxItemCollection.</summary>
    public class ListBoxControl : Control, ISupportInitialize
    {
        private readonly ListBox _box = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

        public ListBoxControl()
        {
            Items = new ListBoxItemCollection(_box);
            Controls.Add(_box);
            _box.DoubleClick += (s, e) => OnDoubleClick(e);
        }

        public ListBoxItemCollection Items { get; }

        public SelectionMode SelectionMode
        {
            get { return _box.SelectionMode; }
            set { _box.SelectionMode = value; }
        }

        public List<object> SelectedItems => _box.SelectedIndices.Cast<int>().Select(i => Items[i]).ToList();

        public void SetSelected(int index, bool value) { _box.SetSelected(index, value); }

        public void BeginUpdate() { _box.BeginUpdate(); }
        public void EndUpdate() { _box.EndUpdate(); }

        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>
    /// A checked list of CheckedListBoxItem. ItemCheck is raised after the item's state has changed,
    /// so CheckedItems already holds it.
    /// </summary>
    public class CheckedListBoxControl : Control, ISupportInitialize
    {
        private readonly CheckedListBox _box = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
        private bool _updating;

        public CheckedListBoxControl()
        {
            Controls.Add(_box);
            Items.Changed += (s, e) => Fill();
            _box.ItemCheck += (s, e) => { if (!_updating) Apply(e.Index, e.NewValue); };
            _box.SelectedIndexChanged += (s, e) => { SelectedIndexChanged?.Invoke(this, e); SelectedValueChanged?.Invoke(this, e); };
        }

        public CheckedListBoxItemCollection Items { get; } = new CheckedListBoxItemCollection();

        public IEnumerable<CheckedListBoxItem> CheckedItems => Items.Where(i => i.CheckState == CheckState.Checked).ToList();

        public bool MultiColumn
        {
            get { return _box.MultiColumn; }
            set { _box.MultiColumn = value; }
        }

        public int ColumnWidth
        {
            get { return _box.ColumnWidth; }
            set { _box.ColumnWidth = value; }
        }

        public int HorzScrollStep { get; set; }
        /// <summary>
        /// Stored only: the inner list is never given it, unlike DevExpress, where it lets several
        /// items be selected.
        /// </summary>
        public SelectionMode SelectionMode { get; set; } = SelectionMode.One;

        public event DevExpress.XtraEditors.Controls.ItemCheckEventHandler ItemCheck;
        public event EventHandler SelectedIndexChanged;
        public event EventHandler SelectedValueChanged;

        public void SetItemChecked(int index, bool value) { SetItemCheckState(index, value ? CheckState.Checked : CheckState.Unchecked); }

        public void SetItemCheckState(int index, CheckState state)
        {
            _updating = true;
            try { _box.SetItemCheckState(index, state); }
            finally { _updating = false; }
            Apply(index, state);
        }

        private void Apply(int index, CheckState state)
        {
            Items[index].CheckState = state;
            ItemCheck?.Invoke(this, new DevExpress.XtraEditors.Controls.ItemCheckEventArgs(index, state));
        }

        private void Fill()
        {
            _updating = true;
            try
            {
                _box.Items.Clear();
                foreach (var item in Items) _box.Items.Add(item, item.CheckState);
            }
            finally { _updating = false; }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
