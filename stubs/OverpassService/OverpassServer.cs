// Stand-in of the Overpass API service (its interpreter endpoint): a small HttpListener server on
// 127.0.0.1 that answers Overpass QL queries (POST form field "data" or GET ?data=) in JSON from
// the elements of one OSM XML file. Parse errors answer 400 with the error text, as the service does.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;

namespace OverpassService
{
    public sealed class OverpassServer : StandIns.LoopbackServer
    {
        private readonly OverpassDatabase _database;

        /// <summary>The interpreter address, e.g. http://127.0.0.1:PORT/api/interpreter.</summary>
        public Uri Url { get; }

        /// <summary>Listens on 127.0.0.1 once started; port 0 takes a free port.</summary>
        public OverpassServer(string osmXml, int port = 0) : this(osmXml, $"http://127.0.0.1:{(port == 0 ? FreePort() : port)}/")
        {
        }

        private OverpassServer(string osmXml, string prefix) : base(prefix)
        {
            _database = new OverpassDatabase(osmXml);
            Url = new Uri(prefix + "api/interpreter");
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        protected override void Handle(HttpListenerContext context)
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

        /// <summary>OverpassService.exe FILE.osm [PORT]: serves the file until Enter is pressed.</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: OverpassService FILE.osm [PORT]");
                return 1;
            }

            using var server = new OverpassServer(File.ReadAllText(args[0]), args.Length > 1 ? int.Parse(args[1]) : 0);
            server.Start();
            Console.WriteLine(server.Url);
            Console.ReadLine();
            return 0;
        }
    }
}
