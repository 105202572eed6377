/*
 * Turns OpenStreetMap XML into a directed road graph of edges joined at intersections. CreateGraph
 * parses the XML into a DataSet and then rewrites its ways in a fixed order. CreateArtificialNodes
 * densifies long segments, AssignExistingIntersections snaps caller-supplied intersections onto
 * nearby way nodes, CreateIntersections turns way ends and shared nodes into intersections, and
 * CreateEdges cuts each way at its intersections. Each step reads the node lists that the previous
 * one rewrote, so a way left with fewer than two distinct intersections yields no edge. The
 * injected collaborators create nodes, edges and intersections and measure distances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.OpenStreetMaps
{
    public class GraphBuilder
    {
        /// <summary>
        /// Scales the degree-difference vector in CreateArtificialNodes; GetShiftedNode rescales
        /// that vector to the requested length, so only its direction reaches the result.
        /// </summary>
        private const double InDistanceTranslationFactor = 111319.49079327358;
        /// <summary>
        /// Equals pi/180; multiplied by EarthRadius, it turns a degree coordinate into a length in
        /// the radius's unit inside GetShiftedNode.
        /// </summary>
        private const double AngleToRadiansFactor = 0.017453292519943295;

        private INodeFactory nodeFactory;
        private IEdgeFactory edgeFactory;
        private IIntersectionFactory intersectionFactory;
        private IPositionalRequestHandler positionalRequestHandler;

        public GraphBuilder(INodeFactory nodeFactory, IEdgeFactory edgeFactory, IIntersectionFactory intersectionFactory, IPositionalRequestHandler positionalRequestHandler)
        {
            this.nodeFactory = nodeFactory;
            this.edgeFactory = edgeFactory;
            this.intersectionFactory = intersectionFactory;
            this.positionalRequestHandler = positionalRequestHandler;
        }

        /// <summary>
        /// Inserts nodes into every segment longer than maxNodeDistance, so consecutive nodes end
        /// up about maxNodeDistance apart or closer. The loop rereads way.Nodes.Count, so after an
        /// insert it steps onto the first new node and continues through the shorter sub-segments.
        /// </summary>
        private void CreateArtificialNodes(double maxNodeDistance, DataSet osmDataSet)
        {

            foreach (Way way in osmDataSet.Ways)
            {
                for (int i = 0; i < way.Nodes.Count - 1; i++)
                {
                    double distance = positionalRequestHandler.DistanceTo(way.Nodes[i], way.Nodes[i + 1]);

                    if (distance > maxNodeDistance)
                    {
                        double shiftDistance = maxNodeDistance;

                        // Example with maxNodeDistance 100: a 250 segment keeps shift 100 and gets
                        // nodes at 100 and 200. A 150 segment halves to shift 75 and gets one node
                        // at its midpoint. A 200 segment gets one node at 100.
                        if (distance / 2 < maxNodeDistance)
                        {
                            shiftDistance = distance / 2;
                        }

                        // X is longitude and Y is latitude, matching the argument order
                        // GetShiftedNode passes to CreateNode.
                        Vector directionVector = new Vector(way.Nodes[i + 1].Longitude - way.Nodes[i].Longitude, way.Nodes[i + 1].Latitude - way.Nodes[i].Latitude);
                        directionVector = Vector.Multiply(InDistanceTranslationFactor, directionVector);
                        Vector startPoint = new Vector(way.Nodes[i].Longitude, way.Nodes[i].Latitude);

                        // Runs while j < distance / maxNodeDistance, so a segment of length d gets
                        // ceil(d / max) - 1 new nodes, each at j * shiftDistance from node i.
                        // Start point and direction were taken from node i before any insert, and
                        // node i itself does not move.
                        for (int j = 1; j < distance / maxNodeDistance; j++)
                        {
                            way.Nodes.Insert(i + j, GetShiftedNode(directionVector, startPoint, shiftDistance * j));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new node shiftDistance along directionVector from startPoint. The start is
        /// scaled into length units by pi/180 * EarthRadius, the offset is added there, and the sum
        /// is scaled back to degrees by 180 / (pi * EarthRadius). Longitude and latitude degrees
        /// therefore get the same length per degree. A zero-length directionVector yields NaN
        /// coordinates.
        /// </summary>
        private INode GetShiftedNode(Vector directionVector, Vector startPoint, double shiftDistance)
        {
            Vector normalizedDirectionVector = Vector.Multiply(directionVector, shiftDistance / directionVector.Length);
            Vector startVectorInMeters = Vector.Multiply(AngleToRadiansFactor * positionalRequestHandler.EarthRadius, startPoint);
            Vector newNode = Vector.Add(normalizedDirectionVector, startVectorInMeters);
            Vector newNodeLongLat = Vector.Multiply(180 / (Math.PI * positionalRequestHandler.EarthRadius), newNode);

            return nodeFactory.CreateNode(newNodeLongLat.X, newNodeLongLat.Y);
        }

        /// <summary>
        /// Splits an edge into two that share a new intersection at its middle node. It replaces
        /// toSplit's own Nodes along the way. The returned edges carry only nodes, so IsOneway and
        /// Reverse are left to the caller.
        /// </summary>
        private IEdge[] SplitEdge(IEdge toSplit)
        {
            // A two-node edge has no inner node to promote, so a midpoint at half the distance is
            // inserted first: [A,B] becomes [A,M,B], giving index 1 and halves [A,M] and [M,B].
            if (toSplit.Nodes.Count() == 2)
            {
                Vector directionVector = new Vector(toSplit.Nodes.Last().Longitude - toSplit.Nodes.First().Longitude, toSplit.Nodes.Last().Latitude - toSplit.Nodes.First().Latitude);
                // This factor only scales the vector; GetShiftedNode renormalizes it to the
                // requested length.
                directionVector = Vector.Multiply(positionalRequestHandler.EarthRadius * Math.PI / 180d, directionVector);
                Vector startPoint = new Vector(toSplit.Nodes.First().Longitude, toSplit.Nodes.First().Latitude);
                INode newNode = GetShiftedNode(directionVector, startPoint, positionalRequestHandler.DistanceTo(toSplit.Nodes.First(), toSplit.Nodes.Last()) / 2);
                var insertedNodes = new List<INode>(toSplit.Nodes);
                insertedNodes.Insert(1, newNode);
                toSplit.Nodes = insertedNodes;
            }
            // Count / 2 rounds down: [A,B,C,D] gives index 2, so C becomes the intersection, the
            // first half is [A,B,C] and the second is [C,D]. With three or more nodes the index is
            // never an end node.
            int index = toSplit.Nodes.Count() / 2;
            // Both halves include this same intersection instance, so they meet there.
            INode middleNode = intersectionFactory.CreateIntersection(toSplit.Nodes.ElementAt(index));
            var nodes = new List<INode>(toSplit.Nodes);
            nodes[index] = middleNode;
            toSplit.Nodes = nodes;
            IEdge firstEdge = edgeFactory.CreateEdge();
            IEdge secondEdge = edgeFactory.CreateEdge();
            IList<INode> firstArrayNodes = new List<INode>();
            IList<INode> secondArrayNodes = new List<INode>();

            for (int i = 0; i <= index; i++)
            {
                firstArrayNodes.Add(toSplit.Nodes.ElementAt(i));
            }

            for (int i = index; i < toSplit.Nodes.Count(); i++)
            {
                secondArrayNodes.Add(toSplit.Nodes.ElementAt(i));
            }

            firstEdge.Nodes = firstArrayNodes;
            secondEdge.Nodes = secondArrayNodes;

            return new IEdge[] { firstEdge, secondEdge };
        }

        /// <summary>
        /// Counts edges as equal when they have the same node count and every node of e1 occurs in
        /// e2, ignoring order and repeats. Contains uses the nodes' own equality.
        /// </summary>
        private bool SameEdge(IEdge e1, IEdge e2)
        {
            if (e1.Nodes.Count() != e2.Nodes.Count())
            {
                return false;
            }

            foreach (var node in e1.Nodes)
            {
                if (!e2.Nodes.Contains(node))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Walks each way and cuts it at IIntersection nodes. Each stretch from one intersection to
        /// the next becomes an edge holding both intersections and copies of the plain nodes
        /// between them. Nodes before a way's first intersection are cleared away, and nodes after
        /// its last one are never emitted. Only forward edges are returned; reverse twins are
        /// reachable through Reverse.
        /// </summary>
        private List<IEdge> CreateEdges(DataSet osmDataSet)
        {
            // Keyed by first node, then last node. It holds the first edge registered for each
            // directed pair and is used to spot a later stretch joining the same two
            // intersections.
            IDictionary<INode, IDictionary<INode, IEdge>> edgeDictionary = new Dictionary<INode, IDictionary<INode, IEdge>>();
            List<IEdge> edges = new List<IEdge>();

            foreach (Way way in osmDataSet.Ways)
            {
                var wayNodes = new List<INode>();
                // Becomes true once an intersection has opened the current stretch; until then,
                // collected plain nodes are discarded.
                bool isFirst = false;

                foreach (INode node in way.Nodes)
                {
                    if (node is IIntersection)
                    {
                        if (!isFirst)
                        {
                            wayNodes.Clear();
                            wayNodes.Add(node);
                            isFirst = true;
                        }
                        else
                        {
                            wayNodes.Add(node);

                            // A stretch that leaves and returns to the same intersection is
                            // skipped, so a loop with one intersection produces no edge.
                            if (wayNodes.Count >= 2 && wayNodes.First() != wayNodes.Last())
                            {
                                IEdge edge = edgeFactory.CreateEdge();
                                edge.Nodes = new List<INode>(wayNodes);
                                IList<IEdge> createdEdges = new List<IEdge>();

                                // The lookup is directional: a stretch from B to A is not compared
                                // with a known A-to-B edge. On a hit, an identical node set adds
                                // nothing. A different route is split, so the two parallel edges
                                // get distinct endpoint pairs through a new middle intersection.
                                if (edgeDictionary.ContainsKey(edge.Nodes.First()) && edgeDictionary[edge.Nodes.First()].ContainsKey(edge.Nodes.Last()))
                                {
                                    IEdge known = edgeDictionary[edge.Nodes.First()][edge.Nodes.Last()];

                                    if (!SameEdge(edge, known))
                                    {
                                        IEdge[] halves = SplitEdge(edge);
                                        createdEdges.Add(halves[0]);
                                        createdEdges.Add(halves[1]);
                                        Console.WriteLine("splitted duplicate");
                                    }
                                }
                                else
                                {
                                    createdEdges.Add(edge);
                                }

                                foreach (IEdge toAdd in createdEdges)
                                {
                                    // Both halves of a split inherit the way's oneway flag.
                                    toAdd.IsOneway = way.Oneway;

                                    // Two-way edges get a reverse twin linked in both directions;
                                    // the twin is not added to the returned list.
                                    if (!toAdd.IsOneway && toAdd.Nodes.First() != toAdd.Nodes.Last())
                                    {
                                        IEdge reverseEdge = edgeFactory.CreateReverseEdge(toAdd);
                                        reverseEdge.Reverse = toAdd;
                                        toAdd.Reverse = reverseEdge;
                                    }


                                    edges.Add(toAdd);

                                    if (!edgeDictionary.ContainsKey(toAdd.Nodes.First()))
                                    {
                                        edgeDictionary.Add(toAdd.Nodes.First(), new Dictionary<INode, IEdge>());
                                    }

                                    // The first edge stored for a pair stays; split halves are
                                    // keyed through their new middle intersection.
                                    if (!edgeDictionary[toAdd.Nodes.First()].ContainsKey(toAdd.Nodes.Last()))
                                    {
                                        edgeDictionary[toAdd.Nodes.First()].Add(toAdd.Nodes.Last(), toAdd);
                                    }
                                }
                            }

                            // The closing intersection opens the next stretch, so consecutive
                            // edges of a way share it.
                            wayNodes.Clear();
                            wayNodes.Add(node);
                        }
                    }
                    else
                    {
                        // Plain nodes are recreated through the node factory from their position
                        // rather than reused.
                        wayNodes.Add(nodeFactory.CreateNode(node.Longitude, node.Latitude));
                    }
                }
            }

            return edges;
        }

        /// <summary>
        /// Replaces way endpoints, and nodes shared by several ways, with intersections. It reuses
        /// any intersection in existingIntersections that lies within intersectionDistance of the
        /// new one. The newly made intersections are appended to existingIntersections only at the
        /// end, so those made in one call are not matched against each other.
        /// </summary>
        private void CreateIntersections(double intersectionDistance, DataSet osmDataSet, List<IIntersection> existingIntersections)
        {
            IList<IIntersection> intersections = new List<IIntersection>();

            foreach (Way way in osmDataSet.Ways)
            {
                if (way.Nodes.Count >= 2)
                {
                    // && binds tighter than ||. An endpoint missing from NodeInWays is always
                    // converted. One listed there is converted only if it is in at most one way
                    // and is not already an intersection. Endpoints shared by several ways are
                    // left to the loop below.
                    if (!osmDataSet.NodeInWays.ContainsKey(way.Nodes[0]) || osmDataSet.NodeInWays[way.Nodes[0]].Count <= 1 && !(way.Nodes[0] is IIntersection))
                    {
                        IIntersection intersection = intersectionFactory.CreateIntersection(way.Nodes[0]);
                        // On a non-null result the existing intersection is used and the freshly
                        // created one is dropped.
                        IIntersection existingIntersection = positionalRequestHandler.GetNearestNeighbourOf(intersection, existingIntersections, intersectionDistance);

                        if (existingIntersection != null)
                        {
                            intersection = existingIntersection;
                        }
                        else
                        {
                            intersections.Add(intersection);
                        }

                        way.Nodes[0] = intersection;
                    }

                    if (!osmDataSet.NodeInWays.ContainsKey(way.Nodes[way.Nodes.Count - 1]) || osmDataSet.NodeInWays[way.Nodes[way.Nodes.Count - 1]].Count <= 1 && !(way.Nodes[way.Nodes.Count - 1] is IIntersection))
                    {
                        IIntersection intersection = intersectionFactory.CreateIntersection(way.Nodes[way.Nodes.Count - 1]);
                        IIntersection existingIntersection = positionalRequestHandler.GetNearestNeighbourOf(intersection, existingIntersections, intersectionDistance);

                        if (existingIntersection != null)
                        {
                            intersection = existingIntersection;
                        }
                        else
                        {
                            intersections.Add(intersection);
                        }

                        way.Nodes[way.Nodes.Count - 1] = intersection;
                    }
                }
            }

            // foreach casts each key to OSMNode, so a key of another INode type throws
            // InvalidCastException. Each node found in more than one way becomes a single
            // intersection placed in all of those ways.
            foreach (OSMNode connectionNode in osmDataSet.NodeInWays.Keys)
            {
                if (osmDataSet.NodeInWays[connectionNode].Count > 1)
                {
                    IIntersection intersection = intersectionFactory.CreateIntersection(connectionNode);
                    IIntersection existingIntersection = positionalRequestHandler.GetNearestNeighbourOf(intersection, existingIntersections, intersectionDistance);

                    if (existingIntersection != null)
                    {
                        intersection = existingIntersection;
                    }
                    else
                    {
                        intersections.Add(intersection);
                    }

                    foreach (Way way in osmDataSet.NodeInWays[connectionNode])
                    {
                        // Matches by reference and replaces only the first occurrence in each way,
                        // so a way visiting the node twice keeps the second copy.
                        for (int i = 0; i < way.Nodes.Count; i++)
                        {
                            if (way.Nodes[i] == connectionNode)
                            {
                                way.Nodes[i] = intersection;

                                break;
                            }
                        }
                    }
                }
            }

            // Extends the caller's list, which CreateGraph fills with the result of
            // AssignExistingIntersections.
            existingIntersections.AddRange(intersections);
        }

        /// <summary>
        /// For each existing intersection, scans every way for runs of consecutive nodes within
        /// intersectionDistance of it and replaces the closest node of each run. The intersection
        /// is added to the result once per replacement, so it can appear several times.
        /// Replacements happen in place, so a later intersection can take a node that an earlier
        /// one already replaced. Example with distance 10: node distances 30, 8, 5, 12, 40 form a
        /// run of 8 and 5, the 12 closes it, and the node at 5 is replaced.
        /// </summary>
        private List<IIntersection> AssignExistingIntersections(double intersectionDistance, IReadOnlyCollection<IIntersection> existingIntersections, DataSet osmDataSet)
        {
            List<IIntersection> assignedIntersections = new List<IIntersection>();

            foreach (IIntersection intersection in existingIntersections)
            {
                double minDistance = double.MaxValue;
                bool firstFound = false;
                // Index of the closest node in the current run; the run's first in-range node
                // always sets it, since any distance is below double.MaxValue.
                int lastFound = -1;

                for (int i = 0; i < osmDataSet.Ways.Count; i++)
                {
                    for (int j = 0; j < osmDataSet.Ways[i].Nodes.Count; j++)
                    {
                        INode currentNode = osmDataSet.Ways[i].Nodes[j];
                        double distance = positionalRequestHandler.DistanceTo(currentNode, intersection);

                        if (distance <= intersectionDistance)
                        {
                            firstFound = true;

                            if (distance < minDistance)
                            {
                                lastFound = j;
                                minDistance = distance;
                            }
                        }
                        else if (firstFound)
                        {
                            // Replacement keeps the list length, so the index j stays valid.
                            osmDataSet.Ways[i].Nodes[lastFound] = intersection;
                            lastFound = -1;
                            firstFound = false;
                            minDistance = double.MaxValue;

                            assignedIntersections.Add(intersection);
                        }
                    }

                    // A run still open at the way's end is closed here, so runs never span two
                    // ways.
                    if (firstFound)
                    {
                        osmDataSet.Ways[i].Nodes[lastFound] = intersection;
                        lastFound = -1;
                        firstFound = false;
                        minDistance = double.MaxValue;

                        assignedIntersections.Add(intersection);
                    }
                }
            }

            return assignedIntersections;
        }

        /// <summary>
        /// Runs the pipeline on already loaded OSM XML and prints each step's duration to the
        /// console. The caller's existingIntersections collection is only read; snapped and newly
        /// created intersections are gathered in a separate list. Returns forward edges, with
        /// reverse twins linked through Reverse.
        /// </summary>
        public IList<IEdge> CreateGraph(XmlDocument osmData, double intersectionDistance, double maxNodeDistance, IReadOnlyCollection<IIntersection> existingIntersections)
        {
            OSMParser parser = new OSMParser();
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            var osmDataSet = parser.Parse(osmData);
            stopWatch.Stop();
            Console.WriteLine("parsing took: " + stopWatch.ElapsedMilliseconds);
            stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            System.Diagnostics.Stopwatch stepWatch = new System.Diagnostics.Stopwatch();
            stepWatch.Start();
            CreateArtificialNodes(maxNodeDistance, osmDataSet);
            stepWatch.Stop();
            Console.WriteLine("creating artificial nodes took: " + stepWatch.ElapsedMilliseconds);
            stepWatch = new System.Diagnostics.Stopwatch();
            stepWatch.Start();
            var assignedIntersections = AssignExistingIntersections(intersectionDistance, existingIntersections, osmDataSet);
            stepWatch.Stop();
            Console.WriteLine("applying existing intersections (" + existingIntersections.Count + " took: " + stepWatch.ElapsedMilliseconds);
            stepWatch = new System.Diagnostics.Stopwatch();
            stepWatch.Start();
            // Gets only the intersections that were snapped onto ways, so an existing intersection
            // that matched no way node is not reused for new endpoints.
            CreateIntersections(intersectionDistance, osmDataSet, assignedIntersections);
            stepWatch.Stop();
            Console.WriteLine("creating intersections took: " + stepWatch.ElapsedMilliseconds);
            stepWatch = new System.Diagnostics.Stopwatch();
            stepWatch.Start();
            List<IEdge> edges = CreateEdges(osmDataSet);
            stepWatch.Stop();
            Console.WriteLine("creating edges took: " + stepWatch.ElapsedMilliseconds);
            stopWatch.Stop();
            Console.WriteLine("building graph took: " + stopWatch.ElapsedMilliseconds);

            return edges;
        }

        /// <summary>
        /// Downloads the OSM XML for the bounding box through OSMRequester, then delegates to the
        /// XML overload.
        /// </summary>
        public IList<IEdge> CreateGraph(double topLatitude, double bottomLatitude, double leftLongitude, double rightLongitude, double intersectionDistance, double maxNodeDistance, IReadOnlyCollection<IIntersection> existingIntersections)
        {
            OSMRequester requester = new OSMRequester();
            XmlDocument osmXmlFile = requester.DownloadOSMXmlFile(topLatitude, bottomLatitude, leftLongitude, rightLongitude);
            return CreateGraph(osmXmlFile, intersectionDistance, maxNodeDistance, existingIntersections);
        }
    }
}
