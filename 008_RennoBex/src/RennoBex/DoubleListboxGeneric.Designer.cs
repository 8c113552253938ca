using System.Collections.Generic;

namespace RennoBex
{
    partial class DoubleListboxGeneric<T>
    {
        private List<T> _inputitems;
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.GroupControl groupControl2;
        private DevExpress.XtraEditors.ListBoxControl availableItemsListBox;
        private DevExpress.XtraEditors.ListBoxControl addedItemsListBox;
        private System.Windows.Forms.Splitter splitter1;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.SimpleButton addAllButton;
        private DevExpress.XtraEditors.SimpleButton addButton;
        private DevExpress.XtraEditors.SimpleButton removeButton;
        private DevExpress.XtraEditors.SimpleButton removeAllButton;

        public DoubleListboxGeneric()
        {
            InitializeComponent();
        }
    }
}
