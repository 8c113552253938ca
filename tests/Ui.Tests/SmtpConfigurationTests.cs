/*
 * Round-trips an SMTP configuration through XmlSerializer, checking that a CData-typed field is
 * written as a CDATA section, the integer port as a plain element, and that all four values read
 * back unchanged.
 */
using System.IO;
using System.Xml.Serialization;
using KonvToolbox;
using RennoBex.SMTPConfigurationDialog;
using Xunit;

namespace Ui.Tests
{
    public class SmtpConfigurationTests
    {
        [Fact]
        public void ConfigurationIsSavedWithCDataAndLoadedBack()
        {
            var config = new SMTPConfiguration
            {
                Server = (CData)"smtp.example.dk",
                Port = 587,
                UserName = (CData)"opkr@example.dk",
                Encrypted_Password = (CData)"a<b &c>d"
            };
            var serializer = new XmlSerializer(typeof(SMTPConfiguration));
            var xml = new StringWriter();
            serializer.Serialize(xml, config);

            // The exact CDATA text is matched, so any change to how CData serializes breaks this
            // assertion.
            Assert.Contains("<Server><![CDATA[smtp.example.dk]]></Server>", xml.ToString());
            Assert.Contains("<Port>587</Port>", xml.ToString());

            var loaded = (SMTPConfiguration)serializer.Deserialize(new StringReader(xml.ToString()));
            Assert.Equal("smtp.example.dk", (string)loaded.Server);
            Assert.Equal(587, loaded.Port);
            Assert.Equal("opkr@example.dk", (string)loaded.UserName);
            // This password holds characters special to XML, so passing shows they survive the
            // round trip intact.
            Assert.Equal("a<b &c>d", (string)loaded.Encrypted_Password);
        }
    }
}
