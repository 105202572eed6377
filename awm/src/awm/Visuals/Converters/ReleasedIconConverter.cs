/*
 * Binding converter that shows one of two embedded 16x16 images for a Boolean: one for true and
 * the other for false. The GDI+ bitmaps are shared statically by the type. Each instance builds
 * its own frozen BitmapSource copies in its constructor, so Convert only chooses between two ready
 * images. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace zalnetec.awm.Visuals.Converters
{
    [ValueConversion(typeof(Boolean), typeof(String))]
    public class ReleasedIconConverter : IValueConverter
    {
        private static System.Drawing.Bitmap iconReleased = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.streamline-icon-check@16x16.png"));
        private static System.Drawing.Bitmap iconNotReleased = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.streamline-icon-lock-2@16x16.png"));

        private BitmapSource iconReleasedDest;
        private BitmapSource iconNotReleasedDest;

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public ReleasedIconConverter()
        {
            // For each image the handle is created, turned into a BitmapSource, and deleted with
            // DeleteObject. The image is frozen afterwards so that bindings can share it
            // read-only.
            IntPtr hBitmap = ReleasedIconConverter.iconReleased.GetHbitmap();
            BitmapSizeOptions sizeOptions = BitmapSizeOptions.FromEmptyOptions();
            iconReleasedDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            DeleteObject(hBitmap);
            iconReleasedDest.Freeze();
            hBitmap = iconNotReleased.GetHbitmap();
            iconNotReleasedDest = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            DeleteObject(hBitmap);
            iconNotReleasedDest.Freeze();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws for null or for a value that is not a Boolean, so the
            // binding source must supply a bool.
            if ((Boolean)value)
            {
                return iconReleasedDest;
            }
            return iconNotReleasedDest;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
