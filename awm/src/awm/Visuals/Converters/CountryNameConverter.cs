using zalnetec.awm.Geographic.Addresses;
using System;
using System.Windows.Data;
using Zalnetec.Library.Extensions;
using Zennetia.SyraLor;

namespace zalnetec.awm.Visuals.Converters
{
	/// <summary>
	/// Translates between a SyraLor Country and its display name in both directions through
	/// CountryNames.
	/// </summary>
	[System.Windows.Data.ValueConversion(typeof(Zennetia.SyraLor.Country), typeof(string))]
	public class CountryNameConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return CountryNames.ToString( (Zennetia.SyraLor.Country)(value) );
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The edited text is passed through as a possibly null string; the result for unknown
			// names depends on CountryNames.ToCountry.
			return CountryNames.ToCountry(value.ToStringIfNotNull());
		}
	}
}
