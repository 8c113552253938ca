// Part of the SQL Server stand-in (see README): listens on 127.0.0.1 and speaks enough TDS 7.4
// (MS-TDS) for System.Data.SqlClient: PRELOGIN without encryption, LOGIN7 with SQL logins, SQL batches,
// RPC (sp_executesql and procedures by name), transaction manager requests, attention and connection
// reset. Each connection gets its own thread and session of the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public sealed class TdsServer : IDisposable
    {
        readonly ISqlEngine engine;
        readonly List<TdsConnection> connections = new List<TdsConnection>();
        TcpListener listener;
        int port, nextSpid = 51;
        long nextTransaction;
        volatile bool stopped;

        public TdsServer(ISqlEngine engine, int port)
        {
            this.engine = engine;
            this.port = port;
        }

        /// <summary>The port listened on (the free port chosen when 0 was given, once started).</summary>
        public int Port { get { return port; } }

        internal ISqlEngine Engine { get { return engine; } }
        internal long NewTransactionId() { return Interlocked.Increment(ref nextTransaction); }

        public void Start()
        {
            // Binds to IPv4 loopback only, so other hosts and IPv6 clients cannot connect, unlike
            // SQL Server, which listens on its configured addresses.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "TDS listener" }.Start();
        }

        void Accept()
        {
            while (!stopped)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                client.NoDelay = true;
                var connection = new TdsConnection(this, client, Interlocked.Increment(ref nextSpid));
                lock (connections) connections.Add(connection);
                new Thread(connection.Run) { IsBackground = true, Name = "TDS connection" }.Start();
            }
        }

        internal void Closed(TdsConnection connection)
        {
            lock (connections) connections.Remove(connection);
        }

        public void Dispose()
        {
            stopped = true;
            if (listener != null) listener.Stop();
            TdsConnection[] open;
            lock (connections) open = connections.ToArray();
            foreach (var c in open) c.Close();
        }
    }

    internal sealed class TdsConnection
    {
        const byte SqlBatch = 1, Rpc = 3, TabularResult = 4, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
        const byte StatusEom = 0x01, StatusResetConnection = 0x08, StatusResetSkipTran = 0x10;

        readonly TdsServer server;
        readonly TcpClient client;
        readonly Stream stream;
        readonly int spid;
        readonly string serverName = Environment.MachineName;
        int packetSize = 4096;
        ISqlSession session;
        string database;
        long transactionId;     // descriptor of the open transaction as the client knows it, 0 when none

        public TdsConnection(TdsServer server, TcpClient client, int spid)
        {
            this.server = server;
            this.client = client;
            this.spid = spid;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                byte type, status;
                byte[] payload;
                while (Receive(out type, out status, out payload))
                {
                    if (type == PreLogin) { Send(PreLoginResponse()); continue; }
                    if (type == Login7) { if (Login(payload)) continue; return; }
                    if (session == null) return;                       // nothing but PRELOGIN and LOGIN7 before the login
                    var w = new TdsWriter();
                    if ((status & (StatusResetConnection | StatusResetSkipTran)) != 0)
                    {
                        session.Reset();
                        SyncState(w, true);
                    }
                    switch (type)
                    {
                        case SqlBatch: Batch(payload, w); break;
                        case Rpc: RpcRequest(payload, w); break;
                        case TransactionManager: TransactionRequest(payload, w); break;
                        case Attention: w.Done(TdsWriter.TokDone, TdsWriter.DoneAttn, 0, 0); break;
                        default: return;
                    }
                    Send(w.ToArray());
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e) when (!(e is ThreadAbortException)) { Console.Error.WriteLine("SQL Server stand-in: connection ended: " + e); }
            finally
            {
                Close();
                if (session != null) session.Dispose();
                server.Closed(this);
            }
        }

        public void Close() { client.Close(); }

        // ---- packets ----

        /// <summary>Reads one message: its packets up to the one with END OF MESSAGE.</summary>
        bool Receive(out byte type, out byte status, out byte[] payload)
        {
            type = status = 0; payload = null;
            var header = new byte[8];
            var message = new MemoryStream();
            for (bool first = true; ; first = false)
            {
                if (!ReadFully(header)) return false;
                if (first) { type = header[0]; status = header[1]; }
                int length = header[2] << 8 | header[3];
                if (length < 8) throw new InvalidDataException("bad TDS packet length");
                var body = new byte[length - 8];
                if (!ReadFully(body)) return false;
                message.Write(body, 0, body.Length);
                if ((header[1] & StatusEom) != 0) break;
            }
            payload = message.ToArray();
            return true;
        }

        bool ReadFully(byte[] buffer)
        {
            for (int at = 0; at < buffer.Length; )
            {
                int n = stream.Read(buffer, at, buffer.Length - at);
                if (n <= 0) return false;
                at += n;
            }
            return true;
        }

        /// <summary>Sends a response as tabular-result packets of the negotiated size.</summary>
        void Send(byte[] data)
        {
            var output = new MemoryStream();
            int chunk = packetSize - 8, id = 1, at = 0;
            do
            {
                int n = Math.Min(chunk, data.Length - at);
                int length = n + 8;
                output.Write(new byte[] {
                    TabularResult, (byte)(at + n >= data.Length ? StatusEom : 0), (byte)(length >> 8), (byte)length,
                    (byte)(spid >> 8), (byte)spid, (byte)id++, 0 }, 0, 8);
                output.Write(data, at, n);
                at += n;
            } while (at < data.Length);
            stream.Write(output.GetBuffer(), 0, (int)output.Length);
            stream.Flush();
        }

        // ---- login ----

        static byte[] PreLoginResponse()
        {
            // options VERSION, ENCRYPTION, INSTOPT, MARS (type, offset, length; big-endian), then their data
            return new byte[] {
                0, 0, 21, 0, 6,   1, 0, 27, 0, 1,   2, 0, 28, 0, 1,   4, 0, 29, 0, 1,   0xFF,
                13, 0, 0x0F, 0xA1, 0, 0,   // 13.0.4001
                2,                         // ENCRYPT_NOT_SUP: no TLS, the login travels in clear
                0,                         // instance name accepted
                0 };                       // no MARS
        }

        bool Login(byte[] p)
        {
            int requested = BitConverter.ToInt32(p, 8);
            string user = LoginField(p, 40, false), password = LoginField(p, 44, true), db = LoginField(p, 68, false);
            var w = new TdsWriter();
            SqlErrorInfo error;
            session = server.Engine.Login(user, password, db, out error);
            if (session == null)
            {
                w.Message(0xAA, error ?? new SqlErrorInfo { Number = 18456, Class = 14, Message = "Login failed for user '" + user + "'." }, serverName);
                w.Done(TdsWriter.TokDone, TdsWriter.DoneError, 0, 0);
                Send(w.ToArray());
                return false;
            }
            database = session.Database;
            int size = requested < 512 ? 4096 : Math.Min(requested, 32767);
            w.EnvChange(1, database, "master");
            w.EnvChange(2, "us_english", "");
            w.EnvChange(7, TdsWriter.Collation, null);
            w.LoginAck();
            w.EnvChange(4, size.ToString(), packetSize.ToString());
            w.Done(TdsWriter.TokDone, 0, 0, 0);
            Send(w.ToArray());
            packetSize = size;
            return true;
        }

        /// <summary>A string of LOGIN7 by its offset/length pair; the password is stored with its nibbles
        /// swapped and XORed with 0xA5.</summary>
        static string LoginField(byte[] p, int at, bool password)
        {
            int offset = BitConverter.ToUInt16(p, at), chars = BitConverter.ToUInt16(p, at + 2);
            var bytes = new byte[chars * 2];
            Buffer.BlockCopy(p, offset, bytes, 0, bytes.Length);
            if (password)
                for (int i = 0; i < bytes.Length; i++)
                {
                    int x = bytes[i] ^ 0xA5;
                    bytes[i] = (byte)((x << 4 | x >> 4) & 0xFF);
                }
            return Encoding.Unicode.GetString(bytes);
        }

        // ---- requests ----

        void Batch(byte[] payload, TdsWriter w)
        {
            var r = new TdsReader(payload);
            r.SkipAllHeaders();
            var sink = new TdsSink(w, false, serverName);
            Run(sink, () => session.Execute(r.Rest(), new List<SqlParam>(), sink));
            SyncState(w, sink.AnyError);
            sink.End(TdsWriter.TokDone, false);
        }

        sealed class RpcCall { public string Name; public int ProcId; public List<SqlParam> Params = new List<SqlParam>(); }

        void RpcRequest(byte[] payload, TdsWriter w)
        {
            var calls = new List<RpcCall>();
            try
            {
                var r = new TdsReader(payload);
                r.SkipAllHeaders();
                while (!r.AtEnd)
                {
                    var call = new RpcCall();
                    int length = r.UShort();
                    if (length == 0xFFFF) call.ProcId = r.UShort(); else call.Name = r.Unicode(length);
                    r.UShort();                                            // option flags
                    while (!r.AtEnd && r.Peek() != 0x80 && r.Peek() != 0xFF && r.Peek() != 0xFE) call.Params.Add(r.Param());
                    if (!r.AtEnd) r.Byte();                                // batch separator of several RPCs
                    calls.Add(call);
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                var sink = new TdsSink(w, false, serverName);
                sink.Error(new SqlErrorInfo { Number = 8009, Message = e.Message });
                sink.End(TdsWriter.TokDone, false);
                return;
            }
            for (int i = 0; i < calls.Count; i++) Call(calls[i], w, i < calls.Count - 1);
        }

        void Call(RpcCall call, TdsWriter w, bool more)
        {
            var sink = new TdsSink(w, true, serverName);
            var ps = call.Params;
            string name = call.Name == null ? null : call.Name.Replace("[", "").Replace("]", "");
            if (name != null && name.Contains(".")) name = name.Substring(name.LastIndexOf('.') + 1);
            int? status = null;
            int first = 0;                                                 // ordinal of the first parameter the engine sees
            // Only ProcId 10 (sp_executesql) is served by id. The other well-known ids that SQL
            // Server accepts, such as sp_prepare, sp_execute and sp_prepexec, get error 2812 here.
            if (call.ProcId == 10 || string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                first = Math.Min(2, ps.Count);                             // @stmt, @params, then the parameters
                string stmt = ps.Count > 0 ? ps[0].Value as string : null;
                var missing = ps.GetRange(first, ps.Count - first).Find(p => p.IsDefault);
                if (stmt == null)
                    sink.Error(new SqlErrorInfo { Number = 201, Message = "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied." });
                else if (missing != null)
                    sink.Error(new SqlErrorInfo { Number = 8178, Message = $"The parameterized query '({ps[1].Value}){stmt}' expects the parameter '{missing.Name}', which was not supplied." });
                else
                    Run(sink, () => session.Execute(stmt, ps.GetRange(first, ps.Count - first), sink));
            }
            else if (string.Equals(name, "sp_reset_connection", StringComparison.OrdinalIgnoreCase))
            {
                Run(sink, () => session.Reset());
                SyncState(w, true);
            }
            else if (call.Name == null)
                sink.Error(new SqlErrorInfo { Number = 2812, Message = "Procedure with id " + call.ProcId + " is not supported by the SQL Server stand-in." });
            else
                Run(sink, () => status = session.ExecuteProcedure(call.Name, ps, sink));
            SyncState(w, sink.AnyError);
            sink.Flush();
            if (status.HasValue) w.ReturnStatus(status.Value);
            for (int i = first; i < ps.Count; i++)
            {
                int ordinal = i;
                if (ps[i].IsOutput) Run(sink, () => sink.ReturnValue(ordinal, ps[ordinal]));
            }
            sink.End(TdsWriter.TokDoneProc, more);
        }

        /// <summary>TM_BEGIN_XACT, TM_COMMIT_XACT, TM_ROLLBACK_XACT and TM_SAVE_XACT (MS-TDS 2.2.6.9).</summary>
        void TransactionRequest(byte[] payload, TdsWriter w)
        {
            var r = new TdsReader(payload);
            r.SkipAllHeaders();
            // Any request other than 5, 7, 8 and 9 gets error 8009 here, including the distributed
            // ones (DTC address, propagate, promote), which SQL Server serves.
            int request = r.UShort();
            var sink = new TdsSink(w, false, serverName);
            bool rollback = false;
            // The isolation level byte and the transaction name are read and ignored, whereas SQL
            // Server begins the transaction at that isolation level.
            if (request == 5) { r.Byte(); r.BVarChar(); Run(sink, session.BeginTransaction); }
            else if (request == 7 || request == 8)
            {
                string name = r.BVarChar();
                bool beginAgain = !r.AtEnd && (r.Byte() & 1) != 0;
                rollback = request == 8;
                if (name.Length > 0 && rollback)
                    Run(sink, () => session.Execute("ROLLBACK TRANSACTION [" + name.Replace("]", "]]") + "]", new List<SqlParam>(), sink));
                else if (!session.InTransaction)
                    sink.Error(new SqlErrorInfo { Number = rollback ? 3903 : 3902, Message = "The " + (rollback ? "ROLLBACK" : "COMMIT")
                        + " TRANSACTION request has no corresponding BEGIN TRANSACTION." });
                else
                    Run(sink, rollback ? (Action)session.Rollback : session.Commit);
                if (beginAgain)
                {
                    SyncState(w, rollback);
                    Run(sink, session.BeginTransaction);
                }
            }
            else if (request == 9)
            {
                string name = r.BVarChar();
                Run(sink, () => session.Execute("SAVE TRANSACTION [" + name.Replace("]", "]]") + "]", new List<SqlParam>(), sink));
            }
            else
                sink.Error(new SqlErrorInfo { Number = 8009, Message = "Transaction manager request " + request + " is not supported by the SQL Server stand-in." });
            SyncState(w, rollback || sink.AnyError);
            sink.End(TdsWriter.TokDone, false);
        }

        /// <summary>Runs an engine call; an exception from the engine (a fault of the stand-in) still gives
        /// the client a well-formed answer, as an error.</summary>
        void Run(TdsSink sink, Action action)
        {
            try { action(); }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                Console.Error.WriteLine("SQL Server stand-in: " + e);
                sink.Error(new SqlErrorInfo { Number = 50000, Message = "SQL Server stand-in: " + e.Message });
            }
        }

        /// <summary>ENVCHANGE for what the session changed: its database, or a transaction begun or ended
        /// (ended by rollback when the request failed or asked for one, else by commit).</summary>
        void SyncState(TdsWriter w, bool rollback)
        {
            string db = session.Database;
            if (db != database) { w.EnvChange(1, db, database); database = db; }
            bool open = session.InTransaction;
            if (open && transactionId == 0)
            {
                transactionId = server.NewTransactionId();
                w.EnvChange(8, BitConverter.GetBytes(transactionId), null);
            }
            else if (!open && transactionId != 0)
            {
                w.EnvChange((byte)(rollback ? 10 : 9), null, BitConverter.GetBytes(transactionId));
                transactionId = 0;
            }
        }
    }
}
