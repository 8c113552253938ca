using System;
using System.Collections.Generic;

namespace RennoBex
{
  partial class DblListViewUc
  {
    private DevExpress.XtraEditors.GroupControl TitelGB;
    private DevExpress.XtraEditors.GroupControl FraGB;
    private DevExpress.XtraEditors.GroupControl valgteGB;
    private SortListView.SortListView tilgangeligeLV;
    private SortListView.SortListView valgteLV;
    private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
    private DevExpress.XtraGrid.Views.Grid.GridView gridView2;
    private List<System.Windows.Forms.ListViewItem> _moves;
    private SortListView.SortListView _fromview;

    /// <summary>The columns of both lists; Init copies them in.</summary>
    public SortListView.SortlvColumnHeaders Columns { get; set; }

    /// <summary>Called with the item, while it is still in its list, when it moves to the left list.</summary>
    public Action<object, System.Windows.Forms.ListViewItem> OnItemMovedLeft;

    /// <summary>Called with the item, while it is still in its list, when it moves to the right list.</summary>
    public Action<object, System.Windows.Forms.ListViewItem> OnItemMovedRight;
  }
}
