// Stand-in of the road network web service: builds an OSM road network from a local OSM XML file,
// restricted to the areas of the requested boundary relations.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Polygonize;
using zalnetec.Road_Network.Objects;
using zalnetec.Road_Network.Objects.Osm;

namespace RoadNetworkService
{
    internal static class OsmRoadNetworkBuilder
    {
        private sealed class OsmWay
        {
            public string Id;
            public List<string> NodeIds = new List<string>();
            public Dictionary<string, string> Tags = new Dictionary<string, string>();
        }

        /// <summary>
        /// Ways whose highway tag names an included street type and that have a node inside one of
        /// the relations' areas become arcs, split at every node shared with another such way; an arc
        /// of a way that is not oneway is followed by its reverse arc.
        /// </summary>
        public static OsmRoadNetwork Build(string osmFilePath, OsmGenerateRoadNetworkDto model)
        {
            var nodes = new Dictionary<string, Coordinate>();
            var ways = new Dictionary<string, OsmWay>();
            var relations = new Dictionary<string, List<string>>();
            var document = new XmlDocument { XmlResolver = null };
            document.Load(osmFilePath);
            foreach (XmlElement element in document.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                var id = element.GetAttribute("id");
                switch (element.Name)
                {
                    case "node":
                        nodes[id] = new Coordinate(
                            double.Parse(element.GetAttribute("lon"), CultureInfo.InvariantCulture),
                            double.Parse(element.GetAttribute("lat"), CultureInfo.InvariantCulture));
                        break;
                    case "way":
                        var way = new OsmWay { Id = id };
                        foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
                        {
                            if (child.Name == "nd")
                            {
                                way.NodeIds.Add(child.GetAttribute("ref"));
                            }
                            else if (child.Name == "tag")
                            {
                                way.Tags[child.GetAttribute("k")] = child.GetAttribute("v");
                            }
                        }

                        ways[id] = way;
                        break;
                    case "relation":
                        relations[id] = element.ChildNodes.OfType<XmlElement>()
                            .Where(child => child.Name == "member" && child.GetAttribute("type") == "way")
                            .Select(child => child.GetAttribute("ref"))
                            .ToList();
                        break;
                }
            }

            var factory = new GeometryFactory();
            var areas = new List<Geometry>();
            foreach (var relationId in model.OsmRelationIds)
            {
                if (!relations.TryGetValue(relationId, out var memberWayIds))
                {
                    throw new ArgumentException($"Relation {relationId} is not in the OSM file.");
                }

                var polygonizer = new Polygonizer();
                polygonizer.Add(memberWayIds.Where(ways.ContainsKey)
                    .Select(wayId => (Geometry)factory.CreateLineString(ways[wayId].NodeIds.Where(nodes.ContainsKey).Select(nodeId => nodes[nodeId]).ToArray()))
                    .ToList());
                areas.AddRange(polygonizer.GetPolygons());
            }

            var roads = ways.Values.Where(way => IsIncluded(way, model.StreetTypesToInclude)
                    && way.NodeIds.All(nodes.ContainsKey)
                    && way.NodeIds.Any(nodeId => areas.Any(area => area.Contains(factory.CreatePoint(nodes[nodeId])))))
                .ToList();
            var usage = roads.SelectMany(way => way.NodeIds.Distinct()).GroupBy(nodeId => nodeId).ToDictionary(group => group.Key, group => group.Count());

            var network = new OsmRoadNetwork();
            var intersectionIds = new HashSet<string>();
            foreach (var way in roads)
            {
                way.Tags.TryGetValue("oneway", out var oneway);
                var nodeIds = oneway == "-1" ? Enumerable.Reverse(way.NodeIds).ToList() : way.NodeIds;
                var start = 0;
                for (var i = 1; i < nodeIds.Count; i++)
                {
                    if (i < nodeIds.Count - 1 && usage[nodeIds[i]] < 2)
                    {
                        continue;
                    }

                    var arc = new OsmArc
                    {
                        Id = $"{way.Id}_{network.Arcs.Count(a => a.Id.StartsWith(way.Id + "_"))}",
                        Street = way.Tags.TryGetValue("name", out var name) ? name : "NA",
                        IsOneway = oneway == "yes" || oneway == "-1",
                        StartIntersectionId = nodeIds[start],
                        EndIntersectionId = nodeIds[i],
                        StreetType = GetStreetType(way),
                        IsBridgeOrTunnel = (way.Tags.ContainsKey("bridge") ? BridgeOrTunnel.Bridge : BridgeOrTunnel.None)
                            | (way.Tags.ContainsKey("tunnel") ? BridgeOrTunnel.Tunnel : BridgeOrTunnel.None)
                    };
                    for (var j = start; j <= i; j++)
                    {
                        arc.Nodes.Add(new Node { Latitude = nodes[nodeIds[j]].Y, Longitude = nodes[nodeIds[j]].X, Ordering = j - start, ArcId = arc.Id });
                    }

                    network.Arcs.Add(arc);
                    if (!arc.IsOneway)
                    {
                        network.Arcs.Add(RoadNetworkServer.Reverse(arc));
                    }

                    foreach (var intersectionId in new[] { nodeIds[start], nodeIds[i] }.Where(intersectionIds.Add))
                    {
                        network.Intersections.Add(new Intersection { Id = intersectionId, Latitude = nodes[intersectionId].Y, Longitude = nodes[intersectionId].X });
                    }

                    start = i;
                }
            }

            return network;
        }

        /// <summary>
        /// "primary_link" counts as Primary and so on.
        /// </summary>
        private static OsmStreetTypesEnum GetStreetType(OsmWay way)
        {
            return way.Tags.TryGetValue("highway", out var highway)
                && Enum.TryParse(highway.Replace("_link", string.Empty), true, out OsmStreetTypesEnum type)
                ? type
                : OsmStreetTypesEnum.Unknown;
        }

        private static bool IsIncluded(OsmWay way, OsmStreetTypes streetTypes)
        {
            var type = GetStreetType(way);
            return type != OsmStreetTypesEnum.Unknown && (bool)typeof(OsmStreetTypes).GetProperty(type.ToString()).GetValue(streetTypes);
        }
    }
}
