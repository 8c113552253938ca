/*
 * Asks for an approval comment in two shapes that share a private constructor for the layout. The
 * string form only fills the text box. The dictionary form shows a level selector and swaps the
 * text box between per-level comments. kommentarniveau stays 0 in the string form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Opkraevningstjek
{
  /// <summary>
  /// Asks for the comment of an approval or a comment. With a dictionary of comments per level
  /// (1 charge type, 2 lease, 3 tenant, 4 property) the user also picks the level.
  /// </summary>
  public class GodkendDlg : Form
  {
    private static readonly Dictionary<int, string> Levels = new Dictionary<int, string>
    {
      { 1, "Opkrævningstype" }, { 2, "Lejemål" }, { 3, "Lejer" }, { 4, "Ejendom" }
    };

    private readonly TextBox _kommentar = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Location = new Point(12, 70), Size = new Size(360, 110) };
    private readonly ComboBox _niveau = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 40), Width = 262, Visible = false };
    private readonly Dictionary<int, string> _kommentarer;

    public GodkendDlg(string af, DateTime dato, string kommentar) : this(af, dato)
    {
      _kommentar.Text = kommentar;
    }

    public GodkendDlg(string af, DateTime dato, Dictionary<int, string> kommentarer) : this(af, dato)
    {
      // The copy lets level switches store edits without changing the caller's dictionary.
      _kommentarer = new Dictionary<int, string>(kommentarer);
      _niveau.Visible = true;
      _niveau.Items.AddRange(Levels.Select(l => (object)l.Value).ToArray());
      // Stores the text of the level being left before loading the new one; leaving level 1 for 3
      // saves the box under key 1, then shows key 3's comment or an empty box.
      _niveau.SelectedIndexChanged += (s, e) =>
      {
        if (kommentarniveau > 0) _kommentarer[kommentarniveau] = _kommentar.Text;
        kommentarniveau = _niveau.SelectedIndex + 1;
        _kommentar.Text = _kommentarer.TryGetValue(kommentarniveau, out var tekst) ? tekst : "";
      };
      // Setting the index after the handler is attached fires it once: level 0 saves nothing, then
      // level 1's comment is loaded.
      _niveau.SelectedIndex = 0;
    }

    private GodkendDlg(string af, DateTime dato)
    {
      Text = "Godkend";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterParent;
      MaximizeBox = MinimizeBox = false;
      ClientSize = new Size(384, 225);
      var ok = new Button { Text = "OK", Location = new Point(216, 190), DialogResult = DialogResult.OK };
      var cancel = new Button { Text = "Annuller", Location = new Point(297, 190), DialogResult = DialogResult.Cancel };
      Controls.AddRange(new Control[]
      {
        new Label { Text = $"{af}  {dato:dd-MM-yyyy}", Location = new Point(12, 15), AutoSize = true },
        new Label { Text = "Niveau", Location = new Point(12, 43), AutoSize = true, Visible = false }, _niveau, _kommentar, ok, cancel
      });
      // Controls[1] is the Niveau label only by its place in the AddRange list above.
      _niveau.VisibleChanged += (s, e) => Controls[1].Visible = _niveau.Visible;
      AcceptButton = ok;
      CancelButton = cancel;
    }

    public string Kommentar => _kommentar.Text;

    public int kommentarniveau { get; private set; }
  }
}
