/*
 * Holds the shared machinery for raster super tiles. A derived DoRender calls
 * PrepareForTileMapping and CreateImages to fill tileImages with one bitmap per basemap layer.
 * GenerateSubTiles then builds a grid of sub-tiles for each non-blank layer, and each sub-tile
 * crops and quantizes its piece on demand. Blank layers are disposed at once and flagged so
 * Dispose skips them. Because of this, CreateImages must run before GenerateSubTiles, and both
 * must run before an explicit Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using NativeInterop;
using Zennetia.SyraLor.Util;
using Zennetia.SyraLor.ImageUtils;

namespace Zennetia.SyraLor.GeoStream.Server
{
	public abstract class RasterSuperTile : SuperTile
	{
		/// <summary>
		/// Filled per layer in GenerateSubTiles; true means that layer's image was already disposed
		/// there.
		/// </summary>
		bool[] blankBasemaps;
		bool isDisposed;
		internal ImageTile[] tileImages;
		protected RasterSuperTile()
		{
		}

		protected RasterSuperTile(SuperTileParams superParams, TileCacheSettings cacheSettings)
			: base(superParams, cacheSettings)
		{
		}

		protected RasterSuperTile(SuperTileParams superParams, MapType mapType, IMapRenderer renderer,
								  TileCacheSettings cacheSettings)
			: base(superParams, mapType, renderer, cacheSettings)
		{
		}

		protected override ITileImage GetBlankTile()
		{
			return new RasterImage(_tileSize, _tileSize);
		}

		protected void PrepareForTileMapping(IMapRenderer renderer)
		{
			var rv = new RendererList();
			if (renderer != null)
				rv.Add(renderer);

			// Away from zoom 1, adds the labels mask and a clip border of 50 * DisplayScale
			// pixels. This is the same width the mask places and GetTileImage skips.
			if (_zoom != 1)
			{
				rv.Add(new LabelsMask());
				//add on 50 pixels around the map incase we have translations that cause it to lose the mask
				Map.ClipBorderPixels = 50 * Map.DisplayScale;
			}
			else
			{
				Map.ShouldRenderCopyright = false;
				Map.ClipBorderPixels = 0;
			}

			Map.Renderer = rv;
			Map.IsTileMapper = true;
			AddStyleParameters();
		}

		protected class LabelsMask : IMapRenderer
		{
			public LabelsMask()
			{
			}

			#region IMapRenderer Members

			public RenderMode RequiredRendermodes
			{
				get { return RenderMode.PreLabelling; }
			}

			/// <summary>
			/// In pre-labelling mode it places four strips of borderWidth along the top, bottom,
			/// left and right edges. For example, a 1124 x 1124 map at scale 1 gets strips covering
			/// 0-50 and 1074-1124 on each axis.
			/// </summary>
			public void Render(Graphics graphics, RenderContext rc)
			{
				int borderWidth = rc.Map.DisplayScale * 50;

				if (rc.Mode == RenderMode.PreLabelling)
				{
					// ReSharper disable RedundantArgumentDefaultValue
					rc.Place(0, 0, rc.Map.Size.Width, borderWidth, 0, 0.0, RenderMask.Both);
					rc.Place(0, rc.Map.Size.Height - borderWidth, rc.Map.Size.Width, borderWidth, 0, 0.0, RenderMask.Both);
					rc.Place(0, 0, borderWidth, rc.Map.Size.Height, 0, 0.0, RenderMask.Both);
					rc.Place(rc.Map.Size.Width - borderWidth, 0, borderWidth, rc.Map.Size.Height, 0, 0.0, RenderMask.Both);
					// ReSharper restore RedundantArgumentDefaultValue
				}
			}

			#endregion
		}

		private ITileImage GetTileImage(int tileX, int tileY, BasemapLayer layer)
		{
			Bitmap image = null;
			Timing.Measure(() =>
									{
										Bitmap tile;
										lock (this)
										{
											// Sub-tile size is MapSize / TilesPerSuperTile, for
											// example 1024 / 4 = 256.
											int orignalTileSize = MapSize/TilesPerSuperTile;


											tile = ImageFactory.CreateBitmap(orignalTileSize, orignalTileSize,
																	 PixelFormat.Format32bppArgb);
											using (Graphics graph = Graphics.FromImage(tile))
											{
												lock (tileImages[layer.Index].Image)
												{
													Image basemap = tileImages[layer.Index].Image;
													// Shifts the layer bitmap so the wanted tile lands
													// at (0,0); at other zooms the border is also
													// skipped. For example, tile (1,2) with _tileSize
													// 256 and DisplayScale 1 is drawn at (-306, -562).
													if (_zoom == 1)
														graph.DrawImage(basemap,
														                -(tileX*_tileSize),
														                -(tileY*_tileSize));
													else
														//-50 due to the mask that is used to remove labels on + tiles
														graph.DrawImageUnscaled(basemap,
																				-(tileX*_tileSize +
																				  Params.DisplayScale*50),
																				-(tileY*_tileSize +
																				  Params.DisplayScale*50));
												}
											}
										}
										// The 32-bit working bitmap is disposed after quantizing,
										// and only the 8bpp result is returned.
										using (tile)
											image = ImageCompressor.QuantizeTo8bpp(tile);
									}, ts =>
									{
										StatsRecorder.RecordTileCompose(ts);
										// Satellite super tiles also count an extra compose, plus
										// a further one when they have a satellite style.
										if (this is SatelliteSuperTile)
										{
											StatsRecorder.RecordTileComposePlus();
											if (((SatelliteSuperTile) this).HasSatelliteStyle)
												StatsRecorder.RecordTileComposePlusAfter();
										}
									});
			return new RasterImage(image);
		}

		protected override SubTile[,,] GenerateSubTiles()
		{
			var subTiles =
				new SubTile[TilesPerSuperTile, TilesPerSuperTile, GetBasemapLayerCount()];
			blankBasemaps = new bool[tileImages.Length];
			for (int i = 0; i < tileImages.Length; i++)
			{
				// Blank layers get no sub-tiles, which leaves null cells in the grid for that
				// layer index.
				if (tileImages[i].IsBlank)
				{
					lock (tileImages[i].Image)
					{
						blankBasemaps[i] = true;
						tileImages[i].Image.Dispose();
					}
				}
				else
				{
					for (int x = 0; x < TilesPerSuperTile; x++)
						for (int y = 0; y < TilesPerSuperTile; y++)
							subTiles[x, y, i] = new SubTile(x, y, BasemapLayer.FromIndex(i), GetTileImage);
				}
			}
			return subTiles;
		}

		public override int GetBasemapLayerCount()
		{
			lock (this)
			{
				if (isDisposed)
					return 0;
				return tileImages.Length;
			}
		}

		protected override void Dispose(bool disposing)
		{
			lock (this)
			{
				if (!isDisposed)
				{
					if (disposing)
					{
						for (int i = 0; i < tileImages.Length; i++)
						{
							if (!blankBasemaps[i])
							{
								lock (tileImages[i].Image)
								{
									tileImages[i].Image.Dispose();
								}
							}
						}
						isDisposed = true;
					}
				}
			}
			base.Dispose(disposing);
		}

		// ReSharper disable RedundantEmptyFinalizer
		~RasterSuperTile()
		{
			Dispose(false);
		}

		protected void CreateImages(MapStyle style)
		{
  
				// A RenderedMap or a style with no parameters gives a single layer from GetMap.
				// Otherwise each individual map of the RasterMap becomes a layer, with its bitmap
				// copied and its blank flag kept.
				if (Map is RenderedMap ||
				    (style != null && style.ParameterCount == 0))
				{
					tileImages = new ImageTile[1]{new ImageTile(ImageFactory.CreateBitmap(Map.GetMap()))};
				}
				else
				{
					tileImages =
						ArrayUtils.ConvertAll((Map.MapObject as RasterMap).GetIndividualMaps(),
											  delegate(ImageTile ri)
											  {
												  return new ImageTile(ImageFactory.CreateBitmap(ri.Image),
																		 ri.IsBlank);
											  });
				}

		}
	}
}
