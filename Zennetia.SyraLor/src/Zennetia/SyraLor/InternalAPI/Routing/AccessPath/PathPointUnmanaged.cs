/*
 * Native PathPoint layout: a point type, an on-street flag, a LatLon carried as native uint_point,
 * and the previous and next link IDs as 64-bit unsigned values.
 */
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.InternalAPI.Routing.AccessPath
{
    [MakeNativeStruct("routing/PathPoint.h", "PathPoint", "PathPoint")]
    internal struct PathPointUnmanaged
    {
        [CustomNativeType("PathPointType")]
        public PathPoint.PointType Type;

        [CustomNativeType("bool")]
        public bool IsOnStreet;

        [CustomNativeType("uint_point")]
        public LatLon Point;

        [CustomNativeType("uint64_t")]
        public ulong PrevLinkID;

        [CustomNativeType("uint64_t")]
        public ulong NextLinkID;
    }
}
