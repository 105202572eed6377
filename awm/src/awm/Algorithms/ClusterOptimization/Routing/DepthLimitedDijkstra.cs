/*
 * Finds cheapest routes by deadheading cost in a cluster-optimization graph, in two independent
 * ways. TryGetPath runs a point-to-point Dijkstra search and stores every sub-path of two or more
 * edges from each path it builds in cachedPaths. Later searches can join a cached suffix onto a
 * settled prefix. Compute runs a one-to-many search from a start node within a radius that grows
 * by a fixed step until enough nodes are reached, and leaves a predecessor-edge tree in
 * computedPaths that TryGetComputedPath walks backwards. Compute must run before
 * TryGetComputedPath, and each call to Compute replaces that tree.
 */
using zalnetec.awm.Algorithms.ClusterOptimization.Structures;
using Priority_Queue;
using QuikGraph;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Algorithms.ClusterOptimization.Routing
{
    public class DepthLimitedDijkstra
    {
        private readonly BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> graph;

        /// <summary>
        /// Compute keeps widening its radius until computedPaths holds at least this many nodes;
        /// startMaxPathLength is the first radius and maxPathLengthIncreaseValue the step added
        /// after each round.
        /// </summary>
        private int minNumberOfNeighbours;
        private double startMaxPathLength;
        private double maxPathLengthIncreaseValue;
        /// <summary>
        /// Distance given to nodes not yet reached; a node whose best known distance equals M is
        /// treated as unreachable.
        /// </summary>
        private double M;

        /// <summary>
        /// Upper limit for Compute's radius, set to ten times the largest edge cost below M; it
        /// stays 0 if no edge costs less than M.
        /// </summary>
        private double maxDistance;

        /// <summary>
        /// Keyed by start node, then by end node; each value is an edge list with its summed cost.
        /// On a hit the stored list itself is handed out, so callers must not change a returned
        /// path.
        /// </summary>
        private Dictionary<ClusterOptimizationNode, Dictionary<ClusterOptimizationNode, KeyValuePair<List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>, double>>> cachedPaths = new Dictionary<ClusterOptimizationNode, Dictionary<ClusterOptimizationNode, KeyValuePair<List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>, double>>>();

        /// <summary>
        /// Each predecessor edge is stored with the node it leads to as the key
        /// This dictionary must be recomputed if the start node changes
        /// </summary>
        private Dictionary<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> computedPaths = new Dictionary<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>();

        public DepthLimitedDijkstra(
                BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> graph,
                int minNumberOfNeighbours,
                double startMaxPathLength,
                double maxPathLengthIncreaseValue,
                double M = ClusterOptimizationConstants.M)
        {
            this.graph = graph;
            this.minNumberOfNeighbours = minNumberOfNeighbours;
            this.startMaxPathLength = startMaxPathLength;
            this.maxPathLengthIncreaseValue = maxPathLengthIncreaseValue;
            this.M = M;

            // Sorting costs in descending order makes the first edge below M the largest finite
            // cost; e.g. costs 1000000, 40 and 12 skip the first edge and give maxDistance 400.
            foreach (var edge in graph.Edges.OrderByDescending(x => x.Tag.DeadheadingCosts))
            {
                if (edge.Tag.DeadheadingCosts < M)
                {
                    this.maxDistance = edge.Tag.DeadheadingCosts * 10d;
                    break;
                }
            }
        }

        /// <summary>
        /// On a miss the path is null and the distance is M, so callers can compare the result
        /// against M directly.
        /// </summary>
        private bool TryGetCachedPath(ClusterOptimizationNode from, ClusterOptimizationNode to, out List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> path, out double distance)
        {
            if (this.cachedPaths.ContainsKey(from) && this.cachedPaths[from].ContainsKey(to))
            {
                var cachedPath = this.cachedPaths[from][to];
                path = cachedPath.Key;
                distance = cachedPath.Value;
                return true;
            }

            path = null;
            distance = M;
            return false;
        }

        /// <summary>
        /// Follows the predecessor map back from start to a node that has no predecessor, putting
        /// each connecting edge at the front so the edges run source-first and distance is their
        /// summed cost. A start with no entry gives an empty list and 0.
        /// </summary>
        private List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> BuildPath(ClusterOptimizationNode start, Dictionary<ClusterOptimizationNode, ClusterOptimizationNode> predecessors, out double distance)
        {
            List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> path = new List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>();
            distance = 0;
            ClusterOptimizationNode node = start;
            while (predecessors.ContainsKey(node))
            {
                var predecessor = predecessors[node];
                TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes> predArc;
                if (!this.graph.TryGetEdge(predecessor, node, out predArc))
                {
                    throw new Exception("Error while building path in depthLimitedDijkstra");
                }

                path.Insert(0, predArc);
                distance += predArc.Tag.DeadheadingCosts;
                node = predecessor;
            }

            return path;
        }

        /// <summary>
        /// Returns true in every case; if to is never reached and no cached suffix was joined,
        /// BuildPath finds no predecessor for it and the result is an empty path with distance 0,
        /// the same as when from equals to.
        /// </summary>
        public bool TryGetPath(ClusterOptimizationNode from, ClusterOptimizationNode to, out List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> path, out double distance)
        {
            path = null;
            distance = M;

            if (TryGetCachedPath(from, to, out path, out distance))
            {
                return true;
            }

            // Capacity is the vertex count; Contains checks keep each node in the queue at most
            // once, and nodes missing from queueDistances count as distance M.
            GenericPriorityQueue<ClusterOptimizationNode, double> queue = new GenericPriorityQueue<ClusterOptimizationNode, double>(graph.Vertices.Count());
            HashSet<ClusterOptimizationNode> visitedNodes = new HashSet<ClusterOptimizationNode>();
            Dictionary<ClusterOptimizationNode, double> queueDistances = new Dictionary<ClusterOptimizationNode, double>();
            Dictionary<ClusterOptimizationNode, ClusterOptimizationNode> pathPredecessors = new Dictionary<ClusterOptimizationNode, ClusterOptimizationNode>();
            // The shortest prefix-plus-cached path found so far and its distance.
            List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> joinedPath = null;
            double joinedDistance = M;

            queueDistances[from] = 0;
            queue.Enqueue(from, queueDistances[from]);

            while (queue.Count > 0)
            {
                ClusterOptimizationNode node = queue.Dequeue();
                distance = M;
                if (queueDistances.ContainsKey(node))
                {
                    distance = queueDistances[node];
                }

                // Stops at the target, when the best remaining node is still at M, meaning
                // everything left is unreachable, or when it is no closer than the joined path.
                if (node == to || distance == M || distance >= joinedDistance)
                {
                    break;
                }

                // Dequeue has already taken the node out; removing it again would drop another node.
                if (queue.Contains(node)) queue.Remove(node);
                visitedNodes.Add(node);

                List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> cachedPath;
                double cachedPathDistance;
                // If a cached path leads on from this settled node, the known prefix and the
                // cached suffix are joined instead of searching further from this node. This
                // relies on the prefix being final once the node leaves the queue; a path that
                // avoids the node may still be shorter, so the joined path is only kept.
                if (TryGetCachedPath(node, to, out cachedPath, out cachedPathDistance))
                {
                    distance = 0;
                    // BuildPath returns a new list, so appending the cached edges leaves the
                    // cached list unchanged.
                    var subPath = BuildPath(node, pathPredecessors, out distance);

                    subPath.AddRange(cachedPath);

                    distance += cachedPathDistance;
                    // E.g. a prefix from to n costing 3 plus a cached n-to-to suffix costing 4
                    // gives joinedDistance 7, and the search goes on only while the cheapest
                    // queued node is below 7.
                    if (distance < joinedDistance)
                    {
                        joinedPath = subPath;
                        joinedDistance = distance;
                    }
                    // This node's out-edges are not expanded, so nodes beyond it can be reached
                    // only through other routes.
                    continue;
                }

                IEnumerable<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> neighbours;
                if (this.graph.TryGetOutEdges(node, out neighbours))
                {
                    foreach (var neighbour in neighbours)
                    {
                        var neighbourNode = neighbour.Target;
                        // Relaxation: a cheaper route replaces the neighbour's distance and
                        // predecessor and, if the neighbour is queued, its priority.
                        double neighbourDistance = distance + neighbour.Tag.DeadheadingCosts;
                        double neighbourQueueDistance = M;

                        if (queueDistances.ContainsKey(neighbourNode))
                        {
                            neighbourQueueDistance = queueDistances[neighbourNode];
                        }

                        if (neighbourDistance < neighbourQueueDistance)
                        {
                            queueDistances[neighbourNode] = neighbourDistance;
                            pathPredecessors[neighbourNode] = node;
                            neighbourQueueDistance = neighbourDistance;
                            if (queue.Contains(neighbourNode)) queue.UpdatePriority(neighbourNode, neighbourDistance);
                        }

                        // Settled nodes are never queued again; a node seen for the first time is
                        // queued with its current best distance.
                        if (!visitedNodes.Contains(neighbourNode) && !queue.Contains(neighbourNode))
                        {
                            queue.Enqueue(neighbourNode, neighbourQueueDistance);
                        }
                    }
                }
            } // while loop

            // The joined path is taken unless the target was reached more cheaply.
            if (joinedPath != null && (!queueDistances.ContainsKey(to) || queueDistances[to] >= joinedDistance))
            {
                // A joined result is returned without being added to the cache.
                path = joinedPath;
                distance = joinedDistance;
                return true;
            }

            path = BuildPath(to, pathPredecessors, out distance);

            // Cache results
            for (int i = 0; i < path.Count; i++)
            {
                ClusterOptimizationNode fromNode = path.ElementAt(i).Source;
                if (!this.cachedPaths.ContainsKey(fromNode))
                {
                    this.cachedPaths[fromNode] = new Dictionary<ClusterOptimizationNode, KeyValuePair<List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>, double>>();
                }

                // j starts at i + 1, so single edges are not stored; a new result overwrites an
                // earlier entry for the same pair.
                for (int j = i + 1; j < path.Count; j++)
                {
                    ClusterOptimizationNode toNode = path.ElementAt(j).Target;

                    // A sub-path that returns to its own start node is skipped.
                    if (fromNode != toNode)
                    {
                        var pathPart = path.GetRange(i, j - i + 1);
                        var pathPartDistance = pathPart.Sum(x => x.Tag.DeadheadingCosts);

                        this.cachedPaths[fromNode][toNode] = new KeyValuePair<List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>, double>(pathPart, pathPartDistance);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the tree from the last Compute call, following stored edges back from to and
        /// putting each at the front until a node has no stored edge. from is used only in the
        /// equality test and is not checked against the start given to Compute. Returns false when
        /// to was never reached.
        /// </summary>
        public bool TryGetComputedPath(ClusterOptimizationNode from, ClusterOptimizationNode to, out List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> path, out double distance)
        {
            path = new List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>();
            distance = 0;
            if (from == to)
            {
                return true;
            }

            if (!this.computedPaths.ContainsKey(to))
            {
                return false;
            }

            while (this.computedPaths.ContainsKey(to))
            {
                path.Insert(0, this.computedPaths[to]);
                distance += this.computedPaths[to].Tag.DeadheadingCosts;

                to = this.computedPaths[to].Source;
            }

            return true;
        }

        /// <summary>
        /// Always returns true; callers find out which nodes were reached through
        /// TryGetComputedPath.
        /// </summary>
        public bool Compute(ClusterOptimizationNode from)
        {
            GenericPriorityQueue<ClusterOptimizationNode, double> queue = new GenericPriorityQueue<ClusterOptimizationNode, double>(this.graph.Vertices.Count());
            HashSet<ClusterOptimizationNode> visitedNodes = new HashSet<ClusterOptimizationNode>();
            Dictionary<ClusterOptimizationNode, double> queueDistances = new Dictionary<ClusterOptimizationNode, double>();
            this.computedPaths = new Dictionary<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>();

            double distance = M;
            queueDistances[from] = 0;
            queue.Enqueue(from, queueDistances[from]);

            // This local shadows the field, which is read here only as this.maxDistance. E.g. with
            // radius 5 and step 5, round one settles the nodes up to cost 5, a node at 7 is put
            // back in the queue, the radius becomes 10, and round two resumes from that node.
            double maxDistance = startMaxPathLength;
            // Counts every node that has a stored edge, including nodes reached but not yet
            // settled.
            while (this.computedPaths.Count < minNumberOfNeighbours)
            {
                // An empty queue means everything reachable within the radius was used up. Unless
                // the radius has reached M or exceeds the field limit, the search restarts from
                // the start node with the wider radius. computedPaths is kept, so entries are
                // overwritten as nodes are relaxed again.
                if (queue.Count <= 0)
                {
                    if (maxDistance >= M || maxDistance > this.maxDistance)
                    {
                        break;
                    }

                    visitedNodes.Clear();
                    queueDistances.Clear();

                    distance = M;

                    queueDistances[from] = 0;
                    queue.Enqueue(from, queueDistances[from]);
                }

                while (queue.Count > 0)
                {
                    ClusterOptimizationNode node = queue.Dequeue();
                    distance = M;
                    if (queueDistances.ContainsKey(node))
                    {
                        distance = queueDistances[node];
                    }

                    // The first node beyond the radius ends the round and goes back into the
                    // queue; nodes left in the queue stay there, so the next round resumes them
                    // without restarting.
                    if (distance == M || distance > maxDistance)
                    {
                        if (distance != M) queue.Enqueue(node, distance);
                        break;
                    }

                    visitedNodes.Add(node);

                    IEnumerable<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> neighbours;
                    if (this.graph.TryGetOutEdges(node, out neighbours))
                    {
                        foreach (var neighbour in neighbours)
                        {
                            var neighbourNode = neighbour.Target;
                            double neighbourDistance = distance + neighbour.Tag.DeadheadingCosts;
                            double neighbourQueueDistance = M;

                            if (queueDistances.ContainsKey(neighbourNode))
                            {
                                neighbourQueueDistance = queueDistances[neighbourNode];
                            }

                            if (neighbourDistance < neighbourQueueDistance)
                            {
                                queueDistances[neighbourNode] = neighbourDistance;
                                neighbourQueueDistance = neighbourDistance;
                                // Overwritten whenever a cheaper route is found, so each entry
                                // ends up as the last edge of the cheapest route seen.
                                this.computedPaths[neighbourNode] = neighbour;
                                if (queue.Contains(neighbourNode)) queue.UpdatePriority(neighbourNode, neighbourDistance);
                            }

                            if (!visitedNodes.Contains(neighbourNode) && !queue.Contains(neighbourNode))
                            {
                                queue.Enqueue(neighbourNode, neighbourQueueDistance);
                            }
                        } // foreach
                    }
                }

                // The radius grows after every round, whether the round stopped at the radius or
                // emptied the queue.
                maxDistance += maxPathLengthIncreaseValue;
            } // while

            return true;
        }
    }
}
