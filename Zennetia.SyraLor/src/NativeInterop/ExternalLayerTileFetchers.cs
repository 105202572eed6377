/*
 * Builds tile requests for imagery that comes from external layers. A comma-separated layer string
 * is looked up in the server's external layer table. Each resolved layer gets a fetch entry that
 * pairs the layer (after low-zoom substitution) with a renderer, whose image-part source depends
 * on the layer kind and auth type. The constructor works out response cacheability and both
 * expiries from those entries, so the entries must exist first. The overlay request then fetches
 * one super tile per layer, reusing cached ones, and merges them when more than one succeeds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers;

namespace NativeInterop
{
    #region Classes

    #region ExternalTileRequest

    internal abstract class ExternalTileRequest : TileRequest {

        /// <summary>
        /// Layer is the layer actually fetched, which may be a low-zoom substitute of the requested
        /// one, and Tile is the renderer that produces its imagery.
        /// </summary>
        protected class LayerFetchEntry
        {
            public ExternalLayer Layer;
            public ExternalImageryRenderer Tile;
        }

        private readonly TileParams _originalTileParams;
        protected List<LayerFetchEntry> LayerFetches;
        
        private readonly string _cacheKeyLayerPortion;
        private readonly TimeSpan _configuredExpiry;

        internal ExternalTileRequest(ITile tile, TileParams tileParams, ILogger logger, string layerString, MapStyle mapStyle) :
            base(tile, tileParams, logger, mapStyle, WorkerPoolType.WorkIntensive)
        {
            _originalTileParams = tileParams;
            var wmsLayers = ParseLayerString(layerString);

            // TrueForAll is true on an empty list, so the parameters are rebuilt even when no
            // layer resolved; if any layer is retina-capable the original parameters stay here,
            // and GetMapFetcher rebuilds them per layer instead.
            if (wmsLayers.TrueForAll(l => !l.EnableRetina))
            {
                Parameters = new TileParams(Parameters, true);
            }

            // The key portion uses the resolved requested names before any substitution, so names
            // that failed to resolve are left out of it.
            _cacheKeyLayerPortion = LayersToCacheKeyString(wmsLayers);
            // Must run before the three values below, which all read LayerFetches; since entries
            // hold substituted layers, cacheability and expiries come from the substitutes.
            LayerFetches = GetMapFetchers(wmsLayers);

            Cacheability = CalculateCacheability();
            // The shortest client expiry wins: layers with 10 and 30 minutes give a 10-minute max
            // age, and no layers give zero.
            ResponseMaxAge = CalculateCacheExpiry(l => l.Layer.ClientExpiry, LayerFetches);

            _configuredExpiry = CalculateCacheExpiry(l => l.Layer.Expiry, LayerFetches);
        }


        public override TileRequestType TileRequestType
        {
            get
            {
                return TileRequestType.External;
            }
        }

        public override string WorkerPoolId
        {
            get { return TileRequestType.External.ToString(); }
        }

        internal override string TileRequestName
        {
            get { return _cacheKeyLayerPortion; }
        }

        #region Util

        /// <summary>
        /// Returns the smallest value the getter picks from any entry, or TimeSpan.Zero for a null
        /// or empty list, because Min throws on an empty sequence.
        /// </summary>
        private TimeSpan CalculateCacheExpiry(Func<LayerFetchEntry, TimeSpan> timeGetter, List<LayerFetchEntry> mapFetchers)
        {
            if (mapFetchers != null && mapFetchers.Count != 0)
            {
                return mapFetchers.Min(timeGetter);
            }
            else
            {
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Keeps the lowest enum value across layers, starting from Public, so one Private layer
        /// among Public ones makes the whole response Private; with no layers the result stays
        /// Public.
        /// </summary>
        private HttpCacheability CalculateCacheability()
        {
            var cacheability = HttpCacheability.Public;
            foreach (var lay in LayerFetches)
            {
                var layCacheability = lay.Layer.Cacheability;
                if (layCacheability < cacheability)
                {
                    cacheability = layCacheability;
                }
            }
            return cacheability;
        }

        /// <summary>
        /// Names are used exactly as split, without trimming; unresolved names are logged and
        /// dropped, duplicates are kept, and a null string throws on Split.
        /// </summary>
        private List<ExternalLayer> ParseLayerString(string layerString)
        {
            var wmsLayers = new List<ExternalLayer>();

            var layers = layerString.Split(',');
            
            foreach (var layer in layers)
            {
                ExternalLayer wmsInfo;
                if (!Zennetia.SyraLor.GeoStream.Server.Tile.ExternalLayers.TryGetValue(layer, out wmsInfo))
                {
                    Logger.Warn("Unable to resolve external layer: {0}", layer);
                }
                else
                {
                    wmsLayers.Add(wmsInfo);
                }
            }
            if (wmsLayers.Count == 0)
            {
                Logger.Warn("Unable to resolve any layers supported on this server from requested layer string: {0}", layerString);
            }
            return wmsLayers;
        }

        protected TileCacheSettings CreateCacheSettings(string key, TimeSpan expiry)
        {
            var cacheSettings = new TileCacheSettings
                                    {
                                        Key = key, 
                                        Lifetime = expiry,
                                        TileRequestType = TileRequestType.External,
                                        IsSeeding = IsSeedingRequest
                                    };
            return cacheSettings;
        }

        private List<LayerFetchEntry> GetMapFetchers(List<ExternalLayer> wmsLayers)
        {
            return wmsLayers.ConvertAll(GetMapFetcher);
        }

        private string LayersToCacheKeyString(IList<ExternalLayer> wmsLayers)
        {
            var layerStrings = new List<string>();
            foreach (var layer in wmsLayers)
            {
                layerStrings.Add(layer.Name);
            }
            return string.Join(",", layerStrings.ToArray());
        }

        /// <summary>
        /// With zoom 3, 4 tiles per super tile and a 256-pixel tile size this gives 3 × 4 × 256 =
        /// 3072.
        /// </summary>
        private int CalculateRequestedImageDimensions(TileParams tileParams)
        {
            return tileParams.Zoom*tileParams.TilesPerSuperTile*tileParams.TileSize;
        }


        #endregion

        /// <summary>
        /// Delegates to the base fetch with no style dictionary and cache settings built from the
        /// given key and expiry; fetch failures are logged and rethrown with their stack intact, so
        /// the caller decides how to combine them.
        /// </summary>
        protected SuperTile FetchSuperTile(
            string key, 
            ExternalImageryRenderer mapRenderer, 
            string cacheKey, 
            TimeSpan expiry
            )
        {
            try
            {
                return base.GetSuperTile((Dictionary<string, float>)null, key, mapRenderer, CreateCacheSettings(cacheKey, expiry));
            }
            catch (ExternalImageryFetchException e)
            {
                Logger.LogException(e,"Imagery fetch error", new object[]{});
                throw;
            }
        }

        #region Properties

        protected internal override TimeSpan ConfiguredExpiry
        {
            get { return _configuredExpiry; }
        }

        #endregion

        /// <summary>
        /// Returns the earlier of from plus expiry and now plus maxLifetime, both in UTC,
        /// converting a non-UTC from first. TimeSpan.MaxValue in either argument means no limit and
        /// maps to DateTime.MaxValue instead of being added. Example: from now, expiry 2 h and
        /// maxLifetime 1 h give now plus 1 h. The cap counts from the current time, not from from.
        /// </summary>
        internal static DateTime ClampExpiry(TimeSpan expiry, DateTime from, TimeSpan maxLifetime)
        {
            var fromUtc = from.Kind != DateTimeKind.Utc ? from.ToUniversalTime() : from;
            var expiryTime = expiry == TimeSpan.MaxValue ? DateTime.MaxValue : fromUtc + expiry;
            var maxTime = maxLifetime == TimeSpan.MaxValue ? DateTime.MaxValue : DateTime.UtcNow + maxLifetime;
            if (expiryTime < maxTime)
            {
                return expiryTime;
            }
            return maxTime;
        }

        #region Util

        private LayerFetchEntry GetMapFetcher(ExternalLayer layer)
        {
            #region Create the map fetcher

            var tileParams = Parameters;

            // Follows the substitute chain while the zoom is at or below the current layer's
            // MaximumSubstituteZoom, so a substitute can itself be replaced at low zooms.
            while (tileParams.Zoom <= layer.MaximumSubstituteZoom && 
                    layer.SubstituteLayerForLowZooms != null)
            {
                layer = layer.SubstituteLayerForLowZooms;
            }
            // Checked on the layer after substitution, so the substitute's retina setting decides
            // which parameters build the map.
            if (!layer.EnableRetina)
            {
                tileParams = new TileParams(Parameters, true);
            }

            var map = SuperTile.InitialiseMap(tileParams, MapType);

            var atMaxZoom = (map.Zoom == map.MaxZoom);
            // Away from max zoom the fetched extent is inset by this many pixels on each side, for
            // example 100 with DisplayScale 2; at max zoom nothing is inset.
            var bleed = atMaxZoom ? 0 : 50 * map.DisplayScale;

            IImagePartSource requestProvider;

            #region Get request provider

            if (layer is TiledLayer)
            {
                var tiledLayer = (TiledLayer) layer;

                var requestedImageDimensions = CalculateRequestedImageDimensions(tileParams);
                // Picks the source zoom level whose pixel width matches the requested image
                // dimensions for this layer's tile size.
                var zl = TiledLayerUtil.ZoomLevelWithPixelWidthEquivalentTo(requestedImageDimensions, tiledLayer.TileSize);
                var minLatLon = map.XYtoLatLon(bleed, bleed);
                var maxLatLon = map.XYtoLatLon(map.Size.Width - bleed, map.Size.Height - bleed);

                requestProvider = new TiledRequestProvider(tiledLayer, minLatLon, maxLatLon, zl, map.Size, bleed);
            }
            else
            {
                // Any layer that is not a TiledLayer is cast to WmsLayer, and the cast throws for
                // any other kind.
                requestProvider = new WmsImagePartProvider((WmsLayer)layer, map, bleed);
            }
            
            if (layer.AuthType == AuthType.Baron)
            {
                // The Baron wrapper decorates whichever provider was chosen above, tiled or WMS.
                requestProvider = new CachingBaronFetcher(layer, requestProvider);
            }

            #endregion

            var mapFetcher = new ExternalImageryFetcher(requestProvider, layer, map.Size);
            var fetcher = new ExternalImageryRenderer(MapType, mapFetcher);

            var res = new LayerFetchEntry {Layer = layer, Tile = fetcher};
            return res;

            #endregion
        }

        #endregion
    }
    #endregion
    /// <summary>
    /// Overlay request with no map style; its base path joins the raw requested names with
    /// underscores, including names that did not resolve.
    /// </summary>
    internal class WmsOverlayTileRequest : ExternalTileRequest
    {
        internal WmsOverlayTileRequest(ITile tile, TileParams tileParams, ILogger logger, string layerString)
            : base(tile, tileParams, logger, layerString, null)
        {
            var layerNames = layerString.Split(',');
            _basePath = string.Format("{0}/{1}", FolderPrefix, string.Join("_", layerNames));
        }

        protected override string BaseFolder
        {
            get { return "WMSOverlay"; }
        }

        protected override MapType MapType
        {
            get { return MapType.MapOverlay; }
        }

        protected override SuperTile GetSuperTile()
        {
            // A single layer is fetched under the request key itself with that layer's expiry;
            // zero layers fall into the loop branch, leave the list empty and throw with no inner
            // exception.
            if (LayerFetches.Count == 1)
            {
                var layer = LayerFetches[0];
                return FetchSuperTile(layer.Layer.Name, layer.Tile, RequestKey, layer.Layer.Expiry);
            }
            else
            {
                var superTiles = new List<SuperTile>();
                Exception firstRelevantException = null;
                foreach (var layer in LayerFetches)
                {
                    // Each layer in a multi-layer request has its own cache key, so a layer tile
                    // already cached by another request is reused instead of fetched.
                    var cacheKey = GetKey(BaseFolder + "/" + layer.Layer.Name);
                    try
                    {
                        SuperTile st;
                        if (!Zennetia.SyraLor.GeoStream.Server.Tile.superTileCache.TryGetSuperTile(cacheKey, out st))
                        {
                            st = FetchSuperTile(layer.Layer.Name, layer.Tile, cacheKey, layer.Layer.Expiry);
                        }
                        superTiles.Add(st);
                    }
                    catch (ExternalImageryFetchException e)
                    {
                        var exceptionToConsider = e.InnerException ?? e;
                        // Keeps the first failure but lets any later one replace a stored
                        // data-unavailable error, so another cause is preferred for the final
                        // exception; the inner exception is used when present.
                        if (firstRelevantException == null || firstRelevantException is ExternalImageryDataUnavailableException)
                        {
                            firstRelevantException = exceptionToConsider;
                        }
                        Logger.LogException(e, string.Format("Error fetching imagery for layer {0}", layer.Layer.Name), new object[0]);
                    }
                }
                if (superTiles.Count == 0)
                {
                    throw new ExternalImageryFetchException("Could not retrieve imagery for any requested layers", firstRelevantException);
                }
                // A single surviving layer is returned as is, without building or caching a merged
                // tile.
                if (superTiles.Count == 1)
                {
                    return superTiles[0];
                }
                // Merges the surviving tiles under the request key, using the shortest configured
                // expiry among all the layers.
                return GetSuperTile(CreateCacheSettings(RequestKey, ConfiguredExpiry), superTiles.ToArray());
            }
        }
    }
    #endregion
}
