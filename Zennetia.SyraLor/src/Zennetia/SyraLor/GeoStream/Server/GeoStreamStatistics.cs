/*
 * Sets up GeoStream's single statistics collector and names every counter and timer it tracks as
 * string keys. The static constructor works in a fixed order. It loads reporter plugins named in
 * app settings, registers the raster and service records and views, then the vector, facade and
 * XYZ/legacy sets only when their settings are on. Finally it collates tags and adds default tags.
 * Seeding and preseeding records are left to RegisterDeferredStatistics, which collates tags again
 * afterwards. When at least one reporter plugin loads, the collector's BlockRotated event and a
 * repeating 30-second timer are wired to that reporter registration.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Zennetia.SyraLor.Diagnostics;

namespace Zennetia.SyraLor.GeoStream.Server
{
    using System.Linq;
    using System.Timers;

    /// <summary>
    /// This static class includes property constants relating to all Statistics for GeoStream.
    /// It also can perform special logic when incrementing a statistic.
    /// </summary>
    public static partial class GeoStreamStatistics
    {
        /// <summary>
        /// Static field initializers run in textual order before the static constructor body, so
        /// Collector already exists when the constructor sets its title and registers records. The
        /// settings it reads are evaluated at type initialization.
        /// </summary>
        internal static readonly Statistics Collector
            = new Statistics(
                GeoStreamSettings.StatsDirectory,
                GeoStreamSettings.GeoStreamLog,
                "GeoStream");

        private static readonly Dictionary<TileType, Set<TileRequestType>> RequestTypesByTileType
            = new Dictionary<TileType, Set<TileRequestType>>();

        /// <summary>
        /// Request types whose raster worker-pool records RegisterRasterStatistics registers. Only
        /// External carries a descriptive label.
        /// </summary>
        private static readonly List<RequestDescriptor> RasterStatisticDefinitions
            = new List<RequestDescriptor>
            {
                new RequestDescriptor(TileRequestType.External, "External tiles include WMS or WMTS tiles (including satellite imagery)"),
                new RequestDescriptor(TileRequestType.Traffic)
            };

        private const int ReporterChunkSize = 3;
        /// <summary>
        /// Interval of the reporter publish timer in LoadStatisticsPlugins: 30 * 1000d gives 30000
        /// milliseconds.
        /// </summary>
        private const int ReportIntervalSeconds = 30;

        #region Statistics Components
        /// <summary>
        /// Each of these strings is the key under which Collector registers and looks up a record.
        /// Count keys are mostly paired with a matching Ms key that holds the summed time.
        /// </summary>
        private const string TilesServed = "TilesServed";
        private const string TileServeTimeMs = "TileServeTimeMs";
        private const string TilesServedInstantly = "TilesServedInstantly";
        private const string TileServeInstantlyTimeMs = "TileServeInstantlyTimeMs";
        /// <summary>
        /// Holds the same string as WorkerPoolTilesServedTotal, so both constants name one record
        /// key.
        /// </summary>
        private const string WorkerPoolTilesServed = "TilesServedFromWorkerPool";
        private const string TileServeFromWorkerPoolTimeMs = "TileServeFromWorkerPoolTimeMs";
        private const string CachedTilesRetrieved = "CachedTilesRetrieved";
        private const string CachedTilesRetrievedTimeMs = "CachedTilesRetrievedTimeMs";
        private const string PreGeneratedTilesRetrieved = "PreGeneratedTilesRetrieved";
        private const string PreGeneratedTilesRetrievedTimeMs = "PreGeneratedTilesRetrievedTimeMs";
        private const string TilesRetrievedSuperTilePreRendered = "TilesRetrievedSuperTilePreRendered";
        private const string TilesRetrievedSuperTilePreRenderedTimeMs = "TilesRetrievedSuperTilePreRenderedTimeMs";
        private const string TilesRetrievedSuperTileRendered = "TilesRetrievedSuperTileRendered";
        private const string TilesRetrievedSuperTileRenderedTimeMs = "TilesRetrievedSuperTileRenderedTimeMs";
        private const string TilesCancelled = "TilesCancelled";
        private const string TilesRejected = "TilesRejected";
        private const string TilesFailed = "TilesFailed";
        private const string TrafficSuperTilesFailed = "TrafficSuperTilesFailed";
        private const string BadTileRequests = "BadTileRequests";
        private const string TileCacheReadError = "TileCacheReadError";
        private const string TileCacheWriteError = "TileCacheWriteError";

        private const string TilesGenerated = "TilesGenerated";
        private const string TileGenerateTimeMs = "TileGenerateTimeMs";

        private const string SuperTilesRendered = "SuperTilesRendered";
        private const string SuperTileRenderTimeMs = "SuperTileRenderTimeMs";

        private const string BackgroundTasksRejected = "BackgroundTasksRejected";

        private const string LocalMapSuperTilesRendered = "LocalMapSuperTilesRendered";
        private const string LocalMapSuperTileRenderTimeMs = "LocalMapSuperTileRenderTimeMs";

        private const string WmsSuperTilesRendered = "WmsSuperTilesRendered";
        private const string WmsSuperTileRenderTimeMs = "WmsSuperTileRenderTimeMs";

        private const string SatelliteTilesServed = "SatelliteTilesServed";
        private const string SatelliteTileServeTimeMs = "SatelliteTileServeTimeMs";
        private const string SatelliteTilesGenerated = "SatelliteTilesGenerated";

        private const string WmsTilesServed = "WmsTilesServed";
        private const string WmsTilesGenerated = "WmsTilesGenerated";

        private const string CulledRequests = "CulledRequests";

        private const string UpstreamSatelliteTiles = "UpstreamSatelliteTiles";
        private const string UpstreamFallbackTiles = "UpstreamFallbackTiles";

        private const string DataServed = "DataServed";

        private const string GeocodesPerformed = "GeocodesPerformed";
        private const string GeocodesPerformedTimeMs = "GeocodesPerformedTimeMs";

        private const string AutocompleteGeocodesPerformed = "AutocompleteGeocodesPerformed";
        private const string AutocompleteGeocodesPerformedTimeMs = "AutocompleteGeocodesPerformedTimeMs";

        private const string LocationSearchesPerformed = "LocationSearchesPerformed";
        private const string LocationSearchesPerformedTimeMs = "LocationSearchesPerformedTimeMs";

        private const string ReverseGeocodesPerformed = "ReverseGeocodesPerformed";

        private const string DirectionsServed = "DirectionsServed";
        private const string OptimizesPerformed = "OptimizesPerformed";
        private const string RouteHighlightsPerformed = "RouteHighlightsPerformed";

        /// <summary>
        /// The record key is the singular string "DataQueryPerformed", not the constant's name.
        /// </summary>
        private const string DataQueriesPerformed = "DataQueryPerformed";

        /// <summary>
        /// Used as the appSettings key that lists reporter plugins, not as a record key.
        /// </summary>
        private const string StatisticsPlugins = "StatisticsPlugins";
        private const string JsonRequestsServed = "JsonRequestsServed";
        private const string JsonRequestsRejected = "JsonRequestsRejected";
        private const string JsonRequestsFailed = "JsonRequestsFailed";
        private const string JsonRequestsCancelled = "JsonRequestsCancelled";
        private const string JsonRequestsTimedOut = "JsonRequestsTimedOut";

        private const string FallbackTilesUsed = "FallbackTilesUsed";
        private const string UpstreamFallbackTilesUsed = "UpstreamFallbackTilesUsed";

        /// <summary>
        /// These are suffixes. RegisterWorkerPoolRecords(string) appends each to a pool name to
        /// form that pool's keys.
        /// </summary>
        private const string TasksQueued = "TasksQueued";
        private const string TimeSpentInQueue = "TimeSpentInQueue";
        private const string UtilizationSampleCount = "UtilizationSampleCount";
        private const string UtilizationSum = "UtilizationSum";
        private const string UtilizationWeightedSum = "UtilizationWeightedSum";

        /// <summary>
        /// Preseeding keys are registered only by RegisterDeferredStatistics, never by the static
        /// constructor.
        /// </summary>
        private const string TilesGeneratedWhilePreseeding = "TilesGeneratedWhilePreseeding";
        private const string TileGenerationTimeWhilePreseedingMs = "TileGenerationTimeWhilePreseedingMs";
        private const string CachedTilesRetrievedWhilePreseeding = "CachedTilesRetrievedWhilePreseeding";
        private const string CachedTilesRetrieveTimeWhilePreseedingMs = "CachedTilesRetrieveTimeWhilePreseedingMs";
        private const string SatelliteTilesGeneratedWhilePreseeding = "SatelliteTilesGeneratedWhilePreseeding";
        private const string UpstreamSatelliteSupertilesWhilePreseeding = "UpstreamSatelliteSupertilesWhilePreseeding";
        private const string ExternalTilesGeneratedWhilePreseeding = "ExternalTilesGeneratedWhilePreseeding";
        private const string ExternalSuperTilesRenderedWhilePreseeding = "ExternalSuperTilesRenderedWhilePreseeding";
        private const string ExternalSuperTileRenderTimeWhilePreseedingMs = "ExternalSuperTileRenderTimeWhilePreseedingMs";
        private const string SuperTilesRenderedWhilePreseeding = "SuperTilesRenderedWhilePreseeding";
        private const string SuperTileRenderTimeWhilePreseedingMs = "SuperTileRenderTimeWhilePreseedingMs";
        private const string PreseedingTilesFailed = "PreseedingTilesFailed";
        private const string BadPreseedingTileRequests = "BadPreseedingTileRequests";
        private const string TilesServedInstantlyWhilePreseeding = "TilesServedInstantlyWhilePreseeding";
        private const string TileServedInstantlyTimeWhilePreseedingMs = "TileServedInstantlyTimeWhilePreseedingMs";
        private const string OngoingSeedingGeneratedTilesServedFromCache = "OngoingSeedingGeneratedTilesServedFromCache";
        private const string InitialSeedingGeneratedTilesServedFromCache = "InitialSeedingGeneratedTilesServedFromCache";

        /// <summary>
        /// BuildKey combines this key with a tile type and request type for the per-type
        /// worker-pool count views.
        /// </summary>
        private const string WorkerPoolTilesServedTotal = "TilesServedFromWorkerPool";
        private const string TilesServedFromWorkerPoolMs = "TilesServedFromWorkerPoolMs";

        #region XYZ
        /// <summary>
        /// The number of tiles of all types requested via the XYZ api.
        /// </summary>
        private const string XyzTilesServed = "XyzTilesServed";
        /// <summary>
        /// The amount of time taken from when request was received to when the response was sent for all XYZ requests.
        /// </summary>
        private const string XyzTileServeTimeMs = "XyzTileServeTimeMs";
        /// <summary>
        /// The number of satellite tiles requested via the XYZ api.
        /// </summary>
        private const string XyzSatelliteTilesServed = "XyzSatelliteTilesServed";
        /// <summary>
        /// The time taken to serve satellite tiles requested via the XYZ api.
        /// </summary>
        private const string XyzSatelliteServeTimeMs = "XyzSatelliteServeTimeMs";
        #endregion

        #region Legacy Style API
        /// <summary>
        /// The number of non-satellite tiles requested via the legacy API.
        /// </summary>
        private const string LegacyTilesServed = "LegacyTilesServed";
        /// <summary>
        /// The time taken to serve all non-satellite tiles requested via the legacy API.
        /// </summary>
        private const string LegacyTileServeTimeMs = "LegacyTileServeTimeMs";
        /// <summary>
        /// The number of satellite tiles requested via the legacy API.
        /// </summary>
        private const string LegacySatelliteTilesServed = "LegacySatelliteTilesServed";
        /// <summary>
        /// The time taken to serve all satellite tiles requested via the legacy API.
        /// </summary>
        private const string LegacySatelliteServeTimeMs = "LegacySatelliteServeTimeMs";
        #endregion

        #region Basemap
        /// <summary>
        /// Combined statistics for all basemap requests.
        /// </summary>
        private const string Basemap = "Basemap";
        #endregion

        #region Facade
        /// <summary>
        /// Facade keys exist only when FacadeEnabled is set at startup or RegisterFacadeStatistics
        /// is called.
        /// </summary>
        private const string FacadeReverseGeoCodeRequestsPerformed = "FacadeReverseGeoCodeRequestsPerformed";
        private const string FacadeReverseGeoCodeRequestsPerformedTimeMs = "FacadeReverseGeoCodeRequestsPerformedTimeMs";
        /// <summary>
        /// The key strings end in "Failed", unlike the constant names.
        /// </summary>
        private const string FacadeAuthenticationFailures = "FacadeAuthenticationFailed";
        private const string FacadeRequestValidationFailures = "FacadeRequestValidationFailed";
        #endregion
        #endregion

        static GeoStreamStatistics()
        {
            // Setting the title first means the collector is labelled before any plugin or record
            // is attached.
            Collector.Title = "GeoStream Server Statistics";
            // Reporter plugins load before any record is registered, so the BlockRotated handler
            // is in place from the start.
            LoadStatisticsPlugins();

            RegisterRasterStatistics();
            RegisterViews();

            // Vector records and views are added only when vector tiles are enabled, so their keys
            // are absent otherwise.
            if (GeoStreamSettings.VectorTilesEnabled)
            {
                RegisterVectorStatistics();
            }

            if (GeoStreamSettings.FacadeEnabled)
            {
                RegisterFacadeStatistics();
            }
            if (GeoStreamSettings.XyzStatsEnabled)
            {
                RegisterXyzAndLegacyStatistics();
            }
            // CollateTags runs once after every conditional registration above, so the tags of all
            // enabled sets are gathered together.
            Collector.CollateTags();

            AddDefaultTags();
        }

        /// <summary>
        /// The static constructor does not call this, so seeding and preseeding records exist only
        /// after a caller runs it. CollateTags is repeated afterwards because new records were
        /// added after the first collation.
        /// </summary>
        internal static void RegisterDeferredStatistics()
        {
            RegisterSeedingStatistics();
            RegisterPreseedingRecords();
            Collector.CollateTags();
        }

        /// <summary>
        /// Vector tiles get tile records and views plus worker-pool and serve-time views. They have
        /// no supertile or satellite sets, unlike the raster path.
        /// </summary>
        private static void RegisterVectorStatistics()
        {
            RegisterTileRecords(TileType.Vector);
            RegisterTileViews(TileType.Vector);

            // Both vector request types carry the Supplements secondary tag.
            // RegisterTileServeStatistics appends it to every view's secondaries for these types.
            var vectorTileRequests = new List<RequestDescriptor>
            {
                new RequestDescriptor(TileRequestType.SpeedLimits, new List<SecondaryTag>{ SecondaryTag.Supplements}),
                new RequestDescriptor(TileRequestType.VectorTraffic, new List<SecondaryTag>{ SecondaryTag.Supplements})
            };

            RegisterWorkerPoolRecords(TileType.Vector, vectorTileRequests);
            // RegisterTileServeStatistics copies this list before adding its base-map entry, so
            // the list passed to RegisterWorkerPoolRecords above is unchanged.
            RegisterTileServeStatistics(TileType.Vector, vectorTileRequests);
        }

        private static void RegisterXyzAndLegacyStatistics()
        {
            RegisterRecords();
            RegisterAllStatistics();
        }

        internal static void RegisterFacadeStatistics()
        {
            RegisterGeocodingStatistics();
            RegisterFacadeRecords();
            Collector.CollateTags();
        }

        /// <summary>
        /// Registers two views per request type, a served count and a mean serve time. It covers
        /// each given request type plus an added GBMap base-map entry.
        /// </summary>
        private static void RegisterTileServeStatistics(TileType tileType,
            List<RequestDescriptor> subTypes)
        {
            // Used in the view descriptions; for example, a tile type whose ToString is "Vector"
            // reads as "vector".
            var lowerTileType = tileType.ToString().ToLowerInvariant();

            // Copying subTypes before the initializer adds GBMap leaves the caller's list
            // untouched.
            var baseRequestSetups = new List<RequestDescriptor>(subTypes)
            {
                new RequestDescriptor(TileRequestType.GBMap, string.Empty, "Base Map")
            };

            // Tile stats each with a primary 'description'.
            var tileCounts = new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.SubTiles };
            var tileDuration = new List<SecondaryTag> { SecondaryTag.Duration, SecondaryTag.SubTiles };

            foreach (var tileSetup in baseRequestSetups)
            {
                // A fresh list is built per iteration so one descriptor's secondary tags do not
                // carry over into the next view.
                var tileCountSecondaries = new List<SecondaryTag>(tileCounts);
                tileCountSecondaries.AddRange(tileSetup.SecondaryTags);

                var tileRequestType = tileSetup.RequestType;
                var tileName = tileSetup.RequestName;
                var lowerName = tileSetup.RequestName.ToLowerInvariant();
                // A non-empty label is appended on its own indented line. For example, External's
                // label becomes the second line of its description, while GBMap with an empty
                // label adds nothing.
                var description = string.IsNullOrEmpty(tileSetup.Label)
                                       ? string.Empty
                                       : "\n " + tileSetup.Label;

                // With tile type Vector and a request name of "Traffic", the description reads
                // "The number of vector traffic tiles served after being queued in the
                // WorkerPool."
                Collector.RegisterStatisticView(
                    PrefixWithTileTypeName(tileName + " Tiles Served from WorkerPool", tileType),
                    "The number of " + lowerTileType + " " + lowerName + " tiles served after being queued in the WorkerPool." + description,
                    BuildKey(WorkerPoolTilesServedTotal, tileType, tileRequestType),
                    PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType),
                    tileCountSecondaries);

                var meanSecondaries = new List<SecondaryTag>(tileDuration);
                meanSecondaries.AddRange(tileSetup.SecondaryTags);

                // The mean view is given the same BuildKey count key as the count view above,
                // paired with the matching time key.
                Collector.RegisterMeanStatisticView(
                    PrefixWithTileTypeName("Mean " + tileName + " Tile Serve Time (from WorkerPool) (ms)", tileType),
                    "The mean time, in milliseconds, to serve " +
                    lowerTileType + " " + lowerName + " tiles after being queued in the WorkerPool." + description,
                    BuildKey(WorkerPoolTilesServedTotal, tileType, tileRequestType),
                    BuildKey(TilesServedFromWorkerPoolMs, tileType, tileRequestType),
                    PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType),
                    meanSecondaries);
            }
        }

        #region Preseeding
        /// <summary>
        /// Records only, with no views. Failure and request counters stand alone, while most
        /// render, cache and instant-serve counters are paired with an Ms time record.
        /// </summary>
        private static void RegisterPreseedingRecords()
        {
            Collector.RegisterStatisticRecord(PreseedingTilesFailed);
            Collector.RegisterStatisticRecord(BadPreseedingTileRequests);
            Collector.RegisterStatisticRecord(UpstreamSatelliteSupertilesWhilePreseeding);
            Collector.RegisterStatisticRecord(ExternalTilesGeneratedWhilePreseeding);

            Collector.RegisterStatisticRecord(SatelliteTilesGeneratedWhilePreseeding);
            Collector.RegisterStatisticRecord(SuperTilesRenderedWhilePreseeding);
            Collector.RegisterStatisticRecord(SuperTileRenderTimeWhilePreseedingMs);
            Collector.RegisterStatisticRecord(ExternalSuperTilesRenderedWhilePreseeding);
            Collector.RegisterStatisticRecord(ExternalSuperTileRenderTimeWhilePreseedingMs);

            Collector.RegisterStatisticRecord(CachedTilesRetrievedWhilePreseeding);
            Collector.RegisterStatisticRecord(CachedTilesRetrieveTimeWhilePreseedingMs);

            Collector.RegisterStatisticRecord(TilesGeneratedWhilePreseeding);
            Collector.RegisterStatisticRecord(TileGenerationTimeWhilePreseedingMs);

            Collector.RegisterStatisticRecord(TilesServedInstantlyWhilePreseeding);
            Collector.RegisterStatisticRecord(TileServedInstantlyTimeWhilePreseedingMs);

            Collector.RegisterStatisticRecord(OngoingSeedingGeneratedTilesServedFromCache);
            Collector.RegisterStatisticRecord(InitialSeedingGeneratedTilesServedFromCache);
        }
        #endregion

        #region ForceInitialize
        /// <summary>
        /// Use this method to force the static initializer to run to ensure Statistics are configured.
        /// </summary>
        public static void ForceInitialize() { }
        #endregion

        /// <summary>
        /// Builds a reporter registration from the semicolon-separated plugin names in app
        /// settings. Publishing is wired up only if at least one plugin registers.
        /// </summary>
        private static void LoadStatisticsPlugins()
        {
            var registration = new ReporterRegistration();
            registration.Reporters = new List<IStatisticsReporter>();

            // A missing setting becomes an empty string, which splits into no names, so no plugin
            // loads and no timer starts.
            var statProviders = ConfigurationManager.AppSettings[StatisticsPlugins] ?? string.Empty;
            // RemoveEmptyEntries drops blanks, so "A;;B;" yields just "A" and "B".
            var providers = statProviders.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var provider in providers)
            {
                // Each name maps to a DLL in the bin directory. For example, "A" loads
                // BinDirectory/A.dll, and RegisterReporter is the callback TryLoadPlugin is given
                // for it.
                GeoStreamSettings.TryLoadPlugin<IStatisticsReporter>(
                    string.Format("{0}/{1}.dll", GeoStreamSettings.BinDirectory, provider),
                    registration.RegisterReporter);
            }

            // With zero registered reporters neither the event handler nor the timer is attached.
            if (registration.Reporters.Count > 0)
            {
                Collector.BlockRotated += registration.PublishStatBlock;
                // AutoReset makes the timer fire every 30000 ms until stopped. System.Timers.Timer
                // raises Elapsed on a thread-pool thread, not the caller's.
                var t = new Timer(ReportIntervalSeconds * 1000d)
                        {
                            AutoReset = true,
                        };

                t.Elapsed += registration.OnPublishTimerElapsed;
                t.Start();
            }
        }

        /// <summary>
        /// Sends one batch of metrics to every reporter in turn. An empty batch sends nothing.
        /// </summary>
        private static void ReportToReporters(IEnumerable<IStatisticsReporter> statisticsReporters,
                                              IList<MetricDatum> metricData)
        {
            if (metricData.Count > 0)
            {
                foreach (var statisticsReporter in statisticsReporters)
                {
                    // Each call is wrapped separately, so an exception from one reporter is logged
                    // and the remaining reporters still receive the batch.
                    try
                    {
                        statisticsReporter.ReportStatistics(metricData);
                    }
                    catch (Exception exception)
                    {
                        GeoStreamSettings.GeoStreamLog.LogException(exception);
                    }
                }
            }
        }

        #region StatCollection Setup
        /// <summary>
        /// Despite the name, this also registers geocoding, routing, data query and JSON request
        /// records alongside the raster tile, supertile, satellite and worker-pool ones.
        /// </summary>
        private static void RegisterRasterStatistics()
        {
            RegisterTileRecords(TileType.Raster);
            RegisterSuperTileRecords(TileType.Raster);
            RegisterSatelliteStatistics(TileType.Raster);

            // Registers raster worker-pool records for the External and Traffic request types
            // listed in RasterStatisticDefinitions.
            RegisterWorkerPoolRecords(TileType.Raster, RasterStatisticDefinitions);

            Collector.RegisterStatisticRecord(TilesRejected);
            Collector.RegisterStatisticRecord(TilesCancelled);

            Collector.RegisterStatisticRecord(FallbackTilesUsed);

            Collector.RegisterStatisticRecord(BadTileRequests);
            Collector.RegisterStatisticRecord(TileCacheReadError);
            Collector.RegisterStatisticRecord(TileCacheWriteError);

            Collector.RegisterStatisticRecord(CulledRequests);

            Collector.RegisterStatisticRecord(BackgroundTasksRejected);

            Collector.RegisterStatisticRecord(GeocodesPerformed);
            Collector.RegisterStatisticRecord(GeocodesPerformedTimeMs);

            Collector.RegisterStatisticRecord(AutocompleteGeocodesPerformed);
            Collector.RegisterStatisticRecord(AutocompleteGeocodesPerformedTimeMs);

            Collector.RegisterStatisticRecord(LocationSearchesPerformed);
            Collector.RegisterStatisticRecord(LocationSearchesPerformedTimeMs);

            Collector.RegisterStatisticRecord(ReverseGeocodesPerformed);

            Collector.RegisterStatisticRecord(DirectionsServed);
            Collector.RegisterStatisticRecord(OptimizesPerformed);
            Collector.RegisterStatisticRecord(RouteHighlightsPerformed);

            Collector.RegisterStatisticRecord(DataQueriesPerformed);

            Collector.RegisterStatisticRecord(JsonRequestsRejected);
            Collector.RegisterStatisticRecord(JsonRequestsServed);
            Collector.RegisterStatisticRecord(JsonRequestsFailed);
            Collector.RegisterStatisticRecord(JsonRequestsCancelled);
            Collector.RegisterStatisticRecord(JsonRequestsTimedOut);

            // Only pools present in WorkerPool.AllPools at type initialization get queue records
            // here.
            foreach (var pool in WorkerPool.AllPools)
            {
                RegisterWorkerPoolRecords(pool.Name);
            }
        }

        private static void RegisterFacadeRecords()
        {
            Collector.RegisterStatisticRecord(FacadeReverseGeoCodeRequestsPerformed);
            Collector.RegisterStatisticRecord(FacadeReverseGeoCodeRequestsPerformedTimeMs);
            Collector.RegisterStatisticRecord(FacadeAuthenticationFailures);
            Collector.RegisterStatisticRecord(FacadeRequestValidationFailures);
        }

        /// <summary>
        /// Forms five keys by prefixing the pool name. For example, a pool named "Render" gets
        /// "RenderTasksQueued", "RenderTimeSpentInQueue", "RenderUtilizationSampleCount",
        /// "RenderUtilizationSum" and "RenderUtilizationWeightedSum".
        /// </summary>
        private static void RegisterWorkerPoolRecords(string queueName)
        {
            Collector.RegisterStatisticRecord(queueName + TasksQueued);
            Collector.RegisterStatisticRecord(queueName + TimeSpentInQueue);
            Collector.RegisterStatisticRecord(queueName + UtilizationSampleCount);
            Collector.RegisterStatisticRecord(queueName + UtilizationSum);
            Collector.RegisterStatisticRecord(queueName + UtilizationWeightedSum);
        }
        #endregion
    }
}
