/*
 * Plain holder of per-request geocoding state: addresses in two forms, origin and destination
 * points, matched feature, file offset, result index, priority and two status flags.
 */
using Zennetia.SyraLor;

namespace NativeInterop
{
    internal class GeocodeContext
    {
        public AddressEx ExtendedAddress;
        public Address Address;
        public LatLon Origin;
        public LatLon Destination;
        internal FeatureInfo Feature;
        public uint FileOffset;
        public int ResultIndex;
        public bool IsResolved;
        public int Priority;
        public bool IsComplete;

        public GeocodeContext()
        {
        }
    }
}
