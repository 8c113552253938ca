// Part of the SQL Server stand-in (see README): bound expressions and conditions as they are
// evaluated row by row, with SQL Server's NULL logic and arithmetic.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    /// <summary>Where an expression is evaluated: the current row of each query level, the current
    /// group's aggregates, the running batch or routine, and the running statement.</summary>
    public sealed class Ctx
    {
        public object[] Row;
        public object[] Aggs;
        public Ctx Outer;
        public Frame Frame;
        public StatementRun Run;

        public Ctx Up(int depth) { var c = this; while (depth-- > 0) c = c.Outer; return c; }
        public Ctx Inner(object[] row) => new Ctx { Row = row, Outer = this, Frame = Frame, Run = Run };
        public Ctx Sibling(object[] row) => new Ctx { Row = row, Outer = Outer, Frame = Frame, Run = Run };
    }

    /// <summary>One execution of a statement: its undo actions and cached uncorrelated subqueries.</summary>
    public sealed class StatementRun
    {
        /// <summary>Undoes the statement's changes if it fails.</summary>
        public readonly List<Action> Undo = new List<Action>();
        /// <summary>The changes a transaction rollback undoes (not those of table variables).</summary>
        public readonly List<Action> TranUndo = new List<Action>();
        public readonly Dictionary<object, object> Cache = new Dictionary<object, object>();

        public void Record(Action undo, Table t)
        {
            Undo.Add(undo);
            if (!t.IsVariable) TranUndo.Add(undo);
        }
    }

    public abstract class Expr
    {
        public SqlTypeInfo Type;
        public bool IsNullLiteral;
        public abstract object Eval(Ctx c);
        /// <summary>The expressions this one is made of (for join analysis); null when it reads more than
        /// its children (subqueries, variables changed per row).</summary>
        public virtual IEnumerable<Expr> Parts => Array.Empty<Expr>();
        public virtual bool Opaque => false;
    }

    public sealed class ConstExpr : Expr
    {
        public readonly object Value;
        public ConstExpr(object v, SqlTypeInfo t) { Value = v; Type = t; }
        public override object Eval(Ctx c) => Value;
    }

    public sealed class ColExpr : Expr
    {
        public int Depth, Index;
        public string Name;
        public override object Eval(Ctx c) => c.Up(Depth).Row[Index];
    }

    public sealed class VarExpr : Expr
    {
        public int Slot;
        public override object Eval(Ctx c) => c.Frame.Vars[Slot];
    }

    public sealed class AggExpr : Expr
    {
        public int Depth, Slot;
        public override object Eval(Ctx c) => c.Up(Depth).Aggs[Slot];
        public override bool Opaque => Depth > 0;
    }

    public sealed class CastExpr : Expr
    {
        public Expr E; public int Style; public bool Try;
        public override object Eval(Ctx c)
        {
            var v = E.Eval(c);
            if (!Try) return Conv.To(v, E.Type, Type, Style);
            try { return Conv.To(v, E.Type, Type, Style); } catch (SqlFault) { return null; }
        }
        public override IEnumerable<Expr> Parts => new[] { E };
    }

    /// <summary>A function of its argument values; NULL when any argument is NULL if Strict.</summary>
    public sealed class FnExpr : Expr
    {
        public Expr[] Args; public Func<object[], object> F; public bool Strict = true; public bool Volatile;
        public override object Eval(Ctx c)
        {
            var v = new object[Args.Length];
            for (int i = 0; i < v.Length; i++) { v[i] = Args[i].Eval(c); if (v[i] == null && Strict) return null; }
            return F(v);
        }
        public override IEnumerable<Expr> Parts => Args;
        public override bool Opaque => Volatile;
    }

    /// <summary>An expression that needs the context itself (CASE, COALESCE, global variables, ...).</summary>
    public sealed class CtxExpr : Expr
    {
        public Func<Ctx, object> F; public Expr[] Children = Array.Empty<Expr>(); public bool IsOpaque;
        public override object Eval(Ctx c) => F(c);
        public override IEnumerable<Expr> Parts => Children;
        public override bool Opaque => IsOpaque;
    }

    public sealed class SubqueryExpr : Expr
    {
        public QueryPlan Q;
        public override object Eval(Ctx c)
        {
            var rows = Q.Rows(c);
            if (rows.Count > 1) throw new SqlFault(512, "Subquery returned more than 1 value. This is not permitted when the subquery follows =, !=, <, <= , >, >= or when the subquery is used as an expression.");
            return rows.Count == 0 ? null : rows[0][0];
        }
        public override bool Opaque => true;
    }

    public abstract class Cond
    {
        public abstract bool? Test(Ctx c);
        public virtual IEnumerable<Expr> Parts => Array.Empty<Expr>();
    }

    public sealed class ConstCond : Cond
    {
        public bool? V;
        public override bool? Test(Ctx c) => V;
    }

    public sealed class CmpCond : Cond
    {
        public Expr A, B;
        public string Op; // = <> < <= > >=
        public override bool? Test(Ctx c)
        {
            var a = A.Eval(c); if (a == null) return null;
            var b = B.Eval(c); if (b == null) return null;
            if (a is string sa && b is string sb && Op is "=" or "<>") return Collation.StringsEqual(sa, sb) == (Op == "=");
            return Check(Op, Collation.CompareValues(a, b));
        }
        public static bool Check(string op, int r) => op switch
        {
            "=" => r == 0, "<>" => r != 0, "<" => r < 0, "<=" => r <= 0, ">" => r > 0, _ => r >= 0
        };
        public override IEnumerable<Expr> Parts => new[] { A, B };
    }

    public sealed class AndCond : Cond
    {
        public Cond A, B;
        public override bool? Test(Ctx c)
        {
            var a = A.Test(c); if (a == false) return false;
            var b = B.Test(c); if (b == false) return false;
            return a == true && b == true ? true : (bool?)null;
        }
    }

    public sealed class OrCond : Cond
    {
        public Cond A, B;
        public override bool? Test(Ctx c)
        {
            var a = A.Test(c); if (a == true) return true;
            var b = B.Test(c); if (b == true) return true;
            return a == false && b == false ? false : (bool?)null;
        }
    }

    public sealed class NotCond : Cond
    {
        public Cond A;
        public override bool? Test(Ctx c) { var a = A.Test(c); return a == null ? null : !a; }
    }

    public sealed class IsNullCond : Cond
    {
        public Expr A; public bool Not;
        public override bool? Test(Ctx c) => (A.Eval(c) == null) != Not;
    }

    public sealed class LikeCond : Cond
    {
        public Expr A, P, Esc; public bool Not;
        public override bool? Test(Ctx c)
        {
            var a = A.Eval(c); var p = P.Eval(c);
            if (a == null || p == null) return null;
            char? esc = null;
            // An escape string longer than one character uses only its first character here, while
            // SQL Server rejects it with error 506; an empty escape string means no escape here.
            if (Esc != null) { var e = Esc.Eval(c) as string; if (!string.IsNullOrEmpty(e)) esc = e[0]; }
            return Collation.Like((string)a, (string)p, esc) != Not;
        }
    }

    /// <summary>x [NOT] IN (list): each item is compared in its own common type with x.</summary>
    public sealed class InListCond : Cond
    {
        public Expr A; public Expr[] Items; public SqlTypeInfo[] Common; public bool Not;
        public override bool? Test(Ctx c)
        {
            var a = A.Eval(c);
            if (a == null) return null;
            bool sawNull = false;
            for (int i = 0; i < Items.Length; i++)
            {
                var v = Items[i].Eval(c);
                if (v == null) { sawNull = true; continue; }
                var x = Common[i] == null ? a : Conv.To(a, A.Type, Common[i]);
                var y = Common[i] == null ? v : Conv.To(v, Items[i].Type, Common[i]);
                if (Collation.CompareValues(x, y) == 0) return !Not;
            }
            return sawNull ? null : Not;
        }
    }

    /// <summary>x [NOT] IN (subquery), with the subquery's values kept per statement when it is
    /// not correlated.</summary>
    public sealed class InQueryCond : Cond
    {
        public Expr A; public QueryPlan Q; public SqlTypeInfo Common; public bool Not;

        sealed class Set { public HashSet<object> Keys = new HashSet<object>(); public bool HasNull; }

        public override bool? Test(Ctx c)
        {
            var a = A.Eval(c);
            var qt = Q.Columns[0].Type;
            Set set = null;
            if (!Q.Correlated && c.Run != null && c.Run.Cache.TryGetValue(this, out var cached)) set = (Set)cached;
            if (set == null)
            {
                set = new Set();
                foreach (var r in Q.Rows(c))
                {
                    if (r[0] == null) set.HasNull = true;
                    else set.Keys.Add(Collation.HashKey(Common == null ? r[0] : Conv.To(r[0], qt, Common)));
                }
                if (!Q.Correlated && c.Run != null) c.Run.Cache[this] = set;
            }
            if (a == null) return set.Keys.Count == 0 && !set.HasNull ? Not : (bool?)null;
            if (set.Keys.Contains(Collation.HashKey(Common == null ? a : Conv.To(a, A.Type, Common)))) return !Not;
            return set.HasNull ? null : Not;
        }
    }

    public sealed class ExistsCond : Cond
    {
        public QueryPlan Q;
        public override bool? Test(Ctx c)
        {
            if (!Q.Correlated && c.Run != null && c.Run.Cache.TryGetValue(this, out var cached)) return (bool)cached;
            var r = Q.Rows(c, 1).Count > 0;
            if (!Q.Correlated && c.Run != null) c.Run.Cache[this] = r;
            return r;
        }
    }

    /// <summary>SQL Server's arithmetic on operands already converted to the operation's type.</summary>
    public static class Arith
    {
        static SqlFault Overflow(SqlTypeInfo t) => new SqlFault(8115, $"Arithmetic overflow error converting expression to data type {Ty.Name(t)}.");
        static SqlFault DivZero() => new SqlFault(8134, "Divide by zero error encountered.");

        public static object Apply(string op, object a, object b, SqlTypeInfo t)
        {
            switch (t.Kind)
            {
                case SqlKind.TinyInt: case SqlKind.SmallInt: case SqlKind.Int: case SqlKind.BigInt:
                {
                    long x = Convert.ToInt64(a), y = Convert.ToInt64(b), r;
                    try
                    {
                        checked
                        {
                            switch (op)
                            {
                                case "+": r = x + y; break;
                                case "-": r = x - y; break;
                                case "*": r = x * y; break;
                                case "/": if (y == 0) throw DivZero(); r = x / y; break;
                                case "%": if (y == 0) throw DivZero(); r = x % y; break;
                                case "&": r = x & y; break;
                                case "|": r = x | y; break;
                                default: r = x ^ y; break;
                            }
                        }
                    }
                    catch (OverflowException) { throw Overflow(t); }
                    switch (t.Kind)
                    {
                        case SqlKind.TinyInt: if (r < 0 || r > 255) throw Overflow(t); return (byte)r;
                        case SqlKind.SmallInt: if (r < short.MinValue || r > short.MaxValue) throw Overflow(t); return (short)r;
                        case SqlKind.Int: if (r < int.MinValue || r > int.MaxValue) throw Overflow(t); return (int)r;
                        default: return r;
                    }
                }
                case SqlKind.Decimal: case SqlKind.Money: case SqlKind.SmallMoney:
                {
                    // C# decimal holds about 28 to 29 significant digits, fewer than the 38 of SQL
                    // Server's decimal, so results beyond that range fail here with error 8115
                    // where SQL Server would still compute them.
                    decimal x = Convert.ToDecimal(a), y = Convert.ToDecimal(b), r;
                    try
                    {
                        switch (op)
                        {
                            case "+": r = x + y; break;
                            case "-": r = x - y; break;
                            case "*": r = x * y; break;
                            case "/": if (y == 0) throw DivZero(); r = x / y; break;
                            default: if (y == 0) throw DivZero(); r = x % y; break;
                        }
                    }
                    catch (OverflowException) { throw Overflow(t); }
                    int scale = t.Kind == SqlKind.Decimal ? t.Scale : 4;
                    r = Conv.SetScale(r, scale);
                    if (t.Kind == SqlKind.Decimal && Math.Abs(r) >= Conv.Pow10(t.Precision - t.Scale)) throw Overflow(t);
                    return r;
                }
                case SqlKind.Float: case SqlKind.Real:
                {
                    double x = Convert.ToDouble(a), y = Convert.ToDouble(b), r;
                    switch (op)
                    {
                        case "+": r = x + y; break;
                        case "-": r = x - y; break;
                        case "*": r = x * y; break;
                        default: if (y == 0) throw DivZero(); r = x / y; break;
                    }
                    if (double.IsInfinity(r)) throw Overflow(t);
                    return t.Kind == SqlKind.Real ? (object)(float)r : r;
                }
                case SqlKind.DateTime: case SqlKind.SmallDateTime:
                {
                    var bas = new DateTime(1900, 1, 1);
                    double x = a is DateTime da ? (da - bas).TotalDays : Convert.ToDouble(a);
                    double y = b is DateTime db ? (db - bas).TotalDays : Convert.ToDouble(b);
                    try { return Conv.AdjustDate(bas.AddDays(op == "+" ? x + y : x - y), t.Kind); }
                    catch (ArgumentOutOfRangeException) { throw new SqlFault(517, "Adding a value to a 'datetime' column caused an overflow."); }
                }
                case SqlKind.Binary: case SqlKind.VarBinary:
                {
                    var r = ((byte[])a).Concat((byte[])b);
                    return (t.Length > 0 ? r.Take(t.Length) : r).ToArray();
                }
                default:
                {
                    var r = (string)a + (string)b;
                    return t.Length > 0 && r.Length > t.Length ? r.Substring(0, t.Length) : r;
                }
            }
        }
    }
}
