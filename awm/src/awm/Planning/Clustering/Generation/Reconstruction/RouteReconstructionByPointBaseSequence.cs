using zalnetec.awm.Algorithms.Routing;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library.Controllers;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Planning.Clustering.Generation.Reconstruction
{
    /// <summary>
    /// Diese Klasse ist für die Rekonstruktion einer Tourroute anhand einer Sequenz von Punkten zuständig.
    /// Die Knoten bzw. Arcs des Straßennetzwerkes werden anhand der Punkte und einem Suchradius ermittelt.
    /// </summary>
    public class RouteReconstructionByPointBaseSequence : Verbose
    {
        private IEnumerable<PointBase> points;
        private Cluster cluster;
        
        /// <summary>
        /// Initialisiert eine neue Instanz dieser Klasse
        /// </summary>
        /// <param name="points">Wegpunktsequenz</param>
        /// <param name="cluster">Cluster</param>
        public RouteReconstructionByPointBaseSequence(IEnumerable<PointBase> points ,Cluster cluster) : base(false)
        {
            this.cluster = cluster;
            this.points = points;
        }

        /// <summary>
        /// Ruft den Suchradius in der Karteneinheit ab oder legt ihn fest
        /// </summary>
        public double SearchRadius { get; set; }      

        /// <summary>
        /// Rekonstruiert die Route anhand der Punktsequenz
        /// </summary>
        /// <returns></returns>
        public ArcRoute Execute()
        {
            // Holds the second-to-last added arc, so a point does not re-add the arc it just left.
            // This stops A-B-A flicker between neighbouring segments.
            Arc lastArc = null;
            ArcRoute arcRoute = new ArcRoute();
            foreach (var point in points)
            {
                Arc arc = null;
                // Points with no segment within SearchRadius are skipped and add nothing to the
                // route.
                RoadNetworkHelper.GetNearestSegment(point.Position, cluster.Set.Scenario.Network, SearchRadius, out arc);
                if (arc != null)
                {
                    if (arcRoute.Sections.Count == 0)
                    {
                        arcRoute.Add(arc, false);                        
                    }
                    else
                    {
                        // Consecutive points on the same arc, or on its reverse, add only one
                        // section.
                        if (arcRoute.Sections.Last().Arc != arc && arcRoute.Sections.Last().Arc.Reverse != arc)
                        {
                            if (lastArc != arc)
                            {
                                arcRoute.Add(arc, false);
                            }
                        }
                    }
                    if (arcRoute.Sections.Count > 1)
                    {
                        lastArc = arcRoute.Sections[arcRoute.Sections.Count - 2].Arc;
                    }                    
                }
                // IndexOf gives the first occurrence, so repeated points report an earlier
                // progress value. The sequence is enumerated again on every point.
                OnProgressChanged(points.ToList().IndexOf(point), points.Count());
            }
            IShortestPath dijkstra = Dijkstra.Instance(cluster.Set.Scenario.Network, false);
            // Sections so far are only the snapped arcs. Connect fills the gaps between them with
            // shortest paths.
            arcRoute.Connect(dijkstra);
            return arcRoute;
        }
    }
}
