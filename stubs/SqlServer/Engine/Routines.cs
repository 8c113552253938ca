// Part of the SQL Server stand-in (see README): runs stored procedures, scalar and table-valued
// functions and dynamic SQL (EXEC(...), sp_executesql), with SQL Server's argument rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    /// <summary>An argument of an EXEC as evaluated by the caller.</summary>
    public sealed class ArgValue
    {
        public string Name;
        public SqlTypeInfo Type;
        public object Value;
        public bool IsDefault, IsOutput;
    }

    public sealed class RoutineRunner
    {
        readonly SqlEngine _e;
        public RoutineRunner(SqlEngine e) { _e = e; }

        static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>The routine's compiled body (parameters first among its variables).</summary>
        public Module Compile(Routine r)
        {
            if (r.Compiled is Module cm) return cm;
            var pars = r.Params.Select(p => (p.Name, p.Type)).ToList();
            Module m;
            switch (r.Kind)
            {
                case RoutineKind.InlineTableFunction:
                    m = Compiler.Compile(_e, r.Database, r.Text, new List<TSqlStatement>(), pars, r.Body, x => x.Routine = r);
                    // Unlike procedures, an inline function's objects must exist when it is created.
                    InlinePlan(m);
                    break;
                case RoutineKind.TableFunction:
                    m = Compiler.Compile(_e, r.Database, r.Text, ((StatementList)r.Body).Statements, pars, null, x =>
                    {
                        x.Routine = r;
                        x.Vars.Add(r.ReturnVariable, null, Ddl.BuildTable(r.ReturnVariable, r.ReturnTable, new Binder(_e, r.Database, x.Vars), true));
                    });
                    break;
                default:
                    m = Compiler.Compile(_e, r.Database, r.Text, (IList<TSqlStatement>)((StatementList)r.Body)?.Statements ?? new List<TSqlStatement>(), pars, null, x => x.Routine = r);
                    break;
            }
            r.Compiled = m;
            return m;
        }

        QueryPlan InlinePlan(Module m)
        {
            if (m.Inline == null || m.InlineVersion != _e.SchemaVersion)
            {
                int v = _e.SchemaVersion;
                m.Inline = Leaf.Deferred(() => new Binder(_e, m.Db, m.Vars).Query(((SelectStatement)m.Routine.Body).QueryExpression, null, false));
                m.InlineVersion = v;
            }
            return m.Inline;
        }

        Frame Enter(Routine r, Module m, Frame caller, IResultSink sink)
        {
            if (caller.Nest >= 32) throw new SqlFault(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).", Abort.Batch);
            var f = m.NewFrame(caller.Session, sink);
            f.Routine = r; f.InProc = true; f.Nest = caller.Nest + 1; f.Db = r.Database;
            return f;
        }

        public object CallScalar(Routine r, object[] args, Frame caller)
        {
            var m = Compile(r);
            var f = Enter(r, m, caller, new NullSink());
            f.InFunction = true;
            Array.Copy(args, f.Vars, args.Length);
            Stmt.RunList(m.Body, f);
            return f.ReturnValue;
        }

        public List<Column> TableColumns(Routine r)
        {
            var m = Compile(r);
            if (r.Kind == RoutineKind.InlineTableFunction)
                return InlinePlan(m).Columns.Select(c => new Column { Name = c.Name, Type = c.Type, Nullable = c.Nullable }).ToList();
            return m.Vars.ByName[r.ReturnVariable].TableDef.Columns;
        }

        public Table CallTable(Routine r, object[] args, Frame caller)
        {
            var m = Compile(r);
            var f = Enter(r, m, caller, new NullSink());
            f.InFunction = true;
            Array.Copy(args, f.Vars, args.Length);
            if (r.Kind == RoutineKind.InlineTableFunction)
            {
                var plan = InlinePlan(m);
                f.Run = new StatementRun();
                return new Table { Columns = TableColumns(r), Rows = plan.Rows(f.Ctx()) };
            }
            Stmt.RunList(m.Body, f);
            return (Table)f.Vars[m.Vars.ByName[r.ReturnVariable].Slot];
        }

        static object ConvertArg(object v, SqlTypeInfo from, SqlTypeInfo to)
        {
            if (v == null) return null;
            var allowed = Conv.Allowed(from, to);
            if (allowed == 2) throw new SqlFault(206, $"Operand type clash: {Ty.Name(from)} is incompatible with {Ty.Name(to)}");
            if (allowed == 1) throw new SqlFault(257, $"Implicit conversion from data type {Ty.Name(from)} to {Ty.Name(to)} is not allowed. Use the CONVERT function to run this query.");
            try { return Conv.To(v, from, to); }
            catch (SqlFault e) when (e.Number is 245 or 8114 or 241 or 235 or 248)
            {
                throw new SqlFault(8114, $"Error converting data type {Ty.Name(from)} to {Ty.Name(to)}.");
            }
        }

        /// <summary>Runs a procedure; returns its return status. <paramref name="outs"/>[i] is {value, type}
        /// for each argument passed as OUTPUT.</summary>
        public int RunProcedure(Routine r, List<ArgValue> args, Frame caller, IResultSink sink, out object[] outs)
        {
            var m = Compile(r);
            var f = Enter(r, m, caller, sink);
            var assigned = new bool[r.Params.Count];
            var map = new int[args.Count];
            int pos = 0; bool named = false;
            for (int i = 0; i < args.Count; i++)
            {
                var a = args[i];
                int pi;
                if (a.Name != null)
                {
                    named = true;
                    pi = r.Params.FindIndex(p => Eq(p.Name, a.Name));
                    if (pi < 0) throw new SqlFault(8145, $"{a.Name} is not a parameter for procedure {r.Name}.");
                }
                else
                {
                    if (named) throw new SqlFault(119, $"Must pass parameter number {i + 1} and subsequent parameters as '@name = value'. After the form '@name = value' has been used, all subsequent parameters must be passed in the form '@name = value'.");
                    pi = pos++;
                    if (pi >= r.Params.Count) throw new SqlFault(8144, $"Procedure or function {r.Name} has too many arguments specified.");
                }
                var par = r.Params[pi];
                if (a.IsOutput && !par.Output) throw new SqlFault(8162, $"The formal parameter \"{par.Name}\" was not declared as an OUTPUT parameter, but the actual parameter passed in requested output.");
                map[i] = pi;
                if (a.IsDefault) continue;
                // A parameter named twice silently takes the later value here, while SQL Server
                // rejects the call with error 8143.
                f.Vars[pi] = ConvertArg(a.Value, a.Type, par.Type);
                assigned[pi] = true;
            }
            for (int pi = 0; pi < r.Params.Count; pi++)
            {
                if (assigned[pi]) continue;
                var par = r.Params[pi];
                if (!par.HasDefault) throw new SqlFault(201, $"Procedure or function '{r.Name}' expects parameter '{par.Name}', which was not supplied.");
                var d = new Binder(_e, r.Database, new VarTable()).Scalar(par.Default, null);
                f.Vars[pi] = d.IsNullLiteral ? null : ConvertArg(d.Eval(f.Ctx()), d.Type, par.Type);
            }
            int tran = caller.Session.TranCount;
            bool nocount = caller.Session.NoCount;
            try { Stmt.RunList(m.Body, f); }
            catch (SqlFault e) when (e.Abort == Abort.Scope) { }
            finally { caller.Session.NoCount = nocount; }
            outs = new object[args.Count];
            for (int i = 0; i < args.Count; i++)
                if (args[i].IsOutput) outs[i] = new object[] { f.Vars[map[i]], r.Params[map[i]].Type };
            if (caller.Session.TranCount != tran)
                Stmt.Report(new SqlFault(266, $"Transaction count after EXECUTE indicates a mismatching number of BEGIN and COMMIT statements. Previous count = {tran}, current count = {caller.Session.TranCount}."), 1, f);
            return f.ReturnValue == null ? 0 : Convert.ToInt32(f.ReturnValue);
        }

        /// <summary>Runs dynamic SQL in its own scope; returns the final values of its parameters.</summary>
        public object[] RunDynamic(string sql, List<(string name, SqlTypeInfo type, object value)> ps, Frame caller, IResultSink sink)
        {
            var script = (TSqlScript)Compiler.Parser().Parse(new StringReader(sql), out var errs);
            Module m;
            try
            {
                if (errs.Count > 0) throw Compiler.SyntaxError(errs, sql);
                m = Compiler.Compile(_e, caller.Db, sql, script.Batches.SelectMany(b => b.Statements).ToList(), ps.Select(p => (p.name, p.type)));
            }
            catch (SqlFault e) when (e.Compile)
            {
                throw new SqlFault(e.Number, e.Message, Abort.Statement, e.Class) { Compile = true, Line = e.Line };
            }
            var f = m.NewFrame(caller.Session, sink);
            f.Nest = caller.Nest + 1; f.InProc = true; f.Db = caller.Db; f.InFunction = caller.InFunction;
            for (int i = 0; i < ps.Count; i++) f.Vars[i] = ps[i].value;
            bool nocount = caller.Session.NoCount;
            try { Stmt.RunList(m.Body, f); }
            catch (SqlFault e) when (e.Abort == Abort.Scope) { }
            finally { caller.Session.NoCount = nocount; }
            return f.Vars.Take(ps.Count).ToArray();
        }

        /// <summary>The parameters a definition string such as "@a int, @b nvarchar(10) OUTPUT" declares.</summary>
        public List<(string name, SqlTypeInfo type, bool output)> ParseParamDefinition(string def, Database db)
        {
            var result = new List<(string, SqlTypeInfo, bool)>();
            if (string.IsNullOrWhiteSpace(def)) return result;
            var script = (TSqlScript)Compiler.Parser().Parse(new StringReader("CREATE PROCEDURE p " + def + " AS RETURN"), out var errs);
            if (errs.Count > 0 || !(script.Batches.FirstOrDefault()?.Statements.FirstOrDefault() is CreateProcedureStatement cp))
                throw new SqlFault(102, $"Incorrect syntax near '{def}'.", Abort.Statement, 15);
            var b = new Binder(_e, db, new VarTable());
            foreach (var p in cp.Parameters) result.Add((p.VariableName.Value, b.DataType(p.DataType), p.Modifier == ParameterModifier.Output));
            return result;
        }

        /// <summary>EXEC sp_executesql @stmt, @params, values...</summary>
        public object[] ExecuteSql(List<ArgValue> args, Frame caller, IResultSink sink)
        {
            int stmtIdx = args.FindIndex(a => Eq(a.Name, "@stmt") || Eq(a.Name, "@statement"));
            if (stmtIdx < 0 && args.Count > 0 && args[0].Name == null) stmtIdx = 0;
            if (stmtIdx < 0 || args[stmtIdx].Value == null)
                throw new SqlFault(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
            var st = args[stmtIdx];
            if (!(Ty.IsUnicode(st.Type))) throw new SqlFault(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
            int defIdx = args.FindIndex(a => Eq(a.Name, "@params"));
            if (defIdx < 0 && args.Count > 1 && args[1].Name == null && stmtIdx == 0) defIdx = 1;
            // The definition text is accepted here whatever its type, whereas SQL Server requires
            // @params to be ntext, nchar or nvarchar and otherwise raises error 214.
            var defText = defIdx >= 0 ? args[defIdx].Value as string : null;
            var defs = ParseParamDefinition(defText, caller.Db);
            var values = new object[defs.Count];
            var given = new bool[defs.Count];
            var map = new int[args.Count];
            int pos = 0;
            for (int i = 0; i < args.Count; i++)
            {
                map[i] = -1;
                if (i == stmtIdx || i == defIdx) continue;
                var a = args[i];
                int di = a.Name != null ? defs.FindIndex(d => Eq(d.name, a.Name)) : pos++;
                if (di < 0 || di >= defs.Count) throw new SqlFault(8144, "Procedure or function has too many arguments specified.");
                map[i] = di;
                if (!a.IsDefault) { values[di] = ConvertArg(a.Value, a.Type, defs[di].type); given[di] = true; }
            }
            for (int i = 0; i < defs.Count; i++)
                if (!given[i] && !defs[i].output)
                    throw new SqlFault(8178, $"The parameterized query '({defText})' expects the parameter '{defs[i].name}', which was not supplied.");
            var final = RunDynamic((string)st.Value, defs.Select((d, i) => (d.name, d.type, values[i])).ToList(), caller, sink);
            var outs = new object[args.Count];
            for (int i = 0; i < args.Count; i++)
                if (args[i].IsOutput && map[i] >= 0) outs[i] = new object[] { final[map[i]], defs[map[i]].type };
            return outs;
        }
    }
}
