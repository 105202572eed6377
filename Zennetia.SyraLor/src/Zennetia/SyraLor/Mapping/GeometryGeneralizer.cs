using System;

namespace Zennetia.SyraLor.Mapping
{
	/// <summary>
	/// Thins a line by Douglas-Peucker: points closer than the tolerance (in meters) to the line
	/// between the points kept around them are dropped. The ends are always kept.
	/// </summary>
	internal static class GeometryGeneralizer
	{
		const double MetersPerDegree = 111319.49;

		/// <summary>
		/// xyMap[i] is i for a kept point and -1 for a dropped one. The elevations are passed on
		/// unchanged.
		/// </summary>
		internal static void Simplify(LatLon[] points, out int[] xyMap, ref double[] elevation, double tolerance)
		{
			xyMap = new int[points.Length];
			for (int i = 0; i < points.Length; i++) xyMap[i] = -1;
			if (points.Length == 0) return;
			xyMap[0] = 0;
			xyMap[points.Length - 1] = points.Length - 1;
			Keep(points, xyMap, 0, points.Length - 1, tolerance);
		}

		static void Keep(LatLon[] points, int[] xyMap, int first, int last, double tolerance)
		{
			if (last - first < 2) return;
			double scale = Math.Cos(points[first].Lat * Math.PI / 180.0);
			double ax = points[first].Lon * scale, ay = points[first].Lat;
			double bx = points[last].Lon * scale, by = points[last].Lat;
			int farthest = -1;
			double farthestDistance = 0;
			for (int i = first + 1; i < last; i++)
			{
				double d = DistanceToSegment(points[i].Lon * scale, points[i].Lat, ax, ay, bx, by) * MetersPerDegree;
				if (d > farthestDistance)
				{
					farthestDistance = d;
					farthest = i;
				}
			}
			if (farthest < 0 || farthestDistance < tolerance) return;
			xyMap[farthest] = farthest;
			Keep(points, xyMap, first, farthest, tolerance);
			Keep(points, xyMap, farthest, last, tolerance);
		}

		static double DistanceToSegment(double px, double py, double ax, double ay, double bx, double by)
		{
			double dx = bx - ax, dy = by - ay;
			double lengthSquared = dx * dx + dy * dy;
			double t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, ((px - ax) * dx + (py - ay) * dy) / lengthSquared));
			double cx = ax + t * dx - px, cy = ay + t * dy - py;
			return Math.Sqrt(cx * cx + cy * cy);
		}
	}
}
