/*
 * Rebuilds a point route from collection events. Between successive distinct valid positions it
 * computes a road route and adds its path points as plain route points. Each event then adds one
 * BEIDSEITIG point carrying the vat name and, if present, its collection point. Progress is
 * reported per event, and the result is optionally shifted.
 */
using zalnetec.awm.Syralor;
using zalnetec.awm.Gis;
using zalnetec.awm.Waste.CollectionEvents;
using Zalnetec.Library.Controllers;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;

namespace zalnetec.awm.Transport.PointRoutes.Serialization
{
    public class PointRouteReconstruction : Verbose
    {
        public PointRouteReconstruction() : base(false)
        {
        }

        public PointRoute Reconstruct(IReadOnlyCollection<CollectionEvent> points, bool shift)
        {
            var toReturn = new PointRoute();

            // First() throws on an empty collection, so callers must pass at least one event.
            var lastPosition = points.First().Position;
            for (int i = 0; i < points.Count; i++)
            {
                var point = points.ElementAt(i);

                // Routing is skipped for the first event, for repeated positions and for invalid
                // ones. Because lastPosition only moves to valid positions, the next valid event
                // is routed from the last valid one.
                if (point.Position.IsReallyValid() && lastPosition.IsReallyValid() && !lastPosition.Equals(point.Position))
                {
                    var route = new Route(new RouteStop(lastPosition), new RouteStop(point.Position));
                    route.Calculate();

                    foreach (var pathPosition in route.GetDirections().Points)
                    {
                        var pathPoint = new PointRoutePoint();
                        pathPoint.Position = pathPosition;
                        toReturn.Add(pathPoint);
                    }
                }

                var prp = new PointRoutePoint();
                prp.Position = point.Position;
                prp.Type = PointBaseType.BEIDSEITIG;
                prp.Comment = point.Vat.Name;

                var collectionPoint = point.Vat.CollectionPoint;
                if (collectionPoint != null)
                {
                    prp.CollectionPoints.Add(collectionPoint);
                }

                toReturn.Add(prp);

                if (point.Position.IsReallyValid())
                {
                    lastPosition = point.Position;
                }

                OnProgressChanged(i, points.Count, true);
            }

            if (shift)
            {
                GeographicHelper.Shift(toReturn, 2);
            }

            return toReturn;
        }
    }
}
