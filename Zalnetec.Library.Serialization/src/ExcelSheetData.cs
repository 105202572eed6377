/*
 * Holds a sheet's name, index and DataTable together with row and column offsets that start at 1.
 */
using System.Data;

namespace Zalnetec.Library.Serialization
{
	public class ExcelSheetData
	{
		public ExcelSheetData()
		{
			RowOffset = 1;
			ColOffset = 1;
		}

		public string SheetName { get; set; }
		public int SheetIndex { get; set; }
		public int RowOffset { get; set; }
		public int ColOffset { get; set; }
		public DataTable DataTable { get; set; }
	}
}
