using System;

namespace Zennetia.SyraLor.Routing
{
	/// <summary>
	/// Delegate for handling route progress events
	///	the complete amount can be from 0 to 1, where 1 indicates that the route is complete
	/// doing is a description of what the route is doing on the current step
	/// </summary>
	public delegate void RouteProgress( double complete, string doing );
}
