/*
 * Routes JSON method calls to worker servers listed in an XML file, whose path is given by the
 * RedirectConfig app setting. The static constructor loads that file into three tables: workers by
 * URL, workers by group id, and worker lists by method name. TryGetRedirect picks the healthiest
 * worker for a method. Redirect then proxies the request to that worker asynchronously, rewriting
 * the URL and re-encoding the auth token. It completes the caller's ThreadResult on every path.
 * The tables are rebuilt and read under lockobj.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web;
using System.Xml;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Diagnostics;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public static class JSONRedirects
    {
        const String Config = "RedirectConfig";
        static String ConfigPath;
        /// <summary>
        /// Keyed by URL, so a server listed more than once maps to a single WorkerServer.
        /// </summary>
        static Dictionary<string, WorkerServer> ServersByUrl;
        static Dictionary<String, List<WorkerServer>> ServersByGroupId;
        /// <summary>
        /// Each method name maps to the list object of its server group, so methods that share a
        /// group also share one list.
        /// </summary>
        static Dictionary<String, List<WorkerServer>> ServersByMethodName;
        static Object lockobj = new object();

        static JSONRedirects()
        {
            // Without the app setting the tables stay null, and TryGetRedirect then reports no
            // redirect for every method.
            if (ConfigurationManager.AppSettings[Config] != null)
            {
                ConfigPath = Path.Combine(HttpRuntime.AppDomainAppPath, ConfigurationManager.AppSettings[Config]);
                BuildTables();
            }
            else
                GeoStreamSettings.GeoStreamLog.Info("No {0} key found in web.config", Config);
        }

        static void BuildTables()
        {
            lock (lockobj)
            {
                if (File.Exists(ConfigPath))
                {
                    XmlDocument configDoc = new XmlDocument();
                    // With no resolver, external DTDs and entities in the config file are not
                    // fetched.
                    configDoc.XmlResolver = null;
                    configDoc.Load(ConfigPath);

                    // The order matters: BuildServerGroups looks up the group ids that
                    // BuildWorkerServers fills in.
                    BuildWorkerServers(configDoc);
                    BuildServerGroups(configDoc);
                }
                else
                {
                    GeoStreamSettings.GeoStreamLog.Error("Could not find {0}, {1}", Config, ConfigPath);
                }
            }
        }

        static void BuildWorkerServers(XmlDocument configDoc)
        {
            ServersByUrl = new Dictionary<String, WorkerServer>();
            ServersByGroupId = new Dictionary<String, List<WorkerServer>>();

            foreach (XmlElement serverNode in configDoc.SelectNodes("Redirect/Servers/Server"))
            {
                String url = serverNode.GetAttribute("url");
                WorkerServer worker;
                // A repeated Server element reuses the existing worker. Its MemberOf groups add to
                // the groups it already has.
                if (!ServersByUrl.TryGetValue(url, out worker))
                {
                    worker = new WorkerServer(url);
                    ServersByUrl.Add(url, worker);
                }
                AddServersToGroups(worker, serverNode.SelectNodes("MemberOf"));
            }
        }

        /// <summary>
        /// The group list is created on its first use. A server listed twice in one group is added
        /// to that group twice.
        /// </summary>
        static void AddServersToGroups(WorkerServer server, XmlNodeList groups)
        {
            foreach (XmlElement groupNode in groups)
            {
                String groupId = groupNode.GetAttribute("groupId");
                List<WorkerServer> servers;
                if (!ServersByGroupId.TryGetValue(groupId, out servers))
                {
                    servers = new List<WorkerServer>();
                    ServersByGroupId.Add(groupId, servers);
                }
                servers.Add(server);
            }
        }

        static void BuildServerGroups(XmlDocument configDoc)
        {
            ServersByMethodName = new Dictionary<String, List<WorkerServer>>();
            foreach (XmlElement methodNode in configDoc.SelectNodes("Redirect/Method"))
            {
                String name = methodNode.GetAttribute("name");
                String serverGroupId = methodNode.GetAttribute("serverGroupId");
                List<WorkerServer> servers;
                if (ServersByGroupId.TryGetValue(serverGroupId, out servers))
                {
                    // Dictionary.Add throws on a repeated method name, which stops the rest of the
                    // build.
                    ServersByMethodName.Add(name, servers);
                }
                else
                {
                    // A method whose group is unknown is logged and skipped, so it has no
                    // redirect.
                    GeoStreamSettings.GeoStreamLog.Error("serverGroupId {0} referenced by method {1} does not exist", serverGroupId, name);
                }
            }
        }

        public static Boolean TryGetRedirect(String methodName, out WorkerServer server)
        {
            lock (lockobj)
            {
                List<WorkerServer> servers;
                if (ServersByMethodName == null || !ServersByMethodName.TryGetValue(methodName, out servers))
                {
                    server = null;
                    return false;
                }
                // The choice of worker is left entirely to WorkerServer.GetHealthiestServer for
                // the method's group.
                server = WorkerServer.GetHealthiestServer(servers);
                return true;
            }
        }

        /// <summary>
        /// Starts the proxied request and returns without waiting for the response. result.Done is
        /// called in the callback, or in the catch block if starting fails.
        /// </summary>
        public static void Redirect(ThreadResult result, WorkerServer server, String methodName, Stream requestStream, HttpRequest request, HttpResponse response, ILogger logger)
        {
            String redirectUrl = GetRedirectUrl(server, methodName, request);
            HttpRequestProxy proxy = new HttpRequestProxy();
            try
            {
                // The request is counted as sent before it starts. OnSuccessfulResponse runs only
                // when EndRedirect returns without throwing.
                server.OnRequestSent();
                proxy.BeginRedirect(redirectUrl, requestStream, request, response, logger, delegate(IAsyncResult ar)
                {
                    try
                    {
                        proxy.EndRedirect(ar);
                        server.OnSuccessfulResponse();
                    }
                    catch (Exception callbackEx)
                    {
                        logger.LogException(callbackEx);
                    }
                    finally
                    {
                        // Done runs even when EndRedirect throws. ThreadResult.Done returns early
                        // once the result is complete, so a repeated call has no effect.
                        result.Done();
                    }
                });
            }
            catch (Exception ex)
            {
                logger.LogException(ex);
                // This path runs only if building the URL or starting the redirect throws. The
                // client gets a 500 status and a short text body.
                response.StatusCode = 500;
                using (StreamWriter writer = new StreamWriter(response.OutputStream))
                {
                    writer.Write("The server failed to process the request. Please try again.");
                    writer.Flush();
                }
                result.Done();
            }
        }

        static String GetRedirectUrl(WorkerServer server, String methodName, HttpRequest request)
        {
            String url = server.Url;

            // A URL starting with "/" is taken as a path on this host.
            if (url.StartsWith("/"))
            {
                url = "http://" + GetLocalHost(request) + url;
            }
            // Only one trailing slash is trimmed, because the format below adds its own "/" before
            // the path.
            if (url.EndsWith("/"))
            {
                url = url.Substring(0, url.Length - 1);
            }

            String RequestPath = request.RawUrl;
            // The application prefix is removed so the worker gets the path relative to the
            // application.
            if (RequestPath.StartsWith(request.ApplicationPath))
            {
                RequestPath = RequestPath.Substring(request.ApplicationPath.Length);
            }
            Int32 i = RequestPath.IndexOf('?');
            String path = i == -1 ? RequestPath : RequestPath.Substring(0, i);

            List<String> queryParts = new List<String>();
            String auth;
            // Each query value is URL-encoded again. The incoming "a" token is dropped here and
            // replaced below by the re-encoded token.
            foreach (String key in request.QueryString)
            {
                if (key == "a")
                {
                    continue;
                }
                String value = request.QueryString[key];
                queryParts.Add(String.Format("{0}={1}", key, HttpUtility.UrlEncode(value)));
            }
            auth = GetAuth(request);
            // When no token was supplied, GetAuth returns an empty string and no "a" parameter is
            // sent.
            if (!String.IsNullOrEmpty(auth))
            {
              queryParts.Add(String.Format("a={0}", GetAuth(request)));
            }

            return String.Format("{0}/{1}?{2}", url, path, String.Join("&", queryParts.ToArray()));
        }

        /// <summary>
        /// Gives the address the request came in on. It falls back to "localhost" when IIS reports
        /// none and wraps a bare IPv6 address in brackets, e.g. "::1" becomes "[::1]", so it can
        /// sit in a URL.
        /// </summary>
        static string GetLocalHost(HttpRequest request)
        {
            String localAddr = request.ServerVariables["LOCAL_ADDR"];
            if (String.IsNullOrEmpty(localAddr))
            {
                return "localhost";
            }
            if (localAddr.Contains(":") && !localAddr.StartsWith("["))
            {
                return "[" + localAddr + "]";
            }
            return localAddr;
        }

        /// <summary>
        /// Reads the token from "a", or if that is missing from "auth_geostream". The token must
        /// parse as a Guid, and the codec is keyed by the ServerKey setting. The decrypted record
        /// keeps its Id and Timestamp, but its IP range is replaced by one built from
        /// IPAddress.None and 0, before it is encrypted again.
        /// </summary>
        static string GetAuth(HttpRequest request)
        {
            AuthTokenCodec codec = new AuthTokenCodec(ConfigurationManager.AppSettings["ServerKey"]);
            var authString = request["a"] ?? request["auth_geostream"];

            if (String.IsNullOrEmpty(authString))
            {
                return string.Empty;
            }
            ActivityRecord token = codec.DecryptToken(new Guid(authString));
            ActivityRecord token1 = new ActivityRecord(token.Id, new IPRange(System.Net.IPAddress.None, 0), token.Timestamp);
            return codec.EncryptToken(token1).ToString();
        }

        /// <summary>
        /// Returns a fresh copy keyed by URL, so callers can enumerate it without holding lockobj.
        /// It is empty when no tables were built.
        /// </summary>
        public static Dictionary<String, Int32> GetNetworkUnhealthiness()
        {
            Dictionary<String, Int32> dict = new Dictionary<String, Int32>();
            if (ServersByUrl != null)
            {
                lock (lockobj)
                {
                    foreach (WorkerServer worker in ServersByUrl.Values)
                    {
                        dict.Add(worker.Url, worker.Unhealthiness);
                    }
                }
            }
            return dict;
        }
    }
}
