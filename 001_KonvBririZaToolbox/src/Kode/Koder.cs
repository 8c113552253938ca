using System.Data.SqlClient;
using KonvBririZaToolbox.Db;

namespace KonvBririZaToolbox.Kode
{
    /// <summary>
    /// Reads codes from the host's Kode table, each call on its own connection.
    /// </summary>
    public class Koder
    {
        private readonly string _connectionString;

        public Koder(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Returns null when no code has the id.
        /// </summary>
        public Kode GetKoderByKodeId(int kodeId)
        {
            using (var connection = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand("select KodeId, KodeTabelGruppe, KodeTekst, TagTekst from Kode (NOLOCK) where KodeId = @KodeId", connection))
            {
                cmd.Parameters.AddWithValue("KodeId", kodeId);
                connection.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    if (!reader.Read()) return null;
                    return new Kode
                    {
                        KodeId = reader.SafeGet<int>("KodeId"),
                        KodeTabelGruppe = reader.SafeGet<int>("KodeTabelGruppe"),
                        KodeTekst = reader.SafeGet<string>("KodeTekst"),
                        TagTekst = reader.SafeGet<string>("TagTekst")
                    };
                }
            }
        }
    }
}
