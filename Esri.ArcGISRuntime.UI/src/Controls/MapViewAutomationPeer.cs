/*
 * Exposes a map view to UI Automation as a transform provider, mapping move and rotate requests
 * onto the view's pan and rotate interactions. Pan, Rotate and Zoom call BeginInteracting on the
 * base peer before driving the view, while the flick and animated zoom methods do not. Resizing is
 * reported as unsupported.
 */
namespace Esri.ArcGISRuntime.UI.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;
    using Esri.ArcGISRuntime.UI;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class MapViewAutomationPeer : GeoViewAutomationPeer, ITransformProvider
    {
        private MapView _mapView;
        /// <summary>
        /// The null check runs before the base constructor, so a null owner fails with
        /// ArgumentNullException instead of inside the base peer.
        /// </summary>
        public MapViewAutomationPeer(MapView owner) : base(owner ?? throw new ArgumentNullException(nameof(owner)))
        {
            _mapView = owner;
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            // Only the Transform pattern is served by this peer; all other patterns go to the base
            // implementation.
            return patternInterface == PatternInterface.Transform ? (object)this : base.GetPattern(patternInterface);
        }

        protected override string GetClassNameCore()
        {
            return "MapView";
        }

        public void Pan(double deltaX, double deltaY)
        {
            // A zero move is ignored and does not mark the view as interacting.
            if (deltaX != 0d || deltaY != 0d)
            {
                BeginInteracting();
                _mapView.CoreReference.InteractionDrag(deltaX, deltaY);
            }
        }

        public void PanFlick(double deltaX, double deltaY)
        {
            if (deltaX != 0d || deltaY != 0d)
                _mapView.CoreReference.InteractionFlingAnimated(deltaX, deltaY);
        }

        public void Rotate(double angleDegrees, Point centerPoint)
        {
            BeginInteracting();
            // The angle is added to the current rotation, and the centre is converted to
            // draw-surface coordinates.
            _mapView.CoreReference.InteractionRotate(_mapView.CoreReference.Rotation + angleDegrees, _mapView.TransformToDrawSurface(centerPoint));
        }

        public void Zoom(double factor, Point centerPoint)
        {
            // Non-positive factors and a factor of 1 do nothing; otherwise the scale is divided by
            // the factor, so factor 2 at scale 10000 zooms in to 5000.
            if (factor <= 0d || factor == 1.0d)
                return;
            BeginInteracting();
            _mapView.CoreReference.InteractionZoomToScale(_mapView.CoreReference.Scale / factor, _mapView.TransformToDrawSurface(centerPoint));
        }

        public void ZoomOutAnimated(Point centerPoint)
        {
            // The step size comes from the view's current interaction options.
            _mapView.CoreReference.InteractionZoomOutAnimated(_mapView.TransformToDrawSurface(centerPoint), _mapView.CurrentInteractionOptions.ZoomFactor);
        }

        public void ZoomInAnimated(Point centerPoint)
        {
            _mapView.CoreReference.InteractionZoomInAnimated(_mapView.TransformToDrawSurface(centerPoint), _mapView.CurrentInteractionOptions.ZoomFactor);
        }

        bool ITransformProvider.CanMove
        {
            get { return true; }
        }

        /// <summary>
        /// Reported as false, matching Resize, which throws NotSupportedException.
        /// </summary>
        bool ITransformProvider.CanResize
        {
            get { return false; }
        }

        bool ITransformProvider.CanRotate
        {
            get { return true; }
        }

        void ITransformProvider.Move(double x, double y)
        {
            Pan(x, y);
        }

        void ITransformProvider.Resize(double width, double height)
        {
            throw new NotSupportedException();
        }

        void ITransformProvider.Rotate(double degrees)
        {
            // Automation rotation always turns around the centre of the view.
            Rotate(degrees, new Point(_mapView.ActualWidth * 0.5, _mapView.ActualHeight * 0.5));
        }
    }
}
