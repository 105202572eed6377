using System;
using System.Linq;
using Xunit;
using Zalnetec.MapMatching.Algorithm;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Transport.Trackings.MapMatching;
using Zennetia.SyraLor;

namespace awm.Tests
{
    /// <summary>
    /// MapMatchingController matches a tracking onto a road network through Zalnetec.MapMatching. Its last step
    /// routes the street links with the SyraLor engine (native, not here), so the tests look at ResultTracking,
    /// which is complete before that step.
    /// </summary>
    public class TransportMapMatchingTests
    {
        private static readonly LatLon Origin = new LatLon(48.137, 11.575);

        // Metres north and east of Origin.
        private static LatLon At(double north, double east) =>
            MathUtil.MoveAhead(MathUtil.MoveAhead(Origin, 0, north, DistanceUnit.METERS), 90, east, DistanceUnit.METERS);

        private static double MetresNorth(LatLon position) => (position.Lat - Origin.Lat) * 111_200;

        private static MapMatchingController Controller(MapMatchingAlgorithms algorithm, bool sideOfStreet)
        {
            var west = new Intersection { Latitude = Origin.Lat, Longitude = Origin.Lon };
            var east = new Intersection { Latitude = At(0, 200).Lat, Longitude = At(0, 200).Lon };
            var eastward = new Arc { Begin = west, End = east };
            var westward = new Arc { Begin = east, End = west, Reverse = eastward };
            eastward.Reverse = westward;
            var network = new RoadNetwork { Name = "rn" };
            network.Add(eastward);
            var tracking = new Tracking { Name = "T" };
            foreach (var metres in new[] { 1, 40, 80, 120, 160 })
            {
                tracking.Add(new TrackingWaypoint(At(3, metres), new DateTime(2024, 3, 13, 12, 0, 0).AddSeconds(metres)) { Heading = 90 });
            }
            return new MapMatchingController { Tracking = tracking, RoadNetwork = network, MapMatchingAlgorithm = algorithm, MatchToSideOfStreet = sideOfStreet, StreetWidth = 6 };
        }

        [Theory]
        [InlineData(MapMatchingAlgorithms.Marchal)]
        [InlineData(MapMatchingAlgorithms.Quddus)]
        public void A_tracking_is_matched_onto_the_arcs_of_the_road_network(MapMatchingAlgorithms algorithm)
        {
            var controller = Controller(algorithm, false);

            controller.Execute();

            Assert.Equal("MM-Result von T", controller.ResultTracking.Name);
            Assert.NotEmpty(controller.ResultTracking);
            Assert.All(controller.ResultTracking, wp => Assert.InRange(MetresNorth(wp.Position), -0.5, 0.5));
            Assert.Equal(3, MetresNorth(controller.Tracking[0].Position), 0);
        }

        [Theory]
        [InlineData(MapMatchingAlgorithms.Marchal)]
        [InlineData(MapMatchingAlgorithms.Quddus)]
        public void Matching_to_the_side_of_the_street_moves_the_points_half_the_width_to_the_right(MapMatchingAlgorithms algorithm)
        {
            var controller = Controller(algorithm, true);

            controller.Execute();

            // The first point only gives the heading; every later one is moved south (right of eastwards) by 3 m.
            Assert.Equal(4, controller.ResultTracking.Count);
            Assert.All(controller.ResultTracking.Take(3), wp => Assert.InRange(MetresNorth(wp.Position), -3.5, -2.5));
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(5, false)]
        [InlineData(5, true)]
        public void Matching_needs_waypoints_and_a_network_of_more_than_one_arc(int waypoints, bool oneArc)
        {
            var controller = Controller(MapMatchingAlgorithms.Marchal, false);
            while (controller.Tracking.Count > waypoints) controller.Tracking.RemoveAt(0);
            if (oneArc) controller.RoadNetwork.RemoveAt(1);
            if (!oneArc) controller.RoadNetwork = null;

            Assert.Throws<Zalnetec.Library.ValidationException>(() => controller.Execute());
        }
    }
}
