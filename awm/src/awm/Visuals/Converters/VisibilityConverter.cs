/*
 * Two-way converter between a value and Visibility. A Boolean maps true to Visible and false to
 * Collapsed. Null counts as false, and any other object counts as true. A parameter whose text
 * parses as true inverts every result of Convert.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace zalnetec.awm.Visuals.Converters
{
    [ValueConversion(typeof(Visibility), typeof(Boolean))]
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Boolean invert = false;
            if( parameter != null )
            {
                // Boolean.Parse accepts only true or false text, in any letter case, so a
                // parameter with any other text throws.
                invert = Boolean.Parse(parameter.ToString());
            }

            if (value is Boolean)
            {
                if ((Boolean)value)
                {
                    if( invert )
                        return Visibility.Collapsed;
                    return Visibility.Visible;
                }
                else
                {
                    if (invert)
                        return Visibility.Visible;
                    return Visibility.Collapsed;
                }
            }
            else if (value == null)
            {
                if (invert)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            else
            {
                // A non-null value that is not a Boolean, such as a selected object, shows the
                // element unless the result is inverted.
                if (invert)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden and Collapsed both map to false. The parameter is not read here, so an
            // inverted binding is not inverted back.
            switch ((Visibility)value)
            {
                case Visibility.Collapsed:
                    return false;
                case Visibility.Hidden:
                    return false;
                case Visibility.Visible:
                    return true;
                default:
                    return false;
            }
        }
    }
}
