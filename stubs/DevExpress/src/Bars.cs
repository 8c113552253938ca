// Stand-in for DevExpress WinForms v19.1 bars and ribbon (DevExpress.XtraBars, .Ribbon): only the
// members this project calls. The ribbon is a tool strip, its items are tool strip items that raise
// ItemClick and show Caption, Enabled and Visibility; the status bar is a StatusStrip.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Svg;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    /// <summary>
    /// Only Always and Never here; DevExpress also has OnlyInCustomizing and OnlyInRuntime.
    /// </summary>
    public enum BarItemVisibility { Always, Never }

    public enum BarItemLinkAlignment { Default, Right }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }

        public BarItem Item { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    /// <summary>
    /// Only Image is drawn here, above the caption; LargeImage and SvgImage are stored but never
    /// shown, unlike DevExpress.
    /// </summary>
    public class BarItemImageOptions
    {
        public Image Image { get; set; }
        public Image LargeImage { get; set; }
        public SvgImage SvgImage { get; set; }
    }

    /// <summary>A command of the ribbon or status bar; each place it is shown gets its own tool strip item.</summary>
    public class BarItem : Component
    {
        private readonly List<KeyValuePair<ToolStripItem, RibbonPageGroup>> _links = new List<KeyValuePair<ToolStripItem, RibbonPageGroup>>();
        private string _caption;
        private bool _enabled = true;
        private BarItemVisibility _visibility;

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; Sync(); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; Sync(); }
        }

        public BarItemVisibility Visibility
        {
            get { return _visibility; }
            set { _visibility = value; Sync(); }
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public BarItemImageOptions ImageOptions { get; } = new BarItemImageOptions();
        public SuperToolTip SuperTip { get; set; }

        public event ItemClickEventHandler ItemClick;

        /// <summary>Runs the item's command as a click on it does.</summary>
        public void PerformClick() { OnClick(); }

        protected virtual void OnClick() { ItemClick?.Invoke(this, new ItemClickEventArgs(this)); }

        internal virtual ToolStripItem CreateToolStripItem()
        {
            var button = new ToolStripButton { Image = ImageOptions.Image, TextImageRelation = TextImageRelation.ImageAboveText };
            button.Click += (s, e) => PerformClick();
            return button;
        }

        internal ToolStripItem CreateLink(RibbonPageGroup group)
        {
            var item = CreateToolStripItem();
            _links.Add(new KeyValuePair<ToolStripItem, RibbonPageGroup>(item, group));
            Sync();
            return item;
        }

        internal void ClearLinks() { _links.Clear(); }

        internal IEnumerable<ToolStripItem> LinkItems => _links.Select(l => l.Key);

        internal void Sync()
        {
            foreach (var link in _links)
            {
                var group = link.Value;
                link.Key.Text = Caption;
                link.Key.Enabled = Enabled && (group == null || group.Enabled);
                link.Key.Visible = Visibility != BarItemVisibility.Never && (group == null || group.Visible);
                link.Key.ToolTipText = SuperTip?.Text;
                SyncItem(link.Key);
            }
        }

        internal virtual void SyncItem(ToolStripItem item) { }
    }

    public class BarButtonItem : BarItem { }

    public class BarCheckItem : BarItem
    {
        private bool _checked;

        public bool Checked
        {
            get { return _checked; }
            set { _checked = value; Sync(); }
        }

        /// <summary>
        /// Stored only: every check item shows as the same tool strip button, while DevExpress
        /// sizes the item and shows or hides its text by this style.
        /// </summary>
        public RibbonItemStyles RibbonStyle { get; set; }

        protected override void OnClick()
        {
            Checked = !Checked;
            base.OnClick();
        }

        internal override void SyncItem(ToolStripItem item) { ((ToolStripButton)item).Checked = Checked; }
    }

    public class BarStaticItem : BarItem
    {
        /// <summary>
        /// Stored only: a status bar item stays on the left in the order it was added, unlike
        /// DevExpress, which puts a Right item at the bar's right end.
        /// </summary>
        public BarItemLinkAlignment Alignment { get; set; }

        internal override ToolStripItem CreateToolStripItem() { return new ToolStripLabel(); }
    }

    /// <summary>A caption and an editor made from Edit; EditValue follows the editor both ways.</summary>
    public class BarEditItem : BarItem
    {
        private readonly List<BaseEdit> _editors = new List<BaseEdit>();
        private object _editValue;

        public RepositoryItem Edit { get; set; }
        public int EditWidth { get; set; } = 100;

        public object EditValue
        {
            get { return _editValue; }
            set
            {
                if (Equals(_editValue, value)) return;
                _editValue = value;
                foreach (var editor in _editors) editor.EditValue = value;
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler EditValueChanged;

        internal override ToolStripItem CreateToolStripItem()
        {
            var editor = (Edit ?? new RepositoryItemTextEdit()).CreateEditor();
            editor.EditValue = EditValue;
            editor.Width = EditWidth;
            editor.EditValueChanged += (s, e) => EditValue = editor.EditValue;
            _editors.Add(editor);
            var label = new Label { AutoSize = true, Dock = DockStyle.Left, TextAlign = ContentAlignment.MiddleLeft };
            editor.Dock = DockStyle.Right;
            var panel = new Panel { Height = 24, Width = EditWidth + 90 };
            panel.Controls.Add(editor);
            panel.Controls.Add(label);
            return new ToolStripControlHost(panel) { AutoSize = false, Size = panel.Size };
        }

        internal override void SyncItem(ToolStripItem item)
        {
            var panel = ((ToolStripControlHost)item).Control;
            panel.Controls.OfType<Label>().First().Text = Caption?.Trim();
        }
    }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) : this(item, false) { }
        public LinkPersistInfo(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }

        public BarItem Item { get; }
        public bool BeginGroup { get; }
    }

    public class LinksInfo : Collection<LinkPersistInfo>
    {
        public void AddRange(LinkPersistInfo[] links) { foreach (var l in links) Add(l); }
    }

    /// <summary>A drop-down button listing other items.</summary>
    public class BarLinkContainerItem : BarItem
    {
        public LinksInfo LinksPersistInfo { get; } = new LinksInfo();

        internal override ToolStripItem CreateToolStripItem()
        {
            var button = new ToolStripDropDownButton { TextImageRelation = TextImageRelation.ImageAboveText };
            // BeginGroup of these links is ignored, so the drop-down has no separators, unlike
            // DevExpress.
            foreach (var link in LinksPersistInfo) button.DropDownItems.Add(link.Item.CreateLink(null));
            return button;
        }
    }

    /// <summary>The links of a page group or status bar, in order.</summary>
    public class BarItemLinkCollection : Collection<LinkPersistInfo>
    {
        internal event EventHandler Changed;

        public void Add(BarItem item) { Add(item, false); }
        public void Add(BarItem item, bool beginGroup) { Add(new LinkPersistInfo(item, beginGroup)); }

        protected override void InsertItem(int index, LinkPersistInfo item) { base.InsertItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
    }

    public class RibbonBarItems : Collection<BarItem>
    {
        public void AddRange(BarItem[] items) { foreach (var i in items) Add(i); }
    }
}

namespace DevExpress.XtraBars.Ribbon
{
    public enum RibbonItemStyles { Default, SmallWithText }

    public enum RibbonPageGroupState { Auto, Expanded }

    public enum ShowPageHeadersMode { Default, ShowOnMultiplePages, Hide }

    public class RibbonMergeEventArgs : EventArgs { }

    public delegate void RibbonMergeEventHandler(object sender, RibbonMergeEventArgs e);

    public class RibbonForm : XtraForm
    {
        public RibbonControl Ribbon { get; set; }
        public RibbonStatusBar StatusBar { get; set; }
    }

    public class RibbonPageGroup : Component
    {
        private bool _visible = true;
        private bool _enabled = true;

        public RibbonPageGroup() { ItemLinks.Changed += (s, e) => Ribbon?.Build(); }

        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();
        public string Name { get; set; }
        /// <summary>
        /// Stored only: the strip shows no group caption, while DevExpress writes it under the
        /// group's items.
        /// </summary>
        public string Text { get; set; }
        public RibbonPageGroupState State { get; set; }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; Sync(); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; Sync(); }
        }

        internal RibbonControl Ribbon { get; set; }
        internal ToolStripSeparator Separator { get; set; }

        private void Sync()
        {
            foreach (var link in ItemLinks) link.Item.Sync();
            if (Separator != null) Separator.Visible = Visible;
        }
    }

    public class RibbonPageGroupCollection : Collection<RibbonPageGroup>
    {
        public void AddRange(RibbonPageGroup[] groups) { foreach (var g in groups) Add(g); }
    }

    public class RibbonPage : Component
    {
        public RibbonPageGroupCollection Groups { get; } = new RibbonPageGroupCollection();
        public string Name { get; set; }
        /// <summary>
        /// Stored only; DevExpress shows it as the page's tab header, but no tab is drawn here.
        /// </summary>
        public string Text { get; set; }
    }

    public class RibbonPageCollection : Collection<RibbonPage>
    {
        public void AddRange(RibbonPage[] pages) { foreach (var p in pages) Add(p); }
    }

    public class RibbonQuickAccessToolbar
    {
        public bool ShowCustomizeItem { get; set; }
    }

    /// <summary>The ribbon: one tool strip holding the groups of every page, separated.</summary>
    public class RibbonControl : Control, ISupportInitialize
    {
        private readonly ToolStrip _strip = new ToolStrip { Dock = DockStyle.Fill, LayoutStyle = ToolStripLayoutStyle.Flow, GripStyle = ToolStripGripStyle.Hidden };

        public RibbonControl()
        {
            Dock = DockStyle.Top;
            Height = 120;
            Controls.Add(_strip);
        }

        public RibbonBarItems Items { get; } = new RibbonBarItems();
        public RibbonPageCollection Pages { get; } = new RibbonPageCollection();
        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
        public BarItem ExpandCollapseItem { get; } = new BarButtonItem();
        public BarItem SearchEditItem { get; } = new BarButtonItem();
        public RibbonQuickAccessToolbar Toolbar { get; } = new RibbonQuickAccessToolbar();
        public RibbonStatusBar StatusBar { get; set; }
        /// <summary>
        /// These settings are stored only and change nothing shown, whereas DevExpress uses them
        /// for item sizing and for the application button, display options menu, expand button and
        /// page headers.
        /// </summary>
        public bool AutoSizeItems { get; set; }
        public int MaxItemId { get; set; }
        public DefaultBoolean ShowApplicationButton { get; set; }
        public DefaultBoolean ShowDisplayOptionsMenuButton { get; set; }
        public DefaultBoolean ShowExpandCollapseButton { get; set; }
        public ShowPageHeadersMode ShowPageHeadersMode { get; set; }
        public bool ShowToolbarCustomizeItem { get; set; }

        /// <summary>
        /// Never raised here; DevExpress raises it when a child form's ribbon is merged into this
        /// one.
        /// </summary>
        public event RibbonMergeEventHandler Merge;

        internal void Build()
        {
            foreach (var group in Pages.SelectMany(p => p.Groups))
                foreach (var link in group.ItemLinks) link.Item.ClearLinks();
            _strip.Items.Clear();
            foreach (var group in Pages.SelectMany(p => p.Groups))
            {
                group.Ribbon = this;
                group.Separator = null;
                if (_strip.Items.Count > 0) _strip.Items.Add(group.Separator = new ToolStripSeparator { Visible = group.Visible });
                foreach (var link in group.ItemLinks)
                {
                    if (link.BeginGroup) _strip.Items.Add(new ToolStripSeparator());
                    _strip.Items.Add(link.Item.CreateLink(group));
                }
            }
        }

        public void BeginInit() { }
        /// <summary>
        /// Pages and groups added after this are not shown until the ItemLinks of a group already
        /// built changes; DevExpress shows them as they are added.
        /// </summary>
        public void EndInit() { Build(); }
    }

    public class RibbonStatusBar : Control
    {
        private readonly StatusStrip _strip = new StatusStrip { Dock = DockStyle.Fill, SizingGrip = false };

        public RibbonStatusBar()
        {
            Dock = DockStyle.Bottom;
            Height = 24;
            Controls.Add(_strip);
            ItemLinks.Changed += (s, e) => _strip.Items.Add(ItemLinks.Last().Item.CreateLink(null));
        }

        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();
        public RibbonControl Ribbon { get; set; }
    }
}
