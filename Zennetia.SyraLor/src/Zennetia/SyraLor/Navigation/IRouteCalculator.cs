using System;
using Zennetia.SyraLor.Internationalization;
using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor.Navigation
{
    /// <summary>
    /// Defines the common interface for route calculators.
    /// </summary>
    public interface IRouteCalculator : IDisposable
    {
        /// <summary>
        /// The most recently calculated route.  
        /// </summary>
        Directions Directions { get; }

        /// <summary>
        /// Configuration of the vehicle for which routes are calculated.
        /// </summary>
        VehicleSpec VehicleSpec { get; set; }

        /// <summary>
        /// Message bundle containing phrases and strings are used when generating directions.
        /// </summary>
        MessagesBundle MessagesBundle { get; set; }

        /// <summary>
        /// Notify the route calculator of a new vehicle position.
        /// </summary>
        /// <param name="pos">The new position</param>
        void UpdatePosition(Position pos);
        
        /// <summary>
        /// Calculates a route to the destination.
        /// </summary>
        /// <param name="start">The start of the route, or null for the first way point of the route.</param>
        /// <param name="dest">The destination of the route.</param>
        /// <param name="strategy">Routing stratgey to use when calculation the route.</param>
        /// <param name="routeProgress">A class to receive updates as the route calculation progresses.  Can be null</param>
        bool RecalculateRoute(RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress);

        /// <summary>
        /// Stops the route calculation.
        /// </summary>
        void CancelRouteCalculation();
    }
}
