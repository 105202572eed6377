/*
 * Serves map tiles over HTTP and seeds them in the background, using a shared static tile cache, a
 * worker pool and the layers loaded from a layers config. The static constructor runs once, before
 * any static member is used: it checks fonts, sets up the cache (a plugin, or a disk cache as
 * fallback), starts the worker pool, loads an optional seeding provider and registers the layers
 * config for reload. Live requests go from DoRequest through CreateTileRequest, which picks a
 * TileRequest subtype, to ServiceTile. There the request is served from the cache, queued on the
 * worker pool, or parked in SuppressedRequests behind a matching request that is already pending.
 * When the pending request finishes, ProcessPendingRequests copies its outcome to the parked ones.
 */
#region

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using NativeInterop;
using Zennetia.SyraLor.Authentication;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.GeoStream.Authentication;
using Zennetia.SyraLor.GeoStream.Server.Config;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;

#endregion

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Class that handles tile requests and sends a Tile back as a response.
    /// Tiles are kept in a tile cache, which may be supplied by a TileCachePlugin.
    /// Requests similar to one already pending are held back and answered from the result of the pending one.
    ///
    /// Tile can be extended with a plugin (ISeedingRequestProvider) that supplies seeding requests
    /// which are processed in the background.
    /// </summary>
    public class Tile : NoUserTileBase
    {
        #region Static Members and Methods

        /// <summary>
        /// AppSettings key naming the tile cache plugin assembly; the value is resolved to
        /// "&lt;BinDirectory&gt;/&lt;value&gt;.dll".
        /// </summary>
        private const string TileCachePluginKey = "TileCachePlugin";
        /// <summary>
        /// AppSettings key whose value is passed to the tile cache plugin as its optional storage
        /// setting; it may be null.
        /// </summary>
        private const string TileCachePluginStorageKey = "TileCachePluginStorageKey";
        /// <summary>
        /// AppSettings key naming the seeding request provider assembly, loaded from the bin
        /// directory in the same way as the cache plugin.
        /// </summary>
        private const string TileRequestProviderPluginKey = "TileRequestProviderPlugin";
        /// <summary>
        /// AppSettings key whose value is the only constructor argument given to the seeding
        /// request provider plugin.
        /// </summary>
        private const string RequestGeneratorEndpointKey = "RequestGeneratorEndpoint";
        /// <summary>
        /// Metadata key stored with each cached tile to record whether initial or ongoing seeding
        /// produced it; CacheTile leaves it out for on-demand tiles.
        /// </summary>
        internal const string GenerationSourceKey = "GenerationSource";

        /// <summary>
        /// Upper bound on the plugin retry delay. With a 5000 ms step, attempts 12 and later all
        /// wait 60000 ms.
        /// </summary>
        private const int MaxPluginRetryDelayMs = 60000;
        private const int PluginRetryDelayStepMs = 5000;

        /// <summary>
        /// Null until a layers config is loaded through TryLoadLayers; it is replaced as a whole on
        /// each load, never changed in place.
        /// </summary>
        private static Dictionary<string, ExternalLayer> externalLayers;

        private static Dictionary<string, GeoStreamRenderer> customRenderers;

        /// <summary>
        /// Replaced by TryInitLayers with a freshly built list, so readers see either the old set
        /// or the new set, never a mix.
        /// </summary>
        private static IList<RendererLayer> rendererLayers = new List<RendererLayer>();
        /// <summary>
        /// Requests held back because a matching request is already in the worker pool. The list
        /// also serves as the lock for park, take, requeue and cancel operations.
        /// </summary>
        private static readonly List<TileRequest> SuppressedRequests = new List<TileRequest>();
        internal static string satelliteLayerName;
        private static string xyzSatellitelayer;

        /// <summary>
        /// One-shot timer used to retry loading the tile cache plugin. It is rearmed with Change
        /// after each retryable failure and disposed after success or a fatal error.
        /// </summary>
        private static Timer pluginRetryTimer;
        /// <summary>
        /// Counts retry attempts; each increment lengthens the next delay by 5000 ms until the
        /// 60000 ms cap.
        /// </summary>
        private static int pluginRetryCount;

        static Tile()
        {
            // Runs before the tile cache exists, so a missing font stops the whole type from
            // initializing, and every later use of Tile then fails with a type initialization
            // error.
            if (GeoStreamSettings.EnforceFontsInstalled) EnsureFontsAreInstalled();
            // The cache must be set up before the worker pool and the seeding provider, because
            // seeding requests read from and write to TileCache.
            InitializeTileCache();
            InitializeWorkerPool();
            InitializeLayers();

            // instantiate the watcher to monitor layers.config in case it is changed.
            ConfigFileReloader.Instance.AddConfigSource(m_layersConfigSource);
            // Static field initializers run before this constructor body, so m_layersConfigSource
            // already exists here; the reload is attempted at once instead of waiting for a file
            // change.
            m_layersConfigSource.TryReload();
        }

        /// <summary>
        /// Guards only the swap of the cache reference. The plugin retry timer can replace the
        /// cache on another thread while requests read it.
        /// </summary>
        private static readonly object TileCacheLock = new object();
        private static ITileCache<ITileImage> m_localTileCache;
        /// <summary>
        /// Shared instance created when the type initializes; other code reaches it through this
        /// field.
        /// </summary>
        internal static ISuperTileCache superTileCache = new SuperTileCache();
        private static readonly ConfigFileSource m_layersConfigSource = new ConfigFileSource();

        internal static ITileCache<ITileImage> TileCache
        {
            get
            {
                lock (TileCacheLock)
                {
                    return m_localTileCache;
                }
            }
            set
            {
                lock (TileCacheLock)
                {
                    m_localTileCache = value;
                }
            }
        }

        internal static Dictionary<string, ExternalLayer> ExternalLayers
        {
            get { return externalLayers; }
        }

        internal static Dictionary<string, GeoStreamRenderer> Renderers
        {
            get { return customRenderers; }
        }

        /// <summary>
        /// Geostream only.  This will be a call through the Settings webservice to the server if the client is remote.
        /// </summary>
        public static List<IServerLayer> ServerLayers
        {
            get
            {
                // Threads bound to a GeoStream repository are remote clients, so the layer list is
                // fetched from the server's Settings.ashx handler and its object array is cast
                // back to IServerLayer.
                if (Repository.IsGeoStreamRepositoryThread)
                {
                    // geostream requests go over the webservice
                    var result =
                        ((GeoStreamRepository) Repository.CurrentThreadRepository).Invoke(
                            "Settings.ashx", "GetServerLayers");
                    return new List<IServerLayer>(ArrayUtils.Cast<IServerLayer>((object[]) result));
                }

                // Local path: external layers come first, then renderer layers. Without a loaded
                // layers config, callers get an InvalidOperationException instead of an empty
                // list.
                if (m_layersConfigSource.HasConfig)
                {
                    var result = new List<IServerLayer>(ExternalLayers.Count + rendererLayers.Count);
                    result.AddRange(ArrayUtils.Cast<IServerLayer>(ExternalLayers.Values));
                    result.AddRange(ArrayUtils.Cast<IServerLayer>(rendererLayers));
                    return result;
                }

                throw new InvalidOperationException(
                    "layers.config not found, ServerLayers are only available over GeoStream.");
            }
        }

        /// <summary>
        /// Forces the static initialization of the tile server (tile cache, plugins and layers).
        /// </summary>
        public static void ForceInitialize()
        {
        }

        #endregion

        #region Verify Fonts

        /// <summary>
        /// Collects every missing font before throwing, so one error message lists all of them, for
        /// example "Open Sans-Regular, Open Sans-Bold".
        /// </summary>
        private static void EnsureFontsAreInstalled()
        {
            var missingFonts = new List<string>();
            AssertFontFound(missingFonts, "Open Sans", FontStyle.Regular);
            AssertFontFound(missingFonts, "Open Sans", FontStyle.Bold);
            if (missingFonts.Count > 0)
            {
                var message = $"The following font(s) must be installed on this machine: {string.Join(", ", missingFonts.ToArray())}";
                GeoStreamSettings.GeoStreamLog.Error(message);
                throw new Exception(message);
            }
        }

        private static void AssertFontFound(List<string> missing, string family, FontStyle style)
        {
            if (IsFontMissing(family, style))
            {
                missing.Add($"{family}-{style}");
            }
        }

        /// <summary>
        /// GDI+ substitutes a fallback family when the requested one isn't installed, so a name
        /// that differs from the one asked for means the font is missing. The 1-point size only
        /// keeps the probe cheap.
        /// </summary>
        private static bool IsFontMissing(string family, FontStyle style)
        {
            using (var f = new Font(family, 1, style))
            {
                return f.Name != family;
            }
        }

        #endregion

        #region Tile Cache Initializer
        /// <summary>
        /// Performs initialization of the local tile cache and TileCachePlugin if available.  Called by the
        /// static constructor.
        /// </summary>
        private static void InitializeTileCache()
        {
            // The plugin load may set TileCache. If it doesn't (no key, fatal error, or a retry
            // still pending), the disk cache below is used, and a later successful retry replaces
            // it through the locked setter.
            if (!GeoStreamSettings.SkipTileCachePluginCheck) LoadTileCachePlugin();

            if (TileCache == null)
            {
                TileCache = new DiskTileCache();
                GeoStreamSettings.GeoStreamLog.Info("Local tile cache initialized.");
            }
            // The formatter is applied to whichever cache ends up active, so both the plugin and
            // the disk cache stream PNG images.
            var streamingParameters = new Dictionary<string, object>();
            streamingParameters["ImageFormatter"] = new PngImageFormatter();

            TileCache.StreamingParameters = streamingParameters;
        }

        private static void InitializeWorkerPool()
        {
            WorkerPool.Init(new WorkerPoolStatsRecorder());
        }

        #region Tile Cache Plugin

        /// <summary>
        /// This overload reads the plugin name from AppSettings and wires the callbacks: success
        /// does nothing, a retryable failure starts the retry timer, and a fatal failure is
        /// ignored, leaving the disk cache in place.
        /// </summary>
        private static void LoadTileCachePlugin()
        {
            // load temp tile cache from separate asm, if defined
            var tileCachePluginKey = ConfigurationManager.AppSettings[TileCachePluginKey];
            if (!string.IsNullOrEmpty(tileCachePluginKey))
            {
                GeoStreamSettings.GeoStreamLog.Info("TileCachePlugin key found: {0}", tileCachePluginKey);
                TryInitializeTileCachePlugin(tileCachePluginKey, () => { }, ex => ScheduleTileCachePluginRetry(tileCachePluginKey),
                    ex => { });
            }
            else
            {
                GeoStreamSettings.GeoStreamLog.Info("No {0} key set in web.config", TileCachePluginKey);
            }
        }

        /// <summary>
        /// The first attempt fires after 5000 ms (count 1). Each retryable failure on the timer
        /// thread raises the count and rearms the same timer: 10000 ms, 15000 ms and so on, capped
        /// at 60000 ms. Passing Timeout.Infinite as the period keeps each firing one-shot.
        /// </summary>
        private static void ScheduleTileCachePluginRetry(string tileCachePluginKey)
        {
            Func<int, int> retryDelay = attempt => Math.Min(attempt * PluginRetryDelayStepMs, MaxPluginRetryDelayMs);
            pluginRetryTimer = new Timer(state => TryInitializeTileCachePlugin(tileCachePluginKey, StopPluginRetryTimer,
                    ex => pluginRetryTimer.Change(retryDelay(++pluginRetryCount), Timeout.Infinite),
                    ex => StopPluginRetryTimer()),
                null, retryDelay(++pluginRetryCount), Timeout.Infinite);
        }

        /// <summary>
        /// Disarms the timer before disposing it so that no callback is scheduled after disposal;
        /// it is used on both the success and the fatal path of a retry.
        /// </summary>
        private static void StopPluginRetryTimer()
        {
            pluginRetryTimer.Change(Timeout.Infinite, Timeout.Infinite);
            pluginRetryTimer.Dispose();
        }

        /// <summary>
        /// Classifies failures by their inner exception. Only Ec2MetadataServerUnavailableException
        /// counts as transient and reaches onRetryableError; every other exception is treated as
        /// fatal.
        /// </summary>
        private static void TryInitializeTileCachePlugin(string tileCachePluginKey, Action onLoaded,
            Action<Exception> onRetryableError, Action<Exception> onFatalError)
        {
            try
            {
                LoadTileCachePlugin($"{GeoStreamSettings.BinDirectory}/{tileCachePluginKey}.dll");
                GeoStreamSettings.GeoStreamLog.Info("Tile cache plugin initialized successfully.");
                onLoaded();
            }
            catch (Exception ex)
            {
                var retry = ex.InnerException is Ec2MetadataServerUnavailableException;
                GeoStreamSettings.GeoStreamLog.LogException(ex,
                    $"Tile cache plugin could not be initialized. " +
                    (retry ? $"Retrying." : $"A fatal error occurred. Aborting tile cache plugin load."));
                if (retry)
                {
                    onRetryableError(ex);
                }
                else
                {
                    onFatalError(ex);
                }
            }
        }

        /// <summary>
        /// Despite its name, this method loads only the seeding request provider plugin. The layers
        /// themselves come through TryLoadLayers when the layers config source reloads.
        /// </summary>
        private static void InitializeLayers()
        {
            // fetch the seeding request provider from seperate asm, if defined
            var tileRequestProviderPluginKey = ConfigurationManager.AppSettings[TileRequestProviderPluginKey];
            if (!string.IsNullOrEmpty(tileRequestProviderPluginKey))
            {
                GeoStreamSettings.GeoStreamLog.Info("TileRequestProviderPluginKey key found: {0}",
                    tileRequestProviderPluginKey);
                LoadTileRequestProviderPlugin(
                    $"{GeoStreamSettings.BinDirectory}/{tileRequestProviderPluginKey}.dll",
                    ConfigurationManager.AppSettings[RequestGeneratorEndpointKey]);
            }
            else
            {
                GeoStreamSettings.GeoStreamLog.Info("No {0} key set in web.config", TileRequestProviderPluginKey);
            }
        }

        /// <summary>
        /// On a parse or load exception the current layer dictionaries are kept and false is
        /// returned. If only some layers fail to initialize, the loaded subset still replaces the
        /// old dictionaries and false is returned.
        /// </summary>
        internal static bool TryLoadLayers(string configPath)
        {
            try
            {
                var layersConfig = LayersConfig.Load(configPath);
                var layersLoaded = TryInitLayers(layersConfig, out var loadedExternalLayers, out var loadedRenderers);
                externalLayers = loadedExternalLayers;
                customRenderers = loadedRenderers;
                return layersLoaded;
            }
            catch (Exception ex)
            {
                GeoStreamSettings.GeoStreamLog.LogException(ex, "Error loading layers config file {0}", configPath);
            }
            return false;
        }

        /// <summary>
        /// Resolves the cache plugin from the assembly at the given path. The parameters array is
        /// handed to the plugin in the order log, storage key, read-error callback.
        /// </summary>
        private static void LoadTileCachePlugin(string tileCachePluginPath)
        {
            // optional persistent store for the tile cache plugin
            var storageKey = ConfigurationManager.AppSettings[TileCachePluginStorageKey];
            // The delegate passed in as the plugin's read-error callback is
            // GeoStreamStatistics.TileCacheReadFailed.
            CacheReadErrorDelegate CacheReadErrorDelegate = GeoStreamStatistics.TileCacheReadFailed;
            object[] parameters = {GeoStreamSettings.GeoStreamLog, storageKey, CacheReadErrorDelegate};
            GeoStreamSettings.LoadPlugin<ITileCache<ITileImage>>(tileCachePluginPath, c =>
            {
                // The formatter is set on the plugin before it is published through TileCache, so
                // no request can see a plugin cache without its formatter.
                c.StreamingParameters = new Dictionary<string, object> {["ImageFormatter"] = new PngImageFormatter()};
                TileCache = c;
            }, parameters);
        }

        /// <summary>
        /// Registers a callback that the work-intensive worker pool calls to pull its next
        /// background job from the provider; the endpoint setting is the provider's only argument.
        /// </summary>
        private static void LoadTileRequestProviderPlugin(string tileRequestProviderPath, string requestGeneratorEndpoint)
        {
            object[] args = {requestGeneratorEndpoint};
            GeoStreamSettings.TryLoadPlugin<ISeedingRequestProvider>(tileRequestProviderPath,
                provider =>
                {
                    WorkerPool.RegisterSeedingRequestProvider(WorkerPoolType.WorkIntensive, () =>
                    {
                        try
                        {
                            var forSeedingUri = provider.GetNextRequest();
                            // An empty or null URI means the provider has nothing left. The
                            // exception tells the pool that this source is exhausted rather than
                            // broken.
                            if (string.IsNullOrEmpty(forSeedingUri))
                            {
                                throw new OutOfSeedingRequestsException();
                            }

                            // The URI from the provider becomes the query string of a synthetic
                            // request. The response writes to TextWriter.Null, so the output is
                            // thrown away and only the cache side effects remain.
                            var httpAppRequest = new HttpRequest(null, "http://seeding-requests", forSeedingUri);
                            var response = new HttpResponse(TextWriter.Null);
                            // A fresh Tile per seeding request, because request state is kept on
                            // the instance.
                            var tile = new Tile();
                            tile.DoMainProcessRequest(httpAppRequest, response);
                        }
                        catch (Exception ex)
                        {
                            GeoStreamSettings.GeoStreamLog.LogException(ex, "Seeding request could not be added.");
                            // Rethrown after logging so that the worker pool still sees the
                            // failure or the out-of-requests signal.
                            throw;
                        }
                    }, GeoStreamSettings.GeoStreamLog);
                }, args);
        }

        #endregion
        #endregion

        public Tile()
        {
        }

        /// <summary>
        /// Processes a seeding request that was built outside of the ASP.NET pipeline.
        /// </summary>
        /// <param name="httpAppRequest"></param>
        /// <param name="response"></param>
        private void DoMainProcessRequest(HttpRequest httpAppRequest, HttpResponse response)
        {
            // Prepares the instance from the synthetic request. The delegate supplies the label
            // "ForSeeding" for this request.
            InitializeRequest(httpAppRequest, response, () => "ForSeeding");

            StatsRecorder = TileRequestStatsRecorder.Instance;

            TileParams tileParams;
            try
            {
                // Parse failures are counted as bad preseeding requests and rethrown to the
                // seeding callback, which logs them.
                tileParams = GetTileParams();
            }
            catch (Exception)
            {
                GeoStreamStatistics.BadPreseedingTileRequest();
                throw;
            }
            // Only tiles of the preferred base size are seeded; other sizes are dropped without
            // calling BadPreseedingTileRequest.
            if (tileParams.BaseTileSize != GeoStreamSettings.PreferredBaseTileSize) return;

            // A seeding URI must be in bounds and carry a "data" parameter; otherwise it is
            // counted as bad and dropped.
            if (tileParams.AreOutOfBounds || string.IsNullOrEmpty(GetRequestKey("data")))
            {
                GeoStreamStatistics.BadPreseedingTileRequest();
                return;
            }

            var tileRequest = CreateTileRequest(tileParams);
            // Seeding only makes sense when the result is stored, so non-caching request types are
            // skipped; StreetLabelOverlayTile is let through anyway.
            if (!tileRequest.UsesCache && !(tileRequest is StreetLabelOverlayTile)) return;

            VerifyRepository(null, tileParams);

            ProcessingSyncRequest(tileRequest);
        }


        /// <summary>
        /// Runs a seeding request without the async page pipeline. The completion callback records
        /// serve time only when the tile was already cached; otherwise the request goes to the
        /// seeding queue, and any exception becomes an internal error.
        /// </summary>
        private void ProcessingSyncRequest(TileRequest tileRequest)
        {
            tileRequest.Repository = Repository.CurrentThreadRepository as LocalRepository;
            // Done on this result fires the callback. It is called here on the cache-hit and error
            // paths; when the request is queued, completing it is left to the worker pool.
            tileRequest.responseState.Result = new ThreadResult(result =>
            {
                var completedRequest = (TileRequest) result.AsyncState;
                if (completedRequest.WasServedFromCache)
                    completedRequest.StatsRecorder.RecordCachedTileServeTime(DateTime.UtcNow - tileRequest.QueuedTime,
                        tileRequest.Parameters.RequestedAerialSatellite);
            }, tileRequest);

            try
            {
                if (!tileRequest.TileExists())
                {
                    QueueSeedingRequest(tileRequest);
                }
                else
                {
                    tileRequest.WasServedFromCache = true;
                    tileRequest.responseState.Result.Done();
                }
            }
            catch (Exception ex)
            {
                SetInternalError(tileRequest, ex);
                tileRequest.responseState.Result.Done();
            }
        }

        /// <summary>
        /// Seeding requests are marked so that CacheTile can tag their tiles. The zero QueueTimeout
        /// is set for every seeding request added to the pool.
        /// </summary>
        private void QueueSeedingRequest(TileRequest tileRequest)
        {
            try
            {
                tileRequest.IsSeedingRequest = true;
                tileRequest.QueueTimeout = TimeSpan.Zero;
                WorkerPool.AddTaskToSeedingQueue(tileRequest);
            }
            catch (GeoStreamServerBusyException)
            {
                // When the queue is full the seeding request is only logged and dropped; seeding
                // is not retried from here.
                tileRequest.Logger.Error("Seeding request rejected due to large WorkerPool request queue.");
            }
        }

        #region Satellite Layer

        #region static fields / constructors

        /// <summary>
        /// Gets the name of the satellite layer to use for the WMS satellite proxy. Defined in web.config
        /// </summary>
        public static string SatelliteLayerName
        {
            get
            {
                // Lazily read from the WMSSatelliteLayer setting, falling back to "WMSSatellite".
                // If the setting exists but is empty, the empty name is not cached and the setting
                // is read again on each call.
                if (string.IsNullOrEmpty(satelliteLayerName))
                {
                    var configuredName = ConfigurationManager.AppSettings["WMSSatelliteLayer"];
                    satelliteLayerName = configuredName ?? "WMSSatellite";
                }
                return satelliteLayerName;
            }
        }

        public static string XyzSatelliteLayerName
        {
            get
            {
                // Same lazy pattern as SatelliteLayerName, using the XYZSatelliteLayer setting and
                // the default "XYZSatellite".
                if (string.IsNullOrEmpty(xyzSatellitelayer))
                {
                    var satelliteLayerName = ConfigurationManager.AppSettings["XYZSatelliteLayer"];
                    xyzSatellitelayer = satelliteLayerName ?? "XYZSatellite";
                }
                return xyzSatellitelayer;
            }
        }

        /// <summary>
        /// Initializes the renderer and external layers defined in a layers config.
        /// </summary>
        [Unobfuscated]
        internal static bool TryInitLayers(ILayersConfig layersConfig,
            out Dictionary<string, ExternalLayer> externalLayers,
            out Dictionary<string, GeoStreamRenderer> renderers)
        {
            // The out dictionaries are always new, even when false is returned for a null config,
            // so callers never receive null.
            externalLayers = new Dictionary<string, ExternalLayer>();
            renderers = new Dictionary<string, GeoStreamRenderer>();
            var loadedRendererLayers = new List<RendererLayer>();
            if (layersConfig == null) return false;
            var success = true;
            // Each renderer is handled on its own: a failure logs, marks the load as partial and
            // moves on to the next entry.
            foreach (var rendererLayer in layersConfig.RendererLayers)
                try
                {
                    // The renderer type name is searched case-insensitively through every loaded
                    // assembly, and the first assembly that has it wins.
                    var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    Type rendererType = null;
                    foreach (var asm in assemblies)
                    {
                        rendererType = asm.GetType(rendererLayer.Renderer, false, true);
                        if (rendererType != null) break;
                    }

                    if (rendererType == null)
                        throw new ArgumentException(
                            $"GeoStreamRenderer {rendererLayer.Renderer} not found in assembly.");

                    if (!typeof(GeoStreamRenderer).IsAssignableFrom(rendererType))
                        throw new ArgumentException(
                            $"Renderer {rendererLayer.Renderer} does not extend GeoStreamRenderer.");
                    // Renderers are built through a constructor that takes the RendererLayer
                    // entry; a type without one is rejected.
                    var constructor = rendererType.GetConstructor(new[] {typeof(RendererLayer)});

                    if (constructor == null)
                        throw new ArgumentException(
                            $"GeoStreamRenderer {rendererLayer.Renderer} lacks a constructor which takes a LayersConfig object.");
                    var renderer = (GeoStreamRenderer) constructor.Invoke(new object[] {rendererLayer});
                    renderers[rendererLayer.Name] = renderer;
                    // TotalMinutes is a double, so it is clamped before the cast. For example, a
                    // renderer with TimeSpan.MaxValue expiry gets int.MaxValue instead of an
                    // overflowed value.
                    rendererLayer.ExpiryMinutes = (int) Math.Min(int.MaxValue, renderer.ExpiresAfter.TotalMinutes);
                    // Renderer layers are collected in a new list that replaces the shared
                    // static list once loading ends, so a reload does not keep old entries.
                    loadedRendererLayers.Add(rendererLayer);
                }
                catch (Exception ex)
                {
                    GeoStreamSettings.GeoStreamLog.LogException(ex, @"layers.config");
                    success = false;
                }
            // All external layer kinds are merged into one pass. A later layer with a duplicate
            // name overwrites an earlier one through the indexer.
            foreach (var layer in ArrayUtils.Concat(
                ArrayUtils.Cast<ExternalLayer>(layersConfig.WmsLayers),
                ArrayUtils.Cast<ExternalLayer>(layersConfig.WmtsLayers),
                ArrayUtils.Cast<ExternalLayer>(layersConfig.XyzLayers),
                ArrayUtils.Cast<ExternalLayer>(layersConfig.TmsLayers),
                ArrayUtils.Cast<ExternalLayer>(layersConfig.LegacyLayers)))
                try
                {
                    layer.Initialize();
                    externalLayers[layer.Name] = layer;
                }
                catch (Exception ex)
                {
                    GeoStreamSettings.GeoStreamLog.LogException(ex, @"layers.config");
                    success = false;
                }

            // Substitutes are linked only after every external layer is loaded, so a layer can
            // point to one listed after it. A missing substitute is logged but does not mark the
            // load as failed.
            foreach (var layer in externalLayers.Values)
                if (!string.IsNullOrEmpty(layer.SubstituteLayerNameForLowZooms))
                {
                    ExternalLayer substituteLayer;
                    if (externalLayers.TryGetValue(layer.SubstituteLayerNameForLowZooms, out substituteLayer))
                    {
                        layer.SubstituteLayerForLowZooms = substituteLayer;
                    }
                    else
                    {
                        GeoStreamSettings.GeoStreamLog.Error("Layer '{0}' specified in SubstituteLayerNameForLowZooms for layer '{1}' does not exist",
                            layer.SubstituteLayerNameForLowZooms, layer.Name);
                    }
                }

            rendererLayers = loadedRendererLayers;
            return success;
        }

        /// <summary>
        /// A configured SatelliteAuthKey wins and must be a valid GUID string, since the Guid
        /// constructor throws otherwise. Without a key, a user name, a password and a host URL are
        /// all required; if any is missing the result is Guid.Empty.
        /// </summary>
        public static Guid GetSatelliteAuthToken(string satelliteHostUrl)
        {
            // Check if there is a satellite key defined in the settings
            var satelliteAuthKey = ConfigurationManager.AppSettings["SatelliteAuthKey"];
            var authKey = Guid.Empty;
            if (!string.IsNullOrEmpty(satelliteAuthKey)) authKey = new Guid(satelliteAuthKey);

            if (authKey == Guid.Empty)
            {
                // No authentication key defined.
                // Otherwise, there must be both a user name and password defined in the settings.
                var satelliteUserName = ConfigurationManager.AppSettings["SatelliteUser"];
                var satellitePassword = ConfigurationManager.AppSettings["SatellitePass"];
                if (string.IsNullOrEmpty(satelliteUserName) || string.IsNullOrEmpty(satellitePassword) ||
                    string.IsNullOrEmpty(satelliteHostUrl)) return Guid.Empty;

                // There is a user name and password so attempt to authenticate with the server.

                // Calculate when the token will expire.  Default to 1 month
                var expirationTime = TimeSpan.FromDays(30);
                var SatelliteIPAddress = new IPAddress(new byte[] {255, 255, 255, 254});
                try
                {
                    // A WebException from the server is caught and not rethrown, so the method
                    // returns Guid.Empty in that case as well.
                    authKey = Authenticator.GetAuthToken(satelliteHostUrl, satelliteUserName, satellitePassword,
                        SatelliteIPAddress, 16, expirationTime);
                }
                catch (WebException ex)
                {
                    // Probably a bad user name or password
                    var httpWebResponse = ex.Response as HttpWebResponse;
                    if (httpWebResponse != null)
                    {
                        var statusCode = httpWebResponse.StatusCode;
                    }
                }
            }

            return authKey;
        }

        #endregion

        #region DoRequest() override

        /// <summary>
        /// Main (non-abstract) point of entry for the request when a non-deferred request is made.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="tileParams"></param>
        /// <param name="debug"></param>
        protected override void DoRequest(AuthenticatedUser user, TileParams tileParams, bool debug)
        {
            // CreateTileRequest may throw a 400 for an invalid style or an invalid layer
            // combination before anything is queued.
            var request = CreateTileRequest(tileParams);
            ServiceTile(request);
        }

        #endregion

        #region AsyncServed Phase HttpRequestAsync phase state

        protected void ServiceTile(TileRequest request)
        {
            // The repository is captured on the request thread, because the tile is rendered later
            // on worker threads that do not carry it.
            request.Repository = Repository.CurrentThreadRepository as LocalRepository;

            // Registers an ASP.NET async page task: BeginServiceTile starts the work before
            // PreRenderComplete, and WriteTileResponse runs as the end handler once the
            // ThreadResult completes.
            AddOnPreRenderCompleteAsync(BeginServiceTile, WriteTileResponse, request);
        }

        #region Event Handlers for the AddOn Async events

        internal static IAsyncResult BeginServiceTile(object sender, EventArgs e, AsyncCallback cb,
            object extraData)
        {
            var request = (TileRequest) extraData;
            return BeginServiceTileCore(cb, request);
        }

        /// <summary>
        /// Cache hits complete at once and skip the worker pool. Misses are queued or parked, and
        /// any exception is turned into a 500 body with the result completed, so the page always
        /// gets a finished IAsyncResult.
        /// </summary>
        internal static IAsyncResult BeginServiceTileCore(AsyncCallback cb, TileRequest request)
        {
            request.responseState.Result = new ThreadResult(cb, request);

            try
            {
                if (ServedFromCache(request))
                {
                    request.StopTimer();
                    return request.responseState.Result;
                }

                DoSyncTileRequest(request);
            }
            catch (Exception ex)
            {
                SetInternalError(request, ex);
                request.responseState.Result.Done();
            }
            return request.responseState.Result;
        }

        private static bool ServedFromCache(TileRequest request)
        {
            // TryServeFromCache runs only for request types that use the cache.
            return request.UsesCache && request.TryServeFromCache();
        }

        /// <summary>
        /// The first error body wins: a later failure does not overwrite an earlier message or
        /// status code, but each call still counts as a tile failure.
        /// </summary>
        internal static void SetNoContentError(TileRequest request, Exception ex)
        {
            if (string.IsNullOrEmpty(request.responseState.Body))
            {
                request.responseState.Body = StringUtil.DescribeException(ex);
                request.responseState.StatusCode = HttpStatusCode.NoContent;
            }
            request.StatsRecorder.RecordTileFailure();
        }

        /// <summary>
        /// Unlike SetNoContentError, this always logs the exception, and it uses status 500 instead
        /// of 204 when it sets the body.
        /// </summary>
        internal static void SetInternalError(TileRequest request, Exception ex)
        {
            request.Logger.LogException(ex, "Tile request failed. {0}.", request);

            if (string.IsNullOrEmpty(request.responseState.Body))
            {
                request.responseState.Body = StringUtil.DescribeException(ex);
                request.responseState.StatusCode = HttpStatusCode.InternalServerError;
            }
            request.StatsRecorder.RecordTileFailure();
        }

        /// <summary>
        /// TryAddTask returning false means the request is not added now; it is parked in
        /// SuppressedRequests and waits there. The same lock is held by TakeMatchingRequests, so a
        /// request cannot be parked while matching requests are being taken.
        /// </summary>
        private static void DoSyncTileRequest(TileRequest request)
        {
            try
            {
                lock (SuppressedRequests)
                {
                    if (!WorkerPool.TryAddTask(request))
                        SuppressedRequests.Add(request);

                    request.StopTimer();
                }
            }
            catch (GeoStreamServerBusyException)
            {
                // Send this final response on its own without suppressing similar.
                SetQueueFullResponse(request);
                request.StatsRecorder.RecordAuthenticationFailure();
                request.Logger.Error("Request rejected due to large WorkerPool request queue.");
            }
        }

        /// <summary>
        /// Completes the request at once with 503 and a fixed body, so the page ends without
        /// waiting for a worker.
        /// </summary>
        private static void SetQueueFullResponse(TileRequest request)
        {
            request.responseState.StatusCode = HttpStatusCode.ServiceUnavailable;
            request.responseState.Body = "Server busy. Please try again later.";
            request.responseState.Result.Done();
        }

        /// <summary>
        /// Nothing is written if the client has gone. A set body is written as an error message,
        /// and a tile image, if present, is still written after it.
        /// </summary>
        internal static void WriteTileResponse(IAsyncResult result)
        {
            var request = (TileRequest) result.AsyncState;

            if (!request.Page.ResponseIsClientConnected) return;

            if (request.responseState.Body != null)
            {
                request.Page.RespondErrorMessage(request.responseState.Body,
                    request.responseState.StatusCode);
            }

            var image = request.responseState.TileImage;
            if (image != null)
            {
                // a wrapped plugin might still be holding a lock on the image from the cache
                // in its finalize (asynchronously) and cause a deadlock in the locking writing to the response
                int imageSizeBytes;
                lock (image)
                {
                    image.WriteToResponse(request.Page.Response, out imageSizeBytes);
                }


                ServedTile(request, imageSizeBytes);
            }
            else if (request.Page.StatusCode == 200)
            {
                throw new SyraLorInternalException("Expected to return either the requested tile or an error tile, neither were found.",
                    InternalExceptions.TileRequestError);
            }
        }

        #endregion

        #region Suppression of similar requests

        // Determine how to respond to each prospective similar request based on the result of the completed request.
        internal static void ProcessPendingRequests(TileRequest headRequest)
        {
            // Each parked request with the same RequestKey takes on the finished request's state,
            // and its attempt count becomes the head's count plus one.
            var suppressedRequests = TakeMatchingRequests(headRequest);
            foreach (var suppressedRequest in suppressedRequests)
            {
                suppressedRequest.CopyStateFrom(headRequest);
                suppressedRequest.tileAttemptCount = headRequest.tileAttemptCount + 1;
                // For example, if the head has count 99, the parked request reaches 100, is reset
                // to 0 and is resubmitted through DoSyncTileRequest instead of reusing the copied
                // state.
                if (suppressedRequest.tileAttemptCount >= 100)
                {
                    suppressedRequest.tileAttemptCount = 0;
                    DoSyncTileRequest(suppressedRequest);
                    continue;
                }
                // A copied non-OK status is sent as is; only OK results go on to DoJob for this
                // request.
                if (suppressedRequest.responseState.StatusCode != HttpStatusCode.OK)
                {
                    suppressedRequest.CompleteResponse();
                    continue;
                }
                suppressedRequest.DoJob();
            }
        }

        /// <summary>
        /// FindAll keeps the order in which requests were parked, and RemoveAll with the same
        /// predicate takes them out under one lock, so each parked request is handed out only once.
        /// </summary>
        internal static List<TileRequest> TakeMatchingRequests(TileRequest request)
        {
            lock (SuppressedRequests)
            {
                Predicate<TileRequest> match = r => r.RequestKey == request.RequestKey;
                var matchedRequests = SuppressedRequests.FindAll(match);
                SuppressedRequests.RemoveAll(match);
                return matchedRequests;
            }
        }

        #endregion

        #endregion

        #region TileRequest Creation

        private TileRequest CreateTileRequest(TileParams tileParams)
        {
            // Vector tiles always use the "vector" style; other tiles take the "s" query
            // parameter.
            var style = tileParams.TileType == TileType.Vector ? "vector" : InternalRequest["s"];

            MapStyle definedStyle;

            if (string.IsNullOrEmpty(style))
            {
                definedStyle = MapStyleCache.GetDefaultStyle();
            }
            else
            {
                definedStyle = MapStyleCache.LookupStyle(style);

                // The style is looked up first in MapStyleCache, then in TileBase.StyleCache; an
                // unknown name ends the request with HTTP 400.
                if (definedStyle == null && !TileBase.StyleCache.TryGetValue(style, out definedStyle))
                {
                    StatsRecorder.RecordFacadeReverseGeocode();
                    throw new HttpException(400, $"Invalid style: {style}");
                }
            }


            // Besides the type, this returns the layer name (satellite name added when needed),
            // whether the layer is a basemap underlay, and the renderer for renderer tiles.
            var requestType = GetRequestType(InternalRequest, tileParams, style, out var layerName, out var basemapOverlay, out var renderer);

            TileRequest tileRequest;
            switch (requestType)
            {
                case TileRequestType.Traffic:
                    SyraLorLicense.RequireTraffic();
                    tileRequest = new TrafficTileRequest(this, tileParams, Logger);
                    break;

                case TileRequestType.External:
                {
                    AssertSatelliteLicensed(InternalRequest);
                    // A comma list or an unknown name leaves externalLayer null, so xyzLayer is
                    // null and the WMS request types are chosen.
                    ExternalLayers.TryGetValue(layerName, out var externalLayer);

                    var xyzLayer = externalLayer as XyzLayer;
                    // An XYZ layer serves aerial imagery when aerial was requested explicitly, or
                    // for standard zooms when the setting prefers XYZ.
                    var xyzAsAerial = xyzLayer != null && (tileParams.RequestedAerialSatellite ||
                                                           tileParams.IsStandardZoomLevel && GeoStreamSettings
                                                               .PreferXyzSatelliteLayerForStandardZooms);

                    if (basemapOverlay)
                    {
                        if (xyzAsAerial)
                        {
                            // Base or non-auxiliary basemaps get StreetLabelOverlayTile with the
                            // XYZ layer; other auxiliary layers get StreetLabelOverlayRequest.
                            if (!tileParams.BasemapLayer.IsAuxiliaryLayer ||
                                tileParams.BasemapLayer.AuxiliaryLayer == AuxiliaryMapStyle.Base)
                                tileRequest = new StreetLabelOverlayTile(this, tileParams, Logger,
                                    xyzLayer, definedStyle);
                            else
                                tileRequest = new StreetLabelOverlayRequest(this, tileParams, Logger, definedStyle);
                        }
                        else
                        {
                            tileRequest = new WmsUnderlayRequest(this, tileParams, Logger, layerName, definedStyle);
                        }
                    }
                    else if (xyzAsAerial)
                    {
                        tileRequest = new XyzOverlayFetcher(this, tileParams, xyzLayer, Logger);
                    }
                    else
                    {
                        tileRequest = new WmsOverlayTileRequest(this, tileParams, Logger, layerName);
                    }
                    break;
                }

                case TileRequestType.GSRenderer:
                    tileRequest = new GeoStreamRendererTileRequest(this, renderer, tileParams, Logger);
                    break;

                case TileRequestType.GBMap:
                    tileRequest = new GBMapTileRequest(this, tileParams, Logger, definedStyle);
                    break;

                case TileRequestType.VectorGBMap:
                    tileRequest = new VectorGBMapTileRequest(this, tileParams, Logger, definedStyle);
                    break;

                case TileRequestType.ImageUnderlay:
                    tileRequest = new ImageUnderlayTileRequest(this, tileParams, Logger, definedStyle, style);
                    break;

                default:
                    throw new TileRequestException(500, "An Internal error occured");
            }

            // The stats recorder is copied from the page so that the request's counters land in
            // the same recorder.
            tileRequest.StatsRecorder = StatsRecorder;
            return tileRequest;
        }


        /// <summary>
        /// Only an explicit On switch requires the satellite imagery license; off, absent or
        /// invalid values require the tile layers license.
        /// </summary>
        private static void AssertSatelliteLicensed(HttpRequest InternalRequest)
        {
            var satellite =
                SwitchParser.Parse(InternalRequest["satellite"]);

            if (satellite == SwitchParser.SwitchState.On)
                SyraLorLicense.RequireSatelliteImagery();
            else
                SyraLorLicense.RequireTileLayers();
        }

        private TileRequestType GetRequestType(HttpRequest InternalRequest, TileParams tileParams, string style, out string layerName, out bool basemapOverlay, out GeoStreamRenderer renderer)
        {
            // A missing "layer" parameter becomes an empty string so the later checks never see
            // null.
            layerName = InternalRequest["layer"] ?? string.Empty;
            basemapOverlay = false;
            renderer = this as GeoStreamRenderer;
            // A renderer tile is either this instance being a GeoStreamRenderer or a layer name
            // registered in Renderers.
            var renderTile = renderer != null ||
                             Renderers.TryGetValue(layerName, out renderer);

            // suspicious HACK
            var isTrafficTile = InternalRequest.Url.LocalPath.EndsWith("/trafficoverlay.aspx");

            // A named layer counts as external if it is a known external layer, or if it is not a
            // renderer at all. An unknown name is therefore treated as external.
            var externalLayerTile = !string.IsNullOrEmpty(layerName) &&
                                    (ExternalLayers.ContainsKey(layerName) || !renderTile);

            var satelliteName = InternalRequest["satellite"];
            var satellite = SwitchParser.Parse(satelliteName);
            // Invalid switch values go through the satellite path too;
            // CreateAerialOnlyOrfallbackName then decides whether the raw value is used as a layer
            // name.
            if (satellite == SwitchParser.SwitchState.On || satellite == SwitchParser.SwitchState.Invalid)
            {
                var satelliteOverlay = CreateAerialOnlyOrfallbackName(tileParams, satelliteName, satellite);
                externalLayerTile = true;
                basemapOverlay = true;
                layerName = AddSatelliteLayerName(layerName, satelliteOverlay);
            }
            else
            {
                basemapOverlay = false;
            }

            // Underlays allow one layer only. Because the satellite name is added in front of any
            // other requested layer, asking for satellite plus another layer fails here with 400.
            if (basemapOverlay && layerName.Split(',').Length > 1)
                throw new TileRequestException(400, "Can only have a single layer as an underlay");

            // Can only have one of Traffic, Layer or Renderer
            if (new[] {isTrafficTile, externalLayerTile, renderTile}.Count(x => x) > 1)
                throw new TileRequestException(400,
                    "Traffic tiles, Layer tiles, and GeoStreamRenderer tiles must be requested separately.");

            // Could probably use a configurable switch statement instead of an if/else approach to
            // do the proper type, but I want some "smart logic" eventually in that part of the request
            if (isTrafficTile)
                return TileRequestType.Traffic;
            // The order sets priority once the mutual-exclusion check has passed: renderer, then
            // external, then vector, then image underlay, with GBMap as the default.
            if (renderTile)
                return TileRequestType.GSRenderer;
            if (externalLayerTile)
                return TileRequestType.External;
            if (tileParams.IsVectorTile)
                return TileRequestType.VectorGBMap;
            if (TransparentUnderlayPolicy.UseExternalTransparentMap(tileParams.TerrainType, tileParams.DisplayScale, style))
                return TileRequestType.ImageUnderlay;
            return TileRequestType.GBMap;
        }

        //Picks the satellite layer name if satellite imagery is requested,
        //otherwise returns the requested layer name.
        private string CreateAerialOnlyOrfallbackName(TileParams tileParams, string satelliteName,
            SwitchParser.SwitchState satellite)
        {
            // The two flags come from the switch being On, or from the raw value matching the WMS
            // satellite layer name ignoring case. If neither holds, the raw value is returned
            // unchanged.
            var hasAerialLicense = satellite == SwitchParser.SwitchState.On;
            var hasSatelliteLicense = SatelliteLayerName.Equals(satelliteName,
                StringComparison.InvariantCultureIgnoreCase);

            var hasSatellite = hasAerialLicense || hasSatelliteLicense;

            if (!hasSatellite) return satelliteName;
            var xyzSatellit = ExternalLayers.ContainsKey(XyzSatelliteLayerName);
            var wmsSatellit = ExternalLayers.ContainsKey(SatelliteLayerName);

            // XYZ wins when it exists and aerial was requested, or for standard zooms with the XYZ
            // preference, or when there is no WMS satellite layer. Otherwise WMS is used, and a
            // 400 is thrown if neither layer is configured.
            if (xyzSatellit && (tileParams.RequestedAerialSatellite ||
                                tileParams.IsStandardZoomLevel &&
                                GeoStreamSettings.PreferXyzSatelliteLayerForStandardZooms || !wmsSatellit))
                return XyzSatelliteLayerName;

            if (wmsSatellit) return SatelliteLayerName;

            throw new TileRequestException(400,
                "Satellite imagery is not supported with external (WMS, WMTS or XYZ) layers on this server.");
        }


        private static string AddSatelliteLayerName(string layerName, string satelliteName)
        {
            string names;
            if (string.IsNullOrEmpty(layerName))
            {
                names = satelliteName;
            }
            else
            {
                // The name must appear as a whole comma-separated item, so "roads,WMSSatellite" is
                // kept as is, while "roads" becomes "WMSSatellite,roads". The match is
                // case-sensitive.
                var regEx = new Regex(string.Format("(^|,)\\s*{0}(,|$)", Regex.Escape(satelliteName)));

                names = regEx.IsMatch(layerName) ? layerName : $"{satelliteName},{layerName}";
            }

            return names;
        }

        #endregion

        #region External methods

        /// <summary>
        /// Serve time runs from QueuedTime to now and is recorded as a cached or a queued serve.
        /// External requests also count a cache hit, and for underlay and street label overlay
        /// tiles the cache time is recorded as well.
        /// </summary>
        public static void ServedTile(TileRequest request, int imageSizeBytes)
        {
            var serviceDuration = DateTime.UtcNow - request.QueuedTime;

            var requestedAerialSatellite = request.Parameters.RequestedAerialSatellite;

            if (request.WasServedFromCache)
                request.StatsRecorder.RecordCachedTileServeTime(serviceDuration, requestedAerialSatellite);
            else
                request.StatsRecorder.RecordQueuedTileServeTime(serviceDuration, request.TileRequestType,
                    requestedAerialSatellite);

            if (request.TileRequestType == TileRequestType.External)
            {
                request.StatsRecorder.TileCacheHit();

                if (request is WmsUnderlayRequest ||
                    request is StreetLabelOverlayTile)
                    request.StatsRecorder.RecordTileCacheTime(serviceDuration, requestedAerialSatellite);
            }

            request.StatsRecorder.RecordTileCount(imageSizeBytes);
        }

        #endregion

        #endregion

        #region Tile Cache Methods


        internal static void CacheTile(
            string cacheKey,
            BasemapLayer basemapLayer,
            DateTime time,
            ITileImage image,
            bool isSeedingRequest,
            bool isVectorTile)
        {
            var fullKey = GetTileCacheKey(cacheKey, basemapLayer, isVectorTile);
            try
            {
                // While initial seeding is running every stored tile is tagged InitialSeeding.
                // Otherwise only seeding requests are tagged OngoingSeeding, and on-demand tiles
                // get no metadata.
                var additionalData = !GeoStreamSettings.IsInitialSeedingInProgress
                    ? isSeedingRequest
                        ? new Dictionary<string, string>
                            {{GenerationSourceKey, TileGenerationSource.OngoingSeeding.ToString()}}
                        : null
                    : new Dictionary<string, string>
                        {{GenerationSourceKey, TileGenerationSource.InitialSeeding.ToString()}};
                // If no generator source metadata is specified the null is because of an on-demand request.
                TileCache.Put(fullKey, time, image, additionalData);
            }
            catch (Exception ex)
            {
                // Write failures are counted and logged but not rethrown, so a request still
                // answers with its tile when the cache write fails.
                GeoStreamStatistics.TileCacheWriteFailed();
                GeoStreamSettings.GeoStreamLog.LogException(ex, "Exception adding tile to cache");
            }
        }

        internal static bool TryGetCachedTile(string tileCacheKey, BasemapLayer basemapLayer, bool vectorTile, out ITileImage image)
        {
            var fullKey = GetTileCacheKey(tileCacheKey, basemapLayer, vectorTile);
            try
            {
                bool valid;

                // The factory decodes the cached stream into a VectorImage for vector tiles or a
                // bitmap-backed RasterImage for others; the result of the lookup comes from the
                // cache's TryGet.
                var ok = TileCache.TryGet(fullKey,
                    s => vectorTile ? new VectorImage(s) : (ITileImage) new RasterImage(new Bitmap(s)),
                    out image, out valid);
                return ok;
            }
            catch (Exception ex)
            {
                // Read failures look like misses to callers: the image is null and false is
                // returned, after the failure is counted.
                GeoStreamStatistics.TileCacheReadFailed();
                GeoStreamSettings.GeoStreamLog.LogException(ex, "Exception retrieving tile at {0} from cache.", fullKey);
                image = null;
                return false;
            }
        }

        internal static bool IsTileCached(string key, BasemapLayer basemapLayer, bool isVectorTile)
        {
            var fullKey = GetTileCacheKey(key, basemapLayer, isVectorTile);
            try
            {
                // A failed lookup is counted as a read failure and reported as not cached, so the
                // tile will be generated again.
                return TileCache.Contains(fullKey);
            }
            catch (Exception ex)
            {
                GeoStreamStatistics.TileCacheReadFailed();
                GeoStreamSettings.GeoStreamLog.LogException(ex, "Exception checking cache for tile");
                return false;
            }
        }

        /// <summary>
        /// For example, key "abc", a non-auxiliary layer, a raster tile and a release build give
        /// "abc_flat.png"; a non-release build gives "abc_flat_URV.png". When PropertyNamesClean is
        /// false, "_UNOB" replaces the release marker, so vector and raster tiles and each
        /// auxiliary layer get separate keys.
        /// </summary>
        internal static string GetTileCacheKey(string key, BasemapLayer basemapLayer, bool isVectorTile)
        {
            var maskSuffix = basemapLayer.IsAuxiliaryLayer ? $"_{basemapLayer.AuxiliaryLayer}" : "_flat";
            var type = isVectorTile ? "mvt" : "png";
            var releaseIndicator = Settings.IsRelease ? "" : "_URV";
            if (!Settings.PropertyNamesClean) releaseIndicator = "_UNOB";
            return $"{key}{maskSuffix}{releaseIndicator}.{type}";
        }

        /// <summary>
        /// For example, dir "10/5", x 3 and y 7 give "10/5/3.7".
        /// </summary>
        internal static string BuildTileKey(string dir, int x, int y)
        {
            return $"{dir}/{x}.{y}";
        }

        /// <summary>
        /// Each matching parked request goes back through DoSyncTileRequest and may be parked again
        /// if the pool still refuses it. The lock is re-entered in the nested calls, which Monitor
        /// allows.
        /// </summary>
        internal static void RequeueMatchingRequests(TileRequest request)
        {
            lock (SuppressedRequests)
            {
                var tileRequests = TakeMatchingRequests(request);
                foreach (var tileRequest in tileRequests) DoSyncTileRequest(tileRequest);
            }
        }

        /// <summary>
        /// Matching parked requests are taken out and failed as culled rather than being run.
        /// </summary>
        internal static void CancelMatchingRequests(TileRequest request)
        {
            lock (SuppressedRequests)
            {
                var tileRequests = TakeMatchingRequests(request);
                foreach (var tileRequest in tileRequests) tileRequest.FailAsCulled();
            }
        }

        #endregion

    }
}
