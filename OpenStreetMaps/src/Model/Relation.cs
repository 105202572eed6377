/*
 * An OSM relation with its member ways and its tags; both lists start empty.
 */
using System.Collections.Generic;

namespace OpenStreetMaps.Model
{
    public class Relation : OsmElement
    {
        public List<Way> Ways { get; set; } = new List<Way>();

        public List<Tag> Tags { get; set; } = new List<Tag>();
    }
}
