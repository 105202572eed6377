using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using zalnetec.awm.Analysis.Statistics;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.PointRoutes.Serialization;
using Zennetia.SyraLor;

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

        /// <summary>
        /// PointRouteManagerXUI's "Abstände von Sammelstellen": collection points 100, 100 and 50 m apart (a waypoint
        /// between the first two), with a waypoint before the first and after the last, and with none before.
        /// </summary>
        [Theory]
        [InlineData(-50)]
        [InlineData(null)]
        public void Collection_point_distances_are_those_between_consecutive_collection_points(int? before)
        {
            var route = new PointRoute();
            void Add(int? metres, PointBaseType type) { if (metres != null) route.Add(new PointRoutePoint { Type = type, Position = new LatLon(48 + metres.Value / 111195.0, 16) }); }
            Add(before, PointBaseType.WEGPUNKT);
            foreach (var m in new[] { 0, 50, 100, 200, 250 }) Add(m, m == 50 ? PointBaseType.WEGPUNKT : PointBaseType.RECHTSSEITIG);
            Add(300, PointBaseType.WEGPUNKT);

            var histogram = new CollectionPointDistanceStatistics().Calculate(route, new List<Tuple<double, double>> { Tuple.Create(0.0, double.MaxValue) });

            Assert.Equal(new[] { 100.0, 100, 50 }, histogram.ClassValues.Single().Values.Select(v => Math.Round(v)));
        }

        /// <summary>
        /// PointRouteManagerXUI's KML export of a route whose name holds a "&amp;" and that drives on after its last
        /// collection end: the stretch after it is a no-collection line, like the one before the first start.
        /// </summary>
        [Fact]
        public void The_kml_export_writes_the_stretch_after_the_last_collection_as_a_no_collection_line()
        {
            var route = new PointRoute { Name = "Tour 3 & 4" };
            var types = new[] { PointBaseType.WEGPUNKT, PointBaseType.RECHTSSEITIG_BEGINN, PointBaseType.RECHTSSEITIG, PointBaseType.SAMMLUNG_ENDE, PointBaseType.WEGPUNKT, PointBaseType.WEGPUNKT };
            for (int i = 0; i < types.Length; i++) route.Add(new PointRoutePoint { Type = types[i], Position = new LatLon(48 + i * 0.001, 16) });
            var file = Path.GetTempFileName();

            new KmlPointRouteSerializer().Write(file, route);

            var kml = XDocument.Load(file);
            File.Delete(file);
            XNamespace ns = "http://www.opengis.net/kml/2.2";
            var noCollection = kml.Descendants(ns + "Placemark").Where(p => (string)p.Element(ns + "styleUrl") == "#nocollectionLine").Select(p => p.Descendants(ns + "coordinates").Single().Value.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length);
            Assert.Equal("Tour 3 & 4", (string)kml.Root.Element(ns + "Document").Element(ns + "name"));
            Assert.Equal(new[] { 2, 2 }, noCollection);
        }

        /// <summary>Drive time from a route's points at an average speed in km/h: 1 km at 60 km/h is a minute.</summary>
        [Fact]
        public void A_kilometre_at_sixty_kilometres_an_hour_takes_a_minute()
        {
            var points = new List<PointBase> { new PointRoutePoint { Position = new LatLon(48, 16) }, new PointRoutePoint { Position = new LatLon(48 + 1000 / 111195.0, 16) } };

            Assert.Equal(60, Driver.Drive(points, 60).TotalSeconds, 0);
            Assert.Equal(60, DrivingSimulator.Drive(points, 60).TotalSeconds, 0);
        }
    }
}
