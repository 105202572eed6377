/*
 * Finds a discovery server by sending a small JSON request over UDP and reading back the IP and
 * port of an HTTP data server, then queries that server for countries, vendors and repository file
 * entries. Every constructor runs DiscoverServer at once, so building an instance blocks and
 * throws if nobody answers. Each query builds a URL from the recorded endpoint, fetches and
 * tokenizes the JSON reply, and walks its "cmds" or "files" array through a handler delegate. File
 * entries become SimpleRepository instances, with paths optionally changed by a caller-supplied
 * rewriter and with failover directories kept only if they exist locally.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Zennetia.SyraLor.Serialization;
using static Zennetia.SyraLor.Internal.InternalJSONFormatter;

namespace Zennetia.SyraLor.Repositories
{
    public class RepositoryDiscoverer
    {
        /// <summary>
        /// Receives the filename sent by the server; returning null keeps the original filename.
        /// </summary>
        public delegate string PathRewriter(string path);
        /// <summary>
        /// DiscoverServer clears the endpoint before trying, so after a failed rediscovery this
        /// reports false and every query method returns null.
        /// </summary>
        public bool ServerFound { get { return _discoveryServerEndPoint != null; } }
        private delegate void FileHandler(JSONObject file);
        private delegate void CommandHandler(string cmd);

        /// <summary>
        /// The HTTP endpoint comes from the "ip" and "port" fields of the discovery reply, not from
        /// the address the UDP reply arrived from.
        /// </summary>
        private IPEndPoint _discoveryServerEndPoint;
        private PathRewriter _pathRewriter;
        /// <summary>
        /// Default discovery target, used unless the address-and-port constructors replace these
        /// two fields before discovery runs.
        /// </summary>
        private IPAddress _discoveryIPAddress = IPAddress.Parse("224.1.0.1");
        private int _discoveryPort = 7891;

        /// <summary>
        /// Throws ApplicationException when no discovery reply arrives, so a discoverer that
        /// constructs successfully always has ServerFound true.
        /// </summary>
        public RepositoryDiscoverer()
        {
            DiscoverServer();
        }

        /// <summary>
        /// The rewriter is stored after discovery has finished; only CreateRepository reads it.
        /// </summary>
        public RepositoryDiscoverer(PathRewriter pathRewriter)
            : this()
        {
            _pathRewriter = pathRewriter;
        }

        /// <summary>
        /// The fields are assigned before DiscoverServer so that the request goes to the given
        /// address and port.
        /// </summary>
        public RepositoryDiscoverer(IPAddress ipAddress, int udpPort)
        {
            _discoveryIPAddress = ipAddress;
            _discoveryPort = udpPort;
            DiscoverServer();
        }

        public RepositoryDiscoverer(IPAddress ipAddress, int udpPort, PathRewriter pathRewriter)
            : this(ipAddress, udpPort)
        {
            _pathRewriter = pathRewriter;
        }

        public Country[] ListCountries()
        {
            if (!ServerFound)
                return null;

            var url = string.Format("http://{0}:{1}/data/country/", _discoveryServerEndPoint.Address, _discoveryServerEndPoint.Port);

            var countries = new List<Country>();

            // Enum.Parse ignores case here, but a name matching no Country member throws and
            // aborts the whole listing.
            GetCommands(GetResponseJSONObject(url), (string cmd) => countries.Add((Country) System.Enum.Parse(typeof (Country), cmd, true)));
            return countries.ToArray();
        }

        public string[] ListVendors()
        {
            if (!ServerFound)
                return null;

            var url = string.Format("http://{0}:{1}/data/vendor/", _discoveryServerEndPoint.Address, _discoveryServerEndPoint.Port);

            var vendors = new List<string>();

            GetCommands(GetResponseJSONObject(url), (string cmd) => vendors.Add(cmd));
            return vendors.ToArray();
        }

        /// <summary>
        /// A null vendor keeps every entry; otherwise the match ignores case because both sides are
        /// lowercased before comparing.
        /// </summary>
        public LocalRepository[] FindGlobal(string vendor)
        {
            if (!ServerFound)
                return null;

            var url = string.Format("http://{0}:{1}/data/global/", _discoveryServerEndPoint.Address, _discoveryServerEndPoint.Port);

            var repos = new List<LocalRepository>();

            ProcessFiles(GetResponseJSONObject(url), (file) =>
                             {
                                 if (vendor != null)
                                 {
                                     if (file["vendor"].ToString().ToLower() == vendor.ToLower())
                                         repos.Add(CreateRepository(file));
                                 }
                                 else
                                 {
                                     repos.Add(CreateRepository(file));
                                 }
                             });

            return repos.ToArray();
        }

        public LocalRepository[] FindGlobal()
        {
            if (!ServerFound)
                return null;

            var url = string.Format("http://{0}:{1}/data/global/", _discoveryServerEndPoint.Address, _discoveryServerEndPoint.Port);

            var repos = new List<LocalRepository>();

            ProcessFiles(GetResponseJSONObject(url), (file) => repos.Add(CreateRepository(file)));
            return repos.ToArray();
        }

        public LocalRepository[] FindData(Country country, string vendor)
        {
            if (!ServerFound)
                return null;

            // The enum value is formatted by its name into the URL path.
            var url = string.Format("http://{0}:{1}/data/country/{2}/",
                        _discoveryServerEndPoint.Address, _discoveryServerEndPoint.Port, country);

            var repos = new List<LocalRepository>();

            ProcessFiles(GetResponseJSONObject(url),
                            (file) =>
                                {
                                    if (vendor != null)
                                    {
                                        if (file["vendor"].ToString().ToLower() == vendor.ToLower())
                                            repos.Add(CreateRepository(file));
                                    }
                                    else
                                    {
                                        repos.Add(CreateRepository(file));
                                    }
                                });

            return repos.ToArray();
        }

        public LocalRepository[] FindData(Country country)
        {
            if (!ServerFound)
                return null;

            var url = string.Format("http://{0}:{1}/data/country/{2}/",
                        _discoveryServerEndPoint.Address, _discoveryServerEndPoint.Port, country);

            var repos = new List<LocalRepository>();

            ProcessFiles(GetResponseJSONObject(url), (file) => repos.Add(CreateRepository(file)));

            return repos.ToArray();
        }

        public LocalRepository[] FindData(string vendor)
        {
            if (!ServerFound)
                return null;

            // The vendor string goes into the path without escaping.
            var url = string.Format("http://{0}:{1}/data/vendor/{2}/",
                        _discoveryServerEndPoint.Address, _discoveryServerEndPoint.Port, vendor);

            var repos = new List<LocalRepository>();

            ProcessFiles(GetResponseJSONObject(url), (file) => repos.Add(CreateRepository(file)));

            return repos.ToArray();
        }

        /// <summary>
        /// Runs synchronously and disposes the response and its stream; the cast throws if the
        /// top-level JSON value is not an object.
        /// </summary>
        private static JSONObject GetResponseJSONObject(string uri)
        {
            var request = WebRequest.Create(uri);
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                return (JSONObject) global::Zennetia.SyraLor.Internal.InternalJSONFormatter.JSONTokenizer.Tokenize(stream);
            }
        }

        public void DiscoverServer()
        {
            _discoveryServerEndPoint = null;
            var foundServer = false;
            MemoryStream jsonStream = null;

            // Try to discover local servers
            var udpClients = CreateUdpClients();

            foreach (UdpClient udpClient in udpClients)
            {
                // Receive throws SocketException after one second without a reply, which the loop
                // below catches, so each client can wait up to about ten seconds before the next
                // is tried.
                udpClient.Client.ReceiveTimeout = 1000;
                udpClient.Client.EnableBroadcast = true;
                jsonStream = new MemoryStream();
                var writer = new StreamWriter(jsonStream);
                // The request text uses single-quoted JSON; the server is expected to accept that
                // form.
                writer.Write("{'request' : 'discover_server'}");
                writer.Flush();

                // Send the request several times in case the packets are lost.
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        // jsonStream still holds only the request bytes on each attempt, because
                        // it is replaced only after a successful Receive, which then exits the
                        // loop.
                        udpClient.Send(jsonStream.ToArray(), (int) jsonStream.Length, new IPEndPoint(_discoveryIPAddress, _discoveryPort));

                        var endpoint = new IPEndPoint(IPAddress.Any, 0);
                        var responseBuffer = udpClient.Receive(ref endpoint);
                        // The reply replaces the request stream so it can be tokenized after both
                        // loops; only the first datagram received, from any sender, is used.
                        jsonStream = new MemoryStream(responseBuffer);

                        foundServer = true;
                        break;
                    }
                    catch (SocketException)
                    {
                    }
                }

                // Stops at the first client that got a reply, so later interfaces are never tried.
                if (foundServer) break;
            }

            if (!foundServer) throw new System.ApplicationException("Could not find server hosting discovery service");

            var result = JSONTokenizer.Tokenize(jsonStream);
            var jsonResponse = (JSONObject) result;
            // Parse failures or missing fields throw here, leaving the endpoint null and
            // ServerFound false.
            _discoveryServerEndPoint = new IPEndPoint(IPAddress.Parse(jsonResponse["ip"].ToString()),
                                                        int.Parse(jsonResponse["port"].ToString()));
        }

        /// <summary>
        /// One client bound by the system plus one bound to each IPv4 address of this host on an
        /// ephemeral port, so the request is sent out from each local interface in turn.
        /// </summary>
        private static List<UdpClient> CreateUdpClients()
        {
            var udpClients = new List<UdpClient>();

            udpClients.Add(new UdpClient());

            // Create multiple udp client to make sure we get a response.
            var hostname = Dns.GetHostName();

            var hostInformation = Dns.GetHostEntry(hostname);

            foreach (var ipAddr in hostInformation.AddressList)
            {
                if (ipAddr.AddressFamily == AddressFamily.InterNetwork)
                    udpClients.Add(new UdpClient(new IPEndPoint(ipAddr, 0)));
            }
            return udpClients;
        }

        /// <summary>
        /// If the key is missing or its value is not a JSONArray, the handler never runs and the
        /// caller returns an empty array; each element is cast to string, so a non-string element
        /// throws.
        /// </summary>
        private static void GetCommands(JSONObject response, CommandHandler iterator)
        {
            if(response.ContainsKey("cmds"))
            {
                var cmds = response["cmds"] as JSONArray;
                if (cmds == null) return;
                foreach(string cmd in cmds)
                {
                    iterator(cmd);
                }
            }
        }

        /// <summary>
        /// Same pattern as GetCommands for the "files" key, with each element cast to JSONObject.
        /// </summary>
        private static void ProcessFiles(JSONObject response, FileHandler iterator)
        {
            if (response.ContainsKey("files"))
            {
                var files = response["files"] as JSONArray;
                if(files == null) return;
                foreach (JSONObject file in files)
                {
                    iterator(file);
                }
            }
        }

        /// <summary>
        /// Rewriting happens before the failover check, so the primary directory below comes from
        /// the rewritten path.
        /// </summary>
        private SimpleRepository CreateRepository(JSONObject file)
        {
            var filename = file["filename"].ToString();

            if (_pathRewriter != null)
            {
                var rewrittenPath = _pathRewriter(filename);
                if (rewrittenPath != null) filename = rewrittenPath;
            }

            if (file.ContainsKey("failOverDirectories"))
            {
                var failoverDirectories = (JSONArray)file["failOverDirectories"];
                // The primary file's own directory is always first; listed failover directories
                // follow in server order, and any that do not exist on this machine are dropped.
                var fi = new System.IO.FileInfo(filename);
                var directories = new List<string>();
                directories.Add(fi.Directory.FullName);

                foreach (string dir in failoverDirectories)
                {
                    if (System.IO.Directory.Exists(dir))
                    {
                        directories.Add(dir);
                    }
                }

                // The second argument scales with the directory count: a primary plus two existing
                // failovers gives 3 directories and 3 * 3 = 9; 300 is passed unchanged.
                return SimpleRepository.CreateFailoverRepository(fi.Name, System.Convert.ToUInt32(directories.Count) * 3, 300, directories.ToArray());
            }
            else
            {
                return new SimpleRepository(filename);
            }
        }
    }
}
