using System.IO;
using System.IO.Compression;

namespace KonvBririZaToolbox.BrReader.Compression
{
    /// <summary>
    /// The compression levels of Delphi's ZLib unit.
    /// </summary>
    public enum TuCompressionLevel
    {
        ClNone,
        ClFastest,
        ClDefault,
        ClMax
    }

    /// <summary>
    /// Compresses and decompresses a stream in place, as the Delphi side's ZLib streams do: zlib
    /// framing (RFC 1950: a 2-byte header, the deflate data, then the Adler-32 of the plain bytes,
    /// most significant byte first) around the deflate data of DeflateStream.
    /// </summary>
    public static class ValdafenDelphiSysZlib
    {
        private static readonly byte[] LevelFlags = { 0x01, 0x01, 0x9C, 0xDA };

        /// <summary>
        /// True when the stream starts with a zlib header: method 8 (deflate) and a header that is
        /// a multiple of 31. The stream's position is kept.
        /// </summary>
        public static bool StreamIsCompressed(Stream aStream)
        {
            if (aStream.Length < 2) return false;
            var position = aStream.Position;
            aStream.Position = 0;
            int cmf = aStream.ReadByte();
            int flg = aStream.ReadByte();
            aStream.Position = position;
            return (cmf & 0x0F) == 8 && (cmf * 256 + flg) % 31 == 0;
        }

        public static void CompressStream(Stream aStream, TuCompressionLevel aLevel)
        {
            var plain = ReadAll(aStream);
            var packed = new MemoryStream();
            packed.WriteByte(0x78);
            packed.WriteByte(LevelFlags[(int)aLevel]);
            var level = aLevel == TuCompressionLevel.ClNone ? CompressionLevel.NoCompression
                : aLevel == TuCompressionLevel.ClFastest ? CompressionLevel.Fastest : CompressionLevel.Optimal;
            using (var deflate = new DeflateStream(packed, level, true))
                deflate.Write(plain, 0, plain.Length);
            uint a = 1, b = 0;
            foreach (var x in plain)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            var adler = (b << 16) | a;
            for (int shift = 24; shift >= 0; shift -= 8)
                packed.WriteByte((byte)(adler >> shift));
            Replace(aStream, packed.ToArray());
        }

        /// <summary>
        /// Skips the 2-byte header and inflates the deflate data that follows.
        /// </summary>
        public static void DeCompressStream(Stream aStream)
        {
            var packed = ReadAll(aStream);
            var plain = new MemoryStream();
            using (var deflate = new DeflateStream(new MemoryStream(packed, 2, packed.Length - 2), CompressionMode.Decompress))
                deflate.CopyTo(plain);
            Replace(aStream, plain.ToArray());
        }

        private static byte[] ReadAll(Stream aStream)
        {
            aStream.Position = 0;
            var ms = new MemoryStream();
            aStream.CopyTo(ms);
            return ms.ToArray();
        }

        private static void Replace(Stream aStream, byte[] bytes)
        {
            aStream.SetLength(0);
            aStream.Write(bytes, 0, bytes.Length);
            aStream.Position = 0;
        }
    }
}
