/*
 * Road network edge with nodes, a one-way flag and a reverse edge.
 */
using System.Collections.Generic;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces
{
    public interface IEdge
    {
        IEnumerable<INode> Nodes { get; set; }
        bool IsOneway { get; set; }
        IEdge Reverse { get; set; }
    }
}
