// Part of the SQL Server stand-in (see README): bound queries (SELECT, UNION) and their FROM
// sources (tables, table variables, derived tables, table functions, joins) as they run.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    public sealed class OutCol
    {
        public string Name;
        public SqlTypeInfo Type;
        public bool Nullable = true;
        public bool Identity;
        /// <summary>An untyped NULL (it takes the type of the other UNION branch).</summary>
        public bool NullTyped;
        /// <summary>The plain column the output column shows, if it is one (for ORDER BY matching).</summary>
        public ColExpr Source;
    }

    public sealed class SortKey
    {
        public int Ordinal = -1;
        public Expr E;
        public bool Desc;
    }

    public sealed class AggSpec
    {
        public string Fn;
        public Expr Arg;
        public bool Distinct, Star;
        public SqlTypeInfo Type;

        public object Compute(List<object[]> rows, Ctx outer)
        {
            var values = new List<object>();
            HashSet<object> seen = Distinct ? new HashSet<object>() : null;
            int count = 0;
            foreach (var r in rows)
            {
                if (Star) { count++; continue; }
                var v = Arg.Eval(outer.Inner(r));
                // NULL arguments are skipped silently here, without the "Null value is eliminated
                // by an aggregate" warning SQL Server reports when ANSI_WARNINGS is on.
                if (v == null) continue;
                if (seen != null && !seen.Add(Collation.HashKey(v))) continue;
                values.Add(v);
            }
            switch (Fn)
            {
                case "COUNT": return Star ? count : values.Count;
                case "COUNT_BIG": return (long)(Star ? count : values.Count);
                case "MIN": case "MAX":
                {
                    object best = null;
                    foreach (var v in values)
                        if (best == null || Collation.CompareValues(v, best) * (Fn == "MIN" ? -1 : 1) > 0) best = v;
                    return best;
                }
                case "SUM": case "AVG":
                {
                    if (values.Count == 0) return null;
                    object acc = Conv.To(values[0], Arg.Type, Type);
                    for (int i = 1; i < values.Count; i++) acc = Arith.Apply("+", acc, Conv.To(values[i], Arg.Type, Type), Type);
                    if (Fn == "SUM") return acc;
                    return Arith.Apply("/", acc, Conv.To(values.Count, Ty.Int, Type), Type);
                }
            }
            // Only COUNT, COUNT_BIG, MIN, MAX, SUM and AVG are computed here; SQL Server also has
            // aggregates such as STDEV, VAR and STRING_AGG, which fail here with error 195.
            throw new SqlFault(195, $"'{Fn}' is not a recognized built-in function name.");
        }
    }

    public abstract class QueryPlan
    {
        public List<OutCol> Columns = new List<OutCol>();
        /// <summary>Reads columns or aggregates of an enclosing query, so it runs again per outer row.</summary>
        public bool Correlated;

        protected abstract List<object[]> Execute(Ctx outer, int limit);

        /// <summary>The rows, kept for the rest of the statement when the query is not correlated.</summary>
        public List<object[]> Rows(Ctx outer, int limit = 0)
        {
            if (Correlated || outer.Run == null || limit != 0) return Execute(outer, limit);
            if (outer.Run.Cache.TryGetValue(this, out var c)) return (List<object[]>)c;
            var r = Execute(outer, 0);
            outer.Run.Cache[this] = r;
            return r;
        }

        protected static List<object[]> SortAndTop(List<object[]> rows, SortKey[] order, int width, long? top, bool withTies)
        {
            if (order != null && order.Length > 0)
            {
                var keyIdx = order.Select((k, i) => k.Ordinal >= 0 ? k.Ordinal : width + i).ToArray();
                var cmp = Comparer<object[]>.Create((x, y) =>
                {
                    for (int i = 0; i < order.Length; i++)
                    {
                        var a = x[keyIdx[i]]; var b = y[keyIdx[i]];
                        int r = a == null ? (b == null ? 0 : -1) : b == null ? 1 : Collation.CompareValues(a, b);
                        if (r != 0) return order[i].Desc ? -r : r;
                    }
                    return 0;
                });
                // Rows whose sort keys tie keep their input order here, whereas SQL Server
                // guarantees no order among tied rows.
                rows = rows.Select((r, i) => (r, i)).OrderBy(p => p.r, cmp).ThenBy(p => p.i).Select(p => p.r).ToList();
                if (top.HasValue && withTies && top.Value > 0 && rows.Count > top.Value)
                {
                    int n = (int)top.Value;
                    while (n < rows.Count && cmp.Compare(rows[n], rows[n - 1]) == 0) n++;
                    top = n;
                }
            }
            if (top.HasValue && rows.Count > top.Value) rows = rows.Take((int)Math.Max(0, top.Value)).ToList();
            return rows;
        }

        protected static List<object[]> DistinctRows(List<object[]> rows, int width)
        {
            var seen = new HashSet<RowKey>();
            return rows.Where(r => seen.Add(new RowKey(r, width))).ToList();
        }

        protected static long? EvalTop(Expr top, bool percent, Ctx outer, int count)
        {
            if (top == null) return null;
            var v = top.Eval(outer);
            if (v == null) throw new SqlFault(1014, "A TOP or FETCH clause contains an invalid value.");
            var d = Convert.ToDecimal(v);
            if (d < 0) throw new SqlFault(1014, "A TOP or FETCH clause contains an invalid value.");
            return percent ? (long)Math.Ceiling(count * d / 100) : (long)d;
        }
    }

    /// <summary>A row's first values as a key equal under the collation.</summary>
    public sealed class RowKey : IEquatable<RowKey>
    {
        readonly object[] _k;
        readonly int _h;
        public RowKey(object[] row, int width)
        {
            _k = new object[width];
            for (int i = 0; i < width; i++) { _k[i] = Collation.HashKey(row[i]); _h = _h * 31 + _k[i].GetHashCode(); }
        }
        public bool Equals(RowKey o)
        {
            if (o == null || _h != o._h || _k.Length != o._k.Length) return false;
            for (int i = 0; i < _k.Length; i++) if (!_k[i].Equals(o._k[i])) return false;
            return true;
        }
        public override bool Equals(object o) => Equals(o as RowKey);
        public override int GetHashCode() => _h;
    }

    public sealed class SelectPlan : QueryPlan
    {
        public FromNode From;
        public int Width;
        public Cond Where;
        public Expr[] GroupBy = Array.Empty<Expr>();
        public List<AggSpec> Aggs = new List<AggSpec>();
        public bool Grouped;
        public Cond Having;
        public Expr[] Select;
        public bool Distinct;
        public Expr Top; public bool TopPercent, WithTies;
        public SortKey[] Order;
        /// <summary>SELECT @v = ...: the variable slot and type each select item goes to.</summary>
        public int[] AssignSlots; public SqlTypeInfo[] AssignTypes;

        protected override List<object[]> Execute(Ctx outer, int limit)
        {
            var rows = From == null ? new List<object[]> { new object[Width] } : From.Produce(outer, Width);
            if (Where != null) rows = rows.Where(r => Where.Test(outer.Inner(r)) == true).ToList();
            var hidden = Order?.Where(k => k.Ordinal < 0).Select(k => k.E).ToArray() ?? Array.Empty<Expr>();
            bool sequential = AssignSlots != null && Order == null && Top == null;
            var output = new List<object[]>();

            void Project(Ctx c)
            {
                var o = new object[Select.Length + hidden.Length];
                for (int i = 0; i < Select.Length; i++) o[i] = Select[i].Eval(c);
                for (int i = 0; i < hidden.Length; i++) o[Select.Length + i] = hidden[i].Eval(c);
                if (sequential) Assign(c.Frame, o);
                output.Add(o);
            }

            if (Grouped)
            {
                var groups = new List<List<object[]>>();
                if (GroupBy.Length == 0) groups.Add(rows);
                else
                {
                    var index = new Dictionary<RowKey, List<object[]>>();
                    foreach (var r in rows)
                    {
                        var c = outer.Inner(r);
                        var k = new RowKey(GroupBy.Select(g => g.Eval(c)).ToArray(), GroupBy.Length);
                        if (!index.TryGetValue(k, out var g0)) { g0 = new List<object[]>(); index[k] = g0; groups.Add(g0); }
                        g0.Add(r);
                    }
                }
                foreach (var g in groups)
                {
                    var c = outer.Inner(g.Count > 0 ? g[0] : new object[Width]);
                    c.Aggs = Aggs.Select(a => a.Compute(g, outer)).ToArray();
                    if (Having != null && Having.Test(c) != true) continue;
                    Project(c);
                }
            }
            else
            {
                foreach (var r in rows)
                {
                    Project(outer.Inner(r));
                    if (limit > 0 && output.Count >= limit && !Distinct && Order == null) break;
                }
            }
            if (Distinct) output = DistinctRows(output, Select.Length);
            output = SortAndTop(output, Order, Select.Length, EvalTop(Top, TopPercent, outer, output.Count), WithTies);
            if (hidden.Length > 0) output = output.Select(o => o.Take(Select.Length).ToArray()).ToList();
            if (AssignSlots != null && !sequential) foreach (var o in output) Assign(outer.Frame, o);
            return output;
        }

        void Assign(Frame f, object[] o)
        {
            for (int i = 0; i < AssignSlots.Length; i++) f.Vars[AssignSlots[i]] = Conv.To(o[i], Select[i].Type, AssignTypes[i]);
        }
    }

    /// <summary>UNION [ALL], EXCEPT, INTERSECT of two queries.</summary>
    public sealed class SetPlan : QueryPlan
    {
        public QueryPlan A, B;
        public string Op;
        public bool All;
        public SortKey[] Order;
        public Expr Top; public bool TopPercent, WithTies;

        protected override List<object[]> Execute(Ctx outer, int limit)
        {
            List<object[]> Conform(QueryPlan q) => q.Rows(outer).Select(r => r.Select((v, i) => Conv.To(v, q.Columns[i].Type, Columns[i].Type)).ToArray()).ToList();
            var a = Conform(A); var b = Conform(B);
            int n = Columns.Count;
            List<object[]> rows;
            if (Op == "UNION") rows = All ? a.Concat(b).ToList() : DistinctRows(a.Concat(b).ToList(), n);
            else
            {
                var keys = new HashSet<RowKey>(b.Select(r => new RowKey(r, n)));
                rows = DistinctRows(a, n).Where(r => keys.Contains(new RowKey(r, n)) == (Op == "INTERSECT")).ToList();
            }
            return SortAndTop(rows, Order, n, EvalTop(Top, TopPercent, outer, rows.Count), WithTies);
        }
    }

    /// <summary>A source of the FROM clause. It fills its own columns (from Offset, Width wide) of
    /// rows as wide as the whole FROM clause.</summary>
    public abstract class FromNode
    {
        public int Offset, Width;
        /// <summary>WHERE conditions that read only this source, applied as its rows are made.</summary>
        public Cond Filter;
        public abstract List<object[]> Produce(Ctx outer, int total);
        protected bool Keep(object[] row, Ctx outer) => Filter == null || Filter.Test(outer.Inner(row)) == true;
    }

    /// <summary>A base table, table variable or catalog view; the slot after its columns holds the
    /// stored row itself (for UPDATE and DELETE).</summary>
    public sealed class ScanNode : FromNode
    {
        public Func<Ctx, Table> Source;
        public int Cols;

        public override List<object[]> Produce(Ctx outer, int total)
        {
            var t = Source(outer);
            var result = new List<object[]>(t.Rows.Count);
            foreach (var row in t.Rows)
            {
                var a = new object[total];
                Array.Copy(row, 0, a, Offset, Math.Min(Cols, row.Length));
                a[Offset + Cols] = row;
                if (Keep(a, outer)) result.Add(a);
            }
            return result;
        }
    }

    /// <summary>A derived table or table function.</summary>
    public sealed class RowsNode : FromNode
    {
        public Func<Ctx, List<object[]>> Source;

        public override List<object[]> Produce(Ctx outer, int total)
        {
            var result = new List<object[]>();
            foreach (var row in Source(outer))
            {
                var a = new object[total];
                Array.Copy(row, 0, a, Offset, Math.Min(Width, row.Length));
                if (Keep(a, outer)) result.Add(a);
            }
            return result;
        }
    }

    public sealed class JoinNode : FromNode
    {
        public FromNode L, R;
        public string Kind; // INNER LEFT RIGHT FULL CROSS
        public Cond On;
        /// <summary>Equality conjuncts of ON whose sides read only the left or only the right source.</summary>
        public Expr[] LeftKeys, RightKeys;

        public override List<object[]> Produce(Ctx outer, int total)
        {
            var left = L.Produce(outer, total);
            var right = R.Produce(outer, total);
            var result = new List<object[]>();
            Dictionary<RowKey, List<int>> hash = null;
            if (LeftKeys != null && LeftKeys.Length > 0)
            {
                hash = new Dictionary<RowKey, List<int>>();
                for (int i = 0; i < right.Count; i++)
                {
                    var k = Key(RightKeys, outer.Inner(right[i]));
                    if (k == null) continue;
                    if (!hash.TryGetValue(k, out var l)) hash[k] = l = new List<int>();
                    l.Add(i);
                }
            }
            var rightMatched = Kind is "RIGHT" or "FULL" ? new bool[right.Count] : null;
            var all = Enumerable.Range(0, right.Count).ToList();
            var none = new List<int>();
            foreach (var l in left)
            {
                bool matched = false;
                List<int> candidates = all;
                if (hash != null) { var k = Key(LeftKeys, outer.Inner(l)); candidates = k != null && hash.TryGetValue(k, out var c) ? c : none; }
                foreach (var ri in candidates)
                {
                    var r = right[ri];
                    var m = (object[])l.Clone();
                    Array.Copy(r, R.Offset, m, R.Offset, R.Width);
                    if (On != null && On.Test(outer.Inner(m)) != true) continue;
                    result.Add(m);
                    matched = true;
                    if (rightMatched != null) rightMatched[ri] = true;
                }
                if (!matched && Kind is "LEFT" or "FULL") result.Add(l);
            }
            if (rightMatched != null)
                for (int i = 0; i < right.Count; i++) if (!rightMatched[i]) result.Add(right[i]);
            return result;
        }

        static RowKey Key(Expr[] keys, Ctx c)
        {
            var v = new object[keys.Length];
            for (int i = 0; i < v.Length; i++) { v[i] = keys[i].Eval(c); if (v[i] == null) return null; }
            return new RowKey(v, v.Length);
        }
    }
}
