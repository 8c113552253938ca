/*
 * Holds the settings for showing one database field in a pivot grid, including the area it goes to
 * and how its values are summarised.
 */
using DevExpress.Data.PivotGrid;
using DevExpress.Utils;

namespace Opkraevningstjek.Classes
{
    public class PivotGridDisplayField
    {
        public string DbFieldName { get; set; }
        public string DisplayName { get; set; }
        public PivotDisplayArea DataArea { get; set; }
        public string FormatString { get; set; }
        public FormatType Formattype { get; set; }
        public PivotSummaryType SummmaryType { get; set; }

        public PivotGridDisplayField()
        {
            // Sum is the default summary until a caller sets another.
            this.SummmaryType = PivotSummaryType.Sum;
        }
    }
}
