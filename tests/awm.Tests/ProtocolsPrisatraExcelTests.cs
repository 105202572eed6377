using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;
using zalnetec.awm.Analysis.Trackings;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Protocols.PrisatraExcel;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.Weighing;

namespace awm.Tests
{
    public class ProtocolsPrisatraExcelTests
    {
        private static (Tracking, TrackingAnalysisResult) Analysed(string name, double km, double costs, Tour tour)
        {
            var tracking = new Tracking { Name = name, Tour = tour, Vehicle = new Vehicle { Name = "MUE-1", FirstCompartment = 20, SecondCompartment = 0 } };
            tracking.WeighingEvents = new List<WeighingEvent> { new WeighingEvent { FractionId = 1, WeightNet = 2500 }, new WeighingEvent { FractionId = 2, WeightNet = 1500 } };
            var result = new TrackingAnalysisResult { Tracking = tracking, TotalCosts = costs };
            result.Distances.Collection = km;
            return (tracking, result);
        }

        // Reads the written protocol back as the spreadsheet program opens it: one row a line, cells split at ';'.
        private static Dictionary<string, string[]> Export(Action<PrisatraExcelExporter, string> write)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var file = Path.GetTempFileName();
            try
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                write(new PrisatraExcelExporter(), file);
                var lines = File.ReadAllLines(file, Encoding.Default).Select(l => l.Split(';')).ToList();
                Assert.All(lines, l => Assert.Equal(lines[0].Length, l.Length));
                return lines.GroupBy(l => l[0]).ToDictionary(g => g.Key, g => g.First());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                File.Delete(file);
            }
        }

        private static Tour Tour() => new Tour { TripsPerYear = 26, FirstFraction = new Fraction { Id = 1 }, SecondFraction = new Fraction { Id = 2 } };

        [Fact]
        public void BatchAnalysisSumExportWritesOneColumnPerTrackingAfterTheSum()
        {
            var (t1, r1) = Analysed("Montag", 10.004, 500, Tour());
            var (t2, r2) = Analysed("Dienstag", 20, 300, null);

            var rows = Export((e, f) => e.WriteSum(new List<Tracking> { t1, t2 }, new List<TrackingAnalysisResult> { r1, r2 }, f, "Summe", null, null));

            Assert.Equal(new[] { "Aufzeichnung", "Summe", "Montag", "Dienstag" }, rows["Aufzeichnung"]);
            Assert.Equal(new[] { "Fahrten pro Jahr", "26", "26", "0" }, rows["Fahrten pro Jahr"]);
            Assert.Equal(new[] { "Strecke [km]", "30", "10", "20" }, rows["Strecke [km]"]);
            Assert.Equal(new[] { "Fahrzeug", "", "MUE-1", "MUE-1" }, rows["Fahrzeug"]);
            Assert.Equal(new[] { "Gewicht (Fraktion 1) [kg]", "2500", "2500", "0" }, rows["Gewicht (Fraktion 1) [kg]"]);
            // 500 EUR over 4 t; the tracking without a tour has no fraction weight: 300 / 0.
            Assert.Equal("125", rows["Kosten/to [EUR/to]"][2]);
            Assert.Equal(double.PositiveInfinity.ToString(CultureInfo.InvariantCulture), rows["Kosten/to [EUR/to]"][3]);
        }

        [Fact]
        public void SingleAnalysisExportHasNoAggregateColumnAndAverageExportNamesItsColumnAfterTheFile()
        {
            var (t1, r1) = Analysed("Montag", 10, 500, Tour());
            var (t2, r2) = Analysed("Dienstag", 20, 500, Tour());

            var single = Export((e, f) => e.WriteValues(t1, r1, f));
            Assert.Equal(new[] { "Aufzeichnung", "Montag" }, single["Aufzeichnung"]);
            Assert.Equal(new[] { "Strecke [km]", "10" }, single["Strecke [km]"]);

            var average = Export((e, f) => e.WriteAverage(new List<Tracking> { t1, t2 }, new List<TrackingAnalysisResult> { r1, r2 }, f, "Tour A.csv"));
            Assert.Equal(new[] { "Aufzeichnung", "Tour A", "Montag", "Dienstag" }, average["Aufzeichnung"]);
            Assert.Equal(new[] { "Strecke [km]", "15", "10", "20" }, average["Strecke [km]"]);
        }

        [Theory]
        [InlineData(PrisatraExcelRow.CellFillBehavior.Fill, PrisatraExcelRow.CellFillBehavior.Empty, null, "Fahrzeit [h];;1.5;2.5")]
        [InlineData(PrisatraExcelRow.CellFillBehavior.Empty, PrisatraExcelRow.CellFillBehavior.Fill, null, ";4;1.5;2.5")]
        [InlineData(PrisatraExcelRow.CellFillBehavior.Variable, PrisatraExcelRow.CellFillBehavior.Variable, null, ";;1.5;2.5")]
        [InlineData(PrisatraExcelRow.CellFillBehavior.Skip, PrisatraExcelRow.CellFillBehavior.Variable, "Summe", "Summe;1.5;2.5")]
        public void RowSerializesLabelAndSumCellsByBehavior(PrisatraExcelRow.CellFillBehavior label, PrisatraExcelRow.CellFillBehavior sum, string variable, string expected)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var row = new PrisatraExcelNumericRow("Fahrzeit [h]") { VariableValue = variable };
                row.Add(1.5);
                row.Add(2.5);
                Assert.Equal(expected, row.Serialize(label, sum, PrisatraExcelRow.CellFillBehavior.Skip));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TextRowsAggregateToEmptyCellsAndAnEmptyNumericRowHasNoAverage()
        {
            Assert.Equal("Fahrzeug;;;A;B", new PrisatraExcelTextRow("Fahrzeug", new[] { "A", "B" })
                .Serialize(PrisatraExcelRow.CellFillBehavior.Fill, PrisatraExcelRow.CellFillBehavior.Fill, PrisatraExcelRow.CellFillBehavior.Fill));
            var empty = new PrisatraExcelNumericRow("Strecke [km]");
            Assert.Equal(0d, empty.Sum());
            Assert.Throws<InvalidOperationException>(() => empty.Average());
        }
    }
}
