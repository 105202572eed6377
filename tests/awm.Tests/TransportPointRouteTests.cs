using System.Linq;
using Xunit;
using zalnetec.awm.Transport.PointRoutes;

namespace awm.Tests
{
    public class TransportPointRouteTests
    {
        private static PointRoute Route(string name, params string[] points)
        {
            var route = new PointRoute { Name = name };
            foreach (var point in points) route.Add(new PointRoutePoint { Name = point });
            return route;
        }

        /// <summary>PointRouteMergeXUI: the routes' points one after the other in a new route.</summary>
        [Fact]
        public void Merging_appends_the_points_of_each_route_and_leaves_the_routes_as_they_are()
        {
            var first = Route("A", "a1", "a2");
            var second = Route("B", "b1");
            var merged = new PointRoute { Name = "A+B" };

            merged.Add(first);
            merged.Add(second);
            foreach (PointRoutePoint p in merged) p.Route = merged;

            Assert.Equal(new[] { "a1", "a2", "b1" }, merged.Select(p => p.Name));
            Assert.Equal(new[] { 0, 1, 2 }, merged.Select(p => p.Sequence));
            Assert.Equal(new[] { "a1", "a2" }, first.Select(p => p.Name));
            Assert.All(first, p => Assert.Same(first, p.Route));
        }

        /// <summary>PointRouteManagerXUI's reverse of the selected points.</summary>
        [Fact]
        public void Reversing_points_puts_them_back_in_their_place_in_reverse_order()
        {
            var route = Route("R", "p0", "p1", "p2", "p3", "p4");
            var points = route.Skip(1).Take(3).ToList();

            var pos = route.IndexOf(points.First());
            points.Reverse();
            route.Remove(points);
            route.Insert(pos, points);

            Assert.Equal(new[] { "p0", "p3", "p2", "p1", "p4" }, route.Select(p => p.Name));
            Assert.All(route, p => Assert.Same(route, p.Route));
        }
    }
}
