/*
 * Holds the four parts of a version as deserialized from the license service and prints them in
 * dotted form, such as 1.2.0.5.
 */
namespace ModuleHandling
{
    public class Versioninfo
    {
        public int _Major { get; set; }
        public int _Minor { get; set; }
        public int _Build { get; set; }
        public int _Revision { get; set; }

        public override string ToString()
        {
            return $"{_Major}.{_Minor}.{_Build}.{_Revision}";
        }
    }
}
