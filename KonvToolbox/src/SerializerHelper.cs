using System.IO;
using System.Xml.Serialization;

namespace KonvToolbox
{
    /// <summary>
    /// Objects to and from XML text with XmlSerializer.
    /// </summary>
    public static class SerializerHelper
    {
        public static T LoadXmlString<T>(string xml)
        {
            using (var reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        public static string SaveToXmlString(object data)
        {
            using (var writer = new StringWriter())
            {
                // The runtime type is used, so a derived object is written as itself and has to be
                // read back as that type.
                new XmlSerializer(data.GetType()).Serialize(writer, data);
                return writer.ToString();
            }
        }
    }
}
