using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using zalnetec.awm;
using zalnetec.awm.Algorithms.Networks;
using zalnetec.awm.ArcGis;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.RoadNetworks.Creation.OpenStreetMaps;
using zalnetec.awm.Transport.RoadNetworks.Creation.OSM;
using zalnetec.awm.Transport.RoadNetworks.Creation.RoadNetworkingMicroservice;
using zalnetec.awm.Transport.RoadNetworks.Validation;
using zalnetec.awm.Transport.RoadNetworks.Validation.Problems;
using zalnetec.Road_Network.Objects.Osm;

namespace awm.Tests
{
    [Collection("RoadNetworkServiceUrl")]
    public class TransportRoadNetworkTests
    {
        /// <summary>
        /// The road network manager's "import from OSM" menu: OSMRoadNetworkFactory.Create on the chosen file
        /// (nodes 1, 2, 3 going north-east and the given ways).
        /// </summary>
        private static RoadNetwork FromOsmFile(string ways) => new OSMRoadNetworkFactory().Create(OsmFile(ways), "Test");

        private static string OsmFile(string ways)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, @"<?xml version=""1.0""?><osm>
 <node id=""1"" lat=""48.0"" lon=""16.0""/><node id=""2"" lat=""48.001"" lon=""16.0""/><node id=""3"" lat=""48.002"" lon=""16.001""/>" + ways + "</osm>");
            return file;
        }

        /// <summary>A residential way 10 over the nodes 1, 2, 3 inside the area of the boundary relation 100.</summary>
        private const string StreetInRelation = @"<node id=""11"" lat=""47.99"" lon=""15.99""/><node id=""12"" lat=""47.99"" lon=""16.01""/><node id=""13"" lat=""48.01"" lon=""16.01""/><node id=""14"" lat=""48.01"" lon=""15.99""/>
 <way id=""10""><nd ref=""1""/><nd ref=""2""/><nd ref=""3""/><tag k=""highway"" v=""residential""/></way>
 <way id=""20""><nd ref=""11""/><nd ref=""12""/><nd ref=""13""/><nd ref=""14""/><nd ref=""11""/></way><relation id=""100""><member type=""way"" ref=""20""/></relation>";

        /// <summary>
        /// The Overpass window's generation: RNRoadNetworkFactory gets the ways of a boundary relation from the road
        /// network service (the stand-in at the RoadNetworkServiceUrl setting, on an OSM file); the validation window
        /// finds nothing to report on the two-way street it makes.
        /// </summary>
        [Fact]
        public async Task A_road_network_from_the_road_network_service_validates_without_problems()
        {
            var file = OsmFile(StreetInRelation);
            PlanningResources.Get();
            RoadNetwork network;
            using (var server = new RoadNetworkService.RoadNetworkServer(ConfigurationManager.AppSettings["RoadNetworkServiceUrl"] + "/", null, file))
            {
                server.Start();
                var settings = new OsmGenerateRoadNetworkDto { OsmRelationIds = { "100" }, StreetTypesToInclude = new OsmStreetTypes { Residential = true } };
                network = await new RNRoadNetworkFactory(new IntersectionController(Impl.Instance.Resources)).GenerateRoadNetwork(settings, 0.1);
            }

            var street = network.Single(arc => arc.Begin.Latitude == 48.0);
            Assert.Equal(new[] { street, street.Reverse }, network);
            Valid(new ComponentValidator(network, false));
            Valid(new MultiConnectivityValidator(network, false));
            Valid(new LoopsValidator(network, false));
            Valid(new OnewayValidator(network, false));
            Valid(new ReverseProblemValidator(network, false));
        }

        /// <summary>
        /// The OSM creation window with "Höhenangaben übernehmen": OsmRoadNetworkService gets the network of the relation
        /// from the road network service, whose GridPath is a 2 x 2 grid rising 100 m a thousandth of a degree north; without IncludeAltitude it has no heights.
        /// </summary>
        [Fact]
        public async Task The_road_network_service_gives_an_osm_network_the_heights_of_its_grid()
        {
            var grid = Path.GetTempFileName();
            File.WriteAllText(grid, "ncols 2\nnrows 2\nxllcenter 15.999\nyllcenter 47.999\ncellsize 0.004\n500 500\n100 100\n");
            var settings = new OsmGenerateRoadNetworkDto { OsmRelationIds = { "100" }, StreetTypesToInclude = new OsmStreetTypes { Residential = true }, IncludeAltitude = true };
            using (var server = new RoadNetworkService.RoadNetworkServer(ConfigurationManager.AppSettings["RoadNetworkServiceUrl"] + "/", null, OsmFile(StreetInRelation), grid))
            {
                server.Start();
                var network = await new OsmRoadNetworkService().GetOsmRoadNetwork(settings);

                Assert.Equal(new[] { 200.0, 400.0 }, network.Intersections.Select(intersection => Math.Round(intersection.Altitude.Value, 6)));
                Assert.All(network.Arcs, arc => Assert.Equal(new[] { 200.0, 300.0, 400.0 }, arc.Nodes.Select(node => Math.Round(node.Altitude.Value, 6)).OrderBy(altitude => altitude)));
                settings.IncludeAltitude = false;
                Assert.All((await new OsmRoadNetworkService().GetOsmRoadNetwork(settings)).Intersections, intersection => Assert.Null(intersection.Altitude));
            }
        }

        private static void Valid<T>(AbstractRoadNetworkValidator<T> validator) where T : AbstractRoadNetworkValidationProblem
        {
            validator.Validate();
            Assert.Empty(validator.Problems);
        }

        [Fact]
        public void An_osm_file_becomes_a_road_network_of_its_drivable_ways()
        {
            var network = FromOsmFile(@"<way id=""10""><nd ref=""1""/><nd ref=""2""/><nd ref=""3""/><tag k=""highway"" v=""residential""/></way>
 <way id=""11""><nd ref=""3""/><nd ref=""1""/><tag k=""highway"" v=""footway""/></way>");

            Assert.Equal("Test", network.Name);
            var arc = Assert.Single(network);
            Assert.Equal(48.0, arc.Begin.Latitude, 5);
            Assert.Equal(16.001, arc.End.Longitude, 5);
            Assert.Equal(48.001, Assert.Single(arc.Nodes).Latitude, 5);
        }

        [Fact]
        public void A_closed_way_becomes_an_arc_that_ends_where_it_begins()
        {
            var arc = Assert.Single(FromOsmFile(@"<way id=""10""><nd ref=""1""/><nd ref=""2""/><nd ref=""3""/><nd ref=""1""/><tag k=""highway"" v=""residential""/></way>"));

            Assert.Equal(2, arc.Nodes.Count);
            Assert.Equal((arc.Begin.Latitude, arc.Begin.Longitude), (arc.End.Latitude, arc.End.Longitude));
        }

        [Theory]
        [InlineData(@"<tag k=""highway"" v=""primary""/>", true)]
        [InlineData(@"<tag k=""highway"" v=""track""/>", false)]
        [InlineData(@"<tag k=""highway"" v=""primary""/><tag k=""building"" v=""yes""/>", false)]
        [InlineData(@"<tag k=""highway"" v=""primary""/><tag k=""area"" v=""yes""/>", false)]
        [InlineData(@"<tag k=""name"" v=""Ring""/>", false)]
        public void Only_ways_with_a_drivable_highway_tag_are_kept(string tags, bool kept)
        {
            var document = new System.Xml.XmlDocument();
            document.LoadXml(@"<?xml version=""1.0""?><osm><node id=""1"" lat=""48"" lon=""16""/><node id=""2"" lat=""48.1"" lon=""16""/>" +
                @"<way id=""10""><nd ref=""1""/><nd ref=""2""/><tag k=""oneway"" v=""yes""/>" + tags + "</way></osm>");

            var data = new OSMParser().Parse(document);

            Assert.Equal(kept, data.Ways.Count == 1);
            Assert.True(!kept || data.Ways[0].Oneway);
        }

        /// <summary>An OSM file without an XML declaration, or with a comment after it, is read like any other.</summary>
        [Theory]
        [InlineData("")]
        [InlineData(@"<?xml version=""1.0""?><!-- export -->")]
        public void An_osm_file_is_read_whatever_comes_before_its_root(string prolog)
        {
            var document = new System.Xml.XmlDocument();
            document.LoadXml(prolog + @"<osm><node id=""1"" lat=""48"" lon=""16""/><node id=""2"" lat=""48.1"" lon=""16""/>" +
                @"<way id=""10""><nd ref=""1""/><nd ref=""2""/><tag k=""highway"" v=""primary""/></way></osm>");

            Assert.Single(new OSMParser().Parse(document).Ways);
        }

        /// <summary>The shortest path of a network is searched again after one of its arcs is disabled.</summary>
        [Fact]
        public void A_disabled_arc_is_no_longer_routed_over()
        {
            var a = new Intersection { Latitude = 48.0, Longitude = 16.0 };
            var b = new Intersection { Latitude = 48.001, Longitude = 16.0 };
            var arc = new Arc { Begin = a, End = b };
            var network = new RoadNetwork { Name = "rn" };
            network.Add(arc);
            var routing = zalnetec.awm.Algorithms.Routing.Asterisk.Instance(network);
            Assert.Equal(new[] { arc }, routing.Get(a, b));

            arc.IsDisabled = true;

            Assert.Throws<zalnetec.awm.Algorithms.Routing.PathNotFoundException>(() => routing.Get(a, b));
        }

        /// <summary>The arc tool's delete (RoadNetwork.Remove) of a turning loop that connects to itself.</summary>
        [Fact]
        public void A_loop_arc_connected_to_itself_can_be_removed()
        {
            var a = new Intersection { Latitude = 48.0, Longitude = 16.0 };
            var loop = new Arc { Begin = a, End = a };
            loop.AddConnection(loop, new ArcConnectionAttribute());
            var network = new RoadNetwork { Name = "rn" };
            network.Add(loop);

            Assert.True(network.Remove(loop));
            Assert.Empty(network);
            Assert.Empty(loop.Connections);
        }

        /// <summary>
        /// The validation window checks the components first and runs the other validators only on one component.
        /// </summary>
        [Fact]
        public void Validation_reports_a_network_that_falls_into_components()
        {
            var a = new Intersection { Latitude = 48.0, Longitude = 16.0 };
            var b = new Intersection { Latitude = 48.0, Longitude = 16.001 };
            var network = new RoadNetwork { Name = "rn" };
            network.Add(new Arc { Begin = a, End = b, Type = ArcType.BothSides, IsOneway = true });

            var validator = new ComponentValidator(network, false);
            validator.Validate();

            Assert.Equal(2, validator.Problems.Count());
            Assert.Single(validator.Problems.First().Arcs);
        }

        [Fact]
        public void Validators_report_loops_duplicate_connections_and_oneway_mismatches()
        {
            var a = new Intersection { Latitude = 48.0, Longitude = 16.0 };
            var b = new Intersection { Latitude = 48.0, Longitude = 16.001 };
            var loop = new Arc { Begin = a, End = a };
            var first = new Arc { Begin = a, End = b };
            var duplicate = new Arc { Begin = a, End = b };
            var back = new Arc { Begin = b, End = a, Type = ArcType.BothSides, IsOneway = true };
            first.Reverse = back;
            back.Reverse = first;
            var network = new RoadNetwork { Name = "rn" };
            network.AddWithoutReverse(loop);
            network.AddWithoutReverse(first);
            network.AddWithoutReverse(duplicate);
            network.AddWithoutReverse(back);

            var loops = new LoopsValidator(network, false);
            var multi = new MultiConnectivityValidator(network, false);
            var oneway = new OnewayValidator(network, false);
            loops.Validate();
            multi.Validate();
            oneway.Validate();

            Assert.Same(loop, Assert.Single(loops.Problems).Arc);
            var problem = Assert.Single(multi.Problems);
            Assert.Equal(new[] { first, duplicate }, new[] { problem.FirstArc, problem.DuplicateArc }.OrderBy(x => x == duplicate));
            Assert.True(new[] { loop, duplicate, back }.ToHashSet().SetEquals(oneway.Problems.Select(p => p.Arc)));
        }

        /// <summary>
        /// The road network info window's dead ends: a two-way street of three arcs from its tip to a junction of
        /// a triangle is one dead end up to the junction.
        /// </summary>
        [Fact]
        public void A_two_way_dead_end_is_followed_up_to_its_junction()
        {
            Intersection At(double lon) => new Intersection { Latitude = 48.0, Longitude = lon };
            var (tip, a, b, junction, x, y) = (At(16.0), At(16.001), At(16.002), At(16.003), At(16.004), At(16.005));
            var network = new RoadNetwork { Name = "rn" };
            Arc TwoWay(Intersection from, Intersection to)
            {
                var arc = new Arc { Begin = from, End = to };
                arc.Reverse = new Arc { Begin = to, End = from, Reverse = arc };
                network.Add(arc);
                return arc;
            }
            var street = new[] { TwoWay(tip, a), TwoWay(a, b), TwoWay(b, junction) };
            TwoWay(junction, x); TwoWay(x, y); TwoWay(y, junction);

            var deadEnd = Assert.Single(new DeadEndLocator().GetDeadEnds(network));

            Assert.True(street.Concat(street.Select(arc => arc.Reverse)).ToHashSet().SetEquals(deadEnd));
            Assert.Same(junction, deadEnd.Last().Begin);
        }

        /// <summary>
        /// The arc tools (RouteToolArcGis, EditArcToolArcGis, ...) take the arc nearest a click within ClickRadius
        /// metres: an arc from 48.0/16.0 to 48.0/16.001 and a click the given metres south of its middle.
        /// </summary>
        [Theory]
        [InlineData(25, 20, true)]
        [InlineData(25, 60, false)]
        [InlineData(100, 60, true)]
        public void A_click_takes_the_nearest_arc_only_within_the_click_radius(int clickRadius, int metresAway, bool found)
        {
            var arc = new Arc { Begin = new Intersection { Latitude = 48.0, Longitude = 16.0 }, End = new Intersection { Latitude = 48.0, Longitude = 16.001 } };
            var click = new MapPoint(16.0005, 48.0 - metresAway / 111195.0);

            Assert.Equal(found, ArcGisHelper.GetNearestLine(click, new List<Arc> { arc }, clickRadius).Element == arc);
        }

        /// <summary>
        /// The region manager's OSM import (OSMRelationImporter.ReadArea) on a relation of the ways 1-2, 2-3 and 3-4 along
        /// the nodes going north, listed from the middle: one outline that runs from one end to the other.
        /// </summary>
        [Theory]
        [InlineData("20,10")]
        [InlineData("20,30,10")]
        public void A_relation_listed_from_the_middle_becomes_one_unbroken_outline(string members)
        {
            var file = OsmFile(@"<node id=""4"" lat=""48.003"" lon=""16.002""/>
 <way id=""10""><nd ref=""1""/><nd ref=""2""/></way><way id=""20""><nd ref=""2""/><nd ref=""3""/></way><way id=""30""><nd ref=""3""/><nd ref=""4""/></way>
 <relation id=""100"">" + string.Concat(members.Split(',').Select(id => @"<member type=""way"" ref=""" + id + @"""/>")) + "</relation>");

            var region = Assert.Single(new zalnetec.awm.Gis.OpenStreetMaps.OSMRelationImporter().ReadArea(file));

            var lats = region.GetCoordinates().Select(position => position.Lat).ToList();
            Assert.True(lats.SequenceEqual(lats.OrderBy(lat => lat)) || lats.SequenceEqual(lats.OrderByDescending(lat => lat)), string.Join(" ", lats));
        }
    }
}
