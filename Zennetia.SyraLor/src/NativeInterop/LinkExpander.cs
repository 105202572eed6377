/*
 * Builds a chain of street links outward from one starting link, following connected streets that
 * pass name, speed-limit and access tests set by the flags. Expand first walks the start link's
 * street. When ContinuesOnNameChange is set, it then runs a breadth-first loop over a queue of
 * street end points: it queries streets at each point, walks the matching ones from that point and
 * queues their far ends. Streets whose links differ in speed limit wait until the queue first
 * drains and are then processed once. A shared visited-id set keeps a street from being taken
 * twice, and MergeLinks puts each new run before or after the chain by heading.
 */
using System;
using System.Collections.Generic;

namespace NativeInterop
{
    class LinkExpander
    {
        /// <summary>
        /// Checked only between queued points, so the links of the streets at one point can push
        /// the count past 250. ContinuesWhenHittingLinkCap turns the check off.
        /// </summary>
        private const int MaxLinks = 250;
        /// <summary>
        /// Result chain; null until Expand first runs, which also makes it the cache for later
        /// calls.
        /// </summary>
        private List<Zennetia.SyraLor.LogicalStreetLink> _links;
        private Zennetia.SyraLor.StreetLink _startLink;
        private Zennetia.SyraLor.ExpansionFlags _flags;
        /// <summary>
        /// Set once the deferred streets have run; after that, streets with mixed speed limits are
        /// processed at once instead of waiting.
        /// </summary>
        private bool _deferredProcessed;
        /// <summary>
        /// Ids of every accessible link on streets already taken; IsAlreadyVisited tests only a
        /// street's first link against it.
        /// </summary>
        private Zennetia.SyraLor.Set<ulong> _visitedLinkIds = new Zennetia.SyraLor.Set<ulong>();
        /// <summary>
        /// FIFO of street end points still to explore, which makes the expansion breadth-first.
        /// </summary>
        private Queue<Zennetia.SyraLor.LatLon> _pendingPoints = new Queue<Zennetia.SyraLor.LatLon>();
        /// <summary>
        /// Streets whose accessible links do not all share the start link's implied speed limit,
        /// each paired with the point where it was found.
        /// </summary>
        private List<PendingStreet> _deferredStreets = new List<PendingStreet>();

        public LinkExpander(Zennetia.SyraLor.StreetLink startLink, Zennetia.SyraLor.ExpansionFlags flags)
        {
            this._startLink = startLink;
            this._flags = flags;
        }

        public Zennetia.SyraLor.LogicalStreetLink[] Expand()
        {
            // A repeat call returns a new array of the cached chain without expanding again.
            if (_links != null)
            {
                return _links.ToArray();
            }
            _links = new List<Zennetia.SyraLor.LogicalStreetLink>();
            // An empty origin skips the end-point check in GetConnectedLinks, so the start street
            // is walked from the start link's first point wherever that point lies on it.
            ProcessStreet(_startLink.Street, Zennetia.SyraLor.LatLon.Empty, _startLink.FirstPoint);
            Zennetia.SyraLor.StreetType streetType = _startLink.Street.StreetType;
            // Without ContinuesOnNameChange only the start street's run is returned.
            if ((_flags & Zennetia.SyraLor.ExpansionFlags.ContinuesOnNameChange) > (Zennetia.SyraLor.ExpansionFlags)0)
            {
                while (_pendingPoints.Count > 0 && !HasHitLinkCap())
                {
                    Zennetia.SyraLor.LatLon point = _pendingPoints.Dequeue();
                    // The box is built from this one point, so the query looks for streets at that
                    // junction; the start street's type is passed along with it.
                    Zennetia.SyraLor.BoundingBox box = new Zennetia.SyraLor.BoundingBox(new Zennetia.SyraLor.LatLon[]
                {
                    point
                });
                    Zennetia.SyraLor.Street[] streets = Zennetia.SyraLor.DataQuery.QueryStreets(box, streetType);
                    foreach (Zennetia.SyraLor.Street street in streets)
                    {
                        if (IsSameStreet(street, _startLink))
                        {
                            // Mixed-speed streets wait so that uniform streets reached from the
                            // same points are taken first.
                            if (!AllLinksMatchSpeedLimit(street) && !_deferredProcessed)
                            {
                                _deferredStreets.Add(new PendingStreet(street, point));
                            }
                            else
                            {
                                ProcessStreet(street, point, point);
                            }
                        }
                    }
                    // Does nothing until the queue is empty; the deferred streets' end points can
                    // then refill the queue and keep the loop running.
                    ProcessDeferredStreets();
                }
            }
            return _links.ToArray();
        }

        /// <summary>
        /// True once 250 links are gathered and ContinuesWhenHittingLinkCap is unset; with the flag
        /// set the loop ends only when the queue empties.
        /// </summary>
        private bool HasHitLinkCap()
        {
            return _links.Count >= MaxLinks &&
                       (_flags & Zennetia.SyraLor.ExpansionFlags.ContinuesWhenHittingLinkCap) == (Zennetia.SyraLor.ExpansionFlags)0;
        }

        /// <summary>
        /// A street with no accessible links passes this test, so it is never deferred.
        /// </summary>
        private bool AllLinksMatchSpeedLimit(Zennetia.SyraLor.Street street)
        {
            IEnumerable<Zennetia.SyraLor.LogicalStreetLink> links = GetAccessibleLinks(street);
            foreach (Zennetia.SyraLor.LogicalStreetLink link in links)
            {
                if (link.SpeedLimit != _startLink.Flags.ImpliedSpeedLimit)
                {
                    return false;
                }
            }
            return true;
        }

        private void ProcessDeferredStreets()
        {
            // One-shot: every deferred street runs in the order it was added, using the point
            // where it was found as both origin and connect point.
            if (_pendingPoints.Count == 0 && !_deferredProcessed)
            {
                _deferredProcessed = true;
                foreach (PendingStreet pending in _deferredStreets)
                {
                    ProcessStreet(pending.Street, pending.Origin,
                                                    pending.Origin);
                }
            }
        }

        private void ProcessStreet(Zennetia.SyraLor.Street street,
                                                 Zennetia.SyraLor.LatLon origin, Zennetia.SyraLor.LatLon connectPoint)
        {
            var links = GetAccessibleLinks(street);
            IList<Zennetia.SyraLor.LatLon> nextPoints;
            var connected = GetConnectedLinks(links, origin, connectPoint, out nextPoints);
            // Links are marked visited only when some connect, so a street rejected from one point
            // can still join when it is reached from its real end.
            if (connected.Count == 0)
            {
                return;
            }
            // Drops the point the street was reached from so the walk does not turn back through
            // it; List.Remove takes out only its first copy.
            nextPoints.Remove(origin);
            // All accessible links are marked, including ones cut off by a speed change, so the
            // street is skipped whenever it is met again.
            MarkVisited(links, _visitedLinkIds);
            MergeLinks(connected, _links);
            EnqueuePoints(nextPoints);
        }

        /// <summary>
        /// Yields an empty list when the street has no accessible links, was already taken, or, for
        /// a non-empty origin, has neither end at the origin; otherwise it returns the run
        /// reachable from connectPoint.
        /// </summary>
        private IList<Zennetia.SyraLor.LogicalStreetLink> GetConnectedLinks(IList<Zennetia.SyraLor.LogicalStreetLink> links,
                                                                                     Zennetia.SyraLor.LatLon origin, Zennetia.SyraLor.LatLon connectPoint,
                                                                                     out IList<Zennetia.SyraLor.LatLon> nextPoints)
        {
            nextPoints = new List<Zennetia.SyraLor.LatLon>();
            if (links.Count == 0)
            {
                return new List<Zennetia.SyraLor.LogicalStreetLink>();
            }
            var start = links[0].StartPoint;
            var end = links[links.Count - 1].EndPoint;
            if (IsAlreadyVisited(links, _visitedLinkIds))
            {
                return new List<Zennetia.SyraLor.LogicalStreetLink>();
            }
            // The street must begin or end at the junction it was found from; a street that only
            // passes through that point is rejected.
            if (!origin.Equals(Zennetia.SyraLor.LatLon.Empty) && !start.Equals(origin) &&
                !end.Equals(origin))
            {
                return new List<Zennetia.SyraLor.LogicalStreetLink>();
            }
            return CollectMatchingLinks(links, _startLink, connectPoint,
                                                   out nextPoints);
        }

        /// <summary>
        /// ContinuesOnSyraLorStreetChange accepts any street. Otherwise only the first names are
        /// compared, by exact ordinal match, or after StripDirection on both when
        /// ContinuesOnCompassNameChange is set. A street with no names never matches.
        /// </summary>
        private bool IsSameStreet(Zennetia.SyraLor.Street street, Zennetia.SyraLor.StreetLink link)
        {
            Zennetia.SyraLor.Street linkStreet = link.Street;
            if ((_flags & Zennetia.SyraLor.ExpansionFlags.ContinuesOnSyraLorStreetChange) > (Zennetia.SyraLor.ExpansionFlags)0)
            {
                return true;
            }
            if (street.Name.Length == 0 || linkStreet.Name.Length == 0)
            {
                return false;
            }
            String name = street.Name[0];
            String linkName = linkStreet.Name[0];
            if ((_flags & Zennetia.SyraLor.ExpansionFlags.ContinuesOnCompassNameChange) > (Zennetia.SyraLor.ExpansionFlags)0)
            {
                return StripDirection(name).Equals(StripDirection(linkName));
            }
            return name.Equals(linkName);
        }

        /// <summary>
        /// Removes one direction letter. N, E, S and W are tried in turn, each first as a suffix
        /// and then as a prefix, and the first hit wins. So "Main St N" and "N Main St" both become
        /// "Main St", while "Main St NE" is left unchanged.
        /// </summary>
        private string StripDirection(string name)
        {
            string[] directions = new string[]
        {
            "N",
            "E",
            "S",
            "W"
        };
            foreach (string direction in directions)
            {
                if (name.EndsWith(" " + direction, StringComparison.Ordinal))
                {
                    return name.Substring(0, name.Length - 2);
                }
                if (name.StartsWith(direction + " ", StringComparison.Ordinal))
                {
                    return name.Substring(2);
                }
            }
            return name;
        }

        /// <summary>
        /// An empty list counts as visited, which relies on MarkVisited having marked every link of
        /// a taken street.
        /// </summary>
        private static bool IsAlreadyVisited(IList<Zennetia.SyraLor.LogicalStreetLink> links, Zennetia.SyraLor.Set<ulong> visited)
        {
            return links.Count <= 0 || visited.Contains(links[0].LinkId);
        }

        /// <summary>
        /// Walks outward both ways from the link at connectPoint while speed limits match. For
        /// links A, B, C with connectPoint at B's start, the forward walk adds B and C and the
        /// backward walk inserts A in front, giving A, B, C, with C.End and A.Start as next points.
        /// If a walk stops at a mismatch, no next point is added at that end.
        /// </summary>
        private IList<Zennetia.SyraLor.LogicalStreetLink> CollectMatchingLinks(IList<Zennetia.SyraLor.LogicalStreetLink> links,
                                                                                     Zennetia.SyraLor.StreetLink startLink,
                                                                                     Zennetia.SyraLor.LatLon connectPoint,
                                                                                     out IList<Zennetia.SyraLor.LatLon> nextPoints)
        {
            IList<Zennetia.SyraLor.LogicalStreetLink> result = new List<Zennetia.SyraLor.LogicalStreetLink>();
            nextPoints = new List<Zennetia.SyraLor.LatLon>();
            int index = FindLinkIndex(links, connectPoint);
            // A point that matches neither the last end point nor any link start yields no links
            // and no next points.
            if (index >= 0)
            {
                bool reachedEnd = WalkLinks(links, startLink, result, index, 1);
                // The backward walk skips startIndex because the forward walk added it, and it
                // inserts at the front to keep street order; if the link at startIndex itself
                // mismatches, both walks stop at once and the result is empty.
                bool reachedStart = WalkLinks(links, startLink, result, index, -1);
                if (reachedEnd)
                {
                    nextPoints.Add(links[links.Count - 1].EndPoint);
                }
                if (reachedStart)
                {
                    nextPoints.Add(links[0].StartPoint);
                }
            }
            return result;
        }

        /// <summary>
        /// The street's final end point maps to the last link; otherwise the first link starting at
        /// the point is used, and -1 means no match. Callers pass a non-empty list.
        /// </summary>
        private int FindLinkIndex(IList<Zennetia.SyraLor.LogicalStreetLink> links, Zennetia.SyraLor.LatLon point)
        {
            int index = -1;
            if (point.Equals(links[links.Count - 1].EndPoint))
            {
                index = links.Count - 1;
            }
            else
            {
                for (int i = 0; i < links.Count; i++)
                {
                    if (point.Equals(links[i].StartPoint))
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Returns true when the walk runs off the end of the list. At the first link whose speed
        /// limit does not match it returns false, and links already added stay in target.
        /// </summary>
        private bool WalkLinks(IList<Zennetia.SyraLor.LogicalStreetLink> source, Zennetia.SyraLor.StreetLink startLink,
                                                 IList<Zennetia.SyraLor.LogicalStreetLink> target, int startIndex,
                                                 int step)
        {
            for (int i = startIndex;
                 i >= 0 && i < source.Count;
                 i += step)
            {
                if (MatchesSpeedLimit(source[i], startLink))
                {
                    if (step > 0)
                    {
                        target.Add(source[i]);
                    }
                    else if (i != startIndex)
                    {
                        target.Insert(0, source[i]);
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// ContinuesOnSpeedLimitChange lets every link through; otherwise SpeedLimit must equal the
        /// start link's implied speed limit.
        /// </summary>
        private bool MatchesSpeedLimit(Zennetia.SyraLor.LogicalStreetLink link, Zennetia.SyraLor.StreetLink startLink)
        {
            return (_flags & Zennetia.SyraLor.ExpansionFlags.ContinuesOnSpeedLimitChange) > (Zennetia.SyraLor.ExpansionFlags)0 || link.SpeedLimit == startLink.Flags.ImpliedSpeedLimit;
        }

        private void MarkVisited(IList<Zennetia.SyraLor.LogicalStreetLink> links, Zennetia.SyraLor.Set<ulong> visited)
        {
            foreach (Zennetia.SyraLor.LogicalStreetLink link in links)
            {
                visited.Add(link.LinkId);
            }
        }

        /// <summary>
        /// First flips the run when its heading differs from the chain's opening heading by more
        /// than 90 degrees. The run then goes in front if it heads within 90 degrees of the
        /// midpoint of the chain's first link, else at the back. With an empty chain both headings
        /// stay 0, so the run is inserted at position 0.
        /// </summary>
        private void MergeLinks(IList<Zennetia.SyraLor.LogicalStreetLink> links, List<Zennetia.SyraLor.LogicalStreetLink> result)
        {
            double linkHeading = 0;
            double resultHeading = 0;
            double midHeading = 0;
            if (result.Count > 0 && links.Count > 0)
            {
                var midPoint = Zennetia.SyraLor.MathUtil.Interpolate(result[0].StartPoint, result[0].EndPoint, 0.5);
                linkHeading = Zennetia.SyraLor.MathUtil.GetHeading(links[0].StartPoint, links[0].EndPoint);
                midHeading = Zennetia.SyraLor.MathUtil.GetHeading(links[0].StartPoint, midPoint);
                // The chain's direction is taken toward the next link's start when there is one,
                // else toward the first link's own end.
                var nextPoint = result.Count > 1 ? result[1].StartPoint : result[0].EndPoint;
                resultHeading = Zennetia.SyraLor.MathUtil.GetHeading(result[0].StartPoint, nextPoint);
                if (Math.Abs(Zennetia.SyraLor.MathUtil.HeadingDiff(linkHeading, resultHeading)) > 90)
                {
                    links = Zennetia.SyraLor.ArrayUtils.Reverse(Zennetia.SyraLor.ArrayUtils.ToArray(links));
                    // Keeps linkHeading in step with the reversed run, e.g. 270 becomes (270 +
                    // 180) % 360 = 90.
                    linkHeading = (linkHeading + 180) % 360;
                }
            }
            if (Math.Abs(Zennetia.SyraLor.MathUtil.HeadingDiff(linkHeading, midHeading)) < 90)
            {
                result.InsertRange(0, links);
                return;
            }
            result.AddRange(links);
        }

        private void EnqueuePoints(IList<Zennetia.SyraLor.LatLon> points)
        {
            foreach (Zennetia.SyraLor.LatLon point in points)
            {
                _pendingPoints.Enqueue(point);
            }
        }

        /// <summary>
        /// A link is kept if any one of the seven AR_ flags is set; links with none are dropped
        /// before any walking or visit marking.
        /// </summary>
        private bool IsAccessible(Zennetia.SyraLor.LogicalStreetLink link)
        {
            return link.Flags.AR_AUTO || link.Flags.AR_BUS || link.Flags.AR_CARPOOL ||
                   link.Flags.AR_DELIV || link.Flags.AR_EMERVEH || link.Flags.AR_TAXIS ||
                   link.Flags.AR_TRUCK;
        }

        /// <summary>
        /// The filtered links are copied into a new list that the later walks index by position.
        /// </summary>
        private IList<Zennetia.SyraLor.LogicalStreetLink> GetAccessibleLinks(Zennetia.SyraLor.Street street)
        {
            IList<Zennetia.SyraLor.LogicalStreetLink> links = Zennetia.SyraLor.LogicalStreetLink.Get(street);
            return
                new List<Zennetia.SyraLor.LogicalStreetLink>(Zennetia.SyraLor.ArrayUtils.FindAll(links,
                                                                               IsAccessible));
        }

        /// <summary>
        /// A deferred street together with the point where the query found it.
        /// </summary>
        private class PendingStreet
        {
            private Zennetia.SyraLor.Street _street;
            private Zennetia.SyraLor.LatLon _origin;

            public PendingStreet(Zennetia.SyraLor.Street street, Zennetia.SyraLor.LatLon origin)
            {
                _street = street;
                _origin = origin;
            }

            public Zennetia.SyraLor.Street Street
            {
                get
                {
                    return _street;
                }
            }

            public Zennetia.SyraLor.LatLon Origin
            {
                get
                {
                    return _origin;
                }
            }
        }
    }
}
