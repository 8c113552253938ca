namespace RennoBex {
    partial class DoubleListbox {
        private System.ComponentModel.IContainer components = null;
        private DevExpress.Utils.Layout.StackPanel stackPanel1;
        private DevExpress.Utils.Layout.StackPanel stackPanel2;
        private DevExpress.Utils.Layout.StackPanel stackPanel3;
        /// <summary>The items to choose from; the caller fills it.</summary>
        public DevExpress.XtraEditors.ListBoxControl availableItemsListBox;
        /// <summary>The chosen items.</summary>
        public DevExpress.XtraEditors.ListBoxControl addedItemsListBox;
        private DevExpress.XtraEditors.SimpleButton addButton;
        private DevExpress.XtraEditors.SimpleButton addAllButton;
        private DevExpress.XtraEditors.SimpleButton removeButton;
        private DevExpress.XtraEditors.SimpleButton removeAllButton;

        public DoubleListbox() {
            InitializeComponent();
        }
    }
}
