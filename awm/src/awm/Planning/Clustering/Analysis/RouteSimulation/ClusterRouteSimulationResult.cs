/*
 * Bundles a route simulation with a tracking and a tracking analysis result, so that all three can
 * be passed on together as one object.
 */
using zalnetec.awm.Analysis.Trackings;
using zalnetec.awm.Transport.Trackings;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Planning.Clustering.Analysis.RouteSimulation
{
    public class ClusterRouteSimulationResult
    {
        public ClusterRouteSimulation Simulation { get; set; }

        public Tracking Tracking { get; set; }

        public TrackingAnalysisResult Result { get; set; }

        public void PrepareResult()
        {
        }
    }
}
