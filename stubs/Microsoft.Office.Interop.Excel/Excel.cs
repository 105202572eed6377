// Stand-in for Microsoft.Office.Interop.Excel: Excel is a host program that is not here.
// Only the members that Zalnetec.Library.Serialization.ExcelHelper calls; the workbook is opened,
// written and saved through ClosedXML instead of an Excel process.
using System;
using System.Collections.Generic;
using xl = ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class ApplicationClass
    {
        public ApplicationClass()
        {
            Workbooks = new Workbooks();
        }

        public Workbooks Workbooks { get; private set; }

        /// <summary>No Excel process runs here: the workbooks close themselves.</summary>
        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Open(string filename)
        {
            return new Workbook(new xl.XLWorkbook(filename));
        }
    }

    public interface _Workbook
    {
        Sheets Worksheets { get; }
        void Save();
        void Close();
    }

    public class Workbook : _Workbook
    {
        private readonly xl.XLWorkbook workbook;

        internal Workbook(xl.XLWorkbook workbook)
        {
            this.workbook = workbook;
            Worksheets = new Sheets(workbook);
        }

        public Sheets Worksheets { get; private set; }

        public void Save()
        {
            workbook.Save();
        }

        public void Close()
        {
            workbook.Dispose();
        }
    }

    public class Sheets
    {
        private readonly xl.XLWorkbook workbook;

        internal Sheets(xl.XLWorkbook workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>A sheet by name, or by one-based position as in Excel.</summary>
        public object this[object index]
        {
            get
            {
                var sheet = index is int position ? workbook.Worksheet(position) : workbook.Worksheet(index.ToString());
                return new Worksheet(sheet);
            }
        }
    }

    public interface _Worksheet
    {
        Cells Cells { get; }
        RangeAccessor Range { get; }
        Range Columns { get; }
    }

    public class Worksheet : _Worksheet
    {
        internal Worksheet(xl.IXLWorksheet sheet)
        {
            Cells = new Cells(sheet);
            Range = new RangeAccessor(sheet);
            Columns = new Range(sheet.Columns());
        }

        public Cells Cells { get; private set; }
        public RangeAccessor Range { get; private set; }
        public Range Columns { get; private set; }
    }

    /// <summary>Worksheet.Cells[row, column]: reading gives the cell as a Range, writing sets its value.</summary>
    public class Cells
    {
        private readonly xl.IXLWorksheet sheet;

        internal Cells(xl.IXLWorksheet sheet)
        {
            this.sheet = sheet;
        }

        public object this[int row, int column]
        {
            get { return new Range(sheet.Range(row, column, row, column)); }
            set { sheet.Cell(row, column).Value = value; }
        }
    }

    /// <summary>Worksheet.Range[topLeft, bottomRight].</summary>
    public class RangeAccessor
    {
        private readonly xl.IXLWorksheet sheet;

        internal RangeAccessor(xl.IXLWorksheet sheet)
        {
            this.sheet = sheet;
        }

        public Range this[object cell1, object cell2]
        {
            get
            {
                var from = ((Range)cell1).XlRange.RangeAddress.FirstAddress;
                var to = ((Range)cell2).XlRange.RangeAddress.LastAddress;
                return new Range(sheet.Range(from, to));
            }
        }
    }

    public class Range
    {
        private readonly xl.IXLColumns columns;

        internal Range(xl.IXLRange range)
        {
            XlRange = range;
        }

        internal Range(xl.IXLColumns columns)
        {
            this.columns = columns;
        }

        internal xl.IXLRange XlRange { get; private set; }

        public object NumberFormat
        {
            get { return XlRange.Style.NumberFormat.Format; }
            set { XlRange.Style.NumberFormat.Format = value?.ToString(); }
        }

        /// <summary>Writes a two-dimensional array into the range, its [0,0] at the top-left cell.</summary>
        public object Value2
        {
            set
            {
                var values = (object[,])value;
                for (var r = 0; r < values.GetLength(0); r++)
                    for (var c = 0; c < values.GetLength(1); c++)
                        XlRange.Cell(r + 1, c + 1).Value = values[r, c];
            }
        }

        public void AutoFit()
        {
            columns.AdjustToContents();
        }
    }
}
