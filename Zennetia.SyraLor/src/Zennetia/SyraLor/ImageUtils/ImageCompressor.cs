using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;

namespace Zennetia.SyraLor.ImageUtils
{
    /// <summary>
    /// Reduces the color palette of an input image. (to optimize speed)
    /// </summary>
    public partial class ImageCompressor
    {
        #region Windows API Set Up

        // Region for P/Invoke constants and structures...
        [StructLayout(LayoutKind.Explicit)]
        internal struct ColorUnion
        {
            // From Windows API
            // typedef struct tagRGBQUAD {
            //     BYTE rgbBlue; 
            //     BYTE rgbGreen; 
            //     BYTE rgbRed; 
            //     BYTE rgbReserved; 
            // } RGBQUAD;

            [FieldOffset(0)]
            public byte Blue;
            [FieldOffset(1)]
            public byte Green;
            [FieldOffset(2)]
            public byte Red;
            [FieldOffset(3)]
            public byte Alpha;

            /// <summary>
            /// Argb overlays the four bytes above. On little-endian hardware it reads as
            /// 0xAARRGGBB, the layout Color.ToArgb uses.
            /// </summary>
            [FieldOffset(0)]
            public int Argb;

            public Color Color
            {
                // Alpha is ignored, so this Color is always fully opaque.
                get { return Color.FromArgb(Red, Green, Blue); }
            }
        }

        internal struct CompressorHandle
        {
            public IntPtr Handle;
            public IntPtr Data;
        }

        #endregion

        #region Methods and Subroutines

        public ImageCompressor()
        {
                
        }
        /// <summary>
        /// Converts an Image to an 8bpp image.
        /// </summary>
        /// <param name="img">Source image to convert.</param>
        /// <returns>A 8bpp version of supplied image.</returns>
        public static Bitmap QuantizeTo8bpp(System.Drawing.Image img)
        {
            // Equivalent to the two-argument overload with a null colour list.
            return QuantizeTo8bpp(img, null);
        }

        /// <summary>
        /// Converts an Image to an 8bpp image whose palette holds the given colours exactly,
        /// followed by a 6x6x6 colour cube; every pixel takes the nearest palette colour, and
        /// fully transparent pixels take the first given colour when there is one.
        /// </summary>
        /// <param name="img">Source image to convert.</param>
        /// <param name="requiredColors">Colours kept exactly; may be null.</param>
        /// <returns>A 8bpp version of supplied image.</returns>
        public static Bitmap QuantizeTo8bpp(System.Drawing.Image img, Color[] requiredColors)
        {
            var palette = new List<Color>();
            if (requiredColors != null)
                palette.AddRange(requiredColors.Take(256 - 216));
            for (int r = 0; r < 6; r++)
                for (int g = 0; g < 6; g++)
                    for (int b = 0; b < 6; b++)
                        palette.Add(Color.FromArgb(r * 51, g * 51, b * 51));

            using (var source = new Bitmap(img.Width, img.Height, PixelFormat.Format32bppArgb))
            {
                using (var graphics = Graphics.FromImage(source))
                    graphics.DrawImage(img, 0, 0, img.Width, img.Height);

                var result = new Bitmap(img.Width, img.Height, PixelFormat.Format8bppIndexed);
                var resultPalette = result.Palette;
                for (int i = 0; i < resultPalette.Entries.Length; i++)
                    resultPalette.Entries[i] = i < palette.Count ? palette[i] : Color.Black;
                result.Palette = resultPalette;

                var rect = new System.Drawing.Rectangle(0, 0, img.Width, img.Height);
                var sourceData = source.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var resultData = result.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                try
                {
                    var pixels = new int[img.Width];
                    var indexes = new byte[resultData.Stride];
                    var cache = new Dictionary<int, byte>();
                    for (int y = 0; y < img.Height; y++)
                    {
                        Marshal.Copy(sourceData.Scan0 + y * sourceData.Stride, pixels, 0, img.Width);
                        for (int x = 0; x < img.Width; x++)
                        {
                            byte index;
                            if (!cache.TryGetValue(pixels[x], out index))
                            {
                                index = Nearest(palette, Color.FromArgb(pixels[x]), requiredColors != null && requiredColors.Length > 0);
                                cache[pixels[x]] = index;
                            }
                            indexes[x] = index;
                        }
                        Marshal.Copy(indexes, 0, resultData.Scan0 + y * resultData.Stride, resultData.Stride);
                    }
                }
                finally
                {
                    source.UnlockBits(sourceData);
                    result.UnlockBits(resultData);
                }
                return result;
            }
        }

        static byte Nearest(List<Color> palette, Color color, bool transparentToFirst)
        {
            if (color.A == 0 && transparentToFirst) return 0;
            int best = 0;
            int bestDistance = int.MaxValue;
            for (int i = 0; i < palette.Count; i++)
            {
                int dr = palette[i].R - color.R, dg = palette[i].G - color.G, db = palette[i].B - color.B;
                int distance = dr * dr + dg * dg + db * db;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                }
            }
            return (byte)best;
        }
        #endregion
    }
}
