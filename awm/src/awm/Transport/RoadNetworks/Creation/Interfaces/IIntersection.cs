namespace zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces
{
    /// <summary>
    /// A node where ways meet; the graph builder splits ways into edges at intersections.
    /// </summary>
    public interface IIntersection : INode
    {
    }
}
