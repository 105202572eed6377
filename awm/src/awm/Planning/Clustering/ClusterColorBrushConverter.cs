using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace zalnetec.awm.Planning.Clustering
{
    /// <summary>
    /// Wandelt die Farbe eines Clusters (System.Drawing.Color) in einen Pinsel für die Clusterliste.
    /// </summary>
    public class ClusterColorBrushConverter : IValueConverter
    {
        public static readonly ClusterColorBrushConverter Instance = new ClusterColorBrushConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is System.Drawing.Color color)
            {
                return new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            }
            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
