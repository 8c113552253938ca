/*
 * Extension methods that read a typed column value from a SqlDataReader or a DataRow, by index or
 * by name. A NULL cell is returned as default(T) or as a supplied default.
 */
using System.Data;
using System.Data.SqlClient;

namespace KonvBririZaToolbox.Db
{
    public static class SqlExtension
    {
        /// <summary>
        /// A NULL cell gives default(T), so a NULL int column reads as 0. GetFieldValue still
        /// throws if T does not match the column type.
        /// </summary>
        public static T SafeGet<T>(this SqlDataReader reader, int col)
        {
            return reader.IsDBNull(col) ? default(T) : reader.GetFieldValue<T>(col);
        }

        public static T SafeGet<T>(this SqlDataReader reader, string nameOfColumn)
        {
            // GetOrdinal throws for an unknown column name, and nothing here catches it.
            var i = reader.GetOrdinal(nameOfColumn);
            return reader.IsDBNull(i) ? default(T) : reader.GetFieldValue<T>(i);
        }

        public static T SafeGet<T>(this SqlDataReader reader, int col, T defaultValue)
        {
            return reader.IsDBNull(col) ? defaultValue : reader.GetFieldValue<T>(col);
        }

        public static T SafeGet<T>(this SqlDataReader reader, string nameOfColumn, T defaultValue)
        {
            var i = reader.GetOrdinal(nameOfColumn);
            return reader.IsDBNull(i) ? defaultValue : reader.GetFieldValue<T>(i);
        }

        /// <summary>
        /// The DataRow versions catch every exception, so a missing column or a failed cast returns
        /// default(T) instead of throwing.
        /// </summary>
        public static T SafeGet<T>(this DataRow reader, int col)
        {
            try
            {
                return reader.IsNull(col) ? default(T) : reader.Field<T>(col);
            }
            catch
            {
                return default(T);
            }
        }

        public static T SafeGet<T>(this DataRow reader, string nameOfColumn)
        {
            try
            {
                return reader.IsNull(nameOfColumn) ? default(T) : reader.Field<T>(nameOfColumn);
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// A NULL cell returns the supplied defaultValue in place of default(T).
        /// </summary>
        public static T SafeGet<T>(this DataRow reader, int col, T defaultValue)
        {
            try
            {
                return reader.IsNull(col) ? defaultValue : reader.Field<T>(col);
            }
            catch
            {
                return default(T);
            }
        }

        public static T SafeGet<T>(this DataRow reader, string nameOfColumn, T defaultValue)
        {
            try
            {
                return reader.IsNull(nameOfColumn) ? defaultValue : reader.Field<T>(nameOfColumn);
            }
            catch
            {
                return default(T);
            }
        }
    }
}
