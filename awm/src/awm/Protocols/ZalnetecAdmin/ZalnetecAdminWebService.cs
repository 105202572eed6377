/*
 * Wraps the REST API of a remote administration server for the desktop client: login, web auth
 * token, keep-alive, logout, settings upload, error and log reports, plus a launcher self-update
 * download. Every API method except GetLauncherUpdate first fetches a new bearer token through
 * GetBearerToken, then sends one request and reads the response. The only shared state is the
 * server address given to the constructor, from which every URL is derived. On a non-OK status
 * most methods throw an exception built from the server's JSON error body, while SendKeepAlive
 * returns null and GetLauncherUpdate returns a text.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace zalnetec.awm.Protocols.ZalnetecAdmin
{
    /// <summary>
    /// Stellt Funktionen zur Kommunikation mit dem "ZalnetecAdmin" Service bereit. 
    /// </summary>
    public class ZalnetecAdminWebService
    {
        private readonly string server;
        /// <summary>
        /// A trailing slash is trimmed so the path joins cleanly, e.g. server "srv/" gives
        /// "srv/api/awm".
        /// </summary>
        private string ZalnetecAdminWebServiceBaseUrl => server.TrimEnd('/') + "/api/awm";
        /// <summary>
        /// These fixed credentials are sent only in the form body of the token request in
        /// GetBearerToken.
        /// </summary>
        private static string ZalnetecAdminUsername => "awm_desktop";
        private static string ZalnetecAdminPassword => "<password>";

        public ZalnetecAdminWebService(string server)
        {
            this.server = server;
        }

        /// <summary>
        /// No token is cached, so each public call costs an extra round trip. The Replace turns
        /// "srv/api/awm" into "srv/api", so the token endpoint is "srv/api/getsecuretoken". Returns
        /// null if the OK body holds no parsable token; any other status throws.
        /// </summary>
        private string GetBearerToken()
        {
            var client = new RestClient(ZalnetecAdminWebServiceBaseUrl.Replace("/awm", "") + "/getsecuretoken");
            var request = new RestRequest(Method.POST);
            request.AddHeader("cache-control", "no-cache");
            request.AddHeader("content-type", "application/x-www-form-urlencoded");
            request.AddParameter("application/x-www-form-urlencoded", $"grant_type=password&username={ZalnetecAdminUsername}&password={ZalnetecAdminPassword}", ParameterType.RequestBody);
            var response = client.Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var result = JsonConvert.DeserializeObject<AuthenticationResult>(response.Content);
                return result?.access_token;
            }
            else
            {
                throw new Exception("Die Anmeldung am Verwaltungsserver (admin.verwaltung.example) ist fehlgeschlagen");
            }
        }

        /// <summary>
        /// Only builds the exception; callers decide to throw it. An empty or non-JSON-object body
        /// deserializes to null and yields the generic message.
        /// </summary>
        private Exception ErrorResponse(string content)
        {
            var errorResult = JsonConvert.DeserializeObject<ErrorResponse>(content);
            return errorResult != null ? new Exception(errorResult.Message) : new Exception("Unbekannter Fehler, keine Antwort vom Server");
        }

        public LoginResponse Login(string customer, string username, string password, string machineName, string windowsUsername, string version)
        {
            var token = GetBearerToken();
            var client = new RestClient(ZalnetecAdminWebServiceBaseUrl);
            // On a 32-bit OS the machine name gets a suffix, e.g. "PC1" is sent as "PC1-x86"; on
            // 64-bit it is sent unchanged.
            var request = new RestRequest("login", Method.GET)
                .AddParameter("customer", customer)
                .AddParameter("username", username)
                .AddParameter("password", password)
                .AddParameter("machineName", machineName + (Environment.Is64BitOperatingSystem ? string.Empty : "-x86"))
                .AddParameter("windowsUsername", windowsUsername)
                .AddParameter("version", version);
            request.AddHeader("authorization", "Bearer " + token);
            var response = client.Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<LoginResponse>(response.Content);
            }

            throw ErrorResponse(response.Content);
        }


        public string GetAuthTokenForWebAccess(string customer, string username)
        {
            var token = GetBearerToken();

            // The "-web" suffix targets a separate endpoint, giving "srv/api/awm-web/auth-token".
            var client = new RestClient(ZalnetecAdminWebServiceBaseUrl+"-web");
            var request = new RestRequest("auth-token", Method.GET)
                .AddParameter("customer", customer)
                .AddParameter("username", username);
            request.AddHeader("authorization", "Bearer " + token);
            var response = client.Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // The body is a JSON string literal, so it is deserialized to strip the quotes and
                // escapes.
                return JsonConvert.DeserializeObject<string>(response.Content);
            }

            throw new Exception(JsonConvert.DeserializeObject<ErrorResponse>(response.Content).Message);
        }

        public List<string> SendKeepAlive(string customer, string username, string sessionToken)
        {
            var token = GetBearerToken();
            var client = new RestClient(ZalnetecAdminWebServiceBaseUrl);
            var request = new RestRequest("keepalive", Method.GET)
                .AddParameter("customer", customer)
                .AddParameter("username", username)
                .AddParameter("sessionToken", sessionToken);
            request.AddHeader("authorization", "Bearer " + token);
            var response = client.Execute(request);
            // Unlike the other calls, a failed keep-alive does not throw; callers get null and
            // must check for it.
            if (response.StatusCode == HttpStatusCode.OK)
                return JsonConvert.DeserializeObject<List<string>>(response.Content);
            return null;
        }

        public void Logout(string sessionToken)
        {
            var token = GetBearerToken();
            var client = new RestClient(ZalnetecAdminWebServiceBaseUrl);
            var request = new RestRequest("logout", Method.GET)
                .AddParameter("SessionToken", sessionToken);
            request.AddHeader("authorization", "Bearer " + token);
            var response = client.Execute(request);
            if (response.StatusCode != HttpStatusCode.OK)
                throw ErrorResponse(response.Content);
        }

        public void SaveRemoteSettings(string customer, string username, string settings)
        {
            var token = GetBearerToken();
            var client = new RestClient(ZalnetecAdminWebServiceBaseUrl);
            var request = new RestRequest("settings", Method.POST)
                .AddParameter("customer", customer, ParameterType.QueryString)
                .AddParameter("username", username, ParameterType.QueryString)
                .AddParameter("settings", JsonConvert.SerializeObject(settings), ParameterType.RequestBody);
            request.AddHeader("authorization", "Bearer " + token);
            var response = client.Execute(request);
            if (response.StatusCode != HttpStatusCode.OK)
                throw ErrorResponse(response.Content);
        }

        /// <summary>
        /// Needs no bearer token. The URL becomes "srv/api/software-update/get-update?...". The zip
        /// is written under a relative name, so it lands in the current working directory. An empty
        /// download means no update is applied and the zip is just removed. Returns "OK" on
        /// success, or an error text instead of throwing for web errors.
        /// </summary>
        public string GetLauncherUpdate(string installedVersion)
        {
            const string zipFilename = "awm-launcher.zip";
            using (var client = new WebClient())
            {
                try
                {
                    client.DownloadFile(string.Format(ZalnetecAdminWebServiceBaseUrl.Replace("/awm", "/software-update/") + "get-update?application={0}&currentVersionString={1}", "awm-launcher-client", installedVersion), zipFilename);
                    if (File.Exists(zipFilename))
                    {
                        if (new FileInfo(zipFilename).Length > 0)
                        {
                            // Alte awm-launcher Dateien entfernen und neue entpacken
                            if (File.Exists("awm-launcher.exe"))
                                File.Delete("awm-launcher.exe");
                            // The old launcher files are deleted first because
                            // ZipFile.ExtractToDirectory throws when a target file already exists.
                            if (File.Exists("awm-launcher.exe.config"))
                                File.Delete("awm-launcher.exe.config");
                            if (File.Exists("awm-launcher.pdb"))
                                File.Delete("awm-launcher.pdb");
                            // Extraction goes to the folder of the running assembly, while the
                            // deletions above use paths relative to the working directory.
                            ZipFile.ExtractToDirectory(zipFilename, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                        }
                        // Zip-File wieder löschen
                        File.Delete(zipFilename);
                    }
                }
                catch (WebException wex)
                {
                    // A WebException with a response returns the server's body text; without one
                    // it returns message and stack trace. Other exceptions, such as IO errors
                    // during extraction, are not caught here.
                    if (wex.Response != null)
                    {
                        using (var reader = new StreamReader(wex.Response.GetResponseStream()))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                    else
                        return wex.Message + Environment.NewLine + wex.StackTrace;
                }
            }
            return "OK";
        }

        public void SendErrorReport(string customer, string username, string errorMessage)
        {
            // The report carries the running assembly's version and the local time of the call.
            var errorReport = new ErrorReport
            {
                ApplicationVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                Customer = customer, 
                Error = errorMessage,
                Time = DateTime.Now,
                Username = username
            };

            var token = GetBearerToken();
            var client = new RestClient(ZalnetecAdminWebServiceBaseUrl);
            var request = new RestRequest("error", Method.POST)
                .AddParameter("report", JsonConvert.SerializeObject(errorReport), ParameterType.RequestBody);
            request.AddHeader("authorization", "Bearer " + token);
            var response = client.Execute(request);
            if (response.StatusCode != HttpStatusCode.OK)
                throw ErrorResponse(response.Content);
        }

        public void SendLogFile(string customer, string username, byte[] zippedLogFiles)
        {
            var token = GetBearerToken();
            var client = new RestClient(ZalnetecAdminWebServiceBaseUrl);
            var request = new RestRequest("log", Method.POST)
                .AddParameter("customer", customer, ParameterType.QueryString)
                .AddParameter("username", username, ParameterType.QueryString)
                .AddParameter("log-files", zippedLogFiles, ParameterType.RequestBody);
            request.AddHeader("authorization", "Bearer " + token);
            var response = client.Execute(request);
            if (response.StatusCode != HttpStatusCode.OK)
                throw ErrorResponse(response.Content);
        }

        /// <summary>
        /// Property names match the standard OAuth2 token response fields so Json.NET maps them
        /// directly; only access_token is read.
        /// </summary>
        private class AuthenticationResult
        {
            public string access_token { get; set; }
            public string token_type { get; set; }
            public int expires_in { get; set; }
        }

    }

    /// <summary>
    /// Deserialized from the OK body of Login; SessionToken is what SendKeepAlive and Logout later
    /// take.
    /// </summary>
    public class LoginResponse
    {
        public string SessionToken { get; set; }
        public string Settings { get; set; }
        public bool IsAdmin { get; set; }
        public List<string> Uac { get; set; }
        public DatabaseAccess DatabaseAccess { get; set; }
    }

}
