using System;
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;
using Xunit;

namespace Zalnetec.Library.Serialization.Tests
{
    public class ExcelHelperTests
    {
        [Fact]
        public void WritesCellsIntoASheetAndListsTheSheets()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                using (var workbook = new XLWorkbook())
                {
                    workbook.AddWorksheet("Touren");
                    workbook.AddWorksheet("Behälter");
                    workbook.SaveAs(file);
                }

                ExcelHelper.WriteValuesIntoCells(file, "Behälter", new Dictionary<Tuple<int, int>, object>
                {
                    { Tuple.Create(1, 1), "Straße" },
                    { Tuple.Create(2, 3), 42 },
                });

                var sheets = ExcelHelper.GetSheets(file);
                Assert.Equal(new[] { "Touren", "Behälter" }, sheets.ConvertAll(s => s.Name));
                Assert.Equal(new[] { 0, 1 }, sheets.ConvertAll(s => s.Index));
                using (var workbook = new XLWorkbook(file))
                {
                    var sheet = workbook.Worksheet("Behälter");
                    Assert.Equal("Straße", sheet.Cell(1, 1).GetString());
                    Assert.Equal(42, sheet.Cell(2, 3).GetValue<int>());
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void GetSheets_RejectsOtherFileTypes()
        {
            Assert.Throws<NotSupportedException>(() => ExcelHelper.GetSheets("liste.xls"));
        }

        [Theory]
        [InlineData(1, "A")]
        [InlineData(26, "Z")]
        [InlineData(27, "AA")]
        public void ColumnNamesAndIndexesMatch(int column, string name)
        {
            Assert.Equal(name, ExcelHelper.GetColumnName(column));
            Assert.Equal(column, ExcelHelper.GetColumnIndex(name.ToLowerInvariant()));
        }

        [Fact]
        public void GetColumnSumFormula_SumsOneColumn()
        {
            Assert.Equal("=SUM(D26:D35)", ExcelHelper.GetColumnSumFormula(4, 26, 35));
        }
    }
}
