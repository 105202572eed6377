/*
 * Switches an arc between right-side and both-sides service while keeping every scenario of its
 * road network consistent. It also sets turn costs to int.MaxValue to forbid U-turns and left
 * turns, and maps OSM street types to an arc type. SetRightSide removes doubled links, so each
 * collection point stays linked to only one direction. SetBothSides copies each link onto the
 * opposite direction.
 */
using zalnetec.awm.Gis;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.Road_Network.Objects;
using zalnetec.Road_Network.Objects.Osm;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks
{
    public static class ArcSideHelper
    {
        /// <summary>
        /// Legt die Streckenabschnitte General Roadside->Rightside fest.
        /// </summary>
        public static void SetRightSide(RoadNetwork network, Arc arc, zalnetec.awm.ResourceManager resources)
        {
            // The old type is read first because the Type setter overwrites it and also passes the
            // new type on to Reverse.
            var before = arc.Type == ArcType.BothSides;

            // The Type setter throws for a oneway arc, since a oneway arc must stay BothSides.
            arc.Type = ArcType.RightSide;

            if (before && arc.Reverse != null)
            {
                foreach (var scenarioName in resources.GetScenarioNamesForRoadNetwork(network))
                {
                    var scen = resources.Get<Scenario>(scenarioName);
                    // Only scenarios that link both directions of the road need pruning.
                    if (scen.IsLinked(arc) && scen.IsLinked(arc.Reverse))
                    {
                        var arcsWithRemovedLinks = new List<Arc>();
                        var arcs = new List<Arc> { arc, arc.Reverse };

                        foreach (CollectionPoint cp in scen.GetCollectionPoints(arcs))
                        {
                            var node1 = scen.GetLinkNode(arc, cp);
                            var node2 = scen.GetLinkNode(arc.Reverse, cp);
                            Arc arcToUnlink;
                            // Distances are compared in meters, and the direction whose link node
                            // is nearer keeps the link. If node1 is 5 m away and node2 is 12 m,
                            // arc.Reverse is unlinked. On a tie, arc itself is unlinked.
                            if (node1.Position.QuickDistanceTo(cp.Position, DistanceUnit.METERS) < node2.Position.QuickDistanceTo(cp.Position, DistanceUnit.METERS))
                            {
                                arcToUnlink = arc.Reverse;
                            }
                            else
                            {
                                arcToUnlink = arc;
                            }

                            scen.RemoveLinks(cp, arcToUnlink);
                            arcsWithRemovedLinks.Add(arcToUnlink);
                        }
                            
                        // An arc leaves the clusters only when it has no links left in the
                        // scenario, so an arc that still serves other collection points stays
                        // clustered.
                        foreach (var a in arcsWithRemovedLinks)
                        {
                            if (!scen.IsLinked(a))
                            {
                                foreach (ClusterSet clusterSet in scen.Clusterings)
                                {
                                    foreach (var cluster in clusterSet.Clusters)
                                    {
                                        cluster.Remove(a);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Festlegung von Arcstraßen General Roadside->Both Side.
        /// </summary>
        public static void SetBothSides(RoadNetwork network, Arc arc, zalnetec.awm.ResourceManager resources)
        {
            var before = arc.Type == ArcType.RightSide;

            arc.Type = ArcType.BothSides;

            if (before && arc.Reverse != null)
            {
                foreach (string scenarioName in resources.GetScenarioNamesForRoadNetwork(network))
                {
                    var scen = resources.Get<Scenario>(scenarioName);
                    // The loop walks a copy of the links, so links added inside it are not
                    // visited.
                    foreach (var link in new List<ScenarioLink>(scen.GetLinks()))
                    {
                        if (link.Arc == arc || link.Arc == arc.Reverse)
                        {
                            Node newNode;
                            // The search on the opposite direction has no distance limit because
                            // double.MaxValue is passed.
                            var result = RoadNetworkHelper.GetNearestSegment(link.Node.Position, link.Arc.Reverse, double.MaxValue);
                            // When a segment is found, the projected point becomes a new node
                            // inserted after the segment's first node. Otherwise the nearest
                            // existing node of the reverse arc is used.
                            if (result.First != null && result.Second != null)
                            {
                                newNode = RoadNetworkHelper.ClosestPointTo(link.Node.Position, result);
                                RoadNetworkHelper.AddNodeAfter(result.First, newNode, link.Arc.Reverse);
                            }
                            else
                            {
                                newNode = link.Node.Position.GetNearestPoint(link.Arc.Reverse.Nodes, double.MaxValue);
                            }
                            // The original link is kept, so the collection point ends up linked to
                            // both directions.
                            scen.AddLink(link.CollectionPoint, link.Arc.Reverse, newNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Verbietet die Fahrt auf Gegenfahrbahn (UTurn) im rechtsseitigem Strassennetz.
        /// </summary>
        public static void ForbidUturnsOnRightSideArcs(IEnumerable<Arc> arcs)
        {
            foreach (var arc in arcs)
            {
                var attr = new ArcConnectionAttribute { Costs = int.MaxValue, TurnType = TurnType.UTURN };

                if (arc.Type == ArcType.RightSide && arc.Reverse != null)
                {
                    // The existing connection is removed first because AddConnection ignores an
                    // arc that is already connected, which would leave the old attribute in place.
                    arc.RemoveConnection(arc.Reverse);
                    arc.AddConnection(arc.Reverse, attr);
                }
            }
        }

        /// <summary>
        /// Verbietet das Linksabbiegen im rechtsseitigem Strassennetz.
        /// </summary>
        public static void ForbidLeftTurnsOnRightSideArcs(IEnumerable<Arc> arcs)
        {
            foreach (var arc in arcs)
            {
                // Connections returns a copy of the keys, and only attribute values are changed
                // here, so the loop does not disturb the dictionary.
                foreach (var connection in arc.Connections)
                {
                    var connAttr = arc.GetConnectionAttributes(connection);
                    if (connAttr != null)
                    {
                        if (connAttr.TurnType == TurnType.LEFT)
                        {
                            // The attribute object stored in the arc is changed in place, so the
                            // routing cost changes without adding the connection again.
                            connAttr.Costs = int.MaxValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gibt den Arc-Type aus dem osm-streettype zurück.
        /// </summary>
        public static ArcType GetArcTypeFromOsmStreetType(OsmStreetTypesEnum streetType)
        {
            // Six listed types map to RightSide and Pedestrian maps to BothSides. Any other value
            // also falls through to RightSide.
            if (streetType == OsmStreetTypesEnum.Primary
                || streetType == OsmStreetTypesEnum.Motorway
                || streetType == OsmStreetTypesEnum.Residential
                || streetType == OsmStreetTypesEnum.Secondary
                || streetType == OsmStreetTypesEnum.Service
                || streetType == OsmStreetTypesEnum.Tertiary)
            {
                return ArcType.RightSide;
            }
            // OsmStreetTypesEnum has no track or unclassified type; of the both-sides types only
            // pedestrian streets are delivered.
            else if (streetType == OsmStreetTypesEnum.Pedestrian)
            {
                return ArcType.BothSides;
            }
            return ArcType.RightSide;
        }
    }

}
