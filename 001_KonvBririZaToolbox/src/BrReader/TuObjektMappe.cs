/*
 * Keeps one stored object in three forms: an Id and Caption, a text Data of CR/LF-separated
 * "name=value" lines, and a binary ObjektStream. DataList lazily parses Data into a dictionary.
 * ForrStatDataList lazily parses ObjektStream as a "TPF0" property stream through
 * ValdafenDelphiSysStream; when the header differs, it builds the same item list from Data
 * instead. CreateStreamData writes ForrStatDataList back out, as the binary property format or as
 * text lines depending on ObjektType. ChangeValue edits Data only, so both cached lists keep the
 * values they had when first built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace KonvBririZaToolbox.BrReader
{
    [Serializable]
    public class TuObjektMappe
    {
        /// <summary>
        /// Cache for DataList; it stays null until the first read and is assigned only in that
        /// getter.
        /// </summary>
        private Dictionary<string, string> _dataList;
        private DataList _forrStatDataList;
        public String Id { get; set; }
        public String Caption { get; set; }
        public MemoryStream ObjektStream { get; set; }
        public String Data { get; set; }

        private static readonly Dictionary<string, int> SeperatorLengths = new Dictionary<string, int>
        { 
            {"IndflytJur1Navn1", 2},
            {"IndflytJur1Adresse1", 2},
            {"IndflytJur1PostNr", 2},
            {"IndflytJur1EMail", 2},
            {"IndflytJur1TelefonPrivat", 2}
        };

        /// <summary>
        /// Data is split on CR after every LF is removed, so CRLF and a lone CR both end a line,
        /// while a lone LF just vanishes. Each line splits at its first "=", so "A=1\r\nB=x=y"
        /// gives A→"1" and B→"x=y"; lines without "=" are skipped. A name that occurs twice makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, string> DataList
        {
            get
            {
                if (_dataList != null) return _dataList;
                Dictionary<string, string> dataDictionary = new Dictionary<string, string>();
                string[] lines = Data.Replace("\n", "").Split('\r');
                foreach (string line in lines)
                {
                    int idx = line.IndexOf("=", StringComparison.Ordinal);
                    if (idx < 0) continue;
                    string fieldname = line.Substring(0, idx);
                    string fieldvalue = line.Substring(idx + 1);
                    dataDictionary.Add(fieldname, fieldvalue);
                }
                _dataList = dataDictionary;
                return dataDictionary;
            }
        }

        public DataList ForrStatDataList
        {
            get
            {
                if (_forrStatDataList == null)
                {
                    ObjektStream.Position = 0;
                    _forrStatDataList = ReadForrStream(ObjektStream);
                    
                    // A null result means the first four bytes are not "TPF0", so the object is
                    // taken as text and its items come from Data.
                    if (_forrStatDataList == null)
                    {

                        _forrStatDataList = new DataList()
                        {
                            Name = Id,
                            ClassName = "TStringList",
                            Stream = ObjektStream,
                            StringData = Data,
                        };
                        // CRLF becomes "|" so each entry is one element. Each entry splits at its
                        // first "=", so values may contain "="; entries without "=" are skipped.
                        string[] lines = _forrStatDataList.StringData.Replace("\r\n", "|").Split('|');

                        foreach (string line in lines)
                        {
                            if (string.IsNullOrEmpty(line)) continue;
                            string[] keyvalue = line.Split(new[] { '=' }, 2);
                            if (keyvalue.Length < 2) continue;
                            _forrStatDataList.Add(new DataItem()
                            {
                                PropName = keyvalue[0],
                                PropType = 0,
                                PropValue = keyvalue[1]
                            });
                        }
                    }

                }
                return _forrStatDataList;
            }
            // Setting replaces the cached list directly, so no parsing happens; assigning null
            // makes the next read parse again.
            set => _forrStatDataList = value;
        }

        public ObjektTyper ObjektType { get; set; } = ObjektTyper.OtKomponent;

        /// <summary>
        /// Returns null for any header other than "TPF0" in any letter case. A stream shorter than
        /// four bytes leaves zero bytes in the header and so also returns null.
        /// </summary>
        public DataList ReadForrStream(MemoryStream nyobjektStream)
        {
            nyobjektStream.Seek(0, SeekOrigin.Begin);
            // StreamReadByte reverses its bytes and this reverses them again, so header keeps
            // stream order, e.g. "TPF0".
            byte[] headerBytes = ValdafenDelphiSysStream.StreamReadByte(nyobjektStream, 4);
            string header = System.Text.Encoding.GetEncoding(1252).GetString(ValdafenDelphiSysStream.ReverseBytes(headerBytes));
            if (header.ToLower().Equals("tpf0"))
            {
                return ReadForrStreamClass(nyobjektStream);
            }
            return null;
        }

        /// <summary>
        /// After the 4-byte signature it reads the class name with a 1-byte length, an optional
        /// object name, then repeated entries of property name, type byte and a type-dependent
        /// payload. The loop ends at an empty property name or at the end of the stream. A type
        /// byte with no case below adds nothing and consumes no payload bytes.
        /// </summary>
        public DataList ReadForrStreamClass(MemoryStream objektStream)
        {
            objektStream.Position = 4;
            var output = new DataList();
            String str = ValdafenDelphiSysStream.StreamReadByteStr(objektStream);
            output.ClassName = str;
            byte nameByte = ValdafenDelphiSysStream.StreamReadByte(objektStream);
            // A zero byte here means no object name and is consumed. Otherwise the byte is the
            // name's length, so the position steps back one for StreamReadStr8 to read it again.
            if (nameByte != 0)
            {
                objektStream.Position = objektStream.Position - 1;
                str = ValdafenDelphiSysStream.StreamReadStr8(objektStream);
                output.Name = str;
            }
            while (objektStream.Position < objektStream.Length)
            {
                string propName = ValdafenDelphiSysStream.StreamReadStr8(objektStream);
                if (string.IsNullOrEmpty(propName))
                {
                    break;
                }
                byte propType = ValdafenDelphiSysStream.StreamReadByte(objektStream);
                // numerical value indicating string/int etc
                switch ((Brconsts)propType)
                {
                    // Null has no payload; the item is added with a null value.
                    case Brconsts.BrTypeNull:
                        if (!string.IsNullOrEmpty(propName))
                            output.Add(new DataItem() { PropName = propName, PropType = propType, PropValue = null });
                        break;
                    case Brconsts.BrTypeByte:
                        // byte
                        byte bs = ValdafenDelphiSysStream.StreamReadByte(objektStream);
                        // 255 is kept as -1; CreateStreamDataOtKomponent writes -1 back as 255, so
                        // the value round-trips.
                        if (bs == 255)
                            output.Add(new DataItem() { PropName = propName, PropType = propType, PropValue = -1 });
                        else
                            output.Add(new DataItem() { PropName = propName, PropType = propType, PropValue = bs });
                        break;
                    case Brconsts.BrTypeInteger16:
                        // integer16
                        short i16 = ValdafenDelphiSysStream.StreamReadInteger16(objektStream);
                        output.Add(new DataItem() { PropName = propName, PropType = propType, PropValue = i16 });
                        break;
                    case Brconsts.BrTypeInteger:
                        // integer
                        int i32 = ValdafenDelphiSysStream.StreamReadInteger(objektStream);
                        output.Add(new DataItem() { PropName = propName, PropType = propType, PropValue = i32 });
                        break;
                    // For payload bytes s0..s9, StreamReadByte returns them reversed, the first
                    // four of that are s9..s6, and reversing again gives s6..s9, so the day count
                    // comes from s6 and s7. That is where the writer puts it: day count 45000
                    // (0xAFC8) is stored as 0xC8, 0xAF and read back as a date with no time of
                    // day.
                    case Brconsts.BrTypeDateTime:
                        // oankdato, dato
                        byte[] date2byte = ValdafenDelphiSysStream.StreamReadByte(objektStream, 10);
                        byte[] date2 = {date2byte[0], date2byte[1], date2byte[2], date2byte[3]};
                        ushort days = BitConverter.ToUInt16(ValdafenDelphiSysStream.ReverseBytes(date2), 0);
                        output.Add(new DataItem() { PropName = propName, PropType = propType, PropValue = DateTime.FromOADate(days) });
                        break;
                    case Brconsts.BrTypeString8:
                        // streng
                        string ss = ValdafenDelphiSysStream.StreamReadStr8(objektStream);
                        output.Add(new DataItem() { PropName = propName, PropType = propType, PropValue = ss });
                        break;
                    case Brconsts.BrTypeString8A:
                        // ascii
                        string sa = ValdafenDelphiSysStream.StreamReadStr8(objektStream);
                        output.Add(new DataItem() { PropName = propName, PropType = propType, PropValue = sa });
                        break;
                    case Brconsts.BrTypeBooleanFalse:
                        output.Add(new DataItem() { PropName = propName, PropType = propType, PropValue = false });
                        break;
                    case Brconsts.BrTypeBooleanTrue:
                        output.Add(new DataItem() { PropName = propName, PropType = propType, PropValue = true });
                        break;
                    // Same scheme over eight bytes: the day count comes from stream bytes 4 and 5,
                    // where the writer puts it, and only values up to 65535 fit.
                    case Brconsts.BrTypeOaDate:
                        byte[] dt = ValdafenDelphiSysStream.StreamReadByte(objektStream, 8);
                        byte[] dt1 = {dt[0], dt[1], dt[2], dt[3]};
                        ushort days2 = BitConverter.ToUInt16(ValdafenDelphiSysStream.ReverseBytes(dt1), 0);
                        output.Add(new DataItem() { PropName = propName, PropType = propType, PropValue = DateTime.FromOADate(days2) });
                        break;
                    case Brconsts.BrTypeString8Encoding:
                        string brevStr = ValdafenDelphiSysStream.StreamReadStr8E(objektStream);
                        output.Add(new DataItem() { PropName = propName, PropType = propType, PropValue = brevStr });
                        break;
                    case Brconsts.BrTypeXml:
                        string xml = ValdafenDelphiSysStream.StreamReadStr32(objektStream);
                        output.Add(new DataItem() { PropName = propName, PropType = propType, PropValue = xml });
                        break;
                }
            }
            return output;
        }

        /// <summary>
        /// Writes "TPF0", then the class name and the object name, each with a 1-byte length. Then
        /// for each item it writes its name, type byte and payload, and finally two zero bytes. An
        /// empty Name becomes a lone zero byte, which ReadForrStreamClass reads as no name. The
        /// returned stream's position is left at its end.
        /// </summary>
        public MemoryStream CreateStreamDataOtKomponent()
        {
            var memoryStream = new MemoryStream();
            memoryStream.SetLength(0);
            ValdafenDelphiSysStream.StreamWriteStrAsciiNoLength(memoryStream, "TPF0");
            ValdafenDelphiSysStream.StreamWriteStrAscii(memoryStream, ForrStatDataList.ClassName);
            ValdafenDelphiSysStream.StreamWriteStrAscii(memoryStream, ForrStatDataList.Name);

            foreach (DataItem dataItem in ForrStatDataList)
            {
                ValdafenDelphiSysStream.StreamWriteStrAscii(memoryStream, dataItem.PropName);
                ValdafenDelphiSysStream.StreamWriteByte(memoryStream, dataItem.PropType);
                switch (dataItem.PropType)
                {
                    case (byte)Brconsts.BrTypeNull:
                        break;
                    case (byte)Brconsts.BrTypeByte:
                        // The value is read as a 16-bit number; -1 becomes 255 and any other value
                        // keeps only its low byte.
                        short i = Convert.ToInt16(dataItem.PropValue);
                        if (i == -1)
                            ValdafenDelphiSysStream.StreamWriteByte(memoryStream, 255);
                        else
                            ValdafenDelphiSysStream.StreamWriteByte(memoryStream, i);
                        break;
                    case (byte)Brconsts.BrTypeInteger16:
                        // integer16
                        short i16 = Convert.ToInt16(dataItem.PropValue);
                        ValdafenDelphiSysStream.StreamWriteInteger16(memoryStream, i16);
                        break;
                    case (byte)Brconsts.BrTypeInteger:
                        // integer
                        int i32 = Convert.ToInt32(dataItem.PropValue);
                        ValdafenDelphiSysStream.StreamWriteInteger(memoryStream, i32);
                        break;
                    case (byte)Brconsts.BrTypeOaDate:
                        // dato
                        DateTime d = Convert.ToDateTime(dataItem.PropValue);
                        double oad = d.ToOADate();
                        // Truncates the OLE date to whole days; only the low 2 bytes of the day count
                        // are kept.
                        int dayCount = (int)oad;
                        byte[] days = BitConverter.GetBytes(dayCount);
                        // The buffer has 10 bytes but only the first 8 are written. They are four
                        // zeros, the low two bytes of the day count at positions 4 and 5, then the
                        // fixed bytes 14 and 64. The BrTypeOaDate reader takes the day count back
                        // from positions 4 and 5.
                        byte[] dateBytes = new byte[10];
                        dateBytes[0] = 0;
                        dateBytes[1] = 0;
                        dateBytes[2] = 0;
                        dateBytes[3] = 0;
                        dateBytes[4] = days[0];
                        dateBytes[5] = days[1];
                        dateBytes[6] = 14;
                        dateBytes[7] = 64;
                        for (int x = 0; x < 8; x++)
                            ValdafenDelphiSysStream.StreamWriteByte(memoryStream, dateBytes[x]);
                        break;
                    case (byte)Brconsts.BrTypeDateTime:
                        // oankdato
                        DateTime d2 = Convert.ToDateTime(dataItem.PropValue);
                        double oad2 = d2.ToOADate();
                        // Same truncation to whole days, so an OLE value of 45000.5 keeps 45000.
                        // The 10 bytes are six zeros, the day count's low two bytes at positions 6
                        // and 7, then 14 and 64, matching the BrTypeDateTime reader.
                        int dayCount2 = (int)oad2;
                        byte[] days2 = BitConverter.GetBytes(dayCount2);
                        byte[] oaDateBytes = new byte[10];
                        oaDateBytes[0] = 0;
                        oaDateBytes[1] = 0;
                        oaDateBytes[2] = 0;
                        oaDateBytes[3] = 0;
                        oaDateBytes[4] = 0;
                        oaDateBytes[5] = 0;
                        oaDateBytes[6] = days2[0];
                        oaDateBytes[7] = days2[1];
                        oaDateBytes[8] = 14;
                        oaDateBytes[9] = 64;
                        for (int x = 0; x < 10; x++)
                            ValdafenDelphiSysStream.StreamWriteByte(memoryStream, oaDateBytes[x]);
                        break;
                    case (byte)Brconsts.BrTypeString8:
                        // streng
                        if (!string.IsNullOrEmpty(dataItem.PropValue.ToString()))
                            ValdafenDelphiSysStream.StreamWriteStrAscii(memoryStream, dataItem.PropValue.ToString());
                        else
                            ValdafenDelphiSysStream.StreamWriteByte(memoryStream, 0);
                        break;
                    case (byte)Brconsts.BrTypeString8A:
                        // ascii
                        if (!string.IsNullOrEmpty(dataItem.PropValue.ToString()))
                            ValdafenDelphiSysStream.StreamWriteStrAscii(memoryStream, dataItem.PropValue.ToString());
                        else
                            ValdafenDelphiSysStream.StreamWriteByte(memoryStream, 0);
                        break;
                    // Booleans carry their value in the type byte alone, so no payload follows.
                    case (byte)Brconsts.BrTypeBooleanFalse:
                        // false
                        break;
                    case (byte)Brconsts.BrTypeBooleanTrue:
                        // true
                        break;
                    // Type 18 gets a 4-byte length and UTF-8 bytes, but an empty value is a single
                    // zero byte rather than a 4-byte zero.
                    case (18):
                        if (!string.IsNullOrEmpty(dataItem.PropValue.ToString()))
                            ValdafenDelphiSysStream.StreamWriteStrUTF8(memoryStream, dataItem.PropValue.ToString());
                        else
                            ValdafenDelphiSysStream.StreamWriteByte(memoryStream, 0);
                        break;
                    // An empty value is a 4-byte zero length, which StreamReadStr8E reads back as
                    // an empty string.
                    case (byte)Brconsts.BrTypeString8Encoding:
                        // encoding
                        if (!string.IsNullOrEmpty(dataItem.PropValue.ToString()))
                            ValdafenDelphiSysStream.StreamWriteStrUTF8(memoryStream, dataItem.PropValue.ToString());
                        else
                            ValdafenDelphiSysStream.StreamWriteInteger(memoryStream, 0);
                        break;
                    case (byte)Brconsts.BrTypeXml:
                        // xml
                        if (!string.IsNullOrEmpty(dataItem.PropValue.ToString()))
                            ValdafenDelphiSysStream.StreamWriteStrAscii32(memoryStream, dataItem.PropValue.ToString());
                        else
                            ValdafenDelphiSysStream.StreamWriteInteger(memoryStream, 0);
                        break;
                }
            }

            // The first zero byte is read as an empty property name, which stops the loop in
            // ReadForrStreamClass.
            ValdafenDelphiSysStream.StreamWriteByte(memoryStream, 0);
            // slut af listen
            ValdafenDelphiSysStream.StreamWriteByte(memoryStream, 0);
            return memoryStream;
        }

        /// <summary>
        /// Writes each item as "name=value" plus CRLF in Windows-1252 with no length prefix; a null
        /// value leaves "name=". For items A=1 and B=null the stream holds "A=1\r\nB=\r\n", the
        /// same line form the text fallback in ForrStatDataList parses.
        /// </summary>
        public MemoryStream CreateStreamDataOtStrenge()
        {
            var memoryStream = new MemoryStream();
            memoryStream.SetLength(0);
            StringBuilder sb = new StringBuilder("");
            DataList dl = ForrStatDataList;
            foreach (DataItem dataItem in dl)
            {
                sb.Append(dataItem.PropName + "=" + dataItem.PropValue?.ToString() + "\r\n");
            }
            ValdafenDelphiSysStream.StreamWriteStrAsciiNoLength(memoryStream, sb.ToString());
            return memoryStream;
        }

        public MemoryStream CreateStreamData()
        {
            switch (ObjektType)
            {
                case ObjektTyper.OtKomponent:
                    return CreateStreamDataOtKomponent();
                case ObjektTyper.OtStrenge:
                    return CreateStreamDataOtStrenge();
            }
            return null;
        }

        // Change value into data from Selected Dictionary - soft not supporting memo
        public void ChangeValue(string property, string value)
        {
            // Finds the first ordinal match of the name followed by "=" at the start of a line.
            int idx = Data.IndexOf(property + "=", StringComparison.Ordinal);
            // A match counts only at the start of Data or right after CR or LF, so a longer name
            // ending in the same text is skipped. For "XA=1\r\nA=2" and property "A", the match at
            // 1 follows 'X' and is skipped, and the one at 6 follows LF and is used.
            while (idx > 0 && Data[idx - 1] != '\r' && Data[idx - 1] != '\n')
                idx = Data.IndexOf(property + "=", idx + 1, StringComparison.Ordinal);
            // When no line starts with the name, IndexOf ends at -1, so a missing property throws
            // instead of adding a new line.
            if (idx == -1)
            {
                throw new Exception("Unable to set property '" + property + "' as it wasn't present in the existing data");
            }
            idx = idx + property.Length; // a boolean value is actually a string, or empty
            int endofpropval = idx;
            // Scans forward to the last character before the line break, i.e. to the end of the value.
            for (int i = idx; i < Data.Length && Data[i] != '\r' && Data[i] != '\n'; i++)
            {
                endofpropval = i;
            }
            // Removes the characters after "=" through endofpropval and inserts value there. For
            // "A=12\r\n" and property "A", idx is 1 and endofpropval is 3, so Remove(2, 2) drops
            // "12". For an empty value, endofpropval stays 1 and nothing is removed.
            Data = Data.Remove(idx + 1, endofpropval - idx).Insert(idx + 1, value);
        }

    }
}
