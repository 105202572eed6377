/*
 * Maps each intersection reachable over one arc from a given intersection to an arc that leads
 * there, using the arcs that begin at it.
 */
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using System.Collections.Generic;

namespace zalnetec.awm.Algorithms.Neighbourhood
{
    public class NeighbourhoodSearch
    {
        public Dictionary<Intersection, Arc> GetReachableIntersections(IReadOnlyCollection<Arc> arcs, Intersection intersection)
        {
            var result = new Dictionary<Intersection, Arc>();
            foreach(var arc in arcs.WithBeginIntersection(intersection))
            {
                // Only the first arc found to each end intersection keeps its entry, so parallel
                // arcs are dropped.
                if(!result.ContainsKey(arc.End))
                {
                    result.Add(arc.End, arc);
                }
            }

            return result;
        }
    }
}
