/*
 * Sends two kinds of request to a routing server through a Client built from host and port.
 * SubmitRouteRequest sends the countries, strategy, vehicle and access keys and returns the Guid
 * that the request's callback reports. RetrieveRouteSpec sends a profile Guid and returns the
 * strategy and vehicle reported back. Both read their results from captured locals right after
 * PerformRequest, so they rely on the callback having run by the time it returns.
 */
namespace Zennetia.SyraLor.InternalAPI.Routing
{
    using Zennetia.SyraLor.Routing;
    using System.Runtime.InteropServices;
    using Zennetia.SyraLor.Repositories;
    using System;
    using Zennetia.SyraLor.Geometry;
    using Zennetia.SyraLor.Navigation;
    
    public class Profile
    {
        internal static Guid SubmitRouteRequest(string host, int port, Set<Country> countriesSet, RoutingStrategy optimization, VehicleSpec vehicle, string[] customRoutingAccessKeys)
        {
            // If the callback never runs, the returned Guid stays all zeros.
            var guid = new Guid();
            var client = new Internal.Routing.ContractionHierarchy.Client(host, port, TimeSpan.MaxValue);
            var request = new NativeInterop.ProfileRequest(countriesSet, optimization, vehicle, (g) => guid = g, null);
            request.CustomRoutingAccessKeys = customRoutingAccessKeys;
            client.PerformRequest(request);
            return guid;
        }

        internal static void RetrieveRouteSpec(string host, int port, Guid profileGuid, out RoutingStrategy optimization, out VehicleSpec vehicle)
        {
            RoutingStrategy loadedOptimization = null;
            VehicleSpec? loadedVehicle = null;
            bool verificationSuccessful = false;
            Action<RoutingStrategy, VehicleSpec> setLoadedOptimisationAndVehicle =
                (o, v) =>
                {
                    loadedOptimization = o;
                    loadedVehicle = v;
                    verificationSuccessful = true;
                };

            var client = new Internal.Routing.ContractionHierarchy.Client(host, port, TimeSpan.MaxValue);

            client.PerformRequest(new NativeInterop.StrategyRequest(profileGuid, setLoadedOptimisationAndVehicle));

            optimization = loadedOptimization;
            // If the callback never ran, loadedVehicle has no value and reading Value throws
            // InvalidOperationException.
            vehicle = loadedVehicle.Value;
        }
    }
}
