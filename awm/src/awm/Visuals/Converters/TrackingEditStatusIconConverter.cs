/*
 * Maps an EditState value to a small status icon for WPF bindings. The five PNGs are embedded
 * resources, loaded once per process into static GDI+ bitmaps. Each converter instance then turns
 * them into frozen WPF BitmapSources through a GDI bitmap handle, freeing each handle right away.
 * Convert picks one of these sources per state, and conversion back is not supported.
 */
using zalnetec.awm.Transport.Trackings;
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using zalnetec.awm.Transport;

namespace zalnetec.awm.Visuals.Converters
{
    [ValueConversion(typeof(EditState), typeof(String))]
    public class TrackingEditStatusIconConverter : IValueConverter
    {
        /// <summary>
        /// Static, so loaded once at type initialisation. The resources are read from the assembly
        /// of BenchmarkStatusIconConverter, and a wrong resource name makes the Bitmap constructor
        /// throw, which fails type initialisation.
        /// </summary>
        private static Bitmap iconPending = new Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-question-gray@16x16.png"));
        private static Bitmap iconOK = new Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-check-green@16x16.png"));
        private static Bitmap iconWarning = new Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-exclamation-orange@16x16.png"));
        private static Bitmap iconError = new Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.light-cross-red@16x16.png"));
        private static Bitmap iconMaster = new Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-check-blue@16x16.png"));
        /// <summary>
        /// Per-instance WPF copies of the static bitmaps, built in the constructor.
        /// </summary>
        private BitmapSource iconPendingDest;
        private BitmapSource iconOkDest;
        private BitmapSource iconWarningDest;
        private BitmapSource iconErrorDest;
        private BitmapSource iconMasterDest;
        /// <summary>
        /// Frees the handles that GetHbitmap returns; the garbage collector does not release them.
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// Repeats the same steps for each of the five icons: get handle, convert, freeze, delete
        /// handle.
        /// </summary>
        public TrackingEditStatusIconConverter()
        {
            // create destination image sources
            var hBitmap = iconPending.GetHbitmap();
            var options = BitmapSizeOptions.FromEmptyOptions();
            // IntPtr.Zero passes no palette, and Int32Rect.Empty with empty size options converts
            // the whole bitmap at its own size.
            iconPendingDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, options);
            // Freezing makes the source immutable, so it can be shared across bindings and
            // threads.
            iconPendingDest.Freeze();
            // Without this, each converter instance would leak one GDI handle per icon.
            DeleteObject(hBitmap);
            hBitmap = iconOK.GetHbitmap();
            iconOkDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, options);
            iconOkDest.Freeze();
            DeleteObject(hBitmap);
            hBitmap = iconWarning.GetHbitmap();
            iconWarningDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, options);
            iconWarningDest.Freeze();
            DeleteObject(hBitmap);
            hBitmap = iconError.GetHbitmap();
            iconErrorDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, options);
            iconErrorDest.Freeze();
            DeleteObject(hBitmap);
            hBitmap = iconMaster.GetHbitmap();
            iconMasterDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, options);
            iconMasterDest.Freeze();
            DeleteObject(hBitmap);
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The direct cast throws if the bound value is null or not an EditState, so the
            // binding must supply the enum.
            switch((EditState)value)
            {
                case EditState.Rejected: return iconErrorDest;
                case EditState.Uncertain: return iconWarningDest;
                case EditState.Accepted: return iconOkDest;
                case EditState.New: return iconPendingDest;
                case EditState.MasterRecord: return iconMasterDest;            
            }
            // Any EditState not listed above gives null, so no icon is shown.
            return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: an icon cannot be turned back into a state.
            throw new NotSupportedException();
        }
    }
}
