namespace Esri.ArcGISRuntime.UI.Controls
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Esri.ArcGISRuntime.Geometry;
    using Esri.ArcGISRuntime.Internal;
    using Esri.ArcGISRuntime.Mapping;
    using Esri.ArcGISRuntime.UI;

    internal class MapOverlayPanel : Panel
    {
        #region Fields

        private Viewpoint _viewpoint;

        private SpatialReference _spatialReference;

        // The size of our area.
        private double _width;
        private double _height;

        /// <summary>
        /// Stored but not read in the shown code.
        /// </summary>
        private bool _isWrapAround;

        #endregion

        #region Internal Properties

        internal TransformDelegate TransformMethod { get; set; }

        internal Func<double> GetScaleMethod { get; set; }

        internal Func<Viewpoint> GetViewpointMethod { get; set; }

        #endregion

        #region Overrides

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Coming from zero size means the panel was just laid out again, possibly after
            // re-entering the visual tree, so arrange is forced.
            if (sizeInfo.PreviousSize.Width == 0.0 &&
                sizeInfo.PreviousSize.Height == 0.0)
            {
                // If the panel is re-added to the visual tree, make sure it's in an arrange pass.
                InvalidateArrange();
            }
        }

        public void UpdateOverlays(
            OverlayItemsControl oldMapItems, 
            OverlayItemsControl mapItems)
        {
            if (oldMapItems != null)
            {
                // Detaches the old item source from this panel before the children are replaced.
                oldMapItems.MapLayer = null;
            }

            Children.Clear();

            if (mapItems != null)
            {
                foreach (object o in mapItems.Items)
                {
                    var newOverlay = new OverlayItem(o, mapItems.ItemTemplate, null);
                    Children.Add(newOverlay);
                }

                mapItems.MapLayer = this;
            }
        }

        public void UpdateViewport(SpatialReference spatialReference, double width, double height, bool isWrapAround)
        {
            // Clearing the cached viewpoint makes the next arrange fetch a fresh one.
            _viewpoint = null;
            _width = width;
            _height = height;
            _isWrapAround = isWrapAround;
            _spatialReference = spatialReference;

            InvalidateArrange();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // At design time items have no map positions, so they are laid out left to right,
            // wrapping to a new row when the width runs out.
            if (Internal.DesignTime.IsDesignMode)
            {
                double left = 0; double top = 0; double line = 0; double maxWidth = 0;
                foreach (var child in Children.OfType<FrameworkElement>())
                {
                    // The first item in a row is never wrapped, even if it alone is wider than the
                    // panel.
                    if (left > 0 && (child.DesiredSize.Width + left) > finalSize.Width)
                    {
                        top += line;
                        line = 0;
                        left = 0;
                    }

                    child.Arrange(new Rect(left, top, child.DesiredSize.Width, child.DesiredSize.Height));
                    left = left + child.DesiredSize.Width;
                    maxWidth = Math.Max(maxWidth, left);
                    line = Math.Max(child.DesiredSize.Height, line);
                }
                return new Size(maxWidth, line + top);
            }

            // Without a view size, transform or spatial reference no item can be positioned, so
            // nothing is arranged.
            if (_width == 0.0 ||
                _height == 0.0 ||
                TransformMethod == null ||
                null == _spatialReference)
            {
                return new Size(0, 0);
            }

            // Arrange our custom items
            foreach (var child in Children.OfType<OverlayItem>())
            {
                ArrangeMapOverlayItem(child);
            }

            // Don't use the finalSize, as overlays may extend past our bounds.
            return new Size(_width, _height);
        }

        private void ArrangeMapOverlayItem(OverlayItem child)
        {
            var overlayCtrl = VisualTreeHelper.GetChild(child, 0) as FrameworkElement;
            if (overlayCtrl == null)
            {
                return;
            }

            var projecedAnchor = child.ProjectedAnchorPoint;
            // The projected anchor is cached per item and recomputed only when the view's spatial
            // reference changes.
            if (projecedAnchor == null || _spatialReference != projecedAnchor.SpatialReference)
            {
                // we have changed the spatial reference of map view ( because it should align with 84, e.g. 
                // a map with 2347 should align 84, which make a big different on map - but world scale did 
                // not change this time, so the content will move away), but the child is not changed (project
                // first time or has been dynamic changed, that's why we need keep MapPoint projected first time ). 
                // we should project it again.
                projecedAnchor = overlayCtrl.GetValue(GeoView.ViewOverlayAnchorProperty) as MapPoint;
                if (projecedAnchor?.SpatialReference == null)
                {
                    // set a default spatial reference as it is likely final spatial reference has not been accessed to
                    // by MapView at the moment.
                    projecedAnchor = new MapPoint(0, 0, 0, _spatialReference);
                }
                else if(!projecedAnchor.SpatialReference.IsEqual(_spatialReference))
                {
                    projecedAnchor = (MapPoint)GeometryEngine.Project(projecedAnchor, _spatialReference);
                }

                child.ProjectedAnchorPoint = projecedAnchor;
            }

            LocationVisibility visibility;
            var p = TransformMethod(projecedAnchor, out visibility);

            // we need to update viewpoint for any case to make sure its state can be consistent and correct all the time,
            // e.g. when base layer is being re-created that could lead overlay invisible if we didn't keep record the 
            // current value of up-to-date viewpoint.
            if (overlayCtrl is IViewOverlay)
            {
                // The viewpoint is fetched at most once per viewport update and shared across all
                // items.
                if (_viewpoint == null && GetViewpointMethod != null)
                    _viewpoint = GetViewpointMethod();

                // sometimes it could be null if the map type are changed too quickly, in the transition, we get a null.
                if (_viewpoint != null)
                {
                    // Scale falls back to NaN when no scale getter is set.
                    ViewOverlayArrangeParameters parameters = new ViewOverlayArrangeParameters(_viewpoint, new Size(_width, _height), p, GetScaleMethod ?.Invoke() ?? double.NaN, visibility); 
                    ((IViewOverlay)overlayCtrl).ArrangeOverlay(parameters);
                }
            }

            // Overlays still receive their arrange call above before being collapsed here, so they
            // can track visibility.
            if (double.IsNaN(p.X) || double.IsNaN(p.Y) ||
                visibility == LocationVisibility.OutsideOfViewport)
            {
                child.Visibility = Visibility.Collapsed;
                return;
            }

            child.Visibility = Visibility.Visible;

            var left = p.X;
            // Left alignment places the item to the left of the anchor and Top places it above, so
            // the anchor is its bottom-right corner; Right and Bottom put the corner at the
            // anchor.
            if (overlayCtrl.HorizontalAlignment == HorizontalAlignment.Left)
            {
                left -= child.DesiredSize.Width;
            }
            else if (overlayCtrl.HorizontalAlignment == HorizontalAlignment.Center ||
                overlayCtrl.HorizontalAlignment == HorizontalAlignment.Stretch)
            {
                left -= child.DesiredSize.Width * 0.5;
            }

            var top = p.Y;
            if (overlayCtrl.VerticalAlignment == VerticalAlignment.Top)
            {
                top -= child.DesiredSize.Height;
            }
            else if (overlayCtrl.VerticalAlignment == VerticalAlignment.Center ||
                overlayCtrl.VerticalAlignment == VerticalAlignment.Stretch)
            {
                top -= child.DesiredSize.Height * 0.5;
            }

            child.Arrange(new Rect(new Point(left, top), new Size(child.DesiredSize.Width, child.DesiredSize.Height)));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (var child in Children.OfType<UIElement>())
            {
                // Items are measured unconstrained because overlays may be larger than the panel.
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }

            // Clips to the panel bounds so overlays that extend past the view are cut off.
            Clip = new System.Windows.Media.RectangleGeometry { Rect = new Rect(0, 0, availableSize.Width, availableSize.Height) };

            return base.MeasureOverride(availableSize);
        }

        #endregion

        internal delegate Point TransformDelegate(MapPoint p, out LocationVisibility visibility);
    }
}
