using System;
using System.Drawing;

namespace NativeInterop
{
    /// <summary>
    /// A rectangle of grid cells (or pixels) in screen orientation: y grows downwards, so
    /// TopRightY is the top and BottomLeftY the bottom edge. Cell ranges include both ends.
    /// </summary>
    internal class CellRange
    {
        internal int BottomLeftX;
        internal int BottomLeftY;
        internal int TopRightX;
        internal int TopRightY;
        private bool isEmpty;

        internal CellRange()
        {
        }

        /// <summary>
        /// The range from origin (top left) spanning size.
        /// </summary>
        internal CellRange(Point origin, Size size)
            : this(origin, new Point(origin.X + size.Width, origin.Y + size.Height))
        {
        }

        internal CellRange(Point topLeft, Point bottomRight)
        {
            BottomLeftX = topLeft.X;
            TopRightY = topLeft.Y;
            TopRightX = bottomRight.X;
            BottomLeftY = bottomRight.Y;
        }

        /// <summary>
        /// A new range holding no cell yet, grown by AddPoint.
        /// </summary>
        internal static CellRange CreateTesterRow
        {
            get { return new CellRange() { isEmpty = true }; }
        }

        internal Point TopLeft
        {
            get { return new Point(BottomLeftX, TopRightY); }
        }

        internal Point BottomRight
        {
            get { return new Point(TopRightX, BottomLeftY); }
        }

        /// <summary>
        /// Grows the range to hold the point.
        /// </summary>
        internal void AddPoint(Point point)
        {
            if (isEmpty)
            {
                BottomLeftX = TopRightX = point.X;
                TopRightY = BottomLeftY = point.Y;
                isEmpty = false;
                return;
            }
            BottomLeftX = Math.Min(BottomLeftX, point.X);
            TopRightX = Math.Max(TopRightX, point.X);
            TopRightY = Math.Min(TopRightY, point.Y);
            BottomLeftY = Math.Max(BottomLeftY, point.Y);
        }

        internal void CopyFrom(CellRange other)
        {
            BottomLeftX = other.BottomLeftX;
            BottomLeftY = other.BottomLeftY;
            TopRightX = other.TopRightX;
            TopRightY = other.TopRightY;
            isEmpty = other.isEmpty;
        }
    }
}
