/*
 * Shows two lists side by side, a left list of available items and a right list of chosen items,
 * and moves items between them by double-click, Ctrl+arrow keys or drag and drop. Every move ends
 * in MoveSelectedItems, which copies each item in the shared _moves list into the target list,
 * raises OnItemMovedRight or OnItemMovedLeft, then removes the item from its source. A drag needs
 * three steps: a press on a row, a timer tick that arms that list, then a mouse move. The move
 * records the selection and its source list through GetItemText, and a drop on the other list
 * consumes that record. Init must run after the captions and Columns are set, because only Titel
 * shows its new value as soon as it is assigned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid.Views.Grid;
using SortListView;

namespace RennoBex
{
  public partial class DblListViewUc : UserControl
  {
    /// <summary>
    /// Chooses what Clear removes from both lists: their columns, their items, or both.
    /// </summary>
    public enum ClearMode
    {
      Columns,
      Items,
      All
    }

    /// <summary>
    /// Defaults must run after InitializeComponent, because the Titel setter writes to TitelGB,
    /// which InitializeComponent creates. The empty callbacks let MoveSelectedItems raise them
    /// without a null check.
    /// </summary>
    public DblListViewUc()
    {
      Columns = new SortlvColumnHeaders();
      _moves = new List<ListViewItem>();
      OnItemMovedLeft = (c, e) => { };
      OnItemMovedRight = (c, e) => { };
      InitializeComponent();
      Defaults();
      Init();
    }

    private string _vTitel = "";
    /// <summary>
    /// Set by timer1's tick after a press on a row of the left list; while it is set, the next
    /// mouse move there starts a drag. _lv2Mdown does the same for the right list with timer2.
    /// </summary>
    private bool _lv1Mdown;
    private bool _lv2Mdown;
    /// <summary>
    /// Unlike Fra and Til, setting Titel updates the outer group caption at once.
    /// </summary>
    public string Titel
    {
      get { return _vTitel; }
      set
      {
        _vTitel = value;
        TitelGB.Text = _vTitel;
      }
    }
    public string Fra { get; set; }
    public string Til { get; set; }
    public ListViewItem AddLeft(string aCaption)
    {
      return tilgangeligeLV.Items.Add(aCaption);
    }
    public ListViewItem AddRight(string aCaption)
    {
      return valgteLV.Items.Add(aCaption);
    }

    public GridItems LeftItems
    {
      get { return tilgangeligeLV.Items; }
    }

    public GridItems RightItems
    {
      get { return valgteLV.Items; }
    }
    public GridItems RightSortedItems
    {
      get { return valgteLV.SortedItems; }
    }

    private void Defaults()
    {
      Titel = "Titel";
      Fra = "Tilgængelige";
      Til = "Valgte";
    }
    /// <summary>
    /// Sets remaining properties of the Form.
    /// </summary>
    public void Init()
    {
      TitelGB.Text = Titel;
      FraGB.Text = Fra;
      valgteGB.Text = Til;
      // Clearing first keeps repeated calls from adding the columns twice, and both lists end up
      // with identical texts and widths.
      valgteLV.Columns.Clear();
      tilgangeligeLV.Columns.Clear();
      foreach (ColumnHeader ch in Columns)
      {
        valgteLV.Columns.Add(ch.Text).Width = ch.Width;
        tilgangeligeLV.Columns.Add(ch.Text).Width = ch.Width;
      }
    }

    private void TilgangeligeLvKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Control)
      {
        // Handled stops the list from also acting on the arrow key.
        if (e.KeyCode == Keys.Right)
        {
          FindAndMoveSelectedItems(tilgangeligeLV, valgteLV);
          e.Handled = true;
        }
      }
    }
    bool IsOnRow(SortListView.SortListView sortListView, MouseEventArgs e)
    {
      try
      {
        // A null view makes the property access throw, and the catch turns that into false, so a
        // press there arms no drag.
        var sortlvHitInfo = sortListView.GetGridView()?.CalcHitInfo(new Point(e.X, e.Y));
        return sortlvHitInfo.InRow || sortlvHitInfo.InRowCell;
      }
      catch (Exception)
      {
        return false;
      }
      
    }
    private void TilgangeligeLvMouseDown(object sender, MouseEventArgs e)
    {
      // Stopping first restarts the hold delay on every press. The timer runs only if the press
      // landed on a row.
      timer1.Stop();
      timer1.Enabled = IsOnRow(tilgangeligeLV, e);
    }
    private void TilgangeligeLvMouseMove(object sender, MouseEventArgs e)
    {
      if (!_lv1Mdown) return;
      if (e.Button == MouseButtons.Right) return;
      var txt = GetItemText(tilgangeligeLV);
      // With no selection there is nothing to drag, and the list stays armed.
      if (txt == "") return;
      // The press is spent once its drag starts, so a mouse move that comes before the drop starts
      // no second drag. The drag starts when the list is done with this move: after this handler,
      // Mono's list still looks up the pressed row, which the drop may have removed.
      TilgangeligeLvMouseUp(sender, e);
      BeginInvoke(new Action(() => tilgangeligeLV.DoDragDrop(txt, DragDropEffects.Copy | DragDropEffects.Move)));

    }

    /// <summary>
    /// Shared MouseUp handler of both lists. A release before the tick disables the timers and
    /// flags, so the press stays a plain click.
    /// </summary>
    private void TilgangeligeLvMouseUp(object sender, MouseEventArgs e)
    {
      timer1.Enabled = false;
      timer2.Enabled = false;
      _lv2Mdown = false;
      _lv1Mdown = false;
    }

    private void TilgangeligeLvDragDrop(object sender, DragEventArgs e)
    {
      // A drop back onto its own list moves nothing. Otherwise the items that GetItemText recorded
      // in _moves move here from the right list.
      if (_fromview == tilgangeligeLV) return;
      MoveSelectedItems(valgteLV, tilgangeligeLV);
      _lv1Mdown = false;
      _lv2Mdown = false;
    }

    private void TilgangeligeLvDragEnter(object sender, DragEventArgs e)
    {
      // Only text data, which GetItemText supplies, is accepted, and always as a move.
      e.Effect = e.Data.GetDataPresent(DataFormats.Text) ? DragDropEffects.Move : DragDropEffects.None;
    }

    private void ValgteLvDragDrop(object sender, DragEventArgs e)
    {
      // Mirrors the left list's drop: the recorded items move here from the left list unless the
      // drag began in this list.
      if (_fromview == valgteLV) return;
      MoveSelectedItems(tilgangeligeLV, valgteLV);
      _lv2Mdown = false;
      _lv1Mdown = false;
    }

    private void ValgteLvDragEnter(object sender, DragEventArgs e)
    {
      e.Effect = e.Data.GetDataPresent(DataFormats.Text) ? DragDropEffects.Move : DragDropEffects.None;
    }

    private void ValgteLvKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Control)
      {
        if (e.KeyCode == Keys.Left)
        {
          FindAndMoveSelectedItems(valgteLV, tilgangeligeLV);
          e.Handled = true;
        }
      }
    }

    private void ValgteLvMouseDown(object sender, MouseEventArgs e)
    {
      timer2.Stop();
      timer2.Enabled = IsOnRow(valgteLV, e);
    }

    private void ValgteLvMouseMove(object sender, MouseEventArgs e)
    {
      if (!_lv2Mdown) return;
      if (e.Button == MouseButtons.Right) return;
      var txt = GetItemText(valgteLV);
      if (txt == "") return;
      TilgangeligeLvMouseUp(sender, e);
      BeginInvoke(new Action(() => valgteLV.DoDragDrop(txt, DragDropEffects.Copy | DragDropEffects.Move)));
    }

    /// <summary>
    /// Records the selection in _moves and lview as the drag source. It then joins the first
    /// selected item's subitem texts with commas, so subitems "A" and "B" give "A,B". With no
    /// selection it still records lview, leaves _moves empty and returns "".
    /// </summary>
    public string GetItemText(SortListView.SortListView lview)
    {
      _moves.Clear();
      _fromview = lview;
      foreach (ListViewItem element in lview.SelectedItems)
      {
        _moves.Add(element);
      }

      var i = lview.SelectedItems.Count;
      if (i <= 0) return "";
      var iter = lview.SelectedItems.GetEnumerator();
      iter.MoveNext();
      var firstitem = (ListViewItem)iter.Current;
      var text = "";
      for (var e = 0; e < firstitem.SubItems.Count; e++) text = text + (firstitem.SubItems[e].Text + ",");
      // Drops the comma added after the last subitem.
      text = text.Substring(0, text.Length - 1);
      return text;
    }

    private void ValgteLvDoubleClick(object sender, EventArgs e)
    {
      FindAndMoveSelectedItems(valgteLV, tilgangeligeLV);
    }

    private void TilgangeligeLvDoubleClick(object sender, EventArgs e)
    {
      FindAndMoveSelectedItems(tilgangeligeLV, valgteLV);
    }

    private void FindAndMoveSelectedItems(SortListView.SortListView from, SortListView.SortListView to)
    {
      if (from.SelectedItems.Count > 0)
      {
        // MoveSelectedItems reads only _moves. Walking SelectedItems itself would fail, since that
        // collection changes as items are deselected and removed.
        _moves.Clear();
        foreach (ListViewItem element in from.SelectedItems)
        {
          _moves.Add(element);
        }

        MoveSelectedItems(@from, to);
        _moves.Clear();
      }
    }

    /// <summary>
    /// The first subitem text becomes the new item's caption and the rest become its subitems. The
    /// callback fires before the original is removed, so the handler still finds it in its source
    /// list. Drawing resumes in finally even if a callback throws.
    /// </summary>
    private void MoveSelectedItems(SortListView.SortListView @from, SortListView.SortListView to)
    {
      tilgangeligeLV.BeginUpdate();
      valgteLV.BeginUpdate();
      try
      {
        foreach (ListViewItem it in _moves)
        {
          var newele = to.Items.Add(it.SubItems[0].Text);
          for (var i = 1; i < it.SubItems.Count; i++)
          {
            newele.SubItems.Add(it.SubItems[i].Text);
          }

          it.Selected = false;
          // A move out of the left list counts as a move right.
          if (from == tilgangeligeLV)
          {
            OnItemMovedRight(this, it);
          }
          else
          {
            OnItemMovedLeft(this, it);
          }

          from.Items.Remove(it);
        }
      }
      finally
      {
        tilgangeligeLV.EndUpdate();
        valgteLV.EndUpdate();
      }
      // A tick still pending from the press can no longer arm a drag after the move.
      timer1.Stop();
      timer2.Stop();
    }

    private IContainer components = null;
    private void Timer1Tick(object sender, EventArgs e)
    {
      // The press has lasted one tick, so the next mouse move over the left list may start a drag.
      _lv1Mdown = true;
    }

    private void Timer2Tick(object sender, EventArgs e)
    {
      _lv2Mdown = true;
    }

    public void BeginUpdate()
    {
      tilgangeligeLV.BeginUpdate();
      valgteLV.BeginUpdate();
    }
    public void EndUpdate()
    {
      tilgangeligeLV.EndUpdate();
      valgteLV.EndUpdate();
    }

    public void Clear(ClearMode mode)
    {
      // Columns is left untouched, so Init can rebuild the cleared columns.
      if (new[] { ClearMode.Columns, ClearMode.All }.Contains(mode))
      {
        valgteLV.Columns.Clear();
        tilgangeligeLV.Columns.Clear();
      }
      if (new[] { ClearMode.Items, ClearMode.All }.Contains(mode))
      {
        valgteLV.Items.Clear();
        tilgangeligeLV.Items.Clear();
      }
    }
    
    protected override void Dispose(bool disposing)
    {
      // The timers and the tooltip were created with this container, so they are disposed with it.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Kræves til designerunderstøttelse - ændr ikke
    /// indholdet af denne metode med kodeeditoren.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.TitelGB = new DevExpress.XtraEditors.GroupControl();
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.FraGB = new DevExpress.XtraEditors.GroupControl();
      this.tilgangeligeLV = new SortListView.SortListView(this.components);
      this.valgteGB = new DevExpress.XtraEditors.GroupControl();
      this.valgteLV = new SortListView.SortListView(this.components);
      this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
      this.gridView2 = new DevExpress.XtraGrid.Views.Grid.GridView();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.timer1 = new System.Windows.Forms.Timer(this.components);
      this.timer2 = new System.Windows.Forms.Timer(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.TitelGB)).BeginInit();
      this.TitelGB.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.FraGB)).BeginInit();
      this.FraGB.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.tilgangeligeLV)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.valgteGB)).BeginInit();
      this.valgteGB.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.valgteLV)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridView2)).BeginInit();
      this.SuspendLayout();
      // 
      // TitelGB
      // 
      this.TitelGB.Appearance.ForeColor = System.Drawing.Color.Black;
      this.TitelGB.Appearance.Options.UseForeColor = true;
      this.TitelGB.Controls.Add(this.splitContainer1);
      this.TitelGB.Dock = System.Windows.Forms.DockStyle.Fill;
      this.TitelGB.Location = new System.Drawing.Point(0, 0);
      this.TitelGB.Name = "TitelGB";
      this.TitelGB.Size = new System.Drawing.Size(729, 427);
      this.TitelGB.TabIndex = 3;
      this.TitelGB.Text = "Bruger";
      // 
      // splitContainer1
      // 
      this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainer1.Location = new System.Drawing.Point(2, 20);
      this.splitContainer1.Name = "splitContainer1";
      // 
      // splitContainer1.Panel1
      // 
      this.splitContainer1.Panel1.Controls.Add(this.FraGB);
      // 
      // splitContainer1.Panel2
      // 
      this.splitContainer1.Panel2.Controls.Add(this.valgteGB);
      this.splitContainer1.Size = new System.Drawing.Size(725, 405);
      this.splitContainer1.SplitterDistance = 369;
      this.splitContainer1.TabIndex = 0;
      // 
      // FraGB
      // 
      this.FraGB.Appearance.ForeColor = System.Drawing.Color.Black;
      this.FraGB.Appearance.Options.UseForeColor = true;
      this.FraGB.Controls.Add(this.tilgangeligeLV);
      this.FraGB.Dock = System.Windows.Forms.DockStyle.Fill;
      this.FraGB.Location = new System.Drawing.Point(0, 0);
      this.FraGB.Name = "FraGB";
      this.FraGB.Size = new System.Drawing.Size(369, 405);
      this.FraGB.TabIndex = 0;
      this.FraGB.Text = "Tilgængelige";
      // 
      // tilgangeligeLV
      // 
      this.tilgangeligeLV.Activation = System.Windows.Forms.ItemActivation.Standard;
      this.tilgangeligeLV.AllowDrop = true;
      this.tilgangeligeLV.ColumnAutoWidth = true;
      this.tilgangeligeLV.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tilgangeligeLV.FullRowSelect = false;
      this.tilgangeligeLV.GridLines = false;
      this.tilgangeligeLV.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
      this.tilgangeligeLV.HideSelection = false;
      this.tilgangeligeLV.Location = new System.Drawing.Point(2, 20);
      this.tilgangeligeLV.MultiSelect = false;
      this.tilgangeligeLV.Name = "tilgangeligeLV";
      this.tilgangeligeLV.Size = new System.Drawing.Size(365, 383);
      this.tilgangeligeLV.Sorting = System.Windows.Forms.SortOrder.None;
      this.tilgangeligeLV.TabIndex = 0;
      this.tilgangeligeLV.UseCompatibleStateImageBehavior = false;
      this.tilgangeligeLV.View = System.Windows.Forms.View.LargeIcon;
      this.tilgangeligeLV.DoubleClick += new System.EventHandler(this.TilgangeligeLvDoubleClick);
      this.tilgangeligeLV.DragDrop += new System.Windows.Forms.DragEventHandler(this.TilgangeligeLvDragDrop);
      this.tilgangeligeLV.DragEnter += new System.Windows.Forms.DragEventHandler(this.TilgangeligeLvDragEnter);
      this.tilgangeligeLV.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TilgangeligeLvKeyDown);
      this.tilgangeligeLV.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TilgangeligeLvMouseDown);
      this.tilgangeligeLV.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TilgangeligeLvMouseMove);
      this.tilgangeligeLV.MouseUp += new System.Windows.Forms.MouseEventHandler(this.TilgangeligeLvMouseUp);
      // 
      // valgteGB
      // 
      this.valgteGB.Appearance.ForeColor = System.Drawing.Color.Black;
      this.valgteGB.Appearance.Options.UseForeColor = true;
      this.valgteGB.Controls.Add(this.valgteLV);
      this.valgteGB.Dock = System.Windows.Forms.DockStyle.Fill;
      this.valgteGB.Location = new System.Drawing.Point(0, 0);
      this.valgteGB.Name = "valgteGB";
      this.valgteGB.Size = new System.Drawing.Size(352, 405);
      this.valgteGB.TabIndex = 0;
      this.valgteGB.Text = "Valgte";
      // 
      // valgteLV
      // 
      this.valgteLV.Activation = System.Windows.Forms.ItemActivation.Standard;
      this.valgteLV.AllowDrop = true;
      this.valgteLV.ColumnAutoWidth = true;
      this.valgteLV.Dock = System.Windows.Forms.DockStyle.Fill;
      this.valgteLV.FullRowSelect = false;
      this.valgteLV.GridLines = false;
      this.valgteLV.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
      this.valgteLV.HideSelection = false;
      this.valgteLV.Location = new System.Drawing.Point(2, 20);
      this.valgteLV.MultiSelect = false;
      this.valgteLV.Name = "valgteLV";
      this.valgteLV.Size = new System.Drawing.Size(348, 383);
      this.valgteLV.Sorting = System.Windows.Forms.SortOrder.None;
      this.valgteLV.TabIndex = 0;
      this.valgteLV.UseCompatibleStateImageBehavior = false;
      this.valgteLV.View = System.Windows.Forms.View.LargeIcon;
      this.valgteLV.DoubleClick += new System.EventHandler(this.ValgteLvDoubleClick);
      this.valgteLV.DragDrop += new System.Windows.Forms.DragEventHandler(this.ValgteLvDragDrop);
      this.valgteLV.DragEnter += new System.Windows.Forms.DragEventHandler(this.ValgteLvDragEnter);
      this.valgteLV.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ValgteLvKeyDown);
      this.valgteLV.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ValgteLvMouseDown);
      this.valgteLV.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ValgteLvMouseMove);
      this.valgteLV.MouseUp += new System.Windows.Forms.MouseEventHandler(this.TilgangeligeLvMouseUp);
      // 
      // gridView1
      // 
      this.gridView1.Name = "gridView1";
      this.gridView1.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
      this.gridView1.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
      this.gridView1.OptionsBehavior.AllowIncrementalSearch = true;
      this.gridView1.OptionsBehavior.AutoSelectAllInEditor = false;
      this.gridView1.OptionsBehavior.Editable = false;
      this.gridView1.OptionsBehavior.ReadOnly = true;
      this.gridView1.OptionsCustomization.AllowColumnMoving = false;
      this.gridView1.OptionsCustomization.AllowFilter = false;
      this.gridView1.OptionsCustomization.AllowGroup = false;
      this.gridView1.OptionsCustomization.AllowQuickHideColumns = false;
      this.gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
      this.gridView1.OptionsSelection.MultiSelect = true;
      this.gridView1.OptionsView.ShowGroupPanel = false;
      // 
      // gridView2
      // 
      this.gridView2.Name = "gridView2";
      this.gridView2.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
      this.gridView2.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
      this.gridView2.OptionsBehavior.AllowIncrementalSearch = true;
      this.gridView2.OptionsBehavior.AutoSelectAllInEditor = false;
      this.gridView2.OptionsBehavior.Editable = false;
      this.gridView2.OptionsBehavior.ReadOnly = true;
      this.gridView2.OptionsCustomization.AllowColumnMoving = false;
      this.gridView2.OptionsCustomization.AllowFilter = false;
      this.gridView2.OptionsCustomization.AllowGroup = false;
      this.gridView2.OptionsCustomization.AllowQuickHideColumns = false;
      this.gridView2.OptionsSelection.EnableAppearanceFocusedCell = false;
      this.gridView2.OptionsSelection.MultiSelect = true;
      this.gridView2.OptionsView.ShowGroupPanel = false;
      // 
      // timer1
      // 
      this.timer1.Tick += new System.EventHandler(this.Timer1Tick);
      // 
      // timer2
      // 
      this.timer2.Tick += new System.EventHandler(this.Timer2Tick);
      // 
      // DblListViewUc
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.TitelGB);
      this.Name = "DblListViewUc";
      this.Size = new System.Drawing.Size(729, 427);
      ((System.ComponentModel.ISupportInitialize)(this.TitelGB)).EndInit();
      this.TitelGB.ResumeLayout(false);
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
      this.splitContainer1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.FraGB)).EndInit();
      this.FraGB.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.tilgangeligeLV)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.valgteGB)).EndInit();
      this.valgteGB.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.valgteLV)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridView2)).EndInit();
      this.ResumeLayout(false);

    }
    private SplitContainer splitContainer1;
    private ToolTip toolTip1;
    private Timer timer1;
    private Timer timer2;
  }
    #endregion
  }
