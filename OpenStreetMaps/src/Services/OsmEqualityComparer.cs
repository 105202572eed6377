/*
 * Compares OSM elements by Id alone, so a node and a way with the same Id count as equal and hash
 * alike.
 */
using System.Collections.Generic;
using OpenStreetMaps.Model;

namespace OpenStreetMaps.Services
{
    public class OsmEqualityComparer : IEqualityComparer<OsmElement>
    {
        public bool Equals(OsmElement x, OsmElement y)
        {
            return x.Id == y.Id;
        }

        public int GetHashCode(OsmElement obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
