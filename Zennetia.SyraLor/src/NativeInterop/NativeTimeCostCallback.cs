using Zennetia.SyraLor;

namespace NativeInterop
{
    /// <summary>
    /// Callback returning an int for a constraint's start and end locations, a link id, a 64-bit
    /// time and a time zone.
    /// </summary>
    internal delegate int NativeTimeCostCallback(LatLon constraintStart, LatLon constraintEnd, ulong linkId, ulong time, Zennetia.SyraLor.TimeZone timezone);
}
