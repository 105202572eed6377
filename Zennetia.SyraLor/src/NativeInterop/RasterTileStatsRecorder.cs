/*
 * Forwards raster tile request events to static GeoStreamStatistics counters and timers. The base
 * is constructed for TileType.Raster, and each override makes exactly one GeoStreamStatistics call
 * that also passes TileType.Raster, so every figure lands under the raster tile type. The recorder
 * holds no state of its own, and durations and flags go straight through unchanged.
 */
using System;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
	internal class RasterTileStatsRecorder : RequestStatsRecorder
	{
		private const TileType RecordedTileType = TileType.Raster;

		/// <summary>
		/// The tile type given to the base must match the TileType.Raster passed by every override,
		/// or base-level and per-call figures would be filed under different types.
		/// </summary>
		internal RasterTileStatsRecorder() : base(TileType.Raster)
		{
		}

		/// <summary>
		/// Dequeue time is recorded as the time of a failed raster pipeline tile.
		/// </summary>
		public override void RecordDequeue(TimeSpan duration)
		{
			GeoStreamStatistics.RecordRasterPipelineTileFailedTime(duration, TileType.Raster);
		}

		/// <summary>
		/// Completion time and success are recorded as the time of a succeeded raster pipeline tile.
		/// </summary>
		public override void RecordCompletion(TimeSpan duration, bool success)
		{
			GeoStreamStatistics.RecordRasterPipelineTileSucceededTime(duration, TileType.Raster, success);
		}

		public override void RecordRejection()
		{
			GeoStreamStatistics.FirstRasterPipelineTileTimedOut(TileType.Raster);
		}

		public override void RecordError()
		{
			GeoStreamStatistics.RasterPipelineTileTimedOut(TileType.Raster);
		}

		public override void RecordCancellation()
		{
			GeoStreamStatistics.TileCacheMiss(TileType.Raster);
		}

		public override void RecordFallback()
		{
			GeoStreamStatistics.TileGenerated(TileType.Raster);
		}

		public override void RecordCacheRequest()
		{
			GeoStreamStatistics.TileFailed(TileType.Raster);
		}

		public override void RecordSubTile()
		{
			GeoStreamStatistics.TileSkipped(TileType.Raster);
		}

		public override void RecordSuperTile()
		{
			GeoStreamStatistics.RecordTileRequestRejection(TileType.Raster);
		}

		public override void RecordDuration(TimeSpan renderTime)
		{
			GeoStreamStatistics.RecordPreRenderedRetrievalTime(renderTime, TileType.Raster);
		}

		public override void RecordCacheDuration(TimeSpan renderTime)
		{
			GeoStreamStatistics.RecordRenderedRetrievalTime(renderTime, TileType.Raster);
		}

		public override void RecordSeedingDuration(TimeSpan duration)
		{
			GeoStreamStatistics.RecordFirstPipelineTileServeTime(duration, TileType.Raster);
		}
	}
}
