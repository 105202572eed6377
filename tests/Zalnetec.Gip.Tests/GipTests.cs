using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zalnetec.Gip.Models;
using Zalnetec.Gip.Validation;
using zalnetec.Road_Network.Objects.Gip;

namespace Zalnetec.Gip.Tests
{
    public class GipTests
    {
        [Fact]
        public async Task GipService_reads_the_filtered_network_with_nodes_names_and_cities()
        {
            var directory = GipTestDataSet.Create();
            using (var repository = new GipDataSetRepository(directory))
            {
                var service = new GipService(repository, new LookupTableRepository(directory));

                var network = await service.GetGipNetwork(new GipFilter { FunctionalRoadClassAllowList = { 1 } });

                Assert.Equal(new[] { "L1", "L3" }, network.Links.Select(link => link.ObjectId));
                Assert.Equal(new[] { "N1", "N2", "N3", "N4" }, network.Nodes.Select(node => node.ObjectId).OrderBy(id => id));
                var l1 = network.Links[0];
                Assert.Equal(new[] { "Hauptstraße" }, l1.StreetNames);
                Assert.Equal("Wien 1", l1.City);
                Assert.Equal(4, l1.AccessTow);
                Assert.Equal(new[] { 16.0, 16.1 }, l1.Coordinates.Select(c => c.X));
                Assert.Equal(48.0, l1.Coordinates[1].Y);
                Assert.Null(network.Links[1].StreetNames);
                Assert.Equal("Wien 2", network.Links[1].City);
                Assert.Equal(16.2, network.Nodes.Single(node => node.ObjectId == "N4").Coordinate.X);
                Assert.Equal(new DateTime(2024, 2, 1), service.GetGipVersion().Timestamp);
            }
        }

        [Theory]
        [InlineData(new int[0], new int[0], new int[0], null, "L1,L2,L3")]
        [InlineData(new[] { 6 }, new int[0], new[] { 1 }, null, "L1,L2")]
        [InlineData(new int[0], new[] { 2 }, new int[0], null, "L1,L2")]
        [InlineData(new int[0], new[] { 0, 7 }, new int[0], null, "L3")]
        [InlineData(new int[0], new int[0], new int[0], "90002", "L3")]
        public void Links_are_filtered_by_state_interest_bits_subnet_and_region(int[] states, int[] interestBits, int[] subnets, string regionalCode, string expected)
        {
            var filter = new GipFilter
            {
                ConstructionStatusAllowList = states.ToList(),
                InterestBitIndexAllowList = interestBits.ToList(),
                SubnetIdAllowList = subnets.ToList(),
                RegionalCodeAllowList = regionalCode == null ? new List<string>() : new List<string> { regionalCode }
            };
            using (var repository = new GipDataSetRepository(GipTestDataSet.Create()))
            {
                Assert.Equal(expected, string.Join(",", repository.GetDataSetLinks(filter).Select(link => link.ObjectId)));
            }
        }

        [Fact]
        public void A_query_over_the_link_limit_is_refused()
        {
            using (var repository = new GipDataSetRepository(GipTestDataSet.Create(), 2))
            {
                var exception = Assert.Throws<Exception>(() => repository.GetDataSetLinks(new GipFilter()).ToList());
                Assert.Contains("Abgefragt: 3", exception.Message);
            }
        }

        [Fact]
        public void A_data_set_without_the_node_layer_is_refused()
        {
            using (var repository = new GipDataSetRepository(GipTestDataSet.Create(withNodeLayer: false)))
            {
                var exception = Assert.Throws<GipDataSetValidationException>(() => repository.GetDataSetLinks(new GipFilter()));
                Assert.Contains("NODE", exception.Message);
            }
        }

        [Theory]
        [InlineData(LookupTableName.REGIONAL_CODE, "90001=Wien 1;90002=Wien 2")]
        [InlineData(LookupTableName.INTREST_BIT, "0=Fußgänger;1=Radfahrer;2=PKW;3=Bus;4=Eisenbahn;5=Straßenbahn;6=U-Bahn;7=Schiff")]
        public async Task Lookup_tables_are_read_from_the_csv_or_built_in(LookupTableName table, string expected)
        {
            var entries = new List<string>();
            await foreach (var entry in new LookupTableRepository(GipTestDataSet.Create()).GetLookupTable(table))
            {
                entries.Add(entry.Key + "=" + entry.Value);
            }

            Assert.Equal(expected, string.Join(";", entries));
        }
    }
}
