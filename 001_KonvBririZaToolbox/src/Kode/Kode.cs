namespace KonvBririZaToolbox.Kode
{
    /// <summary>
    /// One row of the host's Kode table. TagTekst holds a relative-date command such as "+1LM" for
    /// the codes that describe running days.
    /// </summary>
    public class Kode
    {
        public int KodeId { get; set; }
        public int KodeTabelGruppe { get; set; }
        public string KodeTekst { get; set; }
        public string TagTekst { get; set; }
        public bool KodeDefault { get; set; }

        public override string ToString()
        {
            return KodeTekst;
        }
    }
}
