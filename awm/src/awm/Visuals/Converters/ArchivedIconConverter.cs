/*
 * Maps a boolean to one of two embedded 16x16 PNG icons for WPF bindings. Both images are loaded
 * once into static GDI+ bitmaps. The constructor turns each one into a frozen BitmapSource through
 * a temporary HBITMAP, and Convert only picks between the two stored sources.
 */
using zalnetec.awm.Analysis.Benchmarks;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace zalnetec.awm.Visuals.Converters
{
	[ValueConversion(typeof(bool), typeof(string))]
	public class ArchivedIconConverter : IValueConverter
	{
		private static System.Drawing.Bitmap iconArchived = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.archive@16x16.png"));
		private static System.Drawing.Bitmap iconNotArchived = new System.Drawing.Bitmap(typeof(BenchmarkStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.light-empty-white@16x16.png"));

		private static BitmapSource iconArchivedDest { get; set; }
		private static BitmapSource iconNotArchivedDest { get; set; }

		[DllImport("gdi32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// Each new instance rebuilds both shared BitmapSources and overwrites the static
		/// properties, so every converter returns the sources from the most recent construction.
		/// </summary>
		public ArchivedIconConverter()
		{
			IntPtr resArchived = iconArchived.GetHbitmap();
			BitmapSizeOptions sizeOptions = BitmapSizeOptions.FromEmptyOptions();
			// CreateBitmapSourceFromHBitmap copies the pixels, so the HBITMAP can be released on
			// the next line; GetHbitmap hands ownership of that GDI object to the caller, and
			// skipping DeleteObject would leak one handle per call.
			ArchivedIconConverter.iconArchivedDest = Imaging.CreateBitmapSourceFromHBitmap(resArchived, IntPtr.Zero, Int32Rect.Empty, sizeOptions);
			DeleteObject(resArchived);
			// A frozen source is read-only and can be shared by any number of bound images.
			ArchivedIconConverter.iconArchivedDest.Freeze();

			IntPtr resNotArchived = iconNotArchived.GetHbitmap();
			ArchivedIconConverter.iconNotArchivedDest = Imaging.CreateBitmapSourceFromHBitmap(resNotArchived, IntPtr.Zero, Int32Rect.Empty, sizeOptions);
			DeleteObject(resNotArchived);
			ArchivedIconConverter.iconNotArchivedDest.Freeze();
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value is unboxed directly, so null or a non-bool throws instead of selecting the
			// second icon.
			if ((bool)value == true)
				return iconArchivedDest;
			else
				return iconNotArchivedDest;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
