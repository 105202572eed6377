/*
 * Splits the visible area of a super tile map into WMS image requests. The area inside the bleed
 * margin is cut into a grid of parts no larger than the layer's MaxTileSize. Each part is
 * requested with a padding ring and paired with stitch rectangles that drop that padding when it
 * is placed. Each part's URL is built on demand from the layer URL, the padded pixel size and a
 * bounding box in the layer's SRS.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Drawing;
using Rectangle = System.Drawing.Rectangle;
using System.Text;
using System.Globalization;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers;

namespace NativeInterop
{
    #region WmsImagePartProvider

    internal class WmsImagePartProvider : IImagePartSource
    {
        /// <summary>
        /// Pixels added on every side of each part: the requested size grows by twice this, and the
        /// stitch source rectangle skips it.
        /// </summary>
        private const int StagingPartPadding = 2;

        private readonly Map _map;
        private readonly int _bleed;
        private readonly WmsLayer _layerInfo;

        public WmsImagePartProvider(WmsLayer layerInfo, Map map, int bleed)
        {
            _map = map;
            _bleed = bleed;
            _layerInfo = layerInfo;
        }

        /// <summary>
        /// Parts run left to right, then top to bottom, and the last column and row are clipped to
        /// the inner edge. Example: width 612, bleed 50 and MaxTileSize 300 give columns at x 50
        /// and 350, 300 and 212 wide, requested at 304 and 216 pixels. An inner area of zero or
        /// less yields no parts.
        /// </summary>
        public List<ImageryFetcherBase> GetImagePartRequests()
        {
            var minX = _bleed;
            var minY = _bleed;
            var maxX = _map.Size.Width - _bleed;
            var maxY = _map.Size.Height - _bleed;

            var partWidth = Math.Min(_layerInfo.MaxTileSize, maxX - minX);
            var partHeight = Math.Min(_layerInfo.MaxTileSize, maxY - minY);

            var imageReqs = new List<ImageryFetcherBase>();

            for (var y = minY; y < maxY; y += partHeight)
            {
                for (var x = minX; x < maxX; x += partWidth)
                {
                    var w = Math.Min(partWidth, maxX - x);
                    var h = Math.Min(partHeight, maxY - y);

                    // Pixel y grows downward, so the bottom-left pixel gives the minimum corner
                    // and the top-right pixel the maximum.
                    var innerMin = _map.XYtoLatLon(x, y + h);
                    var paddedMin = _map.XYtoLatLon(x - StagingPartPadding, y + h + StagingPartPadding);
                    var innerMax = _map.XYtoLatLon(x + w, y);
                    var paddedMax = _map.XYtoLatLon(x + w + StagingPartPadding, y - StagingPartPadding);

                    // Taking the min and max of the inner and padded points keeps the box
                    // enclosing both for each axis.
                    var minCorner = new LatLon(Math.Min(innerMin.Lat, paddedMin.Lat), Math.Min(innerMin.Lon, paddedMin.Lon));
                    var maxCorner = new LatLon(Math.Max(innerMax.Lat, paddedMax.Lat), Math.Max(innerMax.Lon, paddedMax.Lon));

                    var wmsBbox = new TileBounds
                                      {
                                          MinCorner = minCorner,
                                          MaxCorner = maxCorner,
                                          PixelSize = new Size(w + (StagingPartPadding * 2), h + (StagingPartPadding * 2))
                                      };
                    // The destination is the part's place in the map image; the source starts past
                    // the padding in the fetched image, so exactly w by h pixels are copied.
                    var partCoordinateData = new StitchParams
                                                 {
                                                     DestinationRect = new Rectangle(x, y, w, h), 
                                                     SourceRect = new Rectangle(StagingPartPadding, StagingPartPadding, w, h)
                                                 };

                    var imgPartRec = new WmsPartRequest
                                         {
                                             Dimensions = wmsBbox,
                                             SRS = _layerInfo.SRS,
                                             StitcherParams = partCoordinateData,
                                             LayerInfo = _layerInfo
                                         };

                    imageReqs.Add(imgPartRec);
                }
            }

            return imageReqs;
        }

        /// <summary>
        /// Always false, so WMS layers are never answered with a forced blank tile.
        /// </summary>
        public bool ShouldForceBlankResponse
        {
            get { return false; }
        }

        private class TileBounds
        {
            public Size PixelSize;
            public LatLon MinCorner;
            public LatLon MaxCorner;
        }

        private class WmsPartRequest : ImageryFetcherBase
        {
            private SRS _srs;
            private TileBounds _dimensions;

            public SRS SRS
            {
                get { return _srs; }
                set { _srs = value; }
            }

            public TileBounds Dimensions
            {
                get { return _dimensions; }
                set { _dimensions = value; }
            }

            /// <summary>
            /// Builds the full request URL. Parameters are added with a leading ampersand, so the
            /// layer URL must already hold a query part, and the invariant culture keeps a dot as
            /// the decimal separator.
            /// </summary>
            public override string BaseFolder
            {
                get
                {
                    var url = new StringBuilder();
                    url.Append(LayerInfo.Url.OriginalString);
                    url.AppendFormat(CultureInfo.InvariantCulture, "&width={0}&height={1}", Dimensions.PixelSize.Width, Dimensions.PixelSize.Height);

                    var min = Dimensions.MinCorner;
                    var max = Dimensions.MaxCorner;
                    double minX, minY, maxX, maxY;

                    // EPSG:4326 uses the corners' own coordinates, the two projected systems
                    // convert each corner, and any other SRS is logged and rejected with an
                    // internal exception.
                    if (SRS == SRS.EPSG4326)
                    {
                        minX = min.x;
                        minY = min.y;
                        maxX = max.x;
                        maxY = max.y;
                    }
                    else if (SRS == SRS.EPSG3857)
                    {
                        MathUtil.LatLonToEPSG3857(min, out minX, out minY);
                        MathUtil.LatLonToEPSG3857(max, out maxX, out maxY);
                    }
                    else if (SRS == SRS.EPSG3395)
                    {
                        MathUtil.LatLonToEPSG3395(min, out minX, out minY);
                        MathUtil.LatLonToEPSG3395(max, out maxX, out maxY);
                    }
                    else
                    {
                        var message = string.Format("SRS should have been specified in the layer URL (Name {0})", LayerInfo.Name);
                        GeoStreamSettings.WMSLogger.Error(message, new object[0]);
                        throw new SyraLorInternalException(message, InternalExceptions.InvalidWmsRequest);
                    }

                    url.AppendFormat(CultureInfo.InvariantCulture, "&BBOX={0},{1},{2},{3}", minX, minY, maxX, maxY);
                    // Further query options go after the BBOX parameter.
                    AppendQueryOptions(url);
                    return url.ToString();
                }
            }
        }
    }
    #endregion
}
