/*
 * Splits the scenario's collection points that carry the chosen fraction and a chosen collection
 * frequency into clusters by greedy growth. Implementation calls Prepare to fill the open list. It
 * then seeds each new cluster with the first open point and keeps adding the open point nearest
 * that seed while CanGrow allows it. CanGrow checks the vehicle's volume and weight capacity over
 * all dumps, then solves a route for the cluster and simulates it against the maximum duration.
 * Points leave the open list as they join a cluster, and the outer loop ends when the list is
 * empty.
 */
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Configuration;
using zalnetec.awm.Data;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.CollectionPoints;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Zennetia.SyraLor;
using zalnetec.awm.Algorithms.Routing;
using zalnetec.awm.Simulations;
using zalnetec.awm.Waste.Fractions;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Algorithms.ClusterOptimization;
using zalnetec.awm.Optimizations.Clustering;
using zalnetec.awm.Optimizations;
using zalnetec.awm.Waste;
using zalnetec.awm.Optimizations.Solutions;
using zalnetec.awm.Planning.Clustering.Analysis.RouteSimulation;

namespace zalnetec.awm.Planning.Clustering.Generation.Clusters
{
    public class ClusterProposalGenerator : UseCase
    {
        private ClusteringController controller;
        private ResourceManager resources;
        private BoundingBox currentClusterBounds;
        private BoundingBox networkBounds;
        private KDTree<CollectionPoint> tree;
        private List<Color> colors = new List<Color>();
        private double farestIntersectionDistance = double.MaxValue;

        public event Action ClusterCreated;
        protected void OnClusterCreated()
        {
            if (ClusterCreated != null)
            {
                ClusterCreated();
            }
        }

        /// <summary>
        /// Points still waiting for a cluster, filled by Prepare. The next seed is always the first
        /// entry, so seeds follow the order in which the scenario lists its collection points.
        /// </summary>
        private List<CollectionPoint> openList = new List<CollectionPoint>();

        public ClusterProposalGenerator(ClusteringController controller , ResourceManager resources) : base("Clustervorschläge generieren", true)
        {
            this.controller = controller;
            this.resources = resources;
            // These are 25 colours, and CreateCluster cycles through them by cluster count.
            colors.Add(Color.Aqua); colors.Add(Color.Blue); colors.Add(Color.BlueViolet); colors.Add(Color.Brown); colors.Add(Color.Chartreuse);
            colors.Add(Color.Coral); colors.Add(Color.Crimson); colors.Add(Color.DarkCyan); colors.Add(Color.DarkGreen); colors.Add(Color.DarkOrange);
            colors.Add(Color.DarkSlateGray); colors.Add(Color.DeepPink); colors.Add(Color.Fuchsia); colors.Add(Color.Goldenrod); colors.Add(Color.GreenYellow);
            colors.Add(Color.Maroon); colors.Add(Color.Navy); colors.Add(Color.OrangeRed); colors.Add(Color.Peru); colors.Add(Color.Purple); colors.Add(Color.RoyalBlue);
            colors.Add(Color.SeaGreen); colors.Add(Color.SlateBlue); colors.Add(Color.SpringGreen); colors.Add(Color.Teal);
        }

        public ClusterSet ResultSet { get; set; }
        public Vehicle Vehicle { get; set; }
        public TimeSpan MaxClusterDuration { get; set; }
        public zalnetec.awm.Waste.Fraction Fraction { get; set; }
        public WeightCalculationType WeightCalculationType { get; set; }
        public List<int> CollectionsPerYear { get; set; }
        public VehicleLocation Start { get; set; }
        public VehicleLocation End { get; set; }
        public zalnetec.awm.Waste.DumpLocations.DumpLocation Dump { get; set; }
        public int DumpDuration { get; set; }
        public int NrOfDumps { get; set; }


        /// <summary>
        /// New clusters are named and coloured from the existing cluster count, and the run refuses
        /// a planning variant that already has clusters. NrOfDumps multiplies both capacity limits
        /// in CanGrow, so it must be at least 1.
        /// </summary>
        public override void Validate()
        {
            if (controller.Scenario == null)
            {
                throw new Zalnetec.Library.ValidationException("Es wurde kein Planungsprojekt ausgewählt");
            }
            if (controller.Clustering.Clusters.Count > 0)
            {
                throw new Zalnetec.Library.ValidationException("Die Planungsvariante darf keine Cluster enthalten! Bitte löschen Sie alle geplanten Cluster aus dieser Planungsvariante!");
            }
            if (NrOfDumps <= 0)
            {
                throw new Zalnetec.Library.ValidationException("Die Anzahl der Entleerungen muss mindestens 1 sein!","NrOfDumps");
            }        
        }

        protected override void Implementation()
        {
            OnMessageAnnounced("Generator wird vorbereitet...");
            Prepare();
            OnMessageAnnounced("Beginne mit Clustererstellung");
            int nrOfPoints = openList.Count;
            while (openList.Count > 0)
            {
                 //Cluster Initialisieren
                 Cluster currentCluster = CreateCluster();               
                 // Notifications stay off while points are added and routes are recomputed. The
                 // loop after the growth phase turns them back on for every cluster of the
                 // clustering.
                 currentCluster.IsPropertyChangedNotificationEnabled = false;
                 // Subscribers are told before the cluster holds any point.
                 OnClusterCreated();
                 CollectionPoint point = openList.First();
                 currentCluster.Add(point);
                 openList.Remove(point);
                 // CanGrow is checked before each addition, so the point added after the last
                 // successful check stays in the cluster even when it pushes volume, weight or
                 // duration past a limit. CanGrow is evaluated first, so it also runs once more
                 // after the open list has emptied.
                 while (CanGrow(currentCluster) && openList.Count > 0)
                 {
                    OnMessageAnnounced("Cluster {0} hat {1} Sammelstellen", currentCluster.Name, currentCluster.Count);
                    CollectionPoint nextPoint = GetNearestPoint(currentCluster, openList);
                    currentCluster.Add(nextPoint);
                    Pop(nextPoint);
                    // Reports assigned points against the total found by Prepare. A cluster that
                    // never grows past its seed reports nothing.
                    OnProgressChanged(nrOfPoints - openList.Count,nrOfPoints);
                 }
            }
            foreach (var item in controller.Clustering.Clusters)
            {
                item.IsPropertyChangedNotificationEnabled = true;
            }
        }

        /// <summary>
        /// Searches in widening squares of 100, 200, 500 and 1000 metres around the cluster's first
        /// point (its seed, not its centre), then over the world bounds. It returns the nearest
        /// point inside the first square that holds any. Example: no open point lies in the 200 m
        /// square, but points at 350 m and 480 m lie in the 500 m square, so the 350 m point is
        /// returned and the world step never runs. A square's corners reach about 1.41 times the
        /// step, so a corner point can win over a nearer point just outside an edge.
        /// </summary>
        private CollectionPoint GetNearestPoint(Cluster cluster, IReadOnlyCollection<CollectionPoint> points)
        {
            CollectionPoint closestPoint = null;
            double minDistance = double.MaxValue;
            List<double> distances = new List<double>();
            distances.Add(100);
            distances.Add(200);
            distances.Add(500);
            distances.Add(1000);
            distances.Add(double.MaxValue);
            foreach (var item in distances)
            {
                LatLon clusterPosition = cluster.CollectionPoints.First().Position;
                BoundingBox localSearchBounds = new BoundingBox();
                if (item == double.MaxValue)
                {
                    localSearchBounds = BoundingBox.WorldBounds;
                }
                else
                {
                    localSearchBounds.Add(MathUtil.MoveAhead(clusterPosition, 0, item, DistanceUnit.Meters));
                    localSearchBounds.Add(MathUtil.MoveAhead(clusterPosition, 90, item, DistanceUnit.Meters));
                    localSearchBounds.Add(MathUtil.MoveAhead(clusterPosition, 180, item, DistanceUnit.Meters));
                    localSearchBounds.Add(MathUtil.MoveAhead(clusterPosition, 270, item, DistanceUnit.Meters));
                }
                foreach (var point in points)
                {
                    if (localSearchBounds.Contains(point.Position))
                    {
                        double distance = clusterPosition.QuickDistanceTo(point.Position, DistanceUnit.Meters);
                        // With <=, the point later in the list wins among points at equal
                        // distance.
                        if (distance <= minDistance)
                        {
                            minDistance = distance;
                            closestPoint = point;
                        }
                    }
                }
                if (closestPoint != null)
                {
                    return closestPoint;
                }
            }            
            // An empty point list gives null.
            return null;
        }


        private void Pop (CollectionPoint p)
        {
            openList.Remove(p);
        }

        /// <summary>
        /// Must run before the growth loop. It replaces the open list, so earlier contents are
        /// dropped.
        /// </summary>
        private void Prepare()
        {
            networkBounds = controller.Scenario.Network.GetBoundingBox();
            // A point qualifies when one of its vats holds the selected fraction or a fraction in
            // its hierarchy. The Intersect(...).Any() part is true when a vat interval matches a selected value.
            openList = controller.Scenario.CollectionPoints.Where(cp => cp.Vats.Any(x => x.Fraction.IsEqualOrInHierarchy(Fraction)) && CollectionsPerYear.Intersect(cp.Vats.Select(x=>x.CollectionsPerYear)).Any()).ToList();
            tree = KDTree<CollectionPoint>.Construct(openList);
        }

        private Cluster CreateCluster()
        {
            // Names join the clustering name and the next cluster number, e.g. "North-3" when two
            // clusters exist. An existing tour with that name is reused instead of being added
            // again.
            string tourName = String.Format("{0}-{1}", controller.Clustering.Name, controller.Clustering.Clusters.Count+1);
            Tour tour = resources.Get<Tour>(tourName);
            if (tour == null)
            {
               tour = new Tour()
                {
                    Name = tourName,
                    FirstFraction = Fraction
                };
                resources.Add(tour);
            }                       
            var newCluster = controller.CreateCluster(tour, null, false, true, false);
            newCluster.Begin = Start;
            newCluster.End = End;
            newCluster.DumpLocation = Dump;
            newCluster.DumpDuration = DumpDuration;
            newCluster.Vehicle = Vehicle;
            // Every generated cluster gets these fixed speeds and connection overhead rather than
            // configured values.
            newCluster.AvgSpeedCollection = 5;
            newCluster.AvgSpeedConnection = 15;
            newCluster.AvgSpeedApproach = 30;
            newCluster.AvgSpeedDumpDriving = 30;
            newCluster.AvgSpeedDump = 20;
            newCluster.AvgSpeedReturn = 30;
            newCluster.ConnectionsOverhead = 20;
            newCluster.FirstFraction = Fraction;
            newCluster.FirstFractionWeightCalculationType = WeightCalculationType;
            newCluster.CollectionsPerYear = CollectionsPerYear.ToStringList(',');
            // Both branches pick Clusters.Count modulo the 25 colours, so a count of 26 wraps to
            // index 1 and colours repeat.
            if (controller.Clustering.Clusters.Count>=colors.Count)
                newCluster.Color = colors[controller.Clustering.Clusters.Count%colors.Count];
            else
                newCluster.Color = colors[controller.Clustering.Clusters.Count];
            return newCluster;
        }

        /// <summary>
        /// Returns false once the loaded volume or weight reaches the vehicle limit for all dumps.
        /// Otherwise it recomputes the cluster route and simulation and returns false once the
        /// simulated duration reaches MaxClusterDuration (zero sets no limit). A cluster with no
        /// points always may grow.
        /// </summary>
        private bool CanGrow(Cluster cluster)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();
            if (cluster.Count > 0)
            {      
                double firstWeight = cluster.FirstFractionWeight;
                // The cluster volume is divided by 1000 before it is compared with the compartment
                // size.
                double firstVolume = cluster.FirstFractionVolume / 1000;
                // Payload is the gross limit minus the empty weight, multiplied by the dumps. For
                // example, 26000 and 16000 with 2 dumps allow 20000.
                double maxWeight = (cluster.Vehicle.MaxWeight - cluster.Vehicle.EmptyWeight) * NrOfDumps;
                double maxVolume = cluster.Vehicle.FirstCompartment * NrOfDumps;
                
                
                if (firstVolume >= maxVolume)
                {
                    return false;
                }
                // A cluster that permits overloading skips the weight limit but still stops on the
                // volume limit.
                if (firstWeight >= maxWeight && !cluster.AllowOverloadVehicle)
                {
                    return false;
                }
                // SolveNew gives no route for a single point (it has only one order) nor without begin and end (the window sets none): it may grow.
                else if (cluster.Count <= 1 || cluster.Begin == null || cluster.End == null)
                {
                    return true;
                }
                else
                {
                    // Each call builds a new Christofides optimization from configuration
                    // defaults, with one task covering the whole cluster. The work is therefore
                    // repeated for every point added.
                    var heuristic = new HeuristicClusterSolver();
                    var optimization = new zalnetec.awm.Optimizations.Clustering.ClusterOptimization();
                    optimization.Scenario = cluster.Set.Scenario;
                    optimization.SolverName = SolverName.Christofides;
                    optimization.MaxDistanceLocationToReference = (int)PrisatraLibraryConfiguration.Instance.Clustering.DefaultSearchRadiusStartEnd;
                    optimization.OptimizationMethod = PrisatraLibraryConfiguration.Instance.Clustering.DefaultOptimizationMethod;
                    optimization.OverwriteResults = PrisatraLibraryConfiguration.Instance.Clustering.DefaultOverwriteRoutesInOptimization;
                    optimization.TrimRoutes = PrisatraLibraryConfiguration.Instance.Clustering.DefaultTrimRoutesInOptimization;
                    optimization.UTurnCosts = (int)PrisatraLibraryConfiguration.Instance.Clustering.DefaultUTurnCosts;
                    optimization.LeftTurnCosts = (int)PrisatraLibraryConfiguration.Instance.Clustering.DefaultLeftTurnCosts;
                    optimization.RightTurnCosts = (int)PrisatraLibraryConfiguration.Instance.Clustering.DefaultRightTurnCosts;

                    var task = new ClusterOptimizationTask(cluster);
                    task.SetStartAndEndIntersection(optimization);
                    optimization.Tasks.Add(task);

                    ClusterOptimizationSolution result = heuristic.SolveNew(optimization, resources, Path.GetTempPath());

                    // The first route replaces the cluster's route and stays there. When growth
                    // stops on duration, the cluster keeps the route of its final points. A stop
                    // on volume or weight leaves the route computed before the last point was
                    // added.
                    cluster.Route = result.Routes[0];

                    var routeSimulation = new ClusterRouteSimulation(cluster) { Route = cluster.Route };
                    // The simulation runs after the route is set, so it works on the newly
                    // optimised route. Its total duration is in hours.
                    var simulation = routeSimulation.Execute(null);
                    // For example, with a 7.5 h limit a 7.4 h simulation lets the cluster grow,
                    // while 7.6 h stops it.
                    return MaxClusterDuration <= TimeSpan.Zero || simulation.Result.Durations.Total < MaxClusterDuration.TotalHours;
                }              
            }
            stopWatch.Stop();
            return true;            
        }       
    }
}
