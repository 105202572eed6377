/*
 * Two comparison options. FractionZone is 0 and thus the default, and Weekday is 1.
 */
using zalnetec.awm.ArcGis.MapTools;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Planning.Clustering.Coverage
{
    public enum ClusteringCrossCoverageComparison
    {
        FractionZone = 0,
        Weekday = 1,
    }
}
