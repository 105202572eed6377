/*
 * Keeps route matrix objects in the ASP.NET cache under a GUID and exposes them through JSON-RPC
 * methods. RouteMatrix builds a CachedDataObject from the initial stops, applies the server's
 * contraction hierarchy settings, caches it and returns the GUID string. Every other method passes
 * that string to GetTypedObjectByGuid and forwards the call or property change to the object it
 * returns. A client must therefore call RouteMatrix first and send the returned GUID with each
 * later call. The cache entry uses a one-hour sliding expiration, so the hour restarts each time
 * the entry is read.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor.GeoStream.Authentication;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Exceptions;
using System.Globalization;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Provides a simple method of server side caching of a route matrix and a 
    /// method of interacting with it.
    /// </summary>
    public class JSONRouteMatrix : JSONHandler
    {
        [JsonRpcMethod("RouteMatrix")]
        public string RouteMatrix( string guid, object[] initialStops, RoutingStrategy strategy )
        {
            // Forwards with null access keys, so both overloads build and cache the object along
            // one path.
            return RouteMatrix( guid, initialStops, strategy, null );
        }

        [JsonRpcMethod("RouteMatrix")]
        public string RouteMatrix( string guid, object[] initialStops, RoutingStrategy strategy, string[] customRoutingAccessKeys )
        {

            // The permission check runs only when a user is present. With no user, creation goes
            // ahead.
            if ( user != null && !user.CanRoute() ) {
                throw new PermissionException( "create RouteMatrix instances" );
            }

            Guid g;

            // A caller-supplied GUID becomes the cache key, and Insert replaces any object already
            // stored under it. A malformed GUID string makes the Guid constructor throw
            // FormatException before anything is cached.
            if ( guid != null )
                g = new Guid( guid );
            else
                g = Guid.NewGuid();

            // A null initialStops throws here. An empty array gives an object with no stops.
            RouteStop[] stops = new RouteStop[initialStops.Length];

            // Array copy casts each element to RouteStop, so an element of any other type throws
            // InvalidCastException.
            initialStops.CopyTo( stops, 0 );

            CachedDataObject rm = new CachedDataObject( stops, strategy, customRoutingAccessKeys );
            // Server settings are applied before caching, so an object is never visible in the
            // cache without them.
            ContractionHierarchyConfig.ApplyServerSettings( rm );

            // give the user an hour, then the cached object expires
            Context.Cache.Insert( g.ToString(), rm, null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromHours( 1 ), System.Web.Caching.CacheItemPriority.NotRemovable, null );

            // Returns the default hyphenated form, the same string used as the cache key, which
            // later calls must send back.
            return g.ToString();
        }

        [JsonRpcMethod("RecalculateFull")]
        public void RecalculateFull( string guid )
        {
            this.GetTypedObjectByGuid( guid ).RecalculateFull();
        }

        [JsonRpcMethod("AddStop")]
        public int AddStop( string guid, RouteStop newStop )
        {
            return this.GetTypedObjectByGuid( guid ).AddStop( newStop );
        }

        [JsonRpcMethod("AddStops")]
        public int[] AddStop( string guid, object[] newStops )
        {
            // The C# name is AddStop, but the RPC name is AddStops. Each element is cast to
            // RouteStop, so a wrong element type throws InvalidCastException.
            return this.GetTypedObjectByGuid( guid ).AddStops( Array.ConvertAll<object, RouteStop>( newStops, delegate( object o ) { return (RouteStop)o; } ) );
        }

        [JsonRpcMethod("GetStops")]
        public RouteStop[] GetStops( string guid )
        {
            return this.GetTypedObjectByGuid( guid ).Stops;
        }

        [JsonRpcMethod("Times")]
        public double[] Times( string guid, int stopNumber, int maxStops, LinkCost maxCost )
        {
            return this.GetTypedObjectByGuid( guid ).Times( stopNumber, maxStops, maxCost );
        }

        [JsonRpcMethod("Distances")]
        public double[] Distances( string guid, int stopNumber, int maxStops, LinkCost maxCost )
        {
            return this.GetTypedObjectByGuid( guid ).Distances( stopNumber, maxStops, maxCost );
        }

        [JsonRpcMethod("SetStrategy")]
        public void SetStrategy( string guid, RoutingStrategy strategy )
        {
            this.GetTypedObjectByGuid( guid ).Strategy = strategy;
        }

        [JsonRpcMethod("SetVehicleSpec")]
        public void SetVehicleSpec( string guid, VehicleSpec spec )
        {
            this.GetTypedObjectByGuid( guid ).VehicleSpec = spec;
        }

        [JsonRpcMethod("SetObeyConstraints")]
        public void SetObeyConstraints( string guid, bool obeyConstraints )
        {
            this.GetTypedObjectByGuid( guid ).ObeyConstraints = obeyConstraints;
        }

        [JsonRpcMethod("SetCurrentTime")]
        public void SetCurrentTime( string guid, string currentTimeStr )
        {
            // Parsing with the invariant culture keeps the server's locale from changing how the
            // string is read. An unparseable string throws FormatException, and the cached object
            // is left unchanged.
            DateTime currentTime = DateTime.Parse( currentTimeStr, CultureInfo.InvariantCulture );
            this.GetTypedObjectByGuid( guid ).CurrentTime = currentTime;
        }

        [JsonRpcMethod("SetLocationsToCalculate")]
        public void SetLocationsToCalculate( string guid, LatLon[] locationsToCalculate )
        {
            this.GetTypedObjectByGuid( guid ).LocationsToCalculate = locationsToCalculate;
        }


    }
}
