/*
 * Carries the road network name that the OSM import receives as its import model.
 */
namespace zalnetec.awm.Transport.RoadNetworks.Creation.OSM.Models;

public sealed record ImportFromOsmModel
{
    public string RoadNetworkName { get; set; }
}
