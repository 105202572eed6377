using System.Collections.Generic;
using NativeInterop;

namespace Zennetia.SyraLor.Indexes
{
    /// <summary>
    /// Maps areas and points to 64-bit Hilbert curve keys, and splits areas into key ranges for
    /// range queries.
    /// </summary>
    public class HilbertIndex
    {
        /// <summary>
        /// Generates a 64-bit hilbert curve key for a given bounding box.
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public ulong GetKey(BoundingBox box)
        {
            // P1 is passed as the first corner and P2 as the second, so the box's corners must be
            // in the order the curve code expects.
            return HilbertCurve.ComputePrefixKey(box.P1._x, box.P1._y, box.P2._x, box.P2._y);
        }

        /// <summary>
        /// Generates a 64-bit hilbert curve key for a given location.
        /// </summary>
        /// <param name="loc"></param>
        /// <returns></returns>
        public ulong GetKey(LatLon loc)
        {
            // A point is keyed as a box whose two corners are the same location.
            return HilbertCurve.ComputePrefixKey(loc._x, loc._y, loc._x, loc._y);
        }

        /// <summary>
        /// Generates a hilbert curve query for the given lat lon, using at most maxNumRanges 64-bit ranges.
        /// </summary>
        /// <param name="loc"></param>
        /// <param name="maxNumRanges"></param>
        /// <returns></returns>
        public HilbertQuery Query(LatLon loc, int maxNumRanges)
        {
            // A query for a point goes through a box built from that single location.
            return Query(new BoundingBox(new[] {loc}), maxNumRanges);
        }

        /// <summary>
        /// Generates a hilbert curve query for the given bounding box, using at most maxNumRanges 64-bit ranges.
        /// </summary>
        /// <param name="box"></param>
        /// <param name="maxNumRanges"></param>
        /// <returns></returns>
        public HilbertQuery Query(BoundingBox box, int maxNumRanges)
        {
            // The number of ranges is capped by maxNumRanges, so a lower cap can give coarser
            // ranges that cover keys outside the box.
            List<HilbertRange> ranges = HilbertCurve.GetHilbertRanges(box.P1._x, box.P1._y, box.P2._x, box.P2._y, maxNumRanges);
            return new HilbertQuery(box, ranges.AsReadOnly());
        }
    }
}
