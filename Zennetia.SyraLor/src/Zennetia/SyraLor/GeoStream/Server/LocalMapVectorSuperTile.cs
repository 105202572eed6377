/*
 * Produces a super tile made of a single vector image. DoRender applies the style and fetches that
 * image from the map's TileMapRenderer. The one sub-tile returns the same image for every request.
 * The super tile owns the image and releases it in Dispose.
 */
using System;
using NativeInterop;
using Zennetia.SyraLor.Util;

namespace Zennetia.SyraLor.GeoStream.Server
{
	
	public class LocalMapVectorSuperTile : SuperTile
	{
		protected ITileImage Image;
		private bool isDisposed;

		public LocalMapVectorSuperTile(SuperTileParams superParams, MapType mapType, IMapRenderer renderer, TileCacheSettings cacheSettings) :
			base(superParams, mapType, renderer, cacheSettings)
		{
		}
		
		protected LocalMapVectorSuperTile()
		{
			
		}
		
		protected LocalMapVectorSuperTile(SuperTileParams superParams, TileCacheSettings cacheSettings)
            : base(superParams, cacheSettings)
		{
		}
		
		protected override SubTile[,,] GenerateSubTiles()
		{
			// One cell at [0,0,0] on layer 0, matching GetBasemapLayerCount returning 1.
			var subTiles = new SubTile[1, 1, 1];
			subTiles[0,0,0] = new SubTile(0, 0, BasemapLayer.FromIndex(0), GetTileImage);
			return subTiles;
		}
		
		protected virtual void CreateImages(MapStyle style)
		{
			var map = Map.MapObject as TileMapRenderer;
			                       
			// Passes 1024 and the configured layer index, with a second argument of 0 at zoom 1
			// and 50 at any other zoom.
			Image = map.GetTile(1024, Params.Zoom == 1 ? 0 : 50, Params.LayerIndex);
		}
		public override int GetBasemapLayerCount()
		{
			return 1;
		}

		protected override void DoRender(MapStyle style)
		{
			// Style parameters are added before the timed block, so their cost is not part of the
			// compose statistic.
			AddStyleParameters();
			Timing.Measure(() =>
									{
										Map.Style = style;
										CreateImages(style);
										Map.Dispose();

										var disposable = _renderer as IDisposable;
										if (disposable != null)
											disposable.Dispose();
									},
								  ts => StatsRecorder.RecordTileCompose(ts));
		}

		protected override ITileImage GetBlankTile()
		{
			return new VectorImage();
		}

		/// <summary>
		/// Ignores coordinates and layer and returns the one shared instance, which Dispose later
		/// releases.
		/// </summary>
		private ITileImage GetTileImage(int tileX, int tileY, BasemapLayer layer)
		{
			return Image;
		}
		protected override void Dispose(bool disposing)
		{
			lock (this)
			{
				if (!isDisposed)
				{
					// Only an explicit Dispose releases Image; the finalizer passes false and
					// leaves it alone, while base.Dispose runs in both cases.
					if (disposing)
					{
						if (Image != null)
							Image.Dispose();
						isDisposed = true;
					}
				}
			}
			base.Dispose(disposing);
		}
		
		// ReSharper disable RedundantEmptyFinalizer
		~LocalMapVectorSuperTile()
		{
			Dispose(false);
		}
	}
}
