// Part of the SQL Server stand-in (see README): compiles batches and routine bodies into statements
// and runs them: procedural T-SQL, SELECT/INSERT/UPDATE/DELETE, EXEC, transactions, with SQL
// Server's error abort rules (statement, scope, batch).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    /// <summary>
    /// Compiles a batch or routine body into Stmt objects and runs them. Simple statements are
    /// bound on first use and bound again after a schema change, and the runner applies statement,
    /// scope and batch aborts. Several T-SQL forms that SQL Server accepts are refused here with
    /// compile error 40000, and some statements that change server behaviour in SQL Server are
    /// accepted but do nothing.
    /// </summary>
    public enum Flow { Next, Break, Continue, Return }

    /// <summary>A running batch or routine: its variables and where its output goes.</summary>
    public sealed class Frame
    {
        public object[] Vars;
        public Session Session;
        public Database Db;
        public Routine Routine;
        public IResultSink Sink;
        public bool InProc, InFunction;
        public decimal? ScopeIdentity;
        public int Nest;
        public object ReturnValue;
        public StatementRun Run;

        public Ctx Ctx() => new Ctx { Frame = this, Run = Run };
        public long? Count(long n) => Session.NoCount ? (long?)null : n;
    }

    /// <summary>A compiled batch or routine body.</summary>
    public sealed class Module
    {
        public SqlEngine Engine;
        public Database Db;
        public string Text;
        /// <summary>The routine this is the body of (null for a batch).</summary>
        public Routine Routine;
        /// <summary>Inline table functions: the query.</summary>
        public QueryPlan Inline;
        public int InlineVersion = -1;
        public readonly VarTable Vars = new VarTable();
        public List<Stmt> Body = new List<Stmt>();

        public Frame NewFrame(Session s, IResultSink sink)
        {
            var f = new Frame { Session = s, Db = Db, Sink = sink, Vars = new object[Vars.All.Count] };
            foreach (var v in Vars.All) if (v.TableDef != null) f.Vars[v.Slot] = Ddl.NewTableVariable(v.TableDef);
            return f;
        }
    }

    public abstract class Stmt
    {
        public int Line;
        public abstract Flow Run(Frame f);
        public virtual void Prebind() { }

        /// <summary>Runs statements in order; a statement-level error is reported and the next statement runs.</summary>
        public static Flow RunList(IEnumerable<Stmt> list, Frame f)
        {
            foreach (var s in list)
            {
                Flow fl;
                try { fl = s.Run(f); }
                catch (SqlFault e)
                {
                    Report(e, s.Line, f);
                    if (e.Abort != Abort.Statement || f.InFunction) throw;
                    continue;
                }
                if (fl != Flow.Next) return fl;
            }
            return Flow.Next;
        }

        public static void Report(SqlFault e, int line, Frame f)
        {
            if (e.Data.Contains("reported") || f.InFunction) return;
            e.Data["reported"] = true;
            f.Sink.Error(new SqlErrorInfo
            {
                Number = e.Number, Class = e.Class, State = (byte)(e.Number is 137 or 1087 ? 2 : 1), Message = e.Message,
                Procedure = e.Procedure ?? f.Routine?.Name ?? "", Line = e.Line > 0 ? e.Line : Math.Max(1, line)
            });
        }
    }

    sealed class BlockStmt : Stmt
    {
        public List<Stmt> Items;
        public override Flow Run(Frame f) => RunList(Items, f);
        public override void Prebind() { foreach (var s in Items) s.Prebind(); }
    }

    /// <summary>A condition bound on first use, and again after any schema change.</summary>
    sealed class LazyCond
    {
        readonly Func<Cond> _make; readonly SqlEngine _engine;
        Cond _c; int _v = -1;
        public LazyCond(Func<Cond> make, SqlEngine e) { _make = make; _engine = e; }
        public Cond Get() { if (_c == null || _v != _engine.SchemaVersion) { int v = _engine.SchemaVersion; _c = Leaf.Deferred(_make); _v = v; } return _c; }
        public bool Test(Frame f)
        {
            var prev = f.Run; f.Run = new StatementRun();
            try { return Get().Test(f.Ctx()) == true; } finally { f.Run = prev; }
        }
    }

    sealed class IfStmt : Stmt
    {
        public LazyCond Pred; public Stmt Then, Else;
        public override Flow Run(Frame f)
        {
            if (Pred.Test(f)) return RunList(new[] { Then }, f);
            return Else != null ? RunList(new[] { Else }, f) : Flow.Next;
        }
        public override void Prebind() { Leaf.TryPrebind(() => Pred.Get()); Then.Prebind(); Else?.Prebind(); }
    }

    sealed class WhileStmt : Stmt
    {
        public LazyCond Pred; public Stmt Body;
        public override Flow Run(Frame f)
        {
            while (Pred.Test(f))
            {
                var fl = RunList(new[] { Body }, f);
                if (fl == Flow.Break) break;
                if (fl == Flow.Return) return fl;
            }
            return Flow.Next;
        }
        public override void Prebind() { Leaf.TryPrebind(() => Pred.Get()); Body.Prebind(); }
    }

    /// <summary>A simple statement, bound on first use (and again after a schema change), run as one
    /// atomic step: its changes are undone if it fails.</summary>
    sealed class Leaf : Stmt
    {
        readonly TSqlStatement _ast; readonly Module _m;
        Func<Frame, Flow> _exec; int _version = -1;

        public Leaf(TSqlStatement ast, Module m) { _ast = ast; _m = m; Line = ast.StartLine; }

        void Bind()
        {
            int v = _m.Engine.SchemaVersion;
            _exec = Deferred(() => StatementBinder.Bind(_ast, new Binder(_m.Engine, _m.Db, _m.Vars), _m));
            _version = v;
        }

        /// <summary>A fault of the stand-in itself, reported as an error instead of ending the connection.</summary>
        public static SqlFault Internal(Exception e)
            => new SqlFault(50000, "SQL Server stand-in internal error: " + e.GetType().Name + ": " + e.Message, Abort.Batch);

        /// <summary>Binding at run time: a compile error ends the current scope (batch or procedure).</summary>
        public static T Deferred<T>(Func<T> bind)
        {
            try { return bind(); }
            catch (SqlFault e) when (e.Compile && e.Abort == Abort.Batch)
            {
                throw new SqlFault(e.Number, e.Message, Abort.Scope, e.Class) { Compile = true, Line = e.Line, Procedure = e.Procedure };
            }
        }

        /// <summary>Binding before the batch runs: objects that don't exist yet are resolved when the
        /// statement runs; any other compile error stops the whole batch.</summary>
        public static void TryPrebind(Action bind)
        {
            try { bind(); }
            catch (SqlFault e) when (e.Compile && e.Abort == Abort.Scope) { }
        }

        public override void Prebind()
        {
            TryPrebind(() =>
            {
                int v = _m.Engine.SchemaVersion;
                _exec = StatementBinder.Bind(_ast, new Binder(_m.Engine, _m.Db, _m.Vars), _m);
                _version = v;
            });
        }

        public override Flow Run(Frame f)
        {
            if (_exec == null || _version != _m.Engine.SchemaVersion) Bind();
            var prev = f.Run; var run = f.Run = new StatementRun();
            try
            {
                var r = _exec(f);
                if (f.Session.TranCount > 0) f.Session.TranUndo.AddRange(run.TranUndo);
                return r;
            }
            catch (Exception e)
            {
                for (int i = run.Undo.Count - 1; i >= 0; i--) run.Undo[i]();
                if (e is SqlFault) throw;
                throw Internal(e);
            }
            finally { f.Run = prev; }
        }
    }

    public static class Compiler
    {
        public static TSqlParser Parser() => new TSql150Parser(true);

        /// <summary>SQL Server's error for the first parse error: 102 near a token, 156 near a keyword.</summary>
        public static SqlFault SyntaxError(IList<ParseError> errs, string sql)
        {
            var e = errs[0];
            if (e.Message.StartsWith("The ORDER BY clause is not valid"))
                return new SqlFault(1033, "The ORDER BY clause is invalid in views, inline functions, derived tables, subqueries, and common table expressions, unless TOP, OFFSET or FOR XML is also specified.", Abort.Batch, 15) { Compile = true, Line = e.Line };
            var tokens = Parser().GetTokenStream(new StringReader(sql), out _)
                .Where(t => t.TokenType is not (TSqlTokenType.WhiteSpace or TSqlTokenType.SingleLineComment or TSqlTokenType.MultilineComment or TSqlTokenType.EndOfFile)).ToList();
            var tok = tokens.FirstOrDefault(t => t.Offset >= e.Offset) ?? tokens.LastOrDefault();
            if (tok == null) return new SqlFault(102, e.Message, Abort.Batch, 15) { Compile = true, Line = e.Line };
            bool keyword = tok.TokenType is not (TSqlTokenType.Identifier or TSqlTokenType.QuotedIdentifier)
                && tok.Text.All(c => char.IsLetter(c) || c == '_');
            return keyword
                ? new SqlFault(156, $"Incorrect syntax near the keyword '{tok.Text}'.", Abort.Batch, 15) { Compile = true, Line = tok.Line }
                : new SqlFault(102, $"Incorrect syntax near '{tok.Text}'.", Abort.Batch, 15) { Compile = true, Line = tok.Line };
        }

        /// <summary>Compiles statements into a module: declares the variables (137 for one used before
        /// its DECLARE) and binds every statement whose objects exist.</summary>
        public static Module Compile(SqlEngine engine, Database db, string text, IList<TSqlStatement> statements,
            IEnumerable<(string name, SqlTypeInfo type)> predeclared = null, TSqlFragment declarationsRoot = null, Action<Module> beforeScan = null)
        {
            var m = new Module { Engine = engine, Db = db, Text = text };
            if (predeclared != null) foreach (var (n, t) in predeclared) m.Vars.Add(n, t);
            beforeScan?.Invoke(m);
            DeclareVariables(m, statements, declarationsRoot);
            m.Body = statements.Select(s => Compile(s, m)).ToList();
            foreach (var s in m.Body) s.Prebind();
            return m;
        }

        public static Stmt Compile(TSqlStatement s, Module m)
        {
            switch (s)
            {
                case BeginEndBlockStatement b:
                    return new BlockStmt { Items = b.StatementList.Statements.Select(x => Compile(x, m)).ToList(), Line = s.StartLine };
                case IfStatement i:
                    return new IfStmt
                    {
                        Pred = new LazyCond(() => new Binder(m.Engine, m.Db, m.Vars).Bool(i.Predicate, null), m.Engine),
                        Then = Compile(i.ThenStatement, m), Else = i.ElseStatement == null ? null : Compile(i.ElseStatement, m), Line = s.StartLine
                    };
                case WhileStatement w:
                    return new WhileStmt { Pred = new LazyCond(() => new Binder(m.Engine, m.Db, m.Vars).Bool(w.Predicate, null), m.Engine), Body = Compile(w.Statement, m), Line = s.StartLine };
                case TryCatchStatement _:
                    // A TRY...CATCH block is refused at compile time with error 40000, whereas SQL
                    // Server runs it and passes errors to the CATCH block. Because of this, every
                    // error here follows the abort rules directly.
                    throw SqlFault.CompileError(40000, "The SQL Server stand-in does not support TRY...CATCH.");
            }
            return new Leaf(s, m);
        }

        sealed class VarScan : TSqlFragmentVisitor
        {
            public readonly List<(int off, int line, string name, TSqlFragment node)> Events = new List<(int, int, string, TSqlFragment)>();
            public readonly HashSet<TSqlFragment> Skip = new HashSet<TSqlFragment>();
            public readonly HashSet<TSqlFragment> TableRefs = new HashSet<TSqlFragment>();
            public override void Visit(DeclareVariableElement node) => Events.Add((node.VariableName.StartOffset, node.StartLine, node.VariableName.Value, node));
            public override void Visit(DeclareTableVariableBody node) => Events.Add((node.VariableName.StartOffset, node.StartLine, node.VariableName.Value, node));
            public override void Visit(ExecuteParameter node) { if (node.Variable != null) Skip.Add(node.Variable); }
            public override void Visit(VariableTableReference node) { TableRefs.Add(node.Variable); }
            public override void Visit(VariableReference node) => Events.Add((node.StartOffset, node.StartLine, node.Name, node));
            public override void ExplicitVisit(ProcedureParameter node) { }
            // A routine's body has its own variables; it is compiled when the CREATE runs.
            public override void ExplicitVisit(CreateProcedureStatement node) { }
            public override void ExplicitVisit(AlterProcedureStatement node) { }
            public override void ExplicitVisit(CreateOrAlterProcedureStatement node) { }
            public override void ExplicitVisit(CreateFunctionStatement node) { }
            public override void ExplicitVisit(AlterFunctionStatement node) { }
            public override void ExplicitVisit(CreateOrAlterFunctionStatement node) { }
        }

        static void DeclareVariables(Module m, IList<TSqlStatement> statements, TSqlFragment root)
        {
            var scan = new VarScan();
            if (root != null) root.Accept(scan); else foreach (var s in statements) s.Accept(scan);
            var b = new Binder(m.Engine, m.Db, m.Vars);
            foreach (var ev in scan.Events.OrderBy(e => e.off))
            {
                switch (ev.node)
                {
                    case DeclareVariableElement d:
                        try { m.Vars.Add(d.VariableName.Value, b.DataType(d.DataType)); }
                        catch (SqlFault e) { throw SqlFault.CompileError(e.Number, e.Message, Abort.Batch, e.Class == 16 ? (byte)15 : e.Class).At(ev.line); }
                        break;
                    case DeclareTableVariableBody t:
                        m.Vars.Add(t.VariableName.Value, null, Ddl.BuildTable(t.VariableName.Value, t.Definition, b, true));
                        break;
                    case VariableReference r:
                        if (scan.Skip.Contains(r)) break;
                        bool table = scan.TableRefs.Contains(r);
                        if (!m.Vars.ByName.TryGetValue(r.Name, out var vi) || (vi.TableDef != null) != table)
                            throw (table ? SqlFault.CompileError(1087, $"Must declare the table variable \"{r.Name}\".", Abort.Batch, 15)
                                         : SqlFault.CompileError(137, $"Must declare the scalar variable \"{r.Name}\".", Abort.Batch, 15)).At(ev.line);
                        break;
                }
            }
        }

        public static SqlFault At(this SqlFault e, int line) { e.Line = line; return e; }
    }

    /// <summary>Binds one simple statement to the action that runs it.</summary>
    public static class StatementBinder
    {
        static SqlFault Err(int n, string m, Abort a = Abort.Statement) => new SqlFault(n, m, a);
        static SqlFault Unsupported(TSqlFragment f) => SqlFault.CompileError(40000, $"The SQL Server stand-in does not support the statement '{Binder.Text(f).Trim()}'.", Abort.Statement);

        public static Func<Frame, Flow> Bind(TSqlStatement st, Binder b, Module m)
        {
            switch (st)
            {
                case SelectStatement sel: return Select(sel, b);
                case InsertStatement ins: return Dml.Insert(ins, b);
                case UpdateStatement upd: return Dml.Update(upd, b);
                case DeleteStatement del: return Dml.Delete(del, b);
                case DeclareVariableStatement dv:
                {
                    var assigns = dv.Declarations.Where(d => d.Value != null)
                        .Select(d => { var vi = b.Vars.ByName[d.VariableName.Value]; return (vi.Slot, b.Coerce(b.Scalar(d.Value, null), vi.Type)); }).ToList();
                    return f =>
                    {
                        var c = f.Ctx();
                        foreach (var (slot, e) in assigns) f.Vars[slot] = e.Eval(c);
                        return Flow.Next;
                    };
                }
                case DeclareTableVariableStatement _: return f => Flow.Next;
                case SetVariableStatement sv:
                {
                    if (sv.Expression == null || sv.Variable == null) throw Unsupported(st);
                    if (!b.Vars.ByName.TryGetValue(sv.Variable.Name, out var vi) || vi.TableDef != null)
                        throw SqlFault.CompileError(137, $"Must declare the scalar variable \"{sv.Variable.Name}\".");
                    var e = b.Scalar(sv.Expression, null);
                    if (sv.AssignmentKind != AssignmentKind.Equals) e = b.Arithmetic(Binder.CompoundOp(sv.AssignmentKind), new VarExpr { Slot = vi.Slot, Type = vi.Type }, e);
                    e = b.Coerce(e, vi.Type);
                    int slot = vi.Slot;
                    return f => { f.Vars[slot] = e.Eval(f.Ctx()); return Flow.Next; };
                }
                case PredicateSetStatement ps:
                {
                    bool nocount = (ps.Options & SetOptions.NoCount) != 0, on = ps.IsOn;
                    return f => { if (nocount) f.Session.NoCount = on; return Flow.Next; };
                }
                case SetIdentityInsertStatement si:
                {
                    var name = si.Table.BaseIdentifier.Value; bool on = si.IsOn;
                    return f =>
                    {
                        if (!f.Db.Tables.TryGetValue(name, out var t)) throw Binder.InvalidObject(si.Table);
                        if (t.IdentityIndex < 0) throw Err(8106, $"Table '{name}' does not have the identity property. Cannot perform SET operation.");
                        f.Session.IdentityInsert = on ? t : null;
                        return Flow.Next;
                    };
                }
                // SET ROWCOUNT, SET TRANSACTION ISOLATION LEVEL and the other SET options reaching
                // this case are accepted with no effect. In SQL Server, SET ROWCOUNT caps the rows
                // that later statements return or change, and the isolation level changes how
                // reads take locks.
                case SetRowCountStatement _: case SetTransactionIsolationLevelStatement _: case SetOnOffStatement _: case SetCommandStatement _:
                    return f => Flow.Next;
                case ReturnStatement r:
                {
                    Expr e = null;
                    if (r.Expression != null)
                    {
                        e = b.Scalar(r.Expression, null);
                        var rt = m.Routine;
                        e = b.Coerce(e, rt != null && rt.Kind == RoutineKind.ScalarFunction ? rt.Returns : Ty.Int);
                    }
                    return f => { f.ReturnValue = e?.Eval(f.Ctx()); return Flow.Return; };
                }
                case BreakStatement _: return f => Flow.Break;
                case ContinueStatement _: return f => Flow.Continue;
                case PrintStatement p:
                {
                    var e = b.Scalar(p.Expression, null);
                    return f => { var v = e.Eval(f.Ctx()); f.Sink.Info(v == null ? "" : Conv.ToText(v, e.Type, Ty.NVarChar(-1))); return Flow.Next; };
                }
                case RaiseErrorStatement re:
                {
                    // The RAISERROR state argument is never read. The error goes out through
                    // Report, which gives state 1 for these numbers, whereas SQL Server reports
                    // the state that was passed.
                    var msg = b.Scalar(re.FirstParameter, null); var sev = b.Scalar(re.SecondParameter, null);
                    var args = re.OptionalParameters.Select(x => b.Scalar(x, null)).ToArray();
                    return f =>
                    {
                        var c = f.Ctx();
                        var mv = msg.Eval(c);
                        int severity = Convert.ToInt32(sev.Eval(c));
                        var text = mv is string s ? FormatMessage(s, args.Select(a => a.Eval(c)).ToArray()) : $"Error {mv}";
                        if (severity <= 10) { f.Sink.Info(text); return Flow.Next; }
                        throw new SqlFault(mv is string ? 50000 : Convert.ToInt32(mv), text, Abort.Statement, (byte)severity);
                    };
                }
                case ThrowStatement th:
                {
                    if (th.ErrorNumber == null) throw Unsupported(st);
                    // THROW's state argument is ignored here, whereas SQL Server reports the state
                    // it is given.
                    var n = b.Scalar(th.ErrorNumber, null); var msg = b.Scalar(th.Message, null);
                    return f => throw new SqlFault(Convert.ToInt32(n.Eval(f.Ctx())), Convert.ToString(msg.Eval(f.Ctx())), Abort.Batch);
                }
                case ExecuteStatement ex: return Exec(ex.ExecuteSpecification, b, null);
                case BeginTransactionStatement _: return f => { f.Session.BeginTransaction(); return Flow.Next; };
                case CommitTransactionStatement _:
                    return f =>
                    {
                        if (f.Session.TranCount == 0) throw Err(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                        f.Session.Commit(); return Flow.Next;
                    };
                // Any ROLLBACK, even one that names a savepoint, undoes the whole transaction and
                // sets TranCount to 0. In SQL Server, rolling back to a savepoint undoes only the
                // work after that savepoint and leaves @@TRANCOUNT unchanged.
                case RollbackTransactionStatement _:
                    return f =>
                    {
                        if (f.Session.TranCount == 0) throw Err(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                        f.Session.Rollback(); return Flow.Next;
                    };
                // SAVE TRANSACTION records no savepoint here, so a later rollback to it cannot
                // stop there.
                case SaveTransactionStatement _: return f => Flow.Next;
                case UseStatement u:
                    return f =>
                    {
                        var db = m.Engine.FindDatabase(u.DatabaseName.Value) ?? throw Err(911, $"Database '{u.DatabaseName.Value}' does not exist. Make sure that the name is entered correctly.");
                        f.Session.Db = db; return Flow.Next;
                    };
            }
            var ddl = Ddl.Bind(st, b, m);
            if (ddl != null) return ddl;
            throw Unsupported(st);
        }

        static string FormatMessage(string s, object[] args)
        {
            int i = 0;
            // Each format specifier is replaced with Convert.ToString of the next argument, so
            // width, precision, flags and the x, X, o and u conversions have no effect. For
            // example, '%5d' with 42 gives "42" here, while SQL Server's RAISERROR pads it to "
            // 42"; '%x' with 255 gives "255", not "ff".
            return System.Text.RegularExpressions.Regex.Replace(s, @"%[-+ 0#]*\d*(?:\.\d+)?[dislouxXI]|%%", x => x.Value == "%%" ? "%" : i < args.Length ? Convert.ToString(args[i++]) : "(null)");
        }

        public static IList<SqlColumnInfo> ColumnInfo(IEnumerable<OutCol> cols)
            => cols.Select(c => new SqlColumnInfo { Name = c.Name, Type = c.Type, Nullable = c.Nullable, Identity = c.Identity }).ToList();

        static Func<Frame, Flow> Select(SelectStatement sel, Binder b)
        {
            // SELECT ... INTO and a leading WITH common table expression are refused here, whereas
            // SQL Server runs both.
            if (sel.Into != null) throw Unsupported(sel);
            if (sel.WithCtesAndXmlNamespaces != null) throw Unsupported(sel);
            var plan = b.Query(sel.QueryExpression, null, false);
            bool assign = plan is SelectPlan sp && sp.AssignSlots != null;
            var cols = ColumnInfo(plan.Columns);
            return f =>
            {
                var rows = plan.Rows(f.Ctx());
                if (assign) return Flow.Next;
                f.Sink.ResultSet(cols, rows);
                f.Sink.Done(StatementKind.Select, f.Count(rows.Count), f.InProc);
                return Flow.Next;
            };
        }

        sealed class Arg
        {
            public string Name;
            public Expr Value;
            public bool IsDefault, IsOutput;
            public int OutSlot = -1;
            public SqlTypeInfo OutType;
        }

        /// <summary>EXEC of a procedure or of a dynamic string; with <paramref name="capture"/> the
        /// result sets go there (INSERT ... EXEC).</summary>
        public static Func<Frame, Flow> Exec(ExecuteSpecification spec, Binder b, CaptureSink capture)
        {
            VarInfo ret = null;
            if (spec.Variable != null) ret = b.Vars.ByName[spec.Variable.Name];
            switch (spec.ExecutableEntity)
            {
                case ExecutableStringList sl:
                {
                    var parts = sl.Strings.Select(x => b.Scalar(x, null)).ToArray();
                    return f =>
                    {
                        var c = f.Ctx();
                        var text = string.Concat(parts.Select(p => p.Eval(c) is object v ? Conv.ToText(v, p.Type, Ty.NVarChar(-1)) : ""));
                        f.Session.Engine.Routines.RunDynamic(text, new List<(string, SqlTypeInfo, object)>(), f, capture ?? f.Sink);
                        return Flow.Next;
                    };
                }
                case ExecutableProcedureReference pr:
                {
                    // EXEC of a procedure named by a variable is refused here, whereas SQL Server
                    // resolves the name held in the variable at run time.
                    if (pr.ProcedureReference.ProcedureVariable != null) throw Unsupported(spec);
                    var name = pr.ProcedureReference.ProcedureReference.Name;
                    var args = new List<Arg>();
                    foreach (var p in pr.Parameters)
                    {
                        var a = new Arg { Name = p.Variable?.Name, IsOutput = p.IsOutput };
                        if (p.ParameterValue is DefaultLiteral) a.IsDefault = true;
                        else a.Value = b.Scalar(p.ParameterValue, null);
                        if (p.IsOutput && p.ParameterValue is VariableReference vr) { var vi = b.Vars.ByName[vr.Name]; a.OutSlot = vi.Slot; a.OutType = vi.Type; }
                        args.Add(a);
                    }
                    var dbName = name.DatabaseIdentifier?.Value;
                    var procName = name.BaseIdentifier.Value;
                    return f =>
                    {
                        var c = f.Ctx();
                        var values = args.Select(a => new ArgValue { Name = a.Name, IsDefault = a.IsDefault, IsOutput = a.IsOutput, Type = a.Value?.Type, Value = a.Value?.Eval(c) }).ToList();
                        var sink = (IResultSink)capture ?? f.Sink;
                        var routines = f.Session.Engine.Routines;
                        object[] outs;
                        int status = 0;
                        if (procName.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                            outs = routines.ExecuteSql(values, f, sink);
                        else
                        {
                            var db = dbName == null ? f.Db : f.Session.Engine.FindDatabase(dbName) ?? throw Err(911, $"Database '{dbName}' does not exist. Make sure that the name is entered correctly.");
                            if (!db.Routines.TryGetValue(procName, out var r) || r.Kind != RoutineKind.Procedure)
                                throw Err(2812, $"Could not find stored procedure '{string.Join(".", name.Identifiers.Select(i => i.Value))}'.");
                            status = routines.RunProcedure(r, values, f, sink, out outs);
                        }
                        for (int i = 0; i < args.Count; i++)
                            if (args[i].OutSlot >= 0 && outs[i] is object[] o) f.Vars[args[i].OutSlot] = Conv.To(o[0], (SqlTypeInfo)o[1], args[i].OutType);
                        if (ret != null) f.Vars[ret.Slot] = Conv.To(status, Ty.Int, ret.Type);
                        return Flow.Next;
                    };
                }
            }
            throw Unsupported(spec);
        }
    }

    /// <summary>Collects result sets instead of sending them (INSERT ... EXEC).</summary>
    public sealed class CaptureSink : IResultSink
    {
        public IResultSink Inner;
        public readonly List<(IList<SqlColumnInfo> cols, List<object[]> rows)> Sets = new List<(IList<SqlColumnInfo>, List<object[]>)>();
        public void ResultSet(IList<SqlColumnInfo> columns, IEnumerable<object[]> rows) => Sets.Add((columns, rows.ToList()));
        public void Done(StatementKind kind, long? rowCount, bool inProc) { if (kind != StatementKind.Select) Inner.Done(kind, rowCount, inProc); }
        public void Error(SqlErrorInfo error) => Inner.Error(error);
        public void Info(string message) => Inner.Info(message);
    }

    public sealed class NullSink : IResultSink
    {
        public void ResultSet(IList<SqlColumnInfo> columns, IEnumerable<object[]> rows) { }
        public void Done(StatementKind kind, long? rowCount, bool inProc) { }
        public void Error(SqlErrorInfo error) { }
        public void Info(string message) { }
    }

    sealed class RefEq : IEqualityComparer<object[]>
    {
        public static readonly RefEq I = new RefEq();
        public bool Equals(object[] a, object[] b) => ReferenceEquals(a, b);
        public int GetHashCode(object[] a) => RuntimeHelpers.GetHashCode(a);
    }

    /// <summary>INSERT, UPDATE and DELETE with SQL Server's checks (NOT NULL, lengths, keys, identity).</summary>
    public static class Dml
    {
        static SqlFault Err(int n, string m, Abort a = Abort.Statement) => new SqlFault(n, m, a);

        static Table Target(TableReference tr, Binder b, out string display, out int varSlot)
        {
            varSlot = -1;
            switch (tr)
            {
                case NamedTableReference nt:
                {
                    var t = b.FindTable(nt.SchemaObject, out var db, out var isView);
                    if (t == null) throw Binder.InvalidObject(nt.SchemaObject);
                    if (isView) throw SqlFault.CompileError(259, "Ad hoc updates to system catalogs are not allowed.", Abort.Statement);
                    display = $"{db.Name}.{t.Schema}.{t.Name}";
                    return t;
                }
                case VariableTableReference vt:
                {
                    if (!b.Vars.ByName.TryGetValue(vt.Variable.Name, out var vi) || vi.TableDef == null)
                        throw SqlFault.CompileError(1087, $"Must declare the table variable \"{vt.Variable.Name}\".");
                    varSlot = vi.Slot; display = vt.Variable.Name;
                    return vi.TableDef;
                }
            }
            throw SqlFault.CompileError(40000, "The SQL Server stand-in does not support this DML target.", Abort.Statement);
        }

        static Table Current(Table bound, int varSlot, Frame f)
        {
            if (varSlot >= 0) return (Table)f.Vars[varSlot];
            foreach (var db in f.Session.Engine.Databases.Values)
                if (db.Tables.TryGetValue(bound.Name, out var t) && (ReferenceEquals(t, bound) || t.ObjectId == bound.ObjectId)) return t;
            return bound;
        }

        /// <summary>A value made ready for a column: length checked (2628) and converted.</summary>
        public static object Store(object v, SqlTypeInfo from, Column col, string table)
        {
            if (v == null) return null;
            var t = col.Type;
            if (t.Length > 0)
            {
                if (v is string s && Ty.IsString(from) && (Ty.IsString(t) || t.Kind == SqlKind.Xml))
                {
                    var trimmed = s.TrimEnd(' ');
                    if (trimmed.Length > t.Length)
                        throw Err(2628, $"String or binary data would be truncated in table '{table}', column '{col.Name}'. Truncated value: '{trimmed.Substring(0, t.Length)}'.");
                    if (s.Length > t.Length) v = trimmed;
                }
                else if (v is byte[] bytes && Ty.IsBinary(from) && Ty.IsBinary(t) && bytes.Length > t.Length)
                    throw Err(2628, $"String or binary data would be truncated in table '{table}', column '{col.Name}'. Truncated value: ''.");
            }
            return Conv.To(v, from, t);
        }

        static SqlFault NullFault(Column c, string table, string op)
            => Err(515, $"Cannot insert the value NULL into column '{c.Name}', table '{table}'; column does not allow nulls. {op} fails.");

        static string KeyText(Table t, UniqueKey k, object[] row)
            => string.Join(", ", k.Columns.Select(i => row[i] == null ? "<NULL>" : Conv.ToText(row[i], t.Columns[i].Type, Ty.NVarChar(-1))));

        /// <summary>Checks PRIMARY KEY/UNIQUE constraints and unique indexes for the table's rows after the change.</summary>
        public static void CheckKeys(Table t, IEnumerable<object[]> added, ISet<object[]> removed)
        {
            if (t.Keys.Count == 0) return;
            var add = added.ToList();
            foreach (var k in t.Keys)
            {
                var seen = new HashSet<RowKey>();
                foreach (var r in t.Rows)
                    if (removed == null || !removed.Contains(r)) seen.Add(new RowKey(k.Columns.Select(i => r[i]).ToArray(), k.Columns.Length));
                foreach (var r in add)
                {
                    if (seen.Add(new RowKey(k.Columns.Select(i => r[i]).ToArray(), k.Columns.Length))) continue;
                    var obj = t.IsVariable ? t.Name : $"{t.Schema}.{t.Name}";
                    if (k.IsIndex) throw Err(2601, $"Cannot insert duplicate key row in object '{obj}' with unique index '{k.Name}'. The duplicate key value is ({KeyText(t, k, r)}).");
                    throw Err(2627, $"Violation of {(k.Primary ? "PRIMARY KEY" : "UNIQUE KEY")} constraint '{k.Name}'. Cannot insert duplicate key in object '{obj}'. The duplicate key value is ({KeyText(t, k, r)}).");
                }
            }
        }

        public static Func<Frame, Flow> Insert(InsertStatement ins, Binder b)
        {
            var spec = ins.InsertSpecification;
            // INSERT with an OUTPUT clause, OUTPUT INTO or TOP is refused here, whereas SQL Server
            // supports all three.
            if (spec.OutputClause != null || spec.OutputIntoClause != null || spec.TopRowFilter != null) throw SqlFault.CompileError(40000, "The SQL Server stand-in does not support this INSERT form.", Abort.Statement);
            var bound = Target(spec.Target, b, out var display, out var varSlot);
            var cols = new List<int>();
            if (spec.Columns.Count > 0)
            {
                foreach (var c in spec.Columns)
                {
                    var name = c.MultiPartIdentifier.Identifiers.Last().Value;
                    int i = bound.ColumnIndex(name);
                    if (i < 0) throw SqlFault.CompileError(207, $"Invalid column name '{name}'.");
                    if (cols.Contains(i)) throw SqlFault.CompileError(264, $"The column name '{name}' is specified more than once in the SET clause or column list of an INSERT. A column cannot be assigned more than one value in the same clause. Modify the clause to make sure that a column is updated only once. If this statement updates or inserts columns into a view, column aliasing can conceal the duplication in your code.");
                    cols.Add(i);
                }
            }
            else cols.AddRange(Enumerable.Range(0, bound.Columns.Count).Where(i => !bound.Columns[i].Identity));
            bool explicitCols = spec.Columns.Count > 0;
            SqlFault CountError(bool fewer) => !explicitCols
                ? SqlFault.CompileError(213, "Column name or number of supplied values does not match table definition.")
                : fewer ? SqlFault.CompileError(120, "The select list for the INSERT statement contains fewer items than the insert list. The number of SELECT values must match the number of INSERT columns.")
                        : SqlFault.CompileError(121, "The select list for the INSERT statement contains more items than the insert list. The number of SELECT values must match the number of INSERT columns.");
            int identity = bound.IdentityIndex;
            bool explicitIdentity = identity >= 0 && cols.Contains(identity);
            var defaults = bound.Columns.Select(c => c.Default == null ? null : b.Coerce(new Binder(b.Engine, b.Db, new VarTable()).Scalar(c.Default, null), c.Type)).ToArray();

            Func<Frame, List<(object[] vals, SqlTypeInfo[] types)>> source;
            switch (spec.InsertSource)
            {
                case ValuesInsertSource vs when vs.IsDefaultValues:
                    cols.Clear();
                    source = f => new List<(object[], SqlTypeInfo[])> { (new object[0], new SqlTypeInfo[0]) };
                    break;
                case ValuesInsertSource vs:
                {
                    var rows = new List<Expr[]>();
                    foreach (var rv in vs.RowValues)
                    {
                        if (rv.ColumnValues.Count != cols.Count)
                        {
                            if (!explicitCols) throw SqlFault.CompileError(213, "Column name or number of supplied values does not match table definition.");
                            if (rv.ColumnValues.Count > cols.Count) throw SqlFault.CompileError(110, "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
                            throw SqlFault.CompileError(109, "There are more columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
                        }
                        rows.Add(rv.ColumnValues.Select((v, i) =>
                        {
                            var col = bound.Columns[cols[i]];
                            if (v is DefaultLiteral) return (Expr)new DefaultMarker();
                            var e = b.Scalar(v, null);
                            if (!e.IsNullLiteral) Conv.CheckImplicit(e.Type, col.Type);
                            return e;
                        }).ToArray());
                    }
                    source = f =>
                    {
                        var c = f.Ctx();
                        return rows.Select(r => (r.Select(e => e is DefaultMarker ? DefaultMarker.Value : e.Eval(c)).ToArray(), r.Select(e => e.Type).ToArray())).ToList();
                    };
                    break;
                }
                case SelectInsertSource ss:
                {
                    var plan = b.Query(ss.Select, null, false);
                    if (plan.Columns.Count != cols.Count) throw CountError(plan.Columns.Count < cols.Count);
                    for (int i = 0; i < cols.Count; i++)
                        if (!plan.Columns[i].NullTyped) Conv.CheckImplicit(plan.Columns[i].Type, bound.Columns[cols[i]].Type);
                    var types = plan.Columns.Select(c => c.Type).ToArray();
                    source = f => plan.Rows(f.Ctx()).Select(r => (r, types)).ToList();
                    break;
                }
                case ExecuteInsertSource es:
                {
                    var capture = new CaptureSink();
                    var exec = StatementBinder.Exec(es.Execute, b, capture);
                    source = f =>
                    {
                        capture.Inner = f.Sink; capture.Sets.Clear();
                        exec(f);
                        var result = new List<(object[], SqlTypeInfo[])>();
                        foreach (var (rc, rr) in capture.Sets)
                        {
                            if (rc.Count != cols.Count) throw Err(213, "Column name or number of supplied values does not match table definition.");
                            var types = rc.Select(x => x.Type).ToArray();
                            result.AddRange(rr.Select(r => (r, types)));
                        }
                        return result;
                    };
                    break;
                }
                default: throw SqlFault.CompileError(40000, "The SQL Server stand-in does not support this INSERT source.", Abort.Statement);
            }

            return f =>
            {
                var t = Current(bound, varSlot, f);
                if (explicitIdentity && f.Session.IdentityInsert != t)
                    throw Err(544, $"Cannot insert explicit value for identity column in table '{(t.IsVariable ? display : t.Name)}' when IDENTITY_INSERT is set to OFF.");
                var input = source(f);
                var c = f.Ctx();
                var newRows = new List<object[]>();
                long? lastIdentity = null;
                foreach (var (vals, types) in input)
                {
                    var row = new object[t.Columns.Count];
                    var given = new bool[t.Columns.Count];
                    for (int i = 0; i < cols.Count; i++)
                    {
                        var col = t.Columns[cols[i]];
                        given[cols[i]] = true;
                        row[cols[i]] = ReferenceEquals(vals[i], DefaultMarker.Value)
                            ? (defaults[cols[i]]?.Eval(c)) : Store(vals[i], types[i], col, display);
                    }
                    for (int i = 0; i < row.Length; i++)
                    {
                        var col = t.Columns[i];
                        if (col.Identity && !given[i]) { row[i] = Conv.To(t.NextIdentity(), Ty.BigInt, col.Type); lastIdentity = Convert.ToInt64(row[i]); }
                        else if (!given[i] && defaults[i] != null) row[i] = defaults[i].Eval(c);
                        if (row[i] == null && !col.Nullable) throw NullFault(col, display, "INSERT");
                    }
                    if (explicitIdentity && row[identity] != null)
                    {
                        long v = Convert.ToInt64(row[identity]);
                        if (t.LastIdentity == null || v > t.LastIdentity) t.LastIdentity = v;
                        lastIdentity = v;
                    }
                    newRows.Add(row);
                }
                CheckKeys(t, newRows, null);
                t.Rows.AddRange(newRows);
                var added = new HashSet<object[]>(newRows, RefEq.I);
                f.Run.Record(() => t.Rows.RemoveAll(r => added.Contains(r)), t);
                if (lastIdentity != null && !t.IsVariable) { f.Session.Identity = lastIdentity; f.ScopeIdentity = lastIdentity; }
                f.Sink.Done(StatementKind.Insert, f.Count(newRows.Count), f.InProc);
                return Flow.Next;
            };
        }

        sealed class DefaultMarker : Expr
        {
            public static readonly object Value = new object();
            public override object Eval(Ctx c) => Value;
        }

        /// <summary>The FROM of an UPDATE/DELETE (or the target alone) and the source the target is.</summary>
        static (FromNode node, SourceInfo target, Scope scope) Sources(TableReference target, FromClause from, Binder b)
        {
            var s = new Scope();
            if (from == null)
            {
                var n = b.From(target, s);
                return (n, s.Sources[0], s);
            }
            FromNode node = null;
            foreach (var tr in from.TableReferences)
            {
                var n = b.From(tr, s);
                node = node == null ? n : new JoinNode { L = node, R = n, Kind = "CROSS", Offset = node.Offset, Width = node.Width + n.Width };
            }
            string name = target is NamedTableReference nt ? nt.SchemaObject.BaseIdentifier.Value : ((VariableTableReference)target).Variable.Name;
            var src = s.Sources.FirstOrDefault(x => string.Equals(x.Alias, name, StringComparison.OrdinalIgnoreCase) && x.Base != null);
            if (src == null && target is NamedTableReference nt2)
            {
                var t = b.FindTable(nt2.SchemaObject, out _, out _);
                src = s.Sources.FirstOrDefault(x => x.Base != null && ReferenceEquals(x.Base, t));
            }
            if (src == null)
            {
                int before = s.Sources.Count;
                var n = b.From(target, s);
                node = new JoinNode { L = node, R = n, Kind = "CROSS", Offset = node.Offset, Width = node.Width + n.Width };
                src = s.Sources[before];
            }
            if (src.Base == null) throw SqlFault.CompileError(4421, $"Derived table '{src.Alias}' is not updatable because a column of the derived table is derived or constant.", Abort.Statement);
            return (node, src, s);
        }

        static string Display(SourceInfo src, Frame f) => src.VarSlot >= 0 ? src.Alias : $"{src.Database ?? f.Db.Name}.{src.Base.Schema}.{src.Base.Name}";

        public static Func<Frame, Flow> Update(UpdateStatement u, Binder b)
        {
            var spec = u.UpdateSpecification;
            // UPDATE with OUTPUT, OUTPUT INTO or WHERE CURRENT OF a cursor is refused here,
            // whereas SQL Server supports these forms.
            if (spec.OutputClause != null || spec.OutputIntoClause != null || spec.WhereClause?.Cursor != null) throw SqlFault.CompileError(40000, "The SQL Server stand-in does not support this UPDATE form.", Abort.Statement);
            var (node, target, s) = Sources(spec.Target, spec.FromClause, b);
            s.Phase = "WHERE";
            var where = spec.WhereClause == null ? null : b.Bool(spec.WhereClause.SearchCondition, s);
            s.Phase = "SET";
            var sets = new List<(int col, int varSlot, SqlTypeInfo varType, Expr e)>();
            var table = target.Base;
            foreach (var sc in spec.SetClauses)
            {
                if (!(sc is AssignmentSetClause a)) throw SqlFault.CompileError(40000, "The SQL Server stand-in does not support this SET clause.", Abort.Statement);
                int col = -1;
                if (a.Column != null)
                {
                    var name = a.Column.MultiPartIdentifier.Identifiers.Last().Value;
                    col = table.ColumnIndex(name);
                    if (col < 0) throw SqlFault.CompileError(207, $"Invalid column name '{name}'.");
                    if (table.Columns[col].Identity) throw SqlFault.CompileError(8102, $"Cannot update identity column '{table.Columns[col].Name}'.", Abort.Statement);
                }
                Expr e;
                if (a.NewValue is DefaultLiteral)
                    e = table.Columns[col].Default == null ? new ConstExpr(null, table.Columns[col].Type) { IsNullLiteral = true }
                        : b.Coerce(new Binder(b.Engine, b.Db, new VarTable()).Scalar(table.Columns[col].Default, null), table.Columns[col].Type);
                else e = b.Scalar(a.NewValue, s);
                if (a.AssignmentKind != AssignmentKind.Equals)
                    e = b.Arithmetic(Binder.CompoundOp(a.AssignmentKind), new ColExpr { Index = target.Offset + col, Type = table.Columns[col].Type }, e);
                if (col >= 0 && !e.IsNullLiteral) Conv.CheckImplicit(e.Type, table.Columns[col].Type);
                if (col >= 0) sets.Add((col, -1, null, e));
                if (a.Variable != null)
                {
                    if (!b.Vars.ByName.TryGetValue(a.Variable.Name, out var vi)) throw SqlFault.CompileError(137, $"Must declare the scalar variable \"{a.Variable.Name}\".");
                    // SET @v = column = value gives @v the column's new value.
                    sets.Add((-1, vi.Slot, vi.Type, col >= 0 ? new ColExpr { Index = -1, Type = table.Columns[col].Type } : b.Coerce(e, vi.Type)));
                }
            }
            var top = spec.TopRowFilter == null ? null : b.Scalar(spec.TopRowFilter.Expression, null);
            int width = s.Width;
            return f =>
            {
                var t = Current(table, target.VarSlot, f);
                var c0 = f.Ctx();
                var rows = node.Produce(c0, width);
                long limit = top == null ? long.MaxValue : Convert.ToInt64(top.Eval(c0));
                var display = Display(target, f);
                var updates = new Dictionary<object[], object[]>(RefEq.I);
                var order = new List<object[]>();
                foreach (var row in rows)
                {
                    if (updates.Count >= limit) break;
                    var c = c0.Inner(row);
                    if (where != null && where.Test(c) != true) continue;
                    var stored = (object[])row[target.RowSlot];
                    if (stored == null || updates.ContainsKey(stored)) continue;
                    var nr = (object[])stored.Clone();
                    object lastColValue = null;
                    foreach (var (col, varSlot, varType, e) in sets)
                    {
                        if (col >= 0)
                        {
                            var column = t.Columns[col];
                            nr[col] = Store(e.Eval(c), e.Type, column, display);
                            if (nr[col] == null && !column.Nullable) throw NullFault(column, display, "UPDATE");
                            lastColValue = nr[col];
                        }
                        else f.Vars[varSlot] = e is ColExpr ce && ce.Index == -1 ? Conv.To(lastColValue, ce.Type, varType) : e.Eval(c);
                    }
                    updates[stored] = nr;
                    order.Add(stored);
                }
                CheckKeys(t, updates.Values, new HashSet<object[]>(updates.Keys, RefEq.I));
                for (int i = 0; i < t.Rows.Count; i++)
                    if (updates.TryGetValue(t.Rows[i], out var nr)) t.Rows[i] = nr;
                var back = updates.ToDictionary(p => p.Value, p => p.Key, RefEq.I);
                f.Run.Record(() => { for (int i = 0; i < t.Rows.Count; i++) if (back.TryGetValue(t.Rows[i], out var old)) t.Rows[i] = old; }, t);
                f.Sink.Done(StatementKind.Update, f.Count(updates.Count), f.InProc);
                return Flow.Next;
            };
        }

        public static Func<Frame, Flow> Delete(DeleteStatement d, Binder b)
        {
            var spec = d.DeleteSpecification;
            // DELETE with OUTPUT, OUTPUT INTO or WHERE CURRENT OF a cursor is refused here, as in
            // UPDATE, whereas SQL Server supports these forms.
            if (spec.OutputClause != null || spec.OutputIntoClause != null || spec.WhereClause?.Cursor != null) throw SqlFault.CompileError(40000, "The SQL Server stand-in does not support this DELETE form.", Abort.Statement);
            var (node, target, s) = Sources(spec.Target, spec.FromClause, b);
            s.Phase = "WHERE";
            var where = spec.WhereClause == null ? null : b.Bool(spec.WhereClause.SearchCondition, s);
            var top = spec.TopRowFilter == null ? null : b.Scalar(spec.TopRowFilter.Expression, null);
            int width = s.Width;
            return f =>
            {
                var t = Current(target.Base, target.VarSlot, f);
                var c0 = f.Ctx();
                long limit = top == null ? long.MaxValue : Convert.ToInt64(top.Eval(c0));
                var doomed = new HashSet<object[]>(RefEq.I);
                foreach (var row in node.Produce(c0, width))
                {
                    if (doomed.Count >= limit) break;
                    if (where != null && where.Test(c0.Inner(row)) != true) continue;
                    if (row[target.RowSlot] is object[] stored) doomed.Add(stored);
                }
                var removed = new List<(int, object[])>();
                for (int i = 0; i < t.Rows.Count; i++) if (doomed.Contains(t.Rows[i])) removed.Add((i, t.Rows[i]));
                t.Rows.RemoveAll(r => doomed.Contains(r));
                f.Run.Record(() => { foreach (var (i, r) in removed) t.Rows.Insert(Math.Min(i, t.Rows.Count), r); }, t);
                f.Sink.Done(StatementKind.Delete, f.Count(removed.Count), f.InProc);
                return Flow.Next;
            };
        }
    }
}
