/*
 * A generic user control that splits a list of T objects between two DevExpress ListBoxControls,
 * available on the left and chosen on the right, and moves items between them with buttons or
 * double-clicks. The objects themselves are stored as list items, so their display text is
 * whatever the list box shows for them. The ItemsList setter loads the available box, and
 * SelectedList reads the chosen box or redistributes the stored input list between the two boxes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace RennoBex
{
    /// <summary>
    /// This class can hold any class T as two different listboxes. One box holds the selected items, the other the non selected items. Selecting items and move
    /// them to the other listbox is done with buttons. SelectedList returns the selected items.
    /// </summary>
    public partial class DoubleListboxGeneric<T> : DevExpress.XtraEditors.XtraUserControl
    {
        public void Empty()
        {
            availableItemsListBox.Items.Clear();
            addedItemsListBox.Items.Clear();
        }

        public int LeftboxWidth
        {
            get
            {
                return groupControl1.Width;
            }
            set
            {
                groupControl1.Width = value;
            }
        }

        /// <summary>
        /// Stores the list and appends each element to the available box straight away; the box is
        /// not cleared first.
        /// </summary>
        public List<T> ItemsList
        {
            set
            {
                _inputitems = value;

                foreach (var elm in _inputitems)
                {
                    availableItemsListBox.Items.Add(elm);
                }
            }
        }

        /// <summary>
        /// Walks the stored input list in order and puts each element into the chosen box if the
        /// given list contains it, otherwise into the available box. ItemsList must have been set
        /// before this setter is used.
        /// </summary>
        public List<T> SelectedList
        {
            set
            {
                availableItemsListBox.Items.Clear();
                addedItemsListBox.Items.Clear();
                foreach (var elm in _inputitems)
                {
                    if (value.Contains(elm))
                        addedItemsListBox.Items.Add(elm);
                    else
                        availableItemsListBox.Items.Add(elm);
                }
            }
            get
            {
                List<T> retLst = new List<T>();

                // Items come back as object; the cast is direct when the item is already a T,
                // otherwise Convert.ChangeType is tried.
                foreach (var item in addedItemsListBox.Items) { retLst.Add(item is T ? (T)item : (T)Convert.ChangeType(item, typeof(T))); }               
                
                return retLst;
            }
        }
                

        private void AddOne()
        {
            // The selected items are copied into a typed list before anything is removed, since
            // removing items changes SelectedItems.
            List<T> templist = new List<T>();

            foreach (var item in availableItemsListBox.SelectedItems) { templist.Add(item is T ? (T)item : (T)Convert.ChangeType(item, typeof(T))); }

            // With nothing selected, neither box is touched.
            if (templist.Count > 0)
            {
                this.availableItemsListBox.BeginUpdate();
                foreach (var item in templist) { availableItemsListBox.Items.Remove(item); }
                this.availableItemsListBox.EndUpdate();

                this.addedItemsListBox.BeginUpdate();
                foreach (var item in templist) { addedItemsListBox.Items.Add(item); }
                this.addedItemsListBox.EndUpdate();
            }
        }

        public void AddButton_Click(object sender, EventArgs e)
        {
            AddOne();
        }

        public void AddAllButton_Click(object sender, EventArgs e)
        {
            var templist = new DevExpress.XtraEditors.Controls.ListBoxItemCollection();
            // A snapshot of every available item is taken by index so the later removals do not
            // disturb the loop.
            for (int i = 0, count = availableItemsListBox.Items.Count; i < count; i++) { templist.Add(availableItemsListBox.Items[i]); }

            // Items are added to the chosen box first and removed from the available box
            // afterwards.
            addedItemsListBox.BeginUpdate();
            try { foreach (var item in templist) { addedItemsListBox.Items.Add(item); } } catch { throw; }
            addedItemsListBox.EndUpdate();

            availableItemsListBox.BeginUpdate();
            try { foreach (var item in templist) { availableItemsListBox.Items.Remove(item); } } catch { throw; }
            availableItemsListBox.EndUpdate();
        }

        public void RemoveButton_Click(object sender, EventArgs e)
        {
            RemoveOne();
        }

        private void RemoveOne()
        {
            // Mirror of AddOne: selected items of the chosen box are copied, then removed there
            // and appended to the available box.
            List<T> templist = new List<T>();

            foreach (var item in addedItemsListBox.SelectedItems)
            {
                templist.Add(item is T ? (T)item : (T)Convert.ChangeType(item, typeof(T)));
            }

            if (templist.Count > 0)
            {
                this.addedItemsListBox.BeginUpdate();
                foreach (var item in templist)
                {
                    addedItemsListBox.Items.Remove(item);
                }
                this.addedItemsListBox.EndUpdate();
                this.availableItemsListBox.BeginUpdate();
                foreach (var item in templist)
                {
                    availableItemsListBox.Items.Add(item);
                }
                this.availableItemsListBox.EndUpdate();
            }
        }

        public void RemoveAllButton_Click(object sender, EventArgs e)
        {
            var templist = new DevExpress.XtraEditors.Controls.ListBoxItemCollection();
            // Snapshot of every chosen item, added back to the available box before being removed
            // from the chosen one.
            for (int i = 0, count = addedItemsListBox.Items.Count; i < count; i++) { templist.Add(addedItemsListBox.Items[i]); }

            availableItemsListBox.BeginUpdate();
            foreach (var item in templist) { availableItemsListBox.Items.Add(item); }
            availableItemsListBox.EndUpdate();
            addedItemsListBox.BeginUpdate();
            foreach (var item in templist) { addedItemsListBox.Items.Remove(item); }
            addedItemsListBox.EndUpdate();
        }

        #region event methods


        /// <summary>
        /// Double-clicking in either box moves that box's current selection to the other box.
        /// </summary>
        private void availableItemsListBox_DoubleClick(object sender, EventArgs e)
        {
            AddOne();
        }

        private void addedItemsListBox_DoubleClick(object sender, EventArgs e)
        {
            RemoveOne();
        }


        #endregion


        #region Windows Form Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both list boxes use MultiExtended selection, so AddOne and RemoveOne can move several
        /// items at once. The left group docks left, the button panel and splitter sit beside it,
        /// and the right group fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            groupControl1 = new DevExpress.XtraEditors.GroupControl();
            availableItemsListBox = new DevExpress.XtraEditors.ListBoxControl();
            groupControl2 = new DevExpress.XtraEditors.GroupControl();
            addedItemsListBox = new DevExpress.XtraEditors.ListBoxControl();
            splitter1 = new Splitter();
            panelControl1 = new DevExpress.XtraEditors.PanelControl();
            addAllButton = new DevExpress.XtraEditors.SimpleButton();
            addButton = new DevExpress.XtraEditors.SimpleButton();
            removeButton = new DevExpress.XtraEditors.SimpleButton();
            removeAllButton = new DevExpress.XtraEditors.SimpleButton();
            ((ISupportInitialize)groupControl1).BeginInit();
            groupControl1.SuspendLayout();
            ((ISupportInitialize)availableItemsListBox).BeginInit();
            ((ISupportInitialize)groupControl2).BeginInit();
            groupControl2.SuspendLayout();
            ((ISupportInitialize)addedItemsListBox).BeginInit();
            ((ISupportInitialize)panelControl1).BeginInit();
            panelControl1.SuspendLayout();
            SuspendLayout();
            // 
            // groupControl1
            // 
            groupControl1.Controls.Add(availableItemsListBox);
            groupControl1.Dock = DockStyle.Left;
            groupControl1.Location = new System.Drawing.Point(0, 0);
            groupControl1.Name = "groupControl1";
            groupControl1.Size = new System.Drawing.Size(157, 253);
            groupControl1.TabIndex = 0;
            groupControl1.Text = "Tilgængelige";
            // 
            // availableItemsListBox
            // 
            availableItemsListBox.Dock = DockStyle.Fill;
            availableItemsListBox.Location = new System.Drawing.Point(2, 20);
            availableItemsListBox.Name = "availableItemsListBox";
            availableItemsListBox.SelectionMode = SelectionMode.MultiExtended;
            availableItemsListBox.Size = new System.Drawing.Size(153, 231);
            availableItemsListBox.TabIndex = 5;
            availableItemsListBox.DoubleClick += availableItemsListBox_DoubleClick;
            // 
            // groupControl2
            // 
            groupControl2.Controls.Add(addedItemsListBox);
            groupControl2.Dock = DockStyle.Fill;
            groupControl2.Location = new System.Drawing.Point(194, 0);
            groupControl2.Name = "groupControl2";
            groupControl2.Size = new System.Drawing.Size(152, 253);
            groupControl2.TabIndex = 1;
            groupControl2.Text = "Valgte";
            // 
            // addedItemsListBox
            // 
            addedItemsListBox.Dock = DockStyle.Fill;
            addedItemsListBox.Location = new System.Drawing.Point(2, 20);
            addedItemsListBox.Name = "addedItemsListBox";
            addedItemsListBox.SelectionMode = SelectionMode.MultiExtended;
            addedItemsListBox.Size = new System.Drawing.Size(148, 231);
            addedItemsListBox.TabIndex = 6;
            addedItemsListBox.DoubleClick += addedItemsListBox_DoubleClick;
            // 
            // splitter1
            // 
            splitter1.Location = new System.Drawing.Point(157, 0);
            splitter1.Name = "splitter1";
            splitter1.Size = new System.Drawing.Size(3, 253);
            splitter1.TabIndex = 2;
            splitter1.TabStop = false;
            // 
            // panelControl1
            // 
            panelControl1.Controls.Add(addAllButton);
            panelControl1.Controls.Add(addButton);
            panelControl1.Controls.Add(removeButton);
            panelControl1.Controls.Add(removeAllButton);
            panelControl1.Dock = DockStyle.Left;
            panelControl1.Location = new System.Drawing.Point(160, 0);
            panelControl1.Name = "panelControl1";
            panelControl1.Size = new System.Drawing.Size(34, 253);
            panelControl1.TabIndex = 3;
            // 
            // addAllButton
            // 
            addAllButton.Location = new System.Drawing.Point(3, 27);
            addAllButton.Name = "addAllButton";
            addAllButton.Size = new System.Drawing.Size(26, 23);
            addAllButton.TabIndex = 11;
            addAllButton.Text = ">>";
            addAllButton.Click += AddAllButton_Click;
            // 
            // addButton
            // 
            addButton.Location = new System.Drawing.Point(3, 56);
            addButton.Name = "addButton";
            addButton.Size = new System.Drawing.Size(26, 23);
            addButton.TabIndex = 10;
            addButton.Text = ">";
            addButton.Click += AddButton_Click;
            // 
            // removeButton
            // 
            removeButton.Location = new System.Drawing.Point(3, 85);
            removeButton.Name = "removeButton";
            removeButton.Size = new System.Drawing.Size(26, 23);
            removeButton.TabIndex = 12;
            removeButton.Text = "<";
            removeButton.Click += RemoveButton_Click;
            // 
            // removeAllButton
            // 
            removeAllButton.Location = new System.Drawing.Point(3, 114);
            removeAllButton.Name = "removeAllButton";
            removeAllButton.Size = new System.Drawing.Size(26, 23);
            removeAllButton.TabIndex = 13;
            removeAllButton.Text = "<<";
            removeAllButton.Click += RemoveAllButton_Click;
            // 
            // DoubleListboxGeneric
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(groupControl2);
            Controls.Add(panelControl1);
            Controls.Add(splitter1);
            Controls.Add(groupControl1);
            Name = "DoubleListboxGeneric";
            Size = new System.Drawing.Size(346, 253);
            ((ISupportInitialize)groupControl1).EndInit();
            groupControl1.ResumeLayout(false);
            ((ISupportInitialize)availableItemsListBox).EndInit();
            ((ISupportInitialize)groupControl2).EndInit();
            groupControl2.ResumeLayout(false);
            ((ISupportInitialize)addedItemsListBox).EndInit();
            ((ISupportInitialize)panelControl1).EndInit();
            panelControl1.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion

    }

}
