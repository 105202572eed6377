/*
 * Joins the descriptions of a sequence of TrackingOrigin values into one comma-separated string.
 */
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace zalnetec.awm.Visuals.Converters
{
	public class TrackingOriginsToDescriptionConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Null, or any value that is not such a sequence, gives an empty string.
			var origins = value as IEnumerable<zalnetec.awm.Transport.Trackings.TrackingOrigin>;
			if (origins != null)
			{
				// Each origin's GetDescription text is taken in order. Two origins give their
				// texts joined by a comma and a space, and an empty sequence yields an empty
				// string.
				var descriptions = origins.Select(enumValue => enumValue.GetDescription()).ToList();
				return String.Join(", ", descriptions);
			}
			return String.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
