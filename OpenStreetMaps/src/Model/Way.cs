/*
 * An OSM way whose node list is created empty in the constructor, so the parser can append nd
 * references directly.
 */
using System.Collections.Generic;

namespace OpenStreetMaps.Model
{
    public class Way : OsmElement
    {
        public Way()
        {
            Nodes = new List<Node>();
        }

        public long Uid { get; set; }

        public List<Node> Nodes { get; set; }
    }
}
