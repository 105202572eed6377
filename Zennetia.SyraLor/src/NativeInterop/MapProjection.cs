/*
 * Converts between view pixels and latitude/longitude for a rotatable map, and fills the query
 * structure that NativeMethods2 reads for the opposite conversion. The constructor builds the
 * query in stages. First it uses no offset or rotation, so ToCellFromCoords can find the center's
 * pixel. It then stores the derived offsets and rotation. Finally it stores bounds found by
 * inverting the four corner pixels. Pixel-to-coordinate work stays in managed code through
 * PixelToRadians, while coordinate-to-pixel work goes through NativeMethods2 with the query passed
 * by reference.
 */
using System;
using System.Drawing;

namespace NativeInterop
{
	
	internal class MapProjection : PerspectiveProjection
	{
		
		/// <summary>
		/// Degrees as produced by PixelToLatLonPair; unlike LocateNearest results, these are
		/// neither wrapped nor clamped.
		/// </summary>
		private struct LatLonPair
		{
			
			public double Lat;
			
			public double Lon;
		}
		
		private const double MaxLatitudeDegrees = 90d;
		
		private const double MaxLongitudeDegrees = 180d;
		
		/// <summary>
		/// Stays false while the constructor runs its own ToCellFromCoords call, so that call sees
		/// retryNegatives 0; once set, every ReadCoordinates and ToCellFromCoords call raises
		/// retryNegatives to 1 for its duration.
		/// </summary>
		private readonly bool initialized;
		
		/// <summary>
		/// Divisor for pixel offsets in PixelToRadians; a zero radius makes those results NaN.
		/// </summary>
		private readonly double radius;
		
		/// <summary>
		/// Pixel offsets of the map center, added to each pixel offset before scaling; both are
		/// zero while the constructor locates the center.
		/// </summary>
		private readonly int easting;
		
		private readonly int northing;
		
		/// <summary>
		/// Checked in the constructor; a wider view or a narrower horizontal span pushes radius
		/// toward this limit.
		/// </summary>
		private const double MaxRadius = 6.8e+08;
		
		public MapProjection(double centerLat, double centerLon, double verticalSpan, double horizontalSpan, System.Drawing.Size size, double rotation, Zennetia.SyraLor.MapPerspective perspective)
		{
			this.initialized = false;
			this.query.retryNegatives = 0;
			// The C# remainder keeps the dividend's sign, so a negative angle gains one full turn:
			// -π/2 becomes 3π/2, keeping rotation in [0, 2π) for the quadrant tests below.
			rotation %= (2d * Math.PI);
			if (rotation < 0d)
			{
				rotation += (2d * Math.PI);
			}
			if (horizontalSpan >= 180d)
			{
				horizontalSpan = 180d;
			}
			this.viewSize = size;
			// Radius is proportional to width divided by horizontalSpan, so doubling the width or
			// halving the span doubles it.
			this.radius = Zennetia.SyraLor.MathUtil.ToDegrees(this.viewSize.Width / (2d * horizontalSpan));
			if (this.radius > MaxRadius)
			{
				throw new ArgumentOutOfRangeException("Cannot create map with this size and zoom. Try zooming out further or making a smaller map");
			}
			this.easting = (this.northing = 0);
			this.rotationAngle = rotation;
			this.query.projected = 0;
			this.query.mapSize._x = (uint)this.viewSize.Width;
			this.query.mapSize._y = (uint)this.viewSize.Height;
			this.query.rel_proj_x = Zennetia.SyraLor.LatLon.from_real(horizontalSpan);
			this.query.rel_proj_y = Zennetia.SyraLor.LatLon.from_real(verticalSpan);
			this.query.radius = this.radius;
			// Zero rotation and zero offsets here make the ToCellFromCoords call below return the
			// center's pixel in an unrotated, unshifted frame.
			this.query.rotation = 0d;
			this.query.CosRotation = 1d;
			this.query.SinRotation = 0d;
			this.query.easting = this.easting;
			this.query.northing = this.northing;
			// Truncated integer quotient; the zero test avoids dividing by a zero radius.
			this.query.bigR = ((this.radius == 0d) ? 0 : ((int)(1.0E+07d / this.query.radius)));
			this.ToCellFromCoords(out this.easting, out this.northing, centerLat, centerLon);
			// Shifts the center to the middle of the view; northing is flipped because pixel y
			// grows downward while northing adds upward in PixelToRadians.
			this.easting -= this.viewSize.Width / 2;
			this.northing = this.viewSize.Height / 2 - this.northing;
			this.query.easting = this.easting;
			this.query.northing = this.northing;
			this.query.rotation = this.rotationAngle;
			this.query.CosRotation = Math.Cos(this.rotationAngle);
			this.query.SinRotation = Math.Sin(this.rotationAngle);
			this.query.perspective = perspective;
			// Corner bounds use Width - 1 and Height - 1, the last pixel indices.
			MapProjection.LatLonPair topLeft = this.PixelToLatLonPair(0, 0);
			MapProjection.LatLonPair bottomRight = this.PixelToLatLonPair(this.MapSize.Width - 1, this.MapSize.Height - 1);
			MapProjection.LatLonPair topRight = this.PixelToLatLonPair(this.MapSize.Width - 1, 0);
			MapProjection.LatLonPair bottomLeft = this.PixelToLatLonPair(0, this.MapSize.Height - 1);
			MapProjection.LatLonPair west;
			MapProjection.LatLonPair east;
			MapProjection.LatLonPair north;
			MapProjection.LatLonPair south;
			// The quarter turn the rotation falls in, split at π/2, π and 3π/2, decides which two
			// corners can hold each compass extreme.
			if (this.query.rotation < 1.5707963267948966)
			{
				west = this.WestMost(bottomLeft, topLeft);
				north = this.NorthMost(topLeft, bottomLeft);
				east = this.EastMost(topRight, bottomRight);
				south = this.SouthMost(bottomRight, topRight);
			}
			else
			{
				if (this.query.rotation < 3.141592653589793)
				{
					west = this.WestMost(bottomRight, topRight);
					south = this.SouthMost(bottomRight, topRight);
					east = this.EastMost(topLeft, bottomLeft);
					north = this.NorthMost(topLeft, bottomLeft);
				}
				else
				{
					if (this.query.rotation < 4.71238898038469)
					{
						west = this.WestMost(bottomRight, topRight);
						north = this.NorthMost(bottomRight, topRight);
						east = this.EastMost(bottomLeft, topLeft);
						south = this.SouthMost(bottomLeft, topLeft);
					}
					else
					{
						west = this.WestMost(bottomLeft, topLeft);
						south = this.SouthMost(bottomLeft, topLeft);
						east = this.EastMost(bottomRight, topRight);
						north = this.NorthMost(bottomRight, topRight);
					}
				}
			}
			double westLon = west.Lon;
			double eastLon = east.Lon;
			double lonSpan = Math.Abs(westLon - eastLon);
			// A longitude spread wider than a full circle is replaced by the whole range from -180
			// to 180.
			if (lonSpan > 360d)
			{
				westLon = -180d;
				eastLon = 180d;
			}
			this.query.query.lon1 = westLon;
			this.query.query.lon2 = eastLon;
			this.query.query.lat1 = south.Lat;
			this.query.query.lat2 = north.Lat;
			MapProjection.NormalizeLatLon(ref south.Lat, ref westLon);
			MapProjection.NormalizeLatLon(ref north.Lat, ref eastLon);
			this.ComputeMetersPerPixel();
			this.ComputeStepMeters();
			// PerspectiveScale reuses the metersPerPixel value produced by the two calls above.
			this.query.PerspectiveScale = this.metersPerPixel;
			this.query.context = IntPtr.Zero;
			this.initialized = true;
			// The edge points use Width and Height, one past the last pixel index, and
			// LocateNearest wraps and clamps each result.
			this.query.topleft = this.LocateNearest(0, 0);
			this.query.topright = this.LocateNearest(this.viewSize.Width, 0);
			this.query.bottomleft = this.LocateNearest(0, this.viewSize.Height);
			this.query.bottomright = this.LocateNearest(this.viewSize.Width, this.viewSize.Height);
			this.query.topcenter = this.LocateNearest(this.viewSize.Width / 2, 0);
			this.query.bottomcenter = this.LocateNearest(this.viewSize.Width / 2, this.viewSize.Height);
			this.query.leftcenter = this.LocateNearest(0, this.viewSize.Height / 2);
			this.query.rightcenter = this.LocateNearest(this.viewSize.Width, this.viewSize.Height / 2);
			// The center is stored exactly as passed in, with no normalization.
			this.query.center = new Zennetia.SyraLor.LatLon(centerLat, centerLon);
		}
		
		/// <summary>
		/// The meters per pixel.
		/// </summary>
		public override double MetersPerPixel
		{
			get
			{
				return this.metersPerPixel;
			}
		}
		
		/// <summary>
		/// The step in meters.
		/// </summary>
		public override double StepMeters
		{
			get
			{
				return this.stepMeters;
			}
		}
		
		public override System.Drawing.Size MapSize
		{
			get
			{
				return this.viewSize;
			}
		}
		
		/// <summary>
		/// Uses no instance state: it scales the pixel count by the fixed divisor and then converts
		/// the result through MathUtil.ToDegrees.
		/// </summary>
		public static double PixelsToDegrees(int pixels)
		{
			return Zennetia.SyraLor.MathUtil.ToDegrees((double)pixels / 1.36E+09);
		}
		
		public override Zennetia.SyraLor.MapQuery CreateMapQuery()
		{
			return this.query;
		}
		
		/// <summary>
		/// On a tie the second argument wins; EastMost, SouthMost and NorthMost behave the same
		/// way.
		/// </summary>
		private MapProjection.LatLonPair WestMost(MapProjection.LatLonPair first, MapProjection.LatLonPair second)
		{
			if (first.Lon < second.Lon)
			{
				return first;
			}
			return second;
		}
		private MapProjection.LatLonPair EastMost(MapProjection.LatLonPair first, MapProjection.LatLonPair second)
		{
			if (first.Lon > second.Lon)
			{
				return first;
			}
			return second;
		}
		private MapProjection.LatLonPair SouthMost(MapProjection.LatLonPair first, MapProjection.LatLonPair second)
		{
			if (first.Lat < second.Lat)
			{
				return first;
			}
			return second;
		}
		private MapProjection.LatLonPair NorthMost(MapProjection.LatLonPair first, MapProjection.LatLonPair second)
		{
			if (first.Lat > second.Lat)
			{
				return first;
			}
			return second;
		}
		private MapProjection.LatLonPair PixelToLatLonPair(int x, int y)
		{
			double latRadians;
			double lonRadians;
			this.PixelToRadians(x, y, out latRadians, out lonRadians);
			return new MapProjection.LatLonPair
			{
				Lat = Zennetia.SyraLor.MathUtil.ToDegrees(latRadians),
				Lon = Zennetia.SyraLor.MathUtil.ToDegrees(lonRadians)
			};
		}
		public Zennetia.SyraLor.LatLon CopyLatLon(Zennetia.SyraLor.LatLon location)
		{
			return location;
		}
		public void CopyLatLon(Zennetia.SyraLor.LatLon source, ref Zennetia.SyraLor.LatLon target)
		{
			target.Lat = source.Lat;
			target.Lon = source.Lon;
		}
		public Zennetia.SyraLor.LatLon ToLatLon(Zennetia.SyraLor.LatLon location)
		{
			return location;
		}
		public override void ReadCoordinates(out int x, out int y, bool clamp, Zennetia.SyraLor.LatLon location)
		{
			// retryNegatives is raised only for this call, and only after construction, then reset
			// so the query holds 0 between calls.
			this.query.retryNegatives = (this.initialized ? 1 : 0);
			NativePoint point;
			// _y is passed as latitude and _x as longitude.
			NativeMethods2.LatLontoXY(out point, location._y, location._x, clamp, ref this.query);
			this.query.retryNegatives = 0;
			x = point.X;
			y = point.Y;
		}
		public override void ToCellFromCoords(out int x, out int y, bool clamp, double lat, double lon)
		{
			this.query.retryNegatives = (this.initialized ? 1 : 0);
			NativePoint point;
			NativeMethods2.LatLonDegreesToXY(out point, lat, lon, clamp, ref this.query);
			this.query.retryNegatives = 0;
			x = point.X;
			y = point.Y;
		}
		public override void ReadCoordinates(out int x, out int y, Zennetia.SyraLor.LatLon location)
		{
			// The overloads without a clamp argument always pass true.
			this.ReadCoordinates(out x, out y, true, location);
		}
		public override void ToCellFromCoords(out int x, out int y, double lat, double lon)
		{
			this.ToCellFromCoords(out x, out y, true, lat, lon);
		}
		public override Zennetia.SyraLor.LatLon LocateNearest(int x, int y)
		{
			double lat;
			double lon;
			this.LocateNearest(x, y, out lat, out lon);
			return new Zennetia.SyraLor.LatLon(lat, lon);
		}
		/// <summary>
		/// For example, a raw longitude of 190 wraps to -170, and a latitude of 95 clamps to 90.
		/// </summary>
		public override void LocateNearest(int x, int y, out double lat, out double lon)
		{
			MapProjection.LatLonPair pair = this.PixelToLatLonPair(x, y);
			lat = pair.Lat;
			lon = pair.Lon;
			MapProjection.NormalizeLatLon(ref lat, ref lon);
		}
		private static void NormalizeLatLon(ref double lat, ref double lon)
		{
			// Infinity throws, while NaN from a zero radius passes through unchanged.
			if (double.IsInfinity(lat) || double.IsInfinity(lon))
			{
				throw new ArgumentOutOfRangeException("lat and lon must be rational");
			}
			if (!double.IsNaN(lon))
			{
				// Whole turns are removed until the value is in range, so 540 ends at 180; exactly
				// ±180 is kept.
				while (lon > 180d)
				{
					lon -= 360d;
				}
				while (lon < -180d)
				{
					lon += 360d;
				}
			}
			if (!double.IsNaN(lat))
			{
				if (lat <= -90d)
				{
					lat = -90d;
				}
				if (lat >= 90d)
				{
					lat = 90d;
				}
			}
		}
		private void PixelToRadians(int x, int y, out double lat, out double lon)
		{
			double halfWidth = (double)this.viewSize.Width * 0.5;
			double halfHeight = (double)this.viewSize.Height * 0.5;
			// Offsets from the view center, with dy positive upward.
			double dx = (double)x - halfWidth;
			double dy = halfHeight - (double)y;
			if (this.query.perspective == Zennetia.SyraLor.MapPerspective.TwoPointFiveD)
			{
				this.ApplyPerspective(ref dx, ref dy);
			}
			// Rotating by the negative angle undoes the map rotation about the view center.
			double cos = Math.Cos(-this.rotationAngle);
			double sin = Math.Sin(-this.rotationAngle);
			double rotatedX = dx * cos - dy * sin;
			double rotatedY = dx * sin + dy * cos;
			// The casts truncate toward zero, so the unrotated point snaps to a whole pixel.
			x = (int)(rotatedX + halfWidth);
			y = (int)(halfHeight - rotatedY);
			// With rotation 0, no perspective and an even width and height, the center pixel
			// (Width/2, Height/2) yields northing and easting before scaling.
			lat = halfHeight - (double)y + (double)this.northing;
			lon = (double)x - halfWidth + (double)this.easting;
			lon = ((this.radius == 0d) ? double.NaN : (lon / this.radius));
			lat = ((this.radius == 0d) ? double.NaN : (lat / this.radius));
			// atan(sinh(v)) is the inverse Mercator step that turns scaled vertical distance into
			// latitude in radians; longitude stays linear.
			lat = Math.Atan((Math.Exp(lat) - Math.Exp(-lat)) / 2d);
		}
	}
}
