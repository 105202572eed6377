using System;

namespace zalnetec.Road_Network.Objects.Gip
{
    /// <summary>
    /// Road network extension using the GipArc class
    /// </summary>
    public class GipRoadNetwork : RoadNetwork<GipArc>
    {
        /// <summary>
        /// GIP version used for the source data
        /// </summary>
        public string Version { get; set; }
    }
}
