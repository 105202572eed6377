namespace zalnetec.Road_Network.Objects.MunichLaneModel
{
    /// <summary>
    /// Extension of the generall Arc class containing Munich lane model specific types.
    /// </summary>
    public class MunichLaneModelArc : Arc
    {
        /// <summary>
        /// Whether the arc runs over a bridge or through a tunnel.
        /// </summary>
        public BridgeOrTunnel IsBridgeOrTunnel { get; set; }

        /// <summary>
        /// Category of the lane as assigned in the Munich lane model.
        /// </summary>
        public string LaneModelCategory { get; set; }
    }
}
