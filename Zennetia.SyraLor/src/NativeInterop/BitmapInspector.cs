/*
 * Measures how many bytes an image takes when encoded as PNG by saving it to an in-memory stream,
 * and checks whether a bitmap is blank by scanning its locked raw bytes for any nonzero value.
 */
namespace NativeInterop
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;

    internal static class BitmapInspector
    {
        internal static long GetPngSize(Image image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.Length;
            }
        }

        internal static unsafe bool IsFullyTransparent(Bitmap b)
        {
            bool transparent = true;
            BitmapData bitmapdata = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, b.PixelFormat);
            // Stride is the byte length of one row including padding, so this spans every row of
            // the locked data.
            int length = b.Height * bitmapdata.Stride;
            byte* pixels = (byte*) bitmapdata.Scan0;
            for (int i = 0; i < length; i++)
            {
                // Every byte counts, colour channels too, so a pixel with zero alpha but nonzero
                // colour still makes the result false.
                if (pixels[i] != 0)
                {
                    transparent = false;
                    break;
                }
            }
            b.UnlockBits(bitmapdata);
            return transparent;
        }
    }
}
