using System;
using System.Linq;
using System.Windows.Data;

using zalnetec.awm.Waste;

namespace zalnetec.awm.Visuals.Converters
{
	/// <summary>Used to determine which fractions can have a primary bin attached.</summary>
	public class EnableBinFractionConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The exact type check means subclasses of Fraction and null are treated as enabled.
			if (value != null && value.GetType() == typeof(Fraction))
			{
				// Return true if fraction has no child fractions.
				return !FractionHelper.GetChildFractions((Fraction)value).Any();
			}
			return true;
		}

		public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only; returning null hands WPF no value to write back.
			return null;
		}
	}
}
