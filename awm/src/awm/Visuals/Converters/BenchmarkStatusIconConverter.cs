/*
 * Maps a BenchmarkState value to one of four 16x16 chart icons for WPF bindings. The PNGs are
 * decoded once from embedded resources into static GDI+ bitmaps when the type is initialized. Each
 * constructor then turns them into frozen WPF BitmapSource images held by that instance, and
 * Convert only picks one of those by state. Conversion runs one way only, since ConvertBack always
 * throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using zalnetec.awm.Analysis.Benchmarks;

namespace zalnetec.awm.Visuals.Converters
{
    [ValueConversion(typeof(BenchmarkState), typeof(string))]
    public class BenchmarkStatusIconConverter : IValueConverter
    {
        /// <summary>
        /// The source bitmaps are shared static fields; the converted images below are created per
        /// instance.
        /// </summary>
        private static System.Drawing.Bitmap iconPending = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-chart-gray@16x16.png"));
        private static System.Drawing.Bitmap iconOK = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-chart-green@16x16.png"));
        private static System.Drawing.Bitmap iconWarning = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-chart-orange@16x16.png"));
        private static System.Drawing.Bitmap iconError = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-chart-red@16x16.png"));

        /// <summary>
        /// These are set in the constructor, one per icon, and only read afterwards by Convert.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapSource iconPendingDest;
        private System.Windows.Media.Imaging.BitmapSource iconOkDest;
        private System.Windows.Media.Imaging.BitmapSource iconWarningDest;
        private System.Windows.Media.Imaging.BitmapSource iconErrorDest;

        /// <summary>
        /// Frees the GDI bitmap handle made by GetHbitmap; each GetHbitmap call creates a new
        /// handle that must be released by hand, or a GDI object leaks per call.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public BenchmarkStatusIconConverter()
        {
            // The same four steps repeat for each icon: get a GDI handle, build a BitmapSource
            // from it, freeze the image, delete the handle.
            IntPtr bitmapPending = iconPending.GetHbitmap();
            // Empty size options and an empty Int32Rect keep each icon at its original size.
            System.Windows.Media.Imaging.BitmapSizeOptions sizeOptions = System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions();
            iconPendingDest = Imaging.CreateBitmapSourceFromHBitmap(bitmapPending, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            // Frozen so the image is read-only and can be shared across threads and bindings.
            iconPendingDest.Freeze();
            // The handle is deleted only after the BitmapSource has been built from it, because
            // CreateBitmapSourceFromHBitmap reads the pixels through that handle.
            DeleteObject(bitmapPending);

            IntPtr bitmapOk = iconOK.GetHbitmap();
            iconOkDest = Imaging.CreateBitmapSourceFromHBitmap(bitmapOk, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconOkDest.Freeze();
            DeleteObject(bitmapOk);

            IntPtr bitmapWarning = iconWarning.GetHbitmap();
            iconWarningDest = Imaging.CreateBitmapSourceFromHBitmap(bitmapWarning, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconWarningDest.Freeze();
            DeleteObject(bitmapWarning);

            IntPtr bitmapError = iconError.GetHbitmap();
            iconErrorDest = Imaging.CreateBitmapSourceFromHBitmap(bitmapError, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconErrorDest.Freeze();
            DeleteObject(bitmapError);
		}

        /// <summary>
        /// For example, BenchmarkState.Warning returns the orange chart image of this instance;
        /// every call returns the same frozen object for the same state, so all bindings on one
        /// converter share it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value or a value of another type throws an InvalidCastException here.
            BenchmarkState state = (BenchmarkState)value;
            switch (state)
            {
                case BenchmarkState.Failed:
                    return iconErrorDest;
                case BenchmarkState.Warning:
                    return iconWarningDest;
                case BenchmarkState.Successful:
                    return iconOkDest;
                case BenchmarkState.Unknown:
                    return iconPendingDest;

            }
            // Any BenchmarkState not listed above shows no icon.
            return null;
        }

        /// <summary>
        /// Turning an icon back into a state is not supported, so a binding that writes back to its
        /// source fails with this exception.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
