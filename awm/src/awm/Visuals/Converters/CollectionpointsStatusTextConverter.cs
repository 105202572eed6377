/*
 * Builds a multi-line German summary from a list of ScenarioLinkListDisplayMode values, with one
 * line for each recognised entry. Deriving from MarkupExtension lets XAML use the converter inline
 * without declaring it as a resource.
 */
using zalnetec.awm.Planning.Clustering;
using static zalnetec.awm.Planning.Clustering.ClusteringCoverageXUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows.Markup;

namespace zalnetec.awm.Visuals.Converters
{
	public class CollectionpointsStatusTextConverter : MarkupExtension, IValueConverter
	{
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// Each XAML use creates its own instance, and that instance is itself returned as the
			// converter.
			return this;
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var resultText = new StringBuilder();

			if (value != null)
			{
				// The value must be a List of modes, not just any enumerable, or the cast throws.
				List<ScenarioLinkListDisplayMode> displayModes = (List<ScenarioLinkListDisplayMode>)value;
				// A mode that appears twice adds its line twice, and modes without a case add
				// nothing.
				foreach (var item in displayModes)
				{
					switch (item)
					{
						case ScenarioLinkListDisplayMode.UnlinkedCollectionPoints:
							resultText.Append("Nicht verknüpfte Sammelstellen vorhanden." + Environment.NewLine);
							break;
						case ScenarioLinkListDisplayMode.BrokenLinks:
							resultText.Append("Defekte Verbindungen vorhanden." + Environment.NewLine);
							break;
						case ScenarioLinkListDisplayMode.NotRequiredCollectionPoints:
							resultText.Append("Nicht benötigte Sammelstellen vorhanden." + Environment.NewLine);
							break;
						case ScenarioLinkListDisplayMode.CollectionPointsWithPickupInformation:
							resultText.Append("Sammelstellen mit nicht überprüften Abholpunkt-Informationen vorhanden." + Environment.NewLine);
							break;
						default:
							break;
					}
				}
			}

			// Trim removes the final line break, so two modes give two lines with no trailing
			// newline. An empty list, a null value or a list of only unhandled modes yields null
			// rather than an empty string.
			return string.IsNullOrEmpty(resultText.ToString()) ? null : resultText.ToString().Trim();
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
