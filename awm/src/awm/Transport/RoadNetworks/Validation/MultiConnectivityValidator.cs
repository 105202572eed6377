/*
 * For every intersection, groups the arcs listed for it in the routing connection matrix by their
 * end intersection and reports the first end that two arcs share. The matrix comes from the
 * Dijkstra instance for this network and the UseDisabledArcs setting.
 */
using zalnetec.awm.Algorithms.Routing;
using zalnetec.awm.Transport.RoadNetworks.Validation.Problems;
using Zalnetec.Library.Controllers;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Transport.RoadNetworks.Validation
{
    /// <summary>
    /// Finds pairs of intersections that are connected by more than one arc.
    /// </summary>
    public class MultiConnectivityValidator :  AbstractRoadNetworkValidator<MultiConnectionProblem>
    {
        


        public MultiConnectivityValidator(RoadNetwork network, bool useDisabledArcs) : base(network, useDisabledArcs, "Mehrfachverbindungen", "Es wurde keine Mehrfachverbindungen gefunden")
        {

        }



        protected override IEnumerable<MultiConnectionProblem> Implementation()
        {
            List<MultiConnectionProblem> problems = new List<MultiConnectionProblem>();
            var matrix = Dijkstra.Instance(Network, UseDisabledArcs).ConnectionMatrix;
            foreach (var i in Network.GetIntersections(false))
            {
                // Created fresh for each intersection. It remembers the first arc seen for each
                // end, so a duplicate can be reported together with that arc.
                var connections = new Dictionary<awm.Transport.Intersections.Intersection, Arc>();
                foreach (var arc in matrix[i])
                {
                    if(!connections.ContainsKey(arc.End))
                    {
                        connections.Add(arc.End, arc);
                    }
                    else
                    {
                        problems.Add(new MultiConnectionProblem()
                        {
                            Description = $"Zwischen den Kreuzungen {i.Id} und {arc.End.Id} existieren mehrere Verbindungen",
                            FirstArc = connections[arc.End],
                            DuplicateArc = arc,
                        });
                        // Stops at the first duplicate, so an intersection yields at most one
                        // problem. With arcs to j, j, k, k, only the j pair is reported.
                        break;
                    }
                }
            }
            return problems.ToList();
        }
    }
}
