// Stand-in for the identity server that UsdServer.Login calls (registry value SERVERADDRESS): a plain
// HTTP server on 127.0.0.1 that answers the module-security call and grants a token to the one user
// name and password it was started with; anything else gets an error status.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace SignInStandIn
{
    /// <summary>
    /// One background thread answers requests until the listener closes. The module-security GET
    /// gets an empty JSON object. A password-grant form POST to the token path gets a new random
    /// bearer token lasting 3600 seconds when user and password match, and 400 invalid_grant
    /// otherwise. Anything else gets 404.
    /// </summary>
    public sealed class SignInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _user;
        private readonly string _password;

        public SignInServer(string user, string password, int port = 0)
        {
            _user = user;
            _password = password;
            Port = port != 0 ? port : FreePort();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; }

        public string Address => $"http://127.0.0.1:{Port}";

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                var request = context.Request;
                var path = request.Url.AbsolutePath.TrimEnd('/');
                var status = 404;
                var body = "";
                if (request.HttpMethod == "GET" && path == "/api/generelt/modulsikkerhed")
                {
                    status = 200;
                    body = "{}";
                }
                else if (request.HttpMethod == "POST" && path == "/identityserverservice/connect/token")
                {
                    NameValueCollection form;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                    var granted = form["grant_type"] == "password" && form["username"] == _user && form["password"] == _password;
                    status = granted ? 200 : 400;
                    body = granted
                        ? "{\"access_token\":\"" + Guid.NewGuid().ToString("N") + "\",\"token_type\":\"Bearer\",\"expires_in\":3600}"
                        : "{\"error\":\"invalid_grant\"}";
                }

                Console.WriteLine($"{request.HttpMethod} {path} -> {status}");
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        // SignInStandIn.exe --port N --user U --password P
        private static void Main(string[] args)
        {
            string Arg(string name, string fallback)
            {
                var i = Array.IndexOf(args, name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
            }

            using (var server = new SignInServer(Arg("--user", "sa"), Arg("--password", ""), int.Parse(Arg("--port", "0"))))
            {
                Console.WriteLine($"Sign-in stand-in listening on {server.Address}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
