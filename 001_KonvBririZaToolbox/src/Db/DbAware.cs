/*
 * Wraps one SQL Server connection string and gives derived classes short helpers for running
 * queries, loading XML into DataSets and converting raw column values. Each query helper makes its
 * own connection, hands it to BririZaDatabase and disposes it when that call ends, so no
 * connection is shared between calls. The value converters add no logic of their own and pass
 * straight through to BririZaDatabase.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using System.Xml;

namespace KonvBririZaToolbox.Db
{
    public class DbAware
    {
        public readonly string ConnectionString;

        /// <summary>
        /// When integrated is true, user and psw are ignored and Windows authentication is used.
        /// Otherwise the user name and password go into the string. Every value is inserted exactly
        /// as given, with no quoting.
        /// </summary>
        public DbAware(string server, string database, string user, string psw, bool integrated = false)
        {
            ConnectionString = integrated
                ? "Persist Security Info=False;Integrated Security=True;" + "Initial Catalog=" + database +
                  ";Data Source=" + server
                : "Persist Security Info=False;User ID=" + user + ";Password=" + psw + ";Initial Catalog=" + database +
                  ";Data Source=" + server;
        }

        public DbAware(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Returns a new connection object on every call, not yet opened here. The caller owns it
        /// and must dispose it.
        /// </summary>
        protected SqlConnection GetConnection()
        {
            return new SqlConnection(ConnectionString);
        }

        /// <summary>
        /// The using block disposes the connection as soon as BririZaDatabase returns. The true
        /// argument is passed through unchanged.
        /// </summary>
        protected T DoSql<T>(string sql)
        {
            using (var sqlconnection = GetConnection())
            {
                return BririZaDatabase.DoSql<T>(sqlconnection, sql, true);
            }
        }

        protected List<T> GetData<T>(string sql, Func<SqlDataReader, T> readerfunction)
        {
            using (var sqlconnection = GetConnection())
            {
                return BririZaDatabase.GetData(sqlconnection, sql, readerfunction, true);
            }
        }

        /// <summary>
        /// The await sits inside the using block, so the connection is disposed only after the
        /// query task has finished, not when the task is first returned.
        /// </summary>
        protected async Task<List<T>> GetDataAsync<T>(string sql, Func<SqlDataReader, T> readerfunction)
        {
            using (var sqlconnection = GetConnection())
            {
                return await BririZaDatabase.GetDataAsync(sqlconnection, sql, readerfunction, true);
            }
        }

        protected XmlDocument GetDataAsXml(string sql)
        {
            using (var sqlconnection = GetConnection())
            {
                return BririZaDatabase.GetDataAsXml(sqlconnection, sql, true);
            }
        }

        protected System.Data.DataSet GetDataSetFromXml(string xmlString)
        {
            var returnDataSet = new System.Data.DataSet();
            // DTD processing is prohibited and no resolver is set, so input that contains a
            // DOCTYPE throws an XmlException and no external resource is fetched.
            using (var reader = XmlReader.Create(new StringReader(xmlString), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                returnDataSet.ReadXml(reader);
            }
            return returnDataSet;
        }

        protected System.Data.DataSet GetDataSetFromXmlFile(string fileName)
        {
            // A missing file gives null rather than an exception, so callers must check for null
            // before using the result.
            if (!File.Exists(fileName))
                return null;

            var returnDataSet = new System.Data.DataSet();
            var xmlDoc = new XmlDocument { XmlResolver = null };

            // The file is loaded into an XmlDocument with no resolver, then its OuterXml is read
            // again through the same restricted reader that GetDataSetFromXml uses.
            xmlDoc.Load(fileName);
            using (var reader = XmlReader.Create(new StringReader(xmlDoc.OuterXml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                returnDataSet.ReadXml(reader);
            }
            return returnDataSet;
        }

        protected int? GetIntValue(object value)
        {
            return BririZaDatabase.GetIntValue(value);
        }

        protected decimal? GetDecimalValue(object value)
        {
            return BririZaDatabase.GetDecimalValue(value);
        }

        protected DateTime? GetDatetimeValue(object value)
        {
            return BririZaDatabase.GetDatetimeValue(value);
        }

        protected DateTime? GetDatetimeValueFromInt(object value)
        {
            return BririZaDatabase.GetDatetimeValueFromInt(value);
        }

        /// <summary>
        /// defaultValue is returned when value is null or DBNull or cannot be converted.
        /// </summary>
        protected T GetValue<T>(object value, T defaultValue)
        {
            return BririZaDatabase.GetValue<T>(value, defaultValue);
        }

        protected T GetValue<T>(object value)
        {
            return BririZaDatabase.GetValue<T>(value);
        }
    }
}
