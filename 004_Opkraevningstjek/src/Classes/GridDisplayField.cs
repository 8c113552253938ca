/*
 * Holds the settings for showing one database field in a grid, such as its caption, band, format,
 * width and initial visibility.
 */
using DevExpress.Utils;

namespace Opkraevningstjek.Classes
{
    public class GridDisplayField
    {
        public string DbFieldName { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Starts at -1 rather than 0 until a band is assigned.
        /// </summary>
        public int BandNo { get; set; } = -1;
        public EnumTypes.GridDisplayArea DataArea { get; set; }
        public string FormatString { get; set; }
        public int Width { get; set; }
        public bool DefaultVisible { get; set; }
        public FormatType Formattype { get; set; }
    }
}
