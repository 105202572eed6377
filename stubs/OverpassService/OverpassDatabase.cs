// Stand-in of the Overpass API service: the element store, read from one OSM XML file. Node
// positions and way node lists come from the OpenStreetMaps parser; tags, relation members and
// roles are read from the XML beside it.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using OpenStreetMaps.Services;

namespace OverpassService
{
    public sealed class OsmElementData
    {
        public string Type { get; set; }
        public long Id { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        public List<long> NodeIds { get; } = new List<long>();
        public List<(string Type, long Ref, string Role)> Members { get; } = new List<(string, long, string)>();
        public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();
    }

    public sealed class OverpassDatabase
    {
        private static readonly string[] TypeOrder = { "node", "way", "relation" };

        public Dictionary<(string Type, long Id), OsmElementData> Elements { get; } = new Dictionary<(string, long), OsmElementData>();

        public OverpassDatabase(string osmXml)
        {
            var document = XDocument.Parse(osmXml);
            var relations = document.Root.Elements("relation").ToList();
            relations.ForEach(relation => relation.Remove());

            // The parser fetches missing members online, so it gets the file without relations;
            // the file's ways must name only nodes it holds.
            var root = new OsmParser().Parse(document.ToString(), null);
            foreach (var node in root.Nodes)
            {
                Add(new OsmElementData { Type = "node", Id = node.Id, Lat = node.Lat, Lon = node.Lon });
            }

            foreach (var way in root.Ways)
            {
                Add(new OsmElementData { Type = "way", Id = way.Id }).NodeIds.AddRange(way.Nodes.Select(node => node.Id));
            }

            foreach (var relation in relations)
            {
                Add(new OsmElementData { Type = "relation", Id = (long)relation.Attribute("id") }).Members.AddRange(relation.Elements("member")
                    .Select(member => ((string)member.Attribute("type"), (long)member.Attribute("ref"), (string)member.Attribute("role") ?? "")));
            }

            foreach (var element in document.Root.Elements().Concat(relations).Where(element => element.Attribute("id") != null))
            {
                if (Elements.TryGetValue((element.Name.LocalName, (long)element.Attribute("id")), out var data))
                {
                    foreach (var tag in element.Elements("tag"))
                    {
                        data.Tags[(string)tag.Attribute("k")] = (string)tag.Attribute("v") ?? "";
                    }
                }
            }
        }

        private OsmElementData Add(OsmElementData element)
        {
            Elements[(element.Type, element.Id)] = element;
            return element;
        }

        public OsmElementData Get(string type, long id)
        {
            return Elements.TryGetValue((type, id), out var element) ? element : null;
        }

        /// <summary>Nodes, then ways, then relations, each by ascending id, as the service sorts.</summary>
        public static IEnumerable<OsmElementData> Sorted(IEnumerable<OsmElementData> elements)
        {
            return elements.OrderBy(element => System.Array.IndexOf(TypeOrder, element.Type)).ThenBy(element => element.Id);
        }

        /// <summary>The nodes of an element: itself, a way's nodes, or (recursively) a relation's members' nodes.</summary>
        public IEnumerable<OsmElementData> NodesOf(OsmElementData element, int depth = 0)
        {
            switch (element.Type)
            {
                case "node":
                    return new[] { element };
                case "way":
                    return element.NodeIds.Select(id => Get("node", id)).Where(node => node != null);
                default:
                    return depth > 8 ? Enumerable.Empty<OsmElementData>() : element.Members
                        .Select(member => Get(member.Type, member.Ref)).Where(member => member != null)
                        .SelectMany(member => NodesOf(member, depth + 1));
            }
        }
    }
}
