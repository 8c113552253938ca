using KonvToolbox;

namespace KonvBririZaToolbox.MultiServer
{
    /// <summary>
    /// The data a program stores about itself in the database (DsVersionData.Data, as XML): the
    /// program version that last updated the database.
    /// </summary>
    public class VersionsData
    {
        public CData ProgramVersion { get; set; }
    }
}
