/*
 * Presents a ramp-end record as a point map feature at its Intersection. The WKT, the distance
 * measure and the native conversion all use that one location, and none of them reads
 * RampEndLocations.
 */
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    [Unobfuscated]
    class RampEnds : GISObject, IMapFeature
    {
        public LatLon Intersection {get; private set;}
        
        public LatLon[] RampEndLocations {get; private set;}

        public override FeatureType FeatureType
        {
            get
            {
                return SyraLor.FeatureType.Point;
            }
        }
        
        public override string WKT
        {
            get
            {
                // Intersection.WKT supplies the coordinate text, which is wrapped as a POINT.
                return "POINT(" + Intersection.WKT + ")";
            }
        }
        
        public override double DistanceTo(LatLon location, DistanceUnit units)
        {
            return Intersection.DistanceTo(location, units);
        }

        internal override unsafe GBMarshalHelper.NativeFeature* ToNative(System.IntPtr alloc)
        {
            return ToNativeFeature(alloc, new System.IntPtr(new Geometry.LineString(Intersection).ToNative(alloc)));
        }
    }
}
