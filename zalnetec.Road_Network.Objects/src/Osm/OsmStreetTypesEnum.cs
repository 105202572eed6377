/*
 * Street categories. Unknown is value zero and therefore the default.
 */
namespace zalnetec.Road_Network.Objects.Osm
{
    public enum OsmStreetTypesEnum
    {
        Unknown,
        Motorway,
        Trunk,
        Primary,
        Secondary,
        Tertiary,
        Residential,
        Service,
        Pedestrian,
    }
}
