/*
 * Loads traffic feed definitions from an XML configuration file into static tables guarded by one
 * lock, and serves them by ID to request handlers. LoadConfig clears every table. For each Traffic
 * element it then loads optional style files, works out the refresh and timeout periods, resolves
 * each child element to a source type by reflection, and registers URL-based or
 * property-configured sources on a new TrafficFetcher. A URL source may get a decompressing
 * handler built from GZipStream or from a zip library loaded by reflection. The static constructor
 * sets the directories that LoadConfig combines paths with, before any load is attempted. Each
 * resulting TrafficEntry rounds times down to its refresh period and passes its timeout to every
 * fetch.
 */
namespace NativeInterop
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Net;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Xml;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Diagnostics;
    using Zennetia.SyraLor.Exceptions;
    using Zennetia.SyraLor.GeoStream;
    using Zennetia.SyraLor.GeoStream.Server.Config;
    using Zennetia.SyraLor.Traffic;

    /// <summary>
    ///              Reads traffic definitions from the Service Host traffic definitions configuration file
    ///        Provides methods for obtaining traffic and for iterating over the currently defined
    ///        traffic types. Methods on this class are synchronized so that multiple threads can
    ///        call them.
    /// </summary>
    internal static class TrafficRegistry
    {
        #region Fields

        internal const string ConfigElementName = "TrafficConfig";
        /// <summary>
        /// Maps each Traffic element's ID attribute to its entry; a later element with the same ID
        /// replaces an earlier one. This table, the two style tables and defaultSources are all
        /// read and written under syncLock.
        /// </summary>
        private static Dictionary<string, TrafficRegistry.TrafficEntry> trafficEntries;
        private static string configFileName;
        private static string binDirectory;
        private static string webRootDirectory;
        /// <summary>
        /// Style per traffic ID; an ID has a key here only when a style file was loaded for it.
        /// </summary>
        private static Dictionary<string, MapStyle> styles;
        /// <summary>
        /// Pre-process style per traffic ID, from a prestyle file, or a default clone when no
        /// prestyle is given and the cached default is MapStyle.DefaultStyle.
        /// </summary>
        private static Dictionary<string, MapStyle> preStyles;
        /// <summary>
        /// Maps a normalized DefaultFor key (lower case, no whitespace, comma-separated parts
        /// sorted) to the ID of its default traffic; each key may have only one ID.
        /// </summary>
        private static Dictionary<string, string> defaultSources;
        private static object syncLock;
        /// <summary>
        /// 5 * 60 = 300 seconds, used when neither the Traffic element nor any Refresh attribute in
        /// the document gives a period.
        /// </summary>
        private const int DEFAULT_REFRESH_SECONDS = 5 * 60;
        /// <summary>
        /// Lower bound on a Traffic element's refresh period: smaller configured values are raised
        /// to 10 seconds, which also keeps RoundToPeriod from dividing by zero.
        /// </summary>
        private const int MIN_REFRESH_SECONDS = 10;
        /// <summary>
        /// Used as the fetch timeout when a Traffic element has no FetchTimeout attribute.
        /// </summary>
        private const int DEFAULT_TIMEOUT_SECONDS = 30;
        private static readonly TimeSpan DefaultRefreshPeriod;
        private static readonly TimeSpan MinRefreshPeriod;
        private static readonly TimeSpan DefaultTimeout;
        private static TrafficConfigSource configSource;

        #endregion Fields

        #region Constructors

        static TrafficRegistry()
        {
            trafficEntries =
                new Dictionary<string, TrafficRegistry.TrafficEntry>();
            configFileName = null;
            binDirectory = null;
            webRootDirectory = null;
            styles = new Dictionary<string, MapStyle>();
            preStyles = new Dictionary<string, MapStyle>();
            defaultSources = new Dictionary<string, string>();
            syncLock = new object();
            DefaultRefreshPeriod = TimeSpan.FromSeconds(DEFAULT_REFRESH_SECONDS);
            MinRefreshPeriod = TimeSpan.FromSeconds(MIN_REFRESH_SECONDS);
            DefaultTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SECONDS);
            configSource = new TrafficConfigSource();
            ConfigFileReloader.Instance.AddConfigSource(configSource);


            // Nothing is set up or loaded when the config source has no files, and the directories
            // then stay null. They are assigned before TryReload because LoadConfig combines style
            // paths with webRootDirectory and assembly paths with binDirectory.
            if (configSource.Files.Count > 0)
            {
                //Relative to Binary Directory
                binDirectory = Path.Combine(HttpRuntime.AppDomainAppPath, "bin");

                //Relative to Web Server Root
                webRootDirectory = HttpRuntime.AppDomainAppPath;

                // Load the configuration file
                configSource.TryReload();
            }
        }

        #endregion Constructors

        #region Methods


        /// <summary>
        ///              Get the traffic entry for <paramref name="stringID"></paramref>.
        /// </summary>
        internal static TrafficRegistry.TrafficEntry GetSource(string stringID)
        {
            // A null ID is rejected before the lock is taken, since the dictionary lookup would
            // reject it anyway.
            if (stringID == null)
            {
                throw new ArgumentNullException("A traffic source must be specified");
            }

            // Takes the same lock as LoadConfig, so a lookup waits for a reload in progress to
            // finish instead of seeing half-filled tables.
            lock (syncLock)
            {
                TrafficRegistry.TrafficEntry entry;
                if (!trafficEntries.TryGetValue(
                    stringID, out entry))
                {
                    // Unknown IDs, including every ID after a failed load, raise
                    // IndexOutOfRangeException naming the ID.
                    throw new IndexOutOfRangeException(
                        string.Format("No such traffic source \"{0}\"", stringID));
                }
                return entry;
            }
        }

        /// <summary>
        ///              Get the map style for <paramref name="stringID"></paramref>,
        ///              null if no such traffic or no map style was loaded.
        /// </summary>
        public static MapStyle GetStyle(string stringID)
        {
            // Returns null for an ID with no loaded style. There is no null check here, so a null
            // ID reaches TryGetValue, which throws ArgumentNullException.
            lock (syncLock)
            {
                MapStyle result;
                styles.TryGetValue(stringID, out result);
                return result;
            }
        }

        /// <summary>
        ///              Get the preprocess map style for <paramref name="stringID"></paramref>,
        ///              null if no such traffic or no map style was loaded.
        /// </summary>
        public static MapStyle GetPreStyle(string stringID)
        {
            // Same lookup rules as GetStyle, over the pre-process styles.
            lock (syncLock)
            {
                MapStyle result;
                preStyles.TryGetValue(stringID, out result);
                return result;
            }
        }

        public static Dictionary<string, string> GetDefaultSources()
        {
            lock (syncLock)
            {
                // Returns the registry's own dictionary; LoadConfig clears and refills that same
                // instance.
                return defaultSources;
            }
        }


        #region Configuration Validation

        /// <summary>
        /// Rebuilds every table from the XML file at configPath and returns true, or logs the
        /// exception and returns false with trafficEntries emptied. Any failure, such as a missing
        /// style file, an unresolvable type, bad TimeSpan text or a duplicate DefaultFor key,
        /// aborts the whole load. Only a Traffic element without an ID is skipped, with a logged
        /// error.
        /// </summary>
        internal static bool LoadConfig(string configPath)
        {
            lock (syncLock)
            {
                // Tables are cleared first, so a reload replaces the previous definitions instead
                // of merging with them.
                trafficEntries.Clear();
                styles.Clear();
                preStyles.Clear();
                defaultSources.Clear();

                try
                {
                    var xml = new XmlDocument();
                    // With no resolver, the parser does not fetch external DTDs or entities
                    // referenced by the file.
                    xml.XmlResolver = null;
                    xml.Load(configPath);
                    // Only Traffic elements directly under the root element are read.
                    foreach (XmlNode trafficNode in xml.DocumentElement.SelectNodes("Traffic"))
                    {
                        var fetcher = new TrafficFetcher();
                        string id = TrafficConfigAttribute.ValueOrNull(trafficNode.Attributes["ID"]);
                        if (string.IsNullOrEmpty(id))
                        {
                            Log.Error("A Traffic element in {0} does not contain an ID attribute. Skipping.", configPath);
                        }
                        else
                        {
                            // Load Style
                            string styleFilename = TrafficConfigAttribute.ValueOrNull(trafficNode.Attributes["style"]);
                            // Style names are resolved against the web root; a missing or
                            // unreadable file throws and fails the whole load.
                            if (!string.IsNullOrEmpty(styleFilename))
                            {
                                string stylePath = Path.Combine(webRootDirectory, styleFilename);
                                using (var styleStream = File.OpenRead(stylePath))
                                    styles[id] = MapStyle.Create(
                                                styleStream);
                            }

                            // Load Preprocess Style
                            string preStyleName = TrafficConfigAttribute.ValueOrNull(trafficNode.Attributes["prestyle"]);
                            if (!string.IsNullOrEmpty(preStyleName))
                            {
                                string prestylePath = Path.Combine(webRootDirectory, preStyleName);
                                using (var preStyleStream = File.OpenRead(prestylePath))
                                {
                                    preStyles[id] = MapStyle.Create(
                                        preStyleStream);
                                    // The tileserver parameter is set both on an explicit
                                    // pre-process style and on the default clone below.
                                    preStyles[id].SetParameter("tileserver", true);
                                }
                            }
                            else if (MapStyleCache.GetDefaultStyle() == MapStyle.DefaultStyle)
                            {
                                // The parameter is set on the Clone result, not on the
                                // MapStyle.DefaultStyle object itself.
                                preStyles[id] = MapStyle.DefaultStyle.Clone();
                                preStyles[id].SetParameter("tileserver", true);
                            }
                            
                            // Load Refresh Period
                            TimeSpan refreshPeriod = DefaultRefreshPeriod;
                            // Refresh uses TimeSpan text, e.g. "00:02:00" for two minutes.
                            if (trafficNode.Attributes["Refresh"] != null)
                            {
                                refreshPeriod = TimeSpan.Parse(
                                    trafficNode.Attributes["Refresh"].Value);
                            }
                            else
                            {
                                var minRefresh = TimeSpan.MaxValue;
                                // The path begins with //, so it selects Refresh attributes
                                // anywhere in the document, not only under this Traffic element,
                                // and the smallest one wins. E.g. values 00:05:00 and 00:01:00
                                // give one minute.
                                foreach (XmlNode refreshAttribute in
                                    trafficNode.SelectNodes("//@Refresh"))
                                {
                                    var candidate =
                                        TimeSpan.Parse(refreshAttribute.Value);
                                    if (minRefresh > candidate)
                                    {
                                        minRefresh = candidate;
                                    }
                                }
                                // MaxValue left unchanged means no Refresh attribute was found, so
                                // the 300-second default stays.
                                if (minRefresh != TimeSpan.MaxValue)
                                {
                                    refreshPeriod = minRefresh;
                                }
                            }
                            // E.g. "00:00:05" is raised to 10 seconds.
                            if (refreshPeriod < MinRefreshPeriod)
                            {
                                refreshPeriod = MinRefreshPeriod;
                            }

                            // Default
                            string defaultFor = TrafficConfigAttribute.ValueOrNull(trafficNode.Attributes["DefaultFor"]);
                            // A second element with the same normalized key makes RegisterDefault
                            // throw, failing the load.
                            if (!string.IsNullOrEmpty(defaultFor))
                            {
                                RegisterDefault(NormalizeDefaultFor(defaultFor), id);
                            }

                            // Load Source 
                            bool preemptiveFetch;
                            // A missing or unparsable FetchProactively value leaves
                            // preemptiveFetch false.
                            bool.TryParse(
                                TrafficConfigAttribute.ValueOrNull(trafficNode.Attributes["FetchProactively"]), out preemptiveFetch);
                            foreach (XmlNode childNode in trafficNode.ChildNodes)
                            {
                                // Text, comment and whitespace nodes are ignored; each element
                                // names a source type through its namespace URI and local name.
                                if (childNode is XmlElement)
                                {
                                    // The namespace URI may carry an assembly path before a colon.
                                    // E.g. "Feeds:Traffic.Sources" on element Feed gives assembly
                                    // "Feeds" and type "Traffic.Sources.Feed", while a URI with no
                                    // colon gives an empty assembly path. Because .* is greedy,
                                    // the split falls at the last colon, so a drive letter in an
                                    // absolute path stays in the assembly part.
                                    var namespaceRegex = new Regex("((?<assemblypath>(.:)?.*):)?(?<namespace>.*)");
                                    var match = namespaceRegex.Match(childNode.NamespaceURI);

                                    string assemblyPath = match.Groups["assemblypath"].Value;
                                    string namespaceName = match.Groups["namespace"].Value;
                                    string typeName = namespaceName + "." + childNode.LocalName;

                                    Type type;
                                    if (string.IsNullOrEmpty(assemblyPath))
                                    {
                                        // Without an assembly path, Type.GetType looks only in the
                                        // calling assembly and mscorlib for a name that is not
                                        // assembly-qualified.
                                        type = Type.GetType(typeName);
                                    }
                                    else
                                    {
                                        // Relative paths resolve under bin; Path.Combine keeps an
                                        // absolute path unchanged.
                                        assemblyPath = Path.Combine(binDirectory, assemblyPath);

                                        // ".dll" is appended only when the named file does not
                                        // exist and lacks that suffix, so "Feeds" becomes
                                        // bin\Feeds.dll.
                                        if (!File.Exists(assemblyPath) &&
                                            !assemblyPath.EndsWith(".dll"))
                                        {
                                            assemblyPath += ".dll";
                                        }

                                        // Strip out annoying path format that
                                        // Assembly.LoadFile gets upset about.
                                        assemblyPath = Path.GetFullPath(assemblyPath);

                                        try
                                        {
                                            var assem = Assembly.LoadFile(assemblyPath);
                                            type = assem.GetType(typeName);
                                        }
                                        catch (FileNotFoundException)
                                        {
                                            // A missing assembly file becomes a
                                            // ConfigurationException naming the full path, which
                                            // the outer catch logs.
                                            throw new ConfigurationException(string.Format("Unable to load assembly {0}.", assemblyPath));
                                        }
                                    }

                                    // Also reached when the assembly loads but does not contain
                                    // the type; throwing here aborts the whole load.
                                    if (type == null)
                                    {
                                        throw new ConfigurationException(
                                            string.Format(
                                                "{1} referenced in {0} cannot be resolved. Skipping.",
                                                configPath, 
                                                typeName)
                                        );
                                    }

                                    // A Refresh attribute on the source element overrides the
                                    // Traffic element's period for this source only.
                                    var sourceRefresh = refreshPeriod;
                                    if (childNode.Attributes["Refresh"] != null)
                                    {
                                        sourceRefresh =
                                            TimeSpan.Parse(childNode.Attributes["Refresh"].Value);
                                    }

                                    // There are three shapes. A Url attribute makes the element
                                    // itself a single URL source. Otherwise each Source child
                                    // element becomes a URL source inheriting this element's
                                    // attributes. With neither, the type is instantiated and
                                    // configured from attributes.
                                    if (childNode.Attributes["Url"] != null)
                                    {
                                        AddUrlSource(
                                            fetcher, childNode,
                                            childNode, typeName, type,
                                            sourceRefresh);
                                    }
                                    else
                                    {
                                        if (childNode.SelectNodes("Source").Count > 0)
                                        {
                                            foreach (XmlNode sourceNode in childNode.SelectNodes("Source"))
                                            {
                                                if (sourceNode is XmlElement)
                                                {
                                                    AddUrlSource(
                                                        fetcher, childNode,
                                                        (XmlNode)sourceNode, typeName, type,
                                                        sourceRefresh);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Property-configured sources need a public
                                            // parameterless constructor.
                                            ConstructorInfo initializer = type.GetConstructor(new Type[] { });
                                            if (initializer == null)
                                            {
                                                throw new ConfigurationException(
                                                    String.Format("Cannot create {0} because it has no default constructor and no urls are specified.", type.Name));
                                            }

                                            // The instance must implement IGenericTrafficSource;
                                            // otherwise the cast throws and the load fails.
                                            var trafficSource = (IGenericTrafficSource)(type.GetConstructor(new Type[] { }).Invoke(new object[] { }));
                                            // Every attribute must name a public property of the
                                            // type, and its text is converted with
                                            // Convert.ChangeType, e.g. "30" for an int property.
                                            foreach (XmlAttribute attribute in childNode.Attributes)
                                            {
                                                PropertyInfo property = type.GetProperty((string)(attribute.Name));
                                                if (property == null)
                                                {
                                                    throw new ConfigurationException(
                                                        string.Format("Property {1} of {2} referenced in {0} cannot be found\".",
                                                            configPath, attribute.Name, typeName
                                                        )
                                                    );
                                                }
                                                property.SetValue(
                                                    trafficSource,
                                                    Convert.ChangeType(attribute.Value, property.PropertyType),
                                                    null
                                                );
                                            }
                                            fetcher.AddSource(trafficSource, sourceRefresh);
                                        }
                                    }
                                }
                            }

                            // FetchTimeout also uses TimeSpan text; without it, 30 seconds is
                            // used.
                            TimeSpan fetchTimeout = DefaultTimeout;
                            if (trafficNode.Attributes["FetchTimeout"] != null)
                            {
                                fetchTimeout = TimeSpan.Parse(trafficNode.Attributes["FetchTimeout"].Value);
                            }

                            var entry = new TrafficEntry()
                            {
                                Fetcher = fetcher,
                                RefreshPeriod = refreshPeriod,
                                FetchTimeout = fetchTimeout,
                            };

                            // The entry is stored even when it has no sources, e.g. for a Traffic
                            // element with no child elements.
                            trafficEntries[id] = entry;

                            if (preemptiveFetch)
                            {
                                // A prefetch is queued, with the entry's fetch timeout, only when
                                // FetchProactively is true.
                                entry.Fetcher.QueuePrefetch(fetchTimeout);
                            }
                        }
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    // Emptying trafficEntries makes GetSource reject every ID after a failed load.
                    trafficEntries.Clear();
                    GeoStreamSettings.GeoStreamLog.LogException(ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Registers one URL source on fetcher. Each option is read from sourceNode first and falls
        /// back to parentNode, so a Source child can override settings given on its parent element.
        /// When called for an element with a Url attribute, both nodes are the same element.
        /// </summary>
        private static void AddUrlSource(
            TrafficFetcher fetcher, XmlNode parentNode, XmlNode sourceNode, string typeName, Type sourceType, TimeSpan refreshPeriod)
        {
            // Url must be present: a missing attribute makes .Value throw and the load fail.
            string url = sourceNode.Attributes["Url"].Value;


            XmlAttribute refreshAttribute = sourceNode.Attributes["Refresh"] ?? parentNode.Attributes["Refresh"];
            XmlAttribute zippedAttribute = sourceNode.Attributes["Zipped"] ?? parentNode.Attributes["Zipped"];
            XmlAttribute gzippedAttribute = sourceNode.Attributes["GZipped"] ?? parentNode.Attributes["GZipped"];
            XmlAttribute usernameAttribute = sourceNode.Attributes["Username"] ?? parentNode.Attributes["Username"];
            XmlAttribute passwordAttribute = sourceNode.Attributes["Password"] ?? parentNode.Attributes["Password"];
            XmlAttribute domainAttribute = sourceNode.Attributes["Domain"] ?? parentNode.Attributes["Domain"];

            // A Source child's own Refresh takes precedence over its parent's.
            if (refreshAttribute != null)
            {
                refreshPeriod = TimeSpan.Parse(refreshAttribute.Value);
            }
            // bool.Parse throws on text other than true or false, failing the load.
            bool zipped = (zippedAttribute != null && bool.Parse((zippedAttribute).Value));
            bool gzipped = (gzippedAttribute != null && bool.Parse((gzippedAttribute).Value));
            // Compression is inferred from the URL only when neither flag is given: a URL ending
            // in ".zip" selects the zip handler and one ending in ".gz" the GZip handler. If
            // either flag is present, the absent one counts as false.
            if (zippedAttribute == null && gzippedAttribute == null)
            {
                zipped = url.EndsWith(".zip");
                gzipped = url.EndsWith(".gz");
            }

            // Both can be true only when set explicitly, since a URL cannot end in both suffixes.
            if (zipped && gzipped)
                throw new ConfigurationException("A traffic source cannot be marked as both Zipped and GZipped.");

            // handler stays null for uncompressed sources.
            HandleDataDelegate handler = null;
            if (zipped) handler = CreateZipHandler(typeName);
            if (gzipped) handler = CreateGZipHandler();

            ICredentials credentials = null;
            // Credentials are built only when both Username and Password are present; Domain is
            // optional.
            if (usernameAttribute != null && passwordAttribute != null)
            {
                if (domainAttribute == null)
                {
                    credentials = new NetworkCredential((usernameAttribute).Value, (passwordAttribute).Value);
                }
                else
                {
                    credentials = new NetworkCredential((usernameAttribute).Value, (passwordAttribute).Value, (domainAttribute).Value);
                }
            }
            fetcher.AddSourceInternal(url, sourceType, refreshPeriod, handler, credentials, GeoStreamSettings.GeoStreamLog);
        }

        /// <summary>
        /// Builds a handler that opens the first zip entry through ZipInputStream, found by
        /// reflection. The constructor, GetNextEntry and Read lookups happen once here and are
        /// reused on every call.
        /// </summary>
        private static HandleDataDelegate CreateZipHandler(string typeName)
        {
            var reader = new ZipStreamReader();

            Assembly zipAssembly;
            zipAssembly = Assembly.Load("ICSharpCode.SharpZipLib");

            if (zipAssembly == null)
            {
                throw new ConfigurationException(string.Format("Cannot find {1} \"ICSharpCode.SharpZipLib.dll\" referenced in {0}. Skipping.", configFileName, typeName));
            }

            Type zipInputStreamType = zipAssembly.GetType("ICSharpCode.SharpZipLib.Zip.ZipInputStream");
            reader.zipInputStreamCtor = zipInputStreamType.GetConstructor(new Type[] { typeof(Stream) });
            reader.getNextEntry = zipInputStreamType.GetMethod("GetNextEntry");
            reader.readMethod = zipInputStreamType.GetMethod("Read", new Type[] { typeof(byte[]), typeof(int), typeof(int) });
            return reader.ReadZipEntry;
        }

        private static HandleDataDelegate CreateGZipHandler()
        {
            // The whole compressed input is copied to memory first, so the returned GZipStream
            // reads from that copy rather than from the source stream.
            return delegate(Stream stream)
            {
                return new GZipStream(CopyToMemory(stream), CompressionMode.Decompress);
            };
        }

        /// <summary>
        /// Reads source to its end in 32 KB (32,768-byte) chunks, then rewinds the copy to position
        /// 0 so readers start at the first byte. The source is left at its end and is not closed.
        /// </summary>
        private static Stream CopyToMemory(Stream source)
        {
            var memory = new MemoryStream();
            var buffer = new byte[1024 * 32];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                memory.Write(buffer, 0, read);
            }
            memory.Seek(0, SeekOrigin.Begin);
            return memory;
        }

        /// <summary>
        /// Makes DefaultFor keys independent of order and case: lowercase the value, strip all
        /// whitespace, then sort the comma-separated parts. E.g. "Road, Bridge" becomes
        /// "bridge,road", the same as "bridge , ROAD".
        /// </summary>
        private static string NormalizeDefaultFor(string value)
        {
            string result = Regex.Replace(value.ToLower(), @"\s+", "");
            if (result.Contains(","))
            {
                string[] parts = result.Split(new char[] { ',' });
                Array.Sort(parts);
                result = string.Join(",", parts);
            }
            return result;
        }

        private static void RegisterDefault(string key, string id)
        {
            // Empty keys register nothing.
            if (!string.IsNullOrEmpty(key))
            {
                // On a duplicate, all defaults are cleared before throwing, so no partial default
                // mapping remains, and LoadConfig then fails.
                if (defaultSources.ContainsKey(key))
                {
                    defaultSources.Clear();
                    throw new ConfigurationException("Traffic types cannot have multiple defaults");
                }
                defaultSources[key] = id;
            }
        }




        #endregion Configuration Validation

        #endregion Methods

        #region Nested Classes

        /// <summary>
        /// Holds one Traffic element's fetcher with its refresh period and fetch timeout, and
        /// passes the timeout to each fetch.
        /// </summary>
        internal class TrafficEntry
        {
            #region Fields

            private TrafficFetcher fetcher;

            private TimeSpan refreshPeriod;

            private TimeSpan fetchTimeout;

            #endregion Fields

            #region Properties

            internal TrafficFetcher Fetcher
            {
                get { return fetcher; }
                set { fetcher = value; }
            }

            internal TimeSpan RefreshPeriod
            {
                get { return refreshPeriod; }
                set { refreshPeriod = value; }
            }

            internal TimeSpan FetchTimeout
            {
                get { return fetchTimeout; }
                set { fetchTimeout = value; }
            }

            #endregion Properties

            #region Methods

            internal Traffic GetLatestData()
            {
                return Fetcher.GetLatestTraffic(FetchTimeout);
            }

            internal Traffic RefreshTraffic()
            {
                return Fetcher.GetTrafficAsyncInternal(FetchTimeout);
            }

            /// <summary>
            ///              Round the given time down to a multiple of the refresh period.
            /// </summary>
            internal DateTime RoundToPeriod(DateTime time)
            {
                // E.g. with a 5-minute period, 12:07:30 becomes 12:05:00. The result is marked Utc
                // whatever the input's Kind, so callers should pass UTC. A zero period would
                // divide by zero; LoadConfig's 10-second minimum prevents that for loaded entries.
                var ticks = time.Ticks
                            - (time.Ticks % RefreshPeriod.Ticks);
                return new DateTime(ticks, DateTimeKind.Utc);
            }
            #endregion Methods
        }

        #endregion Nested Classes
        /// <summary>
        /// Holds the ZipInputStream members set by CreateZipHandler; its ReadZipEntry method is the
        /// handler that CreateZipHandler returns.
        /// </summary>
        private sealed class ZipStreamReader
        {
            #region Fields

            public ConstructorInfo zipInputStreamCtor;

            public MethodInfo getNextEntry;

            public MethodInfo readMethod;

            #endregion Fields

            #region Methods

            /// <summary>
            /// Extracts only the first zip entry into a temp file opened with DeleteOnClose, so
            /// disposing the returned stream deletes the file. An archive with no entries yields an
            /// empty stream, and the file is rewound so readers start at the first byte.
            /// </summary>
            internal Stream ReadZipEntry(Stream stream)
            {
                object zipStream
                    = zipInputStreamCtor.Invoke(new object[] {stream});
                object entry = getNextEntry.Invoke(zipStream, new object[] { });

                int bufferSize = 4096;
                // A random name under the temp directory, prefixed Traffic_, keeps concurrent
                // extractions from sharing a file.
                string fileName = "Traffic_" + Path.GetRandomFileName();
                string tempPath = Path.Combine(Path.GetTempPath(), fileName);
                var tempFile = File.Create(tempPath, bufferSize, FileOptions.DeleteOnClose);
                var buffer = new byte[bufferSize];
                if (entry != null)
                {
                    int read;
                    while ((read = (int)readMethod.Invoke(zipStream, new object[] { buffer, 0, buffer.Length })) > 0)
                    {
                        tempFile.Write(buffer, 0, read);
                    }
                }

                tempFile.Seek(0, SeekOrigin.Begin);
                return tempFile;
            }
            #endregion Methods
        }
    }
}
