using System;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using System.Runtime.Serialization;
using Xunit;
using Zalnetec.Library.Serialization.ValueConverters;

namespace Zalnetec.Library.Serialization.Tests
{
    public class ValueConverterTests
    {
        public enum Side
        {
            [Description("rechts")] Right = 1,
            [Description("links")] Left = 2,
        }

        private static object Read(SerializationValueConverter converter, string cell)
        {
            return converter.Convert(new[] { "x", cell }, new SerializationColumn(1, "Property", "Spalte"));
        }

        [Theory]
        [InlineData("3,5", 3.5)]
        [InlineData("700.25", 700.25)]
        [InlineData(" ", 0.0)]
        public void Double_ReadsCommaOrPointAndEmptyAsDefault(string cell, double expected)
        {
            Assert.Equal(expected, Read(new DoubleConverter(), cell));
        }

        [Fact]
        public void InvalidNumbers_ThrowWithTheColumnOrGiveTheDefault()
        {
            var error = Assert.Throws<SerializationException>(() => Read(new IntConverter(), "zwölf"));
            Assert.Contains("Spalte", error.Message);
            Assert.IsType<FormatException>(error.InnerException);
            Assert.Throws<SerializationException>(() => Read(new DoubleConverter(), "abc"));

            Assert.Equal(0, Read(new IntConverter { ThrowOnFail = false }, "zwölf"));
            Assert.Equal(12, Read(new IntConverter(), "12"));
        }

        [Theory]
        [InlineData("Left", Side.Left)]
        [InlineData("rechts", Side.Right)]
        public void Enum_ReadsNameOrDescription(string cell, Side expected)
        {
            Assert.Equal(expected, Read(new EnumConverter<Side>(), cell));
        }

        [Fact]
        public void Enum_UnknownTextThrowsOrGivesTheFirstValue()
        {
            Assert.Throws<SerializationException>(() => Read(new EnumConverter<Side>(), "oben"));
            Assert.Equal(Side.Right, Read(new EnumConverter<Side> { ThrowOnFail = false }, "oben"));
        }

        [Fact]
        public void DateTime_TriesTheFormatsInTurn()
        {
            var converter = new DateTimeConverter("dd.MM.yyyy", "OADate");
            Assert.Equal(new DateTime(2024, 3, 5), Read(converter, "05.03.2024"));
            Assert.Equal(DateTime.FromOADate(45000), Read(converter, "45000"));
            Assert.Throws<SerializationException>(() => Read(converter, "5. März"));
            Assert.Equal("05.03.2024", converter.ToString(new DateTime(2024, 3, 5)));
        }
    }
}
