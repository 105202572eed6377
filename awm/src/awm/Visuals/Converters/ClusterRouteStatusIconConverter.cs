/*
 * Maps a ClusterRouteStatus value to one of six 16x16 icons for WPF bindings. The PNGs are decoded
 * once per type from embedded resources into static GDI+ bitmaps. Each converter instance then
 * copies them into its own frozen BitmapSource objects in the constructor, so Convert only has to
 * pick a prebuilt image. Conversion is one-way, and ConvertBack throws.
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
	[System.Windows.Data.ValueConversion(typeof(Cluster), typeof(string))]
	public class ClusterRouteStatusIconConverter : IValueConverter
	{
		/// <summary>
		/// These static bitmaps are decoded from manifest resources when the type is first used and
		/// are shared by every instance. If a resource name is not found, the Bitmap constructor
		/// throws and the type fails to initialize.
		/// </summary>
		private static System.Drawing.Bitmap iconOptimizing = new System.Drawing.Bitmap(typeof(ClusterRouteStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-gear-black@16x16.png"));
		private static System.Drawing.Bitmap iconError = new System.Drawing.Bitmap(typeof(ClusterRouteStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.light-cross-red@16x16.png"));
		private static System.Drawing.Bitmap iconOk = new System.Drawing.Bitmap(typeof(ClusterRouteStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.streamline-icon-check@16x16.png"));
		private static System.Drawing.Bitmap iconUncovered = new System.Drawing.Bitmap(typeof(ClusterRouteStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-exclamation-orange@16x16.png"));
		private static System.Drawing.Bitmap iconMultipleCoverage = new System.Drawing.Bitmap(typeof(ClusterRouteStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.full-cursor-double-red@16x16.png"));
		private static System.Drawing.Bitmap iconNone = new System.Drawing.Bitmap(typeof(ClusterRouteStatusIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.icons.embedded.light-empty-white@16x16.png"));

		/// <summary>
		/// Per-instance WPF copies of the static bitmaps, set by the constructor and not changed
		/// afterwards.
		/// </summary>
		private BitmapSource iconOptimizingDest;
		private BitmapSource iconErrorDest;
		private BitmapSource iconOkDest;
		private BitmapSource iconUncoveredDest;
		private BitmapSource iconNoneDest;
		private BitmapSource iconMultipleCoverageDest;

		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		public ClusterRouteStatusIconConverter()
		{
			// Each GetHbitmap call creates a new GDI handle, which is deleted once it is copied.
			var Hbitmap = iconOptimizing.GetHbitmap();
			// Empty size options keep each bitmap at its own pixel size, and the same options
			// object is reused for all six conversions.
			var sizeOptions = System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions();
			// IntPtr.Zero passes no palette and Int32Rect.Empty takes the whole bitmap. The pixels
			// are copied into the BitmapSource, which is why the handle can be deleted on the next
			// line.
			this.iconOptimizingDest = Imaging.CreateBitmapSourceFromHBitmap(Hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
			DeleteObject(Hbitmap);
			// Freezing makes the BitmapSource read-only, so the one instance can be returned to
			// every binding and used from other threads.
			this.iconOptimizingDest.Freeze();

			Hbitmap = iconError.GetHbitmap();
			this.iconErrorDest = Imaging.CreateBitmapSourceFromHBitmap(Hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
			DeleteObject(Hbitmap);
			this.iconErrorDest.Freeze();

			Hbitmap = iconOk.GetHbitmap();
			this.iconOkDest = Imaging.CreateBitmapSourceFromHBitmap(Hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
			DeleteObject(Hbitmap);
			this.iconOkDest.Freeze();

			Hbitmap = iconUncovered.GetHbitmap();
			this.iconUncoveredDest = Imaging.CreateBitmapSourceFromHBitmap(Hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
			DeleteObject(Hbitmap);
			this.iconUncoveredDest.Freeze();

			Hbitmap = iconNone.GetHbitmap();
			this.iconNoneDest = Imaging.CreateBitmapSourceFromHBitmap(Hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
			DeleteObject(Hbitmap);
			this.iconNoneDest.Freeze();

			Hbitmap = iconMultipleCoverage.GetHbitmap();
			this.iconMultipleCoverageDest = Imaging.CreateBitmapSourceFromHBitmap(Hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
			DeleteObject(Hbitmap);
			this.iconMultipleCoverageDest.Freeze();
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The bound value must be a boxed ClusterRouteStatus; null or any other type makes the
			// cast throw.
			var status = (ClusterRouteStatus)value;

			switch (status)
			{
				case ClusterRouteStatus.Failed:
					return this.iconErrorDest;
				case ClusterRouteStatus.Valid:
					return this.iconOkDest;
				case ClusterRouteStatus.Optimizing:
					return this.iconOptimizingDest;
				case ClusterRouteStatus.Uncovered:
					return this.iconUncoveredDest;
				case ClusterRouteStatus.MultipleCoverage:
					return this.iconMultipleCoverageDest;
				// Unneeded collection sections share the multiple-coverage icon, so the two states
				// look alike here, while ClusterRouteStatusTextConverter gives them different
				// texts.
				case ClusterRouteStatus.NotRequiredCollectionSections:
					return this.iconMultipleCoverageDest;
				// NoRoute and any status without its own case both fall back to the empty icon.
				case ClusterRouteStatus.NoRoute:
					return this.iconNoneDest;
				default:
					return this.iconNoneDest;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// An icon cannot be mapped back to a status, so two-way bindings are not supported.
			throw new NotSupportedException();
		}
	}
}
