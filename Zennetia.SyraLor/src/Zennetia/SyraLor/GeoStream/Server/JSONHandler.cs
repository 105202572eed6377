/*
 * Turns an HTTP request carrying a JSON-RPC call into a reflective call on one of this handler's
 * own attributed instance methods, then writes the result back as JSON or JSONP.
 * BeginProcessRequest reads the body, tokenizes it and deserializes it quickly. It then resolves
 * the target overload, authenticates, and either runs DoRequest inline for synchronous methods or
 * queues it on the worker pool. DoRequest deserializes fully and calls Invoke, which times the
 * call, arms cancellation and timeout watchdogs on the shared Runner, and maps the outcome to a
 * JSONResponse for WriteResponse. MultiCall nests several requests into one, run in sequence or on
 * a few pool threads with a shared cancellation token. Per-request state sits in instance fields
 * set by BeginProcessRequest and DoRequest, while the method lookup, attribute cache, outstanding
 * list and Runner are static and shared by every request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using System.Web.SessionState;

using NativeInterop;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.GeoFence;
using Zennetia.SyraLor.GeoStream.Authentication;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Mapping.VectorStyles;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Routing;
using CancellationToken = Zennetia.SyraLor.Concurrency.CancellationToken;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Only the asynchronous handler path is used. IRequiresSessionState makes ASP.NET supply the
    /// Session that BeginProcessRequest stores. Method lookup keys on GetType(), so attributed
    /// methods declared on a derived handler are callable as well.
    /// </summary>
    public class JSONHandler : IHttpAsyncHandler, IRequiresSessionState
    {
        #region MethodDictionaries
        /// <summary>
        /// Per handler type, this maps each RPC name to every non-abstract instance method that
        /// declares it, so overloads share one list. GetMethodInfo fills it once per type and never
        /// removes entries.
        /// </summary>
        static Dictionary<Type, Dictionary<string, List<MethodInfo>>> s_typeToJsonMethodInfo =
            new Dictionary<Type, Dictionary<string, List<MethodInfo>>>();

        static Dictionary<Type, Dictionary<string, List<MethodInfo>>> s_typeToSynchronousJsonMethodInfo =
            new Dictionary<Type, Dictionary<string, List<MethodInfo>>>();

        /// <summary>
        /// Results of GetCustomAttributes, cached per method and then per attribute type.
        /// GetCachedCustomAttributes fills it lazily.
        /// </summary>
        static Dictionary<MethodInfo, Dictionary<Type, object[]>> s_attributeCache =
            new Dictionary<MethodInfo, Dictionary<Type, object[]>>();

        /// <summary>
        /// Shared queue of timed watchdogs. MultiCall and InvokeMethod each enqueue a time limit, a
        /// cancel check and callbacks that raise flags and stop the work.
        /// </summary>
        internal static TimedActionQueue Runner = new TimedActionQueue();

        /// <summary>
        /// The RPC name is the Name of the first JsonRpcMethodAttribute, inherited ones included.
        /// Methods without the attribute map to null and are dropped. For example, both
        /// GetVectorStyle overloads land in one list under "GetVectorStyle". The result is null
        /// when no method carries the requested name.
        /// </summary>
        protected static List<MethodInfo> GetMethodInfo(Type t, string methodname)
        {
            return GetMethodInfo(t, methodname, s_typeToJsonMethodInfo, m => m.GetCustomAttributes(typeof (JsonRpcMethodAttribute), true).Length == 0 ? null : ((JsonRpcMethodAttribute[])m.GetCustomAttributes(typeof(JsonRpcMethodAttribute), true))[0].Name);
        }

        /// <summary>
        /// Double-checked build: the unlocked ContainsKey is the fast path once a type is known.
        /// The second check inside the lock stops two threads from building and adding the same
        /// type, which would make Add throw. Only instance methods are scanned, so a static method
        /// can never become an RPC target.
        /// </summary>
        private static List<MethodInfo> GetMethodInfo(Type t, string methodname, Dictionary<Type, Dictionary<string, List<MethodInfo>>> cachedInfo, Func<MethodInfo, string> getMethodName)
        {
            if (!cachedInfo.ContainsKey(t))
            {
                lock (cachedInfo)
                {
                    if (!cachedInfo.ContainsKey(t))
                    {
                        MethodInfo[] methods = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                        Dictionary<string, List<MethodInfo>> methodList = new Dictionary<string, List<MethodInfo>>();
                        foreach (MethodInfo m in methods)
                        {
                            // Abstract methods cannot be invoked on the handler, so they never
                            // enter the lookup.
                            if (m.IsAbstract)
                            {
                                continue;
                            }
                            string name = getMethodName(m);
                            // A null or empty name means the method has no RPC attribute and is
                            // not exposed.
                            if (!String.IsNullOrEmpty(name))
                            {
                                List<MethodInfo> methodOverloads;
                                if (!methodList.TryGetValue(name, out methodOverloads))
                                {
                                    methodOverloads = new List<MethodInfo>();
                                    methodList.Add(name, methodOverloads);
                                }
                                methodOverloads.Add(m);
                            }
                        }
                        // The type's map is added only once it is complete, so a reader that
                        // passes the fast-path check always sees every overload.
                        cachedInfo.Add(t, methodList);
                    }
                }
            }

            // Returns the cached list itself. Callers only iterate it, and
            // GetMethodFromJSONRequest treats null as an unknown method.
            return cachedInfo[t].ContainsKey(methodname) ? cachedInfo[t][methodname] : null;
        }

        /// <summary>
        /// Two-level locking: the outer lock on the whole cache is held only long enough to find or
        /// create the per-method dictionary. The inner lock covers the slower reflection, so
        /// lookups for different methods do not wait on each other. The inherit flag is not part of
        /// the key, so the first call's flag decides what is cached.
        /// </summary>
        private static object[] GetCachedCustomAttributes(MethodInfo method, Type attributeType, bool inherit)
        {
            Dictionary<Type, object[]> attributesByType;
            lock (s_attributeCache)
            {
                if (!s_attributeCache.TryGetValue(method, out attributesByType))
                {
                    attributesByType = new Dictionary<Type, object[]>();
                    s_attributeCache.Add(method, attributesByType);
                }
            }

            object[] attributes;
            lock (attributesByType)
            {
                if (!attributesByType.TryGetValue(attributeType, out attributes))
                {
                    attributes = method.GetCustomAttributes(attributeType, inherit);
                    attributesByType.Add(attributeType, attributes);
                }
            }
            return attributes;
        }

        /// <summary>
        /// Read once when the type is initialised. It is true only when the appSetting
        /// "CompressJSON" equals "true" in any casing, and false when the setting is absent.
        /// </summary>
        private static bool s_compressJSON = 
            System.Web.Configuration.WebConfigurationManager.AppSettings["CompressJSON"] != null &&
            System.Web.Configuration.WebConfigurationManager.AppSettings["CompressJSON"].Equals("true", StringComparison.CurrentCultureIgnoreCase);

        /// <summary>
        /// Placeholder repository put on the thread at the start of every request, and again after
        /// a synchronous request has run.
        /// </summary>
        static readonly UnconfiguredRepository s_repository = new UnconfiguredRepository();

        /// <summary>
        /// Matches "_class", then any run of non-letters, then the JSONRequest type name, ignoring
        /// case. GetRequestStream uses it to recognise a form-encoded POST whose whole body is
        /// already the serialized request.
        /// </summary>
        static readonly Regex RegexJsonRequestClass = new Regex("_class[^a-z]*Zennetia.SyraLor.GeoStream.JSONRequest",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Accepts one JavaScript identifier or a dotted chain of them. For example "app.onResult"
        /// matches, but "alert(1)" and "a..b" do not. Only a matching name is ever written into a
        /// JSONP response.
        /// </summary>
        static readonly Regex RegexJsonpCallbackName = new Regex(@"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$",
            RegexOptions.Compiled);

        /// <summary>
        /// Synchronous requests currently running. Every add and remove locks on the list itself.
        /// </summary>
        static readonly List<OutStandingRequest> s_outStandingRequests = new List<OutStandingRequest>();
        #endregion

        /// <summary>
        /// 30 000 ms, the expected processing time declared for the MultiCall entry points. Invoke
        /// only logs a warning when it is exceeded.
        /// </summary>
        private const int MaximumExpectedDefaultMilliseconds = 30 * 1000;
        /// <summary>
        /// Upper bound on worker threads for one parallel MultiCall, before the pool's own limits
        /// reduce it further.
        /// </summary>
        private const int MaxJsonMultiCallThreads = 4;
        
        /// <summary>
        /// Set by DoRequest, not BeginProcessRequest. It stays null for Test and Version, which
        /// skip authentication.
        /// </summary>
        protected AuthenticatedUser user;
        /// <summary>
        /// HTTP verb of the current request. GetRequestStream compares it to "POST" and "GET".
        /// </summary>
        protected string method = string.Empty;

        protected HttpContext Context;
        protected HttpRequest Request;
        protected HttpResponse Response;
        protected HttpSessionState Session;
        protected HttpServerUtility Server;
        protected Guid RequestId;
        /// <summary>
        /// Null when the client sent no version. FilterOutVersion and GetServerLayers then serve it
        /// as an older client.
        /// </summary>
        protected Version ClientVersion;

        protected ILogger Logger;

        #region Multithreaded JSON call
        [MaximumExpectedProcessingTime(MaximumExpectedDefaultMilliseconds)]
        [JsonRpcMethod("MultiCallIgnoreErrors", false)]
        internal JSONResponse[] MultiCallIgnoreErrors(params object[] args)
        {
            // Errors from individual calls stay inside their own JSONResponse and do not stop the
            // others. A timeout or cancellation still aborts the whole batch.
            return MultiCall(args, false);
        }

        [MaximumExpectedProcessingTime(MaximumExpectedDefaultMilliseconds)]
        [JsonRpcMethod("MultiCall", false)]
        internal JSONResponse[] MultiCall(params object[] args)
        {
            // All-or-nothing: the first call that returns an error cancels the rest, and the batch
            // throws instead of returning partial results.
            return MultiCall(args, true);
        }

        /// <summary>
        /// Each element of args must be a JSONRequest. Responses are stored at the same index as
        /// their request, and slots for requests that never ran stay null. When several failures
        /// occur, an error takes precedence over a timeout, and a timeout over a cancellation.
        /// </summary>
        private JSONResponse[] MultiCall(object[] args, bool allOrNothing)
        {
            if (args.Length == 0)
            {
                return new JSONResponse[0];
            }

            JSONResponse[] returnedResponses = new JSONResponse[args.Length];
            CancellationToken cancelToken = new CancellationToken();
            
            ServerExceptionInfo exceptionInfo = null;
            bool timedOut = false, cancelled = false;
            object syncRoot = new object();

            // Returns false to stop the batch on a timeout, a cancellation, or an error in
            // all-or-nothing mode. Each of these also cancels the shared token, so calls already
            // running on other workers see it through InvokeMethod's cancel check. Every index
            // writes only its own slot, so the array needs no lock.
            Func<int, bool> doRequest = requestNumber =>
            {
                bool doNextRequest = false;
                returnedResponses[requestNumber] = Invoke((JSONRequest) args[requestNumber], cancelToken);

                if (returnedResponses[requestNumber].DidTimeOut)
                {
                    lock (syncRoot)
                    {
                        timedOut = true;
                    }
                    cancelToken.Cancel();
                }
                else if (returnedResponses[requestNumber].WasCancelled)
                {
                    lock (syncRoot)
                    {
                        cancelled = true;
                    }
                    cancelToken.Cancel();
                }
                else if ((returnedResponses[requestNumber].errorInfo != null) && allOrNothing)
                {
                    lock (syncRoot)
                    {
                        exceptionInfo = returnedResponses[requestNumber].errorInfo;
                    }
                    cancelToken.Cancel();
                }
                else
                {
                    doNextRequest = true;
                }
                return doNextRequest;
            };

            // Batch watchdog: after MultiCallTimeLimit, or as soon as ShouldCancel reports the
            // client gone, the matching callback cancels the token and flags the batch. The first
            // callback marks it cancelled and the second marks it timed out.
            Runner.Enqueue(GeoStreamSettings.MultiCallTimeLimit, ShouldCancel,
                () =>
                {
                    cancelToken.Cancel(); 
                    cancelled = true;
                },
                () =>
                {
                    cancelToken.Cancel(); 
                    timedOut = true;
                });

            // Calls to synchronous methods are made one after the other.
            if (IsFirstCallSynchronous(args))
            {
                // Runs in order and stops at the first request whose doRequest returns false.
                // Later slots are left null.
                bool stop = false;
                for (int i = 0; i < args.Length && !stop; i++)
                {
                    stop = doRequest(i) == false;                
                }                   
            }            
            else
            {
                // the rest of the multicall requests are made multithreaded to improve user end response time.
                ProcessLoop(args.Length, doRequest);
            }
            
            // Checked only after every request has finished or stopped, because both branches
            // above block until their work is done.
            if (exceptionInfo != null)
            {
                throw new GeoStreamRPCException(
                    "An exception was thrown by a function in a MultiCall",
                    exceptionInfo.m_OriginalException);
            }

            if (timedOut)
            {
                throw new TimeLimitExceededException();
            }

            if (cancelled)
            {
                throw new CallCancelledException();
            }
            return returnedResponses;
        }

        /// <summary>
        /// Checks whether the first call of a MultiCall is made to a synchronous method.
        /// </summary>
        /// <param name="requests">The requests of the MultiCall.</param>
        /// <returns>true if the calls should be made one after the other.</returns>
        private bool IsFirstCallSynchronous(object[] requests)
        {
            // Any failure, such as a non-JSONRequest element or an unknown method name, is logged
            // and yields false, so the batch runs in parallel.
            bool retVal = false;
            try
            {
                JSONRequest firstRequest = (JSONRequest)requests[0];
                object[] dummy;
                MethodInfo m = GetMethodFromJSONRequest(firstRequest, out dummy);

                // Only the first request's attribute decides how the whole batch runs. Later
                // requests to synchronous methods may still run in parallel.
                WithCustomAttributes(m, (JsonRpcMethodAttribute attrib) => retVal = attrib.IsSynchronous);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Runs actionOnEachItem over indices 0 to numItems-1 on pool threads and blocks until all
        /// workers exit. Workers take the next index under a lock, so each item runs exactly once
        /// unless stopping cuts the run short. The worker count scales with how busy the
        /// work-intensive pool is.
        /// </summary>
        private static void ProcessLoop(int numItems, Func<int, bool> actionOnEachItem)
        {
            WorkerPool threadPool = WorkerPool.GetWorkerPool(WorkerPoolType.WorkIntensive);

            // Worker slots: for example 10 items with a pool limit of 16 gives min(4, 16, 10) = 4
            // slots.
            int numRequests = Math.Min(Math.Min(MaxJsonMultiCallThreads, threadPool.MaxActiveTasks), numItems);
            // Scales the slot count by the pool's free fraction, clamped to between 1 and
            // numRequests. With MaxActiveTasks 9, ActiveTaskCount 5 and 4 slots: ceil(4 / 8 * 4) =
            // 2 workers. With only 1 active task: ceil(8 / 8 * 4) = 4.
            Func<int> GetFactoredMaxActiveTasks = () => 
                Math.Min(numRequests,
                    Math.Max(1, (int) Math.Ceiling((double)(threadPool.MaxActiveTasks - threadPool.ActiveTaskCount) / (double)(threadPool.MaxActiveTasks - 1) * numRequests)));

            int numStarted = 0;
            object stopSyncroot = new object();
            int numWorkers = GetFactoredMaxActiveTasks();

            ManualResetEvent[] waiters = new ManualResetEvent[numRequests];
            // CurrentThreadRepository is per thread, so the caller's repository is captured here
            // and reinstated inside each worker.
            Repository callerRepository = Repository.CurrentThreadRepository;
            bool stop = false;
            
            WaitCallback workerCallback=null;
            // Each worker loops, taking one index at a time. It leaves when stop is set, when
            // every item has started, or when its number falls outside a reduced worker count. On
            // the way out it always signals its own waiter.
            workerCallback = delegate(object workerNumber)
            {
                Repository.CurrentThreadRepository = callerRepository;
                while (!stop)
                {
                    // If they are outside the scope of the job than exit.
                    if ((int)workerNumber >= numWorkers) break;

                    int itemIndex;
                    lock(stopSyncroot)
                    {
                        if (numStarted >= numItems)
                        {
                            break;
                        }

                        // This part of the code attempts to reschedule the number of tasks
                        // running depending on how busy a server is.
                        // Idea is that it should behave well when there are lots of users while 
                        // not destroying the UX for a single user.                        
                        if ((numStarted % 10 == 0) && (numItems - numStarted > 8))
                        {
                            
                            int newNumWorkers = GetFactoredMaxActiveTasks();
                            // Only slots above the old count get a new worker. If the count
                            // shrinks, workers numbered above it exit at their next check instead.
                            for (int i = numWorkers; i < newNumWorkers; i++)
                            {
                                // ensure the signalling handle of signals correctly.
                                waiters[i].Reset();
                                ThreadPool.QueueUserWorkItem(workerCallback,i);
                            }
                            numWorkers = newNumWorkers;
                        }
                        

                        // Index claim and increment happen under the same lock, so two workers
                        // never run the same item.
                        itemIndex = numStarted;
                        numStarted++;
                    }
                    // Runs outside the lock, which lets items execute in parallel.
                    bool keepGoing = actionOnEachItem(itemIndex);
                    if (!keepGoing)
                    {
                        // Stop only prevents new items from being claimed. Items already running
                        // on other workers still finish.
                        stop = true;
                    }
                }

                waiters[(int)workerNumber].Set();
            };

            // Slots beyond the initial worker count get an already-signalled event, so the final
            // wait does not block on workers that never started. A slot started later by rescaling
            // resets its event first.
            for (int i = 0; i < numRequests; i++)
            {
                if (i < numWorkers)
                {
                    waiters[i] = new ManualResetEvent(false);
                    ThreadPool.QueueUserWorkItem(workerCallback, i);
                }
                else
                {
                    waiters[i] = new ManualResetEvent(true);
                }
            }
            // Returns only after every started worker has signalled its event.
            foreach (ManualResetEvent waiter in waiters)
            {
                waiter.WaitOne();
            }
        }
    
        // These methods below all return a value to the JSON client.
        [JsonRpcMethod("Countries", true)]
        public Country[] Countries(params object[] args)
        {
            // The params argument takes and ignores whatever arguments the client sends, through
            // the params branch of GetJsonMethodParameters.
            return Repository.CurrentThreadRepository.Countries;
        }

        [JsonRpcMethod("GetCultures", true)]
        public GBCulture[] GetCultures(params object[] args)
        {
            // Marks the response as not cacheable, so clients and proxies always fetch the current
            // list.
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            return Settings.GetAvailableCultures();
        }

        [JsonRpcMethod("GetCopyrightString", true)]
        public string GetCopyrightString(params object[] args)
        {
            return Repository.CurrentThreadRepository.CopyrightString;
        }

        [JsonRpcMethod("ClientLoggingEnabled", true)]
        public bool ClientLoggingEnabled(params object[] args)
        {
            return GeoStreamSettings.LogClientInfo;
        }

        
        #endregion 
        [JsonRpcMethod("GetUTCTime", true)]
        public DateTime GetUTCTime()
        {
            return DateTime.UtcNow;
        }

        [JsonRpcMethod("HaveCountry", true)]
        public bool HaveCountry(Country country)
        {
            return Repository.CurrentThreadRepository.HasCountry(country);
        }

        [JsonRpcMethod("Test", true)]
        public bool Test()
        {
            return true;
        }

        [JsonRpcMethod("HasCookies", true)]
        public bool HasCookies()
        {
            // Checks only that a cookie named "auth_geostream" arrived, not whether it is valid.
            return Request.Cookies["auth_geostream"] != null;
        }

        [JsonRpcMethod("Version", true)]
        public string Version()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
        }

        [JsonRpcMethod("UploadStyle", false)]
        public bool UploadStyle(string sourceStr, bool encrypted)
        {
            // Compared exactly and case-sensitively, so only the value "true" enables uploads. Any
            // other value or an absent setting returns false without reading the data.
            if (ConfigurationManager.AppSettings["AllowUploadedStyles"] != "true") { return false; }

            // A string that is not valid Base64 makes FromBase64String throw. Invoke turns that
            // into an error response for the client.
            byte[] source = Convert.FromBase64String(sourceStr);
            MemoryStream s = new MemoryStream(source, false);
            ArrayList errors, warnings;
            MapStyle style = MapStyle.CreateInternal(s, encrypted, out errors, out warnings, false);

            // Parsing errors are not returned as false. The error list travels in the exception's
            // Data["errors"] entry.
            if ((errors != null) && (errors.Count > 0))
            {
                InvalidOperationException x = new InvalidOperationException("Chameleon file has errors");
                x.Data["errors"] = errors;
                throw x;
            }

            // A style identical to the built-in default is accepted but neither stored nor cached.
            if (style.ContentHash == MapStyle.DefaultStyle.ContentHash)
            {
                return true;
            }

            string userStylesPath = Path.Combine(DataSetRegistry.TileCacheDirectory, "styles");
            if (!Directory.Exists(userStylesPath))
            {
                Directory.CreateDirectory(userStylesPath);
            }

            // Files are named by content hash, with the extension chosen by the encrypted flag. An
            // existing file with the same name is left untouched, since the same hash is taken as
            // the same content.
            string styleFile = Path.Combine(userStylesPath, style.ContentHash + (encrypted ? ".ecm" : ".cam"));
            if (!File.Exists(styleFile))
            {
                File.WriteAllBytes(styleFile, source);
            }

            // Registers the parsed style under its hash so it can be used without reading the file
            // again.
            TileBase.StyleCache[style.ContentHash] = style;
            return true;
        }

        // These are some helper functions used by the JSON invokes.
        protected object GetObjectByGuid(string guid)
        {
            // Parsing the GUID and formatting it again normalises the key. Braced or upper-case
            // forms of one GUID find the same cache entry, and a string that is not a GUID throws
            // FormatException. A missing or evicted entry becomes ServerObjectExpiredException.
            object o = Context.Cache[new Guid(guid).ToString()];
            if (o == null)
            {
                throw new ServerObjectExpiredException();
            }
            return o;
        }

        protected RouteMatrix GetRouteMatrixByGuid(string guid)
        {
            // The "as" cast also turns an entry of the wrong type into
            // ServerObjectExpiredException.
            RouteMatrix o = Context.Cache[new Guid(guid).ToString()] as RouteMatrix;
            if (o == null)
            {
                throw new ServerObjectExpiredException();
            }
            return o;
        }

        internal CachedDataObject GetTypedObjectByGuid(string guid)
        {
            CachedDataObject o = Context.Cache[new Guid(guid).ToString()] as CachedDataObject;
            if (o == null)
            {
                throw new ServerObjectExpiredException();
            }
            return o;
        }

        [JsonRpcMethod("getDatasetHashCode", true)]
        public string GetDatasetHashCode()
        {
            // Upper-case hexadecimal with no prefix, for example 255 becomes "FF".
            return string.Format("{0:X}", Repository.CurrentThreadRepository.DatasetHashCode);
        }

        [JsonRpcMethod("GetVendorVersion", true)]
        public string GetVendorVersion()
        {
            return Repository.CurrentThreadRepository.VendorVersion;
        }

        [JsonRpcMethod("GetServerInfo", true)]
        public ServerInfo GetServerInfo()
        {
            return new ServerInfo(user);
        }

        [JsonRpcMethod("GetTrafficIdMappings", true)]
        public Dictionary<string, string> GetTrafficIdMappings()
        {
            return TrafficRegistry.GetDefaultSources();
        }

        [JsonRpcMethod("GetVectorStyle", true)]
        internal virtual IMapStyleSupplement GetVectorStyle(string name, string version)
        {
            VectorStyleVersion vectorStyleVersion;
            if (!VectorStyleVersion.TryParse(version, out vectorStyleVersion))
            {
                return null;
            }
            IMapStyleSupplement styleVersion;
            string styleVersionError;
            if (!StyleCatalog.TryGetStyle(name, vectorStyleVersion, out styleVersion, out styleVersionError))
            {
                return null;
            }

            return FilterOutVersion(styleVersion);
        }

        [JsonRpcMethod("GetVectorStyle", true)]
        internal IMapStyleSupplement GetVectorStyle(string name, int minSpecVersion, int maxSpecVersion)
        {
            IMapStyleSupplement styleVersion;
            string styleVersionError;
            if (!StyleCatalog.TryGetStyle(name, minSpecVersion, maxSpecVersion, out styleVersion, out styleVersionError))
            {
                return null;
            }

            return FilterOutVersion(styleVersion);
        }

        /// <summary>
        /// Clients at version 4.70 or later receive the style object unchanged. Older clients
        /// receive a JsonFileStyleVersion wrapper, or null when the style is not a
        /// VectorStyleVersionBase. A null ClientVersion compares as older than 4.70 here, because
        /// Version.CompareTo treats null as smaller.
        /// </summary>
        private IMapStyleSupplement FilterOutVersion(IMapStyleSupplement styleVersion)
        {
            if (ClientVersion >= new Version(4, 70))
            {
                return styleVersion;
            }

            VectorStyleVersionBase version = styleVersion as VectorStyleVersionBase;
            if (version != null)
            {
                return new JsonFileStyleVersion(version);
            }

            return null;
        }

        [JsonRpcMethod("GetAvailableData", true)]
        public DataSet[] GetAvailableData()
        {
            return user.GetDataSets();
        }

        [JsonRpcMethod("GetDrivingSide", true)]
        public DrivingSide GetDrivingSide(Country country)
        {
            Repository repository = Repository.CurrentThreadRepository;
            return repository.GetDrivingSide(country);
        }

        [JsonRpcMethod("GetDefaultDataSet", true)]
        public DataSet GetDefaultDataSet()
        {
            return user.GetDefaultDataSet();
        }

        [Obsolete("Please use GetServerLayers to retrieve all layers.")]
        [JsonRpcMethod("GetWeatherLayers", false)]
        public ExternalLayer[] GetWeatherLayers()
        {
            // Copies the values of Tile.ExternalLayers into a new array, so the caller gets a
            // snapshot rather than the live collection.
            List<ExternalLayer> layers = new List<ExternalLayer>();
            foreach (ExternalLayer layer in Tile.ExternalLayers.Values)
            {
                layers.Add(layer);
            }
            return layers.ToArray();
        }

        [JsonRpcMethod("GetServerLayers", true)]
        public IServerLayer[] GetServerLayers()
        {
            IServerLayer[] serverLayers = Tile.ServerLayers.ToArray();
            // Clients with no version, or below 4.43, do not receive XyzLayer entries.
            if (ClientVersion == null || ClientVersion < new Version(4, 43))
            {
                serverLayers = ArrayUtils.FindAll(serverLayers, l => !(l is XyzLayer));
            }
            return serverLayers;
        }

        [JsonRpcMethod("GetGeoStreamRenderers", true)]
        public string[] GetGeoStreamRenderers()
        {
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            return Settings.GetRendererFiles();
        }

        #region helper methods
        // These are some helper methods used by the JSON Invoke methods.

        private static bool CompressAvailable(string compressionType)
        {
            // A plain substring test on Accept-Encoding: the type is accepted when its name
            // appears and is not followed directly by ";q=0". For example "gzip, deflate" accepts
            // gzip, while "gzip;q=0, deflate" refuses gzip and accepts deflate.
            string acceptedCompressionTypes = HttpContext.Current.Request.Headers["Accept-Encoding"];
            if (String.IsNullOrEmpty(acceptedCompressionTypes)) return false;
            if (acceptedCompressionTypes.Contains(compressionType) && !acceptedCompressionTypes.Contains(compressionType + ";q=0")) return true;            
            return false;
        }

        /// <summary>
        /// Prefers gzip over deflate. Wrapping Response.Filter compresses everything written
        /// afterward, so this must run before any body bytes are written, which WriteResponse
        /// ensures by calling it first.
        /// </summary>
        private static void CompressStreamIfAvailable()
        {
            HttpResponse httpResponse = HttpContext.Current.Response;

            if (CompressAvailable("gzip"))
            {
                httpResponse.Filter = new GZipStream(httpResponse.Filter, CompressionMode.Compress);
                httpResponse.AppendHeader("Content-Encoding", "gzip");
            }
            else if (CompressAvailable("deflate"))
            {
                httpResponse.Filter = new DeflateStream(httpResponse.Filter, CompressionMode.Compress);
                httpResponse.AppendHeader("Content-Encoding", "deflate");
            }
        }

        /// <summary>
        /// For a form-encoded POST the body is read in full. When it starts with "{" and carries
        /// the JSONRequest class marker, it is used as is. Otherwise the JSON is the only form
        /// field's value, or the "JSON-RPC" field when there are several. Other POST content types
        /// pass the raw input stream through. A GET takes the URL-decoded "p" query value. Any
        /// other verb, or a GET without "p", yields null.
        /// </summary>
        protected Stream GetRequestStream()
        {
            if (method == "POST")
            {
                if (Request.ContentType.ToLower().Equals("application/x-www-form-urlencoded"))
                {
                    string s = new StreamReader(Request.InputStream).ReadToEnd();

                    // If the string contains .Net syntax then return as usual
                    if (s.Trim().StartsWith("{"))
                    {
                        Match m = RegexJsonRequestClass.Match(s);
                        if (m.Success)
                        {
                            return new MemoryStream(Encoding.UTF8.GetBytes(s));
                        }
                    }

                    // If several fields arrive and none is named "JSON-RPC", JSON is null and
                    // GetBytes throws. BeginProcessRequest then answers 500.
                    string JSON = Request.Form.Count == 1 ? Request.Form[0] : Request.Form["JSON-RPC"];

                    return new MemoryStream(Encoding.UTF8.GetBytes(JSON));
                }
                return Request.InputStream;
            }
            if (method == "GET")
            {
                return Request.QueryString["p"] == null ? null : new MemoryStream(HttpUtility.UrlDecodeToBytes(Request.QueryString["p"]));
            }
            return null;
        }

        /// <summary>
        /// Reads the whole body for logging, then rewinds to position 0 so Tokenize reads the same
        /// bytes again. The stream must therefore support seeking. The reader is left undisposed,
        /// because disposing it would close the stream.
        /// </summary>
        private string GetRequestString(Stream requestStream)
        {
            StreamReader sr = new System.IO.StreamReader(requestStream);
            string result = sr.ReadToEnd();
            requestStream.Position = 0L;
            return result;
        }

        /// <summary>
        /// Used when an array argument does not match the parameter's array type. It builds an
        /// array of the target type through its int-length constructor and copies the elements into
        /// it, for example an object[] holding two strings into a new string[2]. Any failure
        /// returns null, which the caller reads as no match. Value-type targets such as int[] are
        /// not object[], so they always fail.
        /// </summary>
        private object TryConvertToArray(Type type, object o)
        {
            Type otype = o.GetType();
            if (type.IsArray && otype.IsArray)
            {
                try
                {
                    object[] items = o as object[];
                    object[] target = type.GetConstructor(new[] { typeof(int) }).Invoke(new object[] { items.Length }) as object[];
                    Array.Copy(items, target, items.Length);
                    return target;
                }
                catch
                {
                }
            }
            return null;
        }

        protected internal JSONResponse Invoke(JSONRequest request)
        {
            // MultiCall calls the private overload directly, so its inner calls are not counted in
            // these statistics, only the outer call is.
            JSONResponse response = Invoke(request, null);
            if (response.WasCancelled)
            {
                GeoStreamStatistics.JsonRequestCancelled();
            }
            else if (response.DidTimeOut)
            {
                GeoStreamStatistics.JsonTimedOut();
            }
            return response;
        }

        /// <summary>
        /// Resolves the overload, reads the expected time from MaximumExpectedProcessingTime (200
        /// ms by default), and runs the call under Timing.Measure. Timing.Measure warns once the
        /// call finishes late and again if it is still running at the limit. A soft timeout becomes
        /// a cancelled response, a hard timeout a timed-out one, an exception an error, and
        /// anything else a success. Failures during resolution become a generic internal error
        /// carrying the request id.
        /// </summary>
        private JSONResponse Invoke(JSONRequest request, CancellationToken cancellation)
        {
            Logger.Trace("Invoking the JSON request");

            MethodInfo m = null;

            JSONResponse result = null;
            try
            {
                object[] parameters;
                m = GetMethodFromJSONRequest(request, out parameters);

                object[] maxTimeAttribute = GetCachedCustomAttributes(m, typeof(MaximumExpectedProcessingTimeAttribute), true);
                TimeSpan expectedProcessingTime = maxTimeAttribute.Length == 0 ? TimeSpan.FromMilliseconds(200) : ((MaximumExpectedProcessingTimeAttribute)maxTimeAttribute[0]).Value;

                CallResult callResult = null;

                Timing.Measure(
                    () => callResult = InvokeMethod(m, parameters, cancellation), timeTaken =>
                    {
                        if (timeTaken > expectedProcessingTime)
                        {
                            Logger.Warn(
                                "{0} request surpassed the maximum expected processing time of {1}ms, it took {2}ms. Raw JSON request data: {3}",
                                m.Name, expectedProcessingTime.TotalMilliseconds, timeTaken.TotalMilliseconds, request.RequestString);
                        }
                    }, expectedProcessingTime, () =>
                    {
                        Logger.Warn(
                            "{0} request surpassed the maximum expected processing time of {1}ms and has not yet completed. Raw JSON request data: {2}",
                            m.Name, expectedProcessingTime.TotalMilliseconds, request.RequestString);
                    });

                // Soft timeout is checked before hard timeout, so when both flags are set the
                // client sees a cancellation.
                if (callResult.SoftTimedOut)
                {
                    result = CancelledResponse(request.id);
                }
                else if (callResult.HardTimedOut)
                {
                    result = TimedOut(request.id, m.Name);
                }
                else if (callResult.Exception != null)
                {
                    result = ErrorResponse(request.id, m.Name, callResult.Exception);                       
                }
                else
                {
                	result = new JSONResponse(callResult.ReturnValue, request.id);
                    GeoStreamStatistics.JsonRequestServed();
                }

                // An early return still produces the normal response built above. It is only
                // logged.
                if (callResult.ReturnedEarly)
                {
                    Logger.Warn(string.Format("The request {0} returned early", RequestId));
                }

            }
            catch (Exception exception)
            {
                Logger.LogException(exception);

                result = new JSONResponse(new GeoStreamRPCException("An internal error occurred in GeoStream.", exception), request.id);
            }
            
            Logger.Trace("Finished Invoking the JSON request");
            return result;
        }

        /// <summary>
        /// Carries no error info and only the WasCancelled flag, which both Invoke and MultiCall
        /// test.
        /// </summary>
        private static JSONResponse CancelledResponse(int requestId)
        {
            return new JSONResponse(null, requestId) { WasCancelled = true };
        }

        private static JSONResponse TimedOut(int requestId, string methodName)
        {
            return new JSONResponse(new GeoStreamRPCException(
                String.Format("The call to the JSON RPC method, {0}, timed out.", methodName)), requestId)
                {
                    DidTimeOut = true
                };
        }

        /// <summary>
        /// method.Invoke wraps a thrown exception in TargetInvocationException, so anything else
        /// counts as an internal failure. Inside it, cancellations and time-limit exceptions map to
        /// their dedicated responses. Route and data-query cancellations become a "timed out"
        /// message without the DidTimeOut flag. Routing out-of-memory becomes a memory-limit
        /// message, and any other inner exception is passed to the client as is.
        /// </summary>
        private static JSONResponse ErrorResponse(int requestId, string methodName, Exception ex)
        {
            if (!(ex is TargetInvocationException))
            {
                return new JSONResponse(new GeoStreamRPCException("An internal error occurred in GeoStream.", ex),
                                        requestId);
            }

            if (ex.InnerException is CallCancelledException)
            {
                return CancelledResponse(requestId);
            }

            if (ex.InnerException is TimeLimitExceededException)
            {
                return TimedOut(requestId, methodName);
            }

            string message = String.Format("The call to the JSON RPC method, {0}", methodName);
            Exception newException;

            if (!(ex.InnerException is RouteCanceledException || ex.InnerException is DataQueryCanceledException))
            {
                if (ex.InnerException is RoutingOutOfMemoryException)
                {
                    newException = new GeoStreamRPCException(String.Format("{0}, exceeded the server's set memory usage limit.", message));
                }
                else
                {
                    newException = ex.InnerException;
                }
            }
            else
            {
                newException = new GeoStreamRPCException(String.Format("{0}, timed out.", message));
            }

            return new JSONResponse(newException, requestId);
        }

        /// <summary>
        /// The method's attribute gives three things: whether it is cancellable, the settings key
        /// for its auto-cancel time in seconds, and the key for its soft-timeout fraction, which
        /// defaults to 1. A cancellable method's last argument is the ITaskController created by
        /// GetJsonMethodParameters. Only such calls get a watchdog, which is removed after the call
        /// whether it returned or threw.
        /// </summary>
        private CallResult InvokeMethod(MethodInfo method, object[] parameters, CancellationToken token)
        {
            bool cancellable = false;
            string autoCancelKey = null;
            string softTimeoutKey = null;
            WithCustomAttributes(method, (JsonRpcMethodAttribute attrib) =>
            {
                cancellable = attrib.Cancellable;
                autoCancelKey = attrib.AutoCancelTimeKey;
                softTimeoutKey = attrib.SoftTimeoutFractionKey;
            });

            // The setting is read as whole seconds, for example a value of 60 gives one minute.
            // With no key the time is TimeSpan.Zero.
            TimeSpan autoCancelTime = autoCancelKey != null ? TimeSpan.FromSeconds(GeoStreamSettings.GetIntSetting(autoCancelKey)) : TimeSpan.Zero;
            double softTimeoutFraction = softTimeoutKey != null ? GeoStreamSettings.GetDoubleSetting(softTimeoutKey, 1d) : 1d;
            ITaskController controller = cancellable ? parameters[parameters.Length - 1] as ITaskController : null;

            CallResult result = new CallResult();
            int queueKey = 0;
            if (controller != null)
            {
                // Cancels when the client disconnects or the MultiCall token is cancelled. The
                // callbacks set the matching CallResult flag before stopping the controller, and
                // the fraction callback asks the method to return early.
                queueKey = Runner.Enqueue(autoCancelTime,
                    () => ShouldCancel() || (token != null && token.IsCancellationRequested),
                    () =>
                    {
                        result.SoftTimedOut = true;
                        controller.Cancel();
                    },
                    () =>
                    {
                        result.HardTimedOut = true;
                        controller.Cancel();
                    },
                    softTimeoutFraction,
                    () =>
                    {
                        result.Returned = true;
                        controller.RequestReturn();
                    });
            }

            try
            {
                // Invoked on this handler instance, so the method can use Request, Response, user
                // and ClientVersion.
                result.ReturnValue = method.Invoke(this, parameters);
            }
            catch (Exception e)
            {
                // The wrapping TargetInvocationException is kept so ErrorResponse can unwrap and
                // classify it.
                result.Exception = e;
                Logger.LogException(result.Exception);
            }

            if (controller != null)
            {
                Runner.Cancel(queueKey);
            }
            return result;
        }

        /// <summary>
        /// Reports true once the client has disconnected. If the check itself throws, the call is
        /// treated as still wanted.
        /// </summary>
        protected virtual bool ShouldCancel()
        {
            try
            {
                return !Response.IsClientConnected;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries the overloads in cached order, and the first whose argument count fits and whose
        /// non-null arguments all match wins. A null argument is accepted for any parameter type.
        /// Convertible arguments are converted in place, and mismatched arrays are retried through
        /// TryConvertToArray. An unknown name and a failed match produce different messages.
        /// </summary>
        private MethodInfo GetMethodFromJSONRequest(JSONRequest request, out object[] parameters)
        {
            List<MethodInfo> methods = GetMethodInfo(GetType(), request.method);
            if (methods == null || methods.Count == 0)
            {
                throw new GeoStreamRPCException(string.Format("The method \"{0}\" does not exist.",
                                                              request.method));
            }
            foreach (MethodInfo method in methods)
            {
                bool cancellable = false;
                WithCustomAttributes(method, (JsonRpcMethodAttribute attrib) => cancellable = attrib.Cancellable);

                parameters = GetJsonMethodParameters(method.GetParameters(), request.parameters, cancellable);
                if (parameters != null)
                {
                    bool matchedArg = true;
                    for (int j = 0; j < parameters.Length; j++)
                    {
                        Type type = method.GetParameters()[j].ParameterType;
                        if (parameters[j] != null)
                        {
                            matchedArg = ParameterConverter.IsInstanceOfType(type, parameters[j]);
                            if (matchedArg && ParameterConverter.IsTypeConvertable(type))
                            {
                                parameters[j] = ParameterConverter.ConvertType(type, parameters[j]);
                            }
                            else if (!matchedArg && type.IsArray)
                            {
                                parameters[j] = TryConvertToArray(type, parameters[j]);
                                matchedArg = parameters[j] != null;
                            }
                            if (!matchedArg)
                            {
                                break;
                            }
                        }
                    }
                    if (matchedArg)
                    {
                        return method;
                    }
                }
            }

            throw new GeoStreamRPCException(String.Format("The method \"{0}\" was not called correctly.",
                                                              request.method));
        }

        /// <summary>
        /// Copies the first paramsCount JSON values and converts three cases. A string for an enum
        /// parameter is parsed by member name in any casing and throws on an unknown name. An int
        /// for a TimeSpan is taken as ticks, so 10000 gives 1 ms. A string for a JSONObject
        /// parameter is parsed as JSON text.
        /// </summary>
        private static void SetParameters(ParameterInfo[] processorParams, int paramsCount, object[] result, object[] jsonParams)
        {
            for (int i = 0; i < paramsCount; i++)
            {
                result[i] = jsonParams[i];
                if (processorParams[i].ParameterType.IsEnum && jsonParams[i] is string)
                {
                    result[i] = Enum.Parse(processorParams[i].ParameterType, jsonParams[i] as string, true);
                }
                else if (processorParams[i].ParameterType.FullName == "System.TimeSpan" && jsonParams[i] is int)
                {
                    result[i] = TimeSpan.FromTicks((int)jsonParams[i]);
                }
                else if (processorParams[i].ParameterType == typeof(Zennetia.SyraLor.Serialization.JSONObject) && jsonParams[i] is string)
                {
                    result[i] = new Zennetia.SyraLor.Serialization.JSONObject(new Zennetia.SyraLor.Nii.JSON.JSONObject(jsonParams[i] as string));
                }
            }
        }

        /// <summary>
        /// Will convert the method parameters to the given type list. will wrap params in arrays should they be the last arg in the method's params.
        /// For a cancellable method the missing last parameter is created from its type.
        /// </summary>
        /// <param name="parameters">An array of parameters</param>
        /// <param name="jsonParameters"> Parameters passed into the json call</param>
        /// <param name="cancellable">Whether the method is marked as cancellable.</param>
        /// <returns>Returns an array of parameters where params given are the parameters for the method.</returns>
        private object[] GetJsonMethodParameters(ParameterInfo[] parameters, object[] jsonParameters, bool cancellable)
        {
            // A params method is recognised by a last parameter of type object[] that carries
            // ParamArrayAttribute.
            bool lastParamIsParams = parameters.Length > 0 && parameters[parameters.Length - 1].ParameterType == typeof(object[]) &&
                                     parameters[parameters.Length - 1].GetCustomAttributes(typeof(ParamArrayAttribute),
                                                                                           false).Length != 0;

            if (!lastParamIsParams)
            {
                // Counts must match exactly, with one extra slot for the controller of a
                // cancellable method. For example a cancellable (string, ITaskController) method
                // needs exactly one JSON argument. Any other count falls through to null, so the
                // next overload is tried.
                if (parameters.Length == jsonParameters.Length + (cancellable ? 1 : 0))
                {
                    Type lastType = parameters.Length > 0 ? parameters[parameters.Length - 1].ParameterType : null;
                    if (cancellable && !typeof(ITaskController).IsAssignableFrom(lastType))
                    {
                        throw new NotSupportedException(
                            "JSON method marked as Cancellable but does not have last parameter of type ICancellable.");
                    }
                    object[] newParameters = new object[parameters.Length];
                    SetParameters(parameters, jsonParameters.Length, newParameters, jsonParameters);

                    // This only checks added parameters.
                    if (parameters.Length > jsonParameters.Length)
                    {
                        // The controller is created through its parameterless constructor,
                        // including a non-public one, and InvokeMethod reads it from this last
                        // slot.
                        newParameters[parameters.Length - 1] = Activator.CreateInstance(lastType, true);
                    }
                    return newParameters;
                }
            }
            else
            {
                // Fixed parameters come first, and every remaining JSON value is gathered into the
                // trailing array. For example MultiCall with three requests gives an array of
                // length 3 - 1 + 1 = 3.
                var newParameters = new object[parameters.Length];
                object[] paramsArray = new object[jsonParameters.Length - parameters.Length + 1];

                SetParameters(parameters, parameters.Length - 1, newParameters, jsonParameters);

                Array.Copy(jsonParameters, parameters.Length - 1, paramsArray, 0,
                           jsonParameters.Length - parameters.Length + 1);

                newParameters[newParameters.Length - 1] = paramsArray;
                return newParameters;
            }

            // Null means the argument count fits neither form, so GetMethodFromJSONRequest moves
            // on to the next overload.
            return null;
        }
        #endregion

        [JsonRpcMethod("SnapToStreets", false)]
        public GeoFenceCollection SnapToStreets(PolygonFence area)
        {
            return area.SnapToStreets();
        }

        /// <summary>
        /// Returns the live list, not a copy. Every add and remove made by BeginProcessRequest
        /// locks on it.
        /// </summary>
        internal static ICollection<OutStandingRequest> OutstandingRequests
        {
            get { return s_outStandingRequests; }
        }

        #region IHTTPAsyncHandler Members

        public void ProcessRequest(HttpContext context)
        {
            // ASP.NET calls BeginProcessRequest for an IHttpAsyncHandler, so this synchronous
            // entry point only throws.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Backslashes are escaped before quotes. Otherwise the backslashes added for quotes would
        /// be doubled. For example a'b\c becomes 'a\'b\\c'.
        /// </summary>
        protected string QuoteJSON(string json)
        {
            string result = json;
            result = result.Replace("\\", "\\\\");
            result = result.Replace("'", "\\'");
            return "'" + result + "'";
        }

        public bool IsReusable
        {
            // Lets ASP.NET use one instance for several requests. Per-request fields are assigned
            // again at the start of each request.
            get { return true; }
        }


        /// <summary>
        /// In order, it sets the cross-origin headers, checks the licence, captures the context and
        /// assigns a request id. It answers a "version" query directly, tokenizes the body,
        /// resolves the method and authenticates. It then redirects, runs the call inline, or
        /// queues it on the worker pool. Each early exit completes the result itself. Read failures
        /// answer 500, parse failures 400, authentication failures 401 and a busy pool 503.
        /// </summary>
        public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback cb, object extraData)
        {
            ThreadResult result = new ThreadResult(cb, extraData);
            Stream requestStream = null;
            string request = string.Empty;

            try
            {
                CrossOriginHandler.SetAllowCrossSiteRequestOrigin(context);

                SyraLorLicense.RequireGeoStreamServer();
                method = context.Request.HttpMethod;
                Context = context;
                Request = context.Request;
                Response = context.Response;
                Session = context.Session;
                Server = context.Server;
                RequestId = Guid.NewGuid();

                // The placeholder repository stays on the thread until DoRequest applies the
                // user's datasets.
                Repository.CurrentThreadRepository = s_repository;

                // Checked before the body is read, so a "version" query returns the assembly
                // version for any verb.
                if (Request.QueryString["version"] != null)
                {
                    Response.Clear();
                    Response.Write(Assembly.GetExecutingAssembly().GetName().Version.ToString());

                    result.Done();
                    return result;
                }     
            
                requestStream = GetRequestStream();

                // No body, or an unsupported verb, completes the request with an empty response.
                if (requestStream == null)
                {
                    result.Done();
                    return result;
                }
            
                request = GetRequestString(requestStream);

                Logger = GeoStreamSettings.RequestLogger.WithRequest(RequestId.ToString(), () => request);
                
            }            
            catch (Exception exception)
            {
                // Logger is assigned only as the last step above, so failures in this block go to
                // the global GeoStream log.
                GeoStreamSettings.GeoStreamLog.LogException(exception);
                context.Response.Write(string.Format("An internal error occurred in GeoStream: {0}", exception.Message));
                context.Response.StatusCode = 500;
                result.Done();
                return result;
            }
            
            InternalJSONFormatter formatter = new InternalJSONFormatter();
            object tokenResult;
            JSONRequest jsonRequest;
            try
            {
                tokenResult = formatter.Tokenize(requestStream);

                // The Quick stage result is used for routing and authentication. DoRequest
                // deserializes the same tokens again at the Full stage.
                jsonRequest = (JSONRequest)formatter.Deserialize(tokenResult, JSONDeserializeStage.Quick);
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
                context.Response.Write(string.Format("Failed to deserialize request: {0}", exception.Message));
                context.Response.StatusCode = 400;
                result.Done();
                return result;
            }

            try
            {
                object[] parameters;
                // Resolved before authentication, because NeedAuthenticatedUser decides by method.
                // A resolution failure is caught below and returned as a JSON error.
                MethodInfo method = GetMethodFromJSONRequest(jsonRequest, out parameters);

                AuthenticatedUser user = null;
                string AuthErrorContent;
                if (!TryGetAuthenticatedUser(method, out user, out AuthErrorContent))
                {
                    JSONResponse resp = ErrorResponse(jsonRequest, AuthErrorContent);
                    Response.StatusCode = 401;

                    WriteResponse(context, formatter, jsonRequest, resp);
                    result.Done();
                    return result;
                }

                // We always write all of the serialized data to the same client verison, this allows us to change the serialized format of our calls in the future without breaking older clients.
                formatter.ClientVersion = jsonRequest.m_ClientVersion == null ? null : new Version(jsonRequest.m_ClientVersion);

                // Copied to the handler so that FilterOutVersion and GetServerLayers apply the
                // same client version as the serializer.
                ClientVersion = formatter.ClientVersion;

                WorkerServer redirectServer;
                // Redirected methods are forwarded before any local execution, and the result
                // object is handed to JSONRedirects.Redirect to complete.
                if (JSONRedirects.TryGetRedirect(jsonRequest.method, out redirectServer))
                {
                    JSONRedirects.Redirect(result, redirectServer, jsonRequest.method, requestStream, Request, Response, Logger);
                    return result;
                }
                
                bool isSynchronous = false;

                WithCustomAttributes(method, (JsonRpcMethodAttribute attrib) => isSynchronous = attrib.IsSynchronous);                    

                // Only an attribute that names a mode overrides the formatter's default.
                WithCustomAttributes(method, (JsonRpcMethodAttribute attrib) => { if (attrib.GeoStreamMode != GeoStreamMode.NotSpecified) { formatter.GeoStreamMode = attrib.GeoStreamMode; } });

                OutStandingRequest outstandingRequest = new OutStandingRequest(method.Name);
                Logger.Trace("Non-tile Request START {0}", outstandingRequest.ToString());
                // Synchronous methods run on the request thread. They are listed in
                // s_outStandingRequests for that time, and the finally block removes the entry
                // even if DoRequest throws.
                if (isSynchronous)
                {
                    lock (s_outStandingRequests)
                    {
                        s_outStandingRequests.Add(outstandingRequest);
                    }

                    try
                    {
                        DoRequest(context, result, formatter, tokenResult, method, user, request);                        
                    }
                    finally
                    {
                        lock (s_outStandingRequests)
                        {
                            s_outStandingRequests.Remove(outstandingRequest);
                        }
                    }

                    // Puts the placeholder repository back on the request thread after DoRequest
                    // has run on it.
                    Repository.CurrentThreadRepository = s_repository;
                    result.Done();
                    
                }
                else
                {
                    // The task runs DoRequest on a pool thread, and DoRequest writes the response
                    // and completes the result there. The second delegate turns an error message
                    // from the task into an exception.
                    JSONRequestTask task = new JSONRequestTask(GetTaskDescription(method, parameters), context, Logger, () =>
                    {                            
                        DoRequest(context, result, formatter, tokenResult, method, user, request);
                    }, msg => { throw new Exception(msg); });

                    try 
                    {
                        WorkerPool.AddTask(task);
                    }
                    catch (GeoStreamServerBusyException)
                    {
                        GeoStreamStatistics.JsonRequestRejected();
                        Response.StatusCode = 503;
                        result.Done(); 
                    }
                }

                // On the queued path this is logged once the task has been queued, not when the
                // call finishes.
                Logger.Trace("Non-tile Request COMPLETE {0}", outstandingRequest.ToString());

                return result;
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
                WriteResponse(context, formatter, jsonRequest, ErrorResponse(jsonRequest, exception));
                result.Done();
                return result;
            }   
        }

        /// <summary>
        /// For MultiCall the first inner method is named too, for example "MultiCall
        /// (JSONHandler.GetServerInfo)" followed by the request id. parameters[0] is the params
        /// array holding the inner requests.
        /// </summary>
        private string GetTaskDescription(MethodInfo method, object[] parameters)
        {
            if (method.Name == "MultiCall" && !ArrayUtils.IsNullOrEmpty(parameters[0] as object[]))
            {
                object[] innerParameters;
                JSONRequest firstRequest = ((object[])parameters[0])[0] as JSONRequest;
                return string.Format("{0} ({1}.{2}) {3}", method.Name, GetType().Name,
                    GetMethodFromJSONRequest(firstRequest, out innerParameters).Name, RequestId);
            }
            return method.Name + " " + RequestId;
        }

        /// <summary>
        /// Calls the action with the first attribute of type T, inherited ones included, and does
        /// nothing if there is none, so callers keep their defaults. Unlike Invoke, it reads
        /// attributes directly rather than through s_attributeCache.
        /// </summary>
        private static void WithCustomAttributes<T>(MethodInfo method, Action<T> actionToCarryOut)
            where T : Attribute
        {
            object[] attributes = method.GetCustomAttributes(typeof(T), true);
            if (attributes.Length > 0)
                actionToCarryOut((T)attributes[0]);
            
        }

        /// <summary>
        /// Exempt methods succeed with a null user. An AuthenticationException becomes false, with
        /// its message and every inner message joined by CRLF. Any other exception propagates to
        /// BeginProcessRequest's catch.
        /// </summary>
        private bool TryGetAuthenticatedUser(MethodInfo method, out AuthenticatedUser user, out string error)
        {
            user = null;
            error = string.Empty;

            if (NeedAuthenticatedUser(method))
            {
                try
                {
                    user = ServerAuthenticator.ValidateRequest(Request);
                }
                catch (AuthenticationException ex)
                {
                    Logger.LogException(ex);
                    error = ex.Message;
                    for (Exception e = ex.InnerException; e != null; e = e.InnerException)
                    {
                        error = error + "\r\n" + e.Message;
                    }

                    return false;
                }
            }
            return true;
        }

        private bool NeedAuthenticatedUser(MethodInfo method)
        {
            // Compares the CLR method name, not the RPC name, in any casing. Here the two coincide
            // for Test and Version.
            return !method.Name.Equals("Test", StringComparison.CurrentCultureIgnoreCase)
                    && !method.Name.Equals("Version", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Runs on the request thread or a pool thread. It deserializes quickly first so that an
        /// error response can still carry the request id if the Full stage fails. It then selects
        /// the user's datasets, deserializes fully and invokes. It always writes a response and
        /// completes the result, even after an exception.
        /// </summary>
        private void DoRequest(HttpContext context, ThreadResult result, InternalJSONFormatter formatter, object tokenized, MethodInfo method, AuthenticatedUser user, string rawRequest)
        {
            JSONResponse response = null;
            JSONRequest jsonRequest = (JSONRequest)formatter.Deserialize(tokenized, JSONDeserializeStage.Quick);
            jsonRequest.RequestString = rawRequest;
            this.user = user;
            try
            {
                // only methods that need it should have this check.
                if (NeedAuthenticatedUser(method))
                {
                    this.user.SetCurrentRepository(jsonRequest.datasets);
                }
                jsonRequest = (JSONRequest)formatter.Deserialize(tokenized, JSONDeserializeStage.Full);
                jsonRequest.RequestString = rawRequest;

                response = Invoke(jsonRequest);

                if (response.errorInfo != null)
                {
                    Logger.LogException(response.errorInfo.m_OriginalException, "Raw JSON request: {0}", rawRequest);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, "Raw JSON request: {0}", rawRequest);
                response = ErrorResponse(jsonRequest, e);
            }

            WriteResponse(context, formatter, jsonRequest, response);
            result.Done();
        }

        /// <summary>
        /// Compression is applied only when enabled in configuration and not declined by the
        /// request. Failures are counted unless they are timeouts. A valid "c" query value produces
        /// JSONP, and anything else produces plain JSON.
        /// </summary>
        private void WriteResponse(HttpContext context, InternalJSONFormatter formatter, JSONRequest request, JSONResponse response)
        {
            if (s_compressJSON && !request.m_requestUncompressedJson)
            {
                CompressStreamIfAvailable();
            }
            if (response.errorInfo != null && !response.DidTimeOut)
            {
                GeoStreamStatistics.JsonRequestFailed();
            }
            string callbackName = Request.QueryString["c"];
            if (callbackName != null && RegexJsonpCallbackName.IsMatch(callbackName))
            {
                context.Response.ContentType = "application/javascript";

                StringBuilder buffer = new StringBuilder();
                buffer.Append(callbackName);
                buffer.Append("(");
                MemoryStream serializedResponse = GetSerializedResponse(request, formatter, response);
                StreamReader sr = new StreamReader(serializedResponse);
                string responseString = sr.ReadToEnd();
                serializedResponse.Close();
                // The serialized JSON is passed to the callback as a quoted string literal, so the
                // client callback receives text to parse, not an object.
                buffer.Append(QuoteJSON(responseString));
                buffer.Append(")");

                context.Response.Write(buffer.ToString());
            }
            else
            {
                context.Response.ContentType = "application/json";
                using (MemoryStream serializedResponse = GetSerializedResponse(request, formatter, response))
                {
                    // GetBuffer returns the underlying array, which can be longer than the data,
                    // so only Length bytes are written.
                    byte[] buffer = serializedResponse.GetBuffer();
                    context.Response.OutputStream.Write(buffer, 0, (int)serializedResponse.Length);
                }
            }
        }

        public void EndProcessRequest(IAsyncResult result)
        {
        }
        #endregion

        #region Write responses
        private JSONResponse ErrorResponse(JSONRequest request, string message)
        {
            return new JSONResponse(new GeoStreamRPCException(message), request.id);
        }

        private JSONResponse ErrorResponse(JSONRequest request, Exception ex)
        {
            // Collects the message of the exception and of each inner exception.
            List<string> messages = new List<string>();
            messages.Add(ex.Message);
            while (ex.InnerException != null)
            {
                messages.Add(ex.InnerException.Message);
                ex = ex.InnerException;
            }
            // {0} is the newline and {1} the joined messages, so the messages follow the colon
            // directly. For example "A" with inner "B" gives "An internal error occurred in
            // GeoStream:A", a newline, "B", and a trailing newline.
            return ErrorResponse(request, string.Format("An internal error occurred in GeoStream:{1}{0}", Environment.NewLine, String.Join(Environment.NewLine, messages.ToArray())));
        }
        #endregion

        #region Serialization
        private MemoryStream GetSerializedResponse(JSONRequest request, InternalJSONFormatter formatter, JSONResponse response)
        {
            // Request["rspformat"] searches all request collections. Only the exact value "json"
            // selects the JSON format, and anything else, including absence, selects JSON2.
            InternalJSONFormatter.JSONFormat format = (Request["rspformat"] == "json")
                                                          ? InternalJSONFormatter.JSONFormat.JSON
                                                          : InternalJSONFormatter.JSONFormat.JSON2;
            MemoryStream responseStream = new MemoryStream();
            try
            {
                formatter.Serialize(responseStream, response, format);
                Logger.Outgoing(Encoding.UTF8.GetString(responseStream.GetBuffer(), 0, (int)responseStream.Length));
            }
            catch (Exception exception)
            {
                // If serialization fails, an error response is serialized into a fresh stream
                // instead, so the client still gets valid output. A failure in that second attempt
                // propagates.
                Logger.LogException(exception);
                response = ErrorResponse(request, exception);
                responseStream = new MemoryStream();
                formatter.Serialize(responseStream, response, format);
            }
            // Rewound so callers can read the stream from the start.
            responseStream.Seek(0L, SeekOrigin.Begin);
            return responseStream;
        }

        private static string JSONResponseToString(JSONResponse response, InternalJSONFormatter.JSONFormat format)
        {
            MemoryStream serializedResponse = new MemoryStream();
            InternalJSONFormatter freshFormatter = new InternalJSONFormatter();
            freshFormatter.Serialize(serializedResponse, response, format);
            serializedResponse.Position = 0L;
            StreamReader sr = new StreamReader(serializedResponse);
            return sr.ReadToEnd();
        }
        #endregion

        /// <summary>
        /// Outcome of one InvokeMethod call. The timeout and return flags are set from Runner
        /// callbacks on other threads while the method is still running.
        /// </summary>
        private class CallResult
        {
            public object ReturnValue;
            public Exception Exception;
            public bool SoftTimedOut;
            public bool HardTimedOut;
            public bool Returned;

            public bool ReturnedEarly
            {
                // True when the method was asked to return early and was not also hard-timed-out.
                get { return Returned && !HardTimedOut; }
            }
        }
    }
}
