using System;
using System.Drawing;
using System.Windows.Forms;

namespace Opkraevningstjek.Security
{
  /// <summary>
  /// Asks for user name and password; OK is accepted only when the identity server lets the user in
  /// (Program.UsdServerLogin).
  /// </summary>
  public class LoginDlg : Form
  {
    private readonly TextBox _userName = new TextBox { Location = new Point(100, 15), Width = 180 };
    private readonly TextBox _password = new TextBox { Location = new Point(100, 45), Width = 180, UseSystemPasswordChar = true };
    private readonly Label _message = new Label { Location = new Point(12, 75), Size = new Size(270, 20), ForeColor = Color.Red };

    public LoginDlg(string userName, string password)
    {
      Text = "Log på Opkrævningstjek";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterScreen;
      MaximizeBox = MinimizeBox = false;
      ClientSize = new Size(300, 135);
      _userName.Text = userName;
      _password.Text = password;
      // OK has no DialogResult of its own, so pressing it or Enter leaves the dialog open until
      // OkClick has checked the login.
      var ok = new Button { Text = "OK", Location = new Point(124, 100), DialogResult = DialogResult.None };
      var cancel = new Button { Text = "Annuller", Location = new Point(205, 100), DialogResult = DialogResult.Cancel };
      ok.Click += OkClick;
      Controls.AddRange(new Control[] { new Label { Text = "Bruger", Location = new Point(12, 18), AutoSize = true }, _userName,
        new Label { Text = "Adgangskode", Location = new Point(12, 48), AutoSize = true }, _password, _message, ok, cancel });
      AcceptButton = ok;
      CancelButton = cancel;
    }

    public string UserName => _userName.Text;

    private void OkClick(object sender, EventArgs e)
    {
      // A failed login keeps the dialog open with the message shown, so the user can try again.
      if (Program.UsdServerLogin(_userName.Text, _password.Text))
      {
        // Only a login the server accepts closes the dialog with OK; Annuller and Esc close it
        // with Cancel.
        DialogResult = DialogResult.OK;
        Close();
      }
      else _message.Text = "Forkert brugernavn eller adgangskode";
    }
  }
}
