/*
 * Accepts a relative query only when its outer part names at least one POI type, and runs it with
 * a LocalRelativePoiSearchOperation.
 */
using System;
using Zennetia.SyraLor.Geocoding;

namespace NativeInterop
{
    // identifies relative searches with a POI involved
    internal class LocalRelativePoiSource : RelativeSource
    {
        public LocalRelativePoiSource() : base() { }
        public override LocationSearchOperation CreateSearchOperation(LocationSearchBaseArgs args)
        {
            return new LocalRelativePoiSearchOperation(args as LocationSearchArgs);
        }
        public override bool IsValidOuterQuery(string outerQuery, RelativeSource.RelativeQueryType relativeType, LocationSearchBaseArgs args)
        {
            // Looks up types with no type filter. The operation later repeats the lookup with the
            // args' PoiTypes.
            return PoiLookup.FindPoiTypes(outerQuery, null, false).Length > 0;
        }
        public override String Name { get { return "LocalRelativePOI"; } }
    }
}
