using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoFence
{
	/// <summary>Represents a geofence that is the shape of a streetlink in syralor, allowing you to snap to the road exactly.</summary>
	[JSONSerializable]
	public class StreetLinkFence : IMapRenderer, IGeoFence {
		
		[NonSerialized]
		private Pen _pen;
		[NonSerialized]
		private Brush _brush;
		
		/// <summary>
		/// The colour that should be used to render this streetlink.
		/// </summary>
		public Color RenderColor = Color.FromArgb(50 << 24 | (Color.Blue.ToArgb() & 0x00FFFFFF));
		
		/// <summary>
		/// Initialises the class using a point on the link
		/// </summary>
		/// <param name="PointOnLink">Any point on the line</param>
		public StreetLinkFence(LatLon PointOnLink) : this(GeoCoder.ReverseGeoCodeFull(PointOnLink)) { }
		
		/// <summary>
		/// Initialises the class using a geocodefull object.
		/// </summary>
		public StreetLinkFence(GeoCodeFull gcf) : this(gcf.StreetLink) { }
		
		private FeatureInfo linkid;
		private uint linkno;
		private LatLon[] points;
		private int lane_cat;
		
		/// <summary>Controls the lane width in meters</summary>
		private int lane_width = 5;
		/// <summary>Controls the base width in meters</summary>
		private int base_width = 10;
		
		/// <summary>Initialises the fence with the streetlink that it represents</summary>
		/// <param name="sl">A StreetLink struct returned by the GeoCoder</param>
		public StreetLinkFence(StreetLink sl) {
			SyraLorLicense.RequireGeofences();
			linkid = sl.linkid;
			linkno = sl.linkno;
			// LANE_CAT is a digit character; subtracting '0' gives its number, so '2' becomes 2.
			lane_cat = sl.Flags.LANE_CAT - '0';

			// The points are copied into a private array, so later changes to sl.Points do not
			// move the fence.
			points = new LatLon[sl.Points.Length];

			for(int i = 0; i < points.Length; ++i) {
				points[i] = sl.Points[i];
			}
		}
		
		/// <summary>Gets the rendermodes that are required to display this</summary>
		public RenderMode RequiredRendermodes {
			get {
				return RenderMode.PreLabelling;
			}
		}
		
		/// <summary>Renders the streetlink fence</summary>
		/// <param name="graphics">Graphics object to draw on to</param>
		/// <param name="rc">Rendercontext, used to determine parameters about the rendering surface</param>
		public void Render(Graphics graphics, RenderContext rc) {
			// Draws in every pass, not only the pre-labelling one it asks for, and only as a line;
			// RenderBrush is never used here.
			IMap map = rc.Map;
			Point[] xyPoints = new Point[points.Length];
			
			for(int i = 0; i < points.Length; ++i) {
				int x, y;
				map.LatLontoXY(out x, out y, points[i]);
				xyPoints[i] = new Point(x, y);
			}
			
			// The pen is a fresh object or a clone for each call, so disposing it here leaves
			// RenderPen intact.
			using(Pen renderPen = CreatePenAdjustedToZoomLevel(map.Zoom))
			{
				graphics.DrawLines(renderPen, xyPoints);
			}
		}
		
		private Pen CreatePenAdjustedToZoomLevel(double zoom) {
			Pen _pen = null;
			// A pen set through RenderPen is cloned; otherwise a pen is made from RenderColor.
			if(this._pen == null) {
				_pen = new Pen(RenderColor);
				_pen.StartCap = _pen.EndCap = LineCap.Round;
				_pen.LineJoin = LineJoin.Round;
			}
			else {
				_pen = RenderPen.Clone() as Pen;
			}
			
			// Line width follows zoom: 8 px at zoom 10 or below, 2 px above it.
			if(zoom <= 10) {
				_pen.Width = 8;
			}
			else {
				_pen.Width = 2;
			}
			
			return _pen;
		}
		
		/// <summary>Gets or sets the pen used to render this link's outline</summary>
		public Pen RenderPen {
			get {
				if(_pen == null)
				{
					_pen = new Pen(Color.Blue, 1);
				}
				return _pen;
			}
			set {
				_pen = value;
			}
		}
		
		/// <summary>Gets or sets the brush for this link</summary>
		public Brush RenderBrush {
			get {
				if(_brush == null)
				{
					_brush = new SolidBrush(Color.FromArgb(80 << 24 | (Color.Blue.ToArgb() & 0x00FFFFFF)));
				}
				return _brush;
			}
			set {
				_brush = value;
			}
		}
		
		/// <summary>Gets the points that describe the streetlink</summary>
		[Serialize]
		public LatLon[] Points {
			get {
				return points;
			}
		}
		
		internal bool Contains(FeatureInfo LinkId, int LinkNo) {
			return linkid == LinkId && linkno == LinkNo;
		}
		
		/// <summary>Gets or sets the lane width in meters</summary>
		public int LaneWidth {
			get {
				return lane_width;
			}
			set {
				lane_width = value;
			}
		}
		
		/// <summary>Gets or sets the base width in meters</summary>
		public int BaseWidth {
			get {
				return base_width;
			}
			set {
				base_width = value;
			}
		}
		
		/// <summary>Determines wether this geofence contains the specified point</summary>
		/// <param name="point">The point to check</param>
		/// <returns>True if this geofence contains the point</returns>
		public bool Contains(LatLon point) {
			int iLine;
			// Finds the index of the nearest segment; the check uses points[iLine + 1], so the
			// link needs at least two points.
			MathUtil.Distance(points, out iLine, point);
			
			LatLon mapPoint = MathUtil.QuickClosestPointOnLine(point, points[iLine], points[iLine + 1]);
			DistanceMeter meter = new DistanceMeter(point, 0);
			meter.Add(mapPoint);
			double dist = meter.Distance(DistanceUnit.METERS);
			
			// Allowed distance is the base width plus one lane width per lane category; with the
			// defaults and category 2 that is 10 + 5 * 2 = 20 meters.
			int allowable_width = base_width + (lane_width * lane_cat);
			
			// Strict test: a point exactly at the allowed distance is outside.
			return (dist < allowable_width);
		}
		
		/// <summary>Gets the bounding box that describes this streetlink</summary>
		public BoundingBox BoundingBox {
			get {
				BoundingBox box = new BoundingBox();
				foreach(LatLon ll in points) {
					box.Add(ll);
				}
				return box;
			}
		}
	}
}
