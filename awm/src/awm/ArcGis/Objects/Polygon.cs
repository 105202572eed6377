/*
 * Subclass of the ArcGIS Polygon whose point- and segment-based constructors default to WGS84 when
 * no spatial reference is given.
 */
using Esri.ArcGISRuntime.Geometry;
using System.Collections.Generic;

namespace zalnetec.awm.ArcGis.Objects
{
    public class Polygon : Esri.ArcGISRuntime.Geometry.Polygon
    {
        // Convenience constructors for path only using WGS84
        public Polygon(IEnumerable<MapPoint> part) : base(part, SpatialReferences.Wgs84) { }
        /// <summary>
        /// These overloads take an explicit spatial reference instead of the WGS84 default.
        /// </summary>
        public Polygon(IEnumerable<MapPoint> part, SpatialReference spatialReference) : base(part, spatialReference) { }
        public Polygon(IEnumerable<IEnumerable<MapPoint>> parts) : base(parts, SpatialReferences.Wgs84) { }
        public Polygon(IEnumerable<IEnumerable<MapPoint>> parts, SpatialReference spatialReference) : base(parts, spatialReference) { }
        /// <summary>
        /// Segment overloads build the polygon from segments rather than vertices.
        /// </summary>
        public Polygon(IEnumerable<Segment> part) : base(part, SpatialReferences.Wgs84) { }
        public Polygon(IEnumerable<Segment> part, SpatialReference spatialReference) : base(part, spatialReference) { }
        public Polygon(IEnumerable<IEnumerable<Segment>> parts) : base(parts, SpatialReferences.Wgs84) { }
        public Polygon(IEnumerable<IEnumerable<Segment>> parts, SpatialReference spatialReference) : base(parts, spatialReference) { }
        /// <summary>
        /// Copies the parts as segments and labels the result WGS84 without projecting, so the
        /// source must already be in WGS84.
        /// </summary>
        public Polygon(Esri.ArcGISRuntime.Geometry.Polygon polygon) : base((IEnumerable<IEnumerable<Segment>>)polygon.Parts, SpatialReferences.Wgs84) { }
    }
}
