namespace NativeInterop
{
    using System;
    using System.Runtime.InteropServices;
    using Zennetia.SyraLor;

    internal static class BoundingBoxQuery
    {
        /// <summary>
        /// Gets the locations of the intersections that lie inside a bounding box.
        /// </summary>
        public static LatLon[] QueryBoundingBox(BoundingBox box)
        {
            // These are out-slots that the native query fills with a pointer to the point array
            // and with the point count.
            var pointsPtr = Marshal.AllocHGlobal(IntPtr.Size);
            var countPtr = Marshal.AllocHGlobal(sizeof(long));
            var result = new LatLon[0];
            try
            {
                RepositoryNative.QueryIntersections(box.Rectangle.lat1, box.Rectangle.lon1,
                                                    box.Rectangle.lat2, box.Rectangle.lon2,
                                                    pointsPtr, countPtr);
                // The native side writes the count as a uint64, so its slot has eight bytes
                // whatever the pointer width.
                var count = (int)Marshal.ReadInt64(countPtr);
                var points = Marshal.ReadIntPtr(pointsPtr);
                result = new LatLon[count];
                for (int i = 0; i < count; i++)
                    result[i] = new LatLon((ulong)Marshal.ReadInt64(points, i * 8));
            }
            finally
            {
                // This is called even if the query threw, so the native side receives the slot
                // whatever state it is in.
                RepositoryNative.FreeIntersections(pointsPtr);
                Marshal.FreeHGlobal(pointsPtr);
                Marshal.FreeHGlobal(countPtr);
            }
            return result;
        }
    }
}
