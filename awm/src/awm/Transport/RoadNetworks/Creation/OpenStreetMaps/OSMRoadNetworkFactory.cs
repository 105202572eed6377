/*
 * Builds a RoadNetwork from an OSM XML file. Create parses the file with OSMParser and turns each
 * kept way into an Arc: the first node becomes the Begin intersection, the last becomes the End
 * intersection and the nodes in between become Node points. Every arc gets its own new
 * Intersection objects, so two ways meeting at one OSM node produce two separate intersections.
 */
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks.Creation.OpenStreetMaps;
using System;
using System.Xml;
namespace zalnetec.awm.Transport.RoadNetworks.Creation.OpenStreetMaps
{
    public class OSMRoadNetworkFactory
    {
        public RoadNetwork Create(string filename, string name)
        {
            RoadNetwork roadNetwork = new RoadNetwork();
            roadNetwork.Name = name;
            XmlDocument document = new XmlDocument();
            document.Load(filename);
            OSMParser parser = new OSMParser();
            DataSet data = parser.Parse(document);
            foreach (Way way in data.Ways)
            {
                Arc arc = new Arc();
                // The arc is added to the network before it is filled; a way with one node only
                // gets Begin, and one with no nodes gets neither end.
                roadNetwork.Add(arc);
                int index = -1;
                foreach (Interfaces.INode node in way.Nodes)
                {
                    // The position in the way, not IndexOf: in a closed way the last node equals
                    // the first and must still become End.
                    if (++index == 0)
                    {
                        arc.Begin = new Intersection { Latitude = node.Latitude, Longitude = node.Longitude };
                        continue;
                    }
                    if (index == way.Nodes.Count - 1)
                    {
                        arc.End = new Intersection { Latitude = node.Latitude, Longitude = node.Longitude };
                        continue;
                    }
                    // Only nodes between the first and the last become arc nodes; e.g. a five-node
                    // way yields three.
                    Node roadNetworkNode = new Node();
                    roadNetworkNode.Latitude = node.Latitude;
                    roadNetworkNode.Longitude = node.Longitude;
                    arc.Nodes.Add(roadNetworkNode);
                }
            }
            return roadNetwork;
        }
    }
}
