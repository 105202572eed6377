using System;
using System.Web;
using System.Web.UI.WebControls;
using Zennetia.SyraLor.GeoFence;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Routing.ReachableArea;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// Fully working area example JSON handler
	/// </summary>
	public class JSONReachableArea : JSONHandler
	{
		/// <summary>
		/// Compute an area that starts at the given position and can be travelled in the specified
		/// amount of time.
		/// </summary>
		/// <param name="start">Start Location</param>
		/// <param name="maxTime">In Seconds</param>
		/// <param name="strategy">Routing Strategy to consider </param>
		/// <returns>A unique ID to pass to Destroy when finished</returns>
		[JsonRpcMethod("WithinTimeSpan", false)]
		public string WithinTimeSpan(LatLon start, double maxTime, RoutingStrategy strategy)
		{
			// The returned GUID string is the caller's only handle to the cached area.
			Guid guid = Guid.NewGuid();
			// maxTime is in seconds, so 900 becomes a 15-minute span.
			ReachableArea area = ReachableArea.WithinTimeSpan(start, TimeSpan.FromSeconds(maxTime), strategy);

			// The entry is NotRemovable, so memory pressure never evicts it. It leaves only
			// through Destroy or after one hour of sliding expiration.
			Context.Cache.Add(guid.ToString(), area, null, System.Web.Caching.Cache.NoAbsoluteExpiration,
							  TimeSpan.FromHours(1), System.Web.Caching.CacheItemPriority.NotRemovable, null);

			return guid.ToString();
		}
		/// <summary>
		/// Compute an area that starts at the given position and can be travelled within the specified
		/// amount of distance.
		/// </summary>
		/// <param name="start">Start Location</param>
		/// <param name="maxDistance">Distance, in the given units</param>
		/// <param name="unit">Units for length. Use meters</param>
		/// <param name="strategy">Routing Strategy to consider</param>
		/// <returns>A unique ID to pass to Destroy when finished</returns>
		[JsonRpcMethod("WithinDistance", false)]
		public string WithinDistance(LatLon start, double maxDistance, DistanceUnit unit, RoutingStrategy strategy)
		{
			Guid guid = Guid.NewGuid();
			ReachableArea area = ReachableArea.WithinDistance(start, maxDistance, unit, strategy);

			Context.Cache.Add(guid.ToString(), area, null, System.Web.Caching.Cache.NoAbsoluteExpiration,
							  TimeSpan.FromHours(1), System.Web.Caching.CacheItemPriority.NotRemovable, null);

			return guid.ToString();
		}

		private ReachableArea GetArea(string id)
		{
			// The `as` cast yields null when the stored object is not a ReachableArea.
			return GetObjectByGuid(id) as ReachableArea;
		}
		/// <summary>
		/// Removes the area with the given ID from the cache.
		/// </summary>
		/// <param name="guid">The ID of the Area to remove</param>
		[JsonRpcMethod("Destroy", false)]
		public void Destroy(String guid)
		{
			// Removing an id that is already gone or unknown has no effect.
			Context.Cache.Remove(guid.ToString());
		}
		/// <summary>
		/// Computes a convex polygon that surrounds the area.
		/// </summary>
		/// <param name="guid">The Area to compute the polygon for</param>
		/// <returns>A polygon describing the shape of the area</returns>
		[JsonRpcMethod("ComputeConvexPolygon", false)]
		public PolygonFence ComputeConvexPolygon(String guid)
		{
			return GetArea(guid).ComputeConvexPolygon();
		}
		/// <summary>
		/// Similar to ComputeConvexPolygon(), creates a polygon shape, except that the polygon is
		/// concave and describes the exact shape of the ReachableArea
		/// </summary>
		/// <param name="guid">The Area to compute the polygon for</param>
		/// <returns>A polygon describing the shape of the area</returns>
		[JsonRpcMethod("ComputeConcavePolygon", false)]
		public PolygonFence ComputeConcavePolygon(String guid)
		{
			return GetArea(guid).ComputeConcavePolygon();
		}
		/// <summary>
		/// Computes the street links that make up the area.
		/// </summary>
		/// <param name="guid">The Area to compute the street links for</param>
		/// <returns>The street links of the area</returns>
		[JsonRpcMethod("ComputeStreetLinks", false)]
		public StreetLinkFence[] ComputeStreetLinks(String guid)
		{
			// The street-link enumeration is collected into an array so it can be returned in the
			// response.
			return ArrayUtils.ToArray<StreetLinkFence>(GetArea(guid).EnumerateStreetLinks(null));
		}
	}
}
