/*
 * Finds the strongly connected components of a directed cluster-optimization graph with Tarjan's
 * algorithm, run without recursion. GetStronglyConnectedComponents first resets the bookkeeping
 * for every vertex. It then starts a depth-first walk from each vertex not yet reached, and
 * returns a copy of the collected components before clearing the shared state so the instance can
 * be called again. IterativeStrongConnect replaces the call stack with a predecessor link and a
 * cursor into each node's out-edge list. All working data lives in instance fields, so one
 * instance cannot serve two runs at the same time.
 */
using zalnetec.awm.Algorithms.ClusterOptimization.Structures;
using Zalnetec.Library;
using Zalnetec.Library.IO;
using Zalnetec.Library.Logging;
using QuikGraph;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace zalnetec.awm.Algorithms.ClusterOptimization.Components
{
    public class ClusterOptimizationTarjan
    {
        private BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> graph;
        /// <summary>
        /// Discovery counter: the next newly reached vertex gets this value as its index and low
        /// link; it is reset to 0 after each run.
        /// </summary>
        private int index = 0;
        private Dictionary<ClusterOptimizationNode, TarjanAdditionalInfo> additionalInfos = new Dictionary<ClusterOptimizationNode, TarjanAdditionalInfo>();
        /// <summary>
        /// Tarjan's stack: a vertex stays here after its walk finishes until the root of its
        /// component pops it.
        /// </summary>
        private Stack<ClusterOptimizationNode> visitedNodes = new Stack<ClusterOptimizationNode>();
        /// <summary>
        /// Mirrors membership in visitedNodes for constant-time lookup; a visited vertex marked
        /// false already belongs to a finished component.
        /// </summary>
        private Dictionary<ClusterOptimizationNode, bool> isOnStack = new Dictionary<ClusterOptimizationNode, bool>();
        private List<HashSet<ClusterOptimizationNode>> stronglyConnectedComponents = new List<HashSet<ClusterOptimizationNode>>();

        public ClusterOptimizationTarjan(BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> graph)
        {
            this.graph = graph;
        }

        /// <summary>
        /// Invokes the Tarjan algorithm for finding and retrieving the strongly connected components
        /// in a directed graph.
        /// </summary>
        /// <returns></returns>
        public List<HashSet<ClusterOptimizationNode>> GetStronglyConnectedComponents()
        {
            Stopwatch watch = Stopwatch.StartNew();
            List<ClusterOptimizationNode> vertexList = new List<ClusterOptimizationNode>(graph.Vertices);

            //Create Additional Node Info for Tarjan-Algorithm
            foreach (var vertex in vertexList)
            {
                // Index -1 marks a vertex as unreached. The isOnStack.Add below throws on a key
                // that is already present, so the clean-up at the end must run between calls.
                additionalInfos[vertex] = new TarjanAdditionalInfo();
                additionalInfos[vertex].index = -1;
                additionalInfos[vertex].lowLink = -1;
                isOnStack.Add(vertex, false);
            }

            foreach (var vertex in vertexList)
            {
                if (additionalInfos[vertex].index < 0)
                {
                    IterativeStrongConnect(vertex);
                }
            }

            // Copied before the Clear below empties the shared list.
            List<HashSet<ClusterOptimizationNode>> result = new List<HashSet<ClusterOptimizationNode>>(stronglyConnectedComponents);

            //Clean-Up Objects
            index = 0;
            additionalInfos.Clear();
            visitedNodes.Clear();
            isOnStack.Clear();
            stronglyConnectedComponents.Clear();

            //Return Result
            watch.Stop();
            this.GetLogger().InfoFormat("Tarjan took {0} ms", watch.ElapsedMilliseconds);
            return result;
        }

        /// <summary>
        /// An iterative (non recursive) subroutine of Tarjan's algorithm.
        /// Yet a bit ugly, but there is no way to do this smoothly.
        /// </summary>
        /// <param name="n"></param>
        private void IterativeStrongConnect(ClusterOptimizationNode n)
        {
            //Set initial values for predecessor node
            additionalInfos[n].index = index;
            additionalInfos[n].lowLink = index;
            additionalInfos[n].currentConnectionIndex = 0;
            additionalInfos[n].predecessor = null;
            index += 1;

            visitedNodes.Push(n);
            isOnStack[n] = true;

            // The loop emulates recursion: currentNode moves down to a new successor or back up
            // through predecessor, and ends when the root's null predecessor is reached.
            ClusterOptimizationNode currentNode = n;
            while (currentNode != null)
            {

                IEnumerable<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> outEdges;
                graph.TryGetOutEdges(currentNode, out outEdges);

                // The out-edges are listed again on every step, and the per-node cursor indexes
                // into this list, so it relies on the graph returning edges in a stable order.
                List<TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> outEdgeList = outEdges.ToList();

                //While there are successors still left
                if (outEdgeList.Count > 0 && additionalInfos[currentNode].currentConnectionIndex < outEdgeList.Count)
                {
                    ClusterOptimizationNode successor = outEdgeList.ElementAt(additionalInfos[currentNode].currentConnectionIndex).Target;
                    additionalInfos[currentNode].currentConnectionIndex += 1;

                    // Unvisited successor: number it, push it and descend, as a recursive call
                    // would.
                    if (additionalInfos[successor].index < 0)
                    {
                        additionalInfos[successor].predecessor = currentNode;
                        additionalInfos[successor].currentConnectionIndex = 0;
                        additionalInfos[successor].index = index;
                        additionalInfos[successor].lowLink = index;
                        index += 1;
                        visitedNodes.Push(successor);
                        isOnStack[successor] = true;

                        currentNode = successor;
                    }
                    else if (isOnStack[successor] == true)
                    {
                        // The successor is still on the stack, so its index may lower this node's
                        // low link. Visited successors that are off the stack belong to finished
                        // components and are ignored.
                        additionalInfos[currentNode].lowLink = Math.Min(additionalInfos[currentNode].lowLink, additionalInfos[successor].index);
                    }
                }
                else
                {
                    // All edges are done. A low link equal to the index marks a component root,
                    // and everything above it on the stack forms one component. Example: with
                    // edges A→B, B→A and B→C, starting from A gives indices 0, 1 and 2. C pops
                    // alone as {C}, B's low link drops to 0 through A, and A then pops {A,B}.
                    // Components therefore come out in reverse topological order.
                    if (additionalInfos[currentNode].lowLink == additionalInfos[currentNode].index)
                    {
                        HashSet<ClusterOptimizationNode> component = new HashSet<ClusterOptimizationNode>();
                        ClusterOptimizationNode member = null;
                        do
                        {
                            member = visitedNodes.Pop();
                            isOnStack[member] = false;
                            component.Add(member);
                        } while (member != currentNode);
                        stronglyConnectedComponents.Add(component);
                    }

                    // Passing the low link up to the predecessor mirrors returning from a
                    // recursive call.
                    ClusterOptimizationNode predecessor = additionalInfos[currentNode].predecessor;
                    if (predecessor != null)
                        additionalInfos[predecessor].lowLink = Math.Min(additionalInfos[predecessor].lowLink, additionalInfos[currentNode].lowLink);

                    currentNode = predecessor;
                }
            }
        }

        //Describing a strong connect of a given node within the Tajan's Algorithm
        private class TarjanAdditionalInfo
        {
            /// <summary>
            /// index is the discovery order, or -1 while unreached. lowLink is the smallest index
            /// reached that was still on the stack. currentConnectionIndex is the next out-edge to
            /// examine. predecessor is the node this one was discovered from, or null for the
            /// walk's root.
            /// </summary>
            public int index;
            public int lowLink;
            public int currentConnectionIndex;
            public ClusterOptimizationNode predecessor;
        }
    }
}
