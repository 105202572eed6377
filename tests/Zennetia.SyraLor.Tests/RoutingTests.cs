using System;
using System.Drawing;
using System.IO;
using Xunit;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.InternalAPI.Routing;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor.Tests
{
    public class RoutingTests
    {
        static readonly LatLon Stephansplatz = new LatLon(48.2085, 16.3731);
        static readonly LatLon Karlsplatz = new LatLon(48.2003, 16.3699);
        static readonly LatLon Schwedenplatz = new LatLon(48.2117, 16.3779);

        [Fact]
        public void RouteWithDirectionsStopsWhereTheEngineIsAbsent()
        {
            // awm's SyralorRouteHelper.GetDirections: routing has no licence check, it needs the
            // native engine, which is not part of the project.
            Exception e = Record.Exception(() =>
            {
                Route r = new Route();
                r.AddStop(new RouteStop(Stephansplatz));
                r.AddStop(new RouteStop(Karlsplatz));
                r.GetDirections();
            });
            Assert.IsType<DllNotFoundException>(LicenceTests.Innermost(e));
        }

        [Fact]
        public void DirectionsWithoutLinksRenderOnTheMap()
        {
            using (var map = new Map(Stephansplatz, 256, 256, 1))
            {
                map.Renderer = new Directions();
                using (Image drawn = map.GetMap())
                    Assert.Equal(256, drawn.Width);
            }
        }

        [Theory]
        [InlineData(100.0, (int)UnitSystem.ImperialYards, "110 yd")]
        [InlineData(183.3, (int)UnitSystem.Metric, "180m")]
        [InlineData(1609.344, (int)UnitSystem.ImperialYards, "1 mi")]
        public void DistancesOfDirectionsAreRoundedForDisplay(double metres, int units, string expected)
        {
            Assert.Equal(expected, DistanceFormatter.Format(MathUtil.ConvertUnits(metres, DistanceUnit.METERS, DistanceUnit.RADIANS), (UnitSystem)units));
        }

        [Fact]
        public void RouteMatrixIsRefusedByTheLicence()
        {
            var stops = new[] { new RouteStop(Stephansplatz), new RouteStop(Karlsplatz) };
            Assert.Throws<InvalidLicenseException>(() => new RouteMatrix(stops, new RoutingStrategyShortest()));
        }

        [Fact]
        public void RouteMatrixFileIsReadBackByTheMatrixAndTheLookup()
        {
            string dir = Path.Combine(Path.GetTempPath(), "zen-matrix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // The smallest matrix file: three locations, written with the project's writer.
                LatLon[] at = { Stephansplatz, Karlsplatz, Schwedenplatz };
                MatrixFile file = MatrixFile.Create(Path.Combine(dir, "vienna.gb"), 3, 5);
                file.WriteRow(at[0], 0, new double[] { 0, 1350, 620 }, new double[] { 0, 300, 150 });
                file.WriteRow(at[1], 1, new double[] { 1420, 0, 1900 }, new double[] { 330, 0, 420 });
                file.WriteRow(at[2], 2, new double[] { 600, 1880, 0 }, new double[] { 140, 400, 0 });

                var matrix = new FastRouteMatrix(new[] { new RouteStop(Karlsplatz), new RouteStop(Stephansplatz) })
                {
                    Path = dir,
                    FileName = "vienna",
                    Strategy = new RoutingStrategyShortest()
                };
                matrix.Create();
                Assert.Equal(RouteMatrixType.FileMatrix, matrix.MatrixType);
                Assert.Equal(1350u, matrix.GetDistance(Stephansplatz, Karlsplatz));
                Assert.Equal(5f, matrix.GetTime(Stephansplatz, Karlsplatz));

                FileMatrixLookup lookup = FileMatrixLookup.Create(dir, "vienna.gb");
                TimeAndDistance? back = lookup.GetTimeAndDistance(Schwedenplatz, Karlsplatz);
                Assert.Equal(1880, back.Value.Distance);
                Assert.Equal(TimeSpan.FromSeconds(400), back.Value.Time);
                Assert.Null(lookup.GetTimeAndDistance(new LatLon(47.0, 15.4), Karlsplatz));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void MatrixIsBuiltAgainAfterItsPenaltyTranscoderFailed()
        {
            // The transcoder needs the first stop; with none its request fails before any row.
            var matrix = new FastRouteMatrix(new RouteStop[0], CostType.Penalty) { Strategy = new RoutingStrategyShortest(), ChServer = "localhost", ChServerPort = 8080 };
            Exception first = Record.Exception(() => matrix.Create());
            Exception again = Record.Exception(() => matrix.Create());

            Assert.NotNull(first);
            Assert.IsType(first.GetType(), again);
            Assert.Equal(RouteMatrixType.NoMatrix, matrix.MatrixType);
        }

        [Fact]
        public void FailureMessagesOfDirectionsAreWrittenIntoADocumentWithoutRoot()
        {
            var doc = new System.Xml.XmlDocument();
            System.Xml.XmlElement directions = doc.CreateElement("Directions");

            XMLRouteWriter.AddFailureXML(directions, XMLRouteFlags.DirectionsFailureMessage, "No route found");
            XMLRouteWriter.AddFailureXML(directions, XMLRouteFlags.PointsFailureMessage, "No points");

            Assert.Same(directions, doc.DocumentElement);
            Assert.Equal("No route found", directions["DirectionsFailureReason"].InnerText);
            Assert.Equal("No points", directions["PointsFailueReason"].InnerText);
        }

        [Fact]
        public void DrivingEventNamesItsHighwayAndListsEveryLinkItCovers()
        {
            // Five links one after another; the event turns from the second onto the fourth.
            var links = new DirectionLink[5];
            for (int i = 0; i < links.Length; i++)
            {
                links[i] = new DirectionLink { m_From = new IntersectionAppearance { LocationIndex = i } };
                if (i > 0)
                {
                    links[i].Prev = links[i - 1];
                    links[i - 1].Next = links[i];
                }
            }
            var onto = new Address { ExtendedNameInfo = new[] { new Address.NameInfo("A1") { IsHighwayName = true }, new Address.NameInfo("Westautobahn") { IsPrimaryName = true } } };
            links[3].DetailedStreetName = new StreetNameDetails(onto);

            var turn = new StateChangesNoteEvent(Stephansplatz, "wien", new IntersectionDescription { inbound = links[1], outbound = links[3] }, Country.Austria, null);
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Array.ConvertAll(turn.DrivingEventRouteSectionLinks, l => l.PointIndex));

            // The start of a route has no inbound link.
            var start = new StateChangesNoteEvent(Stephansplatz, "wien", new IntersectionDescription { outbound = links[3] }, Country.Austria, null);
            Assert.Equal("A1 / Westautobahn", start.NavMovementStreetName);
            GC.KeepAlive(links);
        }

        [Fact]
        public void StateChangeNoteNamesTheStateInFull()
        {
            var ev = new StateChangesNoteEvent(Stephansplatz, "TX", new IntersectionDescription(), Country.USA, null);
            Assert.Equal("Texas", ((StateChangesNote)ev.CreateNote()).NextState);
        }

        [Fact]
        public void LinkLeftDesirableKeepsItsCost()
        {
            var cost = new LinkCost(250, 100, 10);
            cost.UndesirableLink = false;
            Assert.False(cost.UndesirableLink);
            Assert.Equal(250u, cost.Cost);
        }

        [Fact]
        public void StreetNamesWithoutNameInfosCompareByTheirName()
        {
            var empty = StreetNameDetails.EmptyNameDetails;
            Assert.True(empty.Equals(new StreetNameDetails.SingleStreetNameDetails(string.Empty)));
            Assert.False(empty.Equals(new StreetNameDetails.SingleStreetNameDetails("Ramp")));
            Assert.Equal(empty.GetHashCode(), new StreetNameDetails.SingleStreetNameDetails(string.Empty).GetHashCode());
        }

        [Fact]
        public void LoadsOfAVehicleSpecAreReadBackFromItsJson()
        {
            var spec = new VehicleSpec(VehicleType.Truck);
            spec.SetLoadInfo(0, LoadType.Hazardous, 1200);

            var json = new Zennetia.SyraLor.Nii.JSON.JSONObject(NativeInterop.VehicleSpecJson.ToJson(spec).ToString());
            NativeInterop.VehicleSpecJson.FromJson(json).GetLoadInfo(0, out LoadType type, out uint amount);

            Assert.Equal(LoadType.Hazardous, type);
            Assert.Equal(1200u, amount);
        }

        [Fact]
        public void LinkFileNamedWithItsExtensionIsReadFromThatFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "zen-links-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // One link record: the offset of its street and its link number.
                File.WriteAllBytes(Path.Combine(dir, "roads.raw"), new byte[] { 16, 0, 0, 0, 1 });

                // Reading the record asks the engine for its street; the engine is absent.
                Exception e = Record.Exception(() => Zennetia.SyraLor.Internal.LinkClassificationSupportUtils.Convert("roads.raw", new[] { dir },
                    new[] { Zennetia.SyraLor.Internal.LinkClassificationSupportUtils.SupportedType.WKT }, dir, null));
                Assert.NotNull(e);
                Assert.IsType<DllNotFoundException>(LicenceTests.Innermost(e));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ArrivalAtAStopWhoseAddressHasNoStreetNameIsDescribed()
        {
            // The stop's address for the directions has no street name, as off a named road.
            var stop = new RouteStop(Karlsplatz) { DirectionsGenerationAddress = new Address() };
            var at = new IntersectionDescription(null, new IntersectionAppearance { Inter = new StopIntersection { EndPoint = stop } })
            {
                EnterStreetName = "Karlsplatz",
                outbound = new DirectionLink()
            };
            var arrival = new ArrivalMovementEvent(at, null) { interDesc = at };
            arrival.next = new ArriveEvent(at, null);

            var movement = (ArrivalMovement)arrival.CreateMovement();

            Assert.Equal(string.Empty, movement.Destination);
            Assert.Null(movement.Number);
        }
    }
}
