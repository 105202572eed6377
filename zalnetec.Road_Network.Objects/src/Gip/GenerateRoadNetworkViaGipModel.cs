using zalnetec.Road_Network.Objects;

namespace zalnetec.Road_Network.Objects.Gip
{
    /// <summary>
    /// Object controlling the creation process of a road network out of the Bavarian GIP model.
    /// </summary>
    public sealed record GenerateRoadNetworkViaGipModel
    {
        /// <summary>
        /// filter for elements in the model based on certain gip categories assigned to all lanes in the model
        /// </summary>
        public GipFilter Filter { get; set; }

        /// <summary>
        /// optional settings to modify the result of the road network creation in certain situations
        /// </summary>
        public PostProcessingSettings Settings { get; set; }

    }
}
