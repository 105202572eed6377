/*
 * Keeps an in-memory graph of route points keyed by LatLon, where each node may hold a native
 * pointer and an array of outgoing links. Routed intersections are also stored in a second
 * dictionary under the same locations. Lookups try a five-entry most-recently-used list first,
 * then the routed dictionary, then the node graph, where a plain intersection is rebuilt from the
 * stored pointer. Native pointers are passed on only while nativeNetworkAvailable is true; Clear
 * sets it and MarkInvalidPtrs unsets it.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Internal;
using NativeInterop;

namespace Zennetia.SyraLor.Routing
{
    [IncludeAllMembers(AllMembers = true)]
    [JSONSerializable]
    internal class Network
    {
        /// <summary>
        /// Held weakly so the network does not keep the routing session alive. NativeRouting yields
        /// null once the session has been collected or when none was set.
        /// </summary>
        private WeakReference _weakNativeRoutingRef;
        private Dictionary<LatLon, NetworkNode> network;
        private Dictionary<LatLon, Intersection> virtualIntersections;
        private LinkedList<Intersection> interCache;
        /// <summary>
        /// Upper bound for interCache; the sixth addition pushes out the least recently used entry.
        /// </summary>
        private const uint cacheSize = 5;

        private Network() : this(null)
        {
        }

        internal Network(IRoutingSession routing)
        {
            network = new Dictionary<LatLon, NetworkNode>();
            virtualIntersections = new Dictionary<LatLon, Intersection>();
            interCache = new LinkedList<Intersection>();
            nativeNetworkAvailable = false;

            NativeRouting = routing;
        }

        [Serialize(OnlyIf = GeoStreamMode.Navigation)]
        private IRoutingSession NativeRouting
        {
            get
            {
                if (_weakNativeRoutingRef == null || !_weakNativeRoutingRef.IsAlive)
                    return null;

                return (IRoutingSession)_weakNativeRoutingRef.Target;
            }
            set
            {
                _weakNativeRoutingRef = new WeakReference(value);
            }
        }

        private NetworkNode GetNode(LatLon key)
        {
            NetworkNode res;
            network.TryGetValue(key, out res);
            return res;
        }

        // flag for the caching of native pointers
        internal bool nativeNetworkAvailable
        { get; private set; }

        /// <summary>
        /// Linear scan by LocationWithOverlay. A hit is moved to the front, so removing from the
        /// back always evicts the least recently used entry.
        /// </summary>
        private Intersection CheckCache(LatLon location)
        {
            for (LinkedListNode<Intersection> current = interCache.First;
                current != null; current = current.Next)
            {
                if (current.Value.LocationWithOverlay == location)
                {
                    interCache.Remove(current);
                    // make it the first for the next access
                    interCache.AddFirst(current);
                    return current.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Null is ignored, so lookups can pass their result here whether or not they found one. No
        /// check is made for an entry already cached at the same location.
        /// </summary>
        private void AddToCache(Intersection inter)
        {
            if (inter == null)
                return;

            interCache.AddFirst(inter);

            if (interCache.Count > cacheSize)
                interCache.RemoveLast();
        }

        /// <summary>
        /// Resolves unmanaged intersection data by trying the cache, then the routed dictionary,
        /// then the node graph. An unknown location is built from the unmanaged data and gets a new
        /// node that stores the result's native pointer. A RoutedIntersection result is also
        /// registered in the routed dictionary. A non-null result is always moved to the front of
        /// the cache.
        /// </summary>
        internal Intersection AddIntersection(IRoutingSession nativeRouting, IntersectionUnmanaged iu)
        {
            var result = CheckCache(iu.location);

            if (result != null)
                return result;

            if (virtualIntersections.ContainsKey(iu.location))
            {
                result = virtualIntersections[iu.location];
                AddToCache(result);
                return result;
            }

            NetworkNode node = GetNode(iu.location);

            if (node != null)
            {
                if (iu.type != IntersectionClass.Intersection)
                {
                    virtualIntersections.TryGetValue(iu.location, out result);
                }
                else
                {
                    if (result == null)
                        result = BuildInter(iu.location, node.NativePtr);
                }
            }
            else
            {
                result = Intersection.ConstructFromUnmanaged(nativeRouting, iu);

                // maintain the virtual intersection dictionary
                if (result is RoutedIntersection)
                {
                    virtualIntersections.Add(iu.location, result);
                }

                node = new NetworkNode();
                node.NativePtr = result.Ptr;

                network.Add(iu.location, node);
            }

            AddToCache(result);
            return result;
        }

        /// <summary>
        /// Rebuilds a plain intersection for a known node. The native pointer is copied only while
        /// nativeNetworkAvailable is true; otherwise it keeps its default zero value. LinksInited
        /// reports whether this network already holds at least one outgoing link for the location.
        /// </summary>
        private Intersection BuildInter(LatLon location, IntPtr nativePtr)
        {
            IntersectionUnmanaged iu = default(IntersectionUnmanaged);
            iu.isRealIntersection = 1;
            iu.location = location;
            iu.type = IntersectionClass.Intersection;

            if (nativeNetworkAvailable)
                iu.native = nativePtr;

            var intersection = Intersection.ConstructFromUnmanaged(NativeRouting, iu);
            Intersection.Link[] links = GetExistingOutgoingLinks(location);
            intersection.LinksInited = (links != null && links.Length > 0);
            return intersection;
        }

        /// <summary>
        /// Registers an intersection built elsewhere, using an empty node at its
        /// LocationWithOverlay. Dictionary.Add throws if that location is already in the graph, or,
        /// for a routed intersection, already in the routed dictionary.
        /// </summary>
        internal void IncludeIntersection(Intersection inter)
        {
            NetworkNode node = new NetworkNode();
            network.Add(inter.LocationWithOverlay, node);

            if (inter is RoutedIntersection)
                virtualIntersections.Add(inter.LocationWithOverlay, inter);

            AddToCache(inter);
        }

        /// <summary>
        /// Attaches a link to the node at its start, creating the node if needed, and skips links
        /// already present by Equals. The array is replaced by a new copy one element longer rather
        /// than changed in place. Arrays handed out earlier by GetExistingOutgoingLinks therefore
        /// keep their old contents.
        /// </summary>
        internal void AddLink(Intersection.Link link, LatLon from, LatLon to)
        {
            link.RoutingNetwork = this;
            link.Start = from;
            link.End = to;

            NetworkNode node = GetNode(from);

            if (node == null)
            {
                node = new NetworkNode();
                network.Add(from, node);
            }

            // LinkList copies Links into a new List, which throws on a null source, so a missing
            // array is replaced by an empty one first.
            if (node.Links == null)
                node.Links = new Intersection.Link[0];

            if (!node.LinkList.Contains(link))
            {
                Intersection.Link[] linksCopy = node.Links;

                node.Links = new Intersection.Link[linksCopy.Length + 1];

                for (int i = 0; i < linksCopy.Length; i++)
                    node.Links[i] = linksCopy[i];

                node.Links[linksCopy.Length] = link;
            }
        }
        
        internal void Clear()
        {
            network.Clear();
            virtualIntersections.Clear();
            nativeNetworkAvailable = true;
            interCache.Clear();
        }

        /// <summary>
        /// Returns null when the location has no node. Returns an empty array when the node exists
        /// but has no links, for example after ClearOutgoingLinksFrom. GetExistingLink relies on
        /// that null check.
        /// </summary>
        internal Intersection.Link[] GetExistingOutgoingLinks(LatLon location)
        {
            NetworkNode n = GetNode(location);

            if (n == null)
                return null;

            if (n.Links == null)
                return new Intersection.Link[0];

            return n.Links;
        }

        /// <summary>
        /// Consults only the cache and the routed dictionary. A location holding only a plain node
        /// yields null unless its intersection happens to be cached.
        /// </summary>
        internal Intersection GetExistingVirtualIntersection(LatLon location)
        {
            Intersection result = CheckCache(location);

            if (result != null)
                return result;

            virtualIntersections.TryGetValue(location, out result);

            AddToCache(result);

            return result;
        }

        internal void ClearOutgoingLinksFrom(LatLon location)
        {
            var node = GetNode(location);
            if (node != null)
                node.Links = null;
        }

        /// <summary>
        /// Unlike GetExistingVirtualIntersection, a known node with no routed entry yields an
        /// intersection rebuilt by BuildInter. An unknown location still returns null.
        /// </summary>
        internal Intersection GetExistingIntersection(LatLon location)
        {
            var result = CheckCache(location);
            if (result != null)
                return result;

            NetworkNode n = GetNode(location);

            if (n != null)
            {
                virtualIntersections.TryGetValue(location, out result);

                if (result == null)
                    result = BuildInter(location, n.NativePtr);

                AddToCache(result);

                return result;
            }

            return null;
        }

        internal Intersection.Link GetExistingLink(LatLon linkStart, LatLon linkEnd)
        {
            Intersection.Link res = null;
            Intersection.Link[] links = GetExistingOutgoingLinks(linkStart);

            if (links != null)
            {
                foreach (var link in links)
                {
                    if (link.End == linkEnd)
                    {
                        res = link;
                        break;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Removes the node, and with it the node's links, and any routed entry. Then removes the
        /// first cache entry at that location and stops scanning.
        /// </summary>
        internal void ClearIntersectionAt(LatLon loc)
        {
            network.Remove(loc);
            virtualIntersections.Remove(loc);

            var current = interCache.First;

            while (current != null)
            {
                if (current.Value.LocationWithOverlay == loc)
                {
                    interCache.Remove(current);
                    current = null;
                }
                else
                    current = current.Next;
            }
        }

        internal void MarkInvalidPtrs()
        {
            nativeNetworkAvailable = false;
        }

        internal double Count()
        {
            return (double)network.Count;
        }

        /// <summary>
        /// Live value collection of the dictionary, so later additions and removals show through
        /// it.
        /// </summary>
        internal ICollection<Intersection> GetVirtualIntersections()
        {
            return virtualIntersections.Values;
        }

        // intermediate representation of a point element in the network structure
        private class NetworkNode
        {
            /// <summary>
            /// Stays zero for nodes created by AddLink or IncludeIntersection; only AddIntersection
            /// stores a pointer here.
            /// </summary>
            public IntPtr NativePtr;
            public Intersection.Link[] Links;

            public NetworkNode()
            {
                NativePtr = IntPtr.Zero;
                Links = null;
            }

            /// <summary>
            /// Builds a new list on each read, so changes to the returned list do not affect Links.
            /// </summary>
            public List<Intersection.Link> LinkList
            {
                get
                {
                    return new List<Intersection.Link>(Links);
                }
            }
        }
    }
}
