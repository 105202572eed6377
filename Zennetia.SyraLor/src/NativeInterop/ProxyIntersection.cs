/*
 * Ties a routing-network intersection to the native routed-intersection type by location. Setting
 * Target copies routing data and location from the given intersection, and registers that
 * intersection in RoutingNetwork when nothing is registered at that location yet. Reading Target
 * looks it up again by Location. The static IsOverlayAdjacent checks tell whether a described step
 * or a link pair touches a ProxyIntersection or an overlay appearance, and GetTerminalIntersection
 * picks a neighbour through the links.
 */
using NativeInterop;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Navigation;

namespace NativeInterop
{
    class ProxyIntersection : RoutedIntersection
    {
        internal ProxyIntersection()
        {
        }
        internal ProxyIntersection(Zennetia.SyraLor.Routing.Intersection target)
        {
            Target = target;
        }

        internal Zennetia.SyraLor.Routing.Intersection Target
        {
            get
            {
                // No reference is kept: the result is whichever intersection RoutingNetwork holds
                // at the current Location, or null if none is registered there.
                return RoutingNetwork.GetExistingIntersection(Location);
            }
            private set
            {
                if (value != null)
                {
                    // A null value changes nothing, and routing is taken from the target only
                    // while it is still unset, so an earlier value is kept.
                    if (routing == null)
                        routing = value.routing;
                    // Location is taken over only from a target on overlay level 0 with a
                    // non-empty location, and only when the current Location differs from the
                    // target's overlay location.
                    if (this.Location != value.LocationWithOverlay && value.OverlayLevel == 0 && value.Location != LatLon.Empty)
                        this.Location = value.Location;
                    // IncludeIntersection is called only when the lookup at the possibly updated
                    // Location finds nothing.
                    if (RoutingNetwork.GetExistingIntersection(this.Location) == null)
                        RoutingNetwork.IncludeIntersection(value);
                }
            }
        }

        /// <summary>
        /// True when the described intersection, or its next or last neighbour, is a
        /// ProxyIntersection; null neighbours are skipped.
        /// </summary>
        internal static bool IsOverlayAdjacent(Zennetia.SyraLor.Routing.IntersectionDescription description)
        {
            return description.Intersection is ProxyIntersection
                || (description.next != null && description.next.Intersection is ProxyIntersection)
                || (description.last != null && description.last.Intersection is ProxyIntersection);
        }

        /// <summary>
        /// The same test on appearances: true when the current appearance, the inbound link's
        /// ToAppearance or the outbound link's m_From is an OverlayIntersectionAppearance.
        /// </summary>
        internal static bool IsOverlayAdjacent(Zennetia.SyraLor.Routing.IntersectionAppearance appearance, Zennetia.SyraLor.Routing.DirectionLink inbound, Zennetia.SyraLor.Routing.DirectionLink outbound)
        {
            return appearance is Zennetia.SyraLor.Routing.OverlayIntersectionAppearance
               || inbound.ToAppearance is Zennetia.SyraLor.Routing.OverlayIntersectionAppearance
               || outbound.m_From is Zennetia.SyraLor.Routing.OverlayIntersectionAppearance;
        }

        /// <summary>
        /// Returns the other end of the last link that leads to a ProxyIntersection. Without such a
        /// link it returns the other end of the last link, and null when there are no links.
        /// Example: links to real A, proxy P and real B give P.
        /// </summary>
        internal Zennetia.SyraLor.Routing.Intersection GetTerminalIntersection()
        {
            Zennetia.SyraLor.Routing.Intersection lastProxy = null, connection = null;
            int realCount = 0;

            foreach (Zennetia.SyraLor.Routing.Intersection.Link item in this.Links)
            {
                connection = item.Other;
                if (item.Other is ProxyIntersection)
                    lastProxy = item.Other as ProxyIntersection;
                else
                    realCount++;
            }
            if (lastProxy != null)
                connection = lastProxy;
            return connection;
        }
    }
}
