using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor.Navigation
{
    /// <summary>
    /// Describes an IRouteCalculator that has the ability to calculate routes in the background.
    /// </summary>
    public interface IAsyncRouteCalculator : IRouteCalculator
    {
        /// <summary>
        /// Returns whether the route calculator is ready to be given a new route.
        /// </summary>
        bool IsReady { get; }
        
        /// <summary>
        /// Recalculate a route to destination.
        /// </summary>
        /// <param name="start">The start of the route, or null for the first way point of the route.</param>
        /// <param name="dest">The destination of the route.</param>
        /// <param name="strategy">Routing stratgey to use when calculation the route.</param>
        /// <param name="routeProgress">Class to report progress as the routing area is populated.  Can be null.</param>
        /// <returns>true if the calculate has been initiated, or false of the calculator is no ready or the route is invalid.</returns>
        bool RecalculateRouteAsync(RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress);

    }
}
