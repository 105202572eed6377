/*
 * Combines three bound values into one label. The third value is parsed as an integer quota; at
 * 100 or more only the first value is shown, and below that the first is followed by the second in
 * parentheses.
 */
using System;
using System.Windows.Data;

namespace zalnetec.awm.Visuals.Converters
{
	public class GetStringForProvisionQuotaConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			int quota;
			// The quota is parsed from its string form, so 80 and "80" both work but 80.5 does
			// not. A wrong value count or an unparsable quota returns null.
			if (values.Length == 3
				&& Int32.TryParse(values[2].ToString(), out quota))
			{
				string result;
				if (quota >= 100)
				{
					result = ConvertToString(values[0]);
					// With a full quota, a null text becomes an empty string.
					if (result == null)
					{
						return "";
					}
				}
				else
				{
					// For example, quota 80 with values 12.5 and 3.333 gives "12.5 (3.33)".
					result = ConvertToString(values[0]) + " (" + ConvertToString(values[1]) + ")";
				}

				return result;
			}

			return null;
		}

		private string ConvertToString(object obj)
		{
			double value;
			if (obj is Double)
			{
				value = (double)obj;
			}
			else
			{
				return obj.ToString();
			}

			// The format 0.## keeps at most two decimals and drops trailing zeros, so 12.0 gives
			// 12. The decimal separator follows the current culture.
			return value.ToString("0.##");
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
