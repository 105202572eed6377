using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Internal;
using Esri.ArcGISRuntime.Internal.Tracing;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Ogc;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using Microsoft.Win32;
using RuntimeCoreNet;
using RuntimeCoreNet.GeneratedWrappers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Esri.ArcGISRuntime.UI.Controls
{
    using Geometry = Esri.ArcGISRuntime.Geometry.Geometry;
    using MapPoint = Esri.ArcGISRuntime.Geometry.MapPoint;
    using Size = System.Windows.Size;
    using Viewpoint = Esri.ArcGISRuntime.Mapping.Viewpoint;
    using Timer = System.Timers.Timer;
    using Grid = System.Windows.Controls.Grid;
    using HorizontalAlignment = System.Windows.HorizontalAlignment;
    using VerticalAlignment = System.Windows.VerticalAlignment;

    /// <summary>
    /// Abstract base for the map and scene views. Owns the DirectX surface, the core view
    /// callbacks, the overlay and callout layers and the attribution area. The template must supply
    /// a Border named "MapSurface" for anything to render; "Overlay", "AttributionArea" and
    /// "EsriLogo" are optional.
    /// </summary>
    [TemplatePart(Name = "MapSurface", Type = typeof(Border))]
    /// <summary>
    /// Represents the abstract WPF control from which <see cref="Esri.ArcGISRuntime.UI.Controls.MapView"/> and <see cref="Esri.ArcGISRuntime.UI.Controls.SceneView"/> inherits. A GeoView displays map, scene, or tile layer content.
    /// </summary>
    public abstract class GeoView : Control, ICoreCallback_GeoView_LockSurface, IDxSurfaceSource, ICoreCallback_GeoView_NavigationChanged, ICoreCallback_GeoView_DrawStatusChanged, ICoreCallback_GeoView_LayerViewStateChanged, ICoreCallback_GeoView_SpatialReferenceChanged, ICoreCallback_GeoView_ViewpointChanged, ICoreCallback_GeoView_AttributionChanged, ICoreCallback_GeoView_TimeExtentChanged, IGeoView, INotifyPropertyChanged, ICoreCallback_GeoView_PauseCompleted
    {
        private Border _mapSurfaceElement;
        private IDxSurfaceImage _dxSurfaceImage;
        private Border _overlayBorder;
        private FrameworkElement _attributionArea;
        /// <summary>
        /// Chooses between a hosted surface that renders on its own thread and a legacy surface
        /// that renders on the UI thread. It also decides where pending resizes get applied.
        /// </summary>
        private bool _useSecondaryUiRenderingThread; // allow rendering to happen on a secondary render thread
        private bool _isRemoteDesktop; // slow down uin thread if running on a remote desktop
        private double _logoHeight; // Esri logo height, used for ViewInsets calculation
        /// <summary>
        /// Guarded by _pendingResizeLock, because the render thread reads it while the UI thread
        /// writes it.
        /// </summary>
        private bool _hasPendingResize; // set to true when DirectX surface size needs to be updated
        /// <summary>
        /// Set when an applied resize also changed the screen scale, and cleared when the next
        /// surface lock passes it on.
        /// </summary>
        private bool _pendingDpiChanged; // set to true when DPI has changed
        /// <summary>
        /// Set when a resized frame is unlocked. The overlay panel is re-arranged only after a
        /// later frame that is not itself a resize.
        /// </summary>
        private bool _overlayNeedsArrange; // set to true when an element size has changed
        private RenderingMode _dxRenderingMode = RenderingMode.Unknown;
        private Callout _callout; // mapview/sceneview callout

        // AttributionArea state
        private const string PoweredByString = "Powered by Esri";


        private float _currentDpi = 96.0F;

        // Rendering Diagnostic Metrics
        private long renderBegin = -1;
        private long renderEnd = -1;

        private readonly CoreGeoView _coreReference;
        private static readonly CoreGraphicAPIType s_GraphicAPIType;

        internal readonly UserInteractionHandler DeviceInteractionHandler;

        /// <summary>
        /// Runs once per process before any view exists. Registers the dependency properties,
        /// selects DirectX as the core graphics API, and fails hard if no compiled shaders are
        /// installed.
        /// </summary>
        static GeoView()
        {
            GraphicsOverlaysProperty = DependencyProperty.Register(nameof(GraphicsOverlays), typeof(GraphicsOverlayCollection), typeof(GeoView), new PropertyMetadata(null, OnGraphicsOverlaysPropertyChanged));
            IsAttributionTextVisibleProperty = DependencyProperty.Register(nameof(IsAttributionTextVisible), typeof(bool), typeof(GeoView), new PropertyMetadata(true, OnIsAttributionTextVisiblePropertyChanged));
            ViewInsetsProperty = DependencyProperty.Register(nameof(ViewInsets), typeof(Thickness), typeof(GeoView), new PropertyMetadata(new Thickness(0.0), OnViewInsetsPropertyChanged));
            TimeExtentProperty = DependencyProperty.Register(nameof(TimeExtent), typeof(TimeExtent), typeof(GeoView), new PropertyMetadata(null, OnTimeExtentPropertyChanged));
            OverlaysProperty = DependencyProperty.Register(nameof(Overlays), typeof(OverlayItemsControl), typeof(GeoView), new PropertyMetadata(null, OnOverlaysPropertyChanged));
            ViewOverlayAnchorProperty = DependencyProperty.RegisterAttached("ViewOverlayAnchor", typeof(MapPoint), typeof(GeoView), new PropertyMetadata(null, OnViewOverlayAnchorPropertyChanged));
            SelectionPropertiesProperty = DependencyProperty.Register(nameof(SelectionProperties), typeof(SelectionProperties), typeof(GeoView), new PropertyMetadata(null, OnSelectionPropertiesPropertyChanged));
            LabelingProperty = DependencyProperty.Register(nameof(Labeling), typeof(ViewLabelProperties), typeof(GeoView), new PropertyMetadata(null, OnLabelingPropertyChanged));
            s_gcGeoViewHandles = new Dictionary<GeoView, GCHandle>();
            ArcGISRuntimeEnvironment.IsDesignMode = DesignTime.IsDesignMode;
            ArcGISRuntimeEnvironment.OnBeforeFirstUseOfGeneratedWrapper();

            // Tell core what graphics API we're using
            s_GraphicAPIType = CoreGraphicAPIType.DirectX;

            // Don't try to find shaders on disk if in design mode--they're never going to be used anyway
            if (!DesignTime.IsDesignMode)
            {
                // When no install path is known, this becomes the relative path
                // "resources\shaders", which is then resolved against the process working
                // directory.
                var shadersPath = Path.Combine(ArcGISRuntimeEnvironment.CurrentInstallPath ?? "", "resources", "shaders");
                // The folder must exist and contain at least one .cso file. Otherwise every view
                // construction fails with this exception.
                if (!Directory.Exists(shadersPath) || !Directory.EnumerateFiles(shadersPath, "*.cso").Any())
                    throw new InvalidOperationException("Cannot initialize GeoView. Shaders not found in " + shadersPath);
            }

            CoreArcGISRuntimeEnvironment.SetGraphicsAPI(s_GraphicAPIType);

            // Register hooks to playback audio in identify results.
            AudioPlayer.Register();
        }

        /// <summary>
        /// Keeps the core view for the control's lifetime. Load, unload and dispose all go through
        /// this reference.
        /// </summary>
        internal GeoView(CoreGeoView geoView)
        {
            // Keep a reference to the core object so that we can tell it we've disposed
            _coreReference = geoView;

            // Create interaction handler
            DeviceInteractionHandler = this.CreateInteractionHandler();

            // Create an overlay panel that we can add to the view's overlay area
            Overlays = new OverlayItemsControl();

            // Cancel pending navigation operations when the control is unloaded (e.g. when the window is closed)
            Unloaded += (s, e) => CancelSetViewpointOperations();

            // Registers this control as the core's callback target. The core can raise events from
            // this point on, even before a template is applied.
            Initialize(geoView);
        }

        /// <summary>
        /// Initalization (for internal use only)
        /// </summary>
        internal void Initialize(CoreGeoView geoView)
        {
            // Sets the default style key to the base type, so MapView and SceneView share a single
            // default template.
            DefaultStyleKey = typeof(GeoView);

            // Use secondary rendering unless this feature is disabled
            _useSecondaryUiRenderingThread = !Switches.DisableSecondaryUIThread;

            // Runs before the core callbacks are registered. While its flag is set, the initial
            // wrapper values are not pushed back into the core.
            InitializeDependencyProperties();

            // Subscribe to callbacks from the core
            geoView.SetDrawStatusChangedCallback(this);
            geoView.SetLayerViewStateChangedCallback(this);
            geoView.SetNavigationChangedCallback(this);
            geoView.SetSpatialReferenceChangedCallback(this);
            geoView.SetViewpointChangedCallback(this);
            geoView.SetAttributionChangedCallback(this);
            geoView.SetTimeExtentChangedCallback(this);

            // Only subscribes to the timer here. SetIsInteracting is what starts it.
            _isInteractingResetTimer.Elapsed += IsInteractingResetTimer_Elapsed;
        }

        #region Template

        /// <summary>
        /// Called when a new template was applied
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Tears down any previous surface before building one from the new template. Rendering
            // stops first, so the core never writes into a surface that is being detached.
            base.OnApplyTemplate();

            // Unloading previous map surface
            if (_mapSurfaceElement != null)
            {
                // Stops the surface and clears the device's lock callbacks before the handlers and
                // child are removed.
                StopRendering();

                // remove event handlers
                if(_dxSurfaceImage != null)
                    _dxSurfaceImage.DpiChanged -= DxSurfaceImage_DpiChanged;
                _dxSurfaceImage = null;

                _mapSurfaceElement.SizeChanged -= SurfaceImage_SizeChanged;
                _mapSurfaceElement.Loaded -= MapSurfaceElement_Loaded;
                _mapSurfaceElement.Unloaded -= MapSurfaceElement_Unloaded;

                _mapSurfaceElement.Child = null;
                _mapSurfaceElement = null;

                // Let the UI Interaction handler know about the event element
                (DeviceInteractionHandler as Esri.ArcGISRuntime.UI.DesktopDeviceInteractionHandler)?.UpdateEventElement(null);
            }

            if (_overlayBorder != null)
            {
                _overlayBorder.Child = null;
                _overlayBorder = null;
            }
            // The callout belongs to the old template's panel. A new one is created below if the
            // new template has an "Overlay" part.
            _callout = null;

            // Find the map surface and other elements
            var mapElement = GetTemplateChild("MapSurface");
            // Without a Border named "MapSurface" there is no render surface, and the pointer
            // handler keeps a null event element.
            _mapSurfaceElement = mapElement as Border;
            if (_mapSurfaceElement != null)
            {
                if (DesignTime.IsDesignMode)
                {
                    // Show a design-time preview image
                    LoadDesignTimePreview(_mapSurfaceElement);
                }
                else
                {
                    // Create DirectX surface image drawn inside Border
                    if (_useSecondaryUiRenderingThread)
                        _dxSurfaceImage = new HostedSurfaceElement(this);
                    else
                        _dxSurfaceImage = new LegacySurface(this);

                    // Subscribe to DPI Changed to control when the DX surface is rendered with new DPI, this eliminates blurry rendering while changing monitor dpi
                    _dxSurfaceImage.DpiChanged += DxSurfaceImage_DpiChanged;

                    // The surface container becomes the Border's only child, replacing whatever
                    // the template put there.
                    _mapSurfaceElement.Child = _dxSurfaceImage.SurfaceContainer;

                    // Force LTR; we can't do RTL with DirectX rendering
                    _mapSurfaceElement.FlowDirection = FlowDirection.LeftToRight;

                    // Hook core up so it can get render buffer info, notifications, etc.
                    _mapSurfaceElement.SizeChanged += SurfaceImage_SizeChanged;
                    // Loaded creates the device and starts rendering. Unloaded pauses the core and
                    // disposes the device.
                    _mapSurfaceElement.Loaded += MapSurfaceElement_Loaded;
                    _mapSurfaceElement.Unloaded += MapSurfaceElement_Unloaded;

                    // Let the UI Interaction handler know about the event element
                    (DeviceInteractionHandler as Esri.ArcGISRuntime.UI.DesktopDeviceInteractionHandler)?.UpdateEventElement(_mapSurfaceElement);
                }
            }

            _overlayBorder = GetTemplateChild("Overlay") as Border;
            if (_overlayBorder != null)
            {
                // The overlay panel is one long-lived instance created with the control, so it
                // moves from template to template.
                _overlayBorder.Child = _overlayElementsPanel;

                // The callout is only created when the overlay Border sits in a Panel. With any
                // other parent, callouts silently do nothing.
                if (_overlayBorder.Parent is Panel parent)
                {
                    // Create callout
                    // This is a child of the overlay, but sibling to Overlay panel so that it can be in a higher visual layer (z-order)
                    // This is to allow manual hit-testing to pass events to the view
                    _callout = new Callout { Visibility = Visibility.Collapsed };

                    // Added after the overlay Border, so it draws above every overlay item.
                    parent.Children.Add(_callout);
                }
            }

            _attributionArea = GetTemplateChild("AttributionArea") as FrameworkElement;
            if (_attributionArea != null)
            {
                // Apply the current value of IsAttributionTextVisible to the template part
                _attributionArea.Visibility = IsAttributionTextVisible ? Visibility.Visible : Visibility.Collapsed;

                // Set focus handlers on attribution area so user can expand it
                _attributionArea.MouseLeftButtonDown += (s, e) => _attributionArea.Focus();
                // A tap gives the area focus, and getting focus expands it. Losing focus collapses
                // it again.
                _attributionArea.StylusSystemGesture += (s, e) => { if (e.SystemGesture == SystemGesture.Tap) _attributionArea.Focus(); };

                _attributionArea.Focusable = true;
                _attributionArea.LostFocus += (s, e) => CollapseAttribution();
                _attributionArea.GotFocus += (s, e) => ExpandAttribution();

                // Adjust view insets to allow room for the logo
                var logo = GetTemplateChild("EsriLogo") as FrameworkElement;
                // The logo height feeds the bottom view inset, so a change in logo size must
                // recompute the insets.
                if (logo != null)
                    logo.SizeChanged += Logo_SizeChanged;
            }

            // Initialize ViewInsets
            UpdateViewInsets();
        }

        /// <summary>
        /// Design-time only. Shows an embedded "&lt;TypeName&gt;DesignImage.jpg" resource plus a
        /// background colour for each view type. If the resource is missing, only the background is
        /// shown.
        /// </summary>
        private void LoadDesignTimePreview(DependencyObject element)
        {
            if (!DesignTime.IsDesignMode)
                return;

            var border = element as Border;
            if (border == null)
                return;

            var image = new Image { Stretch = Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
            var type = GetType();
            var imageName = $"{type.Name}DesignImage.jpg";
            using (var stream = type.GetTypeInfo().Assembly.GetManifestResourceStream("Esri.ArcGISRuntime.UI.Controls." + imageName))
            {
                if (stream != null)
                {
                    border.Child = image;
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.StreamSource = stream;
                    // EndInit happens while the stream is still open. The bitmap's default cache
                    // option reads the stream at that point.
                    bitmap.EndInit();
                    image.Source = bitmap;
                }
            }

            if (this is MapView)
                border.Background = new SolidColorBrush(Color.FromArgb(255, 208, 207, 211));
            else if (this is SceneView)
                border.Background = new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// A DPI change keeps the same layout size, so a resize is forced with old and new sizes
        /// equal. The resize path then recomputes the pixel size and sets the pending DPI flag.
        /// </summary>
        private void DxSurfaceImage_DpiChanged(object sender, EventArgs e)
        {
            if (_dxSurfaceImage == null)
                return;

            // Force a size changed to happen when the dpi changes, resize code path will request proper resource size and set pending dpi flag
            OnSurfaceSizeChanged(_dxSurfaceImage.SurfaceContainer.ActualWidth, _dxSurfaceImage.SurfaceContainer.ActualHeight, _dxSurfaceImage.SurfaceContainer.ActualWidth, _dxSurfaceImage.SurfaceContainer.ActualHeight);
        }

        /// <summary>
        /// Not subscribed by the template code here. The template wires taps inline to Focus
        /// instead.
        /// </summary>
        private void AttributionArea_StylusSystemGesture(object sender, StylusSystemGestureEventArgs e)
        {
            if (e.SystemGesture == SystemGesture.Tap)
                ExpandAttribution();
        }

        private void ExpandAttribution()
        {
            VisualStateManager.GoToState(this, "ExpandedAttribution", true);
        }

        private void CollapseAttribution()
        {
            VisualStateManager.GoToState(this, "CollapsedAttribution", true);
        }

        /// <summary>
        /// Recomputes insets only on a real height change, so repeated layout passes at the same
        /// height do nothing.
        /// </summary>
        private void Logo_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_logoHeight != e.NewSize.Height)
            {
                _logoHeight = e.NewSize.Height;
                UpdateViewInsets();
            }
        }

        private void SurfaceImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnSurfaceSizeChanged(e.PreviousSize.Width, e.PreviousSize.Height, e.NewSize.Width, e.NewSize.Height);
        }

        /// <summary>
        /// Shutdown is subscribed only after a successful load attempt, so closing the dispatcher
        /// still pauses the core and releases the device.
        /// </summary>
        private async void MapSurfaceElement_Loaded(object sender, RoutedEventArgs e)
        {
            await OnLoadedAsync();

            this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
        }

        /// <summary>
        /// Runs when the dispatcher shuts down without an Unloaded event. It unsubscribes itself so
        /// it cannot run twice.
        /// </summary>
        private async void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            await OnUnloadedAsync();

            this.Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
        }

        /// <summary>
        /// Unsubscribes from shutdown, since the device has already been released by this path.
        /// </summary>
        private async void MapSurfaceElement_Unloaded(object sender, RoutedEventArgs e)
        {
            await OnUnloadedAsync();

            this.Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
        }

        /// <summary>
        /// Gets the initial default device pixel density used by a <see cref="GeoView"/>.
        /// </summary>
        /// <remarks>
        /// The initial default device pixel density is 96.0.
        /// </remarks>
        /// <returns>The initial default device pixel density value.</returns>
        internal static float GetInitialDpi()
        {
            return 96.0F;
        }

        /// <summary>
        /// Gets the device pixel density value of the presenter that communicates with the app's content and user.
        /// </summary>
        /// <returns>The device pixel density value.</returns>
        internal float GetDpi()
        {
            // For example, a scale factor of 1.25 gives 120 DPI.
            return (float)(GetScaleFactor() * 96.0);
        }

        /// <summary>
        /// Ratio of physical pixels to device-independent units. It is always 1.0 in the designer,
        /// where there is no real presentation source.
        /// </summary>
        internal double GetScaleFactor()
        {
            if (DesignTime.IsDesignMode)
                return 1.0;
            return DpiHelper.GetScaleFactor(this);
        }

        #endregion

        #region Resizing

        // A lock used to synchronize access to _pendingResize
        private object _pendingResizeLock = new object();

        // the size to be applied when it's safe to do so
        private Size _pendingResize = Size.Empty;
        private float _pendingScaleFactor = 1.0f;

        /// <summary>
        /// Records the newest requested pixel size, overwriting any older one that has not yet been
        /// applied, so only the latest size reaches the core.
        /// </summary>
        private void SetPendingResize(int newWidth, int newHeight, double scaleFactor)
        {
            lock (_pendingResizeLock)
            {
                _pendingResize = new Size(newWidth, newHeight);
                _pendingScaleFactor = (float)scaleFactor;
                _hasPendingResize = true;
            }

            // apply it if we're not using a secondary rendering thread
            if (!_useSecondaryUiRenderingThread && !_dxSurfaceImage?.IsSurfaceLocked == true)
                ApplyPendingResize();
        }

        private bool HasPendingResize
        {
            get
            {
                lock (_pendingResizeLock)
                    return _hasPendingResize;
            }
        }

        /// <summary>
        /// Runs on whichever thread is driving rendering. Under the lock it pushes the scale first
        /// and then the size, so the core resizes at the new density. Calling it again with nothing
        /// pending is a no-op.
        /// </summary>
        internal void ApplyPendingResize()
        {
            lock (_pendingResizeLock)
            {
                if (_pendingResize.IsEmpty)
                    return;

                // A scale change marks the next surface lock as DPI-changed, so the surface is
                // recreated at the new density rather than stretched.
                if (_pendingScaleFactor != _currentCoreScreenScale)
                {
                    _pendingDpiChanged = true;
                    SetCoreScreenScale(_pendingScaleFactor);
                }

                // For example, a pending scale of 1.5 gives 144 DPI.
                _currentDpi = _pendingScaleFactor * 96.0F;

                ResizeCoreView((int)_pendingResize.Width, (int)_pendingResize.Height);
                OnSizeAppliedToCoreView();

                _pendingResize = Size.Empty;
                // Resets to the empty state that the IsEmpty check above treats as "nothing to
                // do".
                _pendingScaleFactor = 1.0f;
                _hasPendingResize = false;
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Called by the core before it draws into the surface, possibly from a render thread, so
        /// UI work is posted to the dispatcher when this is not the UI thread.
        /// </summary>
        void ICoreCallback_GeoView_LockSurface.LockSurfaceRequested(bool wasResized)
        {
            if (_dxSurfaceImage == null)
                return;

            // Update view insets when surface is initialized or was resized
            if (!_dxSurfaceImage.IsSurfaceInitialized | wasResized)
            {
                if (Dispatcher.CheckAccess())
                    UpdateViewInsets();
                else
                    Dispatcher.InvokeAsync(UpdateViewInsets, DispatcherPriority.Render);
            }

            // The pending DPI flag is passed on exactly once and then cleared.
            _dxSurfaceImage.LockSurfaceRequested(wasResized, _pendingDpiChanged);
            _pendingDpiChanged = false;

            renderBegin = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Called by the core after drawing. Any NullReferenceException raised while the surface is
        /// being torn down concurrently is swallowed.
        /// </summary>
        void ICoreCallback_GeoView_LockSurface.UnlockSurfaceRequested(bool wasResized)
        {
            if (_dxSurfaceImage == null)
                return;

            try
            {
                renderEnd = Stopwatch.GetTimestamp();

                _dxSurfaceImage.UnlockSurfaceRequested(wasResized);

                // On the legacy path, unlocking is the safe point to apply a resize queued while
                // the surface was locked.
                if (!_useSecondaryUiRenderingThread && HasPendingResize)
                    ApplyPendingResize();

                if (wasResized)
                {
                    //we can't arrange until the new texture is ready.
                    _overlayNeedsArrange = true;
                }
                else if (_overlayNeedsArrange)
                {
                    // Posted rather than run inline, because this callback may be on a render
                    // thread.
                    Dispatcher.InvokeAsync(InvalidateElementsPanel, DispatcherPriority.Normal);
                }
            }
            catch (NullReferenceException) { }
        }

        /// <summary>
        /// Clears the flag even when the panel is detached, so the same arrange is not requested
        /// again for every frame.
        /// </summary>
        private void InvalidateElementsPanel()
        {
            
            //after we know the texture is actually ready for being displayed, let the arranger arrange the children.
            if (_overlayElementsPanel.Parent != null)
            {
                _overlayElementsPanel.InvalidateArrange();
            }
            _overlayNeedsArrange = false;
        }

        RenderingMode IDxSurfaceSource.DxRenderingMode => DxRenderingMode;
        internal RenderingMode DxRenderingMode { get => _dxRenderingMode; private set => _dxRenderingMode = value; }

        /// <summary>
        /// Follows the scale last given to the core, not _currentDpi, so it always matches the size
        /// the core is rendering at.
        /// </summary>
        float IDxSurfaceSource.SurfaceDpi => _currentCoreScreenScale * 96.0F;

        Size IDxSurfaceSource.SurfaceSize => new Size(CoreGeoView.Width, CoreGeoView.Height);

        bool IDxSurfaceSource.IsRemoteDesktop => _isRemoteDesktop;

        void IDxSurfaceSource.SetSoftwarePixelBuffer(IntPtr buffer)
        {
            (CoreDevice as CoreDxDevice)?.SetSoftwarePixelBuffer(buffer);
        }

        IntPtr IDxSurfaceSource.GetD3DBackBuffer()
        {
            return (CoreDevice as CoreDxDevice)?.GetD3DSurfaceHandle() ?? IntPtr.Zero;
        }

        /// <summary>
        /// One render tick: apply any pending resize, let the core draw, then log frame timing when
        /// the metrics event source is enabled.
        /// </summary>
        void IDxSurfaceSource.Pulse()
        {
            if (HasPendingResize)
                ApplyPendingResize();

            renderBegin = renderEnd = -1;
            var frameBegin = Stopwatch.GetTimestamp();

            CoreGeoView.Pulse();

            // Log all metrics to ETW (exposes to Performance Monitor/PerfView)
            if (RenderingMetrics.Log.IsEnabled())
            {
                var frameEnd = Stopwatch.GetTimestamp();

                // normalize to milliseconds
                var freq = 1000.0 / Stopwatch.Frequency;

                RenderingMetrics.Log.FrameMetrics(frameBegin * freq, // FrameBegin
                    frameEnd * freq, // FrameEnd
                    renderBegin > 0 ? renderBegin * freq : -1, // RenderBegin
                    renderEnd > 0 ? renderEnd * freq : -1,     // RenderEnd
                    (long)CoreGeoView.Handle);
            }
        }

        void IDxSurfaceSource.Pause()
        {
            _dxSurfaceImage?.Pause();
        }

        /// <summary>
        /// Recreates the device by running a full unload and then a load on the UI thread. It does
        /// nothing when the device is not a DirectX device.
        /// </summary>
        Task IDxSurfaceSource.ResetDeviceAsync()
        {
            if (CoreDevice is CoreDxDevice == false)
                return Task.CompletedTask;

            // We really should handle an exception bubbling up to here in some smarter way...
            return Dispatcher.InvokeAsync(async () =>
            {
                await OnUnloadedAsync();
                await OnLoadedAsync();
            }).Task;
        }

        /// <summary>
        /// Logs the environment details that explain most draw failures, together with the
        /// exception.
        /// </summary>
        void IDxSurfaceSource.OnDrawException(string intro, Exception ex)
        {
            Trace.TraceError(string.Join(Environment.NewLine,
                intro,
                $"Is Remote Desktop: {_isRemoteDesktop}",
                $"Rendering Mode: {_dxRenderingMode}",
                $"Surface Size: {((IDxSurfaceSource)this).SurfaceSize}",
                $"DPI: {_currentDpi}",
                ex.ToString()));
        }

        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        private static extern int GetSystemMetrics(int smIndex);

        /// <summary>
        /// Any nonzero result from the system metric is treated as a remote session. It is re-read
        /// every time it is accessed.
        /// </summary>
        private static bool IsRemoteDesktop => GetSystemMetrics(4096) != 0;

        #endregion

        #region Core initialization & wrapper dispose

        /// <summary>
        /// Checked in order: app switch, user registry override, process mode, window mode,
        /// hardware tier. The first match decides, and the reason is traced.
        /// </summary>
        private bool RequiresSoftwareRendering()
        {
            if (Switches.ForceSoftwareRendering)
            {
                Trace.TraceInformation("Software rendering forced by AppContext Switch");
                return true;
            }

            // Check for software-only rendering mode based on DX version.
            // The MIL team recommends checking the registry instead of the m_tierInfo as the registry overrides tier
            // checking: https://social.msdn.microsoft.com/Forums/vstudio/en-US/b02c7106-6fc8-46d4-b795-084f901f5390/determining-whether-a-windows-wpf-app-is-using-software-rendering-when-using-2d-or-3d?forum=wpf
            var disableHAKey = @"HKEY_CURRENT_USER\Software\Microsoft\Avalon.Graphics";
            // A value of 0 is returned when the key or value is absent, so only an explicit
            // integer 1 forces software rendering.
            var keyValueCheck = Registry.GetValue(disableHAKey, "DisableHWAcceleration", 0);
            if (keyValueCheck is Int32 && (Int32)keyValueCheck == 1)
            {
                Trace.TraceInformation("Software rendering forced in Registry");
                return true; // software rendering forced from registry
            }

            if (RenderOptions.ProcessRenderMode == RenderMode.SoftwareOnly)
            {
                Trace.TraceInformation("Software rendering forced by process");
                return true; // Software rendering forced for this process
            }

            // Only a visual already connected to an HwndSource can be checked. Before that, this
            // check is skipped.
            var win = PresentationSource.FromVisual(this) as HwndSource;
            if (win != null && win.CompositionTarget.RenderMode == RenderMode.SoftwareOnly)
            {
                Trace.TraceInformation("Software rendering forced by window");
                return true; // Software rendering forced for this window
            }

            // The rendering tier sits in the high word. For example, 0x00020000 shifted right by
            // 16 gives tier 2, the lowest tier that keeps hardware rendering.
            if ((RenderCapability.Tier >> 16) < 2)
            {
                Trace.TraceInformation("Software rendering forced due to hardware tier level too low");
                return true; // Tier is too low for hardware rendering
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Fires on both WPF controls (MapView, SceneView)
        /// Display a callout at the specified location on the view.
        /// </summary>
        private void ShowCalloutAtInternal(MapPoint location, UIElement calloutContent, Point leaderOffset)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));

            if (_callout == null)
                return;

            var viewSpatialReference = this.SpatialReference;
            if (viewSpatialReference == null)
                return;

            // Set content
            _callout.Content = calloutContent;

            // Set leader offset
            _callout.LeaderOffsetX = leaderOffset.X;
            _callout.LeaderOffsetY = leaderOffset.Y;

            // Project location to view spatial reference
            if (location.SpatialReference != null && !location.SpatialReference.IsEqual(viewSpatialReference))
            {
                var locationProjected = GeometryEngine.Project(location, viewSpatialReference) as MapPoint;
                if (locationProjected == null)
                    return;
                location = locationProjected;
            }
            else if (location.SpatialReference == null)
            {
                // Set SR if it's null
                if (location.HasZ)
                    location = new MapPoint(location.X, location.Y, location.Z, viewSpatialReference);
                else
                    location = new MapPoint(location.X, location.Y, viewSpatialReference);
            }

            // Set anchor
            SetViewOverlayAnchor(_callout, location);

            // Start visual states
            _callout.StartHideVisualState();
            // Hiding and then showing restarts the show transition, even when the callout was
            // already open.
            _callout.StartShowVisualState();

            // Arrange
            ArrangeCallout();
        }

        /// <summary>
        /// Three columns: icon, text and button. The text goes in the star column, so it trims
        /// before the fixed-size images do. Images are added asynchronously after this returns, so
        /// the grid appears first and the icons arrive later.
        /// </summary>
        private UIElement GenerateCalloutContents(CalloutDefinition style)
        {
            // Build content from arguments
            var content = new Grid();

            // Set max width on root element
            if (!double.IsNaN(style.MaxWidth) && style.MaxWidth > 0)
                content.MaxWidth = style.MaxWidth;

            // Configure grid layout
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            content.ColumnDefinitions.Add(new ColumnDefinition());
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            if (!string.IsNullOrWhiteSpace(style.Text))
            {
                content.Children.Add(new TextBlock { Text = style.Text, FontSize = 15, FontWeight = FontWeights.Bold, TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center });
                // The title, if present, is the first child at this point, so index 0 is the
                // title.
                Grid.SetColumn(content.Children[0] as FrameworkElement, 1);
            }

            if (!string.IsNullOrWhiteSpace(style.DetailText))
            {
                content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                content.Children.Add(new TextBlock { Text = style.DetailText, TextTrimming = TextTrimming.CharacterEllipsis });
                Grid.SetColumn(content.Children[content.Children.Count - 1] as FrameworkElement, 1);
                Grid.SetRow(content.Children[content.Children.Count - 1] as FrameworkElement, 1);
            }

            if (style.Icon != null)
            {
                Action<ImageSource> addImage = src =>
                {
                    if (src != null)
                    {
                        // The gap to the text uses the callout padding, or 0 when no callout
                        // exists yet.
                        var img = new Image { Source = src, Stretch = Stretch.None, Margin = new Thickness(0, 0, _callout?.Padding.Left ?? 0, 0), VerticalAlignment = VerticalAlignment.Center };

                        // Apply max width/height for large icons
                        if (style.Icon.Width > 40 || style.Icon.Height > 40)
                        {
                            img.MaxWidth = 40;
                            img.MaxHeight = 40;
                            img.Stretch = Stretch.Uniform;
                        }

                        Grid.SetRowSpan(img, 2);
                        content.Children.Add(img);
                    }
                };

                if (style.Icon != null)
                    style.Icon.ToImageSourceAsync().ContinueWith(t => addImage(t.Result), CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
            }

            if (style.ButtonImage != null)
            {
                Action<ImageSource> addImage = src =>
                {
                    if (src != null)
                    {
                        var btn = new Button { BorderThickness = new Thickness(0), Margin = new Thickness(_callout?.Padding.Right ?? 0, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Background = new SolidColorBrush(Colors.Transparent), Padding = new Thickness(0.0) };
                        var img = new Image { Source = src, Stretch = Stretch.None };

                        // Apply max width/height for large icons
                        if (style.ButtonImage.Width > 40 || style.ButtonImage.Height > 40)
                        {
                            img.MaxWidth = 40;
                            img.MaxHeight = 40;
                            img.Stretch = Stretch.Uniform;
                        }

                        btn.Content = img;
                        Grid.SetRowSpan(btn, 2);
                        Grid.SetColumn(btn, 2);
                        content.Children.Add(btn);

                        // Call onclick delegate
                        var action = style.OnButtonClick;
                        if (action != null)
                            btn.Click += (s, e) => action(style.Tag);
                    }
                };

                if (style.ButtonImage != null)
                    style.ButtonImage.ToImageSourceAsync().ContinueWith(t => addImage(t.Result), CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
            }

            return content;
        }

        /// <summary>
        /// Fires on both WPF controls (MapView, SceneView)
        /// Dismiss a location-based UI element previously shown
        /// </summary>
        private void DismissCalloutInternal()
        {
            if (_callout != null)
            {
                _callout.Visibility = Visibility.Collapsed;
                _callout.Content = null;
            }
        }

        /// <summary>
        /// Visibility is judged by content, not by the Visibility property. Dismissing clears the
        /// content.
        /// </summary>
        private bool IsCalloutVisibleInternal => _callout?.Content != null;

        /// <summary>
        /// Called when the view updates layout so that the callout can arrange itself onto the view
        /// </summary>
        private void ArrangeCallout()
        {
            // Runs whenever the viewpoint changes. Core sizes are in pixels and are converted to
            // layout units; for example, 1500 px at a scale of 1.5 is 1000 units wide.
            if (_callout != null && IsCalloutVisible)
            {
                var viewSize = GetCoreViewSize();
                var scale = GetScaleFactor();

                var visible = LocationVisibility.Hidden;
                MapPoint location = GetViewOverlayAnchor(_callout);
                if (location == null)
                    return;

                var w = viewSize.Width / scale;
                var h = viewSize.Height / scale;

                // Project the location onto screen coordinates
                var pos = new Point(0, 0);
                if (this is MapView)
                {
                    pos = (this as MapView).LocationToScreen(location);

                    // Check visibility
                    visible = pos.X < 0 || pos.Y < 0 || pos.X > w || pos.Y > h ? LocationVisibility.Hidden : LocationVisibility.Visible;
                }
                else if (this is SceneView)
                {
                    pos = (this as SceneView).LocationToScreen(location, out visible);
                    if (visible == LocationVisibility.NotOnScreenBelowHorizon || visible == LocationVisibility.NotOnScreenAboveHorizon)
                    {
                        // Above a camera Z of 10000, points reported above or below the horizon
                        // are still shown.
                        if ((this as SceneView).Camera.Location.Z > 10000)
                            visible = LocationVisibility.Visible;
                    }
                }
                _callout.UpdateVisibility(visible);

                // Arrange
                if (visible != LocationVisibility.Hidden)
                {
                    // Translate onto overlay panel
                    var translatedPos = this.TransformToVisual(_callout.Parent as FrameworkElement).Transform(pos);
                    _callout.RenderTransform = new TranslateTransform { X = translatedPos.X, Y = translatedPos.Y };
                    _callout.UpdateAlignment(w, h, translatedPos);
                }
            }
        }

        #region Event handler implementations

        /// <summary>
        /// May arrive on any thread. The 50 ms delay lets the core settle, and the state is then
        /// re-read, so a brief stop during chained animations does not raise NavigationCompleted.
        /// </summary>
        void ICoreCallback_GeoView_NavigationChanged.NavigationChanged(bool isNavigating)
        {
            Action raiseNavigationCompleted = async () =>
            {
                await Task.Delay(50);

                // Check #1 for IsNavigating == false
                var newIsNavigating = _coreReference.IsNavigating || _coreReference.IsInteracting;

                // Raise NavigationCompleted if core says we're not navigating (to prevent raising from non ui-thread context (intermittently))
                if (!isNavigating && !newIsNavigating)
                    NavigationCompleted?.Invoke(this, EventArgs.Empty);

                // Raise IsNavigating if it changed
                if (_lastIsNavigatingState != newIsNavigating)
                {
                    OnPropertyChanged(nameof(IsNavigating));
                    _lastIsNavigatingState = newIsNavigating;
                }

                // Any user interaction collapses an expanded attribution area.
                if (_coreReference.IsInteracting)
                    CollapseAttribution();
            };
            RunOnDispatcher(raiseNavigationCompleted);
        }

        void ICoreCallback_GeoView_DrawStatusChanged.DrawStatusChanged(CoreDrawStatus status)
        {
            Action raiseDrawStatusChanged = () =>
            {
                UpdateDrawStatus();
            };
            RunOnDispatcher(raiseDrawStatusChanged);
        }

        /// <summary>
        /// Raised when the draw status of the view changes.
        /// </summary>
        public event EventHandler<DrawStatusChangedEventArgs> DrawStatusChanged;

        /// <summary>
        /// Raised when a Layer in this view has a LayerViewState (draw status) change.
        /// </summary>
        /// <seealso cref="GeoView.GetLayerViewState(Layer)"/> 
        /// <since>100.0</since>
        public event EventHandler<LayerViewStateChangedEventArgs> LayerViewStateChanged;

        void ICoreCallback_GeoView_LayerViewStateChanged.LayerViewStateChanged(CoreLayer coreLayer, CoreLayerViewState layerViewState)
        {
            // The handler list is captured now. Subscribers added before the posted action runs
            // miss this change.
            var callback = LayerViewStateChanged;
            Action raiseLayerViewStateChanged = () =>
            {
                if (callback != null)
                {
                    var layer = FindLayerByCoreLayer(coreLayer);
                    // Changes for layers with no managed wrapper are dropped.
                    if (layer != null)
                        callback(this, new LayerViewStateChangedEventArgs(layer, LayerViewState.CreateFromCore(layerViewState)));
                }
            };
            RunOnDispatcher(raiseLayerViewStateChanged);
        }

        void ICoreCallback_GeoView_SpatialReferenceChanged.SpatialReferenceChanged()
        {
            // The view's SpatialReference can't change after it is set, but it can go from null to having an SR.
            // Invoke SpatialReferenceChanged to notify data model partners that sets of value types should be done again.
            RuntimeLazy.Clear(out _spatialReference, out _spatialReferenceInitialized, _thisLock);

            OnPropertyChanged(nameof(SpatialReference));

            var spatialReferenceChangedHandler = SpatialReferenceChanged;
            Action raiseSpatialReferenceChanged = () =>
            {
                spatialReferenceChangedHandler?.Invoke(this, EventArgs.Empty);
            };
            RunOnDispatcher(raiseSpatialReferenceChanged);
        }

        /// <summary>
        /// Raised whenever the <see cref="GeoView.SpatialReference">GeoView's SpatialReference object</see> changes.
        /// </summary>
        /// <remarks>
        /// For <see cref="SceneView"/>, this will fire any time a layer with a different SR is added.
        /// The system may install a projection engine to get layers with different SRs to appear in the <see cref="SceneView"/>.
        /// </remarks>
        public event EventHandler SpatialReferenceChanged;

        void ICoreCallback_GeoView_ViewpointChanged.ViewpointChanged()
        {
            RunOnDispatcher(OnRaiseViewpointChanged);
        }

        void ICoreCallback_GeoView_AttributionChanged.AttributionChanged()
        {
            OnPropertyChanged(nameof(AttributionText));
        }

        void ICoreCallback_GeoView_TimeExtentChanged.TimeExtentChanged()
        {
            // Skips changes that this control itself pushed into the core, which would otherwise
            // loop back into the dependency property.
            if (_suppressTimeExtentChangedEvent)
                return;

            RunOnDispatcher(() =>
            {
                // The flag stops the property-changed handler from writing the same extent back
                // into the core.
                _suppressTimeExtentChangedEvent = true;
                this.SetValue(TimeExtentProperty, TimeExtent.CreateFromCore(_coreReference.TimeExtent));
                _suppressTimeExtentChangedEvent = false;
            });
        }

        /// <summary>
        /// Called when a geoview's core viewpoint changes.
        /// </summary>
        public event EventHandler ViewpointChanged;

        /// <summary>
        /// Overlays and the callout are re-arranged after each viewpoint change, so their anchors
        /// follow the map.
        /// </summary>
        internal virtual void OnRaiseViewpointChanged()
        {
            ViewpointChanged?.Invoke(this, EventArgs.Empty);

            // Arrange overlays
            ArrangeViewOverlays();
        }

        /// <summary>
        /// Runs inline on the UI thread. From other threads it is queued without waiting, so core
        /// callbacks never block on the UI.
        /// </summary>
        private void RunOnDispatcher(Action action)
        {
            if (Dispatcher.CheckAccess())
                action();
            else
                Dispatcher.RunAsyncAction(action, shouldBeginInvoke: false);
        }

        #endregion

        #region Callouts

        /// <summary>
        /// Displays a callout (pop-up view) for the specified <see cref="Esri.ArcGISRuntime.Data.GeoElement">element</see>
        /// </summary>
        /// <param name="element">Feature or graphic for which to display a callout.</param>
        /// <param name="tapPosition">Screen position at which to display the callout.</param>
        /// <param name="definition">Callout style.</param>
        public async void ShowCalloutForGeoElement(GeoElement element, Point tapPosition, CalloutDefinition definition)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));

            if (definition == null)
                throw new ArgumentNullException(nameof(definition));

            // Find tap location
            var tapLocation = (this is MapView) ? ((MapView)this).ScreenToLocation(tapPosition) : ((SceneView)this).ScreenToBaseSurface(tapPosition);

            // When the tap cannot be mapped to a location, a point geometry stands in for it.
            if (tapLocation == null && element.Geometry is MapPoint)
                tapLocation = element.Geometry as MapPoint;

            if (tapLocation == null)
                return;

            // Determine location to anchor the callout (preferring element location if defined)
            Geometry geo = element.Geometry ?? tapLocation;

            // When only one side has a spatial reference, the tap takes the geometry's. When both
            // have one and they differ, the geometry is projected to the tap's.
            if ((geo.SpatialReference == null || tapLocation.SpatialReference == null) && tapLocation.SpatialReference != geo.SpatialReference)
                tapLocation = new MapPoint(tapLocation.X, tapLocation.Y, geo.SpatialReference);
            else if (geo.SpatialReference != null && tapLocation.SpatialReference != null && !geo.SpatialReference.IsEqual(tapLocation.SpatialReference))
                geo = GeometryEngine.Project(geo, tapLocation.SpatialReference);

            MapPoint location = null;
            if (geo is MapPoint)
            {
                location = geo as MapPoint;
            }
            else if (geo is Polygon || geo is Envelope)
            {
                // Polygon or envelope, is tap location contained?
                if (GeometryEngine.Within(tapLocation, geo))
                {
                    location = tapLocation;
                }
                else
                {
                    // return nearest coordinate
                    location = GeometryEngine.NearestCoordinate(geo, tapLocation)?.Coordinate;
                }
            }
            else if (geo is Multipoint)
            {
                // Find nearest point
                location = GeometryEngine.NearestVertex(geo, tapLocation)?.Coordinate;
            }
            else if (geo is Polyline)
            {
                // return nearest coordinate
                location = GeometryEngine.NearestCoordinate(geo, tapLocation)?.Coordinate;
            }

            // Failed to find a location
            if (location == null)
                return;

            // Add color swatch
            if (definition.Icon == null)
            {
                // Extract symbol from Graphic, or Renderer
                var symbol = default(Symbol);
                var feature = element as Feature;
                if (feature != null)
                {
                    // For features, the swatch comes from the layer renderer. For graphics, the
                    // graphic's own symbol wins over the overlay renderer.
                    symbol = feature.FeatureTable?.FeatureLayer?.Renderer?.GetSymbol(feature, true);
                }
                else
                {
                    var graphic = element as Graphic;
                    if (graphic != null)
                    {
                        symbol = graphic.Symbol;

                        // Set symbol from the graphics overlay defined renderer if it exists
                        if (symbol == null)
                            symbol = graphic.GraphicsOverlay?.Renderer?.GetSymbol(element, true);
                    }
                }

                // The icon is built at the current DPI, so the swatch is not blurry on
                // high-density screens.
                if (symbol != null && definition.Icon == null)
                    await definition.SetIconFromSymbolAsync(symbol, GetDpi());
            }

            // Display callout
            ShowCalloutAt(location, definition);
        }

        /// <summary>
        /// Displays a callout at the specified location on the view.
        /// </summary>
        /// <param name="location">The location of the callout as specified in mapping coordinates.</param>
        /// <param name="definition">The argument parameters for generating a callout.</param>
        public void ShowCalloutAt(MapPoint location, CalloutDefinition definition)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));

            if (definition == null)
                throw new ArgumentNullException(nameof(definition));

            ShowCalloutAtInternal(location, GenerateCalloutContents(definition), new Point(definition.LeaderOffsetX, definition.LeaderOffsetY));
        }

        /// <summary>
        /// Displays a custom callout at the specified location on the view.
        /// </summary>
        /// <param name="location">The location of the callout as specified in mapping coordinates.</param>
        /// <param name="calloutContent">The user's callout control.</param>
        /// <param name="leaderOffset">The offset for the leader tip.</param>
        public void ShowCalloutAt(MapPoint location, UIElement calloutContent, Point leaderOffset = default(Point))
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));

            if (calloutContent == null)
                throw new ArgumentNullException(nameof(calloutContent));

            ShowCalloutAtInternal(location, calloutContent, leaderOffset);
        }

        /// <summary>
        /// Dismisses the callout if it's currently being shown.
        /// </summary>
        public void DismissCallout()
        {
            DismissCalloutInternal();
        }

        /// <summary>
        /// Gets if the callout control is visible or not.
        /// </summary>
        public bool IsCalloutVisible
        {
            get
            {
                return IsCalloutVisibleInternal;
            }
        }
        #endregion

#pragma warning disable IDE1006 // Naming Styles
        internal CoreGeoView CoreGeoView => _coreReference;
#pragma warning restore IDE1006

        #region Properties
        /// <summary>
        /// Identifies the <see cref="Esri.ArcGISRuntime.UI.Controls.GeoView.GraphicsOverlays"/> dependency property
        /// </summary>
        public static readonly DependencyProperty GraphicsOverlaysProperty;

        /// <summary>
        /// Gets or sets the collection of graphics overlays in the GeoView.
        /// </summary>
        /// <remarks>
        /// GraphicsOverlayCollection can only have up to 1000 overlays.
        /// </remarks>
        public GraphicsOverlayCollection GraphicsOverlays
        {
            get { return (GraphicsOverlayCollection)GetValue(GraphicsOverlaysProperty); }
            set { SetValue(GraphicsOverlaysProperty, value); }
        }

        private static void OnGraphicsOverlaysPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var mv = (GeoView)d;
            var newOverlays = e.NewValue as GraphicsOverlayCollection;
            var oldOverlays = e.OldValue as GraphicsOverlayCollection;

            // Nothing reaches the core in design mode or before a core view exists.
            if (DesignTime.IsDesignMode || mv.CoreGeoView == null)
                return;

            // Only update from property's native change event when not being initialized
            if (!mv._initializingDependencyProperties)
                mv.CoreGeoView.GraphicsOverlays = newOverlays == null ? null : newOverlays.CoreReference;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Returns a viewpoint for the GeoView at its current state.
        /// </summary>
        /// <param name="viewpointType">Whether to get the most recently drawn viewpoint, or what is visible (latest but may not be drawn)</param>
        /// <remarks>
        /// Valid values include <see cref="Esri.ArcGISRuntime.Mapping.ViewpointType.BoundingGeometry" /> and <see cref="Esri.ArcGISRuntime.Mapping.ViewpointType.CenterAndScale" />
        /// </remarks>
        /// <since>100.0</since>
        public Viewpoint GetCurrentViewpoint(ViewpointType viewpointType)
        {
            return Viewpoint.CreateFromCore(_coreReference?.GetCurrentViewpoint(viewpointType));
        }

        /// <summary>
        /// Any flick still in motion is cancelled first, so its inertia cannot override the new
        /// viewpoint.
        /// </summary>
        internal Task<bool> SetViewpoint_Internal(Func<CoreTask> setViewpointAction)
        {
            // Remove any fling before setting viewpoint
            DeviceInteractionHandler?.CancelFlick();

            // Return a task from the viewpoint operation
            return setViewpointAction().AsTask<bool>();
        }

        /// <summary>
        /// Sets the GeoView viewpoint.
        /// </summary>
        public void SetViewpoint(Viewpoint viewpoint)
        {
            if (viewpoint == null)
                throw new ArgumentNullException(nameof(viewpoint));

            // With no core view, this does nothing instead of throwing.
            _coreReference?.SetViewpoint(viewpoint.CoreViewpoint);
        }

        /// <summary>
        /// Animates an operation, centering a viewpoint to its target with changes in scale and/or rotation. Wait to return for
        /// the animation to be completed.
        /// </summary>
        public Task<bool> SetViewpointAsync(Viewpoint viewpoint)
        {
            if (viewpoint == null)
                throw new ArgumentNullException(nameof(viewpoint));

            if (_coreReference == null)
                throw new InvalidOperationException("Cannot set viewpoint before view has initialized.");

            return SetViewpoint_Internal(() => _coreReference.SetViewpointAsync(viewpoint.CoreViewpoint));
        }

        /// <summary>
        /// Animates an operation, centering a viewpoint to its target with changes in scale and/or rotation. Wait to return for
        /// duration of the animation.
        /// </summary>
        /// <since>100.1</since>
        public Task<bool> SetViewpointAsync(Viewpoint viewpoint, TimeSpan duration)
        {
            if (viewpoint == null)
                throw new ArgumentNullException(nameof(viewpoint));

            if (_coreReference == null)
                throw new InvalidOperationException("Cannot set viewpoint before view has initialized.");

            // The core takes the duration in seconds as a float. For example, 1500 ms becomes 1.5.
            return SetViewpoint_Internal(() => _coreReference.SetViewpointAsync(viewpoint.CoreViewpoint, (float)duration.TotalSeconds));
        }

        /// <summary>
        /// Animates an operation to the target <see cref="Esri.ArcGISRuntime.Mapping.Bookmark">bookmark</see>.
        /// </summary>
        /// <since>100.1</since>
        public Task<bool> SetBookmarkAsync(Bookmark bookmark)
        {
            if (bookmark == null)
                throw new ArgumentNullException(nameof(bookmark));

            if (_coreReference == null)
                throw new InvalidOperationException("Cannot set bookmark before view has initialized.");

            return SetViewpoint_Internal(() => _coreReference.SetBookmarkAsync(bookmark.CoreBookmark));
        }

        /// <summary>
        /// Returns the current view state of the layer.
        /// </summary>
        /// <remarks>An exception will be thrown if the layer is not in the GeoView</remarks>
        public LayerViewState GetLayerViewState(Layer layer)
        {
            if (layer == null)
                throw new ArgumentNullException(nameof(layer));

            return LayerViewState.CreateFromCore(_coreReference?.GetLayerViewState(layer.CoreLayer));
        }

        #region IdentifyGraphicsOverlayAsync

        /// <summary>
        /// Perform an identify operation on overlays in <see cref="GeoView"/>, returning the graphics found for a graphics overlay.
        /// </summary>
        /// <param name="graphicsOverlay">Overlay to identify from.</param>
        /// <param name="screenPoint">Location to identify, in screen coordinates.</param>
        /// <param name="tolerance">
        /// The size of the screen precision (in device independent pixels) of the identify.
        /// </param>
        /// <param name="returnPopupsOnly">
        /// Whether to identify only popups or everything.
        /// </param>
        /// <remarks>
        /// If the overlay is not in the GraphicsOverlayCollection, then an ArgumentException will be thrown.
        /// </remarks>
        public async Task<IdentifyGraphicsOverlayResult> IdentifyGraphicsOverlayAsync(GraphicsOverlay graphicsOverlay, Point screenPoint, double tolerance, bool returnPopupsOnly)
        {
            if (graphicsOverlay == null)
                throw new ArgumentNullException(nameof(graphicsOverlay));

            // The screen point is converted into the draw surface's coordinate space before it
            // reaches the core.
            return IdentifyGraphicsOverlayResult.CreateFromCore(await _coreReference.IdentifyGraphicsOverlay(graphicsOverlay.CoreGraphicsOverlay, TransformToDrawSurface(screenPoint), tolerance, returnPopupsOnly).AsTask<CoreIdentifyGraphicsOverlayResult>().ConfigureAwait(false));
        }

        /// <summary>
        /// Perform an identify operation on overlays in <see cref="GeoView"/>, returning the graphics found for a graphics overlay.
        /// </summary>
        /// <param name="graphicsOverlay">Overlay to identify from.</param>
        /// <param name="screenPoint">Location to identify, in screen coordinates.</param>
        /// <param name="tolerance">
        /// The size of the screen precision (in device independent pixels) of the identify.
        /// </param>
        /// <param name="returnPopupsOnly">
        /// Whether to identify only popups or everything.
        /// </param>
        /// <param name="maximumResults">
        /// How many results should be returned.
        /// </param>
        /// <remarks>
        /// If the overlay is not in the GraphicsOverlayCollection, then ArgumentException will be thrown.
        /// </remarks>
        public async Task<IdentifyGraphicsOverlayResult> IdentifyGraphicsOverlayAsync(GraphicsOverlay graphicsOverlay, Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResults)
        {
            if (graphicsOverlay == null)
                throw new ArgumentNullException(nameof(graphicsOverlay));

            return IdentifyGraphicsOverlayResult.CreateFromCore(await _coreReference.IdentifyGraphicsOverlay(graphicsOverlay.CoreGraphicsOverlay, TransformToDrawSurface(screenPoint), tolerance, returnPopupsOnly, (int)maximumResults).AsTask<CoreIdentifyGraphicsOverlayResult>().ConfigureAwait(false));
        }

        /// <summary>
        /// Perform an identify operation on all graphics overlays in <see cref="GeoView"/>, returning the results for each graphics overlay that is not empty.
        /// </summary>
        /// <param name="screenPoint">Location to identify, in screen coordinates.</param>
        /// <param name="tolerance">
        /// The size of the screen precision (in device independent pixels) of the identify.
        /// </param>
        /// <param name="returnPopupsOnly">
        /// Whether to identify only popups or everything.
        /// </param>
        public async Task<IReadOnlyList<IdentifyGraphicsOverlayResult>> IdentifyGraphicsOverlaysAsync(Point screenPoint, double tolerance, bool returnPopupsOnly)
        {
            return new IdentifyGraphicsOverlayResultList(await _coreReference.IdentifyGraphicsOverlays(TransformToDrawSurface(screenPoint), tolerance, returnPopupsOnly).AsTask<CoreArray>().ConfigureAwait(false));
        }

        /// <summary>
        /// Perform an identify operation on all graphics overlays in <see cref="GeoView"/>, returning the results for each graphics overlay that is not empty.
        /// </summary>
        /// <param name="screenPoint">Location to identify, in screen coordinates.</param>
        /// <param name="tolerance">
        /// The size of the screen precision (in device independent pixels) of the identify.
        /// </param>
        /// <param name="returnPopupsOnly">
        /// Whether to identify only popups or everything.
        /// </param>
        /// <param name="maximumResultsPerOverlay">
        /// How many results should be returned for each overlay.
        /// </param>
        public async Task<IReadOnlyList<IdentifyGraphicsOverlayResult>> IdentifyGraphicsOverlaysAsync(Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResultsPerOverlay)
        {
            return new IdentifyGraphicsOverlayResultList(await _coreReference.IdentifyGraphicsOverlays(TransformToDrawSurface(screenPoint), tolerance, returnPopupsOnly, (int)maximumResultsPerOverlay).AsTask<CoreArray>().ConfigureAwait(false));
        }

        #endregion

        #region IdentifyLayerAsync

        /// <summary>
        /// Perform an identify operation on a layer in the <see cref="GeoView"/>.
        /// The returned object lets you inspect popups, GeoElements, or child results.
        /// </summary>
        /// <param name="layer">Layer to identify.</param>
        /// <param name="screenPoint">Location to identify, in screen coordinates.</param>
        /// <param name="tolerance">
        /// The size of the screen precision (in device independent pixels) of the identify.
        /// </param>
        /// <param name="returnPopupsOnly">
        /// Whether to identify only popups or everything.
        /// </param>
        /// <remarks>
        /// For a sublayer, return type diverges into sub-results. If the layer is not in the map, then ArgumentException will be thrown.
        /// </remarks>
        public Task<IdentifyLayerResult> IdentifyLayerAsync(Layer layer, Point screenPoint, double tolerance, bool returnPopupsOnly)
        {
            return IdentifyLayerInternal(layer, screenPoint, tolerance, returnPopupsOnly, CancellationToken.None);
        }

        /// <summary>
        /// Perform an identify operation on a layer in the <see cref="GeoView"/>.
        /// The returned object lets you inspect popups, GeoElements, or child results.
        /// </summary>
        /// <param name="layer">Layer to identify.</param>
        /// <param name="screenPoint">Location to identify, in screen coordinates.</param>
        /// <param name="tolerance">
        /// The size of the screen precision (in device independent pixels) of the identify.
        /// </param>
        /// <param name="returnPopupsOnly">
        /// Whether to identify only popups or everything.
        /// </param>
        /// <param name="cancellationToken">
        /// Token for canceling the identify operation.
        /// </param>
        /// <remarks>
        /// For a sublayer, return type diverges into sub-results. If the layer is not in the map, then ArgumentException will be thrown.
        /// </remarks>
        public Task<IdentifyLayerResult> IdentifyLayerAsync(Layer layer, Point screenPoint, double tolerance, bool returnPopupsOnly, CancellationToken cancellationToken)
        {
            return IdentifyLayerInternal(layer, screenPoint, tolerance, returnPopupsOnly, cancellationToken);
        }

        private async Task<IdentifyLayerResult> IdentifyLayerInternal(Layer layer, Point screenPoint, double tolerance, bool returnPopupsOnly, CancellationToken cancellationToken)
        {
            if (layer == null)
                throw new ArgumentNullException(nameof(layer));

            return IdentifyLayerResult.CreateFromCore(await _coreReference.IdentifyLayer(layer.CoreLayer, TransformToDrawSurface(screenPoint), tolerance, returnPopupsOnly).AsTask<CoreIdentifyLayerResult>(cancellationToken).ConfigureAwait(false));
        }

        /// <summary>
        /// Perform an identify operation on a layer in the <see cref="GeoView"/>.
        /// The returned object lets you inspect popups, GeoElements, or child results.
        /// </summary>
        /// <param name="layer">Layer to identify.</param>
        /// <param name="screenPoint">Location to identify, in screen coordinates.</param>
        /// <param name="tolerance">
        /// The size of the screen precision (in device independent pixels) of the identify.
        /// </param>
        /// <param name="returnPopupsOnly">
        /// Whether to identify only popups or everything.
        /// </param>
        /// <param name="maximumResults">
        /// How many results should be returned.
        /// </param>
        /// <remarks>
        /// For a sublayer, return type diverges into sub-results. If the layer is not in the map, then ArgumentException will be thrown.
        /// </remarks>
        public Task<IdentifyLayerResult> IdentifyLayerAsync(Layer layer, Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResults)
        {
            return IdentifyLayerInternal(layer, screenPoint, tolerance, returnPopupsOnly, maximumResults, CancellationToken.None);
        }

        /// <summary>
        /// Perform an identify operation on a layer in the <see cref="GeoView"/>.
        /// The returned object lets you inspect popups, GeoElements, or child results.
        /// </summary>
        /// <param name="layer">Layer to identify.</param>
        /// <param name="screenPoint">Location to identify, in screen coordinates.</param>
        /// <param name="tolerance">
        /// The size of the screen precision (in device independent pixels) of the identify.
        /// </param>
        /// <param name="returnPopupsOnly">
        /// Whether to identify only popups or everything.
        /// </param>
        /// <param name="maximumResults">
        /// How many results should be returned.
        /// </param>
        /// <param name="cancellationToken">
        /// Token for canceling the identify operation.
        /// </param>
        /// <remarks>
        /// For a sublayer, return type diverges into sub-results. If the layer is not in the map, then ArgumentException will be thrown.
        /// </remarks>
        public Task<IdentifyLayerResult> IdentifyLayerAsync(Layer layer, Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResults, CancellationToken cancellationToken)
        {
            return IdentifyLayerInternal(layer, screenPoint, tolerance, returnPopupsOnly, maximumResults, cancellationToken);
        }

        private async Task<IdentifyLayerResult> IdentifyLayerInternal(Layer layer, Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResults, CancellationToken cancellationToken)
        {
            if (layer == null)
                throw new ArgumentNullException(nameof(layer));

            return IdentifyLayerResult.CreateFromCore(await _coreReference.IdentifyLayer(layer.CoreLayer, TransformToDrawSurface(screenPoint), tolerance, returnPopupsOnly, (int)maximumResults).AsTask<CoreIdentifyLayerResult>(cancellationToken).ConfigureAwait(false));
        }

        /// <summary>
        /// Perform an identify operation on all layers in the map at a <see cref="Esri.ArcGISRuntime.UI.Controls.GeoView"/> location, returning results for each Geodatabase layer.
        /// </summary>
        /// <param name="screenPoint">Location to identify, in screen coordinates.</param>
        /// <param name="tolerance">
        /// The size of the screen precision (in device independent pixels) of the identify.
        /// </param>
        /// <param name="returnPopupsOnly">
        /// Whether to identify only popups or everything.
        /// </param>
        public Task<IReadOnlyList<IdentifyLayerResult>> IdentifyLayersAsync(Point screenPoint, double tolerance, bool returnPopupsOnly)
        {
            return IdentifyLayersInternal(screenPoint, tolerance, returnPopupsOnly, CancellationToken.None);
        }

        /// <summary>
        /// Perform an identify operation on all layers in the map at a <see cref="Esri.ArcGISRuntime.UI.Controls.GeoView"/> location, returning results for each Geodatabase layer.
        /// </summary>
        /// <param name="screenPoint">Location to identify, in screen coordinates.</param>
        /// <param name="tolerance">
        /// The size of the screen precision (in device independent pixels) of the identify.
        /// </param>
        /// <param name="returnPopupsOnly">
        /// Whether to identify only popups or everything.
        /// </param>
        /// <param name="cancellationToken">
        /// Token for canceling the identify operation.
        /// </param>
        public Task<IReadOnlyList<IdentifyLayerResult>> IdentifyLayersAsync(Point screenPoint, double tolerance, bool returnPopupsOnly, CancellationToken cancellationToken)
        {
            return IdentifyLayersInternal(screenPoint, tolerance, returnPopupsOnly, cancellationToken);
        }

        private async Task<IReadOnlyList<IdentifyLayerResult>> IdentifyLayersInternal(Point screenPoint, double tolerance, bool returnPopupsOnly, CancellationToken cancellationToken)
        {
            return new IdentifyLayerResultList(await _coreReference.IdentifyLayers(TransformToDrawSurface(screenPoint), tolerance, returnPopupsOnly).AsTask<CoreArray>(cancellationToken).ConfigureAwait(false));
        }

        /// <summary>
        /// Perform an identify operation on all layers in the GeoView at a screen location, returning results for each Geodatabase layer.
        /// </summary>
        /// <param name="screenPoint">Location to identify, in screen coordinates.</param>
        /// <param name="tolerance">
        /// The size of the screen precision (in device independent pixels) of the identify.
        /// </param>
        /// <param name="returnPopupsOnly">
        /// Whether to identify only popups or everything.
        /// </param>
        /// <param name="maximumResultsPerLayer">
        /// How many results should be returned for each layer.
        /// </param>
        public Task<IReadOnlyList<IdentifyLayerResult>> IdentifyLayersAsync(Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResultsPerLayer)
        {
            return IdentifyLayersInternal(screenPoint, tolerance, returnPopupsOnly, maximumResultsPerLayer, CancellationToken.None);
        }

        /// <summary>
        /// Perform an identify operation on all layers in the GeoView at a screen location, returning results for each Geodatabase layer.
        /// </summary>
        /// <param name="screenPoint">Location to identify, in screen coordinates.</param>
        /// <param name="tolerance">
        /// The size of the screen precision (in device independent pixels) of the identify.
        /// </param>
        /// <param name="returnPopupsOnly">
        /// Whether to identify only popups or everything.
        /// </param>
        /// <param name="maximumResultsPerLayer">
        /// How many results should be returned for each layer.
        /// </param>
        /// <param name="cancellationToken">
        /// Token for canceling the identify operation.
        /// </param>
        public Task<IReadOnlyList<IdentifyLayerResult>> IdentifyLayersAsync(Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResultsPerLayer, CancellationToken cancellationToken)
        {
            return IdentifyLayersInternal(screenPoint, tolerance, returnPopupsOnly, maximumResultsPerLayer, cancellationToken);
        }

        private async Task<IReadOnlyList<IdentifyLayerResult>> IdentifyLayersInternal(Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResultsPerLayer, CancellationToken cancellationToken)
        {
            return new IdentifyLayerResultList(await _coreReference.IdentifyLayers(TransformToDrawSurface(screenPoint), tolerance, returnPopupsOnly, (int)maximumResultsPerLayer).AsTask<CoreArray>(cancellationToken).ConfigureAwait(false));
        }

        #endregion

        internal CoreCoordinate2D TransformToDrawSurface(Point p)
        {
            return TransformToDrawSurface(p.X, p.Y);
        }

        /// <summary>
        /// Converts control coordinates into the surface element's space. With no surface, the
        /// coordinates pass through unchanged.
        /// </summary>
        internal CoreCoordinate2D TransformToDrawSurface(double x, double y)
        {
            if (_mapSurfaceElement != null)
            {
                // Transform input coordinate into the draw surface element's space
                var pt = this.TransformToVisual(_mapSurfaceElement).Transform(new Point(x, y));
                x = pt.X;
                y = pt.Y;
            }
            return new CoreCoordinate2D { X = x, Y = y };
        }

        /// <summary>
        /// The reverse of TransformToDrawSurface. Coordinates from the core are relative to the
        /// surface element.
        /// </summary>
        internal Point TransformFromDrawSurface(CoreCoordinate2D corePoint)
        {
            var p = new Point(corePoint.X, corePoint.Y);
            if (_mapSurfaceElement != null)
                p = _mapSurfaceElement.TransformToVisual(this).Transform(p);
            return p;
        }

        /// <summary>
        /// With autoReset, interaction clears itself 500 ms after the last call. Each call stops
        /// the timer first, so new input pushes the reset back.
        /// </summary>
        internal void SetIsInteracting(bool isInteracting, bool autoReset = false)
        {
            // Stop any pending auto reset
            _isInteractingResetTimer.Stop();

            _coreReference.IsInteracting = isInteracting;

            // Start timer; DeviceInteractionHandler is responsible for re-setting this on new events
            if (isInteracting && autoReset)
                _isInteractingResetTimer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread. The Enabled check drops a tick that was already queued
        /// when SetIsInteracting stopped the timer, and the disposed check avoids touching a
        /// released core.
        /// </summary>
        internal void IsInteractingResetTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_isInteractingResetTimer.Enabled)
            {
                _isInteractingResetTimer.Stop();

                if (_coreReference.IsDisposed == false)
                    _coreReference.IsInteracting = false;
            }
        }

        /// <summary>
        /// Creates a UserInteractionHandler implementation appropriate for the platform and any user extensions
        /// </summary>
        private UserInteractionHandler CreateInteractionHandler()
        {
            return new DesktopDeviceInteractionHandler(this);
        }

        /// <summary>
        /// The public event goes first. Internal handlers run only if it left the event unhandled.
        /// The location is computed only when someone is listening.
        /// </summary>
        internal virtual bool OnGeoViewTapped(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            CollapseAttribution();

            if (GeoViewTapped != null || _geoViewTapped != null)
            {
                var loc = ScreenToLocationInternal(screenLocation);
                var e = new GeoViewInputEventArgs(screenLocation, loc, device);
                GeoViewTapped?.Invoke(this, e);
                if (!e.Handled)
                    _geoViewTapped?.Invoke(this, e);
                return e.Handled;
            }
            return false;
        }

        internal virtual bool OnGeoViewDoubleTapped(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            if (GeoViewDoubleTapped != null || _geoViewDoubleTapped != null)
            {
                var loc = ScreenToLocationInternal(screenLocation);
                var e = new GeoViewInputEventArgs(screenLocation, loc, device);
                GeoViewDoubleTapped?.Invoke(this, e);
                if (!e.Handled)
                    _geoViewDoubleTapped?.Invoke(this, e);
                return e.Handled;
            }
            return false;
        }

        internal virtual bool OnGeoViewHolding(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            if (GeoViewHolding != null)
            {
                var loc = ScreenToLocationInternal(screenLocation);
                var e = new GeoViewInputEventArgs(screenLocation, loc, device);
                GeoViewHolding(this, e);
                return e.Handled;
            }
            return false;
        }

        internal virtual bool OnGeoViewPointerDown()
        {
            // Controls may not handle
            return false;
        }

        internal virtual bool OnGeoViewKeyDown(string keyName, bool isRepeat, TimeSpan totalDuration, TimeSpan timeSinceLastRepeat, out bool startTracking)
        {
            startTracking = false;
            return false;
        }

        internal virtual bool OnGeoViewKeyUp(string keyName)
        {
            return false;
        }

        /// <summary>
        /// Maps use the map location. Scenes use the point on the base surface.
        /// </summary>
        private MapPoint ScreenToLocationInternal(Point screenLocation)
        {
            if (this is MapView)
                return ((MapView)this).ScreenToLocation(screenLocation);
            else if (this is SceneView)
                return ((SceneView)this).ScreenToBaseSurface(screenLocation);
            else
                throw new NotImplementedException();
        }

        internal virtual bool OnGeoViewHoldEnded(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            return false;
        }

        internal virtual bool OnGeoViewPointerWheel(Point screenLocation, double rollAmount, DeviceIndependentPointingDevice device)
        {
            return false;
        }

        internal virtual bool OnGeoViewManipulationDelta(Point origin, Point screenLocation, double translateX, double translateY, double scale, double rotation, bool isFlick, DeviceIndependentPointingDevice device)
        {
            return false;
        }

        internal virtual void OnGeoViewManipulationComplete(Point screenLocation, DeviceIndependentPointingDevice device)
        {
            // Intentionally left empty
        }

        internal virtual bool OnGeoViewTwoFingerTap(Point screenLocation)
        {
            return false;
        }

        internal virtual bool OnGeoViewDoubleTapSlideStart(Point screenLocation)
        {
            return false;
        }
        internal virtual bool OnGeoViewDoubleTapSlideDrag(Point screenLocation, double translateX, double translateY)
        {
            return false;
        }

        internal virtual bool OnGeoViewDoubleTapSlideEnd(Point screenLocation, double translateX, double translateY)
        {
            return false;
        }
        #endregion

        #region Events

        /// <summary>
        /// User tapped (the press and release is to generate a click) on the surface
        /// </summary>
        public event EventHandler<GeoViewInputEventArgs> GeoViewTapped;

        /// <summary>
        /// User double tapped on the surface
        /// </summary>
        public event EventHandler<GeoViewInputEventArgs> GeoViewDoubleTapped;

        /// <summary>
        /// User holds pointer over the surface for a moment
        /// </summary>
        public event EventHandler<GeoViewInputEventArgs> GeoViewHolding;

        internal event EventHandler<GeoViewInputEventArgs> DragCompleted;

        /// <summary>
        /// Same order as the tap events: the internal event goes first, and interface handlers run
        /// only if it did not handle the drag.
        /// </summary>
        internal void RaiseDragCompleted(GeoViewInputEventArgs eventArgs)
        {
            DragCompleted?.Invoke(this, eventArgs);
            if (!eventArgs.Handled)
                _geoViewDragCompleted?.Invoke(this, eventArgs);
        }

        // Internal implementation of events

        event EventHandler<IGeoViewInputEventArgs> IGeoView.GeoViewDoubleTapped
        {
            add { _geoViewDoubleTapped += value; }
            remove { _geoViewDoubleTapped -= value; }
        }

        event EventHandler<IGeoViewInputEventArgs> IGeoView.GeoViewTapped
        {
            add { _geoViewTapped += value; }
            remove { _geoViewTapped -= value; }
        }

        event EventHandler<IGeoViewInputEventArgs> IGeoView.DragCompleted
        {
            add { _geoViewDragCompleted += value; }
            remove { _geoViewDragCompleted -= value; }
        }

        private EventHandler<IGeoViewInputEventArgs> _geoViewDoubleTapped;
        private EventHandler<IGeoViewInputEventArgs> _geoViewTapped;
        private EventHandler<IGeoViewInputEventArgs> _geoViewDragCompleted;
        #endregion

        private bool _initializingDependencyProperties;

        /// <summary>
        /// Wraps the core's current collections so the dependency properties start out matching the
        /// core. The flag stops the change handlers from writing them back.
        /// </summary>
        private void InitializeDependencyProperties()
        {
            _initializingDependencyProperties = true;

            // Get initial overlay collection wrapper from core
            GraphicsOverlays = GraphicsOverlayCollection.CreateFromCore(_coreReference.GraphicsOverlays, SynchronizationContext.Current) ?? new GraphicsOverlayCollection();

            SelectionProperties = SelectionProperties.CreateFromCore(_coreReference.SelectionProperties);
            Labeling = ViewLabelProperties.CreateFromCore(_coreReference.Labeling);

            _initializingDependencyProperties = false;
        }

        #region Sketch Overlay

        private bool _lazySketchOverlayInitialized;
        private GraphicsOverlay _lazySketchOverlay;
        /// <summary>
        /// Fetched lazily from the core on first read. RefreshSketchOverlay forces a new fetch.
        /// </summary>
        internal GraphicsOverlay SketchOverlay
        {
            get
            {
                // Lazily initialized because overlay comes back from core as an unmanaged pointer in constructor
                return RuntimeLazy.Get(ref _lazySketchOverlay, ref _lazySketchOverlayInitialized, _thisLock, _coreReference, c => GraphicsOverlay.CreateFromCore(c.SketchOverlay));
            }
            set
            {
                lock (_thisLock)
                {
                    // The core and the cache are updated under one lock, so readers never see a
                    // mismatch between them.
                    _coreReference.SketchOverlay = value?.CoreGraphicsOverlay;

                    // Don't re-read from core so that we pass back the same managed object
                    _lazySketchOverlay = value;
                    _lazySketchOverlayInitialized = true;
                }
            }
        }

        internal void RefreshSketchOverlay()
        {
            lock (_thisLock)
            {
                _lazySketchOverlay = null;
                _lazySketchOverlayInitialized = false;
            }
        }

        #endregion

        #region INotifyPropertyChanged Implementation

        private PropertyChangedEventHandler _propertyChanged;

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        /// <summary>
        /// Always raised through the dispatcher, so bindings see changes on the UI thread even when
        /// a core callback is on another thread.
        /// </summary>
        internal void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            Action raisePropertyChanged = () => _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            RunOnDispatcher(raisePropertyChanged);
        }

        #endregion

        #region AttributionText

        /// <summary>
        /// Identifies the <see cref="Esri.ArcGISRuntime.UI.Controls.GeoView.IsAttributionTextVisible"/> dependency property
        /// </summary>
        public static readonly DependencyProperty IsAttributionTextVisibleProperty;

        /// <summary>
        /// Gets or sets whether the AttributionText is visible. In some applications, the AttributionText is too small to read, so it can be collapsed
        /// </summary>
        public bool IsAttributionTextVisible
        {
            get { return (bool)GetValue(IsAttributionTextVisibleProperty); }
            set { SetValue(IsAttributionTextVisibleProperty, value); }
        }

        /// <summary>
        /// Gets the attribution text from any service layers added to the map.
        /// </summary>
        /// <value>The attribution text.</value>
        /// <since>100.0</since>
        public string AttributionText
        {
            get { return CoreGeoView.AttributionText; }
        }

        private static void OnIsAttributionTextVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GeoView)d).ApplyAttributionVisibilityToView();
        }

        /// <summary>
        /// Called on every property change, including ones before a template exists. In that case
        /// only the insets are updated.
        /// </summary>
        private void ApplyAttributionVisibilityToView()
        {
            // Even though this will be called when the property is set to the default value in the constructor before the template is applied,
            // this is useful if the Visibility property is updated after the template is applied.

            var attributionPart = _attributionArea;
            if (attributionPart != null)
                attributionPart.Visibility = IsAttributionTextVisible ? Visibility.Visible : Visibility.Collapsed;

            UpdateViewInsets();
        }

        #endregion

        #region SpatialReference
        /// <summary>
        /// Gets the spatial reference.
        /// </summary>
        /// <value>The spatial reference.</value>
        /// <remarks>If an empty map has been created from scratch, its spatial reference will be null and not have a valid
        /// value until one or more tiled layers are added to it.</remarks>
        /// <since>100.0</since>
        public SpatialReference SpatialReference
        {
            get
            {
                return RuntimeLazy.Get(ref _spatialReference, ref _spatialReferenceInitialized, _thisLock, _coreReference, c => SpatialReference.CreateFromCore(c.SpatialReference));
            }
        }

        private SpatialReference _spatialReference;
        private bool _spatialReferenceInitialized;

        #endregion

        /// <summary>
        /// Gets whether the view is wrap aware. Map views will return true if the view is wrap aware and is showing multiple copies of the main extent.
        /// </summary>
        public bool IsWrapAroundEnabled
        {
            get { return _coreReference.IsWrapAroundEnabled; }
        }

        /// <summary>
        /// Gets whether the view contents are navigating; animating to a new viewpoint.
        /// </summary>
        /// <since>100.0</since>
        public bool IsNavigating
        {
            // Counts user interaction as navigating, and reports false before a core view exists.
            get { return _coreReference is null ? false : _coreReference.IsNavigating || _coreReference.IsInteracting; }
        }

        private bool _lastIsNavigatingState = false;

        /// <summary>
        /// Raised when the navigation of the view stopped, either by a call to Stop or naturally by completing the animation to a new viewpoint.
        /// </summary>
        public event EventHandler NavigationCompleted;

        /// <summary>
        /// Interval in milliseconds used by the auto-reset in SetIsInteracting.
        /// </summary>
        private readonly System.Timers.Timer _isInteractingResetTimer = new System.Timers.Timer(500);

        #region DrawStatus

        /// <summary>
        /// Gets the graphics display state of a geoview.
        /// </summary>
        public DrawStatus DrawStatus => _coreReference.DrawStatus;

        private CoreDrawStatus _lastDrawStatus = CoreDrawStatus.Completed;

        #endregion DrawStatus

        #region ViewInsets

        /// <summary>
        /// Identifies the <see cref="Esri.ArcGISRuntime.UI.Controls.GeoView.ViewInsets"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ViewInsetsProperty;

        /// <summary>
        /// Gets or sets the view insets, which cause core visuals to avoid placement behind UI that covers its edges of the view e.g. attribution
        /// </summary>
        public Thickness ViewInsets
        {
            get { return (Thickness)GetValue(ViewInsetsProperty); }
            set { SetValue(ViewInsetsProperty, value); }
        }

        private static void OnViewInsetsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GeoView)d).UpdateViewInsets();
        }

        /// <summary>
        /// The attribution area takes the left, right and bottom insets as its margin. The core
        /// gets non-negative insets, and the bottom one adds the logo height; for example, a bottom
        /// inset of 10 with a 20-unit logo tells the core 30. Only map views receive core insets.
        /// </summary>
        private void UpdateViewInsets()
        {
            var borders = ViewInsets;
            var left = borders.Left;
            var top = borders.Top;
            var right = borders.Right;
            var bottom = borders.Bottom;

            if (_attributionArea != null)
            {
                // ViewInsets are used to position the attribution area
                // Also position the attribution area to take up all the vertical space, then it can expand if clicked
                _attributionArea.Margin = new Thickness(left, 0, right, bottom);
            }

            // Force into Runtime coordinate system, irrespective of FlowDirection
            var insets = new CoreInsets(Math.Max(0, left), Math.Max(0, right), Math.Max(0, top), Math.Max(0, GetAttributionHeight() + bottom));
            // The core always uses left-to-right coordinates, so left and right are swapped for
            // right-to-left layouts.
            if (FlowDirection == FlowDirection.RightToLeft)
            {
                var swap = insets.Left;
                insets.Left = insets.Right;
                insets.Right = swap;
            }

            var coreMapView = CoreGeoView as CoreMapView;
            if (coreMapView != null)
                coreMapView.ViewInsets = insets;
        }

        /// <summary>
        /// The logo counts only while attribution is visible. Before the logo is laid out, its
        /// height is 0.
        /// </summary>
        private double GetAttributionHeight()
        {
            if (IsAttributionTextVisible && GetTemplateChild("EsriLogo") is FrameworkElement logo)
                return logo.ActualHeight;
            else
                return 0;
        }

        #endregion

        #region TimeExtent

        /// <summary>
        /// Identifies the <see cref="Esri.ArcGISRuntime.UI.Controls.GeoView.TimeExtent"/> dependency property
        /// </summary>
        public static readonly DependencyProperty TimeExtentProperty;

        /// <summary>
        /// Gets or sets the time extent of the view.
        /// </summary>
        public TimeExtent TimeExtent
        {
            get { return (TimeExtent)GetValue(TimeExtentProperty); }
            set { SetValue(TimeExtentProperty, value); }
        }

        private bool _suppressTimeExtentChangedEvent;

        /// <summary>
        /// Ignores writes that came from the core callback, so a core change is not sent back to
        /// the core.
        /// </summary>
        private static void OnTimeExtentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var geoView = (GeoView)d;
            if (geoView._suppressTimeExtentChangedEvent)
                return;

            geoView._suppressTimeExtentChangedEvent = true;
            geoView._coreReference.TimeExtent = (e.NewValue as TimeExtent)?.CoreTimeExtent;
            geoView._suppressTimeExtentChangedEvent = false;
        }

        #endregion

        #region Overlay

        /// <summary>
        /// Identifies the <see cref="Esri.ArcGISRuntime.UI.Controls.GeoView.Overlays"/> dependency property
        /// </summary>
        /// <since>100.0</since>
        public static readonly DependencyProperty OverlaysProperty;

        /// <summary>
        /// Gets or sets an ordered collection of child user interface elements for drawing on top of this geoview.
        /// 
        /// The ordering is from back to front, e.g. the first overlay is drawn at the back of the view.
        /// </summary>
        public OverlayItemsControl Overlays
        {
            get { return (OverlayItemsControl)GetValue(OverlaysProperty); }
            set { SetValue(OverlaysProperty, value); }
        }

        /// <summary>
        /// The single overlay panel swaps its items from the old control to the new one.
        /// </summary>
        private static void OnOverlaysPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GeoView)d)._overlayElementsPanel.UpdateOverlays(e.OldValue as OverlayItemsControl, e.NewValue as OverlayItemsControl);
        }

        /// <summary>
        /// Gets the value of the <see cref="Esri.ArcGISRuntime.UI.Controls.GeoView.ViewOverlayAnchorProperty">ViewOverlayAnchor dependency property</see> for the specified
        /// element.
        /// </summary>
        /// <param name="element">The element from which to get the anchor.</param>
        /// <since>100.0</since>
        public static MapPoint GetViewOverlayAnchor(FrameworkElement element)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));

            return element.GetValue(ViewOverlayAnchorProperty) as MapPoint;
        }

        /// <summary>
        /// Sets the value of the <see cref="Esri.ArcGISRuntime.UI.Controls.GeoView.ViewOverlayAnchorProperty">ViewOverlayAnchor dependency property</see> 
        /// for the specified element.
        /// </summary>
        /// <param name="element">The element to which the dependency property is applied.</param>
        /// <param name="anchor">
        /// The anchor point for the view overlay - updates to this point will adjust the element position correspondingly.
        /// </param>
        /// <since>100.0</since>
        public static void SetViewOverlayAnchor(FrameworkElement element, MapPoint anchor)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));

            element.SetValue(ViewOverlayAnchorProperty, anchor);
        }

        /// <summary>
        /// Identifies the <see cref="ViewOverlayAnchorProperty"/> attached property.
        /// </summary>
        public static readonly DependencyProperty ViewOverlayAnchorProperty;

        /// <summary>
        /// Only elements hosted directly in an OverlayItem are re-anchored. Other elements store
        /// the value without moving.
        /// </summary>
        private static void OnViewOverlayAnchorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element != null)
            {
                var parent = System.Windows.Media.VisualTreeHelper.GetParent(element) as OverlayItem;
                if (parent != null)
                {
                    // Element is in an OverlayItem
                    parent.InvalidateAnchor();
                }
            }
        }

        /// <summary>
        /// Builds the map-to-panel transform once, on first use while the panel is attached, then
        /// pushes the current viewport in layout units and re-arranges overlays and the callout.
        /// </summary>
        internal void ArrangeViewOverlays()
        {
            RunOnDispatcher(() =>
            {
                if (_overlayElementsPanel.Parent != null)
                {
                    if (_overlayElementsPanel.TransformMethod == null)
                    {
                        MapOverlayPanel.TransformDelegate transformMethod;
                        if (this is MapView)
                        {
                            var mapView = this as MapView;

                            transformMethod = (MapPoint p, out LocationVisibility visibility) =>
                            {
                                // Convert from map to screen coords
                                var screen = mapView.LocationToScreen(p);

                                // For maps, anchors outside the panel bounds are hidden rather
                                // than clamped.
                                if (screen.X < 0 || screen.Y < 0 || screen.X > _overlayElementsPanel.ActualWidth || screen.Y > _overlayElementsPanel.ActualHeight)
                                    visibility = LocationVisibility.Hidden;
                                else
                                    visibility = LocationVisibility.Visible;

                                // Return overlay translation relative to MapView
                                return this.TransformToVisual(_overlayElementsPanel).Transform(screen);
                            };
                            _overlayElementsPanel.GetScaleMethod = () => mapView.MapScale;
                        }
                        else
                        {
                            transformMethod = TransformSceneLocationToOverlay;
                        }

                        _overlayElementsPanel.GetViewpointMethod = () => GetCurrentViewpoint(ViewpointType.BoundingGeometry);

                        _overlayElementsPanel.TransformMethod = transformMethod;
                    }

                    var viewSize = GetCoreViewSize();
                    var scale = GetScaleFactor();
                    _overlayElementsPanel.UpdateViewport(SpatialReference, viewSize.Width / scale, viewSize.Height / scale, IsWrapAroundEnabled);
                    _overlayElementsPanel.InvalidateArrange();

                    ArrangeCallout();
                }
            });
        }

        #endregion

        #region SelectionProperties

        /// <summary>
        /// Identifies the <see cref="Esri.ArcGISRuntime.UI.Controls.GeoView.SelectionProperties"/> dependency property
        /// </summary>
        public static readonly DependencyProperty SelectionPropertiesProperty;

        /// <summary>
        /// Gets or sets properties that define feature selection options on viemw
        /// </summary>
        public SelectionProperties SelectionProperties
        {
            get { return (SelectionProperties)GetValue(SelectionPropertiesProperty); }
            set { SetValue(SelectionPropertiesProperty, value); }
        }

        /// <summary>
        /// A null value sends fresh default properties to the core instead of null.
        /// </summary>
        private static void OnSelectionPropertiesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gv = (GeoView)d;
            if (!gv._initializingDependencyProperties)
                gv.CoreGeoView.SelectionProperties = (e.NewValue as SelectionProperties)?.CoreSelectionProperties ?? new CoreSelectionProperties();
        }

        #endregion

        #region Labeling

        /// <summary>
        /// Identifies the <see cref="Esri.ArcGISRuntime.UI.Controls.GeoView.Labeling"/> dependency property
        /// </summary>
        public static readonly DependencyProperty LabelingProperty;

        /// <summary>
        /// Gets or sets properties that define how labeling is rendered on the view
        /// </summary>
        public ViewLabelProperties Labeling
        {
            get { return (ViewLabelProperties)GetValue(LabelingProperty); }
            set { SetValue(LabelingProperty, value); }
        }

        private static void OnLabelingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gv = (GeoView)d;
            // Unlike SelectionProperties, this runs even during initialization and writes the
            // initial core value back. A null value sends defaults.
            gv._coreReference.Labeling = (e.NewValue as ViewLabelProperties)?.CoreViewLabelProperties ?? new CoreViewLabelProperties();
        }

        #endregion

#pragma warning disable IDE1006 // Naming Styles
        internal CoreDevice CoreDevice { get; private set; }
#pragma warning restore IDE1006 // Naming Styles

        /// <summary>
        /// The first sizing from 0x0 is applied immediately. Later changes are debounced: each call
        /// restarts a 0.2 s timer, so dragging a window edge resizes the core only once the size
        /// has been stable for 0.2 s.
        /// </summary>
        internal void OnSurfaceSizeChanged(double oldWidth, double oldHeight, double newWidth, double newHeight, Action notifyResizeCompleteCallback = null)
        {
            if (oldWidth == 0 && oldHeight == 0 && _resizeDelayTimer == null)
            {
                ResizeSurface(newWidth, newHeight);
                return;
            }

            if (_resizeDelayTimer != null)
            {
                _resizeDelayTimer.Stop();
                _resizeDelayTimer = null;
                // After the running timer is cancelled, the call is repeated. A 0x0 old size then
                // applies immediately; any other size starts a fresh wait.
                OnSurfaceSizeChanged(oldWidth, oldHeight, newWidth, newHeight, notifyResizeCompleteCallback);
                return;
            }

            _resizeDelayTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.2) };
            _resizeDelayTimer.Tick += (s, t) =>
            {
                _resizeDelayTimer?.Stop();
                _resizeDelayTimer = null;

                ResizeSurface(newWidth, newHeight);
                // The completion callback runs only for delayed resizes. Immediate first sizing
                // does not invoke it.
                notifyResizeCompleteCallback?.Invoke();
            };
            _resizeDelayTimer.Start();
        }

        /// <summary>
        /// Zero-area sizes are ignored, because the core cannot render into them. Layout units are
        /// converted to whole pixels by truncation; for example, 333.5 at a scale of 1.5 gives 500.
        /// </summary>
        private void ResizeSurface(double width, double height)
        {
            if (width == 0 || height == 0 || _coreReference == null)
                return;

            // Only trigger rendering resize at the control level if the surface is 
            // meaningful. Else nothing will be rendered.
            var scale = GetScaleFactor();
            var internalWidth = (int)(width * scale);
            var internalHeight = (int)(height * scale);

            var coreViewSize = GetCoreViewSize();

            // Queues a resize only when the pixel size actually differs, or when the core has no
            // size yet.
            if (coreViewSize == Size.Empty || internalWidth != coreViewSize.Width || internalHeight != coreViewSize.Height)
                SetPendingResize(internalWidth, internalHeight, GetScaleFactor());
        }

        private float _currentCoreScreenScale = 1.0F;

        private DispatcherTimer _resizeDelayTimer;

        internal bool CoreViewHasSize { get; private set; }

        /// <summary>
        /// The core is updated only on a real change, so repeated calls at the same scale do not
        /// trigger core work.
        /// </summary>
        private void SetCoreScreenScale(float scaleFactor)
        {
            if (_currentCoreScreenScale != scaleFactor)
            {
                _currentCoreScreenScale = scaleFactor;
                _coreReference.SetScreenScale(scaleFactor);
            }
        }

        /// <summary>
        /// Marks the core as sized once the first real size has been given to it.
        /// </summary>
        internal virtual void OnSizeAppliedToCoreView()
        {
            CoreViewHasSize = true;
            _coreReference.HasValidSize();
        }

        /// <summary>
        /// Shows the failure text next to the surface, tagged so ClearDeviceCreationFailedMessage
        /// can find and remove it.
        /// </summary>
        internal virtual void OnDeviceCreationFailed(Exception ex)
        {
            // Add children to a border around the exception message to allow style for the grid and text block
            if (GetTemplateChild("MapSurface") is Border border)
            {
                if (border.Parent is Panel panel)
                {
                    var textBlock = new TextBlock { Text = ex.GetType().FullName + ":\n" + ex.Message, Tag = "DeviceCreationFailureMessage", TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

                    panel.Children.Add(textBlock);
                }
            }

            ((IDxSurfaceSource)this).OnDrawException("Device Creation Failed", ex);
        }

        private void ClearDeviceCreationFailedMessage()
        {
            // Remove a previously shown device creation failure message
            if (GetTemplateChild("MapSurface") is Border border)
            {
                if (border.Parent is Panel panel)
                {
                    var existingMessage = panel.Children.OfType<TextBlock>().Where(t => (t.Tag as string) == "DeviceCreationFailureMessage").FirstOrDefault();
                    if (existingMessage != null)
                        panel.Children.Remove(existingMessage);
                }
            }
        }

        // Let's us delay unloading core until RT has (probably) stopped accessing dx resources from its threads
        private TaskCompletionSource<bool> _unloadAfterPauseTask;

        /// <summary>
        /// Waits for any unload still pausing the core, so a new device is not created while the
        /// old one is being released. It creates the device once, or shows an error and returns
        /// without rendering.
        /// </summary>
        internal virtual async Task OnLoadedAsync()
        {
            if (_unloadAfterPauseTask != null)
                await _unloadAfterPauseTask.Task;

            if (CoreDevice == null)
            {
                ClearDeviceCreationFailedMessage();

                try
                {
                    var reqSoftwareCBH = RequiresSoftwareRendering();

                    CoreDevice = new CoreDxDevice(_coreReference, reqSoftwareCBH);
                    DxRenderingMode = (RenderingMode)CoreDxDevice.GetDxRenderingMode((CoreDxDevice)CoreDevice);

                    // Traces the case where hardware was requested but the device itself fell back
                    // to software.
                    if (!reqSoftwareCBH && DxRenderingMode == RenderingMode.Software)
                        Trace.TraceInformation("Software rendering enabled due to device creation fallback");
                }
                catch (Exception ex)
                {
                    OnDeviceCreationFailed(ex);
                    return;
                }
            }

            // Store a reference to this object so that the core can retrieve it via an interface for draw video
            if (!s_gcGeoViewHandles.ContainsKey(this))
                s_gcGeoViewHandles.Add(this, GCHandle.Alloc(this));

            //set the scale before we sync sizing to avoid an extra resize post-load
            SetCoreScreenScale((float)GetScaleFactor());

            if (_useSecondaryUiRenderingThread == false)
                CoreGeoView.SetPulseRate(IsRemoteDesktop ? 30u : 60u);

            // Start rendering
            StartRendering();
        }

        /// <summary>
        /// Pauses the core and waits for its pause-completed callback before disposing the device,
        /// so no render thread is still touching DirectX resources. The finally block releases the
        /// device and handle even when pausing fails.
        /// </summary>
        internal virtual async Task OnUnloadedAsync()
        {
            if (CoreDevice != null && CoreDevice.IsDisposed == false)
            {
                try
                {
                    // See secondary steps in ((ICoreCallback_GeoView_PauseCompleted)this).PauseCompleted().
                    ((CoreDxDevice)CoreDevice).SetPauseCompletedCallback(this);
                    _unloadAfterPauseTask = new TaskCompletionSource<bool>();

                    StopRendering();

                    await _unloadAfterPauseTask.Task;
                }
                catch (Exception ex)
                {
                    ((IDxSurfaceSource)this).OnDrawException("GeoView Unload Failed", ex);
                }
                finally
                {
                    // Cleared before disposal, so a later load does not wait on a completed task.
                    _unloadAfterPauseTask = null;

                    // Dispose the device
                    ((CoreDxDevice)CoreDevice).SetPauseCompletedCallback(null);
                    CoreDevice.Dispose();
                    CoreDevice = null;

                    // Free handle to this object So the core doesnt keep native pointer to disposed object
                    if (s_gcGeoViewHandles.TryGetValue(this, out var handle))
                    {
                        handle.Free();
                        s_gcGeoViewHandles.Remove(this);
                    }
                }
            }
        }

        void ICoreCallback_GeoView_PauseCompleted.PauseCompleted()
        {
            // See primary steps in OnUnloadedAsync().
            _unloadAfterPauseTask?.SetResult(true);
        }

        /// <summary>
        /// The surface stops first, and lock callbacks are removed before the pause, so the core
        /// cannot request this surface during or after the pause.
        /// </summary>
        internal void StopRendering()
        {
            _dxSurfaceImage?.StopRendering();

            if (CoreDevice is CoreDxDevice dxDevice)
            {
                dxDevice.SetLockSurfaceCallbacks(null);
                dxDevice.Pause(CoreGraphicsHardwareResources.Unspecified);
            }
        }

        /// <summary>
        /// Requires a device. Order matters: the surface starts, then the core gets its lock
        /// callbacks, then the core resumes drawing.
        /// </summary>
        internal void StartRendering()
        {
            if (CoreDevice == null)
                throw new InvalidOperationException("Device not initialized");

            if (_dxSurfaceImage == null)
                return;

            ClearDeviceCreationFailedMessage();

            // Remote desktop is re-checked on each start, because a session can change between
            // unload and load.
            _isRemoteDesktop = IsRemoteDesktop;
            _dxSurfaceImage.StartRendering();
            ((CoreDxDevice)CoreDevice).SetLockSurfaceCallbacks(this);

            // Start core drawing
            CoreGeoView.Resume(CoreDevice);
        }

        /// <summary>
        /// Raises events only when the status differs from the last one raised, so repeated core
        /// notifications of the same status are ignored.
        /// </summary>
        private void UpdateDrawStatus()
        {
            var newDrawStatus = _coreReference.DrawStatus;
            if (newDrawStatus != _lastDrawStatus)
            {
                _lastDrawStatus = newDrawStatus;
                _propertyChanged?.Invoke(this, new PropertyChangedEventArgs("DrawStatus"));
                DrawStatusChanged?.Invoke(this, new DrawStatusChangedEventArgs(newDrawStatus));
            }
        }

        /// <summary>
        /// Cancels any pending set viewpoint operations.
        /// </summary>
        public abstract void CancelSetViewpointOperations();

        /// <summary>
        /// Finds the runtime managed layer for given core layer
        /// </summary>
        internal abstract Layer FindLayerByCoreLayer(CoreLayer coreLayer);

        private protected object _thisLock = new object();
        internal abstract void ResizeCoreView(int width, int height);
        internal abstract Size GetCoreViewSize();

        // A collection of overlay elements
        private MapOverlayPanel _overlayElementsPanel = new MapOverlayPanel();

        /// <summary>
        /// Empty or hidden points return NaN coordinates together with Hidden visibility, so the
        /// panel can skip them.
        /// </summary>
        private Point TransformSceneLocationToOverlay(MapPoint p, out LocationVisibility visibility)
        {
            if (p.IsEmpty)
            {
                visibility = LocationVisibility.Hidden;
                return new Point(double.NaN, double.NaN);
            }

            var sceneView = this as SceneView;
            var screen = sceneView.LocationToScreen(p, out visibility);
            if (visibility == LocationVisibility.Hidden) return new Point(double.NaN, double.NaN);
            
            return this.TransformToVisual(_overlayElementsPanel).Transform(screen);
        }

        /// <summary>
        /// Exports the current view to an image.
        /// </summary>
        public async Task<RuntimeImage> ExportImageAsync()
        {
            // The image is tagged with the current DPI, so its size in layout units matches the
            // view.
            return RuntimeImage.CreateFromCore(await CoreGeoView.ExportImageAsync().AsTask<CoreImage>().ConfigureAwait(true), GetDpi());
        }

        private static Dictionary<GeoView, GCHandle> s_gcGeoViewHandles;
    }
}
