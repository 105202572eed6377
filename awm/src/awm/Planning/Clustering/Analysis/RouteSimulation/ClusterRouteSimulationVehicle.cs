/*
 * Simulates a two-compartment collection vehicle driving arcs of a road network and writes what it
 * does into a tracking. The vehicle either drives shortest paths from its Location through the
 * navigator or drives given route sections. On demand sections it collects every collection point
 * mapped to the nodes it passes, and sends the waste to the compartment whose fraction matches.
 * Each compartment keeps its current weight, the weight of each dump and the points it visited.
 * The recorder turns nodes and collection events into waypoints, merges plain waypoints repeated
 * at one position, and relabels the latest waypoint for dumps and co-driver drop-offs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Algorithms.Routing;
using zalnetec.awm.Analysis.Trackings.Blocks;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Simulations.Crews;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Extensions;
using Zennetia.SyraLor;

namespace zalnetec.awm.Planning.Clustering.Analysis.RouteSimulation
{
    public class ClusterRouteSimulationVehicle
    {
        /// <summary>
        /// Per-phase average speeds, read only by GetCurrentAvgSpeed.
        /// </summary>
        private double AvgSpeedApproach;
        private double AvgSpeedCollection;
        private double AvgSpeedConnection;
        private double AvgSpeedDumpDriving;
        private double AvgSpeedDump;
        private double AvgSpeedReturn;
        
        public ClusterRouteSimulationVehicle(IShortestPath navigator, Fraction firstFraction, double firstFractionAlternativeDensityCompressed, double firstCompartmentCapacity, Fraction secondFraction, double secondFractionAlternativeDensityCompressed, double secondCompartmentCapacity, double netLoad, double emptyWeight, double loadingPercentage, double consumption, double costs, Euroclass euroclass, double lifterPerformanceCollectionTimeFactor, double avgSpeedApproach, double avgSpeedCollection, double avgSpeedConnection, double avgSpeedDumpDriving, double avgSpeedDump, double avgSpeedReturn)
        {
            Navigator = navigator;
            Compartment1 = new ClusterRouteSimulationVehicleCompartment(firstFraction, firstFractionAlternativeDensityCompressed, firstCompartmentCapacity);
            Compartment2 = new ClusterRouteSimulationVehicleCompartment(secondFraction, secondFractionAlternativeDensityCompressed, secondCompartmentCapacity);
            CollectionPointMap = new Dictionary<Node, List<ClusterRouteSimulationCollectionPoint>>();
            NetLoad = netLoad;
            Euroclass = euroclass;
            Consumption = consumption;
            Costs = costs;
            // The constructor receives a percentage and stores it as a fraction, so 90 becomes
            // 0.9, which IsOverloaded multiplies with NetLoad.
            LoadingPercentage = loadingPercentage / 100;
            LifterPerformanceCollectionTimeFactor = lifterPerformanceCollectionTimeFactor;
            EmptyWeight = emptyWeight;
            AvgSpeedApproach = avgSpeedApproach;
            AvgSpeedCollection = avgSpeedCollection;
            AvgSpeedConnection = avgSpeedConnection;
            AvgSpeedDumpDriving = avgSpeedDumpDriving;
            AvgSpeedDump = avgSpeedDump;
            AvgSpeedReturn = avgSpeedReturn;
        }

        public double EmptyWeight { get; set; }

        public string Name { get; set; }
        public double Consumption { get; private set; }
        public Euroclass Euroclass { get; private set; }
        /// <summary>
        /// Keyed by network node; Drive collects the listed points when it passes that node on a
        /// demand section.
        /// </summary>
        public Dictionary<Node, List<ClusterRouteSimulationCollectionPoint>> CollectionPointMap { get; set; }
        /// <summary>
        /// Must be set before any driving, collecting or unloading, since those paths write through
        /// it.
        /// </summary>
        public ClusterRouteSimulationVehicleRecorder Recorder { get; set; }
        public IShortestPath Navigator { get; private set; }
        public Intersection Location { get; set; }
        public double NetLoad { get; set; }
        public double LoadingPercentage { get; set; }
        public bool DumpAtEnd { get; set; }
        public double Costs { get; set; }

        public bool IgnoreMaxWeight { get; set; } = false;
        public ClusterRouteSimulationVehicleCompartment Compartment1 { get; set; }
        public ClusterRouteSimulationVehicleCompartment Compartment2 { get; set; }
        public double LifterPerformanceCollectionTimeFactor { get; set; }


        public List<ClusterRouteSimulationCollectionPoint> GetMappedCollectionPoints(Fraction fraction, CollectionPointType type)
        {
            return GetMappedCollectionPoints(fraction, new List<CollectionPointType> { type });
        }

        /// <summary>
        /// Walks every node's list and keeps points that match the fraction and any of the types;
        /// the Contains check makes a point mapped to several nodes appear once, in first-seen
        /// order.
        /// </summary>
        public List<ClusterRouteSimulationCollectionPoint> GetMappedCollectionPoints(Fraction fraction, IReadOnlyCollection<CollectionPointType> types)
        {
            var collectionPoints = new List<ClusterRouteSimulationCollectionPoint>();
            foreach (var collectionPointsOnNode in CollectionPointMap.Values)
            {
                foreach (var p in collectionPointsOnNode)
                {
                    if (p.Fraction.Equals(fraction) && types.Contains(p.CollectionPoint.Type) && !collectionPoints.Contains(p))
                    {
                        collectionPoints.Add(p);
                    }
                }
            }

            return collectionPoints;
        }

        /// <summary>
        /// After the drive, the last recorded waypoint is relabelled as the co-driver's exit.
        /// </summary>
        public void DriveToCoDriverDropOff(Intersection coDriverDropOffLocationIntersection)
        {
            DriveTo(coDriverDropOffLocationIntersection);
            Recorder.MarkCoDriverDropOff();
        }

        public void DriveTo(Intersection destination)
        {
            // Every arc of the shortest path is driven as a non-demand section, so nothing is
            // collected on the way; Location ends at the destination.
            foreach (var arc in Navigator.Get(Location, destination))
            {
                var section = new ArcRouteSection(arc, false);
                Drive(section);
            }
            Location = destination;
        }

        /// <summary>
        /// Records one waypoint per node of the arc, or one per collection event at mapped nodes on
        /// a demand section, and leaves Location at the arc's end.
        /// </summary>
        public void Drive(ArcRouteSection section)
        {
            foreach (var node in section.Arc.GetAllNodes(true))
			{
				// Nodes outside the map, and every node on a non-demand section, get a plain
				// waypoint carrying the current load.
				if (section.Demand && CollectionPointMap.TryGetValue(node, out var collectionPoints))
                {
                    // A mapped node whose list is empty records no waypoint at all.
                    if (collectionPoints.Count > 0)
                    {
                        var nodeWaypoint = Recorder.Convert(node);
                        foreach (var cp in collectionPoints)
                        {
                            // If the point's fraction matches neither compartment, no events come
                            // back and nothing is recorded for that point.
                            var collectionEvents = Collect(cp);
                            // Read after the collect, so every waypoint of this point carries a
                            // load that already includes this point's waste.
                            decimal totalLoadedWeight = GetLoadedWeight();

                            var isFirst = true;
                            foreach (var collectionEvent in collectionEvents)
                            {
                                var waypoint = new TrackingWaypoint(nodeWaypoint)
                                {
                                    CollectionEvents = new System.ComponentModel.BindingList<Waste.CollectionEvents.CollectionEvent>(),
                                    Altitude = nodeWaypoint.Altitude
                                };

                                // Only the first event of a point carries the collection duration
                                // and the side type; further events become WEGPUNKT waypoints at
                                // the same position.
                                if (isFirst)
                                {
                                    waypoint.Duration = cp.DurationForCollection;
                                    waypoint.Type = Convert(section.Arc, cp.CollectionPoint.Type);
                                }
                                else
                                {
                                    waypoint.Type = PointBaseType.WEGPUNKT;
                                }

                                collectionEvent.Waypoint = waypoint;
                                collectionEvent.Position = waypoint.Position;
                                // The container picks the tag: no container counts as a bag, a
                                // volume of 360 or less as a two-wheel bin, anything larger as a
                                // four-wheel bin.
                                if (collectionEvent.Vat == null)
                                {
                                    collectionEvent.Waypoint.MetaTag = zalnetec.awm.Transport.Trackings.MetaTag.BAG_COUNT;
                                    collectionEvent.Waypoint.MetaValue = "1";
                                }
                                else if (collectionEvent.Vat.Volume <= 360)
                                {
                                    collectionEvent.Waypoint.MetaTag = zalnetec.awm.Transport.Trackings.MetaTag.TWO_WHEEL_COUNT;
                                    collectionEvent.Waypoint.MetaValue = "1";
                                }
                                else
                                {
                                    collectionEvent.Waypoint.MetaTag = zalnetec.awm.Transport.Trackings.MetaTag.FOUR_WHEEL_COUNT;
                                    collectionEvent.Waypoint.MetaValue = "1";
                                }

                                waypoint.CollectionEvents.Add(collectionEvent);
                                waypoint.LoadedWeight = totalLoadedWeight;
                                Recorder.Add(waypoint, section.Arc);

                                isFirst = false;
                            }
                        }
                    }
                }
                else
                {
                    Recorder.Add(node, section.Arc, GetLoadedWeight());
                }
            }

            Location = section.Arc.End;
        }

        /// <summary>
        /// Sums the current weights of both compartments and skips a missing one; the result is
        /// zero when both are null.
        /// </summary>
        public decimal GetLoadedWeight()
        {
            decimal loadedWeight = 0;
            
            if(Compartment1 != null)
            {
                loadedWeight += Compartment1.CurrentWeight;
            }
            if(Compartment2 != null)
            {
                loadedWeight += Compartment2.CurrentWeight;
            }
            return loadedWeight;
        }

        /// <summary>
        /// True as soon as either compartment reports full.
        /// </summary>
        public bool IsFull()
        {
            if (Compartment1 != null && Compartment1.IsFull())
            {
                return true;
            }
            if (Compartment2 != null && Compartment2.IsFull())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Example: a NetLoad of 10000 with a stored LoadingPercentage of 0.9 allows 9000, so a
        /// load of 9000.5 is overloaded and exactly 9000 is not. IgnoreMaxWeight switches the check
        /// off.
        /// </summary>
        public bool IsOverloaded()
        {
            var allowedLoad = NetLoad * LoadingPercentage;
            var weight = GetLoadedWeight();
            if (IgnoreMaxWeight)
				return false;
            
            return weight > (decimal)allowedLoad;
        }

        /// <summary>
        /// Both compartments must be empty; with both null the vehicle counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            bool isEmpty = true;
            if (Compartment1 != null)
            {
                isEmpty = Compartment1.IsEmpty();
            }
            if (Compartment2 != null)
            {
                isEmpty &= Compartment2.IsEmpty();
            }

            return isEmpty;
        }

        /// <summary>
        /// Both compartments must exist here. The dump is marked on the last recorded waypoint.
        /// </summary>
        public void Unload(TimeSpan dumpDuration)
        {
            Compartment1.Unload();
            Compartment2.Unload();
            Recorder.MarkDump(dumpDuration);
        }

        /// <summary>
        /// Clears the dump history, visit count and collected points in both compartments; the
        /// current load is kept only when keepCurrentWeight is true.
        /// </summary>
        public void ResetCompartments(bool keepCurrentWeight = false)
        {
            Compartment1.Reset(keepCurrentWeight);
            Compartment2.Reset(keepCurrentWeight);
        }

        public IReadOnlyCollection<zalnetec.awm.Waste.CollectionEvents.CollectionEvent> Collect(ClusterRouteSimulationCollectionPoint collectionPoint)
        {
            // Compartment1 is chosen when both compartments hold the same fraction.
            if (collectionPoint.Fraction.Equals(Compartment1.Fraction))
            {
                return Compartment1.Collect(collectionPoint);
            }
            else if (collectionPoint.Fraction.Equals(Compartment2.Fraction))
            {
                return Compartment2.Collect(collectionPoint);
			}

			return new List<zalnetec.awm.Waste.CollectionEvents.CollectionEvent>();
		}

		private PointBaseType Convert(Arc arc, CollectionPointType type)
        {
            if (arc.Type == ArcType.BothSides)
            {
                return PointBaseType.BEIDSEITIG;
            }
            else
            {
                return PointBaseType.RECHTSSEITIG;
            }
        }

        /// <summary>
        /// Maps a tracking block type to its configured speed. Any other type gets the plain mean
        /// of the six speeds; for example, 30, 20, 40, 50, 0 and 60 average to about 33.3.
        /// </summary>
        private double GetCurrentAvgSpeed(TrackingBlockType currentSequenceType)
        {
            if (currentSequenceType.Equals(TrackingBlockType.Approach))
            {
                return AvgSpeedApproach;
            }
            else if (currentSequenceType.Equals(TrackingBlockType.Collection))
            {
                return AvgSpeedCollection;
            }
            else if (currentSequenceType.Equals(TrackingBlockType.Connection))
            {
                return AvgSpeedConnection;
            }
            else if (currentSequenceType.Equals(TrackingBlockType.DumpDriving))
            {
                return AvgSpeedDumpDriving;
            }
            else if (currentSequenceType.Equals(TrackingBlockType.Dump))
            {
                return AvgSpeedDump;
            }
            else if(currentSequenceType.Equals(TrackingBlockType.Return))
            {
                return AvgSpeedReturn;
            }

            return (AvgSpeedApproach + AvgSpeedCollection + AvgSpeedConnection + AvgSpeedDumpDriving + AvgSpeedDump + AvgSpeedReturn)/6;
        }

    }

    /// <summary>
    /// One compartment holding a single fraction; its weight grows with each collection and moves
    /// into DumpWeights on each unload.
    /// </summary>
    public class ClusterRouteSimulationVehicleCompartment
    {
        public ClusterRouteSimulationVehicleCompartment(Fraction fraction, double alternativeDensityCompressed, double capacity)
        {
            Fraction = fraction;
            Capacity = capacity;
            Collections = new List<ClusterRouteSimulationCollectionPoint>();
            DumpWeights = new List<decimal>();
            AlternativeDensityCompressed = alternativeDensityCompressed;
        }

        public Fraction Fraction { get; private set; }

        public double AlternativeDensityCompressed { get; set; }
        public double Capacity { get; private set; }
        public decimal CurrentWeight { get; private set; }
        /// <summary>
        /// Volume is derived from the weight through the fraction's compressed volume at the
        /// alternative density, then divided by 1000; without a fraction it is zero.
        /// </summary>
        public double CurrentVolume 
        { 
            get
            {
                if(Fraction != null)
                {
                    return (Fraction.ToCompressedVolume((double)CurrentWeight, this.AlternativeDensityCompressed) / 1000);
                }

                return 0;
            }
        }

        /// <summary>
        /// Counts only weight that has been unloaded; waste still on board is not included until
        /// Unload.
        /// </summary>
        public decimal TotalWeight => DumpWeights.Sum();
        public int NrOfDumps => DumpWeights.Count;
        public int NrOfVisitedCollectionPoints { get; private set; }

        public List<ClusterRouteSimulationCollectionPoint> Collections { get; private set; }

        public List<decimal> DumpWeights { get; set; }

        public void Reset(bool keepCurrentWeight = false)
        {
            if(!keepCurrentWeight)
                CurrentWeight = 0.0m;

            DumpWeights.Clear();
            Collections.Clear();
            NrOfVisitedCollectionPoints = 0;
        }

        public bool IsEmpty()
        {
            return this.CurrentWeight == 0.0m;
        }

        /// <summary>
        /// With no fraction, or a capacity of zero or less, the compartment is never full.
        /// Otherwise it is full once the derived volume reaches the capacity.
        /// </summary>
        public bool IsFull()
        {
            if (Fraction == null)
                return false;

            if (Capacity <= 0)
                return false;

            
            return CurrentVolume >= Capacity;
        }

        public void Add(decimal weight)
        {
            this.CurrentWeight += weight;
        }

        /// <summary>
        /// An empty compartment adds no dump entry, so NrOfDumps counts only unloads that moved
        /// weight.
        /// </summary>
        public void Unload()
        {
            if (this.CurrentWeight <= 0)
                return;

            this.DumpWeights.Add(this.CurrentWeight);
            this.CurrentWeight = 0.0m;
        }

        /// <summary>
        /// Each call counts one visit and records the point even when it yields no events; the
        /// weight added is the sum over the returned events.
        /// </summary>
        public IReadOnlyCollection<zalnetec.awm.Waste.CollectionEvents.CollectionEvent> Collect(ClusterRouteSimulationCollectionPoint collectionPoint)
        {
            NrOfVisitedCollectionPoints++;
            var events = collectionPoint.Collect();
            Collections.Add(collectionPoint);
            Add(events.Sum(e => e.Weight));
            return events;
        }
    }

    /// <summary>
    /// Builds a Tracking from nodes and waypoints, and remembers for each waypoint the arc it was
    /// recorded on.
    /// </summary>
    public class ClusterRouteSimulationVehicleRecorder
    {
        private double minimumConnectionLength;
        private double dumpArea;
        private Tracking tracking;
        /// <summary>
        /// Entries are added and removed together with tracking waypoints, so the mapping keeps one
        /// arc per waypoint in the tracking.
        /// </summary>
        private Dictionary<TrackingWaypoint, Arc> waypointArcMapping = new Dictionary<TrackingWaypoint, Arc>();
        

        public ClusterRouteSimulationVehicleRecorder(string name, Vehicles.Vehicle vehicle, Loaders nrOfLoaders, Tour tour, DateTime startTime, LatLon startPosition, double minimumConnectionLength, double dumpArea)
        {
            tracking = new Tracking();
            tracking.Name = name;
            tracking.Tour = tour;
            tracking.Vehicle = vehicle;
            tracking.Recorded = startTime;
            tracking.NrOfLoaders = nrOfLoaders;
            Timestamp = startTime ;
            this.minimumConnectionLength = minimumConnectionLength;
            this.dumpArea = dumpArea;
        }

        public DateTime Timestamp { get; private set; }

        public Tracking Tracking => tracking;

        public Dictionary<TrackingWaypoint, Arc> WaypointArcMapping => waypointArcMapping;

        /// <summary>
        /// Stamps the waypoint with the recorder's Timestamp and turns KREUZUNG nodes into WEGPUNKT
        /// waypoints; other node types are kept.
        /// </summary>
        public TrackingWaypoint Convert(Node node)
        {
            var waypoint = new TrackingWaypoint();

            waypoint.Position = node.Position;
            waypoint.Time = Timestamp;
            waypoint.Altitude = node.Altitude;

            if (node.Type == PointBaseType.KREUZUNG)
            {
                waypoint.Type = PointBaseType.WEGPUNKT;
            }
            else
            {
                waypoint.Type = node.Type;
            }
            return waypoint;
        }

        public void Add(Node node, Arc arc, decimal loadedWeight)
        {
            TrackingWaypoint waypoint = Convert(node);
            waypoint.LoadedWeight = loadedWeight;
            Add(waypoint, arc);
        }

        /// <summary>
        /// A waypoint without a time gets DateTime.Now. If it has the same position as the last
        /// waypoint, a last WEGPUNKT tagged UNKNOWN is replaced by the new one, and otherwise a new
        /// WEGPUNKT tagged UNKNOWN is dropped. All other waypoints are appended.
        /// </summary>
        public void Add(TrackingWaypoint waypoint, Arc arc)
        {
            if (waypoint.Time.Equals(DateTime.MinValue))
            {
                waypoint.Time = DateTime.Now;
            }

            var equalMetaPosition = false;
            var newWaypointEqualLastMetaPosition = false;
            if (tracking.Count > 0)
            {
                // When both waypoints are WEGPUNKT tagged UNKNOWN, the first branch wins and the
                // last waypoint is replaced.
                if (tracking.Last().Position.Equals(waypoint.Position))
                {
                    if (tracking.Last().Type == PointBaseType.WEGPUNKT && tracking.Last().MetaTag == zalnetec.awm.Transport.Trackings.MetaTag.UNKNOWN)
                        newWaypointEqualLastMetaPosition = true;
                    else if (waypoint.Type == PointBaseType.WEGPUNKT && waypoint.MetaTag == zalnetec.awm.Transport.Trackings.MetaTag.UNKNOWN)
                        equalMetaPosition = true;
                }
            }

            var canAdd = true;
            if (tracking.Count == 0)
            {
                canAdd = true;
            }
            else if (equalMetaPosition)
            {
                canAdd = false;
            }
            else if (newWaypointEqualLastMetaPosition)
            {
                canAdd = true;
                // The mapping entry is removed together with the waypoint, so the removed waypoint
                // leaves no arc behind.
                waypointArcMapping.Remove(tracking.Last());
                tracking.RemoveLast();
            }

            if (canAdd)
            {
                tracking.Add(waypoint);
                // Dictionary.Add throws if the same waypoint instance is added a second time.
                waypointArcMapping.Add(waypoint, arc);
            }
        }

        /// <summary>
        /// Relabels the most recent waypoint, so the tracking must already hold at least one.
        /// </summary>
        public void MarkDump(TimeSpan dumpDuration)
        {
            tracking.Last().Type = PointBaseType.ENTLADESTELLE;
            tracking.Last().Duration = dumpDuration;
            tracking.Last().MetaTag = zalnetec.awm.Transport.Trackings.MetaTag.UNLOADING;
            tracking.Last().MetaValue = "1";
        }

        public void MarkCoDriverDropOff()
        {
            tracking.Last().Type = PointBaseType.BEIFAHRER_AUSSTIEG;
        }
    }
}
