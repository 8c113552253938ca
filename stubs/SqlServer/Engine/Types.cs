// Part of the SQL Server stand-in (see README): SQL Server's data types, their conversions,
// comparisons under the database collation (Danish, case-insensitive, accent-sensitive) and LIKE.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>How far an error reaches: the statement, the current procedure or batch, or the
    /// whole batch (with the transaction rolled back).</summary>
    public enum Abort { Statement, Scope, Batch }

    /// <summary>An error as SQL Server raises it.</summary>
    public sealed class SqlFault : Exception
    {
        public readonly int Number;
        public readonly byte Class;
        public readonly Abort Abort;
        public string Procedure;
        public int Line;
        /// <summary>Raised while compiling: the statement (or batch) never starts.</summary>
        public bool Compile;

        public SqlFault(int number, string message, Abort abort = Abort.Statement, byte cls = 16) : base(message)
        {
            Number = number; Abort = abort; Class = cls;
        }

        public static SqlFault CompileError(int number, string message, Abort abort = Abort.Batch, byte cls = 16)
            => new SqlFault(number, message, abort, cls) { Compile = true };
    }

    /// <summary>Type facts: factories, categories, precedence and names.</summary>
    public static class Ty
    {
        public static SqlTypeInfo Make(SqlKind k, int len = 0, int p = 0, int s = 0)
            => new SqlTypeInfo { Kind = k, Length = len, Precision = (byte)p, Scale = (byte)s };

        public static readonly SqlTypeInfo Int = Make(SqlKind.Int), BigInt = Make(SqlKind.BigInt), SmallInt = Make(SqlKind.SmallInt),
            TinyInt = Make(SqlKind.TinyInt), Bit = Make(SqlKind.Bit), Float = Make(SqlKind.Float), Real = Make(SqlKind.Real),
            Money = Make(SqlKind.Money, 0, 19, 4), SmallMoney = Make(SqlKind.SmallMoney, 0, 10, 4), DateTime = Make(SqlKind.DateTime),
            SmallDateTime = Make(SqlKind.SmallDateTime), Date = Make(SqlKind.Date), DateTime2 = Make(SqlKind.DateTime2, 0, 27, 7),
            Time = Make(SqlKind.Time, 0, 16, 7), Guid = Make(SqlKind.UniqueIdentifier), Xml = Make(SqlKind.Xml, -1),
            Numeric38 = Make(SqlKind.Decimal, 0, 38, 0), SysName = Make(SqlKind.NVarChar, 128);

        public static SqlTypeInfo VarChar(int n) => Make(SqlKind.VarChar, n);
        public static SqlTypeInfo NVarChar(int n) => Make(SqlKind.NVarChar, n);
        public static SqlTypeInfo Char(int n) => Make(SqlKind.Char, n);
        public static SqlTypeInfo VarBinary(int n) => Make(SqlKind.VarBinary, n);
        public static SqlTypeInfo Decimal(int p, int s) => Make(SqlKind.Decimal, 0, p, s);

        public static bool IsString(SqlTypeInfo t) => t.Kind is SqlKind.Char or SqlKind.VarChar or SqlKind.NChar or SqlKind.NVarChar or SqlKind.Text or SqlKind.NText;
        public static bool IsUnicode(SqlTypeInfo t) => t.Kind is SqlKind.NChar or SqlKind.NVarChar or SqlKind.NText or SqlKind.Xml;
        public static bool IsBinary(SqlTypeInfo t) => t.Kind is SqlKind.Binary or SqlKind.VarBinary or SqlKind.Image;
        public static bool IsInteger(SqlTypeInfo t) => t.Kind is SqlKind.TinyInt or SqlKind.SmallInt or SqlKind.Int or SqlKind.BigInt;
        public static bool IsExact(SqlTypeInfo t) => IsInteger(t) || t.Kind is SqlKind.Decimal or SqlKind.Money or SqlKind.SmallMoney;
        public static bool IsNumeric(SqlTypeInfo t) => IsExact(t) || t.Kind is SqlKind.Float or SqlKind.Real;
        public static bool IsMoney(SqlTypeInfo t) => t.Kind is SqlKind.Money or SqlKind.SmallMoney;
        public static bool IsDateLike(SqlTypeInfo t) => t.Kind is SqlKind.DateTime or SqlKind.SmallDateTime or SqlKind.Date or SqlKind.DateTime2 or SqlKind.Time;
        public static bool IsOldDateTime(SqlTypeInfo t) => t.Kind is SqlKind.DateTime or SqlKind.SmallDateTime;
        public static bool IsMax(SqlTypeInfo t) => t.Length == -1 || t.Kind is SqlKind.Text or SqlKind.NText or SqlKind.Image or SqlKind.Xml;

        /// <summary>SQL Server's data type precedence: the higher number wins.</summary>
        public static int Precedence(SqlKind k) => k switch
        {
            SqlKind.Xml => 26, SqlKind.DateTime2 => 24, SqlKind.DateTime => 23, SqlKind.SmallDateTime => 22,
            SqlKind.Date => 21, SqlKind.Time => 20, SqlKind.Float => 19, SqlKind.Real => 18, SqlKind.Decimal => 17,
            SqlKind.Money => 16, SqlKind.SmallMoney => 15, SqlKind.BigInt => 14, SqlKind.Int => 13, SqlKind.SmallInt => 12,
            SqlKind.TinyInt => 11, SqlKind.Bit => 10, SqlKind.NText => 9, SqlKind.Text => 8, SqlKind.Image => 7,
            SqlKind.UniqueIdentifier => 6, SqlKind.NVarChar => 5, SqlKind.NChar => 4, SqlKind.VarChar => 3,
            SqlKind.Char => 2, SqlKind.VarBinary => 1, _ => 0
        };

        public static string Name(SqlTypeInfo t) => t.Kind switch
        {
            SqlKind.Decimal => "numeric", SqlKind.UniqueIdentifier => "uniqueidentifier",
            _ => t.Kind.ToString().ToLowerInvariant()
        };

        public static string FullName(SqlTypeInfo t)
        {
            var n = t.Kind == SqlKind.Decimal ? "decimal" : Name(t);
            if (t.Kind is SqlKind.Char or SqlKind.VarChar or SqlKind.NChar or SqlKind.NVarChar or SqlKind.Binary or SqlKind.VarBinary)
                return n + "(" + (t.Length == -1 ? "max" : t.Length.ToString()) + ")";
            if (t.Kind == SqlKind.Decimal) return n + "(" + t.Precision + "," + t.Scale + ")";
            return n;
        }

        /// <summary>The precision and scale an exact type takes part in decimal arithmetic with.</summary>
        public static (int p, int s) PrecScale(SqlTypeInfo t) => t.Kind switch
        {
            SqlKind.Bit => (1, 0), SqlKind.TinyInt => (3, 0), SqlKind.SmallInt => (5, 0), SqlKind.Int => (10, 0),
            SqlKind.BigInt => (19, 0), SqlKind.Money => (19, 4), SqlKind.SmallMoney => (10, 4),
            _ => (t.Precision, t.Scale)
        };

        /// <summary>The type two branches (CASE, COALESCE, UNION) combine to.</summary>
        public static SqlTypeInfo Combine(SqlTypeInfo a, SqlTypeInfo b)
        {
            if (a == null) return b;
            if (b == null) return a;
            var hi = Precedence(a.Kind) >= Precedence(b.Kind) ? a : b;
            var lo = ReferenceEquals(hi, a) ? b : a;
            if (IsString(hi) && IsString(lo) || IsBinary(hi) && IsBinary(lo))
            {
                var kind = hi.Kind;
                if (kind == SqlKind.Char && lo.Kind == SqlKind.Char && a.Length != b.Length) kind = SqlKind.VarChar;
                if (kind == SqlKind.NChar && a.Length != b.Length) kind = SqlKind.NVarChar;
                int len = a.Length == -1 || b.Length == -1 ? -1 : Math.Max(a.Length, b.Length);
                return Make(kind, len);
            }
            if (hi.Kind == SqlKind.Decimal && IsExact(lo))
            {
                var (p1, s1) = PrecScale(a); var (p2, s2) = PrecScale(b);
                int s = Math.Max(s1, s2), p = Math.Max(p1 - s1, p2 - s2) + s;
                return Decimal(Math.Min(38, p), s);
            }
            if (IsString(hi) || IsBinary(hi)) return hi;
            return hi;
        }

        public static bool SameKind(SqlTypeInfo a, SqlTypeInfo b) => a.Kind == b.Kind && a.Length == b.Length && a.Precision == b.Precision && a.Scale == b.Scale;
    }

    /// <summary>Conversions between SQL Server types, with its rules and errors.</summary>
    public static class Conv
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public static readonly Encoding Cp1252 = Encoding.GetEncoding(1252);
        static readonly DateTime Base = new DateTime(1900, 1, 1);

        /// <summary>Throws when SQL Server would not convert implicitly (at compile time).</summary>
        public static void CheckImplicit(SqlTypeInfo from, SqlTypeInfo to)
        {
            var r = Allowed(from, to);
            if (r == 1) throw SqlFault.CompileError(257, $"Implicit conversion from data type {Ty.Name(from)} to {Ty.Name(to)} is not allowed. Use the CONVERT function to run this query.", Abort.Statement);
            if (r == 2) throw SqlFault.CompileError(206, $"Operand type clash: {Ty.Name(from)} is incompatible with {Ty.Name(to)}", Abort.Statement);
        }

        public static void CheckExplicit(SqlTypeInfo from, SqlTypeInfo to)
        {
            if (Allowed(from, to) == 2)
                throw SqlFault.CompileError(529, $"Explicit conversion from data type {Ty.Name(from)} to {Ty.Name(to)} is not allowed.", Abort.Statement);
        }

        /// <summary>0: implicit, 1: explicit only, 2: not allowed.</summary>
        public static int Allowed(SqlTypeInfo f, SqlTypeInfo t)
        {
            if (f.Kind == t.Kind) return 0;
            bool fs = Ty.IsString(f), ts = Ty.IsString(t), fn = Ty.IsNumeric(f) || f.Kind == SqlKind.Bit, tn = Ty.IsNumeric(t) || t.Kind == SqlKind.Bit;
            bool fb = Ty.IsBinary(f), tb = Ty.IsBinary(t), fd = Ty.IsDateLike(f), td = Ty.IsDateLike(t);
            if (fs && ts || fn && tn || fb && tb) return 0;
            if (f.Kind == SqlKind.Xml) return ts || tb ? 1 : 2;
            if (t.Kind == SqlKind.Xml) return fs || fb ? 0 : 2;
            if (fs) return tb ? 1 : 0;
            if (ts) return 0;
            if (fd && td) return f.Kind == SqlKind.Time && t.Kind == SqlKind.Date || f.Kind == SqlKind.Date && t.Kind == SqlKind.Time ? 2 : 0;
            if (f.Kind == SqlKind.UniqueIdentifier || t.Kind == SqlKind.UniqueIdentifier) return fb || tb ? 0 : 2;
            if (fn && td) return Ty.IsOldDateTime(t) ? 0 : 2;
            if (fd && tn) return Ty.IsOldDateTime(f) ? 1 : 2;
            if (fb && tn) return t.Kind is SqlKind.Float or SqlKind.Real ? 2 : 0;
            if (fn && tb) return f.Kind is SqlKind.Float or SqlKind.Real ? 2 : 0;
            if (fb && td || fd && tb) return Ty.IsOldDateTime(f) || Ty.IsOldDateTime(t) ? 1 : 2;
            return 2;
        }

        static SqlFault Overflow(SqlTypeInfo to) => new SqlFault(8115, $"Arithmetic overflow error converting expression to data type {Ty.Name(to)}.");

        static SqlFault StringFail(string v, SqlTypeInfo from, SqlTypeInfo to) => to.Kind switch
        {
            SqlKind.Decimal or SqlKind.Float or SqlKind.Real => new SqlFault(8114, $"Error converting data type {Ty.Name(from)} to {Ty.Name(to)}.", Abort.Batch),
            SqlKind.Money or SqlKind.SmallMoney => new SqlFault(235, $"Cannot convert a char value to money. The char value has incorrect syntax.", Abort.Batch),
            SqlKind.UniqueIdentifier => new SqlFault(8169, "Conversion failed when converting from a character string to uniqueidentifier.", Abort.Batch),
            _ when Ty.IsDateLike(to) => new SqlFault(241, "Conversion failed when converting date and/or time from character string.", Abort.Batch),
            _ => new SqlFault(245, $"Conversion failed when converting the {Ty.Name(from)} value '{v}' to data type {Ty.Name(to)}.", Abort.Batch)
        };

        /// <summary>Converts a value of type <paramref name="from"/> to <paramref name="to"/> (null stays null).</summary>
        public static object To(object v, SqlTypeInfo from, SqlTypeInfo to, int style = 0)
        {
            if (v == null) return null;
            switch (to.Kind)
            {
                case SqlKind.Bit:
                    if (v is string bs)
                    {
                        var t = bs.Trim();
                        if (t.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
                        if (t.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
                        if (decimal.TryParse(t, NumberStyles.Float, Inv, out var bd)) return bd != 0;
                        throw StringFail(bs, from, to);
                    }
                    if (v is byte[] bb) return bb.Any(x => x != 0);
                    return ToDecimalRaw(v, from, to) != 0;
                case SqlKind.TinyInt: return (byte)ToInteger(v, from, to, 0, 255);
                case SqlKind.SmallInt: return (short)ToInteger(v, from, to, short.MinValue, short.MaxValue);
                case SqlKind.Int: return (int)ToInteger(v, from, to, int.MinValue, int.MaxValue);
                case SqlKind.BigInt: return ToInteger(v, from, to, long.MinValue, long.MaxValue);
                case SqlKind.Decimal:
                {
                    decimal d = v is string ds ? ParseDecimal(ds, from, to) : v is double or float ? (decimal)Convert.ToDouble(v) : ToDecimalRaw(v, from, to);
                    d = Math.Round(d, to.Scale, MidpointRounding.AwayFromZero);
                    if (Math.Abs(d) >= Pow10(to.Precision - to.Scale))
                        throw new SqlFault(8115, $"Arithmetic overflow error converting {(v is string ? "varchar" : Ty.Name(from))} to data type numeric.");
                    return SetScale(d, to.Scale);
                }
                case SqlKind.Money:
                case SqlKind.SmallMoney:
                {
                    decimal d = v is string ms ? ParseMoney(ms, from, to) : v is double or float ? (decimal)Convert.ToDouble(v) : ToDecimalRaw(v, from, to);
                    d = Math.Round(d, 4, MidpointRounding.AwayFromZero);
                    decimal lim = to.Kind == SqlKind.Money ? 922337203685477.5807m : 214748.3647m;
                    if (d > lim || d < -lim - 0.0001m) throw new SqlFault(8115, $"Arithmetic overflow error converting expression to data type {Ty.Name(to)}.");
                    return SetScale(d, 4);
                }
                case SqlKind.Float:
                case SqlKind.Real:
                {
                    double d;
                    if (v is string fs)
                    {
                        var t = fs.Trim();
                        if (t == "") d = 0;
                        else if (!double.TryParse(t, NumberStyles.Float, Inv, out d)) throw StringFail(fs, from, to);
                    }
                    else if (v is DateTime fdt) d = (fdt - Base).TotalDays;
                    else if (v is double dd) d = dd;
                    else if (v is float ff) d = ff;
                    else d = (double)ToDecimalRaw(v, from, to);
                    // A double beyond float's range becomes infinity here with no error. SQL
                    // Server raises an arithmetic overflow when converting such a float to real.
                    return to.Kind == SqlKind.Real ? (object)(float)d : d;
                }
                case SqlKind.DateTime: case SqlKind.SmallDateTime: case SqlKind.Date: case SqlKind.DateTime2:
                {
                    DateTime dt;
                    if (v is DateTime d0) dt = d0;
                    else if (v is string s) dt = ParseDate(s, style, from, to);
                    else if (v is TimeSpan ts) dt = Base + ts;
                    else if (v is double or float) dt = Base.AddDays(Convert.ToDouble(v));
                    else if (v is byte[]) throw new SqlFault(529, $"Explicit conversion from data type {Ty.Name(from)} to {Ty.Name(to)} is not allowed.");
                    else
                    {
                        var days = ToDecimalRaw(v, from, Ty.Float);
                        try { dt = Base.AddDays((double)days); } catch (ArgumentOutOfRangeException) { throw Overflow(to); }
                    }
                    return AdjustDate(dt, to.Kind);
                }
                case SqlKind.Time:
                    if (v is DateTime tdt) return tdt.TimeOfDay;
                    if (v is TimeSpan) return v;
                    if (v is string tstr) return ParseDate(tstr, style, from, to).TimeOfDay;
                    throw new SqlFault(529, $"Explicit conversion from data type {Ty.Name(from)} to time is not allowed.");
                case SqlKind.Char: case SqlKind.VarChar: case SqlKind.NChar: case SqlKind.NVarChar: case SqlKind.Text: case SqlKind.NText:
                {
                    string s = ToText(v, from, to, style);
                    if (!Ty.IsUnicode(to)) s = ToCodePage(s);
                    if (to.Length > 0 && s.Length > to.Length)
                    {
                        if (!(v is string) && !(v is byte[]) && (Ty.IsNumeric(from) || from.Kind == SqlKind.Bit))
                        {
                            if (Ty.IsUnicode(to) || from.Kind is SqlKind.Decimal or SqlKind.Money or SqlKind.SmallMoney or SqlKind.Float or SqlKind.Real)
                                throw new SqlFault(8115, $"Arithmetic overflow error converting {Ty.Name(from)} to data type {Ty.Name(to)}.");
                            return "*";
                        }
                        s = s.Substring(0, to.Length);
                    }
                    if (to.Kind is SqlKind.Char or SqlKind.NChar && to.Length > 0 && s.Length < to.Length) s = s.PadRight(to.Length);
                    return s;
                }
                case SqlKind.Xml:
                {
                    var s = v is byte[] xb ? Encoding.UTF8.GetString(xb) : v.ToString();
                    CheckXml(s);
                    return s;
                }
                case SqlKind.Binary: case SqlKind.VarBinary: case SqlKind.Image:
                {
                    byte[] b = ToBytes(v, from, style);
                    // Numbers keep their low-order (rightmost) bytes; strings and binaries their first bytes.
                    bool number = !(v is byte[] || v is string);
                    if (to.Length > 0 && b.Length > to.Length) b = number ? b.Skip(b.Length - to.Length).ToArray() : b.Take(to.Length).ToArray();
                    if (to.Kind == SqlKind.Binary && b.Length < to.Length)
                    {
                        var p = new byte[to.Length];
                        Array.Copy(b, 0, p, number ? to.Length - b.Length : 0, b.Length);
                        b = p;
                    }
                    return b;
                }
                case SqlKind.UniqueIdentifier:
                    if (v is Guid) return v;
                    if (v is string gs) { if (System.Guid.TryParse(gs.Trim().Trim('{', '}'), out var g)) return g; throw StringFail(gs, from, to); }
                    if (v is byte[] gb && gb.Length >= 16) return new Guid(gb.Take(16).ToArray());
                    throw new SqlFault(529, $"Explicit conversion from data type {Ty.Name(from)} to uniqueidentifier is not allowed.");
            }
            throw new SqlFault(529, $"Explicit conversion from data type {Ty.Name(from)} to {Ty.Name(to)} is not allowed.");
        }

        public static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n && i < 28; i++) r *= 10; return n > 28 ? decimal.MaxValue : r; }

        /// <summary>Gives a decimal exactly <paramref name="scale"/> digits after the point.</summary>
        public static decimal SetScale(decimal d, int scale)
        {
            scale = Math.Min(scale, 28);
            d = Math.Round(d, scale, MidpointRounding.AwayFromZero);
            return d + new decimal(0, 0, 0, false, (byte)scale);
        }

        static long ToInteger(object v, SqlTypeInfo from, SqlTypeInfo to, long min, long max)
        {
            decimal d;
            switch (v)
            {
                case string s:
                {
                    var t = s.Trim(' ', '\t', '\r', '\n');
                    if (t == "") return 0;
                    if (!Regex.IsMatch(t, @"^[+-]?\d+$")) throw StringFail(s, from, to);
                    if (!decimal.TryParse(t, NumberStyles.AllowLeadingSign, Inv, out d) || d < min || d > max)
                        throw new SqlFault(248, $"The conversion of the {Ty.Name(from)} value '{s}' overflowed an {Ty.Name(to)} column.", Abort.Batch);
                    return (long)d;
                }
                case byte[] b:
                {
                    int n = to.Kind switch { SqlKind.TinyInt => 1, SqlKind.SmallInt => 2, SqlKind.Int => 4, _ => 8 };
                    ulong u = 0;
                    var tail = b.Length > n ? b.Skip(b.Length - n).ToArray() : b;
                    foreach (var x in tail) u = (u << 8) | x;
                    return n switch { 1 => (byte)u, 2 => (short)u, 4 => (int)u, _ => (long)u };
                }
                case DateTime dt:
                {
                    if (from.Kind is SqlKind.Date or SqlKind.DateTime2) throw new SqlFault(529, $"Explicit conversion from data type {Ty.Name(from)} to {Ty.Name(to)} is not allowed.");
                    d = (decimal)Math.Round((dt - Base).TotalDays, MidpointRounding.AwayFromZero);
                    break;
                }
                case double or float:
                {
                    var f = Convert.ToDouble(v);
                    if (double.IsNaN(f) || f >= 9.3e18 || f <= -9.3e18) throw Overflow(to);
                    d = Math.Truncate((decimal)f);
                    break;
                }
                default:
                    d = ToDecimalRaw(v, from, to);
                    d = Ty.IsMoney(from) ? Math.Round(d, 0, MidpointRounding.AwayFromZero) : Math.Truncate(d);
                    break;
            }
            if (d < min || d > max) throw Overflow(to);
            return (long)d;
        }

        /// <summary>A number as a decimal (bit, integers, decimal, money, float).</summary>
        public static decimal ToDecimalRaw(object v, SqlTypeInfo from, SqlTypeInfo to)
        {
            switch (v)
            {
                case bool b: return b ? 1 : 0;
                case byte x: return x;
                case short x: return x;
                case int x: return x;
                case long x: return x;
                case decimal x: return x;
                case double x: try { return (decimal)x; } catch (OverflowException) { throw Overflow(to); }
                case float x: return (decimal)x;
                case DateTime dt: return (decimal)(dt - Base).TotalDays;
                case byte[] bytes: { long l = 0; foreach (var q in bytes.Length > 8 ? bytes.Skip(bytes.Length - 8) : bytes) l = (l << 8) | q; return l; }
                case string s: return ParseDecimal(s, from, to);
            }
            throw new SqlFault(529, $"Explicit conversion from data type {Ty.Name(from)} to {Ty.Name(to)} is not allowed.");
        }

        static decimal ParseDecimal(string s, SqlTypeInfo from, SqlTypeInfo to)
        {
            var t = s.Trim();
            if (Regex.IsMatch(t, @"^[+-]?(\d+\.?\d*|\.\d+)$") && decimal.TryParse(t, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, Inv, out var d)) return d;
            throw StringFail(s, from, to);
        }

        static decimal ParseMoney(string s, SqlTypeInfo from, SqlTypeInfo to)
        {
            var t = s.Trim().Replace("$", "").Replace(",", "");
            if (t == "") return 0;
            if (decimal.TryParse(t, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, Inv, out var d)) return d;
            throw StringFail(s, from, to);
        }

        /// <summary>A value's text for a character target, with SQL Server's default and numbered styles.</summary>
        public static string ToText(object v, SqlTypeInfo from, SqlTypeInfo to, int style = 0)
        {
            switch (v)
            {
                case string s: return s;
                case bool b: return b ? "1" : "0";
                case decimal d:
                    if (Ty.IsMoney(from))
                        return style == 1 ? d.ToString("#,0.00", Inv) : style == 2 ? d.ToString("0.0000", Inv) : Math.Round(d, 2, MidpointRounding.AwayFromZero).ToString("0.00", Inv);
                    return d.ToString("F" + from.Scale, Inv);
                case double or float:
                {
                    double f = Convert.ToDouble(v);
                    if (style == 1) return FixExp(f.ToString("0.0000000E+000", Inv));
                    if (style == 2) return FixExp(f.ToString("0.000000000000000E+000", Inv));
                    // Style 3 gives .NET's shortest round-trip text here, such as "0.1". SQL
                    // Server's style 3 always writes 17 digits.
                    if (style == 3) return f.ToString("R", Inv);
                    var g = f.ToString("G6", Inv);
                    return FixExp(g);
                }
                case DateTime dt: return FormatDate(dt, from.Kind, style);
                case TimeSpan ts: return new DateTime(ts.Ticks).ToString("HH:mm:ss.fffffff", Inv);
                case byte[] bytes:
                    if (style == 1) return "0x" + Hex(bytes);
                    if (style == 2) return Hex(bytes);
                    return Ty.IsUnicode(to) ? Encoding.Unicode.GetString(bytes) : Cp1252.GetString(bytes);
                case Guid g: return g.ToString("D").ToUpperInvariant();
                default: return Convert.ToString(v, Inv);
            }
        }

        static string FixExp(string g)
        {
            var m = Regex.Match(g, @"^(.*)E([+-])(\d+)$");
            return m.Success ? m.Groups[1].Value + "e" + m.Groups[2].Value + m.Groups[3].Value.PadLeft(3, '0') : g;
        }

        public static string Hex(byte[] b) => string.Concat(b.Select(x => x.ToString("X2")));

        /// <summary>Characters a varchar (code page 1252) can't hold become '?'.</summary>
        public static string ToCodePage(string s)
        {
            foreach (var c in s) if (c > 127) return Cp1252.GetString(Cp1252.GetBytes(s));
            return s;
        }

        static byte[] ToBytes(object v, SqlTypeInfo from, int style)
        {
            switch (v)
            {
                case byte[] b: return b;
                case string s:
                    if (style == 1 || style == 2)
                    {
                        var h = style == 1 && s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? s.Substring(2) : s;
                        if (h.Length % 2 == 1) h = "0" + h;
                        return Enumerable.Range(0, h.Length / 2).Select(i => Convert.ToByte(h.Substring(i * 2, 2), 16)).ToArray();
                    }
                    return Ty.IsUnicode(from) ? Encoding.Unicode.GetBytes(s) : Cp1252.GetBytes(s);
                case bool b: return new[] { (byte)(b ? 1 : 0) };
                case byte x: return new[] { x };
                case short x: return BE(x, 2);
                case int x: return BE(x, 4);
                case long x: return BE(x, 8);
                case Guid g: return g.ToByteArray();
                case decimal d when Ty.IsMoney(from): return BE((long)(d * 10000), 8);
            }
            throw new SqlFault(529, $"Explicit conversion from data type {Ty.Name(from)} to varbinary is not allowed.");
        }

        static byte[] BE(long x, int n) { var r = new byte[n]; for (int i = n - 1; i >= 0; i--) { r[i] = (byte)x; x >>= 8; } return r; }

        public static DateTime AdjustDate(DateTime dt, SqlKind kind)
        {
            switch (kind)
            {
                case SqlKind.Date: return dt.Date;
                case SqlKind.SmallDateTime:
                    // Every year from 1900 through 2079 passes here, but SQL Server's
                    // smalldatetime ends on 6 June 2079, so the rest of 2079 is kept here where
                    // SQL Server rejects it. The message also names varchar whatever the source
                    // type is.
                    if (dt.Year < 1900 || dt.Year > 2079) throw new SqlFault(242, "The conversion of a varchar data type to a smalldatetime data type resulted in an out-of-range value.");
                    // The minute rounds up only at 30 whole seconds, because the fraction of a
                    // second is dropped before the test. SQL Server already rounds up from 29.999
                    // seconds.
                    return new DateTime(dt.Ticks - dt.Ticks % TimeSpan.TicksPerMinute).AddMinutes(dt.Second >= 30 ? 1 : 0);
                case SqlKind.DateTime:
                {
                    // The message names varchar for every source. SQL Server names the real source
                    // type, as in "conversion of a datetime2 data type to a datetime data type".
                    // Strings that are too early are caught first in ParseDate, so this check
                    // mostly meets numbers and datetime2 values.
                    if (dt.Year < 1753) throw new SqlFault(242, "The conversion of a varchar data type to a datetime data type resulted in an out-of-range value.");
                    // datetime counts in 1/300 seconds.
                    long dayTicks = dt.Ticks % TimeSpan.TicksPerDay;
                    long units = (long)Math.Round(dayTicks * 300.0 / TimeSpan.TicksPerSecond, MidpointRounding.AwayFromZero);
                    long ms = (units * 10 + 1) / 3;
                    return dt.Date.AddTicks(ms * TimeSpan.TicksPerMillisecond);
                }
            }
            return dt;
        }

        static readonly string[] Months = { "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" };

        /// <summary>Parses a date string as SQL Server does (DATEFORMAT mdy, or the order a style gives).</summary>
        public static DateTime ParseDate(string s, int style, SqlTypeInfo from, SqlTypeInfo to)
        {
            var t = s.Trim();
            if (t == "") return Base;
            DateTime? r = null;
            try { r = TryParseDate(t, style); } catch (ArgumentOutOfRangeException) { }
            if (r == null) throw StringFail(s, from, to);
            // The smalldatetime test has the same gap as in AdjustDate: any day of 2079 is
            // accepted, while SQL Server stops at 6 June 2079.
            if (to.Kind == SqlKind.DateTime && r.Value.Year < 1753 || to.Kind == SqlKind.SmallDateTime && (r.Value.Year < 1900 || r.Value.Year > 2079))
                throw new SqlFault(242, $"The conversion of a {Ty.Name(from)} data type to a {Ty.Name(to)} data type resulted in an out-of-range value.", Abort.Batch);
            return r.Value;
        }

        static readonly Regex TimeRx = new Regex(@"^(\d{1,2}):(\d{1,2})(?::(\d{1,2})(?:[.:](\d{1,7}))?)?\s*([AaPp][Mm])?$|^(\d{1,2})\s*([AaPp][Mm])$");

        static DateTime? TryParseDate(string t, int style)
        {
            string datePart = t, timePart = null;
            var m = Regex.Match(t, @"^(\d{4}-\d{1,2}-\d{1,2})T(.+)$");
            if (m.Success) { datePart = m.Groups[1].Value; timePart = m.Groups[2].Value; }
            else
            {
                var sp = Regex.Match(t, @"^(\S+(?:\s+\S+\s+\d{4})?)\s+(\d{1,2}(?::\d{1,2}.*|\s*[AaPp][Mm]))$");
                if (sp.Success) { datePart = sp.Groups[1].Value; timePart = sp.Groups[2].Value; }
                else if (TimeRx.IsMatch(t)) { datePart = null; timePart = t; }
            }
            DateTime date = Base;
            if (datePart != null)
            {
                int y, mo, d;
                Match dm;
                if ((dm = Regex.Match(datePart, @"^(\d{4})[-/.](\d{1,2})[-/.](\d{1,2})$")).Success)
                { y = int.Parse(dm.Groups[1].Value); mo = int.Parse(dm.Groups[2].Value); d = int.Parse(dm.Groups[3].Value); }
                else if ((dm = Regex.Match(datePart, @"^(\d{4})(\d{2})(\d{2})$")).Success)
                { y = int.Parse(dm.Groups[1].Value); mo = int.Parse(dm.Groups[2].Value); d = int.Parse(dm.Groups[3].Value); }
                else if ((dm = Regex.Match(datePart, @"^(\d{1,2})[-/.](\d{1,2})[-/.](\d{2}|\d{4})$")).Success)
                {
                    int a = int.Parse(dm.Groups[1].Value), b = int.Parse(dm.Groups[2].Value);
                    y = int.Parse(dm.Groups[3].Value);
                    if (dm.Groups[3].Value.Length == 2) y += y < 50 ? 2000 : 1900;
                    bool dmy = style is 3 or 4 or 5 or 103 or 104 or 105;
                    if (dmy) { d = a; mo = b; } else { mo = a; d = b; }
                }
                else if ((dm = Regex.Match(datePart, @"^([A-Za-z]{3})[A-Za-z]*\s+(\d{1,2}),?\s+(\d{4})$")).Success && Array.IndexOf(Months, dm.Groups[1].Value.ToLowerInvariant()) >= 0)
                { mo = Array.IndexOf(Months, dm.Groups[1].Value.ToLowerInvariant()) + 1; d = int.Parse(dm.Groups[2].Value); y = int.Parse(dm.Groups[3].Value); }
                else if ((dm = Regex.Match(datePart, @"^(\d{1,2})\s+([A-Za-z]{3})[A-Za-z]*,?\s+(\d{4})$")).Success && Array.IndexOf(Months, dm.Groups[2].Value.ToLowerInvariant()) >= 0)
                { mo = Array.IndexOf(Months, dm.Groups[2].Value.ToLowerInvariant()) + 1; d = int.Parse(dm.Groups[1].Value); y = int.Parse(dm.Groups[3].Value); }
                else return null;
                if (mo < 1 || mo > 12 || d < 1 || y < 1 || y > 9999 || d > DateTime.DaysInMonth(y, mo)) return null;
                date = new DateTime(y, mo, d);
            }
            if (timePart != null)
            {
                var tm = TimeRx.Match(timePart.Trim());
                if (!tm.Success) return null;
                int h, mi = 0, sec = 0; double frac = 0; string ampm;
                if (tm.Groups[6].Success) { h = int.Parse(tm.Groups[6].Value); ampm = tm.Groups[7].Value; }
                else
                {
                    h = int.Parse(tm.Groups[1].Value); mi = int.Parse(tm.Groups[2].Value);
                    if (tm.Groups[3].Success) sec = int.Parse(tm.Groups[3].Value);
                    if (tm.Groups[4].Success) frac = double.Parse("0." + tm.Groups[4].Value, Inv);
                    ampm = tm.Groups[5].Value;
                }
                if (ampm != "") { if (h > 12) return null; if (ampm.ToUpperInvariant() == "PM" && h < 12) h += 12; if (ampm.ToUpperInvariant() == "AM" && h == 12) h = 0; }
                if (h > 23 || mi > 59 || sec > 59) return null;
                date = date.AddHours(h).AddMinutes(mi).AddSeconds(sec).AddTicks((long)Math.Round(frac * TimeSpan.TicksPerSecond));
            }
            return date;
        }

        public static string FormatDate(DateTime dt, SqlKind kind, int style)
        {
            string ms3 = dt.ToString("fff", Inv);
            switch (style)
            {
                case 1: return dt.ToString("MM/dd/yy", Inv);
                case 101: return dt.ToString("MM/dd/yyyy", Inv);
                case 3: return dt.ToString("dd/MM/yy", Inv);
                case 103: return dt.ToString("dd/MM/yyyy", Inv);
                case 4: return dt.ToString("dd.MM.yy", Inv);
                case 104: return dt.ToString("dd.MM.yyyy", Inv);
                case 5: return dt.ToString("dd-MM-yy", Inv);
                case 105: return dt.ToString("dd-MM-yyyy", Inv);
                case 10: return dt.ToString("MM-dd-yy", Inv);
                case 110: return dt.ToString("MM-dd-yyyy", Inv);
                case 12: return dt.ToString("yyMMdd", Inv);
                case 112: return dt.ToString("yyyyMMdd", Inv);
                case 8: case 108: return dt.ToString("HH:mm:ss", Inv);
                case 23: return dt.ToString("yyyy-MM-dd", Inv);
                case 20: case 120: return kind == SqlKind.Date ? dt.ToString("yyyy-MM-dd", Inv) : dt.ToString("yyyy-MM-dd HH:mm:ss", Inv);
                case 21: case 121: case 25:
                    return kind == SqlKind.Date ? dt.ToString("yyyy-MM-dd", Inv) : kind == SqlKind.DateTime2 ? dt.ToString("yyyy-MM-dd HH:mm:ss.fffffff", Inv) : dt.ToString("yyyy-MM-dd HH:mm:ss.", Inv) + ms3;
                case 126: case 127: return kind == SqlKind.Date ? dt.ToString("yyyy-MM-dd", Inv) : dt.ToString("yyyy-MM-ddTHH:mm:ss", Inv) + (dt.Millisecond != 0 ? "." + ms3 : "");
            }
            if (kind == SqlKind.Date) return dt.ToString("yyyy-MM-dd", Inv);
            if (kind == SqlKind.DateTime2) return dt.ToString("yyyy-MM-dd HH:mm:ss.fffffff", Inv);
            // Style 0/100: "mon dd yyyy hh:miAM".
            var mon = Months[dt.Month - 1];
            int h12 = dt.Hour % 12 == 0 ? 12 : dt.Hour % 12;
            var s = char.ToUpper(mon[0]) + mon.Substring(1) + " " + dt.Day.ToString().PadLeft(2) + " " + dt.Year + " " + h12.ToString().PadLeft(2) + ":" + dt.Minute.ToString("00") + (dt.Hour < 12 ? "AM" : "PM");
            if (style == 9 || style == 109) s = s.Substring(0, s.Length - 2) + ":" + dt.Second.ToString("00") + ":" + ms3 + (dt.Hour < 12 ? "AM" : "PM");
            return s;
        }

        public static void CheckXml(string s)
        {
            try
            {
                var settings = new System.Xml.XmlReaderSettings { ConformanceLevel = System.Xml.ConformanceLevel.Fragment, DtdProcessing = System.Xml.DtdProcessing.Ignore };
                using (var r = System.Xml.XmlReader.Create(new System.IO.StringReader(s), settings)) while (r.Read()) { }
            }
            catch (System.Xml.XmlException e)
            {
                // The text after the position is the .NET XML reader's own message, with its own
                // wording. It is not the wording SQL Server uses in its XML parsing errors.
                throw new SqlFault(9400, $"XML parsing: line {e.LineNumber}, character {e.LinePosition}, {e.Message}");
            }
        }
    }

    /// <summary>Comparison and hashing under the database collation, and LIKE.</summary>
    public static class Collation
    {
        static readonly CultureInfo Da = CultureInfo.GetCultureInfo("da-DK");
        static readonly CompareInfo Ci = Da.CompareInfo;

        // Case is folded before comparing (the culture's IgnoreCase misses Æ/æ under Mono).
        static string Fold(string s) => Da.TextInfo.ToUpper(s.TrimEnd(' '));

        public static int CompareStrings(string a, string b)
        {
            if (SimpleEquals(a, b)) return 0;
            // CompareOptions.None keeps full-width and half-width forms apart, and hiragana apart
            // from katakana. SQL Server's case-insensitive, accent-sensitive collations without a
            // WS or KS suffix treat each of these pairs as equal.
            int c = Ci.Compare(Fold(a), Fold(b), CompareOptions.None);
            return c < 0 ? -1 : c > 0 ? 1 : 0;
        }

        /// <summary>Equality under the collation (plain ASCII text is decided without the culture).</summary>
        public static bool StringsEqual(string a, string b)
        {
            if (SimpleEquals(a, b)) return true;
            foreach (var c in a) if (c < 32 || c > 126) return CompareStrings(a, b) == 0;
            foreach (var c in b) if (c < 32 || c > 126) return CompareStrings(a, b) == 0;
            return false;
        }

        /// <summary>Equal under the collation, decided without the culture for plain ASCII text.</summary>
        static bool SimpleEquals(string a, string b)
        {
            int la = a.Length, lb = b.Length;
            while (la > 0 && a[la - 1] == ' ') la--;
            while (lb > 0 && b[lb - 1] == ' ') lb--;
            if (la != lb) return false;
            for (int i = 0; i < la; i++)
            {
                char x = a[i], y = b[i];
                if (x < 32 || x > 126 || y < 32 || y > 126) return false;
                if (x != y && char.ToUpperInvariant(x) != char.ToUpperInvariant(y)) return false;
            }
            return true;
        }

        public static bool CharEquals(char a, char b)
            => a == b || Da.TextInfo.ToUpper(a) == Da.TextInfo.ToUpper(b);

        /// <summary>A key equal for values the collation calls equal (for GROUP BY, DISTINCT, UNION).</summary>
        public static string Key(string s) => Convert.ToBase64String(Ci.GetSortKey(Fold(s), CompareOptions.None).KeyData);

        /// <summary>Three-way comparison of two non-null values already converted to the same type.</summary>
        public static int CompareValues(object a, object b)
        {
            switch (a)
            {
                case string sa: return CompareStrings(sa, (string)b);
                case byte[] ba:
                {
                    var bb = (byte[])b;
                    int n = Math.Max(ba.Length, bb.Length);
                    for (int i = 0; i < n; i++)
                    {
                        int x = i < ba.Length ? ba[i] : 0, y = i < bb.Length ? bb[i] : 0;
                        if (x != y) return x < y ? -1 : 1;
                    }
                    return 0;
                }
                case bool xa when b is bool xb: return xa.CompareTo(xb);
                case Guid ga: return ga.CompareTo((Guid)b);
                case DateTime da: return da.CompareTo((DateTime)b);
                case TimeSpan ta: return ta.CompareTo((TimeSpan)b);
                case double fa: return fa.CompareTo(Convert.ToDouble(b));
                case float ra: return ((double)ra).CompareTo(Convert.ToDouble(b));
            }
            if (b is double || b is float) return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
        }

        /// <summary>A hashable key for a value (nulls group together).</summary>
        public static object HashKey(object v) => v switch
        {
            null => DBNull.Value,
            string s => Key(s),
            byte[] b => Conv.Hex(b),
            byte or short or int or long or decimal or bool => Convert.ToDecimal(v),
            float f => (double)f,
            _ => v
        };

        /// <summary>LIKE with %, _, [set], [^set] and an optional escape character.</summary>
        public static bool Like(string value, string pattern, char? escape)
        {
            if (Match(value, 0, pattern, 0, escape)) return true;
            var trimmed = value.TrimEnd(' ');
            return trimmed.Length != value.Length && Match(trimmed, 0, pattern, 0, escape);
        }

        /// <summary>PATINDEX: the 1-based start of the first match, or 0.</summary>
        public static int PatIndex(string value, string pattern)
        {
            if (!pattern.StartsWith("%")) return Match(value, 0, pattern, 0, null) ? 1 : 0;
            var rest = pattern.Substring(1);
            for (int i = 0; i <= value.Length; i++)
                if (Match(value, i, rest, 0, null)) return i + 1;
            return 0;
        }

        static bool Match(string s, int si, string p, int pi, char? esc)
        {
            while (pi < p.Length)
            {
                char c = p[pi];
                if (esc.HasValue && c == esc.Value && pi + 1 < p.Length)
                {
                    if (si >= s.Length || !CharEquals(s[si], p[pi + 1])) return false;
                    si++; pi += 2; continue;
                }
                if (c == '%')
                {
                    while (pi < p.Length && p[pi] == '%') pi++;
                    if (pi == p.Length) return true;
                    for (int k = si; k <= s.Length; k++) if (Match(s, k, p, pi, esc)) return true;
                    return false;
                }
                if (si >= s.Length) return false;
                if (c == '_') { si++; pi++; continue; }
                if (c == '[')
                {
                    int close = p.IndexOf(']', pi + 2 <= p.Length ? pi + 1 : pi);
                    if (close > pi)
                    {
                        var set = p.Substring(pi + 1, close - pi - 1);
                        bool neg = set.StartsWith("^") && set.Length > 1;
                        if (neg) set = set.Substring(1);
                        bool hit = InSet(s[si], set);
                        if (hit == neg) return false;
                        si++; pi = close + 1; continue;
                    }
                }
                if (!CharEquals(s[si], c)) return false;
                si++; pi++;
            }
            return si == s.Length;
        }

        static bool InSet(char ch, string set)
        {
            for (int i = 0; i < set.Length; i++)
            {
                if (i + 2 < set.Length && set[i + 1] == '-')
                {
                    var x = ch.ToString();
                    if (CompareStrings(x, set[i].ToString()) >= 0 && CompareStrings(x, set[i + 2].ToString()) <= 0) return true;
                    i += 2;
                }
                else if (CharEquals(ch, set[i])) return true;
            }
            return false;
        }
    }
}
