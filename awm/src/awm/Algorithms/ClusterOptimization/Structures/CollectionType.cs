using Zalnetec.Library.Logging;

namespace zalnetec.awm.Algorithms.ClusterOptimization.Structures
{
    /// <summary>
    /// Defines the collection options of cluster-nodes within the optimization algorithm
    /// </summary>
    public enum CollectionType
    {
        /// <summary>
        /// A node that is only driven through, without collecting.
        /// </summary>
        DEADHEADING,
        SINGLE_SIDE_COLLECTION,
        ZIGZAG_COLLECTION
    }
}
