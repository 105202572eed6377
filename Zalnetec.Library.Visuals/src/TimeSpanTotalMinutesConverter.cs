namespace Zalnetec.Library.Visuals.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using Zalnetec.Library.Extensions;

    /// <summary>
    /// Provides a <see cref="IValueConverter">Converter</see> for the <see cref="TimeSpan">TimeSpan type</see> as Total Minutes.
    /// </summary>
    [ValueConversion(typeof(TimeSpan), typeof(string))]
    public class TimeSpanTotalMinutesConverter : IValueConverter
    {
        /// <summary>
        /// Converts the <see cref="TimeSpan"/> value to TotalMinutes in double.
        /// </summary>
        /// <param name="value">The <see cref="TimeSpan"/> value.</param>
        /// <param name="targetType">The <see cref="TimeSpan"/> Type.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns><see cref="string"/> with double value, representated TotalMinutes of <see cref="TimeSpan"/>.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                // A null TimeSpan is shown as the double 0.0, not as a string like the other path.
                return 0.0;
            }
            var timeSpan = (TimeSpan)value;

            // The minutes are formatted with the current thread culture, e.g. 90 seconds gives
            // "1.5" or "1,5" depending on that culture.
            return timeSpan.TotalMinutes.ToString();
        }

        /// <summary>
        /// Gets called if the converter should convert pack the TotalMinutes to a <see cref="TimeSpan">TimeSpan type</see>.
        /// </summary>
        /// <param name="value">The double value as <see cref="string"/>.</param>
        /// <param name="targetType">The <see cref="TimeSpan"/> Type.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>An <see cref="TimeSpan"/> representation of the original double value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Blank input for a nullable target gives TimeSpan.Zero, not null; for a
                // non-nullable target it goes on to parsing and ends in the catch.
                if (Nullable.GetUnderlyingType(targetType) != null && String.IsNullOrWhiteSpace(value as String))
                    return TimeSpan.Zero;

                return TimeSpan.FromMinutes(value.ToString().ToDouble());
            }
            catch (Exception)
            {
                // Any failure, including null input or an out-of-range value, yields a zero
                // duration.
                return TimeSpan.Zero;
            }
        }
    }
}
