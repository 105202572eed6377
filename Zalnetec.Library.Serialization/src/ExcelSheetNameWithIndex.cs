/*
 * Pairs a worksheet's name with its index, as built by ExcelHelper.GetSheets, plus a selection
 * flag that defaults to false.
 */
using System;

namespace Zalnetec.Library.Serialization
{
	public class ExcelSheetNameWithIndex
	{
		public ExcelSheetNameWithIndex()
		{
		}

		public ExcelSheetNameWithIndex(int index, string name, bool isSelected = false)
		{
			Index = index;
			Name = name;
			IsSelected = isSelected;
		}

		public int Index { get; set; }
		public string Name { get; set; }
		public bool IsSelected { get; set; }
	}
}
