/*
 * Converts a LatLon to text and back through SyralorExtensions, and reports any failure to the
 * user through ExceptionXUI instead of letting it reach the binding.
 */
using zalnetec.awm.Syralor;
using Zalnetec.Library.Visuals;
using System;
using System.Windows;
using System.Windows.Data;
using Zennetia.SyraLor;

namespace zalnetec.awm.Visuals.Converters
{
	/// <summary>
	/// Formats coordinates through SyralorExtensions using the invariant culture, independent of
	/// the UI culture.
	/// </summary>
	[System.Windows.Data.ValueConversion(typeof(LatLon), typeof(string))]
	public class LatLonConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				// The cast is inside the try, so a null or non-LatLon value is also reported, and
				// an empty string is shown.
				return SyralorExtensions.ToInvariantString((LatLon)value);
			}
			catch (Exception exc)
			{
				ExceptionXUI.Show("Fehler beim Umwandeln der Koordinate", exc);
			}
			return "";
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				// Non-string input fails the cast and is handled the same way as unparsable text.
				return SyralorExtensions.ToLatLon((string)value);
			}
			catch (Exception exc)
			{
				ExceptionXUI.Show("Fehler beim Umwandeln der Koordinate", exc);
			}
			// After an error, the binding source receives LatLon.Empty.
			return LatLon.Empty;
		}
	}
}
