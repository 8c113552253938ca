/*
 * Holds the outcome of a license check, either built locally or deserialized from the license
 * service's JSON reply, and formats all of its fields as text for logging.
 */
using System;

namespace ModuleHandling
{
    public class LicenseResult
    {
        public bool IsValid { get; set; }
        public DateTime Expire { get; set; }
        public string Data { get; set; }
        public Versioninfo VersionInfo { get; set; }
        public string LicensData { get; set; }

        public override string ToString()
        {
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            // Append rather than AppendLine keeps IsValid on the heading line; VersionInfo prints
            // through Versioninfo.ToString, or as empty text when null.
            b.Append("LicenseResult:");
            b.AppendLine("IsValid=" + this.IsValid.ToString());
            b.AppendLine("Expire=" + this.Expire.ToString());
            b.AppendLine("Data=" + this.Data);
            b.AppendLine("VersionInfo=" + this.VersionInfo);
            b.AppendLine("LicensData=" + this.LicensData);
            return b.ToString();
        }
    }
}
