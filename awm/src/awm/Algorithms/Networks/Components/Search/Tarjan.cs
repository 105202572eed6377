/*
 * Finds the strongly connected components of a network's intersections with Tarjan's algorithm,
 * run without recursion. Each intersection keeps its position in its adjacency list and its
 * predecessor, so the loop can descend and return as a recursive search would. All working state
 * lives in fields: it is filled at the start of GetStronglyConnectedComponents and cleared before
 * that method returns, so the same instance can be called again. As in Tarjan's algorithm, each
 * component is emitted only after every component reachable from it.
 */
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace zalnetec.awm.Algorithms.Networks.Components.Search
{
    public class Tarjan
    {
        #region private fields
        private bool useDisabledArcs;
        private Network network;
        /// <summary>
        /// Next discovery number. Numbers restart at 0 in each call, so an index of -1 means not
        /// yet visited.
        /// </summary>
        private int index = 0;
        private Dictionary<Intersection, TarjanAdditionalInfo> additionalInfos = new Dictionary<Intersection, TarjanAdditionalInfo>();
        /// <summary>
        /// Tarjan's stack: intersections stay here until the root of their component pops them.
        /// isOnStack mirrors membership so the check needs no scan of the stack.
        /// </summary>
        private Stack<Intersection> visitedIntersections = new Stack<Intersection>();
        private Dictionary<Intersection, bool> isOnStack = new Dictionary<Intersection, bool>();
        /// <summary>
        /// Outgoing arcs per begin intersection. An intersection may have no entry, which the
        /// ContainsKey check in the loop allows.
        /// </summary>
        private Dictionary<Intersection, List<Arc>> connections = new Dictionary<Intersection, List<Arc>>();
        private List<HashSet<Intersection>> stronglyConnectedComponents = new List<HashSet<Intersection>>();
        #endregion

        #region ctor
        public Tarjan(Network network, bool useDisabledArcs)
        {
            this.network = network;
            this.useDisabledArcs = useDisabledArcs;
        }
        #endregion

        #region public methods
        public List<HashSet<Intersection>> GetStronglyConnectedComponents()
        {
            Stopwatch totalWatch = Stopwatch.StartNew();

            List<Intersection> intersections = new List<Intersection>(network.GetIntersections(useDisabledArcs));
            foreach (Intersection intersection in intersections)
            {
                additionalInfos[intersection] = new TarjanAdditionalInfo();
                additionalInfos[intersection].index = -1;
                additionalInfos[intersection].lowLink = -1;

                isOnStack.Add(intersection, false);
            }            

            connections = network.GetConnectionsMatrix(useDisabledArcs);

            foreach (Intersection intersection in intersections)
            {
                if (additionalInfos[intersection].index < 0)
                {
                    IterativeStrongConnect(intersection);
                }
            }

            // Copied before the fields are cleared, so the returned list is unaffected by later
            // calls.
            List<HashSet<Intersection>> results = new List<HashSet<Intersection>>(stronglyConnectedComponents);

            index = 0;
            additionalInfos.Clear();
            visitedIntersections.Clear();
            isOnStack.Clear();
            connections.Clear();
            stronglyConnectedComponents.Clear();

            totalWatch.Stop();

            this.GetLogger().InfoFormat("Tarjan took {0} ms", totalWatch.ElapsedMilliseconds);

            return results;
        }
        #endregion

        #region private helpers
        /// <summary>
        /// The loop replaces recursion: descending sets v to the new node, finishing sets v to its
        /// predecessor, and the loop ends once the start node, whose predecessor is null, finishes.
        /// Example with arcs A-&gt;B, B-&gt;A and B-&gt;C, starting at A: A gets 0 and B gets 1.
        /// B-&gt;A lowers B's lowLink to 0, then C gets 2 and finishes alone as {C}. B returns
        /// lowLink 0 to A, and A, with lowLink equal to its index 0, pops {B, A}.
        /// </summary>
        private void IterativeStrongConnect(Intersection i)
        {
            additionalInfos[i].index = index;
            additionalInfos[i].lowLink = index;
            additionalInfos[i].currentConnectionIndex = 0;
            additionalInfos[i].predecessor = null;

            index++;

            visitedIntersections.Push(i);
            isOnStack[i] = true;

            Intersection v = i;
            while (v != null)
            {
                if (connections.ContainsKey(v) && additionalInfos[v].currentConnectionIndex < connections[v].Count)
                {
                    Intersection w = connections[v][additionalInfos[v].currentConnectionIndex].End;
                    // Advanced before any descent, so when v is resumed it continues with its next
                    // arc.
                    additionalInfos[v].currentConnectionIndex++;

                    // Tree edge: w is unvisited, so it is numbered, pushed and becomes the current
                    // node.
                    if (additionalInfos[w].index < 0)
                    {
                        additionalInfos[w].predecessor = v;
                        additionalInfos[w].currentConnectionIndex = 0;

                        additionalInfos[w].index = index;
                        additionalInfos[w].lowLink = index;
                        index++;

                        visitedIntersections.Push(w);
                        isOnStack[w] = true;

                        v = w;
                    }
                    else if (isOnStack[w])
                    {
                        // The arc leads to a node still on the stack, so its index may lower v's
                        // lowLink. Arcs into already finished components change nothing.
                        additionalInfos[v].lowLink = Math.Min(additionalInfos[v].lowLink, additionalInfos[w].index);
                    }
                }
                else
                {
                    // v has no arcs left. If its lowLink still equals its own index, v is a root
                    // and everything above it on the stack, including v, forms one component.
                    if (additionalInfos[v].lowLink == additionalInfos[v].index)
                    {
                        HashSet<Intersection> stronglyConnectedComponent = new HashSet<Intersection>();
                        Intersection x = null;

                        do
                        {
                            x = visitedIntersections.Pop();
                            isOnStack[x] = false;
                            stronglyConnectedComponent.Add(x);
                        } while (x != v);

                        stronglyConnectedComponents.Add(stronglyConnectedComponent);
                    }

                    // Returning to the predecessor, which takes the smaller lowLink, as it would
                    // after a recursive call returns.
                    Intersection predecessor = additionalInfos[v].predecessor;
                    if (predecessor != null)
                    {
                        additionalInfos[predecessor].lowLink = Math.Min(additionalInfos[predecessor].lowLink, additionalInfos[v].lowLink);
                    }

                    v = predecessor;
                }
            }
        }
        #endregion

        /// <summary>
        /// Recursive form of the same algorithm. It tests stack membership with Stack.Contains,
        /// which scans the stack, and does not touch isOnStack or the per-node resume fields.
        /// </summary>
        private void StrongConnect(Intersection i)
        {
            additionalInfos[i].index = index;
            additionalInfos[i].lowLink = index;
            index++;
            visitedIntersections.Push(i);

            if (connections.ContainsKey(i))
            {
                foreach (Arc connection in connections[i])
                {
                    if (additionalInfos[connection.End].index < 0)
                    {
                        StrongConnect(connection.End);

                        //lowLink updaten
                        additionalInfos[i].lowLink = Math.Min(additionalInfos[i].lowLink, additionalInfos[connection.End].lowLink);
                    }
                    else if (visitedIntersections.Contains(connection.End))
                    {
                        //lowLink updaten
                        additionalInfos[i].lowLink = Math.Min(additionalInfos[i].lowLink, additionalInfos[connection.End].index);
                    }
                }
            }

            //bin ich eine Wurzel
            if (additionalInfos[i].lowLink == additionalInfos[i].index)
            {
                HashSet<Intersection> stronglyConnectedComponent = new HashSet<Intersection>();

                Intersection currentIntersection = null;
                do
                {
                    currentIntersection = visitedIntersections.Pop();
                    stronglyConnectedComponent.Add(currentIntersection);
                } while (i != currentIntersection);

                stronglyConnectedComponents.Add(stronglyConnectedComponent);
            }

        }      

        #region private classes
        /// <summary>
        /// Per-intersection search state: discovery index, lowest index reachable on the stack,
        /// resume position in the adjacency list, and the tree parent that stands in for the call
        /// stack.
        /// </summary>
        private class TarjanAdditionalInfo
        {
            public int index;
            public int lowLink;
            public int currentConnectionIndex;
            public Intersection predecessor;
        }
        #endregion
    }
}
