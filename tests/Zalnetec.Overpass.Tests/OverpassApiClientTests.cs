using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using OverpassService;
using Xunit;

namespace Zalnetec.Overpass.Tests
{
    public sealed class OverpassApiClientTests : IDisposable
    {
        private readonly OverpassServer _server = new OverpassServer(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "streets.osm")));
        private readonly OverpassApiClient _client;

        public OverpassApiClientTests()
        {
            _server.Start();
            _client = new OverpassApiClient(new HttpClient { BaseAddress = _server.Url });
        }

        public void Dispose() => _server.Dispose();

        [Fact]
        public async Task QueriedWaysGiveTheirIntersections()
        {
            var result = await _client.GetQueryResult<OverpassApiQueryResult>(
                "[out:json][timeout:25];\nway[\"highway\"~\"residential|service\"](48.0,11.0,49.0,12.0);\nout geom;");

            Assert.Equal(new ulong[] { 10, 11, 12 }, result.Elements.Select(e => e.Id));
            Assert.Equal("yes", result.Elements[1].Tags["oneway"]);
            Assert.Equal(48.1m, result.Elements[0].NodeCoordinates[2].Latitude);

            var intersections = OverpassIntersectionFinder.FindIntersections(result.Elements);

            Assert.Equal(new ulong[] { 1, 2, 3, 5, 6 }, intersections.Keys.OrderBy(id => id));
            Assert.Equal(11.501m, intersections[2].Longitude);
        }

        [Fact]
        public async Task FailingServiceGivesClientException()
        {
            var exception = await Assert.ThrowsAsync<OverpassApiClientException>(() => _client.GetQueryResult<OverpassApiQueryResult>("way[highway](48.0,11.0);out geom;"));

            Assert.Contains("parse error", exception.InnerException.Message);
            _server.Dispose();
            await Assert.ThrowsAsync<OverpassApiClientException>(() => _client.GetQueryResult<OverpassApiQueryResult>("way;out;"));
        }
    }
}
