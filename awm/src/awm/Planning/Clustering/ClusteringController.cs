/*
 * Keeps one scenario and one of its cluster sets selected, and creates, copies, merges, edits,
 * deletes and route-optimizes the clusters of that set. Selecting a set rebuilds a table from each
 * collection point to the clusters holding it and subscribes to each cluster's change events. The
 * add and remove handlers then keep that table current, and a fixed list of property changes is
 * passed on through the Updated event. New clusters go through RegisterCluster, which adds them to
 * the resource store and, on the dispatcher thread, to the set. Setting the scenario clears the
 * selected set, so a scenario must be set before a set is chosen.
 */
using Zalnetec.Library.BugReports;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Algorithms.ClusterOptimization;
using zalnetec.awm.Algorithms.Networks.Components.Search;
using zalnetec.awm.Configuration;
using zalnetec.awm.Optimizations;
using zalnetec.awm.Optimizations.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Zalnetec.Library;
using Zalnetec.Library.Data;
using System.IO;

namespace zalnetec.awm.Planning.Clustering
{
    /// <summary>
    /// Most members act on the selected set, but Delete and the two Remove methods work through the
    /// given cluster's own Set and Scenario instead.
    /// </summary>
    public class ClusteringController : Verbose
    {
        private readonly Dispatcher dispatcher;
        private readonly ResourceManager resources;
        private Scenario scenario;
        private ClusterSet clustering;

        /// <summary>
        /// Maps each collection point to the clusters of the selected set that hold it. It is
        /// rebuilt when a set is selected and changed by the add and remove handlers and by Delete.
        /// A point that every cluster has dropped keeps an empty list rather than losing its key.
        /// </summary>
        private Dictionary<CollectionPoint, List<Cluster>> assignments = new();
        /// <summary>
        /// Raised by cluster_PropertyChanged with the changed cluster; OnUpdated is public, so
        /// callers can also raise it with null.
        /// </summary>
        public event DataEventHandler<Cluster>? Updated;
        public void OnUpdated(Cluster? cluster = null)
        {
            if (Updated != null) Updated.Invoke(this, cluster);
        }

        /// <summary>
        /// The resource store is used to add and delete clusters and to look up default types and
        /// vehicles; the dispatcher is used to change the set's cluster list.
        /// </summary>
        public ClusteringController(ResourceManager resources, Dispatcher dispatcher)
            : base(false)
        {
            this.resources = resources;
            this.dispatcher = dispatcher;
        }

        public Scenario? Scenario
        {
            get => scenario;
            set
            {
                scenario = value;
                // Clearing the set detaches the old clusters' handlers and empties the table, and
                // it avoids keeping a set whose Scenario no longer matches, which the Clustering
                // setter would reject.
                Clustering = null;
            }
        }

        /// <summary>
        /// Counts, for each point of the scenario, how many clusters of the selected set contain
        /// it, reading the clusters directly rather than the assignment table. For example, a point
        /// held by clusters A and C counts 2 and is returned, while a point in one cluster or none
        /// is not. Without a scenario or set the result is an empty list.
        /// </summary>
        public IEnumerable<CollectionPoint> GetMultipleAssignedPoints()
        {
            if (Scenario != null && clustering != null)
            {
                var assignmentCounts = new Dictionary<CollectionPoint, int>();
                foreach (var cp in scenario.CollectionPoints)
                {
                    int assignmentCount = 0;
                    foreach (var cluster in clustering.Clusters)
                    {
                        if (cluster.CollectionPoints.Contains(cp)) assignmentCount++;
                    }
                    assignmentCounts.Add(cp, assignmentCount);
                }

                return assignmentCounts.Where(kv => kv.Value > 1).Select(kv => kv.Key).ToList();
            }
            else return new List<CollectionPoint>();
        }

        public ClusterSet? Clustering
        {
            get => clustering;
            set
            {
                // A set must belong to the current Scenario. The check runs before anything is
                // changed, so the exception leaves the old set selected.
                if (value != null && value.Scenario != Scenario) throw new Exception("Sie können kein Clustering auswählen, das nicht zum aktuellen Planungsprojekt gehört!");
                // Handlers come off the previous set's clusters so their later changes no longer
                // touch the new table or raise Updated.
                if (clustering != null)
                {
                    foreach (var cluster in clustering.Clusters)
                    {
                        cluster.CollectionPointsChanged -= cluster_CollectionPointsChanged;
                        cluster.CollectionPointAdded -= cluster_CollectionPointAdded;
                        cluster.CollectionPointsAdded -= cluster_CollectionPointsAdded;
                        cluster.CollectionPointRemoved -= cluster_CollectionPointRemoved;
                        cluster.CollectionPointsRemoved -= cluster_CollectionPointsRemoved;
                        cluster.PropertyChanged -= cluster_PropertyChanged;
                    }
                }

                assignments = new Dictionary<CollectionPoint, List<Cluster>>();

                clustering = value;
                if (clustering != null)
                {
                    // When value is null the table stays as the empty one created above.
                    assignments = new Dictionary<CollectionPoint, List<Cluster>>();

                    // For example, clusters A {p, q} and B {q} give p → [A] and q → [A, B].
                    foreach (var cluster in clustering.Clusters)
                    {
                        foreach (var point in cluster.CollectionPoints)
                        {
                            if (!assignments.ContainsKey(point)) assignments.Add(point, new List<Cluster>());
                            assignments[point].Add(cluster);
                        }

                        cluster.CollectionPointsChanged += cluster_CollectionPointsChanged;
                        cluster.CollectionPointsAdded += cluster_CollectionPointsAdded;
                        cluster.CollectionPointRemoved += cluster_CollectionPointRemoved;
                        cluster.CollectionPointsRemoved += cluster_CollectionPointsRemoved;
                        cluster.CollectionPointAdded += cluster_CollectionPointAdded;
                        cluster.PropertyChanged += cluster_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the sending cluster out of each removed point's list. A point missing from the
        /// table is only logged; it is not added.
        /// </summary>
        private void cluster_CollectionPointsRemoved(object sender, IEnumerable<CollectionPoint> points)
        {
            var cluster = sender as Cluster;
            foreach (var cp in points)
            {
                if (assignments.ContainsKey(cp))
                {
                    assignments[cp].Remove(cluster);
                }
                else
                {
                    this.GetLogger().Error("#9550 Es wurde versucht eine Sammelstelle aus der Tourenplanung zu löschen, die nicht in der Assignments-Tabelle enthalten war");
                    this.GetLogger().Error(cp.ToString());
                }
            }
        }

        /// <summary>
        /// Same as the bulk handler for one point, but an unknown point produces a bug report
        /// instead of a log entry.
        /// </summary>
        private void cluster_CollectionPointRemoved(object sender, CollectionPoint point)
        {
            var cluster = sender as Cluster;
            if (assignments.ContainsKey(point))
            {
                assignments[point].Remove(cluster);
            }
            else
            {
                BugReportHandlerFacade.BugReportHandler.CreateBugReport(new Exception($"Die Sammelstelle " + point.ToFullString() + " war nicht im ClusterAssignment enthalten, wurde aber entfernt"));
            }
        }

        /// <summary>
        /// Creates a list for a point seen for the first time, then appends the sending cluster.
        /// </summary>
        private void cluster_CollectionPointsAdded(object sender, IEnumerable<CollectionPoint> points)
        {
            var cluster = sender as Cluster;
            foreach (var point in points)
            {
                if (!assignments.ContainsKey(point)) assignments.Add(point, new List<Cluster>());
                assignments[point].Add(cluster);
            }
        }

        /// <summary>
        /// Wraps the point in a one-element list so single and bulk additions share one path.
        /// </summary>
        private void cluster_CollectionPointAdded(object sender, CollectionPoint point)
        {
            cluster_CollectionPointsAdded(sender, new List<CollectionPoint>() { point });
        }

        /// <summary>
        /// Only these property names raise Updated; any other property change of a cluster is
        /// ignored here.
        /// </summary>
        private void cluster_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsActive") || e.PropertyName.Equals("CollectionsPerYear") || e.PropertyName.Equals("FirstFraction") || e.PropertyName.Equals("Color") || e.PropertyName.Equals("CollectionPointTypes") || e.PropertyName.Equals("CollectionTariffs") || e.PropertyName.Equals("BinTypes") || e.PropertyName.Equals("RouteIsActive") || e.PropertyName.Equals("UseBagTypeKind") || e.PropertyName.Equals("UseBinTypeKind"))
            {
                OnUpdated(sender as Cluster);
            }
        }

        private void cluster_CollectionPointsChanged(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Chooses default collection point types for a new cluster. With no clusters in the set it
        /// returns every Privat type from the resource store; otherwise it returns the type list of
        /// the most frequent type combination.
        /// </summary>
        private List<CollectionPointType> GetMostLikelyCollectionPointTypes()
        {
            if (this.Clustering!.Clusters.Count == 0)
            {
                var privateTypes = new List<CollectionPointType>();

                privateTypes.AddRange(resources.GetAll<CollectionPointType>()
                    .Where(t => t.Category == CollectionPointTypeCategory.Privat)
                    .ToList());

                return privateTypes;
            }
            else
            {
                var clusterHash = new Dictionary<string, int>();
                int maxCount = 0;
                List<CollectionPointType>? mostLikelyTypes = null;
                foreach (var cluster in this.Clustering.Clusters)
                {
                    // The key joins the type Ids in list order, so the same types in a different
                    // order count as a separate combination.
                    string hash = string.Join(",", cluster.CollectionPointTypes.Select(t => t.Id));
                    if (!clusterHash.ContainsKey(hash)) clusterHash.Add(hash, 0);
                    clusterHash[hash]++;

                    // Using >= lets a later cluster win a tie. For example, combinations A, B, A,
                    // B give counts A=1, B=1, A=2, B=2, so B's list is returned.
                    if (clusterHash[hash] >= maxCount)
                    {
                        maxCount = clusterHash[hash];
                        mostLikelyTypes = cluster.CollectionPointTypes;
                    }
                }

                return mostLikelyTypes;
            }
        }

        /// <summary>
        /// With no clusters it returns the first vehicle in the resource store, or null if there is
        /// none. Otherwise it returns the vehicle used by the most clusters, with ties going to the
        /// cluster reached last; clusters without a vehicle are skipped, so if all lack one the
        /// result is null.
        /// </summary>
        private Vehicle? GetMostLikelyVehicle()
        {
            if (this.Clustering!.Clusters.Count == 0)
            {
                return resources.GetAll<Vehicle>().FirstOrDefault();
            }
            else
            {
                var vehicles = new Dictionary<Vehicle, int>();
                int maxCount = 0;
                Vehicle? mostLikelyVehicle = null;
                foreach (var cluster in this.Clustering.Clusters)
                {
                    if (cluster.Vehicle != null)
                    {
                        if (!vehicles.ContainsKey(cluster.Vehicle)) vehicles.Add(cluster.Vehicle, 0);
                        vehicles[cluster.Vehicle]++;

                        if (vehicles[cluster.Vehicle] >= maxCount)
                        {
                            maxCount = vehicles[cluster.Vehicle];
                            mostLikelyVehicle = cluster.Vehicle;
                        }
                    }
                }

                return mostLikelyVehicle;
            }
        }

        /// <summary>
        /// Returns null unless a scenario and a set are selected. The default types and vehicle are
        /// chosen before the new cluster joins the set, so it does not count towards them.
        /// </summary>
        public Cluster? CreateCluster(Tour tour, Vehicle? vehicle = null, bool useCustomSpeedsOfTour = false, bool setCollectionPointTypes = true, bool useNextSystemColor = false)
        {
            Cluster? newCluster = null;
            if (scenario != null && clustering != null)
            {
                newCluster = new Cluster();
                newCluster.Set = clustering;
                newCluster.Tour = tour;
                // The flag selects between GetNextSystemColor and GetSystemColor.
                newCluster.Color = useNextSystemColor ? RandomColors.GetNextSystemColor() : RandomColors.GetSystemColor();
                newCluster.MinimumConnectionLength = PrisatraLibraryConfiguration.Instance.Analysis.MinConnectionLength;

                newCluster.DumpZone = PrisatraLibraryConfiguration.Instance.Analysis.DumpArea;
                newCluster.DumpAtEnd = true;

                // When the flag is false the types keep whatever value a new Cluster starts with.
                if (setCollectionPointTypes)
                {
                    newCluster.CollectionPointTypes = GetMostLikelyCollectionPointTypes()!;
                }

                newCluster.FirstFraction = tour.FirstFraction;

                // The tour's first fraction has priority; only when it is null is a fraction
                // derived from the scenario.
                if (newCluster.FirstFraction == null)
                {
                    var mostLikelyFraction = GetMostLikelyFraction(this.Scenario!);
                    newCluster.FirstFraction = mostLikelyFraction;
                }

                // The vehicle comes from the argument, then the tour's default vehicle, and only
                // then from GetMostLikelyVehicle below.
                newCluster.Vehicle = vehicle ?? tour.DefaultVehicle;

                newCluster.Begin = tour.Begin;
                newCluster.End = tour.End;
                newCluster.DumpLocation = tour.Dump;

                if (newCluster.Vehicle == null)
                {
                    var mostLikelyVehicle = GetMostLikelyVehicle();
                    newCluster.Vehicle = mostLikelyVehicle;
                }

                // The tour's six average speeds are copied only on request, and UseCustomSpeeds is
                // set with them.
                if (useCustomSpeedsOfTour)
                {
                    newCluster.AvgSpeedApproach = tour.AvgSpeedApproach;
                    newCluster.AvgSpeedCollection = tour.AvgSpeedCollection;
                    newCluster.AvgSpeedConnection = tour.AvgSpeedConnection;
                    newCluster.AvgSpeedDumpDriving = tour.AvgSpeedDumpDriving;
                    newCluster.AvgSpeedDump = tour.AvgSpeedDump;
                    newCluster.AvgSpeedReturn = tour.AvgSpeedReturn;
                    newCluster.UseCustomSpeeds = true;
                }

                // Cluster auf Dispatchereben für Updateaufrufe registrieren
                RegisterCluster(newCluster);
            }
            return newCluster;
        }

        /// <summary>
        /// Copies a cluster into the selected set, which may differ from the source cluster's set.
        /// The copy is registered before any points are added, so the controller's handlers are
        /// already attached when the points go in.
        /// </summary>
        public Cluster CreateCluster(Cluster cluster, bool copyCollectionPoints, bool copyRoute)
        {
            var newCluster = cluster.CreateEmptyCopy(true);

            RegisterCluster(newCluster);

            if (copyCollectionPoints)
            {
                var assignments = new List<ClusterCollectionPointAssignment>();

                foreach (var assignment in cluster.CollectionPointAssignments)
                {
                    // nur Sammelstellen, die in der Planung enthalten sind
                    if (cluster.Set.Scenario.Contains(assignment.Point))
                    {
                        var newAssignment = new ClusterCollectionPointAssignment()
                        {
                            Cluster = newCluster,
                            Point = assignment.Point,
                            SelectedIntervals = assignment.SelectedIntervals.ToList(),
                            IsPerfectMatch = assignment.IsPerfectMatch
                        };
                        assignments.Add(newAssignment);
                    }
                }

                newCluster.Add(assignments);
            }

            // A source cluster without a route leaves the copy's Route as CreateEmptyCopy set it.
            if (copyRoute && cluster.Route != null)
            {
                newCluster.Route = new ArcRoute(cluster.Route);
            }

            return newCluster;
        }

        /// <summary>
        /// Sets the cluster's Set, stores it in the resource store, then adds it to the set and
        /// numbers it inside a synchronous dispatcher call, and finally attaches the same handlers
        /// that the Clustering setter attaches. The Contains check keeps a cluster from being
        /// listed twice.
        /// </summary>
        private void RegisterCluster(Cluster cluster)
        {
            cluster.Set = this.clustering;
            this.resources.Add(cluster);
            dispatcher.Invoke(() =>
            {
                if (!clustering.Clusters.Contains(cluster))
                {
                    clustering.Clusters.Add(cluster);
                }

                // UNDEFINED_SEQUENCE_NUMBER (-1) means no sequence number yet. The new one is the current maximum plus one;
                // for example, numbers 1, 2 and 4 give 5.
                if (cluster.SequenceNumber == ClusterHelper.UNDEFINED_SEQUENCE_NUMBER)
                {
                    // The maximum includes the new cluster's own -1, so if it is the only cluster
                    // it gets 0.
                    cluster.SequenceNumber = clustering.Clusters.Max(c => c.SequenceNumber) + 1;
                }
            });

            cluster.CollectionPointsChanged += cluster_CollectionPointsChanged;
            cluster.CollectionPointsAdded += cluster_CollectionPointsAdded;
            cluster.CollectionPointRemoved += cluster_CollectionPointRemoved;
            cluster.CollectionPointsRemoved += cluster_CollectionPointsRemoved;
            cluster.CollectionPointAdded += cluster_CollectionPointAdded;

            cluster.PropertyChanged += cluster_PropertyChanged;
        }

        /// <summary>
        /// Uses the first fraction listed in the scenario's creation parameters. Otherwise it picks
        /// the fraction found on the most vats across all collection points; GroupBy keeps
        /// first-seen order and OrderByDescending is stable, so a tie goes to the fraction met
        /// first. With no vats the result is null.
        /// </summary>
        public Fraction? GetMostLikelyFraction(Scenario scenario)
        {
            if (scenario.CreationParameters.Fractions.Count > 0)
            {
                return scenario.CreationParameters.Fractions.First();
            }
            else
            {
                return scenario.CollectionPoints.SelectMany(collectionPoint => collectionPoint.Vats).Select(bin => bin.Fraction).GroupBy(binFraction => binFraction)
                    .OrderByDescending(binFraction => binFraction.Count()).FirstOrDefault()?.Key;
            }
        }

        /// <summary>
        /// Returns null when no scenario is selected. Names are compared with Equals, which is
        /// case-sensitive, so "Tour" and "tour" may coexist.
        /// </summary>
        public ClusterSet? CreateClusterSet(string name)
        {
            ClusterSet? newClustering = null;

            if (scenario != null)
            {
                foreach (var existingClustering in scenario.Clusterings)
                {
                    if (existingClustering.Name.Equals(name)) throw new Exception("Ein Clustering mit diesem Namen existiert bereits!");
                }

                newClustering = new ClusterSet()
                {
                    Scenario = scenario,
                    Name = name
                };

                // The new set is only added to the scenario; it does not become the selected set.
                scenario.Clusterings.Add(newClustering);
            }

            return newClustering;
        }

        /// <summary>
        /// Returns a new list of the selected set's clusters whose IsActive is true, or an empty
        /// list without a scenario or set.
        /// </summary>
        public IList<Cluster> GetActiveClusters()
        {
            IList<Cluster> activeClusters = new List<Cluster>();

            if (scenario != null && clustering != null)
            {
                foreach (var cluster in Clustering.Clusters)
                {
                    if (cluster.IsActive)
                    {
                        activeClusters.Add(cluster);
                    }
                }
            }
            return activeClusters;
        }


        /// <summary>
        /// Creates one cluster from newTour and copies into it the points of all given clusters.
        /// Fraction, static weight and weight calculation type come from the first cluster in the
        /// list. Returns null when no scenario or set is selected or the list is empty.
        /// </summary>
        public Cluster? Merge(IList<Cluster> mergedClusters, Tour newTour, bool deleteMergedClusters)
        {
            Cluster? newCluster = null;
            try
            {
                if (scenario != null && clustering != null)
                {
                    if (mergedClusters.Count > 0)
                    {
                        newCluster = CreateCluster(newTour)!;
                        newCluster.FirstFraction = mergedClusters[0].FirstFraction;
                        newCluster.FirstFractionStaticWeight = mergedClusters[0].FirstFractionStaticWeight;
                        newCluster.FirstFractionWeightCalculationType = mergedClusters[0].FirstFractionWeightCalculationType;

                        // Change notifications are switched off while the points are added; the
                        // finally block switches them back on even if adding throws.
                        newCluster.IsPropertyChangedNotificationEnabled = false;

                        foreach (var cluster in mergedClusters)
                        {
                            foreach (var assignment in cluster.CollectionPointAssignments)
                            {
                                // Each point is added once, with the intervals of the first
                                // cluster that holds it. For example, if point p is in clusters 1
                                // and 2, the merged cluster gets cluster 1's intervals for p.
                                // Points outside the scenario are dropped.
                                if (!newCluster.Contains(assignment.Point) && scenario.Contains(assignment.Point))
                                {
                                    newCluster.Add(assignment.Point, assignment.SelectedIntervals);
                                }
                            }
                        }
                    }

                    // The source clusters are deleted only after all their points have been
                    // copied, so their assignments are still readable during the loop.
                    if (deleteMergedClusters)
                    {
                        foreach (var cluster in mergedClusters)
                        {
                            Delete(cluster);
                        }
                    }
                }
            }
            finally
            {
                if (newCluster != null) newCluster.IsPropertyChangedNotificationEnabled = true;
            }

            return newCluster;
        }

        /// <summary>
        /// Replaces the cluster's content with all linked arcs of the scenario. It does nothing for
        /// a cluster that is not in the selected set.
        /// </summary>
        public void SetAllArcs(Cluster cluster)
        {
            if (scenario != null && clustering != null && cluster != null)
            {
                if (clustering.Clusters.Contains(cluster))
                {
                    cluster.Clear();
                    cluster.Add(scenario.LinkedArcs);
                }
            }
        }

        /// <summary>
        /// Empties a cluster, but only one that belongs to the selected set.
        /// </summary>
        public void ClearAllArcs(Cluster cluster)
        {
            if (scenario != null && clustering != null && cluster != null)
            {
                if (clustering.Clusters.Contains(cluster))
                {
                    cluster.Clear();
                }
            }
        }

        /// <summary>
        /// Adds to the cluster every scenario point that no other cluster of the set holds. For
        /// example, scenario points {a, b, c} with b in another cluster give a and c.
        /// </summary>
        public void AssignRemaining(Cluster cluster)
        {
            if (scenario != null && clustering != null)
            {
                // A copy is made so that removing points does not change the scenario's own
                // collection.
                IList<CollectionPoint> scenarioCpList = new List<CollectionPoint>(scenario.CollectionPoints);
                foreach (var current in clustering.Clusters)
                {
                    if (current != cluster)
                    {
                        foreach (var cp in current.CollectionPoints)
                        {
                            scenarioCpList.Remove(cp);
                        }
                    }
                }
                cluster.Add(scenarioCpList);
            }
        }

        /// <summary>
        /// Removes the cluster from its own set, strips it from every list of the assignment table
        /// and deletes it from the resource store.
        /// </summary>
        public void Delete(Cluster cluster)
        {
            cluster.Set.Remove(cluster);

            foreach (var kv in assignments)
            {
                kv.Value.Remove(cluster);
            }

            resources.Delete(cluster);
        }

        /// <summary>
        /// Takes this cluster's points away from every other cluster in the same set with an equal
        /// GroupName. The return value is the number of points in this cluster, not how many were
        /// actually removed elsewhere.
        /// </summary>
        public int RemoveCollectionPointsInOtherClustersOfTheSameGroupThatAreAlsoInThisCluster(Cluster cluster)
        {
            // The snapshot keeps the list fixed while other clusters change.
            var removed = cluster.CollectionPoints.ToList();
            foreach (var other in cluster.Set.Clusters)
            {
                if (other != cluster && other.GroupName.Equals(cluster.GroupName))
                {
                    other.Remove(removed);
                }
            }

            return removed.Count;
        }

        /// <summary>
        /// The opposite direction: removes from this cluster each of its scenario points that
        /// another cluster of the same group also holds. The returned number is the size of the
        /// intersection counted before any removal.
        /// </summary>
        public int RemoveCollectionPointsThatAreAlsoInOtherClustersOfTheSameGroup(Cluster cluster)
        {
            // Intersect yields distinct points and leaves out points that are not in the scenario.
            var removed = cluster.Set.Scenario.CollectionPoints.Intersect(cluster.CollectionPoints).ToList();

            foreach (var other in cluster.Set.Clusters)
            {
                if (other != cluster && other.GroupName.Equals(cluster.GroupName))
                {
                    foreach (var cp in removed)
                    {
                        if (other.Contains(cp))
                        {
                            cluster.Remove(cp);
                        }
                    }
                }
            }

            return removed.Count;
        }

        /// <summary>
        /// Reads the assignment table, so it reflects the selected set. A new list is returned, so
        /// callers can change it without touching the table; an unknown point gives an empty list.
        /// </summary>
        public List<Cluster> GetAssignedClusters(CollectionPoint cp, bool activeOnly = false)
        {
            if (assignments.ContainsKey(cp))
            {
                if (activeOnly) return assignments[cp].Where(c => c.IsActive).ToList();
                else return assignments[cp].ToList();
            }

            return new List<Cluster>();
        }

        /// <summary>
        /// Builds an optimization setting from the configuration defaults, validates the cluster
        /// and the road network, solves a single-task problem and stores the one resulting route on
        /// the cluster. Each failed check throws a UserErrorException with a message for the user.
        /// </summary>
        public void Optimize(Cluster c, Action<string>? messageHandler = null, Action<int>? progressHandler = null)
        {
            // The modification stamp is read first so that the end of the method can tell whether
            // it changed during the optimization.
            DateTime modification = c.LastModification;
            var setting = new ClusterOptimization()
            {
                LeftTurnCosts = (int)PrisatraLibraryConfiguration.Instance.Clustering.DefaultLeftTurnCosts,
                MaxDistanceLocationToReference = (int)PrisatraLibraryConfiguration.Instance.Clustering.DefaultSearchRadiusStartEnd,
                OptimizationMethod = PrisatraLibraryConfiguration.Instance.Clustering.DefaultOptimizationMethod,
                OverwriteResults = PrisatraLibraryConfiguration.Instance.Clustering.DefaultOverwriteRoutesInOptimization,
                RightTurnCosts = (int)PrisatraLibraryConfiguration.Instance.Clustering.DefaultRightTurnCosts,
                Scenario = Scenario!,
                SolverName = SolverName.Christofides,
                TrimRoutes = PrisatraLibraryConfiguration.Instance.Clustering.DefaultTrimRoutesInOptimization,
                UTurnCosts = (int)PrisatraLibraryConfiguration.Instance.Clustering.DefaultUTurnCosts
            };

            var task = new ClusterOptimizationTask(c)
            {
                RouteName = c.Name
            };
            if (task.Start == null || task.End == null) throw new UserErrorException($"Für den Cluster '{task.Cluster.Name}' wurde kein Start oder Ende ausgewählt");
            task.SetStartAndEndIntersection(setting);

            setting.Tasks.Add(task);

            // Tarjan returns the strongly connected components of the network. More than one
            // component means some intersection cannot reach or be reached from another, and the
            // optimization is refused.
            var sc = new Tarjan(Scenario!.Network, false);
            var sccs = sc.GetStronglyConnectedComponents();
            if (sccs.Count > 1)
            {
                throw new UserErrorException($"Das für die Optimierung zu verwendende Streckennetz ist nicht vollständig verbunden.\nDas heißt, es gibt Kreuzungen die entweder nicht erreicht werden können, oder Kreuzungen von denen aus keine weitere Verbindung möglich ist.\n\nValidieren Sie das Streckennetz um solche Kreuzungen zu identifizieren.");
            }

            var solver = new HeuristicClusterSolver();
            // If the solver aborts, the cluster's route status is set to Failed.
            solver.Aborted += (a, b) =>
            {
                c.RouteStatus = ClusterRouteStatus.Failed;
            };

            if (task.Cluster == null) throw new UserErrorException($"Eine oder mehrere Optimierungsaufgaben besitzen keinen Cluster der optimiert werden kann");
            if (task.Start == null || task.End == null) throw new UserErrorException($"Für den Cluster '{task.Cluster.Name}' wurde kein Start oder Ende ausgewählt");
            // A cluster with zero or one arc needs no route order, so it is rejected.
            if (task.Cluster.Count <= 1) throw new UserErrorException($"Der Cluster '{task.Cluster.Name}' muss nicht optimiert werden, da keine Optimierung mit {task.Cluster.Count} Kanten nötig ist");
            if (task.Cluster.Vehicle == null) throw new UserErrorException($"Für den Cluster '{task.Cluster.Name}' wurde kein Standardfahrzeug angegeben");
            // The status is set to Optimizing only after every check has passed.
            c.RouteStatus = ClusterRouteStatus.Optimizing;
            var solution = solver.SolveNew(setting, resources, Path.GetTempPath());
            if (solution.Routes.Count == 0) throw new UserErrorException($"Für den Cluster '{task.Cluster.Name}' konnte keine Route berechnet werden");
            // Single expects exactly one route, which matches the single task that was added.
            var route = solution.Routes.Single();

            // Trimming runs only when the configuration default asks for it.
            if (setting.TrimRoutes)
            {
                var trimmer = new ArcRouteTrimmer();
                trimmer.Execute(route);
            }

            route.Name = c.Name;
            c.Route = route;
            // If the stamp is still the value read at the start, it is set to DateTime.MaxValue;
            // if it was changed in the meantime, the newer stamp is kept.
            if (c.LastModification == modification) c.LastModification = DateTime.MaxValue;
        }
    }
}
