/*
 * Converts between a TrackingOrigin number held as a string and that enum member's description
 * text. Convert accepts only a string that parses to an int defined in TrackingOrigin; any other
 * input, including null, returns null.
 */
using Zalnetec.Library.Extensions;
using System;
using System.Windows.Data;
using zalnetec.awm.Transport.Trackings;

namespace zalnetec.awm.Visuals.Converters
{
    public class StringToTrackingOriginEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int intVal;
            if (value is string && int.TryParse( (string) value, out intVal ) && Enum.IsDefined(typeof(TrackingOrigin), intVal) )
            {
                return ((TrackingOrigin)intVal).GetDescription();
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if( value != null )
            {
                // The value is looked up by its description text and returned as an int. A null
                // value returns null.
                return (int)(object) typeof(TrackingOrigin).GetEnumValueForDescription(value as string);
            }
            return null;
        }
    }
}
