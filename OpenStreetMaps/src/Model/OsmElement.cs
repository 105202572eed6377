/*
 * The shared base of nodes, ways and relations, holding an id, a user id and a timestamp.
 */
using System;

namespace OpenStreetMaps.Model
{
    public abstract class OsmElement
    {
        public long Id { get; set; }

        public long Uid { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
