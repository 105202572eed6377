namespace Zalnetec.Library.Visuals.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    using Zalnetec.Library.Extensions;

    /// <summary>
    /// Provides a <see cref="IValueConverter">Converter</see> for the <see cref="double">double type</see> as a percent representation.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class PercentageConverter : IValueConverter
    {
        /// <summary>
        /// Converts a <see cref="Double"/> to a percent representation.
        /// </summary>
        /// <param name="value">The <see cref="double"/> value in percent format.</param>
        /// <param name="targetType">The <see cref="double"/> Type.</param>
        /// <param name="parameter">The parameterization <see cref="object"/> for conversion. This should be <see cref="Int32"/>, since the Number of Decimals. If it's null <see cref="int">int</see> 2 will be used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>A <see cref="string"/> percent representation of the <paramref name="value"/>.</returns>
        /// <example> If the value 0.65 will be inputted, the return value will by '65 %'.</example>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var decimals = 2;
            if (parameter != null)
                decimals = parameter.ToString().ToInt();

            // The value is scaled by 100 before formatting: 0.65 with decimals 2 becomes 65 scaled
            // to two decimals, followed by " %".
            return ((double)value * 100).ToInvariantString(decimals) + " %";
        }

        /// <summary>
        /// Gets called if the converter should convert pack the percent representation to a <see cref="double">double type</see>.
        /// </summary>
        /// <param name="value">The percent representation.</param>
        /// <param name="targetType">The <see cref="double">double</see> Type.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>The <see cref="double">double type</see> based on the percent representation.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The percent sign and surrounding spaces are stripped before dividing by 100: "65
                // %" gives 0.65.
                return (value as String).Replace("%", "").Trim().ToDouble() / 100;
            }
            catch (Exception)
            {
                // Null or unparseable input is reported to the binding as a conversion failure.
                return DependencyProperty.UnsetValue;
            }
        }

    }
}
