/*
 * A generic WinForms user control that shows a list of T objects in two ListView boxes, one for
 * available items and one for chosen items, and lets the user move rows between them with buttons,
 * double-clicks or Ctrl+arrow keys. Callers set ItemsList and Columns first, then call Fill, which
 * builds the columns and loads every input item into the available box. Each row keeps its source
 * object in Tag. SelectedList reads those Tags back from the chosen box, or resets both boxes and
 * moves the matching rows across. Every move path ends in MoveItems.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace RennoBex
{
    /// <summary>
    /// This class can hold any class T as two different listview boxes. One box holds the selected items, the other the non selected items.
    /// The order of columns reflects the order of display. Columns are definede by name, caption and width.
    /// </summary>
    public partial class DoubleListView<T> : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// Clears rows in both boxes but keeps their columns, so AddData can refill them under the
        /// same headers.
        /// </summary>
        public void Empty()
        {            
            availableItemsListBox.Items.Clear();
            addedItemsListBox.Items.Clear();
        }

        /// <summary>
        /// Width of the left group that holds the available box; the Resize handler overwrites it
        /// whenever the control is resized.
        /// </summary>
        public int LeftboxWidth
        {
            get
            {
                return this.groupControl1.Width;
            }
            set
            {
                this.groupControl1.Width = value;
            }
        }
                
        /// <summary>
        /// Only stores the list; nothing is shown until Fill or the SelectedList setter runs
        /// AddData over it.
        /// </summary>
        public List<T> ItemsList
        {
            set
            {
                _inputitems = value;
            }
        }

        /// <summary>
        /// Columns must come before data because AddData writes one cell per defined column into
        /// rows of the available box.
        /// </summary>
        public void Fill()
        {
            CreateColumns();
            AddData();
        }


        /// <summary>
        /// Define this collection to display attribute from T as columns in the form of attributename and caption. 
        /// </summary>
        public List<DisplayColumn> Columns
        {
            get
            {
                return _columns;
            }
            set
            {
                _columns = value;
            }
        }
        
        private void CreateColumns()
        {
            // With no DisplayColumn defined, each box gets a single default column, and AddData
            // fills it from ToString.
            if (!_columns.Any())
            {
                    availableItemsListBox.Columns.Add("Værdi");
                    addedItemsListBox.Columns.Add("Værdi");
            }
            else
            {                
                foreach (DisplayColumn col in _columns)
                {
                    availableItemsListBox.Columns.Add(col.Caption).Width = col.Width; ;                 
                    addedItemsListBox.Columns.Add(col.Caption).Width = col.Width;                    
                }
            }
        }

        /// <summary>
        /// Fill data into list view. 
        /// </summary>
        private void AddData()
        {            
            if (!_columns.Any()) // if not set, then simply take the element's string value
            {
                foreach (T elm in _inputitems)
                {
                    availableItemsListBox.Items.Add(elm.ToString()).Tag = elm;
                }
            }
            else
            {
                foreach (T elm in _inputitems)
                {
                    ListViewItem row = null;
                    foreach (DisplayColumn col in _columns)
                    {
                        // Reads the named property of the element by reflection; an unknown
                        // FieldName gives a null descriptor, and Convert.ToString of null yields
                        // an empty cell. For columns Name and Count on an item with Name "Box" and
                        // Count 3, the first column becomes the row text "Box" and the second a
                        // subitem "3".
                        var text = Convert.ToString(TypeDescriptor.GetProperties(elm)[col.FieldName]?.GetValue(elm));
                        if (row == null) row = availableItemsListBox.Items.Add(text);
                        else row.SubItems.Add(text);
                    }
                    // The element rides along in Tag so moves and SelectedList return the original
                    // object rather than the displayed text.
                    row.Tag = elm;
                }
            }
        }

        
        /// <summary>
        /// The setter rebuilds the rows from the stored input list, so ItemsList must already be
        /// set. Rows whose Tag equals an element of the given list move to the chosen box in input
        /// order; values not in the input list are ignored.
        /// </summary>
        public List<T> SelectedList
        {
            set
            {
                Empty();
                AddData();
                // ToList takes a snapshot first, because the loop removes rows from the collection
                // being filtered.
                foreach (var item in availableItemsListBox.Items.Cast<ListViewItem>().Where(i => value.Contains((T)i.Tag)).ToList())
                {
                    availableItemsListBox.Items.Remove(item);
                    addedItemsListBox.Items.Add(item);
                }
            }
            // Returns the Tags in the order the rows currently stand in the chosen box.
            get
            {
                List<T> retLst = new List<T>();
                foreach (ListViewItem item in addedItemsListBox.Items) { retLst.Add((T)item.Tag); }
                return retLst;
            }
        }


        private void AddOne()
        {
            MoveItems(availableItemsListBox, addedItemsListBox, availableItemsListBox.SelectedItems.Cast<ListViewItem>());
        }

        /// <summary>
        /// Moves the given rows, in their order, to the end of the other list view.
        /// </summary>
        private void MoveItems(ListView from, ListView to, IEnumerable<ListViewItem> items)
        {
            // The rows are copied first because removing them from the source would change a live
            // SelectedItems or Items collection while it is enumerated. BeginUpdate and EndUpdate
            // hold back repainting during the batch.
            var moving = items.ToList();
            from.BeginUpdate();
            to.BeginUpdate();
            foreach (var item in moving)
            {
                from.Items.Remove(item);
                to.Items.Add(item);
            }
            to.EndUpdate();
            from.EndUpdate();
        }

        public void AddButton_Click(object sender, EventArgs e)
        {
            AddOne();
        }

        public void AddAllButton_Click(object sender, EventArgs e)
        {
            MoveItems(availableItemsListBox, addedItemsListBox, availableItemsListBox.Items.Cast<ListViewItem>());
        }

        public void RemoveButton_Click(object sender, EventArgs e)
        {
            RemoveOne();
        }

        private void RemoveOne()
        {
            MoveItems(addedItemsListBox, availableItemsListBox, addedItemsListBox.SelectedItems.Cast<ListViewItem>());
        }

        public void RemoveAllButton_Click(object sender, EventArgs e)
        {
            MoveItems(addedItemsListBox, availableItemsListBox, addedItemsListBox.Items.Cast<ListViewItem>());
        }
        #region event methods

        /// <summary>
        /// This class is only used by the DoubleListView to hold name, caption and width of a object's attribute it is to display
        /// </summary>
        public class DisplayColumn
        {
            /// <summary>
            /// Name of a public property of T, looked up through TypeDescriptor when rows are
            /// filled.
            /// </summary>
            public string FieldName { get; set; }
            public string Caption { get; set; }
            public int Width { get; set; }
        }

        private void availableItemsListBox_DoubleClick(object sender, EventArgs e)
        {
            AddOne();
        }

        private void addedItemsListBox_DoubleClick(object sender, EventArgs e)
        {
            RemoveOne();
        }

        private void DoubleListView_Resize(object sender, EventArgs e)
        {
            // The left group takes half the control's width less 40; at a width of 347 that gives
            // 347/2-40 = 133.
            LeftboxWidth = this.Width/2-40;
        }

        private void availableItemsListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Right in the available box moves its selected rows to the chosen box.
            if (e.Control && e.KeyCode == Keys.Right)
                AddOne();
        }

        private void addedItemsListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Left in the chosen box moves its selected rows back.
            if (e.Control && e.KeyCode == Keys.Left)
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
        /// groupControl1 docks left and holds the available box. panelControl1 holds the four move
        /// buttons, the splitter lets the user drag the left width, and groupControl2 fills the
        /// remaining space with the chosen box.
        /// </summary>
        private void InitializeComponent()
        {
            groupControl1 = new DevExpress.XtraEditors.GroupControl();
            groupControl2 = new DevExpress.XtraEditors.GroupControl();
            splitter1 = new Splitter();
            panelControl1 = new DevExpress.XtraEditors.PanelControl();
            addAllButton = new DevExpress.XtraEditors.SimpleButton();
            addButton = new DevExpress.XtraEditors.SimpleButton();
            removeButton = new DevExpress.XtraEditors.SimpleButton();
            removeAllButton = new DevExpress.XtraEditors.SimpleButton();
            addedItemsListBox = new ListView();
            availableItemsListBox = new ListView();
            ((ISupportInitialize)groupControl1).BeginInit();
            groupControl1.SuspendLayout();
            ((ISupportInitialize)groupControl2).BeginInit();
            groupControl2.SuspendLayout();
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
            groupControl1.Size = new System.Drawing.Size(157, 246);
            groupControl1.TabIndex = 0;
            groupControl1.Text = "Tilgængelige";
            // 
            // groupControl2
            // 
            groupControl2.Controls.Add(addedItemsListBox);
            groupControl2.Dock = DockStyle.Fill;
            groupControl2.Location = new System.Drawing.Point(194, 0);
            groupControl2.Name = "groupControl2";
            groupControl2.Size = new System.Drawing.Size(153, 246);
            groupControl2.TabIndex = 1;
            groupControl2.Text = "Valgte";
            // 
            // splitter1
            // 
            splitter1.Location = new System.Drawing.Point(157, 0);
            splitter1.Name = "splitter1";
            splitter1.Size = new System.Drawing.Size(3, 246);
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
            panelControl1.Size = new System.Drawing.Size(34, 246);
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
            // addedItemsListBox
            // 
            addedItemsListBox.Dock = DockStyle.Fill;
            addedItemsListBox.HideSelection = false;
            addedItemsListBox.Location = new System.Drawing.Point(2, 20);
            addedItemsListBox.Name = "addedItemsListBox";
            addedItemsListBox.Size = new System.Drawing.Size(149, 224);
            addedItemsListBox.TabIndex = 0;
            addedItemsListBox.UseCompatibleStateImageBehavior = false;
            addedItemsListBox.View = View.Details;
            addedItemsListBox.DoubleClick += addedItemsListBox_DoubleClick;
            addedItemsListBox.KeyDown += addedItemsListBox_KeyDown;
            // 
            // availableItemsListBox
            // 
            availableItemsListBox.Dock = DockStyle.Fill;
            availableItemsListBox.HideSelection = false;
            availableItemsListBox.Location = new System.Drawing.Point(2, 20);
            availableItemsListBox.Name = "availableItemsListBox";
            availableItemsListBox.Size = new System.Drawing.Size(153, 224);
            availableItemsListBox.TabIndex = 0;
            availableItemsListBox.UseCompatibleStateImageBehavior = false;
            availableItemsListBox.View = View.Details;
            availableItemsListBox.DoubleClick += availableItemsListBox_DoubleClick;
            availableItemsListBox.KeyDown += availableItemsListBox_KeyDown;
            // 
            // DoubleListView
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(groupControl2);
            Controls.Add(panelControl1);
            Controls.Add(splitter1);
            Controls.Add(groupControl1);
            Name = "DoubleListView";
            Size = new System.Drawing.Size(347, 246);
            Resize += DoubleListView_Resize;
            ((ISupportInitialize)groupControl1).EndInit();
            groupControl1.ResumeLayout(false);
            ((ISupportInitialize)groupControl2).EndInit();
            groupControl2.ResumeLayout(false);
            ((ISupportInitialize)panelControl1).EndInit();
            panelControl1.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion

    }

}
