using CronExpressionDescriptor;

namespace KonvUiToolbox {
    /// <summary>
    /// Holds the cron expression the editor builds and describes it in Danish.
    /// </summary>
    public class CronUtility {
        public string Cron { get; set; }

        /// <summary>
        /// The Danish description of Cron; an invalid expression throws a FormatException.
        /// </summary>
        public string Beskrivelse() {
            return ExpressionDescriptor.GetDescription(Cron, new Options { Locale = "da-DK" });
        }
    }
}
