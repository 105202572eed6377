using System;
using System.Globalization;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.Traffic;

namespace NativeInterop
{
	/// <summary>
	/// Used to handle incoming traffic supertile requests.
	/// </summary>
	internal class TrafficTileRequest : TileRequest
	{
		private const string baseFolderConst = "Traffic";

		private readonly TimeSpan cacheLifetime;
		private readonly string source;
		private readonly DateTime dateTime;
		private readonly TrafficRegistry.TrafficEntry dataSource;
		private readonly MapStyle mapStyle;

		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		/// <param name="tile">The tile that the supertile will be based on.</param>
		/// <param name="tileParams">Details about this request and context it is in.</param>
		/// <param name="logger">Logger to use.</param>
		internal TrafficTileRequest(Tile tile, TileParams tileParams, ILogger logger)
			: base(tile, tileParams, logger, null, WorkerPoolType.WorkIntensive)
		{
			// "now" means the current UTC time. Any other value is parsed with the invariant
			// culture and converted to UTC, so a missing or unparsable "time" parameter throws
			// here.
			DateTime time = Page.RequestParams["time"] == "now" ? 
				DateTime.UtcNow : 
				DateTime.Parse(Page.RequestParams["time"], CultureInfo.InvariantCulture).ToUniversalTime();

			source = Page.RequestParams["source"];

			dataSource = TrafficRegistry.GetSource(source);
			// Rounding to the source's period means every request in one period gets the same path
			// and cache entry.
			dateTime = dataSource.RoundToPeriod(time);
			_style = TrafficRegistry.GetStyle(source) ?? TrafficRenderer.DefaultStyle;
			mapStyle = TrafficRegistry.GetPreStyle(source);

			var styleName = _style.ContentHash;
			if(mapStyle != null)
			{
				styleName = string.Format("{0}-{1}", styleName, mapStyle.ContentHash);
			}

			// The path has the form
			// "styleHash[-preStyleHash]/datasetHash-params/Traffic/source/ticks". A new period or
			// a changed style therefore produces a new path.
			_basePath = string.Format("{0}/{1}-{2}/{3}/{4}/{5}", styleName, DatasetHash,
				GetParameterString(GetRequestParameters()), baseFolderConst, source, dateTime.Ticks);

			cacheLifetime = dataSource.RefreshPeriod;
		}

		/// <summary>
		/// Gets the base folder of the traffic request.
		/// </summary>
		protected override string BaseFolder
		{
			get { return baseFolderConst; }
		}

		/// <summary>
		/// Gets the traffic cache lifetime.
		/// </summary>
		protected internal override TimeSpan ConfiguredExpiry
		{
			get { return cacheLifetime; }
		}

		/// <summary>
		/// Gets the tile request type.
		/// </summary>
		public override TileRequestType TileRequestType
		{
			get
			{
				return TileRequestType.Traffic;
			}
		}

		/// <summary>
		/// Gets the worker pool identifier for the traffic request.
		/// </summary>
		public override string WorkerPoolId
		{
			get
			{
				return TileRequestType.Traffic.ToString();
			}
		}

		/// <summary>
		/// Gets the map type.
		/// </summary>
		protected override MapType MapType
		{
			get { return MapType.MapOverlay; }
		}

		protected override SuperTile GetSuperTile()
		{
			// The task counts as wait-intensive only while fetching. The block at 143 switches it
			// back to work-intensive before rendering.
			WorkerPool.DoForCurrentTask(task =>
			{
				task.WorkerPoolType = WorkerPoolType.WaitIntensive;
				task.Status = RequestStatus.FetchingTraffic;
			});

			Traffic traffic;

			// A failed fetch renders an empty overlay instead of failing the request. The failure
			// is still counted in the statistics.
			try
			{
				traffic = dataSource.GetLatestData();
			}
			catch(Exception)
			{
				// Something has gone completely bad, use empty traffic then.
				traffic = Traffic.Empty;
				GeoStreamStatistics.TrafficSuperTileFailed();
			}

			WorkerPool.DoForCurrentTask(task =>
			{
				task.WorkerPoolType = WorkerPoolType.WorkIntensive;
				task.Status = RequestStatus.RenderingTraffic;
			});

			TrafficRenderer trafficRenderer = new TrafficRenderer(traffic, dateTime, _style, mapStyle);

			// Expiry is measured from the start of the rounded period, not from now. A tile built
			// late in its period therefore expires sooner.
			TileCacheSettings tileCacheSettings = new TileCacheSettings
			{
				Key = RequestKey,
				Expiry = dateTime + ConfiguredExpiry,
				TileRequestType = TileRequestType.Traffic,
				IsSeeding = IsSeedingRequest
			};
			return base.GetSuperTile(null, string.Empty, trafficRenderer, tileCacheSettings);
		}
	}
}
