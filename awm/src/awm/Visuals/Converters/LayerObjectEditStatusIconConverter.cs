/*
 * Maps a LayerObjectEditState to one of four 16x16 status icons for WPF bindings. The PNGs are
 * decoded once from embedded resources into static GDI+ bitmaps, and each instance converts them
 * to frozen BitmapSource copies in its constructor, so Convert only selects one. States without an
 * icon return null, and ConvertBack throws.
 */
using Zalnetec.Library.Data.Layers;
using System;
using System.Drawing;
using System.Windows.Data;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace zalnetec.awm.Visuals.Converters
{
	[System.Windows.Data.ValueConversion(typeof(LayerObjectEditState), typeof(string))]
	public class LayerObjectEditStatusIconConverter : IValueConverter
	{
		/// <summary>
		/// The resources come from the assembly of BenchmarkStatusIconConverter; they are read at
		/// type initialization and shared by all instances.
		/// </summary>
		static private System.Drawing.Bitmap iconPending = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-question-gray@16x16.png"));
		static private System.Drawing.Bitmap iconOK = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-check-green@16x16.png"));
		static private System.Drawing.Bitmap iconWarning = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-exclamation-orange@16x16.png"));
		static private System.Drawing.Bitmap iconError = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.light-cross-red@16x16.png"));

		/// <summary>
		/// Set once per instance by the constructor and read-only afterwards.
		/// </summary>
		private BitmapSource iconPendingDest;
		private BitmapSource iconOkDest;
		private BitmapSource iconWarningDest;
		private BitmapSource iconErrorDest;

		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		public LayerObjectEditStatusIconConverter()
		{
			// One GDI handle is created per icon for each instance and deleted once it is copied.
			var Hbitmap = iconPending.GetHbitmap();
			// Empty size options keep each icon at its own pixel size.
			var sizeOptions = System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions();
			// No palette and an empty rectangle copy the whole bitmap, which is why the handle can
			// be deleted on the next line.
			this.iconPendingDest = Imaging.CreateBitmapSourceFromHBitmap(Hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
			DeleteObject(Hbitmap);
			// A frozen image can be returned to many bindings and used across threads.
			this.iconPendingDest.Freeze();

			Hbitmap = iconOK.GetHbitmap();
			this.iconOkDest = Imaging.CreateBitmapSourceFromHBitmap(Hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
			DeleteObject(Hbitmap);
			this.iconOkDest.Freeze();

			Hbitmap = iconWarning.GetHbitmap();
			this.iconWarningDest = Imaging.CreateBitmapSourceFromHBitmap(Hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
			DeleteObject(Hbitmap);
			this.iconWarningDest.Freeze();

			Hbitmap = iconError.GetHbitmap();
			this.iconErrorDest = Imaging.CreateBitmapSourceFromHBitmap(Hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
			DeleteObject(Hbitmap);
			this.iconErrorDest.Freeze();
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value must be a boxed LayerObjectEditState; null throws.
			LayerObjectEditState state = (LayerObjectEditState)value;
			
			switch (state)
			{
				case LayerObjectEditState.Rejected:
					return this.iconErrorDest;
				case LayerObjectEditState.New:
					// New objects get the warning icon, not the pending one.
					return this.iconWarningDest;
				case LayerObjectEditState.Processed:
					return this.iconOkDest;
				case LayerObjectEditState.Pending:
					return this.iconPendingDest;
				// Any other state returns null, so no icon is shown.
				default:
					return null;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
