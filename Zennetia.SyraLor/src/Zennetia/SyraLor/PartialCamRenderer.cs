using System;
using System.Drawing;
using Zennetia.SyraLor.Exceptions;
using NativeInterop;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// Renderer, which renders a cam into the given graphics object.
	/// </summary>
	public class PartialCamRenderer : IMapRenderer
	{
		public MapStyle Style;
		public bool showLabels;

        private RenderMode _RequiredRendermodes;


		#region IMapRenderer Members

		public void  Render(Graphics graphics, RenderContext rc) 
		{
			using(RasterMap cam = new RasterMap(rc.Map.Center, rc.Map.Size.Width, rc.Map.Size.Height, rc.Map.Zoom)) {
						
				// Set supplemental settings
				cam.Heading = rc.Map.Heading;
				cam.Perspective = rc.Map.Perspective;
				cam.Projected = rc.Map.Projected;
				cam.MapQuality = rc.Map.MapQuality;
				

				// The partial render runs only when the context's map is itself a
				// RasterMap, because its border widths drive it; other contexts skip it.
				if ((rc is NativeLabelRenderContext) && (((NativeLabelRenderContext)rc).Map is RasterMap)){
					NativeLabelRenderContext crc = (NativeLabelRenderContext)rc;
					//use a partial render to create the cam
					cam.Render(((RasterMap)crc.Map).LeftBorderWidth, ((RasterMap)crc.Map).BottomBorderWidth);
				}

				MapStyle mapStyle = Style;
				
				// Checked after the camera is built and configured, so a null Style still disposes
				// it through the using block.
				if (mapStyle == null) {
					throw new NoMapStyleException("PartialCamRenderer cannot Render when Style is null");
				}
						
				// No second graphics object and a zero handle are passed; drawing goes only to the
				// given graphics.
				cam.DrawLinks(graphics, null, IntPtr.Zero, mapStyle, showLabels);
					
			} //End using

		}//End function
		#endregion

		public RenderMode RequiredRendermodes
		{
			get { return _RequiredRendermodes; }
			set { _RequiredRendermodes = value; }
		}
	}
}
