using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Zennetia.SyraLor.Measurement;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// Represents a <see cref="LatLon"/> geographical bounding box.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The <see cref="BoundingBox"/> class represents a bounding box with a rectangular
	/// shape. The geographical bounds are specified using <see cref="BoundingBox.P1"/> and
	/// <see cref="BoundingBox.P2"/>, these names are not very descriptive as they are the
	/// tightest bounds of the <see cref="BoundingBox"/>. In situations where the names
	/// might be confusing a grid is included with each property page to specify the location.
	/// </para>
	/// </remarks>
	/// <example><c>var box = new BoundingBox(new LatLon(50, 60), new LatLon(70, 80));</c></example>
	public class BoundingBox : IMapRenderer
	{
		/// <summary>
		/// Largest eastward gap, in raw x units, that AddPoint keeps as a plain span before it wraps
		/// the box across the antimeridian instead.
		/// </summary>
		const uint MAX_ANTIMERIDIAN_WIDTH	= 2147483520u;

		#region AllowCrossAntimeridian bool
		/// <summary>
		/// Denotes whether or not the box is allowed to cross the antimeridian and
		/// treat the width similar to a cylinder.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property's value may only be changed while <see cref="P1"/> and
		/// <see cref="P2"/> are equal.
		/// </para>
		/// </remarks>
		public bool AllowCrossAntimeridian
		{
			get { return allowCrossAntimeridian; }
			set 
			{
				// Changing the flag on a box with distinct corners would change how the existing
				// span is read, so it is allowed only while the box is a single point.
				if ( value != allowCrossAntimeridian && P1 != P2 )
				{
					throw new Zennetia.SyraLor.Exceptions.BoundingBoxOperationException("AllowCrossAntimeridian may not be changed when P1 and P2 differ.");
				}
				allowCrossAntimeridian = value; 
			}
		}
		bool allowCrossAntimeridian;
		#endregion

		#region P0 and P1 properties
		/// <summary>
		/// Holds the bottom left position, used in conjunction with <see cref="P2"/>
		/// to form the bounding box.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Neither P1 or P2 can have latitude and longitudes that are invalid, each
		/// must be between -90 and 90 for latitude and -180 or 180 for longitude.
		/// If P1 and P2 are set as rectangle in this way: 
		/// <code>BoundBox = new BoundingBox(Min(Latitude), Min(Longitude), Max(Latitude), Max(Longitude));</code>
		/// </para>
		/// </remarks>
		public LatLon P1;

		/// <summary>
		/// The the top right position of the bounding box.
		/// </summary>
		/// <remarks>
		/// See <see cref="P1"/>.
		/// </remarks>
		public LatLon P2;

		/// <inherit/>
		public LatLon TopLeft
		{
			get { return new LatLon(P2.Lat, P1.Lon); }
			set
			{ 
				P2.Lat = value.Lat;
				P1.Lon = value.Lon;
			}
		}

		/// <inherit/>
		public LatLon TopRight
		{
			get { return P2; }
			set	{ P2 = value; }
		}

		internal uint TopRightX
		{
			get { return P2._x; }
			set { P2._x =  value; }
		}

		internal uint TopRightY
		{
			get { return P2._y; }
			set	{ P2._y = value; }
		}

		/// <inherit/>
		public LatLon BottomLeft
		{
			get { return P1; }
			set	{ P1 = value; }
		}

		internal uint BottomLeftX
		{
			get { return P1._x; }
			set { P1._x = value; }
		}

		internal uint BottomLeftY
		{
			get { return P1._y; }
			set { P1._y = value; }
		}

		/// <inherit/>
		public LatLon BottomRight
		{
			get { return new LatLon(P1.Lat, P2.Lon); }
			set
			{
				P1.Lat = value.Lat;
				P2.Lon = value.Lon;
			}
		}
		#endregion

		#region Size/Dimmensions
		/// <summary>
		/// Gets the eastward distance between the sides, wrapping across the antimeridian
		/// when <c>Item[Corner.TopRight]</c> is west of <c>Item[Corner.BottomLeft]</c>.
		/// </summary>
		/// <seealso cref="Height"/>
		public double Width
		{
			// With P2 west of P1 the raw difference is negative and gains 360; for example P1 at
			// 170 and P2 at -170 gives a width of 20.
			get { return NormLonWidth(P2.x, P1.x); }
		}

		/// <summary>
		/// Gets the distance between the top and bottom sides.
		/// </summary>
		public double Height
		{
			get { return P2.y - P1.y; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// The default constructor.
		/// </summary>
		public BoundingBox()
		{
			allowCrossAntimeridian = true;
		}

		/// <summary>
		/// Copies the specified <see cref="BoundingBox"/>.
		/// </summary>
		/// <param name="other">The bounding box to initialize the instance with.</param>
		public BoundingBox(BoundingBox other)
		{
			// Set before Add so that the copy applies this box's antimeridian rule; AddBox then
			// takes the corners unchanged because P1 is still invalid.
			AllowCrossAntimeridian = other.AllowCrossAntimeridian;
			Add(other);
		}

		internal BoundingBox(Rectangle r)
		{
			P1 = LatLon.FromXY(r.x1, r.y1);
			P2 = LatLon.FromXY(r.x2, r.y2);
		}

		/// <summary>
		/// Constructs a minimum <see cref="BoundingBox"/> with a list of points.
		/// </summary>
		/// <remarks>
		/// The bounding box returned will not permit crossing the Antimeridian.
		/// </remarks>
		public BoundingBox(params LatLon[] points)
		{
			// Each point goes through Add, so an invalid point throws; the wrap rule in AddPoint
			// follows AllowCrossAntimeridian, which this constructor leaves at its field default.
			foreach (LatLon latLon in points)
				Add(latLon);
		}
		#endregion

		#region WorldBounds

		/// <summary>
		/// Gets a bounding box which contains the entire <see cref="System.Drawing.Point">point</see>-space.
		/// </summary>
		/// <value>A <see cref="BoundingBox"/> that encompases the entire world.</value>
		public static BoundingBox WorldBounds
		{
			get
			{
				BoundingBox ret = new BoundingBox();
				ret.BottomLeft = new LatLon(-90, -180);
				ret.TopRight = new LatLon(90, 180);
				return ret;
			}
		}
		#endregion

		#region Rectangle Property

		/// <summary>
		/// Gets or sets a <see cref="Rectangle"/> representing the <see cref="BoundingBox"/>.
		/// </summary>
		public Rectangle Rectangle
		{
			get
			{
				return new Rectangle
					{
						x1 = P1._x, x2 = P2._x,
						y1 = P1._y, y2 = P2._y
					};
			}
			set
			{
				P1._x =  value.x1; P2._x = value.x2;
				P1._y = value.y1; P2._y = value.y2;
			}
		}

		internal static BoundingBox FromPoints(params LatLon[] list)
		{
			BoundingBox ret = new BoundingBox();
			foreach (LatLon p in list)
				ret.AddPoint(p, false);
			return ret;
		}
		#endregion

		#region Normalize()

		/// <summary>
		/// Rebuilds the box from <c>P1</c> and <c>P2</c> so that both corners are ordered.
		/// </summary>
		public void Normalize()
		{
			if (P1.IsValid && P2.IsValid)
			{
				// P2 becomes P1 and the old P2 is added back, so AddPoint rebuilds the bounds from a
				// single point and the two corners come out ordered.
				LatLon copy = P2;
				P2 = P1;
				Add(copy);
			}
		}
		#endregion

		#region Center Property

		/// <inherit/>
		public LatLon Center
		{
			get
			{
					if (P1.Lon.CompareTo(P2.Lon) <= 0)
					{
						return new LatLon((P1.Lat + P2.Lat)/2, (P1.Lon + P2.Lon)/2);
					}
					else
					{
						// The box wraps the antimeridian, so the plain mean is half a turn off and
						// is shifted back by 180. For example 170 and -170 average to 0 and become
						// 180.
						if (((P1.Lon + P2.Lon)/2).CompareTo(0d) > 0)
						{
							return new LatLon((P1.Lat + P2.Lat) / 2,
								            -180 + (P1.Lon + P2.Lon) / 2);
						}
						else
						{
							return new LatLon((P1.Lat + P2.Lat) / 2,
								            180 + (P1.Lon + P2.Lon) / 2);
						}
					}
			}
		}
		#endregion

		#region Inflate()

		/// <summary>
		/// Expands the dimensions by the given amounts on each side.
		/// </summary>
		/// <param name="xDegrees">The amount of degrees to expand longitudinally.</param>
		/// <param name="yDegrees">The amount of degrees to expand in latitude.</param>
		public void Inflate(double xDegrees, double yDegrees)
		{
			double x1 = P1.x;
			double x2 = P2.x;

			// Unwraps a box that crosses the antimeridian so x2 - x1 is its true width before the
			// inflate step.
			if (x2 < x1)
				x2 += 360;

			x1 -= xDegrees;
			x2 += xDegrees;

			// A negative inflate can move the sides past each other; they then collapse onto their
			// midpoint.
			if (x1 > x2)
			{
				x1 = x2 = (x1 + x2) * 0.5;
			}
			else if (x2 - x1 >= 360)
			{
				x1 = -180;
				x2 = 180;
			}

			// Wraps each side back into the range from -180 to 180 after the inflate step.
			if (x1 < -180)
				x1 += 360;

			if (x2 > 180)
				x2 -= 360;

			P1.x = x1;
			P2.x = x2;

			double y1 = Math.Max(-(90), P1.y - yDegrees);
			double y2 = Math.Min(90,  P2.y + yDegrees);

			if (y1 > y2)
			{
				y1 = y2 = (y1 + y2) * 0.5;
			}

			P1.y = y1;
			P2.y = y2;
		}

		/// <inherit/>
		public void Inflate(double degrees)
		{
			// One degree of longitude shrinks with cos(latitude), so the x amount is scaled to
			// cover the same ground. At a center latitude of 60 degrees, 1 degree becomes 2
			// degrees of longitude. The result grows without bound near the poles.
			double x =  degrees / Math.Cos(MathUtil.ToRadians(Center.y));

			Inflate(x, degrees);
		}

		internal void InflateByDistance(Distance distance)
		{
			Inflate(distance.Convert(DistanceUnit.DEGREES));
		}

		/// <inherit/>
		public void InflateBy(double amount)
		{
			// A factor of 2 adds half the width and half the height on each side, so the size
			// doubles; values below 1 shrink the box.
			double factor = amount - 1;
			Inflate(Width * factor / 2, Height * factor / 2);
		}
		#endregion

		#region Add()

		/// <summary>
		/// Extends the bounds of <see cref="BoundingBox"/> to include the specified <see cref="LatLon"/>.
		/// </summary>
		/// <param name="point">The point to include within the <c>BoundingBox</c></param>
		public void Add(LatLon point)
		{
			AddPoint(point, true);
		}

		internal void AddPoint(LatLon point, bool verify)
		{
			if (verify && !point.IsValid)
				throw new Zennetia.SyraLor.Exceptions.InvalidLatLonException("Cannot add invalid point " + point + " to BoundingBox");

			// An invalid P1 marks an empty box, so the first point becomes both corners.
			if (!P1.IsValid)
			{
				P1 = point;
				P2 = point;
				return;
			}

			if (P1._x <= P2._x)
			{
				if (P1._x > point._x)
				{
					// Extending west past the threshold would make the box too wide, so the east
					// side moves to the point instead and the box wraps.
					if (AllowCrossAntimeridian && P1._x > MAX_ANTIMERIDIAN_WIDTH && P1._x - MAX_ANTIMERIDIAN_WIDTH > point._x)
						P2._x = point._x;
					else
						P1._x = point._x;
				}
				else
				{
					if (P2._x < point._x)
					{
						if (AllowCrossAntimeridian && P2._x < MAX_ANTIMERIDIAN_WIDTH && P2._x + MAX_ANTIMERIDIAN_WIDTH < point._x)
							P1._x = point._x;
						else
							P2._x = point._x;
					}
				}
			}
			else
			{
				// A wrapped box only grows when the point falls in the gap between P2 and P1; the
				// nearer side moves to it.
				if (P1._x > point._x && P2._x < point._x)
				{
					// case 1: p.x = { P1, P2 }
					if (P1._x - point._x <= point._x - P2._x)
					{
						P1._x = point._x;
					}
					// case 2: p.x = { P2, P1 }
					else
					{
						P2._x = point._x;
					}
				}
			}
			
			// check no +180/-180 overlap that leaves us 'encircling the world'
			if (P1._x == 4294967040 && P2._x == 0)
			{
				P1._x = 0;
				P2._x = 4294967040;
			}

			// The else-if is sound because P1._y <= P2._y means a point cannot lie both below and
			// above the box.
			if (P1._y > point._y)
			{
				P1._y = point._y;
			}
			else if (P2._y < point._y)
			{
				P2._y = point._y;
			}
		}

		/// <summary>
		/// Extends the bounds of <see cref="BoundingBox"/> to include the specified
		/// <see cref="BoundingBox"/>, while pertaining to the restrictions on the cross-
		/// ability of the antimeridian by the instance in question.
		/// </summary>
		/// <param name="box">The box to combine with this instance</param>
		public virtual void Add(BoundingBox box)
		{
			AddBox(box, true);
		}

		private double NormLonWidth(double a, double b)
		{
			double d = a - b;
			return d < 0 ? d + 360 : d;
		}

		internal virtual void AddBox(BoundingBox box, bool verify)
		{
			// An empty box takes the other box's corners; with wrapping off, a wrapped source box
			// becomes the full longitude range.
			if (!P1.IsValid)
			{
				P1 = box.P1;
				P2 = box.P2;

				if (!AllowCrossAntimeridian && P2.Lon < P1.Lon)
				{
					P1.Lon = -180;
					P2.Lon = 180;
				}
			}
			else
			{
				if (AllowCrossAntimeridian)
				{
					// Each offset is the eastward gap that extending toward that side of the other
					// box would add; it is 0 when that side already lies inside this box.
					double normOffset0 = Contains(new LatLon(Center.Lat, box.P1.Lon)) ? 0 : NormLonWidth(box.P1.Lon, P2.Lon);
					double normOffset1 = Contains(new LatLon(Center.Lat, box.P2.Lon)) ? 0 : NormLonWidth(P1.Lon, box.P2.Lon);

					if (normOffset0 < normOffset1 && normOffset0 > 0)
                    {
                        P2.Lon = box.P2.Lon;
                    }
                    else if (normOffset1 < normOffset0 && normOffset1 > 0)
                    {
                        P1.Lon = box.P1.Lon;
                    }

                    // Sets the west side so the width becomes the larger of the current width and
                    // the span out to the other box's western edge.
                    double x = P2.Lon - Math.Max(Width, NormLonWidth(P2.Lon, box.P1.Lon));
                    P1.Lon = x < -180 ? x + 360 : x;

                    double d = P1.Lon + Math.Max(Width, NormLonWidth(box.P2.Lon, P1.Lon));
                    P2.Lon = d > 180 ? d - 360 : d;
				}
				else
				{
					// With wrapping not allowed, adding a wrapped box can only be represented by
					// covering all longitudes.
					if (box.P2.Lon < box.P1.Lon)
					{
						P1.Lon = -180;
						P2.Lon = 180;
					}
					else
					{
						if (box.P1.Lon < P1.Lon)
							P1.Lon = box.P1.Lon;
						if (box.P2.Lon > P2.Lon)
							P2.Lon = box.P2.Lon;
					}
				}

				if (box.P1.Lat < P1.Lat)
					P1.Lat = box.P1.Lat;
				if (box.P2.Lat > P2.Lat)
					P2.Lat = box.P2.Lat;
			}
		}
		#endregion

		#region Contains()

		/// <summary>
		/// Determines whether the specified point lies within the bounds
		/// of this <see cref="BoundingBox"/>.
		/// </summary>
		/// <param name="point">The point to check containment of</param>
		/// <returns><c>true</c> if the point lies within the bounds of this
		/// <see cref="BoundingBox"/>, <c>false</c> otherwise.</returns>
		/// <seealso cref="ClosestPointTo"/>
		public bool Contains(LatLon point)
		{
			return P1.IsValid && Within(point) && WithinLongitudeRange(point);
		}

        bool Within(LatLon point)
		{
			return P1._y <= point._y && P2._y >= point._y;
		}

		bool WithinLongitudeRange(LatLon point)
		{
			// In a wrapped box P1 is east of P2 in raw x, so a point is inside if it lies east of
			// P1 or west of P2.
			if (P1._x <= P2._x)
				return P1._x <= point._x && P2._x >= point._x;
			else
				return P1._x <= point._x || P2._x >= point._x;
		}

		#endregion

		#region ClosestPointTo()

		[Unobfuscated]
		internal LatLon ClosestPointTo(LatLon point)
		{
			if (Contains(point) || !point.IsValid)
				return point;

			LatLon newPoint = new LatLon(point);

			if (point._y > TopRightY)
				newPoint.Lat = P2.Lat;
			else if (point._y < BottomLeftY)
				newPoint.Lat = P1.Lat;

			if (!WithinLongitudeRange(point))
			{
				// Distance to each side is measured the shorter way around the globe, so a point
				// just across the antimeridian snaps to the near side.
				double d1 = Math.Min(NormLonWidth(P1.Lon, point.Lon), NormLonWidth(point.Lon, P1.Lon));
				double d2 = Math.Min(NormLonWidth(P2.Lon, point.Lon), NormLonWidth(point.Lon, P2.Lon));

				if (d1 < d2)
					newPoint.Lon = P1.Lon;
				else
					newPoint.Lon = P2.Lon;
			}

			return newPoint;
		}
		#endregion

		#region Intersects() / Intersection()

		/// <summary>
		/// Determines if this <see cref="BoundingBox"/> intersects another &lt;projection&gt;
		/// <see cref="BoundingBox"/>. Only a simple boundary test is performed and the actual
		/// lines of the polygon are not checked. This includes checking for antimeridian crossings.
		/// To check for actual intersections Use: <c>GeoPolygon.GetIntercepts(GeoPolygon poly)</c>
		/// </summary>
		/// <param name="other">The other bounding box to check against.</param>
		/// <returns><c>true</c> if bounds overalap, <c>false</c> otherwise.</returns>
		/// <seealso cref="Intersection"/>
		public bool Intersects(BoundingBox other)
		{
			if (!P1.IsValid)
				return false;
			
			if (P1._y > other.P2._y)
				return false;

			if (P2._y < other.P1._y)
				return false;

			if (P1._x <= P2._x)
			{
				if (other.P1._x <= other.P2._x)
				{
					if (P1._x > other.P2._x)
						return false;

					if (P2._x < other.P1._x)
						return false;

					return true;
				}

				// This box is plain and the other wraps; they overlap if either piece of the other
				// box reaches into this range.
				return other.P1._x < P2._x || other.P2._x > P1._x;
			}

			// Two wrapped boxes both contain the antimeridian, so they always overlap in
			// longitude.
			return other.P1._x > other.P2._x || 
				P1._x < other.P2._x || P2._x > other.P1._x;
		}

		/// <summary>
		/// Returns a <c>BoundingBox</c> that contains all portions of the current
		/// <c>BoundingBox</c> that are intersected by the specified <c>BoundingBox</c>, will
		/// return empty <c>BoundingBox</c> if they do not intersect.
		/// </summary>
		/// <param name="other">The BoundingBox to find the intersection with this one.</param>
		/// <returns>An array <c>BoundingBox</c>s of the intersected cross sections of the two polygons.</returns>
		public BoundingBox[] Intersection(BoundingBox other)
		{
			if (!Intersects(other))
				return new BoundingBox[0];

			double y1 = Math.Max(P1.Lat, other.P1.Lat);
			double y2 = Math.Min(P2.Lat, other.P2.Lat);

			// A wrapped box against a plain one can meet it on each side of the antimeridian,
			// giving up to two pieces.
			if (P1.Lon > P2.Lon && other.P1.Lon < other.P2.Lon)
			{
				List<BoundingBox> list = new List<BoundingBox>();
				if (P2.Lon > other.P1.Lon)
				{
					BoundingBox intersection = new BoundingBox();
					intersection.P1.Lat = y1;
					intersection.P2.Lat = y2;
					intersection.P1.Lon = other.P1.Lon;
					intersection.P2.Lon = Math.Min(P2.Lon, other.P2.Lon);
					list.Add(intersection);
				}

				if (P1.Lon < other.P2.Lon)
				{
					BoundingBox intersection = new BoundingBox();
					intersection.P1.Lat = y1;
					intersection.P2.Lat = y2;
					intersection.P1.Lon = Math.Max(P1.Lon, other.P1.Lon);
					intersection.P2.Lon = other.P2.Lon;
					list.Add(intersection);
				}
				return list.ToArray();
			}

			if (other.P1.Lon > other.P2.Lon && P1.Lon < P2.Lon)
			{
				// Swaps the operands so the wrapped box is the receiver and the branch above
				// handles it.
				return other.Intersection(this);
			}
			
			BoundingBox ret = new BoundingBox();
			ret.P1.Lat = y1;
			ret.P2.Lat = y2;
			ret.P1.Lon = Math.Max(P1.Lon, other.P1.Lon);
			ret.P2.Lon = Math.Min(P2.Lon, other.P2.Lon);
			return new BoundingBox[] { ret };
		}
		#endregion

		#region IsValid

		/// <summary>
		/// Gets a value indicating if this is a valid bounding box,
		/// i.e. both P1 and P2 are valid points.
		/// </summary>
		/// <returns><c>true</c> if this can be considered a bounding box according to
		/// the rules of the SyraLor library</returns>
		public bool IsValid
		{
			get { return P1.IsValid && P2.IsValid; }
		}
		#endregion

		#region Contains(BoundingBox box)

		/// <summary>
		/// Determines whether the bounding box contains both corners of
		/// <paramref name="box"/>.
		/// </summary>
		/// <param name="box">The box to check containment of</param>
		/// <returns><c>true</c> if this contains both corners of <paramref name="box"/>.
		/// <c>false</c> otherwise</returns>
		public bool Contains(BoundingBox box)
		{
			return Contains(box.P1) && Contains(box.P2);
		}
		#endregion

		#region Clone()

		public BoundingBox Clone()
		{
			return new BoundingBox() {
				P1 = this.P1,
				P2 = this.P2,
			};
		}
		#endregion

		#region WKTProperty

		/// <summary>
		/// Returns a string representation of <see cref="BoundingBox"/> as a well known text polygon.
		/// </summary>
		public string WKT
		{
			get
			{
				StringBuilder wkt = new StringBuilder("Polygon((");

				wkt.Append(P1.WKT);
				wkt.Append(',');
				wkt.Append(new LatLon(P1.Lat, P2.Lon).WKT);
				wkt.Append(',');
				wkt.Append(P2.WKT);
				wkt.Append(',');
				wkt.Append(new LatLon(P2.Lat, P1.Lon).WKT);
				wkt.Append(',');
				wkt.Append(P1.WKT);
				wkt.Append("))");

				return wkt.ToString();
			}
		}
		#endregion

		#region ComputeEdgeFlags()

		internal NativeInterop.ReportOptions ComputeEdgeFlags(BoundingBox box)
		{
			NativeInterop.ReportOptions result = NativeInterop.ReportOptions.None;

			// Clips this box to box and returns one flag for each side that moved. Option4 is
			// west, Option2 east, Option3 bottom and Option1 top.
			if (BottomLeftX <= TopRightX &&
			    box.BottomLeftX <= box.TopRightX)
			{
				if (BottomLeftX < box.BottomLeftX)
				{
					if (box.BottomLeftX < TopRightX)
						BottomLeftX = box.BottomLeftX;
					else
						BottomLeftX = TopRightX;
					result |= NativeInterop.ReportOptions.Option4;
				}
				if (TopRightX > box.TopRightX)
				{
					if (box.TopRightX > BottomLeftX)
						TopRightX = box.TopRightX;
					else
						TopRightX = BottomLeftX;
					result |= NativeInterop.ReportOptions.Option2;
				}
			}
			else if (box.BottomLeftX <= box.TopRightX)
			{
				BottomLeftX = box.BottomLeftX;
				result |= NativeInterop.ReportOptions.Option4;
				if (TopRightX > box.TopRightX)
				{
					TopRightX = box.TopRightX;
					result |= NativeInterop.ReportOptions.Option2;
				}
			}
			else if (BottomLeftX <= TopRightX)
			{
				if (TopRightX > box.TopRightX)
				{
					TopRightX = box.TopRightX;
					result |= NativeInterop.ReportOptions.Option2;
				}
			}
			else
			{
				if (BottomLeftX < box.BottomLeftX)
				{
					BottomLeftX = box.BottomLeftX;
					result |= NativeInterop.ReportOptions.Option4;
				}
				if (TopRightX > box.TopRightX)
				{
					TopRightX = box.TopRightX;
					result |= NativeInterop.ReportOptions.Option2;
				}
			}

			if (BottomLeftY < box.BottomLeftY)
			{
				BottomLeftY = box.BottomLeftY;
				result |= NativeInterop.ReportOptions.Option3;
			}
			if (TopRightY > box.TopRightY)
			{
				TopRightY = box.TopRightY;
				result |= NativeInterop.ReportOptions.Option1;
			}

			return result;
		}
		#endregion

		#region Equals()

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			BoundingBox other = (obj as BoundingBox);

			if (obj == null)
				return false;
			
			return Equals(other);
		}

		/// <summary>
		/// Determines whether this bounding box is equal to the specified bounding box, that is
		/// whether P1 and P2 are the same.
		/// The allow crossing antimeridian flag are not checked.
		/// </summary>
		/// <param name="other">Other BoundingBox to compare.</param>
		/// <returns><c>True</c> if the two bounding boxes are equal, <c>false</c> otherwise.</returns>
		public bool Equals(BoundingBox other)
		{
			if (other == null)
				return false;
	
			return P1 == other.P1 && P2 == other.P2;
		}

		public override int GetHashCode()
		{
			// XOR makes the hash symmetric, so swapping P1 and P2 gives the same hash. This fits
			// Equals, which compares the corners in order, because equal boxes still hash alike.
			return (int)(P1.AsInt64 ^ P2.AsInt64);
		}
		#endregion

		#region IMapRenderer Members

		public Color Color
		{
			get { return bgColor; }
			set { bgColor = value; }
		}
		Color bgColor = Color.Black;

		public float BorderWidth
		{
			get { return borderWidth; }
			set { borderWidth = value; }
		}
		float borderWidth = 5.0f;

		public Color InnerColor
		{
			get { return innerColor; }
			set { innerColor = value; }
		}
		Color innerColor = Color.Transparent;

		public RenderMode RequiredRendermodes
		{
			get { return RenderMode.PostLabelling; }
		}

		public void Render(Graphics graphics, RenderContext rc)
		{
			List<LatLon> path = new List<LatLon>();
			for (int i = 0; i < 10; ++i)
				path.Add(MathUtil.Interpolate(TopLeft, TopRight, i/10.0));
			for (int i = 0; i < 10; ++i)
				path.Add(MathUtil.Interpolate(TopRight, BottomRight, i/10.0));
			for (int i = 0; i < 10; ++i)
				path.Add(MathUtil.Interpolate(BottomRight, BottomLeft, i / 10.0));
			// The last loop runs to 10, so the path ends back at TopLeft and the outline closes.
			for (int i = 0; i <= 10; ++i)
				path.Add(MathUtil.Interpolate(BottomLeft, TopLeft, i / 10.0));
			// Projects every path point to screen pixels through the map.
			Point[] screenPoints = path.ConvertAll<Point>(delegate(LatLon p) {int x, y; rc.Map.LatLontoXY(out x, out y, p); return new Point(x, y);}).ToArray();

			graphics.DrawLines(new Pen(new SolidBrush(bgColor), borderWidth), screenPoints);
			graphics.FillPolygon(new SolidBrush(innerColor), screenPoints);
		}
		#endregion
	}
}
