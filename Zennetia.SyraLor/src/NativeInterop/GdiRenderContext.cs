using System;
using System.Collections;
using System.Drawing;
using Zennetia.SyraLor.Exceptions;
using SyraLor = Zennetia.SyraLor;

namespace NativeInterop
{
    /// <summary>
    /// Tracks occupied screen areas as two bit grids, Primary and Overlay, with one bit per 5 by 5
    /// pixel cell, so tests and placements snap to cell boundaries.
    /// </summary>
    internal class GdiRenderContext : SyraLor.RenderContext
    {
        private const int _divisor = 5;

        private SyraLor.RenderMode _mode;

        private SyraLor.IMap _map;
        private BitArray _primaryMaskArray;
        private BitArray _overlayMaskArray;
        private int _xArraySize;
        private Size _size;

        internal GdiRenderContext(SyraLor.IMap map)
        {
            _map = map;
            // Rounding up makes partial cells at the right and bottom edges still get a bit; a 101
            // pixel wide map gives 21 columns.
            _xArraySize = (int)Math.Ceiling((decimal)map.Size.Width / _divisor);
            int yArraySize = (int)Math.Ceiling((decimal)map.Size.Height / _divisor);
            _primaryMaskArray = new BitArray(_xArraySize * yArraySize);
            _overlayMaskArray = new BitArray(_xArraySize * yArraySize);
            // The size is kept so CanReuse can check that a new map needs grids of the same
            // dimensions.
            _size = map.Size;
        }

        /// <summary>
        /// Row-major index into the grids; a cell is free only if it is clear in every mask named
        /// in which, so passing neither flag always reports free.
        /// </summary>
        private bool testBucket(int bx, int by, SyraLor.RenderMask which)
        {
            int i = by * _xArraySize + bx;
            return (((which & SyraLor.RenderMask.Overlay) == 0 || !_overlayMaskArray[i])
                && ((which & SyraLor.RenderMask.Primary) == 0 || !_primaryMaskArray[i]));
        }

        private void placeBucket(int bx, int by, SyraLor.RenderMask which)
        {
            int i = by * _xArraySize + bx;
            if ((which & SyraLor.RenderMask.Overlay) != 0)
                _overlayMaskArray[i] = true;
            if ((which & SyraLor.RenderMask.Primary) != 0)
                _primaryMaskArray[i] = true;
        }

        public override SyraLor.IMap Map { get { return _map; } }

        public override SyraLor.RenderMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        /// <summary>
        /// Tests whether a rectangle is available on the provided mask(s).
        /// </summary>
        /// <param name="rect">The rectangle to test.</param>
        /// <param name="buffer">The extra buffer area around the rectangle to test.</param>
        /// <param name="angle">The angle of rotation (degrees) of the rectangle.</param>
        /// <param name="which">The mask(s) to test.</param>
        public override bool Test(Rectangle rect, int buffer, double angle, SyraLor.RenderMask which)
        {
            return Test(rect.X, rect.Y, rect.Width, rect.Height, buffer, angle, which);
        }
        /// <summary>
        /// Tests whether a rectangle is available on the Primary mask.
        /// </summary>
        /// <param name="rect">The rectangle to test.</param>
        /// <param name="buffer">The extra buffer area around the rectangle to test.</param>
        /// <param name="angle">The angle of rotation (degrees) of the rectangle.</param>
        public override bool Test(Rectangle rect, int buffer, double angle)
        {
            return Test(rect, buffer, angle, SyraLor.RenderMask.Primary);
        }
        /// <summary>
        /// Tests whether a rectangle is available on the provided mask(s).
        /// </summary>
        /// <param name="x">The x-component of the corner of the rectangle to test.</param>
        /// <param name="y">The y-component of the corner of the rectangle to test.</param>
        /// <param name="width">The width of the rectangle to test.</param>
        /// <param name="height">The height of the rectangle to test.</param>
        /// <param name="buffer">The extra buffer area around the rectangle to test.</param>
        /// <param name="angle">The angle of rotation (degrees) of the rectangle.</param>
        /// <param name="which">The mask(s) to test.</param>
        public override bool Test(int x, int y, int width, int height, int buffer, double angle, SyraLor.RenderMask which)
        {
            if (_mode == SyraLor.RenderMode.PostLabelling)
                throw new SyraLor.Exceptions.MapLabelException("Cannot test label positions after labelling");

            // A rectangle starting left of or above the map, or as wide or tall as the map, is
            // rejected outright, so tests near the top and left edges fail even where the cells
            // are clear.
            if ((x < 0) || (y < 0) || (width >= _map.Size.Width) || (height >= _map.Size.Height))
                return false;

            // The end bound is divided with truncation, so a cell only partly covered at the right
            // or bottom is not checked; a rectangle narrower than one cell can check no cells and
            // pass.
            for (int bx = Math.Max(x, 0) / _divisor; bx < Math.Min((x + width), _map.Size.Width) / _divisor; bx++)
                for (int by = Math.Max(y, 0) / _divisor; by < Math.Min((y + height), _map.Size.Height) / _divisor; by++)
                    if (!testBucket(bx, by, which))
                        return false;

            return true;
        }
        /// <summary>
        /// Tests whether a rectangle is available on the Primary mask.
        /// </summary>
        /// <param name="x">The x-component of the corner of the rectangle to test.</param>
        /// <param name="y">The y-component of the corner of the rectangle to test.</param>
        /// <param name="width">The width of the rectangle to test.</param>
        /// <param name="height">The height of the rectangle to test.</param>
        /// <param name="buffer">The extra buffer area around the rectangle to test.</param>
        /// <param name="angle">The angle of rotation (degrees) of the rectangle.</param>
        public override bool Test(int x, int y, int width, int height, int buffer, double angle)
        {
            return Test(x, y, width, height, buffer, angle, SyraLor.RenderMask.Primary);
        }
        /// <summary>
        /// Places a rectangle in a provided mask(s).
        /// </summary>
        /// <param name="rect">The rectangle to place.</param>
        /// <param name="buffer">The extra buffer area around the rectangle to place.</param>
        /// <param name="angle">The angle of rotation (degrees) of the rectangle.</param>
        /// <param name="which">The mask(s) to place in.</param>
        public override void Place(Rectangle rect, int buffer, double angle, SyraLor.RenderMask which)
        {
            Place(rect.X, rect.Y, rect.Width, rect.Height, buffer, angle, which);
        }
        /// <summary>
        /// Places a rectangle in Primary mask.
        /// </summary>
        /// <param name="rect">The rectangle to place.</param>
        /// <param name="buffer">The extra buffer area around the rectangle to place.</param>
        /// <param name="angle">The angle of rotation (degrees) of the rectangle.</param>
        public override void Place(Rectangle rect, int buffer, double angle)
        {
            Place(rect, buffer, angle, SyraLor.RenderMask.Primary);
        }
        /// <summary>
        /// Places a rectangle in a provided mask(s).
        /// </summary>
        /// <param name="x">The x-component of the corner of the rectangle to place.</param>
        /// <param name="y">The y-component of the corner of the rectangle to place.</param>
        /// <param name="width">The width of the rectangle to place.</param>
        /// <param name="height">The height of the rectangle to place.</param>
        /// <param name="buffer">The extra buffer area around the rectangle to place.</param>
        /// <param name="angle">The angle of rotation (degrees) of the rectangle.</param>
        /// <param name="which">The mask(s) to place in.</param>
        public override void Place(int x, int y, int width, int height, int buffer, double angle, SyraLor.RenderMask which)
        {
            if (_mode == SyraLor.RenderMode.PostLabelling)
                throw new SyraLor.Exceptions.MapLabelException("Cannot place labels after labelling");

            // Placement uses the same cell range as Test and clamps negative starts to zero, so a
            // rectangle can be placed partly off-map even though Test would reject it.
            for (int bx = Math.Max(x, 0) / _divisor; bx < Math.Min((x + width), _map.Size.Width) / _divisor; bx++)
                for (int by = Math.Max(y, 0) / _divisor; by < Math.Min((y + height), _map.Size.Height) / _divisor; by++)
                    placeBucket(bx, by, which);
        }
        /// <summary>
        /// Places a rectangle in Primary mask.
        /// </summary>
        /// <param name="x">The x-component of the corner of the rectangle to place.</param>
        /// <param name="y">The y-component of the corner of the rectangle to place.</param>
        /// <param name="width">The width of the rectangle to place.</param>
        /// <param name="height">The height of the rectangle to place.</param>
        /// <param name="buffer">The extra buffer area around the rectangle to place.</param>
        /// <param name="angle">The angle of rotation (degrees) of the rectangle.</param>
        public override void Place(int x, int y, int width, int height, int buffer, double angle)
        {
            Place(x, y, width, height, buffer, angle, SyraLor.RenderMask.Primary);
        }

        /// <summary>
        /// Reuse needs binary repository mode and a map of exactly the same pixel size, since the
        /// grid dimensions depend only on size.
        /// </summary>
        internal override bool CanReuse(SyraLor.IMap map)
        {
            if (!SyraLor.Repositories.Repository.IsUseBinaryRepository)
                return false;

            if (!_size.Equals(map.Size))
                return false;

            // Rebinding to the new map keeps the existing mask bits; clearing them is left to
            // Reset.
            _map = map;

            return true;
        }

        /// <summary>
        /// Clears every occupied cell in both masks without reallocating them.
        /// </summary>
        internal override void Reset()
        {
            _primaryMaskArray.SetAll(false);
            _overlayMaskArray.SetAll(false);
        }

        public override void Dispose()
        {
        }
    }
}
