using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using QuikGraph;
using Xunit;
using zalnetec.awm.Algorithms.ClusterOptimization;
using zalnetec.awm.Algorithms.Networks;
using zalnetec.awm.Algorithms.ClusterOptimization.Routing;
using zalnetec.awm.Algorithms.ClusterOptimization.Structures;
using zalnetec.awm.Configuration;
using zalnetec.awm.Data;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Gis;
using zalnetec.awm.Optimizations.Clustering;
using zalnetec.awm.Planning;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Clustering.Assignment;
using zalnetec.awm.Planning.Clustering.Export.ClusterDetailsExport;
using zalnetec.awm.Planning.Clustering.Generation.Clusters;
using zalnetec.awm.Planning.Clustering.Tools;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library.Serialization;
using Zennetia.SyraLor;

namespace awm.Tests
{
    public class PlanningClusteringTests
    {
        // Generating clusters (ClusterProposalGenerator.Execute) registers each new cluster through
        // ClusteringController.CreateCluster, which calls Dispatcher.Invoke(Action): Mono's
        // WindowsBase lacks that overload, so the generator's checks and its growth step (CanGrow)
        // are tested here. Routes come from the LKH stand-in (lkh.exe beside the tests).

        [Fact]
        public void GenerationNeedsAnEmptyClusteringAndAtLeastOneDump()
        {
            var scenario = new Scenario { Network = PlanningScenarioTests.Street(out _) };
            var controller = new ClusteringController(PlanningResources.Get(), Dispatcher.CurrentDispatcher) { Scenario = scenario };
            controller.Clustering = new ClusterSet { Name = "Val", Scenario = scenario };
            var generator = new ClusterProposalGenerator(controller, PlanningResources.Get());

            Assert.Throws<Zalnetec.Library.ValidationException>(() => generator.Validate());
            generator.NrOfDumps = 1;
            generator.Validate();
            controller.Clustering.Clusters.Add(new Cluster());
            Assert.Throws<Zalnetec.Library.ValidationException>(() => generator.Validate());
        }

        /// <summary>
        /// "Routen berechnen" (ClusterHeuristicOptimizationXUI) with "Genau" and its other defaults on a 3×4 street grid (blocks
        /// 1490 m east-west × 2224 m north-south, each street collected on its right side and driven both ways, intersections with
        /// their ids as loaded), start and end at the south-west corner, two points on each east-west street, all eastbound. Moving
        /// segments of at most three nodes, the LKH stand-in stopped at 44606 m.
        /// </summary>
        [Fact]
        public void HeuristicOptimisationFindsTheShortRouteThroughAStreetGrid()
        {
            var optimization = StreetGrid(0.02, HeuristicClusterSolver.HeuristicClusterSolverMethod.FULL, street => street.End.Id == street.Begin.Id + 1);
            var solver = new HeuristicClusterSolver();
            Exception aborted = null;
            solver.Aborted += (sender, exception) => aborted = exception;

            var route = Assert.Single(solver.SolveNew(optimization, PlanningResources.Get(), Path.GetTempPath()).Routes);

            Assert.Null(aborted);
            Assert.Equal(9, route.Sections.Count(section => section.Demand));
            Assert.Equal(40157, route.GetLength(DistanceUnit.METERS), 1.0);
        }

        /// <summary>
        /// "Routen berechnen" with its default method FAST ("Ungenau auf längere Distanzen") on a 3×4 grid of 74 m × 111 m blocks,
        /// start and end at the south-west corner: from the end of the collected eastbound second block of the south street to the
        /// start of its collected westbound reverse, the loop round the block (372 m) costs less than the U-turn (500). The search
        /// left nodes queued at stale priorities, so the route drove the U-turn.
        /// </summary>
        [Fact]
        public void FastOptimisationDrivesTheLoopItPriced()
        {
            var optimization = StreetGrid(0.001, HeuristicClusterSolver.HeuristicClusterSolverMethod.FAST, street => street.Begin.Id + street.End.Id == 5);

            var route = Assert.Single(new HeuristicClusterSolver().SolveNew(optimization, PlanningResources.Get(), Path.GetTempPath()).Routes);

            var arcs = route.Sections.Select(section => section.Arc).ToList();
            var block = arcs.First(arc => arc.Begin.Id == 2 && arc.End.Id == 3);
            var between = arcs.SkipWhile(arc => arc != block).Skip(1).TakeWhile(arc => arc != block.Reverse);
            Assert.Equal(372, Math.Round(between.Sum(arc => arc.GetLength(DistanceUnit.METERS))));
        }

        /// <summary>
        /// A 3×4 street grid, intersections <paramref name="spacing"/> degrees apart with their ids as loaded, each street with two
        /// nodes, on its right side and driven both ways; a point on each node of the streets <paramref name="collected"/> picks,
        /// start and end at the south-west corner; the optimisation as ClusterHeuristicOptimizationXUI sets it with its defaults.
        /// </summary>
        private static ClusterOptimization StreetGrid(double spacing, HeuristicClusterSolver.HeuristicClusterSolverMethod method, Func<Arc, bool> collected)
        {
            PlanningResources.Get();
            var scenario = new Scenario { Network = new RoadNetwork() };
            var corner = new Intersection[3, 4];
            for (int i = 0; i < 12; i++) corner[i / 4, i % 4] = new Intersection { Id = i + 1, Latitude = 48 + spacing * (i / 4), Longitude = 11 + spacing * (i % 4) };
            var depot = new VehicleLocation { Name = "Hof", Position = corner[0, 0].Position };
            var cluster = new Cluster { Set = new ClusterSet { Name = "Raster", Scenario = scenario }, Tour = new Tour { Name = "Raster-1" }, Vehicle = new Vehicle(), Begin = depot, End = depot };
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 4; c++)
                    foreach (var end in new[] { c < 3 ? corner[r, c + 1] : null, r < 2 ? corner[r + 1, c] : null }.Where(end => end != null))
                    {
                        var arc = new Arc { Begin = corner[r, c], End = end, Type = ArcType.RightSide };
                        foreach (var f in new[] { 1 / 3.0, 2 / 3.0 }) arc.Nodes.Add(new Node(new LatLon(arc.Begin.Latitude + f * (end.Latitude - arc.Begin.Latitude), arc.Begin.Longitude + f * (end.Longitude - arc.Begin.Longitude))));
                        new ArcToolHelper().CreateReverse(arc, 2);
                        scenario.Network.Add(arc);
                        foreach (var street in new[] { arc, arc.Reverse }.Where(collected))
                            foreach (var node in street.Nodes)
                            {
                                var point = new CollectionPoint { Name = "cp" + cluster.Count, Position = node.Position };
                                scenario.AddLink(point, street, node);
                                cluster.Add(point);
                            }
                    }
            var defaults = PrisatraLibraryConfiguration.Instance.Clustering;
            var optimization = new ClusterOptimization
            {
                Scenario = scenario, MaxDistanceLocationToReference = (int)defaults.DefaultSearchRadiusStartEnd, OptimizationMethod = method,
                UTurnCosts = (int)defaults.DefaultUTurnCosts, LeftTurnCosts = (int)defaults.DefaultLeftTurnCosts, RightTurnCosts = (int)defaults.DefaultRightTurnCosts
            };
            var task = new ClusterOptimizationTask(cluster);
            task.SetStartAndEndIntersection(optimization);
            optimization.Tasks.Add(task);
            return optimization;
        }

        private static readonly MethodInfo canGrow = typeof(ClusterProposalGenerator).GetMethod("CanGrow", BindingFlags.NonPublic | BindingFlags.Instance);

        private static bool CanGrow(Cluster cluster) =>
            (bool)canGrow.Invoke(new ClusterProposalGenerator(new ClusteringController(PlanningResources.Get(), Dispatcher.CurrentDispatcher) { Scenario = cluster.Set.Scenario, Clustering = cluster.Set }, PlanningResources.Get()) { NrOfDumps = 1 }, new object[] { cluster });

        [Fact]
        public void ProposedClusterGetsARouteAndGrowsOnItsSimulation()
        {
            var cluster = PlanningRouteSimulationTests.Cluster(out _, true);
            cluster.Route = null;
            var second = cluster.CollectionPoints.Last();
            cluster.Remove(second);
            Assert.True(CanGrow(cluster), "the first point alone needs no route");
            cluster.Add(second);

            var error = Record.Exception(() => CanGrow(cluster));

            // The route through the street and back, collecting on both (one point on each side).
            var street = cluster.Route.Sections[0].Arc;
            Assert.Equal(new[] { (street, true), (street.Reverse, true) }, cluster.Route.Sections.Select(s => (s.Arc, s.Demand)));
            // The simulation of the grown cluster follows; under Mono it stops where its results need WPF.
            Assert.True(error == null ? cluster.SimulationResult != null : error.InnerException.Message.Contains("PresentationFramework"), error?.ToString());
        }

        /// <summary>
        /// Cluster proposals as ClusterGeneratorXUI starts them (Abfallmenge 1; no start, end or dump): they grow without a route up
        /// to the vehicle's payload, each weekly point counting its year's waste (2 inhabitants × 104 kg) over its 52 trips: 4 kg.
        /// </summary>
        [Fact]
        public void ProposedClusterFromTheWindowGrowsByEachTripsWasteToThePayload()
        {
            var cluster = PlanningRouteSimulationTests.Cluster(out _);
            foreach (var point in cluster.CollectionPoints.ToList()) cluster.Remove(point);
            cluster.Route = null;
            cluster.Begin = cluster.End = null;
            cluster.DumpLocation = null;
            cluster.FirstFractionWeightCalculationType = WeightCalculationType.Abfallmenge1;
            cluster.Vehicle.MaxWeight = cluster.Vehicle.EmptyWeight + 100;
            var open = new Queue<CollectionPoint>();
            for (int i = 0; i < 30; i++)
            {
                var point = new CollectionPoint { Name = "w" + i, Inhabitants = 2, Weight1 = 104 };
                point.Vats.Add(CollectionVatHelper.Create("w" + i));
                point.Vats[0].Fraction = cluster.FirstFraction;
                point.Vats[0].ServiceInfos.Add(new BinServiceInfo { CollectionsPerYear = 52, ValidFrom = new DateTime(2020, 1, 1) });
                open.Enqueue(point);
            }

            cluster.Add(open.Dequeue());
            while (CanGrow(cluster) && open.Count > 0) cluster.Add(open.Dequeue());

            Assert.Null(cluster.Route);
            Assert.Equal((25, 100.0), (cluster.Count, cluster.FirstFractionWeight));
        }

        /// <summary>"Sammelstellen zuordnen": with "Punkte ohne Prüfung … hinzufügen" ticked every filtered point is added, else only those meeting the cluster's criteria.</summary>
        [Theory]
        [InlineData(false, "cp1")]
        [InlineData(true, "cp1,cp2")]
        public void AssignmentChecksTheClusterCriteriaUnlessTicked(bool withoutChecking, string added)
        {
            var set = PlanningRouteSimulationTests.Cluster(out _).Set;
            var rest = set.Scenario.CollectionPoints.First().Vats[0].Fraction;
            set.Scenario.CollectionPoints.Single(point => point.Name == "cp2").Vats[0].Fraction = new Fraction { Name = "Bio" };
            var cluster = new Cluster { Set = set, Tour = new Tour { Name = "Sim-2", FirstFraction = rest }, CollectionsPerYear = "52", Vehicle = new Vehicle() };
            var assignment = new ClusterAssignmentByCollectionPoints(set.Scenario, cluster) { AddPointsWithoutCheckingClusterCriteria = withoutChecking };
            Exception aborted = null;
            assignment.Aborted += (sender, exception) => aborted = exception;

            assignment.Execute();

            Assert.Null(aborted);
            Assert.Equal(added, string.Join(",", cluster.CollectionPoints.Select(point => point.Name).OrderBy(name => name)));
        }

        /// <summary>A cluster that cannot be optimised (here: no start) keeps its route status, so the background optimisation tries it again.</summary>
        [Fact]
        public void OptimisationRefusedForAMissingStartLeavesTheRouteStatus()
        {
            var cluster = PlanningRouteSimulationTests.Cluster(out _);
            cluster.Begin = null;
            var status = cluster.RouteStatus;
            var controller = new ClusteringController(PlanningResources.Get(), Dispatcher.CurrentDispatcher) { Scenario = cluster.Set.Scenario, Clustering = cluster.Set };

            Assert.Throws<Zalnetec.Library.UserErrorException>(() => controller.Optimize(cluster));
            Assert.Equal(status, cluster.RouteStatus);
        }

        /// <summary>Cluster details with collections per year, in route order, for a cluster that has no route yet.</summary>
        [Fact]
        public void DetailsExportListsEachPointWithItsCollectionsPerYear()
        {
            var cluster = PlanningRouteSimulationTests.Cluster(out _);
            cluster.Route = null;
            var configuration = new ClusterDetailsExportConfiguration { ExportCollectionPointName = true, ExportCollectionsPerYear = true, UseOrderOfRoute = true, ExportInOneSheet = true };
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

            new ClusterDetailsExporter().Write(file, new[] { cluster }, configuration);

            var rows = new DataTableExcelSerializer().Read(file, 0, true).Rows.Cast<DataRow>().Select(row => string.Join("|", row.ItemArray)).ToList();
            File.Delete(file);
            Assert.Equal(new[] { "cp1|52", "cp2|52" }, rows);
        }

        /// <summary>Importing a region into a cluster adds every point inside it that the cluster can take.</summary>
        [Fact]
        public void RegionImportAddsEveryAddablePointInTheRegion()
        {
            var set = PlanningRouteSimulationTests.Cluster(out _).Set;
            var cluster = new Cluster { Set = set, Tour = new Tour { Name = "Sim-2", FirstFraction = set.Scenario.CollectionPoints.First().Vats[0].Fraction }, CollectionsPerYear = "52", Vehicle = new Vehicle() };
            var region = new GeographicRegion();
            region.Add(new[] { new LatLon(47.9, 10.9), new LatLon(48.1, 10.9), new LatLon(48.1, 11.1), new LatLon(47.9, 11.1) });

            new RegionImportTool(set.Scenario, cluster, new[] { region }).Execute();

            Assert.Equal("cp1,cp2", string.Join(",", cluster.CollectionPoints.Select(point => point.Name).OrderBy(name => name)));
        }

        /// <summary>
        /// Deadheading path S→T (cost 20) after A→B→T (50 + 50) was found and cached: the search settles A (10 from S) first,
        /// yet the direct arc is the shortest path.
        /// </summary>
        [Fact]
        public void DeadheadingPathIsTheShortestEvenWhenANodeOnTheWayHasACachedPath()
        {
            var graph = DeadheadingGraph(out var n, (0, 1, 10), (1, 2, 50), (2, 3, 50), (0, 3, 20));
            var dijkstra = new DepthLimitedDijkstra(graph, 50, 100, 100);
            dijkstra.TryGetPath(n[1], n[3], out _, out _);

            dijkstra.TryGetPath(n[0], n[3], out var path, out var distance);

            Assert.Equal(2, distance);
            Assert.Same(n[3], Assert.Single(path).Target);
        }

        /// <summary>
        /// Four nodes with the ids 0 to 3 and the given deadheading arcs between them.
        /// </summary>
        private static BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>> DeadheadingGraph(out ClusterOptimizationNode[] n, params (int from, int to, int costs)[] arcs)
        {
            var graph = new BidirectionalGraph<ClusterOptimizationNode, TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>>();
            var nodes = Enumerable.Range(0, 4).Select(id => new ClusterOptimizationNode { NodeID = id }).ToArray();
            foreach (var (from, to, costs) in arcs)
                graph.AddVerticesAndEdge(new TaggedEdge<ClusterOptimizationNode, ClusterOptimizationArcAttributes>(nodes[from], nodes[to], new ClusterOptimizationArcAttributes(CollectionType.DEADHEADING, 0, costs)));
            n = nodes;
            return graph;
        }

        /// <summary>
        /// The transitive hull of a graph that lists only its out-edges (not a BidirectionalGraph): from the required street a→b to
        /// the end c, the street b→c lies on the shortest paths.
        /// </summary>
        [Fact]
        public void TransitiveHullOfAnOutEdgeGraphHoldsTheStreetsBetweenTheRequiredOnes()
        {
            var graph = new AdjacencyGraph<string, Edge<string>>();
            var required = new Edge<string>("a", "b");
            var between = new Edge<string>("b", "c");
            graph.AddVerticesAndEdgeRange(new[] { required, between });

            var hull = TransitiveHull.GetTransitiveHull(graph, new[] { required }, "a", "c", edge => 1);

            Assert.Same(between, Assert.Single(hull));
        }

        /// <summary>
        /// Deadheading tree from S (arc costs stored as tenths), radius 3 widened by 3 until three nodes are reached: X (4 from S)
        /// is the first node beyond the first radius, and the shortest path to Y (5) runs through it, not through W (5 + 3).
        /// </summary>
        [Fact]
        public void DeadheadingTreeRunsThroughTheNodeThatEndedTheFirstRadius()
        {
            var graph = DeadheadingGraph(out var n, (0, 1, 40), (0, 2, 50), (1, 3, 10), (2, 3, 30));
            var dijkstra = new DepthLimitedDijkstra(graph, 3, 3, 3);

            dijkstra.Compute(n[0]);

            Assert.True(dijkstra.TryGetComputedPath(n[0], n[3], out var path, out var distance));
            Assert.Equal((5.0, n[1]), (distance, path[0].Target));
        }

        /// <summary>
        /// A nearest-point look-up searches the candidates it is given, also after a look-up among other candidates of
        /// the same type.
        /// </summary>
        [Fact]
        public void NearestNeighbourIsFoundAmongTheCandidatesGiven()
        {
            var click = new LatLon(48.1, 11.5);
            var first = new List<PointObject> { new PointObject(new LatLon(48.1, 11.5)) };
            var second = new List<PointObject> { new PointObject(new LatLon(48.1, 11.5001)) };
            KDTreeController.Instance.GetNearestNeighbour(click, 100, first);

            Assert.Same(second[0], KDTreeController.Instance.GetNearestNeighbour(click, 100, second));
        }
    }
}
