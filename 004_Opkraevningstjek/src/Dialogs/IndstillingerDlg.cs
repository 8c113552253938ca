/*
 * Edits the settings on a copy. The constructor copies every public property of IndstillingerData
 * from the live data into _data and gives the users list its own entries. The property grid and
 * the users grid edit that copy, and OK copies every property back before both saves. Cancel
 * copies nothing back.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Opkraevningstjek.Classes;

namespace Opkraevningstjek
{
  /// <summary>
  /// The administrator's settings: the shared settings and the users' admin flags, edited on a
  /// copy; OK stores them (Save, SaveUserSettings), and a button reinstalls the SQL routines.
  /// </summary>
  public class IndstillingerDlg : Form
  {
    private readonly Indstillinger _indstillinger;
    private readonly IndstillingerData _data = new IndstillingerData();

    public IndstillingerDlg(Indstillinger indstillinger)
    {
      _indstillinger = indstillinger;
      foreach (var property in typeof(IndstillingerData).GetProperties())
        property.SetValue(_data, property.GetValue(indstillinger.Data));
      // Reflection copies references as they are, so the users list is rebuilt with new BrugerData
      // objects and grid edits touch only the copy. A null list stays null.
      _data.Brugere = indstillinger.Data.Brugere?.Select(b => new BrugerData { BrugerInit = b.BrugerInit, BrugerNavn = b.BrugerNavn, Administration = b.Administration }).ToList();

      Text = "Indstillinger";
      StartPosition = FormStartPosition.CenterParent;
      ClientSize = new Size(640, 520);
      var grid = new PropertyGrid { SelectedObject = _data, Dock = DockStyle.Fill, ToolbarVisible = false };
      var brugere = new DataGridView { DataSource = _data.Brugere, Dock = DockStyle.Bottom, Height = 170, AllowUserToAddRows = false };
      var knapper = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
      var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
      var cancel = new Button { Text = "Annuller", DialogResult = DialogResult.Cancel };
      var rutiner = new Button { Text = "Geninstaller SQL-rutiner", AutoSize = true };
      ok.Click += (s, e) => Gem();
      // Reinstalling runs at once on the click, whether the dialog later ends with OK or cancel.
      rutiner.Click += (s, e) => _indstillinger.ReCreateStoredProcedures();
      knapper.Controls.AddRange(new Control[] { cancel, ok, rutiner });
      Controls.AddRange(new Control[] { grid, brugere, knapper });
      AcceptButton = ok;
      CancelButton = cancel;
    }

    private void Gem()
    {
      foreach (var property in typeof(IndstillingerData).GetProperties())
        property.SetValue(_indstillinger.Data, property.GetValue(_data));
      _indstillinger.Save();
      _indstillinger.SaveUserSettings();
    }
  }
}
