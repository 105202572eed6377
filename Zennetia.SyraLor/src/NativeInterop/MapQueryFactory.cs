using System;
using Zennetia.SyraLor;

namespace NativeInterop
{
	/// <summary>
	/// The latitude/longitude rectangles that bound what a view shows.
	/// </summary>
	internal static class MapQueryFactory
	{
		/// <summary>
		/// The rectangle holding the corners and edge midpoints of the projection's view.
		/// </summary>
		internal static Zennetia.SyraLor.Rectangle CreateQuery(PerspectiveProjection projection)
		{
			var size = projection.MapSize;
			double minLat = double.MaxValue, maxLat = double.MinValue, minLon = double.MaxValue, maxLon = double.MinValue;
			foreach (var fx in new[] { 0, 1, 2 })
			{
				foreach (var fy in new[] { 0, 1, 2 })
				{
					double lat, lon;
					projection.LocateNearest(size.Width * fx / 2, size.Height * fy / 2, out lat, out lon);
					minLat = Math.Min(minLat, lat);
					maxLat = Math.Max(maxLat, lat);
					minLon = Math.Min(minLon, lon);
					maxLon = Math.Max(maxLon, lon);
				}
			}
			return new Zennetia.SyraLor.Rectangle { lat1 = minLat, lat2 = maxLat, lon1 = minLon, lon2 = maxLon };
		}

		/// <summary>
		/// The rectangle of the map's bounding box.
		/// </summary>
		internal static Zennetia.SyraLor.Rectangle GetDrawableBounds(IMap map)
		{
			var box = map.GetBoundingBox();
			return new Zennetia.SyraLor.Rectangle
			{
				lat1 = box.BottomLeft.Lat,
				lat2 = box.TopRight.Lat,
				lon1 = box.BottomLeft.Lon,
				lon2 = box.TopRight.Lon
			};
		}
	}

	/// <summary>
	/// The query values the vector map engine starts from.
	/// </summary>
	internal static class MapQueryDefaults
	{
		/// <summary>
		/// The detail level drawn when nothing asks for more or less.
		/// </summary>
		internal const double Default = 1.0;

		internal static MapQuery Create()
		{
			return new MapQuery();
		}
	}
}
