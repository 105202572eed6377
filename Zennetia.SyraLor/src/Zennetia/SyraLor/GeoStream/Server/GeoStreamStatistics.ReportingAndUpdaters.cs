/*
 * Turns GeoStream activity into statistics and sends them to registered reporters. Request and
 * counter names are labelled by tile type, and only Vector tiles get a name prefix.
 * ReporterRegistration keeps the reporter list. It converts either a StatBlock, through
 * StatBlockConverter and Collector.StatViews, or the rolling averages in Stats.MetricsByName,
 * through DelegateCache.ToTimingDatum, into MetricDatum values. The small updater classes carry
 * the values they need in fields, which callers set first, and expose one method that takes a
 * StatBlock and bumps the counters keyed by that tile type.
 */
using System;

using System.Collections.Generic;
using System.Timers;
using Zennetia.SyraLor.Util;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Uses statistics reporters to initialize GeoStream specific statistics, and accesses the global Stats expose any
    /// </summary>
    public static partial class GeoStreamStatistics
    {
        /// <summary>
        /// Returns the request type's enum text only when the tile type has a registered set of
        /// request types and that set contains it; otherwise it returns Basemap, even for an
        /// unregistered tile type.
        /// </summary>
        private static string GetRequestTypeLabel(TileType tileType, TileRequestType requestType)
        {
            Set<TileRequestType> tileReqTypes;
            // Both checks are needed: a missing entry leaves tileReqTypes unusable, and a present
            // entry may still not list this request type, so either failure falls through to
            // Basemap.
            if (RequestTypesByTileType.TryGetValue(tileType, out tileReqTypes) && tileReqTypes.Contains(requestType))
            {
                return requestType.ToString();
            }

            return Basemap;
        }

        /// <summary>
        /// For example, "Tiles Served" with any non-Vector tile type comes back as the same string.
        /// </summary>
        private static string PrefixWithTileTypeName(string name, TileType tileType)
        {
            var tileTypeName = GetTileTypeName(tileType);
            // Only Vector yields a name, so every other tile type keeps the name unchanged.
            if (string.IsNullOrEmpty(tileTypeName))
            {
                return name;
            }

            // For example, name "Tiles Served" with a Vector tile becomes "[Vector] Tiles
            // Served".
            return $"[{tileTypeName}] {name}";
        }

        private static string GetTileTypeName(TileType tileType)
        {
            if (tileType != TileType.Vector)
            {
                // Do not label all other tiletypes, except vector
                return string.Empty;
            }

            // For Vector this is the member name "Vector", which PrefixWithTileTypeName wraps in
            // brackets.
            return Enum.GetName(typeof(TileType), tileType);
        }

        /// <summary>
        /// Bundles a request type with an optional label, a display name and secondary tags. The
        /// constructors chain to the single-argument one, so RequestName is first set to the enum
        /// text and only then overridden.
        /// </summary>
        private class RequestDescriptor
        {
            public TileRequestType RequestType { get; set; }
            public string Label { get; set; }
            public string RequestName { get; set; }
            /// <summary>
            /// Starts as an empty list, so descriptors built without tags never carry a null list
            /// here.
            /// </summary>
            public List<SecondaryTag> SecondaryTags { get; set; } = new List<SecondaryTag>();

            /// <summary>
            /// RequestName defaults to the enum text. Label stays null unless a label is supplied.
            /// </summary>
            public RequestDescriptor(TileRequestType requestType)
            {
                this.RequestType = requestType;
                this.RequestName = requestType.ToString();
            }

            /// <summary>
            /// Chaining keeps RequestName at the enum text; only Label is added.
            /// </summary>
            public RequestDescriptor(TileRequestType requestType, string label)
                : this(requestType)
            {
                this.Label = label;
            }

            /// <summary>
            /// The given request name replaces the default enum-text name.
            /// </summary>
            public RequestDescriptor(TileRequestType requestType, string label, string requestName)
                : this(requestType, label)
            {
                this.RequestName = requestName;
            }

            /// <summary>
            /// Label stays null with this constructor.
            /// </summary>
            public RequestDescriptor(TileRequestType requestType, List<SecondaryTag> tags)
                : this(requestType)
            {
                // Stores the caller's list reference in place of the default empty list, so later
                // changes to that list show through this property.
                this.SecondaryTags = tags;
            }
        }

        /// <summary>
        /// Holds the reporters that published metrics go to. Reporters must be assigned before
        /// RegisterReporter is called, or Add throws on a null list.
        /// </summary>
        private sealed class ReporterRegistration
        {
            public List<IStatisticsReporter> Reporters;
            public Action<IStatisticsReporter> ReporterAction;

            internal void RegisterReporter(IStatisticsReporter statReporter)
            {
                // Registering the same reporter twice adds it twice and subscribes its error event
                // twice.
                Reporters.Add(statReporter);
                // Routes reporter errors to the GeoStream log instead of leaving them unobserved.
                statReporter.OnError += GeoStreamSettings.GeoStreamLog.LogException;
            }

            /// <summary>
            /// Builds one MetricDatum per view in Collector.StatViews, reading each value from the
            /// given block, then hands the whole batch to every reporter.
            /// </summary>
            internal void PublishStatBlock(StatBlock block)
            {
                var converter = new StatBlockConverter();
                // ToMetricDatum reads Block, so it must be set before ConvertAll runs; a fresh
                // converter per call keeps separate publishes from sharing a block.
                converter.Block = block;
                var data = Collector.StatViews.ConvertAll<MetricDatum>(converter.ToMetricDatum);
                ReportToReporters(Reporters, data);
            }

            /// <summary>
            /// Timer callback that publishes the timing averages; any failure in conversion or
            /// reporting is logged and not rethrown out of the handler.
            /// </summary>
            internal void OnPublishTimerElapsed(object state, ElapsedEventArgs args)
            {
                try
                {
                    // The selector delegate is created on the first tick and kept in a static
                    // field, so later ticks reuse it; each entry in Stats.MetricsByName becomes
                    // one timing datum.
                    MetricDatum[] data = ArrayUtils.ConvertAll<KeyValuePair<string, NativeInterop.RollingAverage>, MetricDatum>(
                        Stats.MetricsByName,
                        DelegateCache.MetricSelector ?? (DelegateCache.MetricSelector = DelegateCache.Instance.ToTimingDatum));
                    ReportToReporters(Reporters, data);
                }
                catch (Exception ex)
                {
                    GeoStreamSettings.GeoStreamLog.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Adapts a StatView to a MetricDatum for one block at a time; the block is held in a field
        /// so the instance method can serve as a conversion delegate.
        /// </summary>
        private sealed class StatBlockConverter
        {
            public StatBlock Block;

            internal MetricDatum ToMetricDatum(StatView view)
            {
                // A header such as "Tile Serve Time (ms)" gives Key "Tile Serve Time" and Unit
                // "Milliseconds"; "Tiles Served" keeps its key and gets "Count". Replace removes
                // every " (ms)" in the header, not only a trailing one.
                return new MetricDatum { Key = view.HeaderName.Replace(" (ms)", string.Empty), Value = view.GetValue(Block), Unit = view.HeaderName.EndsWith(" (ms)") ? "Milliseconds" : "Count" };
            }
        }

        /// <summary>
        /// Holds delegates and instance methods that are reused across calls, so hot counter paths
        /// do not allocate closures. Each Increment method bumps exactly the one counter it is
        /// named after.
        /// </summary>
        private sealed class DelegateCache
        {
            /// <summary>
            /// Assigned lazily by ReporterRegistration.OnPublishTimerElapsed from
            /// Instance.ToTimingDatum.
            /// </summary>
            public static Function<MetricDatum, KeyValuePair<string, NativeInterop.RollingAverage>> MetricSelector;
            public static Action<StatBlock> IncrementTilesRejectedAction;
            public static Action<StatBlock> IncrementTilesCancelledAction;
            public static Action<StatBlock> IncrementBadTileRequestsAction;
            public static Action<StatBlock> IncrementTileCacheWriteErrorAction;
            public static Action<StatBlock> IncrementTileCacheReadErrorAction;
            public static Action<StatBlock> IncrementCulledRequestsAction;
            public static Action<StatBlock> IncrementBackgroundTasksRejectedAction;
            public static Action<StatBlock> IncrementTrafficSuperTilesFailedAction;
            public static Action<StatBlock> IncrementReverseGeocodesPerformedAction;
            public static Action<StatBlock> IncrementDirectionsServedAction;
            public static Action<StatBlock> IncrementOptimizesPerformedAction;
            public static Action<StatBlock> IncrementRouteHighlightsPerformedAction;
            public static Action<StatBlock> IncrementDataQueriesPerformedAction;
            public static Action<StatBlock> IncrementJsonRequestsServedAction;
            public static Action<StatBlock> IncrementJsonRequestsRejectedAction;
            public static Action<StatBlock> IncrementJsonRequestsFailedAction;
            public static Action<StatBlock> IncrementJsonRequestsCancelledAction;
            public static Action<StatBlock> IncrementJsonRequestsTimedOutAction;
            public static Action<StatBlock> IncrementPreseedingTilesFailedAction;
            public static Action<StatBlock> IncrementBadPreseedingTileRequestsAction;
            public static Action<StatBlock> IncrementUpstreamSatelliteSupertilesWhilePreseedingAction;
            public static Action<StatBlock> IncrementSatelliteTilesGeneratedWhilePreseedingAction;
            public static Action<StatBlock> IncrementExternalTilesGeneratedWhilePreseedingAction;
            public static Action<StatBlock> IncrementOngoingSeedingGeneratedTilesServedFromCacheAction;
            public static Action<StatBlock> IncrementInitialSeedingGeneratedTilesServedFromCacheAction;
            public static Action<StatBlock> IncrementFacadeAuthenticationFailuresAction;
            public static Action<StatBlock> IncrementFacadeRequestValidationFailuresAction;
            /// <summary>
            /// One shared instance is enough because the class has no instance fields; its methods
            /// are what the cached delegates bind to.
            /// </summary>
            public static readonly DelegateCache Instance = new DelegateCache();

            /// <summary>
            /// Reports the average over the last three minutes, always labelled in milliseconds
            /// whatever the metric name says.
            /// </summary>
            internal MetricDatum ToTimingDatum(KeyValuePair<string, NativeInterop.RollingAverage> timingStat)
            {
                return new MetricDatum
                {
                    Key = timingStat.Key,
                    Unit = "Milliseconds",
                    Value = timingStat.Value.GetAverage(TimeSpan.FromMinutes(3))
                };
            }

            /// <summary>
            /// These counters use the bare static names of the outer class and are not split by
            /// tile type, unlike the updater classes below, which go through BuildKey.
            /// </summary>
            internal void IncrementTilesRejected(StatBlock statBlock)
            {
                statBlock.Increment(TilesRejected);
            }

            internal void IncrementTilesCancelled(StatBlock statBlock)
            {
                statBlock.Increment(TilesCancelled);
            }

            internal void IncrementBadTileRequests(StatBlock statBlock)
            {
                statBlock.Increment(BadTileRequests);
            }

            internal void IncrementTileCacheWriteError(StatBlock statBlock)
            {
                statBlock.Increment(TileCacheWriteError);
            }

            internal void IncrementTileCacheReadError(StatBlock statBlock)
            {
                statBlock.Increment(TileCacheReadError);
            }

            internal void IncrementCulledRequests(StatBlock statBlock)
            {
                statBlock.Increment(CulledRequests);
            }

            internal void IncrementBackgroundTasksRejected(StatBlock statBlock)
            {
                statBlock.Increment(BackgroundTasksRejected);
            }

            internal void IncrementTrafficSuperTilesFailed(StatBlock statBlock)
            {
                statBlock.Increment(TrafficSuperTilesFailed);
            }

            internal void IncrementReverseGeocodesPerformed(StatBlock statBlock)
            {
                statBlock.Increment(ReverseGeocodesPerformed);
            }

            internal void IncrementDirectionsServed(StatBlock statBlock)
            {
                statBlock.Increment(DirectionsServed);
            }

            internal void IncrementOptimizesPerformed(StatBlock statBlock)
            {
                statBlock.Increment(OptimizesPerformed);
            }

            internal void IncrementRouteHighlightsPerformed(StatBlock statBlock)
            {
                statBlock.Increment(RouteHighlightsPerformed);
            }

            internal void IncrementDataQueriesPerformed(StatBlock statBlock)
            {
                statBlock.Increment(DataQueriesPerformed);
            }

            internal void IncrementJsonRequestsServed(StatBlock statBlock)
            {
                statBlock.Increment(JsonRequestsServed);
            }

            internal void IncrementJsonRequestsRejected(StatBlock statBlock)
            {
                statBlock.Increment(JsonRequestsRejected);
            }

            internal void IncrementJsonRequestsFailed(StatBlock statBlock)
            {
                statBlock.Increment(JsonRequestsFailed);
            }

            internal void IncrementJsonRequestsCancelled(StatBlock statBlock)
            {
                statBlock.Increment(JsonRequestsCancelled);
            }

            internal void IncrementJsonRequestsTimedOut(StatBlock statBlock)
            {
                statBlock.Increment(JsonRequestsTimedOut);
            }

            internal void IncrementPreseedingTilesFailed(StatBlock statBlock)
            {
                statBlock.Increment(PreseedingTilesFailed);
            }

            internal void IncrementBadPreseedingTileRequests(StatBlock statBlock)
            {
                statBlock.Increment(BadPreseedingTileRequests);
            }

            internal void IncrementUpstreamSatelliteSupertilesWhilePreseeding(StatBlock statBlock)
            {
                statBlock.Increment(UpstreamSatelliteSupertilesWhilePreseeding);
            }

            internal void IncrementSatelliteTilesGeneratedWhilePreseeding(StatBlock statBlock)
            {
                statBlock.Increment(SatelliteTilesGeneratedWhilePreseeding);
            }

            internal void IncrementExternalTilesGeneratedWhilePreseeding(StatBlock statBlock)
            {
                statBlock.Increment(ExternalTilesGeneratedWhilePreseeding);
            }

            internal void IncrementOngoingSeedingGeneratedTilesServedFromCache(StatBlock statBlock)
            {
                statBlock.Increment(OngoingSeedingGeneratedTilesServedFromCache);
            }

            internal void IncrementInitialSeedingGeneratedTilesServedFromCache(StatBlock statBlock)
            {
                statBlock.Increment(InitialSeedingGeneratedTilesServedFromCache);
            }

            internal void IncrementFacadeAuthenticationFailures(StatBlock statBlock)
            {
                statBlock.Increment(FacadeAuthenticationFailures);
            }

            internal void IncrementFacadeRequestValidationFailures(StatBlock statBlock)
            {
                statBlock.Increment(FacadeRequestValidationFailures);
            }
        }

        /// <summary>
        /// Adds Amount to the DataServed counter for Kind. Both fields must be set before
        /// ApplyAmount runs; an Amount of zero leaves the counter's value unchanged.
        /// </summary>
        private sealed class DataServedUpdater
        {
            public TileType Kind;
            public int Amount;

            internal void ApplyAmount(StatBlock statBlock)
            {
                statBlock.IncrementBy(BuildKey(DataServed, Kind), Amount);
            }
        }

        /// <summary>
        /// Always records the general served count and time for Kind. For tile types where
        /// ShouldTrackXyzStats holds, it also records the same Elapsed in a second pair chosen by
        /// IsSecondary.
        /// </summary>
        private sealed class TileTimeBlockUpdater
        {
            public TileType Kind;
            public TimeSpan Elapsed;
            public bool IsSecondary;

            internal void RecordTileTiming(StatBlock statBlock)
            {
                IncrementTileStats(statBlock, TilesServed, TileServeTimeMs, Kind, Elapsed);
                if (ShouldTrackXyzStats(Kind))
                {
                    // For example, IsSecondary true selects XyzTilesServed and XyzTileServeTimeMs,
                    // and false selects LegacyTilesServed and LegacyTileServeTimeMs; the time name
                    // always follows the same choice as the count name.
                    string countName = IsSecondary ? XyzTilesServed : LegacyTilesServed;
                    string timeName = IsSecondary ? XyzTileServeTimeMs : LegacyTileServeTimeMs;
                    IncrementTileStats(statBlock, countName, timeName, Kind, Elapsed);
                }
            }
        }

        /// <summary>
        /// Records a tile served without queueing: one count and its milliseconds under the instant
        /// keys, then passes the same values to RecordTileServeTime so the overall served figures
        /// include it.
        /// </summary>
        private sealed class CachedTileTimeUpdater
        {
            public TileType Kind;
            public TimeSpan Elapsed;
            public bool IsSecondary;

            internal void RecordTileCompletion(StatBlock statBlock)
            {
                statBlock.Increment(BuildKey(TilesServedInstantly, Kind));
                // TotalMilliseconds keeps fractions, so 12.5 ms adds 12.5 to the time counter.
                statBlock.IncrementBy(BuildKey(TileServeInstantlyTimeMs, Kind), Elapsed.TotalMilliseconds);
                RecordTileServeTime(Elapsed, Kind, IsSecondary);
            }
        }

        /// <summary>
        /// Same pattern as CachedTileTimeUpdater, but for tiles served through the worker pool.
        /// </summary>
        private sealed class QueuedTileTimeUpdater
        {
            public TileType Kind;
            public TimeSpan Elapsed;
            public bool IsSecondary;

            internal void RecordWorkerPoolTiming(StatBlock statBlock)
            {
                // The count key here is a string literal, not a shared name field, so renaming it
                // must be matched wherever this counter is read.
                statBlock.Increment(BuildKey("TilesServedFromWorkerPool", Kind));
                statBlock.IncrementBy(BuildKey(TileServeFromWorkerPoolTimeMs, Kind), Elapsed.TotalMilliseconds);
                RecordTileServeTime(Elapsed, Kind, IsSecondary);
            }
        }

        /// <summary>
        /// Adds one to the TilesFailed counter for Kind and records no time.
        /// </summary>
        private sealed class TileFailureUpdater
        {
            public TileType Kind;

            internal void CountFailure(StatBlock statBlock)
            {
                statBlock.Increment(BuildKey(TilesFailed, Kind));
            }
        }

        /// <summary>
        /// Records one generated tile and its generation time for Kind.
        /// </summary>
        private sealed class TileDurationRecorder
        {
            public TileType Kind;
            public TimeSpan Duration;

            internal void RecordTileDuration(StatBlock statBlock)
            {
                // Count and summed time are kept side by side. For example, two tiles taking 4 ms
                // and 6 ms leave a count of 2 and a time of 10, which gives an average of 5 ms.
                statBlock.Increment(BuildKey(TilesGenerated, Kind));
                statBlock.IncrementBy(BuildKey(TileGenerateTimeMs, Kind), Duration.TotalMilliseconds);
            }
        }

        /// <summary>
        /// Records one tile retrieved from the cache and how long the retrieval took, keyed by
        /// Kind.
        /// </summary>
        private sealed class CachedRetrievalTimeUpdater
        {
            public TileType Kind;
            public TimeSpan Duration;

            internal void RecordCachedRetrieval(StatBlock statBlock)
            {
                statBlock.Increment(BuildKey(CachedTilesRetrieved, Kind));
                statBlock.IncrementBy(BuildKey(CachedTilesRetrievedTimeMs, Kind), Duration.TotalMilliseconds);
            }
        }

        /// <summary>
        /// Records one pre-generated tile retrieval and its time, keyed by Kind.
        /// </summary>
        private sealed class PreGeneratedRetrievalTimeUpdater
        {
            public TileType Kind;
            public TimeSpan Duration;

            internal void RecordPreGeneratedRetrieval(StatBlock statBlock)
            {
                statBlock.Increment(BuildKey(PreGeneratedTilesRetrieved, Kind));
                statBlock.IncrementBy(BuildKey(PreGeneratedTilesRetrievedTimeMs, Kind), Duration.TotalMilliseconds);
            }
        }

        /// <summary>
        /// Records one tile taken from a pre-rendered super tile and its time, keyed by Kind.
        /// </summary>
        private sealed class PreRenderedRetrievalTimeUpdater
        {
            public TileType Kind;
            public TimeSpan Duration;

            internal void RecordPreRenderedRetrieval(StatBlock statBlock)
            {
                statBlock.Increment(BuildKey(TilesRetrievedSuperTilePreRendered, Kind));
                statBlock.IncrementBy(BuildKey(TilesRetrievedSuperTilePreRenderedTimeMs, Kind), Duration.TotalMilliseconds);
            }
        }

        /// <summary>
        /// Records one tile taken from a freshly rendered super tile and its time, keyed by Kind.
        /// </summary>
        private sealed class RenderedRetrievalTimeUpdater
        {
            public TileType Kind;
            public TimeSpan Duration;

            internal void RecordRenderedRetrieval(StatBlock statBlock)
            {
                statBlock.Increment(BuildKey(TilesRetrievedSuperTileRendered, Kind));
                statBlock.IncrementBy(BuildKey(TilesRetrievedSuperTileRenderedTimeMs, Kind), Duration.TotalMilliseconds);
            }
        }

        private sealed partial class TileKindHolder
        {
            /// <summary>
            /// The tile type held by this instance.
            /// </summary>
            public TileType Kind;
        }
    }
}
