/*
 * Sends images over an ASP.NET HttpResponse. It writes PNG to clients that can show alpha, and for
 * Internet Explorer older than version 7 (detected from the user agent) it falls back to a GIF
 * with one transparent palette colour. It also loads bitmaps from files and merges equal-sized
 * layers onto a transparent bitmap, locking each Image while it is read.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using Zennetia.SyraLor.ImageUtils;
using NativeInterop;

namespace Zennetia.SyraLor.ImageUtils
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ASPGraphicsUtils
    {
        /// <summary>
        /// This captures the major version from text such as "MSIE 6.0;". It only matches when the
        /// minor version is a single digit followed by a semicolon.
        /// </summary>
        protected static Regex regexMSIE = new Regex("MSIE (?<version>[0-9]+)\\.[0-9];", RegexOptions.Compiled);
        public static bool ClientSupportsTransparency(HttpRequest request)
        {
            // When the header is missing, an empty string never matches, so the client is treated
            // as supporting transparency.
            string userAgent = request["HTTP_USER_AGENT"] ?? "";
			Match match = regexMSIE.Match(userAgent);
            int version;
            // "MSIE 6.0;" gives 6, which is below 7, so the result is false. "MSIE 10.0;" gives
            // 10, so the result is true.
            if(match.Success && Int32.TryParse(match.Groups["version"].Value, out version) && version < 7)
            {
				return false;
			}
            return true;
		}

        public static void RespondWithImage(HttpRequest request, HttpResponse response, Image image)
        {
            if(ClientSupportsTransparency(request))
            {
                WriteToOutputAsPNG(image, response);
                return;
            }
            // Magenta becomes the transparent colour. Fully transparent source pixels map to
            // palette index 0 (Magenta), and any genuinely magenta pixels also become transparent.
            WriteToOutputAsGIF(image, Color.Magenta, response);
		}

        public static void WriteToOutputAsPNG(Image bm, HttpResponse response)
        {
            int sz;
            WriteToOutputAsPNG(bm, response, out sz);
        }

        /// <summary>
        /// The image is encoded into memory first so its byte count is known before anything is
        /// written to the response.
        /// </summary>
        public static void WriteToOutputAsPNG(Image bm, HttpResponse response, out int imageSizeBytes)
        {
            MemoryStream ms = new MemoryStream();
            bm.Save(ms, ImageFormat.Png);
            response.ContentType = "image/png";
            byte[] data = ms.ToArray();
            imageSizeBytes = data.Length;
            response.OutputStream.Write(data, 0, imageSizeBytes);
        }

        ///<summary>
        ///Takes in an image and makes one color of it transparent,
        ///ALL other colors and settings are discarded
        ///Still not the best solution but the lesser of all evils
        ///</summary>
        public static void WriteToOutputAsGIF(Image source, Color transColor, HttpResponse response)
        {
            Color[] toGet = new Color[] { transColor };
            // The required colour is placed at palette index 0, ahead of the 216-colour cube.
            Image img = ImageCompressor.QuantizeTo8bpp(source, toGet);
            // Get the image's palette
            ColorPalette plt = img.Palette;

            //find our transparent color
            int x = 0;
            // The cube also contains (255,0,255), so both that entry and index 0 match Magenta and
            // both get alpha 0. The counter x supplies the index that foreach lacks.
            foreach (Color c in plt.Entries)
            {
                if (c.ToArgb() == toGet[0].ToArgb())
                {
                    plt.Entries[x] = Color.FromArgb(0, c);
                }
                x++;
            }

            //replace the palette
            img.Palette = plt;

            //set the response type to gif before outputting the stream
            response.ContentType = "image/gif";

            //write the image out as a GIF
            img.Save(response.OutputStream, ImageFormat.Gif);
        }

        public static Bitmap LoadImageFromFile(string fileName)
        {
            // The Bitmap is built from an in-memory copy of the bytes, so the file itself is not
            // kept open by the returned image.
            return new Bitmap(new MemoryStream(File.ReadAllBytes(fileName)));
        }

        public static Image MergeImages(Image[] images)
        {
            // A single image is returned as the same instance, not a copy. An empty array reaches
            // CreateTransparentBitmap with a 0x0 size.
            if(images.Length == 1)
            {
                return images[0];
            }

            Size size = GetMergedImageSize(images);

            Bitmap bitmap = ImageFactory.CreateTransparentBitmap(size.Width, size.Height);
         
            using(Graphics graphics = Graphics.FromImage(bitmap))
            {
                // Images are drawn in array order, each at the origin, so later images cover
                // earlier ones.
                foreach(Image image in images)
                {
                    // Locking each Image serialises drawing with any other code that locks the
                    // same object.
                    lock(image)
                    {
                        graphics.DrawImage(image, 0, 0);
                    }
                }
            }

            return bitmap;
        }

        private static Size GetMergedImageSize(Image[] images)
        {
            Size size = Size.Empty;

            foreach(Image image in images)
            {
                Size imgSize;
                lock(image)
                {
                    imgSize = image.Size;
                }
                // Size.Empty (0x0) marks "no size yet". The first image sets the size, and any
                // later image with a different size throws.
                if(size == Size.Empty)
                {
                    size = imgSize;
                }
                else if(size != imgSize)
                {
                    throw new ArgumentException("All images must be the same size.");
                }
            }

            return size;
        }
    }
}
