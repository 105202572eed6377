using zalnetec.awm.Algorithms.Routing;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Algorithms.Networks
{
    /// <summary>
    /// Der DeadEndLocator kann Teilnetzwerke im Network suchen, die nur aus Sackgassen bestehen.
    /// Diese einzelnen Arcs der Sackgassen können mit sehr großem Aufwand herausgesucht werden aber auch
    /// lokalisiert (zugeordnet) werden.
    /// </summary>
    public class DeadEndLocator
    {
        /// <summary>
        /// Outgoing arcs per intersection, rebuilt on every GetDeadEnds call.
        /// </summary>
        Dictionary<Intersection, List<Arc>> connections = new Dictionary<Intersection, List<Arc>>();

        public DeadEndLocator()
        {

        }

        private void Initialize(IEnumerable<Arc> network)
        {
            connections = RoadNetworkHelper.GetConnectionsMatrix(network, false);
        }

        public List<List<Arc>> GetDeadEnds(IEnumerable<Arc> network)
        {
            List<List<Arc>> result = new List<List<Arc>>();

            Initialize(network);

            foreach (var entry in connections)
            {
                // An intersection with exactly one outgoing arc is the tip of a dead end.
                if (entry.Value.Count == 1)
                {
                    // Wir sparen uns alle Arcs, die reverse Arcs sind, auf. Das sind ja sozusagen
                    // die Hinaus- und Rückladeknoten generell.
                    List<Arc> visited = new List<Arc>();

                    Arc arc = entry.Value[0];
                    // Only two-way tips are followed; one-way tips produce no dead end.
                    if (arc.Reverse != null)
                    {
                        visited.Add(arc);

                        // und jetzt wollen wir die nächste Kante mit demselben Vorkommen im Ziel ermitteln.
                        // Es muss eins sein, das nur in eine Richtung lang geht.
                        if (arc.Reverse != null)
                        {
                            visited.Add(arc.Reverse);
                        }

                        // Every step excludes arcs already collected, so a chain stops at an
                        // intersection with more than one outgoing arc not yet collected.
                        var list = connections[arc.End].Except(visited).ToList();

                        while (list.Count == 1)
                        {
                            arc = list.ElementAt(0);
                            visited.Add(arc);

                            if (arc.Reverse != null)
                            {
                                visited.Add(arc.Reverse);
                            }

                            list = connections[arc.End].Except(visited).ToList();
                        }

                        result.Add(visited);
                    }


                }
            }

            return result;
        }

        public List<List<Arc>> GetDeadEndSubTrees(IEnumerable<Arc> network)
        {
            List<List<Arc>> result = new List<List<Arc>>();

            Dictionary<Intersection, List<List<Arc>>> deadEndIntersectionToDeadEnds = new Dictionary<Intersection, List<List<Arc>>>();


            List<List<Arc>> deadEnds = GetDeadEnds(network);
            foreach (List<Arc> deadEnd in deadEnds)
            {
                // The Begin of the last arc is the junction where the dead end meets the rest of
                // the network; dead ends are grouped by that junction.
                Intersection deadEndIntersection = deadEnd.Last().Begin;
                if (!deadEndIntersectionToDeadEnds.ContainsKey(deadEndIntersection))
                    deadEndIntersectionToDeadEnds[deadEndIntersection] = new List<List<Arc>>();

                deadEndIntersectionToDeadEnds[deadEndIntersection].Add(deadEnd);
            }

            bool foundSubTrees = false;
            // Repeats merging until a pass extends no sub-tree, so nested dead ends grow into
            // larger sub-trees.
            do
            {
                result = GetSubTrees(deadEndIntersectionToDeadEnds, out foundSubTrees);
                deadEndIntersectionToDeadEnds = new Dictionary<Intersection, List<List<Arc>>>();
                foreach (List<Arc> subTree in result)
                {
                    Intersection subTreeDeadEnd = subTree.Last().Begin;
                    if (!deadEndIntersectionToDeadEnds.ContainsKey(subTreeDeadEnd))
                        deadEndIntersectionToDeadEnds[subTreeDeadEnd] = new List<List<Arc>>();

                    deadEndIntersectionToDeadEnds[subTreeDeadEnd].Add(subTree);
                }
            }
            while (foundSubTrees);

            return result;
        }

        private List<List<Arc>> GetSubTrees(Dictionary<Intersection, List<List<Arc>>> deadEndIntersectionToDeadEnds, out bool foundSubTrees)
        {
            List<List<Arc>> result = new List<List<Arc>>();
            foundSubTrees = false;

            foreach (var deadEndEntry in deadEndIntersectionToDeadEnds)
            {
                // Möglichkeiten eines Dead-Ends
                // - großes Dead-End nach der Verzweigung (mind. 1 Pfad)
                // - Y-Kreuzung
                // - H-Kreuzung
                // - X-Kreuzung
                // - Stern-Kreuzung
                // - Kreuzung mit mehrfachen Möglichkeiten, die auf Teilnetzwerke zeigen
                if (deadEndEntry.Value.Count <= 1)
                {
                    // Der erste Fall
                    result.Add(deadEndEntry.Value[0]);
                }
                else
                {
                    // Zuerst alle verwendeten Kanten dieser Liste aufsammeln.
                    // Dann schauen, welche Richtungen jetzt an der Abzweigung noch offen sind
                    HashSet<Arc> visitedArcs = new HashSet<Arc>(deadEndEntry.Value.SelectMany(x => x));

                    // RemoveAll changes the shared connection lists in place, so this pass alters
                    // the matrix that later passes read.
                    List<Arc> offered = connections[deadEndEntry.Key];
                    offered.RemoveAll(x => visitedArcs.Contains(x));


                    HashSet<Arc> newSubTree = new HashSet<Arc>(visitedArcs);

                    // jetzt ungenutzte Richtungen durchlaufen, bis wir
                    // auf eine Intersection treffen, an der noch mehrere offen sind
                    while (offered.Count == 1)
                    {
                        Arc arc = offered[0];
                        newSubTree.Add(arc);
                        visitedArcs.Add(arc);

                        if (arc.Reverse != null)
                        {
                            newSubTree.Add(arc.Reverse);
                            visitedArcs.Add(arc.Reverse);
                        }

                        offered = connections[arc.End];
                        offered.RemoveAll(x => visitedArcs.Contains(x));

                        foundSubTrees = true;
                    }

                    result.Add(newSubTree.ToList());

                }
            }


            return result;
        }
    }
}
