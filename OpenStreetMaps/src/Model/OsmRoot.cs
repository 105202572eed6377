/*
 * Collects the relations, nodes and ways from one parsed response; each list starts empty so the
 * parser can append without checks.
 */
using System.Collections.Generic;

namespace OpenStreetMaps.Model
{
    public class OsmRoot
    {
        public List<Relation> Relations { get; set; } = new List<Relation>();

        public List<Node> Nodes { get; set; } = new List<Node>();

        public List<Way> Ways { get; set; } = new List<Way>();
    }
}
