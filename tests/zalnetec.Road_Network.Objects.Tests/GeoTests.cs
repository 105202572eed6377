using System;
using Xunit;
using zalnetec.Road_Network.Objects.Geo;

namespace zalnetec.Road_Network.Objects.Tests
{
    public class GeoTests
    {
        private static LatLon P(double lat, double lon) => new LatLon { Latitude = lat, Longitude = lon };

        [Fact]
        public void DistancesAgreeBetweenQuickAndGreatCircle()
        {
            var munich = P(48.137, 11.575);
            var east = P(48.137, 11.585);

            var quick = munich.QuickDistanceTo(east, DistanceUnit.METERS);
            var great = MathUtil.ConvertUnits(MathUtil.GreatCircle(MathUtil.ToRadians(48.137), MathUtil.ToRadians(11.575), MathUtil.ToRadians(48.137), MathUtil.ToRadians(11.585)), DistanceUnit.RADIANS, DistanceUnit.METERS);

            Assert.InRange(quick, 740, 745);
            Assert.InRange(Math.Abs(quick - great), 0, 3);
            Assert.Equal(2 * 111300 * Math.Cos(MathUtil.ToRadians(10)), P(10, 179).QuickDistanceTo(P(10, -179), DistanceUnit.METERS), 0);
            Assert.True(munich.IsPositionEqual(P(48.13705, 11.575), 6));
            Assert.False(munich.IsPositionEqual(P(48.13705, 11.575)));
        }

        [Theory]
        [InlineData(1852, DistanceUnit.METERS, DistanceUnit.NAUTICAL_MILES, 1)]
        [InlineData(1, DistanceUnit.MILES, DistanceUnit.FEET, 5280)]
        [InlineData(1, DistanceUnit.YARDS, DistanceUnit.INCHES, 36)]
        [InlineData(2.5, DistanceUnit.KILOMETERS, DistanceUnit.DECAMETERS, 250)]
        [InlineData(1, DistanceUnit.DEGREES, DistanceUnit.METERS, 111299.97)]
        [InlineData(3, DistanceUnit.CENTIMETERS, DistanceUnit.METERS, 0.03)]
        public void UnitsConvert(double input, DistanceUnit from, DistanceUnit to, double expected)
        {
            Assert.Equal(expected, MathUtil.ConvertUnits(input, from, to), 2);
        }

        [Fact]
        public void MovingAheadKeepsHeadingAndDistance()
        {
            var start = P(48.137, 11.575);
            var moved = P(48.137, 11.575);

            moved.MoveAhead(90, 100, DistanceUnit.METERS);

            Assert.Equal(90, MathUtil.GetHeading(start, moved), 6);
            Assert.Equal(100, start.QuickDistanceTo(moved, DistanceUnit.METERS), 1);
            Assert.True(double.IsNaN(MathUtil.GetHeading(start, P(48.137, 11.575))));
            var zero = P(0, 11.575);
            zero.MoveAhead(0, 100, DistanceUnit.METERS);
            Assert.Equal(0, zero.Latitude);
        }

        [Fact]
        public void BoundingBoxContainsItsEdgesOnly()
        {
            var box = new BoundingBox { MinLatitude = 48, MaxLatitude = 49, MinLongitude = 11, MaxLongitude = 12 };

            Assert.True(box.Contains(P(48, 12)));
            Assert.False(box.Contains(P(48.5, 12.01)));
            Assert.False(new BoundingBox().Contains(P(0, 0)));
        }
    }
}
