using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zalnetec.MapMatching;
using Zalnetec.MapMatching.Algorithm;
using Zalnetec.MapMatching.Domain;
using Zalnetec.MapMatching.GIS;
using Zennetia.SyraLor;

namespace Zalnetec.MapMatching.Tests
{
    public class MapMatchingTests
    {
        private class Waypoint : IMapMatchingTimePoint
        {
            public LatLon Position { get; set; }
            public double Heading { get; set; }
            public DateTime Time { get; set; }
            public IMapMatchingPoint CreateCopy() => new Waypoint { Position = Position, Heading = Heading, Time = Time };
        }

        private class Link : IMapMatchingLink
        {
            public Link(params LatLon[] points) { Points = points.ToList(); }
            public List<LatLon> Points { get; }
            public LatLon FirstPoint => Points.First();
            public LatLon LastPoint => Points.Last();
            public IMapMatchingLink ReverseEdge => null;
            public BoundingBox GetBoundingBox() => new BoundingBox(Points.ToArray());
            public double Length => FirstPoint.QuickDistanceTo(LastPoint, DistanceUnit.METERS);
            public override bool Equals(object obj) => obj is Link other && other.FirstPoint.Equals(FirstPoint) && other.LastPoint.Equals(LastPoint);
            public override int GetHashCode() => FirstPoint.GetHashCode() ^ LastPoint.GetHashCode();
        }

        private static readonly LatLon Origin = new LatLon(48.137, 11.575);

        // Metres north and east of Origin.
        private static LatLon At(double north, double east) =>
            MathUtil.MoveAhead(MathUtil.MoveAhead(Origin, 0, north, DistanceUnit.METERS), 90, east, DistanceUnit.METERS);

        private static List<IMapMatchingPoint> Track(double heading, params LatLon[] positions) =>
            positions.Select((p, i) => (IMapMatchingPoint)new Waypoint { Position = p, Heading = heading, Time = new DateTime(2024, 5, 1, 8, 0, 0).AddSeconds(5 * i) }).ToList();

        [Fact]
        public void MarchalMatchesTheTrackOntoTheNearestCandidateLink()
        {
            var north = new Link(At(3, -2), At(3, 100));      // 3 m away, a vertex near the start
            var south = new Link(At(-5, -1), At(-5, 100));    // 5 m away, a vertex near the start
            var crossing = new Link(At(-300, 1), At(300, 1)); // 1 m away, but no vertex near the start: no candidate
            var track = Track(90, At(0, 0), At(0, 30));

            var algorithm = new MarchalAlgorithm { SourceTracking = track, RoadNetwork = new List<IMapMatchingLink> { south, crossing, north } };
            algorithm.MapMatch();

            var result = algorithm.MatchingResult;
            Assert.Equal(north, result.WaypointMapping[track[0]]);
            var matched = result.Waypoints[track[0]].Position;
            Assert.InRange(matched.QuickDistanceTo(At(3, 0), DistanceUnit.METERS), 0, 0.5);
            Assert.Equal(At(0, 0), track[0].Position); // the source point stays where it was
        }

        [Fact]
        public void QuddusMatchesByHeadingAmongTheLinksOfTheNearestJunction()
        {
            var junction = At(0, 0);
            var east = new Link(junction, At(0, 200));
            var northward = new Link(junction, At(200, 0));
            var elsewhere = new Link(At(400, 400), At(400, 600));
            // 8 m from the northward link, 20 m from the eastward one, but driving east
            var track = Track(90, At(20, 8), At(20, 40));

            var algorithm = new QuddusAlgorithm { SourceTracking = track, RoadNetwork = new List<IMapMatchingLink> { elsewhere, northward, east } };
            algorithm.MapMatch();

            var result = algorithm.MatchingResult;
            Assert.Equal(east, result.WaypointMapping[track[0]]);
            Assert.InRange(result.Waypoints[track[0]].Position.QuickDistanceTo(At(0, 8), DistanceUnit.METERS), 0, 0.5);
        }

        [Fact]
        public void StepByStepMatchingRejectsAForeignStateOrNoStep()
        {
            var track = Track(90, At(0, 0), At(0, 30));
            Assert.Throws<ArgumentException>(() => new MarchalAlgorithm { SourceTracking = track }.MatchStepByStep(new QuddusMapMatchingState(), 100));
            Assert.Throws<ArgumentException>(() => new QuddusAlgorithm { SourceTracking = track }.MatchStepByStep(new MarchalMapMatchingState(), 100));
            Assert.Throws<ArgumentException>(() => new QuddusAlgorithm { SourceTracking = track }.MatchStepByStep(null, 0));
        }

        [Fact]
        public void ThePartOfATrackingEndsAtItsLastIndex()
        {
            var track = Track(90, At(0, 0), At(0, 30), At(0, 70), At(0, 120));

            Assert.Equal(70, TrackingHelper.GetLengthForTrackingPart(track, 0, 2) * 0.3048, 0);
            Assert.Equal(90, TrackingHelper.GetLengthForTrackingPart(track, 1, 3) * 0.3048, 0);
        }

        [Fact]
        public void PathsExtendOnlyOverASharedJunction()
        {
            var a = new Link(At(0, 0), At(0, 100));
            var b = new Link(At(0, 100), At(100, 100));
            var path = new Path(a);

            path.ExtendPath(b);
            Assert.Equal(At(0, 100), path.LastJunctionPoint);
            path.ExtendPath(b);                                  // again on the same link: its other end
            Assert.Equal(At(100, 100), path.LastJunctionPoint);
            Assert.Throws<Exception>(() => path.ExtendPath(new Link(At(500, 500), At(600, 600))));
        }
    }
}
