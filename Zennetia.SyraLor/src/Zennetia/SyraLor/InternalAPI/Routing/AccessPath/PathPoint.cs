/*
 * Holds one point of a computed path: its kind, location, on-street and key-point flags, and the
 * ids of the links before and after it. Equality and hashing use all six values. Create copies a
 * list of points into one unmanaged array for native code and records that buffer in the caller's
 * list, so the caller can release it later. IsKeyPoint is left out of that unmanaged copy, so key
 * points are filtered on the managed side.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Routing;
using Link = Zennetia.SyraLor.Routing.Intersection.Link;

namespace Zennetia.SyraLor.InternalAPI.Routing.AccessPath
{
    /// <summary>
    /// Represents a point in a path (line).
    /// </summary>
    [Serializable]
    public struct PathPoint
    {
        /// <summary>
        /// Points made with this constructor get the off-street link id on both sides.
        /// </summary>
        public PathPoint(PointType type, LatLon point, bool isOnStreet, bool isKeyPoint) : this(type, point, isOnStreet, isKeyPoint, Link.OffStreetLinkId, Link.OffStreetLinkId)
        {
        }

        /// <summary>
        /// Calling this() zero-fills the struct first, so the auto-property setters can be used
        /// inside a struct constructor.
        /// </summary>
        public PathPoint(PointType type, LatLon point, bool isOnStreet, bool isKeyPoint, ulong prevLinkID, ulong nextLinkID) : this()
        {
            Type = type;
            Point = point;
            IsOnStreet = isOnStreet;
            IsKeyPoint = isKeyPoint;
            PrevLinkID = prevLinkID;
            NextLinkID = nextLinkID;
        }

        [Serialize]
        public PointType Type { get; private set; }

        [Serialize]
        public LatLon Point { get; private set; }

        [Serialize]
        public bool IsOnStreet { get; private set; }

        [Serialize]
        public bool IsKeyPoint { get; internal set; }

        [Serialize]
        public ulong PrevLinkID { get; internal set; }

        [Serialize]
        public ulong NextLinkID { get; internal set; }

        public override bool Equals(object other)
        {
            if (!(other is PathPoint))
                return false;
            PathPoint o = (PathPoint)other;

            return o.IsOnStreet == IsOnStreet && (o.Point == Point) && o.IsKeyPoint == IsKeyPoint && o.Type == Type && o.PrevLinkID == PrevLinkID && o.NextLinkID == NextLinkID;
        }

        /// <summary>
        /// Equal points always give equal hashes because the same six fields are mixed in. Link ids
        /// are reduced modulo 8179 and shifted, so PrevLinkID 8180 gives 1 &lt;&lt; 5 = 32.
        /// </summary>
        public override int GetHashCode()
        {
            return Point.GetHashCode()
                ^ (int)Type
                ^ (IsOnStreet ? 2 : 4)
                ^ (IsKeyPoint ? 8 : 16)
                ^ (int)(PrevLinkID % 8179ul) << 5
                ^ (int)(NextLinkID % 8179ul) << 18;
        }

        public static bool operator ==(PathPoint a, PathPoint b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(PathPoint a, PathPoint b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Allocates count times the unmanaged element size and adds the buffer to unmanagedData
        /// before writing, so freeing it is up to whoever owns that list. The last argument of
        /// StructureToPtr is false because the memory is new, and each element is written one
        /// element size further on.
        /// </summary>
        internal static IntPtr Create(List<PathPoint> points, List<IntPtr> unmanagedData)
        {
            IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(
                System.Runtime.InteropServices.Marshal.SizeOf(typeof(PathPointUnmanaged)) * points.Count);
            unmanagedData.Add(buffer);
            var writePos = buffer;
            foreach (var point in points)
            {
                var p = new PathPointUnmanaged {Type = point.Type, IsOnStreet = point.IsOnStreet, Point = point.Point, PrevLinkID = point.PrevLinkID, NextLinkID = point.NextLinkID};
                System.Runtime.InteropServices.Marshal.StructureToPtr(p, writePos, false);
                writePos = new IntPtr(writePos.ToInt64() + System.Runtime.InteropServices.Marshal.SizeOf(typeof(PathPointUnmanaged)));
            }
            return buffer;
        }

        #region PointType enum

        [MakeNativeEnum("routing/PathPoint_PointType.h", "PathPointType", "PointType")]
        public enum PointType
        {
            None = 0,
            Control = 1,
            Direction = 2,
            Implicit = 3,
        }

        #endregion

        [Obsolete("Use GetOnlyKeyPoints on AccessPath")]
        internal static List<PathPoint> GetOnlyKeyPointsObsolete(List<PathPoint> points)
        {
            var keyPoints = new List<PathPoint>();
            foreach (var point in points)
            {
                if (point.IsKeyPoint)
                {
                    keyPoints.Add(point);
                }
            }
            return keyPoints;
        }
    }
}
