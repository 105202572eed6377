namespace zalnetec.Road_Network.Objects.MunichLaneModel
{
    /// <summary>
    /// Road network extension using the MunichLaneModelArc class
    /// </summary>
    public class MunichLaneModelRoadNetwork : RoadNetwork<MunichLaneModelArc>
    {

    }
}
