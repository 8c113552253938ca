// Part of the SQL Server stand-in (see README): reads the client's TDS 7.4 messages, above all the
// TYPE_INFO and values of RPC parameters (MS-TDS 2.2.5), into CLR values as Contract.cs describes.
using System;
using System.Data.SqlTypes;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    internal sealed class TdsReader
    {
        // How a value of a type travels: a fixed length, a BYTE/USHORT/LONG length before it, or PLP chunks.
        enum Wire { Fixed, ByteLen, UShortLen, LongLen, Plp }

        readonly byte[] b;
        public int Pos;

        public TdsReader(byte[] data) { b = data; }

        public bool AtEnd { get { return Pos >= b.Length; } }
        public byte Peek() { return b[Pos]; }
        public byte Byte() { Need(1); return b[Pos++]; }
        public int UShort() { Need(2); Pos += 2; return b[Pos - 2] | b[Pos - 1] << 8; }
        public int Int() { Need(4); Pos += 4; return BitConverter.ToInt32(b, Pos - 4); }
        public long Long() { Need(8); Pos += 8; return BitConverter.ToInt64(b, Pos - 8); }
        public byte[] Bytes(int n) { Need(n); var r = new byte[n]; Buffer.BlockCopy(b, Pos, r, 0, n); Pos += n; return r; }
        public string Unicode(int chars) { return Encoding.Unicode.GetString(Bytes(chars * 2)); }
        public string BVarChar() { return Unicode(Byte()); }
        public string UsVarChar() { return Unicode(UShort()); }
        public string Rest() { return Encoding.Unicode.GetString(Bytes(b.Length - Pos)); }

        void Need(int n)
        {
            if (n < 0 || Pos + n > b.Length) throw new InvalidDataException("TDS message ends early");
        }

        /// <summary>ALL_HEADERS (transaction descriptor, ...): its total length comes first.</summary>
        public void SkipAllHeaders()
        {
            int total = Int();
            Need(total - 4);
            Pos += total - 4;
        }

        /// <summary>One RPC parameter: name, status flags, TYPE_INFO and value.</summary>
        public SqlParam Param()
        {
            var p = new SqlParam { Name = BVarChar() };
            byte status = Byte();
            p.IsOutput = (status & 0x01) != 0;
            p.IsDefault = (status & 0x02) != 0;
            Wire wire; int fixedLength;
            p.Type = TypeInfo(out wire, out fixedLength);
            p.Value = Value(p.Type, wire, fixedLength);
            return p;
        }

        static SqlTypeInfo Kind(SqlKind kind, int length = 0) { return new SqlTypeInfo { Kind = kind, Length = length }; }

        SqlTypeInfo TypeInfo(out Wire wire, out int fixedLength)
        {
            byte tds = Byte();
            wire = Wire.ByteLen; fixedLength = 0;
            switch (tds)
            {
                // fixed-length types (SqlClient sends the nullable forms, but they are legal)
                case 0x30: wire = Wire.Fixed; fixedLength = 1; return Kind(SqlKind.TinyInt);
                case 0x34: wire = Wire.Fixed; fixedLength = 2; return Kind(SqlKind.SmallInt);
                case 0x38: wire = Wire.Fixed; fixedLength = 4; return Kind(SqlKind.Int);
                case 0x7F: wire = Wire.Fixed; fixedLength = 8; return Kind(SqlKind.BigInt);
                case 0x32: wire = Wire.Fixed; fixedLength = 1; return Kind(SqlKind.Bit);
                case 0x3B: wire = Wire.Fixed; fixedLength = 4; return Kind(SqlKind.Real);
                case 0x3E: wire = Wire.Fixed; fixedLength = 8; return Kind(SqlKind.Float);
                case 0x3A: wire = Wire.Fixed; fixedLength = 4; return Kind(SqlKind.SmallDateTime);
                case 0x3D: wire = Wire.Fixed; fixedLength = 8; return Kind(SqlKind.DateTime);
                case 0x7A: wire = Wire.Fixed; fixedLength = 4; return Kind(SqlKind.SmallMoney);
                case 0x3C: wire = Wire.Fixed; fixedLength = 8; return Kind(SqlKind.Money);
                case 0x26:
                {
                    int len = Byte();
                    return Kind(len == 1 ? SqlKind.TinyInt : len == 2 ? SqlKind.SmallInt : len == 8 ? SqlKind.BigInt : SqlKind.Int);
                }
                case 0x68: Byte(); return Kind(SqlKind.Bit);
                case 0x6D: return Kind(Byte() == 4 ? SqlKind.Real : SqlKind.Float);
                case 0x6E: return Kind(Byte() == 4 ? SqlKind.SmallMoney : SqlKind.Money);
                case 0x6F: return Kind(Byte() == 4 ? SqlKind.SmallDateTime : SqlKind.DateTime);
                case 0x24: Byte(); return Kind(SqlKind.UniqueIdentifier);
                case 0x6A: case 0x6C: case 0x37: case 0x3F:
                {
                    Byte();
                    var t = Kind(SqlKind.Decimal);
                    t.Precision = Byte(); t.Scale = Byte();
                    return t;
                }
                case 0x28: return Kind(SqlKind.Date);
                case 0x29: case 0x2A:
                {
                    var t = Kind(tds == 0x29 ? SqlKind.Time : SqlKind.DateTime2);
                    t.Scale = Byte();
                    return t;
                }
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                {
                    bool unicode = tds == 0xE7 || tds == 0xEF;
                    int len = UShort();
                    if (tds != 0xA5 && tds != 0xAD) Bytes(5);                  // collation
                    wire = len == 0xFFFF ? Wire.Plp : Wire.UShortLen;
                    var kind = tds == 0xA7 ? SqlKind.VarChar : tds == 0xAF ? SqlKind.Char : tds == 0xE7 ? SqlKind.NVarChar
                        : tds == 0xEF ? SqlKind.NChar : tds == 0xA5 ? SqlKind.VarBinary : SqlKind.Binary;
                    return Kind(kind, len == 0xFFFF ? -1 : unicode ? len / 2 : len);
                }
                case 0x23: case 0x63: case 0x22:
                    Int();
                    if (tds != 0x22) Bytes(5);
                    wire = Wire.LongLen;
                    return Kind(tds == 0x23 ? SqlKind.Text : tds == 0x63 ? SqlKind.NText : SqlKind.Image, -1);
                case 0xF1:
                    if (Byte() != 0) { BVarChar(); BVarChar(); UsVarChar(); }   // xml schema collection
                    wire = Wire.Plp;
                    return Kind(SqlKind.Xml, -1);
                default:
                    // datetimeoffset, sql_variant, CLR UDT and table-valued parameters end here
                    // and throw, though SQL Server accepts them.
                    throw new NotSupportedException(string.Format("TDS type 0x{0:X2} is not supported by the SQL Server stand-in", tds));
            }
        }

        object Value(SqlTypeInfo t, Wire wire, int fixedLength)
        {
            byte[] data;
            switch (wire)
            {
                case Wire.Fixed: data = Bytes(fixedLength); break;
                case Wire.ByteLen: { int n = Byte(); if (n == 0) return null; data = Bytes(n); break; }
                case Wire.UShortLen: { int n = UShort(); if (n == 0xFFFF) return null; data = Bytes(n); break; }
                case Wire.LongLen: { int n = Int(); if (n == -1) return null; data = Bytes(n); break; }
                default:
                {
                    if (Long() == -1) return null;                                 // PLP_NULL; else the length or "unknown"
                    var ms = new MemoryStream();
                    for (int n = Int(); n != 0; n = Int()) ms.Write(Bytes(n), 0, n);
                    data = ms.ToArray();
                    break;
                }
            }
            return Decode(t, data);
        }

        static object Decode(SqlTypeInfo t, byte[] d)
        {
            switch (t.Kind)
            {
                case SqlKind.TinyInt: return d[0];
                case SqlKind.SmallInt: return BitConverter.ToInt16(d, 0);
                case SqlKind.Int: return BitConverter.ToInt32(d, 0);
                case SqlKind.BigInt: return BitConverter.ToInt64(d, 0);
                case SqlKind.Bit: return d[0] != 0;
                case SqlKind.Real: return BitConverter.ToSingle(d, 0);
                case SqlKind.Float: return BitConverter.ToDouble(d, 0);
                case SqlKind.SmallMoney: return BitConverter.ToInt32(d, 0) / 10000m;
                case SqlKind.Money: return ((long)BitConverter.ToInt32(d, 0) << 32 | BitConverter.ToUInt32(d, 4)) / 10000m;
                case SqlKind.DateTime: return new SqlDateTime(BitConverter.ToInt32(d, 0), BitConverter.ToInt32(d, 4)).Value;
                case SqlKind.SmallDateTime:
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(d, 0)).AddMinutes(BitConverter.ToUInt16(d, 2));
                case SqlKind.UniqueIdentifier: return new Guid(d);
                case SqlKind.Decimal:
                {
                    var parts = new int[4];
                    Buffer.BlockCopy(d, 1, parts, 0, d.Length - 1);
                    return new SqlDecimal(t.Precision, t.Scale, d[0] == 1, parts[0], parts[1], parts[2], parts[3]).Value;
                }
                case SqlKind.Date: return new DateTime(Days(d, 0) * TimeSpan.TicksPerDay);
                case SqlKind.Time: return new TimeSpan(Units(d, d.Length, t.Scale));
                case SqlKind.DateTime2:
                    return new DateTime(Days(d, d.Length - 3) * TimeSpan.TicksPerDay + Units(d, d.Length - 3, t.Scale));
                // Char, varchar and text decode with TdsWriter.Ansi whatever collation TYPE_INFO
                // carried, since those five bytes are skipped; SQL Server reads them by that
                // collation's code page.
                case SqlKind.Char: case SqlKind.VarChar: case SqlKind.Text: return TdsWriter.Ansi.GetString(d);
                case SqlKind.NChar: case SqlKind.NVarChar: case SqlKind.NText: return Encoding.Unicode.GetString(d);
                case SqlKind.Xml: return Encoding.Unicode.GetString(d).TrimStart('\uFEFF');
                default: return d;                                                  // binary, varbinary, image
            }
        }

        static long Days(byte[] d, int at) { return d[at] | d[at + 1] << 8 | d[at + 2] << 16; }

        /// <summary>A time of day in units of 10^-scale seconds, as ticks.</summary>
        static long Units(byte[] d, int length, int scale)
        {
            long units = 0;
            for (int i = length - 1; i >= 0; i--) units = units << 8 | d[i];
            for (int i = scale; i < 7; i++) units *= 10;
            return units;
        }
    }
}
