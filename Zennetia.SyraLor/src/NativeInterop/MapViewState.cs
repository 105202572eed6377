/*
 * Holds the settings of one map view (centre, zoom bounds, size, perspective, style, tile
 * settings) and raises PropertyChanged when a notifying setter actually changes a value. Most
 * setters compare first and stay silent on no-op writes. The zoom setters keep MinZoom ≤ Zoom ≤
 * MaxZoom within ZoomFloor and ZoomCeiling. The copy constructor makes a deep copy with no
 * subscribers, while Clone makes a shallow one. Equals compares the rendering-relevant fields,
 * treating a null style as the default style.
 */
namespace NativeInterop
{
	internal class MapViewState : System.ComponentModel.INotifyPropertyChanged
	{
		internal const double ZoomCeiling = 18000d;

		internal const double ZoomFloor = 0.001;

		internal const int DefaultClipBorderPixels = 50;

		internal const int DefaultTilesPerSuperTile = 4;

		private PreciseLatLon center;

		private Zennetia.SyraLor.MapPerspective perspective;

		private Zennetia.SyraLor.MapQuality mapQuality;

		private Zennetia.SyraLor.MapStyle style;

		private System.Drawing.Size size;

		private bool projected;

		private bool renderLabels;

		private bool auxiliaryFlag;

		private double heading;

		private double maxZoom;

		private double minZoom;

		private double zoom;

		private string key;

		private int displayScale;

		private System.Collections.Generic.Dictionary<string, float> mapStyleParameters;

		private int repositoryHash;

		private bool isTileMapper;

		private int clipBorderPixels;

		private int zoomLevel;

		private int tilesPerSuperTile;

		private int tileSize;

		private int[] zooms;

		private bool isVector;

		private System.ComponentModel.PropertyChangedEventHandler propertyChanged;

		/// <summary>
		/// Sets maxZoom and minZoom before zoom because zoom is read from the MaxZoom getter; with
		/// the order swapped, zoom would start at 0 instead of 18000. style and key stay null, and
		/// zooms shares the static LegacyZoomLevels array rather than copying it.
		/// </summary>
		internal MapViewState()
		{
			maxZoom = ZoomCeiling;
			minZoom = ZoomFloor;
			zoom = MaxZoom;
			mapQuality = Zennetia.SyraLor.MapQuality.Perfect;
			perspective = Zennetia.SyraLor.MapPerspective.TwoD;
			renderLabels = true;
			center = new PreciseLatLon(40d, -99d);
			size = new System.Drawing.Size(100, 100);
			displayScale = 1;
			mapStyleParameters = null;
			repositoryHash = 0;
			isTileMapper = false;
			clipBorderPixels = DefaultClipBorderPixels;
			zooms = LegacyZoomLevels;
			tileSize = 0;
			zoomLevel = 0;
			tilesPerSuperTile = DefaultTilesPerSuperTile;
		}

		/// <summary>
		/// Deep copy: the centre, size, style parameters and zooms array are all new objects, so
		/// changing them on one instance does not affect the other. propertyChanged is not copied,
		/// so the new instance starts with no subscribers. other.zooms must not be null here, or
		/// Clone() throws.
		/// </summary>
		internal MapViewState(MapViewState other)
		{
			center = new PreciseLatLon(other.center);
			perspective = other.perspective;
			mapQuality = other.mapQuality;
			style = other.style;
			size = new System.Drawing.Size(other.size.Width, other.Size.Height);
			projected = other.projected;
			renderLabels = other.renderLabels;
			auxiliaryFlag = other.auxiliaryFlag;
			heading = other.heading;
			maxZoom = other.maxZoom;
			minZoom = other.minZoom;
			zoom = other.zoom;
			key = other.key;
			displayScale = other.displayScale;
			mapStyleParameters = CopyParameters(other.mapStyleParameters);
			repositoryHash = other.repositoryHash;
			isTileMapper = other.isTileMapper;
			clipBorderPixels = other.clipBorderPixels;
			tileSize = other.tileSize;
			tilesPerSuperTile = other.tilesPerSuperTile;
			zooms = other.zooms.Clone() as int[];
			zoomLevel = other.zoomLevel;
			isVector = other.isVector;
		}

		internal static readonly int[] LegacyZoomLevels = Zennetia.SyraLor.MappingConstants.LegacyZoomLevels;

		internal static readonly int[] GeoStreamZoomLevels = Zennetia.SyraLor.MappingConstants.GeoStreamPreferredZoomLevels;

		/// <summary>
		/// MapStyleParameters, RepositoryHash, IsTileMapper and ClipBorderPixels are plain
		/// accessors that never raise PropertyChanged.
		/// </summary>
		internal System.Collections.Generic.Dictionary<string, float> MapStyleParameters
		{
			get
			{
				return mapStyleParameters;
			}
			set
			{
				mapStyleParameters = value;
			}
		}

		internal int RepositoryHash
		{
			get
			{
				return repositoryHash;
			}
			set
			{
				repositoryHash = value;
			}
		}

		internal bool IsTileMapper
		{
			get
			{
				return isTileMapper;
			}
			set
			{
				isTileMapper = value;
			}
		}

		internal int ClipBorderPixels
		{
			get
			{
				return clipBorderPixels;
			}
			set
			{
				clipBorderPixels = value;
			}
		}

		/// <summary>
		/// Reads and writes go through HighPrecisionCenter, so both properties share one field and
		/// one change notification.
		/// </summary>
		internal Zennetia.SyraLor.LatLon Center
		{
			get
			{
				return HighPrecisionCenter.LatLon;
			}
			set
			{
				HighPrecisionCenter = new PreciseLatLon(value);
			}
		}

		internal PreciseLatLon HighPrecisionCenter
		{
			get
			{
				return center;
			}
			set
			{
				// IsEqual decides whether anything changed; the event is named "Center", so
				// listeners watching either property get the same notification.
				if (!center.IsEqual(value))
				{
					center = value;
					OnPropertyChanged("Center");
				}
			}
		}

		internal Zennetia.SyraLor.MapPerspective Perspective
		{
			get
			{
				return perspective;
			}
			set
			{
				if (perspective != value)
				{
					perspective = value;
					OnPropertyChanged("Perspective");
				}
			}
		}

		internal Zennetia.SyraLor.MapQuality MapQuality
		{
			get
			{
				return mapQuality;
			}
			set
			{
				if (mapQuality != value)
				{
					mapQuality = value;
					OnPropertyChanged("MapQuality");
				}
			}
		}

		internal Zennetia.SyraLor.MapStyle Style
		{
			get
			{
				return style;
			}
			set
			{
				// This is a reference comparison, so assigning a different MapStyle instance with
				// identical content still raises Style.
				if ((object)style != value)
				{
					style = value;
					OnPropertyChanged("Style");
				}
			}
		}

		internal System.Drawing.Size Size
		{
			get
			{
				return size;
			}
			set
			{
				if (!size.Equals(value))
				{
					size = value;
					OnPropertyChanged("Size");
				}
			}
		}

		internal bool Projected
		{
			get
			{
				return projected;
			}
			set
			{
				if (projected != value)
				{
					projected = value;
					OnPropertyChanged("Projected");
				}
			}
		}

		internal bool RenderLabels
		{
			get
			{
				return renderLabels;
			}
			set
			{
				if (renderLabels != value)
				{
					renderLabels = value;
					OnPropertyChanged("RenderLabels");
				}
			}
		}

		internal double Heading
		{
			get
			{
				return heading;
			}
			set
			{
				if (heading != value)
				{
					heading = value;
					OnPropertyChanged("Heading");
				}
			}
		}

		internal double MaxZoom
		{
			get
			{
				return maxZoom;
			}
			set
			{
				// The upper bound is ZoomCeiling and the lower bound is the current minZoom,
				// keeping MaxZoom at or above MinZoom. zoom itself is not touched, so it can sit
				// outside the new range until Zoom is next set.
				double clamped = Zennetia.SyraLor.MathUtil.Clamp(value, minZoom, ZoomCeiling);
				if (maxZoom != clamped)
				{
					maxZoom = clamped;
					OnPropertyChanged("MaxZoom");
				}
			}
		}

		internal double MinZoom
		{
			get
			{
				return minZoom;
			}
			set
			{
				// Mirrors MaxZoom: the bounds are ZoomFloor and the current maxZoom. As with
				// MaxZoom, the existing zoom is not re-checked against the new limit.
				double clamped = Zennetia.SyraLor.MathUtil.Clamp(value, ZoomFloor, maxZoom);
				if (minZoom != clamped)
				{
					minZoom = clamped;
					OnPropertyChanged("MinZoom");
				}
			}
		}

		internal double Zoom
		{
			get
			{
				return zoom;
			}
			set
			{
				// Bounded by the current minZoom and maxZoom, so with the defaults a request for
				// 50000 is passed to Clamp with 0.001 and 18000 as limits.
				double clamped = Zennetia.SyraLor.MathUtil.Clamp(value, minZoom, maxZoom);
				if (zoom != clamped)
				{
					zoom = clamped;
					OnPropertyChanged("Zoom");
				}
			}
		}

		internal int DisplayScale
		{
			get
			{
				return displayScale;
			}
			set
			{
				if (displayScale != value)
				{
					displayScale = value;
					OnPropertyChanged("DisplayScale");
				}
			}
		}

		internal int ZoomLevel
		{
			get
			{
				return zoomLevel;
			}
			set
			{
				if (zoomLevel != value)
				{
					zoomLevel = value;
					OnPropertyChanged("ZoomLevel");
				}
			}
		}

		internal int TileSize
		{
			get
			{
				return tileSize;
			}
			set
			{
				if (tileSize != value)
				{
					tileSize = value;
					OnPropertyChanged("TileSize");
				}
			}
		}

		internal int[] Zooms
		{
			get
			{
				return zooms;
			}
			set
			{
				// Reference comparison: changing elements of the current array in place raises
				// nothing; only assigning a different array does.
				if (zooms != value)
				{
					zooms = value;
					OnPropertyChanged("Zooms");
				}
			}
		}

		internal int TilesPerSuperTile
		{
			get
			{
				return tilesPerSuperTile;
			}
			set
			{
				if (tilesPerSuperTile != value)
				{
					tilesPerSuperTile = value;
					OnPropertyChanged("TilesPerSuperTile");
				}
			}
		}

		internal bool IsVector
		{
			get
			{
				return isVector;
			}
			set
			{
				if (isVector != value)
				{
					isVector = value;
					OnPropertyChanged("IsVector");
				}
			}
		}

		/// <summary>
		/// A null source stays null; otherwise the new dictionary holds the same key/value pairs
		/// and can be changed independently, since the values are floats.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, float> CopyParameters(System.Collections.Generic.Dictionary<string, float> source)
		{
			if (source == null)
			{
				return source;
			}
			System.Collections.Generic.Dictionary<string, float> dictionary = new System.Collections.Generic.Dictionary<string, float>();
			foreach (System.Collections.Generic.KeyValuePair<string, float> item in source)
			{
				dictionary.Add(item.Key, item.Value);
			}
			return dictionary;
		}

		/// <summary>
		/// Uses &amp;= rather than short-circuiting, so every comparison runs even after a
		/// mismatch. displayScale, mapStyleParameters, repositoryHash and isVector are not
		/// compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is MapViewState))
			{
				return false;
			}
			MapViewState other = obj as MapViewState;
			bool equal = true;
			equal &= center.Equals(other.center);
			equal &= heading.Equals(other.heading);
			equal &= mapQuality.Equals(other.mapQuality);
			equal &= maxZoom.Equals(other.maxZoom);
			equal &= minZoom.Equals(other.minZoom);
			equal &= perspective.Equals(other.perspective);
			equal &= projected.Equals(other.projected);
			equal &= renderLabels.Equals(other.renderLabels);
			equal &= auxiliaryFlag.Equals(other.auxiliaryFlag);
			equal &= size.Equals(other.size);
			equal &= zoom.Equals(other.zoom);
			equal &= isTileMapper.Equals(other.isTileMapper);
			equal &= clipBorderPixels.Equals(other.clipBorderPixels);
			equal &= tileSize.Equals(other.tileSize);
			equal &= tilesPerSuperTile.Equals(other.tilesPerSuperTile);
			equal &= Zennetia.SyraLor.ArrayUtils.AreEqual(zooms, other.zooms);
			equal &= zoomLevel.Equals(other.zoomLevel);
			// A null key and an empty key count as equal; the text is compared only when both keys
			// are non-empty.
			equal &= (string.IsNullOrEmpty(key) == string.IsNullOrEmpty(other.key));
			if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(other.key))
			{
				equal &= key.Equals(other.key);
			}
			// A null style is replaced by DefaultStyle, so a view with no style equals one set
			// explicitly to DefaultStyle when the ContentHash values match.
			string styleHash = (style ?? Zennetia.SyraLor.MapStyle.DefaultStyle).ContentHash;
			string otherStyleHash = (other.style ?? Zennetia.SyraLor.MapStyle.DefaultStyle).ContentHash;
			equal &= styleHash.Equals(otherStyleHash);
			return equal;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return base.ToString();
		}

		/// <summary>
		/// Shallow copy: the clone shares the mapStyleParameters dictionary and zooms array with
		/// this instance, and MemberwiseClone also copies the propertyChanged field, so the clone
		/// starts with the same subscribers.
		/// </summary>
		internal MapViewState Clone()
		{
			return MemberwiseClone() as MapViewState;
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
				System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler2;
				// Lock-free add: combines with the snapshot and stores the result only if the
				// field still holds that snapshot; if another thread changed it meanwhile, the
				// loop retries with the newer value.
				do
				{
					propertyChangedEventHandler2 = propertyChangedEventHandler;
					System.ComponentModel.PropertyChangedEventHandler value2 = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(propertyChangedEventHandler2, value);
					propertyChangedEventHandler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, value2, propertyChangedEventHandler2);
				}
				while ((object)propertyChangedEventHandler != propertyChangedEventHandler2);
			}
			remove
			{
				System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
				System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler2;
				// Same compare-exchange retry as add, using Delegate.Remove.
				do
				{
					propertyChangedEventHandler2 = propertyChangedEventHandler;
					System.ComponentModel.PropertyChangedEventHandler value2 = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(propertyChangedEventHandler2, value);
					propertyChangedEventHandler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, value2, propertyChangedEventHandler2);
				}
				while ((object)propertyChangedEventHandler != propertyChangedEventHandler2);
			}
		}

		private void OnPropertyChanged(string propertyName)
		{
			// Copying into a local means a concurrent unsubscribe cannot set the field to null
			// between the null check and the call.
			System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
			if (propertyChangedEventHandler != null)
			{
				propertyChangedEventHandler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
