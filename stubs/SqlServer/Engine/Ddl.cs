// Part of the SQL Server stand-in (see README): CREATE/ALTER/DROP of tables, indexes, alias types,
// procedures and functions, kept in the in-memory catalog (and undone with a transaction).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    public static class Ddl
    {
        static SqlFault Err(int n, string m, Abort a = Abort.Statement) => new SqlFault(n, m, a);
        static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>The source text of a fragment, as written.</summary>
        public static string SourceText(TSqlFragment f)
            => string.Concat(Enumerable.Range(f.FirstTokenIndex, f.LastTokenIndex - f.FirstTokenIndex + 1).Select(i => f.ScriptTokenStream[i].Text));

        public static Table NewTableVariable(Table def)
        {
            var t = def.Snapshot();
            t.Rows = new List<object[]>();
            t.LastIdentity = null;
            t.IsVariable = true;
            return t;
        }

        static string KeyName(string prefix, string table)
            => $"{prefix}__{(table.Length > 8 ? table.Substring(0, 8) : table)}__{Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant()}";

        static long Literal(ScalarExpression e, Binder b) => Convert.ToInt64(b.Scalar(e, null).Eval(new Ctx()));

        static Column BuildColumn(ColumnDefinition cd, Binder b, string table, List<UniqueKey> keys, int index)
        {
            // In this stub, any computed column ends the statement with error 40000. SQL Server
            // accepts computed column definitions.
            if (cd.ComputedColumnExpression != null || cd.DataType == null)
                throw SqlFault.CompileError(40000, "The SQL Server stand-in does not support computed columns.", Abort.Statement);
            var col = new Column { Name = cd.ColumnIdentifier.Value, Type = b.DataType(cd.DataType) };
            if (cd.DataType is UserDataTypeReference u && !Eq(u.Name.BaseIdentifier.Value, "sysname"))
            {
                var a = b.Db.FindType(u.Name.BaseIdentifier.Value);
                col.Domain = a.Name; col.Nullable = a.Nullable;
            }
            if (cd.IdentityOptions != null)
            {
                var t = col.Type;
                if (!(Ty.IsInteger(t) || t.Kind == SqlKind.Decimal && t.Scale == 0))
                    throw Err(2749, $"Identity column '{col.Name}' must be of data type int, bigint, smallint, tinyint, or decimal or numeric with a scale of 0, unique, and constrained to be nonnullable.");
                col.Identity = true; col.Nullable = false;
                if (cd.IdentityOptions.IdentitySeed != null) col.Seed = Literal(cd.IdentityOptions.IdentitySeed, b);
                if (cd.IdentityOptions.IdentityIncrement != null) col.Increment = Literal(cd.IdentityOptions.IdentityIncrement, b);
            }
            // Only NULL/NOT NULL, PRIMARY KEY, UNIQUE and DEFAULT column constraints have an
            // effect here. CHECK and FOREIGN KEY column constraints match no case, so they are
            // accepted silently and never enforced. SQL Server stores and enforces them.
            foreach (var c in cd.Constraints)
            {
                switch (c)
                {
                    case NullableConstraintDefinition n: col.Nullable = n.Nullable; break;
                    case UniqueConstraintDefinition uq:
                        keys.Add(new UniqueKey { Primary = uq.IsPrimaryKey, Columns = new[] { index }, Name = uq.ConstraintIdentifier?.Value ?? KeyName(uq.IsPrimaryKey ? "PK" : "UQ", table) });
                        if (uq.IsPrimaryKey) col.Nullable = false;
                        break;
                    case DefaultConstraintDefinition d: col.Default = d.Expression; col.DefaultText = "(" + SourceText(d.Expression) + ")"; break;
                }
            }
            if (cd.DefaultConstraint != null) { col.Default = cd.DefaultConstraint.Expression; col.DefaultText = SourceText(cd.DefaultConstraint.Expression); }
            if (col.DefaultText != null && !col.DefaultText.StartsWith("(")) col.DefaultText = "(" + col.DefaultText + ")";
            return col;
        }

        static void AddTableConstraints(Table t, IEnumerable<ConstraintDefinition> constraints)
        {
            foreach (var c in constraints)
            {
                // Table-level CHECK, FOREIGN KEY and DEFAULT constraints are skipped here without
                // error and never enforced. SQL Server keeps them and applies them.
                if (!(c is UniqueConstraintDefinition uq)) continue;
                var cols = uq.Columns.Select(x =>
                {
                    var n = x.Column.MultiPartIdentifier.Identifiers.Last().Value;
                    int i = t.ColumnIndex(n);
                    if (i < 0) throw Err(1911, $"Column name '{n}' does not exist in the target table or view.");
                    return i;
                }).ToArray();
                if (uq.IsPrimaryKey)
                {
                    if (t.Keys.Any(k => k.Primary)) throw Err(8110, $"Cannot add multiple PRIMARY KEY constraints to table '{t.Name}'.");
                    foreach (var i in cols) t.Columns[i].Nullable = false;
                }
                t.Keys.Add(new UniqueKey { Primary = uq.IsPrimaryKey, Columns = cols, Name = uq.ConstraintIdentifier?.Value ?? KeyName(uq.IsPrimaryKey ? "PK" : "UQ", t.Name) });
            }
        }

        public static Table BuildTable(string name, TableDefinition def, Binder b, bool variable)
        {
            var t = new Table { Name = name, IsVariable = variable };
            foreach (var cd in def.ColumnDefinitions)
            {
                if (t.ColumnIndex(cd.ColumnIdentifier.Value) >= 0)
                    throw Err(2705, $"Column names in each table must be unique. Column name '{cd.ColumnIdentifier.Value}' in table '{name}' is specified more than once.");
                t.Columns.Add(BuildColumn(cd, b, name, t.Keys, t.Columns.Count));
            }
            if (t.Columns.Count(c => c.Identity) > 1) throw Err(2744, $"Multiple identity columns specified for table '{name}'. Only one identity column per table is allowed.");
            if (t.Keys.Count(k => k.Primary) > 1) throw Err(8110, $"Cannot add multiple PRIMARY KEY constraints to table '{name}'.");
            AddTableConstraints(t, def.TableConstraints);
            return t;
        }

        static Database DbOf(SchemaObjectName n, Binder b)
        {
            if (n.DatabaseIdentifier == null) return b.Db;
            return b.Engine.FindDatabase(n.DatabaseIdentifier.Value) ?? throw Err(911, $"Database '{n.DatabaseIdentifier.Value}' does not exist. Make sure that the name is entered correctly.");
        }

        static Table ExistingTable(SchemaObjectName n, Binder b, out Database db)
        {
            db = DbOf(n, b);
            if (db.Tables.TryGetValue(n.BaseIdentifier.Value, out var t)) return t;
            throw new SqlFault(4902, $"Cannot find the object \"{n.BaseIdentifier.Value}\" because it does not exist or you do not have permissions.");
        }

        /// <summary>Changes a table and records how to undo it (with a transaction rollback).</summary>
        static void Change(Frame f, Table t, Action change)
        {
            var snap = t.Snapshot();
            change();
            t.Modified = DateTime.Now;
            f.Session.Engine.SchemaVersion++;
            f.Run.Record(() => { t.Restore(snap); f.Session.Engine.SchemaVersion++; }, t);
        }

        static void AddObject(Frame f, Database db, string name, Action add, Action remove)
        {
            if (db.ObjectExists(name)) throw Err(2714, $"There is already an object named '{name}' in the database.");
            add();
            f.Session.Engine.SchemaVersion++;
            f.Run.Record(() => { remove(); f.Session.Engine.SchemaVersion++; }, new Table());
        }

        public static Func<Frame, Flow> Bind(TSqlStatement st, Binder b, Module m)
        {
            switch (st)
            {
                case CreateTableStatement ct:
                    return f =>
                    {
                        var db = DbOf(ct.SchemaObjectName, b);
                        var name = ct.SchemaObjectName.BaseIdentifier.Value;
                        if (db.ObjectExists(name)) throw Err(2714, $"There is already an object named '{name}' in the database.");
                        var t = BuildTable(name, ct.Definition, new Binder(b.Engine, db, b.Vars), false);
                        t.ObjectId = db.NewObjectId();
                        AddObject(f, db, name, () => db.Tables[name] = t, () => db.Tables.Remove(name));
                        return Flow.Next;
                    };
                case AlterTableAddTableElementStatement at:
                    return f =>
                    {
                        var t = ExistingTable(at.SchemaObjectName, b, out var db);
                        var tb = new Binder(b.Engine, db, new VarTable());
                        Change(f, t, () =>
                        {
                            foreach (var cd in at.Definition.ColumnDefinitions)
                            {
                                if (t.ColumnIndex(cd.ColumnIdentifier.Value) >= 0)
                                    throw Err(2705, $"Column names in each table must be unique. Column name '{cd.ColumnIdentifier.Value}' in table '{t.Name}' is specified more than once.");
                                var col = BuildColumn(cd, tb, t.Name, t.Keys, t.Columns.Count);
                                bool withValues = cd.DefaultConstraint?.WithValues == true || cd.Constraints.OfType<DefaultConstraintDefinition>().Any(d => d.WithValues);
                                Expr def = col.Default == null ? null : tb.Coerce(tb.Scalar(col.Default, null), col.Type);
                                if (!col.Nullable && def == null && !col.Identity && t.Rows.Count > 0)
                                    throw Err(4901, $"ALTER TABLE only allows columns to be added that can contain nulls, or have a DEFAULT definition specified, or the column being added is an identity or timestamp column, or alternatively if none of the previous conditions are satisfied the table must be empty to allow addition of this column. Column '{col.Name}' cannot be added to non-empty table '{t.Name}' because it does not satisfy these conditions.");
                                t.Columns.Add(col);
                                var c = f.Ctx();
                                t.Rows = t.Rows.Select(r =>
                                {
                                    var nr = new object[r.Length + 1];
                                    Array.Copy(r, nr, r.Length);
                                    if (col.Identity) nr[r.Length] = Conv.To(t.NextIdentity(), Ty.BigInt, col.Type);
                                    else if (def != null && (!col.Nullable || withValues)) nr[r.Length] = def.Eval(c);
                                    return nr;
                                }).ToList();
                            }
                            AddTableConstraints(t, at.Definition.TableConstraints);
                            foreach (var k in t.Keys) Dml.CheckKeys(new Table { Keys = new List<UniqueKey> { k }, Columns = t.Columns, Name = t.Name }, t.Rows, null);
                        });
                        return Flow.Next;
                    };
                case AlterTableAlterColumnStatement ac:
                    return f =>
                    {
                        var t = ExistingTable(ac.SchemaObjectName, b, out var db);
                        int i = t.ColumnIndex(ac.ColumnIdentifier.Value);
                        if (i < 0) throw Err(4924, $"ALTER TABLE ALTER COLUMN failed because column '{ac.ColumnIdentifier.Value}' does not exist in table '{t.Name}'.");
                        var type = new Binder(b.Engine, db, new VarTable()).DataType(ac.DataType);
                        bool nullable = ac.AlterTableAlterColumnOption != AlterTableAlterColumnOption.NotNull;
                        var key = t.Keys.FirstOrDefault(k => k.Columns.Contains(i));
                        if (key != null && nullable) throw Err(5074, $"The object '{key.Name}' is dependent on column '{t.Columns[i].Name}'.");
                        Change(f, t, () =>
                        {
                            var old = t.Columns[i];
                            var col = old.Clone(); col.Type = type; col.Nullable = nullable;
                            var display = $"{db.Name}.{t.Schema}.{t.Name}";
                            t.Rows = t.Rows.Select(r =>
                            {
                                var nr = (object[])r.Clone();
                                nr[i] = Dml.Store(r[i], old.Type, col, display);
                                if (nr[i] == null && !nullable) throw Err(515, $"Cannot insert the value NULL into column '{col.Name}', table '{display}'; column does not allow nulls. UPDATE fails.");
                                return nr;
                            }).ToList();
                            t.Columns[i] = col;
                        });
                        return Flow.Next;
                    };
                case AlterTableDropTableElementStatement ad:
                    return f =>
                    {
                        var t = ExistingTable(ad.SchemaObjectName, b, out _);
                        Change(f, t, () =>
                        {
                            foreach (var el in ad.AlterTableDropTableElements)
                            {
                                // In this stub, dropping a constraint whose name matches no key
                                // removes nothing and raises no error. SQL Server fails with error
                                // 3728, saying the name is not a constraint.
                                if (el.TableElementType == TableElementType.Constraint || el.TableElementType == TableElementType.NotSpecified && t.ColumnIndex(el.Name.Value) < 0)
                                {
                                    t.Keys.RemoveAll(k => Eq(k.Name, el.Name.Value));
                                    continue;
                                }
                                int i = t.ColumnIndex(el.Name.Value);
                                if (i < 0) throw Err(4924, $"ALTER TABLE DROP COLUMN failed because column '{el.Name.Value}' does not exist in table '{t.Name}'.");
                                var key = t.Keys.FirstOrDefault(k => k.Columns.Contains(i));
                                if (key != null) throw Err(5074, $"The object '{key.Name}' is dependent on column '{el.Name.Value}'.");
                                t.Columns.RemoveAt(i);
                                t.Rows = t.Rows.Select(r => r.Where((_, k) => k != i).ToArray()).ToList();
                                foreach (var k in t.Keys) k.Columns = k.Columns.Select(x => x > i ? x - 1 : x).ToArray();
                            }
                        });
                        return Flow.Next;
                    };
                case DropTableStatement dt:
                    return f =>
                    {
                        foreach (var n in dt.Objects)
                        {
                            var db = DbOf(n, b);
                            var name = n.BaseIdentifier.Value;
                            if (!db.Tables.TryGetValue(name, out var t))
                            {
                                if (dt.IsIfExists) continue;
                                throw Err(3701, $"Cannot drop the table '{string.Join(".", n.Identifiers.Select(x => x.Value))}', because it does not exist or you do not have permission.");
                            }
                            db.Tables.Remove(name);
                            f.Session.Engine.SchemaVersion++;
                            f.Run.Record(() => { db.Tables[name] = t; f.Session.Engine.SchemaVersion++; }, t);
                        }
                        return Flow.Next;
                    };
                case TruncateTableStatement tt:
                    return f =>
                    {
                        var t = ExistingTable(tt.TableName, b, out _);
                        var rows = t.Rows; var last = t.LastIdentity;
                        t.Rows = new List<object[]>(); t.LastIdentity = null;
                        f.Run.Record(() => { t.Rows = rows; t.LastIdentity = last; }, t);
                        return Flow.Next;
                    };
                case CreateIndexStatement ci:
                    return f =>
                    {
                        var t = ExistingTable(ci.OnName, b, out var db);
                        var name = ci.Name.Value;
                        if (t.Indexes.Any(x => Eq(x, name)) || t.Keys.Any(k => Eq(k.Name, name)))
                            throw Err(1913, $"The operation failed because an index or statistics with name '{name}' already exists on table '{t.Schema}.{t.Name}'.");
                        var cols = ci.Columns.Select(c =>
                        {
                            var cn = c.Column.MultiPartIdentifier.Identifiers.Last().Value;
                            int i = t.ColumnIndex(cn);
                            if (i < 0) throw Err(1911, $"Column name '{cn}' does not exist in the target table or view.");
                            return i;
                        }).ToArray();
                        Change(f, t, () =>
                        {
                            t.Indexes.Add(name);
                            if (!ci.Unique) return;
                            var key = new UniqueKey { Name = name, IsIndex = true, Columns = cols };
                            var seen = new HashSet<RowKey>();
                            foreach (var r in t.Rows)
                                if (!seen.Add(new RowKey(cols.Select(i => r[i]).ToArray(), cols.Length)))
                                    throw Err(1505, $"The CREATE UNIQUE INDEX statement terminated because a duplicate key was found for the object name '{t.Schema}.{t.Name}' and the index name '{name}'. The duplicate key value is ({string.Join(", ", cols.Select(i => r[i] == null ? "<NULL>" : Conv.ToText(r[i], t.Columns[i].Type, Ty.NVarChar(-1))))}).");
                            t.Keys.Add(key);
                        });
                        return Flow.Next;
                    };
                case DropIndexStatement di:
                    return f =>
                    {
                        foreach (var cl in di.DropIndexClauses.OfType<DropIndexClause>())
                        {
                            var t = ExistingTable(cl.Object, b, out _);
                            var name = cl.Index.Value;
                            // Only names added by CREATE INDEX are found here, so DROP INDEX on a
                            // key created by a PRIMARY KEY or UNIQUE constraint gets error 3701 in
                            // this stub. SQL Server reports error 3723 instead, saying an explicit
                            // DROP INDEX is not allowed on an index that enforces a constraint.
                            if (!t.Indexes.Any(x => Eq(x, name))) throw Err(3701, $"Cannot drop the index '{t.Name}.{name}', because it does not exist or you do not have permission.");
                            Change(f, t, () => { t.Indexes.RemoveAll(x => Eq(x, name)); t.Keys.RemoveAll(k => Eq(k.Name, name)); });
                        }
                        return Flow.Next;
                    };
                case CreateTypeUddtStatement cu:
                    return f =>
                    {
                        var db = DbOf(cu.Name, b);
                        var name = cu.Name.BaseIdentifier.Value;
                        if (db.Types.ContainsKey(name)) throw Err(219, $"The type '{name}' already exists, or you do not have permission to create it.");
                        var a = new AliasType { Name = name, Type = new Binder(b.Engine, db, b.Vars).DataType(cu.DataType), Nullable = cu.NullableConstraint?.Nullable ?? true, Id = db.NewObjectId() };
                        db.Types[name] = a;
                        f.Session.Engine.SchemaVersion++;
                        f.Run.Record(() => { db.Types.Remove(name); f.Session.Engine.SchemaVersion++; }, new Table());
                        return Flow.Next;
                    };
                case DropTypeStatement dtp:
                    return f =>
                    {
                        var db = DbOf(dtp.Name, b);
                        var name = dtp.Name.BaseIdentifier.Value;
                        if (!db.Types.TryGetValue(name, out var a))
                        {
                            if (dtp.IsIfExists) return Flow.Next;
                            throw Err(218, $"Cannot find the type '{name}', because it does not exist or you do not have permission.");
                        }
                        db.Types.Remove(name);
                        f.Session.Engine.SchemaVersion++;
                        f.Run.Record(() => { db.Types[name] = a; f.Session.Engine.SchemaVersion++; }, new Table());
                        return Flow.Next;
                    };
                case ProcedureStatementBody ps: return CreateRoutine(ps, ps.ProcedureReference.Name, b, m, ps is AlterProcedureStatement, ps is CreateOrAlterProcedureStatement);
                case FunctionStatementBody fs: return CreateRoutine(fs, fs.Name, b, m, fs is AlterFunctionStatement, fs is CreateOrAlterFunctionStatement);
                case DropProcedureStatement dp: return DropRoutines(dp.Objects, dp.IsIfExists, "procedure", b);
                case DropFunctionStatement df: return DropRoutines(df.Objects, df.IsIfExists, "function", b);
                // In this stub, CREATE VIEW, ALTER VIEW and CREATE TRIGGER are refused with error
                // 40000 while the batch is being bound. SQL Server supports all three.
                case CreateViewStatement _: case AlterViewStatement _: case CreateTriggerStatement _:
                    throw SqlFault.CompileError(40000, "The SQL Server stand-in does not support views or triggers.", Abort.Statement);
            }
            return null;
        }

        static Func<Frame, Flow> DropRoutines(IList<SchemaObjectName> names, bool ifExists, string kind, Binder b)
        {
            return f =>
            {
                foreach (var n in names)
                {
                    var db = DbOf(n, b);
                    var name = n.BaseIdentifier.Value;
                    var full = string.Join(".", n.Identifiers.Select(x => x.Value));
                    if (!db.Routines.TryGetValue(name, out var r))
                    {
                        if (ifExists) continue;
                        throw Err(3701, $"Cannot drop the {kind} '{full}', because it does not exist or you do not have permission.");
                    }
                    bool isProc = r.Kind == RoutineKind.Procedure;
                    if (isProc != (kind == "procedure"))
                        throw Err(3705, $"Cannot use DROP {kind.ToUpperInvariant()} with '{full}' because '{full}' is a {(isProc ? "procedure" : "function")}. Use DROP {(isProc ? "PROCEDURE" : "FUNCTION")}.");
                    db.Routines.Remove(name);
                    f.Session.Engine.SchemaVersion++;
                    f.Run.Record(() => { db.Routines[name] = r; f.Session.Engine.SchemaVersion++; }, new Table());
                }
                return Flow.Next;
            };
        }

        static Func<Frame, Flow> CreateRoutine(TSqlStatement st, SchemaObjectName n, Binder b, Module m, bool alter, bool createOrAlter)
        {
            if (m.Body.Count > 1 || m.Routine != null)
            {
                var what = st is ProcedureStatementBody ? (alter ? "'ALTER PROCEDURE'" : "'CREATE/ALTER PROCEDURE'") : (alter ? "'ALTER FUNCTION'" : "'CREATE FUNCTION'");
                throw SqlFault.CompileError(111, $"{what} must be the first statement in a query batch.");
            }
            return f =>
            {
                var db = DbOf(n, b);
                var name = n.BaseIdentifier.Value;
                var tb = new Binder(b.Engine, db, new VarTable());
                var r = new Routine { Name = name, Text = m.Text, Database = db };
                IList<ProcedureParameter> pars;
                if (st is ProcedureStatementBody ps)
                {
                    r.Kind = RoutineKind.Procedure; r.Body = ps.StatementList; pars = ps.Parameters;
                }
                else
                {
                    var fs = (FunctionStatementBody)st;
                    pars = fs.Parameters;
                    switch (fs.ReturnType)
                    {
                        case ScalarFunctionReturnType sr:
                            r.Kind = RoutineKind.ScalarFunction; r.Returns = tb.DataType(sr.DataType); r.Body = fs.StatementList;
                            var last = fs.StatementList?.Statements.LastOrDefault();
                            while (last is BeginEndBlockStatement be) last = be.StatementList.Statements.LastOrDefault();
                            if (!(last is ReturnStatement)) throw Err(455, "The last statement included within a function must be a return statement.");
                            break;
                        case SelectFunctionReturnType sel:
                            r.Kind = RoutineKind.InlineTableFunction; r.Body = sel.SelectStatement; break;
                        case TableValuedFunctionReturnType tv:
                            r.Kind = RoutineKind.TableFunction; r.Body = fs.StatementList;
                            r.ReturnVariable = tv.DeclareTableVariableBody.VariableName.Value; r.ReturnTable = tv.DeclareTableVariableBody.Definition;
                            break;
                        default: throw SqlFault.CompileError(40000, "The SQL Server stand-in does not support this function form.", Abort.Statement);
                    }
                    foreach (var sel in Selects(fs.StatementList))
                        throw Err(444, "Select statements included within a function cannot return data to a client.");
                }
                foreach (var p in pars)
                {
                    if (r.Params.Any(x => Eq(x.Name, p.VariableName.Value)))
                        throw Err(134, $"The variable name '{p.VariableName.Value}' has already been declared. Variable names must be unique within a query batch or stored procedure.");
                    r.Params.Add(new RoutineParam
                    {
                        Name = p.VariableName.Value, Type = tb.DataType(p.DataType), Default = p.Value, HasDefault = p.Value != null,
                        Output = p.Modifier == ParameterModifier.Output
                    });
                }
                db.Routines.TryGetValue(name, out var existing);
                if (alter && existing == null) throw Err(208, $"Invalid object name '{name}'.");
                if (!alter && !createOrAlter && db.ObjectExists(name)) throw Err(2714, $"There is already an object named '{name}' in the database.");
                try { f.Session.Engine.Routines.Compile(r); }
                catch (SqlFault e) { e.Procedure = name; throw; }
                if (existing != null) { r.ObjectId = existing.ObjectId; r.Created = existing.Created; }
                else r.ObjectId = db.NewObjectId();
                db.Routines[name] = r;
                f.Session.Engine.SchemaVersion++;
                f.Run.Record(() =>
                {
                    if (existing != null) db.Routines[name] = existing; else db.Routines.Remove(name);
                    f.Session.Engine.SchemaVersion++;
                }, new Table());
                return Flow.Next;
            };
        }

        /// <summary>SELECTs in a function body that would return rows (not assignments).</summary>
        static IEnumerable<SelectStatement> Selects(StatementList list)
        {
            if (list == null) yield break;
            foreach (var s in list.Statements)
            {
                if (s is SelectStatement sel && sel.QueryExpression is QuerySpecification qs && !qs.SelectElements.All(e => e is SelectSetVariable)) yield return sel;
                if (s is BeginEndBlockStatement be) foreach (var x in Selects(be.StatementList)) yield return x;
                // Only BEGIN...END, IF and WHILE bodies are searched. A row-returning SELECT
                // nested in TRY...CATCH or another statement kind is therefore not reported with
                // error 444 here, while SQL Server rejects such a SELECT wherever it appears in a
                // function body.
                if (s is IfStatement i)
                {
                    foreach (var x in Selects(new StatementList { Statements = { i.ThenStatement } })) yield return x;
                    if (i.ElseStatement != null) foreach (var x in Selects(new StatementList { Statements = { i.ElseStatement } })) yield return x;
                }
                if (s is WhileStatement w) foreach (var x in Selects(new StatementList { Statements = { w.Statement } })) yield return x;
            }
        }
    }
}
