/*
 * Serves vector traffic tile requests. DoRequest looks up the traffic source registered under a
 * fixed key, rounds the current time to that source's period and passes a TrafficVectorTile
 * request to ServiceTile. GetSuperTile then reads the same source to fetch the latest traffic data
 * and build a TrafficSuperTile, updating the current worker pool task's type and status around the
 * fetch.
 */
using System;
using System.Net;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// A Page to handle Requests for the VectorTraffic Layer
	/// Creates a TrafficVectorTile request and services it
	/// </summary>
	public class VectorTrafficPage : Tile
	{
		/// <summary>
		/// Assigned in DoRequest and read in GetSuperTile, so GetSuperTile needs DoRequest to have
		/// run first on this instance.
		/// </summary>
		private TrafficRegistry.TrafficEntry _traffic;
		private const string _trafficFile = "TrafficData";


		public VectorTrafficPage()
			: base()
		{
		}

		protected override void DoRequest(Authentication.AuthenticatedUser user, TileParams tileParams, bool debug)
		{
			try
			{
				DateTime timeNow = DateTime.UtcNow;
				var key = _trafficFile;
				_traffic = TrafficRegistry.GetSource(key);
				DateTime refreshTime = _traffic.RoundToPeriod(timeNow);
				MapStyle style = MapStyleCache.LookupStyle("vectortraffic");

				TrafficVectorTile request = new TrafficVectorTile(this,
																  tileParams,
																  Logger, style, refreshTime,
																  key, _traffic.RefreshPeriod);
				RequestStatsRecorder requestStatsRecorder = RequestStatsRecorder.CreateRecorderByTileType(tileParams.TileType);

				request.StatsRecorder = requestStatsRecorder;

				ServiceTile(request);
			}
			catch (ArgumentException e)
			{
				// Only an ArgumentException is turned into a 400 response carrying its message;
				// any other exception propagates.
				this.RespondErrorMessage(e.Message, HttpStatusCode.BadRequest);
			}
		}

		protected override SuperTile GetSuperTile(TileRequestType reqT, SuperTileParams superParams, string wmsLayer, IMapRenderer renderer, MapType mapType, TileCacheSettings cacheSettings, bool ignoreCache)
		{
			// While GetLatestData runs, the task is marked as waiting and fetching traffic;
			// afterwards it is marked as processing for the tile build.
			WorkerPool.DoForCurrentTask(request =>
			{
				request.WorkerPoolType = WorkerPoolType.WaitIntensive;
				request.Status = RequestStatus.FetchingTraffic;
			});

			var traffic = _traffic.GetLatestData();

			WorkerPool.DoForCurrentTask(request =>
			{
				request.WorkerPoolType = WorkerPoolType.WorkIntensive;
				request.Status = RequestStatus.Processing;
			});

			return new TrafficSuperTile(superParams, mapType, renderer, cacheSettings, traffic);
		}
	}
}
