/*
 * Builds the tile URL for a WMTS layer by putting the zoom into {TileMatrix} and the tile column
 * and row into {TileCol} and {TileRow}, then passing the builder to AppendQueryOptions.
 */
using System;
using System.Linq;
using System.Text;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor;
using System.Drawing;

namespace NativeInterop
{
    class WmtsImagePartRequest : TileImagePartRequest
    {
        public WmtsImagePartRequest(Point tileIndex, int zoom, StitchParams stitchParams, WmtsLayer layer)
            : base(tileIndex, zoom, stitchParams, layer)
        {

        }

        public override string BaseFolder
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(this.LayerInfo.Url.OriginalString);
                // Zoom and row are used as given, with no flip, unlike the TMS request.
                sb.Replace("{TileMatrix}", this.Zoom.ToString())
                    .Replace("{TileCol}", this.TileIndex.X.ToString())
                    .Replace("{TileRow}", this.TileIndex.Y.ToString());

                AppendQueryOptions(sb);

                return sb.ToString();
            }
        }
    }
}
