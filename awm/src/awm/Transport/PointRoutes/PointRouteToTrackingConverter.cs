/*
 * Builds a new tracking from a point route. It copies the name, description and tour, stamps the
 * current time as the recording time, and adds one waypoint per route point in route order, with
 * that point's name, position, type and comment.
 */
using Zalnetec.Library.Data;
using zalnetec.awm.Transport.Trackings;

namespace zalnetec.awm.Transport.PointRoutes
{
    public class PointRouteToTrackingConverter
    {
        public Tracking ConvertToTracking(PointRoute route)
        {
            Tracking tracking = new Tracking();
            tracking.Description = route.Description;
            tracking.Name = route.Name;
            tracking.Recorded = System.DateTime.Now;
            tracking.Tour = route.Tour;

            foreach (var item in route)
            {
                tracking.Add(Convert(item));
            }
            return tracking;
        }

        private TrackingWaypoint Convert(PointRoutePoint prp)
        {
            return new TrackingWaypoint()
            {
                Name = prp.Name,
                Position = prp.Position,
                Type = prp.Type,
                Comment = prp.Comment
            };
        }
    }
}
