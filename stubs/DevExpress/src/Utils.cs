// Stand-in for DevExpress WinForms v19.1 (DevExpress.Utils and its sub-namespaces, DevExpress.Data,
// DevExpress.UserSkins, DevExpress.Export): only the members this project calls, on plain WinForms.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    /// <summary>
    /// Classes named after the DevExpress members the program uses, built on plain WinForms types.
    /// A DXPopupMenu becomes a ContextMenuStrip through AddItems, which calls CreateMenuItem on
    /// each item, recursing into submenus, and routes every click back to the item's PerformClick.
    /// Super tool tips are flattened to their joined lines of text, and SVG images stay as raw
    /// bytes.
    /// </summary>
    public enum DefaultBoolean { True, False, Default }

    public enum FormatType { None, Numeric }

    /// <summary>How a column or cell turns its value into text.</summary>
    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; } = "";

        internal string Format(object value)
        {
            if (value == null || value is DBNull) return "";
            if (FormatType != FormatType.None && !string.IsNullOrEmpty(FormatString) && value is IFormattable f)
                return f.ToString(FormatString, CultureInfo.CurrentCulture);
            if (value is DateTime d) return d.TimeOfDay == TimeSpan.Zero ? d.ToShortDateString() : d.ToString(CultureInfo.CurrentCulture);
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseFont { get; set; }
    }

    public class AppearanceObject
    {
        /// <summary>
        /// In DevExpress, setting BackColor, ForeColor or Font also turns on the matching Options
        /// flag; these plain properties leave Options as they are, so UseBackColor, UseForeColor
        /// and UseFont stay false until set themselves.
        /// </summary>
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Font Font { get; set; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
    }

    public class BaseToolTipItem
    {
        public string Text { get; set; }
    }

    public class ToolTipTitleItem : BaseToolTipItem { }

    public class ToolTipItem : BaseToolTipItem
    {
        public int LeftIndent { get; set; }
    }

    public class ToolTipItemCollection : Collection<BaseToolTipItem> { }

    /// <summary>A tool tip made of a title and text lines; shown as the item's plain tool tip text.</summary>
    public class SuperToolTip
    {
        public ToolTipItemCollection Items { get; } = new ToolTipItemCollection();

        internal string Text => string.Join(Environment.NewLine, Items.Select(i => i.Text).Where(t => !string.IsNullOrEmpty(t)));
    }
}

namespace DevExpress.Utils.Svg
{
    /// <summary>
    /// Holds an SVG document as bytes (from a .resx entry or a resource); nothing renders it.
    /// </summary>
    [TypeConverter(typeof(SvgImageConverter))]
    public class SvgImage
    {
        public SvgImage(byte[] data) { Data = data ?? new byte[0]; }

        public byte[] Data { get; }
    }

    public class SvgImageConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(byte[]) || sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is byte[] bytes) return new SvgImage(bytes);
            if (value is string text) return new SvgImage(Encoding.UTF8.GetBytes(text));
            return base.ConvertFrom(context, culture, value);
        }
    }
}

namespace DevExpress.Utils.Layout
{
    public enum StackPanelLayoutDirection { LeftToRight, TopDown }

    /// <summary>Lays its controls out in a row or a column.</summary>
    public class StackPanel : FlowLayoutPanel, ISupportInitialize
    {
        public StackPanel() { WrapContents = false; }

        public StackPanelLayoutDirection LayoutDirection
        {
            get { return FlowDirection == FlowDirection.TopDown ? StackPanelLayoutDirection.TopDown : StackPanelLayoutDirection.LeftToRight; }
            set { FlowDirection = value == StackPanelLayoutDirection.TopDown ? FlowDirection.TopDown : FlowDirection.LeftToRight; }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.Utils.Menu
{
    /// <summary>A context-menu command: shown as a ToolStripMenuItem, its click handler gets this item as sender.</summary>
    public class DXMenuItem
    {
        public DXMenuItem() : this("") { }
        public DXMenuItem(string caption) { Caption = caption; }
        public DXMenuItem(string caption, EventHandler click) : this(caption) { if (click != null) Click += click; }

        public string Caption { get; set; }
        public Shortcut Shortcut { get; set; }
        public bool BeginGroup { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public object Tag { get; set; }

        public event EventHandler Click;

        /// <summary>Runs the item's command as a click on it would.</summary>
        public void PerformClick() { Click?.Invoke(this, EventArgs.Empty); }

        internal virtual ToolStripMenuItem CreateMenuItem()
        {
            var item = new ToolStripMenuItem(Caption) { Enabled = Enabled, Visible = Visible, ShortcutKeys = (Keys)Shortcut, Tag = this };
            item.Click += (s, e) => PerformClick();
            return item;
        }
    }

    public class DXMenuItemCollection : Collection<DXMenuItem> { }

    public class DXSubMenuItem : DXMenuItem
    {
        public DXSubMenuItem() { }
        public DXSubMenuItem(string caption) : base(caption) { }

        public DXMenuItemCollection Items { get; } = new DXMenuItemCollection();

        internal override ToolStripMenuItem CreateMenuItem()
        {
            var item = new ToolStripMenuItem(Caption) { Enabled = Enabled, Visible = Visible, Tag = this };
            AddItems(item.DropDownItems, Items);
            return item;
        }

        internal static void AddItems(ToolStripItemCollection target, IEnumerable<DXMenuItem> items)
        {
            foreach (var dx in items)
            {
                if (dx.BeginGroup && target.Count > 0) target.Add(new ToolStripSeparator());
                target.Add(dx.CreateMenuItem());
            }
        }
    }

    /// <summary>A context menu; shown as a ContextMenuStrip.</summary>
    public class DXPopupMenu : DXSubMenuItem
    {
        internal ContextMenuStrip CreateContextMenu()
        {
            var strip = new ContextMenuStrip();
            AddItems(strip.Items, Items);
            return strip;
        }
    }
}

namespace DevExpress.Data
{
    public enum UnboundColumnType { Bound, Decimal }
}

namespace DevExpress.Data.PivotGrid
{
    public enum PivotSummaryType { Sum, Custom }
}

namespace DevExpress.Export
{
    public enum ExportType { Default, WYSIWYG }
}

namespace DevExpress.UserSkins
{
    /// <summary>Skins are not drawn here; registering them does nothing.</summary>
    public static class BonusSkins
    {
        public static void Register() { }
    }
}

