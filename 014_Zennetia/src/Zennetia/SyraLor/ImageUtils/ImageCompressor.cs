using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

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
        #endregion
    }
}
