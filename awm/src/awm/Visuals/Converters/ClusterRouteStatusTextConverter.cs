/*
 * Turns a ClusterRouteStatus into a fixed German sentence that describes the route's state. The
 * converter holds no state and works one way only.
 */
using zalnetec.awm.Planning.Clustering;
using System;
using System.Windows.Data;

namespace zalnetec.awm.Visuals.Converters
{
	[System.Windows.Data.ValueConversion(typeof(Cluster), typeof(string))]
	public class ClusterRouteStatusTextConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Unboxing requires a ClusterRouteStatus; null or another type throws.
			var status = (ClusterRouteStatus)value;

			switch (status)
			{
				case ClusterRouteStatus.Failed:
					return "Die Berechnung der Route ist fehlgeschlagen";
				case ClusterRouteStatus.Valid:
					return "Die Route ist vollständig";
				case ClusterRouteStatus.Optimizing:
					return "Die Route wird gerade berechnet";
				case ClusterRouteStatus.Uncovered:
					return "Die Route enthält noch nicht alle Sammelstellen aus der geplanten Tour";
				case ClusterRouteStatus.MultipleCoverage:
					return "Die Route enthält Sammelstellen aus der Tour mehrfach";
				case ClusterRouteStatus.NotRequiredCollectionSections:
					return "Die Route enthält nicht benötigte Sammelstreckenabschnitte";
				case ClusterRouteStatus.NoRoute:
					return "Es wurde noch keine Route berechnet";
				// Any status without its own case, such as an undefined numeric value, gets the
				// generic technical-problem message instead of an exception.
				default:
					return "Es liegt ein technisches Problem mit der Route vor";
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
