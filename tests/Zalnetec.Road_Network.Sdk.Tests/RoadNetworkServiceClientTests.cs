using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zalnetec.Gip.Models;
using Zalnetec.Gip.Tests;
using Zalnetec.Road_Network.Sdk.Models;
using zalnetec.Road_Network.Objects.Gip;

namespace Zalnetec.Road_Network.Sdk.Tests
{
    public class RoadNetworkServiceClientTests
    {
        /// <summary>
        /// Host of the loopback road network service stand-in; a free port is taken on it.
        /// </summary>
        private static readonly string Host = Environment.GetEnvironmentVariable("ROAD_NETWORK_SERVICE_HOST") ?? "127.0.0.1";

        [Fact]
        public async Task Gip_road_network_and_lookup_table_come_from_the_service()
        {
            var port = FreePort();
            using (var server = new RoadNetworkService.RoadNetworkServer($"http://{Host}:{port}/api/", GipTestDataSet.Create()))
            {
                server.Start();
                var client = CreateClient(new HttpClient(), $"http://{Host}:{port}/api");
                var model = new GenerateRoadNetworkViaGipModel { Filter = new GipFilter { InterestBitIndexAllowList = { 2 } } };

                var network = await client.GetGipRoadNetwork(model, CancellationToken.None);
                var table = await client.GetGipLookupTables(LookupTableName.REGIONAL_CODE, CancellationToken.None);

                Assert.True(network.IsSuccess, network.ErrorData as string);
                Assert.Equal("V_1_10", network.Data.Version);
                Assert.Equal(new[] { "L1", "-L1", "L2" }, network.Data.Arcs.Select(a => a.Id));
                var arc = network.Data.Arcs[0];
                Assert.Equal(("L1", "Hauptstraße", "Wien 1", "N1", "N2"), (arc.Id, arc.Street, arc.City, arc.StartIntersectionId, arc.EndIntersectionId));
                Assert.Equal(new[] { 16.0, 16.1 }, arc.Nodes.Select(node => node.Longitude));
                Assert.Equal(new[] { "N1", "N2", "N3" }, network.Data.Intersections.Select(intersection => intersection.Id).OrderBy(id => id));
                Assert.True(table.IsSuccess);
                Assert.Equal(new[] { "Wien 1", "Wien 2" }, table.Data.Select(entry => entry.Value));
            }
        }

        [Theory]
        [InlineData(HttpStatusCode.InternalServerError, "kaputt", ResultMessageKeyEnum.roadnetwork_gip_lookup_tables_unknown_error, "kaputt")]
        [InlineData(HttpStatusCode.OK, "[{\"Key\":", ResultMessageKeyEnum.roadnetwork_gip_lookup_tables_deserialization_error, null)]
        public async Task Failed_answers_become_error_keys(HttpStatusCode status, string body, ResultMessageKeyEnum expected, string expectedData)
        {
            var client = CreateClient(new HttpClient(new AnsweringHandler(status, body)), "http://roadnetwork.test/api");

            var result = await client.GetGipLookupTables(LookupTableName.SUBNET, CancellationToken.None);

            Assert.False(result.IsSuccess);
            Assert.Equal(expected, result.ResultMessage);
            if (expectedData != null)
            {
                Assert.Equal(expectedData, result.ErrorData);
            }
        }

        [Fact]
        public async Task An_unreachable_service_gives_the_request_error_key()
        {
            var port = FreePort();
            var client = CreateClient(new HttpClient(), $"http://{Host}:{port}/api");

            var result = await client.GetMunichLaneModelCategories(CancellationToken.None);

            Assert.Equal(ResultMessageKeyEnum.roadnetwork_munich_lane_model_categories_request_error, result.ResultMessage);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Parse(Host), 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static RoadNetworkServiceClient CreateClient(HttpClient httpClient, string baseUrl)
        {
            return new RoadNetworkServiceClient(
                new RoadNetworkConfiguration { RoadNetworkWebServiceBaseUrl = new Uri(baseUrl), RoadNetworkApiKey = "test" },
                httpClient);
        }

        private sealed class AnsweringHandler : HttpMessageHandler
        {
            private readonly HttpStatusCode _status;
            private readonly string _body;

            public AnsweringHandler(HttpStatusCode status, string body)
            {
                _status = status;
                _body = body;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                return Task.FromResult(new HttpResponseMessage(_status) { Content = new StringContent(_body) });
            }
        }
    }
}
