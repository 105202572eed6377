using System;
using System.Collections.Generic;
using zalnetec.awm.Analysis.Trackings.Blocks;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.Trackings;

namespace zalnetec.awm.Simulations.Calculators
{
    /// <summary>
    /// Berechnet die Zeitstempel mit den Geschwindigkeiten der Kanten des Streckennetzes: in der
    /// Sammlung die Sammelgeschwindigkeit, in der Verbindung die Verbindungsgeschwindigkeit, sonst
    /// die Transfergeschwindigkeit der Kante, auf der der Wegpunkt liegt.
    /// </summary>
    public class RoadNetworkSpeedsDistanceTimeCalculator : IDistanceTimeCalculator
    {
        private readonly RoadNetwork network;
        private readonly Dictionary<TrackingWaypoint, Arc> waypointArcMapping;

        public RoadNetworkSpeedsDistanceTimeCalculator(RoadNetwork network, Dictionary<TrackingWaypoint, Arc> waypointArcMapping)
        {
            this.network = network;
            this.waypointArcMapping = waypointArcMapping;
        }

        public void CalculateTimestamps(Tracking tracking, DateTime timestamp)
        {
            DistanceTimeCalculatorHelper.CalculateTimestamps(tracking, timestamp, new Dictionary<TimeSpan, TimeSpan>(), GetSpeed);
        }

        private double GetSpeed(TrackingWaypoint from, TrackingWaypoint to)
        {
            if (!waypointArcMapping.TryGetValue(to, out Arc arc) || arc == null)
            {
                return 0;
            }
            if (to.BlockType == TrackingBlockType.Collection) return arc.AvgSpeedCollection;
            if (to.BlockType == TrackingBlockType.Connection) return arc.AvgSpeedConnection;
            return arc.AvgSpeedTransfer;
        }
    }
}
