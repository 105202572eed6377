/*
 * CreateNode takes longitude before latitude, so swapping the arguments moves the node.
 */
namespace zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces
{
    public interface INodeFactory
    {
        INode CreateNode(double longitude, double latitude);
    }
}
