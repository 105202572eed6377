using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Internal;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI.GeoAnalysis;
using RuntimeCoreNet.GeneratedWrappers;

namespace Esri.ArcGISRuntime.UI.Controls
{
    /// <summary>
    /// GUI element to display a <see cref="Esri.ArcGISRuntime.Mapping.Scene"/>
    /// </summary>
    /// <remarks>
    /// The following subsections further detail functionality provided by the SceneView class:
    /// 
    /// ### Scene
    /// 
    /// A <see cref="SceneView"/> has a <see cref="Scene"/> property. The <see cref="Scene"/> property is the place where all the layers of the
    /// scene can be found; these are contained in <see cref="Layer"/> objects placed into the <see cref="Scene"/> Operational Layers collection.
    /// 
    /// 
    /// ### Local Space Conversions
    /// 
    /// The following methods allow conversion between the SceneView local space and other common spaces.
    ///
    /// Method | Description
    /// -------|------------
    /// <see cref="ScreenToBaseSurface"/>|Converts from a location on the screen to a location on the Earth's surface (assuming a height of 0).
    /// <see cref="LocationToScreen(Esri.ArcGISRuntime.Geometry.MapPoint)"/>|Converts from a point on the Earth's surface to a location on the screen.
    /// <see cref="ScreenToLocationAsync"/>|Converts from a location on the screen to the Earth's surface.
    /// 
    /// 
    /// ### Sun Lighting
    /// 
    /// The SceneView's light and shadows are controlled with the following <see cref="DependencyProperty">DependencyProperties</see>.
    /// 
    /// Property | Description
    /// ---------|------------
    /// <see cref="SunLighting"/>|Sets whether shadows should be displayed.
    /// <see cref="SunTime"/>|Sets the <see cref="SceneView"/>'s local time. See the <see cref="SceneView.SunTime"/> documentation for more information about how this is used.
    /// <see cref="AmbientLightColor"/>|Sets the light color for shadows.
    /// 
    /// 
    /// ### Atmosphere Effect and Space Effect
    /// 
    /// The SceneView can have atmosphere and space effects, which aims to render the atmosphere and space around the Earth to simulate the Earth from different
    /// points of view. The following <see cref="DependencyProperty">DependencyProperties</see> can be used to interact with these effects. For more information, see
    /// <see cref="AtmosphereEffect"/> and <see cref="SpaceEffect"/>.
    /// 
    /// Property | Description
    /// ---------|------------
    /// <see cref="AtmosphereEffect"/> | Set whether an atmosphere effect, a realistic representation of light scattering through Earth's atmosphere, should be displayed.
    /// <see cref="SpaceEffect"/>          | Set whether a space effect, a rendering of stars around Earth, should be displayed. 
    /// 
    /// ### Analysis Overlays
    /// 
    /// The <see cref="AnalysisOverlays"/> property exposes an <see cref="Esri.ArcGISRuntime.UI.GeoAnalysis.AnalysisOverlayCollection"/>, that enables applications to perform visual analytics and present their results in 3D.
    ///
    /// ### Imagery Overlays
    ///
    /// The <see cref="ImageOverlays"/> property exposes an <see cref="Esri.ArcGISRuntime.UI.ImageOverlayCollection"/>,
    /// to rapidly place images frame-by-frame where the locations of the image is specified.
    ///
    /// ### Range of View
    ///
    /// The <see cref="FieldOfView"/> and <see cref="FieldOfViewDistortionRatio"/> determine what is considered in view by the current camera.
    /// 
    /// ## Use in Xaml
    /// 
    /// The SceneView can be used in Xaml to set which Scene should be displayed.
    /// 
    /// For instance, the following Xaml can be used to display a Scene:
    /// <code language="xml"><![CDATA[
    /// <Grid>
    ///     <esri:SceneView Scene="{Binding MyScene}" />
    /// </Grid>
    /// ]]></code>
    /// </remarks>
    [ContentProperty("Scene")]
    public class SceneView : GeoView
    {
        // controls speed at which navigation arrow keys pan
        private const double PanSpeed = 1;
        // controls speed at which navigation arrow keys rotate
        private const double RotateSpeed = 20;
        // flag used for pan/rotate navigation keys
        private bool isRepeatNavigating;
        // array of navigation keys (continuous pan, rotate)
        static string[] s_ContinuousKeys = new[] { "Left", "Right", "Up", "Down", "A", "S", "D", "W", "U", "J" };

        internal override bool OnGeoViewKeyDown(string keyName, bool isRepeat, TimeSpan totalDuration, TimeSpan timeSinceLastRepeat,
            out bool startTracking)
        {
            // Must be assigned on every path because it is an out parameter. Only the first press
            // of a continuous key sets it to true.
            startTracking = false;

            // nothing more can be done w/o spatial reference
            if (SpatialReference == null) return false;

            // Check fixed navigation keys first and handle these here.  Fixed navigation keys incur one-time camera movement per keystroke
            if (!isRepeat)
            {
                if (DeviceInteractionHandler.IsKeyPressed("N"))
                {
                    // 'N' turns the heading back to 0 and keeps the current pitch and roll. Both
                    // cameras are disposed after the animated set is started.
                    using (var camera = CoreReference.GetCurrentViewpointCamera())
                    using (var newCamera = camera.RotateTo(0, camera.Pitch, camera.Roll))
                    {
                        CoreReference.SetViewpointCameraAsync(newCamera);
                    }
                    return true;
                }
                else if (DeviceInteractionHandler.IsKeyPressed("P"))
                {
                    // 'P' sets the pitch to 0 and keeps the current heading and roll.
                    using (var camera = CoreReference.GetCurrentViewpointCamera())
                    using (var newCamera = camera.RotateTo(camera.Heading, 0, camera.Roll))
                    {
                        CoreReference.SetViewpointCameraAsync(newCamera);
                    }
                    return true;
                }
                else if (DeviceInteractionHandler.IsKeyPressed("Add"))
                {
                    // Keypad zoom is centred on the middle of the view and uses the configured
                    // zoom factor.
                    CoreReference.InteractionZoomInAnimated(GetCenterOfView(), CurrentInteractionOptions.ZoomFactor);
                    return true;
                }
                else if (DeviceInteractionHandler.IsKeyPressed("Subtract"))
                {
                    CoreReference.InteractionZoomOutAnimated(GetCenterOfView(), CurrentInteractionOptions.ZoomFactor);
                    return true;
                }
                else if (s_ContinuousKeys.Contains(keyName))
                {
                    startTracking = true;
                    return true; // some navigation action is desired, even if it happens on the next frame via tracking values
                }
            }

            // Checking for repeat events allows us to interupt Continuous navigation (Ex. user presses left, down, and release left, 
            // but down key is still in a held/repeating state), and capture this case.
            isRepeat = isRepeat || isRepeatNavigating;

            // Before performing any tracking-based continuous navigation, verify this is a repeating event that we want to include
            if (!s_ContinuousKeys.Contains(keyName) || !isRepeat) return false;


            // No action if timeSinceLastRepeat.TotalMilliseconds is 0
            if (timeSinceLastRepeat.Ticks <= 0) return true;

            // Each axis adds +1 or -1 (or ±RotateSpeed) per pressed key. Opposite keys held
            // together cancel to 0 and leave that axis unchanged.
            double zoomAmount = 0;
            double cameraPitch = 0; ;
            double cameraHeading = 0;

            // 'U' (up) or 'J' (down) zoom keys
            if (DeviceInteractionHandler.IsKeyPressed("U")) zoomAmount++;
            if (DeviceInteractionHandler.IsKeyPressed("J")) zoomAmount--;

            // keys 'A' and 'D' control rotation left and right
            if (DeviceInteractionHandler.IsKeyPressed("A")) cameraHeading -= RotateSpeed;
            if (DeviceInteractionHandler.IsKeyPressed("D")) cameraHeading += RotateSpeed;

            // keys 'W' and 'S' control rotation up and down
            if (DeviceInteractionHandler.IsKeyPressed("W")) cameraPitch += RotateSpeed;
            if (DeviceInteractionHandler.IsKeyPressed("S")) cameraPitch -= RotateSpeed;

            double cameraRotate = 0;
            double cameraMove = 0;

            //Keys "Up/Down" control flying forward/backward along the camera heading
            if (DeviceInteractionHandler.IsKeyPressed("Up")) cameraMove++;
            if (DeviceInteractionHandler.IsKeyPressed("Down")) cameraMove--;

            //Keys "Left/Right" control flying left/right in respect to the screen view
            if (DeviceInteractionHandler.IsKeyPressed("Left")) cameraRotate--;
            if (DeviceInteractionHandler.IsKeyPressed("Right")) cameraRotate++;

            // repeat event - do nav according to interval since last nav
            var elapsedMilliseconds = timeSinceLastRepeat.TotalMilliseconds;
            if (elapsedMilliseconds <= 0) return true;

            var currentCamera = CoreReference.GetCurrentViewpointCamera();

            // Movement is per second of hold time, converted to the time since the last repeat.
            // For example a 50 ms repeat gives 0.05, so a 20-degree RotateSpeed turns the camera
            // by 1 degree in that step.
            var speedFactor = 0.001 * elapsedMilliseconds;

            // Rotation is applied before the move steps, so moving uses the heading that was just
            // updated.
            if ((cameraPitch != 0) || (cameraHeading != 0))
            {
                currentCamera = currentCamera.RotateTo(currentCamera.Heading + (cameraHeading * speedFactor),
                                                        currentCamera.Pitch + (cameraPitch * speedFactor),
                                                        currentCamera.Roll);
            }

            if (cameraMove != 0)
            {
                // Moving forward is done by tilting the camera to pitch 90 so it looks along the
                // ground, stepping forward, and then restoring the heading, pitch and roll.
                // Without the temporary pitch, Up/Down would dive into the ground or climb away
                // from it instead of flying level. The restoring RotateTo reads currentCamera
                // before the assignment finishes, so it gets the values the camera had before this
                // step. The step is scaled by altitude (Location.Z), so for example Z=1000,
                // cameraMove=1 and 50 ms give 1000*0.05 = 50 units.
                currentCamera = currentCamera.RotateTo(currentCamera.Heading, 90.0, currentCamera.Roll)
                    .MoveForward(currentCamera.Location.Z * (cameraMove * speedFactor))
                    .RotateTo(currentCamera.Heading, currentCamera.Pitch, currentCamera.Roll);
            }

            if (cameraRotate != 0)
            {
                // Turning the heading by +90 and stepping forward moves the camera sideways
                // relative to the screen. The restoring RotateTo then puts the original heading
                // and pitch back. As with Up/Down, the step grows with altitude.
                currentCamera = currentCamera.RotateTo(currentCamera.Heading + 90.0, 90, currentCamera.Roll)
                    .MoveForward(currentCamera.Location.Z * (cameraRotate * speedFactor))
                    .RotateTo(currentCamera.Heading, currentCamera.Pitch, currentCamera.Roll);
            }

            if (zoomAmount != 0)
            {
                // Zoom only changes altitude, by a share of the current height. For example
                // Z=1000, zoomAmount=1 and speedFactor 0.05 give Z=1050, so 'U' raises the camera
                // and 'J' lowers it.
                currentCamera = currentCamera.MoveTo(new CorePoint(
                    currentCamera.Location.X,
                    currentCamera.Location.Y,
                    currentCamera.Location.Z + (currentCamera.Location.Z * zoomAmount * speedFactor)));
            }

            // flag that navigation is in progress
            isRepeatNavigating = true;
            // This stays true until OnGeoViewKeyUp sees that no continuous key is still pressed.
            SetIsInteracting(true);
            // The camera is set directly, without animation, so that each repeat moves it a small
            // step in time with the key repeat rate.
            CoreReference.SetViewpointCamera(currentCamera);
            currentCamera.Dispose();
            return true;
        }

        internal override bool OnGeoViewKeyUp(string keyName)
        {
            // nothing more can be done w/o spatial reference
            if (SpatialReference == null) return false;

            var isContinuous = s_ContinuousKeys.Contains(keyName);
            if (isContinuous && isRepeatNavigating)
            {
                //  Check for key release, and reset navigation flag
                var anyNavKeysPressed = s_ContinuousKeys.Where(s => DeviceInteractionHandler.IsKeyPressed(s)).Any();
                // Navigation ends only when every continuous key has been released. Releasing one
                // of two held keys keeps isRepeatNavigating set, so the other key carries on.
                if (!anyNavKeysPressed && isRepeatNavigating)
                {
                    isRepeatNavigating = false;
                     SetIsInteracting(false);
                }
                // A continuous key released during navigation is always reported as handled,
                // whether or not other keys are still down.
                return isContinuous;
            }
            return base.OnGeoViewKeyUp(keyName);
        }

        private CoreCoordinate2D GetCenterOfView()
        {
            // The middle of the control, e.g. (400, 300) for 800x600, transformed into
            // draw-surface coordinates.
            return TransformToDrawSurface(ActualWidth * 0.5, ActualHeight * 0.5);
        }

        internal RuntimeCoreNet.GeneratedWrappers.CoreSceneView CoreReference
        {
            get { return (RuntimeCoreNet.GeneratedWrappers.CoreSceneView) CoreGeoView; }
        }

        private static RuntimeCoreNet.GeneratedWrappers.CoreSceneView CreateCoreSceneView()
        {
            var pixelRatio = 1;
            // This is the ratio of the start-up DPI to the 96 DPI baseline, e.g. 144 DPI gives
            // 1.5.
            var devicePixelDensity = GetInitialDpi() / 96f;
            // The switch selects the current thread for the core pulse instead of a secondary UI
            // thread.
            RuntimeCoreNet.GeneratedWrappers.CorePulseThread pulseThread =
                Esri.ArcGISRuntime.Switches.DisableSecondaryUIThread ? RuntimeCoreNet.GeneratedWrappers.CorePulseThread.CorePulseThreadCurrent : RuntimeCoreNet.GeneratedWrappers.CorePulseThread.CorePulseThreadSecondary;

            return new RuntimeCoreNet.GeneratedWrappers.CoreSceneView(pixelRatio, pixelRatio, devicePixelDensity, pulseThread);
        }

        private SceneViewInteractionOptions CurrentInteractionOptions { get; set; } = new SceneViewInteractionOptions();

        /// <summary>Constructs a SceneView.</summary>
        /// <remarks>
        /// The SceneView class can be used in different ways. There are many declerations you can make with Xaml, and 
        /// a standard way of using it is by assigning the business logic class <see cref="Esri.ArcGISRuntime.Mapping.Scene"/> to a SceneView's <see cref="SceneView.Scene"/> property.
        /// </remarks>
        public SceneView() : base(CreateCoreSceneView())
        {
            // Runs after the base constructor, so CoreReference already exists when the backing
            // values are read from it.
            Initialize();
        }

        private void Initialize()
        {
            // set backing by direct initialization
            var sunTime = CoreReference.SunTime.ToDateTime();
            var ambientLightColor = CoreReference.AmbientLightColor.FromCoreToPlatformColor();
            var analysisOverlays = new AnalysisOverlayCollection();
            var imageOverlays = ImageOverlayCollection.CreateFromCore(CoreReference.ImageOverlays);

            // These values are read from the core view. The change callbacks that send them back
            // to the core therefore pass the values the core already holds.
            SetValue(SceneView.SunTimeProperty, sunTime);
            SetValue(SceneView.AmbientLightColorProperty, ambientLightColor);
            SetValue(SceneView.AnalysisOverlaysProperty, analysisOverlays);
            SetValue(SceneView.ImageOverlaysProperty, imageOverlays);

            // initialize CameraController
            InitializeCameraController();
        }

        internal override void ResizeCoreView(int width, int height)
        {
            CoreReference.Resize(width, height);
        }

        internal override Size GetCoreViewSize()
        {
            return new Size(CoreReference.Width, CoreReference.Height);
        }

        internal override Layer FindLayerByCoreLayer(RuntimeCoreNet.GeneratedWrappers.CoreLayer coreLayer)
        {
            if (coreLayer == null)
                return null;

            var scene = Scene;
            if (scene == null)
                return null;

            // Layers are matched by core instance id, so a wrapper for the same core layer is
            // found even when it is a different object. Layers not in AllLayers give null.
            return scene.AllLayers.FirstOrDefault(l => l.CoreLayer.InstanceId == coreLayer.InstanceId);
        }

        /// <summary>Converts a location on the screen to a <see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/> based on the intersection of that location's ray with the extruded Geographic Information System surface.</summary>
        /// <param name="screenPoint">Parameter indicating the location to convert.</param>
        /// <returns><see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/> containing the ground location.</returns>
        /// <remarks>This method converts a location on the screen to a <see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/> based on the intersection of that location's ray with the extruded Geographic Information System surface. If you would like to convert a screen location using the basemap surface, try <see cref="ScreenToBaseSurface"/>.</remarks>
        /// <seealso cref="ScreenToBaseSurface"/>
        /// <seealso cref="LocationToScreen(Esri.ArcGISRuntime.Geometry.MapPoint,out Esri.ArcGISRuntime.UI.LocationVisibility)"/>
        /// <seealso cref="ScreenToLocationAsync"/>
        public MapPoint ScreenToBaseSurface(Point screenPoint)
        {
            // The screen point is converted to draw-surface coordinates before it reaches the
            // core.
            var mapPoint = CoreReference.ScreenToBaseSurface(TransformToDrawSurface(screenPoint));
            return MapPoint.CreateFromCore(mapPoint);
        }

        /// <summary>Converts a <see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/> to a location on the screen.</summary>
        /// <param name="location">A <see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/> to convert.</param>
        /// <returns>The location defined in screen coordinates.</returns>
        /// <remarks>If the <paramref name="location"/> is not visible, an exception will not be thrown but a valid point will not be returned.</remarks>
        public Point LocationToScreen(MapPoint location)
        {
            LocationVisibility visibility;
            return LocationToScreen(location, out visibility);
        }

        /// <summary>Converts a <see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/> to a location on the screen, and retrieves a visibility constant for the visibility on-screen.</summary>
        /// <param name="location">A <see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/> to convert.</param>
        /// <param name="visibility">An output parameter containing a <see cref="Esri.ArcGISRuntime.UI.LocationVisibility"/>, indicating the visibility of <paramref name="location"/></param>
        /// <returns>The location defined in on screen coordinates.</returns>
        /// <remarks>If the <paramref name="location"/> is not visible, an exception will not be thrown but a valid point will not be returned.</remarks>
        /// <exception cref="System.ArgumentNullException"><paramref name="location"/> is null.</exception>
        public Point LocationToScreen(MapPoint location, out LocationVisibility visibility)
        {
            if (location == null) { throw new ArgumentNullException("location"); }

            var locationToScreenResult = CoreReference.LocationToScreen(location.CorePoint);
            // A null core result is reported as NotOnScreen with default(Point), which is (0,0).
            // Callers must check the visibility and not rely on the point alone.
            if (locationToScreenResult == null)
            {
                visibility = LocationVisibility.NotOnScreen;
                return default(Point);
            }

            visibility = locationToScreenResult.Visibility;
            // Core screen coordinates are converted back from draw-surface space to control
            // coordinates.
            return TransformFromDrawSurface(locationToScreenResult.ScreenPoint);
        }

        /// <summary>Converts a location on the screen to a <see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/>.</summary>
        /// <param name="screenPoint">Parameter indicating the location to convert.</param>
        /// <returns><see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/> containing the ground location.</returns>
        /// <remarks>The method converts a location on the screen to a <see cref="Esri.ArcGISRuntime.Geometry.MapPoint"/>, by transforming the point underneath the tap to the scene, intersecting a ray from the eye of the camera
        /// through that point with the hit-tested terrain surface. If there is not an intersection of the ray with any geometry, then
        /// the returned task will complete with a value of a null map point. To obtain a point that intersects the reference ellipsoid, please call the <see cref="ScreenToBaseSurface"/>
        /// method, which returns a map point with a calculation that does not depend on the hit-test of a geometry.</remarks>
        /// <seealso cref="ScreenToBaseSurface"/>
        public async Task<MapPoint> ScreenToLocationAsync(Point screenPoint)
        {
            var mapPoint = await CoreReference.ScreenToLocationAsync(TransformToDrawSurface(screenPoint)).AsTask().ConfigureAwait(false);
            // The wrapped result is null when the core returns no intersection.
            return MapPoint.CreateFromCore(mapPoint as CorePoint);
        }

        /// <summary>Sets the view field of view with the given parameters.</summary>
        /// <param name="angle">The angle measures the diagonal from the corner of the field to the corner
        /// of the view. Valid usage is between 0 and 180 degrees (both inclusive).</param>
        /// <exception cref="System.ArgumentException"> if the <paramref name="angle"/> goes outside the valid range of
        /// [0, 180]. </exception>
        /// <remarks> Field of view angle is a degree diagonal measure from the corner of the field to the corner
        /// of the view. A larger angle means a larger field of view. The distortion ratio does not change when the view angle is changed via this method.</remarks>
        public void SetFieldOfView(double angle)
        {
            CoreReference.SetFieldOfView(angle);
            // Both properties are raised because the core can change the distortion ratio when the
            // angle changes.
            OnPropertyChanged(nameof(FieldOfView));
            OnPropertyChanged(nameof(FieldOfViewDistortionRatio));
        }

        /// <summary>Sets the view field of view with the given parameters.</summary>
        /// <param name="angle">The angle measures the diagonal from the corner of the field to the corner
        /// of the view. Valid usage is between 0 and 180 degrees (both inclusive).</param>
        /// <param name="distortionRatio">Only valid for angle between 90 and 180 degrees, and cannot
        /// be smaller than the threshold. If the angle is smaller than 90 degree then distortion ratio is ignored,
        /// and the threshold value for the distortion ratio will be used.</param>
        /// <exception cref="System.ArgumentException"> if the <paramref name="angle"/>
        /// or distortion ratio, <paramref name="distortionRatio"/>, goes outside the valid range. </exception>
        /// <remarks> Field of view angle is a degree diagonal measure from the corner of the field to the corner
        /// of the view. A larger angle means a larger field of view. Distortion ratio is based on the focal length
        /// of the field of view. </remarks>
        public void SetFieldOfView(double angle, double distortionRatio)
        {
            // The core checks the ranges of both values.
            CoreReference.SetFieldOfViewAndDistortionRatio(angle, distortionRatio);
            OnPropertyChanged(nameof(FieldOfView));
            OnPropertyChanged(nameof(FieldOfViewDistortionRatio));
        }

        /// <summary>  Sets the view field of view with the given parameters.</summary>
        /// <param name="xFocalLength">The lens focal length in x direction in pixels (must be greater than zero).
        ///     May optionally include non-pixel units.</param>
        /// <param name="yFocalLength">The lens focal length in y direction in pixels (must be greater than zero).
        ///     May optionally include non-pixel units.</param>
        /// <param name="xPrincipal">The lens' principal centerpoint x value in pixels.</param>
        /// <param name="yPrincipal">The lens' principal centerpoint y value in pixels.</param>
        /// <param name="xImageSize">The pixel width of the representative image.</param>
        /// <param name="yImageSize">The pixel height of the representative image.</param>
        /// <param name="deviceOrientation">The orientation of the device.</param>
        public void SetFieldOfView(float xFocalLength, float yFocalLength, float xPrincipal, float yPrincipal, float xImageSize, float yImageSize, DeviceOrientation deviceOrientation)
        {
            CoreReference.SetFieldOfViewFromLensIntrinsics(xFocalLength, yFocalLength, xPrincipal, yPrincipal, xImageSize, yImageSize, deviceOrientation);
            OnPropertyChanged(nameof(FieldOfView));
            OnPropertyChanged(nameof(FieldOfViewDistortionRatio));
        }

        internal override bool OnGeoViewDoubleTapped(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            if (SpatialReference == null)
                // nothing more can be done w/o spatial reference
                return false;

            var handled = base.OnGeoViewDoubleTapped(screenLocation, device);
            // Zoom only happens when the base class did not handle the double tap and zooming is
            // allowed. Holding Control turns it into a zoom out.
            if (handled == false && CurrentInteractionOptions.CanZoom)
            {
                // zoom in or out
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
            return handled;
        }


        internal override bool OnGeoViewTwoFingerTap(Point screenLocation)
        {
            if (SpatialReference == null || !CurrentInteractionOptions.CanZoom)
                // nothing more can be done w/o spatial reference
                return false;

            // zoom out
            CoreReference.InteractionZoomOutAnimated(TransformToDrawSurface(screenLocation), CurrentInteractionOptions.ZoomFactor);

            return true;
        }

        internal override bool OnGeoViewPointerDown()
        {
            CoreReference.InteractionCancelFlick();
            return base.OnGeoViewPointerDown();
        }

        private Point _lastWheelLocation = new Point();

        internal override bool OnGeoViewPointerWheel(Point screenLocation, double rollAmount, DeviceIndependentPointingDevice device)
        {
            // A zero roll is ignored, so there is never a zero power in the zoom below.
            if (SpatialReference == null || !CurrentInteractionOptions.CanMouseWheelZoom || rollAmount == 0)
                // nothing more can be done w/o spatial reference or if zoom is not allowed or rollAmount is zero
                return false;

            // invert the roll amount
            if (CurrentInteractionOptions.WheelZoomDirection == WheelZoomDirection.Inverted)
            {
                rollAmount = -rollAmount;
            }

            // A whole wheel notch (|roll| >= 1) gives one animated zoom step. Smaller, fractional
            // rolls, such as from precision touchpads, zoom continuously around an origin instead.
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
                // if this is the first time, or if the mouse pointer has moved since the last wheel event: set the origin
                if (_isOriginSet == false || _lastWheelLocation != screenLocation)
                {
                    CoreReference.InteractionSetOrigin(TransformToDrawSurface(screenLocation));
                    _lastWheelLocation = screenLocation;
                    _isOriginSet = true;
                }

                SetIsInteracting(true, true);
                // For example ZoomFactor 2 and roll 0.5 give 2.5^0.5, about 1.58. A negative roll
                // gives a value below 1 and zooms the other way.
                CoreReference.InteractionUpdateZoomToOrigin(Math.Pow(CurrentInteractionOptions.ZoomFactor + 0.5, rollAmount));
            }            

            return true;
        }

        private double _currentPointerCount = 0;
        private bool _isOriginSet = false;

        private enum MultitouchManipulationType
            {
                None,
                HeadingPitch,
                RotatePinchZoom
            }

        private MultitouchManipulationType _currentMultitouchType = MultitouchManipulationType.None;
        private double _cumulativeZoomFactor = 0;
        private double _cumulativeRotation = 0;
        private double _cumulativeTranslationX = 0;
        private double _cumulativeTranslationY = 0;

        internal override bool OnGeoViewManipulationDelta(Point origin, Point screenLocation, double translateX, double translateY,
            double scale, double rotation, bool isFlick, DeviceIndependentPointingDevice device)
        {
            if (SpatialReference == null)
                // nothing more can be done w/o spatial reference
                return false;

            if (isFlick)
            {
                if (CurrentInteractionOptions.IsFlickEnabled)
                {
                    // A flick is passed to the core's flick animation and is never reported as
                    // handled.
                    CoreReference.InteractionActivateFlick();
                }
                return false;
            }

            // if number of pointers has changed, then re-set origin
            if (_currentPointerCount != device.PointerCount)
            {
                CoreReference.InteractionSetOrigin(TransformToDrawSurface(origin));
                _isOriginSet = true;

                // if number of pointers was one, or if the number has switched between two and one, then reset the multitouch manipulation type and cumulative manipulation variables
                if (_currentPointerCount == 1 || device.PointerCount == 1)
                {
                    _currentMultitouchType = MultitouchManipulationType.None;
                    _cumulativeTranslationX = 0;
                    _cumulativeTranslationY = 0;
                    _cumulativeRotation = 0;
                    _cumulativeZoomFactor = 0;
                }

                _currentPointerCount = device.PointerCount;
            }

            // A scale of 0 is treated like 1 (no change) because it is not a usable zoom factor.
            var handled = (translateX != 0 || translateY != 0 || rotation != 0 || (scale != 1 && scale != 0))
                && CurrentInteractionOptions.IsEnabled;

            if (handled)
            {
                // set origin if it has not yet been set
                if (!_isOriginSet)
                {
                    CoreReference.InteractionSetOrigin(TransformToDrawSurface(origin));
                    _isOriginSet = true;
                }

                SetIsInteracting(true);

                if (device.PointerCount > 1)
                {
                    // This classifies the gesture once from accumulated movement. Until the
                    // threshold is passed, the frame is left unhandled.
                    GetCurrentMultitouchManipulationType(origin, translateX, translateY, scale, rotation);
                    if (_currentMultitouchType == MultitouchManipulationType.None)
                    {
                        return false;
                    }
                    if (translateX != 0 || translateY != 0)
                    {
                        //PinchZoomRotate
                        if (_currentMultitouchType == MultitouchManipulationType.RotatePinchZoom)
                        {
                            if (CurrentInteractionOptions.CanZoom)
                            {
                                // The pan offset built up while the gesture was being classified
                                // is added to this frame's pan, so that movement is not lost.
                                CoreReference.InteractionUpdatePanOrigin(translateX + _cumulativeTranslationX,
                                    translateY + _cumulativeTranslationY);
                            }
                        }
                        //HeadingPitch
                        else if (_currentMultitouchType == MultitouchManipulationType.HeadingPitch)
                        {
                            //drag of about 480 units down will cause a 90 degree pitch change
                            double tilt = translateY / 480 * (-90);
                            CoreReference.InteractionUpdateRotateAroundOrigin(0, tilt);
                        }
                    }
                    if (rotation != 0)
                    {
                        if (_currentMultitouchType == MultitouchManipulationType.RotatePinchZoom)
                        {
                            // Rotation is used only for pinch/rotate gestures. It includes the
                            // rotation built up before classification.
                            CoreReference.InteractionUpdateRotateAroundOrigin(rotation + _cumulativeRotation, 0);
                        }
                    }

                    if (scale != 1 && scale != 0)
                    {
                        if ((_currentMultitouchType == MultitouchManipulationType.RotatePinchZoom) &&
                            CurrentInteractionOptions.CanZoom)
                        {
                            // The accumulated zoom offset from classification is added to this
                            // frame's scale once.
                            CoreReference.InteractionUpdateZoomToOrigin(scale + _cumulativeZoomFactor);
                        }
                    }

                    // The accumulated values are cleared after they are applied, so they add to
                    // the first classified frame only.
                    _cumulativeTranslationX = 0;
                    _cumulativeTranslationY = 0;
                    _cumulativeRotation = 0;
                    _cumulativeZoomFactor = 0;
                    return true;
                }
                else if (translateX != 0 || translateY != 0)
                {
                    var button = device.PointingDeviceButton;
                    switch (button)
                    {
                        // A middle-button drag does nothing but still counts as handled.
                        case DeviceIndependentPointingDevice.Button.Middle:
                            break;
                        case DeviceIndependentPointingDevice.Button.Right:
                            // A right-button drag orbits the origin: 2000 units across turn the
                            // heading by -360 degrees and 1500 units down change the pitch by
                            // -180.
                            CoreReference.InteractionUpdateRotateAroundOrigin(-360 * translateX / 2000, -180 * translateY / 1500);
                            break;

                        default:
                            CoreReference.InteractionUpdatePanOrigin(translateX, translateY);
                            break;
                    }
                }
            }
            return handled;
        }

        private void GetCurrentMultitouchManipulationType(Point screenLocation, double translateX, double translateY, double scale, double rotation)
        {
            //don't need to do anything if the multitouch manipulation type has already been determined
            if (_currentMultitouchType != MultitouchManipulationType.None)
                return;
            // These totals grow only until a gesture type is chosen, and the early return above
            // stops them after that.
            _cumulativeTranslationX += translateX;
            _cumulativeTranslationY += translateY;
            //the cumulative scale is multiplied, so the scale needs to be applied every time, not just when its total reaches 1
            _cumulativeZoomFactor += scale - 1;
            _cumulativeRotation += rotation;

            double zoomThreshold = 0.060;
            double rotationThreshold = 6;

            double translationThreshold = 25;

            // Pinch or rotate wins over a two-finger drag. More than a 6% total scale change or
            // more than 6 degrees of rotation selects it.
            if ((Math.Abs(_cumulativeZoomFactor) > zoomThreshold) || (Math.Abs(_cumulativeRotation) > rotationThreshold))
            {
                _currentMultitouchType = MultitouchManipulationType.RotatePinchZoom;
            }
            else if ((Math.Abs(_cumulativeTranslationX + _cumulativeTranslationY) > translationThreshold))
            {
                _currentMultitouchType = MultitouchManipulationType.HeadingPitch;
            }

            if (_currentMultitouchType != MultitouchManipulationType.None && !_isOriginSet)
            {
                CoreReference.InteractionSetOrigin(TransformToDrawSurface(screenLocation));
                _isOriginSet = true;
                // The stored offset is moved from "sum of (scale-1)" back to a scale around 1 when
                // the origin is set here.
                _cumulativeZoomFactor += 1;
            }

        }

        internal override void OnGeoViewManipulationComplete(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            // indicate that the user left the view
            SetIsInteracting(false);
            // Clears all gesture state, so the next manipulation sets a new origin and classifies
            // again.
            _isOriginSet = false;
            _currentMultitouchType = MultitouchManipulationType.None;
            _cumulativeTranslationX = 0;
            _cumulativeTranslationY = 0;
            _cumulativeRotation = 0;
            _cumulativeZoomFactor = 0;
            base.OnGeoViewManipulationComplete(screenLocation, device);
        }

        internal override bool OnGeoViewDoubleTapSlideStart(System.Windows.Point screenLocation)
        {
            // The double-tap slide rotates around the point where the slide began.
            CoreReference.InteractionSetOrigin(TransformToDrawSurface(screenLocation));
            return base.OnGeoViewDoubleTapSlideStart(screenLocation);
        }

        internal override bool OnGeoViewDoubleTapSlideDrag(System.Windows.Point screenLocation, double translateX, double translateY)
        {
            if (translateX != 0 || translateY != 0)
            {
                SetIsInteracting(true);
                // 2000 units across turn the heading by 360 degrees, and 1000 units down change
                // the pitch by -180.
                CoreReference.InteractionUpdateHeadingAndPitch(360 * translateX / 2000, -180 * translateY / 1000);
                return true;
            }
            return base.OnGeoViewDoubleTapSlideDrag(screenLocation, translateX, translateY);
        }

        internal override bool OnGeoViewHoldEnded(System.Windows.Point screenLocation, DeviceIndependentPointingDevice device)
        {
            // indicate that the user is no longer interacting with the view
            SetIsInteracting(false);
            return base.OnGeoViewHoldEnded(screenLocation, device);
        }

        /// <summary>The <see cref="SetViewpointCamera"/> method is used to set the current <see cref="SceneView"/>'s Camera.</summary>
        /// <param name="camera">The Camera to set as the new viewing position.</param>
        public void SetViewpointCamera(Camera camera)
        {
            if (camera == null) { throw new ArgumentNullException("camera"); }
            // Setting the camera does nothing when there is no core view.
            CoreReference?.SetViewpointCamera(camera.CoreCamera);
        }

        /// <summary>The <see cref="SetViewpointCameraAsync(Esri.ArcGISRuntime.Mapping.Camera)"/> method is used to animate to the given <see cref="Esri.ArcGISRuntime.Mapping.Camera"/>.</summary>
        /// <param name="camera">The <see cref="Esri.ArcGISRuntime.Mapping.Camera"/> to animate to.</param>
        /// <returns>Returns a task whose result is true if the operation is completed without interruption or false if it was cancelled.</returns>
        /// <exception cref="System.InvalidOperationException">Thrown if the view has not yet initialized.</exception>
        /// <seealso cref="CancelSetViewpointOperations"/>
        public Task<bool> SetViewpointCameraAsync(Camera camera)
        {
            if (camera == null) { throw new ArgumentNullException("camera"); }
            // The core view is checked before the lambda runs so that the caller gets this error
            // synchronously.
            if (this.CoreReference == null) { throw new InvalidOperationException("Cannot set viewpoint before view has initialized."); }
            return SetViewpoint_Internal(() => CoreReference.SetViewpointCameraAsync(camera.CoreCamera));
        }

        /// <summary>The <see cref="SetViewpointCameraAsync(Esri.ArcGISRuntime.Mapping.Camera,TimeSpan)"/> method is used to animate to the given <see cref="Esri.ArcGISRuntime.Mapping.Camera"/>, according to the specified <see cref="TimeSpan"/>.</summary>
        /// <param name="camera">The <see cref="Esri.ArcGISRuntime.Mapping.Camera"/> to animate to.</param>
        /// <param name="duration">The <see cref="TimeSpan"/> duration to animate. This value must be greater than 0.</param>        
        /// <returns>Returns a task whose result is true if the operation is completed without interruption or false if it was cancelled.</returns>
        /// <exception cref="System.InvalidOperationException">Thrown if the view has not yet initialized.</exception>
        /// <exception cref="System.ArgumentNullException"> Thrown if the camera is null.</exception>  
        public Task<bool> SetViewpointCameraAsync(Camera camera, TimeSpan duration)
        {
            if (camera == null) { throw new ArgumentNullException("camera"); }
            if (CoreReference == null) { throw new InvalidOperationException("Cannot set viewpoint before view has initialized."); }
            // The duration is passed as float seconds, e.g. 1.5 s becomes 1.5f.
            return SetViewpoint_Internal(() => CoreReference.SetViewpointCameraAsync(camera.CoreCamera, (float)duration.TotalSeconds));
        }

        /// <summary>The <see cref="CancelSetViewpointOperations"/> method cancels any and all previous animating operations on the geographic SceneView geometry or container.</summary>
        /// <remarks>
        /// If the SceneView is in the middle of an animation (which is documented to be drawn for a specific duration), this method will kill any 
        /// such leftover animations.
        /// </remarks>
        public override void CancelSetViewpointOperations()
        {
            // A running flick is stopped first, or it would keep moving the camera after the
            // animation is cancelled.
            if (DeviceInteractionHandler != null)
            {
                // cancel the outstanding flick operation
                DeviceInteractionHandler.CancelFlick();
            }

            if (CoreReference != null)
            {
                try
                {
                    // Set the ViewpointCamera to the current camera to cancel any animations in progress.
                    using (var camera = CoreReference.GetCurrentViewpointCamera())
                    {
                        // Setting the current camera without animation replaces any animation that
                        // is running. A failure here, when there is no current camera, is ignored.
                        CoreReference.SetViewpointCamera(camera);
                    }
                }
                catch (Exception)
                {
                    // not a supported operation - no current camera
                }
            }
        }

        internal override void OnRaiseViewpointChanged()
        {
            base.OnRaiseViewpointChanged();
            // Camera has no backing field, so its change is raised from each viewpoint change.
            OnPropertyChanged(nameof(Camera));
        }

        /// <summary>API: Identifies the <see cref="SceneView.Scene"/> dependency property.</summary>
        public static readonly DependencyProperty SceneProperty =
            DependencyProperty.Register("Scene", typeof(Scene), typeof(SceneView),
                new PropertyMetadata(null, OnScenePropertyChanged));

        /// <summary>API: Gets or sets the <see cref="Scene"/> displayed in the SceneView.</summary>
        /// <value>A <see cref="Scene"/>.</value>
        [TypeConverter(typeof(SceneConverter))]
        public Scene Scene
        {
            get { return GetValue(SceneProperty) as Scene; }
            set { this.SetValue(SceneProperty, value); }
        }

        private bool _sceneChangedReentrancyFlag;

        private static void OnScenePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // guard for reentrancy
            var sceneView = (d as SceneView);
            // The flag stops the revert below from pushing the old scene back into the core.
            if (!sceneView._sceneChangedReentrancyFlag)
            {
                sceneView.UpdateCoreSceneOnScenePropertyChanged(e.OldValue as Scene, e.NewValue as Scene);
            }
        }

        private void UpdateCoreSceneOnScenePropertyChanged(Scene oldScene, Scene newScene)
        {
            // At design time the scene is not sent to the core.
            if (DesignTime.IsDesignMode) { return; }

            if (newScene != null)
            {
                try
                {
                    CoreReference.Scene = newScene.CoreScene;
                }
                catch
                {
                    // exception re-thrown: set the value back, in case someone tries to catch 
                    _sceneChangedReentrancyFlag = true;
                    // If the core rejects the scene, the property is reset to the old scene before
                    // the error is thrown again, so the property matches what the core shows.
                    Scene = oldScene;
                    _sceneChangedReentrancyFlag = false;
                    throw;
                }
            }
            else
            {
                CoreReference.Scene = null;
            }
        }

        /// <summary>API: Identifies the <see cref="AnalysisOverlays"/> dependency property.</summary>
        public static readonly DependencyProperty AnalysisOverlaysProperty =
            DependencyProperty.Register("AnalysisOverlays", typeof(AnalysisOverlayCollection), typeof(SceneView), new PropertyMetadata(null, OnAnalysisOverlaysChanged));
        /// <summary>API: Gets or sets the collection of <see cref="AnalysisOverlay"/>s displayed in this <see cref="SceneView"/>'s <see cref="Scene"/>.</summary>
        /// <value>An <see cref="AnalysisOverlayCollection"/> of <see cref="AnalysisOverlay"/>s.</value>
        public AnalysisOverlayCollection AnalysisOverlays
        {
            get { return this.GetValue(AnalysisOverlaysProperty) as AnalysisOverlayCollection; }
            set { SetValue(AnalysisOverlaysProperty, value); }
        }

        private static void OnAnalysisOverlaysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sceneView = (SceneView)d;
            var newOverlaysCollection = e.NewValue as AnalysisOverlayCollection;
            var oldOverlaysCollection = e.OldValue as AnalysisOverlayCollection;
            // if in design mode, no need to propagate to core
            if (DesignTime.IsDesignMode)
                return;
            // Assigning the core overlays only when they differ avoids setting the same core
            // collection again. A null collection clears the core's overlays.
            if (sceneView.CoreReference.AnalysisOverlays != newOverlaysCollection?.CoreReference)
                sceneView.CoreReference.AnalysisOverlays = newOverlaysCollection?.CoreReference;
        }

        /// <summary>API: Identifies the <see cref="ImageOverlays"/> dependency property.</summary>
        public static readonly DependencyProperty ImageOverlaysProperty =
            DependencyProperty.Register("ImageOverlays", typeof(ImageOverlayCollection), typeof(SceneView), new PropertyMetadata(null, OnImageOverlaysPropertyChanged));

        /// <summary>API: Gets the collection of imagery overlays displayed and managed with this SceneView.</summary>
        /// <value>An <see cref="ImageOverlayCollection"/>.</value>
        public ImageOverlayCollection ImageOverlays
        {
            get { return this.GetValue(ImageOverlaysProperty) as ImageOverlayCollection; }
            set { SetValue(ImageOverlaysProperty, value); }
        }

        private static void OnImageOverlaysPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sceneView = (SceneView)d;
            var newOverlaysCollection = e.NewValue as ImageOverlayCollection;
            // if in design mode, no need to propagate to core
            if (DesignTime.IsDesignMode)
                return;
            // Same rule as for analysis overlays: only a different core collection is assigned,
            // and null clears it.
            if (sceneView.CoreReference.ImageOverlays != newOverlaysCollection?.CoreReference)
                sceneView.CoreReference.ImageOverlays = newOverlaysCollection?.CoreReference;
        }

        /// <summary>API: Gets the current <see cref="Camera"/> for this view.</summary>
        /// <value>A <see cref="Camera"/>.</value>
        public Camera Camera
        {
            // Each get wraps the core's current camera in a new Camera object.
            get { return Camera.CreateFromCore(CoreReference.GetCurrentViewpointCamera()); }
        }

        /// <summary>API: Gets the current view field of view angle.</summary>
        /// <value>A Value between 0 and 180 (inclusive), or <see cref="double.NaN"/> if no view yet exists.</value>
        public double FieldOfView
        {
            // NaN means there is no core view yet.
            get { return CoreReference?.FieldOfView ?? double.NaN; }
        }

        /// <summary>API: Gets the current view field of view distortion ratio.</summary>
        /// <value>A Value between 1 and 2 (inclusive).</value>
        public double FieldOfViewDistortionRatio
        {
            get
            {
                // Without a core view this reports 1.
                return CoreReference?.FieldOfViewDistortionRatio ?? 1;
            }
        }

        /// <summary>API: Identifies the <see cref="CameraController"/> dependency property.</summary>
        public static readonly DependencyProperty CameraControllerProperty =
            DependencyProperty.Register("CameraController", typeof(CameraController), typeof(SceneView),
                new PropertyMetadata(null, OnCameraControllerPropertyChanged));

        /// <summary>API: Gets or sets the <see cref="CameraController"/> to indicate the current camera controls in this SceneView.</summary>
        /// <value>A <see cref="CameraController"/>.</value>
        /// <remarks>The camera controller determines whether the SceneView's camera traverses the globe or starts a contextual orbit based on elevation.</remarks>
        public CameraController CameraController
        {
            get { return GetValue(CameraControllerProperty) as CameraController; }
            set { SetValue(CameraControllerProperty, value); }
        }

        private bool _isCameraControllerInitializing;

        private static void OnCameraControllerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sceneView = (SceneView)d;
            if (sceneView._isCameraControllerInitializing)
            {
                return;
            }
            // A null controller gives the core a new GlobeCameraController, while the property
            // itself stays null.
            var value = e.NewValue as CameraController ?? new GlobeCameraController();
            sceneView.CoreReference.CameraController = value.CoreCameraController;
        }

        // initialize the CameraControllerProperty without firing any property change events
        // The default value and this method should be in sync (what is returned by default).
        private void InitializeCameraController()
        {
            try
            {
                // The flag stops the change callback from sending the controller it just read back
                // to the core. The finally block clears it even if reading fails.
                _isCameraControllerInitializing = true;
                SetValue(CameraControllerProperty, CameraController.CreateFromCore(CoreReference.CameraController));
            }
            finally
            {
                _isCameraControllerInitializing = false;
            }
        }

        /// <summary>API: <see cref="DependencyProperty"/> backing for <see cref="AtmosphereEffect"/>.</summary>
        public static readonly DependencyProperty AtmosphereEffectProperty =
            DependencyProperty.Register("AtmosphereEffect", typeof(AtmosphereEffect), typeof(SceneView), new PropertyMetadata(AtmosphereEffect.HorizonOnly, OnAtmosphereEffectPropertyChanged));

        /// <summary>
        /// Gets or sets the atmosphere simulation on the entire map.
        /// </summary>
        /// <value>The effect causes light to be scattered through the atmosphere based on the camera's
        /// position relative to the planets.</value>
        public AtmosphereEffect AtmosphereEffect
        {
            get { return (AtmosphereEffect)GetValue(AtmosphereEffectProperty); }
            set { SetValue(AtmosphereEffectProperty, value); }
        }

        private static void OnAtmosphereEffectPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SceneView sceneView = (SceneView)d;
            AtmosphereEffect newValue = (AtmosphereEffect)e.NewValue;
            sceneView.CoreReference.AtmosphereEffect = newValue;
        }

        /// <summary>API: <see cref="DependencyProperty"/> backing for <see cref="SunLighting"/>.</summary>
        public static readonly DependencyProperty SunLightingProperty =
            DependencyProperty.Register("SunLighting", typeof(LightingMode), typeof(SceneView), new PropertyMetadata(LightingMode.NoLight, OnSunlightingPropertyChanged));

        /// <summary>
        /// Gets or sets how the scene is lit with sun light.
        /// </summary>
        /// <value>Allows the SceneView light and shadows to be set and controlled. Must be set to a <see cref="LightingMode"/> enumeration</value>
        public LightingMode SunLighting
        {
            get { return (LightingMode)GetValue(SunLightingProperty); }
            set { SetValue(SunLightingProperty, value); }
        }

        private static void OnSunlightingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SceneView sceneView = (SceneView)d;
            LightingMode newValue = (LightingMode)e.NewValue;
            sceneView.CoreReference.SunLighting = newValue;
        }

        /// <summary>API: <see cref="DependencyProperty"/> backing for <see cref="SunTime"/>.</summary>
        public static readonly DependencyProperty SunTimeProperty =
            DependencyProperty.Register("SunTime", typeof(DateTimeOffset), typeof(SceneView), new PropertyMetadata(new DateTimeOffset(2000, 9, 22, 12, 0, 0, TimeSpan.Zero), OnSunTimePropertyChanged));

        /// <summary>
        /// Gets or sets the date, time and time zone offset of the <see cref="SceneView"/>'s solar time.
        /// </summary>
        /// <value>
        /// The value is a <see cref="DateTimeOffset"/> representing the local time of the SceneView, and its difference from UTC.
        ///</value>
        /// <remarks> Used to determine the time of day and UTC timezone, to be used for sun shadow position and if <see cref="SceneView.SunLighting"/> is set to <see cref="LightingMode.LightAndShadows"/>.</remarks>
        /// <seealso cref="SceneView.SunLighting"/>
        public DateTimeOffset SunTime
        {
            get { return (DateTimeOffset)GetValue(SunTimeProperty); }
            set { SetValue(SunTimeProperty, value); }
        }

        private static void OnSunTimePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SceneView sceneView = (SceneView)d;
            DateTimeOffset newValue = (DateTimeOffset)e.NewValue;
            // The offset is passed together with the time so that the core can place the sun for
            // that time zone.
            sceneView.CoreReference.SunTime = newValue.ToCoreDateTime(hasTimeZone: true);
        }

        /// <summary>API: <see cref="DependencyProperty"/> backing for <see cref="AmbientLightColor"/>.</summary>
        public static readonly DependencyProperty AmbientLightColorProperty =
            DependencyProperty.Register("AmbientLightColor", typeof(Color), typeof(SceneView), new PropertyMetadata(Color.FromArgb(255, 220, 220, 220), OnAmbientLightColorPropertyChanged));

        /// <summary>
        /// Gets or sets the ambient light color of the <see cref="SceneView"/>.
        /// </summary>
        /// <value>
        /// The value is a <see cref="Color"/> that will illuminate all pixels equally regardless of normal or distance from the source.
        ///</value>
        /// <remarks> Used in rendering a scene giving it a uniform hue, for example, argb(255, 255, 0, 0) would give a scene a red tint.</remarks>
        /// <seealso cref="SceneView.SunLighting"/>
        public Color AmbientLightColor
        {
            get { return (Color)GetValue(AmbientLightColorProperty); }
            set { SetValue(AmbientLightColorProperty, value); }
        }

        private static void OnAmbientLightColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SceneView sceneView = (SceneView)d;
            Color newValue = (Color)e.NewValue;
            sceneView.CoreReference.AmbientLightColor = newValue.FromColorToCore();
        }

        /// <summary>API: <see cref="DependencyProperty"/> backing for <see cref="SpaceEffect"/>.</summary>
        public static readonly DependencyProperty SpaceEffectProperty =
            DependencyProperty.Register("SpaceEffect", typeof(SpaceEffect), typeof(SceneView), new PropertyMetadata(SpaceEffect.Stars, OnSpaceEffectPropertyChanged));

        /// <summary>
        /// Gets or sets how the area above the atmosphere is rendered in the SceneView. 
        /// </summary>
        /// <value>
        /// The effect determines how the space around planets is rendered.
        ///</value>
        public SpaceEffect SpaceEffect
        {
            get { return (SpaceEffect)GetValue(SpaceEffectProperty); }
            set { SetValue(SpaceEffectProperty, value); }
        }

        private static void OnSpaceEffectPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SceneView sceneView = (SceneView)d;
            // This cast converts by numeric value, so SpaceEffect and CoreSpaceEffect must keep
            // the same values.
            sceneView.CoreReference.SpaceEffect = (RuntimeCoreNet.GeneratedWrappers.CoreSpaceEffect)e.NewValue;
        }

        /// <summary>API: Identifies the <see cref="SceneView.InteractionOptions"/> dependency property.</summary>
        public static readonly DependencyProperty InteractionOptionsProperty =
            DependencyProperty.Register(nameof(InteractionOptions), typeof(SceneViewInteractionOptions),
                typeof(SceneView), new PropertyMetadata(null, OnInteractionOptionsPropertyChanged));

        /// <summary>API: Gets or sets the <see cref="SceneViewInteractionOptions"/> used in this SceneView.</summary>
        /// <value>A <see cref="SceneViewInteractionOptions"/> object containing settings used by the SceneView.</value>
        public SceneViewInteractionOptions InteractionOptions
        {
            get { return GetValue(InteractionOptionsProperty) as SceneViewInteractionOptions; }
            set { SetValue(InteractionOptionsProperty, value); }
        }

        private static void OnInteractionOptionsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SceneView).CurrentInteractionOptions = e.NewValue as SceneViewInteractionOptions ?? new SceneViewInteractionOptions();
        }
    }
}
