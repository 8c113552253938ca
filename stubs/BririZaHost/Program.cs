// Stand-in for the host application (the BririZa Delphi client), which is not rebuilt here.
// KonvBririZaToolbox.Bolig4Integration.Win32Client hands it navigation requests; this program
// receives them over TCP on this machine, at the port given as its argument or in the setting
// BRIRIZA_HOST_PORT, and prints each request on one line.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace BririZaHost
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = Convert.ToInt32(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("BRIRIZA_HOST_PORT"));
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("BririZaHost listening on port " + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        Console.WriteLine(line);
                }
            }
        }
    }
}
