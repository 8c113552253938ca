namespace KonvUiToolbox {
    partial class CronEditor {
        private System.Windows.Forms.Panel TopPnl;
        private System.Windows.Forms.Panel BottomPnl;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton GentagMdlRB;
        private System.Windows.Forms.RadioButton GentagDagligRB;
        private System.Windows.Forms.RadioButton GentagEnkeltRB;
        private System.Windows.Forms.NumericUpDown GentagDageEdt;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DateTimePicker GentagDatePick;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton GentagUgentligRB;
        private DevExpress.XtraScheduler.SchedulerDataStorage schedulerDataStorage1;
        private System.Windows.Forms.Label label6;
        private DevExpress.XtraEditors.CheckedComboBoxEdit GentagMdlListCombo;
        private System.Windows.Forms.TextBox CronOutputEdt;
        private System.Windows.Forms.TextBox CronInputEdt;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private DevExpress.XtraTab.XtraTabControl GentagTabControl;
        private DevExpress.XtraTab.XtraTabPage GentagEnkeltTab;
        private DevExpress.XtraTab.XtraTabPage GentagDagligTab;
        private DevExpress.XtraTab.XtraTabPage GentagUgentligTab;
        private DevExpress.XtraTab.XtraTabPage GentagMdlTab;
        private System.Windows.Forms.Label label9;
        private DevExpress.XtraEditors.CheckedListBoxControl GentagMdlDageCheckList;
        private System.Windows.Forms.TextBox GentagBeskrivelseEdt;
        private System.Windows.Forms.Label label10;
        private DevExpress.XtraTab.XtraTabPage GentagMinutTab;
        private DevExpress.XtraTab.XtraTabPage GentagTimerTab;
        private System.Windows.Forms.RadioButton GentagTimerRB;
        private System.Windows.Forms.RadioButton GentagMinutRB;
        private DevExpress.XtraEditors.TimeEdit GentagTimePick;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown GentagMinutEdt;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.NumericUpDown GentagTimeEdt;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private DevExpress.XtraEditors.CheckedListBoxControl GentagUgentligDageCheckList;
        private System.Windows.Forms.TextBox textBox1;
        private DevExpress.XtraEditors.SimpleButton simpleButton1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CronEditor));
            this.TopPnl = new System.Windows.Forms.Panel();
            this.GentagTimePick = new DevExpress.XtraEditors.TimeEdit();
            this.GentagTabControl = new DevExpress.XtraTab.XtraTabControl();
            this.GentagEnkeltTab = new DevExpress.XtraTab.XtraTabPage();
            this.label4 = new System.Windows.Forms.Label();
            this.GentagDatePick = new System.Windows.Forms.DateTimePicker();
            this.GentagMinutTab = new DevExpress.XtraTab.XtraTabPage();
            this.GentagMinutEdt = new System.Windows.Forms.NumericUpDown();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.GentagTimerTab = new DevExpress.XtraTab.XtraTabPage();
            this.GentagTimeEdt = new System.Windows.Forms.NumericUpDown();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.GentagDagligTab = new DevExpress.XtraTab.XtraTabPage();
            this.GentagDageEdt = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.GentagUgentligTab = new DevExpress.XtraTab.XtraTabPage();
            this.GentagUgentligDageCheckList = new DevExpress.XtraEditors.CheckedListBoxControl();
            this.GentagMdlTab = new DevExpress.XtraTab.XtraTabPage();
            this.label9 = new System.Windows.Forms.Label();
            this.GentagMdlDageCheckList = new DevExpress.XtraEditors.CheckedListBoxControl();
            this.label6 = new System.Windows.Forms.Label();
            this.GentagMdlListCombo = new DevExpress.XtraEditors.CheckedComboBoxEdit();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.GentagTimerRB = new System.Windows.Forms.RadioButton();
            this.GentagMinutRB = new System.Windows.Forms.RadioButton();
            this.GentagMdlRB = new System.Windows.Forms.RadioButton();
            this.GentagUgentligRB = new System.Windows.Forms.RadioButton();
            this.GentagDagligRB = new System.Windows.Forms.RadioButton();
            this.GentagEnkeltRB = new System.Windows.Forms.RadioButton();
            this.BottomPnl = new System.Windows.Forms.Panel();
            this.simpleButton1 = new DevExpress.XtraEditors.SimpleButton();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.GentagBeskrivelseEdt = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.CronOutputEdt = new System.Windows.Forms.TextBox();
            this.CronInputEdt = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.schedulerDataStorage1 = new DevExpress.XtraScheduler.SchedulerDataStorage(this.components);
            this.TopPnl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GentagTimePick.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.GentagTabControl)).BeginInit();
            this.GentagTabControl.SuspendLayout();
            this.GentagEnkeltTab.SuspendLayout();
            this.GentagMinutTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GentagMinutEdt)).BeginInit();
            this.GentagTimerTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GentagTimeEdt)).BeginInit();
            this.GentagDagligTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GentagDageEdt)).BeginInit();
            this.GentagUgentligTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GentagUgentligDageCheckList)).BeginInit();
            this.GentagMdlTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GentagMdlDageCheckList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.GentagMdlListCombo.Properties)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.BottomPnl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.schedulerDataStorage1)).BeginInit();
            this.SuspendLayout();
            // 
            // TopPnl
            // 
            this.TopPnl.Controls.Add(this.GentagTimePick);
            this.TopPnl.Controls.Add(this.GentagTabControl);
            this.TopPnl.Controls.Add(this.label1);
            this.TopPnl.Controls.Add(this.groupBox1);
            this.TopPnl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TopPnl.Location = new System.Drawing.Point(0, 0);
            this.TopPnl.Name = "TopPnl";
            this.TopPnl.Size = new System.Drawing.Size(770, 283);
            this.TopPnl.TabIndex = 0;
            // 
            // GentagTimePick
            // 
            this.GentagTimePick.EditValue = new System.DateTime(2019, 2, 22, 0, 0, 0, 0);
            this.GentagTimePick.Location = new System.Drawing.Point(158, 14);
            this.GentagTimePick.Name = "GentagTimePick";
            this.GentagTimePick.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
            this.GentagTimePick.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.GentagTimePick.Properties.NullText = "12:00:00";
            this.GentagTimePick.Size = new System.Drawing.Size(75, 20);
            this.GentagTimePick.TabIndex = 3;
            this.GentagTimePick.EditValueChanged += new System.EventHandler(this.Gentag_Changed);
            // 
            // GentagTabControl
            // 
            this.GentagTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.GentagTabControl.HeaderButtons = DevExpress.XtraTab.TabButtons.None;
            this.GentagTabControl.Location = new System.Drawing.Point(126, 52);
            this.GentagTabControl.Name = "GentagTabControl";
            this.GentagTabControl.SelectedTabPage = this.GentagEnkeltTab;
            this.GentagTabControl.Size = new System.Drawing.Size(632, 219);
            this.GentagTabControl.TabIndex = 5;
            this.GentagTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.GentagEnkeltTab,
            this.GentagMinutTab,
            this.GentagTimerTab,
            this.GentagDagligTab,
            this.GentagUgentligTab,
            this.GentagMdlTab});
            // 
            // GentagEnkeltTab
            // 
            this.GentagEnkeltTab.Controls.Add(this.label4);
            this.GentagEnkeltTab.Controls.Add(this.GentagDatePick);
            this.GentagEnkeltTab.Name = "GentagEnkeltTab";
            this.GentagEnkeltTab.Size = new System.Drawing.Size(626, 191);
            this.GentagEnkeltTab.Text = "GentagEnkeltTab";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 20);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(30, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "Den:";
            // 
            // GentagDatePick
            // 
            this.GentagDatePick.CustomFormat = "dd-MM-yyyy";
            this.GentagDatePick.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.GentagDatePick.Location = new System.Drawing.Point(71, 14);
            this.GentagDatePick.Name = "GentagDatePick";
            this.GentagDatePick.Size = new System.Drawing.Size(131, 21);
            this.GentagDatePick.TabIndex = 3;
            this.GentagDatePick.Value = new System.DateTime(2019, 2, 21, 0, 0, 0, 0);
            this.GentagDatePick.ValueChanged += new System.EventHandler(this.Gentag_Changed);
            // 
            // GentagMinutTab
            // 
            this.GentagMinutTab.Controls.Add(this.GentagMinutEdt);
            this.GentagMinutTab.Controls.Add(this.label11);
            this.GentagMinutTab.Controls.Add(this.label12);
            this.GentagMinutTab.Name = "GentagMinutTab";
            this.GentagMinutTab.Size = new System.Drawing.Size(626, 191);
            this.GentagMinutTab.Text = "GentagMinutTab";
            // 
            // GentagMinutEdt
            // 
            this.GentagMinutEdt.Location = new System.Drawing.Point(108, 23);
            this.GentagMinutEdt.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.GentagMinutEdt.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.GentagMinutEdt.Name = "GentagMinutEdt";
            this.GentagMinutEdt.Size = new System.Drawing.Size(49, 21);
            this.GentagMinutEdt.TabIndex = 5;
            this.GentagMinutEdt.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.GentagMinutEdt.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.GentagMinutEdt.ValueChanged += new System.EventHandler(this.Gentag_Changed);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(28, 25);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(74, 13);
            this.label11.TabIndex = 3;
            this.label11.Text = "Gentag hver: ";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(163, 25);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(55, 13);
            this.label12.TabIndex = 4;
            this.label12.Text = "minut(ter)";
            // 
            // GentagTimerTab
            // 
            this.GentagTimerTab.Controls.Add(this.GentagTimeEdt);
            this.GentagTimerTab.Controls.Add(this.label13);
            this.GentagTimerTab.Controls.Add(this.label14);
            this.GentagTimerTab.Name = "GentagTimerTab";
            this.GentagTimerTab.Size = new System.Drawing.Size(626, 191);
            this.GentagTimerTab.Text = "GentagTimerTab";
            // 
            // GentagTimeEdt
            // 
            this.GentagTimeEdt.Location = new System.Drawing.Point(108, 23);
            this.GentagTimeEdt.Maximum = new decimal(new int[] {
            23,
            0,
            0,
            0});
            this.GentagTimeEdt.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.GentagTimeEdt.Name = "GentagTimeEdt";
            this.GentagTimeEdt.Size = new System.Drawing.Size(49, 21);
            this.GentagTimeEdt.TabIndex = 8;
            this.GentagTimeEdt.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.GentagTimeEdt.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.GentagTimeEdt.ValueChanged += new System.EventHandler(this.Gentag_Changed);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(28, 25);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(74, 13);
            this.label13.TabIndex = 6;
            this.label13.Text = "Gentag hver: ";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(163, 25);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(39, 13);
            this.label14.TabIndex = 7;
            this.label14.Text = "time(r)";
            // 
            // GentagDagligTab
            // 
            this.GentagDagligTab.Controls.Add(this.GentagDageEdt);
            this.GentagDagligTab.Controls.Add(this.label2);
            this.GentagDagligTab.Controls.Add(this.label3);
            this.GentagDagligTab.Name = "GentagDagligTab";
            this.GentagDagligTab.Size = new System.Drawing.Size(626, 191);
            this.GentagDagligTab.Text = "GentagDagligTab";
            // 
            // GentagDageEdt
            // 
            this.GentagDageEdt.Location = new System.Drawing.Point(97, 15);
            this.GentagDageEdt.Maximum = new decimal(new int[] {
            31,
            0,
            0,
            0});
            this.GentagDageEdt.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.GentagDageEdt.Name = "GentagDageEdt";
            this.GentagDageEdt.Size = new System.Drawing.Size(49, 21);
            this.GentagDageEdt.TabIndex = 2;
            this.GentagDageEdt.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.GentagDageEdt.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.GentagDageEdt.ValueChanged += new System.EventHandler(this.Gentag_Changed);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 17);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(74, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Gentag hver: ";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(152, 17);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(31, 13);
            this.label3.TabIndex = 1;
            this.label3.Text = "dage";
            // 
            // GentagUgentligTab
            // 
            this.GentagUgentligTab.Controls.Add(this.GentagUgentligDageCheckList);
            this.GentagUgentligTab.Name = "GentagUgentligTab";
            this.GentagUgentligTab.Size = new System.Drawing.Size(626, 191);
            this.GentagUgentligTab.Text = "GentagUgentligTab";
            // 
            // GentagUgentligDageCheckList
            // 
            this.GentagUgentligDageCheckList.ColumnWidth = 90;
            this.GentagUgentligDageCheckList.HorzScrollStep = 1;
            this.GentagUgentligDageCheckList.Items.AddRange(new DevExpress.XtraEditors.Controls.CheckedListBoxItem[] {
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("MON", "Mandag", ((short)(1))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("FRI", "Fredag", ((short)(5))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("TUE", "Tirsdag", ((short)(2))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("SAT", "Lørdag", ((short)(6))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("WED", "Onsdag", ((short)(3))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("SUN", "Søndag", ((short)(7))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("THU", "Torsdag", ((short)(4)))});
            this.GentagUgentligDageCheckList.Location = new System.Drawing.Point(31, 23);
            this.GentagUgentligDageCheckList.MultiColumn = true;
            this.GentagUgentligDageCheckList.Name = "GentagUgentligDageCheckList";
            this.GentagUgentligDageCheckList.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.GentagUgentligDageCheckList.Size = new System.Drawing.Size(388, 40);
            this.GentagUgentligDageCheckList.TabIndex = 13;
            this.GentagUgentligDageCheckList.ItemCheck += new DevExpress.XtraEditors.Controls.ItemCheckEventHandler(this.Gentag_Changed);
            // 
            // GentagMdlTab
            // 
            this.GentagMdlTab.Controls.Add(this.label9);
            this.GentagMdlTab.Controls.Add(this.GentagMdlDageCheckList);
            this.GentagMdlTab.Controls.Add(this.label6);
            this.GentagMdlTab.Controls.Add(this.GentagMdlListCombo);
            this.GentagMdlTab.Name = "GentagMdlTab";
            this.GentagMdlTab.Size = new System.Drawing.Size(626, 191);
            this.GentagMdlTab.Text = "GentagMdlTab";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(28, 55);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(36, 13);
            this.label9.TabIndex = 8;
            this.label9.Text = "Dage:";
            // 
            // GentagMdlDageCheckList
            // 
            this.GentagMdlDageCheckList.ColumnWidth = 60;
            this.GentagMdlDageCheckList.HorzScrollStep = 1;
            this.GentagMdlDageCheckList.Items.AddRange(new DevExpress.XtraEditors.Controls.CheckedListBoxItem[] {
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("1", "1", ((short)(1))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("2", "2", ((short)(2))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("3", "3", ((short)(3))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("4", "4", ((short)(4))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("5", "5", ((short)(5))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("6", "6", ((short)(6))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("7", "7", ((short)(7))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("8", "8", ((short)(8))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("9", "9", ((short)(9))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("10", "10", ((short)(10))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("11", "11", ((short)(11))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("12", "12", ((short)(12))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("13", "13", ((short)(13))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("14", "14", ((short)(14))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("15", "15", ((short)(15))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("16", "16", ((short)(16))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("17", "17", ((short)(17))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("18", "18", ((short)(18))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("19", "19", ((short)(19))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("20", "20", ((short)(20))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("21", "21", ((short)(21))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("22", "22", ((short)(22))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("23", "23", ((short)(23))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("24", "24", ((short)(24))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("25", "25", ((short)(25))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("26", "26", ((short)(26))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("27", "27", ((short)(27))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("28", "28", ((short)(28))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("29", "29", ((short)(29))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("30", "30", ((short)(30))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("31", "31", ((short)(31))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("L", "Ultimo", ((short)(32)))});
            this.GentagMdlDageCheckList.Location = new System.Drawing.Point(91, 52);
            this.GentagMdlDageCheckList.MultiColumn = true;
            this.GentagMdlDageCheckList.Name = "GentagMdlDageCheckList";
            this.GentagMdlDageCheckList.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.GentagMdlDageCheckList.Size = new System.Drawing.Size(426, 96);
            this.GentagMdlDageCheckList.TabIndex = 7;
            this.GentagMdlDageCheckList.ItemCheck += new DevExpress.XtraEditors.Controls.ItemCheckEventHandler(this.Gentag_Changed);
            this.GentagMdlDageCheckList.SelectedIndexChanged += new System.EventHandler(this.Gentag_Changed);
            this.GentagMdlDageCheckList.SelectedValueChanged += new System.EventHandler(this.Gentag_Changed);
            this.GentagMdlDageCheckList.TextChanged += new System.EventHandler(this.Gentag_Changed);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(28, 20);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(53, 13);
            this.label6.TabIndex = 3;
            this.label6.Text = "Måneder:";
            // 
            // GentagMdlListCombo
            // 
            this.GentagMdlListCombo.EditValue = "";
            this.GentagMdlListCombo.Location = new System.Drawing.Point(91, 17);
            this.GentagMdlListCombo.Name = "GentagMdlListCombo";
            this.GentagMdlListCombo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.GentagMdlListCombo.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.CheckedListBoxItem[] {
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("JAN", "Januar", ((short)(1))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("FEB", "Februar", ((short)(2))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("MAR", "Marts", ((short)(3))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("APR", "April", ((short)(4))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("MAY", "Maj", ((short)(5))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("JUN", "Juni", ((short)(6))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("JUL", "Juli", ((short)(7))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("AUG", "August", ((short)(8))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("SEP", "September", ((short)(9))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("OCT", "Oktober", ((short)(10))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("NOV", "November", ((short)(11))),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("DEC", "December", ((short)(12)))});
            this.GentagMdlListCombo.Size = new System.Drawing.Size(426, 20);
            this.GentagMdlListCombo.TabIndex = 2;
            this.GentagMdlListCombo.EditValueChanged += new System.EventHandler(this.Gentag_Changed);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(123, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Start";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.GentagTimerRB);
            this.groupBox1.Controls.Add(this.GentagMinutRB);
            this.groupBox1.Controls.Add(this.GentagMdlRB);
            this.groupBox1.Controls.Add(this.GentagUgentligRB);
            this.groupBox1.Controls.Add(this.GentagDagligRB);
            this.groupBox1.Controls.Add(this.GentagEnkeltRB);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(117, 283);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Frekvens";
            // 
            // GentagTimerRB
            // 
            this.GentagTimerRB.AutoSize = true;
            this.GentagTimerRB.Location = new System.Drawing.Point(10, 49);
            this.GentagTimerRB.Name = "GentagTimerRB";
            this.GentagTimerRB.Size = new System.Drawing.Size(51, 17);
            this.GentagTimerRB.TabIndex = 5;
            this.GentagTimerRB.Text = "Timer";
            this.GentagTimerRB.UseVisualStyleBackColor = true;
            this.GentagTimerRB.CheckedChanged += new System.EventHandler(this.GentagRB_CheckedChanged);
            // 
            // GentagMinutRB
            // 
            this.GentagMinutRB.AutoSize = true;
            this.GentagMinutRB.Location = new System.Drawing.Point(10, 26);
            this.GentagMinutRB.Name = "GentagMinutRB";
            this.GentagMinutRB.Size = new System.Drawing.Size(63, 17);
            this.GentagMinutRB.TabIndex = 4;
            this.GentagMinutRB.Text = "Minutter";
            this.GentagMinutRB.UseVisualStyleBackColor = true;
            this.GentagMinutRB.CheckedChanged += new System.EventHandler(this.GentagRB_CheckedChanged);
            // 
            // GentagMdlRB
            // 
            this.GentagMdlRB.AutoSize = true;
            this.GentagMdlRB.Location = new System.Drawing.Point(10, 118);
            this.GentagMdlRB.Name = "GentagMdlRB";
            this.GentagMdlRB.Size = new System.Drawing.Size(71, 17);
            this.GentagMdlRB.TabIndex = 3;
            this.GentagMdlRB.Text = "Månedligt";
            this.GentagMdlRB.UseVisualStyleBackColor = true;
            this.GentagMdlRB.CheckedChanged += new System.EventHandler(this.GentagRB_CheckedChanged);
            // 
            // GentagUgentligRB
            // 
            this.GentagUgentligRB.AutoSize = true;
            this.GentagUgentligRB.Location = new System.Drawing.Point(10, 95);
            this.GentagUgentligRB.Name = "GentagUgentligRB";
            this.GentagUgentligRB.Size = new System.Drawing.Size(67, 17);
            this.GentagUgentligRB.TabIndex = 2;
            this.GentagUgentligRB.Text = "Ugentligt";
            this.GentagUgentligRB.UseVisualStyleBackColor = true;
            this.GentagUgentligRB.CheckedChanged += new System.EventHandler(this.GentagRB_CheckedChanged);
            // 
            // GentagDagligRB
            // 
            this.GentagDagligRB.AutoSize = true;
            this.GentagDagligRB.Location = new System.Drawing.Point(10, 72);
            this.GentagDagligRB.Name = "GentagDagligRB";
            this.GentagDagligRB.Size = new System.Drawing.Size(58, 17);
            this.GentagDagligRB.TabIndex = 1;
            this.GentagDagligRB.Text = "Dagligt";
            this.GentagDagligRB.UseVisualStyleBackColor = true;
            this.GentagDagligRB.CheckedChanged += new System.EventHandler(this.GentagRB_CheckedChanged);
            // 
            // GentagEnkeltRB
            // 
            this.GentagEnkeltRB.AutoSize = true;
            this.GentagEnkeltRB.Checked = true;
            this.GentagEnkeltRB.Location = new System.Drawing.Point(10, 141);
            this.GentagEnkeltRB.Name = "GentagEnkeltRB";
            this.GentagEnkeltRB.Size = new System.Drawing.Size(48, 17);
            this.GentagEnkeltRB.TabIndex = 0;
            this.GentagEnkeltRB.TabStop = true;
            this.GentagEnkeltRB.Text = "Årligt";
            this.GentagEnkeltRB.UseVisualStyleBackColor = true;
            this.GentagEnkeltRB.CheckedChanged += new System.EventHandler(this.GentagRB_CheckedChanged);
            // 
            // BottomPnl
            // 
            this.BottomPnl.Controls.Add(this.simpleButton1);
            this.BottomPnl.Controls.Add(this.textBox1);
            this.BottomPnl.Controls.Add(this.GentagBeskrivelseEdt);
            this.BottomPnl.Controls.Add(this.label10);
            this.BottomPnl.Controls.Add(this.CronOutputEdt);
            this.BottomPnl.Controls.Add(this.CronInputEdt);
            this.BottomPnl.Controls.Add(this.label8);
            this.BottomPnl.Controls.Add(this.label7);
            this.BottomPnl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BottomPnl.Location = new System.Drawing.Point(0, 283);
            this.BottomPnl.Name = "BottomPnl";
            this.BottomPnl.Size = new System.Drawing.Size(770, 160);
            this.BottomPnl.TabIndex = 1;
            // 
            // simpleButton1
            // 
            this.simpleButton1.Location = new System.Drawing.Point(598, 83);
            this.simpleButton1.Name = "simpleButton1";
            this.simpleButton1.Size = new System.Drawing.Size(75, 23);
            this.simpleButton1.TabIndex = 7;
            this.simpleButton1.Text = "Gem Cron";
            this.simpleButton1.Click += new System.EventHandler(this.SimpleButton1_Click);
            // 
            // textBox1
            // 
            this.textBox1.Enabled = false;
            this.textBox1.Location = new System.Drawing.Point(127, 128);
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(363, 20);
            this.textBox1.TabIndex = 6;
            this.textBox1.TabStop = false;
            // 
            // GentagBeskrivelseEdt
            // 
            this.GentagBeskrivelseEdt.Enabled = false;
            this.GentagBeskrivelseEdt.Location = new System.Drawing.Point(127, 90);
            this.GentagBeskrivelseEdt.Name = "GentagBeskrivelseEdt";
            this.GentagBeskrivelseEdt.ReadOnly = true;
            this.GentagBeskrivelseEdt.Size = new System.Drawing.Size(363, 20);
            this.GentagBeskrivelseEdt.TabIndex = 5;
            this.GentagBeskrivelseEdt.TabStop = false;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(24, 93);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(64, 13);
            this.label10.TabIndex = 4;
            this.label10.Text = "Gentagelse:";
            // 
            // CronOutputEdt
            // 
            this.CronOutputEdt.Location = new System.Drawing.Point(127, 56);
            this.CronOutputEdt.Name = "CronOutputEdt";
            this.CronOutputEdt.ReadOnly = true;
            this.CronOutputEdt.Size = new System.Drawing.Size(363, 20);
            this.CronOutputEdt.TabIndex = 3;
            this.CronOutputEdt.TabStop = false;
            // 
            // CronInputEdt
            // 
            this.CronInputEdt.Enabled = false;
            this.CronInputEdt.Location = new System.Drawing.Point(127, 13);
            this.CronInputEdt.Name = "CronInputEdt";
            this.CronInputEdt.ReadOnly = true;
            this.CronInputEdt.Size = new System.Drawing.Size(363, 20);
            this.CronInputEdt.TabIndex = 2;
            this.CronInputEdt.TabStop = false;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(24, 63);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(42, 13);
            this.label8.TabIndex = 1;
            this.label8.Text = "Output:";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(26, 16);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(34, 13);
            this.label7.TabIndex = 0;
            this.label7.Text = "Input:";
            // 
            // schedulerDataStorage1
            // 
            this.schedulerDataStorage1.AppointmentDependencies.AutoReload = false;
            this.schedulerDataStorage1.Labels.ColorSaving = DevExpress.XtraScheduler.DXColorSavingType.ExtendedColors;
            // 
            // CronEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(770, 443);
            this.Controls.Add(this.TopPnl);
            this.Controls.Add(this.BottomPnl);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CronEditor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CronEditor";
            this.TopPnl.ResumeLayout(false);
            this.TopPnl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GentagTimePick.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.GentagTabControl)).EndInit();
            this.GentagTabControl.ResumeLayout(false);
            this.GentagEnkeltTab.ResumeLayout(false);
            this.GentagEnkeltTab.PerformLayout();
            this.GentagMinutTab.ResumeLayout(false);
            this.GentagMinutTab.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GentagMinutEdt)).EndInit();
            this.GentagTimerTab.ResumeLayout(false);
            this.GentagTimerTab.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GentagTimeEdt)).EndInit();
            this.GentagDagligTab.ResumeLayout(false);
            this.GentagDagligTab.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GentagDageEdt)).EndInit();
            this.GentagUgentligTab.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.GentagUgentligDageCheckList)).EndInit();
            this.GentagMdlTab.ResumeLayout(false);
            this.GentagMdlTab.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GentagMdlDageCheckList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.GentagMdlListCombo.Properties)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.BottomPnl.ResumeLayout(false);
            this.BottomPnl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.schedulerDataStorage1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
