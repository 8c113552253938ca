namespace Opkraevningstjek
{
  partial class NewDbForm
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewDbForm));
      this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
      this.memoEdit1 = new DevExpress.XtraEditors.MemoEdit();
      this.groupControl2 = new DevExpress.XtraEditors.GroupControl();
      this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
      this.kommentaredt = new DevExpress.XtraEditors.TextEdit();
      this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
      this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
      this.maanededt = new DevExpress.XtraEditors.ImageComboBoxEdit();
      this.aaredt = new DevExpress.XtraEditors.TextEdit();
      this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
      this.simpleButton1 = new DevExpress.XtraEditors.SimpleButton();
      ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
      this.groupControl1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.memoEdit1.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).BeginInit();
      this.groupControl2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.kommentaredt.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.maanededt.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.aaredt.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
      this.panelControl1.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupControl1
      // 
      this.groupControl1.Controls.Add(this.memoEdit1);
      this.groupControl1.Dock = System.Windows.Forms.DockStyle.Top;
      this.groupControl1.Location = new System.Drawing.Point(0, 0);
      this.groupControl1.Name = "groupControl1";
      this.groupControl1.Size = new System.Drawing.Size(396, 137);
      this.groupControl1.TabIndex = 0;
      this.groupControl1.Text = "Info";
      // 
      // memoEdit1
      // 
      this.memoEdit1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.memoEdit1.EditValue = "Velkommen til Opkrævningstjek,\r\n\r\nDa det er første gang du benytter programmet, på denne database.\r\nSkal 1. afstemning oprettet.\r\n\r\nNedenfor kan du vælge hvilket år og måned afstemningen skal starte.";
      this.memoEdit1.Enabled = false;
      this.memoEdit1.Location = new System.Drawing.Point(2, 20);
      this.memoEdit1.Name = "memoEdit1";
      this.memoEdit1.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
      this.memoEdit1.Properties.Appearance.Options.UseBackColor = true;
      this.memoEdit1.Size = new System.Drawing.Size(392, 115);
      this.memoEdit1.TabIndex = 0;
      // 
      // groupControl2
      // 
      this.groupControl2.Controls.Add(this.labelControl3);
      this.groupControl2.Controls.Add(this.kommentaredt);
      this.groupControl2.Controls.Add(this.labelControl2);
      this.groupControl2.Controls.Add(this.labelControl1);
      this.groupControl2.Controls.Add(this.maanededt);
      this.groupControl2.Controls.Add(this.aaredt);
      this.groupControl2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupControl2.Location = new System.Drawing.Point(0, 137);
      this.groupControl2.Name = "groupControl2";
      this.groupControl2.Size = new System.Drawing.Size(396, 135);
      this.groupControl2.TabIndex = 1;
      this.groupControl2.Text = "Valg";
      // 
      // labelControl3
      // 
      this.labelControl3.Location = new System.Drawing.Point(17, 98);
      this.labelControl3.Name = "labelControl3";
      this.labelControl3.Size = new System.Drawing.Size(77, 13);
      this.labelControl3.TabIndex = 5;
      this.labelControl3.Text = "Startkommentar";
      // 
      // kommentaredt
      // 
      this.kommentaredt.Location = new System.Drawing.Point(124, 95);
      this.kommentaredt.Name = "kommentaredt";
      this.kommentaredt.Size = new System.Drawing.Size(190, 20);
      this.kommentaredt.TabIndex = 4;
      // 
      // labelControl2
      // 
      this.labelControl2.Location = new System.Drawing.Point(17, 71);
      this.labelControl2.Name = "labelControl2";
      this.labelControl2.Size = new System.Drawing.Size(32, 13);
      this.labelControl2.TabIndex = 3;
      this.labelControl2.Text = "Måned";
      // 
      // labelControl1
      // 
      this.labelControl1.Location = new System.Drawing.Point(17, 44);
      this.labelControl1.Name = "labelControl1";
      this.labelControl1.Size = new System.Drawing.Size(11, 13);
      this.labelControl1.TabIndex = 2;
      this.labelControl1.Text = "År";
      // 
      // maanededt
      // 
      this.maanededt.Location = new System.Drawing.Point(124, 68);
      this.maanededt.Name = "maanededt";
      this.maanededt.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.maanededt.Size = new System.Drawing.Size(190, 20);
      this.maanededt.TabIndex = 1;
      // 
      // aaredt
      // 
      this.aaredt.Location = new System.Drawing.Point(124, 41);
      this.aaredt.Name = "aaredt";
      this.aaredt.Size = new System.Drawing.Size(190, 20);
      this.aaredt.TabIndex = 0;
      // 
      // panelControl1
      // 
      this.panelControl1.Controls.Add(this.simpleButton1);
      this.panelControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panelControl1.Location = new System.Drawing.Point(0, 272);
      this.panelControl1.Name = "panelControl1";
      this.panelControl1.Size = new System.Drawing.Size(396, 33);
      this.panelControl1.TabIndex = 2;
      // 
      // simpleButton1
      // 
      this.simpleButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.simpleButton1.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.simpleButton1.Location = new System.Drawing.Point(313, 4);
      this.simpleButton1.Name = "simpleButton1";
      this.simpleButton1.Size = new System.Drawing.Size(75, 23);
      this.simpleButton1.TabIndex = 0;
      this.simpleButton1.Text = "Udfør";
      this.simpleButton1.Click += new System.EventHandler(this.simpleButton1_Click);
      // 
      // NewDbForm
      // 
      this.AcceptButton = this.simpleButton1;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(396, 305);
      this.Controls.Add(this.groupControl2);
      this.Controls.Add(this.panelControl1);
      this.Controls.Add(this.groupControl1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "NewDbForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Nulstilling";
      ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
      this.groupControl1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.memoEdit1.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).EndInit();
      this.groupControl2.ResumeLayout(false);
      this.groupControl2.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.kommentaredt.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.maanededt.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.aaredt.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
      this.panelControl1.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    private DevExpress.XtraEditors.GroupControl groupControl1;
    private DevExpress.XtraEditors.MemoEdit memoEdit1;
    private DevExpress.XtraEditors.GroupControl groupControl2;
    private DevExpress.XtraEditors.LabelControl labelControl2;
    private DevExpress.XtraEditors.LabelControl labelControl1;
    private DevExpress.XtraEditors.ImageComboBoxEdit maanededt;
    private DevExpress.XtraEditors.TextEdit aaredt;
    private DevExpress.XtraEditors.PanelControl panelControl1;
    private DevExpress.XtraEditors.SimpleButton simpleButton1;
    private DevExpress.XtraEditors.LabelControl labelControl3;
    private DevExpress.XtraEditors.TextEdit kommentaredt;
  }
}
