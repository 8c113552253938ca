/*
 * Points the navigation client at a local TCP listener through an environment setting, calls
 * Class1.Test, and checks the single line the host would receive.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using KonvBririZaToolbox;
using KonvBririZaToolbox.Bolig4Integration;
using Xunit;

namespace Toolbox.Tests
{
    public class NavigationTests
    {
        [Fact]
        public void TestSendsNavigationRequestToHost()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                Environment.SetEnvironmentVariable(Win32Client.PortSetting, ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
                // Accepting starts before the call, so the client's connection is taken while Test
                // sends.
                var accepted = listener.AcceptTcpClientAsync();

                Class1.Test("42", "LejerForm", "Lejer");

                using (var client = accepted.Result)
                using (var reader = new StreamReader(client.GetStream()))
                    Assert.Equal("Command=Open;FormName=LejerForm;TableName=Lejer;RecordId=42;Key=;DbId=", reader.ReadLine());
            }
            finally
            {
                // Clearing the setting keeps later tests from using this stopped port.
                Environment.SetEnvironmentVariable(Win32Client.PortSetting, null);
                listener.Stop();
            }
        }
    }
}
