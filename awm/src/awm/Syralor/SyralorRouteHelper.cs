/*
 * Connects the application's route requests to the routing library. It maps a target function to a
 * routing strategy, builds a Route from coordinates in the order given to obtain Directions, and
 * reverses a route's stop order.
 */
using Zalnetec.Library.Data;
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Transport.PointRoutes;
using Zalnetec.ResultObjects;

namespace zalnetec.awm.Syralor
{
    public static class SyralorRouteHelper
    {
        /// <summary>
        /// Only Fahrzeit and Distanz have a strategy; any other value falls through the switch and
        /// throws.
        /// </summary>
        public static RoutingStrategy GetStrategy(RouteCalculationTargetFunction targetFunction)
        {
            switch (targetFunction)
            {
                case RouteCalculationTargetFunction.Fahrzeit:
                    return new RoutingStrategyFastest();
                case RouteCalculationTargetFunction.Distanz:
                    return new RoutingStrategyShortest();
            }
            throw new ArgumentOutOfRangeException(String.Format("Für die Zielfunktion {0} wurde keine Zennetia-Routingstrategie gefunden!", targetFunction.ToString()));
        }

        public static Directions GetDirections(List<LatLon> coordinates)
        {
            Route r = new Route();
            foreach (LatLon coordinate in coordinates)
            {
                r.AddStop(new RouteStop(coordinate));
            }
            return r.GetDirections();
        }

        /// <summary>
        /// Builds a new Route by adding the stops returned by GetStop from last to first; the input
        /// route is not modified.
        /// </summary>
        public static Route GetReverse(this Route route)
        {
            Route retVal = new Route();
            for (int i = route.StopCount - 1; i >= 0; i--)
            {
                retVal.AddStop(route.GetStop(i));
            }
            return retVal;
        }
    }
}
