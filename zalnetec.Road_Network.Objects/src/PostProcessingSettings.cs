using System.ComponentModel.DataAnnotations;

namespace zalnetec.Road_Network.Objects
{
    /// <summary>
    /// Settings to alter the road network
    /// </summary>
    public record PostProcessingSettings
    {
        /// <summary>
        /// width of the roads in meters used to calculate the zalnetec specific anchor nodes
        /// </summary>
        [Required]
        public double RoadSize { get; set; }

        /// <summary>
        /// distance between two nodes on the same arc at intersections where the angle has not be reached yet.
        /// </summary>
        [Required]
        public double AnchorNodeDistance { get; set; }

        /// <summary>
        /// minimal distance between nodes to avoid multiple nodes at the same point. will be ignored if wehn trying to connect nodes at intersections
        /// </summary>
        [Required]
        public double MinDistanceBetweenNodes { get; set; }

        /// <summary>
        /// flag if arcs which form a complete loop shall be splitted. This might be helpful to create a magnetic navigatable road network out of the generated lanes.
        /// </summary>
        public bool SplitLoops { get; set; } = false;

        /// <summary>
        /// flag in case a single node of an arc shall not only connect the neset two nodes (like lead-in and lead-ongs ramps) but all nodes.
        /// </summary>
        public bool SplitMulticonnections { get; set; } = false;

        /// <summary>
        /// flag if only a few deep lanes shall be generated out of the model.
        /// </summary>
        public bool MergeArcs { get; set; } = false;

        /// <summary>
        /// flag if altitude infomation shall be included or left out
        /// </summary>
        public bool IncludeAltitude { get; set; } = false;

        /// <summary>
        /// flag to decide whether it is save to change node positions after they have finally been placed in the model
        /// </summary>
        public bool ShiftNodes { get; set; } = true;
    }
}
