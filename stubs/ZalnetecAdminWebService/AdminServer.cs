// Stand-in of the admin web service (ZalnetecAdminWebService), the maker's sign-in service: a plain
// HttpListener server on 127.0.0.1 with the REST calls awm's client makes (token, login, keep-alive,
// logout, settings, launcher update, error reports, log upload, web auth token). Its login accepts
// every customer and user and answers with the database access from its own settings, and a user without
// saved settings with the service addresses from its own settings.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace ZalnetecAdminWebService
{
    /// <summary>The database access the login hands back.</summary>
    public class DatabaseAccess
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public string Database { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string AccessToken { get; set; }
    }

    /// <summary>The service addresses the login hands to a user without saved settings.</summary>
    public class ServiceAddresses
    {
        public string GeocodingWebServiceApi { get; set; }
        public string AwmWebServiceUrl { get; set; }
        public string AwmWebDownloadUrl { get; set; }
    }

    public sealed class AdminServer : StandIns.LoopbackServer
    {
        private readonly DatabaseAccess _access;
        private readonly string _newUserSettings;
        private readonly string _dataDirectory;
        private readonly bool _isAdmin;
        private readonly List<string> _uac;
        private readonly ConcurrentDictionary<string, bool> _tokens = new ConcurrentDictionary<string, bool>();
        /// <summary>session token -> (customer, username)</summary>
        private readonly ConcurrentDictionary<string, Tuple<string, string>> _sessions = new ConcurrentDictionary<string, Tuple<string, string>>();

        public AdminServer(string prefix, DatabaseAccess access, ServiceAddresses addresses, string dataDirectory, bool isAdmin, string uac) : base(prefix)
        {
            _access = access;
            // awm's settings (PrisatraLibraryConfiguration) holding only these addresses: the rest keeps awm's defaults
            _newUserSettings = new XElement("PrisatraLibraryConfiguration",
                new XElement("Maps", new XElement("GeocodingWebServiceApi", addresses.GeocodingWebServiceApi)),
                new XElement("Developer", new XElement("AwmWebDownloadUrl", addresses.AwmWebDownloadUrl), new XElement("AwmWebServiceUrl", addresses.AwmWebServiceUrl))).ToString();
            _dataDirectory = dataDirectory;
            _isAdmin = isAdmin;
            _uac = (uac ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim().ToLower()).ToList();
            Directory.CreateDirectory(_dataDirectory);
        }

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var query = request.QueryString;
            string path = request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
            int status = 200;
            object result = null;
            byte[] raw = null;
            try
            {
                if (path.EndsWith("/api/getsecuretoken"))
                {
                    string token = Guid.NewGuid().ToString("N");
                    _tokens[token] = true;
                    result = new { access_token = token, token_type = "bearer", expires_in = 86400 };
                }
                else if (!IsAuthorized(request))
                {
                    status = 401;
                    result = new { Message = "Authorization has been denied for this request." };
                }
                else if (path.EndsWith("/api/awm/login"))
                {
                    string customer = query["customer"], username = query["username"];
                    if (string.IsNullOrEmpty(customer) || string.IsNullOrEmpty(username))
                    {
                        throw new ArgumentException("Kunde und Benutzername müssen angegeben werden");
                    }
                    string session = Guid.NewGuid().ToString("N");
                    _sessions[session] = Tuple.Create(customer, username);
                    string settingsFile = SettingsFile(customer, username);
                    result = new
                    {
                        SessionToken = session,
                        Settings = File.Exists(settingsFile) ? File.ReadAllText(settingsFile, Encoding.UTF8) : _newUserSettings,
                        IsAdmin = _isAdmin,
                        Uac = _uac,
                        DatabaseAccess = _access
                    };
                }
                else if (path.EndsWith("/api/awm/keepalive"))
                {
                    if (!_sessions.TryGetValue(query["sessionToken"] ?? "", out var user))
                    {
                        status = 404;
                        result = new { Message = "Die Sitzung ist abgelaufen" };
                    }
                    else
                    {
                        // the other users of the same customer that are signed in now
                        result = _sessions.Values.Where(x => x.Item1 == user.Item1 && x.Item2 != user.Item2).Select(x => x.Item2).Distinct().ToList();
                    }
                }
                else if (path.EndsWith("/api/awm/logout"))
                {
                    _sessions.TryRemove(query["SessionToken"] ?? "", out _);
                }
                else if (path.EndsWith("/api/awm/settings"))
                {
                    string settings = JsonConvert.DeserializeObject<string>(ReadBody(request));
                    File.WriteAllText(SettingsFile(query["customer"], query["username"]), settings ?? "", Encoding.UTF8);
                }
                else if (path.EndsWith("/api/awm/error"))
                {
                    File.AppendAllText(Path.Combine(_dataDirectory, "error-reports.log"), ReadBody(request) + Environment.NewLine, Encoding.UTF8);
                }
                else if (path.EndsWith("/api/awm/log"))
                {
                    using (var file = File.Create(Path.Combine(_dataDirectory, $"logs_{Safe(query["customer"])}_{Safe(query["username"])}_{DateTime.Now.Ticks}.zip")))
                    {
                        request.InputStream.CopyTo(file);
                    }
                }
                else if (path.EndsWith("/api/software-update/get-update"))
                {
                    // no launcher update: an empty file
                    raw = new byte[0];
                }
                else if (path.EndsWith("/api/awm-web/auth-token"))
                {
                    result = Guid.NewGuid().ToString("N");
                }
                else
                {
                    status = 404;
                    result = new { Message = "Unbekannte Anfrage " + request.Url.AbsolutePath };
                }
            }
            catch (Exception ex)
            {
                status = 400;
                result = new { Message = ex.Message };
            }

            try
            {
                var response = context.Response;
                response.StatusCode = status;
                if (raw == null)
                {
                    raw = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
                    response.ContentType = "application/json; charset=utf-8";
                }
                else
                {
                    response.ContentType = "application/octet-stream";
                }
                response.ContentLength64 = raw.Length;
                response.OutputStream.Write(raw, 0, raw.Length);
                response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        private bool IsAuthorized(HttpListenerRequest request)
        {
            // the launcher update is downloaded without a token
            if (request.Url.AbsolutePath.ToLowerInvariant().Contains("/software-update/"))
            {
                return true;
            }
            string header = request.Headers["authorization"] ?? "";
            return header.StartsWith("Bearer ") && _tokens.ContainsKey(header.Substring(7));
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private string SettingsFile(string customer, string username)
        {
            return Path.Combine(_dataDirectory, $"settings_{Safe(customer)}_{Safe(username)}.xml");
        }

        private static string Safe(string name)
        {
            return string.Concat((name ?? "").Select(c => char.IsLetterOrDigit(c) ? c : '_'));
        }
    }
}
