using System.Runtime.InteropServices;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Repositories;

namespace NativeInterop
{
    /// <summary>
    /// Cdecl callback that takes a native table query pointer and a location. The maximum distance
    /// in meters is passed by reference, so the callee can change the caller's value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate void NearestCallback(NativeTableQuery* query, LatLon location, ref double maxDistanceMeters);
}
