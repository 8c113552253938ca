/*
 * Builds the maximized main window and its menu, then checks the database on first display. The
 * constructor replaces the shared Program.Settings for the current DbId and user. It adds each
 * reconciliation entry only where Program.ShowButton allows its licence level, always adds the
 * three lists, and adds Indstillinger only for Program.IsAdmin. Every screen entry passes a new
 * form to Open, so each click opens another child window.
 */
using System;
using System.Windows.Forms;
using Opkraevningstjek.Security;
using static Opkraevningstjek.Classes.EnumTypes;

namespace Opkraevningstjek
{
  /// <summary>
  /// The main window: an MDI container whose menu opens the reconciliation screens and the lists,
  /// entries gated by the licence levels, and the settings for administrators. On a database
  /// without any reconciliation it first asks for the starting one (NewDbForm).
  /// </summary>
  public class AfstemMain : Form
  {
    public AfstemMain()
    {
      Text = "Opkrævningstjek";
      IsMdiContainer = true;
      WindowState = FormWindowState.Maximized;
      Program.Settings = new UserSettings(Program.DbId, Program.Brugernavn);

      var menu = new MenuStrip();
      var afstemning = new ToolStripMenuItem("Afstemning");
      if (Program.ShowButton(LicensLevel.Almen))
        afstemning.DropDownItems.Add("Almen", null, (s, e) => Open(new AlmenForm(AfstemningsLevel.Ejendom)));
      if (Program.ShowButton(LicensLevel.Simple))
        afstemning.DropDownItems.Add("Privat", null, (s, e) => Open(new PrivatForm(AfstemningsLevel.Ejendom)));
      if (Program.ShowButton(LicensLevel.Avanceret))
        afstemning.DropDownItems.Add("Privat pivot", null, (s, e) => Open(new PrivatPivotForm(AfstemningsLevel.Ejendom)));
      var lister = new ToolStripMenuItem("Lister");
      lister.DropDownItems.Add("Godkendelser", null, (s, e) => Open(new AfstemningsListeForm()));
      lister.DropDownItems.Add("Godkendelsesstatus", null, (s, e) => Open(new AfstemningsListeFormTjek()));
      lister.DropDownItems.Add("Kommentarer på opkrævningstype", null, (s, e) => Open(new AfstemningsListeFormUdvidet()));
      menu.Items.Add(afstemning);
      menu.Items.Add(lister);
      if (Program.IsAdmin)
        menu.Items.Add("Indstillinger", null, (s, e) =>
        {
          // The dialog result is not read, and using disposes the dialog once it closes.
          using (var dlg = new IndstillingerDlg(Program.ProgramIndstillinger)) dlg.ShowDialog(this);
        });
      var vinduer = new ToolStripMenuItem("Vinduer");
      menu.Items.Add(vinduer);
      // WinForms lists the open child windows under Vinduer by itself.
      menu.MdiWindowListItem = vinduer;
      MainMenuStrip = menu;
      Controls.Add(menu);
    }

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      // This runs in OnShown rather than the constructor, so NewDbForm opens modally over an owner
      // that is already visible.
      if (!NewDbForm.HasAfstemning())
        using (var newDb = new NewDbForm()) newDb.ShowDialog(this);
    }

    public void Open(Form form)
    {
      // Setting MdiParent makes the form open inside this window's client area and appear under
      // Vinduer.
      form.MdiParent = this;
      form.Show();
    }
  }
}
