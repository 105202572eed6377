/*
 * Abstract base for a server-side super tile: one large map render for a cell of a Zoom-by-Zoom
 * world grid, cut into a three-dimensional array of sub-tiles indexed by tile x, tile y and
 * basemap layer. The constructor validates the parameters and builds a Map centred on that cell.
 * Render must run first: it calls the subclass's DoRender once, then its GenerateSubTiles. GetTile
 * and the SubTiles enumeration refuse to run before rendering or after Dispose. The cache settings
 * supply the key, expiry and seeding flag used when the results are stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using NativeInterop;
using Zennetia.SyraLor.Exceptions;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Instances lock on themselves to guard rendering, tile lookup and disposal, so Render,
    /// GetTile and Dispose serialise on the same monitor.
    /// </summary>
    public abstract class SuperTile : IDisposable
    {
        /// <summary>
        /// Upper bound on MapSize, enforced by ValidateSuperTileParams.
        /// </summary>
        internal const int MaxMapSize = 16000;
        private const string ShowPointAddresses = "Show_Point_Addresses";
        protected const string TileServerParameterName = "tileserver";
        private static readonly bool _renderPointAddresses;

        static SuperTile()
        {
            // TryParse leaves the flag false when the setting is missing or not a valid boolean,
            // so point addresses stay hidden by default.
            bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["RenderPointAddresses"], out _renderPointAddresses);
        }

        public string ErrorMessage = null;
        internal readonly long InstanceId;
        internal readonly int TilesPerSuperTile;
        protected readonly int _x;
        protected readonly int _y;
        protected readonly int _zoom;
        protected readonly int _mapSize;
        protected readonly int _tileSize;
        protected readonly bool _useAuxiliaryLayers;
        internal readonly SuperTileParams Params;
        /// <summary>
        /// Filled lazily by GetCountries and reused on later calls.
        /// </summary>
        protected Country[] _cornerCountries = null;
        protected IMapRenderer _renderer;
        protected bool _rendered;
        internal bool IsStale;
        private TileCacheSettings _cacheSettings = null;
        private bool _isDisposed = false;
        private ITileClient _statsRecorder;
        /// <summary>
        /// Assigned by Render from GenerateSubTiles; it stays null until the tile is rendered.
        /// </summary>
        private SubTile[,,] _subTiles;
        public Map Map;
        public abstract int GetBasemapLayerCount();
        protected abstract SubTile[,,] GenerateSubTiles();
        protected abstract void DoRender(MapStyle style);
        protected abstract ITileImage GetBlankTile();

        protected SuperTile()
        { }

        /// <summary>
        /// Validation runs first, so invalid parameters throw before any field is set or an id is
        /// taken.
        /// </summary>
        protected SuperTile(SuperTileParams superParams, MapType mapType, IMapRenderer renderer, TileCacheSettings cacheSettings)
        {
            ValidateSuperTileParams(superParams);
            // Ids come from a shared static counter, so each instance gets a distinct value even
            // when built on several threads; the first is 1.
            InstanceId = Interlocked.Increment(ref _nextSuperTileId);
            _x = superParams.SuperX;
            _y = superParams.SuperY;
            _zoom = superParams.Zoom;
            _mapSize = superParams.MapSize;
            _tileSize = superParams.TileSize;
            TilesPerSuperTile = superParams.TilesPerSuperTile;
            _useAuxiliaryLayers = superParams.UseAuxiliaryLayers;
            _renderer = renderer;
            _cacheSettings = cacheSettings;
            Params = superParams;
            Map = InitialiseMap(superParams, mapType);
        }

        /// <summary>
        /// Uses a local map with no renderer.
        /// </summary>
        protected SuperTile(SuperTileParams superParams, TileCacheSettings cacheSettings)
            : this(superParams, MapType.LocalMap, null, cacheSettings)
        { }

        internal ITileClient StatsRecorder
        {
            get { return _statsRecorder; }
            set { _statsRecorder = value; }
        }

        private void ValidateSuperTileParams(SuperTileParams superParams)
        {
            if (superParams.MapSize > MaxMapSize)
                throw new ArgumentException(string.Format("Max Map Size is {0}", MaxMapSize), "MapSize");

            if (superParams.MapSize <= 0)
                throw new ArgumentException("Map Size cannot be 0 or negative", "MapSize");

            // The checks below mean SuperX and SuperY must lie in 0 to Zoom - 1, so Zoom counts
            // grid cells per side.
            if (superParams.SuperX < 0 || superParams.SuperY < 0)
                throw new ArgumentException("X and Y cannot be negative");

            if (superParams.SuperX > superParams.Zoom - 1 || superParams.SuperY > superParams.Zoom - 1)
                throw new ArgumentException("X and Y cannot be larger than Zoom - 1");

            if (superParams.TilesPerSuperTile < 1)
                throw new ArgumentException("TilesPerSuperTile must be positive", "TilesPerSuperTile");

            // Accepts 1 or any even number, e.g. 1, 2, 4 or 6; 3 throws.
            if (superParams.TilesPerSuperTile != 1 && (superParams.TilesPerSuperTile%2) != 0)
                throw new ArgumentException("TilesPerSuperTile must be 1 or a multiple of 2", "TilesPerSuperTile");
        }

        /// <summary>
        /// Lets plain tile parameters reuse the same map setup by wrapping them in SuperTileParams.
        /// </summary>
        internal static Map InitialiseMap(TileParams tileParams, MapType mapType)
        {
            return InitialiseMap(new SuperTileParams(tileParams), mapType);
        }

        private static Map InitialiseMap(SuperTileParams superParams, MapType mapType)
        {
            Map map;
            // Full world width in pixels; MapSize 1000 at Zoom 4 gives a 4000 by 4000 world.
            int size = superParams.MapSize*superParams.Zoom;

            if (mapType == MapType.MapOverlay)
                map = new RenderedMap(new LatLon(), size, size, ZoomLevel.World);
            else
            {
                map = new Map(new LatLon(), size, size, ZoomLevel.World, superParams.IsVectorTile);
            }
            map.Projected = false;
            // Centres the viewport on the cell; for SuperX 1 and MapSize 1000 the x offset is 1000
            // + 500 = 1500.
            map.SetViewportOffset(superParams.SuperX*superParams.MapSize + superParams.MapSize/2,
                                  superParams.SuperY*superParams.MapSize + superParams.MapSize/2);
            map.DisplayScale = superParams.DisplayScale;

            // At zoom 1 the single cell is the whole world, so the map keeps exactly MapSize and
            // world zoom, with no border.
            if (superParams.Zoom == 1)
            {
                map.Size = new Size(superParams.MapSize, superParams.MapSize);
                map.Zoom = ZoomLevel.World;
            }
            else
            {
                // Raster maps get a 50-pixel border per side, scaled by DisplayScale; for example,
                // DisplayScale 2 gives 100. Vector tiles always use 50.
                var border = superParams.IsVectorTile ? 50 : superParams.DisplayScale*50;
                int largeMapSize = superParams.MapSize + border*2;
                map.Size = new Size(largeMapSize, largeMapSize);
                // Scales world zoom by the enlarged size so the border adds ground around the cell
                // instead of shrinking it; e.g. Zoom 4, MapSize 1000 and border 100 give (World /
                // 4 / 1000) * 1200.
                map.Zoom = (ZoomLevel.World/superParams.Zoom/superParams.MapSize)*largeMapSize;
            }
            return map;
        }

        public virtual bool IsRendered
        {
            // Because this lock is the same one Render holds, a reader blocks until a render in
            // progress has also generated its sub-tiles.
            get { lock (this) { return _rendered; } }
            private set { lock (this) _rendered = value; }
        }

        public bool IsDisposed
        {
            get { lock (this) return _isDisposed; }
            set { _isDisposed = value; }
        }

        internal virtual int Zoom
        {
            get { return _zoom; }
        }

        internal virtual int MapSize
        {
            get { return _mapSize; }
        }

        internal virtual string CacheKey
        {
            get { return _cacheSettings.Key; }
        }

        internal virtual DateTime Expiry
        {
            get { return _cacheSettings.Expiry; }
        }

        /// <summary>
        /// When the tile's content stops being current; the cache settings' expiry unless a tile
        /// kind knows better.
        /// </summary>
        internal virtual DateTime Timestamp
        {
            get { return _cacheSettings.Expiry; }
        }

        /// <summary>
        /// Compared against the current UTC time, so Expiry is expected in UTC.
        /// </summary>
        internal bool IsExpired
        {
            get { return DateTime.UtcNow > Expiry; }
        }

        /// <summary>
        /// When this super tile was made; cached tiles are dated with it.
        /// </summary>
        internal DateTime CreationTime { get; } = DateTime.UtcNow;

        /// <summary>
        /// Set once the sub-tiles have been put into the tile cache.
        /// </summary>
        internal bool IsCached { get; set; }

        /// <summary>
        /// Seeded tiles go to the disk cache only; served tiles are also kept in memory.
        /// </summary>
        internal bool StoreInMemory
        {
            // Seeding runs keep tiles out of memory.
            get { return !IsSeeding; }
        }

        internal bool StoreOnDisk
        {
            get { return true; }
        }

        /// <summary>
        /// Whether some of the imagery is fallback content from an upstream source.
        /// </summary>
        internal virtual bool HasFallback
        {
            get { return false; }
        }

        internal bool IsSeeding
        {
            get { return _cacheSettings.IsSeeding; }
        }

        internal bool IsVectorTile
        {
            get { return Params.IsVectorTile; }
        }

        internal TileRequestType TileRequestType
        {
            get { return _cacheSettings.TileRequestType; }
        }

        /// <summary>
        /// The whole render happens under the instance lock, so concurrent callers render at most
        /// once and the rest wait for the result.
        /// </summary>
        public virtual void Render(MapStyle style)
        {
            lock (this)
            {
                if (!IsRendered)
                {
                    WorkerPool.DoForCurrentTask(r => r.Status = RequestStatus.Rendering);
                    DoRender(style);
                    // Set before the sub-tiles are generated, but no other thread can observe the
                    // gap because the lock is still held.
                    IsRendered = true;
                    _subTiles = GenerateSubTiles();
                }
            }
        }
        /// <summary>
        /// Changes only parameters the style already defines. Point addresses are turned off unless
        /// configuration enables them, and the tileserver flag is set to true.
        /// </summary>
        protected void AddStyleParameters()
        {
            // Hide point addresses unless they are enabled in the configuration
            if (!_renderPointAddresses && Map.Style.HasParameter(ShowPointAddresses))
                Map.Style.SetParameter(ShowPointAddresses, false);

            if (Map.Style.HasParameter(TileServerParameterName))
                Map.Style.SetParameter(TileServerParameterName, true);
        }


        private static long _nextSuperTileId;

        public RenderMode RequiredRendermodes
        {
            get { return RenderMode.PostLabelling; }
        }

        /// <summary>
        /// Uses a newly constructed BasemapLayer as the layer.
        /// </summary>
        public virtual ITileImage GetTile(int tilex, int tiley, out bool wasTileGenerated)
        {
            return GetTile(tilex, tiley, new BasemapLayer(), out wasTileGenerated);
        }

        public virtual ITileImage GetTile(int tilex, int tiley, BasemapLayer basemapLayer, out bool wasTileGenerated)
        {
            // These checks run before taking the lock; the IsRendered getter still waits for any
            // render in progress.
            if (IsDisposed)
                throw new ObjectDisposedException("Cannot call GetTile on disposed SuperTile");
            if (!IsRendered)
                throw new MethodCalledOutOfOrderException("SuperTile must be rendered before GetTile is called");

            lock (this)
            {
                int rendermodeLayerCount = GetBasemapLayerCount();
                int rendermodeIndex = basemapLayer.Index;
                SubTile subTile = null;

                // A layer index at or beyond the subclass's layer count is not looked up, and
                // falls through to the blank-tile path.
                if (rendermodeIndex < rendermodeLayerCount)
                {
                    subTile = _subTiles[tilex, tiley, basemapLayer.Index];
                }

                // A missing sub-tile yields the subclass's blank tile and reports that nothing was
                // generated.
                if (subTile == null)
                {
                    wasTileGenerated = false;
                    return GetBlankTile();
                }
                wasTileGenerated = subTile.HasImage;
                // Also locks the sub-tile itself while reading its image.
                lock (subTile)
                {
                    return subTile.Image;
                }
            }
        }

        public virtual ITileImage GetTile(SubTile subTile, out bool wasTileGenerated)
        {
            return GetTile(subTile.X,
                           subTile.Y,
                           subTile.BasemapLayer,
                           out wasTileGenerated);
        }

        /// <summary>
        /// Reverse-geocodes the four corners of the cell with a throwaway Map set up like
        /// InitialiseMap. The result array is built once and then returned on every later call.
        /// </summary>
        public Country[] GetCountries()
        {
            if (_cornerCountries != null)
                return _cornerCountries;
            _cornerCountries = new Country[4];
            using (var map = new Map(new LatLon(), MapSize * _zoom, MapSize * _zoom, ZoomLevel.World))
            {
                map.Projected = false;
                map.Center = map.XYtoLatLon(_x * MapSize + MapSize / 2, _y * MapSize + MapSize / 2);
                // Border of 50 pixels per side times DisplayScale; for example, MapSize 1000 with
                // DisplayScale 1 gives 1100.
                int largeSize = MapSize + 50 * Params.DisplayScale * 2;
                if (_zoom == 1)
                {
                    map.Size = new Size(MapSize, MapSize);
                    map.Zoom = ZoomLevel.World;
                }
                else
                {
                    map.Size = new Size(largeSize, largeSize);
                    map.Zoom = (ZoomLevel.World / _zoom / MapSize) * largeSize;
                }
                for (int x = 0; x <= 1; x++)
                {
                    for (int y = 0; y <= 1; y++)
                    {
                        Address addr = GeoCoder.ReverseGeoCode(map.XYtoLatLon(x * MapSize, y * MapSize));
                        // Corners are stored at x * 2 + y: 0 is (0,0), 1 is (0,MapSize), 2 is
                        // (MapSize,0) and 3 is (MapSize,MapSize). A failed lookup records
                        // Country.Unknown.
                        _cornerCountries[x * 2 + y] = addr == null ? Country.Unknown : addr.Country;
                    }
                }
            }
            return _cornerCountries;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit path disposes sub-tiles and marks the object disposed; a second call
        /// does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (_subTiles != null)
                        {
                            foreach (SubTile subTile in _subTiles)
                            {
                                if (subTile != null) subTile.Dispose();
                            }
                        }
                        IsDisposed = true;
                    }
                }
            }
        }

        ~SuperTile()
        {
            // Passes false, which skips all cleanup in Dispose(bool).
            Dispose(false);
        }
        #endregion

        internal IEnumerable<SubTile> SubTiles
        {
            get
            {
                // As an iterator, these checks run on the first MoveNext rather than when the
                // property is read.
                if (IsDisposed)
                    throw new ObjectDisposedException("Cannot enumerate through SubTiles of a disposed SuperTile");
                if (!IsRendered)
                    throw new MethodCalledOutOfOrderException(
                        "SuperTile must be rendered before SubTiles can be enumerated through");

                // Iterates a local reference to the array, skipping empty slots, in x, then y,
                // then layer order.
                SubTile[,,] subTiles = _subTiles;

                int upperBoundX = subTiles.GetUpperBound(0);
                int upperBoundY = subTiles.GetUpperBound(1);
                int upperBoundZ = subTiles.GetUpperBound(2);
                for (int x = subTiles.GetLowerBound(0); x <= upperBoundX; x++)
                {
                    for (int y = subTiles.GetLowerBound(1); y <= upperBoundY; y++)
                    {
                        for (int z = subTiles.GetLowerBound(2); z <= upperBoundZ; z++)
                        {
                            SubTile subTile = subTiles[x, y, z];
                            if (subTile != null)
                                yield return subTile;
                        }
                    }
                }
            }
        }
    }
}
