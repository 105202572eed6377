/*
 * Position queries: the nearest intersection within a maximum distance, the distance between two
 * nodes, and the earth radius the implementation uses.
 */
using System.Collections.Generic;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces
{
    public interface IPositionalRequestHandler
    {
        IIntersection GetNearestNeighbourOf(IIntersection toCheck, IEnumerable<IIntersection> neighbours, double maxDistance);
        double DistanceTo(INode from, INode to);
        double EarthRadius { get; }
    }
}
