/*
 * Serves a composite tile. It fetches a base map image from a GeoStream server over HTTP, or
 * creates a blank bitmap, and then draws onto it each custom CDOLT layer that the authenticated
 * user both requested and has in their configuration. Each layer's repository is registered once
 * per user and layer in the static RepositoryEntries dictionary. A layer is rendered a whole
 * super-tile at a time into the shared tile cache and then read back for the single requested
 * tile. SyncLock guards the dictionary and serializes layer rendering, because
 * Repository.CurrentThreadRepository must be set before cache keys are built and is cleared
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using NativeInterop;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.GeoFence;
using Zennetia.SyraLor.GeoStream.Authentication;
using Zennetia.SyraLor.GeoStream.CDOLT;
using Zennetia.SyraLor.ImageUtils;
using Zennetia.SyraLor.Repositories;
using Log = Zennetia.SyraLor.Diagnostics.Log;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// Draws all CDOLT Layers on one big tile.
	/// </summary>
	public class StackTile : TileBase
	{
		/// <summary>
		/// Keyed by username concatenated with layer name, for example "bob" + "roads" gives
		/// "bobroads"; entries are added under SyncLock and are never removed here.
		/// </summary>
		internal static Dictionary<string, RepositoryEntry> RepositoryEntries = new Dictionary<string, RepositoryEntry>();
		internal static string CustomDataFolder;
		internal static readonly object SyncLock = new object();
		/// <summary>
		/// Uses the same cache instance as Tile.TileCache, so layer tiles share storage with
		/// ordinary tiles.
		/// </summary>
		private static readonly ITileCache<ITileImage> LayerTileCache;

		static StackTile()
		{
			LayerTileCache = Tile.TileCache;
			var customDataFolderSetting = ConfigurationManager.AppSettings["CustomDataFolder"];

			// Resolves to the "CustomDataFolder" app setting, or to "CustomData", under the
			// application's physical root; this needs HttpContext.Current on first use of the
			// type.
			CustomDataFolder = !string.IsNullOrEmpty(customDataFolderSetting)
				? Path.Combine(HttpContext.Current.Server.MapPath(""), customDataFolderSetting)
				: Path.Combine(HttpContext.Current.Server.MapPath(""), "CustomData");
		}

		/// <summary>
		/// Draws all CDOLT Layers on one big tile.
		/// </summary>
		protected override void DoRequest(AuthenticatedUser user, TileParams tileParams, bool debug)
		{
			if (user == null)
			{
				throw new AuthenticationRequiredException();
			}
			Logger.Trace("Started Serving StackTile Request");
			Bitmap stackTile = null;
			try
			{
				#region Arrange..
				// runLayers keeps the requested order and sets the drawing order; layersToRun is
				// the permitted, visible subset of it.
				List<string> runLayers = null;
				List<string> layersToRun = null;
				string ErrorMessage;

				//get the user's configuration to see which layers they're allowed to see
				UserConfig userConfig = CDOLT.CDOLT.LoadUserConfig(user.UserID);

				if (userConfig != null)
					layersToRun = ResolveLayers(out runLayers, user.Username, userConfig, tileParams);

				// Any non-empty "nobasemap" value, even "false", turns the base map off.
				bool noBasemap = !String.IsNullOrEmpty(Request["nobasemap"]);

				//If we're not drawing any layers and no basemap is wanted, just send a blank tile as job done
				if ((layersToRun == null || layersToRun.Count == 0) && noBasemap)
				{
					// There is nothing to draw at all, so a blank TileSize square is returned.
					RasterImage blankImage = new RasterImage(tileParams.TileSize, tileParams.TileSize);
					blankImage.WriteToResponse(Response);
					return;
				}

				//Getting the base map
				stackTile = GetBaseMap(tileParams, userConfig, out ErrorMessage);

				if (!String.IsNullOrEmpty(ErrorMessage))
				{
					RespondErrorMessage(ErrorMessage, HttpStatusCode.InternalServerError);
					return;
				}

				//just writing the basemap and no custom layers to draw, that's job done as well
				if ((layersToRun == null || layersToRun.Count == 0) && !noBasemap)
				{
					// There are no custom layers, so the downloaded base map is sent as it is.
					ASPGraphicsUtils.WriteToOutputAsPNG(stackTile, Response);
					return;
				}
				#endregion

				var geoStreamLayers = new List<RasterImage>();
				try
				{
					lock (SyncLock)
					{
						// The loop runs in request order, so a layer listed later is drawn over
						// earlier ones.
						foreach (string layerName in runLayers)
						{
							try
							{
								if (layersToRun.Contains(layerName))
								{
									geoStreamLayers.Add(GetCustomTile(user, layerName, tileParams));
								}
							}
							catch (Exception e)
							{
								// The layer name is prefixed so that the 500 response says which
								// layer failed, for example "roads: Failed to generate...".
								throw new HttpException(layerName + ": " + e.Message);
							}
						}
					}
				}
				catch (Exception ex)
				{
					RespondErrorMessage(ex.Message, HttpStatusCode.InternalServerError);
					return;
				}
				finally
				{
					// Clears the repository that GetCustomTile set on this thread, so that it does
					// not leak into later work on the same thread.
					Repository.CurrentThreadRepository = null;
				}

				using (Graphics graphics = Graphics.FromImage(stackTile))
				{
					
					foreach (var geoStreamLayer in geoStreamLayers)
					{
						geoStreamLayer.DrawOnGraphics(graphics);
					}
					ASPGraphicsUtils.WriteToOutputAsPNG(stackTile, Response);
				}
			} finally
			{
				// The base bitmap is disposed on every exit path, including the early returns.
				if (stackTile != null)
					stackTile.Dispose();
				Logger.Trace("Finished Serving StackTile Request");
			}
		}

		internal List<string> ResolveLayers(out List<string> runLayers, string username, UserConfig userConfig, TileParams tileParams)
		{
			List<string> layersToRun = null;

			// runLayers stays null when no "layers" value is present, and the method then returns
			// null.
			if (Context != null && !string.IsNullOrEmpty(Request["layers"]))
			{
				// The comma split does not trim, so "a, b" yields "a" and " b", and " b" will not
				// match a configured layer name.
				runLayers = new List<string>(Request["layers"].Split(','));
				layersToRun = new List<string>();

				if (userConfig == null)
				{
					return null;
				}
				lock (SyncLock)
				{
					foreach (CDOLTLayer layer in userConfig.Layers)
					{
						var layerName = layer.LayerName;

						if (runLayers.Contains(layerName) && IsLayerVisible(layer, tileParams))
						{
							layersToRun.Add(layerName);
							// The repository is registered only on first sight; later requests
							// reuse it, even if the files change on disk.
							if (!RepositoryEntries.ContainsKey(username + layerName))
							{
								// CustomDataFolder is already rooted, so Path.Combine returns it
								// unchanged.
								var customDataPath = Path.Combine(Server.MapPath(""), CustomDataFolder);
								var gbfsPath = Path.Combine(customDataPath, layer.FileName);
								var stylePath = Path.Combine(customDataPath, layer.StyleName);

								// Missing files are only logged, and the entry is still
								// registered.
								if (!File.Exists(stylePath))
									Log.Info("The cam file {0}, for layer {1} does not exist.", layer.StyleName, layerName);

								if (!File.Exists(gbfsPath))
									Log.Info("The gbfs file {0}, for layer {1} does not exist.", layer.FileName, layerName);

								// Only the file name without extension of StylePath is used later,
								// as the style name.
								RepositoryEntries.Add(username + layerName, new RepositoryEntry { Repository = new SimpleRepository(gbfsPath), StylePath = Path.Combine(CustomDataFolder, layer.StyleName) });
							}
						}
					}
				}
			} else
			{
				runLayers = null;
			}
			return layersToRun;
		}

		private BoundingBox GetTileBounds(TileParams tileParams)
		{
			// The world's pixel width at this zoom, for example 4 tiles per super-tile × 256 px ×
			// zoom 1 = 1024.
			var mapSize = (tileParams.TilesPerSuperTile*tileParams.TileSize)*tileParams.Zoom;
			var topLeft = PixelToLatLon(new System.Drawing.Point(tileParams.X*tileParams.TileSize, tileParams.Y*tileParams.TileSize), mapSize);
			var bottomRight = PixelToLatLon(new System.Drawing.Point((tileParams.X + 1)*tileParams.TileSize, (tileParams.Y + 1)*tileParams.TileSize), mapSize);
			return new BoundingBox(new LatLon[] { topLeft, bottomRight });
		}

		private LatLon PixelToLatLon(System.Drawing.Point pixel, int mapSize)
		{
			// Pixel coordinates are shifted so that the map centre is (0,0), with y increasing
			// northward.
			var lat = ((double) mapSize/2.0) - pixel.Y;
			var lon = pixel.X - (((double) mapSize)/2.0);
			// This value is 2π, so one full map width spans 2π radians of longitude; with mapSize
			// 1024, pixel x 0 gives −π, which is −180°.
			var pixelsPerRadian = mapSize/6.2831853071795862;
			lon /= pixelsPerRadian;
			lon = (lon*180.0)/Math.PI;
			lat /= pixelsPerRadian;
			// atan(sinh(y)) is the inverse Mercator projection: y 0 gives 0°, and the top edge (y
			// = π) gives about 85.05°.
			lat = (Math.Atan((Math.Exp(lat) - Math.Exp(-lat))/2.0)*180.0)/Math.PI;
			return new LatLon(lat, lon);
		}

		private bool IsLayerVisible(CDOLTLayer layer, TileParams tileParams)
		{
			// A layer without a bounding region counts as visible on every tile.
			if (layer.BoundingRegion != null)
			{
				BoundingBox rect = GetTileBounds(tileParams);
				return layer.BoundingRegion.Intersects(rect);
			}
			return true;
		}

		#region SyraLor Basemap functions
		internal Bitmap GetBaseMap(TileParams tileParams, UserConfig userConfig, out string ErrorMessage)
		{
			Bitmap stackTile = null;
			// We create a base StackedTile on which we're going to draw all the layers
			// If nobasemap is true, then, we're only gonna draw the layers
			if (String.IsNullOrEmpty(Request["nobasemap"]))
			{
				var geoStreamServer = GetGeoStreamServer(userConfig);
				var sb = new StringBuilder();

				// Copies the query string to the base map server, dropping "layers" and "a" in any
				// letter case; for example ?x=3&y=5&layers=r becomes "x=3&y=5".
				foreach (string key in Request.QueryString)
				{
					if (((string.Compare(key, "layers", true) == 0) || (string.Compare(key, "a", true) == 0)))
						continue;

					sb.Append(HttpUtility.UrlEncode(key));
					sb.Append("=");
					sb.Append(HttpUtility.UrlEncode(Request.QueryString[key]));
					sb.Append("&");
				}
				// Removes the trailing '&' left by the loop.
				sb.Remove(sb.Length - 1, 1);


				var getTileImageUrl = string.Format("{0}/tile.aspx?{1}", geoStreamServer, sb.ToString());
				Logger.Trace(getTileImageUrl);

				// The base server reports errors through an "Error" response header, which
				// DoRequest turns into a 500.
				stackTile = DownloadBitmap(getTileImageUrl, out ErrorMessage);
			} else
			{
				ErrorMessage = string.Empty;
				stackTile = ImageFactory.CreateBitmap(tileParams.TileSize, tileParams.TileSize);
			}

			return stackTile;
		}

		internal string GetGeoStreamServer(UserConfig userConfig)
		{
			//Try and get the GeoStreamServer...
			if (userConfig != null && !string.IsNullOrEmpty(userConfig.GeoStreamServer))
			{
				// A server set in the user configuration takes priority over the app setting.
				return userConfig.GeoStreamServer;
			}
			
			// If neither source gives a server, a ConfigurationException is thrown.
			var geoStreamServer = ConfigurationManager.AppSettings["GeoStreamServer"];

			if (string.IsNullOrEmpty(geoStreamServer))
				throw new Exceptions.ConfigurationException("'GeoStreamServer' configuration setting is missing");

			return geoStreamServer;
		}

		internal Bitmap DownloadBitmap(string syraLorTileImageUrl, out string errorMessage)
		{
			// Making the Request
			var request = (HttpWebRequest) HttpWebRequest.Create(syraLorTileImageUrl);
			using (var response = (HttpWebResponse) request.GetResponse())
			{
				errorMessage = response.Headers["Error"] ?? string.Empty;

				//reading the response stream into an image
				using (var stream = response.GetResponseStream())
				{
					using (var m_Image = Image.FromStream(stream))
					{
						// The image is copied into a new Bitmap because one loaded from a stream
						// depends on that stream, which is disposed when this block ends.
						return new Bitmap(m_Image);
					}
				}
			}
		}
		#endregion

		internal RasterImage GetCustomTile(AuthenticatedUser user, String layerName, TileParams tileParams)
		{
            // This must come before GetTileCacheKey, because the key includes the current
            // repository's dataset hash.
            Repository.CurrentThreadRepository = StackTile.RepositoryEntries[user.Username + layerName].Repository;
            string key = this.GetTileCacheKey(tileParams, layerName, tileParams.X, tileParams.Y);
            RasterImage result;
            // On a cache miss, the whole enclosing super-tile is rendered into the cache, and the
            // cache is read again once.
            bool found = this.TryGetCachedTile(key, out result);
            if (!found)
            {
                this.RenderLayerTiles(tileParams, Path.GetFileNameWithoutExtension(StackTile.RepositoryEntries[user.Username + layerName].StylePath), layerName);
                found = this.TryGetCachedTile(key, out result);
                if (!found)
                {
                    // Reached when rendering still left no usable tile under the expected key.
                    throw new Exception(string.Format("Failed to generate custom tile ({0},{1}: {2}) for {3}"
                        , tileParams.X, tileParams.Y, tileParams.Zoom, layerName));
                }
            }
            return result;
		}

        private bool TryGetCachedTile(string key, out RasterImage result)
        {
            result = null;
            ITileImage tileImage;
            bool valid;
            // The lambda turns cached bytes back into a RasterImage; only a hit that is a
            // RasterImage counts as found.
            var found = LayerTileCache.TryGet(key, (stream) => new RasterImage(stream), out tileImage, out valid);
            if (found)
            {
                var rasterImage = tileImage as RasterImage;
                if (rasterImage != null)
                {
                    result = rasterImage;
                    return true;
                }
            }
            return false;
        }

        private string GetTileCacheKey(TileParams tileParams, string layerName
            , int x, int y)
        {
            // Example key: "1A2B/roads/256/4/1/5.6GBMap.png", made of the hex dataset hash, layer
            // name, tile size, tiles per super-tile, zoom, x and y.
            return String.Format("{0:X}/{1}/{2}/{3}/{4}/{5}.{6}GBMap.png",
                                 Repository.CurrentThreadRepository.DatasetHashCode,
                                 Path.GetFileNameWithoutExtension(layerName),
                                 tileParams.TileSize,
                                 tileParams.TilesPerSuperTile,
                                 tileParams.Zoom,
                                 x,
                                 y
                                );
        }

		public String CacheKey(TileParams tileParams, string layerName)
		{
			var superTileParams = new SuperTileParams(tileParams);

			// The key names the super-tile rather than the single tile, for example
			// "StackTile_1-0-2-1024-roads-true", so every tile of one super-tile shares it.
			return string.Format("{0}_{1}-{2}-{3}-{4}-{5}-{6}", this.GetType().Name, superTileParams.SuperX,
								 superTileParams.SuperY, tileParams.Zoom, tileParams.TileSize * tileParams.TilesPerSuperTile,
								 layerName, "true");
		}

		private void RenderLayerTiles(TileParams tileParams, string styleName, string layerName)
		{
			TileCacheSettings settings = new TileCacheSettings
			{
				Key = CacheKey(tileParams, layerName)
			};

			// The named style is loaded from MapStyleCache, which falls back to a default when no
			// style of that name exists.
			using (SuperTile superTile = GenerateSuperTile(tileParams, MapStyleCache.GetStyleOrDefault(styleName), null, TileRequestType.GBMap, string.Empty, MapType.LocalMap, null, settings))
			{
				// Integer division rounds down to the super-tile's first tile: with X=7 and 4
				// tiles per super-tile, x = 4, and j covers 4 to 7.
				var x = tileParams.X/tileParams.TilesPerSuperTile*tileParams.TilesPerSuperTile;
				var y = tileParams.Y/tileParams.TilesPerSuperTile*tileParams.TilesPerSuperTile;
				for (int j = 0; j < tileParams.TilesPerSuperTile; j++)
				{
					for (int k = 0; k < tileParams.TilesPerSuperTile; k++)
					{
						bool wasTileGenerated;
						using (ITileImage img = superTile.GetTile(j, k, out wasTileGenerated))
						{
							if (img != null)
							{
								var key = this.GetTileCacheKey(tileParams, layerName, x + j, y + k);

								// Tiles are stored with no expiry, so they are reused until the
								// cache drops them.
								LayerTileCache.Put(key, DateTime.MaxValue, img);
							}
						}
					}
				}
			}
		}
	}
}

namespace NativeInterop
{
	/// <summary>
	/// Structure that holds a repository and its matching cam file
	/// </summary>
	internal struct RepositoryEntry
	{
        /// <summary>
        /// The per-user, per-layer data source that GetCustomTile sets as the thread's current
        /// repository.
        /// </summary>
        public SimpleRepository Repository;
        public string StylePath;

        public RepositoryEntry(SimpleRepository repo, string camFile)
		{
		    Repository = repo;
		    StylePath = camFile;
		}
	}
}
