/*
 * Turns a map area into the list of tile requests for a tiled layer and works out where each tile
 * lands in the output image. A TileGrid covers the area at the given zoom. Each grid cell becomes
 * one request, whose StitchParams map the cell's bounds inside its tile onto an output rectangle.
 * The scale is the ratio between the output size less padding and the grid size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers
{
    // The TiledRequestProvider takes an area specified by two LatLons and splits it up into tiles that are compatible with the tiled map server.
    [Unobfuscated]
    class TiledRequestProvider : IImagePartSource
    {
        private readonly int _padding;
        private readonly TiledLayer _layerConfig;
        private readonly TileGrid _segment;
        private readonly double _baseToTileLayerHeightRatio;
        private readonly double _baseToTileLayerWidthRatio;
        private readonly Size _outputSize;

        public TiledRequestProvider(TiledLayer layerConfig, LatLon topLeft, LatLon bottomRight, int zoom, Size outputSize, int padding)
        {
            _padding = padding;
            _layerConfig = layerConfig;
            _segment = new TileGrid(topLeft, bottomRight, _layerConfig.TileSize, zoom);
            // Example: an output width of 276, padding of 10 and grid width of 512 give (276 - 20)
            // / 512 = 0.5, so a 256-pixel tile cell becomes 128 output pixels.
            _baseToTileLayerWidthRatio = (outputSize.Width - (2.0 * padding)) / _segment.Size.Width;
            _baseToTileLayerHeightRatio = (outputSize.Height - (2.0 * padding)) / _segment.Size.Height;
            _outputSize = outputSize;
        }

        // This algorithm calculates each tiles position and size in the final map image.
        public List<ImageryFetcherBase> GetImagePartRequests()
        {
            var requestList = new List<ImageryFetcherBase>();

            // The grid's vertical out-of-bounds distance, scaled to output pixels, shifts the
            // first row of every column; columns get no such horizontal shift.
            var tileCornerTopShare = BaseMapHeightForTiledLayerHeight(_segment.VerticalOutOfBoundsDistanceInPixels);
            var tileCornerLeft = _padding;

            for (var col = 0; col < _segment.ColumnCount; ++col)
            {
                var outputImageTileWidth = 0;
                var tileCornerTop = _padding;

                for (var row = 0; row < _segment.RowCount; ++row)
                {
                    if (row == 0)
                        tileCornerTop += tileCornerTopShare;

                    var tile = _segment.GetTileCell(row, col);

                    int outputImageTileHeight;

                    // The last row and the last column take whatever space is left up to the
                    // padding, so rounding in the scaled sizes cannot leave a gap or run past the
                    // padded edge.
                    if (row != _segment.RowCount - 1)
                        outputImageTileHeight = BaseMapHeightForTiledLayerHeight(tile.Bounds.Height);
                    else
                        outputImageTileHeight = _outputSize.Height - _padding - tileCornerTop;

                    if (col != _segment.ColumnCount - 1)
                        outputImageTileWidth = BaseMapWidthForTiledLayerWidth(tile.Bounds.Width);
                    else
                        outputImageTileWidth = _outputSize.Width - _padding - tileCornerLeft;

                    var stitchParams = new StitchParams
                    {
                        DestinationRect = new System.Drawing.Rectangle(tileCornerLeft, tileCornerTop, outputImageTileWidth,
                        outputImageTileHeight),
                        SourceRect = new System.Drawing.Rectangle(tile.Bounds.X, tile.Bounds.Y, tile.Bounds.Width, tile.Bounds.Height)
                    };
                    // Each tile is addressed by the cell's column and row, and its request carries
                    // the stitch placement that the compositor later uses.
                    requestList.Add((ImageryFetcherBase)_layerConfig.GetLayerRequest(new Point(tile.Column, tile.Row),
                        _segment.Zoom, stitchParams));

                    tileCornerTop += outputImageTileHeight;
                }

                // Advances by the width computed for the column's last row.
                tileCornerLeft += outputImageTileWidth;
            }

            return requestList;
        }

        /// <summary>
        /// Tiled layers never force a blank image, so the fetcher always issues the tile requests.
        /// </summary>
        public bool ShouldForceBlankResponse => false;

        private int BaseMapWidthForTiledLayerWidth(int tiledLayerWidth)
        {
            // Math.Round rounds halves to even by default, so 40.5 becomes 40 and 41.5 becomes 42.
            return (int)Math.Round(tiledLayerWidth * _baseToTileLayerWidthRatio);
        }

        private int BaseMapHeightForTiledLayerHeight(int tiledLayerHeight)
        {
            return (int)Math.Round(tiledLayerHeight * _baseToTileLayerHeightRatio);
        }
    }
}
