using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

using NativeInterop;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.GeoStream.Authentication;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Util;
using Zennetia.SyraLor.Traffic;

namespace Zennetia.SyraLor.Repositories
{
    /// <summary>
    /// Repository for GeoStream servers
    /// </summary>
    /// <remarks>
    /// A GeoStreamRepository is the main connection with a geostream server, you give it the
    /// server URL(s), username and password and it handles the authentication for you and
    /// provides different methods for getting the actual data.<br />
    /// <br />
    /// You can also control things like which DataSets to use, whether to use authentication
    /// cookies or not, whether or not to compress GeoStream responses, etc.
    /// </remarks>
    [Unobfuscated]
    [SuppressMessage("Microsoft.Design", "CA1063", Justification = "Subclassed by unit tests dll")]
    public class GeoStreamRepository : Repository, IDisposable
    {
        internal delegate void RepositoryInitializer(GeoStreamRepository repository);

        /// <summary>
        /// The authentication mode used in establishing a connection to the server.
        /// </summary>
        public enum AuthenticationMode
        {
            /// <summary>
            /// Use browser-style cookies to authenticate for multiple requests.
            /// </summary>
            Cookie = 1,
            /// <summary>
            /// Pass authentication information in the Url with each request.
            /// Useful for firewalls that may not allow cookies to be used between requests.
            /// </summary>
            Url = 2,
            /// <summary>
            /// Accept tile requests from addresses within a predefined IP range.
            /// This should only be used on closed networks with a predefined list of expected IP ranges.
            /// </summary>
            UnauthenticatedTileRequests = 4,
        }

        /// <summary>
        /// Specified what kind of traffic is being requested (LTM Live Traffic Manager, historic, or none.)
        /// </summary>
        [Flags]
        public enum TrafficType
        {
            /// <summary>
            /// No traffic. (This does not in any way behave like a live traffic manager, use it for requests where the base 
            /// map should be retrieved with road speed not contstrained by current traffic situation. Examples of this are
            /// route requests for load plans and length of day calculations.)
            /// </summary>
            None = 0,

            /// <summary>
            /// Live Traffic Manager
            /// </summary>
            Live = 1,

            /// <summary>
            /// Historic traffic
            /// </summary>
            Historic = 2,
        }

        /// <summary>
        /// The disk cache is capped at 50 MiB, since 52428800 = 50 × 1024 × 1024.
        /// </summary>
        private const long DiskCacheSizeBytes = 52428800L;
        private const int DefaultMaxParallelTileFetchThreads = 8;
        private const int MinSmartThreadPoolSize = 20;

        // Any time you do an operation that may be updated by another thread/process you
        // should require a specific version
        private readonly Version requiredGeostreamFeatureVersion = new Version("3.0.1.0");
        private readonly Version geoStreamTrafficInfoVersion = new Version("4.49.0.0");

        private RepositoryInitializer initializer;
        private GeoStreamClient mulServerRepoConnection;
        private TileFetcher tileFetcher;
        private ImageCache tileCache;

        private string serverInfoVersion;

        private string copyrightString;
        private string serverVersion;

        private bool compressJsonResponses = true;
        private bool isDisposed;

        private Version serversSyraLorVersion;

        private string[] currentDatasetNames;

        private int? cacheDatasetHashCode;

        private int maxParallelTileFetchThreads;
        private int tileMemoryCacheSize = 100;
        private string diskCacheFilePath = DefaultDiskCacheLocation;

        private ServerInfo serverInformation;
        private DateTime serverInformationDownloadTime;
        private Dictionary<Country, DrivingSide> cachedDrivingSides = new Dictionary<Country, DrivingSide>();
        private object cachedDrivingSidesLockObj = new object();

        private readonly object serverInfoLockObj = new object();
        private readonly object diskCacheSettingsLockObj = new object();

        private Dictionary<TrafficType, string> trafficIdMappings;

        static GeoStreamRepository()
        {
            // On Windows the cache sits under the TEMP environment variable; if TEMP is unset,
            // Path.Combine throws and the type fails to initialise.
            DefaultDiskCacheLocation = PlatformInfo.IsWindows
                ? Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "GeoStreamCache")
                : "/var/GeoStreamCache";
        }

        /// <summary>
        /// Initialise A new GeoStreamRepository.
        /// </summary>
        /// <param name="servers">A list of servers to use.<br />
        /// If multiple servers are used, it treats them as a "Server farm", which means that
        /// from track to track it's possible for a different server to be used.<br />
        /// This can speed up performance, but may lead to issues with stray tracks,
        /// especially if you are providing your own routing engine, since each server may use
        /// a different dataset version which will have issues with headings.
        /// </param>
        public GeoStreamRepository(params string[] servers)
            : this(string.Empty, string.Empty, servers) { }

        /// <summary>
        /// Initialise A new GeoStreamRepository.
        /// </summary>
        /// <param name="username">The username for authentication.</param>
        /// <param name="password">The password for authentication.</param>
        /// <param name="servers">A list of servers to use.<br />
        /// If multiple servers are used, it treats them as a "Server farm", which means that
        /// from track to track it's possible for a different server to be used.<br />
        /// This can speed up performance, but may lead to issues with stray tracks,
        /// especially if you are providing your own routing engine, since each server may use
        /// a different dataset version which will have issues with headings.
        /// </param>
        public GeoStreamRepository(string username, string password, params string[] servers)
            : this(username, password, 0, servers) { }

        /// <summary>
        /// Initialise A new GeoStreamRepository.
        /// </summary>
        /// <param name="username">The username for authentication.</param>
        /// <param name="password">The password for authentication.</param>
        /// <param name="authMode">The authentication mode to use.
        /// </param>
        /// <param name="servers">A list of servers to use.<br />
        /// If multiple servers are used, it treats them as a "Server farm", which means that
        /// from track to track it's possible for a different server to be used.<br />
        /// This can speed up performance, but may lead to issues with stray tracks,
        /// especially if you are providing your own routing engine, since each server may use
        /// a different dataset version which will have issues with headings.
        /// </param>
        public GeoStreamRepository(string username, string password, AuthenticationMode authMode, params string[] servers)
            : this(username, password, 0, null, authMode, servers) { }

        /// <summary>
        /// Initialise A new GeoStreamRepository.
        /// </summary>
        /// <param name="username">The username for authentication.</param>
        /// <param name="password">The password for authentication.</param>
        /// <param name="servers">A list of servers to use.<br />
        /// If multiple servers are used, it treats them as a "Server farm", which means that
        /// from track to track it's possible for a different server to be used.<br />
        /// This can speed up performance, but may lead to issues with stray tracks,
        /// especially if you are providing your own routing engine, since each server may use
        /// a different dataset version which will have issues with headings.
        /// </param>
        /// <param name="duration">The duration the authentication should remain valid on the server - set to 0 to
        /// leave it up to the server to use it's default.</param>
        public GeoStreamRepository(string username, string password, int duration, params string[] servers)
            : this(username, password, duration, null, servers) { }

        /// <summary>
        /// Initialise A new GeoStreamRepository.
        /// </summary>
        /// <param name="proxy">A proxy that can be set to match browser settings.</param>
        /// <param name="servers">A list of servers to use.<br />
        /// If multiple servers are used, it treats them as a "Server farm", which means that
        /// from track to track it's possible for a different server to be used.<br />
        /// This can speed up performance, but may lead to issues with stray tracks,
        /// especially if you are providing your own routing engine, since each server may use
        /// a different dataset version which will have issues with headings.
        /// </param>
        public GeoStreamRepository(WebProxy proxy, params string[] servers)
            : this(string.Empty, string.Empty, 0, proxy, servers) { }

        /// <summary>
        /// Initialise A new GeoStreamRepository.
        /// </summary>
        /// <param name="username">The username for authentication.</param>
        /// <param name="password">The password for authentication.</param>
        /// <param name="duration">The duration the authentication should remain valid on the server.
        /// Set to 0 to leave it up to the server to use it's default.</param>
        /// <param name="proxy">A proxy that can be set to match browser settings.</param>
        /// <param name="servers">A list of servers to use.<br />
        /// If multiple servers are used, it treats them as a "Server farm", which means that
        /// from track to track it's possible for a different server to be used.<br />
        /// This can speed up performance, but may lead to issues with stray tracks,
        /// especially if you are providing your own routing engine, since each server may use
        /// a different dataset version which will have issues with headings.
        /// </param>
        public GeoStreamRepository(string username, string password, int duration, WebProxy proxy, params string[] servers)
            : this(username, password, duration, proxy, AuthenticationMode.Cookie, servers) { }

        /// <summary>
        /// Initialise A new GeoStreamRepository.
        /// </summary>
        /// <param name="username">The username for authentication.</param>
        /// <param name="password">The password for authentication.</param>
        /// <param name="duration">The duration the authentication should remain valid on the server. Set to 0 to
        /// leave it up to the server to use it's default.</param>
        /// <param name="proxy">A proxy that can be set to match browser settings. You can optionally set this to null
        /// to have it use global default proxy settings. This can be very important as it seems that the DefaultWebProxy
        /// doesn't respect browser settings.</param>
        /// <param name="authMode">The authentication mode to use.</param>
        /// <param name="servers">A list of servers to use.<br />
        /// If multiple servers are used, it treats them as a "Server farm", which means that
        /// from track to track it's possible for a different server to be used.<br />
        /// This can speed up performance, but may lead to issues with stray tracks,
        /// especially if you are providing your own routing engine, since each server may use
        /// a different dataset version which will have issues with headings.
        /// </param>
        public GeoStreamRepository(string username, string password, int duration, WebProxy proxy, AuthenticationMode authMode, params string[] servers)
        {
            SyraLorLicense.RequireGeoStreamClient();

            mulServerRepoConnection = new GeoStreamClient(this, servers, username, password, duration, authMode, true);
            mulServerRepoConnection.Proxy = proxy;

            CacheServerDetails();
            maxParallelTileFetchThreads = DefaultMaxParallelTileFetchThreads;
        }

        internal GeoStreamRepository(string sessionId, AuthenticationMode authMode, RepositoryInitializer initializer, params string[] servers)
        {
            SyraLorLicense.RequireGeoStreamClient();
            
            this.initializer = initializer;

            // The session constructor passes RunInitializer as a callback, so the initializer runs
            // whenever the client asks for it, not only during construction.
            mulServerRepoConnection = new GeoStreamClient(this, servers, sessionId, authMode, RunInitializer, true);
            
            CacheServerDetails();
            maxParallelTileFetchThreads = DefaultMaxParallelTileFetchThreads;
        }

        void RunInitializer()
        {
            initializer(this);
        }

        /// <summary>
        /// Gets or sets the AuthToken for this object. This property is meant to be used internally for GeoStream sessions.
        /// The AuthToken allows sessions to share their AuthToken with children GeoStream repository instances. To share an 
        /// AuthToken, use the AuthToken property of the parent GeoStreamRepository instance.
        /// </summary>
        public string AuthToken
        {
            get { return Connection.AuthToken; }
            internal set { Connection.AuthToken = value; }
        }

        /// <summary>
        /// Set this to true in order to enable keep-alive for all requests.
        /// </summary>
        public bool UseKeepAlive
        {
            get
            {
                return mulServerRepoConnection.KeepAlive;
            }
            set
            {
                mulServerRepoConnection.KeepAlive = value;
            }
        }

        /// <summary>
        /// Set to false to disable 100-Continue behaviour (and save one round trip
        /// per request).  Some firewalls & configurations may need this.
        /// Default is true.
        /// </summary>
        public bool Expect100Continue
        {
            get
            {
                return mulServerRepoConnection.Expect100Continue;
            }
            set
            {
                mulServerRepoConnection.Expect100Continue = value;
            }
        }
        
        /// <summary>
        /// Disable/Enable GZip responses to compress responses from GeoStream.
        /// This will break PartialPoints requests form GeoStream, so this should
        /// only be used if getting full responses.
        /// </summary>
        public bool CompressJsonResponses
        {
            get { return compressJsonResponses; }
            set { compressJsonResponses = value; }
        }

        /// <summary>
        /// The order matters. The connection is tested and authenticated before the version is
        /// read, and the version must be cached before it can be compared. A server older than the
        /// minimum throws here, so the constructor never returns a repository for it.
        /// </summary>
        void CacheServerDetails()
        {
            mulServerRepoConnection.TestConnection();
            mulServerRepoConnection.Authenticate();
            CacheGeoStreamVersion();

            Version minVersion = new Version(ServerVersion);
            // The minimum version comes from the executing assembly's own configuration file. When
            // that setting is missing or empty, requiredGeostreamFeatureVersion is used instead. A
            // configured value replaces the built-in minimum outright, so it can set the bar lower
            // as well as higher.
            var minimumGeoStreamVersionSetting = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings["MinimumGeoStreamVersion"];

            if (minimumGeoStreamVersionSetting != null && minimumGeoStreamVersionSetting.Value != null
                && minimumGeoStreamVersionSetting.Value.Length > 0)
            {
                // A value that is not a valid version string makes the Version constructor throw,
                // and construction fails with it.
                Version minConfigVersion = new Version(minimumGeoStreamVersionSetting.Value.ToString());
                
                if(minVersion < minConfigVersion)
                {
                    throw new GeostreamVersionTooOldException(minVersion, minConfigVersion);
                }
            }
            else if (minVersion < requiredGeostreamFeatureVersion)
            {
                throw new GeostreamVersionTooOldException(minVersion, requiredGeostreamFeatureVersion);
            }
        }
        

        /// <summary>
        /// Gets the vendor version of the resources served up by this repository's
        /// GeoStream server.
        /// </summary>
        /// <value>The vendor version, or the empty string <see cref="string.Empty"/> if the server
        /// does not provide one.</value>
        public override string VendorVersion
        {
            get
            {
                // Servers below 4.69 always give the empty string and are never asked. The answer
                // is cached after the first call, and an RPC failure is cached as empty, so the
                // request is not retried.
                if (serversSyraLorVersion >= new Version(4, 69))
                {
                    if(serverInfoVersion == null)
                    {
                        try
                        {
                            serverInfoVersion = (string)Invoke("settings.ashx", "GetVendorVersion");
                        }
                        catch (GeoStreamRPCException)
                        {
                            serverInfoVersion = string.Empty;
                        }
                    }
                    return serverInfoVersion;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Used to get a hash that represents the current dataset loaded by the GeoStream server,
        /// if the repository is using more than one server it will get the hashcode of the server
        /// that's in use.
        /// </summary>
        /// <exception cref="GeoStreamRPCException">Thrown if communication with the GeoStream server
        /// fails.</exception> 
        [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Exceptions are documented")]
        [SuppressMessage("Microsoft.Design", "CA1068", Justification = "Not relevant, this is a custom event")]
        public override int DatasetHashCode
        {
            get
            {
                if (cacheDatasetHashCode == null)
                {
                    try
                    {
                        // The server sends the hash as a hexadecimal string. For example, "1A2B"
                        // parses to 6699.
                        cacheDatasetHashCode = int.Parse((string)
                            Invoke("geocoder.ashx", "getDatasetHashCode"), NumberStyles.HexNumber);
                    }
                    catch (GeoStreamRPCException)
                    {
                        // An RPC failure is cached as 0, so later reads return 0 until UseDataSets
                        // clears the cache.
                        cacheDatasetHashCode = 0;
                    }
                }
                return cacheDatasetHashCode.Value;
            }
        }

        /// <summary>
        /// Used to check if a given server contains a given country.
        /// </summary>
        /// <param name="country">The country to check for<br />
        /// See <see cref="Countries"/> for a list of what countries
        /// this server has.</param>
        /// <returns>True if the server has that country, otherwise false.</returns>
        public override bool HasCountry(Country country)
        {
            return (bool)Invoke("settings.ashx", "HaveCountry", country);
        }

        /// <summary>
        /// Returns the side of the road that traffic travels on in a specific country
        /// </summary>
        /// <param name="country">The countyr to get the driving side for</param>
        /// <returns>The driving side</returns>
        public override DrivingSide GetDrivingSide(Country country)
        {
            // The lock is released during the remote call, so two threads can both query the same
            // country; the last writer wins, and both write the same kind of value.
            DrivingSide drivingSide = DrivingSide.Unknown;
            lock (cachedDrivingSidesLockObj)
            {
                if (cachedDrivingSides.TryGetValue(country, out drivingSide))
                {
                    return drivingSide;
                }
            }
            // Servers below 4.53 are never asked. Unknown is cached for them, so every later call
            // for that country returns Unknown without another request.
            if (serversSyraLorVersion >= new Version(4, 53))
            {
                object returnValue = Invoke("settings.ashx", "GetDrivingSide", country);
                // The server may answer with the enum name as a string or with a value that can be
                // cast directly. A name that does not parse leaves Unknown, and that Unknown is
                // cached too.
                if (returnValue is string)
                {
                    try
                    {
                        drivingSide = (DrivingSide)Enum.Parse(typeof(DrivingSide), returnValue as string);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                else if (returnValue != null)
                {
                    drivingSide = (DrivingSide)returnValue;
                }
            }
            lock (cachedDrivingSidesLockObj)
            {
                cachedDrivingSides[country] = drivingSide;
            }
            return drivingSide;
        }

        /// <summary>
        /// Gets the avaliable datasets from the GeoStream server.<br />
        /// See <see cref="UseDataSets(DataSet[])"/> which can be used to change
        /// the dataset used.
        /// </summary>
        public DataSet[] AvailableDataSets
        {
            get
            {
                if (serversSyraLorVersion >= new Version(3, 1))
                {
                    object[] names = (object[])
                        Invoke("settings.ashx", "GetAvailableData");

                    var datasets = new DataSet[names.Length];

                    // Array.Copy casts each element, so an element that is not a DataSet throws
                    // InvalidCastException.
                    Array.Copy(names, datasets, names.Length);
                    return datasets;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the names of the current datasets used on the GeoStream server
        /// </summary>
        public string[] CurrentDataSetNames
        {
            get
            {
                return currentDatasetNames;
            }
        }

        /// <summary>
        /// Gets a data set used by default
        /// </summary>
        public DataSet DefaultDataSet
        {
            get
            {
                if (serversSyraLorVersion >= new Version(3, 1))
                {
                    return (DataSet)
                        Invoke("settings.ashx", "GetDefaultDataSet");
                }
                return null;
            }
        }

        /// <summary>
        /// Get a list of DataSets avaliable on the GeoStream server and exclusively states which
        /// of those datasets to use. This can be used to switch between data in one instance of a GeoStream server.
        /// </summary>
        /// <param name="datasets">A list of datasets to use.<br />
        /// See <see cref="AvailableDataSets"/> for a list of datasets to use.
        /// </param> 
        [SuppressMessage("Microsoft.Naming", "CA1716", Justification = "'dataset' is the correct term")]
        [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Parameters necessarily not nullable")]
        [SuppressMessage("Microsoft.Design", "CA1021", Justification = "Ref isn't needed")]
        public void UseDataSets(params DataSet[] datasets)
        {
            var names = new string[datasets.Length];

            for (int i = 0; i < datasets.Length; i++)
            {
                names[i] = datasets[i].Name;
            }

            UseDataSets(names);
        }

        /// <summary>
        /// Gets a list of DataSets avaliable on the GeoStream server and exclusively states which
        /// of those datasets to use.
        /// </summary>
        /// <param name="datasets">
        /// The names of the datasets to use.<br />
        /// See <see cref="AvailableDataSets"/> for a list of datasets to use.
        /// </param>
        [SuppressMessage("Microsoft.Naming", "CA1716", Justification = "'dataset' is the correct term")]
        [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Parameters necessarily not nullable")]
        [SuppressMessage("Microsoft.Design", "CA1019", Justification = "Superfluous")]
        public void UseDataSets(params string[] datasets)
        {
            currentDatasetNames = datasets;
            cacheDatasetHashCode = null;
            copyrightString = null;
        }

        /// <summary>
        /// Not supported for a GeoStream Repository; always throws.
        /// </summary>
        public override bool HasGlobalData
        {
            get
            {
                throw new NotImplementedException("This action is not supported in GeoStream mode");
            }
        }

        /// <summary>
        /// Returns an array of countries this server contains - implemented as a property instead
        /// of a method so that actual dataset used can be queried.
        /// </summary>
        public override Country[] Countries
        {
            get
            {
                object[] countryNames = (object[])
                    Invoke("settings.ashx", "Countries");
                var countries = new Country[countryNames.Length];
                int i = 0;
                foreach (object country in countryNames)
                {
                    // Country names are matched without regard to case. A name with no matching
                    // Country throws ArgumentException and the whole property fails.
                    countries[i] = (Country)Enum.Parse(typeof(Country), country.ToString(), true);
                    i++;
                }
                return countries;
            }
        }

        /// <summary>
        /// Gets a string representation of the copyright information for this repository.
        /// If the repository is switched to use a different dataset, this string should instead return the
        /// copyright information associated with the specific dataset.
        /// This should always also include the correct copyright string for how long the repository has been
        /// open for. This may mean that long copyright strings will need to be constructed, but
        /// that's the safest legal option.
        /// </summary>
        public override string CopyrightString
        {
            get
            {
                if (copyrightString == null)
                {
                    copyrightString = (string)
                        Invoke("settings.ashx", "GetCopyrightString");
                }
                return copyrightString;
            }
        }

        /// <summary>
        /// Gets the recommended TileSize from the Server that this repository is connected to.
        /// </summary>
        public int RecommendedTileSize
        {
            get
            {
                return ServerInfo.RecommendedTileSize;
            }
        }

        /// <summary>
        /// Not supported for a GeoStream Repository; always throws.
        /// </summary>
        public override string[] Regions
        {
            get
            {
                throw new NotSupportedException("Cannot retrieve regions from a GeoStreamRepository object");
            }
        }

        /// <summary>
        /// A cached version of all the server details for the geostream server this repository is connected to.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811", Justification = "Should it be callable from external code?")]
        [Unobfuscated]
        internal ServerInfo ServerInfo
        {
            get
            {
                // The server info is loaded at most once under the lock. Calling LoadServerInfo
                // directly replaces it and resets the timestamp.
                lock (serverInfoLockObj)
                {
                    if (serverInformation == null)
                    {
                        LoadServerInfo();
                    }
                }
                return serverInformation;
            }
        }

        internal void LoadServerInfo()
        {
            serverInformation = ((ServerInfo)Invoke("settings.ashx", "GetServerInfo")); 
            serverInformationDownloadTime = DateTime.UtcNow;
        }

        internal DateTime ServerInfoTimestamp
        {
            get { return this.serverInformationDownloadTime; }
        }

        private Dictionary<TrafficType, string> trafficTypeFeatureHashes
        {
            get
            {
                if(trafficIdMappings == null)
                {
                    // Servers older than geoStreamTrafficInfoVersion get an empty map, so
                    // GetTraffic returns null for every type. The map is built once and never
                    // refreshed.
                    if(new Version(ServerVersion) < geoStreamTrafficInfoVersion)
                    {
                        trafficIdMappings = new Dictionary<TrafficType, string>();
                    }
                    else
                    {
                        var trafficIdMap = (Dictionary<string, string>)Invoke("settings.ashx", "GetTrafficIdMappings");
                        trafficIdMappings = TrafficIdMapDictionaryToTrafficTypeMapForDictionary(trafficIdMap);
                    }
                }
                return trafficIdMappings;
            }
        }

        private Dictionary<TrafficType, string> TrafficIdMapDictionaryToTrafficTypeMapForDictionary(Dictionary<string, string> trafficIdMap)
        {
            var result = new Dictionary<TrafficType, string>();
            foreach (var keyValue in trafficIdMap)
            {
                var featureSetName = keyValue.Key;
                var gfh = keyValue.Value;

                TrafficType type;
                // Names that match no TrafficType, ignoring case, are skipped. A duplicate name
                // overwrites the earlier entry.
                if (EnumParser<Enum>.ValueForNameIgnoreCase<TrafficType>(featureSetName, out type))
                {
                    result[type] = gfh;
                }
            }
            return result;
        }

        internal GeostreamTraffic GetTraffic(TrafficType gsTrafficType)
        {
            string trafficMAskFeatureHash;
            if(trafficTypeFeatureHashes.TryGetValue(gsTrafficType, out trafficMAskFeatureHash))
            {
                return new GeostreamTraffic(trafficMAskFeatureHash);
            }
            return null;
        }

        /// <summary>
        /// Gets an array of Maps representing the data available in this repository
        /// accurate to this country. Which Regions each map covers determines the zoom levels it's available
        /// for.
        /// </summary>
        public override RepositoryBoundingBoxData[] BoundingBoxData
        {
            get
            {
                // Only the default dataset's bounding boxes are returned. If no dataset has that
                // name, the result is an empty array.
                foreach (var dataSetInfo in ServerInfo.DataSetsRepositoryData)
                {
                    if(dataSetInfo.DataSetName == ServerInfo.DefaultDataSetName)
                    {
                        return dataSetInfo.BoundingBoxData;
                    }
                }
                return new RepositoryBoundingBoxData[0];
            }
        }

        internal String DefaultDataSetName
        {
            get
            {
                return ServerInfo.DefaultDataSetName;
            }
        }

        internal String MapStyleHash
        {
            get
            {
                return ServerInfo.GetMapStyleHash(string.Empty);
            }
        }

        internal override void ApplyTo(Action<Repository> action)
        {
            action(this);
        }

        /// <summary>
        /// Gets and set the maximum number of parallel tile fetch threads
        /// this repository will use.  Default is 8.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720", Justification = "The types are for internal use only")]
        public int MaxParallelTileFetchThreads
        {
            get
            {
                return maxParallelTileFetchThreads;
            }
            set
            {
                // Zero or a negative value throws, which keeps the fetcher from being created with
                // no threads.
                if (value <= 0)
                {
                    throw new ArgumentException("MaxParallelTileFetchThreads must be greater than 0");
                }
                maxParallelTileFetchThreads = value;
            }
        }

        internal TileFetcher TileFetcher
        {
            get
            {
                if (tileFetcher == null)
                {
                    // The thread count is read only once, when the fetcher is created, so changing
                    // MaxParallelTileFetchThreads afterwards has no effect on it.
                    tileFetcher = new TileFetcher(this, MaxParallelTileFetchThreads, MinSmartThreadPoolSize);
                }
                return tileFetcher;
            }
        }

        internal ImageCacheBase TileCache
        {
            get
            {
                lock (diskCacheSettingsLockObj)
                {
                    if (tileCache == null)
                    {
                        SetupTileCache(true);
                    }
                }
                return tileCache;
            }
        }

        /// <summary>
        /// Tells the Repository whether tile data will be interacted with local disc cache as well as any memory cache.
        /// </summary>
        public bool UseDiskTileCache
        {
            get
            {
                // Reading this creates the tile cache on first use, with the disk cache on.
                return TileCache.NextCache != null;
            }
            set
            {
                // Rebuilding the cache throws away every tile it already holds, so it is rebuilt
                // only when the setting actually changes.
                if (value != UseDiskTileCache)
                {
                    lock (diskCacheSettingsLockObj)
                    {
                        SetupTileCache(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the default location where tile data will be cached to locally on the disk.
        /// </summary>
        public static string DefaultDiskCacheLocation { get; private set; }

        /// <summary>
        /// Gets and sets the where tile data will be cached to locally on the disk.
        /// </summary>
        public string DiskCacheLocation
        {
            get { return diskCacheFilePath; }
            set
            {
                // The path is normalised first, so relative paths and the stored path compare as
                // full paths. Read and write access is tested only if the directory already
                // exists.
                var fullPath = Path.GetFullPath(value);
                if(Directory.Exists(fullPath))
                {
                    TestReadWriteAccess(fullPath);
                }
                if (fullPath != diskCacheFilePath)
                {
                    diskCacheFilePath = fullPath;
                    // Only a cache that uses the disk is rebuilt for the new path; a memory-only
                    // cache keeps running unchanged.
                    if(UseDiskTileCache)
                    {
                        lock (diskCacheSettingsLockObj)
                        {
                            SetupTileCache(true);
                        }
                    }
                }
            }
        }

        private void TestReadWriteAccess(string path)
        {
            var temptesFile = Path.Combine(path, Path.GetRandomFileName());
            try
            {
                // The loop picks a random name that does not exist yet, so the test never
                // overwrites or deletes a file already there.
                while (File.Exists(temptesFile))
                {
                    temptesFile = Path.Combine(path, Path.GetRandomFileName());
                }
                File.Create(temptesFile).Close();
                File.Open(temptesFile, FileMode.Open, FileAccess.Read).Close();
                File.Delete(temptesFile);
            }
            catch (UnauthorizedAccessException ex)
            {
                // The file is removed on a best-effort basis before the error is rethrown with the
                // path named, and the original error kept as the inner exception.
                try
                {
                    File.Delete(temptesFile);
                } catch
                {
                    // doesn't matter at this point, couldn't open for reading and thus today is not a good day
                }
                throw new UnauthorizedAccessException(string.Format("Read or write access missing for '{0}'", path), ex);
            }
        }

        /// <summary>
        /// Gets the server URLs currently in the connection pool.
        /// </summary>
        public string[] ServerURLs
        {
            get { return mulServerRepoConnection.ServerUrls; }
        }

        internal GeoStreamClient Connection
        {
            get { return mulServerRepoConnection; }
            set { mulServerRepoConnection = value; }
        }

        void CacheGeoStreamVersion()
        {
            // This request uses the target "Settings.ashx" with a capital S, while every other
            // call in this class uses "settings.ashx".
            serverVersion = (string)Invoke("Settings.ashx", "Version");
            // A server that sends no version is treated as exactly the required feature version,
            // so it passes the default minimum check.
            if (string.IsNullOrEmpty(serverVersion))
            {
                serverVersion = requiredGeostreamFeatureVersion.ToString();
            }
            serversSyraLorVersion = new Version(serverVersion);
        }

        /// <summary>
        /// The timeout (in Milliseconds) used for all Normal Json requests.
        /// </summary>
        public int RequestTimeoutMs
        {
            get {
                return mulServerRepoConnection.RequestTimeout;
            }
            set {
                    mulServerRepoConnection.RequestTimeout = value;
            }
        }

        /// <summary>
        /// The timeout (in Milliseconds) used for all tile requests.
        /// </summary>
        public int TileRequestTimeoutMs
        {
            get
            {
                return mulServerRepoConnection.ReadWriteTimeout;
            }
            set
            {
                mulServerRepoConnection.ReadWriteTimeout = value;
            }
        }

        /// <summary>
        /// Gets the GeoStream versions of the cuurently connected server.
        /// </summary>
        public string ServerVersion
        {
            get
            {
                return this.serverVersion;
            }
        }

        internal JSONResponse[] BatchInvoke(string target, string method, params object[][] args)
        {
            return BatchInvoke(new JSONCall(target), method, args);
        }

        internal JSONResponse[] BatchInvoke(JSONCall call, string method, [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Internal helper method, this is a false positive.")] params object[][] args)
        {
            // This overload sends every call in one batch and ignores errors.
            return BatchInvoke(call, method, args[0].Length, true, args);
        }

        internal JSONResponse[] BatchInvoke(string target, string method, int batchSize, params object[][] args)
        {
            return BatchInvoke(new JSONCall(target), method, batchSize, true, args);
        }

        internal JSONResponse[] BatchInvoke(string target, string method, int batchSize, bool ignoreErrors, params object[][] args)
        {
            return BatchInvoke(new JSONCall(target), method, batchSize, ignoreErrors, args);
        }

        internal JSONResponse[] BatchInvoke(JSONCall call, string method, int batchSize, bool ignoreErrors, [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Internal helper method, this is a false positive.")] params object[][] args)
        {
            // Every column in args must be as long as args[0], which sets the call count. Call i
            // takes element i of each column, so a shorter column fails with an index error while
            // the calls are being built.
            int argCount = args[0].Length;

            // A batchSize of zero, negative or larger than the argument count collapses to a
            // single batch holding every call. Example: 10 calls with batchSize 0 or 25 become one
            // batch of 10.
            if (batchSize <= 0 || batchSize > argCount)
            {
                batchSize = argCount;
            }

            var calls = new object[argCount];
            var responses = new JSONResponse[calls.Length];

            for (int i = 0; i < args[0].Length; i++)
            {
                // The anonymous delegate captures the loop variable i. It is safe only because
                // ConvertAll runs it at once, inside this iteration; if that call were deferred,
                // each call would read a later index.
                calls[i] = JSONCall.CreateMethodInvocation(method, ArrayUtils.ConvertAll(args, delegate(object[] o)
                { return o[i]; }));
            }

            for (int i = 0; i < calls.Length; i += batchSize)
            {
                // The last batch may be shorter than the rest. Example: 10 calls with batchSize 4
                // are sent as 4, 4 and 2, and the responses are copied back at offsets 0, 4 and 8.
                int size = Math.Min(batchSize, (calls.Length - i));
                object[] invokeCalls = ArrayUtils.SubArray(calls, i, size);
                // Responses are written at the offset their calls started at, so responses[i]
                // always answers calls[i] whatever the batch size.
                call.MultiCall(this, GeoStreamMode.NotSpecified, ignoreErrors, invokeCalls).CopyTo(responses, i);
            }

            return responses;
        }

        /// <summary>
        /// Invokes a method on the GeoStream server.
        /// </summary>
        /// <param name="target">The name of the GeoStream service - should end in .ashx.</param>
        /// <param name="method">The name of the method to invoke</param>
        /// <param name="args">The arguments to pass to the method</param>
        /// <returns>The actual response from GeoStream has been deserialized for you, so it should
        /// only need to be cast to the type you're expecting</returns>
        /// <exception cref="GeoStreamFault">If the dll was unable to talk to the GeoStream server</exception>
        /// <exception cref="GeoStreamRPCException">If anything goes wrong with the call.</exception>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "All exceptions are serialized in the error")]
        [SuppressMessage("Microsoft.Design", "CA1062", Justification = "We are validating @"+"this instead.")]
        [Unobfuscated]
        internal object Invoke(String target, String method, params object[] args)
        {
            return Invoke(new JSONCall(target), method, args);
        }

        /// <summary>
        /// Invokes a method on the GeoStream server through the given call.
        /// </summary>
        /// <param name="call">The call describing the GeoStream service.</param>
        /// <param name="method">The name of the method to invoke</param>
        /// <param name="args">The arguments to pass to the method</param>
        /// <returns>The deserialized response from GeoStream</returns>
        [Unobfuscated]
        internal object Invoke(JSONCall call, String method, params object[] args)
        {
            return call.Invoke(this, method, GeoStreamMode.NotSpecified, args);
        }

        /// <summary>
        /// Invokes a method on the GeoStream server.
        /// </summary>
        /// <param name="target">The name of the GeoStream service - should end in .ashx.</param>
        /// <param name="method">The name of the method to invoke</param>
        /// <param name="geoStreamMode">The type of geostream server which handled the request.</param>
        /// <param name="args">The arguments to pass to the method</param>
        /// <returns>The actual response from GeoStream has been deserialized for you, so it should
        /// only need to be cast to the type you're expecting</returns>
        /// <exception cref="GeoStreamFault">If the dll was unable to talk to the GeoStream server</exception>
        /// <exception cref="GeoStreamRPCException">If anything goes wrong with the call.</exception>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "All exceptions are serialized in the error")]
        [SuppressMessage("Microsoft.Design", "CA1062", Justification = "We are validating @"+"this instead.")]
        [Unobfuscated]
        internal object Invoke(String target, String method, GeoStreamMode geoStreamMode, params object[] args)
        {
            var call = new JSONCall(target);
            return call.Invoke(this, method, geoStreamMode, args);
        }

        /// <summary>
        /// Replaces the tile memory cache, optionally backed by a disk cache.
        /// </summary>
        private void SetupTileCache(bool useDiskCache)
        {
            // The new cache is built before the old one is disposed, so tileCache never points to
            // a disposed cache. Callers hold diskCacheSettingsLockObj.
            var cache = new ImageCache(tileMemoryCacheSize);
            if (useDiskCache)
            {
                cache.NextCache = new DiskImageCache(DiskCacheSizeBytes, this.diskCacheFilePath);
            }
            if (tileCache != null)
            {
                tileCache.Dispose();
            }
            tileCache = cache;
        }

        internal void SetTileCacheCapacity(int maxTiles)
        {
            // The memory cache holds three times the requested tiles and only ever grows. Example:
            // maxTiles 50 gives 150, and a later call with 20 leaves it at 150.
            int memoryCacheSize = maxTiles * 3;
            lock (diskCacheSettingsLockObj)
            {
                if (tileMemoryCacheSize < memoryCacheSize)
                {
                    tileMemoryCacheSize = memoryCacheSize;
                    if (tileCache != null)
                    {
                        tileCache.Capacity = memoryCacheSize;
                    }
                }
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Repository doesn't have a finalizer")]
        protected override void Dispose(bool disposing)
        {
            // Repeat calls to Dispose do nothing, including the base-class disposal.
            if (isDisposed)
            {
                return;
            }
            if (disposing)
            {
                if (tileFetcher != null)
                {
                    tileFetcher.Dispose();
                }
                // Disposal runs under the cache lock so that it cannot race with SetupTileCache
                // swapping the cache. The field is then cleared.
                lock (diskCacheSettingsLockObj)
                {
                    if (tileCache != null)
                    {
                        tileCache.Dispose();
                        tileCache = null;
                    }
                }
            }
            isDisposed = true;

            base.Dispose(disposing);
        }
    }
}
