/*
 * Binding converter that maps a Boolean validation result to a success image for true and another
 * image for false. Both images are embedded resources loaded into static GDI+ bitmaps. Each
 * instance converts them into frozen BitmapSources and releases the GDI handles right away.
 * ConvertBack is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Globalization;

namespace zalnetec.awm.Visuals.Converters
{
    [ValueConversion(typeof(Boolean), typeof(String))]
    public class RoadNetworkValidationIconConverter : IValueConverter
    {
        private static System.Drawing.Bitmap iconSuccessful = new System.Drawing.Bitmap( typeof(RoadNetworkValidationIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.includes.icon_status_accept.png"));
        /// <summary>
        /// These resources are looked up through this type's own assembly, under the includes
        /// folder rather than the icons folder the other status converters use.
        /// </summary>
        private static System.Drawing.Bitmap iconFailed = new System.Drawing.Bitmap(typeof(RoadNetworkValidationIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.includes.icon_status_unknown.png"));

        private BitmapSource iconSuccessfulSource;
        private BitmapSource iconFailedSource;

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public RoadNetworkValidationIconConverter()
        {
            // The shared size options are empty, so both images keep their native size.
            IntPtr hBitmap = iconSuccessful.GetHbitmap();
            BitmapSizeOptions sizeOptions = BitmapSizeOptions.FromEmptyOptions();
            iconSuccessfulSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            DeleteObject(hBitmap);
            iconSuccessfulSource.Freeze();
            hBitmap = iconFailed.GetHbitmap();
            iconFailedSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            DeleteObject(hBitmap);
            iconFailedSource.Freeze();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws when value is null or is not a Boolean.
            if ((Boolean)value)
            {
                return iconSuccessfulSource;
            }
            return iconFailedSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
