// Part of the SQL Server stand-in (see README): the server (databases, its one SQL login, the
// server-wide lock every batch runs under) and the sessions that run batches, procedures and
// transactions for the TDS listener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    public sealed class SqlEngine : ISqlEngine
    {
        /// <summary>Every batch runs under this lock.</summary>
        public readonly object Lock = new object();
        public readonly Dictionary<string, Database> Databases = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Bumped by every schema change; bound statements are bound again after one.</summary>
        public int SchemaVersion;
        public readonly RoutineRunner Routines;
        readonly string _user, _password;
        string _defaultDb;
        int _nextSpid = 51;

        public SqlEngine(string user, string password)
        {
            _user = user; _password = password;
            Routines = new RoutineRunner(this);
            CreateDatabase("master");
        }

        public void CreateDatabase(string name)
        {
            lock (Lock)
            {
                if (!Databases.ContainsKey(name)) Databases[name] = new Database(name, this);
                if (_defaultDb == null && !name.Equals("master", StringComparison.OrdinalIgnoreCase)) _defaultDb = name;
            }
        }

        public Database FindDatabase(string name) => name != null && Databases.TryGetValue(name, out var d) ? d : null;

        /// <summary>The host application's database script shipped with the stand-in.</summary>
        public static string HostScript
        {
            get
            {
                using (var s = typeof(SqlEngine).Assembly.GetManifestResourceStream("host-database.sql"))
                using (var r = new StreamReader(s)) return r.ReadToEnd();
            }
        }

        /// <summary>Runs a script of GO-separated batches in a database; throws with SQL Server's
        /// messages if any batch raised an error.</summary>
        public void RunScript(string database, string sql)
        {
            var errors = new List<string>();
            var sink = new ScriptSink(errors);
            using (var s = OpenSession(FindDatabase(database) ?? throw new ArgumentException("No database " + database), _user))
                foreach (var batch in Regex.Split(sql, @"^[ \t]*GO[ \t]*(?:--[^\r\n]*)?\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    if (batch.Trim().Length > 0) s.Execute(batch, null, sink);
            if (errors.Count > 0) throw new InvalidOperationException(string.Join(Environment.NewLine, errors));
        }

        sealed class ScriptSink : IResultSink
        {
            readonly List<string> _errors;
            public ScriptSink(List<string> errors) { _errors = errors; }
            public void ResultSet(IList<SqlColumnInfo> columns, IEnumerable<object[]> rows) { }
            public void Done(StatementKind kind, long? rowCount, bool inProc) { }
            public void Error(SqlErrorInfo e) => _errors.Add($"Msg {e.Number}, Level {e.Class}, Procedure {e.Procedure}, Line {e.Line}: {e.Message}");
            public void Info(string message) { }
        }

        public ISqlSession Login(string user, string password, string database, out SqlErrorInfo error)
        {
            lock (Lock)
            {
                error = null;
                if (!string.Equals(user, _user, StringComparison.OrdinalIgnoreCase) || password != _password)
                {
                    error = new SqlErrorInfo { Number = 18456, Class = 14, Message = $"Login failed for user '{user}'." };
                    return null;
                }
                var db = FindDatabase(string.IsNullOrEmpty(database) ? _defaultDb ?? "master" : database);
                if (db == null)
                {
                    error = new SqlErrorInfo { Number = 4060, Class = 11, Message = $"Cannot open database \"{database}\" requested by the login. The login failed." };
                    return null;
                }
                return OpenSession(db, user);
            }
        }

        Session OpenSession(Database db, string user) => new Session(this, db, user, _nextSpid++);
    }

    public sealed class Session : ISqlSession
    {
        public readonly SqlEngine Engine;
        public Database Db;
        readonly Database _loginDb;
        public readonly string User;
        public readonly int Spid;
        public int TranCount;
        public readonly List<Action> TranUndo = new List<Action>();
        public decimal? Identity;
        public bool NoCount;
        public Table IdentityInsert;

        public Session(SqlEngine engine, Database db, string user, int spid) { Engine = engine; Db = _loginDb = db; User = user; Spid = spid; }

        public string Database => Db.Name;
        public bool InTransaction => TranCount > 0;

        public void Execute(string sql, IList<SqlParam> parameters, IResultSink sink)
        {
            lock (Engine.Lock) RunBatch(sql, parameters, sink);
        }

        public int ExecuteProcedure(string name, IList<SqlParam> parameters, IResultSink sink)
        {
            lock (Engine.Lock)
            {
                var ps = parameters ?? new List<SqlParam>();
                var bare = name.Split('.').Last().Trim('[', ']');
                if (bare.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    var stmt = ps.Count > 0 ? ps[0].Value as string : null;
                    // The second sp_executesql argument, the parameter definition string, is
                    // skipped here, and parameter types come from the RPC parameters themselves;
                    // SQL Server declares the parameters from that definition string.
                    RunBatch(stmt ?? "", ps.Skip(2).ToList(), sink);
                    return 0;
                }
                var frame = new Frame { Session = this, Db = Db, Sink = sink, Vars = new object[0], Run = new StatementRun() };
                try
                {
                    if (!Db.Routines.TryGetValue(bare, out var r) || r.Kind != RoutineKind.Procedure)
                        throw new SqlFault(2812, $"Could not find stored procedure '{name}'.");
                    var args = ps.Select(p => new ArgValue
                    {
                        Name = string.IsNullOrEmpty(p.Name) ? null : p.Name.StartsWith("@") ? p.Name : "@" + p.Name,
                        Type = p.Type, Value = FromClr(p.Value, p.Type), IsOutput = p.IsOutput, IsDefault = p.IsDefault
                    }).ToList();
                    int status = Engine.Routines.RunProcedure(r, args, frame, sink, out var outs);
                    for (int i = 0; i < ps.Count; i++) if (outs[i] is object[] o) ps[i].Value = Conv.To(o[0], (SqlTypeInfo)o[1], ps[i].Type);
                    return status;
                }
                catch (Exception x)
                {
                    var e = x as SqlFault ?? Leaf.Internal(x);
                    Stmt.Report(e, 1, frame);
                    if (e.Abort == Abort.Batch && TranCount > 0) Rollback();
                    return -6;
                }
            }
        }

        static object FromClr(object v, SqlTypeInfo t)
        {
            if (v == null || v is DBNull) return null;
            SqlTypeInfo from = v switch
            {
                string s => Ty.NVarChar(-1), bool _ => Ty.Bit, byte _ => Ty.TinyInt, short _ => Ty.SmallInt, int _ => Ty.Int, long _ => Ty.BigInt,
                decimal d => Ty.Decimal(38, (decimal.GetBits(d)[3] >> 16) & 0xFF), double _ => Ty.Float, float _ => Ty.Real, DateTime _ => Ty.DateTime2,
                TimeSpan _ => Ty.Time, byte[] _ => Ty.VarBinary(-1), Guid _ => Ty.Guid, _ => Ty.NVarChar(-1)
            };
            if (v is decimal && Ty.IsMoney(t)) from = Ty.Money;
            return Conv.To(v, from, t);
        }

        void RunBatch(string sql, IList<SqlParam> parameters, IResultSink sink)
        {
            var ps = (parameters ?? new List<SqlParam>()).Select(p => (name: p.Name.StartsWith("@") ? p.Name : "@" + p.Name, p)).ToList();
            var boot = new Frame { Session = this, Db = Db, Sink = sink, Vars = new object[0] };
            Module m;
            try
            {
                var script = (TSqlScript)Compiler.Parser().Parse(new StringReader(sql), out var errs);
                if (errs.Count > 0) throw Compiler.SyntaxError(errs, sql);
                if (script.Batches.Count > 1)
                    throw new SqlFault(102, "Incorrect syntax near 'GO'.", Abort.Batch, 15) { Compile = true, Line = script.Batches[1].StartLine - 1 };
                var statements = script.Batches.Count == 0 ? new List<TSqlStatement>() : script.Batches[0].Statements.ToList();
                m = Compiler.Compile(Engine, Db, sql, statements, ps.Select(p => (p.name, p.p.Type)));
            }
            catch (Exception e)
            {
                Stmt.Report(e as SqlFault ?? Leaf.Internal(e), 1, boot);
                return;
            }
            var f = m.NewFrame(this, sink);
            try
            {
                for (int i = 0; i < ps.Count; i++) f.Vars[i] = FromClr(ps[i].p.Value, ps[i].p.Type);
                Stmt.RunList(m.Body, f);
            }
            catch (Exception x)
            {
                var e = x as SqlFault ?? Leaf.Internal(x);
                Stmt.Report(e, 1, f);
                if (e.Abort == Abort.Batch && TranCount > 0) Rollback();
            }
            for (int i = 0; i < ps.Count; i++) if (ps[i].p.IsOutput) ps[i].p.Value = f.Vars[i];
        }

        public void Reset()
        {
            lock (Engine.Lock)
            {
                if (TranCount > 0) Rollback();
                NoCount = false; IdentityInsert = null; Db = _loginDb; Identity = null;
            }
        }

        public void BeginTransaction() { lock (Engine.Lock) TranCount++; }

        public void Commit()
        {
            lock (Engine.Lock)
            {
                if (TranCount == 0) return;
                if (--TranCount == 0) TranUndo.Clear();
            }
        }

        public void Rollback()
        {
            lock (Engine.Lock)
            {
                for (int i = TranUndo.Count - 1; i >= 0; i--) TranUndo[i]();
                TranUndo.Clear();
                TranCount = 0;
            }
        }

        public void Dispose()
        {
            lock (Engine.Lock) if (TranCount > 0) Rollback();
        }
    }
}
