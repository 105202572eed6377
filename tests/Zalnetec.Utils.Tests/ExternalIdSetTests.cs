using System;
using Newtonsoft.Json;
using Xunit;
using Zalnetec.Utils.ExternalIds;

namespace Zalnetec.Utils.Tests
{
    public class ExternalIdSetTests
    {
        [Fact]
        public void SetRoundTripsThroughJson()
        {
            var set = new ExternalIdSet().Add("123", "rzw").Add("5", "re").Add("5", "re");

            var json = JsonConvert.SerializeObject(set);
            var read = JsonConvert.DeserializeObject<ExternalIdSet>("[\" #9 @ RZW ;\", \"#5@re;\"]");

            Assert.Equal("[\"#5@re;\",\"#123@rzw;\"]", json);
            Assert.True(read.Has("9", "rzw"));
            Assert.Equal("#5@re;#9@rzw;", read.ToString());
        }

        [Theory]
        [InlineData("{}", typeof(JsonSerializationException))]
        [InlineData("[\"#9\"]", typeof(FormatException))]
        [InlineData("[\"#9@;\"]", typeof(FormatException))]
        public void MalformedJsonIsRejected(string json, Type exception)
        {
            Assert.Throws(exception, () => JsonConvert.DeserializeObject<ExternalIdSet>(json));
        }
    }
}
