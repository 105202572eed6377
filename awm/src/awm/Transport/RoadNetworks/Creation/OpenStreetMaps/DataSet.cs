/*
 * Holds the parsed OSM ways and, for each node, the ways containing it; GraphBuilder treats nodes
 * listed under more than one way as shared junctions.
 */
using System.Collections.Generic;
using zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.OpenStreetMaps
{
    public class DataSet
    {
        public DataSet()
        {
            Ways = new List<Way>();
            NodeInWays = new Dictionary<INode, List<Way>>();
        }

        public Dictionary<INode, List<Way>> NodeInWays { get; set; }

        public List<Way> Ways { get; set; }
    }
}
