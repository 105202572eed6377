/*
 * Windows Forms control that shows a Map and turns user input into map changes. Most properties
 * forward to the wrapped map. Many getters swap the control's repository in as the thread's
 * current one and restore it afterwards, and most setters check the UI thread, apply the value and
 * call InvalidateAll. Invalidation arms a short one-shot timer whose tick calls RenderMap, which
 * builds an image from the back buffer cache, a fresh render, a local native render or a basemap,
 * and stores it as currentImage for painting. Input events go to the custom adapter when its state
 * for that event is Disabled, otherwise to DefaultBehavior, with hit-tested map items receiving
 * events first.
 */
namespace Zennetia.SyraLor {
    /// <summary>
    /// Windows Forms control that displays an interactive map.
    /// </summary>
    public partial class MapCtrl: System.Windows.Forms.UserControl, IMap {
        [System.Runtime.InteropServices.DllImport("winmm", EntryPoint="timeBeginPeriod")]
        private static extern System.IntPtr TimeBeginPeriod(uint period);
        [System.Runtime.InteropServices.DllImport("winmm", EntryPoint="timeEndPeriod")]
        private static extern System.IntPtr TimeEndPeriod(uint period);
        /// <summary>
        /// Mirrors map.TilePerSuperTile, and the setter updates both.
        /// </summary>
        private int tilesPerSuperTile = 4;
        /// <summary>
        /// Lock shared by Dispose and OnMapProgress, so a progress callback from another thread
        /// cannot post to the control while it is being disposed.
        /// </summary>
        private object syncRoot = new object();
        /// <summary>
        /// Cursor before a render, restored in RenderMap's finally block after the wait cursor
        /// timer may have replaced it.
        /// </summary>
        private System.Windows.Forms.Cursor savedCursor;
        /// <summary>
        /// When false, RenderMap returns without drawing anything.
        /// </summary>
        public bool DrawMaps = true;
        /// <summary>
        /// Read by the default behavior: a short click in box mode recenters the map on the click
        /// point.
        /// </summary>
        public bool ClickToCenter = true;
        /// <summary>
        /// One-shot timer that shows the wait cursor once a render has run for 1.5 seconds.
        /// </summary>
        private System.Windows.Forms.Timer waitCursorTimer;
        /// <summary>
        /// Cursor clip in effect before a press, restored on release or when the pointer leaves.
        /// </summary>
        private System.Drawing.Rectangle savedCursorClip;
        /// <summary>
        /// Cached tile size. Zero means it has not been read yet, and the TileSize getter then
        /// fetches it from the map.
        /// </summary>
        private int tileSize;
        /// <summary>
        /// Repository given to SetRepository. When it is null, ActiveRepository falls back to the
        /// thread's current repository.
        /// </summary>
        private Zennetia.SyraLor.Repositories.Repository repository;
        private System.Threading.AutoResetEvent renderSignal;
        /// <summary>
        /// Created signaled. RenderMap and the edge pan timer wait on it before using the rendered
        /// view.
        /// </summary>
        private System.Threading.ManualResetEvent renderDone;
        private Map map;
        private bool doubleBuffering;
        /// <summary>
        /// Clone of the map state last drawn. RenderMap replaces currentImage when this state
        /// differs, when no image exists or when a redraw is forced.
        /// </summary>
        private NativeInterop.MapViewState lastViewState;
        /// <summary>
        /// Cached render for the double-buffered path. It is valid only while zoom, heading, center
        /// and size match the backBuffer fields below.
        /// </summary>
        private System.Drawing.Image backBuffer;
        /// <summary>
        /// Working copy of backBuffer that overlay renderers draw on, so the cached image itself
        /// stays untouched.
        /// </summary>
        private System.Drawing.Image backBufferCopy;
        private RenderContext renderContext;
        /// <summary>
        /// Makes the next RenderMap replace currentImage even when the view state is unchanged.
        /// RenderMap clears it once used.
        /// </summary>
        private bool forceRedraw;
        /// <summary>
        /// One-shot timer that merges redraw requests: requests made before it fires lead to a
        /// single render.
        /// </summary>
        private System.Windows.Forms.Timer invalidateTimer;
        private System.ComponentModel.Container container;
        /// <summary>
        /// Set to zero by InvalidateBackBuffer. Together with a zero size, this makes RenderMap's
        /// cache check fail until a new render is stored.
        /// </summary>
        private double backBufferZoom;
        private LatLon backBufferCenter;
        private System.Drawing.Size backBufferSize;
        private double backBufferHeading;
        private System.TimeSpan lastMapTime;
        private bool lastMapCached;
        private System.Exception lastMapError;
        /// <summary>
        /// Renderer swapped into the map while the back buffer is drawn. It is also kept at the
        /// front of the renderers list.
        /// </summary>
        private IMapRenderer backBufferRenderer;
        private string lastError;
        /// <summary>
        /// Image painted on screen and returned by GetBackgroundImage. The control owns it and
        /// disposes it when it is replaced or the back buffer is invalidated.
        /// </summary>
        private System.Drawing.Bitmap currentImage;
        /// <summary>
        /// Reused sender for item events. Its Item is set to the target handler before each fire.
        /// </summary>
        private SenderObjects senderObjects = new SenderObjects();
        private bool uiEnable = true;
        private bool panEnable = true;
        private bool zoomEnable = true;
        private bool allowEdgePan = true;
        /// <summary>
        /// Drag mode started by the default behavior's MouseDown. Hit testing in ProcessMouseMove
        /// runs only while it is None.
        /// </summary>
        private DragBehavior currentDrag;
        /// <summary>
        /// Map item found under the cursor by the last hit test. While it is set, presses go to
        /// that item instead of the default behavior.
        /// </summary>
        private IMapMouseHandler activeMouseHandler;
        /// <summary>
        /// Renderers in use: the back buffer renderer inserted at index 0 and the overlay renderer
        /// appended. It serves as the default hit handler and is passed to local renders.
        /// </summary>
        private RendererList renderers = new RendererList();
        /// <summary>
        /// Target of hit testing. The HitHandler setter maps null back to renderers.
        /// </summary>
        private IMapMouseHandler hitHandler;
        /// <summary>
        /// Set in OnMouseDown and cleared on release or when the pointer leaves. A second press
        /// while it is set is ignored.
        /// </summary>
        private bool mouseIsDown;
        /// <summary>
        /// Left-button drag mode, exposed as DragBehavior and set to Box by default.
        /// </summary>
        private DragBehavior leftDragBehavior = Zennetia.SyraLor.DragBehavior.Box;
        private DragBehavior rightDragBehavior;
        private System.Windows.Forms.Cursor defaultCursor = System.Windows.Forms.Cursors.Default;
        /// <summary>
        /// Center before the last edge pan step. RenderMap applies it when restorePendingCenter is
        /// set.
        /// </summary>
        private LatLon pendingCenter;
        private bool restorePendingCenter;
        /// <summary>
        /// Width in pixels of the border band that counts as the edge zone.
        /// </summary>
        private double edgePanPixels = 15.0;
        /// <summary>
        /// Quality last chosen through MapQuality. It is kept so that panning can lower the map's
        /// quality and the default behavior can put it back.
        /// </summary>
        private MapQuality mapQuality;
        /// <summary>
        /// Button whose press started the current interaction. The default behavior ignores the
        /// release of any other button.
        /// </summary>
        private System.Windows.Forms.MouseButtons mouseButton;
        private IMapMouseHandler selectedItem;
        private MapProgress mapProgress;
        /// <summary>
        /// Set through SetProperty with "diagnostic_mode". It stops back buffer caching, changes
        /// the local render context and draws results straight to the window.
        /// </summary>
        private bool diagnosticMode;
        /// <summary>
        /// True after the default behavior set an edge cursor. ProcessMouseMove resets the cursor
        /// once when it finds an item.
        /// </summary>
        private bool edgePanCursorSet;
        /// <summary>
        /// True while the default behavior's timer pans toward the edge. It also disables hit
        /// testing on mouse move.
        /// </summary>
        private bool edgePanning;
        private System.Windows.Forms.MouseEventArgs lastMouseEvent;
        private DefaultBehavior defaultBehavior;
        private BehaviorAdapter customBehavior;
        /// <summary>Creates a new map control.</summary>
        public MapCtrl() {
            Zennetia.SyraLor.Internal.SyraLorLicense.RequireMapping();
            // The behavior objects and hitHandler are set before InitializeComponent attaches the
            // handlers that use them, and the map is built first as well.
            DefaultMapCtrlBehavior = new DefaultBehavior(this);
            CustomMapBehavior = new BehaviorAdapter();
            hitHandler = renderers;
            InitializeMap();
            InitializeComponent();
            this.SetStyle(System.Windows.Forms.ControlStyles.StandardClick, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.StandardDoubleClick, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.ResizeRedraw, true);
            // renderDone starts signaled, so the first RenderMap does not block on it.
            renderSignal = new System.Threading.AutoResetEvent(false);
            renderDone = new System.Threading.ManualResetEvent(true);
            this.Paint += new System.Windows.Forms.PaintEventHandler(OnPaintMap);
        }
        /// <summary>Specify the default MapCtrl Behavior which is the default behavior the 'DefaultBehavior' property. You can replace the 'DefaultBehavior' property with any class that implements IMapCtrlBehavior interface.</summary>
        public DefaultBehavior DefaultMapCtrlBehavior {
            // Set once in the constructor. The private setter keeps callers from replacing the
            // instance.
            get {
                return defaultBehavior;
            }
            private set {
                defaultBehavior = value;
            }
        }
        /// <summary>Allows you to provides pass-thru  access to MapCtrl events.</summary>
        public BehaviorAdapter CustomMapBehavior {
            // Created in the constructor. Its per-event state decides whether the adapter or the
            // default behavior handles each input event.
            get {
                return customBehavior;
            }
            private set {
                customBehavior = value;
            }
        }
        /// <summary>The names of the map layers to render.</summary>
        public string[] Layers {
            get {
                return map.Layers;
            }
            set {
                map.Layers = value;
            }
        }
        /// <summary>An array of warning messages that the opertion finished with, or null if there were no warnings.</summary>
        public string[] Warnings {
            get {
                // Reads the map with the control's repository swapped in as the thread's current
                // one, then restores the previous repository. Several getters below use the same
                // pattern.
                Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = ActiveRepository;
                string[] warnings = map.Warnings;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
                return warnings;
            }
        }
        private Zennetia.SyraLor.Repositories.Repository ActiveRepository {
            // Falls back to the thread's current repository when SetRepository has not been given
            // one.
            get {
                if (repository == null)
                    return Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository;
                return repository;
            }
        }
        /// <summary>
        /// Exposes the wrapped map. Changes made on it directly skip the control's UI-thread check,
        /// cancel and invalidate steps.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public IMap Map {
            get {
                return map;
            }
        }
        /// <summary>Center Latitude</summary>
        [System.ComponentModel.Description("Center Lat")]
        [System.ComponentModel.Category("Map")]
        public double CenterLat {
            get {
                return Map.Center.Lat;
            }
            set {
                // Setter pattern used throughout: throw OperationOnNonUIThreadException off the UI
                // thread, cancel any running render, apply the value, then drop the cache and
                // schedule a redraw.
                EnsureUiThread();
                map.CancelAsync();
                map.Center = new LatLon(value, map.Center.Lon);
                InvalidateAll();
            }
        }
        /// <summary>Center Longitude</summary>
        [System.ComponentModel.Description("Center Lon")]
        [System.ComponentModel.Category("Map")]
        public double CenterLon {
            get {
                return Map.Center.Lon;
            }
            set {
                EnsureUiThread();
                map.CancelAsync();
                map.Center = new LatLon(map.Center.Lat, value);
                InvalidateAll();
            }
        }
        /// <summary>Specifies whether the user should be able to pan the map with the mouse.</summary>
        [System.ComponentModel.Category("Map")]
        [System.ComponentModel.Description("Specifies whether the user should be able to pan the map with the mouse.")]
        public bool PanEnable {
            get {
                return panEnable;
            }
            set {
                // The open-hand cursor depends on panning being enabled, so the cursor is updated
                // here.
                panEnable = value;
                UpdateCursor();
            }
        }
        /// <summary>Specifies whether the user should be able to zoom the map in and out, either by scrolling the mouse wheelor by dragging out a zoom-box.</summary>
        [System.ComponentModel.Category("Map")]
        [System.ComponentModel.Description("Specifies whether the user should be able to zoom the map in and out, either by scrolling the mouse wheelor by dragging out a zoom-box.")]
        public bool ZoomEnable {
            get {
                return zoomEnable;
            }
            set {
                // Read on each wheel and box event, so no refresh is needed here.
                zoomEnable = value;
            }
        }
        /// <summary>Should the user be able to zoom and pan using the builtin UI</summary>
        [System.ComponentModel.Description("Should the user be able to zoom and pan using the builtin UI")]
        [System.ComponentModel.Category("Map")]
        public bool UiEnable {
            get {
                return uiEnable;
            }
            set {
                uiEnable = value;
                UpdateCursor();
            }
        }
        /// <summary>Allows renderers to move labels on the map.  This has a performance penality with some renderers</summary>
        [System.ComponentModel.Category("Map")]
        [System.ComponentModel.Description("Allows renderers to move labels on the map.  This has a performance penality with some renderers")]
        public bool DoubleBuffering {
            get {
                return doubleBuffering;
            }
            set {
                EnsureUiThread();
                // Cached images belong to the previous mode and are dropped. The setter itself
                // does not schedule a redraw.
                doubleBuffering = value;
                InvalidateBackBuffer();
            }
        }
        /// <summary>Sets whether the edges of the map are hotspots for panning</summary>
        [System.ComponentModel.Category("Map")]
        [System.ComponentModel.Description("Sets whether the edges of the map are hotspots for panning")]
        public bool AllowEdgePan {
            get {
                return allowEdgePan;
            }
            set {
                // Read by the default behavior on each mouse move.
                allowEdgePan = value;
            }
        }
        /// <summary>The span of time it took to last draw a map</summary>
        public System.TimeSpan LastMapTime {
            get {
                return lastMapTime;
            }
        }
        /// <summary>True whether a the previous map drawn was drawn from a backbuffer</summary>
        public bool LastMapCached {
            get {
                return lastMapCached;
            }
        }
        /// <summary>The exception that was thrown if the last map drawn could not be generated</summary>
        public System.Exception LastMapError {
            get {
                return lastMapError;
            }
        }
        /// <summary>The renderer the cache should use to render backbuffer maps</summary>
        public IMapRenderer BackBufferRenderer {
            get {
                return backBufferRenderer;
            }
            set {
                EnsureUiThread();
                // Removes the old renderer from the list and inserts the new one at the front,
                // keeping it ahead of the overlay renderer.
                renderers.Remove(backBufferRenderer);
                backBufferRenderer = value;
                if (value != null)
                    renderers.Insert(0, value);
                InvalidateBackBuffer();
            }
        }
        /// <summary>Sets the IMapMouseHandler class that map mouse events are dedicated to</summary>
        [System.ComponentModel.Browsable(false)][System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public IMapMouseHandler HitHandler {
            get {
                return hitHandler;
            }
            set {
                // Null restores the default, the renderers list, so hit testing still has a
                // handler.
                if (value == null)
                    hitHandler = renderers;
                else 
                    hitHandler = value;
            }
        }
        /// <summary>The current IMapMouseHandler handling mouse events that the mouse is over</summary>
        [System.ComponentModel.Browsable(false)]
        public IMapMouseHandler ActiveMouseHandler {
            get {
                return activeMouseHandler;
            }
        }
        /// <summary>Set the Behavior of the left button on the map when dragging</summary>
        [System.ComponentModel.Category("Map")]
        [System.ComponentModel.Description("Set the Behavior of the left button on the map when dragging")]
        public DragBehavior DragBehavior {
            get {
                return leftDragBehavior;
            }
            set {
                // The cursor is updated because hand mode shows the open-hand cursor.
                leftDragBehavior = value;
                UpdateCursor();
            }
        }
        /// <summary>Set the Behavior of the right button on the map when dragging</summary>
        [System.ComponentModel.Description("Set the Behavior of the right button on the map when dragging")]
        [System.ComponentModel.Category("Map")]
        public DragBehavior RightDragBehavior {
            get {
                return rightDragBehavior;
            }
            set {
                rightDragBehavior = value;
            }
        }
        /// <summary>The number of pixels  around the border where the edge panning is active</summary>
        [System.ComponentModel.Category("Map")]
        [System.ComponentModel.Description("The number of pixels  around the border where the edge panning is active")]
        public double EdgePanPixels {
            get {
                return edgePanPixels;
            }
            set {
                edgePanPixels = value;
            }
        }
        /// <summary>The Mouse Button that started dragging</summary>
        [System.ComponentModel.Browsable(false)]
        public System.Windows.Forms.MouseButtons MouseButton {
            // Recorded in OnMouseDown for the press that started the current interaction.
            get {
                return mouseButton;
            }
        }
        /// <summary>The zoom levels used for the map tiles.</summary>
        public int[] Zooms {
            get {
                return map.Zooms;
            }
            set {
                // Redraws only for a GeoStream repository.
                EnsureUiThread();
                map.Zooms = value;
                if (ActiveRepository is Zennetia.SyraLor.Repositories.GeoStreamRepository)
                    Invalidate();
            }
        }
        /// <summary>The size in pixels of each tile</summary>
        public int TileSize {
            get {
                // Lazy read: while the cache is zero, the map recalculates its tile size and zoom
                // levels, and the result is cached.
                if (tileSize == 0 && map != null) {
                    map.RecalculateTileSizeAndZooms();
                    tileSize = map.TileSize;
                }
                return tileSize;
            }
            set {
                EnsureUiThread();
                // Sets both the map and the cache, so the getter does not recalculate.
                map.TileSize = value;
                tileSize = value;
                Invalidate();
            }
        }
        /// <summary>Recalculates the tile size and zoom levels of the map and redraws it.</summary>
        [Zennetia.SyraLor.Internal.Unobfuscated]
        internal void RecalculateTileSize() {
            // Asks the map to recalculate, then schedules a redraw. It throws off the UI thread.
            EnsureUiThread();
            if (map != null)
                map.RecalculateTileSizeAndZooms();
            Invalidate();
        }
        /// <summary>The number of tiles contained within a supertile.  Typically set to four.</summary>
        public int TilePerSuperTile {
            get {
                return tilesPerSuperTile;
            }
            set {
                // Updates the map and the mirror field. A redraw follows only for a GeoStream
                // repository.
                EnsureUiThread();
                map.TilePerSuperTile = value;
                tilesPerSuperTile = value;
                if (ActiveRepository is Zennetia.SyraLor.Repositories.GeoStreamRepository)
                    Invalidate();
            }
        }
        /// <summary>The zoom level -- corresponds directly to scale</summary>
        [System.ComponentModel.Browsable(false)][System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public int ZoomLevel {
            get {
                return map.ZoomLevel;
            }
            set {
                // Does nothing when no repository is available. Unlike wheel and box zoom, the
                // zoom level event here fires for every repository type.
                if (!Zennetia.SyraLor.Repositories.Repository.IsAvailable)
                    return;
                EnsureUiThread();
                map.ZoomLevel = value;
                InvalidateAll();
                if (OnZoomLevelChanged != null)
                    OnZoomLevelChanged(this, new System.EventArgs());
            }
        }
        /// <summary>Triggered when the map is fully redrawn</summary>
        public event System.EventHandler OnRedraw;
        /// <summary>Triggered when the map is about to start drawing</summary>
        public event System.EventHandler OnRenderStart;
        /// <summary>Triggered when the map finishes drawing</summary>
        public event System.EventHandler OnRenderComplete;
        /// <summary>Triggered when there was an error drawing the map</summary>
        public event System.EventHandler OnRenderException;
        /// <summary>Triggered when the map's zoom level is changed</summary>
        public event System.EventHandler OnZoomLevelChanged;
        /// <summary>Triggered when the map's zoom value changes</summary>
        public event MapChangedEventHandler ZoomChanged;
        /// <summary>Triggered when the map's center changes</summary>
        public event MapChangedEventHandler CenterChanged;
        /// <summary>Triggered when the map's size changes</summary>
        public event MapChangedEventHandler MapSizeChanged;
        /// <summary>
        /// Builds the map with fixed starting arguments, copies the tile settings, sizes it to the
        /// client area, records its default quality, and relays its center, size and zoom events as
        /// the control's own.
        /// </summary>
        void InitializeMap() {
            if (DesignMode)
                Zennetia.SyraLor.Internal.SyraLorLicense.RequireAnyMappingLicense();
            senderObjects.Sender = this;
            map = new Map(new LatLon(34.0, -118.0), 1, 1, 1000);
            // The TileSize getter reads back from the map just created, because the cached value
            // is still zero.
            map.TileSize = TileSize;
            map.TilePerSuperTile = tilesPerSuperTile;
            map.SetProperty("map_ctrl_mode", true);
            map.Size = ClientSize;
            mapQuality = map.MapQuality;
            map.CenterChanged += OnMapCenterChanged;
            map.SizeChanged += OnMapSizeChanged;
            map.ZoomChanged += OnMapZoomChanged;
        }
        /// <summary>
        /// Re-raises the map's zoom event with the control as sender.
        /// </summary>
        void OnMapZoomChanged(object sender, MapChangedEventArgs e) {
            if (ZoomChanged != null)
                ZoomChanged(this, e);
        }
        /// <summary>
        /// Re-raises the map's size event with the control as sender.
        /// </summary>
        void OnMapSizeChanged(object sender, MapChangedEventArgs e) {
            if (MapSizeChanged != null)
                MapSizeChanged(this, e);
        }
        /// <summary>
        /// Re-raises the map's center event with the control as sender.
        /// </summary>
        void OnMapCenterChanged(object sender, MapChangedEventArgs e) {
            if (CenterChanged != null)
                CenterChanged(this, e);
        }
        /// <summary>
        /// Sets the default size before the Resize handler is attached, then wires the input,
        /// invalidation and load events to their handlers. mapProgress routes the map's progress
        /// callbacks to OnMapProgress.
        /// </summary>
        void InitializeComponent() {
            this.Name = "MapCtrl";
            this.Size = new System.Drawing.Size(312, 296);
            this.Invalidated += OnInvalidated;
            this.Load += HandleLoad;
            this.DragDrop += HandleDragDrop;
            this.MouseWheel += HandleMouseWheel;
            this.MouseLeave += HandleMouseLeave;
            this.Click += HandleClick;
            this.Resize += HandleResize;
            this.MouseUp += HandleMouseUp;
            this.KeyUp += HandleKeyUp;
            this.KeyDown += HandleKeyDown;
            this.MouseMove += HandleMouseMove;
            this.MouseDown += HandleMouseDown;
            this.mapProgress = new MapProgress(OnMapProgress);
        }
        /// <summary>Sets the repository used for the mapping engine to retrieve the map data.</summary>
        public void SetRepository(Zennetia.SyraLor.Repositories.Repository repository) {
            // Passing null clears the control's repository, so ActiveRepository falls back to the
            // thread's current one. The map's tile sizes are recalculated for the new source.
            this.repository = repository;
            map.MapRepository = repository;
            map.RecalculateTileSizeAndZooms();
            InvalidateAll();
        }
        private void EnsureUiThread() {
            // Throws OperationOnNonUIThreadException when called from a thread other than the one
            // that owns the control's handle.
            if (this.InvokeRequired)
                throw new Zennetia.SyraLor.Exceptions.OperationOnNonUIThreadException();
        }
        void OnInvalidateTimerTick(object sender, System.EventArgs e) {
            // Re-enters on the UI thread when called from elsewhere. Invalidate(true) also calls
            // this directly with null arguments.
            if (this.InvokeRequired) {
                this.Invoke(new System.EventHandler(OnInvalidateTimerTick), new object[] { sender, e });
                return;
            }
            // Disabling the timer makes it one-shot. A later ScheduleRedraw arms it again.
            if (invalidateTimer != null)
                invalidateTimer.Enabled = false;
            if (IsControlDisposed)
                return;
            // Renders only when the control is created and sits on a visible form, forcing the
            // current image to be replaced.
            bool visible = IsOnVisibleForm();
            if (visible && this.Created) {
                forceRedraw = true;
                RenderMap(false);
            }
        }
        /// <summary>
        /// Walks up the parents. Every parent up to a Form, or up to a parent whose type full name
        /// is the WinFormsAdapter name, must be visible. A control with no such ancestor counts as
        /// not visible.
        /// </summary>
        bool IsOnVisibleForm() {
            if (!this.Visible)
                return false;
            System.Windows.Forms.Control parent = this.Parent;
            while (parent != null && parent.Visible) {
                if (parent is System.Windows.Forms.Form || parent.GetType().FullName == "System.Windows.Forms.Integration.WinFormsAdapter")
                    return true;
                parent = parent.Parent;
            }
            return false;
        }
        void ScheduleRedraw() {
            // Arms the one-shot redraw timer: 5 ms at run time or 500 ms in the designer. Requests
            // made before the tick merge into one render.
            EnsureUiThread();
            if (invalidateTimer == null) {
                invalidateTimer = new System.Windows.Forms.Timer();
                invalidateTimer.Tick += new System.EventHandler(OnInvalidateTimerTick);
            }
            invalidateTimer.Interval = DesignMode ? 500 : 5;
            invalidateTimer.Enabled = true;
        }
        void OnPaintMap(object sender, System.Windows.Forms.PaintEventArgs e) {
            // For a local repository with a native map handle and no double buffering, the native
            // image is copied straight to the window, or drawn from the rendered image on Mono.
            // Otherwise the last rendered image is drawn at the origin, and nothing is painted
            // when there is none.
            if (ActiveRepository is Zennetia.SyraLor.Repositories.LocalRepository && map.LocalMap.NativeHandle != System.IntPtr.Zero && !DoubleBuffering) {
                if (!NativeInterop.PlatformInfo.IsMono)
                    NativeInterop.NativeMethods2.GBDoBlt(this.Handle, map.LocalMap.NativeHandle);
                else if (map.LocalMap.RenderedImage != null) {
                    using (System.Drawing.Graphics graphics = this.CreateGraphics()) {
                        graphics.DrawImage(map.LocalMap.RenderedImage, new System.Drawing.PointF(0, 0));
                    }
                }
            }
            else if (currentImage != null)
                e.Graphics.DrawImage(currentImage, 0, 0);
        }
        /// <summary>Clean up any resources being used.</summary>
        protected override void Dispose(bool disposing) {
            // Holding syncRoot keeps OnMapProgress from posting a callback while resources are
            // torn down.
            lock (syncRoot) {
                if (disposing) {
                    if (container != null)
                        container.Dispose();
                    if (invalidateTimer != null)
                        invalidateTimer.Dispose();
                    if (map != null)
                        map.Dispose();
                    if (renderContext != null)
                        renderContext.Dispose();
                    if (invalidateTimer != null) {
                        invalidateTimer.Enabled = false;
                        invalidateTimer.Dispose();
                    }
                    // Also stops the default behavior's edge pan timer, if one was created.
                    DefaultMapCtrlBehavior.DisposeEdgePanTimer();
                }
                base.Dispose(disposing);
            }
        }
        /// <summary>Lets the default behavior work to happen when the control is double clicked.</summary>
        protected override void OnDoubleClick(System.EventArgs e) {
            // Passes the item under the cursor the event args recorded by the last HandleMouseUp.
            if (activeMouseHandler != null)
                activeMouseHandler.MapMouseEventsHandler.FireDoubleClick(this, lastMouseEvent);
            base.OnDoubleClick(e);
        }
        /// <summary>Receive notification when MouseDown occurs.</summary>
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
            // Records the pressed button for the default behavior's release check. If a map item
            // is under the cursor, it gets the press and base.OnMouseDown is skipped, so the
            // MouseDown event, and with it the default drag behavior, does not run.
            if (mouseIsDown)
                return;
            mouseButton = e.Button;
            mouseIsDown = true;
            if (activeMouseHandler != null) {
                senderObjects.Item = activeMouseHandler;
                activeMouseHandler.MapMouseEventsHandler.FireMouseDown(senderObjects, e);
            }
            else
                base.OnMouseDown(e);
        }
        /// <summary>
        /// Loaded once per type from embedded resources. The open hand marks hand-drag mode, and
        /// the closed hand marks an active hand drag.
        /// </summary>
        private static System.Windows.Forms.Cursor handOpenCursor = new System.Windows.Forms.Cursor(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Zennetia.SyraLor.Cursors.HandOpen.cur"));
        private static System.Windows.Forms.Cursor handClosedCursor = new System.Windows.Forms.Cursor(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Zennetia.SyraLor.Cursors.HandClosed.cur"));
        void UpdateCursor() {
            // The open hand shows only when the left drag mode is Hand and both panning and the UI
            // are enabled. Otherwise the standard cursor is used.
            defaultCursor = leftDragBehavior == Zennetia.SyraLor.DragBehavior.Hand && panEnable && uiEnable ? handOpenCursor : System.Windows.Forms.Cursors.Default;
            this.Cursor = defaultCursor;
        }
        /// <summary>This method is used to invalidate the back buffer, so that cache stops returning old images.</summary>
        public void InvalidateBackBuffer() {
            // Also disposes currentImage, so the next paint renders again. Zeroing the zoom and
            // size makes RenderMap's cache comparison fail.
            EnsureUiThread();
            DisposeImage(backBuffer);
            DisposeImage(backBufferCopy);
            DisposeImage(currentImage);
            backBufferZoom = 0.0;
            backBufferSize = new System.Drawing.Size(0, 0);
        }
        /// <summary>
        /// Clears every field that refers to the image before disposing it. An image shared between
        /// fields, such as backBufferCopy that also became currentImage, is therefore disposed
        /// once, and later calls see null.
        /// </summary>
        void DisposeImage(System.Drawing.Image image) {
            if (image == null)
                return;
            if (backBuffer == image)
                backBuffer = null;
            if (backBufferCopy == image)
                backBufferCopy = null;
            if (currentImage == image)
                currentImage = null;
            image.Dispose();
        }
        /// <summary>
        /// Shows the wait cursor and disables its own timer. RenderMap restores the saved cursor
        /// when it finishes.
        /// </summary>
        void OnWaitCursorTimerTick(object sender, System.EventArgs e) {
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            ((System.Windows.Forms.Timer)sender).Enabled = false;
        }
        /// <summary>
        /// The base Control.Invalidate raises this event, and the handler renders at once instead
        /// of going through the timer.
        /// </summary>
        void OnInvalidated(object sender, System.Windows.Forms.InvalidateEventArgs e) {
            RenderMap(false);
        }
        /// <summary>Paints the background image.</summary>
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent) {
            // Renders on demand when there is no image yet, and paints nothing if rendering still
            // produced none.
            if (currentImage == null) {
                RenderMap(false);
                if (currentImage == null)
                    return;
            }
            // Clearing the clip lets the image be drawn at the origin, sized to the clip
            // rectangle's width and height.
            pevent.Graphics.ResetClip();
            pevent.Graphics.DrawImage(currentImage, 0, 0, pevent.ClipRectangle.Width, pevent.ClipRectangle.Height);
        }
        void HandleMouseWheel(object sender, System.Windows.Forms.MouseEventArgs e) {
            // When the custom adapter's wheel state is Disabled, the adapter handles the event.
            // Otherwise the default behavior does. The key, button and move handlers below follow
            // the same rule for their own events.
            if (CustomMapBehavior != null && CustomMapBehavior.MouseWheelState == NativeInterop.Toggle.Disabled)
                CustomMapBehavior.OnMouseWheel(sender, e);
            else
                DefaultMapCtrlBehavior.MouseWheel(sender, e);
            return;
        }
        void HandleDragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
            // A drop while a button is down is turned into a mouse-up for the recorded button at
            // the drop coordinates, which closes the press state.
            if (mouseIsDown)
                HandleMouseUp(sender, new System.Windows.Forms.MouseEventArgs(mouseButton, 1, e.X, e.Y, 0));
            return;
        }
        System.Drawing.Image ProduceImage(ImageProducer producer) {
            // Runs the producer delegate on the calling thread and returns its image.
            return producer();
        }
        internal void ExecuteOnUiThread(System.Action action, bool runSynchronously) {
            // Off the UI thread, this posts itself again with Invoke, which waits, or BeginInvoke,
            // which does not.
            if (this.InvokeRequired) {
                if (runSynchronously)
                    this.Invoke(new System.Action(delegate() {
                        ExecuteOnUiThread(action, runSynchronously);
                    }));
                else 
                    this.BeginInvoke(new System.Action(delegate() {
                        ExecuteOnUiThread(action, runSynchronously);
                    }));
            }
            else {
                // On the UI thread, the action runs only if the control is not disposed and has a
                // window handle.
                if (!IsControlDisposed && Handle != System.IntPtr.Zero)
                    action();
            }
        }
        /// <summary>Invalidates the entire surface of the control and causes the control to be redrawn.</summary>
        public override void Refresh() {
            // Runs the standard refresh, then a synchronous render with forceRedraw set.
            RefreshMap(false);
        }
        internal void RefreshForced() {
            // Forced refresh: also skips the back buffer cache and is passed through to the
            // basemap request.
            RefreshMap(true);
        }
        void RefreshMap(bool forced) {
            base.Refresh();
            ExecuteOnUiThread(delegate() {
                forceRedraw = true;
                RenderMap(forced);
            }, true);
        }
        /// <summary>
        /// Builds the map image and makes it current. It returns early on a zero size or with
        /// DrawMaps off, and disarms the redraw timer. It applies a pending edge pan center, skips
        /// while minimized, swaps in the control's repository and keeps the map sized to the client
        /// area. After producing the image, it replaces currentImage if the view changed and
        /// schedules another render if the view moved during rendering.
        /// </summary>
        void RenderMap(bool forced) {
            if (Width == 0 || Height == 0)
                return;
            if (!DrawMaps)
                return;
            // A redraw queued earlier would repeat this render, so the timer is disarmed.
            if (invalidateTimer != null)
                invalidateTimer.Enabled = false;
            // Set by the default behavior when an edge pan ends. Applying it goes through the
            // Center setter, which drops the cache and schedules a further redraw.
            if (restorePendingCenter) {
                if (pendingCenter.IsValid)
                    Center = pendingCenter;
                restorePendingCenter = false;
            }
            // The top-level control is cast to Form, and rendering is skipped while that form is
            // minimized.
            if (!DesignMode && TopLevelControl != null && ((System.Windows.Forms.Form)TopLevelControl).WindowState == System.Windows.Forms.FormWindowState.Minimized)
                return;
            if (OnRenderStart != null)
                OnRenderStart(this, new System.EventArgs());
            savedCursor = this.Cursor;
            Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
            Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = ActiveRepository;
            // The map follows the client size here too, cancelling any asynchronous render that
            // used the old size.
            if (map.Size.Width != ClientSize.Width || map.Size.Height != ClientSize.Height) {
                map.CancelAsync();
                map.Size = ClientSize;
            }
            if (waitCursorTimer == null) {
                waitCursorTimer = new System.Windows.Forms.Timer();
                waitCursorTimer.Interval = 1500;
                waitCursorTimer.Tick += new System.EventHandler(OnWaitCursorTimerTick);
            }
            try {
                // Armed for the duration of the render. The finally block disarms it and restores
                // the saved cursor.
                waitCursorTimer.Enabled = true;
                // Snapshot of zoom, center, heading and state, compared after rendering to detect
                // changes made in the meantime.
                double zoom = Zoom;
                LatLon center = Center;
                double heading = Heading;
                NativeInterop.MapViewState viewState = map.State;
                int startTicks = System.Environment.TickCount;
                System.Drawing.Image image = ProduceImage(delegate() {
                    System.Drawing.Image result = null;
                    bool done;
                    // Double-buffered path, skipped for a forced render.
                    if (doubleBuffering && !forced) {
                        // Cache hit: the same zoom, heading, center and control size as when
                        // backBuffer was stored. The cached image is copied into backBufferCopy,
                        // created on first use or else cleared and redrawn, so the overlay passes
                        // below do not touch backBuffer.
                        if (backBufferZoom == Zoom && backBufferHeading == Heading && backBufferCenter.Equals(Center) && backBufferSize.Equals(Size)) {
                            if (backBufferCopy == null)
                                backBufferCopy = new System.Drawing.Bitmap(backBuffer);
                            else {
                                using (System.Drawing.Graphics copyGraphics = System.Drawing.Graphics.FromImage(backBufferCopy)) {
                                    copyGraphics.Clear(System.Drawing.Color.Transparent);
                                    copyGraphics.DrawImage(backBuffer, 0, 0);
                                }
                            }
                            result = backBufferCopy;
                            lastMapCached = true;
                        }
                        else {
                            // Cache miss: discards cached images and renders the base map with
                            // BackBufferRenderer swapped in. The finally block puts the previous
                            // renderer back even if rendering throws.
                            InvalidateBackBuffer();
                            IMapRenderer savedRenderer = map.Renderer;
                            map.Renderer = BackBufferRenderer;
                            bool cacheResult = false;
                            try {
                                lastMapError = null;
                                result = map.GetMap(true, mapProgress, out done);
                                // Diagnostic mode leaves the result uncached.
                                cacheResult = !diagnosticMode;
                            }
                            catch (System.Exception renderError) {
                                // The exception is kept for LastMapError, and its text is drawn
                                // into the image that is returned instead of a map. Nothing is
                                // cached.
                                lastMapError = renderError;
                                if (doubleBuffering && backBuffer != null)
                                    result = new System.Drawing.Bitmap(backBuffer);
                                else {
                                    result = new System.Drawing.Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                                    using (System.Drawing.Graphics fillGraphics = System.Drawing.Graphics.FromImage(result)) {
                                        fillGraphics.FillRectangle(System.Drawing.Brushes.White, 0, 0, Width, Height);
                                    }
                                }
                                using (System.Drawing.Graphics textGraphics = System.Drawing.Graphics.FromImage(result)) {
                                    string message = StringUtil.PrintException(renderError);
                                    // A 10000-pixel-tall box lets long messages wrap at the
                                    // control width without being cut off in height.
                                    System.Drawing.RectangleF textBounds = new System.Drawing.RectangleF(0, 0, Width, 10000);
                                    using (System.Drawing.Font textFont = new System.Drawing.Font("Arial", 10f, System.Drawing.FontStyle.Regular)) {
                                        textGraphics.DrawString(message, textFont, System.Drawing.Brushes.Black, textBounds);
                                    }
                                }
                            }
                            finally {
                                map.Renderer = savedRenderer;
                            }
                            if (cacheResult) {
                                // The cached copy is a separate bitmap from result, which the
                                // overlay passes below draw on.
                                backBuffer = new System.Drawing.Bitmap(result);
                                backBufferZoom = Zoom;
                                backBufferCenter = new LatLon(Center);
                                backBufferHeading = Heading;
                                backBufferSize = Size;
                            }
                        }
                        // Overlay: the map's renderer draws over the image in three passes,
                        // PreLabelling, Labelling and PostLabelling, each only if its flag is in
                        // RequiredRendermodes. Example: flags PreLabelling | PostLabelling give
                        // two Render calls. renderContext is reused across renders and reset
                        // afterwards even if a pass throws.
                        if (map.Renderer != null) {
                            renderContext = RenderContext.GetOrCreate(this, renderContext);
                            System.Drawing.Image target = result;
                            try {
                                using (System.Drawing.Graphics rendererGraphics = System.Drawing.Graphics.FromImage(target)) {
                                    RenderMode modes = map.Renderer.RequiredRendermodes;
                                    renderContext.Mode = RenderMode.PreLabelling;
                                    if ((modes & RenderMode.PreLabelling) != 0)
                                        map.Renderer.Render(rendererGraphics, renderContext);
                                    renderContext.Mode = RenderMode.Labelling;
                                    if ((modes & RenderMode.Labelling) != 0)
                                        map.Renderer.Render(rendererGraphics, renderContext);
                                    renderContext.Mode = RenderMode.PostLabelling;
                                    if ((modes & RenderMode.PostLabelling) != 0)
                                        map.Renderer.Render(rendererGraphics, renderContext);
                                }
                            }
                            finally {
                                renderContext.Reset();
                            }
                        }
                    }
                    else {
                        // Renders without double buffering, and also forced renders. A local
                        // repository renders natively with the renderer list, passing the map
                        // itself as the context in diagnostic mode.
                        if (ActiveRepository is Zennetia.SyraLor.Repositories.LocalRepository) {
                            if (!diagnosticMode)
                                result = map.LocalMap.RenderMap(renderers, this);
                            else 
                                result = map.LocalMap.RenderMap(renderers, map.LocalMap);
                            // If zoom, center or heading changed while rendering, another render
                            // is scheduled.
                            if (zoom != Zoom || (!Center.Equals(center) || Heading != heading))
                                InvalidateAll();
                            // This path installs the image itself and returns early. The code
                            // after the producer then finds currentImage equal to the image and
                            // keeps it.
                            if (currentImage != result)
                                DisposeImage(currentImage);
                            currentImage = (System.Drawing.Bitmap)result;
                            lastMapTime = System.TimeSpan.FromMilliseconds(System.Environment.TickCount - startTicks);
                            Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
                            return result;
                        }
                        else 
                            result = map.GetBasemapMap(this, mapProgress, out done, forced);
                    }
                    // A null image can still replace currentImage below when the view changed,
                    // leaving nothing to paint.
                    if (result == null) {
                        Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
                        return null;
                    }
                    lastMapTime = System.TimeSpan.FromMilliseconds(System.Environment.TickCount - startTicks);
                    return result;
                });
                // Blocks until renderDone is signaled. It is created signaled.
                renderDone.WaitOne();
                // currentImage is replaced only when there is none, the map state differs from the
                // last drawn state, or a redraw was forced.
                if (currentImage == null || !viewState.Equals(lastViewState) || forceRedraw) {
                    lastViewState = viewState.Clone();
                    if (forceRedraw)
                        forceRedraw = false;
                    // Double-buffered, diagnostic and GeoStream results are drawn straight to the
                    // window. Other results reach the screen through painting.
                    if (image != null && (doubleBuffering || diagnosticMode || ActiveRepository is Zennetia.SyraLor.Repositories.GeoStreamRepository)) {
                        using (System.Drawing.Graphics screen = this.CreateGraphics()) {
                            screen.DrawImage(image, 0, 0);
                        }
                    }
                    // The previous image is disposed unless the producer returned that same
                    // object.
                    if (currentImage != null && currentImage != image)
                        DisposeImage(currentImage);
                    // The cast requires the producer to return a Bitmap or null.
                    currentImage = (System.Drawing.Bitmap)image;
                    if (zoom != Zoom || (!Center.Equals(center) || Heading != heading))
                        InvalidateAll();
                }
                if (OnRedraw != null)
                    OnRedraw(this, new System.EventArgs());
                if (OnRenderComplete != null)
                    OnRenderComplete(this, new System.EventArgs());
                lastError = null;
            }
            catch (System.Exception error) {
                // A failure is logged, its text is kept for GetLastError and drawn on a white
                // surface, and OnRenderException is raised. A failure while drawing that text is
                // only logged.
                Zennetia.SyraLor.Diagnostics.Log.LogException(error);
                lastError = StringUtil.PrintException(error);
                try {
                    using (System.Drawing.Graphics errorGraphics = this.CreateGraphics()) {
                        errorGraphics.Clear(System.Drawing.Color.White);
                        System.Drawing.RectangleF errorBounds = new System.Drawing.RectangleF(0, 0, Width, 10000);
                        using (System.Drawing.Font errorFont = new System.Drawing.Font("Arial", 7f, System.Drawing.FontStyle.Regular)) {
                            errorGraphics.DrawString(lastError, errorFont, System.Drawing.Brushes.Black, errorBounds);
                        }
                    }
                }
                catch (System.Exception drawError) {
                    Zennetia.SyraLor.Diagnostics.Log.LogException(drawError);
                }
                if (OnRenderException != null)
                    OnRenderException(this, new Zennetia.SyraLor.Exceptions.ExceptionEventArgs(error));
            }
            finally {
                // Runs on every exit from the method, so the thread's repository, the wait cursor
                // timer and the cursor are back to their earlier state.
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
                waitCursorTimer.Enabled = false;
                this.Cursor = savedCursor;
            }
        }
        /// <summary>Gets the error message of the last map that could not be drawn, or null.</summary>
        public string GetLastError() {
            return lastError;
        }
        void HandleLoad(object sender, System.EventArgs e) {
            // When the control loads, the map is cancelled, sized to the client area and a redraw
            // is scheduled.
            map.CancelAsync();
            map.Size = ClientSize;
            Invalidate();
        }
        /// <summary>
        /// Returns the current map image. The override has no setter.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public override System.Drawing.Image BackgroundImage {
            get {
                return GetBackgroundImage();
            }
        }
        /// <summary>Returns the current map image, or null if none has been drawn.</summary>
        public System.Drawing.Image GetBackgroundImage() {
            // Returns the control's own image, not a copy. The control disposes it when a new
            // render replaces it or the back buffer is invalidated.
            if (currentImage == null)
                return null;
            
            return currentImage;
        }
        void HandleResize(object sender, System.EventArgs e) {
            if (currentImage != null)
                currentImage = new System.Drawing.Bitmap(currentImage);
            // The map is resized to the client area. For a non-empty size, the cache is dropped
            // and a render scheduled.
            map.CancelAsync();
            map.Size = ClientSize;
            {
                if (this.Width > 0 && this.Height > 0) {
                    InvalidateAll();
                }
            }
        }
        IMapMouseHandler GetHitHandler() {
            if (hitHandler != null)
                return hitHandler;
            else 
                return null;
        }
        void HandleMouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (CustomMapBehavior != null && CustomMapBehavior.MouseDownState == NativeInterop.Toggle.Disabled)
                CustomMapBehavior.OnMouseDown(sender, e);
            else
                DefaultMapCtrlBehavior.MouseDown(sender, e);
            return;
        }
        void HandleMouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            // Kept for OnDoubleClick. The item under the cursor hears the release first, then the
            // adapter or the default behavior. mouseIsDown is cleared last, even when the default
            // behavior returned early.
            lastMouseEvent = e;
            if (activeMouseHandler != null) {
                senderObjects.Item = activeMouseHandler;
                activeMouseHandler.MapMouseEventsHandler.FireMouseUp(senderObjects, e);
            }
            if (CustomMapBehavior != null && CustomMapBehavior.MouseUpState == NativeInterop.Toggle.Disabled) {
                CustomMapBehavior.OnMouseUp(sender, e);
            }
            else {
                DefaultMapCtrlBehavior.MouseUp(sender, e);
            }
            mouseIsDown = false;
            return;
        }
        void ProcessMouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            // Hit testing runs only when no drag and no edge pan are in progress. With a button
            // down, the active item first gets the move. Then the item under the cursor is found,
            // leave and enter events fire when it changes, and the item gets the move.
            if (currentDrag == DragBehavior.None && !edgePanning && GetHitHandler() != null) {
                if (mouseIsDown && activeMouseHandler != null) {
                    senderObjects.Item = activeMouseHandler;
                    activeMouseHandler.MapMouseEventsHandler.FireMouseMove(senderObjects, e);
                }
                Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = ActiveRepository;
                IMapMouseHandler hit = GetHitHandler().HitTest(e.X, e.Y, map);
                // An edge pan cursor left over from the default behavior is reset once the pointer
                // reaches an item.
                if (hit != null && edgePanCursorSet) {
                    this.Cursor = defaultCursor;
                    edgePanCursorSet = false;
                }
                if (activeMouseHandler != hit) {
                    if (activeMouseHandler != null) {
                        senderObjects.Item = activeMouseHandler;
                        activeMouseHandler.MapMouseEventsHandler.FireOnMouseLeave(senderObjects, e);
                    }
                    if (hit != null) {
                        senderObjects.Item = hit;
                        hit.MapMouseEventsHandler.FireOnMouseEnter(senderObjects, e);
                    }
                }
                if (hit != null) {
                    senderObjects.Item = hit;
                    hit.MapMouseEventsHandler.FireMouseMove(senderObjects, e);
                }
                activeMouseHandler = hit;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
                // When an item is hit, the default behavior is skipped, though the custom adapter
                // still runs if its move state is Disabled.
                if (hit != null) {
                    if (CustomMapBehavior != null && CustomMapBehavior.MouseMoveState == NativeInterop.Toggle.Disabled)
                        CustomMapBehavior.OnMouseMove(sender, e);
                    return;
                }
            }
            // With no item under the cursor, or during a drag or edge pan, the move goes to the
            // adapter or the default behavior.
            if (CustomMapBehavior != null && CustomMapBehavior.MouseMoveState == NativeInterop.Toggle.Disabled)
                CustomMapBehavior.OnMouseMove(sender, e);
            else
                DefaultMapCtrlBehavior.MouseMove(sender, e);
            return;
        }
        void HandleMouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            ProcessMouseMove(sender, e);
        }
        void HandleMouseLeave(object sender, System.EventArgs e) {
            // The active item gets a leave event, but activeMouseHandler stays set until the next
            // move's hit test.
            if (activeMouseHandler != null) {
                senderObjects.Item = activeMouseHandler;
                activeMouseHandler.MapMouseEventsHandler.FireOnMouseLeave(senderObjects, e);
            }
            if (CustomMapBehavior != null && CustomMapBehavior.MouseLeaveState == NativeInterop.Toggle.Disabled)
                CustomMapBehavior.OnMouseLeave(sender, e);
            else
                DefaultMapCtrlBehavior.MouseLeave(sender, e);
            return;
        }
        public bool IsSelected(IMapMouseHandler item) {
            // There is a single selection slot, compared by reference.
            return selectedItem == item;
        }
        public IMapMouseHandler SetSelection(IMapMouseHandler item) {
            // Replaces the selected item and returns the one it replaced, or null if there was
            // none.
            IMapMouseHandler previous = selectedItem;
            selectedItem = item;
            return previous;
        }
        /// <summary>Invalidates the map and schedules it to be redrawn.</summary>
        public new void Invalidate() {
            // Hides Control.Invalidate(). Calls through a MapCtrl reference schedule a timed
            // render, while calls through a Control reference reach the base method, whose
            // Invalidated event renders at once.
            ScheduleRedraw();
        }
        void InvalidateAll() {
            // Drops the cached images before scheduling, so the next render cannot reuse a stale
            // back buffer.
            InvalidateBackBuffer();
            Invalidate();
        }
        /// <summary>Invalidates the map and schedules it to be redrawn.  If bNow is specified the map is drawn as soon as possible.</summary>
        public void Invalidate(bool bNow) {
            // With bNow the render runs synchronously through the timer handler, which still
            // requires a visible, created control.
            if (bNow)
                OnInvalidateTimerTick(null, null);
            else 
                ScheduleRedraw();
        }
        void HandleClick(object sender, System.EventArgs e) {
            // Clicks go only to the item under the cursor. The default behavior has no click
            // handling.
            if (activeMouseHandler != null) {
                senderObjects.Item = activeMouseHandler;
                activeMouseHandler.MapMouseEventsHandler.FireClick(senderObjects, e);
            }
        }
        void HandleKeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            if (CustomMapBehavior != null && CustomMapBehavior.KeyDownState == NativeInterop.Toggle.Disabled)
                CustomMapBehavior.OnKeyDown(sender, e);
            else
                DefaultMapCtrlBehavior.KeyDown(sender, e);
            return;
        }
        void HandleKeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
            if (CustomMapBehavior != null && CustomMapBehavior.KeyUpState == NativeInterop.Toggle.Disabled)
                CustomMapBehavior.OnKeyUp(sender, e);
            else
                DefaultMapCtrlBehavior.KeyUp(sender, e);
            return;
        }
        bool IsControlDisposed {
            get {
                return this.IsDisposed;
            }
        }
        /// <summary>
        /// Can be called from a rendering thread. It posts an InvalidateAll to the UI thread
        /// without waiting, under syncRoot so it cannot race Dispose.
        /// </summary>
        void OnMapProgress(IMap sender, bool done) {
            lock (syncRoot) {
                if (!IsControlDisposed)
                    this.BeginInvoke(new RefreshCallback(OnMapProgressUi));
            }
        }
        delegate void RefreshCallback();
        delegate System.Drawing.Image ImageProducer();
        void OnMapProgressUi() {
            InvalidateAll();
        }
        /// <summary>The perspective of the map <see cref="Zennetia.SyraLor.MapPerspective">set to Map</see> or <see cref="Zennetia.SyraLor.MapPerspective">set to Orthogonal</see>.</summary>
        public MapPerspective Perspective {
            get {
                Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = ActiveRepository;
                MapPerspective perspective = map.Perspective;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
                return perspective;
            }
            set {
                EnsureUiThread();
                // Redraws only when the value actually changes.
                if (Map.Perspective != value) {
                    Map.Perspective = value;
                    InvalidateAll();
                }
            }
        }
        /// <summary>True if the map is currently being updated in the background.</summary>
        public bool Busy {
            get {
                return Map.Busy;
            }
        }
        public double Heading {
            get {
                Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = ActiveRepository;
                double heading = map.Heading;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
                return heading;
            }
            set {
                EnsureUiThread();
                map.Heading = value;
                InvalidateAll();
            }
        }
        /// <summary>RenderLabels</summary>
        public bool RenderLabels {
            get {
                Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = ActiveRepository;
                bool renderLabels = map.RenderLabels;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
                return renderLabels;
            }
            set {
                EnsureUiThread();
                map.RenderLabels = value;
                InvalidateAll();
            }
        }
        /// <summary>LayersRenderMode</summary>
        public RenderMode LayersRenderMode {
            get {
                return map.LayersRenderMode;
            }
            set {
                EnsureUiThread();
                map.LayersRenderMode = value;
                InvalidateAll();
            }
        }
        /// <summary>The center latitude/longitude of the map.</summary>
        [System.ComponentModel.Browsable(false)][System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public LatLon Center {
            get {
                return map.Center;
            }
            set {
                EnsureUiThread();
                map.CancelAsync();
                map.Center = value;
                InvalidateAll();
            }
        }
        /// <summary>Scale of the map as displayed (map_scale * display_ratio).</summary>
        public int DisplayScale {
            get {
                return map.DisplayScale;
            }
            set {
                EnsureUiThread();
                map.CancelAsync();
                map.DisplayScale = value;
                InvalidateAll();
            }
        }
        /// <summary>Whether the map should render progressivly</summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Obsolete("This property is for internal use only")]
        [System.ComponentModel.Browsable(false)]
        public bool Progressive {
            get {
                return false;
            }
            set {
            }
        }
        /// <summary>Projected</summary>
        [System.ComponentModel.Category("Map")]
        [System.ComponentModel.Description("Projected")]
        public bool Projected {
            get {
                Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = ActiveRepository;
                bool projected = Map.Projected;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
                return projected;
            }
            set {
                EnsureUiThread();
                Map.Projected = value;
                InvalidateAll();
            }
        }
        /// <summary>The size of a pixel (in meters)</summary>
        [System.ComponentModel.Browsable(false)]
        public double PixelSizeMeters {
            get {
                Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = ActiveRepository;
                double size = map.PixelSizeMeters;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
                return size;
            }
        }
        /// <summary>Zoom</summary>
        [System.ComponentModel.Category("Map")]
        [System.ComponentModel.Description("Zoom")]
        public double Zoom {
            get {
                Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = ActiveRepository;
                double zoom = map.Zoom;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
                return zoom;
            }
            set {
                EnsureUiThread();
                // Cancels a background render only when the map reports one running.
                if (map.Busy)
                    map.CancelAsync();
                map.Zoom = value;
                InvalidateAll();
            }
        }
        /// <summary>The size of a pixel (in miles)</summary>
        [System.ComponentModel.Browsable(false)]
        public double PixelSizeMiles {
            get {
                Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = ActiveRepository;
                double size = map.PixelSizeMiles;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
                return size;
            }
        }
        /// <summary>Returns the scale at which the map is being rendered.</summary>
        public double MapScale {
            get {
                return map.MapScale;
            }
        }
        /// <summary>A GeoStream renderer object or layer renderer object or both</summary>
        [System.ComponentModel.Browsable(false)][System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public IMapRenderer Renderer {
            get {
                return map.Renderer;
            }
            set {
                EnsureUiThread();
                // Keeps the renderers list in step: the old renderer is removed and the new one
                // appended after the back buffer renderer.
                renderers.Remove(map.Renderer);
                map.Renderer = value;
                if (value != null)
                    renderers.Add(value);
                InvalidateAll();
            }
        }
        /// <summary>If in layers mode, a bool to specify if this map is to be a satellite image or not.</summary>
        public bool Satellite {
            get {
                return map.Satellite;
            }
            set {
                EnsureUiThread();
                map.Satellite = value;
                InvalidateAll();
            }
        }
        /// <summary>Gets/Sets the layer name to be used when in Satellite mode in Layer rendering mode.</summary>
        public string SatelliteLayerName {
            get {
                return map.SatelliteLayerName;
            }
            set {
                EnsureUiThread();
                map.SatelliteLayerName = value;
                InvalidateAll();
            }
        }
        /// <summary>Quality at which the map will be rendered, better quality = slower render times</summary>
        [System.ComponentModel.Category("Map")]
        [System.ComponentModel.Description("Quality at which the map will be rendered, better quality = slower render times")]
        public MapQuality MapQuality {
            get {
                return map.MapQuality;
            }
            set {
                EnsureUiThread();
                map.MapQuality = value;
                // Also stores the value in mapQuality, which the default behavior restores after
                // panning switches the map to Panning quality.
                mapQuality = value;
                InvalidateAll();
            }
        }
        /// <summary>Specify the style of the map to be rendered ie. Day or Night.</summary>
        public virtual MapStyle Style {
            get {
                return map.Style;
            }
            set {
                EnsureUiThread();
                map.Style = value;
                InvalidateAll();
            }
        }
        /// <summary>Specify the stylename of the map to be rendered ie. Day or Night.</summary>
        public virtual string StyleName {
            get {
                return map.StyleName;
            }
            set {
                EnsureUiThread();
                map.StyleName = value;
                InvalidateAll();
            }
        }
        /// <summary>MinZoom level the users can zoom to.</summary>
        [System.ComponentModel.Browsable(false)]
        public double MinZoom {
            get {
                return map.MinZoom;
            }
            set {
                // The wheel handler treats zero or less as no lower limit. The setter does not
                // redraw.
                map.MinZoom = value;
            }
        }
        /// <summary>MaxZoom level the users can zoom to</summary>
        [System.ComponentModel.Browsable(false)]
        public double MaxZoom {
            get {
                return map.MaxZoom;
            }
            set {
                // The wheel handler treats zero or less as no upper limit. The setter does not
                // redraw.
                map.MaxZoom = value;
            }
        }
        /// <summary>Returns the map image created based on the center/zoom/size/heading of the underlying map or null if the map could not be rendered.</summary>
        public System.Drawing.Image GetMap() {
            // Returns the last rendered image without rendering.
            return GetBackgroundImage();
        }
        /// <summary>Returns the map image created based on the center/zoom/size/heading/MapScale of the underlying map or null if the map could not be rendered.</summary>
        public System.Drawing.Image GetMap(bool isAsync, MapProgress progressDelegate, out bool done) {
            // Reports the render as done right away. The other arguments are not used.
            done = true;
            return GetMap();
        }
        /// <summary>Cancels any map render started asynchronously.</summary>
        public void CancelAsync() {
        }
        /// <summary>Calculates the x,y of a LatLon object on the map which was returned with GetMap().</summary>
        public void LatLontoXY(out int x, out int y, LatLon loc) {
            Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
            Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = ActiveRepository;
            // Uses the map's current view, which setters change at once, while the image on screen
            // follows at the next render.
            map.LatLontoXY(out x, out y, loc);
            Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
        }
        /// <summary>Calculates the Latlon values of the x, y coordinates on a map that has benn returned with GetMap().</summary>
        public LatLon XYtoLatLon(int x, int y) {
            Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
            Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = ActiveRepository;
            LatLon location = map.XYtoLatLon(x, y);
            Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
            return location;
        }
        /// <summary>Gets the bounding box of the current map view.</summary>
        public BoundingBox GetBoundingBox() {
            // Uses the map's size, which RenderMap and the resize and load handlers keep equal to
            // the client size.
            return XYtoBoundingBox(0, 0, map.Size.Width, map.Size.Height);
        }
        /// <summary>Returns the LatLon equivalent for a square on the current displayed image.</summary>
        public BoundingBox XYtoBoundingBox(int x1, int y1, int x2, int y2) {
            Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
            Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = ActiveRepository;
            BoundingBox box = map.XYtoBoundingBox(x1, y1, x2, y2);
            Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
            return box;
        }
        /// <summary>Returns whether a single lat/lon point fits within the current map.</summary>
        public bool Contains(LatLon aPoint) {
            Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
            Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = ActiveRepository;
            bool contains = map.Contains(aPoint);
            Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
            return contains;
        }
        /// <summary>Adjusts the map's center and zoom to display a map boundingbox, with buffer_pixels in size set in pixels of.</summary>
        public void ZoomToBoundingBox(BoundingBox abox, int buffer_pixels) {
            // A single pixel count is turned into a MapBuffer.
            ZoomToBoundingBox(abox, new MapBuffer(buffer_pixels));
        }
        /// <summary>Adjusts the map's center and zoom to display a map boundingbox, with a buffer in pixels on all four sides.</summary>
        public void ZoomToBoundingBox(BoundingBox abox, MapBuffer buffer) {
            // Cancels any running render, fits the box, drops the cache and schedules a redraw.
            // The zoom level event fires only for GeoStream repositories.
            map.CancelAsync();
            map.ZoomToBoundingBox(abox, buffer);
            InvalidateAll();
            if (ActiveRepository is Zennetia.SyraLor.Repositories.GeoStreamRepository && OnZoomLevelChanged != null)
                OnZoomLevelChanged(this, new System.EventArgs());
        }
        /// <summary>Sets a custom property in the MapCtrl. Note this method sets custom propeties in the mapping engine as well.  This method takes over valid MapCtrl and mapping engine parameters ensuring the both are set.</summary>
        public bool SetProperty(string name, object prop_value) {
            // "diagnostic_mode" is kept by the control and not passed to the map. The value is
            // converted with Convert.ToBoolean, which throws on values it cannot convert. Every
            // other name goes to the map, whose result is returned.
            if (name == "diagnostic_mode") {
                diagnosticMode = System.Convert.ToBoolean(prop_value);
                return true;
            }
            return map.SetProperty(name, prop_value);
        }
        /// <summary>
        /// The IMap size maps to the control's size. The map itself follows the client size through
        /// the resize handler.
        /// </summary>
        System.Drawing.Size IMap.Size {
            get {
                return this.Size;
            }
            set {
                this.Size = value;
            }
        }
    }
}
