/*
 * Lists the non-empty comments of levels 1 to 4, in level order, so the user can pick one to
 * remove. kommentarniveau then gives the chosen level, or 0 when the list is empty.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Opkraevningstjek
{
  /// <summary>
  /// Lets the user choose which level's charge-type comment to remove (1 charge type, 2 lease,
  /// 3 tenant, 4 property); only levels that hold a comment are offered.
  /// </summary>
  public class FjernKommentarUdvidet : Form
  {
    private static readonly string[] Levels = { "Opkrævningstype", "Lejemål", "Lejer", "Ejendom" };
    private readonly ListBox _niveauer = new ListBox { Location = new Point(12, 12), Size = new Size(360, 95) };

    public FjernKommentarUdvidet(Dictionary<int, string> kommentarer)
    {
      Text = "Fjern kommentar";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterParent;
      MaximizeBox = MinimizeBox = false;
      ClientSize = new Size(384, 150);
      // The key range check keeps Levels[Key - 1] within the four labels; for example, {2: "x", 4:
      // ""} yields only "Lejemål: x".
      foreach (var kommentar in kommentarer.Where(k => !string.IsNullOrEmpty(k.Value) && k.Key >= 1 && k.Key <= 4).OrderBy(k => k.Key))
        _niveauer.Items.Add(new KeyValuePair<int, string>(kommentar.Key, $"{Levels[kommentar.Key - 1]}: {kommentar.Value}"));
      _niveauer.DisplayMember = "Value";
      if (_niveauer.Items.Count > 0) _niveauer.SelectedIndex = 0;
      // With no items the remove button is disabled, leaving only cancel.
      var ok = new Button { Text = "Fjern", Location = new Point(216, 115), DialogResult = DialogResult.OK, Enabled = _niveauer.Items.Count > 0 };
      var cancel = new Button { Text = "Annuller", Location = new Point(297, 115), DialogResult = DialogResult.Cancel };
      Controls.AddRange(new Control[] { _niveauer, ok, cancel });
      AcceptButton = ok;
      CancelButton = cancel;
    }

    /// <summary>
    /// Items are boxed KeyValuePairs shown via DisplayMember Value, so the pattern match unpacks
    /// the Key of the chosen one.
    /// </summary>
    public int kommentarniveau => _niveauer.SelectedItem is KeyValuePair<int, string> valgt ? valgt.Key : 0;
  }
}
