/*
 * Produces one overlay tile for an XYZ layer. It fetches the image through an XyzTileFetcher,
 * built in the constructor for the tile's X, Y and zoom, then resizes the result to the requested
 * tile size when needed.
 */
using System.Drawing;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
    class XyzOverlayFetcher : ExternalImageryTileRequest
    {
        private readonly TileParams tileParams;
        private readonly XyzLayer layer;
        private readonly XyzTileFetcher fetcher;

		private const string FolderName = "XyzOverlay";
		private readonly string baseFolder = FolderName;
		private readonly Zennetia.SyraLor.GeoStream.Server.MapType mapType = Zennetia.SyraLor.GeoStream.Server.MapType.MapOverlay;

		public XyzOverlayFetcher(ITile tile, TileParams tileParams, XyzLayer layer, ILogger logger) : base(tile, tileParams, logger, layer, MapStyle.DefaultStyle, WorkerPoolType.WaitIntensive)
		{
		    this.tileParams = tileParams;
		    this.layer = layer;
		    _basePath = string.Format("{0}/{1}", FolderPrefix, layer.Name);
		    // The last argument is true only when DisplayScale is exactly 2.
		    this.fetcher = new XyzTileFetcher(layer, tileParams.X, tileParams.Y, tileParams.Zoom, tileParams.DisplayScale == 2, logger);
		}

		protected override string BaseFolder
		{
			get
			{
				return baseFolder;
			}
		}

		protected override Zennetia.SyraLor.GeoStream.Server.MapType MapType
		{
			get
			{
				return mapType;
			}
		}

		protected internal override Image CreateImage()
		{
			// A seeding request for a tile that has not passed the stale threshold for the layer's
			// expiry returns null without fetching.
			if (this.IsSeedingRequest && !this.ExceedsStaleThreshold(this.layer.Expiry))
				return null;
			// Begin and end are called back to back with no cancellation, so this call blocks
			// until the fetch completes.
			Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers.ExternalImageryResponse externalImageryResponse = this.fetcher.EndFetch(this.fetcher.BeginFetch(System.Threading.CancellationToken.None));
			this.Expiry = this.GetExpiry(externalImageryResponse, this.layer);
			Image tileImage;
			Image fetchedImage = externalImageryResponse.Image;
			// Only the height is compared with TileSize. On a mismatch, the fetched image is drawn
			// scaled onto a new square bitmap of TileSize pixels and then disposed.
			if (this.tileParams.TileSize != fetchedImage.Height)
			{
				using (fetchedImage)
				{
					tileImage = ImageFactory.CreateBitmap(this.tileParams.TileSize, this.tileParams.TileSize);
					using (Graphics graphics = Graphics.FromImage(tileImage))
					{
						ExternalImageryTileRequest.DrawScaled(graphics, fetchedImage, this.tileParams.TileSize);
					}
				}
			}
			else
			{
				tileImage = externalImageryResponse.Image;
			}
			this.SetUpstreamStatus(externalImageryResponse.IsFallbackImage);
			return tileImage;
		}
    }
}
