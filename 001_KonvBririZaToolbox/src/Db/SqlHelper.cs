using System;

namespace KonvBririZaToolbox.Db
{
    public static class SqlHelper
    {
        /// <summary>
        /// This builds a SQL literal. null becomes NULL, DateTime becomes a style-121 convert, and
        /// string becomes a quoted value. Any other type is converted to text with the invariant
        /// culture.
        /// </summary>
        public static string ConvertToSqlString(this object value)
        {
            if (value == null)
                return "NULL";

            var t = value.GetType();
            if (t == typeof(DateTime))
            {
                return DateTimeToSqlString(Convert.ToDateTime(value));
            }

            if (t == typeof(string))
            {
                return StringToSqlString(value);
            }
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string StringToSqlString(object value)
        {
            if (value == null)
                return "NULL";
                
            // Each single quote is doubled so it stays inside the literal. Example: O'Hara becomes
            // 'O''Hara'.
            string escaped = value.ToString().Replace("'", "''");
            return "'" + escaped + "'";
        }

        private static string DateTimeToSqlString(DateTime value)
        {
            // Style 121 reads yyyy-mm-dd hh:mi:ss.mmm. The parts are not zero-padded, for example
            // 2015-3-7 9:5:0.000, and only the milliseconds are forced to three digits.
            return (string.Format("convert(DateTime, '{0}-{1}-{2} {3}:{4}:{5}.{6:D3}', 121)", value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, value.Millisecond));
        }
    }
}
