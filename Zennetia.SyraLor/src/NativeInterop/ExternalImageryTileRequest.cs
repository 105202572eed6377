/*
 * Produces a raster tile for one X/Y position of an externally rendered imagery layer. GetTile
 * first tries the cache. On a miss it calls the subclass's CreateImage, reduces the result to 8
 * bits per pixel, and queues a background write to the tile cache when Expiry lies more than five
 * minutes ahead. Any exception on that path becomes the subclass's fallback image, with the error
 * text as the response body and a zero client max age. Response max age, cacheability and
 * configured expiry come from the layer given to the constructor.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers;

namespace NativeInterop
{
    internal abstract class ExternalImageryTileRequest
        : TileRequest
    {
        private readonly TileParams _tileParams;
        /// <summary>
        /// Upper bound given to the background cache-write task that GetTile queues.
        /// </summary>
        private static readonly TimeSpan CacheTaskTimeout = TimeSpan.FromMinutes(5d);
        private DateTime _expiry;
        /// <summary>
        /// A freshly made tile is cached only when more time than this remains before Expiry. For
        /// example, an Expiry 3 minutes ahead gives 3 &lt; 5, so the tile is not cached.
        /// </summary>
        private static readonly TimeSpan SeedingThreshold = TimeSpan.FromMinutes(5d);
        private static readonly TimeSpan StaleThreshold = TimeSpan.FromDays(1d);
        private readonly TimeSpan _configuredExpiry;

        protected ExternalImageryTileRequest(ITile tile, TileParams tileParams, Zennetia.SyraLor.Diagnostics.ILogger logger, XyzLayer layer, Zennetia.SyraLor.MapStyle style, WorkerPoolType workerPoolType = WorkerPoolType.WorkIntensive)
            : base(tile, tileParams, logger, style, workerPoolType)
        {
            _tileParams = tileParams;
            ResponseMaxAge = layer.ClientExpiry;
            Cacheability = layer.Cacheability;
            _configuredExpiry = layer.Expiry;
        }

        /// <summary>
        /// Cache and pool keys use the position-qualified RequestKey instead of the base key.
        /// </summary>
        protected internal override string GetTileKey()
        {
            return RequestKey;
        }

        //this is always externally rendered.
        public override TileRequestType TileRequestType => TileRequestType.External;
        /// <summary>
        /// Every instance shares one worker pool, named after the External request type.
        /// </summary>
        public override string WorkerPoolId => TileRequestType.External.ToString();

        /// <summary>
        /// Tiles are built one at a time from CreateImage, so the supertile path is not taken here,
        /// and calling it throws.
        /// </summary>
        protected override SuperTile GetSuperTile()
        {
            throw new NotImplementedException($"Supertiles should not be used when generating tile for {RequestKey}. This method should never be called");
        }

        public override string RequestKey
        {
            get
            {
                // Appends the tile's X and Y to the base key, so each position of the layer gets
                // its own key.
                var baseKey = base.RequestKey;
                return Zennetia.SyraLor.GeoStream.Server.Tile.BuildTileKey(baseKey, _tileParams.X, _tileParams.Y);
            }
        }

        protected internal DateTime Expiry
        {
            get { return _expiry; }
            set { _expiry = value; }
        }

        protected internal override TimeSpan ConfiguredExpiry => _configuredExpiry;

        protected internal override ITileImage GetTile()
        {
            ITileImage tile;
            try
            {
                // A cache hit skips both image creation and re-caching.
                if (TryGetTileFromCache(out tile))
                {
                    _wasTileInCache = true;
                }
                else
                {
                    // The image from CreateImage is disposed when this block ends, after it has
                    // been quantized and wrapped in a RasterImage.
                    using (Image image = CreateImage())
                    {
                        if (image != null)
                        {
                            Image quantizedImage =
                                Zennetia.SyraLor.ImageUtils.ImageCompressor.QuantizeTo8bpp(image);
                            tile = new RasterImage(quantizedImage);
                        }
                    }

                    // With Expiry 10 minutes ahead, 10 > 5 and the tile is cached. An Expiry
                    // already in the past gives a negative span, so nothing is queued.
                    if (tile != null && ExceedsSeedingThreshold(Expiry - DateTime.UtcNow))
                    {
                        // Key, layer and tile are copied to locals for the lambda, while Expiry
                        // and IsSeedingRequest are read only when the task runs.
                        var tileKey = RequestKey;
                        var basemapLayer = _tileParams.BasemapLayer;
                        var sourceTile = tile;
                        WorkerPool.AddBackgroundTask(new GenericWorkerPoolTask(WorkerPoolType.WaitIntensive, () => Zennetia.SyraLor.GeoStream.Server.Tile.CacheTile(tileKey, basemapLayer, Expiry, sourceTile, IsSeedingRequest, false), $"TileCacheTask_{tileKey}", CacheTaskTimeout));
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is not rethrown. The caller gets the fallback image (null unless
                // overridden), and the zero max age keeps clients from holding on to the error
                // result.
                tile = CreateFallbackImage();
                responseState.Body = ex.Message;
                ResponseMaxAge = TimeSpan.Zero;
            }

            return tile;
        }

        protected internal bool ExceedsSeedingThreshold(TimeSpan timeToExpiry)
        {
            return timeToExpiry > SeedingThreshold;
        }

        protected internal bool ExceedsStaleThreshold(TimeSpan timeToExpiry)
        {
            return timeToExpiry > StaleThreshold;
        }

        protected internal virtual ITileImage CreateFallbackImage()
        {
            return null;
        }

        protected internal abstract Image CreateImage();

        /// <summary>
        /// Passes the layer's configured expiry, the response's cache start time and its image
        /// expiry to ExternalTileRequest.ClampExpiry, which produces the absolute expiry time.
        /// </summary>
        protected internal DateTime GetExpiry(ExternalImageryResponse response, XyzLayer layer)
        {
            var configuredExpiry = layer.Expiry;
            var effectiveCacheStartTime = response.EffectiveCacheStartTime;
            var imageExpiry = response.ImageExpiry;
            return ExternalTileRequest.ClampExpiry(configuredExpiry, effectiveCacheStartTime, imageExpiry);
        }

        /// <summary>
        /// Stretches the whole image onto a size-by-size square at the origin using bicubic
        /// sampling. TileFlipXY mirrors edge pixels during sampling, so the borders are not blended
        /// with transparency.
        /// </summary>
        internal static void DrawScaled(Graphics graphics, Image image, int size)
        {
            using (ImageAttributes imageAttributes = new ImageAttributes())
            {
                imageAttributes.SetWrapMode(WrapMode.TileFlipXY);
                graphics.InterpolationMode = InterpolationMode.Bicubic;
                graphics.CompositingMode = CompositingMode.SourceOver;
                graphics.DrawImage(image, new Rectangle(0, 0, size, size), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
            }
        }
    }
}
