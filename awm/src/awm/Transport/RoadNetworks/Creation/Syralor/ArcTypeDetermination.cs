using zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces;
using zalnetec.awm.Waste.CollectionPoints;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.Syralor
{
    /// <summary>
    /// Either forces one collection side for all arcs or takes it from SyraLor street link data.
    /// </summary>
    public enum ArcTypeDetermination
    {
        AllRightSide = 0,
        AllBothSides = 1,
        UseSyraLorStreetLinkInformation = 2
    }
}
