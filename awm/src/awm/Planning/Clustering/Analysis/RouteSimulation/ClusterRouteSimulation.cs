/*
 * Simulates one waste-collection cluster by driving a simulated vehicle along a precomputed arc
 * route and turns the recorded tracking into an analysis result. Execute validates the cluster and
 * checks that the route matches it. It then builds a per-node map of collection points with their
 * waste weights and service durations, resolves start, end and dump locations to network
 * intersections, and drives each route section, unloading at the dump whenever the vehicle is full
 * or overloaded. PrepareSimulationResults then timestamps the tracking, adds weighing events, runs
 * the tracking analysis and estimates energy and fuel use from the waypoints. The fields hold
 * per-run state that Execute sets before any helper uses it.
 */
using Zalnetec.Library;
using zalnetec.awm.Algorithms.Routing;
using zalnetec.awm.Analysis.Trackings;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Simulations;
using zalnetec.awm.Simulations.Calculators;
using zalnetec.awm.Simulations.Crews;
using zalnetec.awm.Simulations.Vehicles;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Transport.Trackings.Markers;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.Weighing;
using zalnetec.awm.Transport.ArcRoutes;
using Zalnetec.Library.Extensions;
using Zennetia.SyraLor;

namespace zalnetec.awm.Planning.Clustering.Analysis.RouteSimulation
{
	/// <summary>
	/// Simuliert einen Cluster anhand der Routenvorgabe
	/// </summary>
	public class ClusterRouteSimulation : Zalnetec.Library.Controllers.Verbose
	{
		/// <summary>
		/// Simulated vehicle; set in Execute and used by DriveToDump, PrepareSimulationResults and
		/// CalculateConsumption, so those helpers need Execute to have reached vehicle creation.
		/// </summary>
		private ClusterRouteSimulationVehicle vehicle;
		/// <summary>
		/// Resolves cluster locations to intersections; built and checked by PrepareLocationMapping
		/// before any Get call during the drive.
		/// </summary>
		private LocationIntersectionProvider locationIntersectionProvider;
		/// <summary>
		/// Collection points keyed by linked network node; a point linked to several nodes appears
		/// in each of their lists as the same object.
		/// </summary>
		private Dictionary<Node, List<ClusterRouteSimulationCollectionPoint>> map;

		/// <summary>
		/// Called with the message of a failed synchronization check; returning true lets the
		/// simulation go on despite the mismatch.
		/// </summary>
		public delegate bool ContinueSimulationUserDelegate(string message);

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="cluster"></param>
		public ClusterRouteSimulation(Cluster cluster) : base(false)
		{
			this.Cluster = cluster;
			// Defaults from the global simulation configuration; callers may override it before
			// Execute, and it decides which sections GetRouteSections returns.
			this.UseIntelligentRouting = PrisatraLibraryConfiguration.Instance.Simulations.UseIntelligentRouting;
		}

		/// <summary>
		/// Cluster der simuliert werden soll.
		/// </summary>
		public Cluster Cluster { get; private set; }

		/// <summary>
		/// Route.
		/// </summary>
		public ArcRoute Route { get; set; }

		/// <summary>
		/// Inteligente Routenführung einschalten.
		/// </summary>
		public bool UseIntelligentRouting { get; set; }

        /// <summary>
        /// Führt die Simulation des Clusters durch.
        /// </summary>
        /// <returns></returns>
        public ClusterRouteSimulationResult Execute(ContinueSimulationUserDelegate ignoreValidationFailure)
        {
            // Validate failures are never passed to the delegate, so missing vehicle, fraction,
            // speeds or locations always abort the run.
            this.Validate();
            try
            {
                // A null Route throws a plain Exception here, which the ValidationException catch
                // does not handle, so it aborts regardless of the delegate; later steps can
                // therefore rely on Route being set.
                this.CheckIfSynchronized();
            }
            catch (ValidationException ex)
            {
                if (ignoreValidationFailure == null || !ignoreValidationFailure(ex.Message))
                {
                    // Aborts when no delegate is given or the delegate declines to continue.
                    throw ex;
                }
            }

            this.map = this.CreateCollectionPointMap();
            this.locationIntersectionProvider = this.PrepareLocationMapping(this.Cluster.Set.Scenario.Network.GetIntersections());
            var network = new RoadNetwork();
            // Only arcs the vehicle category may use enter the routing network, so Dijkstra never
            // plans paths over incompatible roads.
            network.AddRange(this.Cluster.Set.Scenario.Network.Where(a => a.IsArcVehicleCategoryCompatible(this.Cluster.Vehicle.Category)).ToList());
            this.vehicle = new ClusterRouteSimulationVehicle(Dijkstra.Instance(network, false),
                                                       this.Cluster.FirstFraction,
                                                       this.Cluster.FirstFractionAlternativeDensityCompressed,
                                                       this.Cluster.Vehicle.FirstCompartment,
                                                       null,
                                                       0,
                                                       this.Cluster.Vehicle.SecondCompartment,
                                                       this.Cluster.Vehicle.NetLoad,
                                                       this.Cluster.Vehicle.EmptyWeight,
                                                       this.Cluster.LoadingPercentage,
                                                       this.Cluster.Vehicle.Consumption,
                                                       new SimulationVehicleCostsCalculator().GetCosts(this.Cluster.Vehicle, Loaders.Einer),
                                                       this.Cluster.Vehicle.Euroclass,
                                                       this.Cluster.Vehicle.LifterPerformanceCollectionTimeFactor,
                                                       this.Cluster.AvgSpeedApproach,
                                                       this.Cluster.IsFlashLightningSpeedModeOn ? double.MaxValue : this.Cluster.AvgSpeedCollection,
                                                       this.Cluster.IsFlashLightningSpeedModeOn ? double.MaxValue : this.Cluster.AvgSpeedConnection,
                                                       this.Cluster.AvgSpeedDumpDriving,
                                                       this.Cluster.AvgSpeedDump,
                                                       this.Cluster.AvgSpeedReturn
                                                       );


            // The cluster's start weight is loaded before driving, so a vehicle that starts heavy
            // can be sent to the dump before its first section.
            this.vehicle.Compartment1.Add((decimal)this.Cluster.StartWeight);
            this.vehicle.CollectionPointMap = this.map;
            this.vehicle.DumpAtEnd = this.Cluster.DumpAtEnd;
            this.vehicle.IgnoreMaxWeight = this.Cluster.AllowOverloadVehicle;
            this.vehicle.Name = this.Cluster.Vehicle.Name;
            // The recording starts at today's date plus the cluster's start time; a minimum
            // connection length or dump zone of 0 falls back to the analysis configuration.
            this.vehicle.Recorder = new ClusterRouteSimulationVehicleRecorder(
                string.Format("{0} (Simulation {1})", this.Cluster.Tour.Name, DateTime.Now.ToString("HH:mm:ss")),
                this.Cluster.Vehicle,
                this.Cluster.NrOfLoaders,
                this.Cluster.Tour,
                DateTime.Now.Date.Add(this.Cluster.StartTime),
                this.Cluster.Begin.Position,
                this.Cluster.MinimumConnectionLength == 0 ? PrisatraLibraryConfiguration.Instance.Analysis.MinConnectionLength : this.Cluster.MinimumConnectionLength,
                this.Cluster.DumpZone == 0 ? PrisatraLibraryConfiguration.Instance.Analysis.DumpArea : this.Cluster.DumpZone);

            IDistanceTimeCalculator distanceTimeCalculator;
            // With custom speeds, times come from the cluster's fixed per-phase speeds; otherwise
            // from the road network's speeds through the recorder's waypoint-to-arc mapping. The
            // calculator is only applied after the drive, in PrepareSimulationResults.
            if (this.Cluster.UseCustomSpeeds)
            {
                var pauses = new Dictionary<TimeSpan, TimeSpan>();
                // Only the first break is used, and only when both its time and its duration (in
                // minutes) are positive.
                if (this.Cluster.BreakTime1 > TimeSpan.Zero && this.Cluster.BreakDuration1 > 0)
                {
                    pauses.Add(this.Cluster.BreakTime1, TimeSpan.FromMinutes(this.Cluster.BreakDuration1));
                }

                distanceTimeCalculator = new MixedStaticDistanceTimeCalculator(
                    this.Cluster.AvgSpeedApproach,
                    this.Cluster.IsFlashLightningSpeedModeOn ? double.MaxValue : this.Cluster.AvgSpeedCollection,
                    this.Cluster.IsFlashLightningSpeedModeOn ? double.MaxValue : this.Cluster.AvgSpeedConnection,
                    this.Cluster.AvgSpeedDumpDriving,
                    this.Cluster.AvgSpeedDump,
                    this.Cluster.AvgSpeedReturn,
                    pauses);
            }
            else
            {
                distanceTimeCalculator = new RoadNetworkSpeedsDistanceTimeCalculator(this.Cluster.Set.Scenario.Network, this.vehicle.Recorder.WaypointArcMapping);
            }

            var routeSections = this.GetRouteSections();
            // Cannot be null, since PrepareLocationMapping has already checked Begin.
            this.vehicle.Location = this.locationIntersectionProvider.Get(this.Cluster.Begin);
            foreach (var routeSection in routeSections)
            {
                // Capacity is checked only before each section starts, so a section is always
                // driven to its end before the next dump.
                if (this.vehicle.IsFull() || this.vehicle.IsOverloaded())
                {
                    this.DriveToDump();
                }

                // Drives from the current position to the section start, then along the section
                // itself.
                this.vehicle.DriveTo(routeSection.Arc.Begin);
                this.vehicle.Drive(routeSection);
            }

            // The co-driver drop-off is driven before the final dump and before the end location.
            if (this.Cluster.StaffDropOffLocation != null)
            {
                this.vehicle.DriveToCoDriverDropOff(this.locationIntersectionProvider.Get(this.Cluster.StaffDropOffLocation));
            }

            // am Clusterende zum Entladen fahren
            if (!this.vehicle.IsEmpty() && this.vehicle.DumpAtEnd)
            {
                this.DriveToDump();
            }

            this.vehicle.DriveTo(this.locationIntersectionProvider.Get(this.Cluster.End));
            // Loader metadata is added only after the last drive, when the tracking is complete.
            this.vehicle.Recorder.Tracking.AddNumberOfLoadersMetaData();

            return this.PrepareSimulationResults(distanceTimeCalculator);
        }

		/// <summary>
		/// Fährt zur Entladestelle im Cluster.
		/// </summary>
		private void DriveToDump()
		{
			this.OnMessageAnnounced("Fahrzeug fährt zur Entladestelle");

			// Checked again here although PrepareLocationMapping already rejects an unresolvable
			// dump location.
			var intersection = this.locationIntersectionProvider.Get(this.Cluster.DumpLocation);
			if (intersection == null)
			{
				throw new Exception("Es konnte keine Entladestelle für die Entleerung ausgewählt werden");
			}

			this.vehicle.DriveTo(intersection);
			// Logs both compartments' weights just before they are unloaded, formatted with two
			// decimals.
			this.OnMessageAnnounced("Entleerung: {0} kg, {1} kg", ((double)this.vehicle.Compartment1.CurrentWeight).ToInvariantString(2), ((double)this.vehicle.Compartment2.CurrentWeight).ToInvariantString(2));
			// DumpDuration is read as minutes.
			this.vehicle.Unload(TimeSpan.FromMinutes(this.Cluster.DumpDuration));
		}

        /// <summary>
        /// Bereitet die Simulationsergebnisse auf.
        /// </summary>
        /// <returns></returns>
        private ClusterRouteSimulationResult PrepareSimulationResults(IDistanceTimeCalculator distanceTimeCalculator)
        {
            var simulationResult = new ClusterRouteSimulationResult();
            simulationResult.Simulation = this;
            simulationResult.Tracking = this.vehicle.Recorder.Tracking;

            var trackingMarker = new TrackingMarker();
            // Markers are computed before timestamps are set.
            trackingMarker.CalculateMarkers(simulationResult.Tracking,
                                            (int)this.Cluster.MinimumConnectionLength,
                                            (int)this.Cluster.DumpZone,
                                            0,
                                            0,
                                            0);

            // Timestamps start at the recorder's start time.
            distanceTimeCalculator.CalculateTimestamps(simulationResult.Tracking, this.vehicle.Recorder.Timestamp);

            // Weighing events interleave the compartments dump by dump: with three dumps in
            // compartment 1 and one in compartment 2 the order is C1[0], C2[0], C1[1], C1[2].
            for (var i = 0; i < Math.Max(this.vehicle.Compartment1.NrOfDumps, this.vehicle.Compartment2.NrOfDumps); i++)
            {
                if (this.vehicle.Compartment1.NrOfDumps > i)
                {
                    simulationResult.Tracking.WeighingEvents.Add(new WeighingEvent()
                    {
                        FractionId = this.vehicle.Compartment1.Fraction.Id,
                        WeightNet = (double)this.vehicle.Compartment1.DumpWeights[i]
                    });
                }

                if (this.vehicle.Compartment2.NrOfDumps > i)
                {
                    simulationResult.Tracking.WeighingEvents.Add(new WeighingEvent()
                    {
                        FractionId = this.vehicle.Compartment2.Fraction.Id,
                        WeightNet = (double)this.vehicle.Compartment2.DumpWeights[i]
                    });
                }
            }

            // Altitude counts only if every waypoint has one; an empty tracking also yields true.
            var considerAltitude = this.vehicle.Recorder.Tracking.All(x => x.Altitude.HasValue);
            if (!considerAltitude)
            {
                simulationResult.Tracking.Description = "Nicht alle Wegpunkte in der Simulation besitzen Höhenangaben, dies kann zu Abweichungen beim geschätzten Fahrzeugverbrauch führen!";
            }

            // The analysis is created with empty lists, then TourLocations is replaced with all
            // tour locations from the resources.
            var analysis = new TrackingAnalysis(simulationResult.Tracking, new List<TourLocation>(), new List<EnergyConsumption>());
            // Abort events from the analysis are forwarded as this simulation's own abort.
            analysis.Aborted += this.Analysis_Aborted;
            analysis.TourLocations = Impl.Instance.Resources.GetAll<TourLocation>();
            analysis.IgnoreBreaksWithoutDetectedLocation = true;
            analysis.Execute(considerAltitude);
            simulationResult.Result = analysis.Result;

            (double energyConsumption, double fuelConsumption) = this.CalculateConsumption(considerAltitude); // includes measured trip segments and altitude
            simulationResult.Result.EnergyConsumption = energyConsumption / 3.6; // Megajoule to Kilowattstunde
            simulationResult.Result.FuelConsumption = fuelConsumption / 35.6972; // Megajoule to Liter
            simulationResult.Result.ProvisionQuota = this.Cluster.ProvisionQuota;
            // Load still on board after the last stop, non-zero for instance when DumpAtEnd is
            // off.
            simulationResult.Result.RemainingWeight = (double)this.vehicle.GetLoadedWeight();

            // The result is also stored on the cluster, a side effect callers can rely on after
            // Execute.
            simulationResult.Simulation.Cluster.SimulationResult = simulationResult.Result;
            return simulationResult;
        }

        /// <summary>
        /// Event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void Analysis_Aborted(object sender, Exception data)
        {
            this.OnAborted(data);
        }

        private IList<ArcRouteSection> GetRouteSections()
        {
            // Intelligent routing keeps only sections with demand; otherwise every section of the
            // route is driven, including pure connections.
            if (this.UseIntelligentRouting)
            {
                return this.Route.GetRouteSectionsWithDemand(true).ToList();
            }

            // Returns a copy, so the caller's list is independent of Route.Sections.
            return new List<ArcRouteSection>(this.Route.Sections);
        }

        public override string ToString()
		{
			return this.Route.Name;
		}

		/// <summary>
		/// Sums weights, volume and service times over one collection point's bins. Weight and
		/// volume include every bin.
		/// </summary>
		private static (List<CollectionVat> binsForFraction, double weightSum, double alternativeWeightSum, double volumeSum, double serviceTimeSum, double alternativeServiceTimeSum, double collectionTimeSum) SummarizeBins(CollectionPoint collectionPoint, IEnumerable<CollectionVat> bins, WeightCalculationType weightCalculationType)
        {
            var binsForFraction = new List<CollectionVat>();
            double weightSum = 0;
            double alternativeWeightSum = 0;
            double volumeSum = 0;
            double serviceTimeSum = 0;
            double alternativeServiceTimeSum = 0;
            double collectionTimeSum = 0;

            // These flags apply only to points without inhabitants in the two mixed modes, where
            // the bin weights supply the point's weight.
            var binServiceTimeMandatory = collectionPoint.Inhabitants <= 0 && weightCalculationType == WeightCalculationType.Abfallmenge1oderBehältergewicht1;
            var binAlternativeServiceTimeMandatory = collectionPoint.Inhabitants <= 0 && weightCalculationType == WeightCalculationType.Abfallmenge1oderBehältergewicht2;

            foreach (var bin in bins)
            {
                binsForFraction.Add(bin);
                weightSum += bin.Weight;
                alternativeWeightSum += bin.AlternativeWeight;
                volumeSum += bin.Volume;
                // In those cases a bin's times count only if the weight used by the mode is
                // positive: with bins weighing 0 and 15 under Abfallmenge1oderBehältergewicht1,
                // only the second bin's times are summed.
                if ((!binServiceTimeMandatory || bin.Weight > 0) && (!binAlternativeServiceTimeMandatory || bin.AlternativeWeight > 0))
                {
                    serviceTimeSum += bin.ServiceTime;
                    alternativeServiceTimeSum += bin.AlternativeServiceTime;
                    collectionTimeSum += bin.CollectionTime;
                }
            }

            return (binsForFraction, weightSum, alternativeWeightSum, volumeSum, serviceTimeSum, alternativeServiceTimeSum, collectionTimeSum: collectionTimeSum);
        }

        private TimeSpan CalculateCollectionDuration(CollectionPoint collectionPoint, double binServiceTimeSum, double binAlternativeServiceTimeSum, double binCollectionTimeSum)
        {
            // Adds only the time sources enabled on the cluster, all in seconds. Example with all
            // enabled: point 30, bin service 20, alternative 0, collection 10 with lifter factor
            // 1.5 gives 30 + 20 + 0 + 15 = 65 s.
            var collectionTime = TimeSpan.Zero;
            if (this.Cluster.UseCollectionPointServiceTime) collectionTime = collectionTime.Add(TimeSpan.FromSeconds(collectionPoint.ServiceTime));
            if (this.Cluster.UseBinServiceTime) collectionTime = collectionTime.Add(TimeSpan.FromSeconds(binServiceTimeSum));
            if (this.Cluster.UseBinAlternativeServiceTime) collectionTime = collectionTime.Add(TimeSpan.FromSeconds(binAlternativeServiceTimeSum));
            if (this.Cluster.UseBinCollectionTime) collectionTime = collectionTime.Add(TimeSpan.FromSeconds(binCollectionTimeSum * this.Cluster.Vehicle.LifterPerformanceCollectionTimeFactor));

            return collectionTime;
        }

        /// <summary>
        /// Erstellt das Mapping für die Sammelstellen.
        /// </summary>
        /// <returns></returns>
        private Dictionary<Node, List<ClusterRouteSimulationCollectionPoint>> CreateCollectionPointMap()
        {
            var result = new Dictionary<Node, List<ClusterRouteSimulationCollectionPoint>>();
            var collectionPoints = this.Cluster.CollectionPoints.ToList();
            // Bins are taken as of the set's effective date; the lookup returns an empty sequence
            // for a point without bins.
            var bins = this.Cluster.GetBins(this.Cluster.Set.EffectiveDate);
            var binMap = bins.ToLookup(v => v.CollectionPoint);
            int binTotalVolume = bins.Sum(v => v.Volume);
            // Weight per unit of bin volume for BinVolumeDistributed: a static weight of 6000 over
            // a total volume of 3000 gives 2, so a point with 240 volume gets 480.
            double binStaticWeight = this.Cluster.FirstFractionStaticWeight / binTotalVolume;
            foreach (var collectionPoint in collectionPoints)
            {
                // Zero is rejected because the inhabitant-based weights below divide by it.
                int collectionsPerYear = this.Cluster.GetCollectionsPerYear(collectionPoint);
                if (collectionsPerYear == 0)
                {
                    throw new ArgumentOutOfRangeException($"Die Anzahl Leerungen pro Jahr für die Sammelstelle {collectionPoint} muss größer als 0 sein. Prüfen Sie auch die Anzahl Fahrten im Abfuhrgebiet.");
                }

                var weightCalculationType = this.Cluster.FirstFractionWeightCalculationType;
                (List<CollectionVat> binsForFraction, double weightSum, double alternativeWeightSum, double volumeSum, double binServiceTimeSum, double binAlternativeServiceTimeSum, double binCollectionTimeSum) = SummarizeBins(collectionPoint, binMap[collectionPoint], weightCalculationType);

                var simulationCollectionPoint = new ClusterRouteSimulationCollectionPoint()
                {
                    Fraction = this.Cluster.FirstFraction,
                    CollectionPoint = collectionPoint,
                    Vats = binsForFraction
                };

                // Inhabitant modes spread the yearly amount over the collections: 120 inhabitants
                // × 260 / 26 collections = 1200 for one collection.
                switch (weightCalculationType)
                {
                    case WeightCalculationType.Abfallmenge1:
                        simulationCollectionPoint.Weight = (decimal)(collectionPoint.Inhabitants * collectionPoint.Weight1 / collectionsPerYear);
                        break;
                    case WeightCalculationType.Abfallmenge2:
                        simulationCollectionPoint.Weight = (decimal)(collectionPoint.Inhabitants * collectionPoint.Weight2 / collectionsPerYear);
                        break;
                    case WeightCalculationType.Abfallmenge3:
                        simulationCollectionPoint.Weight = (decimal)(collectionPoint.Inhabitants * collectionPoint.Weight3 / collectionsPerYear);
                        break;
                    case WeightCalculationType.Behältergewicht1:
                        simulationCollectionPoint.Weight = (decimal)weightSum;
                        break;
                    case WeightCalculationType.Behältergewicht2:
                        simulationCollectionPoint.Weight = (decimal)alternativeWeightSum;
                        break;
                    // The static weight is split evenly across points: 5000 over 4 points gives
                    // 1250 each, regardless of bins.
                    case WeightCalculationType.Statisch:
                        simulationCollectionPoint.Weight = (decimal)(this.Cluster.FirstFractionStaticWeight / collectionPoints.Count);
                        break;
                    case WeightCalculationType.Abfallmenge1oderBehältergewicht2:
                        // Inhabitants take precedence; bins are used only for a point without
                        // inhabitants, and a point with neither is left without a weight from this
                        // switch.
                        if (collectionPoint.Inhabitants > 0)
                        {
                            simulationCollectionPoint.Weight += (decimal)(collectionPoint.Inhabitants * collectionPoint.Weight1 / collectionsPerYear);
                        }
                        else if (binsForFraction.Count > 0)
                        {
                            simulationCollectionPoint.Weight += (decimal)alternativeWeightSum;
                        }
                        break;
                    case WeightCalculationType.Abfallmenge1oderBehältergewicht1:
                        if (collectionPoint.Inhabitants > 0)
                        {
                            simulationCollectionPoint.Weight += (decimal)(collectionPoint.Inhabitants * collectionPoint.Weight1 / collectionsPerYear);
                        }
                        else if (binsForFraction.Count > 0)
                        {
                            simulationCollectionPoint.Weight += (decimal)weightSum;
                        }
                        break;
                    case WeightCalculationType.BinVolumeDistributed:
                        simulationCollectionPoint.Weight = (decimal)(volumeSum * binStaticWeight);
                        break;
                }

                // A point linked to several nodes is listed at each of them, so the vehicle can
                // find it from any of those nodes.
                foreach (var node in this.Cluster.Set.Scenario.GetLinkedNodes(collectionPoint))
                {
                    if (!result.ContainsKey(node))
                    {
                        result.Add(node, new List<ClusterRouteSimulationCollectionPoint>());
                    }

                    result[node].Add(simulationCollectionPoint);
                }

                // Set after the point is placed in the map; the map holds the same object, so the
                // duration is visible through it.
                simulationCollectionPoint.DurationForCollection = CalculateCollectionDuration(collectionPoint, binServiceTimeSum, binAlternativeServiceTimeSum, binCollectionTimeSum);
            }

            return result;
        }

		/// <summary>
		/// Bereitet das Mapping der Standorte auf Kreuzungspunkten vor.
		/// </summary>
		/// <param name="intersections"></param>
		/// <returns></returns>
		private LocationIntersectionProvider PrepareLocationMapping(IEnumerable<Intersection> intersections)
		{
			// Each location needed during the drive is resolved up front, so a missing reference
			// point fails before any simulation work rather than midway.
			var locationIntersectionProvider = new LocationIntersectionProvider(intersections);

			if (locationIntersectionProvider.Get(this.Cluster.Begin) == null)
			{
				throw new Exception($"Für den Standort {this.Cluster.Begin} als Tourbeginn konnte keine Referenzpunkt gefunden werden.");
			}

			if (locationIntersectionProvider.Get(this.Cluster.End) == null)
			{
				throw new Exception($"Für den Standort {this.Cluster.End} als Tourende konnte keine Referenzpunkt gefunden werden.");
			}

			if (locationIntersectionProvider.Get(this.Cluster.DumpLocation) == null)
			{
				throw new Exception($"Für den Standort {this.Cluster.DumpLocation} als Entladestelle konnte keine Referenzpunkt gefunden werden.");
			}

			// The staff drop-off is optional and checked only when set.
			if (this.Cluster.StaffDropOffLocation != null && locationIntersectionProvider.Get(this.Cluster.StaffDropOffLocation) == null)
			{
				throw new Exception($"Für den Standort {this.Cluster.StaffDropOffLocation} als Beifahrer-Ausstieg konnte keine Referenzpunkt gefunden werden.");
			}

			return locationIntersectionProvider;
		}

		/// <summary>
		/// Cluster überprüfen.
		/// </summary>
		private void Validate()
		{
			// Checks run in order and the first failure is thrown.
			if (this.Cluster.Vehicle == null)
			{
				throw new ValidationException("Sie haben kein Fahrzeug für die Simulation ausgewählt!");
			}

			if (this.Cluster.Vehicle.FirstCompartment <= 0)
			{
				throw new ValidationException("Bitte geben Sie ein Kammervolumen (größer als 0) für Ihr Sammelfahrzeug an!");
			}

			if (this.Cluster.Vehicle.NetLoad <= 0)
			{
				throw new ValidationException("Die maximale Zuladung des Fahrzeugs ist nicht gültig! Sie muss größer als 0 sein!");
			}

			if (this.Cluster.FirstFraction == null)
			{
				throw new ValidationException("Bitte wählen Sie eine Fraktion für den Cluster aus!");
			}

			if (this.Cluster.FirstFraction.DensityCompressed <= 0)
			{
				throw new ValidationException($"Die Fraktion '{this.Cluster.FirstFraction.Name}' benötigt eine Dichte größer als 0!");
			}

			if (this.Cluster.AvgSpeedApproach <= 0)
			{
				throw new ValidationException("Bitte geben Sie eine gültige Anfahrtsgeschwindigkeit (größer als 0) für die Simulation an!");
			}

			// In flash-lightning mode collection and connection speeds are replaced by
			// double.MaxValue, so their configured values are not checked.
			if (!this.Cluster.IsFlashLightningSpeedModeOn && this.Cluster.AvgSpeedCollection <= 0)
			{
				throw new ValidationException("Bitte geben Sie eine gültige Sammelgeschwindigkeit (größer als 0) für die Simulation an!");
			}

			if (!this.Cluster.IsFlashLightningSpeedModeOn && this.Cluster.AvgSpeedConnection <= 0)
			{
				throw new ValidationException("Bitte geben Sie eine gültige Verbindungsgeschwindigkeit (größer als 0) für die Simulation an!");
			}

			if (this.Cluster.AvgSpeedDump <= 0)
			{
				throw new ValidationException("Bitte geben Sie eine gültige Entladestellengeschwindigkeit (größer als 0) für die Simulation an!");
			}

			if (this.Cluster.AvgSpeedDumpDriving <= 0)
			{
				throw new ValidationException("Bitte geben Sie eine gültige Entleerfahrgeschwindigkeit (größer als 0) für die Simulation an!");
			}

			if (this.Cluster.AvgSpeedReturn <= 0)
			{
				throw new ValidationException("Bitte geben Sie eine gültige Rückfahrgeschwindigkeit (größer als 0) für die Simulation an!");
			}

			// The location checks ensure PrepareLocationMapping receives non-null locations.
			if (this.Cluster.Begin == null)
			{
				throw new ValidationException("Bitte wählen Sie einen Tourbeginn aus!");
			}

			if (this.Cluster.End == null)
			{
				throw new ValidationException("Bitte wählen Sie ein Tourende aus!");
			}

			if (this.Cluster.DumpLocation == null)
			{
				throw new ValidationException("Bitte wählen Sie eine Entladestelle aus!");
			}
		}

		/// <summary>
		/// Überprüft, ob die Route und der Cluster für eine Simulation synchron sind.
		/// </summary>
		public void CheckIfSynchronized()
		{
			// Cluster arcs are fetched before the Route null check, so GetArcs runs even when
			// Route is missing.
			var arcsInCluster = this.Cluster.GetArcs();
			if (this.Route == null)
			{
				throw new Exception("Für diesen Cluster muss zuerst eine Simulation durchgeführt werden bevor der Zeitaufwand ermittelt werden kann.");
			}

			// Always compares only sections with demand, independent of UseIntelligentRouting.
			var arcsInRoute = this.Route
				.GetRouteSectionsWithDemand(true)
				.Select(rs => rs.Arc)
				.ToList();

			// Multiset counts: unprocessed holds cluster arcs not yet covered by the route,
			// superfluous holds route arcs not yet matched.
			var unprocessed = CreateArcDictionary(arcsInCluster);
			var superfluous = CreateArcDictionary(arcsInRoute);

			foreach (var arc in arcsInRoute)
			{
				// False when the arc was already consumed as the reverse of a two-sided arc; such
				// an arc is skipped without error.
				if (RemoveOne(superfluous, arc))
				{
					if (RemoveOne(unprocessed, arc))
					{
						// Serving a two-sided arc also covers its reverse. Example: cluster {A, B,
						// B'} with B two-sided and route [B, B']: B removes B and B' from both
						// counts, and B' is then skipped because it is no longer in superfluous.
						if (arc.Type == ArcType.BothSides && arc.Reverse != null && RemoveOne(unprocessed, arc.Reverse))
						{
							RemoveOne(superfluous, arc.Reverse);
						}
					}
					else
					{
						// A route arc that still has an unmatched count but is not in the cluster,
						// or is demanded there fewer times, means the route is out of date.
						throw new ValidationException("Die Route '" + this.Route.Name + "' enthält einen Sammelstreckenabschnitt, der nicht in der Tour '" + this.Cluster.Tour.ToStringIfNotNull() + "' vorkommt. Möglicherweise müssen Sie die Route neu berechnen lassen!");
					}
				}
			}

			// Leftover cluster arcs mean some collection points are never served.
			if (unprocessed.Count > 0)
			{
				throw new ValidationException("Die Route ist nicht vollständig - es werden nicht alle Sammelstellen aus dem Abfuhrgebiet angefahren!");
			}

			if (superfluous.Count > 0)
			{
				throw new ValidationException("Die Route enthält Sammelstrecken an denen keine Sammelstellen vorhanden sind!");
			}
		}

		/// <summary>
		/// Counts occurrences, so [A, B, A] becomes {A: 2, B: 1}.
		/// </summary>
		private static Dictionary<Arc, int> CreateArcDictionary(IEnumerable<Arc> arcs)
		{
			var dict = new Dictionary<Arc, int>();
			foreach (var arc in arcs)
			{
				dict.TryGetValue(arc, out int prevValue);  // return value can be ignored, prevValue defaults to 0
				dict[arc] = prevValue + 1;
			}
			return dict;
		}

		/// <summary>
		/// Takes one occurrence away and drops the key at zero; returns false only when the arc is
		/// absent.
		/// </summary>
		private static bool RemoveOne(Dictionary<Arc, int> arcs, Arc arc)
		{
			if (!arcs.TryGetValue(arc, out int prevCount))
			{
				return false;
			}
			else if (prevCount == 1)
			{
				arcs.Remove(arc);
			}
			else
			{
				arcs[arc] = prevCount - 1;
			}
			return true;
		}

		/// <summary>
		/// Reference values for the energy consumption calculation.
		/// Source: Konecny (https://doi.org/10.1007/978-3-658-25332-5)
		/// </summary>
		private static class ConsumptionConstants
		{
			/// <summary>
			/// Values are SI, so forces come out in newtons and work in joules; with ACCELERATION
			/// at zero only slope, rolling resistance and air drag contribute.
			/// </summary>
			internal const double GRAVITY = 9.81;  // in m/s²
			internal const double ACCELERATION = 0;  // naturalAcceleration in m/s²
			internal const double ROLLING_RESISTANCE_COEFFICIENT = 0.01;
			internal const double AIR_DRAG_COEFFICIENT = 0.7;
			internal const double VEHICLE_FRONT_AREA = 6.5;  // in m²
			internal const double AIR_DENSITY = 1.2041;  // in kg/m³, at sea-level
			internal const double DIESEL_ENGINE_EFFICIENCY_FACTOR = 0.48;
			internal const double ELECTRIC_ENGINE_EFFICIENCY_FACTOR = 0.7;  // electric drive efficiency
		}

		/// <summary>
		/// Sums traction work over consecutive waypoint pairs and converts it to drive input energy
		/// in megajoules, once for an electric and once for a diesel drive.
		/// </summary>
		private (double energyConsumption, double fuelConsumption) CalculateConsumption(bool considerAltitude)
		{
			double energyConsumption = 0;
			double fuelConsumption = 0;

			var trackingWayPoints = this.vehicle.Recorder.Tracking;
			// Each segment pairs a waypoint with the next, so a tracking of n waypoints yields n −
			// 1 segments and one with fewer than two yields zero.
			for (var i = 0; i < trackingWayPoints.Count() - 1; i++)
			{
				var wp1 = trackingWayPoints[i];
				var wp2 = trackingWayPoints[i + 1];

				double horizontalDistance = wp1.Position.QuickDistanceTo(wp2.Position, DistanceUnit.Meters);  // in m
				// Altitude values are read only when every waypoint has one, so Value is never
				// taken from an empty altitude.
				double height = considerAltitude ? wp2.Altitude.Value - wp1.Altitude.Value : 0;  // in m
				double hypotenuse = Math.Sqrt(Math.Pow(horizontalDistance, 2) + Math.Pow(height, 2));  // in m

				// Segments with no distance and no height change add nothing.
				if (hypotenuse != 0) // trip segment is actually measured
				{
					double alpha = Math.Atan(height / hypotenuse); // slope angle in radians
					// Force per kilogram from slope and rolling resistance; on flat ground alpha
					// is 0, giving 0.01 × 9.81 = 0.0981.
					double accelerationFactor = ConsumptionConstants.ACCELERATION + ConsumptionConstants.GRAVITY * Math.Sin(alpha) + ConsumptionConstants.ROLLING_RESISTANCE_COEFFICIENT * ConsumptionConstants.GRAVITY * Math.Cos(alpha);

					double speedAvg = (wp1.Speed + wp2.Speed) / 2 / 3.6; // in meters/second

					// Mass is the empty weight plus the load at the segment's first waypoint. Flat
					// 100 m at 10 m/s with 10000 kg: 0.0981 × 10000 × 100 = 98100 J plus air drag
					// 0.60205 × 0.7 × 6.5 × 100 × 100 ≈ 27393 J, about 125493 J in total.
					double specificForces = accelerationFactor * (this.vehicle.EmptyWeight + (double)wp1.LoadedWeight) * hypotenuse +  // climbing and rolling resistance
						(ConsumptionConstants.AIR_DENSITY / 2) * ConsumptionConstants.AIR_DRAG_COEFFICIENT * ConsumptionConstants.VEHICLE_FRONT_AREA * Math.Pow(speedAvg, 2) * hypotenuse; // air drag
					// Dividing by the drive efficiency gives input energy: 125493 J / 0.7 ≈ 0.179
					// MJ. Negative downhill work is not clamped here, so it lowers the sum.
					energyConsumption += specificForces / ConsumptionConstants.ELECTRIC_ENGINE_EFFICIENCY_FACTOR / 1000000; // in Megajoule
					// Diesel input per segment is clamped at zero: 125493 J / 0.48 ≈ 0.261 MJ, and
					// downhill segments with negative work add nothing.
					fuelConsumption += Math.Max(specificForces / ConsumptionConstants.DIESEL_ENGINE_EFFICIENCY_FACTOR / 1000000, 0); // in Megajoule
				}
			}
			return (energyConsumption: energyConsumption, fuelConsumption: fuelConsumption);
		}
	}
}
