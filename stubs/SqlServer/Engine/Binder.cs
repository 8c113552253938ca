// Part of the SQL Server stand-in (see README): binds ScriptDom's parse trees of expressions and
// queries to names, variables and types, raising SQL Server's compile errors (207, 208, 209, 8120,
// ...), and types every result as SQL Server does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    /// <summary>
    /// Turns ScriptDom parse trees into the engine's Expr, Cond and plan objects, checking names
    /// and types along the way. Query and Spec give each query level a Scope whose Parent is the
    /// enclosing query. From adds one SourceInfo per table source and lays their columns side by
    /// side in one row by Offset and Width; a stored table or table variable gets one extra slot
    /// after its columns for its stored row. Scalar, Bool and the function helpers resolve columns
    /// against these scopes, walking up Parent for outer references and marking each level crossed
    /// as Correlated, while VarTable gives each variable a fixed slot. Spec moves Scope.Phase
    /// through WHERE, GROUP, SELECT, HAVING and ORDER. Together with Grouped, Free, GroupCols and
    /// GroupTexts, that phase decides where an aggregate may appear and which bare columns are
    /// allowed once the query is grouped, and Aggregate records each aggregate on the query level
    /// its argument's columns come from.
    /// </summary>
    public sealed class VarInfo
    {
        public string Name;
        public int Slot;
        public SqlTypeInfo Type;
        /// <summary>Table variables: the definition each frame copies.</summary>
        public Table TableDef;
    }

    /// <summary>The variables of a batch or routine (names are unique there, whatever the block).</summary>
    public sealed class VarTable
    {
        public readonly Dictionary<string, VarInfo> ByName = new Dictionary<string, VarInfo>(StringComparer.OrdinalIgnoreCase);
        public readonly List<VarInfo> All = new List<VarInfo>();

        public VarInfo Add(string name, SqlTypeInfo type, Table tableDef = null)
        {
            if (ByName.ContainsKey(name))
                throw SqlFault.CompileError(134, $"The variable name '{name}' has already been declared. Variable names must be unique within a query batch or stored procedure.");
            var v = new VarInfo { Name = name, Slot = All.Count, Type = type, TableDef = tableDef };
            ByName[name] = v; All.Add(v);
            return v;
        }
    }

    public sealed class SourceInfo
    {
        public string Alias, Schema, Database;
        public bool HasAlias;
        public List<string> Names = new List<string>();
        public List<SqlTypeInfo> Types = new List<SqlTypeInfo>();
        public List<bool> Nullable = new List<bool>();
        public List<bool> Identity = new List<bool>();
        public int Offset;
        public bool OuterJoined;
        /// <summary>For UPDATE/DELETE targets: the stored table (or table variable slot) and the slot of the stored row.</summary>
        public Table Base;
        public int VarSlot = -1;
        public int RowSlot = -1;
    }

    public sealed class Scope
    {
        public Scope Parent;
        /// <summary>The query whose FROM clause holds this derived table (it is correlated when this is).</summary>
        public Scope Host;
        public readonly List<SourceInfo> Sources = new List<SourceInfo>();
        public int Width;
        public List<AggSpec> Aggs = new List<AggSpec>();
        public bool Grouped;
        public HashSet<int> GroupCols = new HashSet<int>();
        public List<string> GroupTexts = new List<string>();
        public string Phase = "FROM";
        public int Free;
        public bool InAggregate;
        public bool Correlated;

        public Scope Up(int depth) { var s = this; while (depth-- > 0) s = s.Parent; return s; }
    }

    public sealed partial class Binder
    {
        public readonly SqlEngine Engine;
        public readonly Database Db;
        public readonly VarTable Vars;

        public Binder(SqlEngine engine, Database db, VarTable vars) { Engine = engine; Db = db; Vars = vars; }

        static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        static SqlFault Err(int n, string m, Abort a = Abort.Batch) => SqlFault.CompileError(n, m, a);

        /// <summary>An expression's text with case, spacing and brackets evened out (to match GROUP BY items).</summary>
        public static string Text(TSqlFragment f)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = f.FirstTokenIndex; i <= f.LastTokenIndex; i++)
            {
                var t = f.ScriptTokenStream[i];
                if (t.TokenType is TSqlTokenType.WhiteSpace or TSqlTokenType.SingleLineComment or TSqlTokenType.MultilineComment) continue;
                var x = t.TokenType == TSqlTokenType.QuotedIdentifier ? t.Text.Substring(1, t.Text.Length - 2) : t.Text;
                sb.Append(x.ToLowerInvariant()).Append(' ');
            }
            return sb.ToString();
        }

        // ================= types =================

        public SqlTypeInfo DataType(DataTypeReference d, bool castContext = false)
        {
            switch (d)
            {
                case XmlDataTypeReference _: return Ty.Xml;
                case SqlDataTypeReference s:
                {
                    var ps = s.Parameters.Select(p => p is MaxLiteral ? -1 : int.Parse(p.Value, CultureInfo.InvariantCulture)).ToList();
                    int len = ps.Count > 0 ? ps[0] : castContext ? 30 : 1;
                    switch (s.SqlDataTypeOption)
                    {
                        case SqlDataTypeOption.Int: return Ty.Int;
                        case SqlDataTypeOption.BigInt: return Ty.BigInt;
                        case SqlDataTypeOption.SmallInt: return Ty.SmallInt;
                        case SqlDataTypeOption.TinyInt: return Ty.TinyInt;
                        case SqlDataTypeOption.Bit: return Ty.Bit;
                        case SqlDataTypeOption.Decimal: case SqlDataTypeOption.Numeric:
                        {
                            int p = ps.Count > 0 ? ps[0] : 18, sc = ps.Count > 1 ? ps[1] : 0;
                            if (p < 1 || p > 38) throw Err(1002, $"Line 1: Specified column precision {p} is greater than the maximum precision of 38.", Abort.Statement);
                            if (sc > p) throw Err(192, "The scale must be less than or equal to the precision.", Abort.Statement);
                            return Ty.Decimal(p, sc);
                        }
                        case SqlDataTypeOption.Money: return Ty.Money;
                        case SqlDataTypeOption.SmallMoney: return Ty.SmallMoney;
                        case SqlDataTypeOption.Float: return ps.Count > 0 && ps[0] <= 24 ? Ty.Real : Ty.Float;
                        case SqlDataTypeOption.Real: return Ty.Real;
                        case SqlDataTypeOption.DateTime: return Ty.DateTime;
                        case SqlDataTypeOption.SmallDateTime: return Ty.SmallDateTime;
                        case SqlDataTypeOption.Date: return Ty.Date;
                        case SqlDataTypeOption.DateTime2: return Ty.DateTime2;
                        case SqlDataTypeOption.Time: return Ty.Time;
                        case SqlDataTypeOption.UniqueIdentifier: return Ty.Guid;
                        case SqlDataTypeOption.Char: return Ty.Make(SqlKind.Char, len);
                        case SqlDataTypeOption.VarChar: return Ty.Make(SqlKind.VarChar, len);
                        case SqlDataTypeOption.NChar: return Ty.Make(SqlKind.NChar, len);
                        case SqlDataTypeOption.NVarChar: return Ty.Make(SqlKind.NVarChar, len);
                        case SqlDataTypeOption.Binary: return Ty.Make(SqlKind.Binary, len);
                        case SqlDataTypeOption.VarBinary: return Ty.Make(SqlKind.VarBinary, len);
                        case SqlDataTypeOption.Text: return Ty.Make(SqlKind.Text, -1);
                        case SqlDataTypeOption.NText: return Ty.Make(SqlKind.NText, -1);
                        case SqlDataTypeOption.Image: return Ty.Make(SqlKind.Image, -1);
                        // sql_variant is typed as nvarchar(4000) here, so a value assigned to it
                        // is converted to that type; SQL Server's sql_variant keeps and reports
                        // each value's own base type.
                        case SqlDataTypeOption.Sql_Variant: return Ty.NVarChar(4000);
                        case SqlDataTypeOption.Timestamp: case SqlDataTypeOption.Rowversion: return Ty.Make(SqlKind.Binary, 8);
                    }
                    throw Err(2715, $"Column, parameter, or variable #1: Cannot find data type {s.SqlDataTypeOption}.", Abort.Statement);
                }
                case UserDataTypeReference u:
                {
                    var name = u.Name.BaseIdentifier.Value;
                    if (Eq(name, "sysname")) return Ty.SysName;
                    var a = Db.FindType(name);
                    if (a == null) throw Err(2715, $"Column, parameter, or variable #1: Cannot find data type {name}.", Abort.Statement);
                    return a.Type;
                }
            }
            throw Err(2715, "Column, parameter, or variable #1: Cannot find data type.", Abort.Statement);
        }

        // ================= conversions =================

        /// <summary>Implicit conversion to a type, as assignment, arguments and CASE branches do it.</summary>
        public Expr Coerce(Expr e, SqlTypeInfo to)
        {
            if (e.IsNullLiteral) return new ConstExpr(null, to) { IsNullLiteral = true };
            if (Ty.SameKind(e.Type, to)) return e;
            Conv.CheckImplicit(e.Type, to);
            return new CastExpr { E = e, Type = to };
        }

        /// <summary>Brings two operands of a comparison to a common type.</summary>
        public (Expr, Expr) Unify(Expr a, Expr b, string opName = "equal to")
        {
            if (a.IsNullLiteral || b.IsNullLiteral) return (a, b);
            SqlTypeInfo ta = a.Type, tb = b.Type;
            if (ta.Kind == SqlKind.Xml || tb.Kind == SqlKind.Xml)
                throw Err(305, "The XML data type cannot be compared or sorted, except when using the IS NULL operator.", Abort.Statement);
            if (ta.Kind is SqlKind.Text or SqlKind.NText or SqlKind.Image || tb.Kind is SqlKind.Text or SqlKind.NText or SqlKind.Image)
                throw Err(402, $"The data types {Ty.Name(ta)} and {Ty.Name(tb)} are incompatible in the {opname(opName)} operator.", Abort.Statement);
            bool exact(SqlTypeInfo t) => Ty.IsExact(t) || t.Kind == SqlKind.Bit;
            if (Ty.IsString(ta) && Ty.IsString(tb) || Ty.IsBinary(ta) && Ty.IsBinary(tb) || exact(ta) && exact(tb)) return (a, b);
            if (Ty.IsDateLike(ta) && Ty.IsDateLike(tb) && (ta.Kind == SqlKind.Time) == (tb.Kind == SqlKind.Time)) return (a, b);
            bool aHigh = Ty.Precedence(ta.Kind) >= Ty.Precedence(tb.Kind);
            var target = aHigh ? ta : tb;
            if (aHigh) { Conv.CheckImplicit(tb, target); return (a, new CastExpr { E = b, Type = target }); }
            Conv.CheckImplicit(ta, target);
            return (new CastExpr { E = a, Type = target }, b);
            static string opname(string s) => s;
        }

        /// <summary>The type two compared values are converted to, or null when they compare as they are.</summary>
        SqlTypeInfo CompareType(Expr a, Expr b)
        {
            if (a.IsNullLiteral || b.IsNullLiteral) return null;
            var (x, y) = Unify(a, b);
            return ReferenceEquals(x, a) && ReferenceEquals(y, b) ? null : ReferenceEquals(x, a) ? a.Type : b.Type;
        }

        public SqlTypeInfo CommonType(IEnumerable<Expr> items)
        {
            SqlTypeInfo t = null;
            foreach (var e in items.Where(e => !e.IsNullLiteral))
            {
                if (t != null && Conv.Allowed(e.Type, t) == 2 && Conv.Allowed(t, e.Type) == 2)
                    throw Err(206, $"Operand type clash: {Ty.Name(e.Type)} is incompatible with {Ty.Name(t)}", Abort.Statement);
                t = Ty.Combine(t, e.Type);
            }
            return t ?? Ty.Int;
        }

        // ================= scalar expressions =================

        public Expr Scalar(ScalarExpression e, Scope s)
        {
            if (s != null && s.Grouped && s.Free == 0 && s.Phase is "SELECT" or "HAVING" or "ORDER" && s.GroupTexts.Count > 0
                && !(e is Literal) && s.GroupTexts.Contains(Text(e)))
            {
                s.Free++;
                try { return ScalarCore(e, s); } finally { s.Free--; }
            }
            return ScalarCore(e, s);
        }

        Expr ScalarCore(ScalarExpression e, Scope s)
        {
            switch (e)
            {
                case IntegerLiteral i:
                    if (long.TryParse(i.Value, NumberStyles.None, CultureInfo.InvariantCulture, out var l) && l <= int.MaxValue) return new ConstExpr((int)l, Ty.Int);
                    return new ConstExpr(decimal.Parse(i.Value, CultureInfo.InvariantCulture), Ty.Decimal(Math.Min(38, i.Value.TrimStart('0').Length), 0));
                case NumericLiteral n:
                {
                    var txt = n.Value; int dot = txt.IndexOf('.');
                    int sc = dot < 0 ? 0 : txt.Length - dot - 1;
                    int ip = (dot < 0 ? txt : txt.Substring(0, dot)).TrimStart('0').Length;
                    var v = decimal.Parse(txt, CultureInfo.InvariantCulture);
                    return new ConstExpr(Conv.SetScale(v, sc), Ty.Decimal(Math.Max(Math.Max(1, sc), ip + sc), sc));
                }
                case RealLiteral r: return new ConstExpr(double.Parse(r.Value, CultureInfo.InvariantCulture), Ty.Float);
                case MoneyLiteral m: return new ConstExpr(Conv.SetScale(decimal.Parse(m.Value.TrimStart('$', '£', '€'), CultureInfo.InvariantCulture), 4), Ty.Money);
                case StringLiteral str:
                {
                    int len = Math.Max(1, str.Value.Length);
                    if (str.IsNational) return new ConstExpr(str.Value, Ty.NVarChar(len > 4000 ? -1 : len));
                    return new ConstExpr(Conv.ToCodePage(str.Value), Ty.VarChar(len > 8000 ? -1 : len));
                }
                case BinaryLiteral b:
                {
                    var h = b.Value.Substring(2);
                    if (h.Length % 2 == 1) h = "0" + h;
                    var bytes = Enumerable.Range(0, h.Length / 2).Select(k => Convert.ToByte(h.Substring(k * 2, 2), 16)).ToArray();
                    return new ConstExpr(bytes, Ty.VarBinary(Math.Max(1, bytes.Length)));
                }
                case NullLiteral _: return new ConstExpr(null, Ty.Int) { IsNullLiteral = true };
                case IdentifierLiteral id: return new ConstExpr(id.Value, Ty.NVarChar(Math.Max(1, id.Value.Length)));
                case DefaultLiteral _: throw Err(156, "Incorrect syntax near the keyword 'DEFAULT'.");
                case ColumnReferenceExpression c:
                    if (c.ColumnType == ColumnType.Wildcard) throw Err(102, "Incorrect syntax near '*'.");
                    return Column(c.MultiPartIdentifier.Identifiers.Select(x => x.Value).ToList(), s);
                case VariableReference v:
                {
                    if (!Vars.ByName.TryGetValue(v.Name, out var vi) || vi.TableDef != null)
                        throw Err(137, $"Must declare the scalar variable \"{v.Name}\".");
                    return new VarExpr { Slot = vi.Slot, Type = vi.Type };
                }
                case GlobalVariableExpression g: return GlobalVariable(g.Name);
                case ParenthesisExpression p: return Scalar(p.Expression, s);
                case UnaryExpression u: return Unary(u, s);
                case BinaryExpression b: return Binary(b, s);
                case CastCall cc: return Cast(cc.DataType, cc.Parameter, null, s, false);
                case ConvertCall cv: return Cast(cv.DataType, cv.Parameter, cv.Style, s, false);
                case TryCastCall tc: return Cast(tc.DataType, tc.Parameter, null, s, true);
                case TryConvertCall tv: return Cast(tv.DataType, tv.Parameter, tv.Style, s, true);
                case SearchedCaseExpression sc:
                    return Case(sc.WhenClauses.Select(w => (Bool(w.WhenExpression, s), Scalar(w.ThenExpression, s))).ToList(), sc.ElseExpression == null ? null : Scalar(sc.ElseExpression, s));
                case SimpleCaseExpression sc:
                {
                    var input = Scalar(sc.InputExpression, s);
                    var whens = sc.WhenClauses.Select(w =>
                    {
                        var (a, b) = Unify(input, Scalar(w.WhenExpression, s));
                        return ((Cond)new CmpCond { A = a, B = b, Op = "=" }, Scalar(w.ThenExpression, s));
                    }).ToList();
                    return Case(whens, sc.ElseExpression == null ? null : Scalar(sc.ElseExpression, s));
                }
                case CoalesceExpression co:
                {
                    if (co.Expressions.Count < 2) throw Err(189, "The coalesce function requires 2 to 254 arguments.");
                    var items = co.Expressions.Select(x => Scalar(x, s)).ToList();
                    var t = CommonType(items);
                    var conv = items.Select(x => Coerce(x, t)).ToArray();
                    return new CtxExpr { Type = t, Children = conv, F = c => { foreach (var x in conv) { var v = x.Eval(c); if (v != null) return v; } return null; } };
                }
                case NullIfExpression ni:
                {
                    var a = Scalar(ni.FirstExpression, s); var b = Scalar(ni.SecondExpression, s);
                    var (x, y) = Unify(a, b);
                    var cmp = new CmpCond { A = x, B = y, Op = "=" };
                    return new CtxExpr { Type = a.Type, Children = new[] { a, b }, F = c => cmp.Test(c) == true ? null : a.Eval(c) };
                }
                case IIfCall iif:
                    return Case(new List<(Cond, Expr)> { (Bool(iif.Predicate, s), Scalar(iif.ThenExpression, s)) }, Scalar(iif.ElseExpression, s));
                case ScalarSubquery sq:
                {
                    var q = Query(sq.QueryExpression, s, true);
                    if (q.Columns.Count != 1) throw Err(116, "Only one expression can be specified in the select list when the subquery is not introduced with EXISTS.");
                    return new SubqueryExpr { Q = q, Type = q.Columns[0].Type };
                }
                case FunctionCall f: return Function(f, s);
            }
            throw Err(40000, $"The SQL Server stand-in does not support the expression '{Text(e).Trim()}'.", Abort.Statement);
        }

        Expr Case(List<(Cond c, Expr e)> whens, Expr els)
        {
            var t = CommonType(whens.Select(w => w.e).Concat(els == null ? Array.Empty<Expr>() : new[] { els }));
            var ws = whens.Select(w => (w.c, Coerce(w.e, t))).ToArray();
            var el = els == null ? null : Coerce(els, t);
            return new CtxExpr
            {
                Type = t, Children = ws.Select(w => w.Item2).Concat(el == null ? Array.Empty<Expr>() : new[] { el }).ToArray(),
                IsOpaque = true,
                F = c =>
                {
                    foreach (var (cond, e) in ws) if (cond.Test(c) == true) return e.Eval(c);
                    return el?.Eval(c);
                }
            };
        }

        Expr Cast(DataTypeReference dt, ScalarExpression arg, ScalarExpression style, Scope s, bool isTry)
        {
            var to = DataType(dt, true);
            var inner = Scalar(arg, s);
            if (!inner.IsNullLiteral) Conv.CheckExplicit(inner.Type, to);
            int st = 0;
            if (style != null)
            {
                var sv = Scalar(style, null).Eval(new Ctx());
                st = sv == null ? 0 : Convert.ToInt32(sv);
            }
            return new CastExpr { E = inner, Type = to, Style = st, Try = isTry };
        }

        Expr GlobalVariable(string name)
        {
            // Every @@ name is treated as undeclared, including those SQL Server defines, such as
            // @@ROWCOUNT, @@ERROR, @@IDENTITY and @@TRANCOUNT, which there return values instead
            // of raising error 137.
            throw Err(137, $"Must declare the scalar variable \"{name}\".");
        }

        static string OpName(string op) => op switch
        {
            "+" => "add", "-" => "subtract", "*" => "multiply", "/" => "divide", "%" => "modulo", _ => "'" + op + "'"
        };

        Expr Unary(UnaryExpression u, Scope s)
        {
            var e = Scalar(u.Expression, s);
            if (u.UnaryExpressionType == UnaryExpressionType.Positive) return e;
            if (e.IsNullLiteral) return e;
            var t = e.Type;
            if (u.UnaryExpressionType == UnaryExpressionType.BitwiseNot)
            {
                if (!Ty.IsInteger(t) && t.Kind != SqlKind.Bit) throw Err(8117, $"Operand data type {Ty.Name(t)} is invalid for '~' operator.", Abort.Statement);
                return new FnExpr { Type = t, Args = new[] { e }, F = v => Conv.To(~Convert.ToInt64(v[0]), Ty.BigInt, t) };
            }
            if (!Ty.IsNumeric(t)) throw Err(8117, $"Operand data type {Ty.Name(t)} is invalid for minus operator.", Abort.Statement);
            if (e is ConstExpr k) return new ConstExpr(Arith.Apply("-", Conv.To(0, Ty.Int, t), k.Value, t), t);
            return new FnExpr { Type = t, Args = new[] { e }, F = v => Arith.Apply("-", Conv.To(0, Ty.Int, t), v[0], t) };
        }

        Expr Binary(BinaryExpression b, Scope s)
        {
            string op = b.BinaryExpressionType switch
            {
                BinaryExpressionType.Add => "+", BinaryExpressionType.Subtract => "-", BinaryExpressionType.Multiply => "*",
                BinaryExpressionType.Divide => "/", BinaryExpressionType.Modulo => "%", BinaryExpressionType.BitwiseAnd => "&",
                BinaryExpressionType.BitwiseOr => "|", _ => "^"
            };
            return Arithmetic(op, Scalar(b.FirstExpression, s), Scalar(b.SecondExpression, s));
        }

        public Expr Arithmetic(string op, Expr a, Expr b)
        {
            if (a.IsNullLiteral && b.IsNullLiteral) return new ConstExpr(null, Ty.Int) { IsNullLiteral = true };
            var ta = a.IsNullLiteral ? b.Type : a.Type;
            var tb = b.IsNullLiteral ? a.Type : b.Type;
            SqlFault Invalid(SqlTypeInfo t) => Err(8117, $"Operand data type {Ty.Name(t)} is invalid for {OpName(op)} operator.", Abort.Statement);
            foreach (var t in new[] { ta, tb })
                if (t.Kind is SqlKind.Xml or SqlKind.Text or SqlKind.NText or SqlKind.Image or SqlKind.UniqueIdentifier) throw Invalid(t);

            SqlTypeInfo rt;
            if ((Ty.IsString(ta) || Ty.IsBinary(ta)) && (Ty.IsString(tb) || Ty.IsBinary(tb)))
            {
                if (op != "+") throw Invalid(Ty.IsString(ta) ? ta : tb);
                if (Ty.IsBinary(ta) && Ty.IsBinary(tb))
                {
                    int bl = ta.Length == -1 || tb.Length == -1 ? -1 : Math.Min(8000, ta.Length + tb.Length);
                    rt = Ty.VarBinary(bl);
                }
                else
                {
                    bool uni = Ty.IsUnicode(ta) || Ty.IsUnicode(tb);
                    int cap = uni ? 4000 : 8000;
                    int len = ta.Length == -1 || tb.Length == -1 ? -1 : Math.Min(cap, ta.Length + tb.Length);
                    rt = Ty.Make(uni ? SqlKind.NVarChar : SqlKind.VarChar, len);
                    a = Ty.IsBinary(ta) ? Coerce(a, Ty.Make(rt.Kind, -1)) : a;
                    b = Ty.IsBinary(tb) ? Coerce(b, Ty.Make(rt.Kind, -1)) : b;
                }
                return Op2(op, a, b, rt);
            }
            var hi = Ty.Precedence(ta.Kind) >= Ty.Precedence(tb.Kind) ? ta : tb;
            var lo = ReferenceEquals(hi, ta) ? tb : ta;
            if (Ty.IsDateLike(hi))
            {
                if (Ty.IsOldDateTime(hi))
                {
                    if (op is not ("+" or "-") || !(Ty.IsNumeric(lo) || lo.Kind == SqlKind.Bit || Ty.IsOldDateTime(lo) || Ty.IsString(lo))) throw Invalid(hi);
                    if (Ty.IsString(ta)) a = Coerce(a, hi);
                    if (Ty.IsString(tb)) b = Coerce(b, hi);
                    return Op2(op, a, b, hi);
                }
                if (Ty.IsDateLike(lo)) throw Invalid(hi);
                throw Err(206, $"Operand type clash: {Ty.Name(hi)} is incompatible with {Ty.Name(lo)}", Abort.Statement);
            }
            if (Ty.IsBinary(hi) || Ty.IsBinary(lo))
            {
                // varbinary with a number: the binary converts to the number.
            }
            if (hi.Kind is SqlKind.Float or SqlKind.Real)
            {
                if (op is "%" or "&" or "|" or "^") throw Err(402, $"The data types {Ty.Name(ta)} and {Ty.Name(tb)} are incompatible in the {OpName(op)} operator.", Abort.Statement);
                rt = ta.Kind == SqlKind.Real && tb.Kind == SqlKind.Real ? Ty.Real : Ty.Float;
                return Op2(op, Coerce(a, rt), Coerce(b, rt), rt);
            }
            if (hi.Kind == SqlKind.Decimal)
            {
                if (op is "&" or "|" or "^") throw Err(402, $"The data types {Ty.Name(ta)} and {Ty.Name(tb)} are incompatible in the {OpName(op)} operator.", Abort.Statement);
                // An integer constant takes part with just the digits it has (2 is decimal(1,0)).
                (int, int) PS(Expr x, SqlTypeInfo t) => Ty.IsString(t) || Ty.IsBinary(t) ? Ty.PrecScale(hi)
                    : x is ConstExpr k && k.Value is int iv ? (Math.Max(1, Math.Abs((long)iv).ToString().Length), 0) : Ty.PrecScale(t);
                var (p1, s1) = PS(a, ta);
                var (p2, s2) = PS(b, tb);
                int p, sc;
                switch (op)
                {
                    case "+": case "-": sc = Math.Max(s1, s2); p = Math.Max(p1 - s1, p2 - s2) + sc + 1; break;
                    case "*": p = p1 + p2 + 1; sc = s1 + s2; break;
                    case "/": sc = Math.Max(6, s1 + p2 + 1); p = p1 - s1 + s2 + sc; break;
                    default: sc = Math.Max(s1, s2); p = Math.Min(p1 - s1, p2 - s2) + sc; break;
                }
                if (p > 38)
                {
                    int ip = p - sc;
                    if (op is "*" or "/") sc = ip < 32 ? Math.Min(sc, 38 - ip) : Math.Min(sc, 6);
                    else sc = Math.Max(0, Math.Min(sc, 38 - ip));
                    p = 38;
                }
                rt = Ty.Decimal(p, sc);
                return Op2(op, Coerce(a, Ty.Decimal(p1, s1)), Coerce(b, Ty.Decimal(p2, s2)), rt);
            }
            if (Ty.IsMoney(hi))
            {
                if (op is "&" or "|" or "^") throw Err(402, $"The data types {Ty.Name(ta)} and {Ty.Name(tb)} are incompatible in the {OpName(op)} operator.", Abort.Statement);
                rt = ta.Kind == SqlKind.SmallMoney && tb.Kind == SqlKind.SmallMoney ? Ty.SmallMoney : Ty.Money;
                return Op2(op, Coerce(a, rt), Coerce(b, rt), rt);
            }
            if (Ty.IsInteger(hi) || hi.Kind == SqlKind.Bit)
            {
                if (hi.Kind == SqlKind.Bit && op is not ("&" or "|" or "^")) throw Invalid(hi);
                rt = hi;
                return Op2(op, Coerce(a, rt), Coerce(b, rt), rt);
            }
            throw Invalid(hi);
        }

        static Expr Op2(string op, Expr a, Expr b, SqlTypeInfo t)
            => new FnExpr { Type = t, Args = new[] { a, b }, F = v => Arith.Apply(op, v[0], v[1], t) };

        // ================= columns =================

        (Scope sc, int depth, SourceInfo src, int idx) Resolve(List<string> ids, Scope s)
        {
            string col = ids[ids.Count - 1];
            var qual = ids.Take(ids.Count - 1).ToList();
            bool qualSeen = false;
            int depth = 0;
            for (var sc = s; sc != null; sc = sc.Parent, depth++)
            {
                SourceInfo found = null; int idx = -1; int n = 0;
                foreach (var src in sc.Sources)
                {
                    if (qual.Count > 0 && !QualMatches(src, qual)) continue;
                    if (qual.Count > 0) qualSeen = true;
                    int i = src.Names.FindIndex(x => Eq(x, col));
                    if (i < 0) continue;
                    n++;
                    if (found == null) { found = src; idx = i; }
                }
                if (n > 1) throw Err(209, $"Ambiguous column name '{col}'.");
                if (found != null) return (sc, depth, found, idx);
                if (qualSeen) throw Err(207, $"Invalid column name '{col}'.");
            }
            if (qual.Count > 0) throw Err(4104, $"The multi-part identifier \"{string.Join(".", ids)}\" could not be bound.");
            throw Err(207, $"Invalid column name '{col}'.");
        }

        static bool QualMatches(SourceInfo src, List<string> qual)
        {
            if (!Eq(src.Alias, qual[qual.Count - 1])) return false;
            if (qual.Count == 1) return true;
            if (src.HasAlias) return false;
            if (!Eq(src.Schema ?? "dbo", qual[qual.Count - 2])) return false;
            return qual.Count < 3 || Eq(src.Database, qual[0]);
        }

        static void MarkCorrelated(Scope s, int depth)
        {
            void Mark(Scope x) { for (; x != null && !x.Correlated; x = x.Host) x.Correlated = true; }
            for (int k = 0; k < depth; k++, s = s.Parent) { Mark(s); if (s.Host != null) Mark(s.Host); }
        }

        Expr Column(List<string> ids, Scope s)
        {
            var (sc, depth, src, idx) = Resolve(ids, s);
            MarkCorrelated(s, depth);
            int index = src.Offset + idx;
            if (sc.Grouped && sc.Free == 0 && sc.Phase is "SELECT" or "HAVING" or "ORDER" && !sc.GroupCols.Contains(index))
            {
                var where = sc.Phase == "SELECT" ? "select list" : sc.Phase == "HAVING" ? "HAVING clause" : "ORDER BY clause";
                throw Err(8120, $"Column '{src.Alias}.{src.Names[idx]}' is invalid in the {where} because it is not contained in either an aggregate function or the GROUP BY clause.");
            }
            return new ColExpr { Depth = depth, Index = index, Type = src.Types[idx], Name = src.Names[idx] };
        }

        /// <summary>The nearest query level that the columns of an aggregate's argument belong to.</summary>
        int AggregateDepth(ScalarExpression arg, Scope s)
        {
            var finder = new ColumnFinder();
            arg.Accept(finder);
            int min = int.MaxValue;
            foreach (var c in finder.Found)
            {
                if (c.ColumnType == ColumnType.Wildcard) continue;
                try { min = Math.Min(min, Resolve(c.MultiPartIdentifier.Identifiers.Select(x => x.Value).ToList(), s).depth); }
                catch (SqlFault) { min = 0; }
            }
            return min == int.MaxValue ? 0 : min;
        }

        sealed class ColumnFinder : TSqlFragmentVisitor
        {
            public readonly List<ColumnReferenceExpression> Found = new List<ColumnReferenceExpression>();
            public override void Visit(ColumnReferenceExpression node) => Found.Add(node);
            public override void ExplicitVisit(ScalarSubquery node) { }
        }

        sealed class AggregateFinder : TSqlFragmentVisitor
        {
            public bool Found;
            public override void Visit(FunctionCall node) { if (node.CallTarget == null && IsAggregate(node.FunctionName.Value)) Found = true; }
            public override void ExplicitVisit(ScalarSubquery node) { }
        }

        /// <summary>
        /// Only these six count as aggregates. SQL Server's others, such as STDEV, VAR, STRING_AGG,
        /// CHECKSUM_AGG and GROUPING, go on to BuiltIn and fail there with error 195 as unknown
        /// functions.
        /// </summary>
        public static bool IsAggregate(string name) => name.ToUpperInvariant() is "SUM" or "COUNT" or "MIN" or "MAX" or "AVG" or "COUNT_BIG";

        Expr Aggregate(string fn, FunctionCall f, Scope s)
        {
            if (s == null) throw Err(147, "An aggregate may not appear in the WHERE clause unless it is in a subquery contained in a HAVING clause or a select list, and the column being aggregated is an outer reference.");
            bool star = f.Parameters.Count == 1 && f.Parameters[0] is ColumnReferenceExpression cr && cr.ColumnType == ColumnType.Wildcard;
            if (f.Parameters.Count != 1) throw Err(174, $"The {fn.ToLowerInvariant()} function requires 1 argument(s).");
            if (star && fn is not ("COUNT" or "COUNT_BIG")) throw Err(102, "Incorrect syntax near '*'.");
            int depth = star ? 0 : AggregateDepth(f.Parameters[0], s);
            var target = s.Up(depth);
            if (target.Phase is "WHERE" or "FROM" or "GROUP" or "ON" or "SET")
                throw Err(target.Phase == "GROUP" ? 144 : 147, target.Phase == "GROUP"
                    ? "Cannot use an aggregate or a subquery in an expression used for the group by list of a GROUP BY clause."
                    : "An aggregate may not appear in the WHERE clause unless it is in a subquery contained in a HAVING clause or a select list, and the column being aggregated is an outer reference.");
            if (target.InAggregate) throw Err(130, "Cannot perform an aggregate function on an expression containing an aggregate or a subquery.");
            Expr arg = null;
            if (!star)
            {
                target.Free++; target.InAggregate = true;
                try { arg = Scalar(f.Parameters[0], target); }
                finally { target.Free--; target.InAggregate = false; }
            }
            SqlTypeInfo t;
            switch (fn)
            {
                case "COUNT": t = Ty.Int; break;
                case "COUNT_BIG": t = Ty.BigInt; break;
                case "MIN": case "MAX":
                    if (arg.Type.Kind is SqlKind.Xml or SqlKind.Text or SqlKind.NText or SqlKind.Image) throw Err(8117, $"Operand data type {Ty.Name(arg.Type)} is invalid for {fn.ToLowerInvariant()} operator.", Abort.Statement);
                    t = arg.Type; break;
                default:
                {
                    var at = arg.Type;
                    if (!Ty.IsNumeric(at)) throw Err(8117, $"Operand data type {Ty.Name(at)} is invalid for {fn.ToLowerInvariant()} operator.", Abort.Statement);
                    if (at.Kind == SqlKind.Decimal) t = fn == "SUM" ? Ty.Decimal(38, at.Scale) : Ty.Decimal(38, Math.Max(6, (int)at.Scale));
                    else if (Ty.IsMoney(at)) t = Ty.Money;
                    else if (at.Kind is SqlKind.Float or SqlKind.Real) t = Ty.Float;
                    else if (at.Kind == SqlKind.BigInt) t = Ty.BigInt;
                    else t = Ty.Int;
                    break;
                }
            }
            var spec = new AggSpec { Fn = fn, Arg = arg, Star = star, Distinct = f.UniqueRowFilter == UniqueRowFilter.Distinct, Type = t };
            target.Aggs.Add(spec);
            target.Grouped = true;
            MarkCorrelated(s, depth);
            return new AggExpr { Depth = depth, Slot = target.Aggs.Count - 1, Type = t };
        }

        // ================= functions =================

        Expr Function(FunctionCall f, Scope s)
        {
            var name = f.FunctionName.Value;
            if (f.OverClause != null) throw Err(40000, "The SQL Server stand-in does not support OVER clauses.", Abort.Statement);
            if (f.CallTarget is MultiPartIdentifierCallTarget mp)
                return UserFunction(mp.MultiPartIdentifier.Identifiers.Select(x => x.Value).Concat(new[] { name }).ToList(), f.Parameters, s);
            if (f.CallTarget != null) throw Err(40000, "The SQL Server stand-in does not support method calls.", Abort.Statement);
            var up = name.ToUpperInvariant();
            if (IsAggregate(up)) return Aggregate(up, f, s);
            return BuiltIn(up, f.Parameters, s);
        }

        public Routine FindRoutine(List<string> ids)
        {
            var db = ids.Count >= 3 ? Engine.FindDatabase(ids[ids.Count - 3]) : Db;
            if (db == null) return null;
            return db.Routines.TryGetValue(ids[ids.Count - 1], out var r) ? r : null;
        }

        Expr UserFunction(List<string> ids, IList<ScalarExpression> args, Scope s)
        {
            var r = FindRoutine(ids);
            if (r == null || r.Kind != RoutineKind.ScalarFunction)
                throw Err(4121, $"Cannot find either column \"{ids[ids.Count - 2]}\" or the user-defined function or aggregate \"{string.Join(".", ids)}\", or the name is ambiguous.", Abort.Scope);
            var bound = RoutineArgs(r, args, s);
            return new CtxExpr { Type = r.Returns, Children = bound, F = c => Engine.Routines.CallScalar(r, bound.Select(a => a.Eval(c)).ToArray(), c.Frame) };
        }

        /// <summary>Arguments of a function call, each converted to its parameter (DEFAULT takes the parameter's default).</summary>
        public Expr[] RoutineArgs(Routine r, IList<ScalarExpression> args, Scope s)
        {
            if (args.Count > r.Params.Count) throw Err(8144, $"Procedure or function {r.Name} has too many arguments specified.", Abort.Statement);
            if (args.Count < r.Params.Count) throw Err(313, $"An insufficient number of arguments were supplied for the procedure or function {r.Schema}.{r.Name}.", Abort.Statement);
            var result = new Expr[args.Count];
            for (int i = 0; i < args.Count; i++)
            {
                var p = r.Params[i];
                if (args[i] is DefaultLiteral)
                {
                    if (!p.HasDefault) throw Err(313, $"An insufficient number of arguments were supplied for the procedure or function {r.Schema}.{r.Name}.", Abort.Statement);
                    result[i] = Coerce(new Binder(Engine, r.Database, new VarTable()).Scalar(p.Default, null), p.Type);
                }
                else result[i] = Coerce(Scalar(args[i], s), p.Type);
            }
            return result;
        }

        static int DatePartCode(ScalarExpression e)
        {
            string n = e switch
            {
                ColumnReferenceExpression c => c.MultiPartIdentifier.Identifiers.Last().Value,
                IdentifierLiteral i => i.Value,
                _ => null
            };
            switch (n?.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return 0;
                case "quarter": case "qq": case "q": return 1;
                case "month": case "mm": case "m": return 2;
                case "dayofyear": case "dy": case "y": return 3;
                case "day": case "dd": case "d": return 4;
                case "week": case "wk": case "ww": return 5;
                case "weekday": case "dw": case "w": return 6;
                case "hour": case "hh": return 7;
                case "minute": case "mi": case "n": return 8;
                case "second": case "ss": case "s": return 9;
                case "millisecond": case "ms": return 10;
                case "iso_week": case "isowk": case "isoww": return 11;
            }
            // The microsecond, nanosecond and tzoffset dateparts (mcs, ns, tz), which SQL Server
            // accepts, also end up here with error 155.
            throw Err(155, $"'{n ?? Text(e).Trim()}' is not a recognized datepart option.", Abort.Statement);
        }

        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        static int DatePart(int part, DateTime d)
        {
            switch (part)
            {
                case 0: return d.Year;
                case 1: return (d.Month - 1) / 3 + 1;
                case 2: return d.Month;
                case 3: return d.DayOfYear;
                case 4: return d.Day;
                // Week numbers count from Sunday, and weekday gives 1 for Sunday. This matches SQL
                // Server only under DATEFIRST 7, the us_english default; no DATEFIRST setting is
                // consulted here.
                case 5: return (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1;
                case 6: return (int)d.DayOfWeek + 1;
                case 7: return d.Hour;
                case 8: return d.Minute;
                case 9: return d.Second;
                case 10: return d.Millisecond;
                default: return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d.AddDays((int)d.DayOfWeek == 0 ? -3 : 4 - (int)d.DayOfWeek + 3 - 3), CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
            }
        }

        static DateTime DateAdd(int part, long n, DateTime d)
        {
            try
            {
                switch (part)
                {
                    case 0: return d.AddYears((int)n);
                    case 1: return d.AddMonths((int)n * 3);
                    case 2: return d.AddMonths((int)n);
                    case 3: case 4: case 6: return d.AddDays(n);
                    case 5: return d.AddDays(n * 7);
                    case 7: return d.AddHours(n);
                    case 8: return d.AddMinutes(n);
                    case 9: return d.AddSeconds(n);
                    case 10: return d.AddMilliseconds(n);
                }
            }
            catch (ArgumentOutOfRangeException) { throw new SqlFault(517, "Adding a value to a 'datetime' column caused an overflow."); }
            throw new SqlFault(9810, "The datepart is not supported by date function dateadd for data type date.");
        }

        static long DateDiff(int part, DateTime a, DateTime b)
        {
            switch (part)
            {
                case 0: return b.Year - a.Year;
                case 1: return (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3;
                case 2: return (b.Year - a.Year) * 12 + b.Month - a.Month;
                case 3: case 4: case 6: return (long)(b.Date - a.Date).TotalDays;
                case 5: return (long)Math.Floor((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7);
                case 7: return (long)(b.Date - a.Date).TotalHours + b.Hour - a.Hour;
                case 8: return (b.Ticks / TimeSpan.TicksPerMinute) - (a.Ticks / TimeSpan.TicksPerMinute);
                case 9: return (b.Ticks / TimeSpan.TicksPerSecond) - (a.Ticks / TimeSpan.TicksPerSecond);
                default: return (b.Ticks / TimeSpan.TicksPerMillisecond) - (a.Ticks / TimeSpan.TicksPerMillisecond);
            }
        }

        static string Str(object v) => (string)v;

        Expr Fn(SqlTypeInfo t, Expr[] args, Func<object[], object> f, bool strict = true, bool vol = false)
            => new FnExpr { Type = t, Args = args, F = f, Strict = strict, Volatile = vol };

        /// <summary>An argument as a string (non-strings convert as SQL Server converts them for string functions).</summary>
        Expr AsString(Expr e)
        {
            if (e.IsNullLiteral) return new ConstExpr(null, Ty.VarChar(1)) { IsNullLiteral = true };
            if (Ty.IsString(e.Type)) return e;
            if (e.Type.Kind == SqlKind.Xml) throw Err(8116, "Argument data type xml is invalid for argument 1 of function.", Abort.Statement);
            return new CastExpr { E = e, Type = Ty.VarChar(Ty.IsBinary(e.Type) ? e.Type.Length : 30) };
        }

        Expr AsInt(Expr e) => e.IsNullLiteral ? e : Ty.IsInteger(e.Type) ? e : Coerce(e, Ty.BigInt);

        Expr AsDate(Expr e, SqlTypeInfo ifString = null)
        {
            if (e.IsNullLiteral) return new ConstExpr(null, ifString ?? Ty.DateTime) { IsNullLiteral = true };
            if (Ty.IsDateLike(e.Type)) return e;
            return Coerce(e, ifString ?? Ty.DateTime);
        }

        Expr BuiltIn(string name, IList<ScalarExpression> ps, Scope s)
        {
            int n = ps.Count;
            void Args(int min, int max)
            {
                if (n < min || n > max)
                    throw Err(174, $"The {name.ToLowerInvariant()} function requires {(min == max ? min.ToString() : min + " to " + max)} argument(s).");
            }
            Expr A(int i) => Scalar(ps[i], s);
            switch (name)
            {
                case "GETDATE":
                    Args(0, 0);
                    return Fn(Ty.DateTime, new Expr[0], v => Conv.AdjustDate(DateTime.Now, SqlKind.DateTime), vol: true);
                case "DATEADD":
                {
                    Args(3, 3);
                    int part = DatePartCode(ps[0]); var num = AsInt(A(1)); var d = AsDate(A(2));
                    var t = d.Type;
                    if (t.Kind == SqlKind.Date && part >= 7) throw Err(9810, $"The datepart {Text(ps[0]).Trim()} is not supported by date function dateadd for data type date.", Abort.Statement);
                    return Fn(t, new[] { num, d }, v => Conv.AdjustDate(DateAdd(part, Convert.ToInt64(v[0]), (DateTime)v[1]), t.Kind));
                }
                case "DATEDIFF":
                {
                    Args(3, 3);
                    int part = DatePartCode(ps[0]); var a = AsDate(A(1)); var b = AsDate(A(2));
                    return Fn(Ty.Int, new[] { a, b }, v =>
                    {
                        var r = DateDiff(part, (DateTime)v[0], (DateTime)v[1]);
                        if (r > int.MaxValue || r < int.MinValue) throw new SqlFault(535, "The datediff function resulted in an overflow. The number of dateparts separating two date/time instances is too large. Try to use datediff with a less precise datepart.");
                        return (int)r;
                    });
                }
                case "DATEPART":
                {
                    Args(2, 2);
                    int part = DatePartCode(ps[0]); var d = AsDate(A(1));
                    return Fn(Ty.Int, new[] { d }, v => DatePart(part, (DateTime)v[0]));
                }
                case "MONTH":
                    Args(1, 1);
                    return Fn(Ty.Int, new[] { AsDate(A(0)) }, v => DatePart(2, (DateTime)v[0]));
                case "EOMONTH":
                {
                    Args(1, 2);
                    var d = AsDate(A(0), Ty.Date);
                    var add = n > 1 ? AsInt(A(1)) : new ConstExpr(0, Ty.Int);
                    return Fn(Ty.Date, new[] { d, add }, v =>
                    {
                        var x = ((DateTime)v[0]).Date; x = new DateTime(x.Year, x.Month, 1).AddMonths((int)Convert.ToInt64(v[1]));
                        return x.AddMonths(1).AddDays(-1);
                    });
                }
                case "LEN":
                {
                    Args(1, 1); var a = AsString(A(0));
                    bool big = a.Type.Length == -1;
                    return Fn(big ? Ty.BigInt : Ty.Int, new[] { a }, v => big ? (object)(long)Str(v[0]).TrimEnd(' ').Length : Str(v[0]).TrimEnd(' ').Length);
                }
                case "SUBSTRING":
                {
                    Args(3, 3);
                    var a = A(0); var st = AsInt(A(1)); var ln = AsInt(A(2));
                    if (!Ty.IsBinary(a.Type)) a = AsString(a);
                    var t = a.Type.Kind is SqlKind.Text or SqlKind.NText ? Ty.Make(Ty.IsUnicode(a.Type) ? SqlKind.NVarChar : SqlKind.VarChar, 8000) :
                        Ty.Make(a.Type.Kind is SqlKind.Char ? SqlKind.VarChar : a.Type.Kind is SqlKind.NChar ? SqlKind.NVarChar : a.Type.Kind == SqlKind.Binary ? SqlKind.VarBinary : a.Type.Kind, a.Type.Length);
                    return Fn(t, new[] { a, st, ln }, v =>
                    {
                        long start = Convert.ToInt64(v[1]), len = Convert.ToInt64(v[2]);
                        if (len < 0) throw new SqlFault(537, "Invalid length parameter passed to the LEFT or SUBSTRING function.");
                        long from = Math.Max(start, 1), to = start + len;
                        if (v[0] is byte[] b)
                        {
                            if (to <= from || from > b.Length) return new byte[0];
                            return b.Skip((int)from - 1).Take((int)Math.Min(to - from, b.Length - from + 1)).ToArray();
                        }
                        var str = Str(v[0]);
                        if (to <= from || from > str.Length) return "";
                        return str.Substring((int)from - 1, (int)Math.Min(to - from, str.Length - from + 1));
                    });
                }
                case "LTRIM": case "RTRIM": case "TRIM":
                {
                    Args(1, 1);
                    var a = AsString(A(0));
                    var t = Ty.Make(a.Type.Kind is SqlKind.Char ? SqlKind.VarChar : a.Type.Kind is SqlKind.NChar ? SqlKind.NVarChar : a.Type.Kind, a.Type.Length);
                    Func<string, string> f = name switch
                    {
                        "LTRIM" => x => x.TrimStart(' '), "RTRIM" => x => x.TrimEnd(' '), _ => x => x.Trim(' ')
                    };
                    return Fn(t, new[] { a }, v => f(Str(v[0])));
                }
                case "CHARINDEX":
                {
                    Args(2, 3);
                    var find = AsString(A(0)); var str = AsString(A(1)); var st = n > 2 ? AsInt(A(2)) : new ConstExpr(1, Ty.Int);
                    bool big = str.Type.Length == -1;
                    return Fn(big ? Ty.BigInt : Ty.Int, new[] { find, str, st }, v =>
                    {
                        int r = IndexOf(Str(v[1]), Str(v[0]), (int)Math.Max(1, Convert.ToInt64(v[2])) - 1) + 1;
                        return big ? (object)(long)r : r;
                    });
                }
                case "PATINDEX":
                {
                    Args(2, 2);
                    var p = AsString(A(0)); var str = AsString(A(1));
                    bool big = str.Type.Length == -1;
                    return Fn(big ? Ty.BigInt : Ty.Int, new[] { p, str }, v => { int r = Collation.PatIndex(Str(v[1]), Str(v[0])); return big ? (object)(long)r : r; });
                }
                case "REPLACE":
                {
                    Args(3, 3);
                    var a = AsString(A(0)); var f = AsString(A(1)); var r = AsString(A(2));
                    bool uni = new[] { a, f, r }.Any(x => Ty.IsUnicode(x.Type));
                    var t = Ty.Make(uni ? SqlKind.NVarChar : SqlKind.VarChar, a.Type.Length == -1 ? -1 : uni ? 4000 : 8000);
                    return Fn(t, new[] { a, f, r }, v => Replace(Str(v[0]), Str(v[1]), Str(v[2])));
                }
                case "CHAR":
                    Args(1, 1);
                    return Fn(Ty.Char(1), new[] { AsInt(A(0)) }, v =>
                    {
                        long c = Convert.ToInt64(v[0]);
                        return c < 0 || c > 255 ? null : Conv.Cp1252.GetString(new[] { (byte)c });
                    });
                case "CONCAT":
                {
                    if (n < 2) throw Err(189, "The concat function requires 2 to 254 arguments.");
                    var items = ps.Select(x => AsString(Scalar(x, s))).ToArray();
                    bool uni = items.Any(x => Ty.IsUnicode(x.Type));
                    bool max = items.Any(x => x.Type.Length == -1);
                    int len = items.Sum(x => Math.Max(1, x.Type.Length));
                    var t = Ty.Make(uni ? SqlKind.NVarChar : SqlKind.VarChar, max || len > (uni ? 4000 : 8000) ? -1 : len);
                    return Fn(t, items, v => string.Concat(v.Select(x => (string)x ?? "")), strict: false);
                }
                case "FORMAT":
                {
                    Args(2, 3);
                    // The culture defaults to en-US whatever the session language, while SQL
                    // Server's FORMAT uses the session's language when no culture is given.
                    var x = A(0); var fmt = AsString(A(1)); var cul = n > 2 ? AsString(A(2)) : new ConstExpr("en-US", Ty.VarChar(5));
                    return Fn(Ty.NVarChar(4000), new[] { x, fmt, cul }, v =>
                    {
                        var ci = CultureInfo.GetCultureInfo(Str(v[2]));
                        // SQL Server's FORMAT returns NULL when .NET rejects the format string;
                        // this lambda catches nothing, so the exception from ToString is what
                        // comes out.
                        return v[0] is IFormattable fo ? fo.ToString(Str(v[1]), ci) : v[0].ToString();
                    });
                }
                case "ISNULL":
                {
                    Args(2, 2);
                    var a = A(0); var b = A(1);
                    var t = a.IsNullLiteral ? b.Type : a.Type;
                    var bb = Coerce(b, t); var aa = Coerce(a, t);
                    return new CtxExpr { Type = t, Children = new[] { aa, bb }, F = c => aa.Eval(c) ?? bb.Eval(c) };
                }
                case "ROUND":
                {
                    Args(2, 3);
                    var x = A(0); var d = AsInt(A(1)); var f = n > 2 ? AsInt(A(2)) : new ConstExpr(0, Ty.Int);
                    if (Ty.IsString(x.Type)) x = Coerce(x, Ty.Float);
                    var t = x.Type;
                    if (!Ty.IsNumeric(t)) throw Err(8116, $"Argument data type {Ty.Name(t)} is invalid for argument 1 of round function.", Abort.Statement);
                    return Fn(t, new[] { x, d, f }, v => Round(v[0], (int)Convert.ToInt64(v[1]), Convert.ToInt64(v[2]) != 0, t));
                }
                case "SCOPE_IDENTITY":
                    Args(0, 0);
                    return new CtxExpr { Type = Ty.Numeric38, F = c => c.Frame.ScopeIdentity, IsOpaque = true };
            }
            // Any name not handled above fails with error 195, including many built-ins SQL Server
            // has, such as YEAR, DAY, LEFT, RIGHT, UPPER, LOWER, ABS and NEWID.
            throw Err(195, $"'{name.ToLowerInvariant()}' is not a recognized built-in function name.");
        }

        static object Round(object v, int digits, bool truncate, SqlTypeInfo t)
        {
            if (v is double or float)
            {
                double d = Convert.ToDouble(v);
                double m = Math.Pow(10, digits);
                double r = truncate ? Math.Truncate(d * m) / m : Math.Round(d * m, MidpointRounding.AwayFromZero) / m;
                return t.Kind == SqlKind.Real ? (object)(float)r : r;
            }
            decimal x = Convert.ToDecimal(v is bool b ? (b ? 1 : 0) : v);
            decimal f = Conv.Pow10(Math.Abs(digits));
            // System.Decimal keeps at most 28 digits after the point, so Math.Round is capped at
            // 28 places and the result's scale at 28, while SQL Server decimals allow a scale up
            // to 38.
            decimal res = digits >= 0
                ? (truncate ? Math.Truncate(x * f) / f : Math.Round(x, Math.Min(digits, 28), MidpointRounding.AwayFromZero))
                : (truncate ? Math.Truncate(x / f) * f : Math.Round(x / f, MidpointRounding.AwayFromZero) * f);
            return Conv.To(res, Ty.Decimal(38, Math.Min(28, Math.Max(digits, 0) + 10)), t);
        }

        static int IndexOf(string s, string find, int start)
        {
            if (find.Length == 0) return -1;
            for (int i = Math.Max(0, start); i + find.Length <= s.Length; i++)
            {
                int k = 0;
                while (k < find.Length && Collation.CharEquals(s[i + k], find[k])) k++;
                if (k == find.Length) return i;
            }
            return -1;
        }

        static string Replace(string s, string find, string repl)
        {
            if (find.Length == 0) return s;
            var sb = new System.Text.StringBuilder();
            int i = 0;
            while (true)
            {
                int j = IndexOf(s, find, i);
                if (j < 0) { sb.Append(s, i, s.Length - i); break; }
                sb.Append(s, i, j - i).Append(repl);
                i = j + find.Length;
            }
            return sb.ToString();
        }

        // ================= conditions =================

        public Cond Bool(BooleanExpression e, Scope s)
        {
            switch (e)
            {
                case BooleanComparisonExpression c:
                {
                    var op = c.ComparisonType switch
                    {
                        BooleanComparisonType.Equals => "=", BooleanComparisonType.NotEqualToBrackets => "<>", BooleanComparisonType.NotEqualToExclamation => "<>",
                        BooleanComparisonType.LessThan => "<", BooleanComparisonType.LessThanOrEqualTo => "<=", BooleanComparisonType.GreaterThan => ">",
                        BooleanComparisonType.GreaterThanOrEqualTo => ">=", BooleanComparisonType.NotLessThan => ">=", BooleanComparisonType.NotGreaterThan => "<=",
                        _ => throw Err(40000, "The SQL Server stand-in does not support this comparison.", Abort.Statement)
                    };
                    var (a, b) = Unify(Scalar(c.FirstExpression, s), Scalar(c.SecondExpression, s), op == "=" ? "equal to" : "comparison");
                    return new CmpCond { A = a, B = b, Op = op };
                }
                case BooleanBinaryExpression bb:
                    return bb.BinaryExpressionType == BooleanBinaryExpressionType.And
                        ? new AndCond { A = Bool(bb.FirstExpression, s), B = Bool(bb.SecondExpression, s) }
                        : new OrCond { A = Bool(bb.FirstExpression, s), B = Bool(bb.SecondExpression, s) };
                case BooleanNotExpression bn: return new NotCond { A = Bool(bn.Expression, s) };
                case BooleanParenthesisExpression bp: return Bool(bp.Expression, s);
                case BooleanIsNullExpression isn: return new IsNullCond { A = Scalar(isn.Expression, s), Not = isn.IsNot };
                case InPredicate ip:
                {
                    var a = Scalar(ip.Expression, s);
                    if (ip.Subquery != null)
                    {
                        var q = Query(ip.Subquery.QueryExpression, s, true);
                        if (q.Columns.Count != 1) throw Err(116, "Only one expression can be specified in the select list when the subquery is not introduced with EXISTS.");
                        var common = CompareType(a, new ConstExpr(null, q.Columns[0].Type));
                        return new InQueryCond { A = a, Q = q, Common = common, Not = ip.NotDefined };
                    }
                    var items = ip.Values.Select(v => Scalar(v, s)).ToArray();
                    var commons = items.Select(i => CompareType(a, i)).ToArray();
                    return new InListCond { A = a, Items = items, Common = commons, Not = ip.NotDefined };
                }
                case ExistsPredicate ex: return new ExistsCond { Q = Query(ex.Subquery.QueryExpression, s, true, exists: true) };
                case LikePredicate lp:
                    return new LikeCond
                    {
                        A = AsString(Scalar(lp.FirstExpression, s)), P = AsString(Scalar(lp.SecondExpression, s)),
                        Esc = lp.EscapeExpression == null ? null : AsString(Scalar(lp.EscapeExpression, s)), Not = lp.NotDefined
                    };
                case BooleanTernaryExpression bt:
                {
                    var a = Scalar(bt.FirstExpression, s);
                    var (x1, y1) = Unify(a, Scalar(bt.SecondExpression, s));
                    var (x2, y2) = Unify(a, Scalar(bt.ThirdExpression, s));
                    Cond r = new AndCond { A = new CmpCond { A = x1, B = y1, Op = ">=" }, B = new CmpCond { A = x2, B = y2, Op = "<=" } };
                    return bt.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? new NotCond { A = r } : r;
                }
            }
            throw Err(40000, $"The SQL Server stand-in does not support the condition '{Text(e).Trim()}'.", Abort.Statement);
        }

        // ================= queries =================

        /// <summary>Binds a query. <paramref name="sub"/>: a subquery or derived table (ORDER BY needs TOP).</summary>
        public QueryPlan Query(QueryExpression q, Scope parent, bool sub, bool exists = false, Scope host = null)
        {
            switch (q)
            {
                case QuerySpecification qs: return Spec(qs, parent, sub, exists, host, null);
                case QueryParenthesisExpression qp:
                {
                    var inner = Query(qp.QueryExpression, parent, sub, exists, host);
                    return inner;
                }
                case BinaryQueryExpression bq:
                {
                    var a = Query(bq.FirstQueryExpression, parent, true, exists, host);
                    var b = Query(bq.SecondQueryExpression, parent, true, exists, host);
                    if (a.Columns.Count != b.Columns.Count)
                        throw Err(205, "All queries combined using a UNION, INTERSECT or EXCEPT operator must have an equal number of expressions in their target lists.");
                    var plan = new SetPlan
                    {
                        A = a, B = b, All = bq.All,
                        Op = bq.BinaryQueryExpressionType == BinaryQueryExpressionType.Union ? "UNION" : bq.BinaryQueryExpressionType == BinaryQueryExpressionType.Except ? "EXCEPT" : "INTERSECT",
                        Correlated = a.Correlated || b.Correlated
                    };
                    for (int i = 0; i < a.Columns.Count; i++)
                    {
                        var ta = a.Columns[i].Type; var tb = b.Columns[i].Type;
                        bool na = a.Columns[i].NullTyped, nb = b.Columns[i].NullTyped;
                        if (!na && !nb && Conv.Allowed(ta, tb) == 2 && Conv.Allowed(tb, ta) == 2)
                            throw Err(206, $"Operand type clash: {Ty.Name(tb)} is incompatible with {Ty.Name(ta)}", Abort.Statement);
                        var ct = na ? tb : nb ? ta : Ty.Combine(ta, tb);
                        plan.Columns.Add(new OutCol { Name = a.Columns[i].Name, Type = ct, NullTyped = na && nb });
                    }
                    if (bq.OrderByClause != null)
                    {
                        if (sub) throw Err(1033, "The ORDER BY clause is invalid in views, inline functions, derived tables, subqueries, and common table expressions, unless TOP, OFFSET or FOR XML is also specified.");
                        plan.Order = bq.OrderByClause.OrderByElements.Select(o =>
                        {
                            int ord = OutputOrdinal(o.Expression, plan.Columns);
                            if (ord < 0) throw Err(104, "ORDER BY items must appear in the select list if the statement contains a UNION, INTERSECT or EXCEPT operator.");
                            return new SortKey { Ordinal = ord, Desc = o.SortOrder == SortOrder.Descending };
                        }).ToArray();
                    }
                    return plan;
                }
            }
            throw Err(40000, "The SQL Server stand-in does not support this query form.", Abort.Statement);
        }

        static int OutputOrdinal(ScalarExpression e, List<OutCol> cols)
        {
            if (e is IntegerLiteral il)
            {
                int k = int.Parse(il.Value);
                if (k < 1 || k > cols.Count) throw Err(108, $"The ORDER BY position number {k} is out of range of the number of items in the select list.");
                return k - 1;
            }
            if (e is ColumnReferenceExpression c && c.MultiPartIdentifier.Count == 1)
            {
                var name = c.MultiPartIdentifier.Identifiers[0].Value;
                var hits = cols.Select((x, i) => (x, i)).Where(p => Eq(p.x.Name, name)).ToList();
                if (hits.Count == 1 || hits.Count > 1 && hits.All(h => h.x.Source != null && hits[0].x.Source != null && h.x.Source.Index == hits[0].x.Source.Index && h.x.Source.Depth == 0)) return hits[0].i;
                if (hits.Count > 1) throw Err(209, $"Ambiguous column name '{name}'.");
            }
            return -1;
        }

        public SelectPlan Spec(QuerySpecification qs, Scope parent, bool sub, bool exists, Scope host, Action<Scope> addSources)
        {
            if (qs.ForClause != null) throw Err(40000, "The SQL Server stand-in does not support FOR clauses.", Abort.Statement);
            if (qs.OffsetClause != null) throw Err(40000, "The SQL Server stand-in does not support OFFSET.", Abort.Statement);
            var s = new Scope { Parent = parent, Host = host };
            var plan = new SelectPlan();
            if (qs.FromClause != null)
            {
                FromNode node = null;
                foreach (var tr in qs.FromClause.TableReferences)
                {
                    var n = From(tr, s);
                    node = node == null ? n : new JoinNode { L = node, R = n, Kind = "CROSS", Offset = node.Offset, Width = node.Width + n.Width };
                }
                plan.From = node;
            }
            addSources?.Invoke(s);
            s.Phase = "WHERE";
            if (qs.WhereClause != null)
            {
                if (qs.WhereClause.Cursor != null) throw Err(40000, "The SQL Server stand-in does not support cursors.", Abort.Statement);
                plan.Where = Bool(qs.WhereClause.SearchCondition, s);
                if (plan.From != null) plan.Where = PushDown(plan.Where, plan.From, s);
            }
            s.Phase = "GROUP";
            if (qs.GroupByClause != null)
            {
                var keys = new List<Expr>();
                foreach (var g in qs.GroupByClause.GroupingSpecifications)
                {
                    if (!(g is ExpressionGroupingSpecification eg)) throw Err(40000, "The SQL Server stand-in does not support this GROUP BY form.", Abort.Statement);
                    var k = Scalar(eg.Expression, s);
                    keys.Add(k);
                    if (k is ColExpr ce && ce.Depth == 0) s.GroupCols.Add(ce.Index);
                    else s.GroupTexts.Add(Text(eg.Expression));
                }
                plan.GroupBy = keys.ToArray();
                s.Grouped = true;
            }
            var finder = new AggregateFinder();
            foreach (var el in qs.SelectElements) el.Accept(finder);
            qs.HavingClause?.Accept(finder);
            qs.OrderByClause?.Accept(finder);
            if (finder.Found) s.Grouped = true;

            s.Phase = "SELECT";
            var select = new List<Expr>();
            var selectText = new List<string>();
            var assignSlots = new List<int>(); var assignTypes = new List<SqlTypeInfo>();
            foreach (var el in qs.SelectElements)
            {
                switch (el)
                {
                    case SelectStarExpression st:
                    {
                        var qual = st.Qualifier?.Identifiers.Select(x => x.Value).ToList();
                        if (s.Sources.Count == 0) throw Err(263, "Must specify table to select from.");
                        bool any = false;
                        foreach (var src in s.Sources)
                        {
                            if (qual != null && !QualMatches(src, qual)) continue;
                            any = true;
                            for (int i = 0; i < src.Names.Count; i++)
                            {
                                var ce = (ColExpr)Column(new List<string> { src.Alias, src.Names[i] }, s);
                                ce.Depth = 0; ce.Index = src.Offset + i;
                                select.Add(ce); selectText.Add(null);
                                plan.Columns.Add(new OutCol { Name = src.Names[i], Type = src.Types[i], Nullable = src.Nullable[i] || src.OuterJoined, Identity = src.Identity[i], Source = ce });
                            }
                        }
                        if (!any) throw Err(107, $"The column prefix '{string.Join(".", qual)}' does not match with a table name or alias name used in the query.");
                        break;
                    }
                    case SelectScalarExpression se:
                    {
                        var e = Scalar(se.Expression, s);
                        select.Add(e); selectText.Add(Text(se.Expression));
                        string name = se.ColumnName != null ? se.ColumnName.Value
                            : se.Expression is ColumnReferenceExpression cr && cr.ColumnType != ColumnType.Wildcard ? cr.MultiPartIdentifier.Identifiers.Last().Value : "";
                        var ce = e as ColExpr;
                        bool nullable = true;
                        if (ce != null && ce.Depth == 0) { var (src, i) = SourceOf(s, ce.Index); if (src != null) nullable = src.Nullable[i] || src.OuterJoined; }
                        plan.Columns.Add(new OutCol { Name = name, Type = e.Type, Nullable = nullable, Source = ce != null && ce.Depth == 0 ? ce : null, NullTyped = e.IsNullLiteral });
                        break;
                    }
                    case SelectSetVariable sv:
                    {
                        if (!Vars.ByName.TryGetValue(sv.Variable.Name, out var vi) || vi.TableDef != null) throw Err(137, $"Must declare the scalar variable \"{sv.Variable.Name}\".");
                        var e = Scalar(sv.Expression, s);
                        if (sv.AssignmentKind != AssignmentKind.Equals)
                            e = Arithmetic(CompoundOp(sv.AssignmentKind), new VarExpr { Slot = vi.Slot, Type = vi.Type }, e);
                        if (!e.IsNullLiteral) Conv.CheckImplicit(e.Type, vi.Type);
                        select.Add(e); selectText.Add(null);
                        assignSlots.Add(vi.Slot); assignTypes.Add(vi.Type);
                        plan.Columns.Add(new OutCol { Name = "", Type = e.Type });
                        break;
                    }
                }
            }
            if (assignSlots.Count > 0)
            {
                if (assignSlots.Count != select.Count) throw Err(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                if (sub) throw Err(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                plan.AssignSlots = assignSlots.ToArray(); plan.AssignTypes = assignTypes.ToArray();
            }
            plan.Select = select.ToArray();
            if (qs.UniqueRowFilter == UniqueRowFilter.Distinct)
            {
                plan.Distinct = true;
                foreach (var c in plan.Columns)
                    if (c.Type.Kind is SqlKind.Text or SqlKind.NText or SqlKind.Image or SqlKind.Xml)
                        throw Err(421, $"The {Ty.Name(c.Type)} data type cannot be selected as DISTINCT because it is not comparable.");
            }

            s.Phase = "HAVING";
            if (qs.HavingClause != null)
            {
                s.Grouped = true;
                plan.Having = Bool(qs.HavingClause.SearchCondition, s);
            }
            if (qs.TopRowFilter != null)
            {
                plan.Top = Scalar(qs.TopRowFilter.Expression, null);
                plan.TopPercent = qs.TopRowFilter.Percent;
                plan.WithTies = qs.TopRowFilter.WithTies;
            }
            s.Phase = "ORDER";
            if (qs.OrderByClause != null)
            {
                if (sub && qs.TopRowFilter == null)
                    throw Err(1033, "The ORDER BY clause is invalid in views, inline functions, derived tables, subqueries, and common table expressions, unless TOP, OFFSET or FOR XML is also specified.");
                var keys = new List<SortKey>();
                foreach (var o in qs.OrderByClause.OrderByElements)
                {
                    var key = new SortKey { Desc = o.SortOrder == SortOrder.Descending };
                    key.Ordinal = OutputOrdinal(o.Expression, plan.Columns);
                    if (key.Ordinal < 0)
                    {
                        var e = Scalar(o.Expression, s);
                        // The message always names ORDER BY number 1, whatever position the item
                        // has. For a plain constant such as a string literal, SQL Server reports
                        // error 408 (a constant expression in the ORDER BY list) rather than 1008.
                        if (e.IsNullLiteral || e is ConstExpr) throw Err(1008, "The SELECT item identified by the ORDER BY number 1 contains a variable as part of the expression identifying a column position. Variables are only allowed when ordering by an expression referencing a column name.");
                        if (e.Type.Kind is SqlKind.Xml) throw Err(305, "The XML data type cannot be compared or sorted, except when using the IS NULL operator.");
                        int same = e is ColExpr ce ? plan.Columns.FindIndex(c => c.Source != null && c.Source.Depth == ce.Depth && c.Source.Index == ce.Index) : -1;
                        if (same < 0) { var t = Text(o.Expression); same = selectText.IndexOf(t); }
                        if (same >= 0) key.Ordinal = same;
                        else if (plan.Distinct) throw Err(145, "ORDER BY items must appear in the select list if SELECT DISTINCT is specified.");
                        else key.E = e;
                    }
                    keys.Add(key);
                }
                plan.Order = keys.ToArray();
            }
            plan.Grouped = s.Grouped;
            plan.Aggs = s.Aggs;
            plan.Width = s.Width;
            plan.Correlated = s.Correlated;
            return plan;
        }

        public static string CompoundOp(AssignmentKind k) => k switch
        {
            AssignmentKind.AddEquals => "+", AssignmentKind.SubtractEquals => "-", AssignmentKind.MultiplyEquals => "*",
            AssignmentKind.DivideEquals => "/", AssignmentKind.ModEquals => "%", AssignmentKind.BitwiseAndEquals => "&",
            AssignmentKind.BitwiseOrEquals => "|", _ => "^"
        };

        static (SourceInfo, int) SourceOf(Scope s, int index)
        {
            foreach (var src in s.Sources)
                if (index >= src.Offset && index < src.Offset + src.Names.Count) return (src, index - src.Offset);
            return (null, 0);
        }

        // ================= FROM =================

        SourceInfo AddSource(Scope s, string alias, bool hasAlias, IEnumerable<(string name, SqlTypeInfo type, bool nullable, bool identity)> cols, bool rowSlot)
        {
            if (s.Sources.Any(x => Eq(x.Alias, alias)))
                throw Err(1013, $"The objects \"{alias}\" and \"{alias}\" in the FROM clause have the same exposed names. Use correlation names to distinguish them.");
            var src = new SourceInfo { Alias = alias, HasAlias = hasAlias, Offset = s.Width };
            foreach (var c in cols) { src.Names.Add(c.name); src.Types.Add(c.type); src.Nullable.Add(c.nullable); src.Identity.Add(c.identity); }
            s.Width += src.Names.Count;
            if (rowSlot) { src.RowSlot = s.Width; s.Width++; }
            s.Sources.Add(src);
            return src;
        }

        /// <summary>Finds a stored table (or catalog view); null when it does not exist.</summary>
        public Table FindTable(SchemaObjectName name, out Database db, out bool isView)
        {
            isView = false;
            db = name.DatabaseIdentifier != null ? Engine.FindDatabase(name.DatabaseIdentifier.Value) : Db;
            if (db == null) return null;
            var schema = name.SchemaIdentifier?.Value;
            var baseName = name.BaseIdentifier.Value;
            bool sysSchema = schema != null && (Eq(schema, "sys") || Eq(schema, "INFORMATION_SCHEMA"));
            // Stored tables are looked up by base name alone, so any schema other than sys or
            // INFORMATION_SCHEMA finds the same table. SQL Server keeps a separate table per
            // schema and gives error 208 for a name in a schema that lacks it.
            if (!sysSchema && db.Tables.TryGetValue(baseName, out var t)) return t;
            if (sysSchema || baseName.StartsWith("sys", StringComparison.OrdinalIgnoreCase))
            {
                var v = db.CatalogView(sysSchema ? schema : null, baseName);
                if (v != null) { isView = true; return v; }
            }
            return null;
        }

        public static SqlFault InvalidObject(SchemaObjectName n)
            => Err(208, $"Invalid object name '{string.Join(".", n.Identifiers.Select(i => i.Value))}'.", Abort.Scope);

        public FromNode From(TableReference tr, Scope s)
        {
            switch (tr)
            {
                case NamedTableReference nt:
                {
                    var t = FindTable(nt.SchemaObject, out var db, out var isView);
                    if (t == null) throw InvalidObject(nt.SchemaObject);
                    var alias = nt.Alias?.Value ?? nt.SchemaObject.BaseIdentifier.Value;
                    var src = AddSource(s, alias, nt.Alias != null, t.Columns.Select(c => (c.Name, c.Type, c.Nullable, c.Identity)), true);
                    src.Schema = nt.SchemaObject.SchemaIdentifier?.Value ?? t.Schema; src.Database = db.Name;
                    if (!isView) src.Base = t;
                    var schemaName = nt.SchemaObject.SchemaIdentifier?.Value; var viewName = nt.SchemaObject.BaseIdentifier.Value;
                    Func<Ctx, Table> get = isView ? (c => db.CatalogView(schemaName, viewName)) : (Func<Ctx, Table>)(c => db.Tables.TryGetValue(viewName, out var cur) ? cur : t);
                    return new ScanNode { Source = get, Cols = src.Names.Count, Offset = src.Offset, Width = src.Names.Count + 1 };
                }
                case VariableTableReference vt:
                {
                    if (!Vars.ByName.TryGetValue(vt.Variable.Name, out var vi) || vi.TableDef == null)
                        throw Err(1087, $"Must declare the table variable \"{vt.Variable.Name}\".");
                    var src = AddSource(s, vt.Alias?.Value ?? vt.Variable.Name, vt.Alias != null, vi.TableDef.Columns.Select(c => (c.Name, c.Type, c.Nullable, c.Identity)), true);
                    src.VarSlot = vi.Slot; src.Base = vi.TableDef;
                    int slot = vi.Slot;
                    return new ScanNode { Source = c => (Table)c.Frame.Vars[slot], Cols = src.Names.Count, Offset = src.Offset, Width = src.Names.Count + 1 };
                }
                case QueryDerivedTable dt:
                {
                    var q = Query(dt.QueryExpression, s.Parent, true, host: s);
                    var alias = dt.Alias?.Value ?? throw Err(102, "Incorrect syntax near ')'.");
                    var names = dt.Columns.Count > 0 ? dt.Columns.Select(c => c.Value).ToList() : q.Columns.Select(c => c.Name).ToList();
                    if (dt.Columns.Count > 0 && dt.Columns.Count != q.Columns.Count)
                        throw Err(dt.Columns.Count < q.Columns.Count ? 8158 : 8159, $"'{alias}' has {(dt.Columns.Count < q.Columns.Count ? "more" : "fewer")} columns than were specified in the column list.");
                    for (int i = 0; i < names.Count; i++)
                    {
                        if (string.IsNullOrEmpty(names[i])) throw Err(8155, $"No column name was specified for column {i + 1} of '{alias}'.");
                        if (names.Take(i).Any(x => Eq(x, names[i]))) throw Err(8156, $"The column '{names[i]}' was specified multiple times for '{alias}'.");
                    }
                    if (q.Correlated) s.Correlated = true;
                    var src = AddSource(s, alias, true, q.Columns.Select((c, i) => (names[i], c.Type, c.Nullable, c.Identity)), false);
                    return new RowsNode { Source = c => q.Rows(c), Offset = src.Offset, Width = src.Names.Count };
                }
                case SchemaObjectFunctionTableReference ft:
                {
                    var ids = ft.SchemaObject.Identifiers.Select(x => x.Value).ToList();
                    var r = FindRoutine(ids);
                    if (r == null || r.Kind is RoutineKind.Procedure or RoutineKind.ScalarFunction)
                        throw Err(208, $"Invalid object name '{string.Join(".", ids)}'.", Abort.Scope);
                    var argScope = new Scope { Parent = s.Parent, Host = s };
                    var args = RoutineArgs(r, ft.Parameters, argScope);
                    if (argScope.Correlated) s.Correlated = true;
                    var cols = Engine.Routines.TableColumns(r);
                    var alias = ft.Alias?.Value ?? r.Name;
                    var src = AddSource(s, alias, ft.Alias != null, cols.Select(c => (c.Name, c.Type, c.Nullable, c.Identity)), false);
                    return new RowsNode { Source = c => Engine.Routines.CallTable(r, args.Select(a => a.Eval(c.Inner(null))).ToArray(), c.Frame).Rows, Offset = src.Offset, Width = src.Names.Count };
                }
                case QualifiedJoin qj:
                {
                    var l = From(qj.FirstTableReference, s);
                    int before = s.Sources.Count;
                    var r = From(qj.SecondTableReference, s);
                    string kind = qj.QualifiedJoinType switch
                    {
                        QualifiedJoinType.Inner => "INNER", QualifiedJoinType.LeftOuter => "LEFT", QualifiedJoinType.RightOuter => "RIGHT", _ => "FULL"
                    };
                    if (kind is "LEFT" or "FULL") for (int i = before; i < s.Sources.Count; i++) s.Sources[i].OuterJoined = true;
                    if (kind is "RIGHT" or "FULL") for (int i = 0; i < before; i++) if (s.Sources[i].Offset >= l.Offset) s.Sources[i].OuterJoined = true;
                    var prev = s.Phase; s.Phase = "ON";
                    var on = Bool(qj.SearchCondition, s);
                    s.Phase = prev;
                    var j = new JoinNode { L = l, R = r, Kind = kind, On = on, Offset = l.Offset, Width = l.Width + r.Width };
                    HashKeys(j);
                    return j;
                }
                case UnqualifiedJoin uj:
                {
                    if (uj.UnqualifiedJoinType != UnqualifiedJoinType.CrossJoin) throw Err(40000, "The SQL Server stand-in does not support APPLY.", Abort.Statement);
                    var l = From(uj.FirstTableReference, s); var r = From(uj.SecondTableReference, s);
                    return new JoinNode { L = l, R = r, Kind = "CROSS", Offset = l.Offset, Width = l.Width + r.Width };
                }
                case JoinParenthesisTableReference jp: return From(jp.Join, s);
            }
            throw Err(40000, "The SQL Server stand-in does not support this table source.", Abort.Statement);
        }

        /// <summary>Finds equality conjuncts of a join's ON that compare a left-only with a right-only expression.</summary>
        static void HashKeys(JoinNode j)
        {
            var conj = new List<Cond>();
            void Split(Cond c) { if (c is AndCond a) { Split(a.A); Split(a.B); } else conj.Add(c); }
            Split(j.On);
            var lk = new List<Expr>(); var rk = new List<Expr>();
            foreach (var c in conj)
            {
                if (!(c is CmpCond cmp) || cmp.Op != "=" || cmp.A.IsNullLiteral || cmp.B.IsNullLiteral) continue;
                if (!HashableType(cmp.A.Type) || !HashableType(cmp.B.Type)) continue;
                if (Ty.IsString(cmp.A.Type) != Ty.IsString(cmp.B.Type)) continue;
                var ra = Region(cmp.A); var rb = Region(cmp.B);
                if (ra == null || rb == null) continue;
                bool aLeft = In(ra.Value, j.L), aRight = In(ra.Value, j.R), bLeft = In(rb.Value, j.L), bRight = In(rb.Value, j.R);
                if (aLeft && bRight) { lk.Add(cmp.A); rk.Add(cmp.B); }
                else if (aRight && bLeft) { lk.Add(cmp.B); rk.Add(cmp.A); }
            }
            if (lk.Count > 0) { j.LeftKeys = lk.ToArray(); j.RightKeys = rk.ToArray(); }
        }

        /// <summary>Moves WHERE conjuncts that read one inner-joined source only into that source's scan.</summary>
        static Cond PushDown(Cond where, FromNode from, Scope s)
        {
            var conj = new List<Cond>();
            void Split(Cond c) { if (c is AndCond a) { Split(a.A); Split(a.B); } else conj.Add(c); }
            Split(where);
            var leaves = new List<FromNode>();
            void Leaves(FromNode n) { if (n is JoinNode j) { Leaves(j.L); Leaves(j.R); } else leaves.Add(n); }
            Leaves(from);
            Cond rest = null;
            foreach (var c in conj)
            {
                var r = CondRegion(c);
                var leaf = r == null || r.Value.lo > r.Value.hi ? null : leaves.FirstOrDefault(n => In(r.Value, n));
                var src = leaf == null ? null : s.Sources.FirstOrDefault(x => x.Offset == leaf.Offset);
                if (src != null && !src.OuterJoined)
                    leaf.Filter = leaf.Filter == null ? c : new AndCond { A = leaf.Filter, B = c };
                else rest = rest == null ? c : new AndCond { A = rest, B = c };
            }
            return rest;
        }

        /// <summary>The columns of this query a condition reads ((max, min) when none), or null if it can't be moved.</summary>
        static (int lo, int hi)? CondRegion(Cond c)
        {
            (int, int)? Join((int lo, int hi)? a, (int lo, int hi)? b) => a == null || b == null ? null : ((int, int)?)(Math.Min(a.Value.lo, b.Value.lo), Math.Max(a.Value.hi, b.Value.hi));
            (int, int)? E(Expr e) => e == null ? (int.MaxValue, int.MinValue) : Region(e, true);
            switch (c)
            {
                case CmpCond x: return Join(E(x.A), E(x.B));
                case AndCond x: return Join(CondRegion(x.A), CondRegion(x.B));
                case OrCond x: return Join(CondRegion(x.A), CondRegion(x.B));
                case NotCond x: return CondRegion(x.A);
                case IsNullCond x: return E(x.A);
                case LikeCond x: return Join(Join(E(x.A), E(x.P)), E(x.Esc));
                case InListCond x: return x.Items.Aggregate(E(x.A), (acc, i) => Join(acc, E(i)));
                case ConstCond _: return (int.MaxValue, int.MinValue);
            }
            return null;
        }

        static bool HashableType(SqlTypeInfo t) => Ty.IsString(t) || Ty.IsExact(t) || Ty.IsDateLike(t) || t.Kind == SqlKind.UniqueIdentifier;

        static bool In((int lo, int hi) r, FromNode n) => r.lo >= n.Offset && r.hi < n.Offset + n.Width && r.lo <= r.hi;

        /// <summary>The range of this query's columns an expression reads, or null if it can't be evaluated on one side alone.</summary>
        static (int lo, int hi)? Region(Expr e, bool allowEmpty = false)
        {
            int lo = int.MaxValue, hi = int.MinValue;
            bool ok = true;
            void Walk(Expr x)
            {
                if (!ok) return;
                if (x.Opaque || x is SubqueryExpr) { ok = false; return; }
                if (x is ColExpr c) { if (c.Depth == 0) { lo = Math.Min(lo, c.Index); hi = Math.Max(hi, c.Index); } return; }
                if (x is AggExpr) { ok = false; return; }
                foreach (var p in x.Parts) Walk(p);
            }
            Walk(e);
            if (!ok || lo == int.MaxValue && !allowEmpty) return null;
            return (lo, hi);
        }
    }
}
