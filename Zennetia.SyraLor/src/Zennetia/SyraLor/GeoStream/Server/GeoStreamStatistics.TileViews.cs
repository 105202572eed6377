/*
 * Registers, for a single TileType per call, the statistic views that describe tile serving,
 * SuperTile rendering and external imagery with Collector. Each of the three Register…(TileType)
 * methods builds the same pattern of call: a display name passed through PrefixWithTileTypeName, a
 * description built around the lower-cased tile type, one or two keys from BuildKey(…, tileType),
 * a primary tag combined with the tile type, and a list of secondary tags. Because every key goes
 * through BuildKey with the tile type, each tile type gets its own set of counters. Count views
 * and their matching mean views are given the same count key. RegisterAllStatistics is the entry
 * point and calls RegisterXyzTileStatistics and then RegisterLegacyTileStatistics.
 */
using System;
using System.Collections.Generic;


namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// This is the GeoStream statistic manager. It registers the statistic views that keep track of the map tile
    /// generation subsystem, the tile cache and external imagery sources.
    /// </summary>
    public static partial class GeoStreamStatistics
    {
        /// <summary>
        /// Registers eleven views for the given tile type, each under the primary tag
        /// PrimaryTag.ExternalImagery combined with that tile type, including the traffic SuperTile
        /// failure count at the end. Two of them are mean views (SuperTile render time and
        /// satellite tile serve time); the rest are plain count views.
        /// </summary>
        static void RegisterExternalImageryStatistics(TileType tileType)
        {
            // ToLowerInvariant keeps the description text the same whatever the server culture is;
            // for example, a value named Vector becomes "vector" inside every description below.
            string tileTypeLower = tileType.ToString().ToLowerInvariant();

            // Counts rendered external SuperTiles under the WmsSuperTilesRendered key; the mean
            // view that follows reads the same key as its count.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("External SuperTiles Rendered", tileType),
                "The number of external (WMS or WMTS, including satellite imagery) " + tileTypeLower +
                    " SuperTiles rendered, as opposed to traffic or base map SuperTiles.",
                BuildKey(WmsSuperTilesRendered, tileType), PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.SuperTiles });

            // Mean views take the count key first and the time key second; both come from BuildKey
            // with the same tile type, so the count and time refer to the same tile type's
            // counters. Changing the count key here without also changing it at the count view
            // above would make the two views read different counters.
            Collector.RegisterMeanStatisticView(PrefixWithTileTypeName("Mean External (WMS or WMTS) SuperTile Render Time (ms)", tileType),
                "The mean time, in milliseconds, required to render external (WMS or WMTS, including satellite imagery) " + tileTypeLower + " SuperTiles, as opposed to traffic or base map SuperTiles.",
                BuildKey(WmsSuperTilesRendered, tileType), BuildKey(WmsSuperTileRenderTimeMs, tileType), PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, tileType), new List<SecondaryTag> { SecondaryTag.Duration, SecondaryTag.SuperTiles });

            // Satellite served count; it shares its SatelliteTilesServed key with the mean
            // serve-time view that follows.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("Sat Tiles Served", tileType), "The number of " + tileTypeLower + " satellite imagery tiles served, as opposed to base map, other external (WMS or WMTS), traffic or other tiles.",
                            BuildKey(SatelliteTilesServed, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.SubTiles });

            Collector.RegisterMeanStatisticView(PrefixWithTileTypeName("Mean Sat Tile Serve Time (ms)", tileType),
                "The mean time, in milliseconds, required to serve " + tileTypeLower +
                " satellite imagery tiles, as opposed to base map, other external (WMS or WMTS), traffic or other tiles.",
                BuildKey(SatelliteTilesServed, tileType), BuildKey(SatelliteTileServeTimeMs, tileType), PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, tileType), new List<SecondaryTag> { SecondaryTag.Duration, SecondaryTag.SubTiles });

            // Generated counts are kept apart from served counts: SatelliteTilesGenerated is a
            // separate key from SatelliteTilesServed, and no mean view is registered for it.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("Sat Tiles Generated", tileType),
                "The number of " + tileTypeLower + " satellite imagery tiles generated, as opposed to base map, other external (WMS or WMTS), traffic or other tiles.",
                            BuildKey(SatelliteTilesGenerated, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.SubTiles });

            // The external served and generated counts (WmsTilesServed, WmsTilesGenerated) are
            // tagged SubTiles, unlike the SuperTile render count at the top, which is tagged
            // SuperTiles.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("External (WMS or WMTS) Tiles Served", tileType),
                "The number of external (WMS or WMTS, including satellite imagery) " + tileTypeLower +
                " tiles served, as opposed to satellite imagery, traffic or local (conventional map) tiles.",
                            BuildKey(WmsTilesServed, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.SubTiles });

            Collector.RegisterStatisticView(PrefixWithTileTypeName("External (WMS or WMTS) Tiles Generated", tileType),
                "The number of external (WMS or WMTS, including satellite imagery) " + tileTypeLower +
                " tiles, as opposed to base map or traffic tiles, generated by the GeoStream server.",
                            BuildKey(WmsTilesGenerated, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.SubTiles });

            // Counts SuperTile requests sent upstream, tagged SuperTiles rather than SubTiles
            // because the unit is a whole SuperTile request.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("Upstream Sat SuperTiles", tileType),
                "The number of upstream " + tileTypeLower +
                    " satellite SuperTile requests made. These SuperTiles are requested from an external source, not from the GeoStream server.",
                BuildKey(UpstreamSatelliteTiles, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.SuperTiles });

            // The description names another view by calling PrefixWithTileTypeName with the exact
            // display name registered just below, so both strings must change together or the
            // reference will point at a view name that does not exist.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("Upstream Fallback SuperTiles", tileType),
                "The number of upstream " + tileTypeLower +
                    " satellite SuperTile requests made where the upstream server returned a fallback image to the GeoStream. Individual tile requests that use these fallback SuperTiles are counted in the '" +
                    PrefixWithTileTypeName("Upstream Fallback Tiles Served", tileType) + "' statistic.",
                BuildKey(UpstreamFallbackTiles, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, tileType),
                new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.SuperTiles, SecondaryTag.Fallbacks });

            // Counts individual tiles that used fallback imagery, under UpstreamFallbackTilesUsed,
            // which is a different key from UpstreamFallbackTiles above; both carry the Fallbacks
            // secondary tag so they can be found together.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("Upstream Fallback Tiles Served", tileType), "The number of " + tileTypeLower + " map tiles that were served using fallback imagery provided by an upstream provider as part of a satellite tile request. These tiles appear with alternate satellite imagery to the type requested.",
                            BuildKey(UpstreamFallbackTilesUsed, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.Fallbacks, SecondaryTag.SubTiles });

            // Traffic SuperTile failures are registered here under the ExternalImagery primary
            // tag, with the Errors and SuperTiles secondary tags.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("Traffic SuperTiles Failed", tileType),
                "The number of " + tileTypeLower +
                    " traffic map SuperTiles that failed to be generated. These failures are typically caused by failed connections to the traffic server, but they might also be caused by other unexpected problems, such as insufficient memory or being unable to locate a suitable GBFS map data source.",
                BuildKey(TrafficSuperTilesFailed, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.Errors, SecondaryTag.SuperTiles });
        }

        /// <summary>
        /// Registers twelve views for the given tile type under PrimaryTag.Tiles: one data-volume
        /// view, count views and their paired mean views for each path a tile request can take, and
        /// a failure count. Several descriptions state sums between the served counts and name the
        /// summed views by display name.
        /// </summary>
        static void RegisterTileViews(TileType tileType)
        {
            string tileTypeLower = tileType.ToString().ToLowerInvariant();

            // Uses the data-volume registration with a single key and no Counts tag, since it
            // measures an amount of data rather than a number of events.
            Collector.RegisterDataStatisticView(PrefixWithTileTypeName("Tile Data Served", tileType), "The amount of " + tileTypeLower + " tile data served by the GeoStream server. Does not include data associated with non-tile requests.",
                            BuildKey(DataServed, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.SubTiles });

            // The description names two other views as the parts of this total; those names are
            // built with PrefixWithTileTypeName from the same literals used at their own
            // registrations, so renaming either view means editing both places.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("Tiles Served", tileType), "The number of " + tileTypeLower + " map tiles of any type served. This is the sum of '" + PrefixWithTileTypeName("Tiles Served from WorkerPool", tileType) + "' and '" +
                                                                                  PrefixWithTileTypeName("Tiles Served from Cache Without Queuing", tileType) + "'.",
                            BuildKey(TilesServed, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.SubTiles });

            // The overall mean pairs TilesServed with TileServeTimeMs and covers every serve path
            // counted by the total above.
            Collector.RegisterMeanStatisticView(PrefixWithTileTypeName("Mean Tile Serve Time (ms)", tileType), "The mean time, in milliseconds, to serve " + tileTypeLower + " map tiles of any type.",
                            BuildKey(TilesServed, tileType), BuildKey(TileServeTimeMs, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Duration, SecondaryTag.SubTiles });

            // Counts tiles served straight from the persistent cache without going through the
            // WorkerPool; TilesServedInstantly is also the count key for the mean view that
            // follows.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("Tiles Served from Cache Without Queuing", tileType),
                "The number of " + tileTypeLower +
                    " map tiles of any type that were served from the persistent tile cache without the request first entering the WorkerPool.",
                BuildKey(TilesServedInstantly, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.CacheRequests, SecondaryTag.SubTiles });

            // This mean view pairs TilesServedInstantly with TileServeInstantlyTimeMs and carries
            // the Counts and CacheRequests secondary tags.
            Collector.RegisterMeanStatisticView(PrefixWithTileTypeName("Mean Tile Serve Time (from Cache Without Queuing) (ms)", tileType), "The mean time, in milliseconds, to serve " + tileTypeLower +
                " map tiles of any type from the persistent tile cache without the request first entering the WorkerPool.",
                            BuildKey(TilesServedInstantly, tileType), BuildKey(TileServeInstantlyTimeMs, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.CacheRequests, SecondaryTag.SubTiles });

            // The key is built from a string literal rather than a named constant, and the mean
            // view below repeats the same literal, so the two must stay spelled identically. The
            // description names three views registered later (two of them in
            // RegisterSuperTileViews) as the parts of this sum.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("Tiles Served from WorkerPool", tileType), "The number of " + tileTypeLower +
                " map tiles of any type served after being queued in the WorkerPool for asynchronous completion. The WorkerPool is used when server requests cannot be completed synchronously (for example, when requesting tiles that are not available in memory or in the cache) or if completing the request immediately would unnecessarily consume synchronous threads. This is the sum of '" +
                            PrefixWithTileTypeName("Tiles Served from Cache After Queuing", tileType) + "', '" +
                            PrefixWithTileTypeName("Tiles Served from Pre-Generated SuperTile After Queuing", tileType) + "', and '" +
                            PrefixWithTileTypeName("Tiles Served from New SuperTile After Queuing", tileType) + "'.",
                BuildKey("TilesServedFromWorkerPool", tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.SubTiles });

            // Reuses the "TilesServedFromWorkerPool" literal as its count key so that the mean
            // divides by the same counter as the WorkerPool served view.
            Collector.RegisterMeanStatisticView(PrefixWithTileTypeName("Mean Tile Serve Time (from WorkerPool) (ms)", tileType), "The mean time, in milliseconds, to serve " + tileTypeLower +
                " map tiles after being queued in the WorkerPool.",
                            BuildKey("TilesServedFromWorkerPool", tileType), BuildKey(TileServeFromWorkerPoolTimeMs, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Duration, SecondaryTag.SubTiles });

            // Only TileType.Vector gets a bare full stop; every other tile type gets the longer
            // SuperTile wording. For example, for Vector the description ends "…generated by the
            // GeoStream server."
            string suffix = tileType == TileType.Vector ? "." : " from SuperTiles (including base map, satellite imagery, external (WMS or WMTS) and traffic tiles, among others).";

            // The description is the fixed text plus the suffix chosen above.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("Tiles Generated", tileType), "The number of " + tileTypeLower + " map tiles of any type generated by the GeoStream server" + suffix,
                            BuildKey(TilesGenerated, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.SubTiles });

            // Chosen the same way as the suffix above: Vector describes generation from GBFS
            // spatial data, while every other type describes cutting a tile from an already
            // generated SuperTile, excluding SuperTile generation time.
            string fetchSuffix = tileType == TileType.Vector ? ". This is the actual time taken for the generation of the tile using spatial data from GBFS files." : " (including base map, satellite imagery, external (WMS or WMTS) and traffic tiles, among others) from a generated SuperTile. This does not include the time taken for generation of the SuperTile.";

            // Pairs TilesGenerated with TileGenerateTimeMs, so the mean is over the same generated
            // count used by the view above.
            Collector.RegisterMeanStatisticView(PrefixWithTileTypeName("Mean Tile Generation Time (ms)", tileType), "The mean time taken, in milliseconds, to generate " + tileTypeLower + " map tiles of all types" + fetchSuffix,
                            BuildKey(TilesGenerated, tileType), BuildKey(TileGenerateTimeMs, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Duration, SecondaryTag.SubTiles });

            // Counts the cache hits that happen only after queuing, under CachedTilesRetrieved,
            // which the following mean view also uses as its count key.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("Tiles Served from Cache After Queuing", tileType),
                "The number of " + tileTypeLower +
                    " map tiles of any type that were served from the persistent tile cache, where the request was first queued in the WorkerPool. This happens when a tile doesn't exist in the cache at the time the request is received, but has been added to the cache while the request was awaiting a worker slot.",
                            BuildKey(CachedTilesRetrieved, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.CacheRequests, SecondaryTag.SubTiles });

            Collector.RegisterMeanStatisticView(PrefixWithTileTypeName("Mean Tile Serve Time (from Cache After Queuing) (ms)", tileType), "The mean time required, in milliseconds, to serve " + tileTypeLower +
                " map tiles from the persistent tile cache, where the request was first queued in the WorkerPool.",
                            BuildKey(CachedTilesRetrieved, tileType), BuildKey(CachedTilesRetrievedTimeMs, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Duration, SecondaryTag.CacheRequests, SecondaryTag.SubTiles });

            // Failures are counted separately from every served or generated count and carry the
            // Errors secondary tag alongside Counts and SubTiles.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("Tiles Failed", tileType), "The number of " + tileTypeLower +
                " map tiles of any type that failed to be generated. These failures are typically the result of insufficient memory, but may also result from any other unexpected error or problem, such as traffic or WMS server connection failures, or the inability to locate a suitable GBFS map data source.",
                BuildKey(TilesFailed, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.Errors, SecondaryTag.SubTiles });
        }

        /// <summary>
        /// Registers ten views for the given tile type under PrimaryTag.Tiles: count and mean pairs
        /// for tiles served from SuperTiles at three stages (pre-generated, newly rendered,
        /// pre-rendered), plus SuperTile render counts and times overall and for base map
        /// SuperTiles.
        /// </summary>
        static void RegisterSuperTileViews(TileType tileType)
        {
            string tileTypeLower = tileType.ToString().ToLowerInvariant();

            // This display name is the one cited in the WorkerPool sum description in
            // RegisterTileViews, so renaming it means editing that reference too.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("Tiles Served from Pre-Generated SuperTile After Queuing", tileType),
                "The number of " + tileTypeLower + " map tiles served from memory, where the associated SuperTile had already been generated following another tile request but was still held in memory pending rendering and persistent caching of the SubTiles.",
                            BuildKey(PreGeneratedTilesRetrieved, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.SubTiles });

            Collector.RegisterMeanStatisticView(PrefixWithTileTypeName("Mean Tile Serve Time (Pre-Generated SuperTile After Queuing) (ms)", tileType), "The mean time required, in milliseconds, to serve " +
                tileTypeLower + " map tiles from a SuperTile that had already been generated and was still held in memory.",
                BuildKey(PreGeneratedTilesRetrieved, tileType), BuildKey(PreGeneratedTilesRetrievedTimeMs, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Duration, SecondaryTag.SubTiles });

            // The description cites the "SuperTiles Rendered" view registered further down in this
            // method, again by passing the same literal through PrefixWithTileTypeName.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("Tiles Served from New SuperTile After Queuing", tileType),
                "The number of " + tileTypeLower +
                    " map tiles served from SuperTiles that had not already been generated. This is usually approximately the same as '" +
                    PrefixWithTileTypeName("SuperTiles Rendered", tileType) + "', as requests for SubTiles which aren't already available (or in the tile rendering pipeline) are what trigger the creation of new SuperTiles.",
                            BuildKey(TilesRetrievedSuperTileRendered, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.SubTiles });

            // Pairs TilesRetrievedSuperTileRendered with its time key, matching the count view
            // just above.
            Collector.RegisterMeanStatisticView(PrefixWithTileTypeName("Mean Tile Serve Time (New SuperTile After Queuing) (ms)", tileType),
                "The mean time, in milliseconds, taken to serve " + tileTypeLower + " map tiles from SuperTiles that had not already been generated.",
                BuildKey(TilesRetrievedSuperTileRendered, tileType), BuildKey(TilesRetrievedSuperTileRenderedTimeMs, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Duration, SecondaryTag.SubTiles });

            // Counts tiles whose SubTile was already rendered, under
            // TilesRetrievedSuperTilePreRendered, a different key from PreGeneratedTilesRetrieved
            // used for the pre-generated stage above.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("Tiles Served from Pre-Rendered SuperTile After Queuing", tileType),
                "The number of " + tileTypeLower +
                    " map tiles served from memory, where the associated SuperTile had already been generated and the SubTile rendered following another SubTile request, but the requested SubTile was still held in memory pending persistent caching of all the SubTiles for that SuperTile.",
                            BuildKey(TilesRetrievedSuperTilePreRendered, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.SubTiles });

            Collector.RegisterMeanStatisticView(PrefixWithTileTypeName("Mean Tile Serve Time (Pre-Rendered SuperTile After Queuing) (ms)", tileType), "The mean time required, in milliseconds, to serve " +
                tileTypeLower + " map tiles that had already been rendered but were still held in memory.",
                            BuildKey(TilesRetrievedSuperTilePreRendered, tileType), BuildKey(TilesRetrievedSuperTilePreRenderedTimeMs, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Duration, SecondaryTag.SubTiles });

            // Counts all rendered SuperTiles for the tile type under SuperTilesRendered; the mean
            // view below reads the same count key.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("SuperTiles Rendered", tileType), "The number of " + tileTypeLower + " SuperTiles rendered. SuperTiles are larger map images that are used to generate individual PNG format map tiles. These individual map tiles are stored in the persistent cache and can be drawn on a canvas to represent a small segment of a geographical map.",
                            BuildKey(SuperTilesRendered, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.SuperTiles });

            // Pairs SuperTilesRendered with SuperTileRenderTimeMs and is tagged Duration and
            // SuperTiles, so it sits beside the external SuperTile render mean but under the Tiles
            // primary tag instead of ExternalImagery.
            Collector.RegisterMeanStatisticView(PrefixWithTileTypeName("Mean SuperTile Render Time (ms)", tileType), "The mean time, in milliseconds, needed to render " + tileTypeLower + " SuperTiles.",
                            BuildKey(SuperTilesRendered, tileType), BuildKey(SuperTileRenderTimeMs, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Duration, SecondaryTag.SuperTiles });

            // Base map SuperTiles use the LocalMapSuperTilesRendered key, separate from the
            // overall SuperTilesRendered count, and the mean view below pairs it with
            // LocalMapSuperTileRenderTimeMs.
            Collector.RegisterStatisticView(PrefixWithTileTypeName("Base Map SuperTiles Rendered", tileType), "The number of " + tileTypeLower + " base map (as opposed to satellite, traffic, or external WMS/WMTS) SuperTiles rendered.",
                            BuildKey(LocalMapSuperTilesRendered, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Counts, SecondaryTag.SuperTiles });

            Collector.RegisterMeanStatisticView(PrefixWithTileTypeName("Mean Base Map SuperTile Render Time (ms)", tileType), "The mean time, in milliseconds, needed to render " + tileTypeLower + " base map SuperTiles.",
                            BuildKey(LocalMapSuperTilesRendered, tileType), BuildKey(LocalMapSuperTileRenderTimeMs, tileType),
                PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType), new List<SecondaryTag> { SecondaryTag.Duration, SecondaryTag.SuperTiles });
        }

        /// <summary>
        /// Entry point for registration; it registers nothing itself and runs the two registration
        /// groups one after the other.
        /// </summary>
        static void RegisterAllStatistics()
        {
            // XYZ tile statistics are registered first and legacy tile statistics second.
            RegisterXyzTileStatistics();
            RegisterLegacyTileStatistics();
        }
    }
}
