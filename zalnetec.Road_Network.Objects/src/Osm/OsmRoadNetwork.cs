namespace zalnetec.Road_Network.Objects.Osm
{
    /// <summary>
    /// Road network extension using the OsmArc class
    /// </summary>
    public class OsmRoadNetwork : RoadNetwork<OsmArc>
    {

    }
}
