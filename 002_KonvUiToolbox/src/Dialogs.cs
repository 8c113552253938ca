using System.Windows.Forms;

namespace KonvUiToolbox
{
    /// <summary>
    /// The toolbox's message boxes: an error, an information and a question with the buttons,
    /// icon and default button the caller chooses (OK/Cancel with a question mark by default).
    /// </summary>
    public static class Dialogs
    {
        public static void ErrorBox(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void InformationBox(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult QuestionBox(string text, string caption, MessageBoxButtons buttons = MessageBoxButtons.OKCancel,
            MessageBoxIcon icon = MessageBoxIcon.Question, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }
    }
}
