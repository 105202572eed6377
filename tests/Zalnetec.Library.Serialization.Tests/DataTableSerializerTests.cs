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
                    new ExcelSheetData { DataTable = new DataTable(), SheetIndex = 0, SheetName = "Fahrzeuge" },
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
