using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI.Controls;
using System;

namespace zalnetec.awm.ArcGis
{
    /// <summary>
    /// Reads the current view of a map view: centre in WGS84, scale and the scale as a Google Maps
    /// zoom level (0 = whole world, 20 = closest).
    /// </summary>
    public static class MapViewExtensions
    {
        /// <summary>
        /// Scale of Google Maps zoom level 0 (at 96 dpi); each further level halves it.
        /// </summary>
        private const double GoogleMapsZoomZeroScale = 591657527.591555;

        /// <summary>
        /// Closest Google Maps zoom level.
        /// </summary>
        private const int MaxGoogleMapsZoom = 20;

        /// <summary>
        /// Centre of the current view in WGS84 (X = longitude, Y = latitude).
        /// </summary>
        public static MapPoint GetCenter(this MapView mapView)
        {
            var viewpoint = mapView.GetCurrentViewpoint(ViewpointType.CenterAndScale);
            var center = viewpoint?.TargetGeometry as MapPoint ?? viewpoint?.TargetGeometry?.Extent.GetCenter();
            if (center == null)
                return null;
            return (MapPoint)GeometryEngine.Project(center, SpatialReferences.Wgs84);
        }

        /// <summary>
        /// Scale of the current view (e.g. 5000 for 1:5000).
        /// </summary>
        public static int GetScale(this MapView mapView)
        {
            return (int)Math.Round(mapView.MapScale);
        }

        /// <summary>
        /// Google Maps zoom level that matches the current scale: 0 (whole world) to 20 (closest).
        /// </summary>
        public static int GetScaleAsGoogleMapsZoom(this MapView mapView)
        {
            var scale = mapView.MapScale;
            if (double.IsNaN(scale) || scale <= 0)
                return 0;
            var zoom = (int)Math.Round(Math.Log(GoogleMapsZoomZeroScale / scale, 2));
            return Math.Max(0, Math.Min(MaxGoogleMapsZoom, zoom));
        }

        /// <summary>
        /// Google Maps zoom level counted from the closest level: 0 is the closest view, higher
        /// values mean a view further out.
        /// </summary>
        public static int GetScaleAsInvertedGoogleMapsZoom(this MapView mapView)
        {
            return MaxGoogleMapsZoom - mapView.GetScaleAsGoogleMapsZoom();
        }
    }
}
