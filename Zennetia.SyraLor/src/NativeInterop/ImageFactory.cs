using System.Drawing;
using System.Drawing.Imaging;

namespace NativeInterop
{
	/// <summary>
	/// Makes the bitmaps the map and tile code draws into.
	/// </summary>
	internal static class ImageFactory
	{
		public static Bitmap CreateBitmap(int width, int height)
		{
			return new Bitmap(width, height, PixelFormat.Format32bppArgb);
		}

		public static Bitmap CreateBitmap(int width, int height, PixelFormat format)
		{
			return new Bitmap(width, height, format);
		}

		/// <summary>
		/// A 32 bit copy of the image.
		/// </summary>
		public static Bitmap CreateBitmap(Image image)
		{
			var bitmap = CreateBitmap(image.Width, image.Height);
			using (var graphics = Graphics.FromImage(bitmap))
			{
				graphics.DrawImage(image, 0, 0, image.Width, image.Height);
			}
			return bitmap;
		}

		public static Bitmap CreateTransparentBitmap(int width, int height)
		{
			var bitmap = CreateBitmap(width, height);
			using (var graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(Color.Transparent);
			}
			return bitmap;
		}

		/// <summary>
		/// A fully transparent image, for tiles that have nothing to show.
		/// </summary>
		public static Bitmap MakeBlankImage(int width, int height)
		{
			return CreateTransparentBitmap(width, height);
		}

		public static Bitmap CloneImage(Image image)
		{
			return CreateBitmap(image);
		}
	}
}
