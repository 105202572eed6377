/*
 * Subclass of the ArcGIS MapPoint whose constructors default to WGS84 when no spatial reference is
 * given.
 */
using Esri.ArcGISRuntime.Geometry;

namespace zalnetec.awm.ArcGis.Objects
{
    public class MapPoint : Esri.ArcGISRuntime.Geometry.MapPoint
    {
        public MapPoint(double x, double y) : base(x, y, SpatialReferences.Wgs84) { }
        public MapPoint(double x, double y, SpatialReference spatialReference) : base(x, y, spatialReference) { }
        public MapPoint(double x, double y, double z) : base(x, y, z, SpatialReferences.Wgs84) { }
        public MapPoint(double x, double y, double z, SpatialReference spatialReference) : base(x, y, z, spatialReference) { }
        /// <summary>
        /// Copies only X, Y and Z and labels them WGS84 without projecting, so the source must
        /// already hold WGS84 coordinates.
        /// </summary>
        public MapPoint(Esri.ArcGISRuntime.Geometry.MapPoint mapPoint) : base(mapPoint.X, mapPoint.Y, mapPoint.Z, SpatialReferences.Wgs84) { }
    }
}
