using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using zalnetec.awm;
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
        // street (the second to its reverse if asked), start and end at its west end, the dump at its
        // east end, a route collecting on the street and driving back on its reverse.
        internal static Cluster Cluster(out ArcRoute route, bool secondOnReverse = false)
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
                var street = secondOnReverse && i == 2 ? arc.Reverse : arc;
                scenario.AddLink(point, street, street.Nodes[i]);
                cluster.Add(point);
            }
            route = new ArcRoute { Name = "Sim-1" };
            route.Add(arc, true);
            route.Add(arc.Reverse, secondOnReverse);
            cluster.Route = route;
            return cluster;
        }

        // The program's route simulation (ScenarioHelper.AnalyseClusterWithSimulation) drives the
        // cluster and then prepares its results through TrackingMarker.CalculateMarkers, whose error
        // dialog (ExceptionXUI) needs WPF: under Mono the run stops there, after the drive, so the
        // drive is read from the dumps it announces.
        private static List<string> Dumps(ClusterRouteSimulation simulation)
        {
            var dumps = new List<string>();
            simulation.MessageAnnounced += (sender, message) => { if (message.StartsWith("Entleerung")) dumps.Add(message); };
            var error = Record.Exception(() => simulation.Execute(null));
            Assert.True(error == null || error.Message.Contains("PresentationFramework"), error?.ToString());
            return dumps;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NewClusterDumpsOnlyWhenFull(bool bothSides)
        {
            // Full means at the new cluster's loading percentage of the vehicle's net load.
            var cluster = Cluster(out var route, !bothSides);
            if (bothSides)
            {
                // A street collected from both sides serves its reverse too.
                route.Sections[0].Arc.Type = ArcType.BothSides;
                cluster.Set.Scenario.AddLink(cluster.CollectionPoints.First(), route.Sections[1].Arc, route.Sections[1].Arc.Nodes[1]);
            }

            var dumps = Dumps(new ClusterRouteSimulation(cluster) { Route = route });

            Assert.Equal(new[] { "Entleerung: 200 kg, 0 kg" }, dumps);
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
        public void SimulationNeedsADumpLocation()
        {
            var cluster = Cluster(out var route);
            cluster.DumpLocation = null;

            var ex = Assert.Throws<Zalnetec.Library.ValidationException>(() => new ClusterRouteSimulation(cluster) { Route = route }.Execute(null));
            Assert.Contains("Entladestelle", ex.Message);
        }

        /// <summary>TourManagementXUI's export (a TourSerializer made without arguments), read back by the same kind of serializer.</summary>
        [Fact]
        public void AnExportedTourListReadsBackWithItsStart()
        {
            PlanningResources.Get();
            var yard = new VehicleLocation { Name = "Hof-Export", Position = new LatLon(48.0, 11.0) };
            Impl.Instance.Resources.Add(yard);
            var file = System.IO.Path.GetTempFileName() + ".csv";
            new TourSerializer().Write(file, new[] { new Tour { Name = "Mo-1", Begin = yard } });

            var tour = Assert.Single(new TourSerializer().Read(file));

            Assert.Same(yard, tour.Begin);
        }
    }
}
