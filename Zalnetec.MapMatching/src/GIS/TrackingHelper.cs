using System.Collections.Generic;
using Zalnetec.MapMatching.Domain;
using Zennetia.SyraLor;

namespace Zalnetec.MapMatching.GIS
{
    public class TrackingHelper
    {
        /// <summary>
        /// Sums distances in feet from firstIndex up to lastIndex inclusive. Invalid or reversed
        /// bounds give 0. The loop condition already stops before index lastIndex + 1.
        /// </summary>
        public static double GetLengthForTrackingPart(List<IMapMatchingPoint> waypoints, int firstIndex, int lastIndex)
        {
            double length = 0;
            if (waypoints.Count >= 2 && firstIndex >= 0 && lastIndex < waypoints.Count && lastIndex > firstIndex)
            {
                IMapMatchingPoint pp = waypoints[firstIndex];
                IMapMatchingPoint p = null;

                // Each step adds the leg to the next point, so the last leg ends at
                // waypoints[lastIndex]. Parts that stop at the list's
                // end are covered only up to the final point.
                for (int i = firstIndex; i < lastIndex && i < waypoints.Count - 1; i++)
                {
                    p = waypoints[i + 1];
                    length += pp.Position.QuickDistanceTo(p.Position, DistanceUnit.Feet);
                    pp = p;
                }
            }
            return length;
        }

        public static BoundingBox GetBoundingBox(IEnumerable<IMapMatchingPoint> points)
        {
            // Grows the box from empty by adding each position. No points yields an empty box.
            BoundingBox result = new BoundingBox();
            foreach (var point in points)
            {
                result.Add(point.Position);
            }
            return result;
        }
    }
}
