/*
 * Binding converter that shows the turn cost from one ArcRouteSection to the next section in the
 * Route property. It finds the section's position in Route.Sections, takes the section after it,
 * and reads the cost of the connection between their two arcs. A cost of int.MaxValue is shown as
 * "x".
 */
using System;
using System.Windows.Data;
using System.Linq;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.RoadNetworks;

namespace zalnetec.awm.Visuals.Converters
{
    [ValueConversion(typeof(ArcRouteSection), typeof(string))]
    public class TurnTypeCostConverter : IValueConverter
    {
        public ArcRoute Route { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if( value != null && Route != null )
            {
                ArcRouteSection section = (ArcRouteSection)value;
                int idx = Route.Sections.IndexOf(section);
                // The last section has no successor, so it yields null.
                if (idx < Route.Sections.Count - 1)
                {
                    ArcRouteSection nextSection = Route.Sections[idx + 1];
                    // Costs are read only for arcs listed as connected; otherwise null is returned
                    // and the cell stays empty.
                    if (section.Arc.Connections.Contains(nextSection.Arc))
                    {
                        int cost = section.Arc.GetConnectionAttributes(nextSection.Arc).Costs;
                        if (cost == int.MaxValue)
                            return "x";

                        // Returned as a boxed int rather than a string; for example, a cost of 5
                        // shows as 5.
                        return cost;
                    }
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        
    }
}
