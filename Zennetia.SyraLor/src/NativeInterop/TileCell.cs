/*
 * Holds one tile's row and column in the tile grid, plus the part of that tile that the requested
 * area covers; TileGrid.GetTileCell fills it in.
 */
using System.Drawing;

namespace NativeInterop
{
    internal class TileCell
    {
        private int row;
        private int column;
        /// <summary>
        /// Offsets are in the tile's own pixels, measured from its top-left corner.
        /// </summary>
        private Rectangle bounds;

        public int Row
        {
            get
            {
                return this.row;
            }
            set
            {
                this.row = value;
            }
        }

        public int Column
        {
            get
            {
                return this.column;
            }
            set
            {
                this.column = value;
            }
        }

        public Rectangle Bounds
        {
            get
            {
                return this.bounds;
            }
            set
            {
                this.bounds = value;
            }
        }
    }
}
