/*
 * Builds a routing constraint that carries a time penalty from two directed links, and hands it to
 * native routing through a handle. CreateFromLinks fills the base state directly, while
 * CreateBetween delegates to SetLinksFrom. Equals and GetHashCode let instances act as keys.
 * Matches first checks the penalty against a constraint's TimePenalty and then defers to the base
 * check.
 */
namespace NativeInterop {


        using Zennetia.SyraLor;
        using Zennetia.SyraLor.Routing;
        using System;

        class RouteSegmentKey : RouteSegmentBase
        {
            private readonly uint timePenalty;

            private RouteSegmentKey(uint penalty) { timePenalty = penalty; }
            internal override void TraceLinks(string message, DebugLogSet logSet = DebugLogSet.RouteDetail) { base.TraceLinks(message, logSet); }
            public static RouteSegmentKey CreateFromLinks(DirectionLink fromLink, DirectionLink toLink, uint penalty)
            {
                RouteSegmentKey comparator = new RouteSegmentKey(penalty);
                System.Collections.Generic.List<ulong> linkIds = new System.Collections.Generic.List<ulong>();
                linkIds.Add(toLink.LinkId);
                // The start is the from link's first point, the first inter location is its last
                // point, and the end is the to link's last point.
                comparator.Initialize(fromLink.LinkId, linkIds, fromLink.FirstPoint, fromLink.LastPoint, toLink.LastPoint, true);
                return comparator;
            }

            /// <summary>
            /// The link list goes over as an array plus its count, followed by the penalty.
            /// </summary>
            internal override void ApplyNativeHandle(System.IntPtr handle) { NativeRouting2.RoutingCreateConstraintWithTimePenalty(handle, FirstLinkId, _linkIds.ToArray(), _linkIds.Count, StartLocation, FirstInterLocation, EndLocation, timePenalty); }

            internal static RouteSegmentKey CreateBetween(DirectionLink fromLink, DirectionLink toLink, uint penalty)
            {
                RouteSegmentKey comparator = new RouteSegmentKey(penalty);
                comparator.SetLinksFrom(fromLink, toLink);
                return comparator;
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                // Only exactly the same runtime type can be equal, so instances of subclasses
                // never match this one.
                if (!obj.GetType().Equals(GetType())) return false;
                RouteSegmentKey looksInside = (RouteSegmentKey)obj;
                if ((StartLocation != looksInside.StartLocation || FirstInterLocation != looksInside.FirstInterLocation || EndLocation != looksInside.EndLocation || FirstLinkId != looksInside.FirstLinkId || _linkIds.Count != looksInside._linkIds.Count || timePenalty != looksInside.timePenalty)) return false;
                // The comparison is order-sensitive, so the same link ids in a different order are
                // unequal.
                for (int i = 0; i < _linkIds.Count; i++)
                {
                    if (looksInside._linkIds[i] != _linkIds[i]) return false;
                }

                return true;
            }

            /// <summary>
            /// Link ids are left out of the hash, but every hashed field is also compared in
            /// Equals, so equal keys still hash alike.
            /// </summary>
            public override int GetHashCode() { return StartLocation.GetHashCode() ^ FirstInterLocation.GetHashCode() ^ EndLocation.GetHashCode2() ^ timePenalty.GetHashCode(); }
            public override bool Matches(ConstraintLinks constraint)
            {
                // TimePenalty is converted to tens of milliseconds and rounded, so 2.5 s gives
                // 2500 / 10 = 250. A null constraint skips this check.
                if (constraint != null && timePenalty != Convert.ToUInt32(constraint.TimePenalty.TotalMilliseconds / 10.0f)) return false;
                return base.Matches(constraint);
            }
        }
}
