using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Measures the length of a path point by point: each point added extends the path from the
    /// previous one by the great-circle distance between them.
    /// </summary>
    [Unobfuscated]
    public class DistanceMeter
    {
        private LatLon last = LatLon.Empty;
        private bool hasPoint;
        private double radians;

        public DistanceMeter()
        {
        }

        /// <summary>Starts at a point with a distance already covered, in radians.</summary>
        public DistanceMeter(LatLon start, double initialRadians)
        {
            last = start;
            hasPoint = true;
            radians = initialRadians;
        }

        /// <summary>Extends the path to <paramref name="point"/>.</summary>
        public void Add(LatLon point)
        {
            if (hasPoint)
                radians += last.DistanceTo(point, DistanceUnit.RADIANS);
            last = point;
            hasPoint = true;
        }

        /// <summary>Extends the path through the points, in order.</summary>
        public void AddPoints(IEnumerable<LatLon> points)
        {
            if (points == null)
                return;
            foreach (LatLon point in points)
                Add(point);
        }

        /// <summary>Length of the path so far.</summary>
        public double Distance(DistanceUnit units)
        {
            return MathUtil.DistToUnits(radians, units);
        }

        /// <summary>The last point added, or LatLon.Empty.</summary>
        public LatLon LastPoint
        {
            get { return last; }
        }

        /// <summary>Forgets the path: no point and no distance.</summary>
        public void ClearFull()
        {
            last = LatLon.Empty;
            hasPoint = false;
            radians = 0;
        }

        public DistanceMeter Clone()
        {
            return (DistanceMeter)MemberwiseClone();
        }
    }
}
