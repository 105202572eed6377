/*
 * Turns a bool into one of two embedded images for WPF bindings: the released image for true and
 * the empty image for false. The PNGs are decoded once into static GDI+ bitmaps. Each instance
 * converts them through a temporary GDI handle into its own frozen pair of BitmapSource images,
 * which Convert then returns.
 */
using zalnetec.awm.Analysis.Benchmarks;
using System;
using System.Windows.Data;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace zalnetec.awm.Visuals.Converters
{
    [ValueConversion(typeof(bool), typeof(string))]
    public class BoolCheckmarkIconConverter : IValueConverter
    {
        /// <summary>
        /// The resources are loaded through BenchmarkStatusIconConverter's assembly, so the names
        /// must exist in that assembly.
        /// </summary>
        private static System.Drawing.Bitmap iconTrue = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.includes.emres_released.png"));
        private static System.Drawing.Bitmap iconFalse = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.includes.emres_empty.png"));

        private BitmapSource iconTrueDest;
        private BitmapSource iconFalseDest;

        /// <summary>
        /// Needed because each GetHbitmap call creates a GDI handle that must be freed by hand.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Converted once per instance and then frozen, so each Convert call returns the same
        /// shared image.
        /// </summary>
        public BoolCheckmarkIconConverter()
        {
            IntPtr resTrue = iconTrue.GetHbitmap();
            BitmapSizeOptions sizeOptions = BitmapSizeOptions.FromEmptyOptions();
            iconTrueDest = Imaging.CreateBitmapSourceFromHBitmap(resTrue, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            // The handle is no longer needed once CreateBitmapSourceFromHBitmap has returned, so
            // it is freed before Freeze.
            DeleteObject(resTrue);
            iconTrueDest.Freeze();

            IntPtr resFalse = iconFalse.GetHbitmap();
            iconFalseDest = Imaging.CreateBitmapSourceFromHBitmap(resFalse, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            DeleteObject(resFalse);
            iconFalseDest.Freeze();

        }

        /// <summary>
        /// For example, a bound value of false selects the empty image, and true selects the
        /// released image.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value throws an InvalidCastException here.
            if ((bool)value == true)
                return iconTrueDest;
            else
                return iconFalseDest;
        }

        /// <summary>
        /// This throws on every call, so a binding that writes back to its source fails here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
