using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SortListView
{
    /// <summary>
    /// A ListView whose items are ListViewItems. It is not built on a grid, so GetGridView gives the list
    /// itself, whose hit test sees its rows.
    /// </summary>
    public class SortListView : ListView, ISupportInitialize
    {
        public SortListView(IContainer container)
        {
            container?.Add(this);
            Items = new GridItems(base.Items);
        }

        public bool ColumnAutoWidth { get; set; }

        public new GridItems Items { get; }

        /// <summary>A copy of the items in the order of their text.</summary>
        public GridItems SortedItems => new GridItems(Items.OrderBy(i => i.Text).ToList());

        public SortListView GetGridView() { return this; }

        /// <summary>A point on an item is in a row and in its cell.</summary>
        public ListHitInfo CalcHitInfo(Point point)
        {
            var onItem = GetItemAt(point.X, point.Y) != null;
            return new ListHitInfo { InRow = onItem, InRowCell = onItem };
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>The items of a SortListView, or a detached list of them.</summary>
    public class GridItems : IEnumerable<ListViewItem>
    {
        private readonly IList _items;

        internal GridItems(IList items) { _items = items; }

        public int Count => _items.Count;
        public ListViewItem this[int index] => (ListViewItem)_items[index];

        public ListViewItem Add(string text)
        {
            var item = new ListViewItem(text);
            _items.Add(item);
            return item;
        }

        public void Remove(ListViewItem item) { _items.Remove(item); }
        public void Clear() { _items.Clear(); }

        public IEnumerator<ListViewItem> GetEnumerator() { return _items.Cast<ListViewItem>().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SortlvColumnHeaders : List<ColumnHeader> { }

    /// <summary>Where a point falls on a SortListView.</summary>
    public class ListHitInfo
    {
        public bool InRow { get; set; }
        public bool InRowCell { get; set; }
    }
}
