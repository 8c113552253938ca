/*
 * Runs one SQL query on a background thread and fills a named table in a DataSet the caller
 * supplies. DoWork stores the target table and DataSet, then starts ThreadMethod. ThreadMethod
 * opens its own connection, binds Params, fills the table, and reports the outcome through events.
 * OnDone receives 0 for success, 1 for failure and 2 for a stop. The connection string, SQL text,
 * timeout and Params must all be set before DoWork is called, because the worker thread reads
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

namespace KonvBririZaToolbox.Db
{
    public class QueryThread : IQueryThread
    {
        private Thread _thread;
        private DataSet _dataSet;
        private string _tablename;

        public event OnDebugEvent QtDebug;

        public string SqlConnectionString { get; set; }
        public string SqlString { get; set; }
        public int SqlTimeOut { get; set; }
        public string Message { get; set; }
        public Dictionary<string, string> Params { get; set; }

        /// <summary>
        /// The DataSet and table name are stored before Start, because the worker reads them at
        /// once. This catch only covers creating and starting the thread. Query errors are reported
        /// from ThreadMethod instead.
        /// </summary>
        public void DoWork(string atablename, DataSet adataSet)
        {
            try
            {
                _thread = new Thread(ThreadMethod);
                _dataSet = adataSet;
                _tablename = atablename;
                _thread.Start();
            }
            catch (Exception ex)
            {
                if (QtDebug != null) QtDebug("DoWork Exception: " + ex.Message);
            }
        }

        public void Stop()
        {
            // OnDone(2) is raised even when no thread was ever started.
            if (_thread != null) _thread.Abort();
            if (OnDone != null) OnDone(2);
        }

        public event OnDoneEvent OnDone;
        public event OnDoneDSEvent OnDSDone;


        public void ThreadMethod(object transaction)
        {
            try
            {
                var conn = new SqlConnection
                {
                    ConnectionString = SqlConnectionString
                };
                
                conn.Open();
                try
                {
                    // execute the query
                    var cmd = new SqlCommand
                    {
                        Connection = conn,
                        CommandText = SqlString,
                        CommandTimeout = SqlTimeOut
                    };

                    // A null parameter value is sent as DBNull, so the query sees SQL NULL.
                    if (Params != null)
                        foreach (var p in Params)
                            cmd.Parameters.AddWithValue(p.Key, (object)p.Value ?? DBNull.Value);

                    var adapter = new SqlDataAdapter(cmd);
                    // Fills the caller's own DataSet under the chosen table name. The caller and
                    // the worker thread share this object.
                    adapter.Fill(_dataSet, _tablename);
                }
                finally
                {
                    // close connection anyway 
                    conn.Close();
                }
                
                // The events run on the worker thread, after the connection has closed. If a
                // handler throws, the catch below also raises OnDone(1), and OnDSDone is then
                // skipped.
                if (OnDone != null) OnDone(0);
                if (OnDSDone != null) OnDSDone(0, _dataSet);
            }
            catch (Exception ex)
            {
                // Message keeps the text of the last failure for callers to read after OnDone(1).
                Message = ex.Message;
                if (QtDebug != null) QtDebug("ThreadMethod Exception: " + ex.Message);
                if (OnDone != null) OnDone(1);
            }
        }
    }
}
