/*
 * Measures how completely each collection vat, optionally limited to a region, is served by the
 * tours of a cluster set. Update first fills a concurrent map with one BinCoverage per vat that
 * passes the set's fraction and season filters. It then walks the clusters in parallel, attaching
 * each cluster to the coverage of its bins and recording points that are assigned to a cluster but
 * contribute no bins, together with reasons. The query methods sort coverages by Percentage, the
 * ratio of assigned tour trips per year to the vat's collections per year, so they reflect the
 * last Update.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using zalnetec.awm.Data.Calendar;
using zalnetec.awm.Geographic.Regions;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Controllers;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Planning.Clustering.Coverage
{
    public class ClusterSetCoverage : Verbose
    {
        private ResourceManager resources;
        /// <summary>
        /// One entry per vat; written by both passes of Update, including concurrently from the
        /// parallel cluster loop.
        /// </summary>
        private ConcurrentDictionary<CollectionVat, BinCoverage> coverage = new ConcurrentDictionary<CollectionVat, BinCoverage>();
        /// <summary>
        /// Guards only the replacement of the bag in Update, not the adds made during the parallel
        /// loop.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Each entry holds a cluster, a point assigned to it without contributing bins, and the
        /// comma-joined reasons.
        /// </summary>
        private ConcurrentBag<Tuple<Cluster, CollectionPoint, String>> incorrectlyAssignedCollectionPoints = new ConcurrentBag<Tuple<Cluster, CollectionPoint, String>>();
        public ClusterSetCoverage(ResourceManager resources) : base(false)
        {
            this.resources = resources;
        }

        /// <summary>
        /// Returns a new list each call, so callers may change it without touching the map.
        /// </summary>
        public List<BinCoverage> Coverage
        {
            get => coverage.Values.ToList();
        }

        /// <summary>
        /// Throws KeyNotFoundException for a vat that the last Update did not add.
        /// </summary>
        public BinCoverage this[CollectionVat vat]
        {
            get => coverage[vat];
        }

        /// <summary>
        /// True when every coverage has a ratio of exactly 1; an empty map also gives true (0 ==
        /// 0).
        /// </summary>
        public bool IsCoverageCompleted => coverage.Keys.Count == GetBinCoverages(1, 1).Count();

        public IEnumerable<BinCoverage> GetCompleted()
        {
            return GetBinCoverages(1, 1);
        }

        public IEnumerable<BinCoverage> GetUnplanned()
        {
            return GetBinCoverages(0, 0);
        }

        /// <summary>
        /// Strictly above 1 with a little tolerance; the double.MaxValue sentinel from Percentage
        /// lands here, so rhythm mismatches and tours on zero-collection bins show as overplanned.
        /// </summary>
        public IEnumerable<BinCoverage> GetOverplanned()
        {
            return GetBinCoverages(1.0000000001, double.MaxValue);
        }

        /// <summary>
        /// Ratios of 0 and above, which takes every coverage before the rhythm filter.
        /// </summary>
        public IEnumerable<BinCoverage> GetMixedRhythms()
        {
            return GetBinCoverages(0, double.MaxValue).Where(b => HasMixedCollectionsPerYear(b));
        }

        public IEnumerable<BinCoverage> GetScenarioLinks()
        {
            return null;
        }

        /// <summary>
        /// Compares the bin's own collections per year with each vat on the same point whose
        /// fraction lies in the bin's fraction hierarchy (the bin included); e.g. bin 26 and a
        /// sibling at 52 gives true. Vats without collection information count as 0.
        /// </summary>
        private bool HasMixedCollectionsPerYear(BinCoverage binCoverage)
        {
            var binsOfBinCoverage = binCoverage.Bin.CollectionPoint.Vats.Where(x => x.Fraction.IsEqualOrInHierarchy(binCoverage.Bin.Fraction)).ToList();
            var collectionInformation = CollectionVatHelper.GetCollectionInformationForDate(binsOfBinCoverage, binCoverage.EffectiveDate);
            var collectionsPerYearForBinCoverage = binCoverage.CollectionInformationForEffectiveDate.Sum(x => x.collectionsPerYear);
            return binsOfBinCoverage.Any(bin => (collectionInformation.TryGetValue(bin, out var binCollectionInformation) ? (binCollectionInformation?.Sum(ci => ci.Item1) ?? 0) : 0) != collectionsPerYearForBinCoverage);
        }

        public IEnumerable<BinCoverage> GetIncomplete()
        {
            // Strictly between 0 and 1; GetCompleted needs exactly 1, so a ratio such as
            // 0.9999999995 is in neither set.
            return GetBinCoverages(0.0000000001, 0.999999999);
        }

        /// <summary>
        /// Both bounds are inclusive. Percentage is recomputed on each read and may set Comment as
        /// a side effect.
        /// </summary>
        private IEnumerable<BinCoverage> GetBinCoverages(double minPercentage, double maxPercentage)
        {
            List<BinCoverage> bins = new List<BinCoverage>();
            foreach (CollectionVat bin in coverage.Keys)
            {
                if (coverage[bin].Percentage >= minPercentage && coverage[bin].Percentage <= maxPercentage)
                {
                    bins.Add(coverage[bin]);
                }
            }

            return bins;
        }

        public void Update(ClusterSet clusterSet, GeographicRegion region)
        {
            OnMessageAnnounced("Überprüfe Vollständigkeit der Planungsvariante");
            OnProgressChanged(0);
            // Clearing first makes the result depend only on this call's cluster set and region.
            coverage.Clear();
            lock (lockObject)
            {
                // A fresh bag replaces the old one, since ConcurrentBag entries from the previous
                // run must not leak into this one.
                incorrectlyAssignedCollectionPoints = new ConcurrentBag<Tuple<Cluster, CollectionPoint, String>>();
            }
            OnMessageAnnounced("Erstelle Behältertabelle");
            foreach (CollectionPoint cp in clusterSet.Scenario.CollectionPoints.ToList())
            {
                if (region == null || region.Contains(cp.Position))
                {
                    // Collection information is computed once per point and looked up per vat
                    // below.
                    var collectionInformation = CollectionVatHelper.GetCollectionInformationForDate(cp.Vats.ToList(), clusterSet.EffectiveDate);

                    foreach (var v in cp.Vats)
                    {
                        // With a default fraction, the vat must lie in its hierarchy; otherwise
                        // the scenario's creation fractions apply, an empty list admitting all.
                        // Vats without service infos always count as in season.
                        if (((clusterSet.DefaultFraction != null && v.Fraction.IsEqualOrInHierarchy(clusterSet.DefaultFraction)) ||
                             (clusterSet.DefaultFraction == null && (clusterSet.Scenario.CreationParameters.Fractions.Count == 0 ||
                                                                     clusterSet.Scenario.CreationParameters.Fractions.Any(f => v.Fraction.IsEqualOrInHierarchy(f))))) && (v.ServiceInfos.Count == 0 || CalendarHelper.Contains(clusterSet.EffectiveDate, v.ServiceInfos)))
                        {
                            // A missing entry leaves ci null, which becomes an empty list and so 0
                            // collections per year.
                            collectionInformation.TryGetValue(v, out var ci);
                            // TryAdd keeps the first coverage if a vat is met twice.
                            coverage.TryAdd(v, new BinCoverage { Bin = v, EffectiveDate = clusterSet.EffectiveDate, CollectionInformationForEffectiveDate = ci ?? new List<(int, CollectionTariff)>() });
                        }
                    }
                }
            }
            OnProgressChanged(10);
            OnMessageAnnounced("Überprüfe...");
            Stopwatch watch = Stopwatch.StartNew();
            int count = 0;
            Parallel.ForEach(clusterSet.Clusters, cluster =>
            {
                if (cluster == null) return;
                var binsOfCluster = cluster.GetBins(cluster.Set.EffectiveDate, true).ToList();
                var collectionInformation = CollectionVatHelper.GetCollectionInformationForDate(binsOfCluster, cluster.Set.EffectiveDate);
                var cpsOfAssignments = cluster.CollectionPoints.ToList();
                // Points assigned to the cluster whose bins did not show up in the cluster's bin
                // list.
                var cpsWithoutBins = cpsOfAssignments.Except(binsOfCluster.Select(v => v.CollectionPoint).Distinct()).ToList();
                foreach (var b in binsOfCluster)
                {
                    if (b.CollectionPoint == null)
                    {
                        continue;
                    }
                    // Bins outside the region are ignored here, matching the first pass.
                    if (region != null && !region.Contains(b.CollectionPoint.Position)) continue;
                    collectionInformation.TryGetValue(b, out var ci);
                    var newBc = new BinCoverage { Bin = b, EffectiveDate = cluster.Set.EffectiveDate, CollectionInformationForEffectiveDate = ci ?? new List<(int, CollectionTariff)>() };
                    // GetOrAdd returns the coverage from the first pass when one exists; a bin not
                    // seen there is added now, so the map can grow beyond the first pass.
                    newBc = coverage.GetOrAdd(b, newBc);
                    // Keeps each cluster once per coverage, so a cluster's trips are not summed
                    // twice.
                    if (!newBc.ContainsCluster(cluster))
                    {
                        newBc.AddCluster(cluster);
                    }
                }

                foreach (var pointWithoutBins in cpsWithoutBins)
                {
                    // An empty reason means no explainable fault, so nothing is recorded for that
                    // point.
                    var incorrectClusterAssignmentReason = GetReasonForIncorrectClusterAssignment(cluster, pointWithoutBins, region);
                    if (!string.IsNullOrEmpty(incorrectClusterAssignmentReason))
                    {
                        incorrectlyAssignedCollectionPoints.Add(new Tuple<Cluster, CollectionPoint, String>(cluster, pointWithoutBins, incorrectClusterAssignmentReason));
                    }
                }

                OnProgressChanged(++count, clusterSet.Clusters.Count, true);
            });
            watch.Stop();

            OnProgressChanged(100);
            OnMessageAnnounced("Überprüfung abgeschlossen");
        }

        /// <summary>
        /// Builds a comma-joined list of reasons why a point gives the cluster no bins; an empty
        /// string means none was found.
        /// </summary>
        private string GetReasonForIncorrectClusterAssignment(Cluster cluster, CollectionPoint cp, GeographicRegion filterRegion =null)
        {
            // Outside the region filter, this single reason is returned and no other check runs.
            if (filterRegion != null && !filterRegion.Contains(cp.Position))
            {
                return $"Sammelstelle liegt außerhalb der gefilterten Regionen.";
            }
            List<BinServiceInfo> serviceInfos = new List<BinServiceInfo>();
            HashSet<int> collectionsPerYearOnThisCp = new HashSet<int>();
            var collectionInformationFromThisCp =
                CollectionVatHelper.GetCollectionInformationForDate(cp.Vats.ToList(), cluster.Set.EffectiveDate);
            // Only vats of the cluster's first fraction feed the season and rhythm checks; their
            // collections per year are counted under the cluster's tariffs.
            foreach (var v in cp.Vats.Where(v => v.Fraction.IsEqualOrInHierarchy(cluster.FirstFraction)))
            {
                serviceInfos.AddRange(v.ServiceInfos);
                collectionsPerYearOnThisCp.Add(ClusterHelper.GetCollectionsPerYearForTariffs(cluster.CollectionTariffs, collectionInformationFromThisCp[v]));
            }

            List<string> reasons = new List<string>();
            // Scenarios without bins skip every bin-based check below.
            if (!cluster.Set.Scenario.NoBins)
            {
                var collectionsSelectedOnThisCp = cluster.CollectionPointAssignments.Where(x => x.Point.Id == cp.Id).SelectMany(x => x.SelectedIntervals);
                var collectionsPerYearSelectedOnThisCluster = cluster.GetCollectionsPerYear();
                bool noVatsOnThisCp = !cp.Vats.Any();
                bool noBinsWithFilteredFractionOnThisCp = cp.Vats.All(x => !x.Fraction.IsEqualOrInHierarchy(cluster.FirstFraction));
                // Passes when no intervals were selected for this point; otherwise some assignment
                // of the point must select an interval that the point's vats actually have.
                bool selectedCollectionsRhythmMatchesCluster = !collectionsSelectedOnThisCp.Any() || cluster.CollectionPointAssignments.Where(x => x.Point.Id == cp.Id).Any(x => x.SelectedIntervals.Intersect(collectionsPerYearOnThisCp).Any());
                bool collectionsPerYearMatchesCollectionRhythmOnCp = collectionsPerYearSelectedOnThisCluster.Intersect(collectionsPerYearOnThisCp).Any();
                var binGroups = cluster.BinGroupFilter.Split(';').ToList();
                // Group match requires the exact first fraction, not its hierarchy, and a vat
                // group listed in the semicolon-separated filter.
                var binGroupOfVatsMatches = binGroups.IsEmpty() || cp.Vats.Count == 0 || cp.Vats.Any(x => x.Fraction == cluster.FirstFraction && binGroups.Contains(x.Group.ToStringIfNotNull()));

                // Else-if chain: only the first failing bin check is reported, in this order of
                // priority.
                if (noVatsOnThisCp)
                {
                    reasons.Add("Keine Behälter");
                }
                else if (noBinsWithFilteredFractionOnThisCp)
                {
                    reasons.Add("Keine Behälter für ausgewählte Fraktion");
                }
                else if (!selectedCollectionsRhythmMatchesCluster)
                {
                    reasons.Add("Ausgewählte Intervalle nicht im Filter");
                }
                else if (!collectionsPerYearMatchesCollectionRhythmOnCp)
                {
                    reasons.Add("Anzahl Leerungen nicht im Filter");
                }
                else if (!binGroupOfVatsMatches)
                {
                    reasons.Add("Behältergruppe nicht im Filter");
                }
            }

            // The checks from here on are independent, so several of their reasons can be added
            // together.
            bool cpIncludedInScenario = cluster.Set.Scenario.Contains(cp);
            bool isCollectionPointTypeIncludedInCluster = !cluster.CollectionPointTypes.Any() || cluster.CollectionPointTypes.Contains(cp.Type);
            bool isBinTypeIncludedInCluster = !cluster.BinTypes.Any() || cp.Vats.Any(bin => cluster.BinTypes.Contains(bin.Type));
            bool isBinWithinSeason = serviceInfos.Count == 0 || CalendarHelper.Contains(cluster.Set.EffectiveDate, serviceInfos);
            // The tariff check looks at all vats on the point, not only those of the first
            // fraction.
            bool isCollectionTariffCorrect = !cluster.CollectionTariffs.Any() || cp.Vats.Any(bin => collectionInformationFromThisCp[bin] != null && collectionInformationFromThisCp[bin].Select(x => x.Item2).Intersect(cluster.CollectionTariffs).Any());

            if (!cpIncludedInScenario)
            {
                reasons.Add("Kein Abholpunkt");
            }

            if (!isCollectionPointTypeIncludedInCluster)
            {
                reasons.Add("Sammelstellentyp nicht im Filter");
            }

            if (!isCollectionTariffCorrect)
            {
                reasons.Add("Behältertarif nicht im Filter");
            }

            if (!isBinTypeIncludedInCluster)
            {
                reasons.Add("Behältertyp nicht im Filter");
            }
            if (!isBinWithinSeason)
            {
                reasons.Add("Alle Behälter außerhalb der Saison");
            }
            // E.g. a point outside the scenario with a wrong bin type yields "Kein
            // Abholpunkt,Behältertyp nicht im Filter".
            return string.Join(",", reasons);
        }

        /// <summary>
        /// Returns a copy, so callers can hold it while a later Update swaps the bag.
        /// </summary>
        public List<Tuple<Cluster, CollectionPoint, String>> GetIncorrectCollectionPoints()
        {
            return incorrectlyAssignedCollectionPoints.ToList();
        }

        /// <summary>
        /// Holds one vat's collection data for the effective date and the set of clusters that
        /// serve it.
        /// </summary>
        public class BinCoverage
        {
            /// <summary>
            /// Used as a concurrent set; key and value are the same cluster.
            /// </summary>
            private readonly ConcurrentDictionary<Cluster, Cluster> clusters = new ConcurrentDictionary<Cluster, Cluster>();

            public CollectionVat Bin
            {
                get;
                set;
            }

            public DateTime? EffectiveDate { get; set; }

            /// <summary>
            /// Counts only the collections of tariffs that the cluster allows.
            /// </summary>
            public int GetCollectionsPerYearForCluster(Cluster cluster)
            {
                return ClusterHelper.GetCollectionsPerYearForTariffs(cluster.CollectionTariffs, CollectionInformationForEffectiveDate);
            }

            /// <summary>
            /// Sums over all tariffs; e.g. [(26, A), (26, B)] gives 52.
            /// </summary>
            public int CollectionsPerYearForEffectiveDate => CollectionInformationForEffectiveDate.Sum(x => x.collectionsPerYear);

            public List<(int collectionsPerYear, CollectionTariff tariff)> CollectionInformationForEffectiveDate { get; set; } = new List<(int, CollectionTariff)>();


            public IEnumerable<Cluster> Clusters => clusters.Keys;
            public IEnumerable<ClusterCollectionPointAssignment> Assignments
            {
                get
                {
                    List<ClusterCollectionPointAssignment> assignments = new List<ClusterCollectionPointAssignment>();
                    foreach (Cluster cluster in clusters.Keys)
                    {
                        // Matches the point by reference; a cluster without a matching assignment
                        // adds a null entry.
                        ClusterCollectionPointAssignment assignment = cluster.CollectionPointAssignments.FirstOrDefault(x => x.Point == Bin.CollectionPoint);
                        assignments.Add(assignment);
                    }
                    return assignments;
                }
            }

            public bool ContainsCluster(Cluster c)
            {
                return clusters.ContainsKey(c);
            }

            public void AddCluster(Cluster c)
            {
                clusters.TryAdd(c, c);
            }

            public void RemoveCluster(Cluster c)
            {
                clusters.TryRemove(c, out Cluster _);
            }

            public string Comment
            {
                get; set;
            }

            /// <summary>
            /// First, every cluster must support the bin's collections per year for its tariffs; if
            /// not, Comment is set and double.MaxValue returned. Otherwise tour trips are summed
            /// and divided by the bin's collections: a bin at 26 with one 26-trip tour gives 1.0,
            /// with two such tours 2.0, with none 0.
            /// </summary>
            public double Percentage
            {
                get
                {
                    foreach (var cluster in Clusters)
                    {
                        if (cluster != null)
                        {
                            int collectionsPerYear = GetCollectionsPerYearForCluster(cluster);
                            if (!cluster.GetCollectionsPerYear().Contains(collectionsPerYear))
                            {
                                Comment = $"Der Behälter ist in der Tour {cluster.Name} zugeordnet, obwohl die Anzahl der Leerungen von dieser Tour nicht unterstützt wird";
                                return double.MaxValue;
                            }
                        }
                    }
                    // Clusters without a tour add no trips.
                    int collectionsOfClusters = Clusters.Where(c => c != null && c.Tour != null)
                        .Sum(c => c.Tour.TripsPerYear);
                    int collectionsOfBin = CollectionsPerYearForEffectiveDate;

                    // A bin with no collections is complete only when no trips are assigned; any
                    // trip makes it overplanned.
                    if (collectionsOfBin == 0)
                    {
                        if (collectionsOfClusters == 0)
                        {
                            return 1.0;
                        }
                        return double.MaxValue;
                    }
                    return ((double)collectionsOfClusters) / ((double)collectionsOfBin);
                }
            }

            /// <summary>
            /// Same trip sum as the Percentage numerator, but without skipping null clusters; any
            /// exception gives 0.
            /// </summary>
            public int Collections
            {
                get
                {
                    try
                    {
                        return this.Clusters.Where(c => c.Tour != null).Sum(c => c.Tour.TripsPerYear);
                    }
                    catch (Exception)
                    {
                    }
                    return 0;
                }
            }
        }
    }
}
