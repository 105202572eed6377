/*
 * Builds one map-sized image from the downloaded parts of a request. Each part's SourceRect is cut
 * from its response image and scaled into its DestinationRect on a blank canvas, and the layer
 * opacity is applied to every part.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
    internal class ImageCompositor
    {
        public static System.Drawing.Image Composite(List<ImageryFetcherBase> requests, Size mapSize, int imageOpacity/*percent*/)
        {
            var image = ImageFactory.MakeBlankImage(mapSize.Width, mapSize.Height);
            using (var graphics = Graphics.FromImage(image))
            using (var imgAttributes = new ImageAttributes())
            {
                // At full opacity, parts overwrite the canvas pixels instead of blending and
                // bilinear scaling is chosen; below 100, default blending lets the alpha set below
                // take effect.
                if (imageOpacity == 100)
                {
                    graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
                }

                // Matrix33 scales the alpha channel, so an opacity of 40 gives 40 / 100.0 = 0.4
                // and every part is drawn at 0.4 of its own alpha.
                var colorMatrix = new ColorMatrix { Matrix33 = imageOpacity / 100.0f };
                
                imgAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                // Mirrored wrapping makes scaling near a part's edges sample pixels from inside
                // the source rather than from beyond it.
                imgAttributes.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                foreach (var request in requests)
                {
                    var src = request.ResponseImage;
                    // A part with no image leaves its destination area as the blank canvas.
                    if (src != null)
                    {
                        graphics.DrawImage(src,
                                            request.StitcherParams.DestinationRect,
                                            request.StitcherParams.SourceRect.X,
                                            request.StitcherParams.SourceRect.Y,
                                            request.StitcherParams.SourceRect.Width,
                                            request.StitcherParams.SourceRect.Height,
                                            GraphicsUnit.Pixel,
                                            imgAttributes);
                    }
                }
            }

            return image;
        }
    }

    internal class StitchParams
    {
        public Rectangle SourceRect { get; set; }
        public Rectangle DestinationRect { get; set; }
    }
}
