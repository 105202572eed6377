using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
    internal abstract class RouteSegmentBase
    {
        internal abstract void ApplyNativeHandle(IntPtr handle);

        protected RouteSegmentBase()
        {
        }

        #region ResolvedConstraints
        /// <summary>
        /// The id of the first link
        /// </summary>
        public ulong FirstLinkId { get; private set; }

        /// <summary>
        /// The ids of all links after the first
        /// </summary>
        [NotNull]
        protected List<ulong> _linkIds { get; private set; }

        /// <summary>
        /// The beginning location
        /// </summary>
        internal Zennetia.SyraLor.LatLon StartLocation
        {
            get; private set;
        }
        /// <summary>
        /// The location of the end of the first link.
        /// </summary>
        public Zennetia.SyraLor.LatLon FirstInterLocation
        {
            get; private set;
        }

        /// <summary>
        /// The location of the end of this set of constraint links.
        /// </summary>
        public Zennetia.SyraLor.LatLon EndLocation
        {
            get; private set;
        }

        /// <summary>
        /// Is this constraint links dynamic?
        /// </summary>
        public bool IsDynamic
        {
            get; private set;
        }
        #endregion

        #region ResolvedConstraints
        internal void Initialize(ulong firstLinkId,
            List<ulong> linkIds,
            Zennetia.SyraLor.LatLon start,
            Zennetia.SyraLor.LatLon firstInter,
            Zennetia.SyraLor.LatLon end,
            bool dynamic)
        {
            FirstLinkId = firstLinkId;
            _linkIds = linkIds;
            StartLocation = start;
            FirstInterLocation = firstInter;
            EndLocation = end;
            IsDynamic = dynamic;
        }
		#endregion
        #region Utility
        /// <summary>
        /// Initializes the state of this object, fromDest to whatever is required to recreate the constraints
        /// in the process routing delegate.
        /// </summary>
        /// <param name="prev"></param>
        internal void SetLinksFrom(Zennetia.SyraLor.Routing.DirectionLink prev, Zennetia.SyraLor.Routing.DirectionLink last)
        {
            // A waypoint link has no road identity of its own, so the segment starts at the link
            // after it.
            if(prev is Zennetia.SyraLor.Routing.WayPointLink)
                prev = prev.Next;

            ulong destLinkId = last.LinkId;
            // When the destination link continues the previous link's street, the segment is that
            // single link.
            if(last.SourceLink.SameStreetLinkAs(last.m_From.RouteTo))
            {
                var lids = new List<ulong>();
                lids.Add(destLinkId);
                Initialize(destLinkId, lids,
                                                  last.m_From.Route.Location,
                                                  last.m_From.Location,
                                                  last.LastPoint,
                                                  true);
                return;
            }

            var iDescStart = last.m_From;
            {
                var location = prev.FirstPoint;
                var ids = new List<ulong>();
				
                // Walks the route back to the start point, inserting at the front so ids end up in
                // travel order; the start must lie on that chain or this never ends.
                while(iDescStart.Route.Location != location)
                {
                    var heir = iDescStart.RouteTo;
                    ids.Insert(0, heir.LinkId);
                    iDescStart = iDescStart.Route;
                }

                // Waypoint destinations add no link id of their own.
                if(!(last is Zennetia.SyraLor.Routing.WayPointLink))
                {
                    ids.Add(destLinkId);
                }

                Initialize(prev.LinkId, ids,
                                                  location,
                                                  prev.LastPoint,
                                                  last.LastPoint,
                                                  true);
            }
        }
        #endregion
        internal virtual void TraceLinks(string name, Zennetia.SyraLor.DebugLogSet logType = Zennetia.SyraLor.DebugLogSet.RouteDetail)
        {
			foreach (var link in _linkIds)
            {
            }
        }

        /// <summary>
        /// Checks to see if the detailed constraint links match the native routing process constraint links.
        /// </summary>
        /// <param name="links"></param>
        /// <returns></returns>
        public virtual bool Matches(Zennetia.SyraLor.Routing.ConstraintLinks links)
        {
            // null doesn't match anything
            if(links == null) return false;

            // mismatches
            if(links.endLocation != EndLocation ||
                links.fromLinkId != FirstLinkId ||
                links.links.Length != _linkIds.Count)
                return false;

            // mismatches
            for(var i = 0; i < links.links.Length; i++)
            {
                if(links.links[i] != _linkIds[i]) return false;
            }
            
            // match
            return true;
        }
        public override int GetHashCode()
        {
            // XOR of all parts, so the order of link ids has no effect and a repeated id cancels
            // out.
            var tmp = StartLocation.GetHashCode() ^ EndLocation.GetHashCode() ^ FirstLinkId.GetHashCode();
            for(var i=0; i < _linkIds.Count; i++)
                tmp ^= _linkIds[i].GetHashCode();
            return tmp;
        }
    }
}
