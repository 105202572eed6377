/*
 * Splits a latitude/longitude box at one zoom level into the map tiles that cover it. The
 * constructor projects both corners to world pixels, clamps the top edge to the world, and derives
 * the first tile row and column and how many of each the box spans. GetTileCell then maps a
 * grid-relative cell to its wrapped tile index and to the pixel rectangle to take from that tile.
 */
using System;
using System.Drawing;
using Rectangle = System.Drawing.Rectangle;
using Zennetia.SyraLor;

namespace NativeInterop
{
    internal class TileGrid
    {
        private readonly int tileSize;
        private readonly int startRow;
        private readonly int startColumn;
        private readonly int tilesAtZoom;
        private int zoom;
        private int totalWorldPixels;
        private Point start;
        private Point end;
        private Size size;
        private int columnCount;
        private int rowCount;
        /// <summary>
        /// How far, in pixels, the projected top edge lay above the world before Start was clamped
        /// to row 0; zero otherwise.
        /// </summary>
        private int verticalOutOfBoundsDistanceInPixels;

        public TileGrid(LatLon topLeft, LatLon bottomRight, int tilePixelSize, int zoomLevel)
        {
            Zoom = zoomLevel;
            TotalWorldPixels = Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers.TiledLayerUtil.TiledWorldPixelWidthAtZoom(Zoom, tilePixelSize);
            Start = Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers.TiledLayerUtil.TiledWorldPointFromLatLon(topLeft, TotalWorldPixels);
            End = Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers.TiledLayerUtil.TiledWorldPointFromLatLon(bottomRight, TotalWorldPixels);
            VerticalOutOfBoundsDistanceInPixels = 0;
            // A top-left corner north of the world's edge projects to a negative Y. The clamp runs
            // before Size is computed, so Size's height covers only the part inside the world.
            if (Start.Y < 0)
            {
                VerticalOutOfBoundsDistanceInPixels = Math.Abs(Start.Y);
                Start = new Point(Start.X, 0);
            }
            Size = new Size(End.X - Start.X, End.Y - Start.Y);
            var tileCount = Zennetia.SyraLor.GeoStream.Server.ExternalMapFetchers.TiledLayerUtil.TilesAtZoom(Zoom);
            tilesAtZoom = tileCount;
            tileSize = tilePixelSize;
            startRow = (int)Math.Floor(Start.Y / (double)tilePixelSize);
            startColumn = (int)Math.Floor(Start.X / (double)tilePixelSize);
            // End is rounded up so that a partly covered last tile is counted, while an End lying
            // exactly on a tile edge adds no extra tile. For example, End.Y 512 with 256-pixel
            // tiles gives endRow 2.
            var endRow = (int)Math.Ceiling(End.Y / (double)tilePixelSize);
            var endColumn = (int)Math.Ceiling(End.X / (double)tilePixelSize);

            if (startRow > endRow)
            {
                endRow += tileCount;
            }

            // When the box crosses the right edge of the world, its end column is smaller than its
            // start. At zoom 2 (4 tiles) with 256-pixel tiles, Start.X 900 and End.X 100 give
            // columns 3 and 1, so endColumn becomes 5 and ColumnCount becomes 2.
            if (startColumn > endColumn)
            {
                endColumn += tileCount;
            }

            ColumnCount = endColumn - startColumn;
            RowCount = endRow - startRow;
        }

        public int Zoom
        {
            get
            {
                return zoom;
            }
            private set
            {
                zoom = value;
            }
        }

        public int TotalWorldPixels
        {
            get
            {
                return totalWorldPixels;
            }
            private set
            {
                totalWorldPixels = value;
            }
        }

        public Point Start
        {
            get
            {
                return start;
            }
            private set
            {
                start = value;
            }
        }

        public Point End
        {
            get
            {
                return end;
            }
            private set
            {
                end = value;
            }
        }

        public Size Size
        {
            get
            {
                return size;
            }
            private set
            {
                size = value;
            }
        }

        public int ColumnCount
        {
            get
            {
                return columnCount;
            }
            private set
            {
                columnCount = value;
            }
        }

        public int RowCount
        {
            get
            {
                return rowCount;
            }
            private set
            {
                rowCount = value;
            }
        }

        public int VerticalOutOfBoundsDistanceInPixels
        {
            get
            {
                return verticalOutOfBoundsDistanceInPixels;
            }
            private set
            {
                verticalOutOfBoundsDistanceInPixels = value;
            }
        }

        /// <summary>
        /// Rows and columns count from 0 within the grid. Only the first row and column are trimmed
        /// at Start, and only the last at End; a remainder of 0 at End means the edge falls on a
        /// tile boundary, so the whole tile is kept. With 256-pixel tiles, Start (300,100) and End
        /// (800,600) give three rows and columns, with cell (0,0) bounds (44,100,212,156) and cell
        /// (2,2) bounds (0,0,32,88).
        /// </summary>
        public TileCell GetTileCell(int row, int column)
        {
            var top = 0;
            var bottom = tileSize;
            var left = 0;
            var right = tileSize;
            if (row == 0)
            {
                top = Start.Y % tileSize;
            }
            if (column == 0)
            {
                left = Start.X % tileSize;
            }
            if (row == RowCount - 1)
            {
                bottom = End.Y % tileSize;
                if (bottom == 0)
                {
                    bottom = tileSize;
                }
            }
            if (column == ColumnCount - 1)
            {
                right = End.X % tileSize;
                if (right == 0)
                {
                    right = tileSize;
                }
            }
            var bounds = new Rectangle(left, top, right - left, bottom - top);
            // The modulo wraps the absolute index back into 0 to tilesAtZoom - 1, so in the wrap
            // example above, grid column 1 maps to tile column 0.
            return new TileCell
            {
                Column = (column + startColumn) % tilesAtZoom,
                Row = (row + startRow) % tilesAtZoom,
                Bounds = bounds
            };
        }
    }
}
