/*
 * Converts between latitude/longitude, zoom levels and pixel positions in a square tiled world
 * whose width is the tile size times 2^zoom, using the spherical Mercator projection.
 */
using System;
using System.Drawing;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers
{
	[Unobfuscated]
	static class TiledLayerUtil
	{
		const int MaximumSupportedZoomLevel = 19;
		const double PixelRatioThreshold = 1; // Zoom level must be at least one to one pixels.

		/// <summary>
		/// With totalWorldPixels 512, lat 0 lon 0 gives (256,256) and lon 180 gives X 512; northern
		/// latitudes give smaller Y values.
		/// </summary>
		public static Point TiledWorldPointFromLatLon(LatLon loc, int totalWorldPixels)
		{
			var worldRadiusInPixels = totalWorldPixels / (Math.PI * 2);

			var pixelX = loc.Lon / 360.0 * totalWorldPixels;

			double pixelY = worldRadiusInPixels * Math.Log(Math.Tan((Math.PI / 4) + ((loc.Lat * Math.PI) / 360.0)));

			pixelX += totalWorldPixels / 2.0;
			pixelY = (totalWorldPixels / 2.0) - pixelY;

			return new Point((int)Math.Round(pixelX), (int)Math.Round(pixelY));
		}

		public static int TiledWorldPixelWidthAtZoom(int zoomLevel, int tileSize)
		{
			return TilesAtZoom(zoomLevel) * tileSize;
		}

		public static int TilesAtZoom(int zoomLevel)
		{
			return (int) Math.Pow(2, zoomLevel);
		}

		/// <summary>
		/// Returns the lowest zoom from 1 to 18 whose world width reaches worldPixelWidth, or 19 if
		/// none does. With 256-pixel tiles, a width of 1000 gives 2, since zoom 2 spans 1024
		/// pixels.
		/// </summary>
		public static int ZoomLevelWithPixelWidthEquivalentTo(int worldPixelWidth, int tileSize)
		{
			var i = 1;
			for (; i < MaximumSupportedZoomLevel; i++)
			{
				if (ZoomLevelContainsSufficientPixels(worldPixelWidth, tileSize, i))
					break;
			}
			return i;
		}

		private static bool ZoomLevelContainsSufficientPixels(
			int desiredWorldPixelWidth,
			int tileSize,
			int zoomLevel)
		{
			var actualWorldPixels = TiledWorldPixelWidthAtZoom(zoomLevel, tileSize);
			var ratio = (double) actualWorldPixels/desiredWorldPixelWidth;
			return ratio >= PixelRatioThreshold;
		}
	}
}
