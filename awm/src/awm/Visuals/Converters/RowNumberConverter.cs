/*
 * Multi-binding converter that shows a one-based row number. The first value is the row item and
 * the second is its DataGrid, and the result is the item's index plus one, as text.
 */
using System;
using System.Windows.Data;
using Microsoft.Windows.Controls;

namespace zalnetec.awm.Visuals.Converters
{
    public class RowNumberConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object item = values[0];
            DataGrid dg = values[1] as DataGrid;
            if (dg != null)
            {
                // The first row shows 1. IndexOf returns -1 for an item that is not in Items,
                // which shows as 0. If the second value is not a DataGrid, the result is an empty
                // string.
                int rowNumber = dg.Items.IndexOf(item) + 1;
                return rowNumber.ToString();
            }
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
