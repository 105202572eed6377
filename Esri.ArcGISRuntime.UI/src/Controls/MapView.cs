using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Internal;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI;
using RuntimeCoreNet.GeneratedWrappers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Markup;
using Color = System.Drawing.Color;
using Geometry = Esri.ArcGISRuntime.Geometry.Geometry;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Esri.ArcGISRuntime.UI.Controls
{
    /// <summary>
    /// Represents a view of a map.
    /// </summary>
    [TemplatePart(Name = "ZoomBox", Type = typeof(FrameworkElement))]
    [ContentProperty("Map")]
    public class MapView : GeoView, ICoreCallback_MapView_RotationChanged, ICoreCallback_MapView_ScaleChanged, IMapView, IGeoView, IMapViewWPF
    {
        #region Template Parts
        private FrameworkElement _zoomBoxPart;
        #endregion

        #region Free methods

        /// <summary>
        /// Called when the template is applied to a new instance of this control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            _zoomBoxPart = GetTemplateChild("ZoomBox") as System.Windows.Shapes.Rectangle;
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Gets the UI automation peer for this object (WPF only).
        /// </summary>
        /// <returns>The UI automation for this object.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new MapViewAutomationPeer(this);
        }

        #endregion

        void ICoreCallback_MapView_RotationChanged.RotationChanged()
        {
            OnPropertyChanged("MapRotation");
        }

        void ICoreCallback_MapView_ScaleChanged.ScaleChanged()
        {
            OnPropertyChanged(nameof(MapScale));
            OnPropertyChanged(nameof(UnitsPerPixel));
        }

        #region private members

        internal CoreMapView CoreReference => (CoreMapView)CoreGeoView;

        private static CoreMapView CreateCoreMapView()
        {
            const int initialWidth = 1; // track default size of MapView
            const int inititialHeight = 1;

            // The core view starts at 1x1 and is resized when layout runs. The DPI scale is
            // relative to the 96 dpi baseline, so 144 dpi gives 1.5.
            var initialDpiScale = GetInitialDpi() / 96f;
            var pulseThread = Switches.DisableSecondaryUIThread ? CorePulseThread.Off : CorePulseThread.On;
            return new CoreMapView(initialWidth, inititialHeight, initialDpiScale, pulseThread);
        }

        private double _totalRotation;
        private const double ROTATIONTHRESHOLD = 5; // only adjust the view once we exceed this threshold

        // when scaling a map (i.e. pinching) simple motions will cause very large rotations. To dampen that effect
        // when scaling the threshold is different.
        private const double RESETROTATIONTHRESHOLD = 7.5;
        private const double SCALEROTATIONTHRESHOLD = 1.1;
        private double _totalScale = 1; // track the changes in scale.
        private bool _hasExceededRotationThreshold, _hasExceededScaleThreshold;
        private bool _isMagnifierVisible, _isDraggingZoomBox;
        internal MapViewInteractionOptions CurrentInteractionOptions { get; set; } = new MapViewInteractionOptions();

        #endregion

        #region Constructor
        /// <summary>Constructor</summary>
        public MapView()
          : base(CreateCoreMapView())
        {
            Initialize();
        }
        #endregion

        #region Initialization
        private void Initialize()
        {
            InitializeMagnifier();
            BackgroundGrid = new BackgroundGrid(Color.FromArgb(255, 192, 192, 192), Color.FromArgb(255, 0, 0, 0), 0.1f, 12f);
            // LocationDisplay wraps the core's own instance. The property-changed check below
            // rejects any other value, which makes this the only value accepted.
            SetValue(LocationDisplayProperty, LocationDisplay.CreateFromCore(CoreReference.LocationDisplay));
            CoreReference.SetScaleChangedCallback(this);
            CoreReference.SetRotationChangedCallback(this);
            SketchOverlay = new GraphicsOverlay();
            SketchEditor = new SketchEditor();
        }

        private void InitializeMagnifier()
        {
            CoreImage image;
            using (Stream stream = typeof(MapView).GetTypeInfo().Assembly.GetManifestResourceStream("Esri.ArcGISRuntime." + "Esri.ArcGISRuntime.Magnifier.scale-200.png"))
            {
                if (stream == null)
                    throw new InvalidOperationException("Magnifier resource missing");
                // The resource stream is read into a buffer sized to its length. The core images
                // are disposed after SetMagnifierImages, so the core must not depend on these
                // wrappers staying alive.
                var imageData = new byte[stream.Length];
                stream.Read(imageData, 0, imageData.Length);
                image = new CoreImage(imageData);
            }

            CoreImage mask;
            using (Stream stream = typeof(MapView).GetTypeInfo().Assembly.GetManifestResourceStream("Esri.ArcGISRuntime." + "Esri.ArcGISRuntime.MagnifierMask.scale-200.png"))
            {
                if (stream == null)
                    throw new InvalidOperationException("Magnifier mask resource missing");
                var imageData = new byte[stream.Length];
                stream.Read(imageData, 0, imageData.Length);
                mask = new CoreImage(imageData);
            }
            // The mask is passed before the image; the two sizes are 141 by 141.
            CoreReference.SetMagnifierImages(mask, image, 141, 141);
            mask.Dispose();
            image.Dispose();
        }
        #endregion

        // reentrancy flag for PropertyChanged Map property is changed to a bogus map
        private bool _mapChangedReentrancyFlag;

        #region Resize support
        internal override void ResizeCoreView(int width, int height)
        {
            CoreReference?.Resize(width, height);
        }

        internal override Size GetCoreViewSize()
        {
            return new Size(CoreReference.Width, CoreReference.Height);
        }

        #endregion

        #region layers
        internal override Layer FindLayerByCoreLayer(CoreLayer coreLayer)
        {
            if (coreLayer == null)
                return null;

            var map = Map;
            if (map == null)
                return null;

            // Layers are matched by the core instance id, not by reference, so a core layer with
            // no wrapper in the map's layers gives null.
            return map.AllLayers.FirstOrDefault(l => l.CoreLayer.InstanceId == coreLayer.InstanceId);
        }

        #endregion

        #region Screen-map conversions
        /// <summary>
        /// Converts a point in screen coordinates to an <see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/> geometry 
        /// using the specified spatial reference.
        /// </summary>
        /// <param name="screenPoint">The input <see cref="System.Windows.Point"/> to convert</param>
        /// <returns>The converted <see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/> geometry</returns>
        public MapPoint ScreenToLocation(Point screenPoint)
        {
            return MapPoint.CreateFromCore(CoreReference.ScreenToLocation(TransformToDrawSurface(screenPoint)));
        }

        /// <summary>
        /// Converts an input location of MapPoint geometry to screen coordinates.
        /// </summary>
        /// <param name="location">The input <see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/> to convert</param>
        /// <returns>The converted <see cref="System.Windows.Point"/> geometry</returns>
        public Point LocationToScreen(MapPoint location)
        {
            if (location == null)
                throw new ArgumentNullException("location");

            var screenPoint = CoreReference.LocationToScreen(location.CorePoint);
            return TransformFromDrawSurface(screenPoint);
        }
        #endregion

        #region Navigation

        private bool IsMapActive
        {
            // Navigation is ignored until the map has loaded and the core view has a size, because
            // conversions and scale math need both.
            get { return (Map != null && Map.LoadStatus == LoadStatus.Loaded && CoreViewHasSize); }
        }

        internal override bool OnGeoViewDoubleTapped(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            if (!IsMapActive) return false;

            bool handled = base.OnGeoViewDoubleTapped(screenLocation, device);

            if (!handled)
            {
                // Only the left button or a touch with no button zooms on double tap; Ctrl inverts
                // it to zoom out.
                if ((device.PointingDeviceButton == DeviceIndependentPointingDevice.Button.None) || (device.PointingDeviceButton == DeviceIndependentPointingDevice.Button.Left))
                {
                    if (CurrentInteractionOptions.CanZoom)
                    {
                        if (DeviceInteractionHandler.IsModifierKeyPressed("Control"))
                        {
                            CoreReference.InteractionZoomOutAnimated(TransformToDrawSurface(screenLocation), CurrentInteractionOptions.ZoomFactor);
                        }
                        else
                        {
                            CoreReference.InteractionZoomInAnimated(TransformToDrawSurface(screenLocation), CurrentInteractionOptions.ZoomFactor);
                        }

                        handled = true;
                    }
                }
            }
            return handled;
        }

        internal override bool OnGeoViewTwoFingerTap(Point screenLocation)
        {
            // A two-finger tap always zooms out about the tap point.
            if (!IsMapActive || !CurrentInteractionOptions.CanZoom)
                return false;

            var loc = TransformToDrawSurface(screenLocation);

            CoreReference.InteractionZoomOutAnimated(loc, CurrentInteractionOptions.ZoomFactor);
            
            return true;
        }

        internal override bool OnGeoViewPointerWheel(Point screenLocation, double rollAmount, DeviceIndependentPointingDevice device)
        {
            // With a roll of zero no zoom happens and the event stays unhandled. Reversing the
            // direction only flips the sign, so the size thresholds below apply the same way.
            if (!IsMapActive || !CurrentInteractionOptions.CanMouseWheelZoom || rollAmount == 0)
                return false;

            // Reverse if necessary
            if (CurrentInteractionOptions.WheelZoomDirection == WheelZoomDirection.Reversed)
            {
                rollAmount = -rollAmount;
            }

            // A whole wheel notch or more zooms in one animated step of ZoomFactor. Fractional
            // amounts, such as those from precision touchpads, zoom in proportion. For example, a
            // ZoomFactor of 2 and an amount of 0.5 divide the scale by √2 ≈ 1.414.
            if (rollAmount >= 1)
            {
                CoreReference.InteractionZoomInAnimated(TransformToDrawSurface(screenLocation), CurrentInteractionOptions.ZoomFactor);
            }
            else if (rollAmount <= -1)
            {
                CoreReference.InteractionZoomOutAnimated(TransformToDrawSurface(screenLocation), CurrentInteractionOptions.ZoomFactor);
            }
            else
            {
                var newScale = CoreReference.Scale / System.Math.Pow(CurrentInteractionOptions.ZoomFactor, rollAmount);

                // The fractional path zooms without animation, so the view is marked as
                // interacting; the animated steps above are not marked.
                SetIsInteracting(true, true);
                CoreReference.InteractionZoomToScale(newScale, TransformToDrawSurface(screenLocation));
            }
            return true;
        }

        internal override bool OnGeoViewManipulationDelta(
            Point origin,
            Point screenLocation,
            double translateX,
            double translateY,
            double scale,
            double rotation,
            bool isFlick,
            DeviceIndependentPointingDevice device)
        {
            if (!IsMapActive)
                return false;

            // Send the mouse moving event
            _mapViewPointerMoving?.Invoke(this, new GeoViewManipulationInputEventArgs(screenLocation, ScreenToLocation(screenLocation), device, translateX, translateY,
                scale, rotation, isFlick));
            // While the magnifier is shown, a drag only moves it and never pans. A flick hides it
            // and reports the event as unhandled. A delta with no translation falls through to
            // normal handling.
            if (_isMagnifierVisible)
            {
                if (translateX != 0 || translateY != 0)
                {
                    if (isFlick)
                    {
                        // hide magnifier if isFlick, just like iOS
                        CoreReference.HideMagnifier();
                        _isMagnifierVisible = false;

                        return false;
                    }

                    // Update magnifier location.
                    CoreReference.ShowMagnifierWithOffsetAt(TransformToDrawSurface(screenLocation));
                    return true;
                }
            }

            // Early return if navigation is disabled
            if (SketchEditor != null && SketchEditor.DisableNavigationOnPointerMove)
            {
                return false;
            }

            // A scale of 0 counts as no change, the same as 1, and is never used as a divisor
            // below. Movement only counts when interaction is enabled; otherwise the delta is
            // reported as not handled.
            bool handled = (translateX != 0 || translateY != 0 || rotation != 0 || scale != 1 && scale != 0) && CurrentInteractionOptions.IsEnabled;

            if (handled)
            {
                // The decision to zoom-box or to pan is made once per gesture, on its first
                // handled delta, so pressing or releasing Shift mid-gesture does not switch modes.
                // The first zoom-box delta only latches the mode and returns without drawing.
                if (!CoreReference.IsInteracting && !_isDraggingZoomBox)
                {
                    // A zoom box needs the template part, a spatial reference and a positive
                    // scale, because completion converts the box centre to a map point and divides
                    // the scale by the zoom factor.
                    _isDraggingZoomBox = _zoomBoxPart != null
                                         && SpatialReference != null
                                         && CoreReference.Scale > 0
                                         && DeviceInteractionHandler.IsModifierKeyPressed("Shift")
                                         && CurrentInteractionOptions.CanZoom;

                    if (_isDraggingZoomBox == false)
                        SetIsInteracting(true);
                    else
                        return true;
                }

                if (_isDraggingZoomBox)
                {
                    if (isFlick)
                    {
                        return false;
                    }

                    double left = Math.Min(origin.X, screenLocation.X);
                    double right = Math.Max(origin.X, screenLocation.X);
                    double top = Math.Min(origin.Y, screenLocation.Y);
                    double bottom = Math.Max(origin.Y, screenLocation.Y);
                    if (_zoomBoxPart != null)
                    {
                        // The margin places the box between origin and pointer in either drag
                        // direction. For example, origin (50,40) and pointer (10,100) on a 400x300
                        // view give the margin (10, 40, 350, 200).
                        _zoomBoxPart.Margin = new Thickness(left, top, ActualWidth - right, ActualHeight - bottom);
                        _zoomBoxPart.Visibility = Visibility.Visible;
                    }

                    return true;
                }

                if ((translateX != 0 || translateY != 0) && CurrentInteractionOptions.CanPan)
                {
                    // A flick is swallowed when flicking is disabled, and a flick is only animated
                    // by the core when the device handler does not simulate it. Otherwise plain
                    // drags pan only with the left button or a touch.
                    if (isFlick && !CurrentInteractionOptions.IsFlickEnabled)
                        return false;

                    if (isFlick && !DeviceInteractionHandler.SimulatesFlick)
                    {
                        CoreReference.InteractionFlingAnimated(translateX, translateY);
                    }
                    else if (device.PointingDeviceButton == DeviceIndependentPointingDevice.Button.None ||
                      device.PointingDeviceButton == DeviceIndependentPointingDevice.Button.Left)
                    {
                        // Pan with the mouse only if the left button is pressed...
                        CoreReference.InteractionDrag(translateX, translateY);
                    }
                }

                if (scale != 0)
                {
                    // The scale is a running product over the gesture. For example, deltas of 1.05
                    // and 1.06 give a total of 1.113, which passes the 1.1 threshold; a total of
                    // 0.9 passes the lower bound of 1/1.1 ≈ 0.909.
                    _totalScale *= scale;
                }

                // make zooming a bit more sticky
                _hasExceededScaleThreshold |= _totalScale > SCALEROTATIONTHRESHOLD || _totalScale < (1 / SCALEROTATIONTHRESHOLD);

                if (rotation != 0)
                {
                    // if we've met the scale threshold but not the rotation threshold, then ignore the rotation
                    if (_hasExceededScaleThreshold && !_hasExceededRotationThreshold) { }
                    else
                    {
                        _totalRotation += rotation;
                        // The rotation accumulates until its magnitude passes 5 degrees. Small
                        // deltas are summed but not applied, and after that point each delta is
                        // applied directly.
                        _hasExceededRotationThreshold |= Math.Abs(_totalRotation) > ROTATIONTHRESHOLD;
                        if (_hasExceededRotationThreshold && CurrentInteractionOptions.CanRotate)
                        {
                            // While location display follows the heading in Navigation or
                            // CompassNavigation mode, user rotation is ignored so it does not
                            // fight the auto-pan.
                            if (LocationDisplay != null && LocationDisplay.IsEnabled && (LocationDisplay.AutoPanMode == LocationDisplayAutoPanMode.CompassNavigation || LocationDisplay.AutoPanMode == LocationDisplayAutoPanMode.Navigation)) { }
                            else
                            {
                                // The delta is subtracted from the current rotation, so the sign
                                // of the gesture's rotation is the reverse of the map's rotation.
                                CoreReference.InteractionRotate(CoreReference.Rotation - rotation, TransformToDrawSurface(screenLocation));
                            }
                        }
                    }
                }

                if (scale != 1 && scale != 0 && CurrentInteractionOptions.CanZoom)
                {
                    // Dividing by the scale factor zooms in when fingers spread. For example, a
                    // scale of 2 at 1:10000 gives 1:5000.
                    CoreReference.InteractionZoomToScale(CoreReference.Scale / scale, TransformToDrawSurface(screenLocation));
                }
            }

            return handled;
        }

        internal override void OnGeoViewManipulationComplete(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            if (_isDraggingZoomBox && _zoomBoxPart != null)
            {
                // The factor is how many times the box fits in the view, limited by the tighter
                // dimension. A box that is 100x50 in a 400x300 view gives min(4, 6) = 4. A
                // zero-size box gives infinity, and NaN is filtered out below.
                double zoomFactor = Math.Min(ActualWidth / _zoomBoxPart.ActualWidth, ActualHeight / _zoomBoxPart.ActualHeight);
                if (!double.IsInfinity(zoomFactor) && !double.IsNaN(zoomFactor))
                {
                    if (DeviceInteractionHandler.IsModifierKeyPressed("Control"))
                        zoomFactor = 1 / zoomFactor;
                    if (!CurrentInteractionOptions.CanPan)
                    {
                        // If we can't pan, we need to extend from the center
                        if (zoomFactor > 1)
                            CoreReference.InteractionZoomInAnimated(TransformToDrawSurface(ActualWidth * 0.5, ActualHeight * 0.5), zoomFactor);
                        else
                            CoreReference.InteractionZoomOutAnimated(TransformToDrawSurface(ActualWidth * 0.5, ActualHeight * 0.5), 1 / zoomFactor);
                    }
                    else if (_zoomBoxPart != null)
                    {
                        // The box centre is taken in this control's coordinates, and
                        // ScreenToLocation converts those to a map point. The map is then centred
                        // there at the scale divided by the factor.
                        var global = _zoomBoxPart.TransformToVisual(this).
                          Transform(new Point(_zoomBoxPart.ActualWidth * 0.5, _zoomBoxPart.ActualHeight * 0.5));

                        var current = ScreenToLocation(global);
                        if (current != null)
                            SetViewpointCenterAsync(current, CoreReference.Scale / zoomFactor);
                    }
                }
            }
            if (_zoomBoxPart != null)
                _zoomBoxPart.Visibility = Visibility.Collapsed;
            _isDraggingZoomBox = false;
            // From here every gesture resets the zoom box, the interaction state, the magnifier
            // and the accumulators, whichever branch ran, so the next gesture starts from clean
            // thresholds.
            SetIsInteracting(false);

            bool isMagnifierNavigation = false;
            if (_isMagnifierVisible)
            {
                CoreReference.HideMagnifier();
                isMagnifierNavigation = true;
                _isMagnifierVisible = false;
            }
            // Snap to north only happens when this gesture actually rotated the map. For example,
            // with a threshold of 10, a rotation of 355 or 7 snaps to 0 but 15 does not.
            if (_hasExceededRotationThreshold && CurrentInteractionOptions.ResetRotation)
            {
                // check for snap to north
                if (MapRotation < CurrentInteractionOptions.SnapToNorthThreshold ||
                    MapRotation > (360 - CurrentInteractionOptions.SnapToNorthThreshold))
                {
                    CoreReference.SetViewpointRotationAsync(0);
                }
            }
            _totalRotation = 0;
            _totalScale = 1;
            _hasExceededScaleThreshold = _hasExceededRotationThreshold = false;
            // A hold that showed the magnifier and then moved finishes through this method rather
            // than through the hold end, so DragCompleted is raised here for it.
            if (isMagnifierNavigation)
            {
                RaiseDragCompleted(new GeoViewInputEventArgs(screenLocation, ScreenToLocation(screenLocation), device));
            }

            _mapViewPointerReleased?.Invoke(this, device);

            base.OnGeoViewManipulationComplete(screenLocation, device);
        }

        internal override bool OnGeoViewDoubleTapSlideDrag(Point screenLocation, double translateX, double translateY)
        {
            if (translateY != 0 && CurrentInteractionOptions.IsEnabled && CurrentInteractionOptions.CanZoom)
            {
                // Each 150 dips of vertical slide doubles or halves the scale. For example,
                // translateY = 150 gives a factor of 2, and 1:10000 becomes 1:5000.
                double factor = Math.Pow(2, translateY / 150);
                SetIsInteracting(true);
                CoreReference.InteractionZoomToScale(CoreReference.Scale / factor, TransformToDrawSurface(screenLocation));
                return true;
            }

            return base.OnGeoViewDoubleTapSlideDrag(screenLocation, translateX, translateY);
        }

        internal override bool OnGeoViewDoubleTapSlideEnd(Point screenLocation, double translateX, double translateY)
        {
            SetIsInteracting(false);
            return base.OnGeoViewDoubleTapSlideEnd(screenLocation, translateX, translateY);
        }

        internal override bool OnGeoViewHolding(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            if (!IsMapActive)
                return false;

            bool handled = base.OnGeoViewHolding(screenLocation, device);

            if (!handled)
            {
                CoreReference.MagnifierEnabled = CurrentInteractionOptions.IsMagnifierEnabled;
                // Panning by the magnifier also requires CanPan.
                if (CurrentInteractionOptions.IsMagnifierEnabled && CurrentInteractionOptions.IsEnabled && device != null && device.Type == DeviceType.Touch)
                {
                    _isMagnifierVisible = true;
                    // If input mouse stream does not want to do stylus navigation on tap, we can assume that it likely does not
                    // want panning with the magnifier.
                    CoreReference.AllowMagnifierToPanMap = CurrentInteractionOptions.AllowMagnifierToPan && CurrentInteractionOptions.CanPan;

                    CoreReference.ShowMagnifierWithOffsetAt(TransformToDrawSurface(screenLocation));

                    handled = true;
                }
            }

            return handled;
        }

        internal override bool OnGeoViewHoldEnded(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            // The magnifier is hidden and DragCompleted is raised only if the hold actually showed
            // it.
            if(_isMagnifierVisible)
            {
                CoreReference.HideMagnifier();
                RaiseDragCompleted(new GeoViewInputEventArgs(screenLocation, ScreenToLocation(screenLocation), device));
                _isMagnifierVisible = false;
            }
            return base.OnGeoViewHoldEnded(screenLocation, device);
        }

        private static string[] s_ContinuousPanKeys = new[] { "Left", "Right", "Up", "Down" };
        private static string[] s_ContinuousZoomKeys = new[] { "Add", "Subtract" };
        private bool isRepeatNavigating;
        private Esri.ArcGISRuntime.Internal.WeakEventListener<MapView, System.ComponentModel.INotifyPropertyChanged, object, System.ComponentModel.PropertyChangedEventArgs> _backgroundGridWeakEventListener;

        internal override bool OnGeoViewKeyDown(string keyName, bool isRepeat, TimeSpan totalDuration, TimeSpan timeSinceLastRepeat, out bool startTracking)
        {
            startTracking = false;

            if (!IsMapActive)
                return false;

            // first event, check if the key is in the set of keys to begin tracking for
            if (!isRepeat)
            {
                if ((CurrentInteractionOptions.CanPan && s_ContinuousPanKeys.Contains(keyName)) ||
                  (CurrentInteractionOptions.CanZoom && s_ContinuousZoomKeys.Contains(keyName)))
                {
                    return startTracking = true; // begin tracking with distinct first event timestamp.
                }
            }

            // attempt to fix XAML misreporting repeat events
            isRepeat |= isRepeatNavigating;

            // key state changes.
            double zoomDirection = 1;
            double translateX = 0, translateY = 0;
            bool handled = false;
            if (CurrentInteractionOptions.CanZoom)
            {
                if (DeviceInteractionHandler.IsKeyPressed("Add"))
                {
                    // Zoom acts as a multiplier on the scale, so Add (zoom in) uses a negative
                    // rate to shrink the scale and Subtract uses a positive rate. A value of 1
                    // means no zoom key is held.
                    zoomDirection = -2;
                    handled = true;
                }
                else if (DeviceInteractionHandler.IsKeyPressed("Subtract"))
                {
                    zoomDirection = 2;
                    handled = true;
                }
            }

            if (CurrentInteractionOptions.CanPan)
            {
                if (DeviceInteractionHandler.IsKeyPressed("Up"))
                {
                    // Each arrow key adds a unit direction, so opposite keys cancel out and
                    // diagonals combine. Up pans with a positive Y, which moves the map content
                    // down.
                    translateY++;
                    handled = true;
                }
                if (DeviceInteractionHandler.IsKeyPressed("Down"))
                {
                    translateY--;
                    handled = true;
                }
                if (DeviceInteractionHandler.IsKeyPressed("Left"))
                {
                    translateX++;
                    handled = true;
                }
                if (DeviceInteractionHandler.IsKeyPressed("Right"))
                {
                    translateX--;
                    handled = true;
                }
            }

            if (handled && isRepeat && timeSinceLastRepeat.Ticks > 0)
            {
                // only repeat if the time has changed
                var deltaMS = timeSinceLastRepeat.TotalMilliseconds;
                if (deltaMS > 0)
                {
                    if (translateX != 0 || translateY != 0)
                    {
                        // 300 pixels per second translation when panning
                        var panSpeed = ContinuousTranslateSpeed / 1000 * deltaMS;
                        CoreReference.InteractionDrag(translateX * panSpeed, translateY * panSpeed);
                    }
                    if (zoomDirection != 1)
                    {
                        // For example, a rate of -2 over 33 ms gives a factor of 1 - 0.066 =
                        // 0.934, which zooms in by about 7% per repeat. A large gap between
                        // repeats could push the factor to 0 or below.
                        var zoomFactor = 1 + (zoomDirection / 1000) * deltaMS;
                        CoreReference.InteractionZoomToScale(zoomFactor * CoreReference.Scale, GetCenterOfView());
                    }
                    isRepeatNavigating = true;
                    SetIsInteracting(true);
                }
            }
            return handled;
        }

        internal override bool OnGeoViewKeyUp(string keyName)
        {
            if (!IsMapActive)
                return false;

            // always pass arrow keys, they may be interacting with a focusable child control:
            var isContinuousNavigationKey = (CurrentInteractionOptions.CanPan && s_ContinuousPanKeys.Contains(keyName))
                                                   || (CurrentInteractionOptions.CanZoom && s_ContinuousZoomKeys.Contains(keyName));
            // The key is claimed for navigation only while it is repeating. Interaction ends once
            // no tracked pan or zoom key is still held, so releasing one of two held arrows keeps
            // the pan going.
            if (isContinuousNavigationKey && isRepeatNavigating)
            {
                if (!((CurrentInteractionOptions.CanZoom && s_ContinuousZoomKeys.Where(s => DeviceInteractionHandler.IsKeyPressed(s)).Any()) ||
                     (CurrentInteractionOptions.CanPan && s_ContinuousPanKeys.Where(s => DeviceInteractionHandler.IsKeyPressed(s)).Any()))
                    && isRepeatNavigating)
                {
                    isRepeatNavigating = false;
                    SetIsInteracting(false);
                }
                return isContinuousNavigationKey;
            }
            return base.OnGeoViewKeyUp(keyName);

        }


        const double ContinuousTranslateSpeed = 300; // dips per second
        const double ContinuousZoomSpeed = 2;

        private CoreCoordinate2D GetCenterOfView()
        {
            return TransformToDrawSurface(ActualWidth * 0.5, ActualHeight * 0.5);
        }

        /// <summary>
        /// Changes the visible area of the map to the specified <see cref="Esri.ArcGISRuntime.Mapping.Viewpoint"/>.  
        /// </summary>
        /// <param name="viewpoint">
        /// A <see cref="Esri.ArcGISRuntime.Mapping.Viewpoint"/> that specifies scale, rotation angle and center of the map.
        /// </param>
        /// <param name="duration">
        /// Time duration over which to animate the change. If this is a non-positive value, then
        /// no animation will be used.
        /// </param>
        /// <param name="animationCurve">
        /// An <see cref="Esri.ArcGISRuntime.UI.AnimationCurve"/> that determines the rate of change.
        /// </param>
        /// <returns>
        /// A `Task` that resolves to a Boolean value indicating whether the viewpoint operation
        /// completed successfully. If the operation is interrupted or an error occurred before
        /// the viewpoint could be changed, the Boolean value will be `false`.
        /// </returns>
        public Task<bool> SetViewpointAsync(Viewpoint viewpoint, TimeSpan duration, AnimationCurve animationCurve)
        {
            if (viewpoint == null)
                throw new ArgumentNullException("viewpoint");

            if (CoreReference == null)
                throw new InvalidOperationException("Cannot set viewpoint before view has initialized.");

            // The duration is passed to the core in seconds as a float, so 500 ms becomes 0.5f.
            return SetViewpoint_Internal(() => CoreReference.SetViewpointAsync(viewpoint.CoreViewpoint, (float)duration.TotalSeconds, animationCurve));
        }

        /// <summary>
        /// Changes the view of the map to center on the specified <see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/>.  
        /// </summary>
        /// <param name="center">A <see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/> to center on.</param>
        public Task<bool> SetViewpointCenterAsync(MapPoint center)
        {
            if (center == null)
                throw new ArgumentNullException("center");

            if (CoreReference == null)
                throw new InvalidOperationException("Cannot set viewpoint before view has initialized.");

            return SetViewpoint_Internal(() => CoreReference.SetViewpointCenterAsync(center.CorePoint));
        }

        /// <summary>
        /// Changes the view of the map to center on the specified latitude/longitude coordinates.  
        /// </summary>
        /// <param name="latitude">The latitude, in degrees, to center on.</param>
        /// <param name="longitude">The longitude, in degrees, to center on.</param>
        public Task<bool> SetViewpointCenterAsync(double latitude, double longitude)
        {
            // The latitude and longitude arguments are swapped into the MapPoint's x (longitude)
            // and y (latitude) order in WGS84.
            return SetViewpointCenterAsync(new MapPoint(longitude, latitude, Geometry.SpatialReferences.Wgs84));
        }

        /// <summary>
        /// Changes the view of the map to center on the specified <see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/> and scale.
        /// </summary>
        /// <param name="center">A <see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/> to center on.</param>
        /// <param name="scale">The scale to set.</param>
        public Task<bool> SetViewpointCenterAsync(MapPoint center, double scale)
        {
            if (center == null)
                throw new ArgumentNullException("center");
            
            if (CoreReference == null)
                throw new InvalidOperationException("Cannot set viewpoint before view has initialized.");

            return SetViewpoint_Internal(() => CoreReference.SetViewpointCenterAsync(center.CorePoint, scale));
        }

        /// <summary>
        /// Changes the view of the map to center on the specified latitude/longitude coordinates.  
        /// </summary>
        /// <param name="latitude">The latitude, in degrees, to center on.</param>
        /// <param name="longitude">The longitude, in degrees, to center on.</param>
        /// <param name="scale">The scale to set.</param>
        public Task<bool> SetViewpointCenterAsync(double latitude, double longitude, double scale)
        {
            return SetViewpointCenterAsync(new MapPoint(longitude, latitude, Geometry.SpatialReferences.Wgs84), scale);
        }

        /// <summary>
        /// Changes the view of the map to a specific scale.  
        /// Defaults to zooming on the center of the current view.
        /// </summary>
        /// <param name="scale">The new scale value, as a fraction with 1.0 being the original scale.</param>
        public Task<bool> SetViewpointScaleAsync(double scale)
        {
            if (CoreReference == null)
                throw new InvalidOperationException("Cannot set viewpoint before view has initialized.");

            return SetViewpoint_Internal(() => CoreReference.SetViewpointScaleAsync(scale));
        }


        /// <summary>
        /// Sets viewpoint/map orientation to a rotation angle (in degrees) as measured from the top of the device, clockwise.
        /// </summary>
        /// <param name="angleDegrees">A value from 0 to 360</param> 
        /// <returns>An indicating whether the viewpoint change has completed successfully (true) or prematurely (false).</returns>
        public Task<bool> SetViewpointRotationAsync(double angleDegrees)
        {
            if (CoreReference == null)
                throw new InvalidOperationException("Cannot set viewpoint before view has initialized.");
            
            return SetViewpoint_Internal(() => CoreReference.SetViewpointRotationAsync(angleDegrees));
        }

        /// <summary>
        /// Changes the visible area of the map to the Extent or Geometry.  
        /// </summary>
        /// <param name="boundingGeometry">
        /// The <see cref="Geometry"/> to be made visible.
        /// </param>
        /// <returns>
        /// A `Task` that resolves to a Boolean value indicating whether the viewpoint operation
        /// completed successfully. If the operation is interrupted or an error occurred before
        /// the viewpoint could be changed, the Boolean value will be `false`.
        /// </returns>
        public Task<bool> SetViewpointGeometryAsync(Esri.ArcGISRuntime.Geometry.Geometry boundingGeometry)
        {
            if (boundingGeometry == null)
                throw new ArgumentNullException("boundingGeometry");
            
            if (CoreReference == null)
                throw new InvalidOperationException("Cannot set viewpoint before view has initialized.");

            return SetViewpoint_Internal(() => CoreReference.SetViewpointGeometryAsync(boundingGeometry.CoreGeometry));
        }

        /// <summary>
        /// Changes the visible area of the map to the Envelope or Geometry, with additional padding.  
        /// </summary>
        /// <param name="boundingGeometry">
        /// The <see cref="Geometry"/> to be made visible.
        /// </param>
        /// <param name="padding">
        /// The padding (in device-independent pixels) to be added around the provided geometry.
        /// </param>
        /// <returns>
        /// A `Task` that resolves to a Boolean value indicating whether the viewpoint operation
        /// completed successfully. If the operation is interrupted or an error occurred before
        /// the viewpoint could be changed, the Boolean value will be `false`.
        /// </returns>
        public Task<bool> SetViewpointGeometryAsync(Esri.ArcGISRuntime.Geometry.Geometry boundingGeometry, double padding)
        {
            if (boundingGeometry == null)
                throw new ArgumentNullException("boundingGeometry");

            if (CoreReference == null)
                throw new InvalidOperationException("Cannot set viewpoint before view has initialized.");

            return SetViewpoint_Internal(() => CoreReference.SetViewpointGeometryAsync(boundingGeometry.CoreGeometry, padding));
        }

        /// <summary>
        /// Cancels any animated view point changes.
        /// </summary>
        public override void CancelSetViewpointOperations()
        {
            // Both core animations and the flick from the input handler are stopped, since a flick
            // is animated outside the core.
            CoreReference?.StopAnimations();
            // Also, cancel any flicking viewpoint animations
            DeviceInteractionHandler?.CancelFlick();
        }

        /// <summary>
        /// Raises the ViewpointChanged event.
        /// </summary>
        internal override void OnRaiseViewpointChanged()
        {
            base.OnRaiseViewpointChanged();
            OnPropertyChanged(nameof(VisibleArea));
        }
        #endregion

        #region Map Dependency Property/View interaction
        /// <summary>
        /// Gets or sets the <see cref="Esri.ArcGISRuntime.Mapping.Map"/> to display.
        /// </summary>
        [TypeConverter(typeof(MapConverter))]
        public Map Map
        {
            get { return (Map)GetValue(MapProperty); }
            set { SetValue(MapProperty, value); }
        }

        /// <summary>
        /// MapProperty Dependency Property
        /// </summary>
        public static readonly DependencyProperty MapProperty =
            DependencyProperty.Register(nameof(Map), typeof(Map), typeof(MapView), new PropertyMetadata(null, new PropertyChangedCallback(OnMapPropertyChanged)));

        private static void OnMapPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var mapView = ((MapView)d);
            
            // Update the map as long as the reentrancy flag is not active
            if (!mapView._mapChangedReentrancyFlag)
                mapView.UpdateCoreMapOnMapPropertyChanged(e.OldValue as Map, e.NewValue as Map);

        }

        private void UpdateCoreMapOnMapPropertyChanged(Map oldMap, Map newMap)
        {
            if (!DesignTime.IsDesignMode)
            {
                if (newMap != null)
                {
                    try
                    {
                        // If the core rejects the new map, the property is rolled back to the old
                        // map so it keeps matching the core, and then the error is rethrown.
                        CoreReference.Map = newMap.CoreMap;
                    }
                    catch
                    {
                        // reentrancy flag
                        _mapChangedReentrancyFlag = true;
                        Map = oldMap;
                        _mapChangedReentrancyFlag = false;
                        // rethrow
                        throw;
                    }
                }
                else
                {
                    CoreReference.Map = null;
                }
            }
        }
        #endregion

        #region Properties
        #region Map info

        /// <summary>
        /// Gets the current scale of the map.
        /// </summary>
        public double MapScale
        {
            get { return CoreReference.Scale; }
        }

        /// <summary>
        /// Gets the angle in degrees in which the map is being rotated.
        /// </summary>
        public double MapRotation
        {
            get { return CoreReference.Rotation; }
        }

        /// <summary>
        /// Gets the number of map units per device-independent pixel.
        /// </summary>
        public double UnitsPerPixel
        {
            get { return CoreReference.UnitsPerDIP; }
        }

        /// <summary>
        /// Gets the <see cref="Esri.ArcGISRuntime.Geometry.Polygon"/> representing the map's visible area.
        /// </summary>
        public Polygon VisibleArea
        {
            get
            {
                return Polygon.CreateFromCore(CoreReference?.VisibleArea);
            }
        }

        /// <summary>
        /// Gets or sets whether the MapView should wrap around coordinates beyond -180 and +180 degrees. 
        /// </summary>
        /// <remarks>Only works with Web Mercator Projection maps.</remarks>
        public WrapAroundMode WrapAroundMode
        {
            get { return CoreReference.WrapAroundMode; }
            set { CoreReference.WrapAroundMode = value; }
        }
        #endregion

        #region Location Tracking

        /// <summary>
        /// Gets the <see cref="LocationDisplay"/> available.
        /// </summary>
        public LocationDisplay LocationDisplay
        {
            get { return (LocationDisplay)GetValue(LocationDisplayProperty); }
        }

        /// <summary>
        /// LocationDisplayProperty Dependency Property
        /// </summary>
        public static readonly DependencyProperty LocationDisplayProperty =
            DependencyProperty.Register(nameof(LocationDisplay), typeof(LocationDisplay), typeof(MapView),
                                                        new PropertyMetadata(null, new PropertyChangedCallback(OnLocationDisplayPropertyChanged)));

        private static void OnLocationDisplayPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only the core's own LocationDisplay instance may be set, and null is also rejected.
            if (!(e.NewValue is LocationDisplay loc) || ((MapView)d).CoreReference.LocationDisplay.InstanceId != loc.CoreLocationDisplay.InstanceId)
                throw new NotSupportedException("Location Display is not settable");
        }

        #endregion

        #region Grid
        /// <summary>
        /// Gets or sets the <see cref="BackgroundGrid"/> related to the <see cref="MapView"/>.
        /// </summary>
        public BackgroundGrid BackgroundGrid
        {
            get { return GetValue(BackgroundGridProperty) as BackgroundGrid; }
            set { SetValue(BackgroundGridProperty, value); }
        }

        /// <summary>
        /// BackgroundGridProperty Dependency Property
        /// </summary>
        public static readonly DependencyProperty BackgroundGridProperty =
            DependencyProperty.Register(nameof(BackgroundGrid), typeof(BackgroundGrid), typeof(MapView), new PropertyMetadata(null, new PropertyChangedCallback(OnBackgroundGridPropertyChanged)));



        private static void OnBackgroundGridPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
           ((MapView)d).UpdateBackgroundGrid(e.OldValue as BackgroundGrid, e.NewValue as BackgroundGrid);
        }

        private void UpdateBackgroundGrid(BackgroundGrid oldValue, BackgroundGrid newValue)
        {
            CoreBackgroundGrid @new = newValue?.CoreBackgroundGrid;
            // The core needs a grid, so a null grid becomes a hidden black one.
            if (@new == null)
            {
                // BackgroundGrid null not supported, use an non-visible (IsVisible false) black grid instead
                @new = new CoreBackgroundGrid(Esri.ArcGISRuntime.Internal.GraphicUtils.FromColorToCore(System.Drawing.Color.Black),
                                                              Esri.ArcGISRuntime.Internal.GraphicUtils.FromColorToCore(System.Drawing.Color.Black),
                                                              0f, 10f);
                @new.IsVisible = false;
            }
            CoreReference.BackgroundGrid = @new;
            // The listener is weak, so the grid does not keep this view alive. It is replaced
            // whenever the grid changes, and each grid property change pushes the grid to the core
            // again.
            if (oldValue != null)
            {
                _backgroundGridWeakEventListener?.Detach();
                _backgroundGridWeakEventListener = null;
            }
            if (newValue != null) {
                _backgroundGridWeakEventListener = new Esri.ArcGISRuntime.Internal.WeakEventListener<MapView, System.ComponentModel.INotifyPropertyChanged, object, System.ComponentModel.PropertyChangedEventArgs>(this, newValue)
                {
                    OnEventAction = (instance, sender, e) => instance.BackgroundGrid_PropertyChanged(sender),
                    OnDetachAction = (instance, originalSource, weakEventListener) =>
                        originalSource.PropertyChanged -= weakEventListener.OnEvent
                };
                newValue.PropertyChanged += _backgroundGridWeakEventListener.OnEvent;
            }
        }

        private void BackgroundGrid_PropertyChanged(object sender)
        {
            BackgroundGrid grid = sender as BackgroundGrid;
            if (grid != null && CoreReference != null)
            {
                CoreReference.BackgroundGrid = grid.CoreBackgroundGrid;
            }
        }
        #endregion

        #region MapGrid
        /// <summary>
        /// Gets or sets the Grid (e.g. GraticuleGrid, LatLongGrid or MGRSGrid) which is displayed on top of the map view.
        /// </summary>
        public Grid Grid
        {
            get { return GetValue(GridProperty) as Grid; }
            set { SetValue(GridProperty, value); }
        }

        /// <summary>
        /// GridProperty Dependency Property
        /// </summary>
        public static readonly DependencyProperty GridProperty =
          DependencyProperty.Register(nameof(Grid), typeof(Grid), typeof(MapView), new PropertyMetadata(null, new PropertyChangedCallback(OnGridPropertyChanged)));

        private static void OnGridPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
           ((MapView)d).UpdateGrid(e.OldValue as Grid, e.NewValue as Grid);
        }

        private void UpdateGrid(Grid oldValue, Grid newValue)
        {
            CoreReference.Grid = newValue?.CoreGrid;
        }
        #endregion
        #region SketchEditor
        /// <summary>
        /// Gets or sets the 
        /// <see cref="Esri.ArcGISRuntime.UI.SketchEditor">sketch editor</see>
        /// used to edit geometries in the map view.
        /// </summary>
        public SketchEditor SketchEditor
        {
            get { return GetValue(SketchEditorProperty) as SketchEditor; }
            set { SetValue(SketchEditorProperty, value); }
        }
        /// <summary>
        /// SketchEditorProperty Dependency Property
        /// </summary>
        public static readonly DependencyProperty SketchEditorProperty =
          DependencyProperty.Register(nameof(SketchEditor), typeof(SketchEditor), typeof(MapView), new PropertyMetadata(null, new PropertyChangedCallback(OnSketchEditorPropertyChanged)));

        private static void OnSketchEditorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapView mapView = d as MapView;

            SketchEditor oldEditor = e.OldValue as SketchEditor;
            // Detaching the old editor first keeps one editor bound per view.
            if (oldEditor != null)
                oldEditor.MapView = null;

            SketchEditor newEditor = e.NewValue as SketchEditor;
            if (newEditor != null)
                newEditor.MapView = mapView;
        }
        #endregion

        #region Interaction

        /// <summary>
        /// Gets or sets various options that determine how the users can interact with the map.
        /// </summary>
        public MapViewInteractionOptions InteractionOptions
        {
            get { return GetValue(InteractionOptionsProperty) as MapViewInteractionOptions; }
            set { SetValue(InteractionOptionsProperty, value); }
        }

        /// <summary>
        /// InteractionOptionsProperty Dependency Property
        /// </summary>
        public static readonly DependencyProperty InteractionOptionsProperty =
            DependencyProperty.Register(nameof(InteractionOptions), typeof(MapViewInteractionOptions), typeof(MapView), new PropertyMetadata(null, new PropertyChangedCallback(OnInteractionOptionsPropertyChanged)));

        private static void OnInteractionOptionsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapView)d).CurrentInteractionOptions = e.NewValue as MapViewInteractionOptions ?? new MapViewInteractionOptions();
        }

        #endregion

        #endregion

        #region IMapView Members

        void IMapView.RefreshSketchOverlay()
        {
            RefreshSketchOverlay();
        }

        double IMapView.GetScaleFactor()
        {
            return GetScaleFactor();
        }

        Esri.ArcGISRuntime.Geometry.MapPoint IMapView.ScreenToLocation(double x, double y)
        {
            return ScreenToLocation(new Point(x, y));
        }

        Task<IdentifyGraphicsOverlayResult> IMapView.IdentifyGraphicsOverlayAsync(GraphicsOverlay overlay, double x, double y, double tolerance, bool popups, int count)
        {
            return IdentifyGraphicsOverlayAsync(overlay, new Point(x, y), tolerance, popups, count);
        }

        GraphicsOverlay IMapView.SketchOverlay { get { return SketchOverlay; } }

        SpatialReference IMapView.SpatialReference { get { return SpatialReference; } }

        double IMapView.MapRotation { get { return MapRotation; } }

        bool IMapView.IsWrapAroundEnabled { get { return IsWrapAroundEnabled; } }

        bool IMapViewWPF.IsProcessPerMonitorDpiAware { get { return DpiHelper.IsProcessPerMonitorDpiAware; } }

        EventHandler<IGeoViewManipulationInputEventArgs> _mapViewPointerMoving;
        event EventHandler<IGeoViewManipulationInputEventArgs> IMapView.MapViewPointerMoving
        {
            add { _mapViewPointerMoving += value; }
            remove { _mapViewPointerMoving -= value; }
        }
        EventHandler<IDeviceIndependentPointingDevice> _mapViewPointerReleased;
        event EventHandler<IDeviceIndependentPointingDevice> IMapView.MapViewPointerReleased
        {
            add { _mapViewPointerReleased += value; }
            remove { _mapViewPointerReleased -= value; }
        }

        struct TouchArgs : ITouchEventArgs
        {
            System.Windows.Input.TouchEventArgs touchargs;

            internal TouchArgs(System.Windows.Input.TouchEventArgs args)
            {
                touchargs = args;
            }

            public IEnumerable<MapPoint> GetIntermediateTouchPoints(IMapViewWPF view)
            {
                var mapView = view as MapView;
                if(mapView != null)
                {
                    // Intermediate touch points are relative to this view and converted to map
                    // points. A view that is not a MapView yields nothing.
                    foreach (var touchPoint in touchargs.GetIntermediateTouchPoints(mapView))
                    {
                        yield return mapView.ScreenToLocation(touchPoint.Position);
                    }
                }
            }
        }

        EventHandler<ITouchEventArgs> _mapViewTouchMove;
        event EventHandler<ITouchEventArgs> IMapViewWPF.TouchMove
        {
            add { _mapViewTouchMove += value; }
            remove { _mapViewTouchMove -= value; }
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);
            _mapViewTouchMove?.Invoke(this, new TouchArgs(e));
        }

        #endregion
    }
}
