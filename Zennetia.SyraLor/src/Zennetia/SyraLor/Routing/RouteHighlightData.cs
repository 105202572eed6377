using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// What the GeoStream server needs to highlight a route: either the stops of a route (start,
    /// intermediate stops and end, in order) or the URL of route data, with the strategy, time
    /// and access keys to route with.
    /// </summary>
    [JSONSerializable]
    internal class RouteHighlightData
    {
        /// <summary>Only for deserialization.</summary>
        internal RouteHighlightData()
        {
            Stops = new RouteStop[0];
            CurrentTime = DateTime.Now;
        }

        /// <summary>The data of a route: all its stops in order, its strategy, time and keys.</summary>
        internal RouteHighlightData(RouteBase route)
        {
            var stops = new List<RouteStop>();
            if (route.Start != null)
                stops.Add(route.Start);
            stops.AddRange(route.Stops);
            if (route.End != null)
                stops.Add(route.End);
            Stops = stops.ToArray();
            Strategy = route.Strategy;
            CurrentTime = route.CurrentTime;
        }

        /// <summary>
        /// The data of route data found at a URL. The access keys are those of the strategy,
        /// which carries them to the server.
        /// </summary>
        internal RouteHighlightData(string dataUrl, RoutingStrategy strategy, string[] customRoutingAccessKeys)
        {
            DataUrl = dataUrl;
            Stops = new RouteStop[0];
            Strategy = strategy;
            CurrentTime = DateTime.Now;
        }

        internal string DataUrl { get; set; }

        internal RouteStop[] Stops { get; set; }

        internal RoutingStrategy Strategy { get; set; }

        internal DateTime CurrentTime { get; set; }
    }
}
