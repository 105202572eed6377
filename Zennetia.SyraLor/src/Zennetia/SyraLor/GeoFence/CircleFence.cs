using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using NativeInterop;

namespace Zennetia.SyraLor.GeoFence
{
	/// <summary>Represents a circular geofence, on the earths surface</summary>
	public class CircleFence : IMapRenderer, IGeoFence {
		
		/// <summary>The center of the circle</summary>
		public LatLon Center;
		
		/// <summary>The radius of the circle in radians</summary>
		public double Radius;
		
		/// <summary>Initalizes a new instance of CircleFence</summary>
		public CircleFence() : base() {
			SyraLorLicense.RequireGeofences();
		}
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
		
		/// <summary>Renders the circle fence</summary>
		/// <param name="graphics">Graphics object to draw on to</param>
		/// <param name="rc">Rendercontext, used to determine parameters about the rendering surface</param>
		public void Render(Graphics graphics, RenderContext rc) {
			// Only the pre-labelling pass draws, so the fill sits beneath map labels; every other
			// pass returns without drawing.
			if(rc.Mode != RenderMode.PreLabelling) return;
			
			IMap map = rc.Map;
			
			List<MapVertex> xyPoints = new List<MapVertex>();
			List<MapSegment> lines = new List<MapSegment>();
			
			// Start from 16 evenly spaced rim points; i runs to 16 inclusive, so bearing 360
			// repeats bearing 0 and closes the ring.
			int circleNumberOfPoints = 16;
			
			for(int i = 0; i <= circleNumberOfPoints; ++i) {
				double bearing = ((double)i / circleNumberOfPoints) * 360;
				
				xyPoints.Add(islandMapPoint(map, bearing));
				if(i != 0) {
					lines.Add(new MapSegment(xyPoints[i - 1], xyPoints[i]));
				}
			}
			
			// Segment from the center to the first rim point, so its rounded length is the
			// on-screen radius in pixels.
			MapSegment tangent = new MapSegment(new MapVertex(map, 0, Center), xyPoints[0]);
			
			// Cap on generated points is two thirds of the screen radius, never below 33 (2 * 16 +
			// 1), then limited to half the map's width and height. Example: a 300 px radius on an
			// 800x600 map gives max(200, 33) = 200.
			int maxLineLength = Math.Max(2 * tangent.RoundedDistance() / 3, 2 * circleNumberOfPoints + 1);
			if(maxLineLength > map.Size.Width/2) maxLineLength = map.Size.Width/2;
			if(maxLineLength > map.Size.Height/2) maxLineLength = map.Size.Height/2;
			
			int maxPointsToGenerate = maxLineLength;

			// Breadth-first refinement: each visible segment longer than 9 px is split at its
			// middle bearing, which adds one rim point and queues two half segments, until the
			// queue empties or the cap is reached.
			while(lines.Count > 0 && xyPoints.Count < maxPointsToGenerate) {
				MapSegment line = lines[0];
				lines.RemoveAt(0);
				// Distance on a vertex holds its bearing in degrees, so this difference is the arc
				// the segment spans.
				double lineAngle = line.To.Distance - line.From.Distance;
				if(visible(line, new Size(map.Size.Width, map.Size.Height)) && line.RoundedDistance() > 9)
					assemblePoints(map, line, xyPoints, lines);
				else
					maxPointsToGenerate -= (int)((lineAngle / 360) * maxLineLength);
			}
				
			// Points are appended out of order while splitting; sorting them is what puts them
			// back in polygon order before drawing.
			xyPoints.Sort();
			
			Point[] points = new Point[xyPoints.Count];
			
			for(int i = 0; i < xyPoints.Count; ++i) {
				points[i] = xyPoints[i].ScreenPoint;
			}
			
			if(RenderBrush != null)
				graphics.FillPolygon(RenderBrush, points);
			
			if(RenderPen != null)
				graphics.DrawPolygon(RenderPen, points);
		}
		
		/// <summary>
		/// A segment counts as visible when both ends lie on screen or it crosses one of the four
		/// viewport edges; a segment fully outside counts as hidden.
		/// </summary>
		private bool visible(MapSegment line, Size viewport) {
			Point A = line.From.ScreenPoint;
			Point B = line.To.ScreenPoint;
			
			if(!insideViewport(viewport, A) || !insideViewport(viewport, B)) {
				if(!intersectLines(A, B, new Point(0, 0), new Point(viewport.Width, 0)) &&
				   !intersectLines(A, B, new Point(viewport.Width, 0), new Point(viewport.Width, viewport.Height)) &&
				   !intersectLines(A, B, new Point(viewport.Width, viewport.Height), new Point(0, viewport.Height)) &&
				   !intersectLines(A, B, new Point(0, viewport.Height), new Point(0, 0))) {
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Parametric test for whether segment V-W crosses segment X-Y; both parameters must lie in
		/// [0, 1], ends included.
		/// </summary>
		private bool intersectLines(Point V, Point W, Point X, Point Y) {
			double a1, a2, b1, b2;
			
			a1 = W.X - V.X;
			b1 = W.Y - V.Y;
			
			a2 = Y.X - X.X;
			b2 = Y.Y - X.Y;
			
			double delta = a1*b2 - b1*a2;
			
			if(delta == 0) return false; // Parallel segments
			
			
			double numerator1 = (V.Y - X.Y)*a1 - (V.X - X.X)*b1;
			double PointOfIntersection1 = numerator1 / delta;
			if(PointOfIntersection1 < 0 || PointOfIntersection1 > 1) return false;

			double numerator2 = (V.Y - X.Y)*a2 - (V.X - X.X)*b2;
			double PointOfIntersection2 = numerator2 / delta;
			if(PointOfIntersection2 < 0 || PointOfIntersection2 > 1) return false;
			
			return true;
		}
		
		private bool insideViewport(Size size, Point point) {
			return point.X >= 0 &&
				   point.X < size.Width &&
				   point.Y >= 0 &&
				   point.Y < size.Height;
		}
		
		private MapVertex islandMapPoint(IMap map, double bearing) {
			return islandMapPoint(map, Center, bearing, GetRadius(DistanceUnit.RADIANS), DistanceUnit.RADIANS);
		}
		
		private MapVertex islandMapPoint(IMap map, LatLon center, double bearing, double radius, DistanceUnit unit) {
			return new MapVertex(map, bearing, MathUtil.MoveAhead(center, bearing, radius, unit));
		}
		
		private MapVertex assemblePoint(IMap map, MapSegment line, List<MapSegment> lines) {
			double avgBearing = (line.From.Distance + line.To.Distance) / 2;
			return islandMapPoint(map, avgBearing);
		}

		private void assemblePoints(IMap map, MapSegment line, List<MapVertex> existing, List<MapSegment> newLines) {
			MapVertex tangent = assemblePoint(map, line, newLines);
			existing.Add(tangent);
			newLines.Add(new MapSegment(line.From, tangent));
			newLines.Add(new MapSegment(tangent, line.To));
		}
		
		/// <summary>The bounding box used to represent this geofence</summary>
		public BoundingBox BoundingBox {
			get {
				LatLon dUL = new LatLon(Center);
				LatLon dLR = new LatLon(Center);

				// Radius in radians becomes degrees of latitude; the longitude span is widened by
				// 1 / cos(latitude), so near a pole it grows without bound.
				double dDegreesLat = 180 * Radius / Math.PI;
				double dDegreesLon = dDegreesLat / Math.Cos(Center.Lat * Math.PI / 180.0);
				
				dUL.x += dDegreesLon;
				dUL.y += dDegreesLat;
				
				dLR.x -= dDegreesLon;
				dLR.y -= dDegreesLat;

				// Only longitude is clamped, to -179.999 and 180; latitude can still pass 90.
				if(dLR.x < -179.999) dLR.x = -179.999;
				if(dUL.x > 180.0) dUL.x = 180.0;

				return new BoundingBox(new LatLon[] { dUL, dLR });
			}
		}
		
		/// <summary>Returns wether the specified point lies inside this fence</summary>
		/// <param name="point">The point to check</param>
		/// <returns>True if the point lies within the fence</returns>
		public bool Contains(LatLon point) {
			// Inclusive test: a point exactly one radius away is inside.
			double distance = point.DistanceTo(Center, DistanceUnit.RADIANS);
			return (distance <= Radius);
		}
		
		/// <summary>Sets the radius of this fence in a specified unit</summary>
		/// <param name="radius">Cicrle's radius</param>
		/// <param name="units">The unit of radius</param>
		public void SetRadius(double radius, DistanceUnit units) {
			// Radius is always stored in radians, whatever unit the caller gives.
			Radius = MathUtil.ConvertUnits(radius, units, DistanceUnit.RADIANS);
		}
		
		/// <summary>Gets the radius of this fence in specified unit</summary>
		/// <param name="units">The unit to return the distance in</param>
		/// <returns>The radius of this fence</returns>
		public double GetRadius(DistanceUnit units) {
			return MathUtil.ConvertUnits(Radius, DistanceUnit.RADIANS, units);
		}
	}
}
