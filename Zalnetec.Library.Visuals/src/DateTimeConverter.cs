namespace Zalnetec.Library.Visuals.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Provides a <see cref="IValueConverter">Converter</see> for the <see cref="DateTime">datetime</see> type.
    /// </summary>
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class DateTimeConverter : IValueConverter
    {
        /// <summary>
        /// Converts a <see cref="DateTime"/> to a string representation.
        /// </summary>
        /// <param name="value">The <see cref="DateTime"/> value.</param>
        /// <param name="targetType">The <see cref="DateTime"/> type.</param>
        /// <param name="parameter">The date format string. If it's null the format 'dd.MM.yyyy' will be used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>A <see cref="string"/> as representation of the <see cref="DateTime"/> value, or an empty string if the value is null.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null binding source shows as an empty string instead of reaching the DateTime cast
            // below.
            if (value == null)
                return String.Empty;

            var formatString = "dd.MM.yyyy";
            if (parameter != null)
                formatString = parameter.ToString();

            // Formatting uses the current thread culture, not the binding culture, so month names
            // or separators in a custom parameter follow the thread's settings.
            return ((DateTime)value).ToString(formatString);
        }

        /// <summary>
        /// Gets called if the converter should convert back the datetime <see cref="string"/> to a <see cref="DateTime"/>.
        /// </summary>
        /// <param name="value">The <see cref="DateTime"/> string value.</param>
        /// <param name="targetType">The <see cref="DateTime"/> type.</param>
        /// <param name="parameter">The date format string. If it's null the format 'dd.MM.yyyy' will be used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>A <see cref="DateTime"/> representation of the original value, null for an empty value of a nullable target, or <see cref="DependencyProperty.UnsetValue"/> if the conversion failed.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // An empty or blank input only becomes null when the target is nullable; for a
                // plain DateTime the blank text falls through to ParseExact, which fails.
                if (Nullable.GetUnderlyingType(targetType) != null && String.IsNullOrWhiteSpace(value as String))
                    return null;

                var formatString = "dd.MM.yyyy";
                if (parameter != null)
                    formatString = parameter.ToString();

                // Parsing uses the invariant culture and must match the format exactly; with the
                // default, "5.3.2024" fails because single-digit day and month are rejected.
                return DateTime.ParseExact((string)value, formatString, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // A failed parse, including a non-string value, is reported to the binding as a
                // conversion failure.
                return DependencyProperty.UnsetValue;
            }
        }
    }
}
