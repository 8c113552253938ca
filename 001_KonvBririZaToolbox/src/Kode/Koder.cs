/*
 * Turns rows of the host's Kode table into Kode objects. Both public lookups join the shared
 * column list to their own where clause and hand one parameter to Read, which runs the query, maps
 * each row by column name and returns the list.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using KonvBririZaToolbox.Db;

namespace KonvBririZaToolbox.Kode
{
    /// <summary>
    /// Reads codes from the host's Kode table, each call on its own connection.
    /// </summary>
    public class Koder
    {
        /// <summary>
        /// The trailing space lets each caller append its where clause straight onto this text;
        /// NOLOCK makes the reads take no shared locks.
        /// </summary>
        private const string Columns = "select KodeId, KodeTabelGruppe, KodeTekst, TagTekst, KodeDefault from Kode (NOLOCK) ";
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
            var koder = Read(Columns + "where KodeId = @KodeId", new SqlParameter("@KodeId", kodeId));
            // Only the first row is used, so this returns a single Kode.
            return koder.Count == 0 ? null : koder[0];
        }

        /// <summary>
        /// The codes of one code table, such as "BOLIGTYPE", in id order.
        /// </summary>
        public List<Kode> GetKoderByKodeTabel(string kodeTabel)
        {
            return Read(Columns + "where KodeTabel = @KodeTabel order by KodeId", new SqlParameter("@KodeTabel", kodeTabel));
        }

        private List<Kode> Read(string sql, SqlParameter parameter)
        {
            var koder = new List<Kode>();
            using (var connection = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand(sql, connection))
            {
                // Each caller builds a new SqlParameter for this call; Add rejects a parameter
                // that already belongs to another command's collection.
                cmd.Parameters.Add(parameter);
                connection.Open();
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        koder.Add(new Kode
                        {
                            KodeId = reader.SafeGet<int>("KodeId"),
                            KodeTabelGruppe = reader.SafeGet<int>("KodeTabelGruppe"),
                            KodeTekst = reader.SafeGet<string>("KodeTekst"),
                            TagTekst = reader.SafeGet<string>("TagTekst"),
                            KodeDefault = reader.SafeGet<bool>("KodeDefault")
                        });
            }
            // A query with no matching rows gives an empty list, not null.
            return koder;
        }
    }
}
