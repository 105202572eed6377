/*
 * Reads sheet lists with ClosedXML and writes cell values through Excel COM automation, alongside
 * helpers that turn 1-based column numbers into letters and back. Both writers start an Excel
 * application, open the workbook, look up the sheet by name, write and save. Their finally blocks
 * then close the workbook, quit Excel and release the application object, whether the write
 * succeeded or threw. GetColumnSumFormula uses GetColumnName to build a SUM over one column.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using ex = Microsoft.Office.Interop.Excel;
using xl = ClosedXML.Excel;
using System.IO;
using System.Runtime.InteropServices;

namespace Zalnetec.Library.Serialization
{
	public class ExcelHelper
	{

		/// <summary>
		/// Only the extension is checked, case-insensitively, before ClosedXML opens the file.
		/// Indexes are zero-based positions in the order Worksheets enumerates, so the first sheet
		/// gets 0 even though Excel counts sheets from 1.
		/// </summary>
		public static List<ExcelSheetNameWithIndex> GetSheets(string filename)
		{
			if (!Path.GetExtension(filename).ToLower().Equals(".xlsx"))
				throw new NotSupportedException("Das Dateiformat wird nicht unterstützt! Es werden nur Excel .xlsx Dateien unterstützt!");

			var toReturn = new List<ExcelSheetNameWithIndex>();
			var workBook = new xl.XLWorkbook(filename);
			int i = 0;
			foreach (var sheet in workBook.Worksheets)
			{
				toReturn.Add(new ExcelSheetNameWithIndex(i, sheet.Name));
				i++;
			}
			return toReturn;
		}



        /// <summary>
        /// Decrements the COM reference count held by the runtime callable wrapper; any exception
        /// from that call, such as for an argument that is not a COM object, is swallowed.
        /// </summary>
        public static void ReleaseExcelObject(object obj)
        {
            try
            {
                Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch (Exception)
            {
                obj = null;
            }
        }

        public static string GetColumnSumFormula(int column, int fromRow, int toRow)
        {
            //=SUM(D26:D35)
            return string.Format("=SUM({0}{1}:{0}{2})", GetColumnName(column), fromRow, toRow);
        }

        /// <summary>
        /// Converts a 1-based column number to letters, building from the right. For example, with
        /// 28, (27 % 26) = 1 gives 'B' and dividend becomes 27 / 26 = 1, then modulo 0 gives 'A',
        /// so the result is "AB". Zero or negative input returns an empty string.
        /// </summary>
        public static string GetColumnName(int column)
        {
            int dividend = column;
            string columnName = String.Empty;
            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (dividend - modulo) / 26;
            }
            return columnName;
        }


        /// <summary>
        /// Inverse of GetColumnName, read left to right and case-insensitively: "AB" gives 0*26+1 =
        /// 1, then 1*26+2 = 28. An empty string returns 0, and characters other than letters are
        /// not rejected but added as their offset from 'A'.
        /// </summary>
        public static int GetColumnIndex(string columnName)
        {
            columnName = columnName.ToUpperInvariant();
            var sum = 0;
            for (var i = 0; i < columnName.Length; i++)
            {
                sum *= 26;
                sum += (columnName[i] - 'A' + 1);
            }

            return sum;
        }



        /// <summary>
        /// Keys are (row, column) pairs in Excel's 1-based cell coordinates. Each entry is written
        /// with its own COM call, whereas WriteRangeIntoCells sends a single array.
        /// </summary>
        public static void WriteValuesIntoCells(string fileName, string workSheet, Dictionary<Tuple<int, int>, object> cellWithValueDictionary)
        {
            ex._Workbook theWorkbook = null;
            ex._Worksheet theWorksheet = null;
            ApplicationClass theApplication = null;
            try
            {
                theApplication = new ApplicationClass();
                theWorkbook = theApplication.Workbooks.Open(fileName);
                theWorksheet = (ex._Worksheet)theWorkbook.Worksheets[workSheet];


                foreach (var kvp in cellWithValueDictionary)
                {
                    int row = kvp.Key.Item1;
                    int column = kvp.Key.Item2;
                    object value = kvp.Value;
                    theWorksheet.Cells[row, column] = value;
                }
                theWorkbook.Save();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (theWorkbook != null)
                    theWorkbook.Close();
                if (theApplication != null)
                {
                    theApplication.Quit();
                    ReleaseExcelObject(theApplication);
                }
            }

        }


        public static void WriteRangeIntoCells(string fileName, string workSheet, Dictionary<Tuple<int, int>, object> cellWithValueDictionary)
        {
            ex._Workbook theWorkbook = null;
            ex._Worksheet theWorksheet = null;
            ApplicationClass theApplication = null;
            try
            {
                theApplication = new ApplicationClass();
                theWorkbook = theApplication.Workbooks.Open(fileName);
                theWorksheet = (ex._Worksheet)theWorkbook.Worksheets[workSheet];

                // The smallest and largest rows and columns over all keys bound the rectangle that
                // is written in one call. For example, keys (3,2) and (5,4) give a 3x3 array with
                // (3,2) at [0,0] and (5,4) at [2,2]. An empty dictionary makes Min throw
                // InvalidOperationException before anything is written.
                int topMostRow = cellWithValueDictionary.Min(d => d.Key.Item1);
                int leftMostColumn = cellWithValueDictionary.Min(d => d.Key.Item2);
                int bottomMostRow = cellWithValueDictionary.Max(d => d.Key.Item1);
                int rightMostColumn = cellWithValueDictionary.Max(d => d.Key.Item2);

                // Positions inside the rectangle that have no dictionary entry stay null, and
                // because the whole rectangle is assigned, those cells are overwritten with empty
                // values.
                var dataContainer = new object[bottomMostRow - topMostRow + 1, rightMostColumn - leftMostColumn + 1];
                foreach (var kvp in cellWithValueDictionary)
                {
                    int row = kvp.Key.Item1;
                    int column = kvp.Key.Item2;
                    object value = kvp.Value;
                    dataContainer[row - topMostRow, column - leftMostColumn] = value;
                }

                // Retrieving  the corresponding range
                var topLeftRange = (ex.Range)theWorksheet.Cells[topMostRow, leftMostColumn];
                var bottomRightRange = (ex.Range)theWorksheet.Cells[bottomMostRow, rightMostColumn];
                ex.Range target = theWorksheet.Range[topLeftRange, bottomRightRange];
                // Setting the text number format before assigning Value2 makes Excel keep the
                // values as text instead of reinterpreting strings that look like numbers or
                // dates.
                target.NumberFormat = "@";
                target.Value2 = dataContainer;

                theWorksheet.Columns.AutoFit();
                theWorkbook.Save();
                ReleaseExcelObject(theWorksheet);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (theWorkbook != null)
                    theWorkbook.Close();
                if (theApplication != null)
                {
                    theApplication.Quit();
                    ReleaseExcelObject(theApplication);
                }
            }

        }
    }
}
