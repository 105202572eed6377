/*
 * Shows a data grid row's position as a 1-based number; for example, the row at index 0 displays
 * as 1.
 */
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.IO;
using Zalnetec.Library.Serialization;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Zalnetec.Library.Visuals;
using Microsoft.Windows.Controls;

namespace zalnetec.awm.Visuals.Converters
{
	public class DataGridRowToIndexConverter : IValueConverter
	{
		private static DataGridRowToIndexConverter converter;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Anything that is not a toolkit DataGridRow, null included, yields -1 instead of
			// throwing.
			DataGridRow row = value as DataGridRow;
			if (row != null)
			{
				// GetIndex is zero-based, hence the +1.
				return row.GetIndex() + 1;
			}

			return -1;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotImplementedException();
		}
	}
}
