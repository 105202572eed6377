/*
 * Describes a super-tile, a square block of TilesPerSuperTile by TilesPerSuperTile tiles built
 * from one sub-tile's parameters, and derives its pixel edge, its pixel offsets and its bounding
 * box from those values.
 */
namespace Zennetia.SyraLor.GeoStream.Server
{
    public class SuperTileParams
    {
        public int SuperX;
        public int SuperY;

        public int TileSize;
        public int TilesPerSuperTile;
        public int Zoom;

        public int MapSize;
        public int DisplayScale;

        public bool UseAuxiliaryLayers;

        internal int LayerIndex;
        private bool isVectorTile;

        internal SuperTileParams()
        {
        }

        /// <summary>
        /// Constructs SuperTileParams from a TileParams object
        /// Note: this doesn't check the validity of the TileParams.
        /// </summary>
        public SuperTileParams(TileParams subTile)
        {
            // Copied first because MapSize and the super-tile indices below depend on it; a zero
            // value makes those divisions throw.
            TilesPerSuperTile = subTile.TilesPerSuperTile;
            TileSize = subTile.TileSize;
            Zoom = subTile.Zoom;
            // Edge length of the super-tile in pixels, e.g. 4 tiles of 256 pixels give 1024.
            MapSize = TilesPerSuperTile*TileSize;
            DisplayScale = subTile.DisplayScale;
            // Integer division maps a tile column to its super-tile column, e.g. X 9 with 4 tiles
            // per super-tile gives SuperX 2.
            SuperX = subTile.X/TilesPerSuperTile;
            SuperY = subTile.Y/TilesPerSuperTile;
            UseAuxiliaryLayers = subTile.BasemapLayer.IsAuxiliaryLayer;
            IsVectorTile = subTile.IsVectorTile;
            LayerIndex = subTile.LayerIndex;
        }

        public int WorldSizePixels
        {
            get { return Zoom*MapSize; }
        }

        public int WorldSuperXPixels
        {
            // Pixel offset of the super-tile's left edge, e.g. SuperX 2 and MapSize 1024 give
            // 2048.
            get { return SuperX*MapSize; }
        }

        public int WorldSuperYPixels
        {
            get { return SuperY*MapSize; }
        }

        public BoundingBox BoundingBox
        {
            // DisplayScale must be nonzero; e.g. MapSize 1024 and DisplayScale 2 pass 512 as the
            // size.
            get { return TileParams.CreateBoundingBox(SuperX, SuperY, MapSize/DisplayScale, Zoom); }
        }

        public bool IsVectorTile
        {
            get { return isVectorTile; }
            set { isVectorTile = value; }
        }
    }
}
