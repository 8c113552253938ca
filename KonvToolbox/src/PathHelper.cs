using System.IO;

namespace KonvToolbox
{
    public static class PathHelper
    {
        /// <summary>
        /// A new, unused file name in the temporary folder with the given extension ("xlsx" or
        /// ".xlsx").
        /// </summary>
        public static string GetRandomFileName(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + "." + extension.TrimStart('.'));
        }
    }
}
