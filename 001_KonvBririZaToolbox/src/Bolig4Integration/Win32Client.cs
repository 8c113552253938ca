using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace KonvBririZaToolbox.Bolig4Integration
{
    /// <summary>
    /// Hands a navigation request to the running host application (BririZa), which opens the
    /// record. The request goes as one line of text over TCP to the host on this machine, at the
    /// port named by the setting BRIRIZA_HOST_PORT (an environment variable). Without that setting
    /// no host is running and nothing is sent.
    /// </summary>
    public class Win32Client
    {
        public const string PortSetting = "BRIRIZA_HOST_PORT";

        public void SendNavigationData(NavigationData data)
        {
            var port = Environment.GetEnvironmentVariable(PortSetting);
            if (string.IsNullOrEmpty(port)) return;

            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, Convert.ToInt32(port));
                using (var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)))
                {
                    writer.WriteLine(data);
                }
            }
        }
    }

    /// <summary>
    /// What the host should do (Command), where (FormName, TableName) and on which record
    /// (RecordId, or Key as "selskab-ejendom-lejemaal-lejer"), in which database profile (DbId).
    /// </summary>
    public class NavigationData
    {
        public string Command { get; set; }
        public string FormName { get; set; }
        public int RecordId { get; set; }
        public string TableName { get; set; }
        public string Key { get; set; }
        public string DbId { get; set; }

        public override string ToString()
        {
            return "Command=" + Command + ";FormName=" + FormName + ";TableName=" + TableName + ";RecordId=" + RecordId + ";Key=" + Key + ";DbId=" + DbId;
        }
    }
}
