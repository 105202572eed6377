using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Xunit;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Xml;

namespace Zalnetec.Library.Tests
{
    public class DataTests
    {
        [Fact]
        public void IdCacheKeepsFirstItemPerIdAndReportsRemovals()
        {
            var cache = new IdCache<LayerObject>();
            var removed = new List<LayerObject>();
            cache.ItemsRemoved += items => removed.AddRange(items);
            var a = new LayerObject { Id = 1, Name = "a" };

            cache.Add(new[] { a, new LayerObject { Id = 1, Name = "again" }, new LayerObject { Id = 2, Name = "b" } });

            Assert.Same(a, cache.Get(1));
            Assert.Null(cache.Get(3));
            cache.Remove(new List<int> { 1, 3, LayerObject.NoId });
            Assert.Equal(new[] { a }, removed);
            Assert.False(cache.IsCached(1));
            Assert.True(cache.IsCached(LayerObject.NoId));
            cache.Clear();
            Assert.Equal(1, cache.Count);
        }

        [Theory]
        [InlineData(ListSortDirection.Ascending, "a|Halle 1|Halle 2|Halle 10|Halle 10b|Halle 99999999999")]
        // Descending is the exact reverse of ascending, the shorter of two equal beginnings included.
        [InlineData(ListSortDirection.Descending, "Halle 99999999999|Halle 10b|Halle 10|Halle 2|Halle 1|a")]
        public void AlphanumComparatorSortsNumbersByValue(ListSortDirection direction, string expected)
        {
            var names = new[] { "Halle 10", "a", "Halle 99999999999", "Halle 2", "Halle 10b", "Halle 1" };
            Array.Sort(names, new AlphanumComparator { SortDirection = direction });
            Assert.Equal(expected, string.Join("|", names));
        }

        [Fact]
        public void XmlServiceRefusesInvalidDocument()
        {
            var dir = Path.Combine(Path.GetTempPath(), "zlib-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var xsd = Path.Combine(dir, "bin.xsd");
                File.WriteAllText(xsd, "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='bin'><xs:complexType>"
                    + "<xs:attribute name='volume' type='xs:int' use='required'/></xs:complexType></xs:element></xs:schema>");
                var good = Path.Combine(dir, "good.xml");
                var bad = Path.Combine(dir, "bad.xml");
                File.WriteAllText(good, "<bin volume='240'/>");
                File.WriteAllText(bad, "<bin volume='large'/>");

                XmlService.Validate(good, xsd);
                Assert.Throws<XmlValidationException>(() => XmlService.Validate(bad, xsd));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
