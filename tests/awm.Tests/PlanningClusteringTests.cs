using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using Xunit;
using zalnetec.awm.Algorithms.ClusterOptimization;
using zalnetec.awm.Configuration;
using zalnetec.awm.Optimizations.Clustering;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Clustering.Assignment;
using zalnetec.awm.Planning.Clustering.Generation.Clusters;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;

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

        // The route through the street and back, collecting on both (one point on each side).
        private static void AssertRoutedBothWays(ArcRoute route)
        {
            var street = route.Sections[0].Arc;
            Assert.Equal(new[] { (street, true), (street.Reverse, true) }, route.Sections.Select(s => (s.Arc, s.Demand)));
        }

        /// <summary>"Routen berechnen" (ClusterHeuristicOptimizationXUI): its default settings, start and end intersections as its validation sets them, then SolveNew.</summary>
        [Fact]
        public void HeuristicOptimisationRoutesTheCluster()
        {
            var cluster = PlanningRouteSimulationTests.Cluster(out _, true);
            var defaults = PrisatraLibraryConfiguration.Instance.Clustering;
            var optimization = new ClusterOptimization
            {
                Scenario = cluster.Set.Scenario, MaxDistanceLocationToReference = (int)defaults.DefaultSearchRadiusStartEnd, OptimizationMethod = defaults.DefaultOptimizationMethod,
                UTurnCosts = (int)defaults.DefaultUTurnCosts, LeftTurnCosts = (int)defaults.DefaultLeftTurnCosts, RightTurnCosts = (int)defaults.DefaultRightTurnCosts
            };
            var task = new ClusterOptimizationTask(cluster);
            task.SetStartAndEndIntersection(optimization);
            optimization.Tasks.Add(task);
            var solver = new HeuristicClusterSolver();
            Exception aborted = null;
            solver.Aborted += (sender, exception) => aborted = exception;

            var solution = solver.SolveNew(optimization, PlanningResources.Get(), Path.GetTempPath());

            Assert.Null(aborted);
            AssertRoutedBothWays(Assert.Single(solution.Routes));
        }

        [Fact]
        public void ProposedClusterGetsARouteAndGrowsOnItsSimulation()
        {
            var cluster = PlanningRouteSimulationTests.Cluster(out _, true);
            cluster.Route = null;
            var controller = new ClusteringController(PlanningResources.Get(), Dispatcher.CurrentDispatcher) { Scenario = cluster.Set.Scenario, Clustering = cluster.Set };
            var generator = new ClusterProposalGenerator(controller, PlanningResources.Get()) { NrOfDumps = 1 };
            var canGrow = typeof(ClusterProposalGenerator).GetMethod("CanGrow", BindingFlags.NonPublic | BindingFlags.Instance);
            var second = cluster.CollectionPoints.Last();
            cluster.Remove(second);
            Assert.True((bool)canGrow.Invoke(generator, new object[] { cluster }), "the first point alone needs no route");
            cluster.Add(second);

            var error = Record.Exception(() => canGrow.Invoke(generator, new object[] { cluster }));

            AssertRoutedBothWays(cluster.Route);
            // The simulation of the grown cluster follows; under Mono it stops where its results need WPF.
            Assert.True(error == null ? cluster.SimulationResult != null : error.InnerException.Message.Contains("PresentationFramework"), error?.ToString());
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
    }
}
