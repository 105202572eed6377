using System;
using NativeInterop;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// WayPointLink is used to represent <see cref="RouteStop"/>s located in the routing
    /// sequence of a route or any other area along the route where the route stops while
    /// driving or will require a path-stretching series of links except Wait stop.
    /// </summary>
    [Unobfuscated, JSONSerializable, IncludeAllMembers(AllMembers = true)]
    internal class WayPointLink : DirectionLink
    {
        [Serialize]
        internal RouteStop m_Stop;

        /// <summary>
        /// Zero arg constructor is only used for serialization internally
        /// </summary>
        public WayPointLink()
        {}

        /// <summary>
        /// Creates a new instance of WayPointLink from a <see cref="RouteStop"/>.
        /// </summary>
        /// <param name="aStop">The stop to make a WayPointLink from.</param>
        /// <param name="start">The start intersection appearance.</param>
        /// <param name="end">The end intersection appearance.</param>
        /// <param name="addr">Provides the address data for this link.</param>
        internal WayPointLink(RouteStop aStop, IntersectionAppearance start, IntersectionAppearance end, AddressEx addr)
            : base(addr, start, end)
        {
            m_Stop = aStop;
            // A stop link's geometry is just its two ends. AddPoints drops the end point when it
            // equals the start.
            points = new LatLon[] { start.Location };
            AddPoints(new LatLon[] { end.Location });

            Intersection.Link l = start.UnderlyingIntersectionLinkTo(end);
            // When the appearances are not joined by a network link, a stand-alone link is built
            // from their locations. This keeps SourceLink, and everything derived from it,
            // available.
            if (l == null)
            {
                l = new Intersection.Link();
                l.RoutingNetwork = start.RoutingNetwork;
                l.Start = start.Location;
                l.End = end.Location;
                l.LinkId = 1;
            }
            SourceLink = l;

            // Same rule as the base class: an unnamed ramp gets a fixed name.
            if (l != null && l.Flags != null && l.Flags.RAMP && Name.Length == 0)
            {
                DetailedStreetName = new StreetNameDetails.SingleStreetNameDetails("Ramp");
            }
        }

        /// <summary>
        /// The geometry, naming and source link are all handled by the base constructor. Only the
        /// stop is added here.
        /// </summary>
        public WayPointLink(RouteStop aStop, IntersectionAppearance startApp, IntersectionAppearance endApp, AddressEx addr, LatLon[] points, Intersection.Link link)
            : base(points, addr, startApp, endApp, link)
        {
            m_Stop = aStop;
        }
    }
}
