using System;
using System.Globalization;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// The parameters of one tile request, parsed from the "t" request value:
	/// "x,y,zoom,tileSize[,tilesPerSuperTile[,displayScale[,flags]]]", where zoom is the number of
	/// super tiles along each side of the world, and flags may hold 'v' (vector tile) and 'a'
	/// (aerial imagery asked for). "auxlayer" names an auxiliary map style; "ignorecache" is
	/// "true" or "1" to bypass the tile cache.
	/// </summary>
	public class TileParams
	{
		internal const int DefaultTilesPerSuperTile = 4;
		const double TwoPi = 2 * Math.PI;

		public TileParams(string rawString, string auxLayer, string ignoreCache)
		{
			RawString = rawString;
			var parts = rawString.Split(',');
			if (parts.Length < 4)
				throw new ArgumentException("Tile params argument, t, must hold x,y,zoom,tileSize: " + rawString);
			X = ParseInt(parts[0], "x");
			Y = ParseInt(parts[1], "y");
			Zoom = ParseInt(parts[2], "zoom");
			TileSize = ParseInt(parts[3], "tileSize");
			TilesPerSuperTile = parts.Length > 4 ? ParseInt(parts[4], "tilesPerSuperTile") : DefaultTilesPerSuperTile;
			DisplayScale = parts.Length > 5 ? ParseInt(parts[5], "displayScale") : 1;
			var flags = parts.Length > 6 ? parts[6] : string.Empty;
			IsVectorTile = flags.IndexOf('v') >= 0;
			RequestedAerialSatellite = flags.IndexOf('a') >= 0;

			if (Zoom < 1) throw new ArgumentException("Tile zoom must be positive", "zoom");
			if (TileSize < 1) throw new ArgumentException("Tile size must be positive", "tileSize");
			if (TilesPerSuperTile < 1) throw new ArgumentException("TilesPerSuperTile must be positive", "tilesPerSuperTile");
			if (DisplayScale < 1) throw new ArgumentException("Display scale must be positive", "displayScale");

			BasemapLayer = BasemapLayer.Parse(auxLayer);
			IgnoreCache = ignoreCache != null &&
				(ignoreCache == "1" || ignoreCache.Equals("true", StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// A copy of other; with noRetina the tile is asked for at display scale 1, its base size.
		/// </summary>
		public TileParams(TileParams other, bool noRetina)
		{
			RawString = other.RawString;
			X = other.X;
			Y = other.Y;
			Zoom = other.Zoom;
			TileSize = noRetina ? other.BaseTileSize : other.TileSize;
			TilesPerSuperTile = other.TilesPerSuperTile;
			DisplayScale = noRetina ? 1 : other.DisplayScale;
			IsVectorTile = other.IsVectorTile;
			RequestedAerialSatellite = other.RequestedAerialSatellite;
			IgnoreCache = other.IgnoreCache;
			BasemapLayer = other.BasemapLayer;
		}

		static int ParseInt(string text, string name)
		{
			int value;
			if (!int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				throw new ArgumentException(string.Format("Tile parameter {0} is not a number: {1}", name, text), name);
			return value;
		}

		public string RawString { get; private set; }
		public int X { get; private set; }
		public int Y { get; private set; }
		public int Zoom { get; private set; }
		public int TileSize { get; private set; }
		public int TilesPerSuperTile { get; private set; }
		public int DisplayScale { get; private set; }
		public bool IsVectorTile { get; private set; }
		public bool RequestedAerialSatellite { get; private set; }
		public bool IgnoreCache { get; private set; }
		internal BasemapLayer BasemapLayer { get; private set; }

		internal TileType TileType
		{
			get { return IsVectorTile ? TileType.Vector : TileType.Raster; }
		}

		/// <summary>
		/// The tile size before the display scale was applied, e.g. 512 at scale 2 gives 256.
		/// </summary>
		public int BaseTileSize
		{
			get { return TileSize / DisplayScale; }
		}

		internal int LayerIndex
		{
			get { return BasemapLayer.Index; }
		}

		/// <summary>
		/// The terrain the tile is drawn on: the auxiliary style, or none for the flat basemap.
		/// </summary>
		internal BasemapLayer TerrainType
		{
			get { return BasemapLayer; }
		}

		/// <summary>
		/// A standard zoom level doubles the world per level: 1, 2, 4, 8 ... super tiles a side.
		/// </summary>
		public bool IsStandardZoomLevel
		{
			get { return (Zoom & (Zoom - 1)) == 0; }
		}

		/// <summary>
		/// True when the tile lies outside the world of Zoom*TilesPerSuperTile tiles a side.
		/// </summary>
		public bool AreOutOfBounds
		{
			get
			{
				long tilesPerSide = (long)Zoom * TilesPerSuperTile;
				return X < 0 || Y < 0 || X >= tilesPerSide || Y >= tilesPerSide;
			}
		}

		/// <summary>
		/// The area of this tile, against which a dataset hash for a bounding box is checked.
		/// </summary>
		public BoundingBox RepositoryBounds
		{
			get { return CreateBoundingBox(X, Y, TileSize, Zoom * TilesPerSuperTile); }
		}

		/// <summary>
		/// The spherical mercator area of square cell (x, y) of the given pixel size in a world of
		/// cellsPerSide cells a side.
		/// </summary>
		public static BoundingBox CreateBoundingBox(int x, int y, int size, int cellsPerSide)
		{
			double worldSize = (double)size * cellsPerSide;
			return new BoundingBox(new[]
			{
				PixelToLatLon((double)x * size, (double)y * size, worldSize),
				PixelToLatLon((double)(x + 1) * size, (double)(y + 1) * size, worldSize)
			});
		}

		static LatLon PixelToLatLon(double px, double py, double worldSize)
		{
			double radius = worldSize / TwoPi;
			double lon = (px - worldSize / 2.0) / radius * 180.0 / Math.PI;
			double n = (worldSize / 2.0 - py) / radius;
			double lat = Math.Atan(Math.Sinh(n)) * 180.0 / Math.PI;
			return new LatLon(lat, lon);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "x={0} y={1} zoom={2} size={3} perSuper={4} scale={5} vector={6} layer={7}",
				X, Y, Zoom, TileSize, TilesPerSuperTile, DisplayScale, IsVectorTile, BasemapLayer);
		}
	}
}
