/*
 * Records server activity into the collector's current stat block. Every entry point hands
 * Collector.UpdateCurrentStatBlock an update to apply: a lambda, a method of
 * DelegateCache.Instance, or a method of a small timer, counter or recorder object set up with the
 * values it needs. Timed events mostly write a pair of keys, a count raised by one and a total
 * raised by the elapsed milliseconds, so the average per event is total divided by count. Per-tile
 * keys come from BuildKey, which puts the tile type's name in front of the stat name, so each tile
 * type keeps its own totals under the same stat name. Some events write only a millisecond total,
 * and some write only a count.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public static partial class GeoStreamStatistics
    {
        #region Tile Serving/Overlays

        /// <summary>
        /// Adds one to the TileServed count and the serve time in milliseconds to
        /// TotalTileServeTime, both under this tile type's prefix; one tile served in 40 ms adds 1
        /// and 40 to that type's two keys.
        /// </summary>
        private static void RecordTileTime(TimeSpan time, TileType tile)
        {
            Collector.UpdateCurrentStatBlock(stats =>
                                             {
                                                 stats.Increment(BuildKey("TileServed", tile));
                                                 stats.IncrementBy(BuildKey("TotalTileServeTime", tile), time.TotalMilliseconds);
                                             });
        }
        #endregion

        #region Raster overlays

        /// <summary>
        /// Same count-and-total pair as RecordTileTime, but under the FirstPipeline keys, so these
        /// tiles average separately from other served tiles.
        /// </summary>
        internal static void RecordFirstPipelineTileServeTime(TimeSpan time, TileType tile)
        {
            Collector.UpdateCurrentStatBlock(stats =>
                                             {
                                                 stats.Increment(BuildKey("FirstPipelineTileServed", tile));
                                                 stats.IncrementBy(BuildKey("TotalFirstPipelineTileServeTime", tile), time.TotalMilliseconds);
                                             });
        }

        /// <summary>
        /// Failures keep their own count and time pair, so failed attempts do not change the
        /// success averages.
        /// </summary>
        internal static void RecordRasterPipelineTileFailedTime(TimeSpan time, TileType tile)
        {
            Collector.UpdateCurrentStatBlock(stats =>
                                             {
                                                 stats.Increment(BuildKey("RasterPipelineTileFailed", tile));
                                                 stats.IncrementBy(BuildKey("RasterPipelineTileFailedTime", tile), time.TotalMilliseconds);
                                             });
        }

        internal static void RecordRasterPipelineTileSucceededTime(TimeSpan time, TileType tile, bool isSeedRequest)
        {
            Collector.UpdateCurrentStatBlock(stats =>
                                             {
                                                 stats.Increment(BuildKey("RasterPipelineTileSucceeded", tile));
                                                 stats.IncrementBy(BuildKey("RasterPipelineTileSucceededTime", tile), time.TotalMilliseconds);

                                                 // Seed keys are written in addition to the general
                                                 // success keys, not instead of them. A raster seed
                                                 // request with XyzStatsEnabled on adds to both
                                                 // pairs, while a non-seed request or any other tile
                                                 // type adds only to the first pair.
                                                 if (ShouldTrackXyzStats(tile) && isSeedRequest)
                                                 {
                                                     stats.Increment(BuildKey("RasterPipelineSeedSucceeded", tile));
                                                     stats.IncrementBy(BuildKey("RasterPipelineSeedSucceededTime", tile), time.TotalMilliseconds);
                                                 }
                                             });
        }

        private static bool ShouldTrackXyzStats(TileType tile)
        {
            // Both conditions must hold; with the setting off, no tile type gets seed stats.
            return GeoStreamSettings.XyzStatsEnabled && tile == TileType.Raster;
        }

        /// <summary>
        /// Append the StatBlock including the Count and TotalMilliseconds then Increment/IncrementBy appropriately with the same count and timeMillis.
        /// </summary>
        private static void IncrementTileStats(StatBlock statsBlock, string countValue, string timeValue, TileType tile, TimeSpan timeSpan)
        {
            // Both keys get the tile type prefix from BuildKey, so callers pass bare stat names
            // such as FirstImageXyzPipelineTileServed.
            statsBlock.Increment(BuildKey(countValue, tile));
            statsBlock.IncrementBy(BuildKey(timeValue, tile), timeSpan.TotalMilliseconds);
        }

        internal static void FirstRasterPipelineTileTimedOut(TileType tile)
        {
            // A timeout only raises a count; no time is passed in, so there is no total to keep.
            Collector.UpdateCurrentStatBlock(stats => stats.Increment(BuildKey("FirstRasterPipelineTileTimedOut", tile)));
        }

        internal static void RasterPipelineTileTimedOut(TileType tile)
        {
            Collector.UpdateCurrentStatBlock(stats => stats.Increment(BuildKey("RasterPipelineTileTimedOut", tile)));
        }

        internal static void TileCacheMiss(TileType tile)
        {
            // The counter object carries the tile type to CountMiss, which the collector calls
            // with the current stat block.
            var counter = new TileCacheMissCounter { Tile = tile };
            Collector.UpdateCurrentStatBlock(counter.CountMiss);
        }

        internal static void TileGenerated(TileType tile)
        {
            // Same pattern as TileCacheMiss: the tile type rides on the counter object into
            // CountGenerated.
            var counter = new TileGeneratedCounter { Tile = tile };
            Collector.UpdateCurrentStatBlock(counter.CountGenerated);
        }

        internal static void TileFailed(TileType tile)
        {
            var counter = new TileFailedCounter { Tile = tile };
            Collector.UpdateCurrentStatBlock(counter.CountFailed);
        }

        internal static void TileSkipped(TileType tile)
        {
            var counter = new TileSkippedCounter { Tile = tile };
            Collector.UpdateCurrentStatBlock(counter.CountSkipped);
        }

        #endregion

        #region Super tiles

        internal static void TileCacheWriteFailed()
        {
            // No per-call value is needed, so a method on the shared DelegateCache instance is
            // passed directly as the update.
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementTileCacheWriteError);
        }

        internal static void TileCacheReadFailed()
        {
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementTileCacheReadError);
        }

        internal static void RequestCulled()
        {
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementCulledRequests);
        }

        internal static void BackgroundTaskRejected()
        {
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementBackgroundTasksRejected);
        }

        public static void TrafficSuperTileFailed()
        {
            // Written under a fixed key with no tile type prefix, so all tile types share one
            // count.
            Collector.UpdateCurrentStatBlock(stats => stats.Increment("TrafficSuperTileFailed"));
        }

        internal static void RecordQueueWaitTime(TimeSpan elapsed)
        {
            // The elapsed time travels on the QueueWaitTimer object to RecordQueueWait, which the
            // collector runs on the current stat block.
            var timer = new QueueWaitTimer { Elapsed = elapsed };
            Collector.UpdateCurrentStatBlock(timer.RecordQueueWait);
        }

        internal static void RecordTileCompressTime(TimeSpan elapsed)
        {
            var timer = new TileCompressTimer { Elapsed = elapsed };
            // Same timer pattern as RecordQueueWaitTime; key naming and units are left to
            // RecordCompress.
            Collector.UpdateCurrentStatBlock(timer.RecordCompress);
        }

        internal static void RecordTileEncodeTime(TimeSpan elapsed)
        {
            var timer = new TileEncodeTimer { Elapsed = elapsed };
            Collector.UpdateCurrentStatBlock(timer.RecordEncode);
        }

        internal static void ReverseGeocodePerformed()
        {
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementReverseGeocodesPerformed);
        }

        internal static void DirectionsRequestServed()
        {
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementDirectionsServed);
        }

        internal static void OptimizePerformed()
        {
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementOptimizesPerformed);
        }

        internal static void RouteHighlightPerformed()
        {
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementRouteHighlightsPerformed);
        }

        #endregion

        #region Raster overlays

        internal static void RecordTileRequest(TimeSpan time, TileType tile, TileRequestType requestType, bool isSeedRequest)
        {
            // The queued serve time is recorded first, through its own update, for every request
            // type. Only External and GBMap requests then also add a count and a time under their
            // Image or Grid Xyz keys; any other request type stops after this first record.
            RecordQueuedTileServeTime(time, tile, isSeedRequest);
            Collector.UpdateCurrentStatBlock(stats =>
                                             {
                                                 if (requestType == TileRequestType.External)
                                                 {
                                                     // IncrementTileStats prefixes both key names with
                                                     // the tile type, so External totals stay separate
                                                     // for each tile type.
                                                     IncrementTileStats(stats, "FirstImageXyzPipelineTileServed", "TotalFirstImageXyzPipelineTileServeTime", tile, time);
                                                 }
                                                 else if (requestType == TileRequestType.GBMap)
                                                 {
                                                     IncrementTileStats(stats, "FirstGridXyzPipelineTileServed", "TotalFirstGridXyzPipelineTileServeTime", tile, time);
                                                 }
                                             });
        }

        public static void FacadeReverseGeoCodePerformed(TimeSpan timeTaken)
        {
            // Only a running total of milliseconds is kept under this key, with no matching count,
            // so an average per call cannot be taken from it alone.
            Collector.UpdateCurrentStatBlock(stats => stats.IncrementBy("FacadeReverseGeocode", timeTaken.TotalMilliseconds));
        }

        public static void FacadeAuthenticationFailed()
        {
            Collector.UpdateCurrentStatBlock(stats => stats.Increment("FacadeAuthenticationFailed"));
        }

        public static void FacadeRequestValidationFailed()
        {
            Collector.UpdateCurrentStatBlock(stats => stats.Increment("FacadeRequestValidationFailed"));
        }

        /// <summary>
        /// Facade request has timed out 
        /// </summary>
        public static void JsonTimedOut()
        {
            // Raises a count only; the key has no tile prefix.
            Collector.UpdateCurrentStatBlock(stats => stats.Increment("JsonTimedOut"));
        }

        public static void DataQueryPerformed()
        {
            Collector.UpdateCurrentStatBlock(stats => stats.Increment("DataQueryPerformendInCoreConnectorCount"));
        }

        internal static void JsonRequestServed()
        {
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementJsonRequestsServed);
        }

        internal static void JsonRequestRejected()
        {
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementJsonRequestsRejected);
        }

        internal static void JsonRequestFailed()
        {
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementJsonRequestsFailed);
        }

        internal static void JsonRequestCancelled()
        {
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementJsonRequestsCancelled);
        }

        #endregion

        internal static void RecordPrefixTime(string prefix, TimeSpan elapsed)
        {
            // The prefix and elapsed time ride on the PrefixTimer object. The key names are built
            // by RecordPrefixTime from the caller's prefix, so each prefix keeps its own totals.
            var timer = new PrefixTimer { Prefix = prefix, Elapsed = elapsed };
            Collector.UpdateCurrentStatBlock(timer.RecordPrefixTime);
        }

        internal static void RecordPercentage(string prefix, double percentage)
        {
            // The percentage is stored as a fraction: 45 becomes 0.45 and 100 becomes 1, so
            // callers pass values on a 0 to 100 scale.
            var recorder = new PercentageRecorder { Prefix = prefix, Value = percentage / 100d };
            Collector.UpdateCurrentStatBlock(recorder.RecordPrefixValue);
        }

        internal static void RecordTileStoreTime(TimeSpan elapsed)
        {
            var timer = new TileStoreTimer { Elapsed = elapsed };
            Collector.UpdateCurrentStatBlock(timer.RecordStore);
        }

        public static void TileServed_FromCacheWithoutQueuingWhileSeeding(TimeSpan tileServeTime)
        {
            // Only the serve time total is kept here, with no count beside it.
            Collector.UpdateCurrentStatBlock(stats => stats.IncrementBy("TileServed_FromCacheWithoutQueuingWhileSeeding", tileServeTime.TotalMilliseconds));
        }

        internal static void PreseedingTileFailed()
        {
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementPreseedingTilesFailed);
        }

        internal static void BadPreseedingTileRequest()
        {
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementBadPreseedingTileRequests);
        }

        internal static void UpstreamSatelliteSupertileRequestedWhilePreseeding()
        {
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementUpstreamSatelliteSupertilesWhilePreseeding);
        }

        internal static void RecordRoutingTime(TimeSpan elapsed)
        {
            var timer = new RoutingTimer { Elapsed = elapsed };
            Collector.UpdateCurrentStatBlock(timer.RecordRouting);
        }

        internal static void RecordGeocodeTime(TimeSpan elapsed)
        {
            var timer = new GeocodeTimer { Elapsed = elapsed };
            Collector.UpdateCurrentStatBlock(timer.RecordGeocode);
        }

        internal static void RecordLocationSearchTime(TimeSpan elapsed)
        {
            Collector.UpdateCurrentStatBlock(stats =>
                                             {
                                                 // Goes through AddIfRegistered with the
                                                 // LocationSearchesPerformed and
                                                 // LocationSearchesPerformedTimeMs members rather
                                                 // than string keys; one search taking 120 ms passes
                                                 // 1 and 120.
                                                 AddIfRegistered(stats, LocationSearchesPerformed, 1);
                                                 AddIfRegistered(stats, LocationSearchesPerformedTimeMs, elapsed.TotalMilliseconds);
                                             });
        }

        internal static void SatelliteTileGeneratedWhilePreseeding()
        {
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementSatelliteTilesGeneratedWhilePreseeding);
        }

        internal static void ExternalTileGeneratedWhilePreseeding()
        {
            Collector.UpdateCurrentStatBlock(DelegateCache.Instance.IncrementExternalTilesGeneratedWhilePreseeding);
        }

        internal static void RecordReverseGeoCodeTime(TimeSpan elapsed)
        {
            var timer = new ReverseGeocodeTimer { Elapsed = elapsed };
            // Same timer pattern: the elapsed time rides on the ReverseGeocodeTimer object into
            // RecordReverseGeocode.
            Collector.UpdateCurrentStatBlock(timer.RecordReverseGeocode);
        }

        internal static void RecordForcefullyCancelledTask(TileGenerationSource source)
        {
            // Only the two seeding sources have keys; any other source records nothing.
            if (source == TileGenerationSource.OngoingSeeding)
            {
                Collector.UpdateCurrentStatBlock(stats => stats.Increment("ProcessingTask_ForcefullyCancelled_OngoingSeeding"));
            }
            else if (source == TileGenerationSource.InitialSeeding)
            {
                Collector.UpdateCurrentStatBlock(stats => stats.Increment("ProcessingTask_ForcefullyCancelled_InitialSeeding"));
            }
        }

        private static string BuildKey(string statname, TileType tile)
        {
            // The key is the tile type name followed directly by the stat name, with no separator;
            // if GetTileTypeName returned Raster, the stat name TileServed would give
            // RasterTileServed.
            return GetTileTypeName(tile) + statname;
        }

        private static string BuildKey(string statname, TileType tile, TileRequestType RequestType)
        {
            // The request label goes between the tile name and the stat name; GetRequestTypeLabel
            // also receives the tile, so the label may depend on both values.
            return GetTileTypeName(tile) + GetRequestTypeLabel(tile, RequestType) + statname;
        }

        private static string BuildKey(string statname, TileType tile, string RequestType)
        {
            // The caller's string is used as the middle part of the key exactly as given, with no
            // label lookup.
            return GetTileTypeName(tile) + RequestType + statname;
        }
    }
}
