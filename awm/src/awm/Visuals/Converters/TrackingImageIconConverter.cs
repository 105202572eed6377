/*
 * Binding converter that shows a camera image when a nullable int value is present and another
 * image when it is null. Here the BitmapSources are static and built once in the static
 * constructor, so all instances share the same frozen images. ConvertBack returns null.
 */
using System;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace zalnetec.awm.Visuals.Converters
{
    public class TrackingImageIconConverter : IValueConverter
    {
        private static System.Drawing.Bitmap iconCamera = new System.Drawing.Bitmap(typeof(TrackingImageIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.includes.emres_camera.png"));
        private static System.Drawing.Bitmap iconUnknown = new System.Drawing.Bitmap(typeof(TrackingImageIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.includes.emres_empty.png"));

        private static BitmapSource iconCameraDest;
        private static BitmapSource iconUnknownDest;

        /// <summary>
        /// Runs once before the type is first used. Each bitmap becomes a BitmapSource and is
        /// frozen so that every instance and binding can share it.
        /// </summary>
        static TrackingImageIconConverter()
        {
            IntPtr hBitmap = iconCamera.GetHbitmap();
            BitmapSizeOptions sizeOptions = BitmapSizeOptions.FromEmptyOptions();
            iconCameraDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconCameraDest.Freeze();
            iconUnknownDest = Imaging.CreateBitmapSourceFromHBitmap(iconUnknown.GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconUnknownDest.Freeze();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both a boxed int and null cast to int?. Null selects the unknown image, while any
            // number, including 0, selects the camera image.
            if( ((int?) value).HasValue )
                return iconCameraDest;
            return iconUnknownDest;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
