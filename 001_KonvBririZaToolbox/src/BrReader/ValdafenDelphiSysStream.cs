/*
 * Static helpers that move integers, single bytes and strings between a Stream and .NET values,
 * with integers in BitConverter's byte order and text in Windows-1252, ASCII or UTF-8. Strings
 * come in several framings: a 1-byte length, a 4-byte length, a 4-byte length with a trailing
 * CRLF, or no length at all. TuObjektMappe pairs StreamReadStr8 with StreamWriteStrAscii and
 * StreamReadStr8E with StreamWriteStrUTF8. The fixed-size reads ignore the count Stream.Read
 * returns, so past the end the unfilled buffer bytes stay zero. The compression methods forward to
 * ValdafenDelphiSysZlib.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using KonvBririZaToolbox.BrReader.Compression;

namespace KonvBririZaToolbox.BrReader
{
    public class ValdafenDelphiSysStream
    {
        /// <summary>
        /// Returns a new reversed array and leaves input as it is; {1, 2, 3} becomes {3, 2, 1}.
        /// </summary>
        public static byte[] ReverseBytes(byte[] input)
        {
            byte[] newbyte = new byte[input.Length];
            int j = input.Length - 1;
            for (int i = 0; i <= input.Length - 1; i++)
            {
                newbyte[j - i] = input[i];
            }
            return newbyte;
        }

        /// <summary>
        /// Returns the bytes in reverse stream order, so callers reverse again to get stream order.
        /// </summary>
        public static byte[] StreamReadByte(Stream aStream, int count)
        {
            var b = new byte[count];
            aStream.Read(b, 0, count);
            return ReverseBytes(b);
        }

        // read only 1 byte, but converts to a Int16
        public static Int16 StreamReadInteger8(Stream aStream)
        {
            // The high byte stays zero, so the result is the unsigned value 0 to 255; 0xC8 reads
            // as 200, not as a negative number.
            var b = new byte[2];
            aStream.Read(b, 0, 1);
            b[1] = 0;
            return BitConverter.ToInt16(b, 0);
        }

        public static Int16 StreamReadInteger16(Stream aStream)
        {
            Int16 count = 0;
            byte[] b = new byte[Marshal.SizeOf(count)];
            aStream.Read(b, 0, Marshal.SizeOf(count));
            return BitConverter.ToInt16(b, 0);
        }

        public static int StreamReadInteger32(Stream aStream)
        {
            Int32 count = 0;
            byte[] b = new byte[Marshal.SizeOf(count)];
            aStream.Read(b, 0, Marshal.SizeOf(count));
            return BitConverter.ToInt32(b, 0);
        }

        /// <summary>
        /// Reads a 2-byte length, then that many Windows-1252 bytes. A zero length gives an empty
        /// string, and a negative one makes Array.Resize throw.
        /// </summary>
        public static string StreamReadStr16(Stream aStream)
        {
            byte[] b = null;
            Int16 count = StreamReadInteger16(aStream);
            Array.Resize(ref b, count);
            aStream.Read(b, 0, count);
            return Encoding.GetEncoding(1252).GetString(b);
        }

        /// <summary>
        /// At the end of the stream nothing is read and 0 is returned.
        /// </summary>
        public static byte StreamReadByte(Stream aStream)
        {
            byte count = 0;
            byte[] b = new byte[Marshal.SizeOf(count)];
            aStream.Read(b, 0, Marshal.SizeOf(count));
            return b[0];
        }

        /// <summary>
        /// Same framing as StreamReadStr8: one length byte, where 0 means an empty string with
        /// nothing more read.
        /// </summary>
        public static string StreamReadByteStr(Stream aStream)
        {
            byte[] b = null;
            byte count = StreamReadByte(aStream);
            if (!(count > 0))
                return "";
            Array.Resize(ref b, count);
            aStream.Read(b, 0, count);
            return Encoding.GetEncoding(1252).GetString(b);
        }

        public static string StreamReadStr8(Stream aStream)
        {
            byte[] b = null;
            Int16 count = StreamReadInteger8(aStream);
            if (!(count > 0))
                return "";
            Array.Resize(ref b, count);
            aStream.Read(b, 0, count);
            return Encoding.GetEncoding(1252).GetString(b);
        }

        /// <summary>
        /// Reads a 4-byte length, then UTF-8 bytes; a zero or negative length returns an empty
        /// string without reading further.
        /// </summary>
        public static string StreamReadStr8E(Stream aStream)
        {
            byte[] b = null;
            int count = StreamReadInteger32(aStream);
            if (!(count > 0))
                return "";

            Array.Resize(ref b, count);
            aStream.Read(b, 0, count);
            return Encoding.UTF8.GetString(b);
        }

        /// <summary>
        /// Reads the same framing as StreamReadStr8E.
        /// </summary>
        public static string StreamReadStr32(Stream aStream)
        {
            byte[] b = null;
            int count = StreamReadInteger32(aStream);
            if (!(count > 0))
                return "";
            Array.Resize(ref b, count);
            aStream.Read(b, 0, count);

            return Encoding.UTF8.GetString(b);
        }

        public static bool StreamIsCompressed(Stream aStream)
        {
            return ValdafenDelphiSysZlib.StreamIsCompressed(aStream);
        }

        public static void CompressStream(Stream aStream, TuCompressionLevel aLevel)
        {
            ValdafenDelphiSysZlib.CompressStream(aStream, aLevel);
        }

        public static void DeCompressStream(Stream aStream)
        {
            ValdafenDelphiSysZlib.DeCompressStream(aStream);
        }

        /// <summary>
        /// Same 4-byte read as StreamReadInteger32.
        /// </summary>
        public static int StreamReadInteger(Stream aStream)
        {
            int count = 0;
            byte[] b = new byte[Marshal.SizeOf(count)];
            aStream.Read(b, 0, Marshal.SizeOf(count));
            return BitConverter.ToInt32(b, 0);
        }

        /// <summary>
        /// With aRemoveCrLf, each CR or lone LF becomes a space and reading stops after a CRLF, so
        /// "ab\r\ncd" gives "ab " with a trailing space. Without it, reading stops at CR. A
        /// directly following LF is consumed and any other byte is stepped back over, so the same
        /// input gives "ab" and leaves the position at 'c'. A lone LF is kept in the text.
        /// </summary>
        public static string StreamReadLine(Stream aStream, bool aRemoveCrLf)
        {
            var b = new byte[1];
            var b1 = new byte[1];
            int n;
            string outstr = string.Empty;
            if (aRemoveCrLf)
            {
                byte old = 0;
                do
                {
                    n = aStream.Read(b, 0, 1);
                    if (n == 1)
                    {
                        if ((old == 13) && (b[0] == 10))
                            n = 0;
                        else
                        {
                            old = b[0];
                            if ((old == 13) || (b[0] == 10))
                                outstr = outstr + " ";
                            else
                                outstr = outstr + Encoding.GetEncoding(1252).GetString(b);
                        }
                    }
                } while (n >= 1);
            }
            else
            {
                do
                {
                    n = aStream.Read(b, 0, 1);
                    if (n == 1)
                    {
                        if (b[0] == 13)
                        {
                            if (aStream.Read(b1, 0, 1) == 1)
                            {
                                if (!(b1[0] == 10))
                                    aStream.Position = aStream.Position - 1;
                            }
                        }
                        else
                            outstr = outstr + Encoding.GetEncoding(1252).GetString(b);
                    }
                } while (!((n < 1) | (b[0] == 13)));
            }

            return outstr;
        }

        public static string StreamReadLine(Stream aStream)
        {
            return StreamReadLine(aStream, false);
        }

        /// <summary>
        /// Reads a 4-byte length and that many Windows-1252 bytes, then drops the last two
        /// characters as the CRLF that StreamWriteStr appends; text shorter than two characters is
        /// returned whole.
        /// </summary>
        public static string StreamReadStr(Stream aStream)
        {
            byte[] b = null;
            int count = StreamReadInteger(aStream);
            Array.Resize(ref b, count); // Set read buffer
            aStream.Read(b, 0, count); // Read Data from file
            string s = Encoding.GetEncoding(1252).GetString(b);
            // remove 2c2d (/r/n)
            if (s.Length >= 2)
            {
                s = s.Substring(0, s.Length - 2);
            }

            return s;
        }

        /// <summary>
        /// Reads Length bytes from the current position, so the position has to be 0 to get the
        /// whole content; otherwise the unfilled tail stays as zero bytes.
        /// </summary>
        public static string StreamReadFullStr(Stream aStream)
        {
            var count = Convert.ToInt32(aStream.Length);
            var b = new byte[count];
            aStream.Read(b, 0, count);
            return Encoding.GetEncoding(1252).GetString(b);
        }

        public static void StreamWriteInteger(Stream aStream, int aInteger)
        {
            var b = BitConverter.GetBytes(aInteger);
            aStream.Write(b, 0, Marshal.SizeOf(aInteger));
        }

        public static void StreamWriteInteger16(Stream aStream, Int16 aInteger)
        {
            var b = BitConverter.GetBytes(aInteger);
            aStream.Write(b, 0, Marshal.SizeOf(aInteger));
        }

        public static void StreamWriteInteger32(Stream aStream, int aInteger)
        {
            var b = BitConverter.GetBytes(aInteger);
            aStream.Write(b, 0, Marshal.SizeOf(aInteger));
        }

        /// <summary>
        /// Only the low byte of the value is written: 255 and -1 both give 0xFF, and 300 gives 44.
        /// </summary>
        public static void StreamWriteByte(Stream aStream, Int16 aInteger)
        {
            var b = BitConverter.GetBytes(aInteger);
            var by = new byte[1];
            by[0] = b[0];
            aStream.Write(by, 0, 1);
        }

        /// <summary>
        /// Writes the UTF-8 byte count as a 4-byte integer, then the bytes. Each pass writes a
        /// two-byte value at i and i+1 whose high byte is zero, and the next pass overwrites i+1.
        /// So buf[i] ends up as byte i for every i below slen, and only those slen bytes are
        /// written.
        /// </summary>
        public static void StreamWriteStrUTF8(Stream aStream, string aStr)
        {
            byte[] aByte = Encoding.UTF8.GetBytes(aStr);
            int slen = aByte.Length;
            StreamWriteInteger(aStream, slen);
            var buf = new byte[slen * 2];
            for (int i = 0; i < slen; i++)
            {
                byte[] cb = BitConverter.GetBytes(Convert.ToInt16(aByte[i]));
                for (int j = 0; j < 2; j++)
                {
                    buf[i + j] = cb[j];
                }
            }
            aStream.Write(buf, 0, slen);

        }

        /// <summary>
        /// Appends CRLF, writes the character count as a 4-byte integer, then the low byte of each
        /// character through the same overlapping copy. "ab" becomes length 4 followed by 'a', 'b',
        /// 13, 10, which StreamReadStr turns back into "ab".
        /// </summary>
        public static void StreamWriteStr(Stream aStream, string aStr)
        {
            string s = aStr + "\r\n";
            var c = s.ToCharArray();
            int slen = s.Length;
            var buf = new byte[slen * 2];
            for (int i = 0; i < slen; i++)
            {
                byte[] cb = BitConverter.GetBytes(c[i]);
                for (int j = 0; j < 2; j++)
                { buf[i + j] = cb[j]; }
            }
            StreamWriteInteger(aStream, slen);
            aStream.Write(buf, 0, slen);
        }

        /// <summary>
        /// Writes the Windows-1252 bytes with no length, e.g. the four signature bytes "TPF0".
        /// </summary>
        public static void StreamWriteStrAsciiNoLength(Stream aStream, string aStr)
        {
            int slen = aStr.Length;
            byte[] aByte = Encoding.GetEncoding(1252).GetBytes(aStr);
            var buf = new byte[slen * 2];
            for (int i = 0; i < slen; i++)
            {
                byte[] cb = BitConverter.GetBytes(aByte[i]);
                for (int j = 0; j < 2; j++)
                {
                    buf[i + j] = cb[j];
                }
            }
            aStream.Write(buf, 0, slen);
        }

        /// <summary>
        /// The length goes out through StreamWriteByte, so only its low byte is kept and strings
        /// must stay within 255 characters for the prefix to match. Convert.ToInt16 throws
        /// OverflowException above 32767.
        /// </summary>
        public static void StreamWriteStrAscii(Stream aStream, string aStr)
        {
            Int16 slen = Convert.ToInt16(aStr.Length);
            StreamWriteByte(aStream, slen);

            byte[] aByte = Encoding.GetEncoding(1252).GetBytes(aStr);
            var buf = new byte[slen * 2];
            for (int i = 0; i < slen; i++)
            {
                byte[] cb = BitConverter.GetBytes(aByte[i]);
                for (int j = 0; j < 2; j++)
                { buf[i + j] = cb[j]; }
            }
            aStream.Write(buf, 0, slen);
        }

        /// <summary>
        /// Writes a 4-byte character count, then ASCII bytes.
        /// </summary>
        public static void StreamWriteStrAscii32(Stream aStream, string aStr)
        {
            var slen = aStr.Length;
            StreamWriteInteger32(aStream, slen);

            byte[] aByte = Encoding.ASCII.GetBytes(aStr);
            var buf = new byte[slen * 2];
            for (int i = 0; i < slen; i++)
            {
                byte[] cb = BitConverter.GetBytes(aByte[i]);
                for (int j = 0; j < 2; j++)
                {
                    buf[i + j] = cb[j];
                }
            }
            aStream.Write(buf, 0, slen);
        }

        /// <summary>
        /// Each character is written as one byte, with no length prefix.
        /// </summary>
        public static void StreamWriteString(Stream aStream, string aStr)
        {
            // Convert.ToByte throws OverflowException for a character above 255, and no code page
            // is applied.
            var buf = new byte[aStr.Length];
            for (int i = 0; i < aStr.Length; i++)
            { buf[i] = Convert.ToByte(aStr[i]); }
            aStream.Write(buf, 0, aStr.Length);
        }
    }
}
