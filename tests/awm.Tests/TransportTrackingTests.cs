using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using zalnetec.awm;
using zalnetec.awm.Analysis.Trackings;
using zalnetec.awm.Analysis.Trackings.Blocks;
using zalnetec.awm.Configuration;
using zalnetec.awm.Database;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Transport.Trackings.Markers;
using zalnetec.awm.Transport.Trackings.Serialization;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionEvents;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library.Database;
using Zalnetec.Library.Serialization;
using Zennetia.SyraLor;

namespace awm.Tests
{
    [Collection("Database")]
    public class TransportTrackingTests
    {
        private readonly DatabaseSchemaFixture db;
        public TransportTrackingTests(DatabaseSchemaFixture db) { this.db = db; }

        /// <summary>
        /// The NMEA import window: TrackingImporter.Import with an NmeaSerializer on the chosen file.
        /// </summary>
        [Fact]
        public void An_nmea_file_becomes_a_tracking_of_its_valid_rmc_sentences()
        {
            var file = Path.Combine(Path.GetTempPath(), "Tour12.nmea");
            File.WriteAllLines(file, new[]
            {
                "$GPGGA,120000,4800.000,N,01600.000,E,1,08,0.9,180.0,M,,,,*00",
                "$GPRMC,120000,A,4800.000,N,01600.000,E,0.0,0.0,130324,,,A*00",
                "$GPRMC,120010.50,A,4800.060,N,01600.000,E,0.0,0.0,130324,,,A*00",
                "$GPRMC,120020,V,4800.120,N,01600.000,E,0.0,0.0,130324,,,A*00",
            });

            var tracking = new TrackingImporter().Import(new NmeaSerializer { IgnoreInvalidPoints = true }, file);

            Assert.Equal("Tour12", tracking.Name);
            Assert.Equal(new DateTime(2024, 3, 13, 12, 0, 0), tracking.Recorded);
            Assert.Equal(new[] { 48.0, 48.001 }, tracking.Select(wp => Math.Round(wp.Position.Lat, 6)));
            Assert.Equal(new DateTime(2024, 3, 13, 12, 0, 10), tracking[1].Time);
        }

        [Theory]
        [InlineData("$GPRMC,120020,V,4800.120,N,01630.000,E,0.0,0.0,130324,,,A*00", false, 16.5)]
        [InlineData("$GPRMC,120020,V,4800.120,N,01630.000,E,0.0,0.0,130324,,,A*00", true, null)]
        public void Void_fixes_and_invalid_positions_are_dropped(string sentence, bool ignoreInvalid, double? longitude)
        {
            var point = NmeaSerializer.ReadGprmc(sentence, ignoreInvalid);

            Assert.Equal(longitude, point == null ? (double?)null : Math.Round(point.Position.Lon, 6));
        }

        [Fact]
        public void Southern_and_western_positions_are_negative()
        {
            var point = NmeaSerializer.ReadGprmc("$GPRMC,120020,A,3330.000,S,07130.000,W,0.0,0.0,130324,,,A*00", true);

            Assert.Equal((-33.5, -71.5), (Math.Round(point.Position.Lat, 6), Math.Round(point.Position.Lon, 6)));
        }

        [Fact]
        public void A_sentence_without_a_valid_date_takes_todays_date()
        {
            var point = NmeaSerializer.ReadGprmc("$GPRMC,120020,A,4800.120,N,01630.000,E,0.0,0.0,,,,A*00", true);

            Assert.Equal(DateTime.Today.Add(new TimeSpan(12, 0, 20)), point.Time);
        }

        /// <summary>
        /// The compression window's steps in its order: duplicates (distance 0), then path points by heading.
        /// </summary>
        [Fact]
        public void Compression_drops_duplicates_and_the_points_of_a_straight_path()
        {
            var tracking = Line(0, 0, 1, 2, 3, 4);
            var compression = new PointBaseCompression();

            var duplicates = compression.DeleteNearNeighbours<TrackingWaypoint>(tracking, PointBaseType.WEGPUNKT, 0);
            compression.DeleteByHeadingDifference<TrackingWaypoint>(tracking, PointBaseTypes.Removables, 5, 100, 1000);

            Assert.Equal(1, duplicates);
            Assert.Equal(new[] { 0, 4 }, Steps(tracking));
        }

        [Fact]
        public void Compression_keeps_commented_and_tagged_points()
        {
            var near = Marked(Line(0, 1, 2, 3));
            var path = Marked(Line(0, 1, 2, 3));
            var compression = new PointBaseCompression();

            compression.DeleteNearNeighbours<TrackingWaypoint>(near, PointBaseType.WEGPUNKT, 100);
            compression.DeleteByHeadingDifference<TrackingWaypoint>(path, PointBaseTypes.Removables, 5, 100, 1000);

            // Beside a kept point the plain neighbour goes instead, the first point too.
            Assert.Equal(new[] { 1, 2 }, Steps(near));
            Assert.Equal(new[] { 0, 1, 2, 3 }, Steps(path));
        }

        private static Tracking Marked(Tracking tracking)
        {
            tracking[1].Comment = "Tor";
            tracking[2].MetaTag = MetaTag.NR_OF_LOADERS;
            return tracking;
        }

        [Fact]
        public void Compression_by_time_keeps_a_point_only_after_the_time_span()
        {
            var tracking = Line(0, 3, 7, 12, 13);

            new PointBaseCompression().DeleteByMinTimeSpan<TrackingWaypoint>(tracking, 5);

            Assert.Equal(new[] { 0, 7, 13 }, Steps(tracking));
        }

        /// <summary>
        /// The "route from tracking" window: a TrackingToPointRouteConverter with the window's settings.
        /// </summary>
        [Fact]
        public void A_tracking_becomes_a_point_route_without_approach_and_return()
        {
            var tracking = Line(0, 1, 2, 3, 4);
            tracking[1].Type = PointBaseType.RECHTSSEITIG;
            tracking[2].Type = PointBaseType.KOMMENTAR;
            tracking[2].Comment = "Tor; links";
            tracking[3].Type = PointBaseType.BEIDSEITIG;
            var converter = new TrackingToPointRouteConverter
            {
                Resources = new ResourceManager(new PrisatraDatabaseFacade(new DatabaseAccessConfiguration())),
                RemoveApproach = true,
                RemoveReturn = true,
                RouteName = "Route 1",
                Tracking = tracking,
                Comments = new List<TrackingToPointRouteConverter.TrackingRouteComment>
                {
                    new TrackingToPointRouteConverter.TrackingRouteComment { TrackingComment = "Tor; links", RouteComment = "Tor; links", IsPopup = true }
                },
            };
            Exception aborted = null;
            converter.Aborted += (sender, ex) => aborted = ex;

            converter.Execute();

            Assert.Null(aborted);
            Assert.Equal("Route 1", converter.Route.Name);
            Assert.Equal(new[] { PointBaseType.RECHTSSEITIG, PointBaseType.WEGPUNKT, PointBaseType.BEIDSEITIG }, converter.Route.Select(p => p.Type).ToArray());
            Assert.Equal(("Tor, links", true), (converter.Route[1].Comment, converter.Route[1].IsPopup));
        }

        [Fact]
        public void Converting_without_a_resource_manager_is_refused()
        {
            var converter = new TrackingToPointRouteConverter { RouteName = "Route 1", Tracking = Line(0, 1) };

            Assert.Throws<Zalnetec.Library.ValidationException>(() => converter.Execute());
        }

        /// <summary>
        /// The comments export window with one tracking chosen: Generate for each commented waypoint, then ExportXlsx.
        /// </summary>
        [Fact]
        public void The_comments_of_one_tracking_are_exported()
        {
            var tracking = Line(0, 1, 2);
            tracking.Tour = new Tour("T1");
            tracking.Vehicle = new Vehicle { Name = "MUE-1" };
            tracking.Recorded = new DateTime(2024, 3, 13);
            tracking[1].Comment = "Tor; hinten";
            var exporter = new TrackingCommentExporter(PlanningResources.Get());
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

            exporter.ExportXlsx(file, tracking.Where(wp => wp.HasComment).Select(exporter.Generate).ToList(), false);

            var row = new DataTableExcelSerializer().Read(file, 0, true).Rows.Cast<DataRow>().Single();
            File.Delete(file);
            Assert.Equal("13.03.2024|MUE-1|T1|12:00:01|Tor; hinten|", string.Join("|", row.ItemArray.Take(6)));
        }

        /// <summary>
        /// The batch analysis of a tracking without markers, in the window's order: markers first, as the single
        /// analysis does, then the analysis. TrackingMarker.CalculateMarkers shows its errors in WPF's ExceptionXUI,
        /// which Mono cannot load: its steps that set the block types run here in its order, and the analysis stops
        /// at the same point after its distances.
        /// </summary>
        [Fact]
        public void A_tracking_without_markers_is_marked_before_it_is_analysed()
        {
            var tracking = Line(Enumerable.Range(0, 40).ToArray());
            tracking.Tour = new Tour("T1") { FirstFraction = new Fraction { Name = "Restmüll" } };
            tracking.Vehicle = new Vehicle { Name = "MUE-1" };
            for (int i = 10; i <= 30; i++) tracking[i].Type = PointBaseType.RECHTSSEITIG;
            var settings = PrisatraLibraryConfiguration.Instance.Analysis;
            var marker = new TrackingMarker();
            object Step(string name, params object[] args) => typeof(TrackingMarker).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(marker, args);

            Assert.True(marker.HasInvalidTrackBlockTypes(tracking));
            Step("SetMarkers", tracking, settings.MinConnectionLength, Step("GetDumpGroups", tracking, settings.DumpArea));
            Assert.False(marker.HasInvalidTrackBlockTypes(tracking));
            var analysis = new TrackingAnalysis(tracking, new List<TourLocation>(), new List<EnergyConsumption>());
            analysis.Execute(false);

            Assert.Equal(0.43, analysis.Result.Distances.Total, 2);
            Assert.Equal(0.23, analysis.Result.Distances.Collection, 2);
        }

        /// <summary>
        /// Two unloading points whose dump ranges (25 m, two steps either way) meet at one waypoint: 3..7 and 7..11.
        /// </summary>
        [Fact]
        public void Unloading_ranges_that_meet_are_marked_as_one_dump()
        {
            var tracking = Line(Enumerable.Range(0, 16).ToArray());
            tracking[5].Type = PointBaseType.ENTLADESTELLE;
            tracking[9].Type = PointBaseType.ENTLADESTELLE;
            var marker = new TrackingMarker();
            object Step(string name, params object[] args) => typeof(TrackingMarker).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(marker, args);

            Step("SetMarkers", tracking, 100, Step("GetDumpGroups", tracking, 25));

            Assert.Equal(Enumerable.Range(3, 9), Enumerable.Range(0, tracking.Count).Where(i => tracking[i].BlockType == TrackingBlockType.Dump));
        }

        /// <summary>The potential analysis names the stop whose approach and departure are both long (111 m each here).</summary>
        [Fact]
        public void An_inefficient_collection_is_reported_at_its_own_stop()
        {
            var tracking = Line(0, 10, 20, 21);
            tracking[1].Type = PointBaseType.RECHTSSEITIG;
            tracking[2].Type = PointBaseType.RECHTSSEITIG;
            var potentials = new TrackingPotentials(tracking) { InefficientCollectionDistance = 100 };

            potentials.Execute();

            Assert.Same(tracking[1], Assert.Single(potentials.InefficientCollections).Waypoint);
        }

        /// <summary>A copied tracking (as the collection point equipment and the split make) owns its waypoints' values.</summary>
        [Fact]
        public void A_copied_tracking_keeps_the_loaded_weight_and_its_own_collection_events()
        {
            var tracking = Line(0, 1);
            tracking[1].LoadedWeight = 120;
            tracking[1].CollectionEvents.Add(new CollectionEvent());

            var copy = new Tracking(tracking);
            copy[1].CollectionEvents.Add(new CollectionEvent());

            Assert.Equal(120, copy[1].LoadedWeight);
            Assert.Single(tracking[1].CollectionEvents);
            Assert.Equal(2, copy[1].CollectionEvents.Count);
        }

        /// <summary>
        /// TrackingCollectionPointEquipmentXUI with "delete existing collection points" unchecked, all lists on the
        /// original tracking: its marked stop stays, the imported point marks the waypoint beside it.
        /// </summary>
        [Fact]
        public void Collection_points_put_on_the_original_tracking_keep_its_stops_when_asked_to()
        {
            var tracking = Line(Enumerable.Range(0, 10).ToArray());
            tracking[2].Type = PointBaseType.RECHTSSEITIG;
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            File.WriteAllLines(file, new[] { "Name;Breitengrad;Längengrad", "A;48.0008;16" });
            var equipment = new TrackingCollectionPointEquipment(PlanningResources.Get())
            {
                Tracking = tracking,
                Mode = TrackingCollectionPointEquipmentMode.AllOnOne,
                DeleteExistingCollectionPoints = false,
                MaxSpeed = 50,
                Files = new List<string> { file },
            };
            Exception aborted = null;
            equipment.Aborted += (_, ex) => aborted = ex;

            equipment.Execute();
            File.Delete(file);

            Assert.Null(aborted);
            Assert.Equal(PointBaseType.BEIDSEITIG, tracking[8].Type);
            Assert.Equal(PointBaseType.RECHTSSEITIG, tracking[2].Type);
        }

        /// <summary>
        /// TrackingCollectionPointVatListXUI: a vat list with the vat of a point by waypoint 8 and a vat of no point;
        /// the window shows the controller's Result.Problems after it finishes.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void The_vat_list_marks_the_stops_of_its_vats_and_reports_the_vats_it_cannot_place(bool deleteExisting)
        {
            var tracking = Line(Enumerable.Range(0, 10).ToArray());
            tracking[2].Type = PointBaseType.RECHTSSEITIG;
            var point = new CollectionPoint { Name = "A", Position = new LatLon(48.0008, 16), Side = CollectionSide.Beidseitig };
            point.Vats.Add(CollectionVatHelper.Create("V1"));
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            File.WriteAllLines(file, new[] { "V1;120;2024-03-13 12:00:08", "V9;120;2024-03-13 12:00:09" });
            var equipment = new TrackingCollectionPointVatEquipment(PlanningResources.Get())
            {
                Tracking = tracking,
                File = file,
                CollectionPoints = new List<CollectionPoint> { point },
                DeleteExistingCollectionPoints = deleteExisting,
            };
            Exception aborted = null;
            equipment.Aborted += (_, ex) => aborted = ex;

            equipment.Execute();
            File.Delete(file);

            Assert.Null(aborted);
            Assert.Equal(PointBaseType.BEIDSEITIG, tracking[8].Type);
            Assert.Equal(deleteExisting ? PointBaseType.WEGPUNKT : PointBaseType.RECHTSSEITIG, tracking[2].Type);
            Assert.Equal("Für diesen Behälter konnte die zugehörige Sammelstelle nicht ermittelt werden", Assert.Single(equipment.Result.Problems).Description);
        }

        /// <summary>TourReportXUI: TrackingOverviewExporter on the day of a saved tracking 0.036° northwards (4.01 km).</summary>
        [Fact]
        public void A_saved_tracking_shows_its_length_in_kilometres_in_the_tour_report()
        {
            var tracking = Line(0, 360);
            tracking.Recorded = new DateTime(2019, 5, 6, 7, 0, 0);
            db.Facade.Save(tracking);
            var file = Path.GetTempFileName();

            new TrackingOverviewExporter().Export(new ResourceManager(db.Facade), null, tracking.Recorded.Date, tracking.Recorded.Date.AddDays(1).AddSeconds(-1), file);

            var lines = File.ReadAllLines(file).Select(l => l.Split(';')[3]);
            Assert.Equal(new[] { "Strecke (km)", "4,01" }, lines);
        }

        /// <summary>A tracking logged (as TrackingCompressionXUI logs) before its first save, read as TrackingLogMessagesXUI reads it.</summary>
        [Fact]
        public void A_new_trackings_log_message_is_saved_on_its_first_save()
        {
            var tracking = Line(0, 1);
            tracking.LogMessage("awm", "Aufzeichnung komprimiert!");
            db.Facade.Save(tracking);

            var log = new PrisatraDatabaseFacade(db.Access).GetLogMessagesForTracking(tracking);

            Assert.Equal(("awm", "Aufzeichnung komprimiert!"), (Assert.Single(log).UserAccount, log[0].Message));
        }

        /// <summary>
        /// Waypoints northwards, about 11 m and 1 s apart per step.
        /// </summary>
        internal static Tracking Line(params int[] steps)
        {
            var tracking = new Tracking { Name = "T" };
            foreach (var step in steps)
            {
                tracking.Add(new TrackingWaypoint(new LatLon(48 + step * 0.0001, 16), new DateTime(2024, 3, 13, 12, 0, 0).AddSeconds(step)));
            }
            return tracking;
        }

        private static IEnumerable<int> Steps(Tracking tracking) => tracking.Select(wp => (int)(wp.Time - new DateTime(2024, 3, 13, 12, 0, 0)).TotalSeconds);
    }
}
