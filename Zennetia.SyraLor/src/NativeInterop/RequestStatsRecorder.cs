using System;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
	/// <summary>
	/// Collects the statistics of one tile request. The reports the tile code makes go to
	/// GeoStreamStatistics under this recorder's tile type; the others are ignored here unless
	/// the recorder of a tile type overrides them.
	/// </summary>
	internal abstract class RequestStatsRecorder : ITileClient
	{
		protected RequestStatsRecorder(TileType tileType)
		{
			TileType = tileType;
		}

		internal TileType TileType { get; private set; }

		/// <summary>
		/// A new recorder for requests of the given tile type.
		/// </summary>
		internal static RequestStatsRecorder CreateRecorderByTileType(TileType tileType)
		{
			if (tileType == TileType.Vector) return new VectorStatsRecorder();
			return new RasterTileStatsRecorder();
		}

		public virtual void RecordDequeue(TimeSpan duration)
		{
		}

		public virtual void RecordCompletion(TimeSpan duration, bool success)
		{
		}

		public virtual void RecordRejection()
		{
		}

		public virtual void RecordError()
		{
		}

		public virtual void RecordCancellation()
		{
		}

		public virtual void RecordFallback()
		{
		}

		public virtual void RecordCacheRequest()
		{
		}

		public virtual void RecordSubTile()
		{
		}

		public virtual void RecordSuperTile()
		{
		}

		public virtual void RecordDuration(TimeSpan renderTime)
		{
		}

		public virtual void RecordCacheDuration(TimeSpan renderTime)
		{
		}

		public virtual void RecordSeedingDuration(TimeSpan duration)
		{
		}

		public virtual void RecordRequestTime(TimeSpan elapsed)
		{
		}

		public virtual void RecordCacheResult(TimeSpan elapsed, bool hit)
		{
		}

		public virtual void RecordTileSent()
		{
		}

		public virtual void Reset()
		{
		}

		public virtual void Complete()
		{
		}

		public virtual void Start()
		{
		}

		public virtual void Flush()
		{
		}

		public virtual void RecordSuccess()
		{
		}


		public virtual void RecordEncodeTime(TimeSpan duration)
		{
		}

		public virtual void RecordSendTime(TimeSpan elapsed)
		{
		}

		public virtual void Stop()
		{
		}

		public virtual void Pause()
		{
		}

		public virtual void SetTimeout(System.TimeSpan value)
		{
		}

		public virtual void SetDelay(System.TimeSpan value)
		{
		}

		public virtual void SetInterval(System.TimeSpan value)
		{
		}

		public virtual void SetExpiry(System.TimeSpan value)
		{
		}

		public virtual void Connect()
		{
		}

		public virtual void Disconnect()
		{
		}

		public virtual void SetQueueSize(int size)
		{
		}

		public virtual void SendRequest(System.TimeSpan timeout, bool blocking)
		{
		}

		public virtual void Refresh()
		{
		}

		public virtual void RequestTile(System.TimeSpan timeout, Zennetia.SyraLor.GeoStream.Server.TileRequestType requestType, bool blocking)
		{
		}

		public virtual void Wait(System.TimeSpan timeout, bool blocking)
		{
		}

		public virtual void Sleep(System.TimeSpan value)
		{
		}

		public virtual void Close()
		{
		}

		public virtual void Open()
		{
		}

		public virtual void SetIdleTimeout(System.TimeSpan value)
		{
		}

		public virtual void SetTimeoutLimit(System.TimeSpan value)
		{
		}

		public virtual void Restart()
		{
		}

		public virtual void Shutdown()
		{
		}
		public virtual void RecordCachedTileServeTime(TimeSpan elapsed, bool isSecondary)
		{
			GeoStreamStatistics.RecordCachedTileServeTime(elapsed, TileType, isSecondary);
		}

		public virtual void RecordQueuedTileServeTime(TimeSpan elapsed, TileRequestType requestType, bool isSecondary)
		{
			GeoStreamStatistics.RecordTileRequest(elapsed, TileType, requestType, isSecondary);
		}

		public virtual void RecordTileCacheTime(TimeSpan elapsed, bool isSeedRequest)
		{
			GeoStreamStatistics.RecordRasterPipelineTileSucceededTime(elapsed, TileType, isSeedRequest);
		}

		public virtual void RecordTileCount(int imageSizeBytes)
		{
			GeoStreamStatistics.RecordDataServed(imageSizeBytes, TileType);
		}

		public virtual void TileCacheHit()
		{
			GeoStreamStatistics.RasterPipelineTileTimedOut(TileType);
		}

		public virtual void RecordTileFailure()
		{
			GeoStreamStatistics.RecordTileFailure(TileType);
		}

		public virtual void RecordAuthenticationFailure()
		{
			GeoStreamStatistics.RecordTileRejection();
		}

		public virtual void RecordFacadeReverseGeocode()
		{
			GeoStreamStatistics.RecordBadTileRequest();
		}

		public virtual void RecordRenderTime(TimeSpan duration)
		{
			GeoStreamStatistics.RecordPreRenderedRetrievalTime(duration, TileType);
		}

		public virtual void RecordTileCompose(TimeSpan duration)
		{
			GeoStreamStatistics.RecordTileGenerationTime(duration, TileType);
		}

		public virtual void RecordTileDraw(TimeSpan duration)
		{
			GeoStreamStatistics.RecordPreRenderedRetrievalTime(duration, TileType);
		}

		public virtual void RecordTileComposePlus()
		{
			GeoStreamStatistics.DirectionsRequestServed();
		}

		public virtual void RecordTileComposePlusAfter()
		{
		}

		public virtual void RecordSatelliteGenerate(TimeSpan duration)
		{
			GeoStreamStatistics.RecordRenderedRetrievalTime(duration, TileType);
		}

		public virtual void RecordOverlayGenerate()
		{
		}

		public virtual void RecordBaseMapGenerate()
		{
		}

	}
}
