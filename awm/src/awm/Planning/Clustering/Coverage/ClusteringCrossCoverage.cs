/*
 * Builds a cross-coverage result for several clusterings. Update walks every cluster of every
 * ClusterSet in order and, for each collection point of a cluster, records the tour's first
 * fraction together with either the tour's zone or its weekday text, depending on the comparison
 * given at construction. The result object is created once and cleared at the start of each
 * Update, so a caller can keep its reference to Result across runs. Progress and status messages
 * go through the Verbose base while the loop runs.
 */
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using System.Collections.Generic;

namespace zalnetec.awm.Planning.Clustering.Coverage
{
    public class ClusteringCrossCoverage : Verbose
    {
        /// <summary>
        /// Only FractionZone and Weekday add anything; with any other value the result is empty
        /// after Update.
        /// </summary>
        private ClusteringCrossCoverageComparison comparison;
        private IEnumerable<ClusterSet> clusterings;

        public ClusteringCrossCoverage(ClusteringCrossCoverageComparison comparison, IEnumerable<ClusterSet> clusterings) : base(false)
        {
            this.comparison = comparison;
            this.clusterings = clusterings;
            this.Result = new ClusteringCrossCoverageResult();
        }

        public ClusteringCrossCoverageResult Result { get; private set; }

        public void Update()
        {
            this.GetAllPoints();

            // Cleared before the loop so that a repeated Update replaces the previous entries
            // rather than adding to them.
            this.Result.Clear();
            foreach (var clusterSet in this.clusterings)
            {
                int clusterIndex = 0;
                foreach (var cluster in clusterSet.Clusters)
                {
                    this.OnMessageAnnounced("Überprüfe " + cluster.Tour.Name);
                    // clusterIndex restarts at zero for each ClusterSet, so progress is reported
                    // relative to the current set's cluster count.
                    base.OnProgressChanged(clusterIndex, clusterSet.Clusters.Count, true);
                    foreach (var cp in cluster.CollectionPoints)
                    {
                        switch (this.comparison)
                        {
                            case ClusteringCrossCoverageComparison.FractionZone:
                                this.Result.Add(cp, cluster.Tour.FirstFraction, cluster.Tour.Zone);
                                break;

                            case ClusteringCrossCoverageComparison.Weekday:
                                this.Result.Add(cp, cluster.Tour.FirstFraction, DayOfWeekHelper.ToString(cluster.Tour.Weekday));
                                break;
                        }
                    }
                    clusterIndex++;
                }
            }
            base.OnProgressChanged(100);
            base.OnFinished("Berechnung abgeschlossen");
        }

        private List<CollectionPoint> GetAllPoints()
        {
            List<CollectionPoint> all = new();
            foreach (var clusterSet in this.clusterings)
            {
                foreach (var collectionPoint in clusterSet.Scenario.CollectionPoints)
                {
                    if (!all.Contains(collectionPoint))
                    {
                        all.Add(collectionPoint);
                    }
                }
            }
            return all;
        }

        /// <summary>
        /// Returns each distinct first fraction of the clusters' tours in the order first met, with
        /// duplicates detected through List.Contains.
        /// </summary>
        public List<Fraction> GetAllFractions()
        {
            List<Fraction> fractions = new();
            foreach (var clusterSet in this.clusterings)
            {
                foreach (var cluster in clusterSet.Clusters)
                {
                    if (!fractions.Contains(cluster.Tour.FirstFraction))
                    {
                        fractions.Add(cluster.Tour.FirstFraction);
                    }
                }
            }
            return fractions;
        }
    }
}
