/*
 * Shows a decimal cell id as uppercase hexadecimal and turns hexadecimal input back into a decimal
 * string; both directions work on strings.
 */
using zalnetec.awm.Geographic.Addresses;
using System;
using System.Globalization;
using System.Windows.Data;
using Zalnetec.Library.Extensions;
using Zennetia.SyraLor;

namespace zalnetec.awm.Visuals.Converters
{
	[System.Windows.Data.ValueConversion(typeof(string), typeof(string))]
	public class DezToHexConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var cellId = value.ToStringIfNotNull();
			ulong cellIdDez = 0;
			// A failed parse, for example of empty, negative or non-numeric text, leaves 0, so
			// such input shows as 00.
			ulong.TryParse(cellId, out cellIdDez);
			// X2 pads the result to at least two digits: 10 gives 0A, 255 gives FF and 4096 gives
			// 1000.
			return cellIdDez.ToString("X2");
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var cellId = value.ToStringIfNotNull();
			ulong cellIdDez = 0;
			// Hex text such as FF becomes 255, and text that is not valid hex yields an empty
			// string.
			if (ulong.TryParse(cellId, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out cellIdDez))
				return cellIdDez.ToString();
            return string.Empty;
        }
	}
}
