/*
 * Orders waypoints by Time, earliest first, for example to sort a tracking's points
 * chronologically.
 */
using System.Collections.Generic;

namespace zalnetec.awm.Transport.Trackings
{
    public class TrackingWaypointSorter : Comparer<TrackingWaypoint>
    {
        public override int Compare(TrackingWaypoint x, TrackingWaypoint y)
        {
            return x.Time.CompareTo(y.Time);
        }
    }
}
