using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace KonvToolbox
{
    /// <summary>
    /// Text that XML serialization writes as a CDATA section, so any characters survive; it casts
    /// to and from string, a null string giving a null CData.
    /// </summary>
    public class CData : IXmlSerializable
    {
        public CData()
        {
        }

        public CData(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        public static explicit operator CData(string value)
        {
            return value == null ? null : new CData(value);
        }

        public static explicit operator string(CData value)
        {
            return value?.Value;
        }

        public override string ToString()
        {
            return Value;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Value = reader.ReadElementContentAsString();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteCData(Value);
        }
    }
}
