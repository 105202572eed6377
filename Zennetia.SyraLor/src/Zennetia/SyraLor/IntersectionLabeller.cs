using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Zennetia.SyraLor
{
	/// <summary>IntersectionLabeller renders street names at every intersection location.</summary>
	public class IntersectionLabeller : IMapRenderer
	{
		private Font m_font = new Font(FontFamily.GenericSansSerif, 8);
		private Brush m_brush = Brushes.Black;
		private Pen m_pen = Pens.Black;

		public IntersectionLabeller()
		{}

		/// <summary>The font used for the street names.</summary>
		public Font Font
		{
			get{return m_font;}
			set{m_font = value;}
		}

		/// <summary>The colour of the text.</summary>
		public Brush Brush
		{
			get{return m_brush;}
			set{m_brush = value;}
		}

		/// <summary>The colour of the lines.</summary>
		public Pen Pen
		{
			get{return m_pen;}
			set{m_pen = value;}
		}

		/// <summary>Update the map and query to reflect the new settings.</summary>
		/// <param name = "location">The new center of the map.</param>
		/// <param name = "heading">The new map orientation in degrees.</param>
		public void UpdatePosition(LatLon location, double heading)
		{
			m_positions.Clear();
			m_positions.Add(new Position(location, heading));
		}

		/// <summary>Update the map and query to reflect the new position.</summary>
		/// <param name = "positions">An array of new positions.</param>
		public void UpdatePosition(Position[] positions)
		{
			m_positions.Clear();
			m_positions.AddRange(positions);
		}

		List<Position> m_positions = new List<Position>();

		/// <summary>Defines a position on the map.</summary>
		public class Position
		{
			private LatLon m_location;
			private double m_heading;

			public Position(LatLon location, double heading)
			{
				m_location = location;
				m_heading = heading;
			}

			/// <summary>The center of the map.</summary>
			public LatLon Location
			{
				get{return m_location;}
			}

			/// <summary>Map heading in degrees, heading/rotation of 0 points to the north of the map.</summary>
			public double Heading
			{
				get{return m_heading;}
			}
		}

		/// <summary>Projects the location down to ctl pixels.</summary>
		public void DrawPoint(Graphics gr, RenderContext rc, Brush br, LatLon ll)
		{
			int x, y;
			rc.Map.LatLontoXY(out x, out y, ll);
			// A 5 by 5 pixel dot centred on the projected point.
			gr.FillEllipse(br, new RectangleF(x - 2, y - 2, 5, 5));
		}

		/// <summary>Only Labelling is required.</summary>
		/// <value>RenderMode.Labelling</value>
		public RenderMode RequiredRendermodes
		{
			get
			{
				// Nothing is requested while the local geocoder is not open, matching the early
				// return in Render.
				if (Repositories.Repository.LocalGeoCoderNotOpen)
					return RenderMode.None;
				return RenderMode.Labelling;
			}
		}

		/// <summary>Render street names next to intersections.</summary>
		/// <param name = "g">The graphics object to draw onto.</param>
		/// <param name = "rc">The render context to draw with.</param>
		public void Render(Graphics g, RenderContext rc)
		{
			if (Repositories.Repository.LocalGeoCoderNotOpen == true)
				return;

			RenderMode mode = rc.Mode;
			RenderState d = new RenderState();
			d.visitedOffsets = new Dictionary<uint, bool>();
			// Names, links and offsets are reset on every render, so each street name is drawn at
			// most once per render, even across several positions.
			m_streetnames.Clear();
			d.visitedLinkIds = new Dictionary<ulong, bool>();
			d.Canvas = g;
			d.Context = rc;
			d.HeadingRadians = MathUtil.ConvertUnits(d.Context.Map.Heading, DistanceUnit.DEGREES, DistanceUnit.RADIANS);
			// The sine and cosine use the negated heading, so screen offsets are rotated against
			// the map heading.
			d.SinHeading = Math.Sin(-d.HeadingRadians);
			d.CosHeading = Math.Cos(-d.HeadingRadians);
			// Without supplied positions, the map centre and heading are used.
			if (m_positions.Count == 0)
				ProcessPosition(d, rc.Map.Center, rc.Map.Heading, true);
			else
				foreach(Position pos in m_positions)
					ProcessPosition(d, pos.Location, pos.Heading, true);
		}

		private class RenderState
		{
			public RenderContext Context;
			public Graphics Canvas;
			public Dictionary<uint, bool> visitedOffsets;
			public Dictionary<ulong, bool> visitedLinkIds;
			public double HeadingRadians;
			public double SinHeading;
			public double CosHeading;
		}

		private LatLon Mid(LatLon ll1, LatLon ll2)
		{
			return new LatLon(
				(ll1.Lat + ll2.Lat) / 2,
				(ll1.Lon + ll2.Lon) / 2
				);
		}

		private void ProcessPosition(RenderState rd, LatLon location, double heading, bool isSegLabelPosition)
		{
			GeoCodeFull gcf = LocalGeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(location)
				{
				Heading = heading,
				MaxDistance = 0.001,
				Global = false, // Do not allow searching outside local region.
				});
			if (gcf == null)
				return;

			// Get the streetlinks around this street link.
			BoundingBox b = new BoundingBox();
			b.Add(gcf.StreetLink.FirstPoint);
			b.Add(gcf.StreetLink.LastPoint);
			StreetLink[] lnks = DataQuery.QueryLinks(b);

			// Place the original labelling text.
			RenderText(rd, gcf.Intersection, gcf.StreetLink);
			Branch(rd, gcf.StreetLink.FirstPoint, gcf.StreetLink.LastPoint, lnks);
		}

		private bool IsOthorginal(StreetLink origLink, LatLon location, double heading)
		{
			List<LatLon> tmp = new List<LatLon>(origLink.Points);
			// Find closest point on link to location.
			int i;
			MathUtil.Distance(tmp.ToArray(), out i, location);

			// Get the bearing of link at the point of location.
			double poslinkheading = MathUtil.GetHeading(tmp[i], tmp[i + 1]);
			// Get shortest heading difference between point/link heading and the given heading.
			double diff = MathUtil.HeadingDiff(heading, poslinkheading);
			return Math.Abs(diff) <= 90;
		}

		private void Branch(RenderState rd, LatLon connector, LatLon next, StreetLink[] lnks)
		{
			foreach (StreetLink link in lnks)
			{
				// If the link or its offset has already been handled then do not place.
				if (rd.visitedLinkIds.ContainsKey(link.LinkId) || rd.visitedOffsets.ContainsKey(link.linkid.offset))
					continue;
				if (link.Points[0].Equals(connector) || link.Points[link.Points.Length - 1].Equals(connector))
				{
					RenderText(rd, connector, link);
					// The id is recorded before recursing, so a branch that leads back to this
					// link stops here.
					rd.visitedLinkIds.Add(link.LinkId, true);
					// Only junction-to-junction links and ramps continue the walk. For them the
					// far end becomes the new connector, so names are placed along the chain of
					// connected links.
					if (link.Flags.INTERINTER || link.Flags.RAMP)
					{
						if (link.Points[0].Equals(connector))
							Branch(rd, link.LastPoint, link.FirstPoint, lnks);
						else
							Branch(rd, link.FirstPoint, link.LastPoint, lnks);
					}
				}
				else if (link.Points[0].Equals(next) || link.Points[link.Points.Length - 1].Equals(next))
				{
					RenderText(rd, next, link);
					rd.visitedLinkIds.Add(link.LinkId, true);
					if (link.Flags.INTERINTER || link.Flags.RAMP)
					{
						if (link.Points[0].Equals(next))
							Branch(rd, link.LastPoint, link.FirstPoint, lnks);
						else
							Branch(rd, link.FirstPoint, link.LastPoint, lnks);
					}
				}
			}
		}

		private void RenderText(RenderState rd, LatLon connector, StreetLink origLink)
		{
			if (origLink.Names.Length == 0 || origLink.Names[0].Trim().Length == 0)
				return;
			int increment;
			int i;
			int count;
			// The walk runs from whichever end touches the connector. If neither end does, nothing
			// is placed.
			if (origLink.Points[0].EqualsNoZ(connector))
			{
				i = 0;
				increment = 1;
				count = origLink.Points.Length;
			}
			else if (origLink.Points[origLink.Points.Length - 1] == connector)
			{
				i = origLink.Points.Length - 1;
				increment = -1;
				count = -1;
			}
			else
				return;

			// The first attempt sits 5 pixels along the link from the connector, converted to
			// radians to match DistanceTo.
			double distance = MathUtil.ConvertUnits(
				rd.Context.Map.PixelSizeMeters*5,
				DistanceUnit.METERS,
				DistanceUnit.RADIANS);
			// The step between attempted label positions along the link.
			double initialdist = distance * 3;
			while (i + increment != count)
			{
				double segmentLength = origLink.Points[i].DistanceTo(origLink.Points[i + increment], DistanceUnit.RADIANS);
				// Whole segments shorter than the remaining distance are consumed. The loop ends
				// unplaced when the last point is reached.
				if (distance >= segmentLength)
				{
					distance -= segmentLength;
					i += increment;
					continue;
				}
				// Linear interpolation between the two points of the current segment.
				double per = distance / segmentLength;
				LatLon test = new LatLon(
					origLink.Points[i].Lat * (1 - per) + origLink.Points[i + increment].Lat * per,
					origLink.Points[i].Lon * (1 - per) + origLink.Points[i + increment].Lon * per
					);
				if (Plot(rd, connector, origLink, test))
					break;
				distance += initialdist;
			}
		}

		Hashtable m_streetnames = new Hashtable();

		private bool Plot(RenderState rd, LatLon connector, StreetLink origLink, LatLon loc)
		{
			if (origLink.Names.Length == 0 || String.IsNullOrEmpty(origLink.Names[0]))
				return false;
			// A name already drawn in this render is not drawn again, even on another link.
			if (m_streetnames.ContainsKey(origLink.Names[0]))
				return false;
			SizeF textSize = rd.Canvas.MeasureString(origLink.Names[0], m_font);

			// The location in xy coordinates.
			int x1, y1;
			rd.Context.Map.LatLontoXY(out x1, out y1, loc);

			// Calculate the direction of the label offset away from the intersection.
			double dlon = loc.Lon - connector.Lon;
			// Latitude is subtracted the other way round because screen y grows downwards while
			// latitude grows north.
			double dlat = connector.Lat - loc.Lat;
			// Rotate the offset vector by the map heading.
			double tmpx = rd.CosHeading * (dlon) - rd.SinHeading * (dlat);
			double tmpy = rd.CosHeading * (dlat) + rd.SinHeading * dlon;

			int x = 20;
			int dx, dy;
			if (dlon == 0 && dlat == 0)
			{
				// The location coincides with the intersection, so use no offset.
				dx = 0;
				dy = 0;
			}
			else
			{
				// Scale the offset to a fixed pixel length.
				double mod = 1.0 * x / Math.Sqrt(dlon*dlon + dlat*dlat);
				dx = (int)(tmpx * mod);
				dy = (int)(tmpy * mod);
			}
			// Define the size and position of the rectangle the text will fit.
			System.Drawing.Rectangle r = new System.Drawing.Rectangle(x1 + dx, y1 + dy, (int)textSize.Width, (int)textSize.Height);

			// When the offset is mostly horizontal, the text is centred vertically and sits left
			// of the point when it points left. Otherwise it is centred horizontally and sits
			// above the point when it points up.
			if (Math.Abs(dx) > Math.Abs(dy))
			{
				r.Y -= (int)textSize.Height / 2;
				if (dx < 0)
					r.X -= (int)textSize.Width;
			}
			else
			{
				r.X -= (int)textSize.Width / 2;
				if (dy < 0)
					r.Y -= (int)textSize.Height;
			}

			// The unclipped rectangle is kept for drawing the text. The clipped copy below is used
			// only for the overlap test and reservation.
			RectangleF bbox = new RectangleF(r.X, r.Y, r.Width, r.Height);
			if (r.X < 0)
			{
				r.Width += r.X;
				r.X = 0;
			}
			if (r.X + r.Width > rd.Context.Map.Size.Width)
				r.Width = rd.Context.Map.Size.Width - r.X;
			if (r.Y < 0)
			{
				r.Height += r.Y;
				r.Y = 0;
			}
			if (r.Y + r.Height > rd.Context.Map.Size.Height)
				r.Height = rd.Context.Map.Size.Height - r.Y;

			// A label lying wholly below the map ends up with negative height after clipping and
			// is rejected.
			if (r.Height < 0)
				return false;

			if (rd.Context.Test(r, 0, 0, RenderMask.Overlay))
			{
				// Reserving the area under the Overlay mask makes later labels in this render
				// avoid it.
				rd.Context.Place(r, 0, 0, RenderMask.Overlay);

				if (Math.Abs(dx) > Math.Abs(dy))
				{
					if (dx < 0)
						rd.Canvas.DrawLine(m_pen, r.X + r.Width, r.Y, r.X + r.Width, r.Y + r.Height);
					else
						rd.Canvas.DrawLine(m_pen, r.X, r.Y, r.X, r.Y + r.Height);
				}
				else
				{
					if (dy < 0)
						rd.Canvas.DrawLine(m_pen, r.X, r.Y + r.Height, r.X + r.Width, r.Y + r.Height);
					else
						rd.Canvas.DrawLine(m_pen, r.X, r.Y, r.X + r.Width, r.Y);
				}

				// Draw the leader line from the location to the label.
				rd.Canvas.DrawLine(m_pen, x1, y1, x1 + dx, y1 + dy);
				rd.Canvas.DrawString(origLink.Names[0], m_font, m_brush, bbox.X, bbox.Y - 1);
				m_streetnames[origLink.Names[0]] = true;
				// The offset is marked so Branch skips any other link with the same offset.
				rd.visitedOffsets[origLink.linkid.offset] = true;
				return true;
			}
			return false;
		}
	}
}
