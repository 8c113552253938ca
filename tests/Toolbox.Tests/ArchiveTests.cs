/*
 * Builds archives in the form the host stores them, from a text settings object and a component
 * with typed properties, and turns them into bytes with ToBytes. One test compresses and
 * decompresses those bytes in place before reading them back with ReadArchive. The checks cover
 * ids, captions, settings lookups and typed property values after the round trip. A third test
 * hands a fixed compressed byte stream straight to the decompressor.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using KonvBririZaToolbox.BrReader;
using KonvBririZaToolbox.BrReader.Compression;
using Xunit;

namespace Toolbox.Tests
{
    public class ArchiveTests
    {
        /// <summary>
        /// Returns two objects in this order: a text settings object, then a LejerL component whose
        /// five items each use a different property type, so one round trip covers integer, both
        /// string kinds, date and boolean values.
        /// </summary>
        private static BrData MakeArchive()
        {
            var settings = new TuObjektMappe { Id = "Indstillinger", Caption = "Indstillinger", ObjektType = ObjektTyper.OtStrenge, ObjektStream = new MemoryStream(), Data = "Brev1BrevNr=3\r\nDigitalSignaturBenyttes=J\r\n" };
            settings.ObjektStream = settings.CreateStreamData();
            var lejer = new TuObjektMappe { Id = "LejerL", Caption = "Lejer", ObjektStream = new MemoryStream() };
            lejer.ForrStatDataList = new DataList
            {
                new DataItem { PropName = "Brev1Nr", PropType = (byte)Brconsts.BrTypeInteger, PropValue = 7 },
                new DataItem { PropName = "FraflytJur1Navn1", PropType = (byte)Brconsts.BrTypeString8, PropValue = "Søren Ærø" },
                new DataItem { PropName = "IndflytJur1EMail", PropType = (byte)Brconsts.BrTypeString8Encoding, PropValue = "åse@eksempel.dk" },
                new DataItem { PropName = "BogforFraflytterDato", PropType = (byte)Brconsts.BrTypeDateTime, PropValue = new DateTime(2024, 3, 15) },
                new DataItem { PropName = "BogforFraflytter", PropType = (byte)Brconsts.BrTypeBooleanTrue, PropValue = true },
            };
            lejer.ForrStatDataList.ClassName = "TLejerL";
            lejer.ForrStatDataList.Name = "LejerL";
            // The stream is built last, after the items, class name and name are set, so that it
            // holds all of them.
            lejer.ObjektStream = lejer.CreateStreamData();
            return new BrData { settings, lejer };
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ArchiveRoundTripKeepsTypedValues(bool compressed)
        {
            var stream = new MemoryStream(MakeArchive().ToBytes());
            // The plain bytes must not be taken for compressed ones, and after CompressStream they
            // must be; DeCompressStream then restores the archive in the same stream before it is
            // read.
            Assert.False(ValdafenDelphiSysStream.StreamIsCompressed(stream));
            if (compressed)
            {
                ValdafenDelphiSysStream.CompressStream(stream, TuCompressionLevel.ClMax);
                Assert.True(ValdafenDelphiSysStream.StreamIsCompressed(stream));
                ValdafenDelphiSysStream.DeCompressStream(stream);
            }

            var read = DelphiStreamUtil.ReadArchive(stream);

            Assert.Equal(new[] { "Indstillinger", "LejerL" }, read.Select(m => m.Id));
            // Lookup ignores case, so brev1brevnr finds Brev1BrevNr=3. The stored J comes back as
            // "true". IndflytAntalTerminer has no line, so the default passed in is returned.
            Assert.Equal("3", read.GetValue("brev1brevnr", "0"));
            Assert.Equal("true", read.GetValue("DigitalSignaturBenyttes", "N"));
            Assert.Equal("12", read.GetValue("IndflytAntalTerminer", "12"));
            var lejer = read[1].ForrStatDataList;
            Assert.Equal("TLejerL", lejer.ClassName);
            // Values keep their .NET types, with 7 an int and the date a DateTime, so the object
            // comparison fails if any item comes back as text.
            Assert.Equal(new object[] { 7, "Søren Ærø", "åse@eksempel.dk", new DateTime(2024, 3, 15), true }, lejer.Select(d => d.PropValue));
        }

        [Fact]
        public void ArchiveKeepsDanishTextAndLongUtf8Values()
        {
            var by = new TuObjektMappe { Id = "Adresse", Caption = "Opsætning", ObjektType = ObjektTyper.OtStrenge, ObjektStream = new MemoryStream(), Data = "By=Århus\r\n" };
            by.ObjektStream = by.CreateStreamData();
            // A value of 291 characters, over 255, sits next to an empty one, and both must come
            // back as written without upsetting the integer read after them.
            var lang = new string('x', 291);
            var lejer = new TuObjektMappe { Id = "LejerL", Caption = "Lejer", ObjektStream = new MemoryStream() };
            lejer.ForrStatDataList = new DataList { ClassName = "TLejerL", Name = "LejerL" };
            lejer.ForrStatDataList.Add(new DataItem { PropName = "IndflytJur1Navn1", PropType = (byte)Brconsts.BrTypeString8Encoding, PropValue = lang });
            lejer.ForrStatDataList.Add(new DataItem { PropName = "IndflytJur1Navn2", PropType = (byte)Brconsts.BrTypeString8Encoding, PropValue = "" });
            lejer.ForrStatDataList.Add(new DataItem { PropName = "Brev1Nr", PropType = (byte)Brconsts.BrTypeInteger, PropValue = 7 });
            lejer.ObjektStream = lejer.CreateStreamData();

            var read = DelphiStreamUtil.ReadArchive(new MemoryStream(new BrData { by, lejer }.ToBytes()));

            // The caption and the settings value hold Danish letters, which must come back
            // unchanged.
            Assert.Equal("Opsætning", read[0].Caption);
            Assert.Equal("Århus", read.GetValue("By", ""));
            Assert.Equal(new object[] { lang, "", 7 }, read[1].ForrStatDataList.Select(d => d.PropValue));
        }

        [Fact]
        public void ZlibStreamFromAnotherWriterDecompresses()
        {
            var stream = new MemoryStream();
            // A fixed compressed byte stream not written by CompressStream; it must still be
            // recognised as compressed and unpack to the settings text checked below.
            var packed = new byte[] { 0x78, 0xDA, 0x73, 0x2A, 0x4A, 0x2D, 0x33, 0x74, 0x02, 0x12, 0x7E, 0x45, 0xB6, 0xC6, 0xBC, 0x5C, 0x9E, 0x79, 0x29, 0x69, 0x39, 0x95, 0x25, 0x8E, 0x79, 0x25, 0x89, 0x39, 0x21, 0xA9, 0x45, 0xB9, 0x99, 0x79, 0xA9, 0x45, 0xB6, 0x86, 0x46, 0xBC, 0x5C, 0x00, 0x1A, 0xAD, 0x0D, 0x5E };
            stream.Write(packed, 0, packed.Length);
            Assert.True(ValdafenDelphiSysStream.StreamIsCompressed(stream));

            // Decompression replaces the stream's contents, so ToArray afterwards gives the
            // unpacked bytes.
            ValdafenDelphiSysStream.DeCompressStream(stream);

            Assert.Equal("Brev1BrevNr=3\r\nIndflytAntalTerminer=12\r\n", Encoding.ASCII.GetString(stream.ToArray()));
        }
    }
}
