/*
 * Adds two extension helpers: one wraps a sequence of arcs in a new road network, the other
 * exposes the outgoing-arc map per intersection by handing off to RoadNetworkHelper.
 */
using System.Collections.Generic;
using System.Linq;
using Zalnetec.Library.Data.Collections;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Transport.RoadNetworks
{
    public static class NetworkExtensions
    {
        public static RoadNetwork AsNetwork( this IEnumerable<Arc> arcs )
        {
            var network = new RoadNetwork();
            // ToList enumerates the source sequence once, before any arc is added.
            network.AddRange( arcs.ToList() );
            return network;
        }

        /// <summary>
        /// For each intersection, the arcs leaving it; see <see cref="RoadNetworkHelper.GetConnectionsMatrix"/>.
        /// </summary>
        public static Dictionary<Intersections.Intersection, List<Arc>> GetConnectionsMatrix(this Network network, bool useDisabledArcs = false)
        {
            // Disabled arcs are left out unless useDisabledArcs is true.
            return RoadNetworkHelper.GetConnectionsMatrix(network, useDisabledArcs);
        }
    }
}
