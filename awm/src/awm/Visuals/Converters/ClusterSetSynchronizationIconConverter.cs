/*
 * Chooses between two embedded icons for a boolean synchronization flag: true shows the
 * synchronized icon and false the locked one. The PNGs are decoded once into static bitmaps, and
 * each instance builds frozen BitmapSource copies of them in its constructor.
 */
using zalnetec.awm.Planning.Clustering;
using System;
using System.Drawing;
using System.Windows.Data;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace zalnetec.awm.Visuals.Converters
{
	public class ClusterSetSynchronizationIconConverter : IValueConverter
	{
		/// <summary>
		/// Loaded from the includes resource folder when the type initializes, and shared by every
		/// instance.
		/// </summary>
		private static System.Drawing.Bitmap iconSynchronized = new System.Drawing.Bitmap(typeof(ClusterSetSynchronizationIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.includes.emres_synchronized.png"));
		private static System.Drawing.Bitmap iconLocked = new System.Drawing.Bitmap(typeof(ClusterSetSynchronizationIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.includes.emres_locked.png"));

		private BitmapSource iconSynchronizedDest;
		private BitmapSource iconLockedDest;

		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		public ClusterSetSynchronizationIconConverter()
		{
			// The HBITMAP from GetHbitmap is deleted once it is copied.
			var Hbitmap = iconSynchronized.GetHbitmap();
			// The same empty size options, which keep the native pixel size, serve both
			// conversions.
			var sizeOptions = System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions();
			this.iconSynchronizedDest = Imaging.CreateBitmapSourceFromHBitmap(Hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
			DeleteObject(Hbitmap);
			// Freezing lets this single BitmapSource be returned from every Convert call.
			this.iconSynchronizedDest.Freeze();

			Hbitmap = iconLocked.GetHbitmap();
			this.iconLockedDest = Imaging.CreateBitmapSourceFromHBitmap(Hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
			DeleteObject(Hbitmap);
			this.iconLockedDest.Freeze();
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only a boxed bool is accepted; null throws on unboxing rather than selecting either
			// icon.
			var isSynchronized = (bool)value;

			if (isSynchronized)
			{
				return this.iconSynchronizedDest;
			}
			else
			{
				return this.iconLockedDest;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Conversion is one-way, so a two-way binding would reach this exception.
			throw new NotImplementedException();
		}
	}
}
