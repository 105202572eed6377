/*
 * Builds an OsmRoot from an OSM XML string by walking every element depth first. Node, way and
 * relation elements become model objects, appended in document order. A way's nd children and a
 * relation's way members are looked up first among objects already collected. If the lookup fails,
 * the element is fetched through the passed OsmRequest, which parses its own download with the
 * same request, so one lookup can lead to further downloads. Tags are read only for relations.
 */
using System.Linq;
using System.Xml;
using OpenStreetMaps.Model;
using OpenStreetMaps.Xml;

namespace OpenStreetMaps.Services
{
    public class OsmParser
    {
        public OsmRoot Parse(string xml, OsmRequest request)
        {
            // A null XmlResolver stops LoadXml from fetching external resources such as DTDs;
            // malformed XML throws XmlException.
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);

            OsmRoot root = new OsmRoot();

            Process(doc.DocumentElement, root, request);

            return root;
        }

        /// <summary>
        /// Missing attributes become 0 through GetLong and GetDouble, so a node element without ref
        /// gets Ref 0.
        /// </summary>
        private static Node MaterializeNode(XmlNode xmlNode)
        {
            return new Node
            {
                Ref = xmlNode.GetLong("ref"),
                Id = xmlNode.GetLong("id"),
                Lat = xmlNode.GetDouble("lat"),
                Lon = xmlNode.GetDouble("lon")
            };
        }

        private static Way MaterializeWay(XmlNode xmlNode)
        {
            return new Way
            {
                Id = xmlNode.GetLong("id")
            };
        }

        private static Relation MaterializeRelation(XmlNode xmlNode)
        {
            return new Relation
            {
                Id = xmlNode.GetLong("id")
            };
        }

        private static Tag MaterializeTag(XmlNode xmlNode)
        {
            return new Tag
            {
                Key = xmlNode.GetString("k"),
                Value = xmlNode.GetString("v")
            };
        }

        private static void Process(XmlNode xmlNode, OsmRoot root, OsmRequest request)
        {
            switch (xmlNode.Name)
            {
                case "node":
                {
                    var node = MaterializeNode(xmlNode);
                    root.Nodes.Add(node);
                    
                    break;
                }
                case "way":
                {
                    var way = MaterializeWay(xmlNode);
                    root.Ways.Add(way);

                    foreach (XmlNode child in xmlNode.ChildNodes)
                    {
                        if (child.Name == "nd")
                        {
                            var reference = child.GetLong("ref");

                            // Only nodes already in root.Nodes are searched, so a node that
                            // appears after this way in the document is downloaded through
                            // request.GetNode.
                            var node = root.Nodes.FirstOrDefault(n => n.Id == reference) ?? request.GetNode(reference);
                            way.Nodes.Add(node);
                        }
                    }

                    break;
                }
                case "relation":
                {
                    var relation = MaterializeRelation(xmlNode);
                    root.Relations.Add(relation);

                    foreach (XmlNode child in xmlNode.ChildNodes)
                    {
                        if (child.Name == "tag")
                        {
                            var tag = MaterializeTag(child);
                            relation.Tags.Add(tag);
                        }
                        else if (child.Name == "member")
                        {
                            var type = child.GetString("type");

                            // Members of any other type are skipped; way members use the same
                            // local-then-download lookup as nd references.
                            if (type == "way")
                            {
                                var reference = child.GetLong("ref");

                                var memberWay = root
                                             .Ways
                                             .Where(w => w.Id == reference)
                                             .FirstOrDefault() ?? request.GetWay(reference);

                                relation.Ways.Add(memberWay);
                            }
                        }
                    }



                    break;
                }
            }

            // Recursion runs for every element after the switch, including the nd, tag and member
            // children just handled; they match no case and only pass through.
            foreach (XmlNode child in xmlNode.ChildNodes)
            {
                Process(child, root, request);
            }
        }
    }
}
