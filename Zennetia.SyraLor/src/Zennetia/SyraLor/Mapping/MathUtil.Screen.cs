using System;
using System.Collections.Generic;
using System.Drawing;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// Plane geometry on screen points, used when drawing on the map.
	/// </summary>
	public static partial class MathUtil
	{
		internal static double Distance(PointD a, PointD b)
		{
			double dx = a.X - b.X;
			double dy = a.Y - b.Y;
			return Math.Sqrt(dx * dx + dy * dy);
		}

		internal static double Distance(Point a, Point b)
		{
			return Distance(new PointD(a.X, a.Y), new PointD(b.X, b.Y));
		}

		/// <summary>
		/// The distance in pixels from p to the segment from a to b.
		/// </summary>
		internal static double DistanceFrom(Point p, Point a, Point b)
		{
			double dx = b.X - a.X, dy = b.Y - a.Y;
			double lengthSquared = dx * dx + dy * dy;
			double t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSquared));
			return Distance(new PointD(p.X, p.Y), new PointD(a.X + t * dx, a.Y + t * dy));
		}

		/// <summary>
		/// The unit vector pointing from 'from' to 'to'; zero when the points coincide.
		/// </summary>
		internal static PointD Direction(PointD to, PointD from)
		{
			double length = Distance(to, from);
			if (length == 0.0) return new PointD();
			return new PointD((to.X - from.X) / length, (to.Y - from.Y) / length);
		}

		/// <summary>
		/// The points where the segment from a to b crosses the circle, in order from a to b.
		/// </summary>
		internal static bool IntersectLineCircle(PointD a, PointD b, PointD center, double radius, out List<PointD> points)
		{
			points = new List<PointD>();
			double dx = b.X - a.X;
			double dy = b.Y - a.Y;
			double fx = a.X - center.X;
			double fy = a.Y - center.Y;
			double qa = dx * dx + dy * dy;
			if (qa == 0.0) return false;
			double qb = 2 * (fx * dx + fy * dy);
			double qc = fx * fx + fy * fy - radius * radius;
			double discriminant = qb * qb - 4 * qa * qc;
			if (discriminant < 0) return false;
			double root = Math.Sqrt(discriminant);
			foreach (double t in new[] { (-qb - root) / (2 * qa), (-qb + root) / (2 * qa) })
			{
				if (t >= 0.0 && t <= 1.0 && (points.Count == 0 || root > 0))
					points.Add(new PointD(a.X + t * dx, a.Y + t * dy));
			}
			return points.Count > 0;
		}
	}
}
