/*
 * Contract for shortest-path searches between intersections that return path arcs; GetShortest
 * also reports which destination it chose.
 */
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using System.Collections.Generic;

namespace zalnetec.awm.Algorithms.Routing
{
    public interface IShortestPath
    {
        IList<Arc> Get(Intersection from, Intersection to);

        IList<Arc> GetShortest(Intersection from, IEnumerable<Intersection> destinations, out Intersection bestDestination);

        void Clear();
    }
}
