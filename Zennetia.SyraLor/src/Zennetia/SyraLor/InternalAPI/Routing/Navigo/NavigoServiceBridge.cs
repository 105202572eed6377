/*
 * Turns a callback-style NavigoClient directions request into a plain return value.
 */
using System;
using NativeInterop;

namespace Zennetia.SyraLor.InternalAPI.Routing.Navigo
{
	public class NavigoServiceBridge
	{
		public static Zennetia.SyraLor.Routing.Directions GetDirections(Uri uri, string configID, string password, params RouteStop[] stops)
		{
			var dirResult = new Zennetia.SyraLor.Routing.Directions();

			new NavigoClient(uri).GetDirections(new RouteRequest(stops, configID, password,
				delegate(Zennetia.SyraLor.Routing.Directions result)
				{
					dirResult = result;
				}
				));
			// Holds the callback's result only if it ran before NavigoClient.GetDirections
			// returned; otherwise it is the empty Directions created above.
			return dirResult;
		}
	}
}
