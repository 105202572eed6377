using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using zalnetec.awm;
using zalnetec.awm.Configuration;
using zalnetec.awm.Database;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Syralor;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.Management;
using Zalnetec.Library;
using Zalnetec.Library.Database;
using Zalnetec.Library.Serialization;

namespace awm.Tests
{
    /// <summary>
    /// Import, export and merge of collection points, through the code the dialogs call, with the
    /// resource manager in memory (a facade that is never opened).
    /// </summary>
    public class WasteCollectionPointTests : IDisposable
    {
        private readonly ResourceManager resources = new ResourceManager(new PrisatraDatabaseFacade(new DatabaseAccessConfiguration()));
        private readonly string dir = Path.Combine(Path.GetTempPath(), "awm-waste-" + Guid.NewGuid().ToString("N"));

        public WasteCollectionPointTests()
        {
            PlanningResources.Get();
            Directory.CreateDirectory(dir);
        }

        public void Dispose() => Directory.Delete(dir, true);

        private string Csv(string name, params string[] lines)
        {
            var file = Path.Combine(dir, name);
            File.WriteAllLines(file, lines, Encoding.UTF8);
            return file;
        }

        // The key CollectionPointImportXUI matches bins to points with.
        private static string MatchFunction(CollectionPoint cp) => string.Join("\u001F", cp.Address.Street, cp.Address.Housenumber, cp.Address.Topnumber, cp.Address.Zipcode, cp.Address.City);

        private static CollectionVat Bin(Fraction fraction, int volume)
        {
            var bin = CollectionVatHelper.Create();
            bin.Fraction = fraction;
            bin.Volume = volume;
            return bin;
        }

        [Fact]
        public void ImportReadsOnePointPerRowAndCreatesEachNewTypeOnce()
        {
            var existing = new CollectionPointType { Name = "Gewerbe" };
            resources.Add(existing);
            var file = Csv("points.csv",
                "Name;Straße;HNr.;PLZ;Ort;Breitengrad;Längengrad;Typ;Einwohner",
                "A;Hauptstraße;1;1010;Wien;48,2;16.37;Haus;3",
                "B;Hauptstraße;2;1010;Wien;;;haus;",
                "C;Ring;5;1010;Wien;48.1;16.3;gewerbe;x");

            var serializer = new CollectionPointSerializer(resources);
            serializer.Read(file, -1);

            var points = serializer.ImportedPoints;
            Assert.Equal(new[] { "A", "B", "C" }, points.Select(p => p.Name));
            Assert.Equal("1", points[0].Address.Housenumber);
            Assert.Equal(48.2, points[0].Position.Lat, 6);
            Assert.Equal(16.37, points[0].Position.Lon, 6);
            Assert.Equal(3, points[0].Inhabitants);
            Assert.Equal(0, points[2].Inhabitants);
            Assert.False(points[1].Position.IsReallyValid());
            Assert.Equal("Haus", points[0].Type.Name);
            Assert.Same(points[0].Type, points[1].Type);
            Assert.Same(existing, points[2].Type);
        }

        [Fact]
        public void ImportOfAnotherFileHoldsOnlyThatFilesPoints()
        {
            // TrackingCollectionPointEquipment reads file after file with one serializer, sheet 1, and
            // takes ImportedPoints of each read as that file's list.
            var table = new DataTable();
            table.Columns.Add("Name");
            table.Rows.Add("A");
            table.Rows.Add("B");
            var xlsx = Path.Combine(dir, "1.xlsx");
            new DataTableExcelSerializer().Write(table, xlsx, 0, "Sammelstellen");
            var serializer = new CollectionPointSerializer(resources);

            serializer.Read(xlsx, 1);
            Assert.Equal(new[] { "A", "B" }, serializer.ImportedPoints.Select(p => p.Name));
            serializer.Read(Csv("2.csv", "Name", "C"), 1);
            Assert.Equal("C", Assert.Single(serializer.ImportedPoints).Name);
        }

        [Fact]
        public void ImportWithBinsAddsThemToExistingOrSharedNewPoints()
        {
            var rest = new Fraction { Name = "Restmüll" };
            resources.Add(rest);
            var existing = CollectionPointHelper.Create();
            existing.Address.Street = "Hauptstraße";
            existing.Address.Housenumber = "1";
            existing.Address.Zipcode = "1010";
            existing.Address.City = "Wien";
            resources.Add(existing);

            var table = new DataTable();
            foreach (var column in new[] { "Straße", "Hausnummer", "PLZ", "Ort", "Behälter", "Volumen", "Fraktion" })
                table.Columns.Add(column);
            table.Rows.Add("Hauptstraße", "1", "1010", "Wien", "B1", "120", "restmüll");
            table.Rows.Add("Ring", "5", "1010", "Wien", "B2", "240", "");
            table.Rows.Add("Ring", "5", "1010", "Wien", "B3", "", "");
            table.Rows.Add("Ring", "7", "1010", "Wien", "", "", "");
            var file = Path.Combine(dir, "bins.xlsx");
            new DataTableExcelSerializer().Write(table, file, 0, "Sammelstellen");

            var serializer = new CollectionPointSerializer(resources);
            serializer.ReadBinsAndPoints(file, MatchFunction, -1);

            var points = serializer.ImportedPoints;
            Assert.Equal(3, points.Count);
            Assert.Same(existing, points[0]);
            var b1 = Assert.Single(existing.Vats);
            Assert.Equal("B1", b1.Name);
            Assert.Equal(120, b1.Volume);
            Assert.Same(rest, b1.Fraction);
            Assert.Equal(new[] { "B2", "B3" }, points[1].Vats.Select(v => v.Name));
            Assert.Empty(points[2].Vats);
            Assert.Equal(3, serializer.ImportedBins.Count);
            Assert.All(serializer.ImportedBins, b => Assert.Same(b.CollectionPoint, Assert.Single(b.Movements).NewPoint));
        }

        [Fact]
        public void ImportAndExportRejectOtherFileTypes()
        {
            var serializer = new CollectionPointSerializer(resources);
            Assert.Throws<NotSupportedException>(() => serializer.Read(Csv("points.txt", "Name", "A"), -1));
            Assert.Throws<UserErrorException>(() => serializer.Write(new[] { CollectionPointHelper.Create() }, Path.Combine(dir, "points.txt"), null, null));
        }

        [Fact]
        public void ExportWritesTheChosenFractionsOfEachPointAndReadsBack()
        {
            var rest = new Fraction { Name = "Restmüll" };
            var paper = new Fraction { Name = "Papier" };
            var bio = new Fraction { Name = "Bio" };
            var withBins = CollectionPointHelper.Create();
            withBins.Name = "A";
            withBins.Address.Street = "Hauptstraße";
            withBins.Vats.Add(Bin(rest, 120));
            withBins.Vats.Add(Bin(rest, 120));
            withBins.Vats.Add(Bin(paper, 240));
            withBins.Vats.Add(Bin(rest, 60));
            var empty = CollectionPointHelper.Create();
            empty.Name = "B";
            var otherFraction = CollectionPointHelper.Create();
            otherFraction.Name = "C";
            otherFraction.Vats.Add(Bin(bio, 120));
            var file = Path.Combine(dir, "export.csv");

            // The export dialog passes the checked fractions and the configured export view.
            var options = new CollectionPointExportOptions(PrisatraLibraryConfiguration.Instance.CollectionPoints.CpExportView) { ExportBinsWithCollectionPerYears = false };
            new CollectionPointSerializer(resources).Write(new[] { withBins, empty, otherFraction }, file, new[] { rest, paper }, options);

            var table = new DataTableCsvSerializer().Read(file, ';', true);
            Assert.Equal(new[] { "A", "B" }, table.Rows.Cast<DataRow>().Select(r => r["Name"]));
            Assert.Equal("Hauptstraße", table.Rows[0]["Straße"]);
            Assert.Equal("1x60l, 2x120l", table.Rows[0]["Restmüll"]);
            Assert.Equal("1x240l", table.Rows[0]["Papier"]);
            Assert.Equal("", table.Rows[1]["Restmüll"]);
        }

        [Theory]
        [InlineData(true, ".csv")]
        [InlineData(false, ".xlsx")]
        public void ExportWithALinePerFractionSumsTheBins(bool showPointsWithoutBins, string extension)
        {
            var rest = new Fraction { Name = "Restmüll" };
            var paper = new Fraction { Name = "Papier" };
            var withBins = CollectionPointHelper.Create();
            withBins.Name = "A";
            withBins.Vats.Add(Bin(rest, 120));
            withBins.Vats.Add(Bin(rest, 240));
            withBins.Vats.Add(Bin(paper, 1100));
            var empty = CollectionPointHelper.Create();
            empty.Name = "B";
            var file = Path.Combine(dir, "export" + extension);
            var options = new CollectionPointExportOptions { FractionExportType = FractionExportType.LinePerFraction, ShowCollectionPointWithNoVat = showPointsWithoutBins, ExportBinsWithCollectionPerYears = false };

            // Without chosen fractions all fractions of the points' bins are exported.
            new CollectionPointSerializer(resources).Write(new[] { withBins, empty }, file, null, options);

            var table = extension == ".csv" ? new DataTableCsvSerializer().Read(file, ';', true) : new DataTableExcelSerializer().Read(file, 0, true);
            var rows = table.Rows.Cast<DataRow>().Select(r => $"{r["Name"]}|{r["Fraktion"]}|{r["Anzahl Behälter"]}|{r["Volumen"]}").ToList();
            var expected = new List<string> { "A|Papier|1|1100", "A|Restmüll|2|360" };
            if (showPointsWithoutBins)
                expected.Add("B|||");
            Assert.Equal(expected, rows);
        }

        [Fact]
        public void MergeOfSelectedPointsMovesBinsAndToursToTheFirst()
        {
            var tour = new Tour("T1");
            var shared = new Tour("T2");
            var master = CollectionPointHelper.Create();
            master.Inhabitants = 12;
            master.Group = "G1";
            master.Comment = "";
            master.AddTour(shared);
            var other = CollectionPointHelper.Create();
            other.Inhabitants = 5;
            other.Group = "G2";
            other.Comment = "Hof";
            var bin = CollectionVatHelper.Create("B1");
            other.Vats.Add(bin);
            other.AddTour(tour, 4, false, Zennetia.SyraLor.LatLon.Empty, "", "", "", new DateTime(2024, 1, 1), null);
            other.AddTour(shared);
            var cluster = new Cluster();
            cluster.Add(other);
            var scenario = new Scenario { Name = "S" };
            scenario.Clusterings.Add(new ClusterSet { Clusters = { cluster } });
            resources.Add(scenario);

            // CollectionPointManagementXUI: the first selected point is the master.
            var merged = new CollectionPointModelTransformation(resources).Merge(new Dictionary<CollectionPoint, List<CollectionPoint>> { { master, new List<CollectionPoint> { other } } });

            Assert.Same(other, Assert.Single(merged));
            Assert.Equal(17, master.Inhabitants);
            Assert.Equal("G1;G2", master.Group);
            Assert.Equal(";Hof", master.Comment);
            Assert.Contains(bin, master.Vats);
            Assert.Same(master, bin.CollectionPoint);
            Assert.Same(master, Assert.Single(bin.Movements).NewPoint);
            Assert.Equal(new[] { "T2", "T1" }, master.TourList.Select(t => t.Name));
            Assert.Equal(4, master.TourSequences.Single(ts => ts.Tour == tour).Sequence);
            // The tour is ended on the duplicate; the tour both points had stays with it.
            Assert.Equal(new[] { "T2" }, other.TourList.Select(t => t.Name));
            Assert.True(cluster.Contains(master));
            Assert.False(cluster.Contains(other));
        }

        [Fact]
        public void DuplicatesShareAddressAndServiceAndAPointWithATariffStopsTheSearch()
        {
            CollectionPoint Point(string street, double lat)
            {
                var cp = CollectionPointHelper.Create();
                cp.Address.Street = street;
                cp.Address.Housenumber = "1";
                cp.Address.Zipcode = "1010";
                cp.Address.City = "Wien";
                cp.Position = new Zennetia.SyraLor.LatLon(lat, 16);
                return cp;
            }
            var low = Point("Ring", 48.1);
            var high = Point("RING", 48.2);
            var other = Point("Gasse", 48.3);
            other.Address.City = "wien";
            var transformation = new CollectionPointModelTransformation(resources);

            // CollectionPointManagementXUI merges what FindDuplicates finds in the selection.
            var duplicates = transformation.FindDuplicates(new[] { low, high, other });

            // The point with the highest latitude is kept.
            Assert.Equal(2, duplicates.Count);
            Assert.Empty(duplicates[other]);
            Assert.Same(low, Assert.Single(duplicates[high]));

            low.Id = 90417;
            Impl.Instance.Resources.Add(new CollectionPointCollectionTariff { CollectionPointId = low.Id, CollectionTariff = new CollectionTariff { Name = "T" } });
            Assert.Equal("ValidationException", Assert.ThrowsAny<Exception>(() => transformation.FindDuplicates(new[] { low, high })).GetType().Name);
        }

        [Fact]
        public void MergeWithTheMapToolAddsDataAndCopiesOfTheBins()
        {
            var source = CollectionPointHelper.Create();
            source.ServiceTime = 10;
            source.Inhabitants = 2;
            source.Comment = "S";
            var sourceBin = CollectionVatHelper.Create("B1");
            sourceBin.Volume = 240;
            source.Vats.Add(sourceBin);
            var target = CollectionPointHelper.Create();
            target.ServiceTime = 20;
            target.Inhabitants = 3;
            target.Comment = "T";
            target.Position = new Zennetia.SyraLor.LatLon(48, 16);

            // MergeCollectionPointsTool merges cumulatively without moving the target.
            CollectionPointMerger.Merge(source, target, zalnetec.awm.Data.DataMergeStrategy.Cummulative, zalnetec.awm.Gis.PositionMergeStrategy<CollectionPoint>.None, true);

            Assert.Equal(30, target.ServiceTime);
            Assert.Equal(5, target.Inhabitants);
            Assert.Equal("T,S", target.Comment);
            Assert.Equal(48, target.Position.Lat);
            var copy = Assert.Single(target.Vats);
            Assert.NotSame(sourceBin, copy);
            Assert.Equal(240, copy.Volume);
            Assert.Same(target, copy.CollectionPoint);
            Assert.Same(sourceBin, Assert.Single(source.Vats));
        }
        [Theory]
        [InlineData("None", 20, 2, 48)]
        [InlineData("Maximum", 20, 6, 48)]
        [InlineData("Minimum", 10, 2, 48)]
        [InlineData("Mean", 15, 4, 47)]
        public void MergeStrategiesSetTheTargetsData(string strategy, double serviceTime, double inhabitants, double lat)
        {
            // The tracking equipment merges with the configured strategies (Middle with Mean here).
            var source = new CollectionPoint { ServiceTime = 10, Inhabitants = 6, Position = new Zennetia.SyraLor.LatLon(46, 16) };
            var target = new CollectionPoint { ServiceTime = 20, Inhabitants = 2, Position = new Zennetia.SyraLor.LatLon(48, 16) };
            var position = lat == 48 ? zalnetec.awm.Gis.PositionMergeStrategy<CollectionPoint>.None : zalnetec.awm.Gis.PositionMergeStrategy<CollectionPoint>.Middle;

            CollectionPointMerger.Merge(source, target, (zalnetec.awm.Data.DataMergeStrategy)typeof(zalnetec.awm.Data.DataMergeStrategy).GetField(strategy).GetValue(null), position, false);

            Assert.Equal(serviceTime, target.ServiceTime);
            Assert.Equal(inhabitants, target.Inhabitants);
            Assert.Equal(lat, target.Position.Lat, 6);
        }
    }

}
