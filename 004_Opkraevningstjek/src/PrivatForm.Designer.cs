namespace Opkraevningstjek
{
	partial class PrivatForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrivatForm));
			DevExpress.Utils.SuperToolTip superToolTip1 = new DevExpress.Utils.SuperToolTip();
			DevExpress.Utils.ToolTipTitleItem toolTipTitleItem1 = new DevExpress.Utils.ToolTipTitleItem();
			DevExpress.Utils.ToolTipItem toolTipItem1 = new DevExpress.Utils.ToolTipItem();
			DevExpress.Utils.SuperToolTip superToolTip2 = new DevExpress.Utils.SuperToolTip();
			DevExpress.Utils.ToolTipTitleItem toolTipTitleItem2 = new DevExpress.Utils.ToolTipTitleItem();
			DevExpress.Utils.ToolTipItem toolTipItem2 = new DevExpress.Utils.ToolTipItem();
			this.ribbon = new DevExpress.XtraBars.Ribbon.RibbonControl();
			this.barButtonItem1 = new DevExpress.XtraBars.BarButtonItem();
			this.aaredt = new DevExpress.XtraBars.BarEditItem();
			this.repositoryItemTextEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.barButtonItem2 = new DevExpress.XtraBars.BarButtonItem();
			this.maanededt = new DevExpress.XtraBars.BarEditItem();
			this.repositoryItemImageComboBox1 = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
			this.selskabCb = new DevExpress.XtraBars.BarEditItem();
			this.selskabercb = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
			this.ejendomNrcb = new DevExpress.XtraBars.BarEditItem();
			this.ejendomcb = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
			this.barButtonItem4 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem5 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem6 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem7 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem8 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem9 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem10 = new DevExpress.XtraBars.BarButtonItem();
			this.statuslbl = new DevExpress.XtraBars.BarStaticItem();
			this.godkendbtn = new DevExpress.XtraBars.BarButtonItem();
			this.fjerngodkendbtn = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem11 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem12 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem13 = new DevExpress.XtraBars.BarButtonItem();
			this.totalchk = new DevExpress.XtraBars.BarEditItem();
			this.repositoryItemCheckEdit3 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.barButtonItem14 = new DevExpress.XtraBars.BarButtonItem();
			this.executinglbl = new DevExpress.XtraBars.BarStaticItem();
			this.layoutcbe = new DevExpress.XtraBars.BarEditItem();
			this.layoutcb = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
			this.barButtonItem15 = new DevExpress.XtraBars.BarButtonItem();
			this.autopaatrykchk = new DevExpress.XtraBars.BarEditItem();
			this.repositoryItemCheckEdit4 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.barButtonItem3 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem16 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem17 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem18 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem19 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem20 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem24 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem25 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem26 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem27 = new DevExpress.XtraBars.BarButtonItem();
			this.barLinkContainerItem1 = new DevExpress.XtraBars.BarLinkContainerItem();
			this.bagudedt = new DevExpress.XtraBars.BarEditItem();
			this.repositoryItemImageComboBox3 = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
			this.boligtype = new DevExpress.XtraBars.BarEditItem();
			this.administratorcb = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
			this.administratoredt = new DevExpress.XtraBars.BarEditItem();
			this.repositoryItemImageComboBox2 = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
			this.hentmedforfaldchk = new DevExpress.XtraBars.BarCheckItem();
			this.boligtypespec = new DevExpress.XtraBars.BarCheckItem();
			this.grupperterminer = new DevExpress.XtraBars.BarCheckItem();
			this.ribbonPage1 = new DevExpress.XtraBars.Ribbon.RibbonPage();
			this.ribbonPageGroup1 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
			this.funktionergrp = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
			this.kommentarrpg = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
			this.ribbonPageGroup2 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
			this.ribbonPageGroup3 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
			this.datagb = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
			this.repositoryItemDateEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
			this.repositoryItemDateEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
			this.repositoryItemTextEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemComboBox1 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			this.repositoryItemLookUpEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
			this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.repositoryItemCheckEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.lmltypecb = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
			this.repositoryItemButtonEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
			this.medforfaldchk = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.ribbonStatusBar = new DevExpress.XtraBars.Ribbon.RibbonStatusBar();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.infotimer = new System.Windows.Forms.Timer(this.components);
			this.layoutloadtimer = new System.Windows.Forms.Timer(this.components);
			this.progresspanel = new DevExpress.XtraEditors.PanelControl();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.progressPanel1 = new DevExpress.XtraWaitForm.ProgressPanel();
			this.saveDataDialog = new System.Windows.Forms.SaveFileDialog();
			this.openDataDialog = new System.Windows.Forms.OpenFileDialog();
			this.datagc = new DevExpress.XtraGrid.GridControl();
			this.datagv = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridView();
			((System.ComponentModel.ISupportInitialize)(this.ribbon)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.selskabercb)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ejendomcb)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutcb)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.administratorcb)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemDateEdit1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemDateEdit1.CalendarTimeProperties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemDateEdit2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemDateEdit2.CalendarTimeProperties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemLookUpEdit1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lmltypecb)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemButtonEdit2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.medforfaldchk)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.progresspanel)).BeginInit();
			this.progresspanel.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.datagc)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.datagv)).BeginInit();
			this.SuspendLayout();
			// 
			// ribbon
			// 
			this.ribbon.AutoSizeItems = true;
			this.ribbon.ExpandCollapseItem.Id = 0;
			this.ribbon.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.ribbon.ExpandCollapseItem,
            this.ribbon.SearchEditItem,
            this.barButtonItem1,
            this.aaredt,
            this.barButtonItem2,
            this.maanededt,
            this.selskabCb,
            this.ejendomNrcb,
            this.barButtonItem4,
            this.barButtonItem5,
            this.barButtonItem6,
            this.barButtonItem7,
            this.barButtonItem8,
            this.barButtonItem9,
            this.barButtonItem10,
            this.statuslbl,
            this.godkendbtn,
            this.fjerngodkendbtn,
            this.barButtonItem11,
            this.barButtonItem12,
            this.barButtonItem13,
            this.totalchk,
            this.barButtonItem14,
            this.executinglbl,
            this.layoutcbe,
            this.barButtonItem15,
            this.autopaatrykchk,
            this.barButtonItem3,
            this.barButtonItem16,
            this.barButtonItem17,
            this.barButtonItem18,
            this.barButtonItem19,
            this.barButtonItem20,
            this.barButtonItem24,
            this.barButtonItem25,
            this.barButtonItem26,
            this.barButtonItem27,
            this.barLinkContainerItem1,
            this.bagudedt,
            this.boligtype,
            this.administratoredt,
            this.hentmedforfaldchk,
            this.boligtypespec,
            this.grupperterminer});
			this.ribbon.Location = new System.Drawing.Point(0, 0);
			this.ribbon.MaxItemId = 58;
			this.ribbon.Name = "ribbon";
			this.ribbon.Pages.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPage[] {
            this.ribbonPage1});
			this.ribbon.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemDateEdit1,
            this.repositoryItemDateEdit2,
            this.repositoryItemTextEdit1,
            this.repositoryItemTextEdit2,
            this.repositoryItemComboBox1,
            this.repositoryItemImageComboBox1,
            this.selskabercb,
            this.ejendomcb,
            this.repositoryItemLookUpEdit1,
            this.repositoryItemCheckEdit1,
            this.repositoryItemCheckEdit2,
            this.repositoryItemCheckEdit3,
            this.layoutcb,
            this.repositoryItemCheckEdit4,
            this.lmltypecb,
            this.repositoryItemImageComboBox3,
            this.administratorcb,
            this.repositoryItemButtonEdit2,
            this.medforfaldchk,
            this.repositoryItemImageComboBox2});
			this.ribbon.ShowApplicationButton = DevExpress.Utils.DefaultBoolean.False;
			this.ribbon.ShowDisplayOptionsMenuButton = DevExpress.Utils.DefaultBoolean.False;
			this.ribbon.ShowExpandCollapseButton = DevExpress.Utils.DefaultBoolean.False;
			this.ribbon.ShowPageHeadersMode = DevExpress.XtraBars.Ribbon.ShowPageHeadersMode.ShowOnMultiplePages;
			this.ribbon.ShowToolbarCustomizeItem = false;
			this.ribbon.Size = new System.Drawing.Size(1290, 122);
			this.ribbon.StatusBar = this.ribbonStatusBar;
			this.ribbon.Toolbar.ShowCustomizeItem = false;
			this.ribbon.Merge += new DevExpress.XtraBars.Ribbon.RibbonMergeEventHandler(this.ribbon_Merge);
			// 
			// barButtonItem1
			// 
			this.barButtonItem1.Caption = "Hent\r\ndata";
			this.barButtonItem1.Id = 3;
			this.barButtonItem1.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem1.ImageOptions.SvgImage")));
			this.barButtonItem1.Name = "barButtonItem1";
			toolTipTitleItem1.Text = "Hent data";
			toolTipItem1.LeftIndent = 6;
			toolTipItem1.Text = "Henter data for valgte afgrænsning";
			superToolTip1.Items.Add(toolTipTitleItem1);
			superToolTip1.Items.Add(toolTipItem1);
			this.barButtonItem1.SuperTip = superToolTip1;
			this.barButtonItem1.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem1_ItemClick);
			// 
			// aaredt
			// 
			this.aaredt.Caption = "År            ";
			this.aaredt.Edit = this.repositoryItemTextEdit1;
			this.aaredt.EditWidth = 80;
			this.aaredt.Id = 4;
			this.aaredt.Name = "aaredt";
			// 
			// repositoryItemTextEdit1
			// 
			this.repositoryItemTextEdit1.AutoHeight = false;
			this.repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
			// 
			// barButtonItem2
			// 
			this.barButtonItem2.Caption = "Gem";
			this.barButtonItem2.Id = 7;
			this.barButtonItem2.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem2.ImageOptions.SvgImage")));
			this.barButtonItem2.Name = "barButtonItem2";
			this.barButtonItem2.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem2_ItemClick);
			// 
			// maanededt
			// 
			this.maanededt.Caption = "Måned     ";
			this.maanededt.Edit = this.repositoryItemImageComboBox1;
			this.maanededt.EditWidth = 80;
			this.maanededt.Id = 9;
			this.maanededt.Name = "maanededt";
			// 
			// repositoryItemImageComboBox1
			// 
			this.repositoryItemImageComboBox1.AutoHeight = false;
			this.repositoryItemImageComboBox1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.repositoryItemImageComboBox1.Name = "repositoryItemImageComboBox1";
			// 
			// selskabCb
			// 
			this.selskabCb.Caption = "Selskab         ";
			this.selskabCb.Edit = this.selskabercb;
			this.selskabCb.EditWidth = 250;
			this.selskabCb.Id = 10;
			this.selskabCb.Name = "selskabCb";
			// 
			// selskabercb
			// 
			this.selskabercb.AutoHeight = false;
			this.selskabercb.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.selskabercb.Name = "selskabercb";
			this.selskabercb.SelectedIndexChanged += new System.EventHandler(this.selskabercb_SelectedIndexChanged);
			// 
			// ejendomNrcb
			// 
			this.ejendomNrcb.Caption = "Ejendom       ";
			this.ejendomNrcb.Edit = this.ejendomcb;
			this.ejendomNrcb.EditWidth = 250;
			this.ejendomNrcb.Id = 11;
			this.ejendomNrcb.Name = "ejendomNrcb";
			// 
			// ejendomcb
			// 
			this.ejendomcb.AutoHeight = false;
			this.ejendomcb.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.ejendomcb.Name = "ejendomcb";
			// 
			// barButtonItem4
			// 
			this.barButtonItem4.Caption = "Excel";
			this.barButtonItem4.Id = 13;
			this.barButtonItem4.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem4.ImageOptions.Image")));
			this.barButtonItem4.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem4.ImageOptions.LargeImage")));
			this.barButtonItem4.Name = "barButtonItem4";
			this.barButtonItem4.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem4_ItemClick);
			// 
			// barButtonItem5
			// 
			this.barButtonItem5.Caption = "Pdf";
			this.barButtonItem5.Id = 14;
			this.barButtonItem5.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem5.ImageOptions.Image")));
			this.barButtonItem5.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem5.ImageOptions.LargeImage")));
			this.barButtonItem5.Name = "barButtonItem5";
			this.barButtonItem5.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem5_ItemClick);
			// 
			// barButtonItem6
			// 
			this.barButtonItem6.Caption = "Rtf";
			this.barButtonItem6.Id = 15;
			this.barButtonItem6.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem6.ImageOptions.Image")));
			this.barButtonItem6.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem6.ImageOptions.LargeImage")));
			this.barButtonItem6.Name = "barButtonItem6";
			this.barButtonItem6.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem6_ItemClick);
			// 
			// barButtonItem7
			// 
			this.barButtonItem7.Caption = "Vis udskrift";
			this.barButtonItem7.Id = 16;
			this.barButtonItem7.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem7.ImageOptions.SvgImage")));
			this.barButtonItem7.Name = "barButtonItem7";
			this.barButtonItem7.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem7_ItemClick);
			// 
			// barButtonItem8
			// 
			this.barButtonItem8.Caption = "Udskriv";
			this.barButtonItem8.Id = 17;
			this.barButtonItem8.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem8.ImageOptions.SvgImage")));
			this.barButtonItem8.Name = "barButtonItem8";
			this.barButtonItem8.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem8_ItemClick);
			// 
			// barButtonItem9
			// 
			this.barButtonItem9.Caption = "Html";
			this.barButtonItem9.Id = 18;
			this.barButtonItem9.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem9.ImageOptions.Image")));
			this.barButtonItem9.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem9.ImageOptions.LargeImage")));
			this.barButtonItem9.Name = "barButtonItem9";
			this.barButtonItem9.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem9_ItemClick);
			// 
			// barButtonItem10
			// 
			this.barButtonItem10.Caption = "Word";
			this.barButtonItem10.Id = 19;
			this.barButtonItem10.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("barButtonItem10.ImageOptions.Image")));
			this.barButtonItem10.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("barButtonItem10.ImageOptions.LargeImage")));
			this.barButtonItem10.Name = "barButtonItem10";
			this.barButtonItem10.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem10_ItemClick);
			// 
			// statuslbl
			// 
			this.statuslbl.Id = 20;
			this.statuslbl.Name = "statuslbl";
			// 
			// godkendbtn
			// 
			this.godkendbtn.Caption = "Godkend";
			this.godkendbtn.Id = 21;
			this.godkendbtn.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("godkendbtn.ImageOptions.SvgImage")));
			this.godkendbtn.Name = "godkendbtn";
			this.godkendbtn.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem11_ItemClick);
			// 
			// fjerngodkendbtn
			// 
			this.fjerngodkendbtn.Caption = "Fjern";
			this.fjerngodkendbtn.Id = 22;
			this.fjerngodkendbtn.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("fjerngodkendbtn.ImageOptions.SvgImage")));
			this.fjerngodkendbtn.Name = "fjerngodkendbtn";
			this.fjerngodkendbtn.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem12_ItemClick);
			// 
			// barButtonItem11
			// 
			this.barButtonItem11.Caption = "Godkend alle";
			this.barButtonItem11.Id = 24;
			this.barButtonItem11.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem11.ImageOptions.SvgImage")));
			this.barButtonItem11.Name = "barButtonItem11";
			this.barButtonItem11.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem11_ItemClick_1);
			// 
			// barButtonItem12
			// 
			this.barButtonItem12.Caption = "Lejer";
			this.barButtonItem12.Id = 29;
			this.barButtonItem12.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem14.ImageOptions.SvgImage")));
			this.barButtonItem12.Name = "barButtonItem12";
			this.barButtonItem12.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem12_ItemClick_1);
			// 
			// barButtonItem13
			// 
			this.barButtonItem13.Caption = "Fjern";
			this.barButtonItem13.Id = 30;
			this.barButtonItem13.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem13.ImageOptions.SvgImage")));
			this.barButtonItem13.Name = "barButtonItem13";
			this.barButtonItem13.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem13_ItemClick);
			// 
			// barButtonItem24
			// 
			this.barButtonItem24.Caption = "Opkrævningstype";
			this.barButtonItem24.Id = 47;
			this.barButtonItem24.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem14.ImageOptions.SvgImage")));
			this.barButtonItem24.Name = "barButtonItem24";
			this.barButtonItem24.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem24_ItemClick);
			// 
			// barButtonItem25
			// 
			this.barButtonItem25.Caption = "Fjern";
			this.barButtonItem25.Id = 52;
			this.barButtonItem25.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem13.ImageOptions.SvgImage")));
			this.barButtonItem25.Name = "barButtonItem25";
			this.barButtonItem25.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem25_ItemClick);
			// 
			// barButtonItem26
			// 
			this.barButtonItem26.Caption = "Ejendom";
			this.barButtonItem26.Id = 50;
			this.barButtonItem26.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem14.ImageOptions.SvgImage")));
			this.barButtonItem26.Name = "barButtonItem26";
			this.barButtonItem26.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem26_ItemClick);
			// 
			// barButtonItem27
			// 
			this.barButtonItem27.Caption = "Fjern";
			this.barButtonItem27.Id = 51;
			this.barButtonItem27.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem13.ImageOptions.SvgImage")));
			this.barButtonItem27.Name = "barButtonItem27";
			this.barButtonItem27.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem27_ItemClick);
			// 
			// totalchk
			// 
			this.totalchk.Caption = "Vis totaler";
			this.totalchk.Edit = this.repositoryItemCheckEdit3;
			this.totalchk.EditValue = false;
			this.totalchk.Id = 31;
			this.totalchk.Name = "totalchk";
			this.totalchk.EditValueChanged += new System.EventHandler(this.barEditItem2_EditValueChanged);
			// 
			// repositoryItemCheckEdit3
			// 
			this.repositoryItemCheckEdit3.AutoHeight = false;
			this.repositoryItemCheckEdit3.Name = "repositoryItemCheckEdit3";
			// 
			// barButtonItem14
			// 
			this.barButtonItem14.Caption = "Lejemål";
			this.barButtonItem14.Id = 33;
			this.barButtonItem14.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem14.ImageOptions.SvgImage")));
			this.barButtonItem14.Name = "barButtonItem14";
			this.barButtonItem14.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem14_ItemClick_1);
			// 
			// executinglbl
			// 
			this.executinglbl.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
			this.executinglbl.Id = 36;
			this.executinglbl.Name = "executinglbl";
			// 
			// layoutcbe
			// 
			this.layoutcbe.Caption = "Navn    ";
			this.layoutcbe.Edit = this.layoutcb;
			this.layoutcbe.EditWidth = 150;
			this.layoutcbe.Id = 37;
			this.layoutcbe.Name = "layoutcbe";
			// 
			// layoutcb
			// 
			this.layoutcb.AutoHeight = false;
			this.layoutcb.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.layoutcb.Name = "layoutcb";
			this.layoutcb.SelectedIndexChanged += new System.EventHandler(this.layoutcb_SelectedIndexChanged);
			// 
			// barButtonItem15
			// 
			this.barButtonItem15.Caption = "Anvend navn";
			this.barButtonItem15.Id = 38;
			this.barButtonItem15.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem15.ImageOptions.SvgImage")));
			this.barButtonItem15.Name = "barButtonItem15";
			this.barButtonItem15.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem15_ItemClick);
			// 
			// autopaatrykchk
			// 
			this.autopaatrykchk.Caption = "Påtryk automatisk";
			this.autopaatrykchk.Edit = this.repositoryItemCheckEdit4;
			this.autopaatrykchk.EditValue = true;
			this.autopaatrykchk.Id = 39;
			this.autopaatrykchk.Name = "autopaatrykchk";
			// 
			// repositoryItemCheckEdit4
			// 
			this.repositoryItemCheckEdit4.AutoHeight = false;
			this.repositoryItemCheckEdit4.Name = "repositoryItemCheckEdit4";
			// 
			// barButtonItem3
			// 
			this.barButtonItem3.Caption = "Import";
			this.barButtonItem3.Id = 40;
			this.barButtonItem3.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem3.ImageOptions.SvgImage")));
			this.barButtonItem3.Name = "barButtonItem3";
			this.barButtonItem3.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem3_ItemClick_1);
			// 
			// barButtonItem16
			// 
			this.barButtonItem16.Caption = "Export";
			this.barButtonItem16.Id = 41;
			this.barButtonItem16.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem16.ImageOptions.SvgImage")));
			this.barButtonItem16.Name = "barButtonItem16";
			this.barButtonItem16.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem16_ItemClick);
			// 
			// barButtonItem17
			// 
			this.barButtonItem17.Caption = "Slet";
			this.barButtonItem17.Id = 42;
			this.barButtonItem17.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem17.ImageOptions.SvgImage")));
			this.barButtonItem17.Name = "barButtonItem17";
			this.barButtonItem17.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem17_ItemClick);
			// 
			// barButtonItem18
			// 
			this.barButtonItem18.Caption = "Gem til fil";
			this.barButtonItem18.Id = 43;
			this.barButtonItem18.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem18.ImageOptions.SvgImage")));
			this.barButtonItem18.Name = "barButtonItem18";
			this.barButtonItem18.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem18_ItemClick);
			// 
			// barButtonItem19
			// 
			this.barButtonItem19.Caption = "Hent fra fil";
			this.barButtonItem19.Id = 44;
			this.barButtonItem19.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem19.ImageOptions.SvgImage")));
			this.barButtonItem19.Name = "barButtonItem19";
			this.barButtonItem19.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem19_ItemClick);
			// 
			// barButtonItem20
			// 
			this.barButtonItem20.Caption = "Fjern";
			this.barButtonItem20.Id = 45;
			this.barButtonItem20.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barButtonItem13.ImageOptions.SvgImage")));
			this.barButtonItem20.Name = "barButtonItem20";
			this.barButtonItem20.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem20_ItemClick);
			// 
			// barLinkContainerItem1
			// 
			this.barLinkContainerItem1.Caption = "Exporter til...";
			this.barLinkContainerItem1.Id = 46;
			this.barLinkContainerItem1.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("barLinkContainerItem1.ImageOptions.SvgImage")));
			this.barLinkContainerItem1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem4),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem5),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem10),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem6),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem9)});
			this.barLinkContainerItem1.Name = "barLinkContainerItem1";
			// 
			// bagudedt
			// 
			this.bagudedt.Caption = "Bagud     ";
			this.bagudedt.Edit = this.repositoryItemImageComboBox3;
			this.bagudedt.EditWidth = 80;
			this.bagudedt.Id = 48;
			this.bagudedt.Name = "bagudedt";
			// 
			// repositoryItemImageComboBox3
			// 
			this.repositoryItemImageComboBox3.AutoHeight = false;
			this.repositoryItemImageComboBox3.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.repositoryItemImageComboBox3.Name = "repositoryItemImageComboBox3";
			// 
			// boligtype
			// 
			this.boligtype.Caption = "Boligtype      ";
			this.boligtype.Edit = this.administratorcb;
			this.boligtype.EditWidth = 250;
			this.boligtype.Id = 49;
			this.boligtype.Name = "boligtype";
			// 
			// administratorcb
			// 
			this.administratorcb.AutoHeight = false;
			this.administratorcb.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
			this.administratorcb.Name = "administratorcb";
			this.administratorcb.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.repositoryItemButtonEdit1_ButtonClick);
			this.administratorcb.CustomDisplayText += new DevExpress.XtraEditors.Controls.CustomDisplayTextEventHandler(this.repositoryItemButtonEdit1_CustomDisplayText);
			// 
			// administratoredt
			// 
			this.administratoredt.Caption = "Administrator";
			this.administratoredt.Edit = this.repositoryItemImageComboBox2;
			this.administratoredt.EditWidth = 250;
			this.administratoredt.Id = 53;
			this.administratoredt.Name = "administratoredt";
			// 
			// repositoryItemImageComboBox2
			// 
			this.repositoryItemImageComboBox2.AutoHeight = false;
			this.repositoryItemImageComboBox2.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.repositoryItemImageComboBox2.Name = "repositoryItemImageComboBox2";
			// 
			// hentmedforfaldchk
			// 
			this.hentmedforfaldchk.Caption = "Med forfald";
			this.hentmedforfaldchk.Id = 54;
			this.hentmedforfaldchk.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("hentmedforfaldchk.ImageOptions.SvgImage")));
			this.hentmedforfaldchk.Name = "hentmedforfaldchk";
			this.hentmedforfaldchk.RibbonStyle = DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithText;
			toolTipTitleItem2.Text = "Hent med forfald";
			toolTipItem2.LeftIndent = 6;
			toolTipItem2.Text = "Henter data for valgte afgrænsning, \r\nhvor leje har forfald på valgte måned";
			superToolTip2.Items.Add(toolTipTitleItem2);
			superToolTip2.Items.Add(toolTipItem2);
			this.hentmedforfaldchk.SuperTip = superToolTip2;
			// 
			// boligtypespec
			// 
			this.boligtypespec.Caption = "Specificeret pr. boligtype";
			this.boligtypespec.Id = 56;
			this.boligtypespec.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("boligtypespec.ImageOptions.SvgImage")));
			this.boligtypespec.Name = "boligtypespec";
			this.boligtypespec.RibbonStyle = DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithText;
			// 
			// grupperterminer
			// 
			this.grupperterminer.Caption = "Specificeret pr. terminer";
			this.grupperterminer.Id = 57;
			this.grupperterminer.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("grupperterminer.ImageOptions.SvgImage")));
			this.grupperterminer.Name = "grupperterminer";
			this.grupperterminer.RibbonStyle = DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithText;
			// 
			// ribbonPage1
			// 
			this.ribbonPage1.Groups.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
            this.ribbonPageGroup1,
            this.funktionergrp,
            this.kommentarrpg,
            this.ribbonPageGroup2,
            this.ribbonPageGroup3,
            this.datagb});
			this.ribbonPage1.Name = "ribbonPage1";
			this.ribbonPage1.Text = "Afgrænsning";
			// 
			// ribbonPageGroup1
			// 
			this.ribbonPageGroup1.ItemLinks.Add(this.selskabCb);
			this.ribbonPageGroup1.ItemLinks.Add(this.ejendomNrcb);
			this.ribbonPageGroup1.ItemLinks.Add(this.boligtype);
			this.ribbonPageGroup1.ItemLinks.Add(this.administratoredt);
			this.ribbonPageGroup1.ItemLinks.Add(this.aaredt);
			this.ribbonPageGroup1.ItemLinks.Add(this.maanededt);
			this.ribbonPageGroup1.ItemLinks.Add(this.bagudedt);
			this.ribbonPageGroup1.ItemLinks.Add(this.hentmedforfaldchk);
			this.ribbonPageGroup1.ItemLinks.Add(this.boligtypespec);
			this.ribbonPageGroup1.ItemLinks.Add(this.grupperterminer);
			this.ribbonPageGroup1.ItemLinks.Add(this.barButtonItem1, true);
			this.ribbonPageGroup1.Name = "ribbonPageGroup1";
			this.ribbonPageGroup1.State = DevExpress.XtraBars.Ribbon.RibbonPageGroupState.Expanded;
			this.ribbonPageGroup1.Text = "Afgrænsning";
			// 
			// funktionergrp
			// 
			this.funktionergrp.ItemLinks.Add(this.barButtonItem11);
			this.funktionergrp.ItemLinks.Add(this.godkendbtn);
			this.funktionergrp.ItemLinks.Add(this.fjerngodkendbtn, true);
			this.funktionergrp.Name = "funktionergrp";
			this.funktionergrp.Text = "Godkendelse";
			this.funktionergrp.Visible = false;
			// 
			// kommentarrpg
			// 
			this.kommentarrpg.ItemLinks.Add(this.barButtonItem14);
			this.kommentarrpg.ItemLinks.Add(this.barButtonItem20);
			this.kommentarrpg.ItemLinks.Add(this.barButtonItem12);
			this.kommentarrpg.ItemLinks.Add(this.barButtonItem13);
			this.kommentarrpg.ItemLinks.Add(this.barButtonItem24);
			this.kommentarrpg.ItemLinks.Add(this.barButtonItem25);
			this.kommentarrpg.ItemLinks.Add(this.barButtonItem26);
			this.kommentarrpg.ItemLinks.Add(this.barButtonItem27);
			this.kommentarrpg.Name = "kommentarrpg";
			this.kommentarrpg.Text = "Kommentar";
			this.kommentarrpg.Visible = false;
			// 
			// ribbonPageGroup2
			// 
			this.ribbonPageGroup2.ItemLinks.Add(this.layoutcbe);
			this.ribbonPageGroup2.ItemLinks.Add(this.totalchk);
			this.ribbonPageGroup2.ItemLinks.Add(this.autopaatrykchk);
			this.ribbonPageGroup2.ItemLinks.Add(this.barButtonItem15);
			this.ribbonPageGroup2.ItemLinks.Add(this.barButtonItem2);
			this.ribbonPageGroup2.ItemLinks.Add(this.barButtonItem17);
			this.ribbonPageGroup2.ItemLinks.Add(this.barButtonItem3, true);
			this.ribbonPageGroup2.ItemLinks.Add(this.barButtonItem16);
			this.ribbonPageGroup2.Name = "ribbonPageGroup2";
			this.ribbonPageGroup2.Text = "Layout";
			// 
			// ribbonPageGroup3
			// 
			this.ribbonPageGroup3.ItemLinks.Add(this.barButtonItem7, true);
			this.ribbonPageGroup3.ItemLinks.Add(this.barButtonItem8);
			this.ribbonPageGroup3.ItemLinks.Add(this.barLinkContainerItem1);
			this.ribbonPageGroup3.Name = "ribbonPageGroup3";
			this.ribbonPageGroup3.Text = "Export";
			// 
			// datagb
			// 
			this.datagb.ItemLinks.Add(this.barButtonItem18);
			this.datagb.ItemLinks.Add(this.barButtonItem19);
			this.datagb.Name = "datagb";
			this.datagb.Text = "Data";
			this.datagb.Visible = false;
			// 
			// repositoryItemDateEdit1
			// 
			this.repositoryItemDateEdit1.AutoHeight = false;
			this.repositoryItemDateEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.repositoryItemDateEdit1.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.repositoryItemDateEdit1.Name = "repositoryItemDateEdit1";
			// 
			// repositoryItemDateEdit2
			// 
			this.repositoryItemDateEdit2.AutoHeight = false;
			this.repositoryItemDateEdit2.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.repositoryItemDateEdit2.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.repositoryItemDateEdit2.Name = "repositoryItemDateEdit2";
			// 
			// repositoryItemTextEdit2
			// 
			this.repositoryItemTextEdit2.AutoHeight = false;
			this.repositoryItemTextEdit2.Name = "repositoryItemTextEdit2";
			// 
			// repositoryItemComboBox1
			// 
			this.repositoryItemComboBox1.AutoHeight = false;
			this.repositoryItemComboBox1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.repositoryItemComboBox1.Items.AddRange(new object[] {
            "Januar",
            "Februar",
            "Marts",
            "April",
            "Maj",
            "Juni",
            "Juli",
            "August",
            "September",
            "Oktober",
            "November",
            "December"});
			this.repositoryItemComboBox1.Name = "repositoryItemComboBox1";
			// 
			// repositoryItemLookUpEdit1
			// 
			this.repositoryItemLookUpEdit1.AutoHeight = false;
			this.repositoryItemLookUpEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.repositoryItemLookUpEdit1.Name = "repositoryItemLookUpEdit1";
			// 
			// repositoryItemCheckEdit1
			// 
			this.repositoryItemCheckEdit1.AutoHeight = false;
			this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
			// 
			// repositoryItemCheckEdit2
			// 
			this.repositoryItemCheckEdit2.AutoHeight = false;
			this.repositoryItemCheckEdit2.Name = "repositoryItemCheckEdit2";
			// 
			// lmltypecb
			// 
			this.lmltypecb.AutoHeight = false;
			this.lmltypecb.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.lmltypecb.Name = "lmltypecb";
			// 
			// repositoryItemButtonEdit2
			// 
			this.repositoryItemButtonEdit2.AutoHeight = false;
			this.repositoryItemButtonEdit2.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
			this.repositoryItemButtonEdit2.Name = "repositoryItemButtonEdit2";
			// 
			// medforfaldchk
			// 
			this.medforfaldchk.AutoHeight = false;
			this.medforfaldchk.Name = "medforfaldchk";
			// 
			// ribbonStatusBar
			// 
			this.ribbonStatusBar.ItemLinks.Add(this.statuslbl);
			this.ribbonStatusBar.ItemLinks.Add(this.executinglbl);
			this.ribbonStatusBar.Location = new System.Drawing.Point(0, 695);
			this.ribbonStatusBar.Name = "ribbonStatusBar";
			this.ribbonStatusBar.Ribbon = this.ribbon;
			this.ribbonStatusBar.Size = new System.Drawing.Size(1290, 31);
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt = "lay";
			this.saveFileDialog.Filter = "Layout fil|*.lay|Alle filer|*.*";
			this.saveFileDialog.RestoreDirectory = true;
			this.saveFileDialog.Title = "Gem layout";
			// 
			// openFileDialog
			// 
			this.openFileDialog.DefaultExt = "lay";
			this.openFileDialog.Filter = "Layout fil|*.lay|Alle filer|*.*";
			this.openFileDialog.Title = "Indlæs Layoutfil";
			// 
			// infotimer
			// 
			this.infotimer.Interval = 5000;
			this.infotimer.Tick += new System.EventHandler(this.infotimer_Tick);
			// 
			// layoutloadtimer
			// 
			this.layoutloadtimer.Interval = 400;
			this.layoutloadtimer.Tick += new System.EventHandler(this.layoutloadtimer_Tick);
			// 
			// progresspanel
			// 
			this.progresspanel.Controls.Add(this.tableLayoutPanel1);
			this.progresspanel.Location = new System.Drawing.Point(454, 277);
			this.progresspanel.Name = "progresspanel";
			this.progresspanel.Size = new System.Drawing.Size(225, 70);
			this.progresspanel.TabIndex = 11;
			this.progresspanel.Visible = false;
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.progressPanel1, 0, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(2, 2);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 14, 0, 14);
			this.tableLayoutPanel1.RowCount = 1;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(221, 66);
			this.tableLayoutPanel1.TabIndex = 2;
			// 
			// progressPanel1
			// 
			this.progressPanel1.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.progressPanel1.Appearance.Options.UseBackColor = true;
			this.progressPanel1.AppearanceCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
			this.progressPanel1.AppearanceCaption.Options.UseFont = true;
			this.progressPanel1.AppearanceDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.progressPanel1.AppearanceDescription.Options.UseFont = true;
			this.progressPanel1.BarAnimationElementThickness = 2;
			this.progressPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.progressPanel1.ImageHorzOffset = 20;
			this.progressPanel1.Location = new System.Drawing.Point(0, 17);
			this.progressPanel1.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
			this.progressPanel1.Name = "progressPanel1";
			this.progressPanel1.Size = new System.Drawing.Size(221, 32);
			this.progressPanel1.TabIndex = 0;
			this.progressPanel1.Text = "progressPanel1";
			// 
			// saveDataDialog
			// 
			this.saveDataDialog.DefaultExt = "lay";
			this.saveDataDialog.Filter = "Data fil|*.dat|Alle filer|*.*";
			this.saveDataDialog.RestoreDirectory = true;
			this.saveDataDialog.Title = "Gem data til fil";
			// 
			// openDataDialog
			// 
			this.openDataDialog.DefaultExt = "lay";
			this.openDataDialog.Filter = "Data fil|*.dat|Alle filer|*.*";
			this.openDataDialog.Title = "Indlæs data fra fil";
			// 
			// datagc
			// 
			this.datagc.Dock = System.Windows.Forms.DockStyle.Fill;
			this.datagc.Location = new System.Drawing.Point(0, 122);
			this.datagc.MainView = this.datagv;
			this.datagc.MenuManager = this.ribbon;
			this.datagc.Name = "datagc";
			this.datagc.Size = new System.Drawing.Size(1290, 573);
			this.datagc.TabIndex = 14;
			this.datagc.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.datagv});
			// 
			// datagv
			// 
			this.datagv.GridControl = this.datagc;
			this.datagv.Name = "datagv";
			this.datagv.OptionsLayout.Columns.StoreAllOptions = true;
			this.datagv.OptionsLayout.LayoutVersion = "1";
			this.datagv.OptionsLayout.StoreAllOptions = true;
			this.datagv.OptionsLayout.StoreFormatRules = true;
			this.datagv.OptionsMenu.ShowConditionalFormattingItem = true;
			this.datagv.OptionsSelection.EnableAppearanceFocusedRow = false;
			this.datagv.OptionsView.BestFitMode = DevExpress.XtraGrid.Views.Grid.GridBestFitMode.Full;
			this.datagv.OptionsView.ShowFooter = true;
			this.datagv.OptionsView.ShowGroupPanel = false;
			this.datagv.PopupMenuShowing += new DevExpress.XtraGrid.Views.Grid.PopupMenuShowingEventHandler(this.datagv_PopupMenuShowing);
			this.datagv.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.datagv_FocusedRowChanged);
			this.datagv.PrintInitialize += new DevExpress.XtraGrid.Views.Base.PrintInitializeEventHandler(this.datagv_PrintInitialize);
			this.datagv.KeyDown += new System.Windows.Forms.KeyEventHandler(this.datagv_KeyDown);
			// 
			// PrivatForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1290, 726);
			this.Controls.Add(this.progresspanel);
			this.Controls.Add(this.datagc);
			this.Controls.Add(this.ribbonStatusBar);
			this.Controls.Add(this.ribbon);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "PrivatForm";
			this.Ribbon = this.ribbon;
			this.StatusBar = this.ribbonStatusBar;
			this.Text = "Afstem";
			this.Resize += new System.EventHandler(this.MainForm_Resize);
			((System.ComponentModel.ISupportInitialize)(this.ribbon)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.selskabercb)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ejendomcb)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutcb)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.administratorcb)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemDateEdit1.CalendarTimeProperties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemDateEdit1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemDateEdit2.CalendarTimeProperties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemDateEdit2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemLookUpEdit1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lmltypecb)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemButtonEdit2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.medforfaldchk)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.progresspanel)).EndInit();
			this.progresspanel.ResumeLayout(false);
			this.progresspanel.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.datagc)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.datagv)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private DevExpress.XtraBars.Ribbon.RibbonControl ribbon;
		private DevExpress.XtraBars.Ribbon.RibbonPage ribbonPage1;
		private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup1;
		private DevExpress.XtraBars.Ribbon.RibbonStatusBar ribbonStatusBar;
		private DevExpress.XtraBars.BarButtonItem barButtonItem1;
		private DevExpress.XtraBars.BarEditItem aaredt;
		private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit1;
		private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox1;
		private DevExpress.XtraBars.BarButtonItem barButtonItem2;
		private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup2;
		private DevExpress.XtraEditors.Repository.RepositoryItemDateEdit repositoryItemDateEdit1;
		private DevExpress.XtraEditors.Repository.RepositoryItemDateEdit repositoryItemDateEdit2;
		private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit2;
		private DevExpress.XtraBars.BarEditItem maanededt;
		private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryItemImageComboBox1;
		private DevExpress.XtraBars.BarEditItem selskabCb;
		private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox selskabercb;
		private DevExpress.XtraBars.BarEditItem ejendomNrcb;
		private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox ejendomcb;
		private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repositoryItemLookUpEdit1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private DevExpress.XtraBars.BarButtonItem barButtonItem7;
		private DevExpress.XtraBars.BarButtonItem barButtonItem8;
		private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup3;
		private DevExpress.XtraBars.BarStaticItem statuslbl;
		private System.Windows.Forms.Timer infotimer;
		private DevExpress.XtraBars.BarButtonItem godkendbtn;
		private DevExpress.XtraBars.BarButtonItem fjerngodkendbtn;
		private DevExpress.XtraBars.Ribbon.RibbonPageGroup funktionergrp;
		private System.Windows.Forms.Timer layoutloadtimer;
		private DevExpress.XtraBars.BarButtonItem barButtonItem11;
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit2;
		private DevExpress.XtraBars.BarButtonItem barButtonItem12;
		private DevExpress.XtraBars.Ribbon.RibbonPageGroup kommentarrpg;
		private DevExpress.XtraBars.BarButtonItem barButtonItem13;
		private DevExpress.XtraBars.BarEditItem totalchk;
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit3;
		private DevExpress.XtraBars.BarButtonItem barButtonItem14;
		private DevExpress.XtraBars.BarStaticItem executinglbl;
		private DevExpress.XtraBars.BarEditItem layoutcbe;
		private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox layoutcb;
		private DevExpress.XtraBars.BarButtonItem barButtonItem15;
		private DevExpress.XtraBars.BarEditItem autopaatrykchk;
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit4;
		private DevExpress.XtraEditors.PanelControl progresspanel;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private DevExpress.XtraWaitForm.ProgressPanel progressPanel1;
		private DevExpress.XtraBars.BarButtonItem barButtonItem3;
		private DevExpress.XtraBars.BarButtonItem barButtonItem16;
		private DevExpress.XtraBars.BarButtonItem barButtonItem17;
		private DevExpress.XtraBars.BarButtonItem barButtonItem18;
		private System.Windows.Forms.SaveFileDialog saveDataDialog;
		private System.Windows.Forms.OpenFileDialog openDataDialog;
		private DevExpress.XtraBars.BarButtonItem barButtonItem19;
		private DevExpress.XtraBars.Ribbon.RibbonPageGroup datagb;
		private DevExpress.XtraBars.BarButtonItem barButtonItem20;
        private DevExpress.XtraBars.BarLinkContainerItem barLinkContainerItem1;
		private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox lmltypecb;
		private DevExpress.XtraBars.BarEditItem bagudedt;
		private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryItemImageComboBox3;
		private DevExpress.XtraGrid.GridControl datagc;
		private DevExpress.XtraBars.BarEditItem boligtype;
		private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit administratorcb;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridView datagv;
		private DevExpress.XtraBars.BarButtonItem barButtonItem4;
		private DevExpress.XtraBars.BarButtonItem barButtonItem5;
		private DevExpress.XtraBars.BarButtonItem barButtonItem6;
		private DevExpress.XtraBars.BarButtonItem barButtonItem9;
		private DevExpress.XtraBars.BarButtonItem barButtonItem10;
		private DevExpress.XtraBars.BarButtonItem barButtonItem24;
		private DevExpress.XtraBars.BarButtonItem barButtonItem25;
		private DevExpress.XtraBars.BarButtonItem barButtonItem26;
		private DevExpress.XtraBars.BarButtonItem barButtonItem27;
		private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repositoryItemButtonEdit2;
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit medforfaldchk;
		private DevExpress.XtraBars.BarEditItem administratoredt;
		private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryItemImageComboBox2;
		private DevExpress.XtraBars.BarCheckItem hentmedforfaldchk;
		private DevExpress.XtraBars.BarCheckItem boligtypespec;
		private DevExpress.XtraBars.BarCheckItem grupperterminer;
	}

}
