using System;
using System.Collections;
using System.Runtime.InteropServices;
using NativeInterop;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Polygon set operations through the engine's polygon clipper: the clipper's structs and the
    /// union used to merge geofence polygons.
    /// </summary>
    internal static class GpcWrapper
    {
        internal enum GpcOperation
        {
            Difference = 0,
            Intersection = 1,
            XOr = 2,
            Union = 3,
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct gpc_vertex
        {
            public double x;
            public double y;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct gpc_vertex_list
        {
            public int num_vertices;
            public IntPtr vertex;
        }

        /// <summary>
        /// A set of contours; hole[i] is nonzero when contour i is a hole.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct gpc_polygon
        {
            public int num_contours;
            public IntPtr hole;
            public IntPtr contour;
        }

        /// <summary>
        /// Merges the polygons (each an ArrayList of LatLon) and returns the outer contours of the
        /// union, each as an ArrayList of LatLon.
        /// </summary>
        internal static ArrayList[] unionToMultiPolygon(ArrayList[] polygons)
        {
            var result = ToGpc(new ArrayList[0]);
            try
            {
                foreach (var polygon in polygons)
                {
                    var clip = ToGpc(new[] { polygon });
                    var union = new gpc_polygon();
                    try
                    {
                        NativeMethods2.ClipPolygons(GpcOperation.Union, ref result, ref clip, ref union);
                    }
                    finally
                    {
                        FreeManaged(ref clip);
                    }
                    if (IsManaged(result))
                        FreeManaged(ref result);
                    else
                        NativeMethods2.FreePolygon(ref result);
                    result = union;
                }
                return FromGpc(result);
            }
            finally
            {
                if (IsManaged(result))
                    FreeManaged(ref result);
                else
                    NativeMethods2.FreePolygon(ref result);
            }
        }

        // Polygons built here are marked by a hole array allocated from managed code; the
        // clipper's results are freed by the clipper.
        private static readonly System.Collections.Generic.HashSet<IntPtr> managedHoles = new System.Collections.Generic.HashSet<IntPtr>();

        private static bool IsManaged(gpc_polygon polygon)
        {
            lock (managedHoles)
                return managedHoles.Contains(polygon.hole);
        }

        private static gpc_polygon ToGpc(ArrayList[] contours)
        {
            var polygon = new gpc_polygon { num_contours = contours.Length };
            polygon.hole = Marshal.AllocHGlobal(Math.Max(1, contours.Length) * sizeof(int));
            polygon.contour = Marshal.AllocHGlobal(Math.Max(1, contours.Length) * Marshal.SizeOf(typeof(gpc_vertex_list)));
            lock (managedHoles)
                managedHoles.Add(polygon.hole);
            for (int i = 0; i < contours.Length; i++)
            {
                Marshal.WriteInt32(polygon.hole, i * sizeof(int), 0);
                var list = new gpc_vertex_list { num_vertices = contours[i].Count };
                list.vertex = Marshal.AllocHGlobal(Math.Max(1, list.num_vertices) * Marshal.SizeOf(typeof(gpc_vertex)));
                for (int j = 0; j < list.num_vertices; j++)
                {
                    var point = (LatLon)contours[i][j];
                    Marshal.StructureToPtr(new gpc_vertex { x = point.Lon, y = point.Lat },
                        list.vertex + j * Marshal.SizeOf(typeof(gpc_vertex)), false);
                }
                Marshal.StructureToPtr(list, polygon.contour + i * Marshal.SizeOf(typeof(gpc_vertex_list)), false);
            }
            return polygon;
        }

        private static void FreeManaged(ref gpc_polygon polygon)
        {
            for (int i = 0; i < polygon.num_contours; i++)
            {
                var list = (gpc_vertex_list)Marshal.PtrToStructure(polygon.contour + i * Marshal.SizeOf(typeof(gpc_vertex_list)), typeof(gpc_vertex_list));
                Marshal.FreeHGlobal(list.vertex);
            }
            lock (managedHoles)
                managedHoles.Remove(polygon.hole);
            Marshal.FreeHGlobal(polygon.hole);
            Marshal.FreeHGlobal(polygon.contour);
            polygon = new gpc_polygon();
        }

        private static ArrayList[] FromGpc(gpc_polygon polygon)
        {
            var result = new ArrayList();
            for (int i = 0; i < polygon.num_contours; i++)
            {
                if (Marshal.ReadInt32(polygon.hole, i * sizeof(int)) != 0)
                    continue;
                var list = (gpc_vertex_list)Marshal.PtrToStructure(polygon.contour + i * Marshal.SizeOf(typeof(gpc_vertex_list)), typeof(gpc_vertex_list));
                var points = new ArrayList();
                for (int j = 0; j < list.num_vertices; j++)
                {
                    var vertex = (gpc_vertex)Marshal.PtrToStructure(list.vertex + j * Marshal.SizeOf(typeof(gpc_vertex)), typeof(gpc_vertex));
                    points.Add(new LatLon(vertex.y, vertex.x));
                }
                result.Add(points);
            }
            return (ArrayList[])result.ToArray(typeof(ArrayList));
        }
    }
}
