using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using Zennetia.SyraLor;

namespace NativeInterop
{
	/// <summary>
	/// What every map object shares: the view state (center, zoom, size, style ...), the
	/// projection between screen pixels and latitude/longitude, and the drawing of the map with
	/// System.Drawing: the background, then the Renderer in each render mode it asks for.
	/// Zoom is the width of the map in fiftieths of a degree of longitude, so 18000 shows the
	/// whole world.
	/// </summary>
	internal abstract class MapBase : IMap, INotifyPropertyChanged, IDisposable
	{
		internal const double DegreesPerZoomUnit = 0.02;
		internal const double MilesPerDegree = 69.171;
		const double MetersPerMile = 1609.344;

		protected readonly object syncLock = new object();
		MapViewState viewSettings;
		IMapRenderer renderer;
		bool satellite;
		string satelliteLayerName;
		string[] layers;
		RenderMode layersRenderMode = RenderMode.PreMap;
		Point centerPixelOffset;
		LatLon projectionCentre = LatLon.Empty;
		bool busy;
		protected NativeMapHandle renderContext;
		protected TimeStatistics lastRenderResult;
		PropertyChangedEventHandler propertyChanged;

		protected MapBase()
			: this(new MapViewState())
		{
		}

		protected MapBase(MapViewState resources)
		{
			SetNativeMap(resources);
			InitializeHandle(resources);
		}

		#region View state

		internal MapViewState ViewSettings
		{
			get { return viewSettings; }
		}

		internal MapViewState NativeMapView
		{
			get { return viewSettings; }
		}

		/// <summary>
		/// Takes over another map object's view state, so center, zoom and size carry across.
		/// </summary>
		internal void SetNativeMap(MapViewState state)
		{
			if (viewSettings == state) return;
			if (viewSettings != null) viewSettings.PropertyChanged -= ViewPropertyChanged;
			viewSettings = state;
			viewSettings.PropertyChanged += ViewPropertyChanged;
		}

		void ViewPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged(e.PropertyName);
		}

		public LatLon Center
		{
			get { return viewSettings.Center; }
			set { viewSettings.Center = value; }
		}

		public double Heading
		{
			get { return viewSettings.Heading; }
			set { viewSettings.Heading = value; }
		}

		public double Zoom
		{
			get { return viewSettings.Zoom; }
			set { viewSettings.Zoom = value; }
		}

		public double MaxZoom
		{
			get { return viewSettings.MaxZoom; }
			set { viewSettings.MaxZoom = value; }
		}

		public double MinZoom
		{
			get { return viewSettings.MinZoom; }
			set { viewSettings.MinZoom = value; }
		}

		public Size Size
		{
			get { return viewSettings.Size; }
			set { viewSettings.Size = value; }
		}

		public MapPerspective Perspective
		{
			get { return viewSettings.Perspective; }
			set { viewSettings.Perspective = value; }
		}

		public MapQuality MapQuality
		{
			get { return viewSettings.MapQuality; }
			set { viewSettings.MapQuality = value; }
		}

		public bool Projected
		{
			get { return viewSettings.Projected; }
			set { viewSettings.Projected = value; }
		}

		public bool RenderLabels
		{
			get { return viewSettings.RenderLabels; }
			set { viewSettings.RenderLabels = value; }
		}

		public MapStyle Style
		{
			get { return viewSettings.Style; }
			set { viewSettings.Style = value; }
		}

		public string StyleName
		{
			get { return Style == null ? null : Style.Name; }
			set { Style = value == null ? null : MapStyleCache.LookupStyle(value); }
		}

		public int DisplayScale
		{
			get { return viewSettings.DisplayScale; }
			set { viewSettings.DisplayScale = value; }
		}

		/// <summary>
		/// The number of tiles a side of a super tile.
		/// </summary>
		internal int TilesPerSuperTile
		{
			get { return viewSettings.TilesPerSuperTile; }
			set { viewSettings.TilesPerSuperTile = value; }
		}

		/// <summary>
		/// The tile size in pixels.
		/// </summary>
		internal int TileSize
		{
			get { return viewSettings.TileSize; }
			set { viewSettings.TileSize = value; }
		}

		/// <summary>
		/// The index of the zoom level in ZoomLevels.
		/// </summary>
		internal int ZoomLevel
		{
			get { return viewSettings.ZoomLevel; }
			set { viewSettings.ZoomLevel = value; }
		}

		internal int[] ZoomLevels
		{
			get { return viewSettings.Zooms; }
			set { viewSettings.Zooms = value; }
		}

		/// <summary>
		/// The border in pixels drawn around a tile.
		/// </summary>
		internal int ClipBorderPixels
		{
			get { return viewSettings.ClipBorderPixels; }
			set { viewSettings.ClipBorderPixels = value; }
		}

		internal bool IsTiled
		{
			get { return viewSettings.IsTileMapper; }
			set { viewSettings.IsTileMapper = value; }
		}

		/// <summary>
		/// Whether the copyright is drawn.
		/// </summary>
		internal bool ShouldRenderCopyright { get; set; }

		/// <summary>
		/// Whether labels stay where they were placed while the map moves.
		/// </summary>
		internal bool StickyLabels { get; set; }

		/// <summary>
		/// Whether the map is drawn progressively.
		/// </summary>
		internal bool Progressive { get; set; }

		/// <summary>
		/// Warnings raised by the last drawing.
		/// </summary>
		internal string[] Warnings { get; private set; }

		public IMapRenderer Renderer
		{
			get { return renderer; }
			set { renderer = value; }
		}

		public bool Satellite
		{
			get { return satellite; }
			set { satellite = value; OnPropertyChanged("Satellite"); }
		}

		public string SatelliteLayerName
		{
			get { return satelliteLayerName; }
			set { satelliteLayerName = value; OnPropertyChanged("SatelliteLayerName"); }
		}

		public string[] Layers
		{
			get { return layers; }
			set { layers = value; OnPropertyChanged("Layers"); }
		}

		public RenderMode LayersRenderMode
		{
			get { return layersRenderMode; }
			set { layersRenderMode = value; }
		}

		public Point CenterPixelOffset
		{
			get { return centerPixelOffset; }
			set { centerPixelOffset = value; OnPropertyChanged("Center"); }
		}

		public LatLon ProjectionCentre
		{
			get { return projectionCentre; }
			set { projectionCentre = value; OnPropertyChanged("Center"); }
		}

		public TimeStatistics TimeStatistics
		{
			get { return lastRenderResult; }
		}

		public bool Busy
		{
			get { return busy; }
		}

		internal virtual bool IsAsyncEnabled { get; set; }

		public virtual bool IsProgressEnabled { get; set; }

		#endregion

		#region Scale

		/// <summary>
		/// The width of the map in miles, measured along the center's latitude.
		/// </summary>
		double MapWidthMiles
		{
			get { return Zoom * DegreesPerZoomUnit * MilesPerDegree * Math.Cos(MathUtil.ToRadians(Center.Lat)); }
		}

		public double PixelSizeMiles
		{
			get { return Size.Width == 0 ? 0 : MapWidthMiles / Size.Width; }
		}

		public double PixelSizeMeters
		{
			get { return PixelSizeMiles * MetersPerMile; }
		}

		/// <summary>
		/// The map width in miles times the display scale.
		/// </summary>
		public double MapScale
		{
			get { return MapWidthMiles * DisplayScale; }
		}

		#endregion

		#region Projection

		/// <summary>
		/// Spherical mercator: the view's center (ProjectionCentre when set) is drawn at the middle
		/// of the map moved by CenterPixelOffset, the map is Zoom * 0.02 degrees of longitude
		/// wide, and it is turned so that Heading (degrees clockwise from north) points up.
		/// </summary>
		void GetView(out double centerX, out double centerY, out double pixelsPerRadian, out double screenX, out double screenY, out double cos, out double sin)
		{
			var size = Size;
			LatLon center = projectionCentre.Equals(LatLon.Empty) ? Center : projectionCentre;
			double widthRadians = MathUtil.ToRadians(Zoom * DegreesPerZoomUnit);
			pixelsPerRadian = widthRadians <= 0 ? 0 : size.Width / widthRadians;
			centerX = MathUtil.ToRadians(center.Lon);
			centerY = MercatorY(center.Lat);
			screenX = size.Width / 2.0 + centerPixelOffset.X;
			screenY = size.Height / 2.0 + centerPixelOffset.Y;
			double heading = MathUtil.ToRadians(Heading);
			cos = Math.Cos(heading);
			sin = Math.Sin(heading);
		}

		static double MercatorY(double lat)
		{
			lat = Math.Max(-85.05112878, Math.Min(85.05112878, lat));
			return Math.Log(Math.Tan(Math.PI / 4 + MathUtil.ToRadians(lat) / 2));
		}

		public void LatLontoXY(out int x, out int y, LatLon loc)
		{
			double cx, cy, ppr, sx, sy, cos, sin;
			GetView(out cx, out cy, out ppr, out sx, out sy, out cos, out sin);
			double dx = (MathUtil.ToRadians(loc.Lon) - cx) * ppr;
			double dy = (cy - MercatorY(loc.Lat)) * ppr;
			// Turned so that the heading points up.
			x = (int)Math.Round(sx + dx * cos + dy * sin);
			y = (int)Math.Round(sy - dx * sin + dy * cos);
		}

		public LatLon XYtoLatLon(int x, int y)
		{
			double cx, cy, ppr, sx, sy, cos, sin;
			GetView(out cx, out cy, out ppr, out sx, out sy, out cos, out sin);
			if (ppr == 0) return projectionCentre.Equals(LatLon.Empty) ? Center : projectionCentre;
			double rx = x - sx, ry = y - sy;
			double dx = rx * cos - ry * sin;
			double dy = rx * sin + ry * cos;
			double lon = MathUtil.ToDegrees(cx + dx / ppr);
			double lat = MathUtil.ToDegrees(2 * Math.Atan(Math.Exp(cy - dy / ppr)) - Math.PI / 2);
			return new LatLon(lat, lon);
		}

		public BoundingBox GetBoundingBox()
		{
			return XYtoBoundingBox(0, 0, Size.Width, Size.Height);
		}

		public BoundingBox XYtoBoundingBox(int x1, int y1, int x2, int y2)
		{
			return new BoundingBox(new[]
			{
				XYtoLatLon(x1, y1), XYtoLatLon(x2, y1), XYtoLatLon(x1, y2), XYtoLatLon(x2, y2)
			});
		}

		public bool Contains(LatLon aPoint)
		{
			int x, y;
			LatLontoXY(out x, out y, aPoint);
			return x >= 0 && y >= 0 && x < Size.Width && y < Size.Height;
		}

		public void ZoomToBoundingBox(BoundingBox abox, int buffer)
		{
			LatLon center = Center;
			double zoom = Zoom;
			FitBoundingBox(abox, buffer, ref center, ref zoom);
			Center = center;
			Zoom = zoom;
		}

		public void ZoomToBoundingBox(BoundingBox abox, MapBuffer buffer)
		{
			ZoomToBoundingBox(abox, Math.Max(Math.Max(buffer.Left, buffer.Right), Math.Max(buffer.Top, buffer.Bottom)));
		}

		/// <summary>
		/// The center and zoom that show the box with at least buffer pixels to spare on each
		/// side, within MinZoom and MaxZoom.
		/// </summary>
		internal void FitBoundingBox(BoundingBox bbox, int buffer, ref LatLon center, ref double zoom)
		{
			var size = Size;
			int width = Math.Max(1, size.Width - 2 * buffer);
			int height = Math.Max(1, size.Height - 2 * buffer);
			LatLon sw = bbox.BottomLeft;
			LatLon ne = bbox.TopRight;
			center = new LatLon((sw.Lat + ne.Lat) / 2.0, (sw.Lon + ne.Lon) / 2.0);
			double widthDegrees = Math.Abs(ne.Lon - sw.Lon);
			double heightDegrees = Math.Abs(ne.Lat - sw.Lat);
			double needed = Math.Max(widthDegrees / width, heightDegrees / height) * size.Width / DegreesPerZoomUnit;
			zoom = Math.Max(MinZoom, Math.Min(MaxZoom, needed));
		}

		/// <summary>
		/// Centers the view on the given pixel of the current view, as a tile of a larger map is
		/// cut out of it.
		/// </summary>
		internal void SetTileOffset(int offsetX, int offsetY)
		{
			Center = XYtoLatLon(offsetX, offsetY);
		}

		#endregion

		#region Drawing

		/// <summary>
		/// Draws the map: the background, then the renderer in every render mode it asks for.
		/// </summary>
		public virtual Image GetMap()
		{
			busy = true;
			try
			{
				var bitmap = new Bitmap(Math.Max(1, Size.Width), Math.Max(1, Size.Height));
				using (var graphics = Graphics.FromImage(bitmap))
				{
					Draw(graphics);
				}
				return bitmap;
			}
			finally
			{
				busy = false;
			}
		}

		public virtual Image GetMap(bool isAsync, MapProgress progressDelegate, out bool done)
		{
			var image = GetMap();
			done = true;
			if (progressDelegate != null) progressDelegate(this, true);
			return image;
		}

		/// <summary>
		/// Draws the view into graphics.
		/// </summary>
		internal void Draw(Graphics graphics)
		{
			Draw(graphics, renderer, this);
		}

		/// <summary>
		/// Draws the view with the given renderer, whose render context names contextMap as the
		/// map being drawn.
		/// </summary>
		internal void Draw(Graphics graphics, IMapRenderer mapRenderer, IMap contextMap)
		{
			graphics.SmoothingMode = MapQuality >= MapQuality.Good ? SmoothingMode.AntiAlias : SmoothingMode.HighSpeed;
			graphics.Clear(Color.FromArgb(242, 239, 233));
			if (mapRenderer == null) return;
			using (RenderContext rc = new GdiRenderContext(contextMap))
			{
				foreach (RenderMode mode in new[] { RenderMode.PreMap, RenderMode.PreLabelling, RenderMode.Labelling, RenderMode.PostLabelling })
				{
					if ((mapRenderer.RequiredRendermodes & mode) == 0) continue;
					rc.Mode = mode;
					mapRenderer.Render(graphics, rc);
				}
			}
		}

		public void CancelAsync()
		{
		}

		public bool SetProperty(string name, object prop_value)
		{
			var property = GetType().GetProperty(name);
			if (property == null || !property.CanWrite) return false;
			property.SetValue(this, prop_value, null);
			return true;
		}

		/// <summary>
		/// Tells listeners that the view changed, so that tile sizes and zooms are worked out
		/// again.
		/// </summary>
		internal void OnViewChanged()
		{
			OnPropertyChanged("Zoom");
		}

		#endregion

		#region Resources

		protected abstract void InitializeHandle(MapViewState resources);
		protected abstract void FreeMemory();
		protected abstract void Suspend();
		protected abstract void Detach();
		protected abstract void OnRelease();

		protected void ReleaseResources()
		{
			if (renderContext != null)
			{
				renderContext.Dispose();
				renderContext = null;
			}
		}

		protected void ReleaseHandle(INativeHandleHolder handle, bool dispose)
		{
			if (handle == null) return;
			handle.Release(false);
			if (dispose) OnRelease();
		}

		protected void UpdateVectorLabelEngineScreenPosition()
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposeManaged)
		{
			if (disposeManaged && viewSettings != null)
				viewSettings.PropertyChanged -= ViewPropertyChanged;
		}

		#endregion

		public event PropertyChangedEventHandler PropertyChanged
		{
			add { propertyChanged += value; }
			remove { propertyChanged -= value; }
		}

		protected void OnPropertyChanged(string name)
		{
			var handler = propertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(name));
		}
	}
}
