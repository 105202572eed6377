using System;
using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// One visit of a route to an intersection: the intersection, the cost of reaching it and the
    /// appearance it was reached from (<see cref="Route"/>). Following Route back from the final
    /// appearance walks the route from its end to its start.
    /// </summary>
    [Unobfuscated]
    public class IntersectionAppearance
    {
        /// <summary>The appearance this one was reached from; null at the start.</summary>
        internal IntersectionAppearance route;

        /// <summary>The intersection visited.</summary>
        internal Intersection Inter;

        /// <summary>Cumulative cost of reaching this appearance.</summary>
        internal LinkCost Cost;

        /// <summary>The native IntersectionAppearance*; zero for managed ones.</summary>
        internal IntPtr Ptr;

        /// <summary>Index of the appearance's point in the directions' point list; -1 for none.</summary>
        internal int LocationIndex = -1;

        internal IRoutingSession routing;

        internal IntersectionAppearance()
        {
        }

        /// <summary>
        /// Makes an appearance of <paramref name="inter"/> placed at <paramref name="location"/>,
        /// of the kind that fits the intersection.
        /// </summary>
        internal static IntersectionAppearance ConstructIntersectionAppearance(LatLon location, Intersection inter, IRoutingSession routing)
        {
            IntersectionAppearance result;
            if (inter is StopIntersection)
                result = new StopIntersectionAppearance();
            else if (inter is ProxyIntersection)
                result = new OverlayIntersectionAppearance();
            else if (inter is RoutedIntersection)
                result = new VirtualIntersectionAppearance();
            else
                result = new IntersectionAppearance();

            if (location != LatLon.Empty)
                inter.Location = location;
            if (inter.routing == null)
                inter.routing = routing;
            result.Inter = inter;
            result.routing = routing;
            result.Cost = LinkCost.Free;
            return result;
        }

        /// <summary>
        /// Builds the managed appearance of one returned by the router; the intersection is looked
        /// up in the session.
        /// </summary>
        internal static IntersectionAppearance ConstructFromUnmanaged(IRoutingSession routing, IntersectionAppearanceUnmanaged unmanaged)
        {
            Intersection inter = routing.GetIntersection(unmanaged.inter);
            IntersectionAppearance result = ConstructIntersectionAppearance(LatLon.Empty, inter, routing);
            result.Cost = unmanaged.cost;
            result.Ptr = unmanaged.ptr;
            return result;
        }

        public LatLon Location
        {
            get { return Inter == null ? LatLon.Empty : Inter.Location; }
        }

        /// <summary>The appearance this one was reached from; null at the start.</summary>
        internal IntersectionAppearance Route
        {
            get { return route; }
            set { route = value; }
        }

        /// <summary>The link this appearance was reached by; null at the start.</summary>
        internal Intersection.Link RouteTo
        {
            get { return route == null ? null : route.UnderlyingIntersectionLinkTo(this); }
        }

        internal Network RoutingNetwork
        {
            get
            {
                if (routing != null && routing.RoutingNetwork != null)
                    return routing.RoutingNetwork;
                return Inter == null ? null : Inter.RoutingNetwork;
            }
        }

        internal bool isRealIntersection()
        {
            return Inter != null && Inter.isRealIntersection;
        }

        internal bool IsEndPoint()
        {
            return Inter != null && Inter.IsEndPoint;
        }

        /// <summary>The link from this appearance's intersection to the other's, or null.</summary>
        internal Intersection.Link UnderlyingIntersectionLinkTo(IntersectionAppearance other)
        {
            if (Inter == null || other == null)
                return null;
            return Inter.LinkTo(other.Inter);
        }

        internal int UnderlyingIntersectionNumLinks
        {
            get { return Inter == null ? 0 : Inter.Links.Length; }
        }

        public override string ToString()
        {
            return GetType().Name + " " + Location;
        }
    }

    /// <summary>Appearance of a route stop.</summary>
    [Unobfuscated]
    class StopIntersectionAppearance : IntersectionAppearance
    {
    }

    /// <summary>Appearance of an overlay point (a level above or below the road).</summary>
    [Unobfuscated]
    class OverlayIntersectionAppearance : IntersectionAppearance
    {
    }

    /// <summary>Appearance of a virtual point added by the router on a link.</summary>
    [Unobfuscated]
    class VirtualIntersectionAppearance : IntersectionAppearance
    {
    }
}
