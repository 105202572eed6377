using zalnetec.awm.Data;
using zalnetec.awm.Geographic.Notes;
using zalnetec.awm.Syralor;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Assigns collection points to the nearest point of a point route and marks that point as a
    /// collection stop; the point route counterpart of TrackingCollectionPointEquipment.
    /// </summary>
    public class PointRouteCollectionPointEquipment
    {
        /// <summary>Metres a collection point may lie away from the route.</summary>
        public int MaxDistanceToRoute { get; set; }

        /// <summary>
        /// When no route point lies within MaxDistanceToRoute, a new point is inserted on the
        /// nearest route segment.
        /// </summary>
        public bool AllowGenerateNewWaypoints { get; set; }

        /// <summary>
        /// Returns one note per collection point that could not be assigned; the route is changed
        /// in place. A collection point already on the route stays where it is.
        /// </summary>
        public IList<Note> ApplyCollectionPoints(PointRoute route, IList<CollectionPoint> collectionPoints)
        {
            var errors = new List<Note>();
            var assigned = new HashSet<CollectionPoint>(route.GetCollectionPoints());
            // The tree holds the points present before this run, so inserted points are not found
            // for later collection points.
            var tree = KDTreeController.Instance.GetTree(route.ToList());

            foreach (var collectionPoint in collectionPoints.Where(cp => !assigned.Contains(cp)))
            {
                PointRoutePoint nearestPoint = KDTreeController.Instance.GetNearestNeighbour(collectionPoint.Position, MaxDistanceToRoute, tree);
                if (nearestPoint == null && AllowGenerateNewWaypoints && route.Count > 1)
                {
                    var nearestSegment = SyralorHelper.GetNearestSegment(collectionPoint.Position, route.ToList(), out double distance);
                    if (distance <= MaxDistanceToRoute)
                    {
                        nearestPoint = PointObjectHelper.Interpolate(nearestSegment.First, nearestSegment.Second, 0.5, new PointRoutePoint() { Type = PointBaseType.WEGPUNKT });
                        nearestPoint.Position = MathUtil.ClosestPoint(collectionPoint.Position, nearestSegment.First.Position, nearestSegment.Second.Position);
                        route.Insert(route.IndexOf(nearestSegment.Second), nearestPoint);
                    }
                }

                if (nearestPoint == null)
                {
                    errors.Add(new Note()
                    {
                        Position = new LatLon(collectionPoint.Position),
                        Description = String.Format("Die Sammelstelle '{0}' konnte nicht zugeordnet werden", collectionPoint.ToString())
                    });
                }
                else
                {
                    nearestPoint.CollectionPoints.Add(collectionPoint);
                    if (!nearestPoint.IsCollectionPoint)
                    {
                        // Only points collected from both sides make a two-sided stop.
                        nearestPoint.Type = collectionPoint.Side == CollectionSide.Beidseitig ? PointBaseType.BEIDSEITIG : PointBaseType.RECHTSSEITIG;
                    }
                    assigned.Add(collectionPoint);
                }
            }
            return errors;
        }
    }
}
