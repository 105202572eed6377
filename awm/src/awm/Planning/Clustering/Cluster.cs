using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using zalnetec.awm.Analysis.Trackings;
using zalnetec.awm.Configuration;
using zalnetec.awm.Planning.Clustering.Coverage;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Simulations.Crews;
using zalnetec.awm.Syralor;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.DumpLocations;
using zalnetec.awm.Waste.Management;
using Zennetia.SyraLor;

namespace zalnetec.awm.Planning.Clustering
{
    /// <summary>
    /// Abfuhrgebiet einer Planungsvariante: die zugeordneten Sammelstellen, die Tour, das Fahrzeug,
    /// die Filter und die Parameter der Simulation. Name, Start, Ende, Entladestelle und erste
    /// Fraktion stehen an der Tour (die Spalten wurden mit Update 117 dorthin verschoben).
    /// Die Kanten des Gebiets sind die Kanten, mit denen seine Sammelstellen im Szenario verknüpft
    /// sind (die Tabelle cluster_arc gibt es seit Update 196 nicht mehr).
    /// </summary>
    [FriendlyName("Das", "Abfuhrgebiet", "Die", "Abfuhrgebiete")]
    public class Cluster : LayerObject
    {
        public delegate void CollectionPointEventHandler(object sender, CollectionPoint point);
        public delegate void CollectionPointsEventHandler(object sender, IEnumerable<CollectionPoint> points);

        public event CollectionPointEventHandler CollectionPointAdded;
        public event CollectionPointEventHandler CollectionPointRemoved;
        public event CollectionPointsEventHandler CollectionPointsAdded;
        public event CollectionPointsEventHandler CollectionPointsRemoved;
        public event EventHandler CollectionPointsChanged;

        /// <summary>
        /// Die Zuordnungen in der Reihenfolge des Hinzufügens, je Sammelstelle höchstens eine.
        /// </summary>
        private readonly List<ClusterCollectionPointAssignment> assignments = new List<ClusterCollectionPointAssignment>();
        private readonly Dictionary<CollectionPoint, ClusterCollectionPointAssignment> assignmentIndex = new Dictionary<CollectionPoint, ClusterCollectionPointAssignment>();
        private bool assignmentsModified;

        #region fields
        private ClusterSet set;
        private Tour tour;
        private Vehicle vehicle;
        private ArcRoute route;
        private Cluster parent;
        private Cluster followUpCluster;
        private Color color = Color.Gray;
        private string groupName = "";
        private string comment;
        private int sequenceNumber = ClusterHelper.UNDEFINED_SEQUENCE_NUMBER;
        private double firstFractionStaticWeight;
        private double firstFractionAlternativeDensityCompressed;
        private WeightCalculationType firstFractionWeightCalculationType;
        private double avgSpeedApproach;
        private double avgSpeedCollection;
        private double avgSpeedConnection;
        private double avgSpeedDumpDriving;
        private double avgSpeedDump;
        private double avgSpeedReturn;
        private bool useCustomSpeeds;
        private int connectionsOverhead;
        private int dumpDuration;
        private bool dumpAtEnd;
        private double startWeight;
        private bool allowOverloadVehicle;
        private double dumpZone;
        private double minimumConnectionLength;
        private bool useCollectionPointServiceTime;
        private bool useBinServiceTime;
        private bool useBinAlternativeServiceTime;
        private bool useBinCollectionTime;
        private double loadingPercentage = 100;
        private string collectionsPerYear = "";
        private Loaders nrOfLoaders;
        private int breakDuration1;
        private TimeSpan breakTime1;
        private TimeSpan startTime;
        private string hardCategoryFilter;
        private string binGroupFilter = "";
        private bool useBagTypeKind = true;
        private bool useBinTypeKind = true;
        private VehicleLocation staffDropOffLocation;
        private bool autoOptimizationLocked;
        private LatLon optimizationBegin;
        private bool isFlashLightningSpeedModeOn;
        private double provisionQuota = 100;
        private List<CollectionPointType> collectionPointTypes = new List<CollectionPointType>();
        private List<CollectionTariff> collectionTariffs = new List<CollectionTariff>();
        private List<BinType> binTypes = new List<BinType>();
        private bool routeIsActive;
        private ClusterRouteStatus routeStatus = ClusterRouteStatus.NoRoute;
        private TrackingAnalysisResult simulationResult;
        private string simulationError;
        private List<ClusterAddressInfo> clusterAddressInfo = new List<ClusterAddressInfo>();
        #endregion

        public Cluster()
        {
            LastModification = DateTime.Now;
            AllowUpdateClusterAddressInfo = true;
            Coverage = new ClusterRouteCoverage(this);
        }

        #region properties

        /// <summary>
        /// Der Name des Gebiets ist der Name seiner Tour.
        /// </summary>
        public override string Name
        {
            get { return tour != null ? tour.Name : base.Name; }
            set
            {
                if (tour != null)
                {
                    tour.Name = value;
                    OnPropertyChanged("Name");
                }
                else
                {
                    base.Name = value;
                }
            }
        }

        public ClusterSet Set
        {
            get { return set; }
            set { set = value; OnPropertyChanged("Set"); }
        }

        public Tour Tour
        {
            get { return tour; }
            set
            {
                SetDirty(tour, value);
                tour = value;
                OnPropertyChanged("Tour");
                OnPropertyChanged("Name");
                OnPropertyChanged("FirstFraction");
            }
        }

        public Vehicle Vehicle
        {
            get { return vehicle; }
            set { SetDirty(vehicle, value); vehicle = value; OnPropertyChanged("Vehicle"); }
        }

        public ArcRoute Route
        {
            get { return route; }
            set
            {
                SetDirty(route, value);
                route = value;
                OnPropertyChanged("Route");
                if (route == null)
                {
                    RouteStatus = ClusterRouteStatus.NoRoute;
                }
            }
        }

        /// <summary>
        /// Übergeordnetes Gebiet; die Kette darf keine Schleife bilden (siehe ClusterHelper).
        /// </summary>
        public Cluster Parent
        {
            get { return parent; }
            set { SetDirty(parent, value); parent = value; OnPropertyChanged("Parent"); }
        }

        public Cluster FollowUpCluster
        {
            get { return followUpCluster; }
            set { SetDirty(followUpCluster, value); followUpCluster = value; OnPropertyChanged("FollowUpCluster"); }
        }

        public VehicleLocation Begin
        {
            get { return tour?.Begin; }
            set { if (tour != null) { tour.Begin = value; } OnPropertyChanged("Begin"); }
        }

        public VehicleLocation End
        {
            get { return tour?.End; }
            set { if (tour != null) { tour.End = value; } OnPropertyChanged("End"); }
        }

        public DumpLocation DumpLocation
        {
            get { return tour?.Dump; }
            set { if (tour != null) { tour.Dump = value; } OnPropertyChanged("DumpLocation"); }
        }

        public Fraction FirstFraction
        {
            get { return tour?.FirstFraction; }
            set { if (tour != null) { tour.FirstFraction = value; } OnPropertyChanged("FirstFraction"); }
        }

        /// <summary>
        /// Anzahl der Fahrten pro Jahr der Tour.
        /// </summary>
        public int TripsPerYear
        {
            get { return tour != null ? tour.TripsPerYear : 0; }
        }

        public Color Color
        {
            get { return color; }
            set { SetDirty(color, value); color = value; OnPropertyChanged("Color"); }
        }

        public string GroupName
        {
            get { return groupName; }
            set { SetDirty(groupName, value); groupName = value; OnPropertyChanged("GroupName"); }
        }

        public string Comment
        {
            get { return comment; }
            set { SetDirty(comment, value); comment = value; OnPropertyChanged("Comment"); }
        }

        public int SequenceNumber
        {
            get { return sequenceNumber; }
            set { SetDirty(sequenceNumber, value); sequenceNumber = value; OnPropertyChanged("SequenceNumber"); }
        }

        public double FirstFractionStaticWeight
        {
            get { return firstFractionStaticWeight; }
            set { SetDirty(firstFractionStaticWeight, value); firstFractionStaticWeight = value; OnPropertyChanged("FirstFractionStaticWeight"); OnPropertyChanged("FirstFractionWeight"); }
        }

        public double FirstFractionAlternativeDensityCompressed
        {
            get { return firstFractionAlternativeDensityCompressed; }
            set { SetDirty(firstFractionAlternativeDensityCompressed, value); firstFractionAlternativeDensityCompressed = value; OnPropertyChanged("FirstFractionAlternativeDensityCompressed"); }
        }

        public WeightCalculationType FirstFractionWeightCalculationType
        {
            get { return firstFractionWeightCalculationType; }
            set { SetDirty(firstFractionWeightCalculationType, value); firstFractionWeightCalculationType = value; OnPropertyChanged("FirstFractionWeightCalculationType"); OnPropertyChanged("FirstFractionWeight"); }
        }

        public double AvgSpeedApproach
        {
            get { return avgSpeedApproach; }
            set { SetDirty(avgSpeedApproach, value); avgSpeedApproach = value; OnPropertyChanged("AvgSpeedApproach"); }
        }

        public double AvgSpeedCollection
        {
            get { return avgSpeedCollection; }
            set { SetDirty(avgSpeedCollection, value); avgSpeedCollection = value; OnPropertyChanged("AvgSpeedCollection"); }
        }

        public double AvgSpeedConnection
        {
            get { return avgSpeedConnection; }
            set { SetDirty(avgSpeedConnection, value); avgSpeedConnection = value; OnPropertyChanged("AvgSpeedConnection"); }
        }

        public double AvgSpeedDumpDriving
        {
            get { return avgSpeedDumpDriving; }
            set { SetDirty(avgSpeedDumpDriving, value); avgSpeedDumpDriving = value; OnPropertyChanged("AvgSpeedDumpDriving"); }
        }

        public double AvgSpeedDump
        {
            get { return avgSpeedDump; }
            set { SetDirty(avgSpeedDump, value); avgSpeedDump = value; OnPropertyChanged("AvgSpeedDump"); }
        }

        public double AvgSpeedReturn
        {
            get { return avgSpeedReturn; }
            set { SetDirty(avgSpeedReturn, value); avgSpeedReturn = value; OnPropertyChanged("AvgSpeedReturn"); }
        }

        public bool UseCustomSpeeds
        {
            get { return useCustomSpeeds; }
            set { SetDirty(useCustomSpeeds, value); useCustomSpeeds = value; OnPropertyChanged("UseCustomSpeeds"); }
        }

        /// <summary>
        /// Zuschlag auf die Sammelstrecke für Verbindungsfahrten in Prozent.
        /// </summary>
        public int ConnectionsOverhead
        {
            get { return connectionsOverhead; }
            set { SetDirty(connectionsOverhead, value); connectionsOverhead = value; OnPropertyChanged("ConnectionsOverhead"); }
        }

        /// <summary>
        /// Dauer einer Entladung in Minuten.
        /// </summary>
        public int DumpDuration
        {
            get { return dumpDuration; }
            set { SetDirty(dumpDuration, value); dumpDuration = value; OnPropertyChanged("DumpDuration"); }
        }

        public bool DumpAtEnd
        {
            get { return dumpAtEnd; }
            set { SetDirty(dumpAtEnd, value); dumpAtEnd = value; OnPropertyChanged("DumpAtEnd"); }
        }

        public double StartWeight
        {
            get { return startWeight; }
            set { SetDirty(startWeight, value); startWeight = value; OnPropertyChanged("StartWeight"); }
        }

        public bool AllowOverloadVehicle
        {
            get { return allowOverloadVehicle; }
            set { SetDirty(allowOverloadVehicle, value); allowOverloadVehicle = value; OnPropertyChanged("AllowOverloadVehicle"); }
        }

        public double DumpZone
        {
            get { return dumpZone; }
            set { SetDirty(dumpZone, value); dumpZone = value; OnPropertyChanged("DumpZone"); }
        }

        public double MinimumConnectionLength
        {
            get { return minimumConnectionLength; }
            set { SetDirty(minimumConnectionLength, value); minimumConnectionLength = value; OnPropertyChanged("MinimumConnectionLength"); }
        }

        public bool UseCollectionPointServiceTime
        {
            get { return useCollectionPointServiceTime; }
            set { SetDirty(useCollectionPointServiceTime, value); useCollectionPointServiceTime = value; OnPropertyChanged("UseCollectionPointServiceTime"); }
        }

        public bool UseBinServiceTime
        {
            get { return useBinServiceTime; }
            set { SetDirty(useBinServiceTime, value); useBinServiceTime = value; OnPropertyChanged("UseBinServiceTime"); }
        }

        public bool UseBinAlternativeServiceTime
        {
            get { return useBinAlternativeServiceTime; }
            set { SetDirty(useBinAlternativeServiceTime, value); useBinAlternativeServiceTime = value; OnPropertyChanged("UseBinAlternativeServiceTime"); }
        }

        public bool UseBinCollectionTime
        {
            get { return useBinCollectionTime; }
            set { SetDirty(useBinCollectionTime, value); useBinCollectionTime = value; OnPropertyChanged("UseBinCollectionTime"); }
        }

        public double LoadingPercentage
        {
            get { return loadingPercentage; }
            set { SetDirty(loadingPercentage, value); loadingPercentage = value; OnPropertyChanged("LoadingPercentage"); }
        }

        /// <summary>
        /// Die Leerungen pro Jahr, die das Gebiet bedient, z.B. "26;52".
        /// </summary>
        public string CollectionsPerYear
        {
            get { return collectionsPerYear; }
            set { SetDirty(collectionsPerYear, value); collectionsPerYear = value; OnPropertyChanged("CollectionsPerYear"); }
        }

        public Loaders NrOfLoaders
        {
            get { return nrOfLoaders; }
            set { SetDirty(nrOfLoaders, value); nrOfLoaders = value; OnPropertyChanged("NrOfLoaders"); }
        }

        /// <summary>
        /// Dauer der ersten Pause in Minuten.
        /// </summary>
        public int BreakDuration1
        {
            get { return breakDuration1; }
            set { SetDirty(breakDuration1, value); breakDuration1 = value; OnPropertyChanged("BreakDuration1"); }
        }

        public TimeSpan BreakTime1
        {
            get { return breakTime1; }
            set { SetDirty(breakTime1, value); breakTime1 = value; OnPropertyChanged("BreakTime1"); }
        }

        public TimeSpan StartTime
        {
            get { return startTime; }
            set { SetDirty(startTime, value); startTime = value; OnPropertyChanged("StartTime"); }
        }

        public string HardCategoryFilter
        {
            get { return hardCategoryFilter; }
            set { SetDirty(hardCategoryFilter, value); hardCategoryFilter = value; OnPropertyChanged("HardCategoryFilter"); }
        }

        /// <summary>
        /// Die Behältergruppen, durch ";" getrennt.
        /// </summary>
        public string BinGroupFilter
        {
            get { return binGroupFilter ?? ""; }
            set { SetDirty(binGroupFilter, value); binGroupFilter = value; OnPropertyChanged("BinGroupFilter"); }
        }

        public bool UseBagTypeKind
        {
            get { return useBagTypeKind; }
            set { SetDirty(useBagTypeKind, value); useBagTypeKind = value; OnPropertyChanged("UseBagTypeKind"); }
        }

        public bool UseBinTypeKind
        {
            get { return useBinTypeKind; }
            set { SetDirty(useBinTypeKind, value); useBinTypeKind = value; OnPropertyChanged("UseBinTypeKind"); }
        }

        public VehicleLocation StaffDropOffLocation
        {
            get { return staffDropOffLocation; }
            set { SetDirty(staffDropOffLocation, value); staffDropOffLocation = value; OnPropertyChanged("StaffDropOffLocation"); }
        }

        public bool AutoOptimizationLocked
        {
            get { return autoOptimizationLocked; }
            set { SetDirty(autoOptimizationLocked, value); autoOptimizationLocked = value; OnPropertyChanged("AutoOptimizationLocked"); }
        }

        public LatLon OptimizationBegin
        {
            get { return optimizationBegin; }
            set { SetDirty(optimizationBegin, value); optimizationBegin = value; OnPropertyChanged("OptimizationBegin"); }
        }

        public bool IsFlashLightningSpeedModeOn
        {
            get { return isFlashLightningSpeedModeOn; }
            set { SetDirty(isFlashLightningSpeedModeOn, value); isFlashLightningSpeedModeOn = value; OnPropertyChanged("IsFlashLightningSpeedModeOn"); }
        }

        /// <summary>
        /// Bereitstellungsquote der Behälter in Prozent.
        /// </summary>
        public double ProvisionQuota
        {
            get { return provisionQuota; }
            set { SetDirty(provisionQuota, value); provisionQuota = value; OnPropertyChanged("ProvisionQuota"); }
        }

        public List<CollectionPointType> CollectionPointTypes
        {
            get { return collectionPointTypes; }
            set { SetDirty(collectionPointTypes, value); collectionPointTypes = value ?? new List<CollectionPointType>(); OnPropertyChanged("CollectionPointTypes"); }
        }

        public List<CollectionTariff> CollectionTariffs
        {
            get { return collectionTariffs; }
            set { SetDirty(collectionTariffs, value); collectionTariffs = value ?? new List<CollectionTariff>(); OnPropertyChanged("CollectionTariffs"); }
        }

        public List<BinType> BinTypes
        {
            get { return binTypes; }
            set { SetDirty(binTypes, value); binTypes = value ?? new List<BinType>(); OnPropertyChanged("BinTypes"); }
        }

        /// <summary>
        /// Gibt an, ob die Route des Gebiets angezeigt wird (nicht gespeichert).
        /// </summary>
        public bool RouteIsActive
        {
            get { return routeIsActive; }
            set { routeIsActive = value; OnPropertyChanged("RouteIsActive"); }
        }

        public ClusterRouteStatus RouteStatus
        {
            get { return routeStatus; }
            set { routeStatus = value; OnPropertyChanged("RouteStatus"); }
        }

        /// <summary>
        /// Abdeckung der Sammelstellen durch die Route; wird von UpdateRouteStatus aktualisiert.
        /// </summary>
        public ClusterRouteCoverage Coverage { get; private set; }

        public TrackingAnalysisResult SimulationResult
        {
            get { return simulationResult; }
            set { simulationResult = value; OnPropertyChanged("SimulationResult"); }
        }

        public string SimulationError
        {
            get { return simulationError; }
            set { simulationError = value; OnPropertyChanged("SimulationError"); }
        }

        /// <summary>
        /// Zeitpunkt der letzten Änderung der Zuordnungen; DateTime.MaxValue nach dem Laden oder
        /// Optimieren ("keine Änderung seit der letzten Route").
        /// </summary>
        public DateTime LastModification { get; set; }

        /// <summary>
        /// Schaltet die Neuberechnung von ClusterAddressInfo bei jeder Zuordnung ab (z.B. beim Laden).
        /// </summary>
        public bool AllowUpdateClusterAddressInfo { get; set; }

        /// <summary>
        /// Die Sammelstellen des Gebiets gruppiert nach Ort und Ortsteil.
        /// </summary>
        public List<ClusterAddressInfo> ClusterAddressInfo
        {
            get { return clusterAddressInfo; }
            private set { clusterAddressInfo = value; OnPropertyChanged("ClusterAddressInfo"); }
        }

        public IEnumerable<ClusterCollectionPointAssignment> CollectionPointAssignments
        {
            get { return assignments; }
        }

        public IEnumerable<CollectionPoint> CollectionPoints
        {
            get { return assignments.Select(a => a.Point).ToList(); }
        }

        public int Count
        {
            get { return assignments.Count; }
        }

        public int NrOfCollectionPoints
        {
            get { return assignments.Count; }
        }

        public double Inhabitants
        {
            get { return assignments.Sum(a => a.Point.Inhabitants); }
        }

        /// <summary>
        /// Mittelpunkt der Sammelstellen mit gültiger Position.
        /// </summary>
        public LatLon Center
        {
            get
            {
                var positions = assignments.Select(a => a.Point.Position).Where(p => p.IsReallyValid()).ToList();
                if (positions.Count == 0)
                {
                    return LatLon.Empty;
                }
                return new LatLon(positions.Average(p => p.Lat), positions.Average(p => p.Lon));
            }
        }

        public override bool HasDirtyComponents
        {
            get
            {
                return base.HasDirtyComponents || assignmentsModified
                    || (route != null && (route.IsDirty || route.HasDirtyComponents))
                    || (tour != null && (tour.IsDirty || tour.HasDirtyComponents));
            }
            protected set { base.HasDirtyComponents = value; }
        }

        #endregion

        #region bins of the first fraction

        /// <summary>
        /// Die Behälter der ersten Fraktion (und ihrer Unterfraktionen), die am Stichtag an den
        /// Sammelstellen des Gebiets stehen.
        /// </summary>
        /// <param name="date">Stichtag; null bedeutet heute.</param>
        /// <param name="matchCollectionsPerYear">Nur Behälter, deren Leerungen pro Jahr das Gebiet bedient
        /// (bzw. die an der Zuordnung gewählten Intervalle).</param>
        public List<CollectionVat> GetBins(DateTime? date, bool matchCollectionsPerYear = false)
        {
            var day = (date ?? DateTime.Now).Date;
            var clusterCollectionsPerYear = GetCollectionsPerYear();
            var result = new List<CollectionVat>();
            foreach (var assignment in assignments)
            {
                foreach (var bin in assignment.Point.Vats)
                {
                    if (bin.Deleted.HasValue && bin.Deleted.Value.Date <= day) continue;
                    if (bin.ActivationDate.HasValue && bin.ActivationDate.Value.Date > day) continue;
                    if (FirstFraction != null && !FractionHelper.IsEqualOrInHierarchy(bin.Fraction, FirstFraction)) continue;
                    if (matchCollectionsPerYear)
                    {
                        var intervals = assignment.SelectedIntervals.Any() ? assignment.SelectedIntervals.ToList() : clusterCollectionsPerYear;
                        if (!intervals.Contains(bin.CollectionsPerYear)) continue;
                    }
                    result.Add(bin);
                }
            }
            return result;
        }

        public List<int> GetCollectionsPerYear()
        {
            return RhythmHelper.GetRhythms(CollectionsPerYear);
        }

        /// <summary>
        /// This takes the highest collection frequency among the vats whose fraction matches the
        /// cluster's first fraction. If no vat matches, it falls back to the cluster's trips per
        /// year, which may be 0.
        /// </summary>
        public int GetCollectionsPerYear(CollectionPoint collectionPoint)
        {
            int? result = null;
            foreach (var vat in collectionPoint.Vats)
            {
                if (vat.Fraction.IsEqualOrInHierarchy(FirstFraction))
                {
                    result = Math.Max(result ?? vat.CollectionsPerYear, vat.CollectionsPerYear);
                }
            }

            return result ?? TripsPerYear;
        }

        private static bool IsSmall(CollectionVat bin)
        {
            return bin.Volume <= PrisatraLibraryConfiguration.Instance.CollectionVats.SmallVatVolumeThreshold;
        }

        private List<CollectionVat> CurrentBins
        {
            get { return GetBins(Set?.EffectiveDate).ToList(); }
        }

        public int FirstFractionVatCount
        {
            get { return CurrentBins.Count; }
        }

        public int FirstFractionSmallVatCount
        {
            get { return CurrentBins.Count(IsSmall); }
        }

        public int FirstFractionLargeVatCount
        {
            get { return CurrentBins.Count(b => !IsSmall(b)); }
        }

        /// <summary>
        /// Die nach der Bereitstellungsquote bereitgestellten Behälter.
        /// </summary>
        public double FirstFractionProvidedVatCount
        {
            get { return Math.Round(FirstFractionVatCount * ProvisionQuota / 100, 2); }
        }

        public double FirstFractionProvidedSmallVatCount
        {
            get { return Math.Round(FirstFractionSmallVatCount * ProvisionQuota / 100, 2); }
        }

        public double FirstFractionProvidedLargeVatCount
        {
            get { return Math.Round(FirstFractionLargeVatCount * ProvisionQuota / 100, 2); }
        }

        /// <summary>
        /// Summe der Behältervolumen in Litern.
        /// </summary>
        public int FirstFractionVatVolume
        {
            get { return CurrentBins.Sum(b => b.Volume); }
        }

        public double FirstFractionVolume
        {
            get { return FirstFractionVatVolume; }
        }

        /// <summary>
        /// Gewicht der ersten Fraktion je Fahrt in kg, nach der Berechnungsart.
        /// </summary>
        public double FirstFractionWeight
        {
            get
            {
                var bins = CurrentBins;
                var binsByPoint = bins.ToLookup(b => b.CollectionPoint);
                double weight = 0;
                switch (FirstFractionWeightCalculationType)
                {
                    case WeightCalculationType.Statisch:
                    case WeightCalculationType.BinVolumeDistributed:
                        return FirstFractionStaticWeight;
                    case WeightCalculationType.Behältergewicht1:
                        return bins.Sum(b => b.Weight);
                    case WeightCalculationType.Behältergewicht2:
                        return bins.Sum(b => b.AlternativeWeight);
                }
                foreach (var point in CollectionPoints)
                {
                    int trips = Math.Max(1, GetCollectionsPerYear(point));
                    switch (FirstFractionWeightCalculationType)
                    {
                        case WeightCalculationType.Abfallmenge1:
                            weight += point.Inhabitants * point.Weight1 / trips;
                            break;
                        case WeightCalculationType.Abfallmenge2:
                            weight += point.Inhabitants * point.Weight2 / trips;
                            break;
                        case WeightCalculationType.Abfallmenge3:
                            weight += point.Inhabitants * point.Weight3 / trips;
                            break;
                        case WeightCalculationType.Abfallmenge1oderBehältergewicht1:
                            weight += point.Inhabitants > 0 ? point.Inhabitants * point.Weight1 / trips : binsByPoint[point].Sum(b => b.Weight);
                            break;
                        case WeightCalculationType.Abfallmenge1oderBehältergewicht2:
                            weight += point.Inhabitants > 0 ? point.Inhabitants * point.Weight1 / trips : binsByPoint[point].Sum(b => b.AlternativeWeight);
                            break;
                    }
                }
                return weight;
            }
        }

        /// <summary>
        /// Leerungsaufwand je Behälter, nach Service gruppiert und auf die Lader verteilt: ein kleiner
        /// Behälter zählt 1, ein großer den Bewertungsfaktor der Simulationseinstellungen.
        /// </summary>
        public ILookup<CollectionService, double> NormalizedWorkloadPerCollectionServiceAndLoader
        {
            get
            {
                double largeFactor = PrisatraLibraryConfiguration.Instance.Simulations.SmallLargeVatEffortEvaluationFactor;
                int loaders = Math.Max(1, (int)NrOfLoaders);
                return CurrentBins.ToLookup(b => b.Service, b => (IsSmall(b) ? 1.0 : largeFactor) / loaders);
            }
        }

        public double NormalizedWorkloadPerLoader
        {
            get { return NormalizedWorkloadPerCollectionServiceAndLoader.SelectMany(g => g).Sum(); }
        }

        public TimeSpan FirstFractionSmallVatServiceTime
        {
            get { return TimeSpan.FromSeconds(CurrentBins.Where(IsSmall).Sum(b => b.ServiceTime)); }
        }

        public TimeSpan FirstFractionLargeVatServiceTime
        {
            get { return TimeSpan.FromSeconds(CurrentBins.Where(b => !IsSmall(b)).Sum(b => b.ServiceTime)); }
        }

        public TimeSpan FirstFractionSmallVatAlternativeServiceTime
        {
            get { return TimeSpan.FromSeconds(CurrentBins.Where(IsSmall).Sum(b => b.AlternativeServiceTime)); }
        }

        public TimeSpan FirstFractionLargeVatAlternativeServiceTime
        {
            get { return TimeSpan.FromSeconds(CurrentBins.Where(b => !IsSmall(b)).Sum(b => b.AlternativeServiceTime)); }
        }

        public TimeSpan FirstFractionSmallVatCollectionTime
        {
            get { return TimeSpan.FromSeconds(CurrentBins.Where(IsSmall).Sum(b => b.CollectionTime)); }
        }

        public TimeSpan FirstFractionLargeVatCollectionTime
        {
            get { return TimeSpan.FromSeconds(CurrentBins.Where(b => !IsSmall(b)).Sum(b => b.CollectionTime)); }
        }

        #endregion

        #region collection points and arcs

        public bool Contains(CollectionPoint point)
        {
            return point != null && assignmentIndex.ContainsKey(point);
        }

        /// <summary>
        /// True, wenn eine Sammelstelle des Gebiets mit der Kante verknüpft ist.
        /// </summary>
        public bool Contains(Arc arc)
        {
            var scenario = Set?.Scenario;
            return arc != null && scenario != null && scenario.GetCollectionPoints(arc).Any(Contains);
        }

        /// <summary>
        /// Die Kanten, mit denen die Sammelstellen des Gebiets im Szenario verknüpft sind.
        /// </summary>
        public List<Arc> GetArcs()
        {
            var scenario = Set?.Scenario;
            if (scenario == null)
            {
                return new List<Arc>();
            }
            return assignments.SelectMany(a => scenario.GetLinkedArcs(a.Point)).Distinct().ToList();
        }

        /// <summary>
        /// Länge der Kanten des Gebiets in km.
        /// </summary>
        public double GetStreetLength()
        {
            return GetArcs().Sum(a => a.GetLength());
        }

        public BoundingBox GetBoundingBox()
        {
            var bbox = new BoundingBox();
            foreach (var point in assignments.Select(a => a.Point).Where(p => p.Position.IsReallyValid()))
            {
                bbox.Add(point.Position);
            }
            return bbox;
        }

        public void Add(CollectionPoint point)
        {
            Add(point, null);
        }

        /// <summary>
        /// Fügt die Sammelstelle mit den gewählten Intervallen hinzu; eine bereits enthaltene
        /// Sammelstelle erhält die neuen Intervalle.
        /// </summary>
        public void Add(CollectionPoint point, IEnumerable<int> selectedIntervals)
        {
            if (point == null)
            {
                return;
            }
            if (AddAssignment(new ClusterCollectionPointAssignment { Point = point, Cluster = this, SelectedIntervals = selectedIntervals?.ToList() ?? new List<int>() }))
            {
                CollectionPointAdded?.Invoke(this, point);
            }
            OnAssignmentsChanged();
        }

        public void Add(IEnumerable<CollectionPoint> points)
        {
            Add(points, null);
        }

        public void Add(IEnumerable<CollectionPoint> points, IEnumerable<int> selectedIntervals)
        {
            var intervals = selectedIntervals?.ToList() ?? new List<int>();
            Add(points.Where(p => p != null).Select(p => new ClusterCollectionPointAssignment { Point = p, Cluster = this, SelectedIntervals = intervals.ToList() }).ToList());
        }

        public void Add(IEnumerable<ClusterCollectionPointAssignment> newAssignments)
        {
            var added = new List<CollectionPoint>();
            foreach (var assignment in newAssignments.ToList())
            {
                assignment.Cluster = this;
                if (AddAssignment(assignment))
                {
                    added.Add(assignment.Point);
                }
            }
            if (added.Count > 0)
            {
                CollectionPointsAdded?.Invoke(this, added);
            }
            OnAssignmentsChanged();
        }

        /// <summary>
        /// Fügt die mit der Kante verknüpften Sammelstellen hinzu.
        /// </summary>
        public void Add(Arc arc)
        {
            Add(new[] { arc });
        }

        public void Add(IEnumerable<Arc> arcs)
        {
            var scenario = Set?.Scenario;
            if (scenario == null)
            {
                return;
            }
            Add(scenario.GetCollectionPoints(arcs).Where(p => !Contains(p)).ToList());
        }

        private bool AddAssignment(ClusterCollectionPointAssignment assignment)
        {
            if (assignmentIndex.TryGetValue(assignment.Point, out var existing))
            {
                existing.SelectedIntervals = assignment.SelectedIntervals;
                return false;
            }
            assignments.Add(assignment);
            assignmentIndex.Add(assignment.Point, assignment);
            return true;
        }

        public void Remove(CollectionPoint point)
        {
            if (point != null && assignmentIndex.TryGetValue(point, out var assignment))
            {
                assignments.Remove(assignment);
                assignmentIndex.Remove(point);
                CollectionPointRemoved?.Invoke(this, point);
                OnAssignmentsChanged();
            }
        }

        public void Remove(IEnumerable<CollectionPoint> points)
        {
            RemoveCounted(points);
        }

        /// <summary>
        /// Entfernt die Sammelstellen und liefert die Anzahl der tatsächlich entfernten.
        /// </summary>
        public int RemoveCounted(IEnumerable<CollectionPoint> points)
        {
            var removed = new List<CollectionPoint>();
            foreach (var point in points.ToList())
            {
                if (point != null && assignmentIndex.TryGetValue(point, out var assignment))
                {
                    assignments.Remove(assignment);
                    assignmentIndex.Remove(point);
                    removed.Add(point);
                }
            }
            if (removed.Count > 0)
            {
                CollectionPointsRemoved?.Invoke(this, removed);
                OnAssignmentsChanged();
            }
            return removed.Count;
        }

        /// <summary>
        /// Entfernt die mit der Kante verknüpften Sammelstellen.
        /// </summary>
        public void Remove(Arc arc)
        {
            var scenario = Set?.Scenario;
            if (arc != null && scenario != null)
            {
                RemoveCounted(scenario.GetCollectionPoints(arc));
            }
        }

        /// <summary>
        /// Entfernt alle Sammelstellen.
        /// </summary>
        public void Clear()
        {
            RemoveCounted(CollectionPoints);
        }

        private void OnAssignmentsChanged()
        {
            assignmentsModified = true;
            LastModification = DateTime.Now;
            if (AllowUpdateClusterAddressInfo)
            {
                UpdateClusterAddressInfo();
            }
            CollectionPointsChanged?.Invoke(this, EventArgs.Empty);
            if (IsPropertyChangedNotificationEnabled)
            {
                RaiseCollectionPointPropertiesChanged();
            }
        }

        #endregion

        /// <summary>
        /// Liefert ein Gebiet mit denselben Einstellungen, aber ohne Sammelstellen und Route.
        /// </summary>
        /// <param name="copyVats">Übernimmt auch die Behälterfilter (Behältertypen, Tarife, Gruppen,
        /// Leerungen pro Jahr).</param>
        public Cluster CreateEmptyCopy(bool copyVats)
        {
            var copy = new Cluster
            {
                Set = Set,
                Tour = Tour,
                Vehicle = Vehicle,
                Parent = Parent,
                FollowUpCluster = FollowUpCluster,
                Color = Color,
                GroupName = GroupName,
                Comment = Comment,
                FirstFractionStaticWeight = FirstFractionStaticWeight,
                FirstFractionAlternativeDensityCompressed = FirstFractionAlternativeDensityCompressed,
                FirstFractionWeightCalculationType = FirstFractionWeightCalculationType,
                AvgSpeedApproach = AvgSpeedApproach,
                AvgSpeedCollection = AvgSpeedCollection,
                AvgSpeedConnection = AvgSpeedConnection,
                AvgSpeedDumpDriving = AvgSpeedDumpDriving,
                AvgSpeedDump = AvgSpeedDump,
                AvgSpeedReturn = AvgSpeedReturn,
                UseCustomSpeeds = UseCustomSpeeds,
                ConnectionsOverhead = ConnectionsOverhead,
                DumpDuration = DumpDuration,
                DumpAtEnd = DumpAtEnd,
                StartWeight = StartWeight,
                AllowOverloadVehicle = AllowOverloadVehicle,
                DumpZone = DumpZone,
                MinimumConnectionLength = MinimumConnectionLength,
                UseCollectionPointServiceTime = UseCollectionPointServiceTime,
                UseBinServiceTime = UseBinServiceTime,
                UseBinAlternativeServiceTime = UseBinAlternativeServiceTime,
                UseBinCollectionTime = UseBinCollectionTime,
                LoadingPercentage = LoadingPercentage,
                NrOfLoaders = NrOfLoaders,
                BreakDuration1 = BreakDuration1,
                BreakTime1 = BreakTime1,
                StartTime = StartTime,
                HardCategoryFilter = HardCategoryFilter,
                StaffDropOffLocation = StaffDropOffLocation,
                OptimizationBegin = OptimizationBegin,
                IsFlashLightningSpeedModeOn = IsFlashLightningSpeedModeOn,
                ProvisionQuota = ProvisionQuota,
                CollectionPointTypes = CollectionPointTypes.ToList(),
                UseBagTypeKind = UseBagTypeKind,
                UseBinTypeKind = UseBinTypeKind,
            };
            if (copyVats)
            {
                copy.CollectionsPerYear = CollectionsPerYear;
                copy.CollectionTariffs = CollectionTariffs.ToList();
                copy.BinTypes = BinTypes.ToList();
                copy.BinGroupFilter = BinGroupFilter;
            }
            return copy;
        }

        /// <summary>
        /// Bestimmt den Status der Route anhand der Abdeckung der Sammelstellen.
        /// </summary>
        /// <param name="force">false: ein Gebiet, dessen Route gerade optimiert wird, behält den Status.</param>
        public void UpdateRouteStatus(bool force)
        {
            if (!force && RouteStatus == ClusterRouteStatus.Optimizing)
            {
                return;
            }
            if (Route == null)
            {
                RouteStatus = ClusterRouteStatus.NoRoute;
                return;
            }
            Coverage.Update();
            if (Coverage.UncoveredCollectionPoints.Count > 0)
            {
                RouteStatus = ClusterRouteStatus.Uncovered;
            }
            else if (Coverage.MultiplyCoveredCollectionPoints.Count > 0)
            {
                RouteStatus = ClusterRouteStatus.MultipleCoverage;
            }
            else if (Coverage.NotRequiredCollectionSections.Count > 0)
            {
                RouteStatus = ClusterRouteStatus.NotRequiredCollectionSections;
            }
            else
            {
                RouteStatus = ClusterRouteStatus.Valid;
            }
        }

        /// <summary>
        /// Gruppiert die Sammelstellen nach Ort und Ortsteil.
        /// </summary>
        public void UpdateClusterAddressInfo()
        {
            ClusterAddressInfo = assignments
                .Select(a => a.Point)
                .GroupBy(p => new { City = p.Address?.City, District = p.Address?.District })
                .Select(g => new ClusterAddressInfo { City = g.Key.City, District = g.Key.District, CollectionPoints = g.ToList() })
                .ToList();
        }

        /// <summary>
        /// Meldet alle berechneten Werte neu, z.B. nach dem Laden oder wenn sich der Stichtag der
        /// Planungsvariante geändert hat.
        /// </summary>
        /// <param name="all">false: nur die von den Sammelstellen abhängigen Werte.</param>
        public void RaisePropertyChangedEvents(bool all = true)
        {
            RaiseCollectionPointPropertiesChanged();
            if (all)
            {
                foreach (var property in typeof(Cluster).GetProperties())
                {
                    OnPropertyChanged(property.Name);
                }
            }
        }

        private void RaiseCollectionPointPropertiesChanged()
        {
            OnPropertyChanged("CollectionPoints");
            OnPropertyChanged("Count");
            OnPropertyChanged("NrOfCollectionPoints");
            OnPropertyChanged("Inhabitants");
            OnPropertyChanged("FirstFractionVatCount");
            OnPropertyChanged("FirstFractionSmallVatCount");
            OnPropertyChanged("FirstFractionLargeVatCount");
            OnPropertyChanged("FirstFractionVatVolume");
            OnPropertyChanged("FirstFractionVolume");
            OnPropertyChanged("FirstFractionWeight");
        }

        public override void MarkAsNotDirty()
        {
            base.MarkAsNotDirty();
            assignmentsModified = false;
            foreach (var assignment in assignments)
            {
                assignment.MarkAsNotDirty();
            }
        }
    }
}
