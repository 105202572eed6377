/*
 * Defines three tile requests that compute their cache folder path in the constructor and supply
 * GetSuperTile to their TileRequest base. Each constructor chooses between two folder layouts
 * based on GroupCacheFoldersByLayerType. WmsUnderlayRequest fetches a single external underlay
 * layer, and its fallback builds a GBMapTileRequest from the same page, parameters, logger and
 * style. GBMapTileRequest renders a base map whose path encodes the request parameters and whose
 * cache lifetime never runs out. GeoStreamRendererTileRequest wraps a GeoStreamRenderer, takes its
 * expiry from that renderer, and returns no super tile when the tile falls outside the renderer's
 * bounds.
 */
using System;
using System.Collections.Generic;

using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.GeoStream.Server;

using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.IO;
using Zennetia.SyraLor.GeoStream;
using IMap=Zennetia.SyraLor.IMap;
using IMapRenderer=Zennetia.SyraLor.IMapRenderer;
using MapStyle=Zennetia.SyraLor.MapStyle;

namespace NativeInterop
{
	internal class WmsUnderlayRequest : ExternalTileRequest
	{
		private const string SubFolder = "WMSUnderlay";

		internal WmsUnderlayRequest(ITile tileInformation, TileParams streamParams,
		                            ILogger log, string datasetPath, MapStyle styleParams)
			: base(tileInformation, streamParams, log, datasetPath, styleParams)
		{
			// Only one layer is accepted because the base path, BaseFolder and GetSuperTile all
			// read LayerFetches[0].
			if (LayerFetches.Count > 1)
				throw new TileRequestException(400, "Only one underlay layer can be specified per request");

			// Example with prefix "P", style id "s1", dataset hash "h" and layer "roads": grouped
			// gives "P/s1/h/roads", otherwise "s1/h/WMSUnderlay/roads".
			if (GroupCacheFoldersByLayerType)
				_basePath = String.Format("{0}/{1}/{2}/{3}", FolderPrefix, _style.ShortId, DatasetHash,
				                          LayerFetches[0].Layer.Name);
			else
				_basePath = String.Format("{0}/{1}/{2}/{3}", _style.ShortId, DatasetHash,
				                          SubFolder, LayerFetches[0].Layer.Name);
		}

		protected override string BaseFolder
		{
			get { return String.Format("{0}/{1}", SubFolder, LayerFetches[0].Layer.Name); }
		}

		protected override MapType MapType
		{
			get { return MapType.LocalMap; }
		}

		#region Overrides of TileRequest

		protected override SuperTile GetSuperTile()
		{
			LayerFetchEntry layerSpecAndParams = LayerFetches[0];
			// The super tile is keyed by RequestKey and kept for ConfiguredExpiry.
			return FetchSuperTile(layerSpecAndParams.Layer.Name, layerSpecAndParams.Tile, RequestKey, ConfiguredExpiry);
		}
		#endregion

		internal override Func<ITileImage> FallbackTileFactory
		{
			get
			{
				return CreateWMSImage;
			}
		}

		/// <summary>
		/// The fallback request shares this request's Repository and StatsRecorder.
		/// </summary>
		private ITileImage CreateWMSImage()
		{
			var baseMapRequest = new GBMapTileRequest(Page, Parameters, Logger, _style) { Repository = Repository, StatsRecorder = StatsRecorder };
			return baseMapRequest.GetTile();
		}
	}

	internal class GBMapTileRequest : TileRequest
	{
	    private const string SubFolder = "BaseMap";

	    protected Dictionary<string, float> requestParameters;

	    internal GBMapTileRequest(ITile tileInformation, TileParams streamParams,
	                              ILogger log, MapStyle styleParams)
	        : base(tileInformation, streamParams, log, styleParams, WorkerPoolType.WorkIntensive)
	    {
	        requestParameters = GetRequestParameters();

	        // DatasetHash and the parameter string are joined with no separator, so requests with
	        // different parameters land in different folders, e.g. "s1/h" plus the parameter text
	        // plus "/GBMapTiles".
	        if (GroupCacheFoldersByLayerType)
	            _basePath = String.Format("{0}/{1}/{2}{3}/{4}", FolderPrefix,
	                                      _style.ShortId,
	                                      DatasetHash,
	                                      GetParameterString(requestParameters),
	                                      SubFolder);
	        else
	            _basePath = String.Format("{0}/{1}{2}/{3}",
	                                      _style.ShortId, DatasetHash,
	                                      GetParameterString(requestParameters), "GBMapTiles");
		}

	    protected override string BaseFolder
	    {
	        get { return SubFolder; }
	    }

        protected internal override TimeSpan ConfiguredExpiry
        {
            get
            {
                // TileCacheSettings.Lifetime maps TimeSpan.MaxValue to DateTime.MaxValue instead
                // of adding it to the current time, so base map tiles are given no expiry.
                return TimeSpan.MaxValue;
            }
        }

        #region Overrides of TileRequest

	    public override TileRequestType TileRequestType
	    {
	        get { return TileRequestType.GBMap; }
	    }

	    public override string WorkerPoolId
	    {
	        get { return TileRequestType.GBMap.ToString(); }
	    }

	    protected override MapType MapType
	    {
	        get { return MapType.LocalMap; }
	    }

        protected override SuperTile GetSuperTile()
        {
            return GetSuperTile(requestParameters, String.Empty, null, new TileCacheSettings { Key = RequestKey, TileRequestType = TileRequestType.GBMap, IsSeeding = IsSeedingRequest, Lifetime = ConfiguredExpiry });
        }

        #endregion
    }

	internal class GeoStreamRendererTileRequest : TileRequest
	{
		private const string SubFolder = "GSRenderers";
		private readonly GeoStreamRenderer renderer;
		private readonly TimeSpan rendererExpiry;


		internal GeoStreamRendererTileRequest(ITile tileInformation, GeoStreamRenderer rendererObject, TileParams streamParams,
		                                      ILogger log)
			: base(tileInformation, streamParams, log, MapStyle.TransparentStyle, WorkerPoolType.WorkIntensive)
		{
			renderer = rendererObject;


			// RendererName is the request URL's file name without its extension, so
			// "/tiles/heat.ashx" with cache id "7" gives "heat_7".
			string cacheId = string.Format("{0}_{1}", RendererName, renderer.CacheId);
			// A data-dependent renderer puts the style content hash and dataset hash in its path,
			// so changing either gives a separate cache; otherwise one folder is shared across
			// data.
			if (GroupCacheFoldersByLayerType)
				_basePath = renderer.DataDependentCache ? String.Format("{0}/{1}/{2}", FolderPrefix, DataIdentifier, cacheId) : String.Format("{0}/{1}", FolderPrefix, cacheId);
			else
				_basePath = renderer.DataDependentCache ? String.Format("{0}/{1}/{2}", DataIdentifier, SubFolder, cacheId) : String.Format("{0}/{1}", SubFolder, cacheId);

			// Both the HTTP max age and the cache lifetime come from the renderer's ExpiresAfter.
			ResponseMaxAge = renderer.ExpiresAfter;
			rendererExpiry = renderer.ExpiresAfter;
		}

		#region Overrides of TileRequest

		protected override string BaseFolder
		{
		    get { return SubFolder; }
		}

        protected internal override TimeSpan ConfiguredExpiry
        {
            get
            {
                return rendererExpiry;
            }
        }

		public override TileRequestType TileRequestType
		{
		    get { return TileRequestType.GSRenderer; }
		}

	    public override string WorkerPoolId
	    {
	        get { return TileRequestType.GSRenderer.ToString(); }
	    }

	    protected override MapType MapType
	    {
	        get { return MapType.LocalMap; }
	    }

	    private string RendererName
	    {
	        get { return System.IO.Path.GetFileNameWithoutExtension(Page.Request.Url.AbsolutePath); }
	    }

	    private string DataIdentifier
	    {
	        get { return String.Format("{0}/{1}", _style.ContentHash, DatasetHash); }
	    }

	    protected override SuperTile GetSuperTile()
		{
			SuperTile superTile = GetSuperTile(null, String.Empty, renderer, new TileCacheSettings { Key = RequestKey, Lifetime = ConfiguredExpiry, TileRequestType = TileRequestType.GSRenderer, IsSeeding = IsSeedingRequest });
		    // An out-of-bounds tile is logged and reported as a null super tile.
		    if (RenderingInBounds(superTile.Map))
		        return superTile;

			Logger.Warn("Tile {0},{1} at zoom {2} was outside the bounds of the renderer", Parameters.X, Parameters.Y, Parameters.Zoom);
		    return null;
        }

	    private bool RenderingInBounds(IMap map)
	    {
            // A renderer without bounds accepts every tile.
            if (renderer.Bounds == null)
                return true;
			
            // The tile's geographic box spans its pixel area from (0,0) to the map's width and
            // height.
            var tileBounds = map.XYtoBoundingBox(0, 0, map.Size.Width, map.Size.Height);

            return renderer.Bounds.Intersects(tileBounds);
	    }

	    #endregion
	}
}
