using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;
using Zalnetec.Library.Serialization.ValueConverters;

namespace Zalnetec.Library.Serialization.Tests
{
    public class DataTableSerializerTests
    {
        public class Truck
        {
            public string Plate { get; set; }
            public string Zipcode { get; set; }
            public int EmptyWeight { get; set; }
            public double Volume { get; set; }
            public bool Filter { get; set; }
        }

        private static readonly DataTableColumn[] Columns =
        {
            new DataTableColumn(new StringConverter(), "", "Plate", "Kennzeichen", "KFZ"),
            new DataTableColumn(new StringConverter(), "", "Zipcode", "PLZ"),
            new DataTableColumn(new IntConverter(), 0, "EmptyWeight", "Leergewicht"),
            new DataTableColumn(new DoubleConverter(), 0.0, "Volume", "Kammervolumen 1"),
            new DataTableColumn(new BooleanConverter(), false, "Filter", "Partikelfilter"),
        };

        private static DataTable CreateTable(params Truck[] trucks)
        {
            var table = new DataTable("Fahrzeuge");
            table.CreateColumns(Columns);
            foreach (var truck in trucks)
            {
                var row = table.NewRow();
                foreach (var column in Columns)
                    row[column.ColumnNames.First()] = column.GetValue(truck);
                table.Rows.Add(row);
            }
            return table;
        }

        private static Truck ReadTruck(DataTable table, DataRow row)
        {
            return new Truck
            {
                Plate = table.TryGetValue<string>(row, Columns[0]),
                Zipcode = table.TryGetValue<string>(row, Columns[1]),
                EmptyWeight = table.TryGetValue<int>(row, Columns[2]),
                Volume = table.TryGetValue<double>(row, Columns[3]),
                Filter = table.TryGetValue<bool>(row, Columns[4]),
            };
        }

        [Theory]
        [InlineData(".xlsx")]
        [InlineData(".csv")]
        public void WrittenTableReadsBack(string extension)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            try
            {
                // The second plate holds the CSV delimiter and quotes.
                var table = CreateTable(new Truck { Plate = "W-123 AB", Zipcode = "01067", EmptyWeight = 12000, Volume = 3.5, Filter = true },
                                        new Truck { Plate = "Straße; \"7\"", Zipcode = "", EmptyWeight = 0, Volume = 0.25 });
                DataTable read;
                if (extension == ".xlsx")
                {
                    new DataTableExcelSerializer().Write(table, file, 0, "");
                    read = new DataTableExcelSerializer().Read(file, 0, true);
                }
                else
                {
                    new DataTableCsvSerializer().Write(table, file, ";");
                    read = new DataTableCsvSerializer().Read(file, ';', true);
                }

                Assert.Equal(new[] { "Kennzeichen", "PLZ", "Leergewicht", "Kammervolumen 1", "Partikelfilter" }, read.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(2, read.Rows.Count);
                var first = ReadTruck(read, read.Rows[0]);
                Assert.Equal(("W-123 AB", "01067", 12000, 3.5, true), (first.Plate, first.Zipcode, first.EmptyWeight, first.Volume, first.Filter));
                var second = ReadTruck(read, read.Rows[1]);
                Assert.Equal(("Straße; \"7\"", "", 0, 0.25, false), (second.Plate, second.Zipcode, second.EmptyWeight, second.Volume, second.Filter));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Sheets_AreWrittenInIndexOrderAtTheirOffsets()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                var totals = new DataTable();
                totals.Columns.Add("Summe");
                totals.Rows.Add("7");
                var sheets = new List<ExcelSheetData>
                {
                    new ExcelSheetData { DataTable = totals, SheetIndex = 1, SheetName = "Summen", RowOffset = 3, ColOffset = 2 },
                    new ExcelSheetData { DataTable = CreateTable(), SheetIndex = 0, SheetName = "Fahrzeuge" },
                };
                new DataTableExcelSerializer().Write(sheets, file, false);

                Assert.Equal(new[] { "Fahrzeuge", "Summen" }, ExcelHelper.GetSheets(file).Select(s => s.Name));
                using (var workbook = new XLWorkbook(file))
                {
                    Assert.Equal("Summe", workbook.Worksheet("Summen").Cell(3, 2).GetString());
                    Assert.Equal(7, workbook.Worksheet("Summen").Cell(4, 2).GetValue<int>());
                }
                Assert.Equal("7", new DataTableExcelSerializer().Read(file, 1, false).Rows[0]["Summe"]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void GetColumnName_TakesTheFirstPresentNameExactly()
        {
            var table = new DataTable();
            table.Columns.Add("Strasse");
            table.Columns.Add("Straße");
            Assert.Equal("Straße", table.GetColumnName("Straße", "Strasse"));
            Assert.Equal("Strasse", DataTableHelper.GetColumnName(table, "STRASSE", "Strasse"));
            Assert.Null(table.GetColumnName("Str", "STRASSE"));
        }

        [Theory]
        [InlineData("Wochentag", "Montag", DayOfWeek.Monday)]
        [InlineData("Wochentag", " ", DayOfWeek.Sunday)]
        [InlineData("Wochentag", "Feiertag", DayOfWeek.Sunday)]
        [InlineData("Tag", "Montag", DayOfWeek.Sunday)]
        public void TryGetValue_GivesTheDefaultForMissingEmptyOrUnreadableCells(string header, string cell, DayOfWeek expected)
        {
            var table = new DataTable();
            table.Columns.Add(header);
            table.Rows.Add(cell);
            Assert.Equal(expected, table.TryGetValue(table.Rows[0], new DayOfWeekConverter(), DayOfWeek.Sunday, table.GetColumnName("Wochentag")));
        }

        [Fact]
        public void Transpose_TurnsTheFirstColumnIntoTheHeader()
        {
            var table = new DataTable();
            table.Columns.Add("Behältergröße");
            table.Columns.Add("Tarif A");
            table.Columns.Add("Tarif B");
            table.Rows.Add("120", "3", "1");
            table.Rows.Add("240", "5", "2");

            var transposed = table.Transpose();

            Assert.Equal(new[] { "Behältergröße", "120", "240" }, transposed.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "Tarif A", "3", "5" }, transposed.Rows[0].ItemArray);
            Assert.Equal(new object[] { "Tarif B", "1", "2" }, transposed.Rows[1].ItemArray);
        }
    }
}
