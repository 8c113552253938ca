using System;
using System.Data.SqlClient;
using System.Text;
using Microsoft.Win32;
using SqlServerStandIn;

namespace Tests.Support
{
    /// <summary>
    /// Hosts the SQL Server stand-in in the test process on a free port, with the host database in
    /// it, and writes a database profile (HKCU\Software\Valdafen System Design\DbId) that points at
    /// it, as the program's users have one. Disposing stops the server and removes the profile.
    /// </summary>
    public class SqlServerHost : IDisposable
    {
        public const string User = "opkr";
        public const string Password = "Hemmelig-æøå1";
        public const string Database = "Bolig";

        private readonly TdsServer _server;

        public SqlServerHost()
        {
            DbId = "Test" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Engine = new SqlEngine(User, Password);
            Engine.CreateDatabase(Database);
            Engine.RunScript(Database, SqlEngine.HostScript);
            _server = new TdsServer(Engine, 0);
            _server.Start();
            using (var key = Registry.CurrentUser.CreateSubKey(ProfileKey))
            {
                key.SetValue("DBSERVER", "127.0.0.1," + _server.Port);
                key.SetValue("DBNAME", Database);
                key.SetValue("DBUSERID", User);
                key.SetValue("DBPASSWORD", Convert.ToBase64String(Encoding.GetEncoding(1252).GetBytes(Password)).TrimEnd('='));
            }
        }

        public SqlEngine Engine { get; }

        public string DbId { get; }

        public string ProfileKey => @"Software\Valdafen System Design\" + DbId;

        public string ConnectionString => $"Data Source=127.0.0.1,{_server.Port};Initial Catalog={Database};User ID={User};Password={Password}";

        /// <summary>Runs the test's own SQL in the host database; values are @p0, @p1, ...</summary>
        public void Run(string sql, params object[] values)
        {
            Scalar(sql, values);
        }

        /// <summary>The first column of the first row of a query, read through SqlClient; values are @p0, @p1, ...</summary>
        public object Scalar(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                for (var i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public virtual void Dispose()
        {
            _server.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(ProfileKey, false);
        }
    }
}
