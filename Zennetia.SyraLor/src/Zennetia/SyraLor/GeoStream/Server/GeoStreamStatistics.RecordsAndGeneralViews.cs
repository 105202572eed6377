/*
 * Registers the records and display views that the GeoStream server's statistics collector keeps.
 * Each record is a key that BuildKey makes from a statistic name, a tile type and, for worker pool
 * records, a third part. The records are grouped into per-tile, super-tile, satellite and WMS, XYZ
 * and legacy Raster, and worker pool sets. A view gives a record a title, a description, a primary
 * tag and secondary tags; mean, decimal and square-root views pair a count record with a total.
 * RegisterWorkerPoolRecords also stores the request types it saw in RequestTypesByTileType, and
 * RegisterViews ends with per-pool views whose keys begin with the pool's name.
 */
namespace Zennetia.SyraLor.GeoStream.Server
{
    public static partial class GeoStreamStatistics
    {
        /// <summary>
        /// Registers the general per-tile counters and timers for one tile type. Most come in
        /// pairs: a count such as TilesGenerated and a matching TimeMs total, so a mean view can
        /// later divide the total by the count. TilesFailed and DataServed have no timer.
        /// </summary>
        private static void RegisterTileRecords(TileType tileType)
        {
            // Every key here carries tileType through BuildKey, so calling this once per tile type
            // gives each type its own set of records instead of one shared set.
            Collector.RegisterStatisticRecord(BuildKey(DataServed, tileType));
            Collector.RegisterStatisticRecord(BuildKey(TilesServed, tileType));
            Collector.RegisterStatisticRecord(BuildKey(TileServeTimeMs, tileType));
            Collector.RegisterStatisticRecord(BuildKey(TilesServedInstantly, tileType));
            Collector.RegisterStatisticRecord(BuildKey(TileServeInstantlyTimeMs, tileType));
            // This uses the literal name with the two-part BuildKey. RegisterWorkerPoolRecords
            // reuses the same literal with a third key part for its Basemap and per-request-type
            // counts.
            Collector.RegisterStatisticRecord(BuildKey("TilesServedFromWorkerPool", tileType));
            Collector.RegisterStatisticRecord(BuildKey(TileServeFromWorkerPoolTimeMs, tileType));
            Collector.RegisterStatisticRecord(BuildKey(TilesGenerated, tileType));
            Collector.RegisterStatisticRecord(BuildKey(TileGenerateTimeMs, tileType));
            Collector.RegisterStatisticRecord(BuildKey(CachedTilesRetrieved, tileType));
            Collector.RegisterStatisticRecord(BuildKey(CachedTilesRetrievedTimeMs, tileType));
            Collector.RegisterStatisticRecord(BuildKey(PreGeneratedTilesRetrieved, tileType));
            Collector.RegisterStatisticRecord(BuildKey(PreGeneratedTilesRetrievedTimeMs, tileType));
            Collector.RegisterStatisticRecord(BuildKey(TilesFailed, tileType));
        }

        /// <summary>
        /// Registers the super-tile counters and timers for one tile type: tiles taken from
        /// rendered or pre-rendered super tiles, plus super tiles rendered in general and for the
        /// local map. Each count is followed by its TimeMs total.
        /// </summary>
        private static void RegisterSuperTileRecords(TileType tileType)
        {
            Collector.RegisterStatisticRecord(BuildKey(TilesRetrievedSuperTileRendered, tileType));
            Collector.RegisterStatisticRecord(BuildKey(TilesRetrievedSuperTileRenderedTimeMs, tileType));
            Collector.RegisterStatisticRecord(BuildKey(TilesRetrievedSuperTilePreRendered, tileType));
            Collector.RegisterStatisticRecord(BuildKey(TilesRetrievedSuperTilePreRenderedTimeMs, tileType));
            Collector.RegisterStatisticRecord(BuildKey(SuperTilesRendered, tileType));
            Collector.RegisterStatisticRecord(BuildKey(SuperTileRenderTimeMs, tileType));
            Collector.RegisterStatisticRecord(BuildKey(LocalMapSuperTilesRendered, tileType));
            Collector.RegisterStatisticRecord(BuildKey(LocalMapSuperTileRenderTimeMs, tileType));
        }

        /// <summary>
        /// Registers satellite, WMS and upstream imagery records for one tile type. Unlike the
        /// groups above, not every count has a timer here: only WMS super-tile renders and
        /// satellite serves record time, and TrafficSuperTilesFailed sits in this group too.
        /// </summary>
        private static void RegisterSatelliteStatistics(TileType tileType)
        {
            Collector.RegisterStatisticRecord(BuildKey(WmsSuperTilesRendered, tileType));
            Collector.RegisterStatisticRecord(BuildKey(WmsSuperTileRenderTimeMs, tileType));
            Collector.RegisterStatisticRecord(BuildKey(SatelliteTilesServed, tileType));
            Collector.RegisterStatisticRecord(BuildKey(SatelliteTileServeTimeMs, tileType));
            Collector.RegisterStatisticRecord(BuildKey(SatelliteTilesGenerated, tileType));
            Collector.RegisterStatisticRecord(BuildKey(WmsTilesServed, tileType));
            Collector.RegisterStatisticRecord(BuildKey(WmsTilesGenerated, tileType));
            Collector.RegisterStatisticRecord(BuildKey(UpstreamSatelliteTiles, tileType));
            Collector.RegisterStatisticRecord(BuildKey(UpstreamFallbackTiles, tileType));
            Collector.RegisterStatisticRecord(BuildKey(UpstreamFallbackTilesUsed, tileType));
            Collector.RegisterStatisticRecord(BuildKey(TrafficSuperTilesFailed, tileType));
        }

        /// <summary>
        /// Registers only the Raster-qualified XYZ and legacy record groups. The two calls register
        /// separate keys and do not depend on each other's order.
        /// </summary>
        private static void RegisterRecords()
        {
            RegisterXyzRecords();
            RegisterLegacyRecords();
        }

        /// <summary>
        /// Registers XYZ serve counts and times for normal and satellite tiles. The tile type is
        /// fixed to Raster, not passed in, so these keys exist only in their Raster form.
        /// </summary>
        private static void RegisterXyzRecords()
        {
            // A local is used so every BuildKey call below gets the same tile type; the legacy
            // method does the same.
            var tileType = TileType.Raster;
            Collector.RegisterStatisticRecord(BuildKey(XyzTilesServed, tileType));
            Collector.RegisterStatisticRecord(BuildKey(XyzTileServeTimeMs, tileType));
            Collector.RegisterStatisticRecord(BuildKey(XyzSatelliteTilesServed, tileType));
            Collector.RegisterStatisticRecord(BuildKey(XyzSatelliteServeTimeMs, tileType));
        }

        /// <summary>
        /// Mirrors RegisterXyzRecords for legacy requests: four Raster keys, a count and a time for
        /// normal tiles and for satellite tiles.
        /// </summary>
        private static void RegisterLegacyRecords()
        {
            var tileType = TileType.Raster;
            Collector.RegisterStatisticRecord(BuildKey(LegacyTilesServed, tileType));
            Collector.RegisterStatisticRecord(BuildKey(LegacyTileServeTimeMs, tileType));
            Collector.RegisterStatisticRecord(BuildKey(LegacySatelliteTilesServed, tileType));
            Collector.RegisterStatisticRecord(BuildKey(LegacySatelliteServeTimeMs, tileType));
        }

        /// <summary>
        /// Registers worker pool serve counts and times for one tile type, first under the Basemap
        /// part and then once per request type in tileRequestTypes. The request types are then
        /// recorded in RequestTypesByTileType for that tile type.
        /// </summary>
        private static void RegisterWorkerPoolRecords(TileType tileType, System.Collections.Generic.List<RequestDescriptor> tileRequestTypes)
        {
            // The Basemap pair is registered before the list is read, so it exists even when
            // tileRequestTypes is empty.
            Collector.RegisterStatisticRecord(BuildKey("TilesServedFromWorkerPool", tileType, Basemap));
            Collector.RegisterStatisticRecord(BuildKey(TilesServedFromWorkerPoolMs, tileType, Basemap));

            // Collects the request types while their records are registered. The set is only
            // stored after the loop, so if a registration throws partway, the dictionary keeps
            // whatever it held before.
            var tileRequestTypeSet = new Set<TileRequestType>();

            // A null list throws at Count after the Basemap pair is already registered. An empty
            // list skips the loop and stores an empty set.
            for (var i = 0; i < tileRequestTypes.Count; i++)
            {
                var requestType = tileRequestTypes[i].RequestType;
                tileRequestTypeSet.Add(requestType);
                // The text form of the request type becomes the third key part. For example, a
                // descriptor whose RequestType prints as "Labels" gets a count and a time key
                // qualified by tileType and "Labels".
                Collector.RegisterStatisticRecord(BuildKey("TilesServedFromWorkerPool", tileType, requestType.ToString()));
                Collector.RegisterStatisticRecord(BuildKey(TilesServedFromWorkerPoolMs, tileType, requestType.ToString()));
            }
            
            // Indexer assignment replaces any set stored earlier for this tile type, so a later
            // call with a shorter list leaves only its own request types in the lookup.
            RequestTypesByTileType[tileType] = tileRequestTypeSet;
        }

        /// <summary>
        /// The tile records are registered before this, by RegisterRasterStatistics, so that the
        /// keys the views below name already exist.
        /// Worker pool views are added last, for every pool present in WorkerPool.AllPools at the
        /// time of the call. A pool created afterwards gets no views from here.
        /// </summary>
        private static void RegisterViews()
        {
            // The tile-type-specific helpers below run only for Raster.
            // RegisterTileServeStatistics also takes the RasterStatisticDefinitions list, so the
            // serve views follow those definitions.
            RegisterTileViews(TileType.Raster);
            RegisterTileServeStatistics(TileType.Raster, RasterStatisticDefinitions);
            RegisterSuperTileViews(TileType.Raster);
            RegisterExternalImageryStatistics(TileType.Raster);

            // The views from here on name their records by the bare constant, not through
            // BuildKey, so each shows one figure across all tile types rather than one per type.
            // The one-argument string.Format calls return their text unchanged because it has no
            // placeholders; a literal brace added to any of these texts would make them throw
            // FormatException.
            Collector.RegisterStatisticView(
                string.Format("Tiles Rejected"),
                string.Format("The number of map tile requests of any type that were rejected due to the WorkerPool exceeding its maximum permitted queue size."),
                TilesRejected,
                PrimaryTag.GeneralTiles,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts,
                    SecondaryTag.Rejections
                });

            Collector.RegisterStatisticView(
                string.Format("Tiles Cancelled"),
                string.Format("The number of map tile requests of any type that were cancelled because the client disconnected. This is usually because the map was panned or zoomed and the tile is no longer in view."),
                TilesCancelled,
                PrimaryTag.GeneralTiles,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts,
                    SecondaryTag.Cancellations
                });

            // FallbackTilesUsed is a separate key from the per-tile-type UpstreamFallbackTilesUsed
            // record registered in RegisterSatelliteStatistics.
            Collector.RegisterStatisticView(
                string.Format("Fallback Tiles Served"),
                string.Format("The number of fallback map tiles that were served, due to failure " +
                              "to load appropriate satellite imagery for a satellite tile request. " +
                              "These tiles appear with basemap only and no satellite imagery."),
                FallbackTilesUsed,
                PrimaryTag.GeneralTiles,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts,
                    SecondaryTag.Fallbacks,
                    SecondaryTag.SubTiles
                });

            Collector.RegisterStatisticView(
                string.Format("Bad Tile Requests"),
                string.Format("The number of map tile requests that were rejected due to incorrect tile parameters or because the client was not authenticated."),
                BadTileRequests,
                PrimaryTag.GeneralTiles,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts,
                    SecondaryTag.Errors,
                    SecondaryTag.SubTiles
                });

            // Read errors are tagged as sub-tile errors. Unlike the write-error view below, they
            // carry no CacheRequests tag.
            Collector.RegisterStatisticView(
                string.Format("Tile Cache Read Errors"),
                string.Format("The number of errors that occurred while attempting to read tiles from the tile cache, excluding cache misses. " +
                              "Details of these errors are provided in the GeoStream's exceptions log. " +
                              "Read errors result in the tile being regenerated, as if it was not in the cache."),
                TileCacheReadError,
                PrimaryTag.GeneralTiles,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts,
                    SecondaryTag.Errors,
                    SecondaryTag.SubTiles
                });

            Collector.RegisterStatisticView(
                string.Format("Tile Cache Write Errors"),
                string.Format("The number of errors that occurred while attempting to write tiles to the tile cache. " +
                              "Details of these errors are provided in the GeoStream's exceptions log."),
                TileCacheWriteError,
                PrimaryTag.GeneralTiles,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts,
                    SecondaryTag.CacheRequests,
                    SecondaryTag.Errors,
                    SecondaryTag.SubTiles
                });

            // These two views are filed under the WorkerPool primary tag rather than GeneralTiles,
            // next to the per-pool views added at the end of this method.
            Collector.RegisterStatisticView(
                string.Format("Background Tasks Rejected"),
                string.Format("The number of background tasks (currently just SuperTileCache tasks) that were rejected due to the background WorkerPool exceeding its maximum permitted queue size."),
                BackgroundTasksRejected,
                PrimaryTag.WorkerPool,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts,
                    SecondaryTag.Rejections
                });

            Collector.RegisterStatisticView(
                string.Format("Culled Requests"),
                string.Format("The number of queued GeoStream server requests that were cancelled by the GeoStream due to exceeding a time limit."),
                CulledRequests,
                PrimaryTag.WorkerPool,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts,
                    SecondaryTag.Rejections
                });

            // The plain count view and the mean view below share the GeocodesPerformed record, so
            // both count the same operations.
            Collector.RegisterStatisticView(
                string.Format("Geocodes"),
                string.Format("The number of forward geocoding operations performed using the GeoCoder class. Excludes operations executed by GeoCoder in connection with LocationSearch calls."),
                GeocodesPerformed,
                PrimaryTag.Geocoding,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts
                });

            // A mean view takes the count key first and the time total second. For example, 4
            // geocodes totalling 200 ms give a mean of 50 ms.
            Collector.RegisterMeanStatisticView(
                string.Format("Mean Geocode Time (ms)"),
                string.Format("The mean time, in milliseconds, taken to perform a forward geocoding operation using the GeoCoder class."),
                GeocodesPerformed,
                GeocodesPerformedTimeMs,
                PrimaryTag.Geocoding,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Duration
                });

            Collector.RegisterStatisticView(
                string.Format("Autocomplete Geocodes"),
                string.Format("The number of geocoding operations performed using the AutoCompleteGeocoder. Excludes operations executed by the ACGC in connection with LocationSearch calls."),
                AutocompleteGeocodesPerformed,
                PrimaryTag.Geocoding,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts
                });

            Collector.RegisterMeanStatisticView(
                string.Format("Mean Autocomplete Geocode Time (ms)"),
                string.Format("The mean time, in milliseconds, taken to perform a geocoding operation using the AutoCompleteGeocoder."),
                AutocompleteGeocodesPerformed,
                AutocompleteGeocodesPerformedTimeMs,
                PrimaryTag.Geocoding,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Duration
                });

            Collector.RegisterStatisticView(
                string.Format("Location Searches"),
                string.Format("The number of geocoding or search operations performed using the LocationSearch API."),
                LocationSearchesPerformed,
                PrimaryTag.Geocoding,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts
                });

            Collector.RegisterMeanStatisticView(
                string.Format("Mean Location Search Time (ms)"),
                string.Format("The mean time, in milliseconds, taken to perform a geocoding or search operation using the LocationSearch API."),
                LocationSearchesPerformed,
                LocationSearchesPerformedTimeMs,
                PrimaryTag.Geocoding,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Duration
                });

            // Reverse geocodes have a count view only, with no mean time view like the forward,
            // autocomplete and search operations.
            Collector.RegisterStatisticView(
                string.Format("Rev Geocodes"),
                string.Format("The number of reverse geocoding operations (searches for physical street addresses that match supplied sets of latitude and longitude coordinates) performed."),
                ReverseGeocodesPerformed,
                PrimaryTag.Geocoding,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts
                });

            Collector.RegisterStatisticView(
                string.Format("Directions"),
                string.Format("The number of 'Directions' operations, such as 'GetDirection' or 'GetPoints', served to clients."),
                DirectionsServed,
                PrimaryTag.Routing,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts
                });

            Collector.RegisterStatisticView(
                string.Format("Optimizes"),
                string.Format("The number of route optimization operations, using an 'Optimize' RPC function, performed by the server."),
                OptimizesPerformed,
                PrimaryTag.Routing,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts
                });

            Collector.RegisterStatisticView(
                string.Format("Route Highlights"),
                string.Format("The number of route highlighting operations (that is, rendering a road-fitting trail above a map, representing the likely route taken between a series of stops using the 'GetRouteHighlight' RPC function) performed by the server."),
                RouteHighlightsPerformed,
                PrimaryTag.Routing,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts
                });

            // Data queries are grouped under the Geocoding primary tag, not Routing, even though
            // the views just above are routing views.
            Collector.RegisterStatisticView(
                string.Format("Data Queries"),
                string.Format("The total number of data query operations, such as 'QueryPoints' or 'QueryLinks', served to clients."),
                DataQueriesPerformed,
                PrimaryTag.Geocoding,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts
                });

            // The five JSON views below all share the JsonRequest primary tag. Failures and
            // timeouts carry the Errors tag, while rejections and cancellations have their own
            // secondary tags.
            Collector.RegisterStatisticView(
                string.Format("JSON Requests Served"),
                string.Format("The number of JSON data requests successfully served to clients."),
                JsonRequestsServed,
                PrimaryTag.JsonRequest,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts
                });

            Collector.RegisterStatisticView(
                string.Format("JSON Requests Rejected"),
                string.Format("The number of JSON requests that were rejected due to the WorkerPool queue already being full."),
                JsonRequestsRejected,
                PrimaryTag.JsonRequest,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts,
                    SecondaryTag.Rejections
                });

            Collector.RegisterStatisticView(
                string.Format("JSON Requests Failed"),
                string.Format("The number of JSON data requests that failed and were not served to clients, not including " +
                              "those that were cancelled by the client."),
                JsonRequestsFailed,
                PrimaryTag.JsonRequest,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts,
                    SecondaryTag.Errors
                });

            Collector.RegisterStatisticView(
                string.Format("JSON Requests Cancelled"),
                string.Format("The number of JSON data requests that were cancelled before completion because the client " +
                              "disconnected or cancelled the request."),
                JsonRequestsCancelled,
                PrimaryTag.JsonRequest,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts,
                    SecondaryTag.Cancellations
                });

            Collector.RegisterStatisticView(
                string.Format("JSON Requests Timed Out"),
                string.Format("The number of JSON data requests that timed out before completion because the request " +
                              "took too long to complete."),
                JsonRequestsTimedOut,
                PrimaryTag.JsonRequest,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    SecondaryTag.Counts,
                    SecondaryTag.Errors
                });

            // Pools get their views in the order AllPools yields them. Because the keys come from
            // each pool's Name, pools are told apart only by that name.
            foreach (var workerPool in WorkerPool.AllPools)
            {
                RegisterWorkerPoolViews(workerPool);
            }
        }

        /// <summary>
        /// Adds four views for one pool: a queued-task count, a cumulative queue time, and two
        /// utilization averages. Every record key is the pool name followed by a suffix constant.
        /// </summary>
        private static void RegisterWorkerPoolViews(WorkerPool workerPool)
        {
            // For example, a pool named "Tiles" gets the view title "Tiles Tasks Queued", and its
            // key is "Tiles" directly followed by the TasksQueued value, with no separator added
            // here.
            string workerPoolName = workerPool.Name;
            // One tag instance, built from the pool, is shared by all four views, so they can be
            // filtered together by pool.
            var workerPoolTag = new SecondaryTag(workerPool);

            Collector.RegisterStatisticView(
                string.Format("{0} Tasks Queued", workerPoolName),
                string.Format("The total number of {0} tasks queued because all active slots are full.", workerPoolName),
                workerPoolName + TasksQueued,
                PrimaryTag.WorkerPool,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    workerPoolTag,
                    SecondaryTag.Counts
            });

            // This records a cumulative total, not a mean. Dividing it by the Tasks Queued count
            // gives the average wait per queued task.
            Collector.RegisterStatisticView(
                string.Format("{0} Time Spent In Queue (ms)", workerPoolName),
                string.Format("Cumulative time, in ms, spent in the queue across all queued {0} tasks.", workerPoolName),
                workerPoolName + TimeSpentInQueue,
                PrimaryTag.WorkerPool,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    workerPoolTag,
                    SecondaryTag.Duration
            });

            // Pairs the shared sample-count key with the utilization sum. For example, two samples
            // of 0.2 and 0.6 give a sum of 0.8 over 2 samples, an average of 0.4.
            Collector.RegisterDecimalStatisticView(
                string.Format("Average {0} Utilization", workerPoolName),
                string.Format("The average utilization of active slots in the {0} worker pool. Displayed as a decimal between 0 and 1.", workerPoolName),
                workerPoolName + UtilizationSampleCount,
                workerPoolName + UtilizationSum,
                PrimaryTag.WorkerPool,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    workerPoolTag,
                });

            // Uses the same sample-count key as the view above, but pairs it with the weighted
            // sum. As the description says, samples of 0.5 and 1.0 enter as 0.25 and 1.0, so high
            // loads count for more.
            Collector.RegisterMeanSquareRootStatisticView(
                string.Format("Average {0} Weighted Utilization", workerPoolName),
                string.Format("The average utilization of active slots in the {0} worker pool, with each sample raised to the power of two to give more significance to higher loads. Displayed as a decimal between 0 and 1.", workerPoolName),
                workerPoolName + UtilizationSampleCount,
                workerPoolName + UtilizationWeightedSum,
                PrimaryTag.WorkerPool,
                new System.Collections.Generic.List<SecondaryTag>
                {
                    workerPoolTag,
                });
        }
    }
}
