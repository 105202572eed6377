/*
 * Subclass of the ArcGIS Envelope whose coordinate constructors default to WGS84 and whose
 * GetCenter returns this project's MapPoint type.
 */
using Esri.ArcGISRuntime.Geometry;

namespace zalnetec.awm.ArcGis.Objects
{
    public class Envelope : Esri.ArcGISRuntime.Geometry.Envelope
    {
        /// <summary>
        /// The point-pair and centre-based overloads add no WGS84 default and pass their points
        /// straight to the base constructor.
        /// </summary>
        public Envelope(MapPoint point1, MapPoint point2) : base(point1, point2) { }
        // Convenience constructors for points only using WGS84
        public Envelope(double x1, double y1, double x2, double y2) : base(x1, y1, x2, y2, SpatialReferences.Wgs84) { }
        public Envelope(double x1, double y1, double x2, double y2, SpatialReference spatialReference) : base(x1, y1, x2, y2, spatialReference) { }
        public Envelope(double xMin, double yMin, double xMax, double yMax, double zMin, double zMax) : base(xMin, yMin, xMax, yMax, zMin, zMax, SpatialReferences.Wgs84) { }
        public Envelope(double xMin, double yMin, double xMax, double yMax, double zMin, double zMax, SpatialReference spatialReference) : base(xMin, yMin, xMax, yMax, zMin, zMax, spatialReference) { }
        public Envelope(MapPoint center, double width, double height) : base(center, width, height) { }
        public Envelope(MapPoint center, double width, double height, double depth) : base(center, width, height, depth) { }

        /// <summary>
        /// Wraps the base centre so callers get this project's MapPoint type; a centre in another
        /// spatial reference is projected to WGS84 first.
        /// </summary>
        public MapPoint GetCenter()
        {
            // Declared without override, so code holding the base Envelope type still calls the
            // base method.
            var center = base.GetCenter();
            if (center.SpatialReference != null && !center.SpatialReference.Equals(SpatialReferences.Wgs84))
                center = (Esri.ArcGISRuntime.Geometry.MapPoint)GeometryEngine.Project(center, SpatialReferences.Wgs84);
            // The MapPoint copy constructor labels its result WGS84 without projecting, which is
            // why the centre is projected first; a centre with no spatial reference is passed
            // through as is.
            return new MapPoint(center);
        }
    }
}
