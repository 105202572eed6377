/*
 * Converts a System.Drawing.Bitmap for one-way bindings through the Convert extension from
 * Zalnetec.Library.Visuals; any other value, including null, becomes null.
 */
using System;
using System.Windows.Data;
using System.Drawing;
using System.Globalization;
using Zalnetec.Library.Visuals;

namespace zalnetec.awm.Visuals.Converters
{
    sealed class BitmapToBitmapSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bitmap = value as Bitmap;
            if (bitmap == null)
                return null;

            return bitmap.Convert();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
