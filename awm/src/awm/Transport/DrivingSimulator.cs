/*
 * Repeats the Driver calculations method for method: an average-speed Drive, obsolete
 * stretch-based collection and connection timings, and Euroclass-based emissions. Paths are cut
 * into stretches at break points. Each stretch is timed with a curve up to 2000 and linearly
 * beyond, scaled by a congestion factor, truncated to whole seconds, and summed.
 */
using zalnetec.awm.Syralor;
using zalnetec.awm.Gis;
using zalnetec.awm.Vehicles;
using Zalnetec.Library;
using Zalnetec.Library.Data.Collections;
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport
{
    public static class DrivingSimulator
    {
        /// <summary>
        /// Example: 4500 m at an average speed of 9 gives 4.5 / 9 = 0.5 h.
        /// </summary>
        public static TimeSpan Drive(IList<PointBase> points, double averageSpeed)
        {
            // Same tick calculation as Driver.Drive: hours turned into ticks.
            return new TimeSpan((long)((points.Distance(DistanceUnit.METERS) / 1000d) / averageSpeed * TimeSpan.TicksPerHour));
        }

        [Obsolete("Driver methods using FactorMaxSpeed... are outdated")]
        public static TimeSpan CalculateCollectionDuration(IList<Node> nodes, IReadOnlyCollection<Node> stops, double factorMaxSpeedCollection, double congestionFactor)
        {
            var travelTime = new TimeSpan();
            IList<Node> availablePoints = new List<Node>();
            // A stretch closes at each KREUZUNG, ENTLADESTELLE or stop node and is timed from its
            // buffered nodes. The closing node starts the next buffer, so it belongs to both
            // stretches. Nodes after the final break add nothing.
            foreach (Node node in nodes)
            {
                availablePoints.Add(node);
                if (node.Type == PointBaseType.KREUZUNG || node.Type == PointBaseType.ENTLADESTELLE || stops.Contains(node))
                {
                    if (availablePoints.Count > 0)
                    {
                        double dist = availablePoints.GetCoordinates().Distance();
                        travelTime = travelTime.Add(CalculateCollectionDuration(dist, factorMaxSpeedCollection, congestionFactor));
                        availablePoints.Clear();
                        availablePoints.Add(node);
                    }
                }
            }
            return travelTime;
        }

        /// <summary>
        /// Funktion zur Berechnung der Zeit in Sekunden für die Fahrt auf dem Kollektonsweg
        /// </summary>
        [Obsolete("Driver methods using FactorMaxSpeed... are outdated")]
        public static TimeSpan CalculateCollectionDuration(double distance, double factorMaxSpeedCollection, double congestionFactor)
        {
            // Below 0.01, no time is charged.
            if (distance < 0.01)
                return TimeSpan.Zero;

            double maxSpeedCollection = 0.2053333333333334 * factorMaxSpeedCollection;

            double distanceBasedOnMaxSpeed = 2000;
            double rangeMaxSpeed = 20;
            // For distances up to 2000 only the logarithmic term counts, and it shrinks as
            // factorMaxSpeedCollection grows. Distance beyond 2000 is added linearly at 20 per
            // second, so 2400 adds 400 / 20 = 20 s. The result is in seconds before congestion is
            // applied.
            double d = 1.0 / Math.Sqrt(0.00018480000000000002 * maxSpeedCollection) * Math.Log(Math.Exp(0.00018480000000000002 * Math.Min(distance, distanceBasedOnMaxSpeed)) + Math.Sqrt(Math.Exp(0.00036960000000000004 * Math.Min(distance, distanceBasedOnMaxSpeed)) - 1)) + Math.Max(distance - distanceBasedOnMaxSpeed, 0) / rangeMaxSpeed;
            d *= congestionFactor;

            // Only whole seconds remain, because the int cast drops the fraction.
            return new TimeSpan(0, 0, (int)(d));
        }

        [Obsolete("Driver methods using FactorMaxSpeed... are outdated")]
        public static TimeSpan CalculateConnectionDuration(double length, double factorMaxSpeedNoCollection, double congestionFactor, double minSpeed)
        {
            if (length < 0.01)
                return TimeSpan.Zero;

            double maxSpeedNoCollection = 0.2053333333333334 * factorMaxSpeedNoCollection;

            double distanceBasedOnMaxSpeed = 2000;
            double rangeMaxSpeed = 25;
            // The linear part here uses 25 per second, so 4000 adds 2000 / 25 = 80 s on top of the
            // curve value at 2000.
            double d = (1.0 / Math.Sqrt(0.00018480000000000002 * maxSpeedNoCollection) * Math.Log(Math.Exp(0.00018480000000000002 * Math.Min(length, distanceBasedOnMaxSpeed)) + Math.Sqrt(Math.Exp(0.00036960000000000004 * Math.Min(length, distanceBasedOnMaxSpeed)) - 1)) + Math.Max(length - distanceBasedOnMaxSpeed, 0) / rangeMaxSpeed);

            // Enforces minSpeed as a lower bound on average speed. For example, length 300, d 60
            // and minSpeed 10 give 300 < 600, so d becomes 30. Congestion scales the result
            // afterwards.
            if (length < d * minSpeed)
            {
                d = (length / minSpeed);
            }

            d *= congestionFactor;

            return new TimeSpan(0, 0, (int)(d));
        }

        /// <summary>
        /// Berechnet die Zeit, die ein Fahrzeug benötigt die übergebenen Wegpunkte zu überfahren.
        /// </summary>
        /// <param name="waypoints">Liste der Wegpunkte, die von dem Fahrzeug in Reihenfolge der Liste überfahren wird</param>
        /// <param name="factorMaxSpeedNoCollection">Parameter für das SpeedManagement: Faktor mit der die maximale Geschwindigkeit multipliziert wird</param>
        /// <param name="congestionFactor">Parameter für das SpeedManagement</param>
        /// <param name="minSpeed">Geschwindigkeit die nicht unterschritten werden soll</param>
        /// <returns>Die benötigte Zeit als <see cref="TimeSpan"/></returns>
        [Obsolete("Driver methods using FactorMaxSpeed... are outdated")]
        public static TimeSpan Drive(IList<PointBase> waypoints, double factorMaxSpeedNoCollection, double congestionFactor, double minSpeed)
        {
            IList<PointBase> availablePoints = new List<PointBase>();
            IList<PointBaseType> junctionPoints = new List<PointBaseType>();
            junctionPoints.Add(PointBaseType.BEIDSEITIG);
            junctionPoints.Add(PointBaseType.RECHTSSEITIG);
            junctionPoints.Add(PointBaseType.KREUZUNG);
            junctionPoints.Add(PointBaseType.ENTLADESTELLE);
            var travelTime = new TimeSpan();
            for (int idx = 0; idx < waypoints.Count; idx++)
            {
                availablePoints.Add(waypoints[idx]);

                // Stretches end at BEIDSEITIG, RECHTSSEITIG, KREUZUNG or ENTLADESTELLE waypoints,
                // and requiring two buffered points keeps a junction at index 0 from closing a
                // one-point stretch. Distances are passed in metres, and waypoints after the last
                // junction contribute nothing.
                if (junctionPoints.Contains(waypoints[idx].Type) && availablePoints.Count > 1)
                {
                    var connectionDuration = CalculateConnectionDuration(availablePoints.Distance(DistanceUnit.METERS), factorMaxSpeedNoCollection, congestionFactor, minSpeed);
                    travelTime = travelTime.Add(connectionDuration);
                    availablePoints.Clear();
                    availablePoints.Add(waypoints[idx]);
                }
            }
            return travelTime;
        }

        /// <summary>
        /// Berechnung des Schadstoffausstoß in Gramm
        /// </summary>
        /// <param name="distance">Strecke die durchfahren wird in Meter</param>
        /// <param name="consumption">Verbrauch des Fahrzeug in l pro 100 km</param>
        /// <param name="euroclass">Euroklasse des Fahrzeugs</param>
        /// <param name="emission">Schadsstoffklasse, für welchen der Ausstoß berechnet werden soll</param>
        public static double CalculateEmission(double distance, double consumption, Euroclass euroclass, Emission emission)
        {
            // Only CO2 bypasses GetEmission; NO and PM use the Euroclass value times an extra
            // fixed factor.
            if (emission == Emission.CO2)
                return distance / 100 * consumption * 2.64;

            return distance / 100 * consumption * GetEmission(euroclass, emission) * 4.255;
        }

        public static double GetEmission(Euroclass euroclass, Emission emission)
        {
            // Returns the value of the first Euroclass entry that matches by ==. An unknown
            // euroclass or an unhandled emission falls through to NaN, which CalculateEmission
            // then carries into its result.
            foreach (var item in Euroclass.Values)
            {
                if (item == euroclass)
                {
                    switch (emission)
                    {
                        case Emission.NO:
                            return item.No;
                        case Emission.CO2:
                            return item.Co;
                        case Emission.PM:
                            return item.Pm;
                    }
                }
            }
            return double.NaN;
        }
    }
}
