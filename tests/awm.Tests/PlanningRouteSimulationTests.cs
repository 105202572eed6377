using System;
using System.Linq;
using Xunit;
using zalnetec.awm.Planning;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Clustering.Analysis.RouteSimulation;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.DumpLocations;
using Zennetia.SyraLor;

namespace awm.Tests
{
    public class PlanningRouteSimulationTests
    {
        // A cluster as the cluster broker loads it: two points with 100 kg bins linked to the
        // street, start and end at its west end, the dump at its east end, a route collecting on
        // the street and driving back on its reverse.
        static Cluster Cluster(out ArcRoute route)
        {
            PlanningResources.Get();
            var scenario = new Scenario { Network = PlanningScenarioTests.Street(out var arc) };
            var rest = new Fraction { Name = "Rest", DensityCompressed = 400 };
            var cluster = new Cluster
            {
                Set = new ClusterSet { Name = "Sim", Scenario = scenario },
                Tour = new Tour { Name = "Sim-1" },
                FirstFraction = rest,
                FirstFractionWeightCalculationType = WeightCalculationType.Behältergewicht1,
                Vehicle = new Vehicle { Name = "LKW", FirstCompartment = 20, NetLoad = 10000, EmptyWeight = 12000, MaxWeight = 22000 },
                Begin = new VehicleLocation { Name = "Hof", Position = new LatLon(48.0, 11.0) },
                End = new VehicleLocation { Name = "Hof", Position = new LatLon(48.0, 11.0) },
                DumpLocation = new DumpLocation { Name = "MVA", Position = new LatLon(48.0, 11.002) },
                DumpAtEnd = true,
                AvgSpeedApproach = 30, AvgSpeedCollection = 5, AvgSpeedConnection = 15, AvgSpeedDumpDriving = 30, AvgSpeedDump = 20, AvgSpeedReturn = 30
            };
            foreach (var i in new[] { 1, 2 })
            {
                var point = new CollectionPoint { Name = "cp" + i, Position = arc.Nodes[i].Position };
                var bin = CollectionVatHelper.Create("b" + i);
                bin.Fraction = rest;
                bin.Weight = 100;
                bin.Volume = 240;
                bin.ServiceInfos.Add(new BinServiceInfo { CollectionsPerYear = 52, ValidFrom = new DateTime(2020, 1, 1) });
                point.Vats.Add(bin);
                scenario.AddLink(point, arc, arc.Nodes[i]);
                cluster.Add(point);
            }
            route = new ArcRoute { Name = "Sim-1" };
            route.Add(arc, true);
            route.Add(arc.Reverse, false);
            cluster.Route = route;
            return cluster;
        }

        // The program's route simulation (ScenarioHelper.AnalyseClusterWithSimulation) drives the
        // cluster but its results go through TrackingMarker.CalculateMarkers, whose error dialog
        // (ExceptionXUI) needs WPF: under Mono only the checks before the drive are tested.

        [Fact]
        public void RouteCollectingTheClusterStreetsIsInStep()
        {
            var cluster = Cluster(out var route);

            new ClusterRouteSimulation(cluster) { Route = route }.CheckIfSynchronized();
        }

        [Theory]
        [InlineData(false, false, "nicht vollständig")]
        [InlineData(true, true, "nicht in der Tour")]
        public void RouteOutOfStepWithTheClusterIsRefused(bool collectOnStreet, bool collectOnReverse, string message)
        {
            var cluster = Cluster(out var route);
            route.Sections[0].Demand = collectOnStreet;
            route.Sections[1].Demand = collectOnReverse;

            var ex = Assert.Throws<Zalnetec.Library.ValidationException>(() => new ClusterRouteSimulation(cluster) { Route = route }.Execute(null));
            Assert.Contains(message, ex.Message);
        }

        [Fact]
        public void StreetCollectedFromBothSidesServesItsReverseToo()
        {
            var cluster = Cluster(out var route);
            var street = route.Sections[0].Arc;
            street.Type = ArcType.BothSides;
            cluster.Set.Scenario.AddLink(cluster.CollectionPoints.First(), street.Reverse, street.Reverse.Nodes[1]);

            new ClusterRouteSimulation(cluster) { Route = route }.CheckIfSynchronized();
        }

        [Fact]
        public void SimulationNeedsADumpLocation()
        {
            var cluster = Cluster(out var route);
            cluster.DumpLocation = null;

            var ex = Assert.Throws<Zalnetec.Library.ValidationException>(() => new ClusterRouteSimulation(cluster) { Route = route }.Execute(null));
            Assert.Contains("Entladestelle", ex.Message);
        }
    }
}
