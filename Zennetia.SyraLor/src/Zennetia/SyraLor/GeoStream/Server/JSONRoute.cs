using System;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Routing;
using CancellationToken = Zennetia.SyraLor.Concurrency.CancellationToken;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// Serves Route.ashx: a client's route is sent with each call, worked on with this server's
	/// data and answered; nothing is kept between calls.
	/// </summary>
	public class JSONRoute : JSONHandler
	{
		/// <summary>
		/// The length and travel time of a route.
		/// </summary>
		[JSONSerializable]
		public struct TimeAndDistance
		{
			[Serialize]
			public double distance;

			[Serialize]
			public TimeSpan time;
		}

		void RequireRouting(string what)
		{
			if (user != null && !user.CanRoute())
			{
				throw new PermissionException(what);
			}
		}

		[JsonRpcMethod("CalculateCostMatrixStateless")]
		internal double[][] CalculateCostMatrixStateless(RouteBase route)
		{
			RequireRouting("calculate cost matrices");
			return route.CalculateCostMatrix(new CancellationToken());
		}

		[JsonRpcMethod("GetTimeAndDistanceStateless")]
		internal TimeAndDistance GetTimeAndDistanceStateless(RouteBase route, int units, LinkCost maxCost)
		{
			RequireRouting("calculate routes");
			var result = new TimeAndDistance();
			route.GetTimeAndDistance((DistanceUnit)units, out result.distance, out result.time, maxCost, new CancellationToken());
			return result;
		}

		[JsonRpcMethod("OptimizeStateless")]
		internal RouteStop[] OptimizeStateless(RouteBase route)
		{
			RequireRouting("optimize routes");
			route.OptimizeStops();
			return route.Stops;
		}

		[JsonRpcMethod("OptimizeStatelessWithWindows")]
		internal OptimizeResult OptimizeStatelessWithWindows(RouteBase route, DateTime startTime, OptimizeStopOptions options)
		{
			RequireRouting("optimize routes");
			return route.OptimizeStops(startTime, options, Environment.ProcessorCount);
		}

		[JsonRpcMethod("GetQuickDirectionsStateless")]
		internal Directions GetQuickDirectionsStateless(RouteBase route)
		{
			RequireRouting("calculate routes");
			return route.GetQuickDirections(new CancellationToken());
		}

		[JsonRpcMethod("GetPathStateless")]
		internal Directions GetPathStateless(RouteBase route)
		{
			RequireRouting("calculate routes");
			return route.GetPath(new CancellationToken());
		}

		[JsonRpcMethod("GetPathLogicalStreetLinks")]
		internal LogicalStreetLink[] GetPathLogicalStreetLinks(RouteBase route)
		{
			RequireRouting("calculate routes");
			return route.GetPathLogicalStreetLinks(new CancellationToken());
		}
	}
}
