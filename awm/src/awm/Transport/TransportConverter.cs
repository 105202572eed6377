/*
 * Turns routing output into this program's route types: a Directions result becomes a named point
 * route, and a set of arcs becomes a list of route sections.
 */
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using System.Collections.Generic;
using Zennetia.SyraLor.Routing;

namespace zalnetec.awm.Transport
{
    public static class TransportConverter
    {
        public static PointRoute ConvertToPointRoute(Directions dir, string routeName)
        {
            PointRoute result = new PointRoute();
            result.Name = routeName;
            // Adds one route point per direction point, in the same order, with only Position set.
            foreach (Zennetia.SyraLor.LatLon p in dir.Points)
            {
                PointRoutePoint point = new PointRoutePoint();
                point.Position = p;
                result.Add(point);
            }
            return result;
        }

        public static List<ArcRouteSection> ConvertToRouteSections(IEnumerable<Arc> arcs)
        {
            List<ArcRouteSection> result = new List<ArcRouteSection>();
            foreach(Arc a in arcs)
            {
                // Every section is built with false as its second argument.
                result.Add(new ArcRouteSection(a, false));
            }
            return result;
        }
    }
}
