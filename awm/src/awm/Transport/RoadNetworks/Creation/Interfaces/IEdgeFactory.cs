/*
 * Creates new edges, and reverse edges for a given edge.
 */
namespace zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces
{
    public interface IEdgeFactory
    {
        IEdge CreateEdge();
        IEdge CreateReverseEdge(IEdge edge);
    }
}
