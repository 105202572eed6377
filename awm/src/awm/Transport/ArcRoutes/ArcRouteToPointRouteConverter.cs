/*
 * Turns a chain of cluster routes into one point route. ConvertToPointRoute first joins the arc
 * route of each cluster by following FollowUpCluster, and fills the gap between two clusters with
 * shortest-path arcs marked as non-demand. It then walks the joined sections and emits points
 * through ConvertToPoints, or through ConvertToPointsDeadEnd when UseImmediateTurnsInDeadEnds is
 * set and a section is directly followed by its reverse arc. Convert builds each point and
 * attaches collection points and comments, using the shared visited set so that a collection point
 * is handled at one node only. CreateTurningPoint sets the turn type at intersections, either from
 * stored arc connection attributes or from arc headings.
 */
using zalnetec.awm.Algorithms.Routing;
using zalnetec.awm.Gis;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.RoadNetworks.Turns;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using System.ComponentModel;
using Zalnetec.Library.Data.Collections;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.ArcRoutes
{
    public class ArcRouteToPointRouteConverter : Verbose
    {
        // soll das bereits vorhandene CalculateTurns verwendet werden oder nach der eigenen CalculateTurnDirection Methode geforscht werden?
        public TurnTypeCalculation CalculateTurns { get; set; } = TurnTypeCalculation.ArcConnections;

        /// <summary>
        /// Threshold for the Angle mode, in the same units as the headings: a relative direction at
        /// or below minus this value becomes a left turn, and one above it becomes a right turn.
        /// Anything in between stays a waypoint, so with 15 a value of 15 stays a waypoint while
        /// -15 turns left.
        /// </summary>
        public double MinHeadingDifferenceForTurnDirection { get; set; } = 15;
        /// <summary>
        /// First cluster of the chain. Its Set.Scenario supplies the network, links and collection
        /// points, and the Contains and GetBins filters in Convert and ConvertToPointsDeadEnd are
        /// applied against this cluster.
        /// </summary>
        public Cluster Cluster { get; set; }
        /// <summary>
        /// When set, a section followed directly by its reverse arc is treated as a dead end: the
        /// vehicle turns at the deepest relevant collection point instead of driving to the arc's
        /// end.
        /// </summary>
        public bool UseImmediateTurnsInDeadEnds { get; set; }
        /// <summary>
        /// Allowed collections-per-year values; Convert keeps only bins whose frequency is in this
        /// list. It must be non-null once a demand section reaches a linked node.
        /// </summary>
        public List<int> CollectionsPerYear { get; set; }

        /// <summary>
        /// Each Convert flag adds one kind of text to a point's Comment, and the matching AsPopups
        /// flag marks the point as a popup when that text was added. The three collection point
        /// related popup flags share one indicator, so any of them triggers a popup when any
        /// collection point text was added.
        /// </summary>
        public bool ConvertRoadNetworkComments { get; set; }
        public bool ConvertRoadNetworkCommentsAsPopups { get; set; }
        public bool ConvertCollectionPointComments { get; set; }
        public bool ConvertCollectionPointCommentsAsPopups { get; set; }
        public bool ConvertCollectionPointService { get; set; }
        public bool ConvertCollectionPointServiceAsPopups { get; set; }
        public bool ConvertBinService { get; set; }
        public bool ConvertBinServiceAsPopups { get; set; }
        public bool ReleasePointRoute { get; set; } = false;
        /// <summary>
        /// When true, routes with gaps are accepted and each cluster route is connected with
        /// Dijkstra before joining; when false, a gap raises a UserErrorException.
        /// </summary>
        public bool AutoConnect { get; set; } = false;
        /// <summary>
        /// Collection point types to keep; an empty list means no type filter, both in Convert and
        /// in the dead-end limit search.
        /// </summary>
        public List<CollectionPointType> TypesToInclude { get; set; } = new List<CollectionPointType>();
        /// <summary>
        /// Date passed to Cluster.GetBins to select the bins that apply.
        /// </summary>
        public DateTime EffectiveDate { get; set; }

        private HashSet<Intersection> intersectionsInRoute = new HashSet<Intersection>();
        /// <summary>
        /// Collection points Convert has already handled, whether included or filtered out, so a
        /// point linked to several nodes is processed only at the first node reached.
        /// </summary>
        private HashSet<CollectionPoint> visited = new HashSet<CollectionPoint>();
        /// <summary>
        /// Search radius for GetCutIndex when matching a node to an existing node on the reverse
        /// arc; beyond it a projected point is used.
        /// </summary>
        private static double maxDistanceOnReverse = 10;

        public ArcRouteToPointRouteConverter() : base(false)
        {
        }

        /// <summary>
        /// Joins the cluster routes and converts them. Throws if a cluster has no route, if a route
        /// has gaps while AutoConnect is off, or if a section's arc is disabled.
        /// </summary>
        public PointRoute ConvertToPointRoute()
        {
            var arcRoute = new ArcRoute();
            arcRoute.Name = Cluster.Route.Name;
            arcRoute.Description = Cluster.Route.Description;
            Cluster currentCluster = Cluster;
            // One Dijkstra instance over the scenario network serves both AutoConnect and the
            // bridging between clusters.
            var dijkstra = Dijkstra.Instance(Cluster.Set.Scenario.Network, false);
            Intersection currentIntersection = null;
            while (currentCluster != null)
            {
                if (currentCluster.Route == null)
                {
                    throw new Exception("Das Abfuhrgebiet " + currentCluster.Name + " hat noch keine Route und kann daher nicht verkettet werden!");
                }
                if (!(new ArcRouteHelper().IsFullyConnected(currentCluster.Route)) && AutoConnect == false)
                {
                    throw new UserErrorException("Die Route '" + currentCluster.Route.Name + "' ist nicht vollständig verbunden! Bitte bearbeiten Sie zuerst die Route und füllen Sie alle Lücken.");
                }
                if (AutoConnect)
                {
                    currentCluster.Route.Connect(dijkstra);
                }
                // From the second cluster on, the shortest path from the previous route's end to
                // this route's first begin is inserted as non-demand sections, so the joined route
                // stays continuous. This requires the route to have at least one section.
                if (currentIntersection != null)
                {
                    dijkstra.Get(currentIntersection, currentCluster.Route.Sections.First().Arc.Begin).ToList().ForEach(x => arcRoute.Sections.Add(new ArcRouteSection() { Arc = x, Demand = false }));
                }
                arcRoute.Sections.AddRange(currentCluster.Route.Sections);
                currentCluster = currentCluster.FollowUpCluster;
                // Remembered as the start of the next cluster's bridge.
                currentIntersection = arcRoute.Sections.Last().Arc.End;
            }

            this.intersectionsInRoute.Clear();

            var pointRoute = new PointRoute();
            pointRoute.Name = arcRoute.Name;
            pointRoute.Tour = Cluster.Tour;
            pointRoute.Description = arcRoute.Description;

            for (int i = 0; i < arcRoute.Sections.Count; i++)
            {
                // Sections are reported with a one-based number in the message.
                if (arcRoute.Sections[i].Arc.IsDisabled)
                {
                    throw new Exception(String.Format("Der Streckenabschnitt mit der Nummer {0} und der Bezeichnung '{1}' ist gesperrt und kann nicht verwendet werden! Entsperren Sie den Streckenabschnitt im Dialog 'Streckennetz bearbeiten' durch Entfernen des Hakens in der Spalte G", (i + 1) ,arcRoute.Sections[i].Arc.Address));
                }

                // A dead-end pair is converted in one step, and i++ moves onto the second section
                // so that the loop's own increment skips past the pair. A turning point at the end
                // of the reversed arc is added only when another section follows; otherwise the
                // pair's end intersection gets no point.
                if (UseImmediateTurnsInDeadEnds && i < arcRoute.Sections.Count - 1 && arcRoute.Sections[i].Arc == arcRoute.Sections[i + 1].Arc.Reverse)
                {
                    ConvertToPointsDeadEnd(arcRoute, pointRoute, i);
                    i++;
                    if (i < arcRoute.Sections.Count - 1)
                    {
                        var point = CreateTurningPoint(arcRoute.Sections[i].Arc.End, arcRoute.Sections[i].Arc, arcRoute.Sections[i + 1].Arc);
                        pointRoute.Add(point);
                    }
                }
                else
                {
                    ConvertToPoints(arcRoute, pointRoute, i);
                }
            }

            return pointRoute;
        }

        /// <summary>
        /// Maps a node from one arc of a dead-end pair onto the other arc. If a node of arc lies
        /// within maxDistanceOnReverse, that node and its index are returned. Otherwise the
        /// position is projected onto the nearest segment and returned as an artificial point,
        /// together with the index of the segment node before it (ingoing arc) or after it
        /// (outgoing arc). This places the artificial point between the nodes that GetPoints emits.
        /// </summary>
        private int GetCutIndex(Node cuttingPointOnReverseArc, Arc arc, bool isIngoingArc, out Node cuttingPointOnArc, out bool isArtificial)
        {
            isArtificial = false;
            int cuttingIndex = -1;
            cuttingPointOnArc = cuttingPointOnReverseArc.Position.GetNearestPoint(arc.Nodes, maxDistanceOnReverse);
            if (cuttingPointOnArc != null)
            {
                cuttingIndex = arc.Nodes.IndexOf(cuttingPointOnArc);
            }
            else
            {
                // Falls am Schnittpunkt kein Node der Route liegt, wird HINTEN von IngoingArc bzw. VORNE von OutgoingArc geschnitten.
                isArtificial = true;
                ValuePair<Node, Node> nearestSegment = RoadNetworkHelper.GetNearestSegment(cuttingPointOnReverseArc.Position, arc, double.MaxValue);
                // A segment endpoint that is not in arc.Nodes leaves the returned index at -1.
                if (arc.Nodes.Contains(isIngoingArc ? nearestSegment.First : nearestSegment.Second))
                {
                    cuttingIndex = arc.Nodes.IndexOf(isIngoingArc ? nearestSegment.First : nearestSegment.Second);
                }
                cuttingPointOnArc = RoadNetworkHelper.ClosestPointTo(cuttingPointOnReverseArc.Position, nearestSegment);
            }
            return cuttingIndex;
        }

        /// <summary>
        /// Builds the points for a dead-end pair in this order: ingoing nodes
        /// 0..endIndexOnIngoingArc, the optional artificial ingoing point, one turn point halfway
        /// to the outgoing start, the optional artificial outgoing point, then the outgoing nodes
        /// from startIndexOnOutgoingArc to the end. An index of -1 means no ingoing nodes, or all
        /// outgoing nodes.
        /// </summary>
        private List<PointRoutePoint> GetPoints(ArcRouteSection ingoingSection, ArcRouteSection outgoingSection, int endIndexOnIngoingArc, int startIndexOnOutgoingArc, Node artificialNodeOnIngoingArc = null, Node artificialNodeOnOutgoingArc = null)
        {
            var points = new List<PointRoutePoint>();
            for (int j = 0; j <= endIndexOnIngoingArc; j++)
            {
                points.Add(Convert(ingoingSection.Arc.Nodes[j], ingoingSection));
            }

            Node fromNodeOnIngoingArc = null;
            if (endIndexOnIngoingArc >= 0)
            {
                fromNodeOnIngoingArc = ingoingSection.Arc.Nodes[endIndexOnIngoingArc];
            }
            if (artificialNodeOnIngoingArc != null)
            {
                points.Add(Convert(artificialNodeOnIngoingArc, ingoingSection));
                // The artificial point follows the last emitted ingoing node, so the midpoint
                // starts from it.
                fromNodeOnIngoingArc = artificialNodeOnIngoingArc;
            }
            var toNodeOnOutgoinglArc = new Node();
            // Without a start index the turn aims at the outgoing arc's begin. With one, an
            // artificial outgoing point overrides the position of the indexed node.
            if (startIndexOnOutgoingArc < 0)
            {
                toNodeOnOutgoinglArc.Position = outgoingSection.Arc.Begin.Position;
                toNodeOnOutgoinglArc.Altitude = outgoingSection.Arc.Begin.Altitude;
            }
            else
            {
                toNodeOnOutgoinglArc.Position = outgoingSection.Arc.Nodes[startIndexOnOutgoingArc].Position;
                toNodeOnOutgoinglArc.Altitude = outgoingSection.Arc.Nodes[startIndexOnOutgoingArc].Altitude;
                if (artificialNodeOnOutgoingArc != null)
                {
                    toNodeOnOutgoinglArc.Position = artificialNodeOnOutgoingArc.Position;
                    toNodeOnOutgoinglArc.Altitude = artificialNodeOnOutgoingArc.Altitude;
                }
            }
            // The midpoint at fraction 0.5 is a WENDEN point, but it becomes a plain WEGPUNKT when
            // the ingoing section is driven backwards.
            var midPoint = PointObjectHelper.Interpolate(fromNodeOnIngoingArc, toNodeOnOutgoinglArc, 0.5, new Node(PointBaseType.WENDEN));
            if (ingoingSection.IsBackwards)
            {
                midPoint.Type = PointBaseType.WEGPUNKT;
            }
            points.Add(Convert(midPoint, ingoingSection));

            if (artificialNodeOnOutgoingArc != null)
            {
                points.Add(Convert(artificialNodeOnOutgoingArc, outgoingSection));
            }
            for (int j = Math.Max(0, startIndexOnOutgoingArc); j < outgoingSection.Arc.Nodes.Count; j++)
            {
                points.Add(Convert(outgoingSection.Arc.Nodes[j], outgoingSection));
            }

            return points;
        }

        /// <summary>
        /// Converts section i and its reverse i+1 as one dead end. The limit nodes are the distinct
        /// link nodes on both arcs whose collection point lies in Cluster and passes the type
        /// filter. The vehicle drives in only as far as the deepest limit node, turns there, and
        /// drives back.
        /// </summary>
        private void ConvertToPointsDeadEnd(ArcRoute route, PointRoute pointRoute, int i)
        {
            // A backwards section opens with a RÜCKWÄRTS marker unless the previous section is
            // already backwards, so a run of backwards sections gets a single marker.
            if (route.Sections[i].IsBackwards)
            {
                if (i == 0 || !route.Sections[i - 1].IsBackwards)
                {
                    pointRoute.Add(this.ConvertToBackwards(route.Sections[i].Arc.Begin));
                }
            }
            var links = new List<Planning.Scenarios.ScenarioLink>(Cluster.Set.Scenario.GetLinks(route.Sections[i].Arc).Where(l => Cluster.Contains(l.CollectionPoint)));
            links.AddRange(Cluster.Set.Scenario.GetLinks(route.Sections[i + 1].Arc).Where(l => Cluster.Contains(l.CollectionPoint)));
            // An empty TypesToInclude keeps every type, and Distinct avoids duplicate nodes when
            // several collection points share a node.
            var limitNodes = links.Where(sl => TypesToInclude.Count == 0 || TypesToInclude.Contains(sl.CollectionPoint.Type)).Select(sl => sl.Node).Distinct().ToList();

            int indexOfLastNodeInLimitAfterOutgoingArc = -1;
            int indexOfFirstNodeInLimitBeforeOutgoingArc = -1;
            int indexOnOutgoingArc = -1;
            int indexOnIngoingArc = -1;
            bool isArtificialNodeOnOutgoinielArc = false;
            bool isArtificialNodeOnIngoingArc = false;
            Node artificialNodeOnIngoingArc = null;
            Node artificialNodeOnOutgoingArc = null;

            // Scanning from the end finds the limit node deepest into the dead end on the way in.
            for (int j = route.Sections[i].Arc.Nodes.Count - 1; j >= 0; j--)
            {
                if (limitNodes.Contains(route.Sections[i].Arc.Nodes[j]))
                {
                    indexOfLastNodeInLimitAfterOutgoingArc = j;
                    break;
                }
            }
            // On the reverse arc, the deepest limit node is the first one met.
            for (int j = 0; j < route.Sections[i + 1].Arc.Nodes.Count; j++)
            {
                if (limitNodes.Contains(route.Sections[i + 1].Arc.Nodes[j]))
                {
                    indexOfFirstNodeInLimitBeforeOutgoingArc = j;
                    break;
                }
            }

            // Each deepest node is mapped onto the opposite arc so the turn can be placed across
            // from it.
            if (indexOfLastNodeInLimitAfterOutgoingArc != -1)
            {
                Node cuttingPointOnOutgoingArc;
                indexOnOutgoingArc = GetCutIndex(route.Sections[i].Arc.Nodes[indexOfLastNodeInLimitAfterOutgoingArc], route.Sections[i + 1].Arc, false, out cuttingPointOnOutgoingArc, out isArtificialNodeOnOutgoinielArc);
                if (isArtificialNodeOnOutgoinielArc)
                {
                    artificialNodeOnOutgoingArc = cuttingPointOnOutgoingArc;
                }
            }
            if (indexOfFirstNodeInLimitBeforeOutgoingArc != -1)
            {
                Node cuttingPointOnIngoingArc;
                indexOnIngoingArc = GetCutIndex(route.Sections[i + 1].Arc.Nodes[indexOfFirstNodeInLimitBeforeOutgoingArc], route.Sections[i].Arc, true, out cuttingPointOnIngoingArc, out isArtificialNodeOnIngoingArc);
                if (isArtificialNodeOnIngoingArc)
                {
                    artificialNodeOnIngoingArc = cuttingPointOnIngoingArc;
                }
            }

            // Only the ingoing arc has a limit. For example, an ingoing limit at index 3 that maps
            // to outgoing index 2 gives ingoing nodes 0..3, a turn point between them, then
            // outgoing nodes 2 to the end.
            if (indexOfLastNodeInLimitAfterOutgoingArc != -1 && indexOfFirstNodeInLimitBeforeOutgoingArc == -1)
            {
                pointRoute.Add(GetPoints(route.Sections[i], route.Sections[i + 1], indexOfLastNodeInLimitAfterOutgoingArc, indexOnOutgoingArc, artificialNodeOnIngoingArc, artificialNodeOnOutgoingArc));
            }
            else if (indexOfLastNodeInLimitAfterOutgoingArc == -1 && indexOfFirstNodeInLimitBeforeOutgoingArc != -1)
            {
                pointRoute.Add(GetPoints(route.Sections[i], route.Sections[i + 1], indexOnIngoingArc, indexOfFirstNodeInLimitBeforeOutgoingArc, artificialNodeOnIngoingArc, artificialNodeOnOutgoingArc));
            }
            else if (indexOfLastNodeInLimitAfterOutgoingArc != -1 && indexOfFirstNodeInLimitBeforeOutgoingArc != -1)
            {
                if (indexOnIngoingArc >= indexOfLastNodeInLimitAfterOutgoingArc)
                {
                    artificialNodeOnOutgoingArc = null;
                    pointRoute.Add(GetPoints(route.Sections[i], route.Sections[i + 1], indexOnIngoingArc, indexOfFirstNodeInLimitBeforeOutgoingArc, artificialNodeOnIngoingArc, artificialNodeOnOutgoingArc));
                }
                else
                {
                    artificialNodeOnIngoingArc = null;
                    pointRoute.Add(GetPoints(route.Sections[i], route.Sections[i + 1], indexOfLastNodeInLimitAfterOutgoingArc, indexOnOutgoingArc, artificialNodeOnIngoingArc, artificialNodeOnOutgoingArc));
                }
            }
        }

        /// <summary>
        /// Emits the points of one ordinary section. Only the first section adds its begin
        /// intersection; later sections rely on the previous section's end point.
        /// </summary>
        private void ConvertToPoints(ArcRoute route, PointRoute pointRoute, int i)
        {
            // Same backwards marker rule as in ConvertToPointsDeadEnd.
            if (route.Sections[i].IsBackwards)
            {
                if (i == 0 || !route.Sections[i - 1].IsBackwards)
                {
                    pointRoute.Add(this.ConvertToBackwards(route.Sections[i].Arc.Begin));
                }
            }
            if (i == 0)
            {
                pointRoute.Add(Convert(route.Sections[i].Arc.Begin, route.Sections[i]));
            }
            foreach (var n in route.Sections[i].Arc.Nodes)
            {
                pointRoute.Add(Convert(n, route.Sections[i]));
            }
            // The end gets a turn type only when another section follows and this one is driven
            // forwards. The last section and backwards sections end with a plain point converted
            // with the section.
            if (i < route.Sections.Count - 1 && route.Sections[i].IsBackwards == false)
            {

                var point = CreateTurningPoint(route.Sections[i].Arc.End, route.Sections[i].Arc, route.Sections[i + 1].Arc);
                pointRoute.Add(point);
            }
            else
            {
                pointRoute.Add(Convert(route.Sections[i].Arc.End, route.Sections[i]));
            }
        }

        /// <summary>
        /// Creates the point for the intersection between two arcs. It is converted without a
        /// section, so it carries no comments or collection points, and it starts as WEGPUNKT. Any
        /// CalculateTurns value other than Angle and ArcConnections leaves it a WEGPUNKT.
        /// </summary>
        private PointRoutePoint CreateTurningPoint(Intersection intersection, Arc incoming, Arc outgoing)
        {
            var point = Convert(intersection, null);

            PointBaseType type = PointBaseType.WEGPUNKT;
            if (CalculateTurns == TurnTypeCalculation.Angle)
            {
                // In Angle mode a stored connection turn type still takes precedence; headings are
                // computed only when it yields a plain waypoint.
                if (incoming.IsConnected(outgoing))
                {
                    type = incoming.GetConnectionAttributes(outgoing).TurnType.ConvertToPointBaseType();
                }

                if (type == PointBaseType.WEGPUNKT)
                {
                    // If we have multiple ways we have to take only the last way of incoming and the first of the outgoing
                    Node from = incoming.Begin;
                    Node to = incoming.End;
                    if (incoming.Nodes.Count >= 2)
                    {
                        // Use the last two nodes of the incoming arc. This way we get the heading of the main street we reach the intersection on.
                        from = incoming.Nodes[incoming.Nodes.Count - 2];
                        to = incoming.Nodes[incoming.Nodes.Count - 1];
                    }
                    double oldHeading = MathUtil.GetHeading(from.Position, to.Position);

                    from = incoming.End;
                    to = incoming.Begin;
                    if (incoming.Nodes.Count >= 2)
                    {
                        // Use the last two nodes of the incoming arc. This way we get the reverse heading of the main street we reach the intersection on.
                        from = incoming.Nodes[incoming.Nodes.Count - 1];
                        to = incoming.Nodes[incoming.Nodes.Count - 2];
                    }
                    double oldHeadingReverse = MathUtil.GetHeading(from.Position, to.Position);

                    from = outgoing.Begin;
                    to = outgoing.End;
                    if (outgoing.Nodes.Count >= 2)
                    {
                        // Use the first two nodes of the outgoing arc. This way we get the new heading of the main street we get to from the intersection on.
                        from = outgoing.Nodes[0];
                        to = outgoing.Nodes[1];
                    }
                    double newHeading = MathUtil.GetHeading(from.Position, to.Position);

                    // Positive means right and negative means left. For example, oldHeading 90
                    // with newHeading 180 gives +90 (right), and oldHeading 90 with newHeading 0
                    // gives -90 (left).
                    double relativeTurnDirection = CalculateTurnDirection(newHeading, oldHeading, oldHeadingReverse);

                    if (relativeTurnDirection <= -MinHeadingDifferenceForTurnDirection)
                    {
                        type = PointBaseType.LINKSABBIEGEN;
                    }
                    else if (relativeTurnDirection > MinHeadingDifferenceForTurnDirection)
                    {
                        type = PointBaseType.RECHTSABBIEGEN;
                    }
                    // The other arcs leaving the intersection are the alternatives. If none remain
                    // after removing both arcs and their reverses, there is no choice to make and
                    // no turn is announced.
                    var adjacents = Cluster.Set.Scenario.Network.WithBeginIntersection(outgoing.Begin).ToList();
                    adjacents.Remove(incoming);
                    adjacents.Remove(incoming.Reverse);
                    adjacents.Remove(outgoing);
                    adjacents.Remove(outgoing.Reverse);
                    if (adjacents.Count <= 0)
                    {
                        type = PointBaseType.WEGPUNKT;
                    }
                    else if (type != PointBaseType.WEGPUNKT)
                    {
                        // A turn is kept only if no alternative turns further in the same
                        // direction; otherwise it is reset to a waypoint.
                        foreach (var adjacent in adjacents)
                        {
                            from = adjacent.Begin;
                            to = adjacent.End;
                            if (adjacent.Nodes.Count >= 2)
                            {
                                from = adjacent.Nodes[0];
                                to = adjacent.Nodes[1];
                            }
                            newHeading = MathUtil.GetHeading(from.Position, to.Position);
                            double vergleich = CalculateTurnDirection(newHeading, oldHeading, oldHeadingReverse);
                            if (type == PointBaseType.LINKSABBIEGEN)
                            {
                                if (vergleich < relativeTurnDirection)
                                {
                                    type = PointBaseType.WEGPUNKT;
                                    break;
                                }
                            }
                            else
                            {
                                if (vergleich > relativeTurnDirection)
                                {
                                    type = PointBaseType.WEGPUNKT;
                                    break;
                                }
                            }
                        }
                    }
                }

                // It is a wende point if we drive into a dead end, reverse the arc, and drive in again.
                if (incoming.Reverse != null && incoming.Reverse == outgoing && incoming.IsBackwardsPreferred == false)
                {
                    // Overrides any turn computed above. This applies only in Angle mode; in
                    // ArcConnections mode a reversal keeps whatever the connection attribute
                    // gives.
                    type = PointBaseType.WENDEN;
                }
            }
            else if (CalculateTurns == TurnTypeCalculation.ArcConnections)
            {
                // A missing connection attribute leaves the point a WEGPUNKT.
                ArcConnectionAttribute attr = incoming.GetConnectionAttributes(outgoing);
                if (attr != null)
                {
                    type = attr.TurnType.ConvertToPointBaseType();
                }
            }
            point.Type = type;
            return point;
        }

        /// <summary>
        /// Copies position, name and altitude, and maps KREUZUNG to WEGPUNKT. With a section and a
        /// complete Cluster, Set and Scenario chain, it also gathers comments and, on demand
        /// sections, the collection points linked to the node. Intersections from
        /// CreateTurningPoint pass null and skip all of this.
        /// </summary>
        private PointRoutePoint Convert(Node node, ArcRouteSection section)
        {
            var hasCommentConversion = false;
            var hasVisibleAttributesConversion = false;

            var p = new PointRoutePoint();
            p.Position = node.Position;
            p.Name = node.Name;
            p.Altitude = node.Altitude;
            if (node.Type == PointBaseType.KREUZUNG)
            {
                p.Type = PointBaseType.WEGPUNKT;
            }
            else
            {
                p.Type = node.Type;
            }

            if (section != null && this.Cluster != null && this.Cluster.Set != null && this.Cluster.Set.Scenario != null)
            {
                var comments = new StringBuilder();

                if (ConvertRoadNetworkComments && !string.IsNullOrEmpty(node.Comment))
                {
                    comments.AppendLine(node.Comment);
                    hasCommentConversion = true;
                }

                // Collection points are attached only on demand sections, so bridging sections
                // between clusters add none.
                if (section.Demand && Cluster.Set.Scenario.IsLinked(node))
                {
                    var cps = Cluster.Set.Scenario.GetCollectionPoints(node).Where(x => !visited.Contains(x)).ToList();
                    var convertedPoints = new List<CollectionPoint>();
                    var bins = Cluster.GetBins(EffectiveDate, false).Where(x => CollectionsPerYear.Contains(x.CollectionsPerYear)).ToList();
                    // 1. TypeFilter
                    // 2. BehälterTypFilter
                    foreach (var cp in cps)
                    {
                        var scenarioIncludesCP = Cluster.Contains(cp);
                        // With NoBins set the bin check is skipped. Otherwise the point needs at
                        // least one vat among the cluster's bins that pass the CollectionsPerYear
                        // filter.
                        var scenarioIncludesCPVat = Cluster.Set.Scenario.NoBins || cp.Vats.Intersect(bins).Any();
                        var pointRouteContainsCPType = TypesToInclude.Count == 0 || TypesToInclude.Contains(cp.Type);
                        bool include = scenarioIncludesCP && scenarioIncludesCPVat && pointRouteContainsCPType;
                        if (include)
                        {
                            convertedPoints.Add(cp);
                            if (this.ConvertCollectionPointComments && !string.IsNullOrEmpty(cp.PickupPointDescription))
                            {
                                comments.AppendLine(cp.PickupPointDescription);
                                hasVisibleAttributesConversion = true;
                            }
                            if (ConvertCollectionPointService && cp.Service != null && !string.IsNullOrEmpty(cp.Service.Name))
                            {
                                // Service text is appended without a line break and ends with a
                                // space.
                                comments.Append(string.Format("{0} bei {1} {2} ", cp.Service.Name, cp.Address.Street, cp.Address.Housenumber));
                                hasVisibleAttributesConversion = true;
                            }
                            if (ConvertBinService)
                            {
                                var services = new HashSet<string>();
                                // Service names from this point's qualifying bins go into a set,
                                // so each name appears once, separated by spaces.
                                foreach (var vat in bins.Where(x => x.CollectionPoint == cp))
                                {
                                    if (vat.Service != null && !string.IsNullOrEmpty(vat.Service.Name))
                                    {
                                        services.Add(vat.Service.Name);
                                    }
                                }
                                if (services.Any())
                                {
                                    comments.Append(string.Format("{0} ", services.Distinct().ToStringList(' ')));
                                    hasVisibleAttributesConversion = true;
                                }
                            }
                        }
                    }
                    p.CollectionPoints = new BindingList<CollectionPoint>(convertedPoints);
                    // Every candidate is marked visited, including those filtered out, so none is
                    // reconsidered at a later node.
                    cps.ForEach(x => visited.Add(x));

                    // The point type follows from the attached collection points and the arc type;
                    // null means no type filter.
                    p.Type = PointRoutePointHelper.GetPointBaseType(p.CollectionPoints.ToList(), section.Arc.Type, TypesToInclude.Count == 0 ? null : TypesToInclude);
                }

                p.Comment = comments.ToString();
                // A popup needs both an enabled flag whose kind of text was added and a non-empty
                // comment.
                if ((ConvertCollectionPointCommentsAsPopups && hasVisibleAttributesConversion)
                    || (ConvertRoadNetworkCommentsAsPopups && hasCommentConversion)
                    || (ConvertCollectionPointServiceAsPopups && hasVisibleAttributesConversion)
                    || (ConvertBinServiceAsPopups && hasVisibleAttributesConversion))
                {
                    p.IsPopup = p.Comment.Length > 0;
                }

                if (!string.IsNullOrEmpty(p.Comment) && p.Type == PointBaseType.WEGPUNKT)
                {
                    // point contains a comment but no collection points: just a comment
                    p.Type = PointBaseType.KOMMENTAR;
                }
            }
            return p;
        }

        /// <summary>
        /// Marker where backwards driving starts; it has no name, comment or collection points.
        /// </summary>
        private PointRoutePoint ConvertToBackwards(Node node)
        {
            return new PointRoutePoint()
            {
                Type = PointBaseType.RÜCKWÄRTS,
                Position = node.Position,
                Altitude = node.Altitude
            };
        }

        /// <summary>
        /// Berechnung der Differenz zwischen dem alten Heading und dem neuen Heading.
        /// Durch die Berücksichtung des alten Reverse-Headings ist eine Drehrichtung möglich.
        /// </summary>
        /// <param name="newHeading"></param>
        /// <param name="oldHeading"></param>
        /// <param name="oldHeadingReverse"></param>
        /// <returns></returns>
        private double CalculateTurnDirection(double newHeading, double oldHeading, double oldHeadingReverse)
        {
            // a. Nach links Abbiegen
            if (newHeading < oldHeadingReverse && oldHeading > 180)
            {
                // When the old heading is above 180 and the new one is below its reverse, the new
                // heading has wrapped past 0, so 360 is added. For example, oldHeading 350
                // (reverse 170) and newHeading 10 becomes 370, which gives +20, a slight right.
                newHeading += 360;
            }
            // b. Geradeaus nach rechts Abbiegen
            if (newHeading > oldHeading && Math.Abs(newHeading - oldHeading) < 180)
            {
                // A new heading less than 180 clockwise of the old one counts as a right turn and
                // returns the positive difference; every other case returns the negative
                // difference as a left turn.
                return Math.Abs(newHeading - oldHeading);
            }
            else
            {
                return -Math.Abs(newHeading - oldHeading);
            }
        }
    }
}
