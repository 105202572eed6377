/*
 * Collects the connecting edges that shortest paths between required points use, leaving out the
 * required edges themselves. The Network variant asks the shared Dijkstra instance for a path
 * between every ordered pair of intersections touched by the required arcs, in parallel. The
 * generic QuikGraph variant runs one search per vertex and reads all targets from the recorded
 * predecessors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Algorithms.Routing;
using Zalnetec.Library.Extensions;
using System.Diagnostics;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using System.Threading.Tasks;
using QuikGraph.Algorithms.ShortestPath;
using QuikGraph.Algorithms.Observers;

namespace zalnetec.awm.Algorithms.Networks
{
    public static class TransitiveHull
    {

        public static IList<Arc> GetTransitiveHull(IReadOnlyCollection<Arc> required, Network network)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            IList<Arc> hull = new List<Arc>();

            IReadOnlyCollection<Intersection> requiredIntersections = required.GetIntersections(false);

            // Get(i, j) does not cache trees, so each pair runs its own search that stops at j. An
            // unreachable pair throws PathNotFoundException, which Parallel.ForEach rethrows
            // wrapped in an AggregateException.
            IShortestPath shortestPath = Dijkstra.Instance(network, false);
            Parallel.ForEach(requiredIntersections, (i) =>
            {
                foreach (Intersection j in requiredIntersections)
                {
                    List<Arc> path = shortestPath.Get(i, j).ToList();
                    path.RemoveRange(required);
                    // The body runs concurrently and List is not thread-safe. Paths are appended
                    // without checking for duplicates, so an arc shared by several paths appears
                    // once per path.
                    lock (hull)
                    {
                        hull.AddRange(path);
                    }
                }
            });

            stopwatch.Stop();
            return hull;
        }

        /// <summary>
        /// Begin and end may be null and are then left out. Unreachable pairs are skipped silently
        /// instead of raising an exception.
        /// </summary>
        public static IList<TEdge> GetTransitiveHull<TVertex, TEdge>(QuikGraph.IVertexAndEdgeListGraph<TVertex, TEdge> graph, IReadOnlyCollection<TEdge> requiredEdges, TVertex begin, TVertex end, Func<TEdge, double> Weights)
            where TEdge : QuikGraph.IEdge<TVertex>
        {
            List<TEdge> result = new List<TEdge>();

            // A zero heuristic makes A* behave like Dijkstra.
            var astar = new QuikGraph.Algorithms.ShortestPath.AStarShortestPathAlgorithm<TVertex, TEdge>(graph, Weights, v => 0);
            // The HashSet merges a vertex that is shared by several required edges or by begin and
            // end.
            HashSet<TVertex> visitedVertices = new HashSet<TVertex>();
            if (begin != null)
                visitedVertices.Add(begin);
            if (end != null)
                visitedVertices.Add(end);

            foreach (var e in requiredEdges)
            {
                visitedVertices.Add(e.Source);
                visitedVertices.Add(e.Target);
            }

            // und jetzt alle besuchen...
            int vertexNumber = 1;
            foreach (TVertex fromVertex in visitedVertices)
            {
                // Progress is printed for the first vertex and for every hundredth after it.
                if (vertexNumber % 100 == 0 || vertexNumber == 1)
                {
                    Console.WriteLine("{0} / {1}", vertexNumber, visitedVertices.Count);
                }
                vertexNumber++;

                // A new observer per source keeps predecessors from the previous computation out
                // of this one. Disposing the Attach result detaches it after Compute.
                var observer = new VertexPredecessorRecorderObserver<TVertex, TEdge>();
                using (observer.Attach(astar))
                    astar.Compute(fromVertex);
                foreach (var toVertex in visitedVertices)
                {
                    if (!fromVertex.Equals(toVertex))
                    {
                        IEnumerable<TEdge> path;
                        if (observer.TryGetPath(toVertex, out path))
                        {
                            foreach (var e in path)
                            {
                                // Both checks are linear scans, so the result keeps each edge
                                // once. For example, if required edges A→B and C→D are joined by
                                // the edge B→C, then B→C is added when B→C is found and is skipped
                                // on every later path through it.
                                if (!requiredEdges.Contains(e) && !result.Contains(e))
                                    result.Add(e);
                            }
                        }
                    }
                }
            }


            return result;
        }
    }
}
