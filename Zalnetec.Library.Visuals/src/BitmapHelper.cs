namespace Zalnetec.Library.Visuals
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Media.Imaging;

    public static class BitmapHelper
    {
        /// <summary>
        /// A WPF image of the bitmap, frozen so it can be handed to another thread.
        /// </summary>
        public static BitmapSource Convert(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;

                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        /// <summary>
        /// A copy of the bitmap with its contrast changed: -100 gives a plain grey, 0 leaves it as it is, 100 doubles the
        /// distance of each color channel from middle grey (clipped at black and white).
        /// </summary>
        public static Bitmap Contrast(Bitmap bitmap, int contrast)
        {
            var factor = Math.Pow((100.0 + contrast) / 100.0, 2);
            var result = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(result))
                g.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);

            var data = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            var bytes = new byte[data.Stride * data.Height];
            Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            for (var i = 0; i < bytes.Length; i += 4)
            {
                // Bytes are blue, green, red, alpha; alpha stays.
                for (var c = 0; c < 3; c++)
                {
                    var value = ((bytes[i + c] / 255.0 - 0.5) * factor + 0.5) * 255.0;
                    bytes[i + c] = (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
                }
            }
            Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            result.UnlockBits(data);
            return result;
        }
    }
}
