/*
 * Splits a road-network arc at an intersection into two arcs, plus two reverse arcs when the arc
 * has a reverse, and rewires everything that referenced the old arc. Split first finds or inserts
 * the split node and builds the halves and their reverses. It then rewrites cluster routes through
 * ReplaceArc and relinks scenario collection points through RepairScenarioLink. Only after that
 * are the old arc and its reverse removed from the network and the new arcs added. The new arcs
 * sit in one list whose positions 0–1 hold the forward halves and 2–3 the reverse halves, and
 * later steps index into it by those positions.
 */
using Zalnetec.Library.Data;
using zalnetec.awm.Gis;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Waste.CollectionPoints;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Transport.Intersections;

namespace zalnetec.awm.Transport.RoadNetworks
{
    public class ArcSplitHelper
    {
        /// <summary>
        /// The split position is the arc node nearest the intersection within
        /// maxDistanceToIntersection; roadWidth is only used as the shift passed on when the
        /// reverse halves are created.
        /// </summary>
        public void Split(ResourceManager resources, RoadNetwork network, Arc arc, Intersection intersection, double maxDistanceToIntersection, int roadWidth)
        {
            // get neares node on arc
            Node node = intersection.Position.GetNearestPoint(arc.Nodes, maxDistanceToIntersection);

            // create segment between base and nearest node -> use this for node creation calc of new split arcs
            if (node == null)
            {
                // When no existing node is close enough, a node is projected onto the nearest
                // segment and inserted into the original arc, so the index-based copying below can
                // treat it like any other node.
                var segment = RoadNetworkHelper.GetNearestSegment(intersection.Position, arc, maxDistanceToIntersection);
                if (segment.First == null || segment.Second == null)
                    throw new Exception("Es wurde kein Segment im Umkreis von " +
                        maxDistanceToIntersection + " Metern gefunden.");

                var pointOnSegment = RoadNetworkHelper.ClosestPointTo(intersection.Position, segment);
                RoadNetworkHelper.AddNodeAfter(segment.First, pointOnSegment, arc);
                node = pointOnSegment;
            }

            var firstHalf = new Arc();
            firstHalf.Begin = arc.Begin;
            firstHalf.End = intersection;
            // Nodes strictly before the split node go to the first half and nodes strictly after
            // it go to the second; the split node itself goes to neither, since the intersection
            // now stands there. Example: with nodes n0..n4 and the split at n2, the first half
            // gets n0,n1 and the second half gets n3,n4.
            for (var i = 0; i < arc.Nodes.IndexOf(node); i++)
                firstHalf.Nodes.Add(arc.Nodes[i]);
            if (firstHalf.Nodes.Count <= 0)
                RoadNetworkHelper.CreateAnchorNodes(firstHalf, PrisatraLibraryConfiguration.Instance.RoadNetworks.AnchorNodeDistance, true, true);
            else
                RoadNetworkHelper.CreateAnchorNodes(firstHalf, PrisatraLibraryConfiguration.Instance.RoadNetworks.AnchorNodeDistance, false, true);
            firstHalf.IdRoadNetwork = arc.IdRoadNetwork;
            firstHalf.Type = arc.Type;
            firstHalf.Name = arc.Name;
            firstHalf.IsOneway = arc.IsOneway;
            firstHalf.IsBackwardsPreferred = arc.IsBackwardsPreferred;
            firstHalf.IsPreferred = arc.IsPreferred;
            // A new AddressInformation is built from the old address, so the half does not hold
            // the old arc's address object.
            firstHalf.Address = new AddressInformation(arc.Address);
            firstHalf.Category = arc.Category;

            var secondHalf = new Arc();
            secondHalf.Begin = intersection;
            secondHalf.End = arc.End;
            for (var i = arc.Nodes.IndexOf(node) + 1; i < arc.Nodes.Count; i++)
                secondHalf.Nodes.Add(arc.Nodes[i]);
            if (secondHalf.Nodes.Count <= 0)
                RoadNetworkHelper.CreateAnchorNodes(secondHalf, PrisatraLibraryConfiguration.Instance.RoadNetworks.AnchorNodeDistance, true, true);
            else
                RoadNetworkHelper.CreateAnchorNodes(secondHalf, PrisatraLibraryConfiguration.Instance.RoadNetworks.AnchorNodeDistance, true, false);
            secondHalf.IdRoadNetwork = arc.IdRoadNetwork;
            secondHalf.Type = arc.Type;
            secondHalf.Name = arc.Name;
            secondHalf.Category = arc.Category;
            secondHalf.IsOneway = arc.IsOneway;
            secondHalf.IsBackwardsPreferred = arc.IsBackwardsPreferred;
            secondHalf.IsPreferred = arc.IsPreferred;
            secondHalf.Address = new AddressInformation(arc.Address);

            var shadowArcs = new List<Arc> { firstHalf, secondHalf };

            // Reverse halves are only built when the original arc had a reverse; each is linked
            // back to its forward half and takes its category.
            if (arc.Reverse != null)
            {
                firstHalf.Reverse = new ArcToolHelper().CreateReverse(firstHalf, roadWidth);
                firstHalf.Reverse.Category = firstHalf.Category;
                firstHalf.Reverse.Reverse = firstHalf;
                secondHalf.Reverse = new ArcToolHelper().CreateReverse(secondHalf, roadWidth);
                secondHalf.Reverse.Category = secondHalf.Category;
                secondHalf.Reverse.Reverse = secondHalf;

                // Reverse of secondHalf comes first because driving backwards passes the second half
                // before the first.
                shadowArcs.Add(secondHalf.Reverse);
                shadowArcs.Add(firstHalf.Reverse);
            }

            // assure that all arcs exist as expected
            foreach (var shadowArc in shadowArcs)
            {
                // Every new arc is checked before any route, scenario link or network membership
                // is changed, so a split that would form a loop aborts before those steps.
                if (shadowArc.IsLoop())
                    throw new ArcLoopException("Durch das Zerschneiden des Streckenabschnitts würde eine Schleife entstehen");

                // An arc still without nodes gets one node at the midpoint of its begin and end
                // positions (factor 0.5), so every new arc has at least one node for the relinking
                // below.
                if (shadowArc.Nodes.Count == 0)
                    shadowArc.Nodes.Add(new Node(MathUtil.Interpolate(shadowArc.Begin.Position, shadowArc.End.Position, 0.5)));
            }

            var clusterRoutes = new List<ArcRoute>();

            // Routes are gathered from every cluster of every clustering in the scenarios built on
            // this network; clusters without a route are skipped.
            foreach (var scenario in resources.GetAll<Scenario>())
            {
                if (scenario.Network != network)
                    continue;

                foreach (var clustering in scenario.Clusterings)
                {
                    foreach (var cluster in clustering.Clusters)
                    {
                        if (cluster.Route != null)
                            clusterRoutes.Add(cluster.Route);
                    }
                }
            }

            // replace arc in all routes
            ReplaceArc(clusterRoutes, arc, shadowArcs.GetRange(0, 2));

            // The old reverse is replaced by positions 2 and 3, the second half's reverse and then
            // the first half's, which is the order in which the reverse direction is driven.
            if (arc.Reverse != null)
                ReplaceArc(clusterRoutes, arc.Reverse, shadowArcs.GetRange(2, 2));

            // repair all broken scenario links
            foreach (var scenarioName in resources.GetScenarioNamesForRoadNetwork(network))
            {
                var scenario = resources.Get<Scenario>(scenarioName);

                scenario.DisableLinkEvents();

                // The links are iterated over a copy because RepairScenarioLink removes and adds
                // links on the same scenario while the loop runs.
                foreach (var link in new List<ScenarioLink>(scenario.GetLinks()))
                {
                    if (link.Arc == arc)
                    {
                        // A link to the old forward arc moves to the nearest node of either
                        // forward half; a link to the old reverse uses the nodes of both reverse
                        // halves.
                        var newNodes = new List<Node>(shadowArcs[0].Nodes);
                        newNodes.AddRange(shadowArcs[1].Nodes);

                        RepairScenarioLink(scenario, link, newNodes);
                    }
                    else if (arc.Reverse != null &&
                             link.Arc == arc.Reverse)
                    {
                        var newNodes = new List<Node>(shadowArcs[2].Nodes);
                        newNodes.AddRange(shadowArcs[3].Nodes);

                        RepairScenarioLink(scenario, link, newNodes);
                    }
                }

                scenario.EnableLinkEvents(false);
            }

            // The reverse is read first because RemoveArcFromGraph clears arc.Reverse; passing
            // false skips the confirmation dialog.
            var reverse = arc.Reverse;
            var toolHelper = new ArcToolHelper();
            toolHelper.RemoveArcFromGraph(resources, network, arc, false);

            if (reverse != null)
                toolHelper.RemoveArcFromGraph(resources, network, reverse, false);

            network.Add(shadowArcs);
            network.UpdateReverses(shadowArcs);
        }

        /// <summary>
        /// Hands each route that still contains the removed arc to the per-route overload, which
        /// replaces every occurrence in it.
        /// </summary>
        private void ReplaceArc(IEnumerable<ArcRoute> routes, Arc removedArc, IReadOnlyCollection<Arc> replacementArcs)
        {
            foreach (var route in routes)
            {
                for (var j = 0; j < route.Sections.Count; j++)
                    if (route.Contains(removedArc))
                        ReplaceArc(route, removedArc, replacementArcs);
            }
        }

        private void ReplaceArc(ArcRoute route, Arc removedArc, IReadOnlyCollection<Arc> replacementArcs)
        {
            // Each pass removes one section using the arc and inserts the replacements at the same
            // index, so the loop ends once no section refers to the removed arc.
            while (route.Contains(removedArc))
            {
                var index = route.IndexOf(removedArc);
                var section = route.Sections[index];

                route.Sections.RemoveAt(index);

                // For a backwards section the replacements go in reversed order, because driving
                // A→B backwards passes the second half before the first; each inserted section
                // keeps the removed section's Demand and direction.
                foreach (var replacementArc in section.IsBackwards ? replacementArcs.Reverse() : replacementArcs)
                {
                    route.Insert(replacementArc, section.Demand, section.IsBackwards, index);
                    index++;
                }
            }
        }

        private void RepairScenarioLink(Scenario scenario, ScenarioLink damagedLink, IEnumerable<Node> newNodes)
        {
            var list = new List<Node>(newNodes);
            // With no distance limit the nearest new node is always found, since each new arc has
            // at least one node; the link then goes to whichever arc that node reports.
            var nearestPoint = damagedLink.Node.Position.GetNearestPoint(list, double.MaxValue);
            var collectionPoint = damagedLink.CollectionPoint;

            // remove link
            scenario.RemoveLinks(collectionPoint, damagedLink.Arc);

            // add new link
            scenario.AddLink(collectionPoint, nearestPoint.Arc, nearestPoint);
        }
    }
}
