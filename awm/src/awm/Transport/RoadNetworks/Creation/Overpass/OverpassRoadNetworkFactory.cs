/*
 * Builds a road network from an Overpass query whose result contains only "way" elements plus at
 * most one meta element. The meta element lists way ids that should become both-side or right-side
 * streets. OverpassIntersectionFinder picks the nodes that become intersections, and the
 * intersections are created through the IntersectionController. Each way is then cut at its
 * intersection nodes into arcs, with the nodes in between as arc nodes. A reverse arc offset by
 * half the road size is created for every arc that is not one-way.
 */
using zalnetec.awm.Gis;
using Zalnetec.Library.Controllers;
using Zalnetec.Overpass;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using zalnetec.awm.Transport.Intersections;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.Overpass
{
    public sealed class OverpassRoadNetworkFactory : Verbose
    {
        private readonly OverpassApiClient _overpassApiClient;
        private readonly IntersectionController _intersectionController;

        public OverpassRoadNetworkFactory(OverpassApiClient overpassApiClient, IntersectionController intersectionController) : base(false)
        {
            _overpassApiClient = overpassApiClient;
            _intersectionController = intersectionController;
        }

        public async Task<RoadNetwork> GenerateRoadNetwork(string overpassQuery, int roadSize, int anchorNodeDistance, int intersectionDistance)
        {
            var roadNetwork = new RoadNetwork();

            OnMessageAnnounced($"Daten werden von {_overpassApiClient.ApiUrl} abgerufen…");
            var overpassQueryResult = await _overpassApiClient.GetQueryResult<OverpassApiQueryResult>(overpassQuery);

            ParseOverpassQueryResult(overpassQueryResult, out var roadNetworkElements, out var bothSideStreetWayIds, out var rightSideStreetWayIds);

            OnMessageAnnounced("Kreuzungen werden ermittelt…");
            var foundIntersections = OverpassIntersectionFinder.FindIntersections(roadNetworkElements);

            // The Select index drives the progress counter, and the resulting dictionary maps OSM
            // node ids to the created intersections for the arc-splitting loop.
            var intersectionsById = foundIntersections
                .Select(
                    (foundIntersection, i) =>
                    {
                        OnMessageAnnounced($"Kreuzungen werden erzeugt… ({i + 1} / {foundIntersections.Count})");
                        OnProgressChanged(i + 1, foundIntersections.Count, true);

                        var intersection = _intersectionController.AddIntersection(new Zennetia.SyraLor.LatLon((double)foundIntersection.Value.Latitude, (double)foundIntersection.Value.Longitude), intersectionDistance, false, false);

                        return new KeyValuePair<ulong, Intersection>(foundIntersection.Key, intersection);
                    })
                .ToDictionary(intersection => intersection.Key, intersection => intersection.Value);

            for (var i = 0; i < roadNetworkElements.Count; i++)
            {
                OnMessageAnnounced($"Streckenabschnitte werden erzeugt… ({i + 1} / {roadNetworkElements.Count})");
                OnProgressChanged(i + 1, roadNetworkElements.Count, true);

                var way = roadNetworkElements[i];

                // arc stays null until the way reaches its first intersection node. Each later
                // intersection closes the open arc and opens the next one. Example: nodes A(int),
                // p, q, B(int), r, C(int) give A→B with nodes p,q and B→C with node r. The arc
                // opened at C is never added, because the loop ends without closing it.
                Arc arc = null;
                for (var j = 0; j < way.NodeIds.Count; j++)
                {
                    var nodeId = way.NodeIds[j];
                    var wayNodeCoordinates = way.NodeCoordinates[j];
                    var latLon = new Zennetia.SyraLor.LatLon((double)wayNodeCoordinates.Latitude, (double)wayNodeCoordinates.Longitude);

                    if (intersectionsById.TryGetValue(nodeId, out var foundIntersection))
                    {
                        if (arc != null)
                        {
                            arc.End = foundIntersection;
                            RoadNetworkHelper.CreateAnchorNodes(arc, anchorNodeDistance, true, true);

                            roadNetwork.Add(arc);
                        }

                        arc = new Arc()
                        {
                            Begin = foundIntersection
                        };

                        // Both-side listing or one-way gives BothSides, and right-side listing on
                        // a two-way street overrides it with RightSide. Example: a two-way way in
                        // both lists ends as RightSide, and a one-way way in the right list stays
                        // BothSides. Any other way keeps the default Type.
                        var isWayOneway = IsWayOneway(way);
                        if ((bothSideStreetWayIds?.Contains(way.Id) ?? false) || isWayOneway)
                        {
                            arc.Type = ArcType.BothSides;
                        }

                        if ((rightSideStreetWayIds?.Contains(way.Id) ?? false) && !isWayOneway)
                        {
                            arc.Type = ArcType.RightSide;
                        }

                        arc.IsOneway = isWayOneway;
                    }
                    else
                    {
                        arc.Nodes.Add(new Node(latLon));
                    }
                }
            }

            // ToList creates all reverse arcs before any is added, so roadNetwork is not changed
            // while this query is still enumerating it.
            var reverseArcs = roadNetwork
                .Where(arc => !arc.IsOneway)
                .Select((arc, i) =>
                {
                    OnMessageAnnounced($"Streckenabschnitte werden nachbearbeitet… ({i + 1} / {roadNetwork.Count})");
                    OnProgressChanged(i + 1, roadNetwork.Count, true);

                    // The reverse arc is offset by half the road size (roadSize 6 gives 3.0), and
                    // both arcs point at each other.
                    var reverseArc = new ArcToolHelper().CreateReverse(arc, roadSize / 2.0);
                    arc.Reverse = reverseArc;
                    reverseArc.Reverse = arc;

                    var nodes = new List<Node>(arc.Nodes);
                    nodes.Insert(0, new Node(arc.Begin));
                    GeographicHelper.Shift(nodes, roadSize / 2.0);

                    return reverseArc;
                })
                .ToList();

            roadNetwork.Add(reverseArcs);

            OnFinished("Das Streckennetz wurde erfolgreich generiert.");

            return roadNetwork;
        }

        /// <summary>
        /// A missing meta element or missing tag yields a null set, which is why the caller checks
        /// the sets with ?. before Contains.
        /// </summary>
        private static void ParseOverpassQueryResult(OverpassApiQueryResult overpassQueryResult, out List<OverpassApiQueryResult.Element> roadNetworkElements, out HashSet<ulong> bothSideStreetWayIds, out HashSet<ulong> rightSideStreetWayIds)
        {
            var metaElements = overpassQueryResult.Elements.Where(element => element.Type == "zalnetec_road_network_meta").ToList();
            var wayElements = overpassQueryResult.Elements.Where(element => element.Type != "zalnetec_road_network_meta").ToList();

            // Zero meta elements are allowed; only more than one throws.
            if (metaElements.Count > 1)
            {
                throw new Exception("Das Element „zalnetec_road_network_meta” darf im Ergebnis der Abfrage nur exakt nur einmal vorkommen.");
            }

            if (wayElements.Any(element => element.Type != "way"))
            {
                throw new Exception("Abgesehen von den Metadaten darf das Ergebnis der Abfrage nur Elemente vom Typ „way“ aufweisen.");
            }

            roadNetworkElements = wayElements;

            string bothSideStreetWayIdsValue = null;
            string rightSideStreetWayIdsValue = null;

            // When there is no meta element, the call is skipped and the value stays null.
            metaElements.SingleOrDefault()?.Tags.TryGetValue("both_side_street_way_ids", out bothSideStreetWayIdsValue);
            metaElements.SingleOrDefault()?.Tags.TryGetValue("right_side_street_way_ids", out rightSideStreetWayIdsValue);

            // Ids are separated by ';' and parsed with ulong.Parse, so "12;34" gives {12, 34}, and
            // a non-numeric entry throws a FormatException.
            bothSideStreetWayIds = bothSideStreetWayIdsValue?.Split(';').Select(ulong.Parse).ToHashSet();
            rightSideStreetWayIds = rightSideStreetWayIdsValue?.Split(';').Select(ulong.Parse).ToHashSet();
        }

        private static bool IsWayOneway(OverpassApiQueryResult.Element way)
        {
            // Only the exact value "yes" counts as one-way here.
            if (way.Tags.ContainsKey("oneway") && way.Tags["oneway"] == "yes")
            {
                return true;
            }

            var junctionValue = way.Tags.ContainsKey("junction") ? way.Tags["junction"] : null;

            // These junction types are treated as one-way even without an oneway tag.
            if (junctionValue is "roundabout" or "circular" or "jughandle")
            {
                return true;
            }

            return false;
        }
    }
}
