using zalnetec.Road_Network.Objects;
using System;
using System.Collections.Generic;

namespace zalnetec.Road_Network.Objects.MunichLaneModel
{
    /// <summary>
    /// Object controlling the creation process of a road network out of the Munich lane model.
    /// </summary>
    public sealed record GenerateRoadNetworkViaMunichLaneModel
    {
        /// <summary>
        /// filter for elements in the model based on certain categories assigned to lane into the model
        /// </summary>
        public List<string> FilterCategories { get; set; } = default;

        /// <summary>
        /// optional settings to modify the result of the road network creation in certain situations
        /// </summary>
        public PostProcessingSettings Settings { get; set; } = default;

        /// <summary>
        /// filter allowing to focus on a certain area to be converted based on a defined polygon.
        /// </summary>
        public string FilterPolygon { get; set; } = default;

        /// <summary>
        /// Group all nodes into a single interception point closely together.
        /// </summary>
        public bool CompressIntersectionToSinglePoint { get; set; }
    }
}
