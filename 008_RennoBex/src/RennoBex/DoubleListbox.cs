/*
 * A user control with two multi-select list boxes and a column of four buttons that move items
 * between them. Add and Remove move the selected items, while Add All and Remove All move every
 * item. Each handler first copies the affected items into a separate collection and only then
 * changes the boxes, so that it never modifies a collection it is enumerating. Items are moved as
 * the same objects, appended to the end of the target list. InitializeComponent builds the nested
 * stack panels and wires each button's Click to its handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using KonvToolbox;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors;
using DevExpress.Utils;

namespace RennoBex {
    public partial class DoubleListbox : XtraUserControl {
        public void AddButton_Click(object sender, EventArgs e) {
            // Copies the selection first, so that the removals below do not alter the collection
            // being enumerated.
            List<object> selectedItems = new List<object>();
            foreach (object item in this.availableItemsListBox.SelectedItems) {
                selectedItems.Add(item);
            }

            // With nothing selected, neither box is touched.
            if (selectedItems.Count > 0) {
                // BeginUpdate defers redrawing until EndUpdate, so moving many items repaints each
                // box once.
                this.availableItemsListBox.BeginUpdate();
                foreach (object item in selectedItems) {
                    this.availableItemsListBox.Items.Remove(item);
                }
                this.availableItemsListBox.EndUpdate();

                this.addedItemsListBox.BeginUpdate();
                foreach (object item in selectedItems) {
                    this.addedItemsListBox.Items.Add(item);
                }
                this.addedItemsListBox.EndUpdate();
            }
        }

        public void AddAllButton_Click(object sender, EventArgs e) {
            // Copies every item by index, then adds them to the right box before removing them
            // from the left; with left [A,B,C] and right [D], the result is left empty and right
            // [D,A,B,C].
            ListBoxItemCollection itemsToAdd = new ListBoxItemCollection();

            int length = this.availableItemsListBox.Items.Count;
            for (int i = 0; i < length; i++) {
                itemsToAdd.Add(this.availableItemsListBox.Items[i]);
            }
            this.addedItemsListBox.BeginUpdate();
            try {
                foreach (Object objectItem in itemsToAdd) {
                    this.addedItemsListBox.Items.Add(objectItem);
                }
            }
            catch (Exception) {
                throw;
            }
            this.addedItemsListBox.EndUpdate();

            this.availableItemsListBox.BeginUpdate();
            try {
                foreach (Object item in itemsToAdd) {
                    this.availableItemsListBox.Items.Remove(item);
                }
            }
            catch (Exception) {
                throw;
            }
            this.availableItemsListBox.EndUpdate();
        }

        /// <summary>
        /// Moves the selected items back to the end of the left box, not to their old positions:
        /// left [A,C] and right [B,D] with D selected give left [A,C,D].
        /// </summary>
        public void RemoveButton_Click(object sender, EventArgs e) {
            List<object> selectedItems = new List<object>();
            foreach (object item in this.addedItemsListBox.SelectedItems) {
                selectedItems.Add(item);
            }

            if (selectedItems.Count > 0) {
                this.addedItemsListBox.BeginUpdate();
                foreach (object item in selectedItems) {
                    this.addedItemsListBox.Items.Remove(item);
                }
                this.addedItemsListBox.EndUpdate();

                this.availableItemsListBox.BeginUpdate();
                foreach (object item in selectedItems) {
                    this.availableItemsListBox.Items.Add(item);
                }
                this.availableItemsListBox.EndUpdate();
            }
        }

        public void RemoveAllButton_Click(object sender, EventArgs e) {
            // Mirror of AddAllButton_Click: items are added to the left box first, then removed
            // from the right.
            ListBoxItemCollection itemsToRemove = new ListBoxItemCollection();

            int length = this.addedItemsListBox.Items.Count;
            for (int i = 0; i < length; i++) {
                itemsToRemove.Add(this.addedItemsListBox.Items[i]);
            }
            this.availableItemsListBox.BeginUpdate();
            try {
                foreach (Object item in itemsToRemove) {
                    this.availableItemsListBox.Items.Add(item);
                }
            }
            catch (Exception) {
                throw;
            }
            this.availableItemsListBox.EndUpdate();

            this.addedItemsListBox.BeginUpdate();
            try {
                foreach (Object item in itemsToRemove) {
                    this.addedItemsListBox.Items.Remove(item);
                }
            }
            catch (Exception) {
                throw;
            }
            this.addedItemsListBox.EndUpdate();
        }

        /// <summary>
        /// Disposes the designer component container only on an explicit dispose; the base class
        /// handles the child controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// stackPanel3 fills the control and holds stackPanel1, which lays out the left list, a
        /// top-down button column and the right list. Both lists use MultiSimple selection, so each
        /// click toggles one item. BeginInit/EndInit and Suspend/ResumeLayout bracket the setup so
        /// layout runs once at the end.
        /// </summary>
        private void InitializeComponent() {
            this.stackPanel1 = new DevExpress.Utils.Layout.StackPanel();
            this.availableItemsListBox = new DevExpress.XtraEditors.ListBoxControl();
            this.stackPanel2 = new DevExpress.Utils.Layout.StackPanel();
            this.addButton = new DevExpress.XtraEditors.SimpleButton();
            this.addAllButton = new DevExpress.XtraEditors.SimpleButton();
            this.removeButton = new DevExpress.XtraEditors.SimpleButton();
            this.removeAllButton = new DevExpress.XtraEditors.SimpleButton();
            this.addedItemsListBox = new DevExpress.XtraEditors.ListBoxControl();
            this.stackPanel3 = new DevExpress.Utils.Layout.StackPanel();
            ((System.ComponentModel.ISupportInitialize)(this.stackPanel1)).BeginInit();
            this.stackPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.availableItemsListBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.stackPanel2)).BeginInit();
            this.stackPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.addedItemsListBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.stackPanel3)).BeginInit();
            this.stackPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // stackPanel1
            // 
            this.stackPanel1.Controls.Add(this.availableItemsListBox);
            this.stackPanel1.Controls.Add(this.stackPanel2);
            this.stackPanel1.Controls.Add(this.addedItemsListBox);
            this.stackPanel1.Location = new System.Drawing.Point(17, 3);
            this.stackPanel1.Name = "stackPanel1";
            this.stackPanel1.Size = new System.Drawing.Size(404, 245);
            this.stackPanel1.TabIndex = 2;
            // 
            // availableItemsListBox
            // 
            this.availableItemsListBox.Location = new System.Drawing.Point(3, 11);
            this.availableItemsListBox.Name = "availableItemsListBox";
            this.availableItemsListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.availableItemsListBox.Size = new System.Drawing.Size(120, 223);
            this.availableItemsListBox.TabIndex = 0;
            // 
            // stackPanel2
            // 
            this.stackPanel2.Controls.Add(this.addButton);
            this.stackPanel2.Controls.Add(this.addAllButton);
            this.stackPanel2.Controls.Add(this.removeButton);
            this.stackPanel2.Controls.Add(this.removeAllButton);
            this.stackPanel2.LayoutDirection = DevExpress.Utils.Layout.StackPanelLayoutDirection.TopDown;
            this.stackPanel2.Location = new System.Drawing.Point(129, 64);
            this.stackPanel2.Name = "stackPanel2";
            this.stackPanel2.Size = new System.Drawing.Size(144, 117);
            this.stackPanel2.TabIndex = 2;
            // 
            // addButton
            // 
            this.addButton.Location = new System.Drawing.Point(28, 3);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(88, 23);
            this.addButton.TabIndex = 0;
            this.addButton.Text = "Add >";
            this.addButton.Click += new System.EventHandler(this.AddButton_Click);
            // 
            // addAllButton
            // 
            this.addAllButton.Location = new System.Drawing.Point(27, 32);
            this.addAllButton.Name = "addAllButton";
            this.addAllButton.Size = new System.Drawing.Size(90, 23);
            this.addAllButton.TabIndex = 1;
            this.addAllButton.Text = "Add All >>";
            this.addAllButton.Click += new System.EventHandler(this.AddAllButton_Click);
            // 
            // removeButton
            // 
            this.removeButton.Location = new System.Drawing.Point(27, 61);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(90, 23);
            this.removeButton.TabIndex = 2;
            this.removeButton.Text = "< Remove";
            this.removeButton.Click += new System.EventHandler(this.RemoveButton_Click);
            // 
            // removeAllButton
            // 
            this.removeAllButton.Location = new System.Drawing.Point(25, 90);
            this.removeAllButton.Name = "removeAllButton";
            this.removeAllButton.Size = new System.Drawing.Size(93, 23);
            this.removeAllButton.TabIndex = 3;
            this.removeAllButton.Text = "<< Remove All";
            this.removeAllButton.Click += new System.EventHandler(this.RemoveAllButton_Click);
            // 
            // addedItemsListBox
            // 
            this.addedItemsListBox.Location = new System.Drawing.Point(279, 13);
            this.addedItemsListBox.Name = "addedItemsListBox";
            this.addedItemsListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.addedItemsListBox.Size = new System.Drawing.Size(120, 218);
            this.addedItemsListBox.TabIndex = 1;
            // 
            // stackPanel3
            // 
            this.stackPanel3.Controls.Add(this.stackPanel1);
            this.stackPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.stackPanel3.LayoutDirection = DevExpress.Utils.Layout.StackPanelLayoutDirection.TopDown;
            this.stackPanel3.Location = new System.Drawing.Point(0, 0);
            this.stackPanel3.Name = "stackPanel3";
            this.stackPanel3.Size = new System.Drawing.Size(438, 253);
            this.stackPanel3.TabIndex = 3;
            // 
            // DoubleListbox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.stackPanel3);
            this.Name = "DoubleListbox";
            this.Size = new System.Drawing.Size(438, 253);
            ((System.ComponentModel.ISupportInitialize)(this.stackPanel1)).EndInit();
            this.stackPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.availableItemsListBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.stackPanel2)).EndInit();
            this.stackPanel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.addedItemsListBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.stackPanel3)).EndInit();
            this.stackPanel3.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
