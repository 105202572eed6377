using System.Windows;

namespace Esri.ArcGISRuntime.UI
{
    /// <summary>
    /// Parameters passed into an ArrangeOverride implementation by a MapView to determine
    /// how to arrange overlays within the MapView using the current MapView viewpoint. 
    /// </summary>
    public class ViewOverlayArrangeParameters
    {
        internal ViewOverlayArrangeParameters(Mapping.Viewpoint extent, Size size, Point anchor, double scale, LocationVisibility visibility)
        {
            this.Viewpoint = extent;
            this.ViewportSize = size;
            this.OverlayAnchor = anchor;
            this.Visibility = visibility;
            this.Scale = scale;
        }

        /// <summary>
        /// Gets the Viewpoint associated with the current MapView.
        /// </summary>
        public Mapping.Viewpoint Viewpoint { get; private set; }

        /// <summary>
        /// Gets the ViewportSize of the current MapView.
        /// </summary>
        public Size ViewportSize { get; private set; }

        /// <summary>
        /// Gets the OverlayAnchor point to arrange the Overlay at by default. This is
        /// the associated Map location.
        /// </summary>
        public Point OverlayAnchor { get; private set; }

        /// <summary>
        /// Gets the current Scale of the MapView.
        /// </summary>
        public double Scale { get; private set; }

        /// <summary>
        /// Gets the DisplayLocationVisibility indicating to hide or show the Overlay. If not Visible,
        /// then the Overlay will not be added to the scene.
        /// </summary>
        public LocationVisibility Visibility { get; private set; }
    }
}
