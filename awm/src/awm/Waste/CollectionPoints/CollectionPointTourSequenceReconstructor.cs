/*
 * Numbers collection points in the order a vehicle passed them. It walks the points of a recorded
 * tracking or a planned route and matches each point flagged as a collection point to the nearest
 * scenario node linked to a selected collection point. Callers set the properties and then call
 * Execute. Execute consumes CollectionPoints by removing each matched entry, so afterwards the
 * list holds only the points that no track point reached.
 */
using Zalnetec.Library;
using zalnetec.awm.Gis;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.Trackings;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Waste.CollectionPoints
{
    public class CollectionPointTourSequenceReconstructor
    {
        public Scenario Scenario { get; set; }

        public Tour Tour { get; set; }

        public Tracking Tracking { get; set; }

        public PointRoute Route { get; set; }

        public bool UpdateTourSequences { get; set; }

        public List<CollectionPoint> CollectionPoints { get; set; } = new List<CollectionPoint>();

        public double SearchRadius { get; set; } = 25;

        /// <summary>
        /// Returns one TourSequence per matched collection point, numbered consecutively from 1;
        /// points that are never reached are absent. Missing input throws a UserErrorException
        /// before any work starts.
        /// </summary>
        public Dictionary<CollectionPoint, TourSequence> Execute()
        {
            if (Tracking == null && Route == null)
                throw new UserErrorException("Es wurde keine Aufzeichnung und keine Route ausgewählt");
            if (Tour == null)
                throw new UserErrorException("Die gewählte Aufzeichnung oder Route hat keine Tour zugeordnet!");
            if (CollectionPoints == null || CollectionPoints.Count == 0)
                throw new UserErrorException("Es wurden keine Sammelstellen ausgewählt");
            if (Scenario == null)
                throw new UserErrorException("Es wurde kein Planungsprojekt ausgewählt");

            // Advances only when a number is assigned, so the numbers have no gaps and follow the
            // order of first visits.
            int sequenceCounter = 1;

            // Inverts the scenario's point-to-node links. One node may serve several collection
            // points, and one point may appear under several nodes.
            Dictionary<Node, List<CollectionPoint>> linkedNodes = new Dictionary<Node, List<CollectionPoint>>();

            // Suche verbundene Nodes mit den Sammelstellen
            foreach (var cp in CollectionPoints)
            {
                foreach (var linkedNode in Scenario.GetLinkedNodes(cp))
                {
                    if (!linkedNodes.ContainsKey(linkedNode))
                        linkedNodes.Add(linkedNode, new List<CollectionPoint>());
                    linkedNodes[linkedNode].Add(cp);
                }
            }

            List<Node> visitedNodes = new List<Node>();
            Dictionary<CollectionPoint, TourSequence> newSequences = new Dictionary<CollectionPoint, TourSequence>();

            List<PointBase> points = null;
            if (Tracking != null)
                points = Tracking.Cast<PointBase>().ToList();
            else if (Route != null)
                points = Route.Cast<PointBase>().ToList();

            foreach (var point in points)
            {
                if (point.IsCollectionPoint)
                {
                    // Suche Node und prüfe ob es keiner anderen Sammelstelle näher ist
                    var distance = double.MaxValue;
                    // Only unmatched nodes remain in linkedNodes, so this finds the nearest
                    // unvisited candidate within SearchRadius.
                    var nodeInPointRange = point.Position.GetNearestPoint(linkedNodes.Keys, SearchRadius, out distance);

                    var distance2 = double.MaxValue;
                    // Suppose a track point is 10 away from the already used node A and 20 away
                    // from the unused node B. It is skipped, so passing A again does not pull B
                    // forward in the order.
                    var nodeInPointRangeAlreadyVisited = point.Position.GetNearestPoint(visitedNodes, SearchRadius, out distance2);

                    // Wenn es einen Node gibt, wird dieser geprüft ob die Sammelstelle näher an einem anderen Node liegt.
                    // Dies kann bei der Reihenfolge wichtig sein.
                    if (nodeInPointRangeAlreadyVisited != null && distance2 < distance)
                        continue;

                    if (nodeInPointRange != null)
                    {
                        // Each open point on the node gets its own number in list order. For
                        // example, a node holding X and Y, reached after Z took 3, gives X=4 and
                        // Y=5.
                        foreach (var cp in linkedNodes[nodeInPointRange])
                        {
                            // Skips points already numbered through another of their linked nodes.
                            if (CollectionPoints.Contains(cp))
                            {
                                // When updating, the point's existing sequence for this tour is
                                // reused, or a new one is added to cp.TourSequences. Otherwise a
                                // new TourSequence is only returned and is not added here.
                                if (UpdateTourSequences)
                                {
                                    var seq = cp.TourSequences.FirstOrDefault(ts => ts.Tour == Tour);
                                    if (seq == null)
                                    {
                                        seq = new TourSequence(cp);
                                        seq.Tour = Tour;
                                        cp.TourSequences.Add(seq);
                                    }
                                    seq.Sequence = sequenceCounter;
                                    newSequences.Add(cp, seq);
                                }
                                else
                                {
                                    var sequence = new TourSequence(cp);
                                    sequence.Tour = Tour;
                                    sequence.Sequence = sequenceCounter;
                                    newSequences.Add(cp, sequence);
                                }
                                sequenceCounter++;
                                CollectionPoints.Remove(cp);
                                // Removing the key does not disturb the loop, which iterates the
                                // list object it already fetched. It stops later track points from
                                // matching this node.
                                linkedNodes.Remove(nodeInPointRange);
                                visitedNodes.Add(nodeInPointRange);
                            }
                        }
                    }
                }
            }

            return newSequences;
        }

        public class CollectionPointObject
        {
            public CollectionPoint CollectionPoint { get; set; }

            public LatLon Position { get; set; }
        }
    }
}
