/*
 * Renders a raster super tile inside a timed block that is recorded as a tile draw. It applies the
 * style, sets up tile mapping, builds the layer images, patches each image's left edge at zoom 1,
 * and then disposes the map and the renderer.
 */
using System;
using System.Drawing;
using Zennetia.SyraLor;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
	internal class CountryResolver : RasterSuperTile
	{
		internal CountryResolver()
		{
		}

		public CountryResolver(SuperTileParams superParams, MapType mapType, IMapRenderer renderer,
							   TileCacheSettings cacheSettings)
			: base(superParams, mapType, renderer, cacheSettings)
		{
		}

		/// <summary>
		/// Uses MapType.LocalMap with no renderer, so PrepareForTileMapping's renderer list holds
		/// only what it adds itself.
		/// </summary>
		public CountryResolver(SuperTileParams superParams, TileCacheSettings cacheSettings)
			: base(superParams, MapType.LocalMap, null, cacheSettings)
		{
		}

		protected override void DoRender(MapStyle style)
		{
			Timing.Measure(() =>
									{
										Map.Style = style;
										PrepareForTileMapping(_renderer);
										CreateImages(style);

										if (_zoom == 1)
										{
											foreach (ImageTile tile in tileImages)
											{
												Image image = tile.Image;
												// The column is filled by drawing the image at x =
												// -1, which copies pixel column 1; drawing it back
												// at x = 0 makes column 0 equal to column 1.
												using (Bitmap column = ImageFactory.CreateBitmap(1, MapSize * _zoom))
												using (Graphics columnGraphics = Graphics.FromImage(column))
												using (Graphics imageGraphics = Graphics.FromImage(image))
												{
													columnGraphics.DrawImage(image, -1, 0);
													imageGraphics.DrawImage(column, 0, 0);
												}
											}
										}

										Map.Dispose();

										var disposable = _renderer as IDisposable;
										if (disposable != null)
											disposable.Dispose();
									},
								  ts => StatsRecorder.RecordTileDraw(ts));
		}
	}
}
