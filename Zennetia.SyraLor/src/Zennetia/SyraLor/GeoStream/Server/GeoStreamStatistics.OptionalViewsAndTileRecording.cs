/*
 * Registers optional statistic views with the shared Collector and records individual tile events
 * into its current statistics block. The Register methods each add a group of views: every count
 * view names one counter key, and each mean view is given the same count key as its matching count
 * view plus a separate time key. AddDefaultTags fills the collector's default primary and
 * secondary tag lists, including one secondary tag per worker pool. The Record methods pack their
 * arguments into a small updater object and pass one of its methods as a delegate to
 * Collector.UpdateCurrentStatBlock. The argument-free counters reuse cached delegates from
 * DelegateCache instead.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.SyraLor.GeoStream.Server
{
	public static partial class GeoStreamStatistics
	{
		/// <summary>
		/// Adds four views for legacy tiles: a served count and a mean serve time for map tiles,
		/// and the same pair for satellite tiles. Each view's display name goes through
		/// PrefixWithTileTypeName and each key goes through BuildKey, both with the same tile type.
		/// </summary>
		private static void RegisterLegacyTileStatistics()
		{
			// One local value drives the name prefix, every BuildKey call and every combined
			// primary tag below. Changing it moves all four views to another tile type together.
			var tileType = TileType.Raster;

			// The primary tag joins Tiles with the tile type, which files this view under raster
			// map tiles. The LegacySubTiles secondary tag separates it from the XYZ views, which
			// carry XyzSubTiles instead.
			Collector.RegisterStatisticView(PrefixWithTileTypeName("Legacy Tiles Served", tileType), (
				"The number of legacy map tiles (300px x 300px) served."),
				BuildKey(LegacyTilesServed, tileType),
				PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType),
				new List<SecondaryTag>
				{
					SecondaryTag.Counts,
					SecondaryTag.SubTiles,
					SecondaryTag.LegacySubTiles
				}
			);

			// The first key is the same BuildKey(LegacyTilesServed, tileType) value as the count
			// view above, so this mean shares that view's counter. LegacyTileServeTimeMs supplies
			// the time key. Duration replaces Counts as the secondary tag.
			Collector.RegisterMeanStatisticView(PrefixWithTileTypeName("Mean Legacy Tile Serve Time (ms)", tileType), (
				"The mean time required, in milliseconds, to serve legacy map tiles (300px x 300px)."),
				BuildKey(LegacyTilesServed, tileType),
				BuildKey(LegacyTileServeTimeMs, tileType),
				PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType),
				new List<SecondaryTag>
				{
					SecondaryTag.Duration,
					SecondaryTag.SubTiles,
					SecondaryTag.LegacySubTiles
				}
			);

			// Satellite views use ExternalImagery instead of Tiles as the base of the combined
			// primary tag, so they group apart from map tiles.
			Collector.RegisterStatisticView(PrefixWithTileTypeName("Legacy Satellite Tiles Served", tileType), (
				"The number of legacy satellite tiles (300px x 300px) served."),
				BuildKey(LegacySatelliteTilesServed, tileType),
				PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, tileType),
				new List<SecondaryTag>
				{
					SecondaryTag.Counts,
					SecondaryTag.SubTiles,
					SecondaryTag.LegacySubTiles
				}
			);

			// Pairs the LegacySatelliteTilesServed counter from the view above with the
			// LegacySatelliteServeTimeMs key.
			Collector.RegisterMeanStatisticView(PrefixWithTileTypeName("Mean Legacy Satellite Tile Serve Time (ms)", tileType), (
				"The mean time required, in milliseconds, to serve legacy satellite tiles (300px x 300px)."),
				BuildKey(LegacySatelliteTilesServed, tileType),
				BuildKey(LegacySatelliteServeTimeMs, tileType),
				PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, tileType),
				new List<SecondaryTag>
				{
					SecondaryTag.Duration,
					SecondaryTag.SubTiles,
					SecondaryTag.LegacySubTiles
				}
			);
		}

		/// <summary>
		/// Mirrors the legacy registration for XYZ tiles. It uses the same raster tile type and the
		/// same Tiles/ExternalImagery split, with XyzSubTiles as the distinguishing secondary tag.
		/// </summary>
		private static void RegisterXyzTileStatistics()
		{
			var tileType = TileType.Raster;

			Collector.RegisterStatisticView(PrefixWithTileTypeName("XYZ Tiles Served", tileType), (
				"The number of XYZ map tiles served."),
				BuildKey(XyzTilesServed, tileType),
				PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType),
				new List<SecondaryTag>
				{
					SecondaryTag.Counts,
					SecondaryTag.SubTiles,
					SecondaryTag.XyzSubTiles
				}
			);

			// Reuses the XyzTilesServed count key from the view above and adds XyzTileServeTimeMs
			// as the time key.
			Collector.RegisterMeanStatisticView(PrefixWithTileTypeName("Mean XYZ Tile Serve Time (ms)", tileType), (
				"The mean time required, in milliseconds, to serve XYZ map tiles"),
				BuildKey(XyzTilesServed, tileType),
				BuildKey(XyzTileServeTimeMs, tileType),
				PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, tileType),
				new List<SecondaryTag>
				{
					SecondaryTag.Duration,
					SecondaryTag.SubTiles,
					SecondaryTag.XyzSubTiles
				}
			);

			// Tagged ExternalImagery like the legacy satellite view, so satellite counts from both
			// formats share a primary tag.
			Collector.RegisterStatisticView(PrefixWithTileTypeName("XYZ Satellite Tiles Served", tileType), (
				"The number of XYZ satellite tiles served."),
				BuildKey(XyzSatelliteTilesServed, tileType),
				PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, tileType),
				new List<SecondaryTag>
				{
					SecondaryTag.Counts,
					SecondaryTag.SubTiles,
					SecondaryTag.XyzSubTiles
				}
			);

			// Pairs the XyzSatelliteTilesServed counter with XyzSatelliteServeTimeMs.
			Collector.RegisterMeanStatisticView(PrefixWithTileTypeName("Mean XYZ Satellite Tile Serve Time (ms)", tileType), (
				"The mean time required, in milliseconds, to serve XYZ satellite tiles"),
				BuildKey(XyzSatelliteTilesServed, tileType),
				BuildKey(XyzSatelliteServeTimeMs, tileType),
				PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, tileType),
				new List<SecondaryTag>
				{
					SecondaryTag.Duration,
					SecondaryTag.SubTiles,
					SecondaryTag.XyzSubTiles
				}
			);
		}

		/// <summary>
		/// Registers the seeding views. Unlike the tile-type methods, the keys here are passed
		/// directly without BuildKey and the names get no tile-type prefix. Each primary tag
		/// combines a base tag with Seeding rather than with a tile type.
		/// </summary>
		private static void RegisterSeedingStatistics()
		{
			// Counts cached tiles that came from ongoing seeding. It carries only Counts and
			// SubTiles as secondary tags, while the initial-seeding view below also carries
			// CacheRequests.
			Collector.RegisterStatisticView("On going seeding generated tiles served from cache", (
				"The number of map tiles of any type that were generated while seeding, with requests from the seeding server, and served from the persistent tile cache."),
				OngoingSeedingGeneratedTilesServedFromCache,
				PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Counts,
					SecondaryTag.SubTiles
				}
			);

			Collector.RegisterStatisticView("Initial Seeding generated tiles served from cache", (
				"The number of map tiles of any type that were generated during initial cache seeding and served from the persistent tile cache."),
				InitialSeedingGeneratedTilesServedFromCache,
				PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Counts,
					SecondaryTag.CacheRequests,
					SecondaryTag.SubTiles
				}
			);

			Collector.RegisterStatisticView("[Seeding] Tiles Generated", (
				"The number of map tiles of all types generated while seeding by the GeoStream server (including base map, satellite imagery, External (WMS or WMTS) and traffic tiles, among others)."),
				TilesGeneratedWhilePreseeding,
				PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Counts,
					SecondaryTag.SubTiles
				}
			);

			// Uses TilesGeneratedWhilePreseeding as its count key, the same key as the
			// generated-tiles count view above, paired with TileGenerationTimeWhilePreseedingMs.
			Collector.RegisterMeanStatisticView("[Seeding] Mean Tile Generation Time (ms)", (
				"The mean time taken, in milliseconds, to generate map tiles of all types while seeding."),
				TilesGeneratedWhilePreseeding,
				TileGenerationTimeWhilePreseedingMs,
				PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Duration,
					SecondaryTag.SubTiles
				}
			);

			// Counts tiles served from cache after the request had been queued. Its time
			// counterpart is the mean view that pairs CachedTilesRetrievedWhilePreseeding with
			// CachedTilesRetrieveTimeWhilePreseedingMs.
			Collector.RegisterStatisticView("[Seeding] Tiles Served from Cache After Queuing", (
				"The number of map tiles of any type that were served from the persistent tile cache where the request was first queued in the WorkerPool while seeding. This happens when a tile doesn't exist in the cache at the time the request is received, but has been added to the cache while the request was waiting a worker slot"),
				CachedTilesRetrievedWhilePreseeding,
				PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Counts,
					SecondaryTag.CacheRequests,
					SecondaryTag.SubTiles
				}
			);

			Collector.RegisterStatisticView("[Seeding] Tiles Served from Cache", (
				"The mean time required, in milliseconds, to process map tile seed requests where the requested tile was already in the persistent tile cache when execution of the seed request started.The WorkerPool is used when server requests cannot be completed synchronously (for example, when requesting tiles that are not available in memory or in the cache) or if completing the request immediately would unnecessarily consume synchronous threads."),
				TilesServedInstantlyWhilePreseeding,
				PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Counts,
					SecondaryTag.CacheRequests,
					SecondaryTag.SubTiles
				}
			);

			// Pairs TilesServedInstantlyWhilePreseeding, the counter of the count view just above,
			// with TileServedInstantlyTimeWhilePreseedingMs. This separates direct cache serves
			// from the queued ones measured next.
			Collector.RegisterMeanStatisticView("[Seeding] Mean Tile Serve Time (from cache) (ms)", (
				 "The mean time, in milliseconds, required to instantaneously serve map tiles of any type from the persistent cache, without the need for queuing in the WorkerPool for later asynchronous completion, while seeding. The WorkerPool is used when server requests cannot be completed synchronously (for example, when requesting tiles that are not available in memory or in the cache) or if completing the request immediately would unnecessarily consume synchronous threads. Tile types include local (conventional map) tiles, satellite imagery tiles, External (WMS or WMTS) tiles and traffic tiles, among others."),
				TilesServedInstantlyWhilePreseeding,
				TileServedInstantlyTimeWhilePreseedingMs,

				PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Duration,
					SecondaryTag.CacheRequests,
					SecondaryTag.SubTiles
				}
			);

			// The queued-from-cache mean. It shares CachedTilesRetrievedWhilePreseeding with the
			// count view that registers the same key.
			Collector.RegisterMeanStatisticView("[Seeding] Mean Tile Serve Time (from Cache After Queuing) (ms)", (
				"The mean time required, in milliseconds, to serve map tiles from the persistent tile cache while seeding, where the request was first queued in the WorkerPool."),
				CachedTilesRetrievedWhilePreseeding,
				CachedTilesRetrieveTimeWhilePreseedingMs,
				PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Duration,
					SecondaryTag.CacheRequests,
					SecondaryTag.SubTiles
				}
			);

			// The satellite and External views from here on use ExternalImagery with Seeding as
			// their primary tag.
			Collector.RegisterStatisticView("[Seeding] Sat Tiles Generated", (
				"The number of satellite imagery tiles generated while seeding, as opposed to base map, other External (WMS or WMTS) traffic or other tiles."),
				SatelliteTilesGeneratedWhilePreseeding,
				PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Counts,
					SecondaryTag.SubTiles
				}
			);

			// Counts supertile requests rather than individual tiles, so it carries the SuperTiles
			// secondary tag in place of SubTiles.
			Collector.RegisterStatisticView("[Seeding] Upstream Sat Supertiles", (
				"The number of upstream satellite Supertile requests made while seeding. These Supertiles are requested from an external source, not from the GeoStream server."),
				UpstreamSatelliteSupertilesWhilePreseeding,
				PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Counts,
					SecondaryTag.SuperTiles
				}
			);

			Collector.RegisterStatisticView("[Seeding] External (WMS or WMTS) Tiles Generated", (
				"The number of External (WMS or WMTS, including satellite imagery) tiles, as opposed to base map or traffic tiles, generated by the GeoStream server while seeding."),
				ExternalTilesGeneratedWhilePreseeding,
				PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Counts,
					SecondaryTag.SubTiles
				}
			);

			Collector.RegisterStatisticView("[Seeding] External SuperTiles Rendered", (
				"The number of External (WMS or WMTS, including satellite imagery) SuperTiles rendered while seeding, as opposed to traffic or base map SuperTiles."),
				ExternalSuperTilesRenderedWhilePreseeding,
				PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Counts,
					SecondaryTag.SuperTiles
				}
			);

			// Reuses the ExternalSuperTilesRenderedWhilePreseeding count key from the view above
			// and adds ExternalSuperTileRenderTimeWhilePreseedingMs.
			Collector.RegisterMeanStatisticView("[Seeding] Mean External (WMS or WMTS) SuperTile Render Time (ms)", (
				"The mean time, in milliseconds, required to render External (WMS or WMTS, including satellite imagery) SuperTiles while seeding, as opposed traffic or base map SuperTiles."),
				ExternalSuperTilesRenderedWhilePreseeding,
				ExternalSuperTileRenderTimeWhilePreseedingMs,
				PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Duration,
					SecondaryTag.SuperTiles
				}
			);

			Collector.RegisterStatisticView("[Seeding] SuperTiles Rendered", (
				"The number of SuperTiles (larger map images used to generate the smaller individual tiles) rendered while seeding. SuperTiles are used to generate individual map tiles. These individual map tiles are stored in the persistent cache and can be drawn on a canvas to represent a small segment of a geographical map."),
				SuperTilesRenderedWhilePreseeding,
				PrimaryTag.GetCombinedTag(PrimaryTag.ExternalImagery, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Counts,
					SecondaryTag.SuperTiles
				}
			);

			// Pairs SuperTilesRenderedWhilePreseeding with SuperTileRenderTimeWhilePreseedingMs
			// under the Tiles and Seeding combined tag.
			Collector.RegisterMeanStatisticView("[Seeding] Mean SuperTile Render Time (ms)", (
				"The mean time, in milliseconds, needed to render SuperTiles while seeding. SuperTiles are used to generate individual map tiles. "),
				SuperTilesRenderedWhilePreseeding,
				SuperTileRenderTimeWhilePreseedingMs,
				PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Duration,
					SecondaryTag.SuperTiles
				}
			);

			// Failure and bad-request counts add the Errors secondary tag on top of Counts and
			// SubTiles.
			Collector.RegisterStatisticView("[Seeding] Tiles Failed", (
				"The number of seeding map tiles that failed to be generated. These failures are typically the result of insufficient memory, but may also result from any other unexpected error or problem, such as traffic or WMS server connection failures, or the inability to locate a suitable GBFS map data source. Tile types include local (conventional map) tiles, satellite imagery tiles, External (WMS or WMTS) tiles and traffic tiles, among others."),
				PreseedingTilesFailed,
				PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Counts,
					SecondaryTag.Errors,
					SecondaryTag.SubTiles
				}
			);

			Collector.RegisterStatisticView("[Seeding] Bad Tile Requests", (
				"The number of seeding tile requests that were rejected due to incorrect tile parameters or because the client was not authenticated."),
				BadPreseedingTileRequests,
				PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, PrimaryTag.Seeding),
				new List<SecondaryTag>
				{
					SecondaryTag.Counts,
					SecondaryTag.Errors,
					SecondaryTag.SubTiles
				}
			);
		}

		/// <summary>
		/// Geocoding views use the plain Geocoding primary tag, with no combined tag. Their
		/// secondary tags are Counts or Duration only.
		/// </summary>
		private static void RegisterGeocodingStatistics()
		{
			Collector.RegisterStatisticView("Facade Reverse GeoCodes", (
				"The number of reverse geocoding requests successfully completed with the GeoStream Facade."),
				FacadeReverseGeoCodeRequestsPerformed,
				PrimaryTag.Geocoding,
				new List<SecondaryTag>
				{
					SecondaryTag.Counts
				}
			);

			// Shares FacadeReverseGeoCodeRequestsPerformed with the count view above and adds
			// FacadeReverseGeoCodeRequestsPerformedTimeMs as the time key.
			Collector.RegisterMeanStatisticView("Mean Facade Reverse Geocode Time (ms)", (
				"The mean time, in milliseconds, taken to successfully complete a reverse geocoding request with the GeoStream Facade."),
				FacadeReverseGeoCodeRequestsPerformed,
				FacadeReverseGeoCodeRequestsPerformedTimeMs,
				PrimaryTag.Geocoding,
				new List<SecondaryTag>
				{
					SecondaryTag.Duration
				}
			);

			Collector.RegisterStatisticView("Facade Authentication Failures", (
				"The number of authentication failures for the GeoStream Facade"),
				FacadeAuthenticationFailures,
				PrimaryTag.Geocoding,
				new List<SecondaryTag>
				{
					SecondaryTag.Counts
				}
			);

			Collector.RegisterStatisticView("Facade Request Validation Failures", (
				"The number of facade requests that failed due to invalid parameter values"),
				FacadeRequestValidationFailures,
				PrimaryTag.Geocoding,
				new List<SecondaryTag>
				{
					SecondaryTag.Counts
				}
			);
		}

		/// <summary>
		/// Appends entries to Collector.DefaultPrimaryTags and Collector.DefaultSecondaryTags. Each
		/// call adds the whole set again through Add.
		/// </summary>
		private static void AddDefaultTags()
		{
			Collector.DefaultPrimaryTags.Add(PrimaryTag.GeneralTiles);
			Collector.DefaultPrimaryTags.Add(PrimaryTag.JsonRequest);
			Collector.DefaultPrimaryTags.Add(PrimaryTag.Geocoding);
			Collector.DefaultPrimaryTags.Add(PrimaryTag.Routing);
			Collector.DefaultPrimaryTags.Add(PrimaryTag.WorkerPool);
			// The four combined tags cover each pairing of Tiles or ExternalImagery with Raster or
			// Vector, although the views registered in this class use only the raster
			// combinations.
			Collector.DefaultPrimaryTags.Add(PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, TileType.Raster));
			Collector.DefaultPrimaryTags.Add(
				PrimaryTag.GetCombinedTag(PrimaryTag.Tiles, TileType.Vector));
			Collector.DefaultPrimaryTags.Add(PrimaryTag.GetCombinedTag(
				PrimaryTag.ExternalImagery, TileType.Raster));
			Collector.DefaultPrimaryTags.Add(PrimaryTag.GetCombinedTag(
				PrimaryTag.ExternalImagery, TileType.Vector));

			// SECONDARY TAGS
			Collector.DefaultSecondaryTags.Add(SecondaryTag.Duration);
			// The fixed secondary tags cover every secondary tag used by the views here except
			// LegacySubTiles and XyzSubTiles.
			Collector.DefaultSecondaryTags.Add(SecondaryTag.Counts);
			Collector.DefaultSecondaryTags.Add(SecondaryTag.Errors);
			Collector.DefaultSecondaryTags.Add(SecondaryTag.Rejections);
			Collector.DefaultSecondaryTags.Add(SecondaryTag.SubTiles);
			Collector.DefaultSecondaryTags.Add(SecondaryTag.CacheRequests);
			Collector.DefaultSecondaryTags.Add(SecondaryTag.Fallbacks);
			Collector.DefaultSecondaryTags.Add(SecondaryTag.SuperTiles);
			// Adds one SecondaryTag per pool in WorkerPool.AllPools at the moment of this call. A
			// pool added to that collection afterwards gets no default tag from this method.
			foreach (var pool in WorkerPool.AllPools)
				Collector.DefaultSecondaryTags.Add(new SecondaryTag(pool));
		}

		/// <summary>
		/// Captures the amount and tile type in a fresh updater and hands its ApplyAmount method to
		/// the collector, which applies it to the current block. For example, RecordDataServed(512,
		/// TileType.Vector) builds an updater with Kind Vector and Amount 512.
		/// </summary>
		internal static void RecordDataServed(int amount, TileType tileType)
		{
			var updater = new DataServedUpdater { Kind = tileType, Amount = amount };
			Collector.UpdateCurrentStatBlock(updater.ApplyAmount);
		}

		/// <summary>
		/// Private counterpart of the public timing recorders. The isSecondary flag travels in the
		/// updater to RecordTileTiming alongside the elapsed time and tile type.
		/// </summary>
		private static void RecordTileServeTime(TimeSpan elapsed, TileType tileType, bool isSecondary)
		{
			var updater = new TileTimeBlockUpdater { Kind = tileType, Elapsed = elapsed, IsSecondary = isSecondary };
			Collector.UpdateCurrentStatBlock(updater.RecordTileTiming);
		}

		/// <summary>
		/// Same updater pattern as the other timing recorders, with RecordTileCompletion as the
		/// delegate applied to the current block.
		/// </summary>
		internal static void RecordCachedTileServeTime(TimeSpan elapsed, TileType tileType, bool isSecondary)
		{
			var updater = new CachedTileTimeUpdater { Kind = tileType, Elapsed = elapsed, IsSecondary = isSecondary };
			Collector.UpdateCurrentStatBlock(updater.RecordTileCompletion);
		}

		/// <summary>
		/// Uses a QueuedTileTimeUpdater and its RecordWorkerPoolTiming method, keeping queued serve
		/// times apart from the cached ones recorded above.
		/// </summary>
		internal static void RecordQueuedTileServeTime(TimeSpan elapsed, TileType tileType, bool isSecondary)
		{
			var updater = new QueuedTileTimeUpdater { Kind = tileType, Elapsed = elapsed, IsSecondary = isSecondary };
			Collector.UpdateCurrentStatBlock(updater.RecordWorkerPoolTiming);
		}

		/// <summary>
		/// Takes no arguments, so nothing varies per call and a single stored delegate can serve
		/// every rejection. The parameterised recorders need a new updater each time to carry their
		/// values.
		/// </summary>
		internal static void RecordTileRejection()
		{
			// The delegate is created on first use and kept in
			// DelegateCache.IncrementTilesRejectedAction. Later calls reuse it instead of
			// allocating a new delegate on each rejection.
			Collector.UpdateCurrentStatBlock(DelegateCache.IncrementTilesRejectedAction ??
				(DelegateCache.IncrementTilesRejectedAction = DelegateCache.Instance.IncrementTilesRejected));
		}

		/// <summary>
		/// Unlike the argument-free rejection and cancellation counters, a failure records its tile
		/// type, so it needs a new updater per call.
		/// </summary>
		internal static void RecordTileFailure(TileType tileType)
		{
			var updater = new TileFailureUpdater { Kind = tileType };
			Collector.UpdateCurrentStatBlock(updater.CountFailure);
		}

		internal static void RecordTileCancellation()
		{
			// Same lazy delegate caching as for tile rejections, using
			// IncrementTilesCancelledAction.
			Collector.UpdateCurrentStatBlock(DelegateCache.IncrementTilesCancelledAction ??
				(DelegateCache.IncrementTilesCancelledAction = DelegateCache.Instance.IncrementTilesCancelled));
		}

		internal static void RecordBadTileRequest()
		{
			// Same lazy delegate caching, using IncrementBadTileRequestsAction.
			Collector.UpdateCurrentStatBlock(DelegateCache.IncrementBadTileRequestsAction ??
				(DelegateCache.IncrementBadTileRequestsAction = DelegateCache.Instance.IncrementBadTileRequests));
		}

		/// <summary>
		/// Each of the duration recorders that follow pairs a tile type and a duration in its own
		/// updater type. Each hands a different method of that updater to the collector, so
		/// durations from different retrieval paths are kept apart.
		/// </summary>
		internal static void RecordTileGenerationTime(TimeSpan duration, TileType tileType)
		{
			var updater = new TileDurationRecorder { Kind = tileType, Duration = duration };
			Collector.UpdateCurrentStatBlock(updater.RecordTileDuration);
		}

		/// <summary>
		/// Carries the cached-retrieval duration to RecordCachedRetrieval.
		/// </summary>
		internal static void RecordCachedRetrievalTime(TimeSpan duration, TileType tileType)
		{
			var updater = new CachedRetrievalTimeUpdater { Kind = tileType, Duration = duration };
			Collector.UpdateCurrentStatBlock(updater.RecordCachedRetrieval);
		}

		/// <summary>
		/// Carries the pre-generated retrieval duration to RecordPreGeneratedRetrieval.
		/// </summary>
		internal static void RecordPreGeneratedRetrievalTime(TimeSpan duration, TileType tileType)
		{
			var updater = new PreGeneratedRetrievalTimeUpdater { Kind = tileType, Duration = duration };
			Collector.UpdateCurrentStatBlock(updater.RecordPreGeneratedRetrieval);
		}

		/// <summary>
		/// Carries the pre-rendered retrieval duration to RecordPreRenderedRetrieval.
		/// </summary>
		internal static void RecordPreRenderedRetrievalTime(TimeSpan duration, TileType tileType)
		{
			var updater = new PreRenderedRetrievalTimeUpdater { Kind = tileType, Duration = duration };
			Collector.UpdateCurrentStatBlock(updater.RecordPreRenderedRetrieval);
		}

		/// <summary>
		/// Carries the rendered retrieval duration to RecordRenderedRetrieval.
		/// </summary>
		internal static void RecordRenderedRetrievalTime(TimeSpan duration, TileType tileType)
		{
			var updater = new RenderedRetrievalTimeUpdater { Kind = tileType, Duration = duration };
			Collector.UpdateCurrentStatBlock(updater.RecordRenderedRetrieval);
		}

		/// <summary>
		/// A per-type rejection count: the holder keeps only the tile type, and its Count method is
		/// applied to the current block. RecordTileRejection instead counts rejections with no type
		/// through a cached delegate.
		/// </summary>
		internal static void RecordTileRequestRejection(TileType tileType)
		{
			var holder = new TileKindHolder { Kind = tileType };
			Collector.UpdateCurrentStatBlock(holder.Count);
		}
	}
}
