/*
 * Exception types for route work: a busy route, a route that cannot be found between two
 * locations, and a stop order that cannot be optimized. Each has a fixed or formatted message and
 * a protected constructor for standard runtime serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Zennetia.SyraLor.Routing
{
	[Serializable]
	public class RouteBusyException : Exception
	{
		internal RouteBusyException()
			: base("Route was busy")
		{
		}

		protected RouteBusyException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	[Serializable]
	public class RouteNotFoundException : Exception
	{
		/// <summary>
		/// Both locations are formatted into the message through their string form.
		/// </summary>
		internal RouteNotFoundException(LatLon from, LatLon to)
			: base(string.Format("Failed to find route from {0} to {1}", from, to))
		{
		}

		protected RouteNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	[Serializable]
	public class NoOptimalSolutionException : Exception
	{
		internal NoOptimalSolutionException()
			: base("Failed to find optimal route stop ordering.")
		{
		}

		protected NoOptimalSolutionException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
