/*
 * Builds the tile URL for an XYZ layer by replacing {z}, {x} and {y} in the layer's URL template
 * with the zoom, column and row.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;

namespace NativeInterop
{
    class XyzImagePartRequest : TileImagePartRequest
    {
        public XyzImagePartRequest(Point tileIndex, int zoom, StitchParams stitchParams, Zennetia.SyraLor.GeoStream.Server.XyzLayer layer)
            : base(tileIndex, zoom, stitchParams, layer)
        {
            
        }

        public override string BaseFolder
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(LayerInfo.Url.OriginalString);
                // Unlike the TMS request, Y is inserted unchanged, so row 0 stays 0 at every zoom.
                sb = sb.Replace("{z}", Zoom.ToString()).Replace("{x}", TileIndex.X.ToString()).Replace("{y}", TileIndex.Y.ToString());
                AppendQueryOptions(sb);

                return sb.ToString();
            }
        }
    }
}
