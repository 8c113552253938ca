// Stand-in for a printer and the CUPS print server in front of it: a plain IPP-over-HTTP server on
// 127.0.0.1 with one PostScript printer, answering what libcups asks when Mono's System.Drawing.Printing
// lists printers, reads the printer's PPD and prints. Clients find it through CUPS_SERVER=127.0.0.1:PORT.
// Each job's document is stored as a file in the folder it was given, and one line per job is printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PrinterStandIn
{
    /// <summary>
    /// Serves IPP over HTTP on the loopback address. Each accepted connection gets its own
    /// background thread, which reads requests one after another on that connection. A GET of the
    /// printer's PPD gets the fixed text. POSTs are parsed by Ipp, which answers printer queries
    /// with Printer's attributes and tracks each job's title in _titles from Create-Job until
    /// Send-Document appends the document to job-N.ps in the folder. Job numbers come from an
    /// Interlocked counter shared by all connection threads, which is why _titles is locked around
    /// every use.
    /// </summary>
    public sealed class PrinterServer : IDisposable
    {
        public const string PrinterName = "StandIn";

        // The IPP operations libcups sends (RFC 8011 4.2 and 4.3, CUPS's own 0x4001/0x4002) and status codes.
        private const int CreateJob = 0x0005, SendDocument = 0x0006, GetPrinterAttributes = 0x000B,
            CupsGetDefault = 0x4001, CupsGetPrinters = 0x4002;
        private const int Ok = 0x0000, NotFound = 0x0406, NotSupported = 0x0501;

        // Delimiter and value tags (RFC 8010 3.5).
        private const byte OperationGroup = 0x01, JobGroup = 0x02, EndOfAttributes = 0x03, PrinterGroup = 0x04;
        private const byte Integer = 0x21, Boolean = 0x22, Enum = 0x23, Text = 0x41, Name = 0x42, Keyword = 0x44,
            Uri = 0x45, Charset = 0x47, Language = 0x48, MimeType = 0x49;

        private const string Ppd = @"*PPD-Adobe: ""4.3""
*FormatVersion: ""4.3""
*FileVersion: ""1.0""
*LanguageVersion: English
*LanguageEncoding: ISOLatin1
*PCFileName: ""STANDIN.PPD""
*Manufacturer: ""Stand-in""
*Product: ""(Stand-in)""
*ModelName: ""PostScript printer stand-in""
*ShortNickName: ""PostScript printer stand-in""
*NickName: ""PostScript printer stand-in""
*PSVersion: ""(3010.000) 0""
*LanguageLevel: ""3""
*ColorDevice: False
*DefaultColorSpace: Gray
*FileSystem: False
*Throughput: ""1""
*LandscapeOrientation: Plus90
*TTRasterizer: Type42
*OpenUI *PageSize/Media Size: PickOne
*OrderDependency: 10 AnySetup *PageSize
*DefaultPageSize: A4
*PageSize A4/A4: ""<</PageSize[595 842]/ImagingBBox null>>setpagedevice""
*PageSize Letter/US Letter: ""<</PageSize[612 792]/ImagingBBox null>>setpagedevice""
*CloseUI: *PageSize
*OpenUI *PageRegion: PickOne
*OrderDependency: 10 AnySetup *PageRegion
*DefaultPageRegion: A4
*PageRegion A4/A4: ""<</PageSize[595 842]/ImagingBBox null>>setpagedevice""
*PageRegion Letter/US Letter: ""<</PageSize[612 792]/ImagingBBox null>>setpagedevice""
*CloseUI: *PageRegion
*DefaultImageableArea: A4
*ImageableArea A4/A4: ""18 18 577 824""
*ImageableArea Letter/US Letter: ""18 18 594 774""
*DefaultPaperDimension: A4
*PaperDimension A4/A4: ""595 842""
*PaperDimension Letter/US Letter: ""612 792""
*DefaultResolution: 300dpi
";

        private readonly TcpListener _listener;
        private readonly string _folder;
        private readonly Dictionary<int, string> _titles = new Dictionary<int, string>();
        private int _lastJob;

        public PrinterServer(string folder, int port = 0)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get; }

        /// <summary>Where CUPS_SERVER must point.</summary>
        public string Address => $"127.0.0.1:{Port}";

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>Answers one connection's HTTP/1.1 requests until the client closes it.</summary>
        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    string line;
                    while ((line = ReadLine(stream)) != null)
                    {
                        var request = line.Split(' ');
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        string header;
                        while (!string.IsNullOrEmpty(header = ReadLine(stream)))
                        {
                            var colon = header.IndexOf(':');
                            headers[header.Substring(0, colon)] = header.Substring(colon + 1).Trim();
                        }
                        if (headers.TryGetValue("Expect", out var expect) && expect.StartsWith("100"))
                            Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                        var body = headers.TryGetValue("Transfer-Encoding", out var coding) && coding == "chunked"
                            ? ReadChunked(stream)
                            : ReadExactly(stream, headers.TryGetValue("Content-Length", out var length) ? int.Parse(length) : 0);
                        headers.TryGetValue("Host", out var host);
                        Respond(stream, request[0], request[1], host ?? Address, body);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private void Respond(Stream stream, string method, string path, string host, byte[] body)
        {
            var status = "404 Not Found";
            var type = "text/plain";
            var answer = new byte[0];
            // Any POST of eight bytes or more is handled as IPP whatever its path, while CUPS
            // serves IPP only on its own resource paths; shorter POSTs and every other GET get 404
            // here.
            if (method == "POST" && body.Length >= 8)
            {
                status = "200 OK";
                type = "application/ipp";
                answer = Ipp(body, host);
            }
            else if (method == "GET" && path == $"/printers/{PrinterName}.ppd")
            {
                status = "200 OK";
                type = "application/vnd.cups-ppd";
                answer = Encoding.ASCII.GetBytes(Ppd.Replace("\r\n", "\n"));
            }
            if (status.StartsWith("404")) Console.WriteLine($"{method} {path} -> {status}");
            Write(stream, Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Type: {type}\r\nContent-Length: {answer.Length}\r\n\r\n"));
            Write(stream, answer);
        }

        /// <summary>Answers one IPP request (RFC 8010: version, operation, request id, attribute groups, then the document).</summary>
        private byte[] Ipp(byte[] body, string host)
        {
            var operation = body[2] << 8 | body[3];
            var id = body[4] << 24 | body[5] << 16 | body[6] << 8 | body[7];
            var attributes = new Dictionary<string, byte[]>();
            var at = 8;
            while (at < body.Length && body[at] != EndOfAttributes)
            {
                var tag = body[at++];
                if (tag < 0x10) continue;
                var nameLength = body[at] << 8 | body[at + 1];
                var given = Encoding.UTF8.GetString(body, at + 2, nameLength);
                at += 2 + nameLength;
                var valueLength = body[at] << 8 | body[at + 1];
                var value = new byte[valueLength];
                Array.Copy(body, at + 2, value, 0, valueLength);
                at += 2 + valueLength;
                if (nameLength > 0 && !attributes.ContainsKey(given)) attributes[given] = value;
            }
            var document = new byte[Math.Max(0, body.Length - at - 1)];
            Array.Copy(body, body.Length - document.Length, document, 0, document.Length);

            var response = new MemoryStream();
            var status = Ok;
            switch (operation)
            {
                case CupsGetDefault:
                case CupsGetPrinters:
                // All three operations return the one printer with every attribute below, ignoring
                // requested-attributes and the printer URI, whereas CUPS filters by
                // requested-attributes and CUPS-Get-Printers lists every queue.
                case GetPrinterAttributes:
                    Group(response, PrinterGroup);
                    Printer(response, host);
                    break;
                case CreateJob:
                    var job = Interlocked.Increment(ref _lastJob);
                    lock (_titles) _titles[job] = attributes.TryGetValue("job-name", out var title) ? Encoding.UTF8.GetString(title) : "Untitled";
                    Job(response, host, job, 3);
                    break;
                case SendDocument:
                    var sent = attributes.TryGetValue("job-id", out var number) ? number[0] << 24 | number[1] << 16 | number[2] << 8 | number[3] : 0;
                    lock (_titles)
                        if (!_titles.ContainsKey(sent)) status = NotFound;
                    if (status != Ok) break;
                    var last = attributes.TryGetValue("last-document", out var flag) && flag[0] == 1;
                    Store(sent, document, last);
                    // The job goes from pending (3) straight to completed (9) once the document
                    // marked last arrives, and nothing is printed; in CUPS the job would pass
                    // through processing (5) while filters and a backend run.
                    Job(response, host, sent, last ? 9 : 3);
                    break;
                // Operations CUPS supports, such as Print-Job, Get-Jobs or Cancel-Job, get
                // server-error-operation-not-supported here.
                default:
                    Console.WriteLine($"IPP operation 0x{operation:X4} -> not supported");
                    status = NotSupported;
                    break;
            }

            var head = new MemoryStream();
            head.Write(new byte[] { 2, 0, (byte)(status >> 8), (byte)status, (byte)(id >> 24), (byte)(id >> 16), (byte)(id >> 8), (byte)id }, 0, 8);
            Group(head, OperationGroup);
            Attribute(head, Charset, "attributes-charset", "utf-8");
            Attribute(head, Language, "attributes-natural-language", "en");
            response.WriteTo(head);
            head.WriteByte(EndOfAttributes);
            return head.ToArray();
        }

        /// <summary>The printer's attributes that libcups reads for its destinations, PPD and jobs.</summary>
        private static void Printer(Stream response, string host)
        {
            Attribute(response, Name, "printer-name", PrinterName);
            Attribute(response, Uri, "printer-uri-supported", $"ipp://{host}/printers/{PrinterName}");
            Attribute(response, Uri, "device-uri", "file:///dev/null");
            Attribute(response, Text, "printer-info", "PostScript printer stand-in");
            Attribute(response, Text, "printer-make-and-model", "PostScript printer stand-in");
            Attribute(response, Enum, "printer-type", 0x4); // a local black-and-white printer
            Attribute(response, Enum, "printer-state", 3);
            Attribute(response, Keyword, "printer-state-reasons", "none");
            Attribute(response, Boolean, "printer-is-accepting-jobs", true);
            Attribute(response, MimeType, "document-format-supported", "application/postscript", "application/octet-stream");
        }

        private static void Job(Stream response, string host, int job, int state)
        {
            Group(response, JobGroup);
            Attribute(response, Integer, "job-id", job);
            Attribute(response, Uri, "job-uri", $"ipp://{host}/jobs/{job}");
            Attribute(response, Enum, "job-state", state);
            Attribute(response, Keyword, "job-state-reasons", state == 9 ? "job-completed-successfully" : "job-incoming");
        }

        /// <summary>Appends a document to its job's file; the last one completes the job.</summary>
        private void Store(int job, byte[] document, bool last)
        {
            var file = Path.Combine(_folder, $"job-{job}.ps");
            using (var output = new FileStream(file, FileMode.Append)) output.Write(document, 0, document.Length);
            if (!last) return;
            string title;
            lock (_titles) title = _titles[job];
            Console.WriteLine($"Job {job} \"{title}\": {new FileInfo(file).Length} bytes, {file}");
        }

        private static void Group(Stream stream, byte tag)
        {
            stream.WriteByte(tag);
        }

        /// <summary>One attribute with its values: the first carries the name, further ones an empty name (RFC 8010 3.1.4).</summary>
        private static void Attribute(Stream stream, byte tag, string name, params object[] values)
        {
            for (var i = 0; i < values.Length; i++)
            {
                var value = values[i];
                var bytes = value is int number ? new[] { (byte)(number >> 24), (byte)(number >> 16), (byte)(number >> 8), (byte)number }
                    : value is bool flag ? new[] { (byte)(flag ? 1 : 0) }
                    : Encoding.UTF8.GetBytes((string)value);
                var label = Encoding.UTF8.GetBytes(i == 0 ? name : "");
                stream.WriteByte(tag);
                stream.WriteByte((byte)(label.Length >> 8));
                stream.WriteByte((byte)label.Length);
                stream.Write(label, 0, label.Length);
                stream.WriteByte((byte)(bytes.Length >> 8));
                stream.WriteByte((byte)bytes.Length);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int c;
            while ((c = stream.ReadByte()) != '\n')
            {
                if (c < 0) return line.Length == 0 ? null : line.ToString();
                if (c != '\r') line.Append((char)c);
            }
            return line.ToString();
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var bytes = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(bytes, read, count - read)) == 0) throw new IOException("Connection closed");
            return bytes;
        }

        private static byte[] ReadChunked(Stream stream)
        {
            var body = new MemoryStream();
            int size;
            while ((size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0)
            {
                var chunk = ReadExactly(stream, size);
                body.Write(chunk, 0, size);
                ReadLine(stream);
            }
            while (!string.IsNullOrEmpty(ReadLine(stream))) { }
            return body.ToArray();
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        // PrinterStandIn.exe --port N --folder DIR
        private static void Main(string[] args)
        {
            string Arg(string name, string fallback)
            {
                var i = Array.IndexOf(args, name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
            }

            using (var server = new PrinterServer(Arg("--folder", "print-jobs"), int.Parse(Arg("--port", "0"))))
            {
                Console.WriteLine($"Printer stand-in {PrinterName} listening on {server.Address} (CUPS_SERVER={server.Address})");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
