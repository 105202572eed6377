/*
 * Builds a tracking waypoint from a road network node by copying its comment, name, position and
 * type; altitude is not carried over.
 */
using zalnetec.awm.Algorithms.Routing;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.Trackings;
using System;

namespace zalnetec.awm.Transport.ArcRoutes
{
    public class ArcRouteToTrackingConverter
    {
        private TrackingWaypoint Convert(Node node)
        {
            var t = new TrackingWaypoint() { Comment = node.Comment };
            t.Name = node.Name;
            t.Position = node.Position;
            t.Type = node.Type;
            return t;
        }
    }
}
