using System.Windows.Threading;
using Xunit;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Clustering.Generation.Clusters;
using zalnetec.awm.Planning.Scenarios;

namespace awm.Tests
{
    public class PlanningClusteringTests
    {
        // Generating clusters (ClusterProposalGenerator.Execute) registers each new cluster through
        // ClusteringController.CreateCluster, which calls Dispatcher.Invoke(Action): Mono's
        // WindowsBase lacks that overload, so only the generator's checks are tested here.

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
    }
}
