using System;
using System.ComponentModel;
using System.Linq;
using Xunit;
using Zalnetec.Utils.Extensions;

namespace Zalnetec.Utils.Tests
{
    public class ExtensionTests
    {
        private enum Fraction
        {
            [Description("Restmüll")] Residual,
            Paper,
            [Description("Bio")] Organic,
        }

        [Theory]
        [InlineData(StringSplitExtendedOptions.RemoveEmptyEntries, "a|b")]
        [InlineData(StringSplitExtendedOptions.RemoveLeadingEmptyEntries, "a||b||")]
        [InlineData(StringSplitExtendedOptions.RemoveTrailingEmptyEntries, "||a||b")]
        [InlineData(StringSplitExtendedOptions.None, "||a||b||")]
        public void SplitDropsTheChosenEmptyEntries(StringSplitExtendedOptions options, string expected)
        {
            Assert.Equal(expected, string.Join("|", ",,a,,b,,".Split(new[] { ',' }, options)));
        }

        [Fact]
        public void NumbersParseWithGermanCommaAndFallBack()
        {
            Assert.Equal(1.5, "1,5".ToDouble());
            Assert.Equal(-1, "1.000,5".ToDouble(-1));
            Assert.Equal(new[] { 1, 2, 0, 3 }, "1, 2;x;;3".ToIntList());
        }

        [Theory]
        [InlineData("9:30", "09:30")]
        [InlineData("930", "09:30")]
        [InlineData("1730", "17:30")]
        [InlineData("9.30.15", "09:30:15")]
        [InlineData("2460", "")]
        [InlineData("abc", "")]
        public void TimeStringsAreNormalised(string input, string expected)
        {
            Assert.Equal(expected, input.FormatTimeString());
            Assert.Equal(expected.Length == 5, input.ToTimespan(out var span) && span.ToString(@"hh\:mm") == expected);
        }

        [Fact]
        public void DateStringsAcceptGermanIsoAndOleDates()
        {
            Assert.Equal(new DateTime(2023, 3, 12, 8, 5, 0), "12.03.2023 08:05".ConvertDateStringToDateTime());
            Assert.Equal(new DateTime(1899, 12, 31, 12, 0, 0), "1,5".ConvertDateStringToDateTime());
            Assert.Equal(new DateTime(), "morgen".ConvertDateStringToDateTime(true));
            Assert.Throws<Exception>(() => "morgen".ConvertDateStringToDateTime());
            Assert.Equal(new DateTime(), "20230312".ConvertDateStringToDateTime(true));
        }

        [Fact]
        public void DateRulesFollowTheWeekAndInterval()
        {
            var wednesday = new DateTime(2024, 1, 10, 15, 0, 0);

            Assert.Equal(new DateTime(2024, 1, 10, 12, 30, 0), DateTimeExtensions.Interpolate(new DateTime(2024, 1, 10, 10, 0, 0), wednesday, 0.5));
            Assert.Throws<ArgumentOutOfRangeException>(() => DateTimeExtensions.Interpolate(wednesday, wednesday, 2));
            Assert.Equal(new DateTime(2024, 1, 8), wednesday.StartOfWeek());
            Assert.Equal(new DateTime(2024, 1, 14, 15, 0, 0), wednesday.EndOfWeek());
            Assert.True(wednesday.IsInRange(wednesday.AddDays(1), wednesday.AddDays(-1)));
            Assert.Equal(1, new DateTime(2020, 12, 31).GetWeekNumber());
        }

        [Theory]
        [InlineData("2024-01-08 10:00", "2024-01-14 23:00", true)]
        [InlineData("2024-01-14 10:00", "2024-01-15 09:00", false)]
        [InlineData("2024-01-08 10:00", "2024-01-15 09:00", false)]
        public void SameWeekStartsOnMonday(string first, string second, bool expected)
        {
            Assert.Equal(expected, DateTime.Parse(second).IsFromSameWeek(DateTime.Parse(first)));
        }

        [Theory]
        [InlineData(1, "1 Sekunde")]
        [InlineData(45, "45 Sekunden")]
        [InlineData(90, "1 Minute")]
        [InlineData(3000, "50 Minuten")]
        [InlineData(5400, "01:30 h")]
        [InlineData(97200, "1 Tag 3 h")]
        [InlineData(270000, "3 Tage 3 h")]
        [InlineData(950400, "11 Tage")]
        public void DurationsReadAsHumanText(int seconds, string expected)
        {
            Assert.Equal(expected, TimeSpan.FromSeconds(seconds).ToHumanString());
        }

        [Fact]
        public void EnumsMapToDescriptionsAndBitFlags()
        {
            Assert.Equal(new[] { "Restmüll", "Paper", "Bio" }, typeof(Fraction).GetDescriptions());
            Assert.Equal(Fraction.Organic, typeof(Fraction).GetEnumValueForDescription("Bio"));
            Assert.Null(typeof(Fraction).GetEnumValueForDescription("bio"));
            Assert.Equal(5, EnumExtensions.ConvertToIntValue(new[] { Fraction.Residual, Fraction.Organic }));
            Assert.Equal(new[] { Fraction.Residual, Fraction.Organic }, EnumExtensions.ConvertToList<Fraction>(5).ToArray());
        }
    }
}
