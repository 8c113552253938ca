/*
 * A modal dialog for naming a layout and choosing whether to share it. After it closes, the caller
 * reads LayoutName and Faelles, and uses Cancelled to tell whether OK was pressed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Opkraevningstjek
{
  /// <summary>
  /// Asks for the name of a new layout and whether it is shared by all users (Faelles) or kept
  /// for the current user.
  /// </summary>
  public class LayoutDlg : Form
  {
    private readonly TextBox _name = new TextBox { Location = new Point(70, 12), Width = 200 };
    private readonly CheckBox _faelles = new CheckBox { Text = "Fælles for alle brugere", Location = new Point(70, 40), AutoSize = true };

    public LayoutDlg(string layoutName)
    {
      Text = "Gem layout";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterParent;
      MaximizeBox = MinimizeBox = false;
      ClientSize = new Size(284, 105);
      // The box starts with the name passed in, so the user can accept it as it stands.
      _name.Text = layoutName;
      // Setting DialogResult on each button makes a click close the dialog shown with ShowDialog.
      var ok = new Button { Text = "OK", Location = new Point(116, 72), DialogResult = DialogResult.OK };
      var cancel = new Button { Text = "Annuller", Location = new Point(197, 72), DialogResult = DialogResult.Cancel };
      Controls.AddRange(new Control[] { new Label { Text = "Navn", Location = new Point(12, 15), AutoSize = true }, _name, _faelles, ok, cancel });
      // Enter presses OK and Escape presses Annuller.
      AcceptButton = ok;
      CancelButton = cancel;
    }

    public string LayoutName => _name.Text;

    public bool Faelles => _faelles.Checked;

    /// <summary>
    /// Any result other than OK counts as cancelled, including closing the window.
    /// </summary>
    public bool Cancelled => DialogResult != DialogResult.OK;
  }
}
