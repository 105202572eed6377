/*
 * Shows an error icon next to coordinates that fail IsReallyValid, and no icon for valid ones. The
 * PNG is decoded once into a static bitmap, and each instance copies it into its own frozen
 * BitmapSource.
 */
using System;
using System.Drawing;
using System.Windows.Data;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

using zalnetec.awm.Syralor;

using Zennetia.SyraLor;

namespace zalnetec.awm.Visuals.Converters
{
	[System.Windows.Data.ValueConversion(typeof(LatLon), typeof(string))]
	public class LatLonIsValidIconConverter : IValueConverter
	{
		/// <summary>
		/// The resource is looked up in the assembly that holds BenchmarkStatusIconConverter, and
		/// the type fails to initialize if the name is not found.
		/// </summary>
		static private System.Drawing.Bitmap iconError = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.includes.icon_geocoding_failed.png"));

		private BitmapSource iconErrorDest;

		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		public LatLonIsValidIconConverter()
		{
			// The GDI handle from GetHbitmap is freed right after its pixels have been copied.
			var Hbitmap = iconError.GetHbitmap();
			var sizeOptions = System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions();
			this.iconErrorDest = Imaging.CreateBitmapSourceFromHBitmap(Hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
			DeleteObject(Hbitmap);
			this.iconErrorDest.Freeze();
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value must be a boxed LatLon; null throws on unboxing.
			if (!((LatLon)value).IsReallyValid())
			{
				return this.iconErrorDest;
			}
			// Valid coordinates return null, so no icon is shown.
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
