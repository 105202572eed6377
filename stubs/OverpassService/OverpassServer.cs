// Stand-in of the Overpass API service (its interpreter endpoint): a small HttpListener server on
// 127.0.0.1 that answers Overpass QL queries (POST form field "data" or GET ?data=) in JSON from
// the elements of one OSM XML file. Parse errors answer 400 with the error text, as the service does.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace OverpassService
{
    public sealed class OverpassServer : IDisposable
    {
        private readonly OverpassDatabase _database;
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>The interpreter address, e.g. http://127.0.0.1:PORT/api/interpreter.</summary>
        public Uri Url { get; private set; }

        public OverpassServer(string osmXml)
        {
            _database = new OverpassDatabase(osmXml);
        }

        /// <summary>Starts listening on 127.0.0.1; port 0 takes a free port.</summary>
        public Uri Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Url = new Uri($"http://127.0.0.1:{port}/api/interpreter");
            new Thread(Serve) { IsBackground = true }.Start();
            return Url;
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

                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string query = context.Request.QueryString["data"];
            if (context.Request.HttpMethod == "POST")
            {
                using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                query = HttpUtility.ParseQueryString(reader.ReadToEnd())["data"];
            }

            int status = 200;
            string body;
            try
            {
                if (string.IsNullOrWhiteSpace(query))
                {
                    throw new FormatException("Error: no query given (form field \"data\").");
                }
                body = new OverpassQuery(_database).Execute(query);
                context.Response.ContentType = "application/json";
            }
            catch (FormatException exception)
            {
                status = 400;
                body = exception.Message;
                context.Response.ContentType = "text/plain";
            }

            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>OverpassService.exe FILE.osm [PORT]: serves the file until Enter is pressed.</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: OverpassService FILE.osm [PORT]");
                return 1;
            }

            using var server = new OverpassServer(File.ReadAllText(args[0]));
            Console.WriteLine(server.Start(args.Length > 1 ? int.Parse(args[1]) : 0));
            Console.ReadLine();
            return 0;
        }
    }
}
