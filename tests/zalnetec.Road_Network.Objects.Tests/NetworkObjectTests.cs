using System.Linq;
using Newtonsoft.Json;
using Xunit;
using zalnetec.Road_Network.Objects.Gip;
using zalnetec.Road_Network.Objects.MunichLaneModel;
using zalnetec.Road_Network.Objects.Osm;

namespace zalnetec.Road_Network.Objects.Tests
{
    public class NetworkObjectTests
    {
        private const string Network = @"{
  ""Version"": ""2304"",
  ""Intersections"": [ { ""Id"": ""i1"", ""Latitude"": 48.1, ""Longitude"": 11.5, ""Altitude"": 520.5 }, { ""Id"": ""i2"", ""Latitude"": 48.2, ""Longitude"": 11.6 } ],
  ""Arcs"": [ {
    ""Id"": ""a1"", ""Street"": ""Hauptstraße"", ""IsOneway"": true, ""StartIntersectionId"": ""i1"", ""EndIntersectionId"": ""i2"",
    ""StreetType"": ""Residential"", ""IsBridgeOrTunnel"": 3, ""FunctionalRoadClass"": 4, ""SubnetId"": 7, ""LaneModelCategory"": ""Fahrbahn"",
    ""Nodes"": [ { ""Latitude"": 48.15, ""Longitude"": 11.55, ""Ordering"": 0, ""ArcId"": ""a1"", ""Id"": ""n1"" } ] } ]
}";

        [Fact]
        public void ServiceNetworksReadIntoTheirArcTypes()
        {
            var osm = JsonConvert.DeserializeObject<OsmRoadNetwork>(Network);
            var gip = JsonConvert.DeserializeObject<GipRoadNetwork>(Network);
            var lane = JsonConvert.DeserializeObject<MunichLaneModelRoadNetwork>(Network);

            Assert.Equal(520.5, osm.Intersections[0].Altitude);
            Assert.Null(osm.Intersections[1].Altitude);
            Assert.Equal(OsmStreetTypesEnum.Residential, osm.Arcs[0].StreetType);
            Assert.True(osm.Arcs[0].IsBridgeOrTunnel.HasFlag(BridgeOrTunnel.Tunnel));
            Assert.Null(osm.Arcs[0].Nodes.Single().Id);
            Assert.Equal("2304", gip.Version);
            Assert.Equal(7, gip.Arcs[0].SubnetId);
            Assert.Equal("Fahrbahn", lane.Arcs[0].LaneModelCategory);
            Assert.Equal(BridgeOrTunnel.Both, lane.Arcs[0].IsBridgeOrTunnel);
        }

        [Fact]
        public void RequestsCarryDefaultsAndSkipLinkedObjects()
        {
            var request = JsonConvert.SerializeObject(new OsmGenerateRoadNetworkDto { RoadSize = 7, OsmRelationIds = { "62428" } });
            var arc = JsonConvert.SerializeObject(new OsmArc { StartIntersection = new Intersection(), Nodes = { new Node { Id = "n1" } } });

            Assert.Contains("\"ShiftNodes\":true", request);
            Assert.Contains("\"StreetTypesToInclude\":{\"Motorway\":true", request);
            Assert.Contains("\"OsmRelationIds\":[\"62428\"]", request);
            Assert.DoesNotContain("StartIntersection\"", arc);
            Assert.DoesNotContain("n1", arc);
        }
    }
}
