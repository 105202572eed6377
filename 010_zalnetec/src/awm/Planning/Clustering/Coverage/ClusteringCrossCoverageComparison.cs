using zalnetec.awm.ArcGis.MapTools;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Clustering.Import;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Visuals.Maps.Tools;
using zalnetec.awm.Waste.Calendar;
using zalnetec.awm.Waste.Management;
using zalnetec.Library.Visuals.UserFeedback.Loading;
using zalnetec.Library.Visuals.UserFeedback.Mediator;

namespace zalnetec.awm.Planning.Clustering.Coverage
{
    /// <summary>
    /// Chooses whether cluster coverage is compared by zone or by weekday.
    /// </summary>
    public enum ClusteringCrossCoverageComparison
    {
        Zone = 0,
        Weekday = 1,
    }
}
