/*
 * Checks whether a user's initials match an active row in the Bruger table. The user's departure
 * date must be empty, or on or after the date from dbo.fn_Dato(). Each call opens and closes its
 * own connection from the injected database object.
 */
using KonvBririZaToolbox.Db;
using System;
using System.Data.SqlClient;

namespace Opkraevningstjek
{
    public class UserHandler
    {
        private readonly BririZaDatabase _valdafenDb;

        public UserHandler(BririZaDatabase valdafenDb)
        {
            _valdafenDb = valdafenDb;
        }
        /// <summary>
        /// Throws on null or empty input. The query returns the single value 1 when a match exists,
        /// and no rows otherwise, so ExecuteScalar yields null when there is no match and the
        /// method returns false.
        /// </summary>
        public bool BoligUserExists(string usernameText)
        {
            if(string.IsNullOrEmpty(usernameText))
                throw new Exception("Brugernavn er ikke korrekt");

            bool exists;
            using (var conn = new SqlConnection(_valdafenDb.Connectionstring))
            {
                conn.Open();
                const string sql = "select 1 where exists (SELECT * from Bruger B (NOLOCK)  " +
                                   " WHERE BrugerInit = @brugerInit" +
                                   " and coalesce(FratraadtDato, dbo.fn_Dato()) >= dbo.fn_Dato() )";
                var com = new SqlCommand(sql, conn);
                com.Parameters.Add(new SqlParameter("@brugerInit", usernameText));

                var result = com.ExecuteScalar();
                exists = result != null;
                conn.Close();
            }
            return exists;
        }
    }
}
