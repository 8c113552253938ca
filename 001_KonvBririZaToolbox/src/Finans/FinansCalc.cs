/*
 * Computes opening and closing balances for one company and one art. Each method sums the amounts
 * in FinPos that fall inside a date window and returns the sum as a decimal. The window's lower
 * bound is chosen for each row by account type: some types count from a fixed early date, and all
 * others count from the start of the current fiscal year. Any database error reaches the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace KonvBririZaToolbox.Finans
{
    public class FinansCalc
    {
        public static decimal FetchPrimoSaldo(string connectionString, int finSelskabNr, string art, DateTime fromDate)
        {
            decimal result = 0;
            
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.AppendLine("  Select ");
            // The inner coalesce counts NULL amounts as zero, and the outer one turns an empty
            // match into 0. For example, amounts 100, NULL and -40 sum to 60.
            sqlQuery.AppendLine("   coalesce(sum(coalesce(belob,0)),0) ");
            // NOLOCK reads without taking shared locks, so the sum can include rows that are not
            // yet committed.
            sqlQuery.AppendLine("  from FinPos P  (NOLOCK) ");
            sqlQuery.AppendLine("    join FinKtoPlanArter FK (NOLOCK) on (fk.FinKtoPlanArterId = p.FinKtoPlanArterId)");
            // The company number is formatted into the SQL text as an integer, while art and the
            // dates go in as parameters.
            sqlQuery.AppendLine(String.Format("  where P.Finselskabnr = {0}", finSelskabNr));
            sqlQuery.AppendLine("  and P.Art = @art");
            sqlQuery.AppendLine("  and bogforingsdato < @fromDate");
            // The lower bound depends on the kode group of each row's account type. Groups 3 and 4
            // use the fixed literal bound, so their balance runs over all earlier history.
            sqlQuery.AppendLine(" and  BogforingsDato >= case (select kodetabelgruppe from kode (NOLOCK) where kodeid = fk.Kontotype)");
            sqlQuery.AppendLine("                          when 3 then '1900-01-01'");
            sqlQuery.AppendLine("                          when 4 then '1900-01-01'");
            // Every other group starts at the latest fiscal year that begins on or before
            // @fromDate. If no such year exists, the bound is NULL and the row is left out.
            sqlQuery.AppendLine("                          else (select TOP 1 FA.DatoFra from FinRegnskabsAar FA (NOLOCK) ");
            sqlQuery.AppendLine(String.Format("            where fa.FinSelskabNr = {0} and fa.Datofra <= @fromDate order by fa.Datofra desc)", finSelskabNr));
            sqlQuery.AppendLine("                      end ");
            
            using (var connection = new SqlConnection(connectionString))
            {
                var objCmd = new SqlCommand(sqlQuery.ToString(), connection);
                objCmd.Parameters.Add("@art", SqlDbType.VarChar).Value = (object)art ?? DBNull.Value;
                objCmd.Parameters.Add("@fromDate", SqlDbType.DateTime).Value = fromDate;
                connection.Open();
                using (var reader = objCmd.ExecuteReader())
                {
                    // An aggregate with no GROUP BY always returns one row, so Read succeeds and
                    // result takes the computed sum.
                    if (reader.Read())
                    {
                        // Any failure, including a bad connection string, is passed on to
                        // the caller, so an error is never mistaken for a true zero balance.
                        result = reader.GetDecimal(0);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Closing balance: booking dates run up to and including todate, and the fiscal-year start
        /// is found from fromdate.
        /// </summary>
        public static decimal FetchUltimoSaldo(string connectionString, int finSelskabNr, string art, DateTime fromdate, DateTime todate)
        {
            decimal result = 0;
            
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.AppendLine("  Select ");
            sqlQuery.AppendLine("   coalesce(sum(coalesce(belob,0)),0) ");
            sqlQuery.AppendLine("  from FinPos P  (NOLOCK) ");
            sqlQuery.AppendLine("    join FinKtoPlanArter FK (NOLOCK) on (fk.FinKtoPlanArterId = p.FinKtoPlanArterId)");
            sqlQuery.AppendLine(String.Format("  where P.Finselskabnr = {0}", finSelskabNr));
            sqlQuery.AppendLine("  and P.Art = @art");
            // This bound is inclusive, while the opening balance uses a strict less-than on its
            // date.
            sqlQuery.AppendLine("  and bogforingsdato <= @toDate");
            sqlQuery.AppendLine(" and  BogforingsDato >= case (select kodetabelgruppe from kode (NOLOCK) where kodeid = fk.Kontotype)");
            sqlQuery.AppendLine("                          when 3 then '1900-01-01'");
            sqlQuery.AppendLine("                          when 4 then '1900-01-01'");
            sqlQuery.AppendLine("                          else (select TOP 1 FA.DatoFra from FinRegnskabsAar FA (NOLOCK) ");
            // The fiscal year is found from @fromDate, not @toDate. When fromdate lies in an
            // earlier fiscal year than todate, the sum therefore starts at that earlier year's
            // start and spans both years.
            sqlQuery.AppendLine(String.Format("            where fa.FinSelskabNr = {0} and fa.Datofra <= @fromDate order by fa.Datofra desc)", finSelskabNr));
            sqlQuery.AppendLine("                      end ");
            
            using (var connection = new SqlConnection(connectionString))
            {
                var objCmd = new SqlCommand(sqlQuery.ToString(), connection);
                objCmd.Parameters.Add("@art", SqlDbType.VarChar).Value = (object)art ?? DBNull.Value;
                objCmd.Parameters.Add("@toDate", SqlDbType.DateTime).Value = todate;
                objCmd.Parameters.Add("@fromDate", SqlDbType.DateTime).Value = fromdate;
                connection.Open();
                using (var reader = objCmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        result = reader.GetDecimal(0);
                    }
                }
            }

            return result;
        }

    }
}
