/*
 * Shows an embedded icon when the bound flag is true and nothing when it is false. The image is
 * built once in a static constructor, so every instance returns the same frozen BitmapSource.
 */
using System;
using System.Drawing;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace zalnetec.awm.Visuals.Converters
{
	[System.Windows.Data.ValueConversion(typeof(bool), typeof(string))]
	public class IsVehicleDrivingTimeExceededIconConverter : IValueConverter
	{
		private static System.Drawing.Bitmap iconExceeded;

		/// <summary>
		/// Shared frozen BitmapSource handed out by every instance.
		/// </summary>
		private static BitmapSource iconExceededDest;

		/// <summary>
		/// Runs once before the type is first used; an exception here leaves the type unusable for
		/// the rest of the process.
		/// </summary>
		static IsVehicleDrivingTimeExceededIconConverter()
		{
			IsVehicleDrivingTimeExceededIconConverter.iconExceeded = new System.Drawing.Bitmap(typeof(IsVehicleDrivingTimeExceededIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.streamline-icon-time-stopwatch@16x16.png"));
			var Hbitmap = IsVehicleDrivingTimeExceededIconConverter.iconExceeded.GetHbitmap();
			var sizeOptions = System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions();
			IsVehicleDrivingTimeExceededIconConverter.iconExceededDest = Imaging.CreateBitmapSourceFromHBitmap(Hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
			IsVehicleDrivingTimeExceededIconConverter.iconExceededDest.Freeze();
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value must be a boxed bool, and false returns null, so no image is supplied.
			if ((bool)value)
				return iconExceededDest;
			else
				return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Back conversion yields null rather than throwing.
			return null;
		}
	}
}
