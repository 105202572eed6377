namespace Esri.ArcGISRuntime.UI
{
    /// <summary>
    /// An element shown over a GeoView that arranges itself from the view's state (viewpoint, size and its
    /// anchor's screen position) whenever the overlays are arranged.
    /// </summary>
    public interface IViewOverlay
    {
        void ArrangeOverlay(ViewOverlayArrangeParameters parameters);
    }
}
