/*
 * Serves map tile requests as an ASP.NET page base class, with subclasses supplying the actual
 * rendering in DoRequest. Page_Load runs a fixed sequence: bind the request and a per-request
 * logger, check the license, and parse the tile parameters, answering out-of-bounds requests with
 * a placeholder tile. It then rejects disabled vector tiles, creates a stats recorder, optionally
 * authenticates, loads the dataset repository and checks the dataset hash. Only after all of that
 * does it hand off to DoRequest. Exceptions from any step are logged and passed to
 * HandleException, which by default sends a no-cache error status with an Error header. It also
 * builds super tiles by request type and renders them with a per-request copy of the style.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Web;
using System.Web.UI;
using NativeInterop;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.GeoStream.Authentication;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.ImageUtils;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.GeoStream.Server
{
	public abstract class TileBase : Page, ITile
	{
		internal static Dictionary<string, MapStyle> StyleCache = new Dictionary<string, MapStyle>();
		protected internal const string DEFAULT_STYLE_FILENAME = "tileserve";
		protected static Guid satelliteAuthToken = Guid.Empty;
		protected static object lockForAuthToken = new object();
		protected ILogger Logger;
		protected Guid RequestId { get; private set; }
		internal HttpResponse InternalResponse { get; set; }
		internal HttpRequest InternalRequest { get; set; }
		internal ITileClient StatsRecorder { get; set; }

		/// <summary>
		/// Returning false skips authentication only when the request also carries both a data list
		/// and a dsh hash; otherwise the user is still validated.
		/// </summary>
		protected virtual bool AuthenticationRequired { get { return true; } }

		/// <summary>
		/// Runs once per AppDomain before first use, so the tile cache directory exists before any
		/// tile is cached.
		/// </summary>
		static TileBase()
		{
			if (!Directory.Exists(DataSetRegistry.TileCacheDirectory))
			{
				Directory.CreateDirectory(DataSetRegistry.TileCacheDirectory);
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				InitializeRequest();

				SyraLorLicense.RequireGeoStreamServer();

				Logger.Trace("Enter Page_Load");

				TileParams tileParams;
				// When the tile is out of bounds, the placeholder has already been written, so
				// returning here ends the request without an error status.
				if (!TryGetTileParams(out tileParams)) return;
				if (tileParams.TileType == TileType.Vector && !GeoStreamSettings.VectorTilesEnabled)
					throw new GeoStreamException("Vector tiles not enabled on this server.", HttpStatusCode.UnsupportedMediaType);

				// Must be assigned before VerifyRepository, which calls Disconnect on it when the
				// repository or hash check fails.
				StatsRecorder = RequestStatsRecorder.CreateRecorderByTileType(tileParams.TileType);

				//Parse the datasets that are required
				var datasets = ParseDatasetsStringToArray();
				var hashCode = GetRequestKey("dsh");
				//Conditions we need to authorise
				var authenticate = AuthenticationRequired || datasets == null || string.IsNullOrEmpty(hashCode);
				// A null user makes SetupRepository load datasets through DataSetRegistry instead
				// of the user's own dataset list.
				var validUser = authenticate ? CheckUserAuthentication(Logger) : null;
				VerifyRepository(validUser, tileParams);

				// Any presence of the d key turns on debug, even with an empty value.
				var debug = GetRequestKey("d") != null;

				DoRequest(validUser, tileParams, debug);
				Logger.Trace("Exit TileBase.Page_Load params: {0}", tileParams.ToString());
			}
			catch (Exception error)
			{
				(Logger ?? GeoStreamSettings.GeoStreamLog).LogException(error);
				HandleException(error);
			}
		}

		internal virtual void InitializeRequest()
		{
			InitializeRequest(Request, Response, new RequestStringDelegate(GetRequestUrl));
		}

		internal void InitializeRequest(HttpRequest request, HttpResponse response, RequestStringDelegate requestUrl)
		{
			InternalRequest = request;
			InternalResponse = response;

			// A fresh id per request tags every log line written through Logger for this request.
			RequestId = Guid.NewGuid();

			Logger = GeoStreamSettings.RequestLogger.WithRequest(RequestId.ToString(), requestUrl);

			// CORS headers and statistics are set only when a current HTTP context exists.
			if (HttpContext.Current != null)
			{
				CrossOriginHandler.SetAllowCrossSiteRequestOrigin(HttpContext.Current, true);
				Statistics.CurrentRequest = request;
			}
		}

		/// <summary>
		/// Malformed tile parameters surface as ArgumentException and are turned into a 400
		/// response and counted as a bad request.
		/// </summary>
		internal bool TryGetTileParams(out TileParams tileParams)
		{
			try
			{
				tileParams = GetTileParams();
			}
			catch (ArgumentException e)
			{
				Logger.LogException(e);
				GeoStreamStatistics.RecordBadTileRequest();
				throw new GeoStreamException(e.Message, HttpStatusCode.BadRequest);
			}
			if (tileParams.AreOutOfBounds)
			{
				RespondWithOutOfBoundsTile(tileParams.TileSize, tileParams.IsVectorTile);
				return false;
			}

			return true;
		}

		internal void VerifyRepository(AuthenticatedUser validUser, TileParams tileParams)
		{
			var datasets = ParseDatasetsStringToArray();
			var hashCode = GetRequestKey("dsh");
			var hashVersion = GetRequestKey("dshv");

			int hashVersionId;
			// Missing, non-numeric or sub-1 versions fall back to 1; for example "0" or "x" give
			// 1, while "3" stays 3.
			if (!int.TryParse(hashVersion, out hashVersionId) || hashVersionId < 1) hashVersionId = 1;
			try
			{
				// The specific catch must stay first: a RepositoryLoadException maps to 500, while
				// any other failure is treated as a bad request (400).
				SetupRepository(datasets, validUser);
			}
			catch (RepositoryLoadException re)
			{
				Logger.LogException(re);
				throw new GeoStreamException("Repository could not be found", HttpStatusCode.InternalServerError);
			}
			catch (Exception e)
			{
				Logger.LogException(e);
				StatsRecorder.Disconnect();
				throw new GeoStreamException("Repository was not set properly", HttpStatusCode.BadRequest);
			}

			//If we have a hashCode
			if (!string.IsNullOrEmpty(hashCode) && !IsHashForBoundingBox(hashCode, tileParams, hashVersionId) && !IsHashForCurrentDataset(hashCode, tileParams, hashVersionId))
			{
				// A non-empty hash passes if it matches the bounding-box hash or, for version 1
				// raster tiles, the whole-dataset hash; an empty dsh skips the check.
				StatsRecorder.Disconnect();
				throw new GeoStreamException("Specified dataset hash is out-of-date or invalid", HttpStatusCode.BadRequest);
			}
		}

		private bool IsHashForCurrentDataset(string hashCode, TileParams tileParams, int hashVersionId)
		{
			// Vector tiles can only be validated against the bounding-box hash.
			if (tileParams.IsVectorTile) return false;
			if (hashVersionId == 1 && hashCode == Repository.CurrentThreadRepository.DatasetHashCodeString) return true;
			return false;
		}


		bool IsHashForBoundingBox(string hashCode, TileParams tileParams, int hashVersionId)
		{
			//If dataset hash for bounding box equals hashCode
			if (hashCode == Repository.CurrentThreadRepository.DatasetHashForBoundingBox(tileParams.RepositoryBounds, hashVersionId)) return true;
			return false;
		}

		protected TileParams GetTileParams()
		{
			var tileParamsText = GetRequestKey("t");
			if (string.IsNullOrEmpty(tileParamsText)) {
				throw new ArgumentException("Tile params argument, t, cannot be null or empty");
			}
			// The auxlayer and ignorecache values are passed through even when absent, as null.
			return new TileParams(tileParamsText, GetRequestKey("auxlayer"), GetRequestKey("ignorecache"));
		}

		private string[] ParseDatasetsStringToArray()
		{
			if (GetRequestKey("data") != null)
			{
				// Split does not trim, so "a, b" yields " b", and "a,,b" yields an empty entry.
				return GetRequestKey("data").Split(',');
			}
			return null;
		}

		AuthenticatedUser CheckUserAuthentication(ILogger log)
		{
			log.Trace("Validating the user");
			
			// The short key a wins when both a and auth_geostream are sent.
			var authToken = GetRequestKey("a") ?? GetRequestKey("auth_geostream");

			var ret = ServerAuthenticator.ValidateToken(authToken, GetRequestUserHostAddress());

			// A token that validates but belongs to an expired account is still rejected.
			if (ret.AccountExpired()) { throw new UserExpiredException(); }

			return ret;
		}

		protected virtual string GetRequestUrl()
		{
			return InternalRequest.Url.ToString();
		}

		protected virtual string GetRequestUserHostAddress()
		{
			return InternalRequest.UserHostAddress;
		}

		protected virtual string GetRequestKey(string key)
		{
			// The HttpRequest indexer looks the key up across query string, form, cookies and
			// server variables, so any of them can supply it.
			return InternalRequest[key];
		}

		protected abstract void DoRequest(AuthenticatedUser user, TileParams tileParams, bool debug);

		protected virtual void SetupRepository(string[] datasets, AuthenticatedUser user)
		{
			if (user == null)
			{
				DataSetRegistry.SetCurrentRepository(datasets);
			}
			else
			{
				user.GetDatasetNamesAndLoadIntoRepo(datasets);
			}
		}

		protected virtual void HandleException(Exception ex)
		{
			InternalResponse.CacheControl = "no-cache";
			RespondErrorMessage(ex);
		}

		protected void RespondWithOutOfBoundsTile(int size, bool isVector)
		{
			ITileImage tileImage;
			if (isVector)
			{
				tileImage = VectorImage.OutOfBoundsTile;
			}
			else
			{
				tileImage = RasterImage.GetOutOfBoundsTile(size, size);
			}
			tileImage.WriteToResponse(InternalResponse);
		}

		protected string GetCacheKey(TileParams tileParams)
		{
			// Integer division groups neighbouring tiles under one key; e.g. X=5, Y=9,
			// TilesPerSuperTile=4, Zoom=12, TileSize=256 gives "ClassName_1-2-12-1024-" plus the
			// hex dataset hash.
			return string.Format(
				"{0}_{1}-{2}-{3}-{4}-{5}",
				GetType().Name,
				(tileParams.X / tileParams.TilesPerSuperTile),
				(tileParams.Y / tileParams.TilesPerSuperTile),
				tileParams.Zoom,
				(tileParams.TileSize * tileParams.TilesPerSuperTile),
				Repository.CurrentThreadRepository.DatasetHashCode.ToString("X")  // To instantiate the repo, for image cache dataset key to be safe.
			);
		}

		public virtual SuperTile GenerateSuperTile(TileParams tileParams, MapStyle style, Dictionary<string, float> parameters, TileRequestType reqT, string wmsLayer, MapType mapType, IMapRenderer renderer, TileCacheSettings cacheSettings)
		{
			var superParams = new SuperTileParams(tileParams);

			// The super tile covers the block of tiles containing the requested one, built from
			// SuperTileParams derived from the tile parameters.
			var superTile = GetSuperTile(reqT, superParams, wmsLayer, renderer, mapType, cacheSettings, tileParams.IgnoreCache);
			superTile.StatsRecorder = StatsRecorder;
			ApplyStyleAndRender(superTile, style, parameters);
			return superTile;
		}

		protected virtual SuperTile GetSuperTile(TileRequestType reqT, SuperTileParams superParams, string wmsLayer, IMapRenderer renderer, MapType mapType, TileCacheSettings cacheSettings, bool ignoreCache)
		{
			// Any request type not listed falls through to CountryResolver.
			switch (reqT)
			{
				case TileRequestType.External:
					return new SatelliteSuperTile(superParams, renderer, mapType, cacheSettings, ignoreCache);
				case TileRequestType.ImageUnderlay:
					return new ImageUnderlaySuperTile(superParams, mapType, renderer, cacheSettings);
				case TileRequestType.VectorGBMap:
					return new LocalMapVectorSuperTile(superParams, mapType, renderer, cacheSettings);
				case TileRequestType.StreetLabelOverlay:
					return new StreetLabelOverlay(superParams, cacheSettings);
				default:
					return new CountryResolver(superParams, mapType, renderer, cacheSettings);
			}
		}

		public SuperTile GenerateSuperTile(MapStyle style, TileCacheSettings cacheSettings, params SuperTile[] superTiles)
		{
			// Combines already built super tiles; no per-request style parameters are applied to
			// the result.
			var superTile = new MultiSuperTile(cacheSettings, superTiles);
			superTile.StatsRecorder = StatsRecorder;
			ApplyStyleAndRender(superTile, style, null);
			return superTile;
		}

		private void ApplyStyleAndRender(SuperTile tile, MapStyle style, Dictionary<string, float> parameters)
		{
			if (style == null)
			{
				tile.Render(null);
				return;
			}

			// Cloning keeps per-request parameter changes off the shared style passed in.
			var styleToApply = style.Clone();
			if (parameters != null)
			{
				foreach (var p in parameters)
				{
					try
					{
						// A parameter that raises ArgumentOutOfRangeException is skipped, and the
						// remaining parameters are still applied.
						styleToApply.ClearParameter(p.Key);
						styleToApply.SetParameter(p.Key, p.Value);
					}
					catch (ArgumentOutOfRangeException)
					{
					}
				}
			}
			tile.Render(styleToApply);
		}

		public void RespondErrorMessage(Exception ex)
		{
			var gse = ex as GeoStreamException;

			// Exceptions other than GeoStreamException always map to 500.
			var httpStatusCode = gse == null
				? System.Net.HttpStatusCode.InternalServerError
				: gse.StatusCode;

			RespondErrorMessage(ex.Message, httpStatusCode);
		}

		public void RespondErrorMessage(string message, HttpStatusCode httpStatusCode)
		{
			InternalResponse.CacheControl = "no-cache";
			InternalResponse.StatusCode = (int)httpStatusCode;
			// The message travels only in the Error header; no body is written here.
			InternalResponse.AddHeader("Error", message);
		}

		public void SetCacheability(HttpCacheability cacheability)
		{
			InternalResponse.Cache.SetCacheability(cacheability);
		}
		public void SetMaxAge(TimeSpan responseMaxAge)
		{
			InternalResponse.Cache.SetMaxAge(responseMaxAge);
		}
		public void WriteGIFToResponse(Bitmap bmp, Color color)
		{
			ASPGraphicsUtils.WriteToOutputAsGIF(bmp, color, InternalResponse);
		}

		public bool ResponseIsClientConnected { get { return InternalResponse.IsClientConnected; } }
		public string ResponseCacheControl { get { return InternalResponse.CacheControl; } set { InternalResponse.CacheControl = value; } }
		public int ResponseExpires { get { return InternalResponse.Expires; } set { InternalResponse.Expires = value; } }
		HttpRequest ITile.Request { get { return Request; } }
		HttpResponse ITile.Response { get { return Response; } }

		public string ResponseContentType { get { return InternalResponse.ContentType; } set { InternalResponse.ContentType = value; } }
		public int StatusCode { get { return InternalResponse.StatusCode; } set { InternalResponse.StatusCode = value; } }
		public HttpCachePolicy ResponseCaching { get { return InternalResponse.Cache; } }
		public NameValueCollection RequestParams { get { return InternalRequest.Params; } }
		public void ResponseWriteToOutput(byte[] imageBytes, int offset, int count)
		{
			InternalResponse.OutputStream.Write(imageBytes, offset, count);
		}
		public void ResponseAppendHeader(string name, string value) { InternalResponse.AppendHeader(name, value); }
		public void ResponseTransmitFile(string filename)
		{
			// Relative names resolve against the process current directory, not the application
			// root.
			InternalResponse.TransmitFile(Path.IsPathRooted(filename) ? filename : Path.Combine(Directory.GetCurrentDirectory(), filename));
		}
	}

}
