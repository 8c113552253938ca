using System.Collections.Generic;

namespace RennoBex
{
    partial class DoubleListView<T>
    {
        private List<T> _inputitems = new List<T>();
        private List<DisplayColumn> _columns = new List<DisplayColumn>();
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.GroupControl groupControl2;
        private System.Windows.Forms.ListView availableItemsListBox;
        private System.Windows.Forms.ListView addedItemsListBox;
        private System.Windows.Forms.Splitter splitter1;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.SimpleButton addAllButton;
        private DevExpress.XtraEditors.SimpleButton addButton;
        private DevExpress.XtraEditors.SimpleButton removeButton;
        private DevExpress.XtraEditors.SimpleButton removeAllButton;

        public DoubleListView()
        {
            InitializeComponent();
        }
    }
}
