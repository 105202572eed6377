/*
 * Builds directions for a local route by sending its stops, routing options and an optional
 * customer id to a contraction-hierarchy server through Client. When the request's callback
 * receives the computed paths, the first path's points, functional classes and link ids are copied
 * into the inherited direction fields.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;
using Zennetia.SyraLor.Routing;
namespace NativeInterop {
internal class ContractionHierarchyDirections : Zennetia.SyraLor.Routing.Directions {
	 
	private const string CustomerIdKey = "CustomerId";
	 
	internal ContractionHierarchyDirections (
		LocalRoute route, 
		string server, 
		int port, 
		TimeSpan timeout, 
		System.Collections.Generic.Dictionary<string,object> clientProperties, 
		ICancellationSignal cancellationSignal) {
		// Stops are ordered start, intermediate stops, then end, and a null start or end is
		// skipped, so the request may carry only the intermediate stops.
		var stops = new System.Collections.Generic.List<RouteStop>();
		if (route.Start != null) stops.Add (route.Start);
		foreach (var stop in route.Stops) stops.Add (stop);
		if (route.End != null) stops.Add (route.End);
		
		long? customerId = null;
		// Convert.ToInt64 throws if the stored value cannot be converted, such as a non-numeric
		// string, which aborts the constructor before any request is sent.
		if (clientProperties != null && clientProperties.ContainsKey (CustomerIdKey)) customerId = Convert.ToInt64 (clientProperties [CustomerIdKey]);
		
		var req = new PointToPointPathsRequest (
			stops.ToArray (),
			route.Strategy,
			route.VehicleSpec,
			route.CurrentTime, 
			customerId,
			new Action<RoutePath[]> (OnPathsReceived),
			null);
		
		req.CustomRoutingAccessKeys = route.CustomRoutingAccessKeys;
		var client = new Zennetia.SyraLor.Internal.Routing.ContractionHierarchy.Client (server, port, timeout, clientProperties);
		client.PerformRequest (req, cancellationSignal);
	}

	private void OnPathsReceived (RoutePath[] paths) {
		// Only paths[0] is read, so the callback expects at least one path.
		points_cache = paths[0].Points;
		FunctionalClasses = paths[0].FunctionalClasses;
		LinkIds = paths[0].LinkIds;
	}
}
}
