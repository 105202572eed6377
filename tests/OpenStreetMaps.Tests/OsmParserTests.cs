using System;
using System.IO;
using System.Linq;
using OpenStreetMaps.Model;
using OpenStreetMaps.Services;
using Xunit;

namespace OpenStreetMaps.Tests
{
    public class OsmParserTests
    {
        [Fact]
        public void FileParsesIntoNodesWaysAndRelations()
        {
            var root = new OsmParser().Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "region.osm")), new OsmRequest("awm-tests"));

            Assert.Equal(new long[] { 1, 2, 3, 4 }, root.Nodes.Select(n => n.Id));
            Assert.Equal(48.2, root.Nodes[2].Lat);
            Assert.Equal(new long[] { 1, 4, 3 }, root.Ways[1].Nodes.Select(n => n.Id));
            Assert.Same(root.Nodes[0], root.Ways[1].Nodes[0]);
            var relation = root.Relations.Single();
            Assert.Equal(new long[] { 11, 10 }, relation.Ways.Select(w => w.Id));
            Assert.Equal(new[] { "name=Testdorf", "boundary=" }, relation.Tags.Select(t => t.Key + "=" + t.Value));
        }

        [Fact]
        public void ElementsAreEqualByIdAlone()
        {
            var comparer = new OsmEqualityComparer();
            OsmElement[] elements = { new Node { Id = 3, Lat = 1 }, new Node { Id = 3, Lat = 2 }, new Relation { Id = 3 }, new Way { Id = 4 } };

            Assert.Equal(new long[] { 3, 4 }, elements.Distinct(comparer).Select(e => e.Id));
            Assert.False(comparer.Equals(elements[0], elements[3]));
        }
    }
}
