using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Analysis.Trackings.Blocks;
using zalnetec.awm.Transport.Trackings;
using Zennetia.SyraLor;

namespace zalnetec.awm.Simulations.Calculators
{
    /// <summary>
    /// Berechnet die Zeitstempel mit festen Durchschnittsgeschwindigkeiten (km/h) je Abschnitt
    /// (Anfahrt, Sammlung, Verbindung, Entleerfahrt, Entleerung, Rückfahrt). Die Dauer eines
    /// Wegpunkts (Service, Entladung) und die Pausen kommen hinzu. Eine Geschwindigkeit von
    /// double.MaxValue ergibt keine Fahrzeit.
    /// </summary>
    public class MixedStaticDistanceTimeCalculator : IDistanceTimeCalculator
    {
        private readonly double avgSpeedApproach;
        private readonly double avgSpeedCollection;
        private readonly double avgSpeedConnection;
        private readonly double avgSpeedDumpDriving;
        private readonly double avgSpeedDump;
        private readonly double avgSpeedReturn;
        private readonly Dictionary<TimeSpan, TimeSpan> pauses;

        /// <param name="pauses">Pausen: Uhrzeit des Beginns und Dauer.</param>
        public MixedStaticDistanceTimeCalculator(double avgSpeedApproach, double avgSpeedCollection, double avgSpeedConnection,
            double avgSpeedDumpDriving, double avgSpeedDump, double avgSpeedReturn, Dictionary<TimeSpan, TimeSpan> pauses)
        {
            this.avgSpeedApproach = avgSpeedApproach;
            this.avgSpeedCollection = avgSpeedCollection;
            this.avgSpeedConnection = avgSpeedConnection;
            this.avgSpeedDumpDriving = avgSpeedDumpDriving;
            this.avgSpeedDump = avgSpeedDump;
            this.avgSpeedReturn = avgSpeedReturn;
            this.pauses = pauses ?? new Dictionary<TimeSpan, TimeSpan>();
        }

        public void CalculateTimestamps(Tracking tracking, DateTime timestamp)
        {
            DistanceTimeCalculatorHelper.CalculateTimestamps(tracking, timestamp, pauses, (from, to) => GetSpeed(to.BlockType));
        }

        private double GetSpeed(TrackingBlockType blockType)
        {
            if (blockType == TrackingBlockType.Approach) return avgSpeedApproach;
            if (blockType == TrackingBlockType.Collection) return avgSpeedCollection;
            if (blockType == TrackingBlockType.DumpDriving) return avgSpeedDumpDriving;
            if (blockType == TrackingBlockType.Dump) return avgSpeedDump;
            if (blockType == TrackingBlockType.Return) return avgSpeedReturn;
            return avgSpeedConnection;
        }
    }

    /// <summary>
    /// Gemeinsame Zeitberechnung der Rechner: jeder Wegpunkt erhält die Zeit des vorherigen plus
    /// dessen Dauer plus die Fahrzeit dazwischen; eine erreichte Pause verschiebt alle weiteren Zeiten.
    /// </summary>
    internal static class DistanceTimeCalculatorHelper
    {
        public static void CalculateTimestamps(Tracking tracking, DateTime timestamp, IDictionary<TimeSpan, TimeSpan> pauses, Func<TrackingWaypoint, TrackingWaypoint, double> speedKmh)
        {
            var openPauses = pauses.OrderBy(p => p.Key).ToList();
            DateTime time = timestamp;
            TrackingWaypoint previous = null;
            foreach (TrackingWaypoint waypoint in tracking.ToList())
            {
                if (previous != null)
                {
                    time = time.Add(previous.Duration);
                    double speed = speedKmh(previous, waypoint);
                    if (speed > 0 && speed < double.MaxValue)
                    {
                        double distance = previous.Position.DistanceTo(waypoint.Position, DistanceUnit.KILOMETERS);
                        time = time.AddHours(distance / speed);
                    }
                    while (openPauses.Count > 0 && time.TimeOfDay >= openPauses[0].Key)
                    {
                        time = time.Add(openPauses[0].Value);
                        openPauses.RemoveAt(0);
                    }
                }
                waypoint.Time = time;
                previous = waypoint;
            }
        }
    }
}
