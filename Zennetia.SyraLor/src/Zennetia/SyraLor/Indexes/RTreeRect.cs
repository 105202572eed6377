/*
 * A two-dimensional box over fixed-point uint coordinates, with index 0 of d holding x or
 * longitude and index 1 holding y or latitude. Constructors, AddBox and AddPoint set or widen the
 * bounds; Intersects, Contains and Equals compare boxes, and the area members measure how much a
 * box grows when enlarged. AddBox(RTreeRect) and Intersection change this instance and return it,
 * so callers that need the original must Copy first, as AreaOfUnion does.
 */
using System;
using System.IO;
using System.Linq;
using System.Globalization;

namespace Zennetia.SyraLor.Indexes
{
	public class RTreeRect
	{
		private const int NUMDIMS = 2;
		private RTreeDimension[] d = new RTreeDimension[2];
		
		public RTreeRect() {}
		/// <summary>
		/// Stores the point as a one-unit cell, so x = 5 gives the range 5 to 6.
		/// </summary>
		public RTreeRect(uint x, uint y)
		{
			d[0].Low = x;
			d[0].High = x + 1;
			d[1].Low = y;
			d[1].High = y + 1;
		}
		
		/// <summary>
		/// Zero-size box; longitude goes into dimension 0 and latitude into dimension 1, the
		/// reverse of the argument order.
		/// </summary>
		public RTreeRect(double lat, double lon)
		{
			d[0].Low = d[0].High = LatLon.from_real(lon);
			d[1].Low = d[1].High = LatLon.from_real(lat);
		}
		
		public RTreeRect(BoundingBox bb)
		{
			d[0].Low = bb.P1._x;
			d[0].High = bb.P2._x;
			d[1].Low = bb.P1._y;
			d[1].High = bb.P2._y;
		}
		
		public RTreeRect(Rectangle rect)
		{
			d[0].Low = rect.x1;
			d[0].High = rect.x2;
			d[1].Low = rect.y1;
			d[1].High = rect.y2;
		}
		
		public double X1 { get { return LatLon.to_real(d[0].Low); } }
		public double X2 { get { return LatLon.to_real(d[0].High); } }
		public double Y1 { get { return LatLon.to_real(d[1].Low); } }
		public double Y2 { get { return LatLon.to_real(d[1].High); } }
		
		public LatLon P1 { get { return new LatLon(Y1, X1); } }
		public LatLon P2 { get { return new LatLon(Y2, X2); } }
		
		public bool Intersects(RTreeRect other)
		{
			// Latitude is checked first and never wraps, so any gap there rules out overlap.
			if(other.d[1].High < d[1].Low || other.d[1].Low > d[1].High)
				return false;
			
			// the longitude range may wrap across the date line
			bool wraps = d[0].Low > d[0].High;
			bool otherWraps = other.d[0].Low > other.d[0].High;
			if(!wraps && !otherWraps)
			{
				if(other.d[0].High < d[0].Low || other.d[0].Low > d[0].High)
					return false;
			}
			else if(wraps != otherWraps)
			{
				if(other.d[0].High < d[0].Low && other.d[0].Low > d[0].High)
					return false;
			}
			
			return true;
		}
		
		public bool Contains(RTreeRect other)
		{
			for(int i = 0; i < NUMDIMS; i++)
			{
				if(d[i].Low > other.d[i].Low || d[i].High < other.d[i].High)
					return false;
			}
			
			return true;
		}
		
		public RTreeRect AddBox(RTreeRect other)
		{
			for(int i = 0; i < NUMDIMS; i++)
			{
				d[i].Low = Math.Min(d[i].Low, other.d[i].Low);
				d[i].High = Math.Max(d[i].High, other.d[i].High);
			}
			
			return this;
		}
		
		public RTreeRect Intersection(RTreeRect other)
		{
			for(int i = 0; i < NUMDIMS; i++)
			{
				d[i].Low = Math.Max(d[i].Low, other.d[i].Low);
				d[i].High = Math.Min(d[i].High, other.d[i].High);
			}
			return this;
		}
		
		public RTreeRect Copy()
		{
			RTreeRect copy = new RTreeRect();
			copy.d[0] = d[0];
			copy.d[1] = d[1];
			return copy;
		}
		
		public void AddBox(Rectangle rect)
		{
			d[0].Low = rect.x1;
			d[0].High = rect.x2;
			d[1].Low = rect.y1;
			d[1].High = rect.y2;
		}
		
		public void AddBox(BoundingBox bb)
		{
			d[0].Low = bb.P1._x;
			d[0].High = bb.P2._x;
			d[1].Low = bb.P1._y;
			d[1].High = bb.P2._y;
		}
		
		public bool Equals(RTreeRect other)
		{
			for(int i = 0; i < NUMDIMS; i++)
			{
				if(d[i].Low != other.d[i].Low ||
					d[i].High != other.d[i].High)
					return false;
			}
			return true;
		}
		
		public long Area
		{
			get
			{
				// The casts to long keep the subtraction and product from wrapping as uint, where
				// a 100000 by 100000 box would overflow.
				return ((long)d[0].High - (long)d[0].Low) * ((long)d[1].High - (long)d[1].Low);
			}
		}
		
		public long AreaOfUnion(RTreeRect other)
		{
			// Copy keeps this box unchanged, since AddBox widens the instance it is called on.
			return Copy().AddBox(other).Area;
		}
		
		public long AreaIncrease(RTreeRect add)
		{
			// For example, a 2 by 2 box whose union with another is 3 by 2 grows from 4 to 6,
			// giving 2.
			return AreaOfUnion(add) - Area;
		}

		/// <summary>
		/// Only widens existing bounds, so the starting box must already hold a sensible range.
		/// </summary>
		public void AddPoint(double lat, double lon)
		{
			if (LatLon.from_real(lon) > d[0].High) d[0].High = LatLon.from_real(lon);
			if (LatLon.from_real(lon) < d[0].Low) d[0].Low = LatLon.from_real(lon);
			if (LatLon.from_real(lat) > d[1].High) d[1].High = LatLon.from_real(lat);
			if (LatLon.from_real(lat) < d[1].Low) d[1].Low = LatLon.from_real(lat);
		}

		public void AddPoint(LatLon latlon)
		{
			AddPoint(latlon.Lat, latlon.Lon);
		}

		public void WriteWKT(StreamWriter wr)
		{
			// Corners run low-low, high-low, high-high, low-high, then repeat the first to close
			// the ring, with longitude written as x.
			wr.Write("POLYGON((");
			wr.Write(string.Format(CultureInfo.InvariantCulture, "{0} {1},", LatLon.to_real(d[0].Low), LatLon.to_real(d[1].Low)));
			wr.Write(string.Format(CultureInfo.InvariantCulture, "{0} {1},", LatLon.to_real(d[0].High), LatLon.to_real(d[1].Low)));
			wr.Write(string.Format(CultureInfo.InvariantCulture, "{0} {1},", LatLon.to_real(d[0].High), LatLon.to_real(d[1].High)));
			wr.Write(string.Format(CultureInfo.InvariantCulture, "{0} {1},", LatLon.to_real(d[0].Low), LatLon.to_real(d[1].High)));
			wr.Write(string.Format(CultureInfo.InvariantCulture, "{0} {1}",  LatLon.to_real(d[0].Low), LatLon.to_real(d[1].Low)));
			wr.WriteLine("))");
		}

		public uint Mid(int dim)
		{
			// Adding half the width to Low avoids the uint overflow that Low plus High could
			// cause; Low 10 and High 15 give 12.
			return d[dim].Low + (d[dim].High - d[dim].Low) / 2;
		}
	}
}
