using System.Collections.Generic;
using QuikGraph;
using System;
using Zalnetec.Library.IO;
using System.Linq;
using zalnetec.awm.Algorithms.ClusterOptimization.Structures;
using Zalnetec.Library.Data.Collections;
using Zennetia.SyraLor;

namespace zalnetec.awm.Algorithms.ClusterOptimization.Heuristics
{
    /// <summary>
    /// QuickGraph's implementation of A* differs from optimized A* in informational sources. It uses edges while A* uses nodes. 
    /// It gets informations from the graph structure which is very slow compared to A* with nodes.
    /// </summary>
    /// <typeparam name="TVertex"></typeparam>
    /// <typeparam name="TEdge"></typeparam>
    public class QuickGraphAStar<TVertex, TEdge> where TEdge : TaggedEdge<TVertex, ClusterOptimizationArcAttributes> where TVertex : ClusterOptimizationNode
    {
        //The input graph
        private BidirectionalGraph<TVertex, TEdge> network;

        // The set of tentative nodes to be evaluated, initially containing the start node
        private OrderedSet<TVertex> open;

        // The set of nodes already evaluated
        private HashSet<TVertex> closed = new HashSet<TVertex>();

        // Cost from start along closedList path
        private IDictionary<TVertex, double> g_score = new Dictionary<TVertex, double>();

        // Heuristic cost estimate from current to goal
        private IDictionary<TVertex, double> h_score = new Dictionary<TVertex, double>();

        // Estimated total cost from currentNode to goal through currentNode
        private IDictionary<TVertex, double> f_score = new Dictionary<TVertex, double>();

        // Contains the last edge of the shortest path, used for backtracking when reaching goal
        private IDictionary<TVertex, TEdge> came_from = new Dictionary<TVertex, TEdge>();

        // Order in which nodes were first scored, used to order nodes with equal f_score
        private IDictionary<TVertex, int> insertion_order = new Dictionary<TVertex, int>();


        /// <summary>
        /// open stays sorted by f_score. All search state lives in fields and is never reset, so
        /// each instance serves a single search.
        /// </summary>
        public QuickGraphAStar(BidirectionalGraph<TVertex, TEdge> network)
        {
            this.network = network;

            open = new OrderedSet<TVertex>(CompareByFScore);
        }

        /// <summary>
        /// Compares two nodes by their f_score, used in ordered-set open
        /// </summary>
        /// <param name="n1"></param>
        /// <param name="n2"></param>
        /// <returns></returns>
        private int CompareByFScore(TVertex n1, TVertex n2)
        {
            if (f_score[n1] < f_score[n2])
                return -1;
            else if (f_score[n1] > f_score[n2])
                return 1;
            // Nodes with equal f_score are ordered by the time they were first scored.
            if (ReferenceEquals(n1, n2))
                return 0;
            return insertion_order[n1].CompareTo(insertion_order[n2]);
        }

        /// <summary>
        /// Backtraces the path from goal node to start from came-from structure
        /// </summary>
        /// <param name="currentNode"></param>
        /// <returns></returns>
        private IList<TEdge> ReconstructPath(TVertex currentNode)
        {
            IList<TEdge> path = new List<TEdge>();

            // The start node has no came_from entry, which stops the recursion. Recursion depth
            // equals the number of edges in the path.
            if (came_from.ContainsKey(currentNode))
            {
                path = ReconstructPath(came_from[currentNode].Source);
                path.Add(came_from[currentNode]);
            }

            return path;
        }

        /// <summary>
        /// Calculates a heuristic distance by lat-long coordinates. Works because it uses the same optimization criteria as those we get (cost in minutes)
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="positions"></param>
        /// <returns></returns>
        private double GetHeuristicDistance(TVertex start, TVertex end, Dictionary<int, LatLon> positions)
        {
            LatLon startPosition = positions[start.ReferencedNode.NodeID];
            LatLon endPosition = positions[end.ReferencedNode.NodeID];

            return startPosition.QuickDistanceTo(endPosition, DistanceUnit.METERS);
        }


        /// <summary>
        /// g_score accumulates DeadheadingCosts, while h_score is the straight-line distance from
        /// positions. Every vertex's NodeID must be a key in positions.
        /// </summary>
        public IList<TEdge> GetShortestPath(TVertex start, TVertex end, Dictionary<int, LatLon> positions)
        {
            //Initial-Values
            insertion_order[start] = insertion_order.Count;
            open.Add(start);
            g_score[start] = 0;
            h_score[start] = GetHeuristicDistance(start, end, positions);
            f_score[start] = h_score[start];


            TVertex currentNode = default(TVertex);

            while (open.Count > 0)
            {
                currentNode = open.GetFirst();

                // TVertex is a class, so this is a reference comparison.
                if (currentNode == end)
                {
                    return ReconstructPath(currentNode);
                }

                open.RemoveFirst();
                // Closed nodes are never reopened, even if a cheaper path to them turns up later.
                closed.Add(currentNode);

                //Try to explore all connected nodes
                IEnumerable<TEdge> outEdges;
                if (network.TryGetOutEdges(currentNode, out outEdges))
                {
                    foreach (TEdge edge in outEdges)
                    {
                        TVertex neighborNode = edge.Target;

                        //Get tentative G-Score of neighbor
                        if (closed.Contains(neighborNode))
                            continue;

                        //Calc the distance for this edge (g_score is cumulative)
                        double tentativeGScore = g_score[currentNode] + edge.Tag.DeadheadingCosts;

                        //If node is not evaluated or g_score is better for the way to node then use this edge
                        if (!g_score.ContainsKey(neighborNode) || tentativeGScore < g_score[neighborNode])
                        {
                            // Only an improving edge overwrites the predecessor and the scores.
                            if (g_score.ContainsKey(neighborNode))
                                open.Remove(neighborNode);
                            came_from[neighborNode] = edge;
                            g_score[neighborNode] = tentativeGScore;
                            h_score[neighborNode] = GetHeuristicDistance(neighborNode, end, positions);
                            f_score[neighborNode] = g_score[neighborNode] + h_score[neighborNode];
                            if (!insertion_order.ContainsKey(neighborNode))
                                insertion_order[neighborNode] = insertion_order.Count;
                        }

                        //Add neighbor to the hot list
                        if (!open.Contains(neighborNode))
                            open.Add(neighborNode);
                    }
                }

            }

            // An empty list means end cannot be reached from start.
            return new List<TEdge>();

        }


    }
}
