/*
 * Steps along a linked chain of intersections point by point, feeding each point reached to a
 * distance meter, and answers remaining distance from a fixed route total. Reset must run first;
 * Advance does all stepping, SeekTo repeats it up to a target, and the distance members add back
 * the part of the current segment still ahead.
 */
namespace NativeInterop
{
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Routing;

    /// <summary>
    /// Walks the points of a route's intersections, tracking the distance travelled so far.
    /// </summary>
    internal class RouteCursor
    {
        private DistanceMeter meter;
        private double totalMeters;
        private IntersectionDescription current;
        /// <summary>
        /// Index of the current segment's end point; normally at least 1, so PreviousPoint is
        /// valid.
        /// </summary>
        private int pointIndex;

        internal RouteCursor()
        {
        }

        internal RouteCursor(IntersectionDescription start, double totalDistance, DistanceUnit units)
        {
            Reset(start, totalDistance, units);
        }

        public void Reset(IntersectionDescription start, double totalDistance, DistanceUnit units)
        {
            current = start;
            totalMeters = MathUtil.ConvertUnits(totalDistance, units, DistanceUnit.METERS);
            meter = new DistanceMeter(start.inbound.points[0], 0.0);
            pointIndex = 0;
            // Advancing from 0 leaves the cursor at point 1, or in the next intersection that has
            // a segment.
            Advance();
        }

        /// <summary>
        /// Moves to the next point, stepping into the next intersection with at least two points when needed.
        /// </summary>
        public bool Advance()
        {
            LatLon[] points = current.inbound.points;
            if (pointIndex + 1 < points.Length)
            {
                pointIndex++;
                meter.Add(points[pointIndex]);
                return true;
            }

            IntersectionDescription next = current.next;
            IntersectionDescription lastSkipped = null;
            // Intersections with fewer than two points have no segment and are skipped.
            while (next != null && next.inbound.points.Length < 2)
            {
                lastSkipped = next;
                next = next.next;
            }

            if (next != null)
            {
                current = next;
                pointIndex = 0;
                Advance();
            }
            else if (lastSkipped != null)
            {
                current = lastSkipped;
                // At the route's end a skipped tail intersection becomes current; -1 plus one step
                // lands on its only point, yet false is returned.
                pointIndex = -1;
                Advance();
            }
            return next != null;
        }

        /// <summary>
        /// Moves forward to the given intersection and point. Returns false if the target lies behind
        /// the cursor or the end of the route is reached first.
        /// </summary>
        public bool SeekTo(IntersectionDescription target, int targetPointIndex)
        {
            if (!ReferenceEquals(current, target))
            {
                // Finding current after target means the target is behind, unreachable by moving
                // forward.
                for (IntersectionDescription later = target.next; later != null; later = later.next)
                {
                    if (ReferenceEquals(later, current))
                        return false;
                }
                while (!ReferenceEquals(current, target))
                {
                    if (!Advance())
                        return false;
                }
            }

            // The cursor stops at targetPointIndex + 1, the end of that segment; e.g. with 5
            // points a request for 3 or 10 ends at index 4.
            targetPointIndex = (int)MathUtil.Clamp(targetPointIndex, 0, current.inbound.points.Length - 2);
            while (pointIndex < targetPointIndex + 1)
            {
                if (!Advance())
                    return false;
            }
            return true;
        }

        public LatLon CurrentPoint
        {
            get { return current.inbound.points[pointIndex]; }
        }

        public LatLon PreviousPoint
        {
            get { return current.inbound.points[pointIndex - 1]; }
        }

        public IntersectionDescription CurrentIntersection
        {
            get { return current; }
        }

        /// <summary>
        /// Returns the part of the current segment ahead of location's projection onto it; 0 with
        /// no previous point.
        /// </summary>
        public double DistanceBeforeCurrent(DistanceUnit units, LatLon location)
        {
            if (pointIndex > 0)
            {
                LatLon closest = MathUtil.QuickClosestPointOnLine(location, PreviousPoint, CurrentPoint);
                return closest.DistanceTo(CurrentPoint, units);
            }
            return 0.0;
        }

        public double RemainingDistance(DistanceUnit units)
        {
            LatLon[] points = current.inbound.points;
            // Using the segment start counts the whole current segment as still ahead.
            LatLon from = points.Length == 1 ? points[0] : points[pointIndex - 1];
            return RemainingDistance(units, from);
        }

        public double RemainingDistance(DistanceUnit units, LatLon location)
        {
            double total = MathUtil.ConvertUnits(totalMeters, DistanceUnit.METERS, units);
            // E.g. total 1000 m, meter 400 m at CurrentPoint, location 30 m short of it: 1000 −
            // 400 + 30 = 630 m.
            return total - meter.Distance(units) + DistanceBeforeCurrent(units, location);
        }

        public RouteCursor Clone()
        {
            RouteCursor copy = new RouteCursor();
            copy.current = current;
            copy.pointIndex = pointIndex;
            // Cloning the meter keeps each cursor's distance separate; the intersections stay
            // shared.
            copy.meter = meter.Clone();
            copy.totalMeters = totalMeters;
            return copy;
        }
    }
}
