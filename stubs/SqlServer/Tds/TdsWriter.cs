// Part of the SQL Server stand-in (see README): writes TDS 7.4 tokens (MS-TDS 2.2.7) into a response
// buffer, with the column types SQL Server sends for each SqlKind.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    internal sealed class TdsWriter
    {
        // The collation of the server, its databases and columns: Danish_Norwegian_CI_AS
        // (LCID 0x0406; ignore case, kana and width; sort id 0), code page 1252.
        internal static readonly byte[] Collation = { 0x06, 0x04, 0xD0, 0x00, 0x00 };
        internal static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        internal const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        internal const byte TokDone = 0xFD, TokDoneProc = 0xFE, TokDoneInProc = 0xFF;

        readonly MemoryStream ms = new MemoryStream();

        public long Length { get { return ms.Length; } }
        public void Truncate(long length) { ms.SetLength(length); ms.Position = length; }
        public byte[] ToArray() { return ms.ToArray(); }

        public void Byte(int b) { ms.WriteByte((byte)b); }
        public void UShort(int v) { Byte(v); Byte(v >> 8); }
        public void Int(int v) { UShort(v); UShort(v >> 16); }
        public void Long(long v) { Int((int)v); Int((int)(v >> 32)); }
        public void Bytes(byte[] b) { ms.Write(b, 0, b.Length); }
        public void Unicode(string s) { Bytes(Encoding.Unicode.GetBytes(s)); }
        public void BVarChar(string s) { s = Clip(s, 255); Byte(s.Length); Unicode(s); }
        public void UsVarChar(string s) { s = Clip(s, 4000); UShort(s.Length); Unicode(s); }
        static string Clip(string s, int max) { s = s ?? ""; return s.Length > max ? s.Substring(0, max) : s; }

        // Tokens with a USHORT length: the length is patched in when the body is written.
        long BeginToken(byte token) { Byte(token); UShort(0); return ms.Length; }
        void EndToken(long start)
        {
            long end = ms.Length;
            ms.Position = start - 2;
            UShort((int)(end - start));
            ms.Position = end;
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            long t = BeginToken(0xE3);
            Byte(type); BVarChar(newValue); BVarChar(oldValue);
            EndToken(t);
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            long t = BeginToken(0xE3);
            Byte(type);
            Byte(newValue == null ? 0 : newValue.Length); if (newValue != null) Bytes(newValue);
            Byte(oldValue == null ? 0 : oldValue.Length); if (oldValue != null) Bytes(oldValue);
            EndToken(t);
        }

        public void LoginAck()
        {
            long t = BeginToken(0xAD);
            Byte(1);                                  // SQL_TSQL
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4, high byte first
            // LOGINACK always sends this fixed program name and version, whereas SQL Server
            // reports the name and build of the instance that answers.
            BVarChar("Microsoft SQL Server");
            Bytes(new byte[] { 13, 0, 0x0F, 0xA1 });   // 13.0.4001
            EndToken(t);
        }

        /// <summary>An ERROR (0xAA) or INFO (0xAB) token.</summary>
        public void Message(byte token, SqlErrorInfo e, string server)
        {
            long t = BeginToken(token);
            Int(e.Number); Byte(e.State); Byte(e.Class);
            UsVarChar(e.Message); BVarChar(server); BVarChar(e.Procedure); Int(e.Line);
            EndToken(t);
        }

        public void Done(byte token, int status, int curCmd, long count)
        {
            Byte(token); UShort(status); UShort(curCmd); Long(count);
        }

        public void ReturnStatus(int value) { Byte(0x79); Int(value); }

        public void ReturnValue(int ordinal, SqlParam p)
        {
            Byte(0xAC); UShort(ordinal); BVarChar(p.Name);
            Byte(1);                                  // output parameter
            Int(0); UShort(1);                        // user type, flags (nullable)
            TypeInfo(p.Type, true);
            Value(p.Type, p.Value, true);
        }

        public void ColMetadata(IList<SqlColumnInfo> columns)
        {
            Byte(0x81); UShort(columns.Count);
            foreach (var c in columns)
            {
                Int(0);                               // user type
                UShort((c.Nullable ? 0x01 : 0) | (c.Identity ? 0x10 : 0x08)); // identity read-only, others updatability unknown
                TypeInfo(c.Type, c.Nullable);
                // This writes a single empty table-name part, whereas SQL Server sends the name of
                // the table the text, ntext or image column comes from.
                if (IsTextLike(c.Type.Kind)) { Byte(1); UsVarChar(""); } // table name of a text/ntext/image column
                BVarChar(c.Name);
            }
        }

        public void Row(IList<SqlColumnInfo> columns, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Count; i++) Value(columns[i].Type, i < values.Length ? values[i] : null, columns[i].Nullable);
        }

        static bool IsTextLike(SqlKind k) { return k == SqlKind.Text || k == SqlKind.NText || k == SqlKind.Image; }
        static bool IsUnicode(SqlKind k) { return k == SqlKind.NChar || k == SqlKind.NVarChar || k == SqlKind.NText || k == SqlKind.Xml; }

        /// <summary>(max) types and xml travel as PLP. A declared length past the non-max limit counts as (max).</summary>
        internal static bool IsPlp(SqlTypeInfo t)
        {
            switch (t.Kind)
            {
                case SqlKind.Xml: return true;
                case SqlKind.NVarChar: return t.Length < 0 || t.Length > 4000;
                case SqlKind.VarChar: case SqlKind.VarBinary: return t.Length < 0 || t.Length > 8000;
                default: return false;
            }
        }

        static int DecimalLength(int precision) { return precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17; }
        static byte Precision(SqlTypeInfo t) { return t.Precision == 0 ? (byte)18 : t.Precision; }
        static int TimeLength(int scale) { return scale <= 2 ? 3 : scale <= 4 ? 4 : 5; }

        /// <summary>The fixed-length type a NOT NULL column of this kind travels as (SqlClient reads such a
        /// column's values without a length), or 0.</summary>
        static byte FixedType(SqlKind k)
        {
            switch (k)
            {
                case SqlKind.TinyInt: return 0x30;
                case SqlKind.SmallInt: return 0x34;
                case SqlKind.Int: return 0x38;
                case SqlKind.BigInt: return 0x7F;
                case SqlKind.Bit: return 0x32;
                case SqlKind.Real: return 0x3B;
                case SqlKind.Float: return 0x3E;
                case SqlKind.SmallDateTime: return 0x3A;
                case SqlKind.DateTime: return 0x3D;
                case SqlKind.SmallMoney: return 0x7A;
                case SqlKind.Money: return 0x3C;
                default: return 0;
            }
        }

        public void TypeInfo(SqlTypeInfo t, bool nullable)
        {
            if (!nullable && FixedType(t.Kind) != 0) { Byte(FixedType(t.Kind)); return; }
            switch (t.Kind)
            {
                case SqlKind.Bit: Byte(0x68); Byte(1); break;
                case SqlKind.TinyInt: Byte(0x26); Byte(1); break;
                case SqlKind.SmallInt: Byte(0x26); Byte(2); break;
                case SqlKind.Int: Byte(0x26); Byte(4); break;
                case SqlKind.BigInt: Byte(0x26); Byte(8); break;
                case SqlKind.Decimal: Byte(0x6A); Byte(DecimalLength(Precision(t))); Byte(Precision(t)); Byte(t.Scale); break;
                case SqlKind.Money: Byte(0x6E); Byte(8); break;
                case SqlKind.SmallMoney: Byte(0x6E); Byte(4); break;
                case SqlKind.Float: Byte(0x6D); Byte(8); break;
                case SqlKind.Real: Byte(0x6D); Byte(4); break;
                case SqlKind.DateTime: Byte(0x6F); Byte(8); break;
                case SqlKind.SmallDateTime: Byte(0x6F); Byte(4); break;
                case SqlKind.Date: Byte(0x28); break;
                case SqlKind.DateTime2: Byte(0x2A); Byte(t.Scale); break;
                case SqlKind.Time: Byte(0x29); Byte(t.Scale); break;
                case SqlKind.UniqueIdentifier: Byte(0x24); Byte(16); break;
                case SqlKind.Xml: Byte(0xF1); Byte(0); break;   // no schema collection
                case SqlKind.Text: Byte(0x23); Int(int.MaxValue); Bytes(Collation); break;
                case SqlKind.NText: Byte(0x63); Int(int.MaxValue - 1); Bytes(Collation); break;
                case SqlKind.Image: Byte(0x22); Int(int.MaxValue); break;
                case SqlKind.Char: case SqlKind.VarChar: case SqlKind.NChar: case SqlKind.NVarChar:
                    Byte(t.Kind == SqlKind.Char ? 0xAF : t.Kind == SqlKind.VarChar ? 0xA7 : t.Kind == SqlKind.NChar ? 0xEF : 0xE7);
                    UShort(IsPlp(t) ? 0xFFFF : Math.Max(t.Length, 1) * (IsUnicode(t.Kind) ? 2 : 1));
                    // Every character column carries the one server collation here, whereas SQL
                    // Server sends the collation that each column was declared with.
                    Bytes(Collation);
                    break;
                case SqlKind.Binary: case SqlKind.VarBinary:
                    Byte(t.Kind == SqlKind.Binary ? 0xAD : 0xA5);
                    UShort(IsPlp(t) ? 0xFFFF : Math.Max(t.Length, 1));
                    break;
                default: throw new NotSupportedException("SQL type " + t.Kind);
            }
        }

        public void Value(SqlTypeInfo t, object v, bool nullable)
        {
            bool fixedForm = !nullable && FixedType(t.Kind) != 0;
            if (v == null || v is DBNull)
            {
                if (fixedForm) throw new InvalidOperationException("NULL in a NOT NULL column of type " + t.Kind);
                Null(t);
                return;
            }
            Action<int> Len = n => { if (!fixedForm) Byte(n); };
            var inv = CultureInfo.InvariantCulture;
            switch (t.Kind)
            {
                case SqlKind.Bit: Len(1); Byte(Convert.ToBoolean(v, inv) ? 1 : 0); break;
                case SqlKind.TinyInt: Len(1); Byte(Convert.ToByte(v, inv)); break;
                case SqlKind.SmallInt: Len(2); UShort(Convert.ToInt16(v, inv)); break;
                case SqlKind.Int: Len(4); Int(Convert.ToInt32(v, inv)); break;
                case SqlKind.BigInt: Len(8); Long(Convert.ToInt64(v, inv)); break;
                case SqlKind.Decimal:
                {
                    var d = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(v, inv)), Precision(t), t.Scale);
                    int len = DecimalLength(Precision(t));
                    Byte(len); Byte(d.IsPositive ? 1 : 0);
                    for (int i = 0; i < (len - 1) / 4; i++) Int(d.Data[i]);
                    break;
                }
                case SqlKind.Money:
                {
                    long m = (long)decimal.Round(Convert.ToDecimal(v, inv) * 10000m, MidpointRounding.AwayFromZero);
                    Len(8); Int((int)(m >> 32)); Int((int)m);
                    break;
                }
                case SqlKind.SmallMoney: Len(4); Int((int)decimal.Round(Convert.ToDecimal(v, inv) * 10000m, MidpointRounding.AwayFromZero)); break;
                case SqlKind.Float: Len(8); Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v, inv))); break;
                case SqlKind.Real: Len(4); Bytes(BitConverter.GetBytes(Convert.ToSingle(v, inv))); break;
                case SqlKind.DateTime:
                {
                    var d = new SqlDateTime(Convert.ToDateTime(v, inv));
                    Len(8); Int(d.DayTicks); Int(d.TimeTicks);
                    break;
                }
                case SqlKind.SmallDateTime:
                {
                    var d = Convert.ToDateTime(v, inv) - new DateTime(1900, 1, 1);
                    int minutes = (int)Math.Round(d.TotalMinutes, MidpointRounding.AwayFromZero);
                    Len(4); UShort(minutes / 1440); UShort(minutes % 1440);
                    break;
                }
                case SqlKind.Date: Byte(3); Date(Convert.ToDateTime(v, inv)); break;
                case SqlKind.DateTime2:
                {
                    var d = Convert.ToDateTime(v, inv);
                    Byte(TimeLength(t.Scale) + 3); Time(d.TimeOfDay, t.Scale); Date(d);
                    break;
                }
                case SqlKind.Time:
                    Byte(TimeLength(t.Scale)); Time(v is DateTime ? ((DateTime)v).TimeOfDay : (TimeSpan)v, t.Scale);
                    break;
                case SqlKind.UniqueIdentifier:
                    Byte(16); Bytes(v is Guid ? ((Guid)v).ToByteArray() : new Guid(v.ToString()).ToByteArray());
                    break;
                default:
                {
                    byte[] data = v as byte[];
                    if (data == null)
                    {
                        string s = Convert.ToString(v, inv);
                        data = IsUnicode(t.Kind) ? Encoding.Unicode.GetBytes(s) : Ansi.GetBytes(s);
                    }
                    if (IsPlp(t))
                    {
                        Long(data.Length);
                        if (data.Length > 0) { Int(data.Length); Bytes(data); }
                        Int(0);
                    }
                    else if (IsTextLike(t.Kind))
                    {
                        // The text pointer and timestamp are written blank here, whereas SQL
                        // Server sends values that identify the stored text or image data.
                        Byte(16); Bytes(new byte[16]);        // text pointer
                        Bytes(new byte[8]);                   // timestamp
                        Int(data.Length); Bytes(data);
                    }
                    else
                    {
                        if (data.Length > 8000) throw new NotSupportedException("value longer than its type " + t.Kind + "(" + t.Length + ")");
                        UShort(data.Length); Bytes(data);
                    }
                    break;
                }
            }
        }

        void Null(SqlTypeInfo t)
        {
            if (IsPlp(t)) Long(-1);
            else if (IsTextLike(t.Kind)) Byte(0);
            else switch (t.Kind)
            {
                case SqlKind.Char: case SqlKind.VarChar: case SqlKind.NChar: case SqlKind.NVarChar:
                case SqlKind.Binary: case SqlKind.VarBinary:
                    UShort(0xFFFF); break;
                default: Byte(0); break;
            }
        }

        void Date(DateTime d)
        {
            int days = (int)(d.Date.Ticks / TimeSpan.TicksPerDay);
            Byte(days); Byte(days >> 8); Byte(days >> 16);
        }

        void Time(TimeSpan time, int scale)
        {
            long units = time.Ticks;
            for (int i = scale; i < 7; i++) units /= 10;
            for (int i = 0; i < TimeLength(scale); i++) Byte((int)(units >> (8 * i)));
        }
    }

    /// <summary>Turns what the engine reports into tokens. The last DONE is held back until it is known
    /// whether more follows (DONE_MORE) or it ends the request.</summary>
    internal sealed class TdsSink : IResultSink
    {
        readonly TdsWriter w;
        readonly bool rpc;
        readonly string server;
        byte pendingToken; int pendingStatus, pendingCmd; long pendingCount; bool hasPending;
        bool errorPending;
        public bool AnyError;

        public TdsSink(TdsWriter writer, bool rpc, string server) { w = writer; this.rpc = rpc; this.server = server; }

        public void ResultSet(IList<SqlColumnInfo> columns, IEnumerable<object[]> rows)
        {
            Flush();
            if (columns.Count == 0) return;
            w.ColMetadata(columns);
            foreach (var row in rows) Whole(() => w.Row(columns, row));
        }

        /// <summary>An output parameter's value after the procedure or statement ran.</summary>
        public void ReturnValue(int ordinal, SqlParam p)
        {
            Flush();
            Whole(() => w.ReturnValue(ordinal, p));
        }

        /// <summary>Writes a token whole or not at all, so that an error can follow it.</summary>
        void Whole(Action write)
        {
            long mark = w.Length;
            try { write(); }
            catch { w.Truncate(mark); throw; }
        }

        public void Done(StatementKind kind, long? rowCount, bool inProc)
        {
            Flush();
            hasPending = true;
            pendingToken = rpc || inProc ? TdsWriter.TokDoneInProc : TdsWriter.TokDone;
            pendingStatus = (rowCount.HasValue ? TdsWriter.DoneCount : 0) | TakeError();
            pendingCmd = kind == StatementKind.Select ? 0xC1 : kind == StatementKind.Insert ? 0xC3
                : kind == StatementKind.Update ? 0xC5 : kind == StatementKind.Delete ? 0xC4 : 0;
            pendingCount = rowCount ?? 0;
        }

        public void Error(SqlErrorInfo error)
        {
            Flush();
            w.Message(0xAA, error, server);
            errorPending = AnyError = true;
        }

        public void Info(string message)
        {
            Flush();
            w.Message(0xAB, new SqlErrorInfo { Number = 0, Class = 0, Message = message }, server);
        }

        int TakeError() { int s = errorPending ? TdsWriter.DoneError : 0; errorPending = false; return s; }

        /// <summary>Writes the held-back DONE with DONE_MORE.</summary>
        public void Flush()
        {
            if (!hasPending) return;
            hasPending = false;
            w.Done(pendingToken, pendingStatus | TdsWriter.DoneMore, pendingCmd, pendingCount);
        }

        /// <summary>Ends the request (or one RPC of it) with a DONE or DONEPROC; more: another RPC follows.</summary>
        public void End(byte token, bool more)
        {
            int m = more ? TdsWriter.DoneMore : 0;
            if (hasPending && pendingToken == token)
            {
                hasPending = false;
                w.Done(token, pendingStatus | m | TakeError(), pendingCmd, pendingCount);
                return;
            }
            Flush();
            w.Done(token, m | TakeError(), 0, 0);
        }
    }
}
