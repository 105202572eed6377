/*
 * Estimates a cluster's collection tour before routing it. It snaps the begin, end and dump
 * positions to the nearest intersections of both the scenario network and the cluster's own arc
 * sub-network. From the fraction volume and weight it derives how many dump trips are needed. It
 * then sums collection and connection distances over the cluster arcs and adds the approach, dump
 * trips, dumping time and return leg. The connecting legs are shortest Dijkstra paths on the
 * scenario network, and durations come from the cluster's average speeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zennetia.SyraLor;
using zalnetec.awm.Algorithms.Networks;
using zalnetec.awm.Algorithms.Routing;
using zalnetec.awm.Data;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;

namespace zalnetec.awm.Planning.Clustering.Analysis.Prediction
{
    /// <summary>
    /// Diese Klasse repräsentiert die Ergebnisse einer A-priori-Analyse für einen Cluster.
    /// </summary>
    public class ClusterPrediction
    {
        public ClusterPrediction(Cluster cluster)
        {
            this.Cluster = cluster;
        }

        public Cluster Cluster { get; private set; }

        /// <summary>
        /// Validate must run first, because the steps below dereference the network, vehicle and
        /// locations and divide by the speeds without further checks.
        /// </summary>
        public ClusterPredictionResult Execute()
        {
            Validate();

            // These intersections lie on the full scenario network and serve as the ends of
            // approach, dump and return routes.
            Intersection scenarioNetworkStartPointIntersection = GetNearestIntersection(this.Cluster.Set.Scenario.Network, this.Cluster.Begin.Position);
            Intersection scenarioNetworkEndPointIntersection = GetNearestIntersection(this.Cluster.Set.Scenario.Network, this.Cluster.End.Position);
            Intersection scenarioNetworkDumpLocationIntersection = GetNearestIntersection(this.Cluster.Set.Scenario.Network, this.Cluster.DumpLocation.Position);
            // Snapping to the sub-network built from the cluster arcs yields points that lie on
            // the cluster itself. The gap between these and the scenario points is what the
            // connecting legs route over.
            RoadNetwork clusterSubNetwork = this.Cluster.GetArcs().AsNetwork();
            Intersection networkStartPointIntersection = GetNearestIntersection(clusterSubNetwork, this.Cluster.Begin.Position);
            Intersection networkEndPointIntersection = GetNearestIntersection(clusterSubNetwork, this.Cluster.End.Position);
            Intersection networkDumpLocationIntersection = GetNearestIntersection(clusterSubNetwork, this.Cluster.DumpLocation.Position);

            ClusterPredictionResult result = new ClusterPredictionResult();
            result.NumberOfDumps = (int)Math.Ceiling((this.Cluster.FirstFractionVolume / this.Cluster.Vehicle.FirstCompartment));
            
            //Check Überladung
            if (!this.Cluster.AllowOverloadVehicle)
            {
                // The payload is the maximum weight minus the empty weight. The weight is scaled
                // by 1000 before dividing by it, and the larger of the volume-based and
                // weight-based dump counts is kept.
                int maxLoad = this.Cluster.Vehicle.MaxWeight - this.Cluster.Vehicle.EmptyWeight;
                int dumps = (int)Math.Ceiling(this.Cluster.FirstFractionWeight * 1000 / maxLoad);
                if (dumps > result.NumberOfDumps)
                    result.NumberOfDumps = dumps;
            }

            // The approach runs from the scenario start point to the cluster's own start point.
            result.Approach = GetDistanceAndDuration(this.Cluster, this.Cluster.Set.Scenario.Network, scenarioNetworkStartPointIntersection, networkStartPointIntersection, this.Cluster.AvgSpeedApproach);
            double collectionDistance = 0;
            double connectionDistance = 0;
            HashSet<Arc> handledArcs = new HashSet<Arc>();
            // Dead-end arcs are taken from the whole scenario network and flattened into one list.
            // Such arcs are driven in and out, so both directions are counted.
            List<Arc> deadEndArcs = new DeadEndLocator().GetDeadEndSubTrees(this.Cluster.Set.Scenario.Network).SelectMany(l => l).ToList();
            foreach (Arc arc in this.Cluster.GetArcs())
            {
                if (!handledArcs.Contains(arc))
                {
                    bool isDeadEnd = deadEndArcs.Contains(arc);
                    bool isBothSides = arc.Type == ArcType.BothSides;
                    double arcDistance = arc.GetLength(DistanceUnit.KM);
                    double revArcDistance = 0;

                    if (arc.Reverse != null)
                    {
                        revArcDistance = arc.Reverse.GetLength(DistanceUnit.KM);
                    }

                    // Arcs linked to the first fraction count as collection, and all others count
                    // as connection driving.
                    if (this.Cluster.Set.Scenario.IsLinked(arc, this.Cluster.FirstFraction))
                    {
                        collectionDistance += arcDistance;

                        if (isDeadEnd)
                            collectionDistance += revArcDistance;
                    }
                    else
                    {
                        connectionDistance += arcDistance;

                        if (isDeadEnd)
                            connectionDistance += revArcDistance;
                    }

                    //Verknüpfung von Gegenrichtungen
                    handledArcs.Add(arc);
                    // The reverse is marked handled for dead ends and both-sided arcs so it is not
                    // counted a second time. For example, a linked dead-end arc of 0.2 km adds 0.4
                    // km of collection, and its reverse is then skipped. For other one-sided arcs,
                    // a reverse that belongs to the cluster is counted on its own.
                    if ((isDeadEnd || isBothSides) && arc.Reverse != null)
                        handledArcs.Add(arc.Reverse);
                }
            }

            //Check Verbindungsüberlappung
            if (this.Cluster.ConnectionsOverhead > 0)
                connectionDistance += (collectionDistance * ((double)this.Cluster.ConnectionsOverhead / 100d));

            // Distances are in kilometres, so dividing by a speed gives hours. For example, 12 km
            // at 6 gives 2 hours.
            result.Collection = new DistanceAndDuration()
            {
                Distance = collectionDistance,
                Duration = TimeSpan.FromHours(collectionDistance / this.Cluster.AvgSpeedCollection)
            };

            // Connection distance already includes the percentage overhead. For example, 10 km of
            // collection with ConnectionsOverhead 15 adds 1.5 km.
            result.Connection = new DistanceAndDuration()
            {
                Distance = connectionDistance,
                Duration = TimeSpan.FromHours(connectionDistance / this.Cluster.AvgSpeedConnection)
            };

            // Both start at zero so they are defined when there are no dumps, and so the += below
            // has a starting value.
            result.DumpDriving = new DistanceAndDuration();
            result.Dumping = new DistanceAndDuration();

            // One leg runs between the cluster's dump point and the dump location on the scenario
            // network.
            DistanceAndDuration dumpPath = GetDistanceAndDuration(this.Cluster, this.Cluster.Set.Scenario.Network, networkDumpLocationIntersection, scenarioNetworkDumpLocationIntersection, this.Cluster.AvgSpeedDumpDriving);

            //Entleerfahrten und Entleerung über Teilmengen
            //Entleerfahrten
            if (result.NumberOfDumps > 0)
            {
                //Hin- und Rückweg pro Teilmenge
                result.DumpDriving.Distance += ((2 * result.NumberOfDumps - 1) * dumpPath.Distance);
                // There are 2n-1 legs, because the last trip to the dump is followed by the return
                // rather than by a trip back. With 3 dumps, 5 legs of dumpPath are added to both
                // distance and duration.
                result.DumpDriving.Duration += TimeSpan.FromHours((2 * result.NumberOfDumps - 1) * dumpPath.Duration.TotalHours);

                //Entleerung
                result.Dumping = new DistanceAndDuration(0, TimeSpan.FromMinutes(result.NumberOfDumps * this.Cluster.DumpDuration));

                //Rückweg
                result.Return = GetDistanceAndDuration(this.Cluster, this.Cluster.Set.Scenario.Network, scenarioNetworkDumpLocationIntersection, scenarioNetworkEndPointIntersection, this.Cluster.AvgSpeedReturn);
            }
            else
            {
                // With no dumps, which happens when the fraction volume is zero, the return starts
                // from the cluster's end point instead of the dump location.
                result.Return = GetDistanceAndDuration(this.Cluster, this.Cluster.Set.Scenario.Network, networkEndPointIntersection, scenarioNetworkEndPointIntersection, this.Cluster.AvgSpeedReturn);
            }

            return result;
        }

        #region Routen
        /// <summary>
        /// Gibt die Distanz und die Dauer des kürzesten Wegs zwischen den Intersections dieses Clusters zurück.
        /// </summary>
        /// <param name="begin">Die Start-Intersection</param>
        /// <param name="end">Die Ziel-Intersection</param>
        /// <param name="avgSpeed">Die Zeitberechnung wird auf Grundlage dieser Durchschnittsgeschwindigkeit vorgenommen.</param>
        private DistanceAndDuration GetDistanceAndDuration(Cluster cluster, RoadNetwork network, Intersection begin, Intersection end, double avgSpeed)
        {
            // Null intersections leave distance and duration at zero instead of routing.
            DistanceAndDuration d = new DistanceAndDuration();

            if (begin != null && end != null)
            {
                Dijkstra dij = Dijkstra.Instance(network, false);
                foreach (Arc arc in dij.Get(begin, end, true))
                {
                    d.Distance += arc.GetLength(DistanceUnit.KM);
                }
                // A tick is 100 ns, so hours are multiplied by 3600 * 10^7. For example, 3 km at
                // 30 gives 0.1 h, which is 3.6e9 ticks or 6 minutes.
                d.Duration = new TimeSpan((long)(((d.Distance / avgSpeed) * 3600 * 1000 * 10 * 1000)));
            }

            return d;
        }
        #endregion

        #region Hilfsmethoden
        private Intersection GetNearestIntersection(zalnetec.awm.Transport.Network network, LatLon ll)
        {
            // The nearest intersection is found by a KD-tree over the given network's
            // intersections, obtained from the controller for that network.
            return KDTreeController.Instance.GetIntersectionTree(network).FindNearestNeighbor(ll);
        }

        private Intersection GetNearestRoutedIntersection(Intersection location)
        {
            Dijkstra dij = Dijkstra.Instance(this.Cluster.Set.Scenario.Network, false);
            Intersection nearest = null;
            // Among the intersections of the cluster arcs, the one reached by the shortest path
            // from location is returned through the out parameter.
            dij.GetShortest(location, this.Cluster.GetArcs().GetIntersections(false), out nearest);

            return nearest;
        }
        #endregion

        #region Validierung
        /// <summary>
        /// Checks run in order and throw on the first failure, naming the offending property. A
        /// DumpDuration or ConnectionsOverhead of 0 passes, but every speed must be above 0 because
        /// each is used as a divisor.
        /// </summary>
        private void Validate()
        {
            if (this.Cluster.Set.Scenario.Network == null)
                throw new ValidationException($"Dem Planungsprojekt für diesen Cluster wurde kein Streckennetz zugeordnet. Die Analyse für den Cluster '{this.Cluster.Name}' kann nicht durchgeführt werden!", "RoadNetwork");

            if (this.Cluster.Vehicle == null)
                throw new ValidationException($"Dem Cluster '{this.Cluster.Name}' wurde kein Fahrzeug zugeordnet. Die Analyse kann nicht durchgeführt werden!", "Vehicle");

            if (this.Cluster.DumpDuration < 0)
                throw new ValidationException($"Dem Cluster '{this.Cluster.Name}' wurde keine Entleerdauer zugeordnet. Die Analyse kann nicht durchgeführt werden!", "DumpDuration");

            if (this.Cluster.DumpLocation == null)
                throw new ValidationException($"Dem Cluster '{this.Cluster.Name}' wurde keine Entladestelle zugeordnet. Die Analyse kann nicht durchgeführt werden!", "DumpLocation");

            if (this.Cluster.Begin == null)
                throw new ValidationException($"Dem Cluster '{this.Cluster.Name}' wurde kein Beginnstandort zugeordnet. Die Analyse kann nicht durchgeführt werden!", "Begin");

            if (this.Cluster.End == null)
                throw new ValidationException($"Dem Cluster '{this.Cluster.Name}' wurde kein Endstandort zugeordnet. Die Analyse kann nicht durchgeführt werden!", "End");

            if (this.Cluster.AvgSpeedApproach <= 0)
                throw new ValidationException($"Dem Cluster '{this.Cluster.Name}' wurde eine ungültige Anfahrtsgeschwindigkeit angegeben. Die Analyse kann nicht durchgeführt werden!", "AvgSpeedApproach");

            if (this.Cluster.AvgSpeedCollection <= 0)
                throw new ValidationException($"Dem Cluster '{this.Cluster.Name}' wurde eine ungültige Sammelgeschwindigkeit angegeben. Die Analyse kann nicht durchgeführt werden!", "AvgSpeedCollection");

            if (this.Cluster.AvgSpeedConnection <= 0)
                throw new ValidationException($"Dem Cluster '{this.Cluster.Name}' wurde eine ungültige Verbindungsgeschwindigkeit zugeordnet. Die Analyse kann nicht durchgeführt werden!", "AvgSpeedConnection");

            if (this.Cluster.AvgSpeedDumpDriving <= 0)
                throw new ValidationException($"Dem Cluster '{this.Cluster.Name}' wurde eine ungültige Geschwindigkeit für Entleerfahrten zugeordnet. Die Analyse kann nicht durchgeführt werden!", "AvgSpeedDumpDriving");

            if (this.Cluster.AvgSpeedReturn <= 0)
                throw new ValidationException($"Dem Cluster '{this.Cluster.Name}' wurde eine ungültige Rückfahrtgeschwindigkeit zugeordnet. Die Analyse kann nicht durchgeführt werden!", "AvgSpeedReturn");

            if (this.Cluster.ConnectionsOverhead < 0)
                throw new ValidationException($"Dem Cluster '{this.Cluster.Name}' wurde ein ungültiger Aufschlag für Verbindungsfahrten im Sammelgebiet zugeordnet. Die Analyse kann nicht durchgeführt werden!", "ConnectionsOverhead");
        }
        #endregion
    }
}
