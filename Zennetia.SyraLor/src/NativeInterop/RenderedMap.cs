/*
 * Draws the map into a new 32-bit ARGB bitmap through one label render context, running Renderer
 * up to three times in the order pre-labelling, labelling, post-labelling, so later passes paint
 * over earlier ones.
 */
namespace NativeInterop
{
	using Zennetia.SyraLor;

	using System.Drawing;
	using System.Drawing.Imaging;

	class RenderedMap : Zennetia.SyraLor.Map
	{
		public RenderedMap(Zennetia.SyraLor.LatLon center,
											int width,
											int height,
											double zoom):
			base(center, width,
				height, zoom)
		{
		}

		public override Image GetMap()
		{
			Bitmap bmp = NativeInterop.ImageFactory.CreateBitmap(this.Size.Width, this.Size.Height, PixelFormat.Format32bppArgb);
			using (Graphics graphics = Graphics.FromImage(bmp))
			{
				using (NativeInterop.NativeLabelRenderContext rc = new NativeLabelRenderContext(this))
				{
					rc.Mode = RenderMode.PreLabelling;
					// A pass runs only when its mode flag is set in RequiredRendermodes; with none
					// set, the bitmap comes back undrawn.
					if ((Renderer.RequiredRendermodes & RenderMode.PreLabelling) != 0)
						Renderer.Render(graphics, rc);

					rc.Mode = RenderMode.Labelling;
					if ((Renderer.RequiredRendermodes & RenderMode.Labelling) != 0)
						Renderer.Render(graphics, rc);

					rc.Mode = RenderMode.PostLabelling;
					if ((Renderer.RequiredRendermodes & RenderMode.PostLabelling) != 0)
						Renderer.Render(graphics, rc);
				}
			}
			return bmp;
		}
	}
}
