namespace Zalnetec.Library.Visuals.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Provides a <see cref="IValueConverter">Converter</see> for the <see cref="double">double type</see>.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class NumberConverter : IValueConverter
    {
        /// <summary>
        /// Holds the last convert string which was <b>NOT</b> passed by convert back, for not loosing precision
        /// </summary>
        private string lastConvertBackString = null;

        /// <summary>
        /// Holds the value parsed from <see cref="lastConvertBackString"/>.
        /// </summary>
        private double lastConvertBackValue;

        /// <summary>
        /// Converts a <see cref="Double"/> value.
        /// </summary>
        /// <param name="value">The <see cref="double"/> value.</param>
        /// <param name="targetType">The double type.</param>
        /// <param name="parameter">The parameterization <see cref="object"/> for conversion. This should be a string format, if it's null the Number Format 'F2' will used.</param>
        /// <param name="culture">The <see cref="CultureInfo"/> for culture-specific conversion. If null the culture 'de-DE' will be taken.</param>
        /// <returns>A <see cref="string"/> representation of the original <paramref name="value"/>.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-double value, including a boxed int or a null, is shown as null.
            if (!(value is double)) return null;

            var formatString = "F2";

            if (parameter != null)
                formatString = parameter.ToString();

            var convertCulture = culture;
            if (convertCulture == null)
                convertCulture = new CultureInfo("de-DE");

            // Text just parsed by ConvertBack is shown as typed, while the value still matches it,
            // instead of being re-formatted, so "1.50" stays "1.50" instead of turning into "1,50"
            // under F2. It is used once, then cleared on the next line.
            var result = this.lastConvertBackString != null && (double)value == this.lastConvertBackValue
                ? this.lastConvertBackString
                : ((double)value).ToString(formatString, convertCulture);
            this.lastConvertBackString = null;
            return result;
        }

        /// <summary>
        /// Gets called if the converter should convert pack the number string to an <see cref="double">double type</see>.
        /// </summary>
        /// <param name="value">The double value.</param>
        /// <param name="targetType">The double type.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>An <see cref="double">double</see> representation of the original value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string)) return null;

            // Commas become dots so German and invariant input both parse, e.g. "3,5" becomes
            // "3.5". Thousands separators are turned into decimal points too: "1.234,5" becomes
            // "1.234.5", which fails to parse.
            var input = ((string)value).Replace(',', '.');
            if (System.Double.TryParse(input, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var result))
            {
                // The dot-normalised text is kept, so after editing, the display shows dots even
                // under de-DE.
                lastConvertBackString = input;
                lastConvertBackValue = result;
                return result;
            }

            // Returning null for unparseable text reaches a double source as null, not as a
            // validation error raised here.
            return null;
        }

    }
}
