using System;
using System.Collections.Generic;
using NativeInterop;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Traffic;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// A node of the routing network: a point where links meet. Its outgoing links are kept by the
    /// routing network (<see cref="Network"/>), keyed by the intersection's location.
    /// </summary>
    [Unobfuscated]
    public class Intersection
    {
        /// <summary>The routing session the intersection belongs to.</summary>
        internal IRoutingSession routing;

        private LatLon location = LatLon.Empty;

        /// <summary>The native Intersection*; zero for intersections made in managed code.</summary>
        internal IntPtr Ptr;

        /// <summary>Set when the outgoing links were already added to the network.</summary>
        internal bool LinksInited;

        internal bool isWaypoint;
        internal IntersectionClass type;

        /// <summary>False for points that only shape a road (stops, overlay and virtual points).</summary>
        internal bool isRealIntersection;

        internal Intersection()
        {
        }

        /// <summary>
        /// Builds the managed intersection for one returned by the router: a stop intersection for
        /// an end point, a routed one for virtual and overlay points, a plain one otherwise.
        /// </summary>
        internal static Intersection ConstructFromUnmanaged(IRoutingSession routing, IntersectionUnmanaged iu)
        {
            Intersection result;
            if (iu.isEndPoint != 0 || iu.type == IntersectionClass.StopIntersection)
                result = new StopIntersection();
            else if (iu.type == IntersectionClass.OverlayIntersection)
                result = new ProxyIntersection();
            else if (iu.type != IntersectionClass.Intersection)
                result = new RoutedIntersection();
            else
                result = new Intersection();

            result.routing = routing;
            result.location = iu.location;
            result.Ptr = iu.native;
            result.type = iu.type;
            result.isWaypoint = iu.isWaypoint != 0;
            result.isRealIntersection = iu.isRealIntersection != 0;
            return result;
        }

        /// <summary>Location of the intersection (with its overlay level).</summary>
        public LatLon Location
        {
            get { return location; }
            internal set { location = value; }
        }

        /// <summary>The location including the overlay level, the key of the network.</summary>
        internal LatLon LocationWithOverlay
        {
            get { return location; }
        }

        /// <summary>Overlay level of the location; 0 on the road itself.</summary>
        internal byte OverlayLevel
        {
            get { return location.OverlayLevel; }
        }

        /// <summary>The routing network of the session, or null.</summary>
        internal Network RoutingNetwork
        {
            get { return routing == null ? null : routing.RoutingNetwork; }
        }

        /// <summary>True for the intersection of a route stop.</summary>
        public virtual bool IsEndPoint
        {
            get { return false; }
        }

        /// <summary>Address used for the intersection when directions are generated; null for none.</summary>
        public virtual Address DirectionsGenerationAddress
        {
            get { return null; }
        }

        /// <summary>Links leaving the intersection.</summary>
        internal Link[] Links
        {
            get
            {
                Network network = RoutingNetwork;
                Link[] links = network == null ? null : network.GetExistingOutgoingLinks(LocationWithOverlay);
                return links ?? new Link[0];
            }
        }

        /// <summary>The link leading from this intersection to <paramref name="other"/>, or null.</summary>
        internal Link LinkTo(Intersection other)
        {
            if (other == null)
                return null;
            foreach (Link link in Links)
            {
                if (link.End == other.LocationWithOverlay || ReferenceEquals(link.Other, other))
                    return link;
            }
            return null;
        }

        /// <summary>The link from this intersection that ends at <paramref name="end"/>, or null.</summary>
        internal Link LinkTo(LatLon end)
        {
            foreach (Link link in Links)
            {
                if (link.End == end || link.End.EqualsNoOverlay(end))
                    return link;
            }
            return null;
        }

        internal bool HasLinkTo(Intersection other)
        {
            return LinkTo(other) != null;
        }

        /// <summary>
        /// A dead end is an intersection with one link at most (the one arriving).
        /// </summary>
        internal bool IsDeadend()
        {
            if (isRealIntersection)
            {
                List<Intersection> linked = GetLinkedIntersections(routing, (List<LocalStreetLink>)null);
                return linked.Count <= 1;
            }
            return Links.Length <= 1;
        }

        internal List<Intersection> GetLinkedIntersections(IRoutingSession session, List<LocalStreetLink> candidates)
        {
            return GetLinkedIntersections(session, candidates, null);
        }

        /// <summary>
        /// The intersections at the far ends of the street links that meet here. The street links
        /// are <paramref name="candidates"/> or, when null, those queried around the location;
        /// each one used is added to <paramref name="usedLinks"/> when that is not null.
        /// </summary>
        internal List<Intersection> GetLinkedIntersections(IRoutingSession session, List<LocalStreetLink> candidates, List<LocalStreetLink> usedLinks)
        {
            var result = new List<Intersection>();
            IEnumerable<StreetLink> streetLinks = candidates != null
                ? (IEnumerable<StreetLink>)candidates
                : DataQuery.QueryLinks(new BoundingBox(new LatLon[] { Location.WithNoOverlay, Location.WithNoOverlay }));
            LatLon here = Location.WithNoOverlay;
            foreach (StreetLink streetLink in streetLinks)
            {
                LatLon farEnd;
                if (streetLink.FirstPoint == here)
                    farEnd = streetLink.LastPoint;
                else if (streetLink.LastPoint == here)
                    farEnd = streetLink.FirstPoint;
                else
                    continue;

                Intersection other = session == null ? null : session.QueryIntersection(farEnd);
                if (other == null)
                {
                    other = new Intersection { routing = session, location = farEnd, isRealIntersection = true };
                }
                result.Add(other);
                if (usedLinks != null && streetLink is LocalStreetLink)
                    usedLinks.Add((LocalStreetLink)streetLink);
            }
            return result;
        }

        public override string ToString()
        {
            return GetType().Name + " " + location;
        }

        /// <summary>
        /// A directed link of the routing network, from <see cref="Start"/> to <see cref="End"/>.
        /// It stands for one link of a street (<see cref="Street"/>, <see cref="LinkNo"/>), or for
        /// an off-street connection (<see cref="OffStreetLinkId"/>).
        /// </summary>
        [Unobfuscated]
        public class Link
        {
            /// <summary>Link id of connections that leave the road network (access paths, stops).</summary>
            public const ulong OffStreetLinkId = 1UL;

            /// <summary>Length in the router's units.</summary>
            internal uint distance;
            internal ulong linkid = OffStreetLinkId;
            internal ushort linkno;
            internal FeatureInfo street = FeatureInfo.Unknown;
            internal uint isMask;
            internal RouteFlag flags = new RouteFlag();
            private Intersection other;

            internal Link()
            {
            }

            public LatLon Start { get; internal set; }
            public LatLon End { get; internal set; }

            /// <summary>The network the link was added to.</summary>
            internal Network RoutingNetwork { get; set; }

            public ulong LinkId
            {
                get { return linkid; }
                internal set { linkid = value; }
            }

            public ushort LinkNo
            {
                get { return linkno; }
                internal set { linkno = value; }
            }

            internal FeatureInfo Street
            {
                get { return street; }
                set { street = value; }
            }

            public bool IsOffStreet
            {
                get { return linkid == OffStreetLinkId; }
            }

            public RouteFlag Flags
            {
                get { return flags; }
            }

            /// <summary>The intersection at the end of the link.</summary>
            internal Intersection Other
            {
                get
                {
                    if (other == null && RoutingNetwork != null)
                        other = RoutingNetwork.GetExistingIntersection(End);
                    return other;
                }
                set { other = value; }
            }

            /// <summary>Time zone number of the street link; 255 when none.</summary>
            internal int TimeZone
            {
                get { return IsOffStreet ? 255 : LocalStreetLink.GetStreetLink(this).TimeZoneNum; }
            }

            /// <summary>
            /// Direction of travel relative to the street link's digitising: FromRef when the link
            /// runs from the street link's first point.
            /// </summary>
            internal TrafficDirectionType TrafficDirection
            {
                get
                {
                    if (IsOffStreet)
                        return TrafficDirectionType.NotSpecified;
                    LocalStreetLink streetLink = LocalStreetLink.GetStreetLink(this);
                    return streetLink.FirstPoint.EqualsNoOverlay(Start) ? TrafficDirectionType.FromRef : TrafficDirectionType.ToRef;
                }
            }

            /// <summary>True when both links stand for the same link of the same street.</summary>
            internal bool SameStreetLinkAs(Link link)
            {
                return link != null && !IsOffStreet && !link.IsOffStreet
                       && street == link.street && linkno == link.linkno;
            }

            public override string ToString()
            {
                return string.Format("{0} -> {1} ({2}:{3})", Start, End, linkid, linkno);
            }
        }
    }
}
