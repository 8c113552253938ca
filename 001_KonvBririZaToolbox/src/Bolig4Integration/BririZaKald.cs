namespace KonvBririZaToolbox.Bolig4Integration
{
    /// <summary>
    /// Shows a company, property, lease or tenant in the host application running on the database
    /// profile dbid. Keys are "s", "s-e", "s-e-l" and "s-e-l-l".
    /// </summary>
    public class BririZaKald
    {
        private readonly string _dbid;

        public BririZaKald(string dbid)
        {
            _dbid = dbid;
        }

        public void VisSelskab(string noegle) { Vis("Selskab", noegle); }
        public void VisEjendom(string noegle) { Vis("Ejendom", noegle); }
        public void VisLejemaal(string noegle) { Vis("Lejemaal", noegle); }
        public void VisLejer(string noegle) { Vis("Lejer", noegle); }

        private void Vis(string tabel, string noegle)
        {
            new Win32Client().SendNavigationData(new NavigationData { Command = "Vis", TableName = tabel, Key = noegle, DbId = _dbid });
        }
    }
}
