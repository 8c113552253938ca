/*
 * Exercises four list pickers that move items between an available list and a chosen list:
 * `DoubleListbox`, `DoubleListboxGeneric<T>`, `DblListViewUc` and `DoubleListView<T>`. Items move
 * by buttons, double-click, Ctrl+arrow keys and drag and drop. Private controls are reached by
 * name with `Field`, and protected handlers such as `OnDoubleClick` are called by name with
 * `Raise`, all on a UI thread through `Run`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using RennoBex;
using SortListView;
using Xunit;
using static Tests.Support.UiThread;

namespace Ui.Tests
{
    public class ListPickerTests
    {
        /// <summary>
        /// Its `ToString` returns `Navn`, so the list boxes show the name.
        /// </summary>
        public class Boligtype
        {
            public int Nr { get; set; }
            public string Navn { get; set; }
            public override string ToString() { return Navn; }
        }

        /// <summary>
        /// Shared instances. `Boligtype` does not override `Equals`, so the list comparisons match
        /// by reference and need these same objects.
        /// </summary>
        private static readonly Boligtype Familie = new Boligtype { Nr = 1, Navn = "Familie" };
        private static readonly Boligtype Ungdom = new Boligtype { Nr = 2, Navn = "Ungdom" };
        private static readonly Boligtype Ældre = new Boligtype { Nr = 3, Navn = "Ældre" };

        /// <summary>
        /// Copies the box's items into a list of objects that `Assert.Equal` can compare.
        /// </summary>
        private static List<object> Items(ListBoxControl box) { return box.Items.Cast<object>().ToList(); }

        [Fact]
        public void DoubleListboxMovesSelectedAndAllItems()
        {
            Run(() =>
            {
                var picker = new DoubleListbox();
                using (Show(picker))
                {
                    // With A, B and C listed and B (index 1) selected, Add moves only B.
                    foreach (var item in new[] { "A", "B", "C" }) picker.availableItemsListBox.Items.Add(item);
                    picker.availableItemsListBox.SetSelected(1, true);
                    Field<SimpleButton>(picker, "addButton").PerformClick();
                    Assert.Equal(new object[] { "A", "C" }, Items(picker.availableItemsListBox));
                    Assert.Equal(new object[] { "B" }, Items(picker.addedItemsListBox));

                    Field<SimpleButton>(picker, "addAllButton").PerformClick();
                    Assert.Empty(Items(picker.availableItemsListBox));
                    // Add all appends the remaining A and C after B, in their list order.
                    Assert.Equal(new object[] { "B", "A", "C" }, Items(picker.addedItemsListBox));

                    // The selected B is removed first and then the rest. The available list ends
                    // as B, A, C, the order in which the items left the chosen list, not the
                    // original A, B, C.
                    picker.addedItemsListBox.SetSelected(0, true);
                    Field<SimpleButton>(picker, "removeButton").PerformClick();
                    Field<SimpleButton>(picker, "removeAllButton").PerformClick();
                    Assert.Equal(new object[] { "B", "A", "C" }, Items(picker.availableItemsListBox));
                    Assert.Empty(Items(picker.addedItemsListBox));
                }
            });
        }

        [Fact]
        public void DoubleListboxGenericReturnsTheChosenItems()
        {
            Run(() =>
            {
                var picker = new DoubleListboxGeneric<Boligtype>();
                using (Show(picker))
                {
                    // Setting `SelectedList` to `Ældre` leaves `Familie` and `Ungdom` available,
                    // with `Familie` at index 0.
                    picker.ItemsList = new List<Boligtype> { Familie, Ungdom, Ældre };
                    picker.SelectedList = new List<Boligtype> { Ældre };
                    Assert.Equal(new[] { Ældre }, picker.SelectedList);

                    // A double-click moves the selected item to the chosen list.
                    var available = Field<ListBoxControl>(picker, "availableItemsListBox");
                    available.SetSelected(0, true);
                    // The double-click appends `Familie` after `Ældre` in the chosen list.
                    Raise(available, "OnDoubleClick", EventArgs.Empty);
                    Assert.Equal(new[] { Ældre, Familie }, picker.SelectedList);
                    Assert.Equal(new object[] { Ungdom }, Items(available));

                    Field<SimpleButton>(picker, "removeAllButton").PerformClick();
                    Assert.Empty(picker.SelectedList);
                    // `Empty` also clears the available list.
                    picker.Empty();
                    Assert.Empty(Items(available));
                }
            });
        }

        [Fact]
        public void DblListViewUcMovesItemsWithTheirColumnsAndTellsTheHost()
        {
            Run(() =>
            {
                var picker = new DblListViewUc { Titel = "Brugere" };
                using (Show(picker))
                {
                    picker.Columns.Add(new ColumnHeader { Text = "Navn", Width = 120 });
                    picker.Columns.Add(new ColumnHeader { Text = "Nr", Width = 40 });
                    // `Init` runs after the columns are added and gives both list views the same
                    // two columns.
                    picker.Init();
                    var left = Field<SortListView.SortListView>(picker, "tilgangeligeLV");
                    var right = Field<SortListView.SortListView>(picker, "valgteLV");
                    Assert.Equal(new[] { "Navn", "Nr" }, right.Columns.Cast<ColumnHeader>().Select(c => c.Text));
                    Assert.Equal(2, left.Columns.Count);

                    // `AddLeft` returns the new row, so its second column can be filled.
                    picker.AddLeft("Bo").SubItems.Add("2");
                    picker.AddLeft("Anna").SubItems.Add("1");
                    var movedRight = new List<string>();
                    var movedLeft = new List<string>();
                    // The right-move callback sees 2 items still on the left, so it fires before
                    // `Bo` leaves the left list.
                    picker.OnItemMovedRight = (sender, item) => movedRight.Add(item.Text + " " + left.Items.Count);
                    picker.OnItemMovedLeft = (sender, item) => movedLeft.Add(item.Text);

                    picker.LeftItems[0].Selected = true;
                    Raise(left, "OnDoubleClick", EventArgs.Empty);
                    Assert.Equal(new[] { "Bo 2" }, movedRight);
                    Assert.Equal(new[] { "Anna" }, picker.LeftItems.Select(i => i.Text));
                    // The moved row keeps its sub-item "2".
                    Assert.Equal(new[] { "Bo", "2" }, picker.RightItems[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));

                    picker.LeftItems[0].Selected = true;
                    // Ctrl+Right moves the selection. `RightSortedItems` lists by text (`Anna`,
                    // `Bo`), while `RightItems` keeps insertion order, so `RightItems[0]` is still
                    // `Bo`.
                    Raise(left, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.Right));
                    Assert.Equal(new[] { "Anna", "Bo" }, picker.RightSortedItems.Select(i => i.Text));

                    picker.RightItems[0].Selected = true;
                    // Ctrl+Left moves `Bo` back and reports it through the left-move callback.
                    Raise(right, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.Left));
                    Assert.Equal(new[] { "Bo" }, movedLeft);
                    Assert.Equal(new[] { "Anna" }, picker.RightItems.Select(i => i.Text));

                    // `ClearMode.Items` removes the rows but keeps the columns.
                    picker.Clear(DblListViewUc.ClearMode.Items);
                    Assert.Equal(0, picker.LeftItems.Count + picker.RightItems.Count);
                    Assert.Equal(2, right.Columns.Count);
                }
            });
        }

        [Fact]
        public void DblListViewUcTakesAnItemDraggedFromTheOtherList()
        {
            Run(() =>
            {
                var picker = new DblListViewUc();
                using (Show(picker))
                {
                    var left = Field<SortListView.SortListView>(picker, "tilgangeligeLV");
                    var right = Field<SortListView.SortListView>(picker, "valgteLV");
                    var bo = picker.AddLeft("Bo");
                    bo.Selected = true;

                    // A press on the row arms the drag; the drop gets the text the drag starts with.
                    Raise(left, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, bo.Bounds.X + 2, bo.Bounds.Y + 2, 0));
                    Assert.True(Field<Timer>(picker, "timer1").Enabled);
                    var drop = new DragEventArgs(new DataObject(DataFormats.Text, picker.GetItemText(left)), 0, 0, 0, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
                    Assert.True(right.AllowDrop);
                    // After DragEnter and DragDrop, the drop's effect is `Move`, and the item has
                    // left the left list for the right one.
                    Raise(right, "OnDragEnter", drop);
                    Raise(right, "OnDragDrop", drop);

                    Assert.Equal(DragDropEffects.Move, drop.Effect);
                    Assert.Equal(new[] { "Bo" }, picker.RightItems.Select(i => i.Text));
                    Assert.Equal(0, picker.LeftItems.Count);
                }
            });
        }

        [Fact]
        public void DoubleListViewShowsColumnsAndReturnsTheChosenItems()
        {
            Run(() =>
            {
                var picker = new DoubleListView<Boligtype>();
                using (Show(picker))
                {
                    // `FieldName` selects the property for each column and `Caption` sets its
                    // header, so after `Fill` the `Ungdom` row reads "Ungdom", "2".
                    picker.Columns = new List<DoubleListView<Boligtype>.DisplayColumn>
                    {
                        new DoubleListView<Boligtype>.DisplayColumn { FieldName = "Navn", Caption = "Boligtype", Width = 100 },
                        new DoubleListView<Boligtype>.DisplayColumn { FieldName = "Nr", Caption = "Nr", Width = 40 }
                    };
                    picker.ItemsList = new List<Boligtype> { Familie, Ungdom, Ældre };
                    picker.Fill();
                    var available = Field<ListView>(picker, "availableItemsListBox");
                    Assert.Equal(new[] { "Boligtype", "Nr" }, available.Columns.Cast<ColumnHeader>().Select(c => c.Text));
                    Assert.Equal(new[] { "Ungdom", "2" }, available.Items[1].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));

                    // With `Ungdom` chosen, the available list holds `Familie` and `Ældre`, so
                    // index 1 below is `Ældre`.
                    picker.SelectedList = new List<Boligtype> { Ungdom };
                    Assert.Equal(new[] { Ungdom }, picker.SelectedList);

                    available.Items[1].Selected = true;
                    Field<SimpleButton>(picker, "addButton").PerformClick();
                    Assert.Equal(new[] { Ungdom, Ældre }, picker.SelectedList);

                    Field<SimpleButton>(picker, "removeAllButton").PerformClick();
                    Assert.Empty(picker.SelectedList);
                    // After Remove all, Add all returns every item in `ItemsList` order:
                    // `Familie`, `Ungdom`, `Ældre`.
                    Field<SimpleButton>(picker, "addAllButton").PerformClick();
                    Assert.Equal(new[] { Familie, Ungdom, Ældre }, picker.SelectedList);
                }
            });
        }
    }
}
