/*
 * Route states of a cluster, numbered 0 to 6. NoRoute is the default.
 */
using zalnetec.awm.Transport.Trackings;

namespace zalnetec.awm.Planning.Clustering
{
    public enum ClusterRouteStatus
    {
        NoRoute = 0,
        Uncovered = 1,
        MultipleCoverage = 2,
        Optimizing = 3,
        Valid = 4,
        Failed = 5,
        NotRequiredCollectionSections = 6
    }
}
