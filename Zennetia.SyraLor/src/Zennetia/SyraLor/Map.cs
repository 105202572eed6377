using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Internal;
using NativeInterop;

namespace Zennetia.SyraLor
{ 
	public class Map : IMap, IDisposable, INotifyPropertyChanged
	{
		#region Members

		Repository rep = null;
		
		Type _localType = null; // System.Type of the map object last returned by MapObject.
		MapBase _local = null; // Raster or vector map, depending on the state.
		BasemapMap _intl = null; // The basemap map object.


		#region Delegates

		IMapRenderer renderer = null;
		double oldZoom = 0;
		LatLon oldCenter = LatLon.Empty;
		Size oldSize = Size.Empty;

		MapChangedEventHandler zoomChanged;
		MapChangedEventHandler centerChanged;
		MapChangedEventHandler sizeChanged;

		PropertyChangedEventHandler propertyChanged;
		#endregion
		#endregion

		#region Constructors

		public Map()
		{
			// A default MapViewState is used, with its own IsVector setting deciding between
			// raster and vector.
			this.CoreInitialisation(new MapViewState());
		}

		public Map(LatLon Center, int Width, int Height, double Zoom)
			: this(Center, Width, Height, Zoom, false)
		{

		}


		/// <summary>
		/// Builds one shared view state from the arguments. The public constructor always passes
		/// false, so public callers get a raster map.
		/// </summary>
		internal Map(LatLon Center, int Width, int Height, double Zoom, bool Vector)
		{
			MapViewState m = new MapViewState();
			m.Center = Center;
			m.Size = new Size(Width, Height);
			m.Zoom = Zoom;
			m.IsVector = Vector;
			this.CoreInitialisation(m);
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the basemap layer for this object
		/// </summary>
		internal BasemapLayer BasemapLayer
		{
			// Always the basemap object, independent of the active object.
			get { return _intl.BasemapLayer; }
			set { _intl.BasemapLayer = value; }
		}

		/// <summary>
		/// Property indicating if the map is busy rendering
		/// </summary>
		public bool Busy
		{
			get
			{
				return MapObject.Busy;
			}
		}

		/// <summary>
		/// Gets or sets the Centre of the Map
		/// </summary>
		public LatLon Center
		{
			get
			{
				return MapObject.Center;
			}

			set
			{
				// Uses EqualsNoZ, so the setter writes only when that comparison finds the values
				// different.
				if (!MapObject.Center.EqualsNoZ(value))
				{
					MapObject.Center = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the map's Heading
		/// </summary>
		public double Heading
		{
			get
			{
				return MapObject.Heading;
			}

			set
			{
				// Unchanged values are not written, so the underlying object receives no redundant
				// set.
				if (MapObject.Heading != value)
				{
					MapObject.Heading = value;
				}
			}
		}

		internal RasterMap LocalMap
		{
			get
			{
				// Only the raster object has this type. A map built with Vector set to true always
				// throws here.
				RasterMap returnValue = ((object)_local) as RasterMap;
				if (returnValue == null)
					throw new InvalidOperationException("LocalMap (Raster Map) not available.");
				return returnValue;
			}
		}

		internal MapBase MapObject
		{
			get
			{
				// Picks the active map object. A GeoStreamRepository makes the basemap object
				// active; any other repository makes the raster or vector object active.
				MapBase l = _local;
				MapBase i = _intl;
				if (this.MapRepository as GeoStreamRepository != null)
				{
					l = _intl;
					i = _local;
				}
				// When the active object's type differs from the one last returned, the newly
				// active object takes over the other object's NativeMapView, so centre, zoom and
				// size carry across the switch. On the first call there is no previous view to
				// hand over, so only the type is recorded.
				if (this._localType != l.GetType())
				{
					if (this._localType != null)
					{
						l.SetNativeMap(i.NativeMapView);
					}
					this._localType = l.GetType();
				}
				return l;
			}
		}


		[Unobfuscated]
        internal bool ShouldRenderCopyright
		{
			get
			{
				return MapObject.ShouldRenderCopyright;
			}

			set
			{
				MapObject.ShouldRenderCopyright = value;
			}
		}

		/// <summary>
		/// Gets or sets the MapQuality
		/// </summary>
		public MapQuality MapQuality
		{
			get
			{
				return MapObject.MapQuality;
			}

			set
			{
				if (MapObject.MapQuality != value)
				{
					MapObject.MapQuality = value;
				}
			}
		}


		/// <summary>
		/// Gets and sets the Repository for this map.
		/// </summary>
		/// <remarks>If it is not specified it will use the Repository.CurrentThreadRepository</remarks>
		public Repository MapRepository
		{
			get
			{
				// With no repository set, the getter reads the thread's current repository on
				// every call. The active map object in MapObject can change when that thread value
				// changes.
				if (rep == null)
				{
					return Repository.CurrentThreadRepository;
				}

				return rep;
			}

			set
			{
				// Compares references, so PropertyChanged is raised only for a different instance.
				// Setting null after a value also raises it and falls back to the thread
				// repository.
				if ((object)rep != (object)value)
				{
					rep = value;
					OnPropertyChanged("MapRepository");
				}
			}
		}


		internal MapViewState State
		{
			get { return MapObject.NativeMapView; }
		}


		/// <summary>
		/// The maximum zoom level for the map.
		/// </summary>
		public double MaxZoom
		{
			get
			{
				return MapObject.MaxZoom;
			}

			set
			{
				if (MapObject.MaxZoom != value)
				{
					MapObject.MaxZoom = value;
				}
			}
		}

		/// <summary>
		/// The minimum zoom level for the map.
		/// </summary>
		public double MinZoom
		{
			get
			{
				return MapObject.MinZoom;
			}

			set
			{
				if (MapObject.MinZoom != value)
				{
					MapObject.MinZoom = value;
				}
			}
		}


		/// <summary>
		/// Gets and sets the map's Perspective
		/// </summary>
		public MapPerspective Perspective
		{
			get
			{
				return MapObject.Perspective;
			}

			set
			{
				MapObject.Perspective = value;
			}
		}


		/// <summary>
		/// Gets the size in metres of each pixel of the Map rendered.
		/// </summary>
		public double PixelSizeMeters
		{
			get
			{
				return MapObject.PixelSizeMeters;
			}
		}

		/// <summary>
		/// Gets the size in miles of each pixel of the Map rendered.
		/// </summary>
		public double PixelSizeMiles
		{
			get
			{
				return MapObject.PixelSizeMiles;
			}
		}


        /// <summary>
        /// Gets the Scale of the current map displayed.
        /// </summary>
        public double MapScale
        {
            get
            {
                return this.MapObject.MapScale;
            }
        }

		internal bool Progressive
		{
			get
			{
				return MapObject.Progressive;
			}

			set
			{
				if (MapObject.Progressive != value)
				{
					MapObject.Progressive = value;
				}
			}
		}
		/// <summary>
		/// Sets the sticky label property on the map on or off.
		/// </summary>        
		public bool StickyLabels
		{
			get
			{
				return MapObject.StickyLabels;
			}

			set
			{
				MapObject.StickyLabels = value;
			}
		}


		/// <summary>
		/// Gets or sets whether the map will be projected.
		/// </summary>
		public bool Projected
		{
			get
			{
				return MapObject.Projected;
			}
			set
			{
				MapObject.Projected = value;
			}
		}


		/// <summary>
		/// Gets and sets the Renderer to use for this map.
		/// </summary>
		public IMapRenderer Renderer
		{
			get
			{
				return renderer;
			}

			set
			{
				renderer = value;
				// The renderer is pushed to both objects, so it stays in effect when MapObject
				// switches between them.
				_intl.Renderer = value;
				_local.Renderer = value;
			}
		}


		/// <summary>
		/// Gets or sets whether the Map is displaying in Satellite View.
		/// </summary>
		public bool Satellite
		{
			get
			{
				return MapObject.Satellite;
			}

			set
			{
				// The licence check runs before the equality test. Enabling satellite view
				// therefore needs the licence even when it is already on, and turning it off never
				// checks.
				if (value) SyraLorLicense.RequireSatelliteImagery();
				if (MapObject.Satellite != value)
				{
					MapObject.Satellite = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the Satellite Layer name. 
		/// </summary>
		public string SatelliteLayerName
		{
			get
			{
				return MapObject.SatelliteLayerName;
			}

			set
			{
				// Clearing the name with null or an empty string needs no satellite licence.
				if ((!String.IsNullOrEmpty(value))) SyraLorLicense.RequireSatelliteImagery();
				if (MapObject.SatelliteLayerName != value)
				{
					MapObject.SatelliteLayerName = value;
				}
			}
		}


		/// <summary>
		/// Gets and sets the layers to enable.
		/// </summary>
		public string[] Layers
		{
			get
			{
				return MapObject.Layers;
			}

			set
			{
				MapObject.Layers = value;
			}
		}

		/// <summary>
		/// Gets and sets the Layer RenderMode.
		/// </summary>
		public RenderMode LayersRenderMode
		{
			get
			{
				return MapObject.LayersRenderMode;
			}

			set
			{
				MapObject.LayersRenderMode = value;
			}
		}


		/// <summary>
		/// Gets or sets the map size. 
		/// </summary>
		public Size Size
		{
			get
			{
				return MapObject.Size;
			}

			set
			{
				if (!MapObject.Size.Equals(value))
				{
					MapObject.Size = value;
				}
			}
		}

		/// <summary>
		/// gets or sets the map style.
		/// </summary>
		public MapStyle Style
		{
			get
			{
				return MapObject.Style;
			}

			set
			{
				if (MapObject.Style != value)
				{
					MapObject.Style = value;
				}
			}
		}


		/// <summary>
		/// Get and set the map style name.
		/// </summary>
		public string StyleName
		{
			get
			{
				return MapObject.StyleName;
			}

			set
			{
				if (MapObject.StyleName != value)
				{
					MapObject.StyleName = value;
				}
			}
		}

		/// <summary>
		/// When setting to false, no labels on the map will be rendered.
		/// </summary>
		public bool RenderLabels
		{
			get
			{
				return MapObject.RenderLabels;
			}

			set
			{
				MapObject.RenderLabels = value;
			}
		}


		/// <summary>
		/// Returns an array of error strings if any warnings have been raised during the rendering of the map.
		/// </summary>
		public string[] Warnings
		{
			get
			{
				return MapObject.Warnings;
			}
		}


		/// <summary>
		/// Gets or sets the Zoom level.
		/// </summary>
		public double Zoom
		{
			get
			{
				return MapObject.Zoom;
			}

			set
			{
				if (MapObject.Zoom != value)
				{
					MapObject.Zoom = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the map display scale
		/// </summary>
		public int DisplayScale
		{
			get
			{
				return MapObject.DisplayScale;
			}

			set
			{
				if (MapObject.DisplayScale != value)
				{
					MapObject.DisplayScale = value;
				}
			}
		}


		/// <summary>
		/// Offset from the map center
		/// </summary>
		public Point CenterPixelOffset
		{
			get
			{
				// This reads _local directly rather than MapObject, so it affects the raster or
				// vector object even while the basemap object is active.
				return _local.CenterPixelOffset;
			}
			set
			{
				_local.CenterPixelOffset = value;
			}
		}


		/// <summary>
		/// Pseudo center specifically for projection users
		/// </summary>
		public LatLon ProjectionCentre
		{
			get
			{
				// Like CenterPixelOffset, this always goes to _local, whichever object is active.
				return this._local.ProjectionCentre;
			}
			set
			{
				this._local.ProjectionCentre = value;
			}
		}


		/// <summary>
		/// Gets the TimeStatistics for this rendered map.
		/// </summary>
		public TimeStatistics TimeStatistics
		{
			get
			{
				return this._local.TimeStatistics;
			}
		}


		/// <summary>
		/// Gets or Sets the TilePerSuperTile Size.
		/// </summary>
		public int TilePerSuperTile
		{
			get
			{
				return MapObject.TilesPerSuperTile;
			}
			set
			{
				if (MapObject.TilesPerSuperTile != value)
				{
					MapObject.TilesPerSuperTile = value;
				}
			}
		}


		/// <summary>
		/// Gets or sets the Tile Size.
		/// </summary>
		public int TileSize
		{
			get
			{
				return MapObject.TileSize;
			}
			set
			{
				// Written to both objects so the value survives a switch of the active object. The
				// getter reads only the active one.
				if (_local.TileSize != value)
				{
					_local.TileSize = value;
				}
				if (_intl.TileSize != value)
				{
					_intl.TileSize = value;
				}
			}
		}


		[Unobfuscated]
		internal void RecalculateTileSizeAndZooms()
		{
			MapObject.OnViewChanged();
		}


		/// <summary>
		/// Gets or sets the zoom levels available for 
		/// the current projection.
		/// </summary>
		public int[] Zooms
		{
			get
			{
				return MapObject.ZoomLevels;
			}
			set
			{
				// Set on both objects for the same reason as TileSize. The comparison is by array
				// reference, not by content.
				if (_local.ZoomLevels != value)
				{
					_local.ZoomLevels = value;
				}
				if (_intl.ZoomLevels != value)
				{
					_intl.ZoomLevels = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the index of the Zoom level being used. 
		/// </summary>
		public int ZoomLevel
		{
			get
			{
				return MapObject.ZoomLevel;
			}
			set
			{
				if (MapObject.ZoomLevel != value)
				{
					MapObject.ZoomLevel = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the padding applied to each tile rendered when a renderer renders.
		/// </summary>
		public uint PaddingSize
		{
			get
			{
				// Always the basemap object, whichever object is active.
				return this._intl.PaddingSize;
			}
			set
			{
				this._intl.PaddingSize = value;
			}
		}
		#endregion

		#region Events

		/// <summary>
		/// Occurs when the zoom property changes.
		/// </summary>
		public event MapChangedEventHandler ZoomChanged
		{
			add { zoomChanged = (MapChangedEventHandler)Delegate.Combine(zoomChanged, value); }
			remove { zoomChanged = (MapChangedEventHandler)Delegate.Remove(zoomChanged, value); }
		}

		/// <summary>
		/// Occurs when the center property changes.
		/// </summary>
		public event MapChangedEventHandler CenterChanged
		{
			add { centerChanged = (MapChangedEventHandler)Delegate.Combine(centerChanged, value); }
			remove { centerChanged = (MapChangedEventHandler)Delegate.Remove(centerChanged, value); }
		}

		/// <summary>
		/// Occurs when the size property changes.
		/// </summary>
		public event MapChangedEventHandler SizeChanged
		{
			add { sizeChanged = (MapChangedEventHandler)Delegate.Combine(sizeChanged, value); }
			remove { sizeChanged = (MapChangedEventHandler)Delegate.Remove(sizeChanged, value); }
		}

		#endregion
		#region Methods

		/// <summary>
		/// Creates the underlying map objects and subscribes to their property changes.
		/// </summary>
		private void CoreInitialisation(MapViewState state)
		{
			// Both map objects share this one state instance, and projection is always switched on
			// here, whatever the caller set.
			state.Projected = true;
			// IsVector is read once, at construction. The type of _local is fixed from then on, so
			// changing the flag later never swaps the object.
			if (state.IsVector)
			{
				_local = new TileMapRenderer(state);
			}
			else
			{
				_local = new RasterMap(state);
			}
			_intl = new BasemapMap(state);
			// Both objects are subscribed, so change events reach this facade whichever one is
			// active.
			_local.PropertyChanged += new PropertyChangedEventHandler(MapPropertyChanged);
			_intl.PropertyChanged += new PropertyChangedEventHandler(MapPropertyChanged);
		}

		/// <summary>
		/// Map property has changed.
		/// </summary>
		void MapPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The stored old value is only updated when a handler is attached. The old value
			// reported is therefore the value at the last raised event. The first event reports
			// the initial defaults: LatLon.Empty, zoom 0 or Size.Empty.
			if (e.PropertyName.Equals("Center") && centerChanged != null)
			{
				centerChanged(this, new MapChangedEventArgs(e.PropertyName, oldCenter, MapObject.Center));
				oldCenter = MapObject.Center;
			}

			if (e.PropertyName.Equals("Zoom") && zoomChanged != null)
			{
				zoomChanged(this, new MapChangedEventArgs(e.PropertyName, oldZoom, MapObject.Zoom));
				oldZoom = MapObject.Zoom;
			}

			if (e.PropertyName.Equals("Size") && sizeChanged != null)
			{
				sizeChanged(this, new MapChangedEventArgs(e.PropertyName, oldSize, MapObject.Size));
				oldSize = MapObject.Size;
			}

			// Every change from either object is forwarded to PropertyChanged, including Center,
			// Zoom and Size.
			OnPropertyChanged(e);
		}

		/// <summary>
		/// Returns a System.Drawing.Image of the map.
		/// </summary>
		public virtual Image GetMap()
		{
			// The current thread's repository is swapped for this map's repository during
			// rendering, then put back. Other code on the thread then keeps its own repository
			// after the call.
			Repository CurrentRep = Repository.CurrentThreadRepository;
			Repository.CurrentThreadRepository = MapRepository;
			Image returnVal = MapObject.GetMap();
			Repository.CurrentThreadRepository = CurrentRep;
			return returnVal;
		}


		public Image GetMap(bool isAsync, MapProgress progressDelegate, out bool done)
		{
			return MapObject.GetMap(isAsync, progressDelegate, out done);
		}

		/// <summary>
		/// This is a dumb version of get Map, it will simply return the base layer
		/// </summary>
		/// <param name="progressDelegate">Progress call back delegate  accepts an int</param>
		/// <param name="done">tells you are we done yet?</param>
		/// <returns>Image raw base layer rendering</returns>
		internal Image GetBasemapMap(IMap parent, MapProgress progressDelegate, out bool done, bool basemapOnly)
		{
			// Always renders through the basemap object, bypassing the MapObject selection.
			return _intl.GetBasemapMap(parent, progressDelegate, out done, basemapOnly);
		}

		/// <summary>
		/// Cancels this maps rendering operation
		/// </summary>
		public void CancelAsync()
		{
			MapObject.CancelAsync();
		}

		/// <summary>
		/// Translates lat/long coordinates to screen (map) coordinates
		/// </summary>
		/// <param name="x">Screen X coordinate</param>
		/// <param name="y">Screen Y coordinate</param>
		/// <param name="loc">Lat/long location</param>
		public void LatLontoXY(out int x, out int y, LatLon loc)
		{
			MapObject.LatLontoXY(out x, out y, loc);
		}

		/// <summary>
		/// Translates screen (map) coordinates to real world coordinates.
		/// </summary>
		public LatLon XYtoLatLon(int x, int y)
		{
			return MapObject.XYtoLatLon(x, y);
		}

		/// <summary>
		/// Gets the BoundingBox encasing the map area
		/// </summary>
		public BoundingBox GetBoundingBox()
		{
			return MapObject.GetBoundingBox();
		}

		/// <summary>
		/// Converts an XY area in the map (such as a selection) to a BoundingBox
		/// </summary>
		public BoundingBox XYtoBoundingBox(int x1, int y1, int x2, int y2)
		{
			return MapObject.XYtoBoundingBox(x1, y1, x2, y2);
		}

		/// <summary>
		/// Determines if the specified point/latlong is contained within the map.
		/// </summary>
		/// <param name="aPoint">Lat/long to test</param>
		/// <returns>True if the point is within the map area.</returns>
		public bool Contains(LatLon aPoint)
		{
			return MapObject.Contains(aPoint);
		}


		/// <summary>
		/// Zooms the map visibility window to the boundingbox specified
		/// </summary>
		/// <param name="abox">BoundingBox</param>
		public void ZoomToBoundingBox(BoundingBox abox, int buffer)
		{
			// The buffer is passed through unchanged to the active map object.
			MapObject.ZoomToBoundingBox(abox, buffer);
		}

		/// <summary>
		/// Zooms the map visibility window to the boundingbox specified
		/// </summary>
		public void ZoomToBoundingBox(BoundingBox abox, MapBuffer buffer)
		{
			MapObject.ZoomToBoundingBox(abox, buffer);
		}

		/// <summary>
		/// Computes the centre and zoom that fit the box without changing the view. The results
		/// come back through the ref arguments.
		/// </summary>
		internal void FitBoundingBoxToView(BoundingBox bbox, int buffer, ref LatLon center, ref double zoom)
		{
			MapObject.FitBoundingBox(bbox, buffer, ref center, ref zoom);
		}


		internal int ClipBorderPixels
		{
			get
			{
				return MapObject.ClipBorderPixels;
			}
			set
			{
				MapObject.ClipBorderPixels = value;
			}
		}

		internal bool IsTileMapper
		{
			get
			{
				return MapObject.IsTiled;
			}
			set
			{
				MapObject.IsTiled = value;
			}
		}

		/// <summary>
		/// generic setter for ugly stuff
		/// </summary>
		public bool SetProperty(string name, object prop_value)
		{
			return MapObject.SetProperty(name, prop_value);
		}
		#endregion
		#region IDisposable Members

		private void DisposeImpl(bool disposing)
		{
			// Both map objects are disposed only on an explicit Dispose. The finalizer path
			// touches no managed objects, since they may already have been finalized.
			if (disposing)
			{
				_local.Dispose();
				_intl.Dispose();
			}
		}

		public void Dispose()
		{
			DisposeImpl(true);
			// The finalizer has nothing left to do after Dispose, so it is suppressed.
			GC.SuppressFinalize(this);
		}

		~Map()
		{
			DisposeImpl(false);
		}

		#endregion

		#region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged
		{
			add { propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(propertyChanged, value); }
			remove { propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(propertyChanged, value); }
		}
		private void OnPropertyChanged(string name)
		{
			// Skips allocating event args when nobody is listening.
			if (propertyChanged != null)
			{
				OnPropertyChanged(new PropertyChangedEventArgs(name));
			}
		}

		private void OnPropertyChanged( PropertyChangedEventArgs e)
		{
			// The delegate is copied to a local first, so a handler removed between the null test
			// and the call cannot leave a null to invoke.
			PropertyChangedEventHandler changed = propertyChanged;
			if (changed != null)
			{
				changed(this, e);
			}
		}
		#endregion

		/// <summary>
		/// Forwarded to the active object's SetTileOffset.
		/// </summary>
		internal void SetViewportOffset(int offsetX, int offsetY)
		{
			MapObject.SetTileOffset(offsetX, offsetY);
		}
	}
}
