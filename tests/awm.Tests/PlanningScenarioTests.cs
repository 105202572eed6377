using System.Collections.Generic;
using System.Linq;
using Xunit;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Waste.CollectionPoints;
using Zennetia.SyraLor;

namespace awm.Tests
{
    public class PlanningScenarioTests
    {
        // A two-way street A-B (about 150 m east-west) with three shape nodes, its reverse made as
        // the road network factories make it.
        internal static RoadNetwork Street(out Arc arc, ArcType type = ArcType.RightSide)
        {
            arc = new Arc { Begin = new Intersection { Latitude = 48.0, Longitude = 11.0 }, End = new Intersection { Latitude = 48.0, Longitude = 11.002 }, Type = type };
            foreach (var lon in new[] { 11.0005, 11.001, 11.0015 }) arc.Nodes.Add(new Node(new LatLon(48.0, lon)));
            var reverse = new ArcToolHelper().CreateReverse(arc, 2);
            arc.Reverse = reverse;
            reverse.Reverse = arc;
            var network = new RoadNetwork();
            network.Add(arc);
            return network;
        }

        [Fact]
        public void CalculationLinksEachPointToTheNearestNodeOfTheNetwork()
        {
            var scenario = new Scenario { Network = Street(out var arc) };
            var near = new CollectionPoint { Name = "near", Position = new LatLon(47.99997, 11.00102) };
            var far = new CollectionPoint { Name = "far", Position = new LatLon(48.01, 11.001) };
            var controller = new ScenarioController(null, scenario);

            var nodes = controller.MapRemainingCollectionPoints(new List<CollectionPoint> { near, far }, NodeLinkSearchMode.NearestNeighbour,
                scenario.CreationParameters.SearchRadiusForExistingNodes, scenario.CreationParameters.SearchRadiusForArtificialNodes, scenario.CreationParameters.SearchRadiusForNeighboursOfArtificialNodes);

            var link = Assert.Single(scenario.GetLinks(near));
            Assert.Same(arc, link.Arc);
            Assert.Same(arc.Nodes[1], link.Node);
            Assert.True(scenario.IsCompletelyLinked(near));
            Assert.Empty(nodes[far]);
            Assert.False(scenario.Contains(far));
        }
    
        [Fact]
        public void ArtificialLinkInsertsANodeOppositeThePointOnBothSidesOfTheStreet()
        {
            var scenario = new Scenario { Network = Street(out var arc, ArcType.BothSides) };
            var point = new CollectionPoint { Name = "cp", Position = new LatLon(47.99992, 11.00125) };
            var controller = new ScenarioController(null, scenario);

            var nodes = controller.MapRemainingCollectionPoints(new List<CollectionPoint> { point }, NodeLinkSearchMode.CreateArtificial, 10, 50, 5);

            var created = Assert.Single(nodes[point]);
            Assert.Equal(4, arc.Nodes.Count);
            Assert.Same(created, arc.Nodes[2]);
            Assert.Equal(11.00125, created.Position.Lon, 5);
            var links = scenario.GetLinks(point);
            Assert.Equal(new[] { arc, arc.Reverse }, links.Select(l => l.Arc));
            Assert.Contains(links[1].Node, arc.Reverse.Nodes);

            // A completely linked point is left as it is on the next run.
            controller.MapRemainingCollectionPoints(new List<CollectionPoint> { point }, NodeLinkSearchMode.CreateArtificial, 10, 50, 5);
            Assert.Equal(4, arc.Nodes.Count);
            Assert.Equal(2, scenario.GetLinks(point).Count);
        }
    }
}
