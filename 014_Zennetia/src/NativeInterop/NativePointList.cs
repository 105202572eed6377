using System.Runtime.InteropServices;
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
    /// <summary>
    /// Pack 1 removes padding, so the count is followed directly by the pointer, matching the
    /// native num_points and points fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NativePointList
    {
        [CustomNativeName("num_points")]
        internal int PointCount;
        [CustomNativeName("points")]
        internal unsafe NativePoint* Points;
    }
}
