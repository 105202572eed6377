namespace Zalnetec.Library.Visuals.Converters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;

    /// <summary>
    /// Provides a <see cref="IValueConverter">Converter</see> for the <see cref="DateTime">datetime</see> type.
    /// </summary>
    [ValueConversion(typeof(DateTime), typeof(String))]
    public class DateTimeToSeasonConverter : IValueConverter
    {
        /// <summary>
        /// Converts a <see cref="DateTime"/> to a string representation.
        /// </summary>
        /// <param name="value">The <see cref="DateTime"/> value.</param>
        /// <param name="targetType">The <see cref="DateTime"/> type.</param>
        /// <param name="parameter">The parameterization <see cref="object"/> for conversion.</param>
        /// <param name="culture">The <see cref="CultureInfo"/> for culture-specific conversion.</param>
        /// <returns>A <see cref="string"/> as representation of the <see cref="DateTime"/> value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            // Only day and month are shown, without leading zeros: 5 March becomes "5.3.".
            var dateToConvert = (DateTime)value;

            return $"{dateToConvert.Day}.{dateToConvert.Month}.";
        }

        /// <summary>
        /// Gets called if the converter should convert pack the datetime <see cref="string"/> to a <see cref="DateTime"/>.
        /// </summary>
        /// <param name="value">The <see cref="DateTime"/> string value.</param>
        /// <param name="targetType">The <see cref="DateTime"/> type.</param>
        /// <param name="parameter">The parameterization <see cref="object"/> for conversion.</param>
        /// <param name="culture">The <see cref="CultureInfo"/> for culture-specific conversion.</param>
        /// <returns>A <see cref="DateTime"/> representation of the original value.</returns>
        /// <exception cref="FormatException">Will be raised if the convertion failed.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            var dateTimeString = (string)value;

            // Get Delimiter
            string[] dateTokenized = null;
            // The first delimiter found wins in the order dot, comma, hyphen, so "5.3-" splits on
            // the dot.
            if (dateTimeString.Contains("."))
                dateTokenized = dateTimeString.Split('.');
            else if (dateTimeString.Contains(","))
                dateTokenized = dateTimeString.Split(',');
            else if (dateTimeString.Contains("-"))
                dateTokenized = dateTimeString.Split('-');

            // A single token without a delimiter leaves the array null; an input like "5." yields
            // an empty second token and is rejected here, while "5" alone with no delimiter also
            // ends up here.
            if (dateTokenized == null || String.IsNullOrEmpty(dateTokenized.ElementAt(1)))
                throw new FormatException("Der eingegeben Wert ist nicht gültig. Geben Sie ein Datum mit dem Format 'dd.MM.', 'dd,MM,' oder 'dd-MM' ein.");

            DateTime seasonDate;
            try
            {
                // The year is fixed at 1000 so only day and month carry meaning; 1000 is not a
                // leap year, so 29 February throws ArgumentOutOfRangeException.
                seasonDate = new DateTime(1000, Int32.Parse(dateTokenized[1]), Int32.Parse(dateTokenized[0]));
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this line.
                throw ex;
            }

            return seasonDate;
        }
    }
}
