using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Simulations.Crews;
using zalnetec.awm.Simulations.WeightDistribution;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.CollectionPoints;

using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Simulations
{
    /// <summary>
    /// Simulationselement
    /// </summary>
    [FriendlyName("Das", "Simulationselement", "Die", "Simulationselemente")]
    public class SimulationItem : IdObject, IComparable<SimulationItem>
    {
        private int number;
        /// <summary>
        /// Satz Nr.
        /// </summary>
        public int Number
        {
            get { return number; }
            set
            {
                SetDirty(number, value);
                number = value;
                OnPropertyChanged(nameof(Number));
            }
        }

        private string groupName = "";
        /// <summary>
        /// Bezeichnung des Simulationsjahrs
        /// </summary>
        public string GroupName
        {
            get { return groupName; }
            set { SetDirty(groupName, value); groupName = value; OnPropertyChanged(nameof(GroupName)); }
        }

        private ArcRoute route;
        /// <summary>
        /// Bezeichnung der Tour
        /// </summary>
        public ArcRoute Route
        {
            get { return route; }
            set
            {
                SetDirty(route, value);
                route = value;

                // Any non-null route throws, but only after the field has been assigned and marked
                // dirty. The object then keeps the route while the exception propagates. Only null
                // passes through to the change notification.
                if (route != null)
                {
                    throw new NotImplementedException("SimulationItem kann nicht mehr verwendet werden!");
                }

                OnPropertyChanged(nameof(Route));
            }
        }

        private double avgSpeedCollection;
        /// <summary>
        /// Durchschnittsgeschwindigkeit für die Tour im Abschnitt Sammlung
        /// </summary>
        public double AvgSpeedCollection
        {
            get { return avgSpeedCollection; }
            set { SetDirty(avgSpeedCollection, value); avgSpeedCollection = value; OnPropertyChanged(nameof(AvgSpeedCollection)); }
        }

        private double avgSpeedApproach;
        /// <summary>
        /// Durchschnittsgeschwindigkeit für die Tour im Abschnitt Anfahrt
        /// </summary>
        public double AvgSpeedApproach
        {
            get { return avgSpeedApproach; }
            set { SetDirty(avgSpeedApproach, value); avgSpeedApproach = value; OnPropertyChanged(nameof(AvgSpeedApproach)); }
        }

        private double avgSpeedConnection;
        /// <summary>
        /// Durchschnittsgeschwindigkeit für die Tour im Abschnitt Verbindung
        /// </summary>
        public double AvgSpeedConnection
        {
            get { return avgSpeedConnection; }
            set { SetDirty(avgSpeedConnection, value); avgSpeedConnection = value; OnPropertyChanged(nameof(AvgSpeedConnection)); }
        }

        private double avgSpeedDumpDriving;
        /// <summary>
        /// Durchschnittsgeschwindigkeit für die Tour im Abschnitt Anfahrt Entladestelle
        /// </summary>
        public double AvgSpeedDumpDriving
        {
            get { return avgSpeedDumpDriving; }
            set { SetDirty(avgSpeedDumpDriving, value); avgSpeedDumpDriving = value; OnPropertyChanged(nameof(AvgSpeedDumpDriving)); }
        }

        private double avgSpeedDump;
        /// <summary>
        /// Durchschnittsgeschwindigkeit für die Tour im Abschnitt Entladestelle
        /// </summary>
        public double AvgSpeedDump
        {
            get { return avgSpeedDump; }
            set { SetDirty(avgSpeedDump, value); avgSpeedDump = value; OnPropertyChanged(nameof(AvgSpeedDump)); }
        }

        private double avgSpeedReturn;
        /// <summary>
        /// Durchschnittsgeschwindigkeit für die Tour im Abschnitt Rückfahrt
        /// </summary>
        public double AvgSpeedReturn
        {
            get { return avgSpeedReturn; }
            set { SetDirty(avgSpeedReturn, value); avgSpeedReturn = value; OnPropertyChanged(nameof(AvgSpeedReturn)); }
        }

        private SpeedCalculationMethod speedMethod;
        /// <summary>
        /// Methode zur Durchschnittsberechnung der gefahrenen Geschwindigkeit
        /// </summary>
        public SpeedCalculationMethod SpeedMethod
        {
            get { return speedMethod; }
            set { SetDirty(speedMethod, value); speedMethod = value; OnPropertyChanged(nameof(SpeedMethod)); }
        }

        private DayOfWeek weekday;
        /// <summary>
        /// der Tag, an dem die Tour(en) dieses Szenarios an diesem Standort gefahren werden sollen
        /// </summary>
        public DayOfWeek Weekday
        {
            get { return weekday; }
            set { SetDirty(weekday, value); weekday = value; OnPropertyChanged(nameof(Weekday)); }
        }

        private string rhythms = "";
        /// <summary>
        /// Rhythmusbeschreibung, die regelt, in welchen Wochen die Touren am bestimmten Tag (Tourtag) gefahren werden. Die Rhythmen werden nach IKA-Schlüssel angegeben. Alle IKA Rhythmen sind wie folgt aufgebaut: 1. Stelle: W = römische Zahl Woche im Monat; 2. Stelle: Wochentag nach HIPP-Klassifikation, 3. Stelle: ggf. Kennzeichnung für Ausnahmen monatlich oder vierwöchentlich Die Angabe kann auch unabhängig vom Firstweek und Lastweek erfolgen
        /// </summary>
        /// <example>W1DI,wöchentlich montags |
        /// WIII1FRJUL1,3+ Fr 01.Juli |
        /// WIIDO1+3 |
        /// IVMI2MONATLJAN1.+.3. |
        /// WIVMO4VIERWOCHEN4. |
        /// WIVFR4VIERWOCHKW9+13+17+21+25+29+33+37+41+45+49</example>
        public string Rhythms
        {
            get { return rhythms; }
            set { SetDirty(rhythms, value); rhythms = value; OnPropertyChanged(nameof(Rhythms)); }
        }

        private int forcedRhythm = 0;
        /// <summary>
        /// Rhythmusangabe, nach den die Tour aus der Nettabelle oder nach den Touren erstellt wird. Erlaubt sind die Tage, die auch für 'Rhythmenunabhängig' möglich sind.
        /// </summary>
        public int ForcedRhythm
        {
            get { return forcedRhythm; }
            set { SetDirty(forcedRhythm, value); forcedRhythm = value; OnPropertyChanged(nameof(ForcedRhythm)); }
        }

        private int firstWeek = 1;
        /// <summary>
        /// erste Kalenderwoche. Sie bestimmt zusammen mit der letzten Kalenderwoche, innerhalb welcher der Touren gefahren werden soll
        /// </summary>
        public int FirstWeek
        {
            get { return firstWeek; }
            set { SetDirty(firstWeek, value); firstWeek = value; OnPropertyChanged(nameof(FirstWeek)); }
        }

        private int lastWeek = 52;
        /// <summary>
        /// letzte Kalenderwoche. Wenn [n] die maximale Anzahl von Tagen in einem Jahr ist, dann muss gelten: 0 ≤ Wert ≥ n
        /// </summary>
        public int LastWeek
        {
            get { return lastWeek; }
            set { SetDirty(lastWeek, value); lastWeek = value; OnPropertyChanged(nameof(LastWeek)); }
        }

        private Vehicle vehicle;
        /// <summary>
        /// verwendetes Fahrzeug
        /// </summary>
        public Vehicle Vehicle
        {
            get { return vehicle; }
            set { SetDirty(vehicle, value); vehicle = value; OnPropertyChanged(nameof(Vehicle)); }
        }

        private Loaders loaders;
        /// <summary>
        /// Anzahl der eingesetzten Abfallwerker
        /// </summary>
        public Loaders NrOfLoaders
        {
            get { return loaders; }
            // The notification is raised under the name "Loaders" rather than "NrOfLoaders", so
            // bindings to NrOfLoaders receive no update.
            set { SetDirty(loaders, value); loaders = value; OnPropertyChanged(nameof(Loaders)); }
        }

        private Location start;

        /// <summary>
        /// Garage bzw Start der Tour
        /// </summary>
        public Location Start
        {
            get { return start; }
            set { SetDirty(start, value); start = value; OnPropertyChanged(nameof(Start)); }
        }

        private Location end;

        /// <summary>
        /// Endstandort der Tour
        /// </summary>
        public Location End
        {
            get { return end; }
            set { SetDirty(end, value); end = value; OnPropertyChanged(nameof(End)); }
        }

        private BindingList<SimulationDump> intermediateDumps = new BindingList<SimulationDump>();
        /// <summary>
        /// Zwischenentladestellen für diese Tour im Simulationsjahr
        /// </summary>
        public BindingList<SimulationDump> IntermediateDumps
        {
            get { return intermediateDumps; }
            set { SetDirty(intermediateDumps, value); intermediateDumps = value; OnPropertyChanged(nameof(IntermediateDumps)); }
        }

        private bool dumpAtEnd;
        /// <summary>
        /// wenn 1, muss am Touranfang oder Touende entladen werden, wenn 0, soll bei Erreichen der Schüttdichte oder des höchsten Entladevolumens entleert werden
        /// </summary>
        public bool DumpAtEnd
        {
            get { return dumpAtEnd; }
            set { SetDirty(dumpAtEnd, value); dumpAtEnd = value; OnPropertyChanged(nameof(DumpAtEnd)); }
        }

        private BindingList<SimulationDump> endDumps = new BindingList<SimulationDump>();
        /// <summary>
        /// End- und Anfangsentladestellen
        /// </summary>
        public BindingList<SimulationDump> EndDumps
        {
            get { return endDumps; }
            set { SetDirty(endDumps, value); endDumps = value; OnPropertyChanged(nameof(EndDumps)); }
        }

        private double startWeight;
        /// <summary>
        /// Gewichtsstand bei Start der Tour in Tonnen
        /// </summary>
        public double StartWeight
        {
            get { return startWeight; }
            set { SetDirty(startWeight, value); startWeight = value; OnPropertyChanged(nameof(StartWeight)); }
        }

        /// <summary>
        /// Although the text speaks of seconds, the value is a TimeSpan carrying its own unit.
        /// </summary>
        private TimeSpan startTime;
        /// <summary>
        /// Zeitversatz am Touranfang in Sekunden (für folgende Touren an einem Tag, damit diese zeitlich hintereinander stattfinden)
        /// </summary>
        public TimeSpan StartTime
        {
            get { return startTime; }
            set { SetDirty(startTime, value); startTime = value; OnPropertyChanged(nameof(StartTime)); }
        }

        private BindingList<SimulationBreak> breaks = new BindingList<SimulationBreak>();
        /// <summary>
        /// Einzuplanende Pausen in der Simulationstour
        /// </summary>
        public BindingList<SimulationBreak> Breaks
        {
            get { return breaks; }
            set { SetDirty(breaks, value); breaks = value; OnPropertyChanged(nameof(Breaks)); }
        }

        private double weight;
        /// <summary>
        /// Das von der Simulationstour zu sammelnde Gewicht
        /// </summary>
        public double Weight
        {
            get { return weight; }
            set { SetDirty(weight, value); weight = value; OnPropertyChanged(nameof(Weight)); }
        }

        private WeightDistributionType weightDistribution;
        /// <summary>
        /// Die Art der Gewichtsverteilung dieser Simulationstour
        /// </summary>
        public WeightDistributionType WeightDistribution
        {
            get { return weightDistribution; }
            set { SetDirty(weightDistribution, value); weightDistribution = value; OnPropertyChanged(nameof(WeightDistribution)); }
        }

        private int minimumConnectionLength;
        /// <summary>
        /// minimum Verbindungsstreckenlänge in Kilometer: Verbindungsstrecken, die kleiner als der Wert sind, werden in einem Schritt simuliert (nicht im Szenario enthalten. Konstante des Simulationstasks).
        /// </summary>
        public int MinimumConnectionLength
        {
            get { return minimumConnectionLength; }
            set
            {
                // Rejects negatives with ArgumentException rather than
                // ArgumentOutOfRangeException. Callers catching only the latter will miss it.
                if (value < 0) { throw new ArgumentException("Die minimale Verbindungsstreckenlänge muss 0 oder größer als 0 sein!"); }
                SetDirty(minimumConnectionLength, value);
                minimumConnectionLength = value;

                OnPropertyChanged(nameof(MinimumConnectionLength));
            }
        }

        private int dumpZone;
        /// <summary>
        /// Reichweite der Entladezone in Meter um eine angeschlossene Entladestelle herum, welche bei der Abstandsberechnung zum Einschlingen von Knoten aus der Entladezone herangezogen wird.
        /// </summary>
        public int DumpZone
        {
            get { return dumpZone; }
            set
            {
                if (value < 0) { throw new ArgumentException("Die Reichweite der Entladezone muss 0 oder größer als 0 sein!"); }
                SetDirty(dumpZone, value);
                dumpZone = value;

                OnPropertyChanged(nameof(DumpZone));
            }
        }

        private bool ignoreMaxWeight = false;

        /// <summary>
        /// Mengengrenze ignorieren. (Entleert später, wenn das Fahrzeug bis zum Rand voll ist, wird essentiell für Aluschrott verwendet)
        /// </summary>
        public bool IgnoreMaxWeight
        {
            get
            {
                return ignoreMaxWeight;
            }

            set
            {
                SetDirty(ignoreMaxWeight, value);
                ignoreMaxWeight = value;

                OnPropertyChanged(nameof(IgnoreMaxWeight));
            }
        }

        private double densityCompressed;

        /// <summary>
        /// Alternative Dichte für das Dichtehub Konzept
        /// </summary>
        public double DensityCompressed
        {
            get
            {
                return densityCompressed;
            }

            set
            {
                SetDirty(densityCompressed, value);
                densityCompressed = value;

                OnPropertyChanged(nameof(DensityCompressed));
            }
        }

        private double densityUncompressed;

        /// <summary>
        /// Alternative lose Dichte für das Dichtehub Konzept
        /// </summary>
        public double DensityUncompressed
        {
            get
            {
                return densityUncompressed;
            }

            set
            {
                SetDirty(densityUncompressed, value);
                densityUncompressed = value;

                OnPropertyChanged(nameof(DensityUncompressed));
            }
        }

        private List<CollectionPointType> collectionPointTypes = new List<CollectionPointType>();

        /// <summary>
        /// anzufahrenden Sammelstrten
        /// </summary>
        public List<CollectionPointType> CollectionPointTypes
        {
            get
            {
                return collectionPointTypes;
            }

            set
            {
                SetDirty(collectionPointTypes, value);
                collectionPointTypes = value;

                OnPropertyChanged(nameof(CollectionPointTypes));
            }
        }

        /// <summary>
        /// Ergibt, ob das Element (this) verschmutzte Komponenten hat
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public override bool HasDirtyComponents
        {
            // True as soon as this item or any break, end dump or intermediate dump is dirty. Each
            // list stops at its first dirty child.
            get
            {
                // ist das Element selbst verschmutzt, muss auch der Vater verschmutzt sein, da alle Satzelemente in die Datenbank gesichert werden müssen
                if (base.HasDirtyComponents)
                {
                    return true;
                }

                foreach (SimulationBreak simulationBreak in Breaks)
                {
                    // wenn das SimulationBreak verschmutzt ist, auch der Vater verschmutzt
                    if (simulationBreak.IsDirty || simulationBreak.HasDirtyComponents)
                    {
                        return true;
                    }
                }

                foreach (SimulationDump simulationEndDump in EndDumps)
                {
                    // wenn das SimulationEndDump verschmutzt ist, auch der Vater verschmutzt
                    if (simulationEndDump.IsDirty || simulationEndDump.HasDirtyComponents)
                    {
                        return true;
                    }
                }

                foreach (SimulationDump simulationIntermediateDump in IntermediateDumps)
                {
                    // wenn das SimulationIntermediateDump verschmutzt ist, auch der Vater verschmutzt
                    if (simulationIntermediateDump.IsDirty || simulationIntermediateDump.HasDirtyComponents)
                    {
                        return true;
                    }
                }

                return false;
            }
            protected set
            {
                base.HasDirtyComponents = value;
            }
        }

        /// <summary>
        /// MarkAsNotDirty der sich zurzeit auf dem Objekt (this) befindlichen Komponenten verschmutzungfrei machen
        /// </summary>
        public override void MarkAsNotDirty()
        {
            // The base flags are cleared first, then every child, so HasDirtyComponents reads
            // false afterwards.
            base.MarkAsNotDirty();

            foreach (SimulationBreak simulationBreak in Breaks)
            {
                simulationBreak.MarkAsNotDirty();
            }

            foreach (SimulationDump simulationEndDump in EndDumps)
            {
                simulationEndDump.MarkAsNotDirty();
            }

            foreach (SimulationDump simulationIntermediateDump in IntermediateDumps)
            {
                simulationIntermediateDump.MarkAsNotDirty();
            }
        }

        /// <summary>
        /// Vergleicht die Satz Element ansteigend nach der Satznummer
        /// </summary>
        /// <param name="other">Anderes Satzelement</param>
        /// <returns>Anstiegsfolgenden Vergleichswert aus 1, 0 bzw.-1</returns>
        public int CompareTo(SimulationItem other)
        {
            // Throws NullReferenceException when other is null. Equal numbers compare as 0, so
            // their order after sorting is not fixed.
            return Number.CompareTo(other.Number);
        }

        /// <summary>
        /// Infos zum Satzelement kompakt
        /// </summary>
        /// <returns>String mit kurzer Infos zum Satzelement</returns>
        public override string ToString()
        {
            // Route is read through ToStringIfNotNull because it may be null.
            return $"{DayOfWeekHelper.ToString(weekday)} {rhythms} von KW {firstWeek} bis KW {lastWeek} Route = {Route.ToStringIfNotNull()}";
        }

        /// <summary>
        /// The lists are new instances but hold the same break, dump and collection point type
        /// objects, so edits to an element show up in both items. IgnoreMaxWeight, the two
        /// densities, MinimumConnectionLength, DumpZone and SpeedMethod are copied as well.
        /// Assigning a non-null Route throws in the setter, so only items without a
        /// route can be copied.
        /// </summary>
        public static SimulationItem Copy(SimulationItem item)
        {
            return new SimulationItem()
            {
                AvgSpeedApproach = item.AvgSpeedApproach,
                AvgSpeedCollection = item.AvgSpeedCollection,
                AvgSpeedConnection = item.AvgSpeedConnection,
                AvgSpeedDump = item.AvgSpeedDump,
                AvgSpeedDumpDriving = item.AvgSpeedDumpDriving,
                AvgSpeedReturn = item.AvgSpeedReturn,
                Breaks = new BindingList<SimulationBreak>(item.Breaks.ToList()),
                IntermediateDumps = new BindingList<SimulationDump>(item.IntermediateDumps.ToList()),
                EndDumps = new BindingList<SimulationDump>(item.EndDumps.ToList()),
                DumpAtEnd = item.DumpAtEnd,
                End = item.End,
                FirstWeek = item.FirstWeek,
                ForcedRhythm = item.ForcedRhythm,
                GroupName = item.GroupName,
                LastWeek = item.LastWeek,
                NrOfLoaders = item.NrOfLoaders,
                Number = item.Number,
                Rhythms = item.Rhythms,
                Route = item.Route,
                Start = item.Start,
                StartWeight = item.StartWeight,
                StartTime = item.StartTime,
                Vehicle = item.Vehicle,
                Weekday = item.Weekday,
                Weight = item.Weight,
                WeightDistribution = item.WeightDistribution,
                SpeedMethod = item.SpeedMethod,
                IgnoreMaxWeight = item.IgnoreMaxWeight,
                DensityCompressed = item.DensityCompressed,
                DensityUncompressed = item.DensityUncompressed,
                MinimumConnectionLength = item.MinimumConnectionLength,
                DumpZone = item.DumpZone,
                CollectionPointTypes = new List<CollectionPointType>(item.CollectionPointTypes)
            };
        }
    }
}
