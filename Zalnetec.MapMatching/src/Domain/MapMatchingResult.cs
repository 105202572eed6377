/*
 * Holds one map-matching run. Each original waypoint is keyed to its matched point in Waypoints
 * and to the street link it was matched onto in WaypointMapping, and AddPointPair and Combine fill
 * both dictionaries together. GetResultAsPointList joins Links into one polyline and inserts each
 * matched position next to its nearest segment. RemoveFalseStreetLinks walks consecutive waypoint
 * triples. When a middle point's link differs from two neighbour links that share an endpoint, it
 * moves that point onto whichever neighbour link heads most toward it, updating both dictionaries
 * in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnetec.MapMatching.GIS;
using Zennetia.SyraLor;

namespace Zalnetec.MapMatching.Domain
{
    public class MapMatchingResult
    {
        /// <summary>
        /// Links is left null and IsActive false here; Date is today's local date at midnight.
        /// </summary>
        public MapMatchingResult()
        {
            Waypoints = new Dictionary<IMapMatchingPoint, IMapMatchingPoint>();
            WaypointMapping = new Dictionary<IMapMatchingPoint, IMapMatchingLink>();
            this.IsActive = false;
            Date = DateTime.Now.Date;
        }

        public string Name { get; set; }
        public DateTime Date { get; set; }
        public string Vehicle { get; set; }
        public Dictionary<IMapMatchingPoint, IMapMatchingPoint> Waypoints { get; set; }
        public Dictionary<IMapMatchingPoint, IMapMatchingLink> WaypointMapping { get; set; }
        public List<IMapMatchingLink> Links { get; set; }
        public bool IsActive { get; set; }

        /// <summary>
        /// Links must be set before this is called; the points of its links are concatenated in
        /// list order.
        /// </summary>
        public List<LatLon> GetResultAsPointList()
        {
            List<LatLon> points = new List<LatLon>();
            foreach (var link in Links)
            {
                points.AddRange(link.Points);
            }

            foreach (var item in WaypointMapping)
            {
                int index = StreetLinkHelper.GetNearestStreetSegment(item.Value, item.Key.Position);
                // The segment's end point is looked up with IndexOf, so the matched position goes
                // before the first occurrence of that point. For a link A, B, C whose nearest
                // segment is index 0, it lands between A and B.
                var nextPoint = item.Value.Points[index + 1];

                //We attach the matched Waypoint to the line directly before the nearest point of the link.
                points.Insert(points.IndexOf(nextPoint), Waypoints[item.Key].Position);
            }

            return points;
        }

        /// <summary>
        /// Both dictionaries are keyed by the original waypoint, and Dictionary.Add throws
        /// ArgumentException for a key already present.
        /// </summary>
        public void AddPointPair(IMapMatchingPoint orgWp, IMapMatchingPoint matchedWp, IMapMatchingLink matchedLink)
        {
            Waypoints.Add(orgWp, matchedWp);
            WaypointMapping.Add(orgWp, matchedLink);
        }

        /// <summary>
        /// Returns the bounding box of the matched points and the corresponding original points.
        /// </summary>
        /// <returns></returns>
        public BoundingBox GetBoundingBox()
        {
            BoundingBox box = TrackingHelper.GetBoundingBox(Waypoints.Keys);
            box.Add(TrackingHelper.GetBoundingBox(Waypoints.Values));
            return box;
        }

        /// <summary>
        /// Appends the content of mmr to this one.
        /// </summary>
        public void Combine(MapMatchingResult mmr)
        {
            // Only the two dictionaries are merged, and Links, Name and the other fields stay as
            // they are. A duplicate key makes Add throw, and the entries added before it remain.
            foreach (var wp in mmr.Waypoints)
            {
                this.Waypoints.Add(wp.Key, wp.Value);
            }
            foreach (var wp in mmr.WaypointMapping)
            {
                this.WaypointMapping.Add(wp.Key, wp.Value);
            }
        }

        /// <summary>
        /// The new dictionaries hold the same point and link objects. Changing a matched point's
        /// Position, as RemoveFalseStreetLinks does, therefore shows in both results. Links and
        /// IsActive are not carried over.
        /// </summary>
        public MapMatchingResult CreateCopy()
        {
            return new MapMatchingResult()
            {
                Date = this.Date,
                Name = this.Name,
                Vehicle = this.Vehicle,
                Waypoints = new Dictionary<IMapMatchingPoint, IMapMatchingPoint>(this.Waypoints),
                WaypointMapping = new Dictionary<IMapMatchingPoint, IMapMatchingLink>(this.WaypointMapping)
            };
        }

        public void RemoveFalseStreetLinks()
        {
            // With fewer than three waypoints there is no middle point to check; with exactly
            // three, the loop runs once, for i = 2.
            if (WaypointMapping.Count < 3)
            {
                return;
            }

            var lp = WaypointMapping.ElementAt(0); //last point
            var cp = WaypointMapping.ElementAt(1); //current point

            for (int i = 2; i < WaypointMapping.Count; i++)
            {
                var np = WaypointMapping.ElementAt(i);

                // connectionPoint is an endpoint shared by the links of lp and np, with lp's first
                // point tried before its last. It stays LatLon.Empty when the links share none,
                // which skips the correction below.
                LatLon connectionPoint = LatLon.Empty;
                if (lp.Value.FirstPoint.Equals(np.Value.FirstPoint) || lp.Value.FirstPoint.Equals(np.Value.LastPoint))
                {
                    connectionPoint = lp.Value.FirstPoint;
                }
                else if (lp.Value.LastPoint.Equals(np.Value.FirstPoint) || lp.Value.LastPoint.Equals(np.Value.LastPoint))
                {
                    connectionPoint = lp.Value.LastPoint;
                }

                //Jump if the link of the current point is different from both neighbours and they are connected.
                if (!cp.Value.Equals(lp.Value) && !cp.Value.Equals(np.Value) && !connectionPoint.Equals(LatLon.Empty))
                {
                    // Each neighbour's heading runs from the connection point along its first
                    // segment into the link. Both headings therefore point away from the shared
                    // endpoint, like the heading to cp, and the two differences are comparable.
                    double directionToCpFromConnection = MathUtil.GetHeading(connectionPoint, cp.Key.Position);
                    double directionOfLp = 0;
                    if (lp.Value.FirstPoint.Equals(connectionPoint))
                    {
                        directionOfLp = MathUtil.GetHeading(lp.Value.FirstPoint, lp.Value.Points[1]);
                    }
                    else //last point
                    {
                        directionOfLp = MathUtil.GetHeading(lp.Value.LastPoint, lp.Value.Points[lp.Value.Points.Count - 2]);
                    }
                    double diffToLp = System.Math.Abs(MathUtil.HeadingDiff(directionToCpFromConnection, directionOfLp));

                    double directionOfNp = 0;
                    if (np.Value.FirstPoint.Equals(connectionPoint))
                    {
                        directionOfNp = MathUtil.GetHeading(np.Value.FirstPoint, np.Value.Points[1]);
                    }
                    else //last point
                    {
                        directionOfNp = MathUtil.GetHeading(np.Value.LastPoint, np.Value.Points[np.Value.Points.Count - 2]);
                    }
                    double diffToNp = System.Math.Abs(MathUtil.HeadingDiff(directionToCpFromConnection, directionOfNp));

                    IMapMatchingLink bestLink;

                    //It is assumed that the better link of lp and np is the one where a waypoint has to be matched to.
                    if (diffToLp < diffToNp)
                    {
                        bestLink = lp.Value;
                    }
                    else
                    {
                        bestLink = np.Value;
                    }

                    // On equal differences np's link wins. cp's original position is projected
                    // onto the nearest segment of the chosen link, and that point replaces the
                    // matched position.
                    int segmentIndex = StreetLinkHelper.GetNearestStreetSegment(bestLink, cp.Key.Position);
                    LatLon p = MathUtil.ClosestPoint(cp.Key.Position, bestLink.Points[segmentIndex], bestLink.Points[segmentIndex + 1]);

                    WaypointMapping[cp.Key] = bestLink;
                    Waypoints[cp.Key].Position = p;
                }

                // lp and cp are struct copies read before the update, so the next triple still
                // sees cp's former link as its lp.
                lp = cp;
                cp = np;
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
