/*
 * Rebuilds a cluster's arc route from a recorded tracking or a point route in two stages. Execute
 * takes the tour from the tracking, or from the route if there is no tracking, and hands it to a
 * CollectionPointTourSequenceReconstructor along with candidate collection points, the search
 * radius and the update flag. That reconstructor returns tour sequences keyed by collection point,
 * and their values feed RouteReconstructionByTourSequences, whose arc route is returned. The
 * public properties must be set before calling Execute.
 */
using Zalnetec.Library.Controllers;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Waste.CollectionPoints;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Planning.Clustering.Generation.Reconstruction
{
    public class RouteReconstructionByCollectionPoints : Verbose
    {
        ResourceManager resources;

        Cluster cluster;
        Tracking tracking;
        PointRoute route;

        public double MaxDistanceBetweenTrackAndRoadNetwork { get; set; }
        public bool UpdateTourSequences { get; set; }

        public bool UseWaypointsOnly { get; set; }

        public RouteReconstructionByCollectionPoints(ResourceManager resources, Cluster cluster, Tracking tracking, PointRoute route) : base(false)
        {
            this.cluster = cluster;
            this.tracking = tracking;
            this.route = route;
            this.resources = resources;
        }

        public ArcRoute Execute()
        {
            // The tracking wins when both are given; if both are null the tour stays null.
            Tour tour = null;
            if (tracking != null)
            {
                tour = tracking.Tour; 
            }
            else if (route != null)
            {
                tour = route.Tour;
            }

            CollectionPointTourSequenceReconstructor reconstructor = new CollectionPointTourSequenceReconstructor();

            reconstructor.Scenario = cluster.Set.Scenario;

            // Candidates are only the collection points whose tour list contains this tour.
            reconstructor.CollectionPoints = resources.GetAll<CollectionPoint>(x => x.TourList.Contains(tour)).ToList();
            // If no collection point lists the tour, every collection point becomes a candidate,
            // so a tour with no assigned points can still be matched.
            if (reconstructor.CollectionPoints.Count == 0)
            {
                reconstructor.CollectionPoints = resources.GetAll<CollectionPoint>().ToList();
            }

            reconstructor.SearchRadius = MaxDistanceBetweenTrackAndRoadNetwork;
            reconstructor.UpdateTourSequences = UpdateTourSequences;
            // Uses the same precedence as the tour lookup above, so reconstructor.Tour matches the
            // tour used to filter the candidates.
            if (tracking != null)
            {
                reconstructor.Tour = tracking.Tour;
            }
            else if (route != null)
            {
                reconstructor.Tour = route.Tour;
            }
            reconstructor.Tracking = tracking;
            reconstructor.Route = route;

            Dictionary<CollectionPoint, TourSequence> tourSequences = reconstructor.Execute();

            // Only the sequences go to the second stage; their collection-point keys are dropped.
            RouteReconstructionByTourSequences routeReconstructionByTourSequences = new RouteReconstructionByTourSequences(resources, cluster, reconstructor.Tour, tourSequences.Values);

            return routeReconstructionByTourSequences.Execute();
        }
    }
}
