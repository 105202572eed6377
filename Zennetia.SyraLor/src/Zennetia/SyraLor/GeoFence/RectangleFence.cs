using System;
using System.Drawing;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoFence
{
	/// <summary>Represents a simple rectangular geofence</summary>
	public class RectangleFence : IMapRenderer, IGeoFence {
		
		/// <summary>Initializes a new instance of the RectangleFence class</summary>
		public RectangleFence() : base() {
			SyraLorLicense.RequireGeofences();
		}
		
		/// <summary>The bounding box that defines this</summary>
		public BoundingBox Box;
		[NonSerialized]
		private Pen _pen = new Pen(Color.Blue, 1);
		[NonSerialized]
		private Brush _brush = new SolidBrush(Color.FromArgb(50 << 24 | (Color.Blue.ToArgb() & 0x00FFFFFF)));
		
		/// <summary>Gets or sets the pen for the fence, set to null to prevent the border being drawn</summary>
		public Pen RenderPen {
			get {
				return _pen;
			}
			set {
				_pen = value;
			}
		}
		
		/// <summary>Gets or sets the brush for the fence, set to null to prevent the fill being drawn</summary>
		public Brush RenderBrush {
			get {
				return _brush;
			}
			set {
				_brush = value;
			}
		}
		
		/// <summary>Gets the required rendermodes to display this object correctly</summary>
		public RenderMode RequiredRendermodes {
			get {
				return RenderMode.PreLabelling;
			}
		}
		
		/// <summary>Renders the rectangle geofence</summary>
		/// <param name="graphics">Graphics object to draw on to</param>
		/// <param name="rc">Rendercontext, used to determine parameters about the rendering surface</param>
		public void Render(Graphics graphics, RenderContext rc) {
			// Draws only in the pre-labelling pass, matching RequiredRendermodes.
			if(rc.Mode != RenderMode.PreLabelling) return;
			
			IMap map = rc.Map;
			
			BoundingBox dBoundingBox = BoundingBox;
			int iX1, iY1, iX2, iY2, iX3, iY3, iX4, iY4;
			
			// The four corners go to screen space in order (lat1, lon1), (lat1, lon2), (lat2,
			// lon2), (lat2, lon1), so the polygon edges never cross.
			Rectangle dRect = dBoundingBox.Rectangle;
			map.LatLontoXY(out iX1, out iY1, new LatLon(dRect.lat1, dRect.lon1));
			map.LatLontoXY(out iX2, out iY2, new LatLon(dRect.lat1, dRect.lon2));
			map.LatLontoXY(out iX3, out iY3, new LatLon(dRect.lat2, dRect.lon2));
			map.LatLontoXY(out iX4, out iY4, new LatLon(dRect.lat2, dRect.lon1));
			
			if(RenderBrush != null)
				graphics.FillPolygon(RenderBrush, new Point[] { new Point(iX1, iY1), new Point(iX2, iY2), new Point(iX3, iY3), new Point(iX4, iY4) });
			
			if(RenderPen != null)
				graphics.DrawPolygon(RenderPen, new Point[] { new Point(iX1, iY1), new Point(iX2, iY2), new Point(iX3, iY3), new Point(iX4, iY4) });
		}
		
		/// <summary>Retrieves the bounding-box that describes the confines of this object</summary>
		public BoundingBox BoundingBox {
			get {
				// Returns a new box built from Box, so a caller changing it does not change the
				// fence.
				return new BoundingBox(Box);
			}
		}
		
		/// <summary>Determines whether this fence contains the specific point</summary>
		/// <param name="point">The point to check</param>
		/// <returns>True if the point is within the fence</returns>
		public bool Contains(LatLon point) {
			// Containment is the box test alone; what happens on the box edge is left to
			// BoundingBox.Contains.
			return Box.Contains(point);
		}
	}
}
