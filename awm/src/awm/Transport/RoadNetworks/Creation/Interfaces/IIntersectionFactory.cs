/*
 * Creates an intersection either from a node or from longitude and latitude, in that order.
 */
namespace zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces
{
    public interface IIntersectionFactory
    {
        IIntersection CreateIntersection(double longitude, double latitude);
        IIntersection CreateIntersection(INode from);
    }
}
