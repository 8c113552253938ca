using System.ComponentModel;
using System.Diagnostics;
using KonvUiToolbox;

namespace Opkraevningstjek.Classes
{
    /// <summary>Every screen's export ends here, once its file is written.</summary>
    internal static class ExportedFile
    {
        /// <summary>
        /// Opens the file in the program linked to its extension. Where none opens it (no program is linked, or the
        /// system refuses), the user is told where the file was written, and the program goes on.
        /// </summary>
        public static void Open(string filename)
        {
            try
            {
                Process.Start(filename);
            }
            catch (Win32Exception e)
            {
                Dialogs.InformationBox($"Filen er gemt som {filename}\n\nDen kunne ikke åbnes: {e.Message}", "Eksport");
            }
        }
    }
}
