/*
 * Binding converter that maps a VehicleStatus to one of three embedded images: active, inactive or
 * unknown. The BitmapSources are static and are built and frozen once in the static constructor,
 * so every instance returns the same shared objects. Any status other than Active or Inactive,
 * including a value with no named member, gives the unknown image.
 */
using System;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using zalnetec.awm.Vehicles;

namespace zalnetec.awm.Visuals.Converters
{
    public class VehicleStatusIconConverter : IValueConverter
    {
        private static System.Drawing.Bitmap iconInactive = new System.Drawing.Bitmap(typeof(VehicleStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.light-sleep-black@16x16.png"));
        private static System.Drawing.Bitmap iconActive = new System.Drawing.Bitmap(typeof(VehicleStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.light-truck-green@16x16.png"));
        private static System.Drawing.Bitmap iconUnknown = new System.Drawing.Bitmap(typeof(VehicleStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.light-empty-white@16x16.png"));

        private static BitmapSource iconInactiveDest;
        private static BitmapSource iconActiveDest;
        private static BitmapSource iconUnknownDest;

        /// <summary>
        /// Runs once before the type is first used. Each bitmap is turned into a BitmapSource and
        /// frozen, so many bindings and threads can use it.
        /// </summary>
        static VehicleStatusIconConverter()
        {
            IntPtr hBitmap = iconInactive.GetHbitmap();
            BitmapSizeOptions sizeOptions = BitmapSizeOptions.FromEmptyOptions();
            iconInactiveDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconInactiveDest.Freeze();
            iconActiveDest = Imaging.CreateBitmapSourceFromHBitmap(iconActive.GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconActiveDest.Freeze();
            iconUnknownDest = Imaging.CreateBitmapSourceFromHBitmap(iconUnknown.GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconUnknownDest.Freeze();
        }
        
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws for null or for a value that is not a VehicleStatus, so
            // null has no fallback image here.
            switch ((VehicleStatus)value)
            {
                case VehicleStatus.Active:
                    return iconActiveDest;
                case VehicleStatus.Inactive:
                    return iconInactiveDest;
                case VehicleStatus.Unknown:
                    return iconUnknownDest;
                // An integer cast to VehicleStatus that matches no named member ends up here and
                // gets the unknown image.
                default:
                    return iconUnknownDest;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack returns null rather than a status, so the conversion runs one way only.
            return null;
        }
    }
}
