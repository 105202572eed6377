// Stand-in for the ArcGIS Runtime core (RuntimeCoreNet.GeneratedWrappers): the core map and scene views.
// They keep the view state (size, viewpoint, overlays) and convert between screen and map; drawing does nothing.
using System;
using System.Linq;
using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI;

namespace RuntimeCoreNet.GeneratedWrappers
{
    public abstract class CoreGeoView : CoreObject
    {
        private ICoreCallback_GeoView_DrawStatusChanged _drawStatusChanged;
        private ICoreCallback_GeoView_LayerViewStateChanged _layerViewStateChanged;
        private ICoreCallback_GeoView_NavigationChanged _navigationChanged;
        private ICoreCallback_GeoView_SpatialReferenceChanged _spatialReferenceChanged;
        private ICoreCallback_GeoView_ViewpointChanged _viewpointChanged;
        private ICoreCallback_GeoView_AttributionChanged _attributionChanged;
        private ICoreCallback_GeoView_TimeExtentChanged _timeExtentChanged;
        private TimeExtent _timeExtent;

        protected CoreGeoView(int width, int height, float screenScale)
        {
            Width = width;
            Height = height;
            ScreenScale = screenScale;
        }

        /// <summary>No native view stands behind this one.</summary>
        public IntPtr Handle => IntPtr.Zero;

        /// <summary>Size in physical pixels.</summary>
        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>Physical pixels per device independent pixel.</summary>
        protected float ScreenScale { get; private set; }

        protected double WidthDip => Width / ScreenScale;

        protected double HeightDip => Height / ScreenScale;

        public void SetDrawStatusChangedCallback(ICoreCallback_GeoView_DrawStatusChanged callback) => _drawStatusChanged = callback;
        public void SetLayerViewStateChangedCallback(ICoreCallback_GeoView_LayerViewStateChanged callback) => _layerViewStateChanged = callback;
        public void SetNavigationChangedCallback(ICoreCallback_GeoView_NavigationChanged callback) => _navigationChanged = callback;
        public void SetSpatialReferenceChangedCallback(ICoreCallback_GeoView_SpatialReferenceChanged callback) => _spatialReferenceChanged = callback;
        public void SetViewpointChangedCallback(ICoreCallback_GeoView_ViewpointChanged callback) => _viewpointChanged = callback;
        public void SetAttributionChangedCallback(ICoreCallback_GeoView_AttributionChanged callback) => _attributionChanged = callback;
        public void SetTimeExtentChangedCallback(ICoreCallback_GeoView_TimeExtentChanged callback) => _timeExtentChanged = callback;

        public GraphicsOverlayCollection GraphicsOverlays { get; set; } = new GraphicsOverlayCollection();

        public CoreSelectionProperties SelectionProperties { get; set; } = new CoreSelectionProperties();

        public CoreViewLabelProperties Labeling { get; set; } = new CoreViewLabelProperties();

        public GraphicsOverlay SketchOverlay { get; set; }

        public TimeExtent TimeExtent
        {
            get => _timeExtent;
            set
            {
                _timeExtent = value;
                _timeExtentChanged?.TimeExtentChanged();
            }
        }

        public abstract SpatialReference SpatialReference { get; }

        public string AttributionText => string.Empty;

        /// <summary>Nothing is drawn, so drawing is always complete.</summary>
        public CoreDrawStatus DrawStatus => CoreDrawStatus.Completed;

        public bool IsNavigating => false;

        public bool IsInteracting { get; set; }

        public virtual bool IsWrapAroundEnabled => false;

        public void SetPulseRate(uint rate) { }

        public void Pulse() { }

        public void Resume(CoreDevice device) { }

        public void HasValidSize() { }

        public void SetScreenScale(float scale)
        {
            ScreenScale = scale;
        }

        public void Resize(int width, int height)
        {
            Width = width;
            Height = height;
            NotifyViewpointChanged();
        }

        public virtual Viewpoint GetCurrentViewpoint(ViewpointType viewpointType) => null;

        public abstract void SetViewpoint(Viewpoint viewpoint);

        public CoreTask SetViewpointAsync(Viewpoint viewpoint) => SetViewpointAsync(viewpoint, 0f);

        public CoreTask SetViewpointAsync(Viewpoint viewpoint, float durationSeconds)
        {
            SetViewpoint(viewpoint);
            return CoreTask.FromResult(true);
        }

        public CoreTask SetBookmarkAsync(Bookmark bookmark) => SetViewpointAsync(bookmark.Viewpoint);

        public CoreLayerViewState GetLayerViewState(CoreLayer layer)
        {
            var managed = Layers().FirstOrDefault(l => l.CoreLayer.InstanceId == layer.InstanceId);
            if (managed == null)
                throw new ArgumentException("The layer is not in the view.");
            return new CoreLayerViewState(managed.IsVisible ? LayerViewStatus.Active : LayerViewStatus.NotVisible, null);
        }

        /// <summary>The layers of the view's map or scene.</summary>
        protected abstract System.Collections.Generic.IEnumerable<Layer> Layers();

        // Identify asks the renderer what it drew at a screen point; nothing is drawn here, so nothing is found.
        public CoreTask IdentifyGraphicsOverlay(GraphicsOverlay overlay, CoreCoordinate2D screenPoint, double tolerance, bool returnPopupsOnly) =>
            IdentifyGraphicsOverlay(overlay, screenPoint, tolerance, returnPopupsOnly, int.MaxValue);

        public CoreTask IdentifyGraphicsOverlay(GraphicsOverlay overlay, CoreCoordinate2D screenPoint, double tolerance, bool returnPopupsOnly, int maximumResults)
        {
            if (!GraphicsOverlays.Contains(overlay))
                return CoreTask.FromException(new ArgumentException("The graphics overlay is not in the view."));
            return CoreTask.FromResult(new CoreIdentifyGraphicsOverlayResult(new IdentifyGraphicsOverlayResult(overlay, new Graphic[0])));
        }

        public CoreTask IdentifyGraphicsOverlays(CoreCoordinate2D screenPoint, double tolerance, bool returnPopupsOnly) =>
            IdentifyGraphicsOverlays(screenPoint, tolerance, returnPopupsOnly, int.MaxValue);

        public CoreTask IdentifyGraphicsOverlays(CoreCoordinate2D screenPoint, double tolerance, bool returnPopupsOnly, int maximumResults) =>
            CoreTask.FromResult(new CoreArray(new object[0]));

        public CoreTask IdentifyLayer(CoreLayer layer, CoreCoordinate2D screenPoint, double tolerance, bool returnPopupsOnly) =>
            IdentifyLayer(layer, screenPoint, tolerance, returnPopupsOnly, int.MaxValue);

        public CoreTask IdentifyLayer(CoreLayer layer, CoreCoordinate2D screenPoint, double tolerance, bool returnPopupsOnly, int maximumResults)
        {
            var managed = Layers().FirstOrDefault(l => l.CoreLayer.InstanceId == layer.InstanceId);
            if (managed == null)
                return CoreTask.FromException(new ArgumentException("The layer is not in the view."));
            return CoreTask.FromResult(new CoreIdentifyLayerResult(new IdentifyLayerResult()));
        }

        public CoreTask IdentifyLayers(CoreCoordinate2D screenPoint, double tolerance, bool returnPopupsOnly) =>
            IdentifyLayers(screenPoint, tolerance, returnPopupsOnly, int.MaxValue);

        public CoreTask IdentifyLayers(CoreCoordinate2D screenPoint, double tolerance, bool returnPopupsOnly, int maximumResults) =>
            CoreTask.FromResult(new CoreArray(new object[0]));

        /// <summary>An image of the view: the view's size in pixels, blank because nothing is drawn.</summary>
        public CoreTask ExportImageAsync()
        {
            var width = Math.Max(1, Width);
            var height = Math.Max(1, Height);
            return CoreTask.FromResult(new CoreImage(width, height, new byte[width * height * 4]));
        }

        protected void NotifyViewpointChanged() => _viewpointChanged?.ViewpointChanged();

        protected void NotifySpatialReferenceChanged() => _spatialReferenceChanged?.SpatialReferenceChanged();
    }

    /// <summary>
    /// The core of a map view. The view shows the map around a center point at a scale (1 : scale on a 96 dpi screen)
    /// and a rotation (degrees, counter-clockwise); screen and map positions convert through that state.
    /// </summary>
    public sealed class CoreMapView : CoreGeoView
    {
        private const double MetersPerDip = 0.0254 / 96.0;
        private ICoreCallback_MapView_ScaleChanged _scaleChanged;
        private ICoreCallback_MapView_RotationChanged _rotationChanged;
        private Map _map;
        private SpatialReference _spatialReference;
        private MapPoint _center;
        private double _scale = 50000;
        private double _rotation;
        private Viewpoint _pendingViewpoint;

        public CoreMapView(int width, int height, float screenScale, CorePulseThread pulseThread) : base(width, height, screenScale)
        {
        }

        public void SetScaleChangedCallback(ICoreCallback_MapView_ScaleChanged callback) => _scaleChanged = callback;

        public void SetRotationChangedCallback(ICoreCallback_MapView_RotationChanged callback) => _rotationChanged = callback;

        public Map Map
        {
            get => _map;
            set
            {
                if (_map != null)
                    _map.SpatialReferenceChanged -= Map_SpatialReferenceChanged;
                _map = value;
                if (_map != null)
                {
                    _map.SpatialReferenceChanged += Map_SpatialReferenceChanged;
                    _map.LoadAsync();
                }
                Map_SpatialReferenceChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>The view takes the map's spatial reference; a viewpoint asked for before it was known is applied then.</summary>
        private void Map_SpatialReferenceChanged(object sender, EventArgs e)
        {
            var spatialReference = _map?.SpatialReference;
            if (Equals(spatialReference, _spatialReference))
                return;
            _spatialReference = spatialReference;
            _center = null;
            NotifySpatialReferenceChanged();
            var viewpoint = _pendingViewpoint;
            if (viewpoint != null && spatialReference != null)
                SetViewpoint(viewpoint);
        }

        public override SpatialReference SpatialReference => _spatialReference;

        public double Scale => _scale;

        public double Rotation => _rotation;

        /// <summary>Map units per device independent pixel at the current scale.</summary>
        public double UnitsPerDIP => _spatialReference == null ? double.NaN : _scale * MetersPerDip / _spatialReference.MetersPerUnit;

        public WrapAroundMode WrapAroundMode { get; set; } = WrapAroundMode.EnabledWhenSupported;

        public CoreLocationDisplay LocationDisplay { get; } = new CoreLocationDisplay();

        public CoreBackgroundGrid BackgroundGrid { get; set; }

        public Grid Grid { get; set; }

        public CoreInsets ViewInsets { get; set; }

        public bool MagnifierEnabled { get; set; }

        public bool AllowMagnifierToPanMap { get; set; }

        public void SetMagnifierImages(CoreImage mask, CoreImage image, int width, int height) { }

        public void ShowMagnifierWithOffsetAt(CoreCoordinate2D screenPoint) { }

        public void HideMagnifier() { }

        public void StopAnimations() { }

        protected override System.Collections.Generic.IEnumerable<Layer> Layers() => _map?.AllLayers ?? Enumerable.Empty<Layer>();

        #region screen <-> map

        public CorePoint ScreenToLocation(CoreCoordinate2D screenPoint)
        {
            if (_center == null)
                return null;
            var unitsPerDip = UnitsPerDIP;
            var dx = (screenPoint.X - WidthDip / 2) * unitsPerDip;
            var dy = (HeightDip / 2 - screenPoint.Y) * unitsPerDip;
            var rotationRadians = _rotation * Math.PI / 180;
            return new CorePoint(_center.X + dx * Math.Cos(rotationRadians) - dy * Math.Sin(rotationRadians), _center.Y + dx * Math.Sin(rotationRadians) + dy * Math.Cos(rotationRadians), double.NaN) { SpatialReference = _spatialReference };
        }

        public CoreCoordinate2D LocationToScreen(CorePoint location)
        {
            if (_center == null)
                return new CoreCoordinate2D { X = double.NaN, Y = double.NaN };
            var point = ToViewSpatialReference(MapPoint.CreateFromCore(location));
            var unitsPerDip = UnitsPerDIP;
            var rotationRadians = -_rotation * Math.PI / 180;
            var dx = point.X - _center.X;
            var dy = point.Y - _center.Y;
            return new CoreCoordinate2D
            {
                X = WidthDip / 2 + (dx * Math.Cos(rotationRadians) - dy * Math.Sin(rotationRadians)) / unitsPerDip,
                Y = HeightDip / 2 - (dx * Math.Sin(rotationRadians) + dy * Math.Cos(rotationRadians)) / unitsPerDip,
            };
        }

        /// <summary>The outline of the view on the map.</summary>
        public Polygon VisibleArea
        {
            get
            {
                if (_center == null)
                    return null;
                var corners = new[] { (0.0, HeightDip), (0.0, 0.0), (WidthDip, 0.0), (WidthDip, HeightDip) }
                    .Select(c => MapPoint.CreateFromCore(ScreenToLocation(new CoreCoordinate2D { X = c.Item1, Y = c.Item2 })));
                return new Polygon(corners, _spatialReference);
            }
        }

        private MapPoint ToViewSpatialReference(MapPoint point)
        {
            if (point.SpatialReference == null || _spatialReference == null || point.SpatialReference.IsEqual(_spatialReference))
                return point;
            return (MapPoint)GeometryEngine.Project(point, _spatialReference);
        }

        #endregion

        #region viewpoint

        public override Viewpoint GetCurrentViewpoint(ViewpointType viewpointType)
        {
            if (_center == null)
                return null;
            return viewpointType == ViewpointType.BoundingGeometry
                ? new Viewpoint(VisibleArea.Extent, _rotation)
                : new Viewpoint(_center, _scale, _rotation);
        }

        /// <summary>
        /// A center point keeps the viewpoint's scale; any other geometry is fitted into the view. Before the map's
        /// spatial reference is known the viewpoint waits.
        /// </summary>
        public override void SetViewpoint(Viewpoint viewpoint)
        {
            if (_spatialReference == null)
            {
                _pendingViewpoint = viewpoint;
                return;
            }
            _pendingViewpoint = null;
            var target = viewpoint.TargetGeometry;
            if (target is MapPoint center)
                Apply(ToViewSpatialReference(center), double.IsNaN(viewpoint.TargetScale) || viewpoint.TargetScale <= 0 ? _scale : viewpoint.TargetScale, viewpoint.Rotation);
            else
                Fit(target, 0, viewpoint.Rotation);
        }

        private void Fit(Esri.ArcGISRuntime.Geometry.Geometry geometry, double padding, double rotation)
        {
            var extent = (geometry.SpatialReference == null ? geometry : GeometryEngine.Project(geometry, _spatialReference)).Extent;
            var width = Math.Max(1, WidthDip - 2 * padding);
            var height = Math.Max(1, HeightDip - 2 * padding);
            var unitsPerDip = Math.Max(extent.Width / width, extent.Height / height);
            var scale = unitsPerDip > 0 ? unitsPerDip * _spatialReference.MetersPerUnit / MetersPerDip : _scale;
            Apply(extent.GetCenter(), scale, rotation);
        }

        private void Apply(MapPoint center, double scale, double rotation)
        {
            var scaleChanged = scale != _scale;
            var rotationChanged = !double.IsNaN(rotation) && rotation != _rotation;
            _center = new MapPoint(center.X, center.Y, _spatialReference);
            _scale = scale;
            if (!double.IsNaN(rotation))
                _rotation = ((rotation % 360) + 360) % 360;
            NotifyViewpointChanged();
            if (scaleChanged)
                _scaleChanged?.ScaleChanged();
            if (rotationChanged)
                _rotationChanged?.RotationChanged();
        }

        private CoreTask Done(Action action)
        {
            if (_spatialReference == null)
                return CoreTask.FromResult(false);
            action();
            return CoreTask.FromResult(true);
        }

        public CoreTask SetViewpointAsync(Viewpoint viewpoint, float durationSeconds, AnimationCurve animationCurve) => SetViewpointAsync(viewpoint, durationSeconds);

        public CoreTask SetViewpointCenterAsync(CorePoint center) => Done(() => Apply(ToViewSpatialReference(MapPoint.CreateFromCore(center)), _scale, double.NaN));

        public CoreTask SetViewpointCenterAsync(CorePoint center, double scale) => Done(() => Apply(ToViewSpatialReference(MapPoint.CreateFromCore(center)), scale, double.NaN));

        public CoreTask SetViewpointScaleAsync(double scale) => Done(() => Apply(_center ?? new MapPoint(0, 0, _spatialReference), scale, double.NaN));

        public CoreTask SetViewpointRotationAsync(double angleDegrees) => Done(() => Apply(_center ?? new MapPoint(0, 0, _spatialReference), _scale, angleDegrees));

        public CoreTask SetViewpointGeometryAsync(Esri.ArcGISRuntime.Geometry.Geometry boundingGeometry) => SetViewpointGeometryAsync(boundingGeometry, 0);

        public CoreTask SetViewpointGeometryAsync(Esri.ArcGISRuntime.Geometry.Geometry boundingGeometry, double padding) => Done(() => Fit(boundingGeometry, padding, double.NaN));

        #endregion

        #region interaction

        /// <summary>Moves the map content by the given screen distance.</summary>
        public void InteractionDrag(double translateX, double translateY)
        {
            if (_center == null)
                return;
            var here = ScreenToLocation(new CoreCoordinate2D { X = WidthDip / 2 - translateX, Y = HeightDip / 2 - translateY });
            Apply(MapPoint.CreateFromCore(here), _scale, double.NaN);
        }

        public void InteractionFlingAnimated(double translateX, double translateY) => InteractionDrag(translateX, translateY);

        /// <summary>Changes the scale while the map position under the screen point stays where it is.</summary>
        public void InteractionZoomToScale(double scale, CoreCoordinate2D screenPoint)
        {
            if (_center == null || scale <= 0)
                return;
            var anchor = ScreenToLocation(screenPoint);
            var factor = scale / _scale;
            Apply(new MapPoint(anchor.X + (_center.X - anchor.X) * factor, anchor.Y + (_center.Y - anchor.Y) * factor, _spatialReference), scale, double.NaN);
        }

        public void InteractionZoomInAnimated(CoreCoordinate2D screenPoint, double factor) => InteractionZoomToScale(_scale / factor, screenPoint);

        public void InteractionZoomOutAnimated(CoreCoordinate2D screenPoint, double factor) => InteractionZoomToScale(_scale * factor, screenPoint);

        public void InteractionRotate(double angleDegrees, CoreCoordinate2D screenPoint)
        {
            if (_center == null)
                return;
            var anchor = ScreenToLocation(screenPoint);
            Apply(_center, _scale, angleDegrees);
            var moved = ScreenToLocation(screenPoint);
            Apply(new MapPoint(_center.X + anchor.X - moved.X, _center.Y + anchor.Y - moved.Y, _spatialReference), _scale, double.NaN);
        }

        #endregion
    }

    /// <summary>The core of a scene view: it keeps the camera and the scene settings; nothing is drawn or navigated.</summary>
    public sealed class CoreSceneView : CoreGeoView
    {
        private Scene _scene;
        private CoreCamera _camera = new CoreCamera(new CorePoint(0, 0, 20000000) { SpatialReference = SpatialReferences.Wgs84 }, 0, 0, 0);

        public CoreSceneView(int width, int height, float screenScale, CorePulseThread pulseThread) : base(width, height, screenScale)
        {
        }

        public Scene Scene
        {
            get => _scene;
            set
            {
                _scene = value;
                _scene?.LoadAsync();
                NotifySpatialReferenceChanged();
            }
        }

        public override SpatialReference SpatialReference => _scene == null ? null : SpatialReferences.Wgs84;

        protected override System.Collections.Generic.IEnumerable<Layer> Layers() => _scene?.AllLayers ?? Enumerable.Empty<Layer>();

        public Esri.ArcGISRuntime.UI.GeoAnalysis.AnalysisOverlayCollection AnalysisOverlays { get; set; }
        public ImageOverlayCollection ImageOverlays { get; set; } = new ImageOverlayCollection();
        public CameraController CameraController { get; set; } = new GlobeCameraController();
        public AtmosphereEffect AtmosphereEffect { get; set; } = AtmosphereEffect.HorizonOnly;
        public LightingMode SunLighting { get; set; } = LightingMode.NoLight;
        public CoreDateTime SunTime { get; set; } = new CoreDateTime(new DateTimeOffset(2000, 9, 22, 12, 0, 0, TimeSpan.Zero));
        public CoreColor AmbientLightColor { get; set; } = new CoreColor { A = 255, R = 220, G = 220, B = 220 };
        public CoreSpaceEffect SpaceEffect { get; set; }
        public double FieldOfView { get; private set; } = 60;
        public double FieldOfViewDistortionRatio { get; private set; } = 1;

        public void SetFieldOfView(double angle) => FieldOfView = angle;

        public void SetFieldOfViewAndDistortionRatio(double angle, double distortionRatio)
        {
            FieldOfView = angle;
            FieldOfViewDistortionRatio = distortionRatio;
        }

        /// <summary>The horizontal field of view of a pinhole camera: 2 atan(image width / (2 focal length)).</summary>
        public void SetFieldOfViewFromLensIntrinsics(float xFocalLength, float yFocalLength, float xPrincipal, float yPrincipal, float xImageSize, float yImageSize, DeviceOrientation deviceOrientation)
        {
            FieldOfView = 2 * Math.Atan(xImageSize / (2 * xFocalLength)) * 180 / Math.PI;
            FieldOfViewDistortionRatio = yFocalLength / xFocalLength;
        }

        public CoreCamera GetCurrentViewpointCamera() => _camera.RotateTo(_camera.Heading, _camera.Pitch, _camera.Roll);

        public void SetViewpointCamera(CoreCamera camera)
        {
            _camera = camera.RotateTo(camera.Heading, camera.Pitch, camera.Roll);
            NotifyViewpointChanged();
        }

        public CoreTask SetViewpointCameraAsync(CoreCamera camera) => SetViewpointCameraAsync(camera, 0f);

        public CoreTask SetViewpointCameraAsync(CoreCamera camera, float durationSeconds)
        {
            SetViewpointCamera(camera);
            return CoreTask.FromResult(true);
        }

        /// <summary>A scene is placed by its camera (<see cref="SetViewpointCamera"/>); a map viewpoint does not move it.</summary>
        public override void SetViewpoint(Viewpoint viewpoint) { }

        // Surface positions need a rendered terrain: without a renderer no screen point hits the surface.
        public CorePoint ScreenToBaseSurface(CoreCoordinate2D screenPoint) => null;

        public CoreTask ScreenToLocationAsync(CoreCoordinate2D screenPoint) => CoreTask.FromResult(null);

        public CoreLocationToScreenResult LocationToScreen(CorePoint location) => null;

        public void InteractionZoomInAnimated(CoreCoordinate2D screenPoint, double factor) { }
        public void InteractionZoomOutAnimated(CoreCoordinate2D screenPoint, double factor) { }
        public void InteractionSetOrigin(CoreCoordinate2D screenPoint) { }
        public void InteractionUpdateZoomToOrigin(double factor) { }
        public void InteractionUpdatePanOrigin(double translateX, double translateY) { }
        public void InteractionUpdateRotateAroundOrigin(double heading, double pitch) { }
        public void InteractionUpdateHeadingAndPitch(double heading, double pitch) { }
        public void InteractionCancelFlick() { }
        public void InteractionActivateFlick() { }
    }
}
