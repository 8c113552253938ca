// Stand-in for DevExpress WinForms v19.1 tabs, scheduler storage and wait panel (DevExpress.XtraTab,
// .XtraScheduler, .XtraWaitForm): only the members this project calls, on plain WinForms.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraTab
{
    public enum TabButtons { None, Default }

    public class XtraTabPage : TabPage { }

    /// <summary>A TabControl; with ShowTabHeader False its tab headers are shrunk away.</summary>
    public class XtraTabControl : TabControl, ISupportInitialize
    {
        private DefaultBoolean _showTabHeader = DefaultBoolean.Default;

        public XtraTabPage SelectedTabPage
        {
            get { return SelectedTab as XtraTabPage; }
            set { SelectedTab = value; }
        }

        public DefaultBoolean ShowTabHeader
        {
            get { return _showTabHeader; }
            set
            {
                _showTabHeader = value;
                // Setting True or Default after False leaves the headers shrunk in this stub,
                // whereas DevExpress shows them again.
                if (value != DefaultBoolean.False) return;
                Appearance = TabAppearance.FlatButtons;
                ItemSize = new Size(0, 1);
                SizeMode = TabSizeMode.Fixed;
            }
        }

        public TabButtons HeaderButtons { get; set; }

        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraScheduler
{
    public enum DXColorSavingType { Default, ExtendedColors }

    public class AppointmentDependencyStorage
    {
        public bool AutoReload { get; set; } = true;
    }

    public class AppointmentLabelStorage
    {
        public DXColorSavingType ColorSaving { get; set; }
    }

    /// <summary>A scheduler's data store; here it only holds its settings.</summary>
    public class SchedulerDataStorage : Component, ISupportInitialize
    {
        public SchedulerDataStorage(IContainer container) { container?.Add(this); }

        public AppointmentDependencyStorage AppointmentDependencies { get; } = new AppointmentDependencyStorage();
        public AppointmentLabelStorage Labels { get; } = new AppointmentLabelStorage();

        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraWaitForm
{
    /// <summary>A "please wait" panel: caption, description and a marquee bar.</summary>
    public class ProgressPanel : Control
    {
        private readonly Label _caption = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 22 };
        private readonly Label _description = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 18 };
        private readonly ProgressBar _bar = new ProgressBar { Dock = DockStyle.Top, Height = 8, Style = ProgressBarStyle.Marquee };

        public ProgressPanel()
        {
            Controls.Add(_bar);
            Controls.Add(_description);
            Controls.Add(_caption);
            Size = new Size(240, 50);
            Caption = "Please Wait";
            Description = "Loading ...";
        }

        public string Caption
        {
            get { return _caption.Text; }
            set { _caption.Text = value; }
        }

        public string Description
        {
            get { return _description.Text; }
            set { _description.Text = value; }
        }

        /// <summary>
        /// Only the caption and description fonts are read from these, once when the control is
        /// created; the other appearance settings and the two int properties below change nothing
        /// here, unlike the DevExpress panel, which draws with them.
        /// </summary>
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public AppearanceObject AppearanceCaption { get; } = new AppearanceObject();
        public AppearanceObject AppearanceDescription { get; } = new AppearanceObject();
        public int BarAnimationElementThickness { get; set; }
        public int ImageHorzOffset { get; set; }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            if (AppearanceCaption.Font != null) _caption.Font = AppearanceCaption.Font;
            if (AppearanceDescription.Font != null) _description.Font = AppearanceDescription.Font;
        }
    }
}
