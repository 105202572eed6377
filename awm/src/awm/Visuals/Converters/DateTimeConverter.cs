/*
 * Formats a DateTime as a two-digit day, two-digit month and four-digit year separated by dots,
 * and parses the same pattern back.
 */
using zalnetec.awm.Geographic.Addresses;
using System;
using System.Globalization;
using System.Windows.Data;
using Zalnetec.Library.Extensions;
using Zennetia.SyraLor;

namespace zalnetec.awm.Visuals.Converters
{
	[System.Windows.Data.ValueConversion(typeof(DateTime), typeof(string))]
	public class DateTimeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value must be a boxed DateTime, and the time of day is dropped from the text.
			return ((DateTime)value).ToString("dd.MM.yyyy");
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Parsing is exact and culture-invariant, so input with a single-digit day or month
			// does not match the pattern and ParseExact throws a FormatException.
			return DateTime.ParseExact(value.ToStringIfNotNull(), "dd.MM.yyyy", CultureInfo.InvariantCulture);
		}
	}
}
