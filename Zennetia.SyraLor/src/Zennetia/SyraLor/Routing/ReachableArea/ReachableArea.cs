/*
 * Wraps a native reachable-area search. The private constructor, reached through WithinTimeSpan or
 * WithinDistance, loads one start stop into a native routing session and runs the
 * reachable-network search under a LinkCost limit. The polygon methods pass a native hull function
 * to Vertexes, which copies the returned points into a PolygonFence and frees the native buffer;
 * each hull is cached after its first computation. EnumerateStreetLinks streams street links from
 * a native iterator, and ComputeStreetLinks collects them. All these calls share the routing
 * session and linkCost, and Dispose releases the session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;
using NativeInterop;
using Zennetia.SyraLor.Geometry;
using Zennetia.SyraLor.GeoFence;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing.ReachableArea
{
    public partial class ReachableArea : IDisposable
    {
        /// <summary>
        /// Signature shared by the native convex and concave hull functions so Vertexes can run
        /// either one; the native side sets hull to a buffer of hullSize points, which Vertexes
        /// later frees with DeletePolygon.
        /// </summary>
        private unsafe delegate void HullComputeCallback(IntPtr routing, LinkCost cost, IntCallback progress,
                                                         ref LatLon* hull, out uint hullSize);

        private IRoutingSession routing = new NativeRouting();
        /// <summary>
        /// Cost limit set once by the constructor and passed to every later hull and street-link
        /// call, so they all work within the same bounds as the original search.
        /// </summary>
        private LinkCost linkCost;
        /// <summary>
        /// Cached hull results, null until their compute method first runs.
        /// </summary>
        private PolygonFence convexHull;
        private PolygonFence concaveHull;

        /// <summary>
        /// Set by Dispose; EnumerateStreetLinks checks it to stop iterating.
        /// </summary>
        private bool disposed;

        private unsafe ReachableArea(LatLon start, LinkCost cost, RoutingStrategy strategy)
        {
            SyraLorLicense.RequireReachableAreas();

            linkCost = cost;

            routing.Strategy = strategy;
            routing.FullStops = new RouteStopMarshaler[] {new RouteStopMarshaler(new RouteStop(start))};
            // Copied into a local so its address can be taken and passed to the native search.
            RouteStopFullUnmanaged stopInfo = routing.FullStops[0].NativeStop;
            routing.RoutingNetwork.Clear(); // Clear the routing network to let us reload data from other areas.
            ReachableAreaNative.ComputeReachableNetwork(routing.RoutingPtr, &stopInfo, cost, routing.Strategy.UnmanagedStrategy);
        }

        public PolygonFence ComputeConvexPolygon()
        {
            return ComputeConvexPolygon(null);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing && routing != null)
                {
                    routing.Dispose();
                    routing = null;
                }
            }

            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ReachableArea()
        {
            // Here disposing is false, so routing is left alone and only the disposed flag is set.
            Dispose(false);
        }

        /// <summary>
        /// Runs a native hull function over the reachable network and returns its vertexes as a
        /// polygon fence; the native polygon is freed afterwards.
        /// </summary>
        private unsafe PolygonFence Vertexes(HullComputeCallback compute, ReachableAreaProgress progress)
        {
            // Wraps progress so the native side always gets a callback, even when progress is
            // null.
            IntCallback callback = (p) => { if (progress != null) progress(p); };
            LatLon* hull = null;
            uint hullSize;
            compute(routing.RoutingPtr, linkCost, callback, ref hull, out hullSize);
            try
            {
                // The points are copied into a managed fence before the finally frees the native
                // buffer they come from.
                var fence = new PolygonFence();
                for (uint i = 0; i < hullSize; i++)
                    fence.Add(hull[i]);
                return fence;
            }
            finally
            {
                if (hull != null)
                    ReachableAreaNative.DeletePolygon(hull);
            }
        }

        public unsafe PolygonFence ComputeConvexPolygon(ReachableAreaProgress progress)
        {
            // Computed only once: later calls return the same fence and ignore their progress
            // argument, so progress is reported on the first call alone.
            return convexHull ?? (convexHull = Vertexes(ReachableAreaNative.ComputeConvexPolygon, progress));
        }

        public PolygonFence ComputeConcavePolygon()
        {
            return ComputeConcavePolygon(null);
        }

        public unsafe PolygonFence ComputeConcavePolygon(ReachableAreaProgress progress)
        {
            return concaveHull ?? (concaveHull = Vertexes(ReachableAreaNative.ComputeConcavePolygon, progress));
        }

        public static ReachableArea WithinTimeSpan(LatLon start, TimeSpan maxTime, RoutingStrategy strategy)
        {
            // The cast binds before the multiply, so fractional seconds are dropped first: 90.5 s
            // gives 90 * 100 = 9000. The other two LinkCost values are uint.MaxValue, which leaves
            // those limits open.
            return new ReachableArea(start,
                new LinkCost(uint.MaxValue, uint.MaxValue, (uint)maxTime.TotalSeconds*100), strategy);
        }

        public static ReachableArea WithinDistance(LatLon start, Double maxDistance, DistanceUnit unit,
                                                   RoutingStrategy strategy)
        {
            // The distance is converted to meters and truncated, so 1.5 km gives 1500. Only this
            // second LinkCost value limits the search.
            return new ReachableArea(start,
                new LinkCost(uint.MaxValue, (uint)MathUtil.ConvertUnits(maxDistance, unit, DistanceUnit.METERS),
                             uint.MaxValue), strategy);
        }

        public GeoFenceCollection ComputeStreetLinks()
        {
            return ComputeStreetLinks(null);
        }

        public GeoFenceCollection ComputeStreetLinks(ReachableAreaProgress progress)
        {
            var fences = new GeoFenceCollection();
            foreach (StreetLinkFence link in EnumerateStreetLinks(progress))
            {
                fences.Add(link);
            }

            if (progress != null)
            {
                // Sent after all links are read, whatever value the native iterator last reported.
                progress(100);//report that we're done
            }
            return fences;
        }

        internal IEnumerable<StreetLinkFence> EnumerateStreetLinks(ReachableAreaProgress progress)
        {
            IntCallback callback = (p) => { if (progress != null) progress(p);};
            IntPtr iterator = IntPtr.Zero;
            try
            {
                iterator = ReachableAreaNative.CreateStreetLinkIterator(routing.RoutingPtr, linkCost, callback);
                // Ends early if the area is disposed between yields; the finally block still frees
                // the iterator.
                while (!disposed)
                {
                    FeatureInfo featureInfo;
                    uint linkSize;
                    int pointIndex;
                    IntPtr pointList;
                    uint pointCount;

                    // A zero return means the iterator has no more links.
                    if (ReachableAreaNative.NextStreetLink(iterator, out featureInfo, out linkSize, out pointIndex, out pointList, out pointCount) == 0)
                    {
                        break;
                    }
                    // linkSize holds the link number of the street; the link's own points are read from it.
                    yield return new StreetLinkFence(LocalStreetLink.GetStreetLink(featureInfo, linkSize));
                }
            }
            finally
            {
                // The iterator is still zero if CreateStreetLinkIterator threw, so there is
                // nothing to delete.
                if (iterator != IntPtr.Zero)
                {
                    ReachableAreaNative.DeleteStreetLinkIterator(iterator);
                }
            }
        }
    }
}
