/*
 * Orders the clusters of a bin coverage by two chosen criteria, each ascending: distance to the
 * coverage's collection point, first-fraction volume or weight, simulated route duration, or
 * weighted vat count. OrderClusters sorts by the second criterion and then by the first. Because
 * LINQ's OrderBy is stable, the first criterion decides and ties keep the order from the second.
 * The working-time criterion runs a route simulation per cluster, which may ask the user through a
 * message box whether to go on.
 */
using zalnetec.awm.Syralor;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Clustering.Analysis.RouteSimulation;
using static zalnetec.awm.Planning.Clustering.Coverage.ClusterSetCoverage;
using zalnetec.awm.RuleEngine.Prioritization.Enum;
using zalnetec.awm.Waste.CollectionPoints;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Zennetia.SyraLor;

namespace zalnetec.awm.RuleEngine.Prioritization
{
    public static class PrioritizationFunctions
    {
        public static IEnumerable OrderClusters( PrioritizationVariants firstPrioritization, PrioritizationVariants secondPrioritization, BinCoverage binCoverageItem, IEnumerable<Cluster> clusters)
        {
            // Auflösung der Priorisierung > Reihen folge erst Cluster nach 2. Priorität ordnen dann nach 1. Priorität ordnen sodass diese sich nur innerhalb der 2. Ordnung aktualisert, sortiert wird
            IEnumerable<Cluster> priotizedClusters = DoPrioritization(secondPrioritization, binCoverageItem, clusters);
            // Example: with first Weight and second Volume, clusters A(vol 5, w 2), B(vol 3, w 2)
            // and C(vol 5, w 1) become B, A, C by volume, then C, B, A by weight. B stays before A
            // because both weigh 2.
            return DoPrioritization(firstPrioritization, binCoverageItem, priotizedClusters);
        }

        private static IEnumerable<Cluster> DoPrioritization(PrioritizationVariants prioritization, BinCoverage binCoverageItem, IEnumerable<Cluster> clusters)
        {
            switch(prioritization)
            {
                case PrioritizationVariants.Neighborhood:
                    return OrderClustersByNeighborhood(binCoverageItem, clusters);
                case PrioritizationVariants.Volume:
                    return OrderClustersByVolume(binCoverageItem, clusters);              
                case PrioritizationVariants.Weight:
                    return OrderClustersByWeight(binCoverageItem, clusters);               
                case PrioritizationVariants.Time:
                    return OrderClustersByWorkingTime(binCoverageItem, clusters);
                case PrioritizationVariants.VatCount:
                    return OrderClustersByVatsCounter(binCoverageItem, clusters);
                default:
                    // A variant without a case here gives null rather than an ordering.
                    return null;
            }

        }

        /// <summary>
        /// Ordering Clusters by nearest neighbour to selected cp
        /// </summary>
        /// <param name="clusters"></param>
        /// <returns></returns>
        private static IEnumerable<Cluster> OrderClustersByNeighborhood(BinCoverage selectedBinCoverageItem, IEnumerable<Cluster> clusters)
        {
            // Wähle CP einer Fraktion in einem Mülldurchverfahen (BinCoverage) als Startpunkt für die Summenberechnung der Distanzen in OrderClustersByNeighborhood
            LatLon latLonCp = selectedBinCoverageItem.Bin.CollectionPoint.Position;
            // Each cluster becomes one key, so the same cluster appearing twice in the input makes
            // Add throw.
            Dictionary<Cluster, LatLon> dictionary= new Dictionary<Cluster, LatLon>();
            foreach (Cluster item in clusters)
            {
                // Only the cluster's collection point closest to the reference point counts for
                // its distance.
                LatLon nearestLatLon = SyralorHelper.GetNearest(latLonCp, item.CollectionPoints.Select(cp => cp.Position), double.MaxValue);
                dictionary.Add(item, nearestLatLon);
            }
           // Alle Cluster nach distanz des näschsten CP im Cluster zum anderen CP orden
           return  dictionary.OrderBy(p => {
                            // Ascending, so the cluster with the nearest collection point comes
                            // first.
                            return latLonCp.QuickDistanceTo(p.Value, DistanceUnit.Meters);
                 }).Select(p => { 
                            return p.Key;
                });
        }

        private static IEnumerable<Cluster> OrderClustersByVolume(BinCoverage selectedBinCoverageItem, IEnumerable<Cluster> clusters)
        {
            return clusters.OrderBy(c =>
            {
                // Smallest first-fraction volume first; weight below orders the same way.
                return c.FirstFractionVolume;
            });
        }

        private static IEnumerable<Cluster> OrderClustersByWeight(BinCoverage selectedBinCoverageItem, IEnumerable<Cluster> clusters)
        {
            return clusters.OrderBy(c =>
            {
                return c.FirstFractionWeight;
            });
        }

        private static IEnumerable<Cluster> OrderClustersByWorkingTime(BinCoverage selectedBinCoverageItem, IEnumerable<Cluster> clusters)
        {
            Dictionary<Cluster, double> dictionary = new Dictionary<Cluster, double>();
            foreach (Cluster item in clusters)
            {
                // Every cluster is simulated on its current route before any result is returned,
                // because this loop is not deferred. The total of the simulated durations is the
                // sort key.
                ClusterRouteSimulation simulation = new ClusterRouteSimulation(item) { Route = item.Route };
                ClusterRouteSimulationResult result = simulation.Execute(ignoreUnsynchronizedRouteSimulation);
                dictionary.Add(item, result.Result.Durations.Total);
            }
            return dictionary.OrderBy(c =>
            {
                return c.Value;
            })
            .Select(c =>
            {
                return c.Key;
            });
        }

        private static IEnumerable<Cluster> OrderClustersByVatsCounter(BinCoverage selectedBinCoverageItem, IEnumerable<Cluster> clusters)
        {
            // cal wights for sorting, because the axcress warning for big vat is weighting more for driver convinience
            return clusters.OrderBy(c =>
            {
                // Large vats are weighted by the configured factor. Example: 4 small and 2 large
                // vats with factor 1.5 give 4 + 3 = 7.
                return c.FirstFractionSmallVatCount + c.FirstFractionLargeVatCount * Configuration.PrisatraLibraryConfiguration.Instance.Simulations.SmallLargeVatEffortEvaluationFactor;
            });
        }


        /// <summary>
        /// Passed to each simulation. It appends a question asking whether to simulate anyway, and
        /// lets the simulation continue only when the user answers Yes.
        /// </summary>
        private static ClusterRouteSimulation.ContinueSimulationUserDelegate ignoreUnsynchronizedRouteSimulation = (string message) =>
        {
            return MessageBox.Show($"{message}\r\nWollen Sie trotzdem simulieren?", "Simulationsergebnisse könnte Unstimmigkeiten beinhalten", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        };       
    }
}
