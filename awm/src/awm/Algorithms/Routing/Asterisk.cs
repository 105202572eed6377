/*
 * Runs an A* search for the shortest arc path between two intersections of a road network, with
 * one cached instance per network. Get clears the per-search state, runs GetShortestPath only when
 * the start and end pair is not yet in the path cache, and returns a copy of the cached arc list,
 * while GetShortest calls Get for each candidate destination. The score tables, open and closed
 * sets and came_from are shared by every search on the instance, and GetShortestPath does not
 * reset them itself. Path cost is arc length in meters and the heuristic is the straight-line
 * QuickDistanceTo in meters.
 */
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library.Data.Collections;

namespace zalnetec.awm.Algorithms.Routing
{
    public class Asterisk : IShortestPath
    {
        private IDictionary<Intersection, double> g_score = new Dictionary<Intersection, double>();
        private IDictionary<Intersection, double> h_score = new Dictionary<Intersection, double>();
        private IDictionary<Intersection, double> f_score = new Dictionary<Intersection, double>();
        /// <summary>
        /// Holds the arc by which each node was reached on its best known route; ReconstructPath
        /// follows these arcs back to the start.
        /// </summary>
        private IDictionary<Intersection, Arc> came_from = new Dictionary<Intersection, Arc>();
        // Order in which nodes were first scored, used to order nodes with equal f_score
        private IDictionary<Intersection, int> insertion_order = new Dictionary<Intersection, int>();

        /// <summary>
        /// Shared across all callers: Instance returns the same object for a network until
        /// NewInstance replaces it.
        /// </summary>
        private static Dictionary<Network, Asterisk> instances = new Dictionary<Network, Asterisk>();

        public static Asterisk Instance(Network network)
        {
            if (!instances.ContainsKey(network))
            {
                instances.Add(network, new Asterisk(network));
            }

            return instances[network];
        }
        
        /// <summary>
        /// Discards the existing instance and makes a new one.
        /// </summary>
        public static Asterisk NewInstance(Network network)
        {
            if (instances.ContainsKey(network))
            {
                instances.Remove(network);
            }

            return Instance(network);
        }

        /// <summary>
        /// Results keyed by start and then end; an empty list is stored when no path was found, so
        /// that pair is not searched again.
        /// </summary>
        private IDictionary<Intersection, IDictionary<Intersection, IList<Arc>>> cachedPaths =
            new Dictionary<Intersection, IDictionary<Intersection, IList<Arc>>>();

        private OrderedSet<Intersection> open;
        private HashSet<Intersection> closed;
        private Network network;


        private Asterisk(Network network)
        {
            this.network = network;

            // Any change to arcs resets the search state and the cachedPaths results.
            network.ArcListChanged += (sender, args) => { Clear(); cachedPaths.Clear(); };
            network.ArcChanged += (sender, arc) => { Clear(); cachedPaths.Clear(); };

            open = new OrderedSet<Intersection>(CompareByFScore);
            closed = new HashSet<Intersection>();
        }


        /// <summary>
        /// Orders the open set by f = g + h; nodes with equal f are ordered by the time they were
        /// first scored, so the OrderedSet never treats two nodes as equal.
        /// </summary>
        private int CompareByFScore(Intersection n1, Intersection n2)
        {
            // Example: two nodes with f 10 that were scored third and fifth are ordered with the
            // third-scored one first.
            if (f_score[n1] < f_score[n2])
                return -1;
            else if (f_score[n1] > f_score[n2])
                return 1;
            // Only the very same node compares as equal, so Remove and Contains on the open set
            // find exactly that node.
            if (ReferenceEquals(n1, n2))
                return 0;
            return insertion_order[n1].CompareTo(insertion_order[n2]);
        }

        /// <summary>
        /// Recurses back to the start node, which has no came_from entry and yields the empty list,
        /// so arcs are appended in order from start to currentNode.
        /// </summary>
        private IList<Arc> ReconstructPath(Intersection currentNode)
        {
            IList<Arc> path = new List<Arc>();


            if (came_from.ContainsKey(currentNode))
            {
                path = ReconstructPath(came_from[currentNode].Begin);
                path.Add(came_from[currentNode]);
            }

            return path;
        }


        public IList<Arc> GetShortestPath(Intersection start, Intersection end)
        {
            // Seeds the start with g 0 and f equal to its heuristic alone.
            insertion_order[start] = insertion_order.Count;
            open.Add(start);
            g_score[start] = 0;
            h_score[start] = start.Position.QuickDistanceTo(end.Position, DistanceUnit.METERS);
            f_score[start] = h_score[start];

            Intersection currentNode = null;

            while (open.Count > 0)
            {
                currentNode = open.GetFirst();
                // The goal test happens when a node leaves OPEN, not when it is first reached, so
                // a cheaper route found later can still replace it.
                if (currentNode == end)
                {
                    return ReconstructPath(currentNode);
                }

                // Remove currentNode from OPEN.
                open.RemoveFirst();

                // Add currentNode to CLOSED.
                closed.Add(currentNode);

                // Disabled arcs are skipped, so they never appear in a result.
                foreach (var arc in network.WithBeginIntersection(currentNode).Where(a => !a.IsDisabled))
                {

                    // Hole alle von currentNode ausgehenden Segmente.
                    Intersection n = arc.End;

                    // Wenn Knoten nicht in CLOSED
                    if (!closed.Contains(n))
                    {
                        // Example: g 100 at currentNode plus a 40 m arc gives 140, which replaces
                        // a stored g of 150 for n but not one of 120.
                        double tentativeG = g_score[currentNode] + arc.GetLength(DistanceUnit.METERS, false);               
                        // A node already in the ordered set is taken out before its f score
                        // changes and put back by the OPEN check below.
                        if (!g_score.ContainsKey(n) || tentativeG < g_score[n])
                        {
                            // The ordered set is sorted by f, so a node must be removed before its
                            // f changes or it would stay at its old position.
                            if (g_score.ContainsKey(n))
                                open.Remove(n);
                            came_from[n] = arc;
                            g_score[n] = tentativeG;
                            h_score[n] = n.Position.QuickDistanceTo(end.Position, DistanceUnit.METERS);
                            f_score[n] = g_score[n] + h_score[n];
                            if (!insertion_order.ContainsKey(n))
                                insertion_order[n] = insertion_order.Count;
                        }

                        // Trage Knoten in OPEN-Liste ein.
                        if (!open.Contains(n))
                        {
                            open.Add(n);
                        }
                    }
                }
            }

            // Reached when OPEN is exhausted without reaching end.
            return new List<Arc>();
        }


        public IList<Arc> Get(Intersection from, Intersection to)
        {
            Clear();

            if (!cachedPaths.ContainsKey(from) || !cachedPaths[from].ContainsKey(to))
            {
                IList<Arc> path = GetShortestPath(from, to);
                if (!cachedPaths.ContainsKey(@from))
                {
                    cachedPaths[@from] = new Dictionary<Intersection, IList<Arc>>();
                }

                cachedPaths[@from][to] = path;
            }

            var shortestPath = cachedPaths[@from][to];
            // An empty path is accepted only when start and end are the same node.
            if (shortestPath.Count == 0 && (@from != to))
                throw new PathNotFoundException(@from, to);

            // Returns a copy so callers cannot change the cached list.
            return new List<Arc>(shortestPath);
        }

        public void Clear()
        {
            open.Clear();
            g_score.Clear();
            h_score.Clear();
            f_score.Clear();

            came_from.Clear();
            closed.Clear();
            insertion_order.Clear();
        }


        /// <summary>
        /// With &lt;=, a later destination of equal length wins; an unreachable destination makes
        /// Get throw, and an empty destination list returns null.
        /// </summary>
        public IList<Arc> GetShortest(Intersection from, IEnumerable<Intersection> destinations, out Intersection bestDestination)
        {
            IList<Arc> shortestPath = null;
            double shortestLength = double.MaxValue;
            bestDestination = null;

            foreach (var to in destinations)
            {
                var path = Get(@from, to);

                var length = path.Length();
                if (length <= shortestLength)
                {
                    shortestPath = path;
                    bestDestination = to;
                    shortestLength = length;
                }
            }

            return shortestPath;
        }
    }
}
