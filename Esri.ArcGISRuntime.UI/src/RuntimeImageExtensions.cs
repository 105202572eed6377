using Esri.ArcGISRuntime.Internal;
using RuntimeCoreNet.GeneratedWrappers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Esri.ArcGISRuntime.UI
{
    /// <summary>
    /// Extensions to work with the RuntimeImage class.
    /// </summary>
    public static class RuntimeImageExtensions
    {
        /// <summary>
        /// Converts an <see cref="ImageSource"/> to a <see cref="RuntimeImage"/>.
        /// </summary>
        /// <param name="image">The image instance.</param>
        public static async Task<RuntimeImage> ToRuntimeImageAsync(this ImageSource image)
        {
            CoreImage coreImage = null;
            CoreLoadableImage loadableImage = null;

            // If the image comes from a bitmap image with a URI source, create a CoreLoadableImage.
            var source = image as BitmapImage;
            if (source != null && source.UriSource != null)
                loadableImage = new CoreLoadableImage(source.UriSource.OriginalString);
            else
            {
                // Otherwise, get the bitmap data and create a CoreImage instance.
                var bitmapSource = image as BitmapSource;
                if (bitmapSource != null)
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                    using (var memoryStream = new MemoryStream())
                    {
                        encoder.Save(memoryStream);
                        coreImage = new CoreImage(memoryStream.ToArray());
                    }
                }
                else
                    throw new NotSupportedException(image.GetType().FullName);
            }

            // Create a RuntimeImage from the core instance.
            if (coreImage != null)
                return RuntimeImage.CreateFromCore(coreImage, 96f);
            else if (loadableImage != null)
                return RuntimeImage.CreateFromCore(loadableImage, null);
            else
                return null;
        }

        /// <summary>
        /// Converts a <see cref="RuntimeImage"/> to a <see cref="ImageSource"/>.
        /// </summary>
        /// <param name="image">The image instance.</param>
        [return: NotNullIfNotNull("image")]
        public static async Task<ImageSource> ToImageSourceAsync(this RuntimeImage image)
        {
            if (image == null)
                return null;
            // The image is loaded first, because CoreImage and Dpi are read below.
            if (image.LoadStatus != Esri.ArcGISRuntime.LoadStatus.Loaded)
                await image.LoadAsync();
            var coreImage = image.CoreImage;
            // The buffer is expected to be 32-bit BGRA of width times height pixels, because it is
            // copied straight into a Bgra32 bitmap.
            var bitmapSource = new WriteableBitmap(coreImage.Width, coreImage.Height, image.Dpi, image.Dpi, PixelFormats.Bgra32, null);
            bitmapSource.LoadFromBytes(coreImage.GetBuffer());
            return bitmapSource;
        }
    }
}
