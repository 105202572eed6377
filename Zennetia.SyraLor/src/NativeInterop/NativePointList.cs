using System.Runtime.InteropServices;
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
    /// <summary>
    /// Default sequential layout keeps the native alignment of the pointer after the count,
    /// matching the native num_points and points fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativePointList
    {
        [CustomNativeName("num_points")]
        internal int PointCount;
        [CustomNativeName("points")]
        internal unsafe NativePoint* Points;
    }
}
