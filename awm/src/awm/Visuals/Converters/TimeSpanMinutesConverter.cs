/*
 * Two-way converter between a TimeSpan and its length in minutes as a double; for example, 1 h 30
 * min gives 90. A null value converts to 0.
 */
using System;
using System.Windows.Data;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Visuals.Converters
{
    [ValueConversion(typeof(TimeSpan), typeof(double))]
    public class TimeSpanMinutesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if( value == null )
                return 0;

            return ((TimeSpan)value).TotalMinutes;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return TimeSpan.FromMinutes(value.ToString().ToDouble());
        }
    }
}
