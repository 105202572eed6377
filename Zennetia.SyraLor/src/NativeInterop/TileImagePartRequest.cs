/*
 * Base for tile requests addressed by a column/row Point and a zoom level; the constructor stores
 * these with the stitch parameters and the tiled layer, and subclasses turn them into a URL in
 * BaseFolder.
 */
using System.Drawing;

namespace NativeInterop
{
    abstract class TileImagePartRequest : ImageryFetcherBase
    {
        private Point tileIndex;
        private int zoom;

        protected TileImagePartRequest(Point tileIndex, int zoom, StitchParams stitchParams, Zennetia.SyraLor.GeoStream.Server.TiledLayer layer)
        {
            TileIndex = tileIndex;
            Zoom = zoom;
            StitcherParams = stitchParams;
            LayerInfo = layer;
        }

        public Point TileIndex
        {
            get { return tileIndex; }
            set { tileIndex = value; }
        }

        public int Zoom
        {
            get { return zoom; }
            set { zoom = value; }
        }
    }
}
