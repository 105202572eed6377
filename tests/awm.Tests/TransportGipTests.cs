using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zalnetec.Gip.Models;
using Zalnetec.Gip.Tests;
using zalnetec.awm;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.RoadNetworks.Creation.GIP;
using zalnetec.awm.Transport.RoadNetworks.Creation.GIP2;
using zalnetec.awm.Transport.RoadNetworks.Creation.GIP2.Models;
using zalnetec.Road_Network.Objects;
using zalnetec.Road_Network.Objects.Gip;
using Zennetia.SyraLor;

namespace awm.Tests
{
    /// <summary>
    /// The GIP window: GipRoadNetworkService downloads the network from the road network service (the loopback
    /// stand-in serving a small GIP data set, at the RoadNetworkServiceUrl setting) and imports it.
    /// </summary>
    [Collection("RoadNetworkServiceUrl")]
    public class TransportGipTests
    {
        /// <summary>
        /// Runs the body against the stand-in serving the data set at the RoadNetworkServiceUrl setting. The import
        /// registers intersections and the new network with Impl.Instance.Resources (PlanningResources: one in memory).
        /// </summary>
        private static async Task WithService(string gipDataSet, Func<GipRoadNetworkService, Task> body)
        {
            PlanningResources.Get();
            using (var server = new RoadNetworkService.RoadNetworkServer(ConfigurationManager.AppSettings["RoadNetworkServiceUrl"] + "/", gipDataSet))
            {
                server.Start();
                await body(new GipRoadNetworkService());
            }
        }

        private static GenerateRoadNetworkViaGipModel Model(params int[] functionalClasses) =>
            new GenerateRoadNetworkViaGipModel { Filter = new GipFilter { FunctionalRoadClassAllowList = functionalClasses.ToList() }, Settings = new PostProcessingSettings() };

        /// <summary>
        /// For cars (interest bit 2): L1, open both ways, comes with its reverse, L2 is a one-way street for cars.
        /// </summary>
        [Fact]
        public Task A_gip_data_set_from_the_road_network_service_becomes_a_road_network() => WithService(GipTestDataSet.Create(), async service =>
        {
            var mappings = new[] { Mapping("1", ArcType.BothSides), Mapping("2", ArcType.RightSide) };
            var model = Model(1, 2);
            model.Filter.InterestBitIndexAllowList.Add(2);

            var gipRoadNetwork = await service.GetGipRoadNetwork(model);
            service.ImportRoadNetwork(gipRoadNetwork, null, new ImportFromGipModel { Mappings = mappings, RoadNetworkName = "GIP 1" });

            var network = Impl.Instance.Resources.GetAll<RoadNetwork>().Single(n => n.Name == "GIP 1");
            var arcs = network.OrderBy(arc => arc.ExternalId, StringComparer.Ordinal).ToList();
            Assert.Equal(new[] { "#-L1@gip2;", "#L1@gip2;", "#L2@gip2;" }, arcs.Select(arc => arc.ExternalId));
            Assert.Equal(("Hauptstraße", "Wien 1", ArcType.BothSides, false), (arcs[1].Address.Street, arcs[1].Address.City, arcs[1].Type, arcs[1].IsOneway));
            Assert.Equal((arcs[1].End, arcs[1].Begin, arcs[0]), (arcs[0].Begin, arcs[0].End, arcs[1].Reverse));
            Assert.Equal((ArcType.BothSides, true, false), (arcs[2].Type, arcs[2].IsOneway, arcs[2].Reverse != null));
            Assert.Same(arcs[1].End, arcs[2].Begin);
        });

        /// <summary>
        /// The comparison an update rests on (GetChanges, as ImportRoadNetwork calls it with the earlier GIP arcs by
        /// id): arcs the download lacks are removed, only changed ones are saved, a class without a mapping gives
        /// RightSide. (ImportRoadNetwork itself reads the scenarios of an existing network from the database.)
        /// </summary>
        [Fact]
        public Task Updating_from_gip_saves_only_changed_arcs_and_removes_missing_ones() => WithService(GipTestDataSet.Create(), async service =>
        {
            var classOne = new[] { Mapping("1", ArcType.BothSides) };
            service.ImportRoadNetwork(await service.GetGipRoadNetwork(Model()), null, new ImportFromGipModel { Mappings = classOne, RoadNetworkName = "GIP 2" });
            var importService = new RoadNetworkImportFromGipService();
            var existing = Impl.Instance.Resources.GetAll<RoadNetwork>().Single(n => n.Name == "GIP 2")
                .ToDictionary(arc => Zalnetec.Utils.ExternalIds.ExternalIdHelperService.GetExternalId(arc.ExternalId, importService.ExternalIdPostfix));
            var download = await service.GetGipRoadNetwork(Model(1));
            var arcs = download.Arcs.ToDictionary(arc => arc.Id);
            var intersections = download.Intersections.ToDictionary(intersection => intersection.Id);

            var unchanged = importService.GetChanges(new ImportFromGipModel { Mappings = classOne }, arcs, intersections, existing);
            var unmapped = importService.GetChanges(new ImportFromGipModel { Mappings = new FunctionalClassToArcTypeMapping[0] }, arcs, intersections, existing);

            Assert.Equal((0, 0), (unchanged.ArcsToSave.Count, unchanged.CreatedIntersections.Count));
            Assert.Same(existing["L2"], Assert.Single(unchanged.RemovedArcs));
            Assert.Equal(new[] { existing["L1"], existing["L3"] }, unmapped.ArcsToSave.OrderBy(arc => arc.ExternalId));
            Assert.All(unmapped.ArcsToSave, arc => Assert.Equal(ArcType.RightSide, arc.Type));
        });

        [Fact]
        public Task A_failing_road_network_service_is_reported() => WithService(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "no-gip-" + Guid.NewGuid()), async service =>
        {
            var exception = await Assert.ThrowsAsync<Exception>(() => service.GetGipRoadNetwork(Model()));

            Assert.StartsWith("Fehler beim Abrufen des GIP-Streckennetz", exception.Message);
        });

        /// <summary>The GIP import window: GipRoadNetworkFactory.Convert on the read file, with the chosen filter region.</summary>
        private static RoadNetwork FromGipFile(GeographicRegion region, out List<GipFeature> usedFeatures, params GipFeature[] features)
        {
            PlanningResources.Get();
            return new GipRoadNetworkFactory(Impl.Instance.Resources) { Name = "GIP-Datei " + features[0].Id }.Convert(new GipRoadNetworkModel { Features = features.ToList() }, region, out usedFeatures);
        }

        private static GipFeature Feature(string id, string defval, double lat) => new GipFeature
        {
            Id = id,
            Geometry = new GipGeometry { Coordinates = new List<List<List<double>>> { new List<List<double>> { new List<double> { 14.5, lat }, new List<double> { 14.5, lat + 0.001 }, new List<double> { 14.501, lat + 0.002 } } } },
            Properties = new GipGeometryProperties { DEFVAL_NAME = defval, TYPE_NAME = "Erlaubt", DIRECTION = 2, EDGE_NAME = "Gasse " + id }
        };

        [Fact]
        public void Only_gip_features_that_become_arcs_are_listed_as_used()
        {
            var region = new GeographicRegion();
            region.Add(new[] { new LatLon(47.49, 14.49), new LatLon(47.51, 14.49), new LatLon(47.51, 14.51), new LatLon(47.49, 14.51) });
            var street = Feature("1", "Motorisierter Straßenverkehr", 47.5);

            FromGipFile(region, out var used, street, Feature("2", "Fußgänger", 47.503), Feature("3", "Motorisierter Straßenverkehr", 47.6));

            Assert.Same(street, Assert.Single(used));
        }

        [Fact]
        public void A_gip_import_without_filter_region_keeps_every_street()
        {
            var network = FromGipFile(null, out _, Feature("4", "Motorisierter Straßenverkehr", 47.7));

            var street = Assert.Single(network, arc => arc.ExternalId == "4");
            Assert.Equal(new[] { street, street.Reverse }, network);
        }

        private static FunctionalClassToArcTypeMapping Mapping(string functionalClass, ArcType type) =>
            new FunctionalClassToArcTypeMapping(new LookupTableEntry { Key = functionalClass, Value = "FRC " + functionalClass }) { Selected = true, Type = type };
    }
}
