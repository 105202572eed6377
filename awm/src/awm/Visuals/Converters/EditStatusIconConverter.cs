/*
 * Binding converter that turns an EditState into one of five 16x16 status images. The GDI+ bitmaps
 * are loaded once per type from embedded resources. Each converter instance then copies them into
 * frozen WPF BitmapSource objects in its constructor, so Convert only picks an image that is
 * already built. States not listed give null, and ConvertBack is not supported.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using zalnetec.awm.Transport;

namespace zalnetec.awm.Visuals.Converters
{
    [ValueConversion(typeof(EditState), typeof(String))]
    public class EditStatusIconConverter : IValueConverter
    {
        /// <summary>
        /// The resource names are looked up in the assembly that contains
        /// BenchmarkStatusIconConverter, so the images must be embedded in that assembly.
        /// </summary>
        private static System.Drawing.Bitmap iconPending = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-question-gray@16x16.png"));
        private static System.Drawing.Bitmap iconOK = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-check-green@16x16.png"));
        private static System.Drawing.Bitmap iconWarning = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-exclamation-orange@16x16.png"));
        private static System.Drawing.Bitmap iconError = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.light-cross-red@16x16.png"));
        private static System.Drawing.Bitmap iconMaster = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-check-blue@16x16.png"));

        private BitmapSource iconPendingDest;
        private BitmapSource iconOkDest;
        private BitmapSource iconWarningDest;
        private BitmapSource iconErrorDest;
        private BitmapSource iconMasterDest;

        /// <summary>
        /// Frees a GDI bitmap handle. GetHbitmap creates a new native handle on every call, and the
        /// garbage collector does not release it.
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);

        public EditStatusIconConverter()
        {
            // Every icon goes through the same steps: create an HBITMAP, build a BitmapSource from
            // it, freeze it, and only then delete the handle. Freezing makes the image read-only
            // so it can be shared by many bindings.
            IntPtr hBitmap = iconPending.GetHbitmap();
            // Empty size options keep each bitmap at its own pixel size; the same options object
            // is reused for all five icons.
            BitmapSizeOptions sizeOptions = BitmapSizeOptions.FromEmptyOptions();
            iconPendingDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconPendingDest.Freeze();
            DeleteObject(hBitmap);
            hBitmap = iconOK.GetHbitmap();
            iconOkDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconOkDest.Freeze();
            DeleteObject(hBitmap);
            hBitmap = iconWarning.GetHbitmap();
            iconWarningDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconWarningDest.Freeze();
            DeleteObject(hBitmap);
            hBitmap = iconError.GetHbitmap();
            iconErrorDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconErrorDest.Freeze();
            DeleteObject(hBitmap);
            hBitmap = iconMaster.GetHbitmap();
            iconMasterDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconMasterDest.Freeze();
            DeleteObject(hBitmap);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if value is null or is not an EditState.
            switch( (EditState) value)
            {
                case EditState.Rejected:
                    return iconErrorDest;
                case EditState.Uncertain:
                    return iconWarningDest;
                case EditState.Accepted:
                    return iconOkDest;
                case EditState.New:
                    return iconPendingDest;
                case EditState.MasterRecord:
                    return iconMasterDest;
            }

            // Reached for an EditState value that none of the cases above handle, which leaves the
            // binding target without an image.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
