/*
 * Node position. The factories take longitude first, unlike the member order here.
 */
namespace zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces
{
    public interface INode
    {
        double Latitude { get; set; }
        double Longitude { get; set; }
    }
}
