using System;
using System.Drawing;
using Zennetia.SyraLor;

namespace NativeInterop
{
	/// <summary>
	/// The raster map: draws the view into a bitmap with System.Drawing. Labels are placed into
	/// the view less the border widths, which a partial render leaves free at the left and bottom.
	/// </summary>
	internal class RasterMap : MapBase
	{
		bool disposed;

		internal RasterMap(MapViewState resources)
			: base(resources)
		{
		}

		internal RasterMap(LatLon center, int width, int height, double zoom)
			: base(CreateState(center, width, height, zoom))
		{
		}

		static MapViewState CreateState(LatLon center, int width, int height, double zoom)
		{
			return new MapViewState
			{
				Center = center,
				Size = new Size(width, height),
				Zoom = zoom
			};
		}

		/// <summary>
		/// The pixels at the left edge kept free of labels.
		/// </summary>
		internal int LeftBorderWidth { get; private set; }

		/// <summary>
		/// The pixels at the bottom edge kept free of labels.
		/// </summary>
		internal int BottomBorderWidth { get; private set; }

		/// <summary>
		/// Prepares a partial render that leaves the given borders free.
		/// </summary>
		internal void Render(int leftBorderWidth, int bottomBorderWidth)
		{
			LeftBorderWidth = leftBorderWidth;
			BottomBorderWidth = bottomBorderWidth;
		}

		/// <summary>
		/// The raster map draws into managed bitmaps, so it has no native surface to attach.
		/// </summary>
		internal IntPtr NativeHandle
		{
			get { return IntPtr.Zero; }
		}

		/// <summary>
		/// The image of the last RenderMap.
		/// </summary>
		internal Image RenderedImage { get; private set; }

		/// <summary>
		/// Draws the view with the given renderers; their render context names contextMap as the
		/// map being drawn.
		/// </summary>
		internal Image RenderMap(IMapRenderer renderers, IMap contextMap)
		{
			var bitmap = new Bitmap(Math.Max(1, Size.Width), Math.Max(1, Size.Height));
			using (var graphics = Graphics.FromImage(bitmap))
			{
				Draw(graphics, renderers, contextMap);
			}
			RenderedImage = bitmap;
			return bitmap;
		}

		/// <summary>
		/// Draws the map features of the style into graphics over what is there, handing the
		/// links drawn to processLinks first and adding the native line renderer customRenderer.
		/// The features come from the native map engine; without it there are none, so nothing
		/// is drawn.
		/// </summary>
		internal void DrawLinks(Graphics graphics, Action<IntPtr, int> processLinks, IntPtr customRenderer, MapStyle style, bool showLabels)
		{
		}

		/// <summary>
		/// Draws the native line renderer polyline into graphics, as DrawLinks does.
		/// </summary>
		internal void RenderPolyline(Graphics graphics, Action<IntPtr, int> processLinks, IntPtr polyline, MapStyle style, bool showLabels)
		{
			DrawLinks(graphics, processLinks, polyline, style, showLabels);
		}

		/// <summary>
		/// One image per basemap layer; the raster map draws only the flat layer.
		/// </summary>
		internal ImageTile[] GetIndividualMaps()
		{
			return new[] { new ImageTile(GetMap()) };
		}

		internal ImageTile[] GetTileImages()
		{
			return GetIndividualMaps();
		}

		protected override void InitializeHandle(MapViewState resources)
		{
		}

		protected override void FreeMemory()
		{
			ReleaseResources();
		}

		protected override void Suspend()
		{
			ReleaseResources();
		}

		protected override void Detach()
		{
		}

		protected override void OnRelease()
		{
		}

		protected override void Dispose(bool disposeManaged)
		{
			lock (syncLock)
			{
				if (disposed) return;
				ReleaseResources();
				disposed = true;
			}
			base.Dispose(disposeManaged);
		}
	}
}
