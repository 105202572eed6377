/*
 * Shows an embedded icon, named by the converter parameter, when the bound flag is true, and
 * nothing otherwise. Images are loaded on demand: the first Convert call for a resource name
 * decodes it, copies it into a frozen BitmapSource and caches both per instance, so later calls
 * reuse them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Data;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace zalnetec.awm.Visuals.Converters
{
	public class OptionalIconConverter : IValueConverter
	{
		/// <summary>
		/// Cache keyed by manifest resource name. Item1 is the decoded bitmap and Item2 is the
		/// frozen image that Convert returns.
		/// </summary>
		private Dictionary<string, Tuple<Bitmap, BitmapSource>> icons = new Dictionary<string, Tuple<Bitmap, BitmapSource>>();

		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The parameter must be set, and its text is the full manifest resource name.
			string parameterString = parameter.ToString();
			// The icon is loaded even when the value is false, so an unknown resource name throws
			// on the first call.
			if (!icons.ContainsKey(parameterString))
			{
				System.Drawing.Bitmap iconBase = new System.Drawing.Bitmap(typeof(OptionalIconConverter).Assembly.GetManifestResourceStream(parameterString));
				var Hbitmap = iconBase.GetHbitmap();
				var sizeOptions = System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions();
				var iconDest = Imaging.CreateBitmapSourceFromHBitmap(Hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
				DeleteObject(Hbitmap);
				iconDest.Freeze();

				icons.Add(parameterString, new Tuple<Bitmap, BitmapSource>(iconBase, iconDest));
			}

			// The value must be a boxed bool.
			if ((bool)value)
			{
				return this.icons[parameterString].Item2;
			}

			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
