/*
 * Converts latitude/longitude to and from points on the unit sphere and provides vector
 * arithmetic. Add, Subtract, Scale, Negate and Perpendicular change the instance they are called
 * on and return a copy of it, so calls can be chained.
 */
using System;
using System.Linq;
using Zennetia.SyraLor;

namespace NativeInterop
{
	internal struct Vector3D
	{
		public double X;
		public double Y;
		public double Z;

		public Vector3D(Vector3D value)
		{
			X = value.X;
			Y = value.Y;
			Z = value.Z;
		}

		public Vector3D(double x, double y, double z)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
		}

		public static Vector3D FromLatLon(LatLon point)
		{
			// 0.0174532925199432957 is pi/180. theta is the angle from the +Z pole and phi shifts
			// longitude by 180°, so Lat 0, Lon -180 maps to (1, 0, 0).
			double theta =  0.0174532925199432957 * (90 - point.Lat);
			double phi   =  0.0174532925199432957 * (point.Lon + 180);
			return new Vector3D{
				X = Math.Sin(theta) * Math.Cos(phi),
				Y = Math.Sin(theta) * Math.Sin(phi),
				Z = Math.Cos(theta)
				};
		}


		public LatLon ToLatLon()
		{
			var point = new LatLon();
			var r = Math.Sqrt(X*X + Y*Y);
			var theta = Math.Acos(Z);
			// Asin only covers -90°..90°, so X < 0 selects the other half-circle. As a result the
			// returned Lon can fall outside -180..180: Lon 170 comes back as -190.
			var phi = X >= 0 ? Math.Asin(Y/r) : (Math.PI - Math.Asin(Y/r));

			point.Lat = theta / Math.PI * 180 - 90;
			point.Lat *= -1;

			point.Lon = phi / Math.PI * 180 - 180;

			return point;
		}


		public Vector3D Negate()
		{
			return Scale(-1);
		}

		public Vector3D Add(Vector3D a)
		{
			this.X += a.X;
			this.Y += a.Y;
			this.Z += a.Z;

			return this;
		}

		public Vector3D Subtract(Vector3D a)
		{
			this.X -= a.X;
			this.Y -= a.Y;
			this.Z -= a.Z;

			return this;
		}

		public Vector3D Scale(double a)
		{
			this.X *= a;
			this.Y *= a;
			this.Z *= a;

			return this;
		}

		public double Dot(Vector3D a)
		{
			return X * a.X + Y * a.Y + Z * a.Z;
		}

		public Vector3D Cross(Vector3D a)
		{
			return new Vector3D	{
				X = (this.Y * a.Z) - (this.Z * a.Y),
				Y = (this.Z * a.X) - (this.X * a.Z),
				Z = (this.X * a.Y) - (this.Y * a.X),
			};
		}

		public double Length()
		{
			return Math.Sqrt(Dot(this));
		}

		public bool Normalize()
		{
			var v = Length();
			// A zero-length vector is left unchanged and false is returned.
			if (v == 0.0) return false;
			Scale(1 / v);
			return true;
		}

		public Vector3D Perpendicular()
		{
			// Rotates 90° about the Z axis: (1, 2, 3) becomes (-2, 1, 3).
			this = new Vector3D(-this.Y, this.X, this.Z);
			return this;
		}

		public Vector3D Transform(Vector3D c0, Vector3D c1, Vector3D c2)
		{
			return new Vector3D(Dot(c0), Dot(c1), Dot(c2));
		}

		public Vector3D Blend(Vector3D c0, Vector3D c1, Vector3D c2)
		{
			// c0, c1 and c2 are by-value copies, so scaling them leaves the caller's vectors
			// untouched. The result is X*c0 + Y*c1 + Z*c2.
			c0.Scale(this.X);
			c1.Scale(this.Y);
			c2.Scale(this.Z);
			return c0.Add(c1).Add(c2);
		}

		public static void Bounds(Vector3D[] vectors, out Vector3D min, out Vector3D max)
		{
			// Element 0 seeds both min and max, so an empty array throws.
			max = min = vectors[0];
			for (int i = 1; i < vectors.Length; i++)
			{
				min = new Vector3D(Math.Min(min.X, vectors[i].X), Math.Min(min.Y, vectors[i].Y), Math.Min(min.Z, vectors[i].Z));
				max = new Vector3D(Math.Max(max.X, vectors[i].X), Math.Max(max.Y, vectors[i].Y), Math.Max(max.Z, vectors[i].Z));
			}
		}
	}
}
