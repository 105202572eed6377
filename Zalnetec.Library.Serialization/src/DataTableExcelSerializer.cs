using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xl = ClosedXML.Excel;

namespace Zalnetec.Library.Serialization
{
	/// <summary>
	/// Writes DataTables into .xlsx workbooks (one sheet per table) and reads a sheet back into a
	/// DataTable of text columns.
	/// </summary>
	public class DataTableExcelSerializer : IDataSerializer
	{
		public event EventHandler<int> ProgressChanged;

		/// <summary>
		/// Writes the table with its column names as header into one sheet; startRow is the
		/// zero-based row where the header goes. An empty sheet name gives "Tabelle1".
		/// </summary>
		public void Write(DataTable table, string filename, int startRow, string worksheetName = "")
		{
			var sheet = new ExcelSheetData() { DataTable = table, SheetName = worksheetName, SheetIndex = 0, RowOffset = startRow + 1 };
			Write(new ExcelSheetData[] { sheet }, filename, false);
		}

		public void Write(DataTable table, string filename, bool headerIncluded = false, string sheetName = "")
		{
			Write(new ExcelSheetData[] { new ExcelSheetData() { DataTable = table, SheetName = sheetName } }, filename, headerIncluded);
		}

		/// <summary>
		/// Writes every table into its own sheet, in SheetIndex order, starting at the sheet's row
		/// and column offset (one-based). When headerIncluded is false, the column names are
		/// written as the first row.
		/// </summary>
		public void Write(IEnumerable<ExcelSheetData> sheets, string filename, bool headerIncluded)
		{
			var sheetList = sheets.OrderBy(s => s.SheetIndex).ToList();
			int rowsTotal = Math.Max(1, sheetList.Sum(s => s.DataTable.Rows.Count));
			int rowsWritten = 0;
			int lastProgress = -1;
			using (var workbook = new xl.XLWorkbook())
			{
				foreach (var sheetData in sheetList)
				{
					var name = String.IsNullOrEmpty(sheetData.SheetName) ? "Tabelle" + (workbook.Worksheets.Count + 1) : sheetData.SheetName;
					var sheet = workbook.AddWorksheet(name);
					var table = sheetData.DataTable;
					int row = sheetData.RowOffset;
					if (!headerIncluded)
					{
						for (int c = 0; c < table.Columns.Count; c++)
							sheet.Cell(row, sheetData.ColOffset + c).SetValue(table.Columns[c].ColumnName);
						row++;
					}
					foreach (DataRow dataRow in table.Rows)
					{
						for (int c = 0; c < table.Columns.Count; c++)
							SetCellValue(sheet.Cell(row, sheetData.ColOffset + c), dataRow[c]);
						row++;

						rowsWritten++;
						int progress = rowsWritten * 100 / rowsTotal;
						if (progress != lastProgress)
						{
							lastProgress = progress;
							ProgressChanged?.Invoke(this, progress);
						}
					}
				}
				workbook.SaveAs(filename);
			}
		}

		private static void SetCellValue(xl.IXLCell cell, object value)
		{
			if (value == null || value == DBNull.Value)
				return;
			// Numbers, dates and truth values keep their type; everything else is written as text.
			switch (Type.GetTypeCode(value.GetType()))
			{
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					if (value is Enum) goto default;
					cell.SetValue(Convert.ToDouble(value));
					break;
				case TypeCode.DateTime:
					cell.SetValue((DateTime)value);
					break;
				case TypeCode.Boolean:
					cell.SetValue((bool)value);
					break;
				default:
					cell.SetValue(value.ToString());
					break;
			}
		}

		/// <summary>
		/// Reads the sheet with the given zero-based index. The first used row gives the column
		/// names and is not part of the rows; every cell is read as text. headerIncluded is
		/// accepted for the callers' call form: all of them read their columns by header name.
		/// </summary>
		public DataTable Read(string filename, int worksheetIndex, bool headerIncluded)
		{
			var table = new DataTable();
			using (var workbook = new xl.XLWorkbook(filename))
			{
				var sheet = workbook.Worksheet(worksheetIndex + 1);
				table.TableName = sheet.Name;
				var range = sheet.RangeUsed();
				if (range == null)
					return table;

				var header = range.FirstRow();
				for (int c = 1; c <= range.ColumnCount(); c++)
					table.Columns.Add(header.Cell(c).GetString());

				foreach (var rangeRow in range.Rows().Skip(1))
				{
					var values = new object[table.Columns.Count];
					for (int c = 0; c < values.Length; c++)
						values[c] = rangeRow.Cell(c + 1).GetString();
					table.Rows.Add(values);
				}
			}
			return table;
		}
	}
}
