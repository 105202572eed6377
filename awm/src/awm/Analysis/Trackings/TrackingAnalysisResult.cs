using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Analysis.Benchmarks;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Transport.Trackings.Markers;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Analysis.Trackings
{
    /// <summary>
    /// Figures of one analysed tour. The values marked "mit Rückstellquote" treat ProvisionQuota as
    /// a percentage of the raw counts.
    /// </summary>
    public class TrackingAnalysisResult : AnalysisResultBase
    {
        /// <summary>
        /// Die ausgewertete Tour.
        /// </summary>
        public Tracking Tracking { get; set; }

        /// <summary>
        /// Berechneter Energieverbrauch
        /// </summary>
        public double? EnergyConsumption { get; set; }

        /// <summary>
        /// Berechneter Energieverbrauch pro 100 km
        /// </summary>
        public double? EnergyConsumptionPer100km
        {
            // Per 100 km of Distances.Total. Example: 50 over 200 km gives 25. A total of 0 gives
            // infinity or NaN rather than an exception.
            get
            {
                var value = EnergyConsumption;
                var length = Distances.Total;
                if (value == null)
                    return null;
                return value.GetValueOrDefault() / length * 100;
            }
        }


        public double? FuelConsumption { get; set; }

        /// <summary>
        /// Same scaling as EnergyConsumptionPer100km: null stays null, and a zero distance is not
        /// caught.
        /// </summary>
        public double? FuelConsumptionPer100km
        {
            get
            {
                var value = FuelConsumption;
                var length = Distances.Total;
                if (value == null)
                    return null;
                return value.GetValueOrDefault() / length * 100;
            }
        }

        public IReadOnlyCollection<EnergyConsumption> EnergyConsumptionValues { get; set; }

        /// <summary>
        /// Name der Analyse (automatisch vom Tracknamen abgeleitet)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Berechnete Kosten in Euro
        /// </summary>
        public double TotalCosts { get; set; }

        /// <summary>
        /// Summe der geladenen Behälter in kg
        /// </summary>
        public double TotalWeight { get; set; }

        /// <summary>
        /// Am Schluss noch mitgeführtes Gewicht
        /// </summary>
        /// <remarks>Dieser Wert Muss mit dem Einlesen des Trackings gesetzt werden</remarks>
        public double RemainingWeight { get; set; }

        /// <summary>
        /// Benchmark-Ergebnis der Tourauswertung.
        /// Vergleich der Tour mit einem Benchmark in einem definierten Benchmark-Zeitraum
        /// </summary>
        public TrackingBenchmarkResult Benchmark { get; set; }


        /// <summary>
        /// Anhahl der Aufnahmepunkte
        /// </summary>
        public int NrOfCollectionPoints { get; set; }

        /// <summary>
        /// Anzahl der gefahrenen Entleerungen
        /// </summary>
        public int NrOfDumps { get; set; }

        /// <summary>
        /// Zeitlicher Aufwand beim Anfahren der Aufnahmepunkte (Fahr- und Aufnahmezeiten)
        /// </summary>
        public double CollectionWaypointsStandingTime { get; set; }

        /// <summary>
        /// Anzahl aller Gefäße
        /// </summary>
        public int NrOfVats
        {
            get
            {
                return NrOf2WheelBinCollections + NrOf4WheelBinCollections + NrOfBigContainers;
            }
        }

        /// <summary>
        /// Anzahl Einsammlungen (Vats + Sackplomben)
        /// </summary>
        public int NrOfCollectionEvents
        {
            get
            {
                return NrOfBagCollections + NrOfVats;
            }
        }

        /// <summary>
        /// Anzahl eingesammelte Sackplomben
        /// </summary>
        public int NrOfBagCollections { get; set; }

        /// <summary>
        /// Anzahl eingesammelte 1.1 m3 Gefäße
        /// </summary>
        public int NrOf2WheelBinCollections { get; set; }

        /// <summary>
        /// Anzahl eingesammelte 2.2 m3 Gefäße
        /// </summary>
        public int NrOf4WheelBinCollections { get; set; }

        /// <summary>
        /// Anzahl eingesammelte 770 Gefäße
        /// </summary>
        public int NrOfBigContainers { get; set; }

        /// <summary>
        /// Anzahl eingesammelte 1.1 m3 Gefäße mit Rückstellquote
        /// </summary>
        public int NrOf2WheelBinCollectionsWithProvisionQuota
        {
            // Each bin type is rounded up on its own. Example: 10 bins at quota 85 give ceil(8.5)
            // = 9.
            get { return (int) ConsiderProvisionQuota(NrOf2WheelBinCollections); }
        }

        /// <summary>
        /// Anzahl eingesammelte 2.2 m3 Gefäße mit Rückstellquote
        /// </summary>
        public int NrOf4WheelBinCollectionsWithProvisionQuota
        {
            get { return (int)ConsiderProvisionQuota(NrOf4WheelBinCollections); }
        }

        /// <summary>
        /// Anzahl eingesammelte 770 Gefäße mit Rückstellquote
        /// </summary>
        public int NrOfBigContainersWithProvisionQuota
        {
            get { return (int) ConsiderProvisionQuota(NrOfBigContainers); }
        }

        /// <summary>
        /// Anzahl eingesammelte Gefäße mit Rückstellquote
        /// </summary>
        public int NrOfVatsWithProvisionQuota
        {
            // This is the sum of the separately rounded counts, so it can be higher than rounding
            // the raw total once.
            get { return NrOf2WheelBinCollectionsWithProvisionQuota + NrOf4WheelBinCollectionsWithProvisionQuota + NrOfBigContainersWithProvisionQuota; }
        }

        /// <summary>
        /// Anzahl Einsammlungen incl. Sackplomben mit Rückstellquote
        /// </summary>
        public int NrOfCollectionEventsWithProvisionQuota
        {
            get { return NrOfBagCollections + NrOfVatsWithProvisionQuota; }
        }

        /// <summary>
        /// Anzahl der Gefäße pro Stunde
        /// </summary>
        public double NrOfVatsPerHour { get; set; }

        /// <summary>
        /// Anzahl der Gefäße pro Stunde mit Berücksichtigung der Rückstellquote
        /// </summary>
        public double NrOfVatsPerHourWithProvisionQuota
        {
            // Not rounded, unlike the counts. Example: 12.0 per hour at quota 85 gives 10.2.
            get { return NrOfVatsPerHour * ProvisionQuota / 100; }
        }

        /// <summary>
        /// Anzahl der Einsammlungen pro Stunde
        /// </summary>
        public double NrOfCollectionEventsPerHour { get; set; }

        /// <summary>
        /// Anzahl der Einsammlungen pro Stunde mit Berücksichtigung der Rückstellquote
        /// </summary>
        public double NrOfCollectionEventsPerHourWithProvisionQuota
        {
            get { return NrOfCollectionEventsPerHour * ProvisionQuota / 100; }
        }


        /// <summary>
        /// Ø Dauer zum Entladen eines Behälters in der ersten Fraktion
        /// </summary>
        public double FirstFractionAvgVatLoadingTime { get; set; }

        /// <summary>
        /// Ø Dauer zum Entladen eines Behälters in der zweiten Fraktion
        /// </summary>
        public double SecondFractionAvgVatLoadingTime { get; set; }

        /// <summary>
        /// Ø Gewicht pro Schüttung in der ersten Fraktion
        /// </summary>
        public double AvgWeightPerDumpFirstFraction { get; set; }

        /// <summary>
        /// Ø Gewicht pro Schüttung in der zweiten Fraktion
        /// </summary>
        public double AvgWeightPerDumpSecondFraction { get; set; }
        
        /// <summary>
        /// Schützungen pro Stunde (Fahr- und Aufnahmezeiten)
        /// </summary>
        public double CollectionPerformance { get; set; }


        /// <summary>
        /// Leistung (Fahr-, Aufnahmenzeiten, Entladung und Rückfahrt)
        /// </summary>
        public double TotalPerformance { get; set; }

        /// <summary>
        /// Kilometer pro Tonne
        /// </summary>
        public double KilometersPerTon { get; set; }

        /// <summary>
        /// Ø Gewicht pro Aufnahmepunkt
        /// </summary>
        public double AvgWeightPerCollectionPoint { get; set; }


        /// <summary>
        /// Ø Volumen pro Aufnahmepunkt
        /// </summary>
        public double AvgVolumePerCollectionPoint { get; set; }

        /// <summary>
        /// Ø Geschwindigkeit beim Einsammeln
        /// </summary>
        public double AvgSpeedCollection { get; set; }

        /// <summary>
        /// Ø Geschwindigkeit bei der reinen Beiholung
        /// </summary>
        public double AvgSpeedNoCollection { get; set; }

        /// <summary>
        /// Ø Geschwindigkeit bei der Anfahrt (vor Beginn des Einsammelns)
        /// </summary>
        public double AvgSpeedApproach { get; set; }

        /// <summary>
        /// Ø Geschwindigkeit bei der reinen Zwischenfahrt
        /// </summary>
        public double AvgSpeedConnection { get; set; }

        /// <summary>
        /// Ø Geschwindigkeit bei der gemischten Zwishenfahrt
        /// </summary>
        public double AvgSpeedMixedCollectionConnection { get; set; }

        /// <summary>
        /// Ø Geschwindigkeit bei der Fahrt zur Entladung
        /// </summary>
        public double AvgSpeedDumpDriving { get; set; }

        /// <summary>
        /// Ø Geschwindigkeit beim Entladen
        /// </summary>
        public double AvgSpeedDump { get; set; }

        /// <summary>
        /// Ø Geschwindigkeit auf der Rückfahrt
        /// </summary>
        public double AvgSpeedReturn { get; set; }

        /// <summary>
        /// Ø Geschwindigkeit in den Pausen
        /// </summary>
        public double AvgSpeedBreak { get; set; }

        /// <summary>
        /// Ø Geschwindigkeit bei der Gesamttour
        /// </summary>
        public double AvgSpeedTotal { get; set; }

        /// <summary>
        /// Verwendete minimale Verbindungslänge
        /// </summary>
        public double MinimumConnectionDistance { get; set; }

        public bool DumpAtEnd { get; set; }

        private Location startLocation;

        /// <summary>
        /// Startort der Tour
        /// </summary>
        public Location StartLocation
        {
            // Only StartLocation, EndLocation and IsVehicleDrivingTimeExceeded raise property
            // change events. Bindings to other properties do not refresh on their own.
            get { return startLocation; }
            set
            {
                startLocation = value;
                OnPropertyChanged("StartLocation");
            }
        }

        private DateTime? startTime;

        /// <summary>
        /// Startzeit der Tour
        /// </summary>
        public DateTime? StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        private Location endLocation;

        /// <summary>
        /// Endort der Tour
        /// </summary>
        public Location EndLocation
        {
            get { return endLocation; }
            set
            {
                endLocation = value;
                OnPropertyChanged("EndLocation");
            }
        }

        private DateTime? endTime;

        /// <summary>
        /// Endzeit der Tour
        /// </summary>
        public DateTime? EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }
        
        private Location dump;

        /// <summary>
        /// Entsorgungsstelle
        /// </summary>
        public Location Dump
        {
            get { return dump; }
            set { dump = value; }
        }

        private List<TrackingBreak> breaks = new List<TrackingBreak>();

        /// <summary>
        /// Liste der Pausen.
        /// </summary>
        public List<TrackingBreak> Breaks
        {
            get { return breaks; }
            set { breaks = value; }
        }

        /// <summary>
        /// Returns null past the end of the list. A negative index still throws.
        /// </summary>
        public TrackingBreak GetBreak(int index)
        {
            if (index >= breaks.Count)
                return null;
            return breaks[index];
        }

        private bool isVehicleDrivingTimeExceeded;

        public bool IsVehicleDrivingTimeExceeded
        {
            get { return isVehicleDrivingTimeExceeded; }
            set
            {
                isVehicleDrivingTimeExceeded = value;
                OnPropertyChanged("IsVehicleDrivingTimeExceeded");
            }
        }

        /// <summary>
        /// Rückstellquote
        /// </summary>
        public double ProvisionQuota { get; set; }

        /// <summary>
        /// Ermittlung Gefäße unter Berücksichtigung der Rückstellquote
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private object ConsiderProvisionQuota(object obj)
        {
            if (obj is int)
            {
                var value = (int) obj;
                return (int)Math.Ceiling(value * ProvisionQuota / 100);
            }
            else if (obj is TimeSpan)
            {
                var value = (TimeSpan)obj;
                return TimeSpan.FromSeconds(Math.Ceiling(value.TotalSeconds * ProvisionQuota / 100));
            }
            return obj;
        }
    }

}
