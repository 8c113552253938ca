/*
 * Builds SQL text for reading the security setup: the on/off settings for the four security
 * modules and the security items granted to a user. The two user queries share one statement that
 * differs only in the type code of the last joined rows.
 */
using System.Text;
using BririZa.Legacy.Security.Interfaces;

namespace BririZa.Legacy.Security.Model
{
    public class SecuritySql : ISecuritySql
    {
        public string GetActivationSql()
        {
            return
                "select propertynavn as Name, cast(propertyValue as bit) IsEnabled from OpsaetningProperty o (NOLOCK) " +
                "where propertynavn in ('SecEjendomActive', 'SecEnhedsKontoActive', 'SecFinansenhedActive', 'SecStandardKontoActive')";
        }

        private string GetBaseSecuritySql(string userInit, bool parameterized, int type)
        {
            // The joins run from the user row (type 1) to rule rows (type 12) and then to rows of
            // the requested type; Cascading is 1 when the name of that last row is 'C'.
            var sql = new StringBuilder("select s1.Name, r1.Rights, cast(case s2.Name when 'C' then 1 else 0 end as bit) Cascading from Security s (NOLOCK) " +
            " join SecurityRel R (NOLOCK) on(r.ID1 = s.SecurityId) " +
            "  join Security S1 (NOLOCK) on(r.ID2 = s1.SecurityId)  " +
            "  join SecurityRel R1 (NOLOCK) on(R1.ID1 = S1.SecurityID) " +
            " join Security S2 (NOLOCK) on (R1.ID2 = S2.SecurityID) ");

            // Parameterized mode leaves @userInit for the caller to bind. Otherwise single quotes
            // are doubled, so O'B becomes 'O''B', and a null value becomes ''.
            var initVariable = parameterized ? "@userInit" : "'" + userInit?.Replace("'", "''") + "'";

            // The not-exists clause keeps a rule row only if no row with the same type and name
            // has a later Changed value.
            sql.Append(" where s.name = " + initVariable +  " and s1.Type = 12 and s.Type = 1 " +
                " and not exists(select * from Security S3  (NOLOCK) where s3.Type = s1.Type and S3.Name = S1.Name and S3.Changed > S1.changed) " +
                $"  and S2.Type = {type}");

            return sql.ToString();
        }

        public string GetUserEjendomSecuritySql(string userInit, bool parameterized = false)
        {
            return GetBaseSecuritySql(userInit, parameterized, 121);
        }

        public string GetUserFinansEnhedSecuritySql(string userInit, bool parameterized = false)
        {
            return GetBaseSecuritySql(userInit, parameterized, 122);
        }
    }
}
