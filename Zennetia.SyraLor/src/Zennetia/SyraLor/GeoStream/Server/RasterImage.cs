/*
 * Wraps a System.Drawing image as a tile that can be written out as PNG or GIF, saved, drawn or
 * merged. The size is captured once at construction. Every output method locks a private object,
 * so one image is never encoded or drawn by two of these methods at once. Dispose releases the
 * wrapped image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Zennetia.SyraLor;
using Zennetia.SyraLor.ImageUtils;

namespace Zennetia.SyraLor.GeoStream.Server
{
	public class RasterImage : ITileImage, IDisposable
	{
		private readonly Image image;
		private Size size;
		private readonly object syncRoot = new object();

		public RasterImage(int width, int height)
		{
			Size = new Size(width, height);
			image = NativeInterop.ImageFactory.CreateBitmap(width, height);
		}

		public RasterImage(System.IO.Stream stream)
		{
			image = Image.FromStream(stream);
			Size = Image.Size;
		}

		/// <summary>
		/// The image is stored as given, so disposing this RasterImage disposes the caller's image
		/// as well.
		/// </summary>
		public RasterImage(Image image)
		{
			this.image = image;
			Size = Image.Size;
		}

		internal Image Image => image;

		public void Dispose()
		{
			Image.Dispose();
		}

		public Size Size
		{
			get
			{
				return size;
			}
			private set
			{
				size = value;
			}
		}

		public void WriteToResponse(System.Web.HttpResponse response)
		{
			// Discards the byte count reported by the two-argument overload.
			WriteToResponse(response, out var _);
		}

		public void WriteToResponse(System.Web.HttpResponse response, out int imageSizeBytes)
		{
			lock (syncRoot)
			{
				ASPGraphicsUtils.WriteToOutputAsPNG(Image, response, out imageSizeBytes);
			}
		}

		public void WriteToResponseAsGif(System.Web.HttpResponse response, Color colorToMakeTransparent)
		{
			lock (syncRoot)
			{
				ASPGraphicsUtils.WriteToOutputAsGIF(Image, colorToMakeTransparent, response);
			}
		}

		public void WriteToStream(System.IO.Stream outStream)
		{
			lock (syncRoot)
			{
				Image.Save(outStream, System.Drawing.Imaging.ImageFormat.Png);
			}
		}

		public void SaveToFile(string fileName)
		{
			lock (syncRoot)
			{
				Image.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
			}
		}

		public void DrawOnGraphics(Graphics graphics)
		{
			lock (syncRoot)
			{
				graphics.DrawImage(Image, 0, 0);
			}
		}

		public static ITileImage GetOutOfBoundsTile(int width, int height)
		{
			var rasterImage = NativeInterop.ImageFactory.CreateBitmap(width, height);

			// The Graphics object is disposed before the bitmap is wrapped, leaving a fully black
			// tile of the requested size.
			using (Graphics graphics = Graphics.FromImage(rasterImage))
			{
				graphics.FillRectangle(Brushes.Black, new RectangleF(0.0f, 0.0f, width, height));
			}

			return new RasterImage(rasterImage);
		}

		public static RasterImage MergeImages(IList<RasterImage> images)
		{
			// The underlying image of each input is passed to ASPGraphicsUtils.MergeImages, and
			// the merged image is wrapped in a new RasterImage.
			return new RasterImage(ASPGraphicsUtils.MergeImages(ArrayUtils.ConvertAll<RasterImage, Image>(images, rasterImage => rasterImage.Image)));
		}
	}
}
