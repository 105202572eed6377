/*
 * Builds the tile URL for a TMS layer by filling {z}, {x} and {y} in the layer's URL template,
 * with the row flipped, then passing the builder to AppendQueryOptions.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;

namespace NativeInterop
{
    class TmsImagePartRequest : TileImagePartRequest
    {
        public TmsImagePartRequest(Point tileIndex, int zoom, StitchParams stitchParams, Zennetia.SyraLor.GeoStream.Server.TmsLayer layer)
            : base(tileIndex, zoom, stitchParams, layer)
        {
            
        }

        public override string BaseFolder
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Flips the row to count from the bottom: at zoom 2 there are 4 rows, so Y 0
                // becomes 3 and Y 3 becomes 0.
                int y = (int)Math.Pow(2, Zoom) - 1 - TileIndex.Y;

                sb.Append(LayerInfo.Url.OriginalString);
                sb = sb.Replace("{z}", Zoom.ToString()).Replace("{x}", TileIndex.X.ToString()).Replace("{y}", y.ToString());
                AppendQueryOptions(sb);
                return sb.ToString();
            }
        }
    }
}
