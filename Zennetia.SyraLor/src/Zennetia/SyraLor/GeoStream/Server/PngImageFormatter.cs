using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// Writes images as PNG.
	/// </summary>
	public class PngImageFormatter : IImageFormatter
	{
		public void SaveIntoStream(Image image, Stream outStream)
		{
			image.Save(outStream, ImageFormat.Png);
		}

		public void SaveIntoFile(Image image, string filename)
		{
			image.Save(filename, ImageFormat.Png);
		}
	}
}
