/*
 * Static helpers for scenario planning that link collection points to network nodes, build one
 * optimised cluster per tour from a scenario's collection points, and run a route simulation for a
 * cluster. Map redraws are switched off while points are linked. During a simulation, any
 * inconsistency warning goes to a Yes/No prompt on the UI thread, and the answer decides whether
 * the simulation goes on.
 */
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Clustering.Analysis.RouteSimulation;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace zalnetec.awm.Planning.Scenarios
{
    public static class ScenarioHelper
    {
        /// <summary>
        /// Callback passed to the simulation's Execute. Dispatcher.Invoke is synchronous, so the
        /// calling thread blocks until the user answers on the UI thread. It returns true only for
        /// Yes; No or closing the box gives false.
        /// </summary>
        private static readonly ClusterRouteSimulation.ContinueSimulationUserDelegate IgnoreUnsynchronizedRouteSimulation =
        new ClusterRouteSimulation.ContinueSimulationUserDelegate((message) =>
        {
            return App.Current.Dispatcher.Invoke(() =>
            {
                MessageBoxResult result = MessageBox.Show(App.Current.MainWindow, $"{message}\r\nWollen Sie trotzdem simulieren?",
                "Simulationsergebnisse könnte Unstimmigkeiten beinhalten", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                return result == MessageBoxResult.Yes;
            });
        });

        /// <summary>
        /// Both passes use the scenario's three search radii. When both flags are set, the
        /// nearest-neighbour pass runs before the artificial-node pass. When both are false, only
        /// the map-update flag is toggled.
        /// </summary>
        public static void CalculatePickupPoints(ScenarioController controller, List<CollectionPoint> collectionPoints, bool searchNodes, bool createNodes)
        {
            Impl.Instance.RenderingService.MapUpdateDisabled = true;
            if (searchNodes)
            {
                controller.MapRemainingCollectionPoints(collectionPoints, NodeLinkSearchMode.NearestNeighbour, controller.Scenario.CreationParameters.SearchRadiusForExistingNodes, controller.Scenario.CreationParameters.SearchRadiusForArtificialNodes, controller.Scenario.CreationParameters.SearchRadiusForNeighboursOfArtificialNodes);
            }
            if (createNodes)
            {
                controller.MapRemainingCollectionPoints(collectionPoints, NodeLinkSearchMode.CreateArtificial, controller.Scenario.CreationParameters.SearchRadiusForExistingNodes, controller.Scenario.CreationParameters.SearchRadiusForArtificialNodes, controller.Scenario.CreationParameters.SearchRadiusForNeighboursOfArtificialNodes);
            }
            Impl.Instance.RenderingService.MapUpdateDisabled = false;
        }

        public static void GenerateClustersForCollectionPoints(ClusteringController controller, Fraction fraction, GeographicRegion region = null, Dictionary<Planning.Tours.Tour, Vehicles.Vehicle> tourVehicleDictionary = null, WeightCalculationType weightCalculationType = WeightCalculationType.Behältergewicht1)
        {
            try
            {
                // Groups points by tour. A point that lies on two matching tours is added to both
                // lists. For example, point P on tours T1 and T2 with a null fraction gives
                // {T1:[P], T2:[P]} and two clusters.
                Dictionary<Planning.Tours.Tour, List<CollectionPoint>> tourPoints = new Dictionary<Planning.Tours.Tour, List<CollectionPoint>>();
                foreach(CollectionPoint collectionPoint in controller.Scenario.CollectionPoints)
                {
                    if(region != null && !region.Contains(collectionPoint.Position))
                    {
                        continue;
                    }

                    // A null fraction keeps every tour of the point. Otherwise a tour is kept when
                    // its first fraction equals the filter fraction or falls within its hierarchy.
                    List<Tour> tourList = collectionPoint.TourList.Where(x => fraction == null || FractionHelper.IsEqualOrInHierarchy(fraction, x.FirstFraction)).ToList();
                    foreach(Tour tour in tourList)
                    {
                        if(!tourPoints.ContainsKey(tour))
                        {
                            tourPoints.Add(tour, new List<CollectionPoint>());
                        }
                        tourPoints[tour].Add(collectionPoint);
                    }
                }

                foreach(Tour tour in  tourPoints.Keys)
                {
                    Vehicles.Vehicle vehicle = null;
                    if(tourVehicleDictionary != null && tourVehicleDictionary.TryGetValue(tour, out Vehicles.Vehicle tourVehicle))
                    {
                        vehicle = tourVehicle;
                    }
                    Cluster cluster = controller.CreateCluster(tour, vehicle, true, false, true);
                    cluster.FirstFractionWeightCalculationType = weightCalculationType;
                    cluster.CollectionsPerYear += tour.TripsPerYear.ToString();
                    cluster.Add(tourPoints[tour]);
                    // An optimisation failure is reported for that cluster alone, and the loop
                    // goes on with the next tour. Any other exception ends the whole run through
                    // the outer catch.
                    try
                    {
                        controller.Optimize(cluster);
                    }
                    catch(Exception ex)
                    {
                        ExceptionXUI.Show($"Fehler beim Optimieren des Abfuhrgebietes {cluster.Name}", ex);
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Generieren der Abfuhrgebiete", ex);
            }
        }

        /// <summary>
        /// The route comes from the cluster itself. Failures raised through Aborted are shown to
        /// the user, and unsynchronised-route warnings go to the Yes/No prompt above.
        /// </summary>
        public static ClusterRouteSimulationResult AnalyseClusterWithSimulation(Cluster cluster)
        {
            ClusterRouteSimulation simulation = new ClusterRouteSimulation(cluster);
            simulation.Aborted += Simulation_Aborted;
            simulation.Route = cluster.Route;
            return simulation.Execute(IgnoreUnsynchronizedRouteSimulation);
        }

        private static void Simulation_Aborted(object sender, Exception data)
        {
            ExceptionXUI.Show("Fehler beim Simulieren der Route", data);
        }
    }
}
