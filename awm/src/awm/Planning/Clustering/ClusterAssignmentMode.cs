/*
 * Modes for assigning to clusters. AssignAll is 0, the default.
 */
namespace zalnetec.awm.Planning.Clustering
{
    public enum ClusterAssignmentMode
    {
        AssignAll = 0,
        AssignAndRemoveFromOtherClusters = 1,
        AssignUnassignedOnly = 2,
        Cancel = 3
    }
}
