using System;
using System.Windows.Controls;
using System.Windows.Data;

using zalnetec.awm.Waste;

namespace zalnetec.awm.Visuals.Converters
{
	/// <summary>Decides whether a combo box item holds a valid parent fraction.</summary>
	public class EnableParentFractionConverter : IMultiValueConverter
	{
		/// <summary>
		/// Returns true, meaning enabled, whenever the inputs do not have the expected shape.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// First value is the fraction to check. Second is the ComboBoxItem whose content is the candidate fraction.
			if (values.Length == 2
				&& values[0] != null && values[1] != null
				&& values[0].GetType() == typeof(Fraction)
				&& values[1].GetType() == typeof(ComboBoxItem)
				&& values[1].GetType().GetProperty("Content") != null
				&& values[1].GetType().GetProperty("Content")?.GetValue(values[1], null)?.GetType() == typeof(Fraction))
			{
				var fraction = (Fraction)values[0];
				var rowFraction = ((Fraction)values[1].GetType().GetProperty("Content")?.GetValue(values[1], null));
				// The row fraction is passed as the candidate parent of the fraction being edited.
				return FractionHelper.IsValidParentFraction(rowFraction, fraction);
			}
			return true;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
