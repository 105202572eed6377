/*
 * Serializable latitude/longitude box whose corners are stored as unsigned fixed-point values. The
 * lat/lon and p1/p2 properties convert these to and from degrees through LatLon.
 */
using System.Drawing;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
	[JSONSerializable]
	public struct Rectangle
	{
		[Serialize]
		internal uint x1, x2, y1, y2;
		public double lat1
		{
			get { return LatLon.to_real(y1); }
			set { y1 = LatLon.from_real(value); }
		}
		public double lat2
		{
			get { return LatLon.to_real(y2); }
			set { y2 = LatLon.from_real(value); }
		}
		public double lon1
		{
			get { return LatLon.to_real(x1); }
			set { x1 = LatLon.from_real(value); }
		}
		public double lon2
		{
			get { return LatLon.to_real(x2); }
			set { x2 = LatLon.from_real(value); }
		}

		public override string ToString()
		{
			return string.Format("{0}, {1}", p1.ToString(), p2.ToString());
		}

		public LatLon p1
		{
			get
			{
				return LatLon.FromXY(x1,y1);
			}
			set
			{
				// Copies the raw unsigned coordinates directly, with no conversion to or from
				// degrees.
				y1 = value._y;
				x1 = value._x;
			}
		}
		public LatLon p2
		{
			get
			{
				return LatLon.FromXY(x2, y2);
			}
			set
			{
				y2 = value._y;
				x2 = value._x;
			}
		}

		public bool Intersects(Rectangle other)
		{
			// Closed-interval test on the raw values, so boxes that only share an edge count as
			// intersecting. It presumes x1 <= x2 and y1 <= y2.
			if (x1 > other.x2) return false;
			if (x2 < other.x1) return false;

			if (y1 > other.y2) return false;
			if (y2 < other.y1) return false;

			return true;
		}
	}
}
