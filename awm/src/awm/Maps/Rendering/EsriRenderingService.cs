/*
 * Keeps ArcGIS graphics overlays on a WPF MapView in step with the application's layers and
 * configuration. After construction, Initialize must be called: it stores the MapView, gives it a
 * fresh overlay collection holding four fixed overlays, and subscribes handlers to item events of
 * a fixed set of layers and to change events of the configuration sections. Each layer object gets
 * its own overlay in the overlays dictionary, and UpdateLayerItems redraws all of them on every
 * viewpoint change and when map updates are switched back on. The pin, measurement and text
 * methods add or clear graphics on the fixed overlays under a shared lock, then call BringToFront
 * on the overlay they changed.
 */
namespace zalnetec.awm.Maps.Rendering {
    using Esri.ArcGISRuntime.Mapping;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using Esri.ArcGISRuntime.UI.Controls;
    using zalnetec.awm.ArcGis;
    using zalnetec.awm.Configuration;
    using System.Windows.Threading;
    using zalnetec.awm.Transport.RoadNetworks;
    using Esri.ArcGISRuntime.UI;
    using zalnetec.awm.ArcGis.Objects;
    using zalnetec.awm.ArcGis.RenderingConfigurations;
    using Zalnetec.Library.Data.Layers;
    using zalnetec.awm.Waste.CollectionPoints;
    using zalnetec.awm.Waste.DumpLocations;
    using zalnetec.awm.Geographic.Regions;
    using zalnetec.awm.Transport.Intersections;
    using zalnetec.awm.Geographic.Notes;
    using zalnetec.awm.Transport.PointRoutes;
    using zalnetec.awm.Geographic.Locations;
    using zalnetec.awm.Transport.Trackings;
    using zalnetec.awm.Vehicles;
    using System;
    using zalnetec.awm.Gis;
    using Esri.ArcGISRuntime.Symbology;
    using zalnetec.awm.Planning.Clustering;
    using zalnetec.awm.Planning.Scenarios;
    using System.Windows.Automation.Provider;
    using System.Windows.Automation.Peers;
    using System.Drawing;
    using SimpleMarkerSymbolStyle = Esri.ArcGISRuntime.Symbology.SimpleMarkerSymbolStyle;


    public partial class EsriRenderingService {
        /// <summary>
        /// Starts false, so redraws run until a caller sets MapUpdateDisabled.
        /// </summary>
        private bool mapUpdateDisabled = false;
        /// <summary>
        /// Dispatcher handed to the constructor; within this code it is only stored.
        /// </summary>
        private readonly Dispatcher dispatcher;
        private ClusterSet lastClusterSet;
        private ScenarioController ScenarioController;

        /// <summary>
        /// Null until Initialize has run; the methods below that touch overlays do not depend on
        /// it, but everything added to the view does.
        /// </summary>
        public MapView MapView { get; private set; }

        /// <summary>
        /// Dieser Parameter sorgt dafür, dass bei den Map-Objekten nicht neu gerendert wird, beispielsweise beim bearbeiten einer Tour. Sie müssen es nach rendern anschließend wiede auf False Setzen. 
        /// </summary>
        public bool MapUpdateDisabled {
            get {
                return mapUpdateDisabled;
            }
            // Only the change from true to false triggers a redraw. Setting true, or setting false
            // while already false, only stores the value. Example: a tour edit sets true, renders
            // several times without redraws, then sets false, and updatingRequired becomes true
            // and all layer overlays are redrawn once.
            set {
                // Es muss noch ein Update gemacht werden, wenn vorher disabled war
                var updatingRequired = this.mapUpdateDisabled && value == false;
                // The field is assigned before the redraw, so anything reading MapUpdateDisabled
                // during UpdateLayerItems already sees the new value.
                this.mapUpdateDisabled = value;

                if(updatingRequired) {
                    // ToList takes a snapshot of the keys, so overlays added or removed meanwhile
                    // do not change the list being redrawn.
                    this.UpdateLayerItems(this.overlays.Keys.ToList(), false);
                }
            }
        }

        /// <summary>
        /// Each rendering configuration starts as a default instance and can be replaced from
        /// outside through its setter.
        /// </summary>
        public RenderArcRouteConfiguration RenderArcRouteConfiguration { get; set; } = new RenderArcRouteConfiguration();
        public RenderClusterSetConfiguration RenderClusterSetConfiguration { get; set; } = new RenderClusterSetConfiguration();
        public RenderCollectionPointConfiguration RenderCollectionPointConfiguration { get; set; } = new RenderCollectionPointConfiguration();
        public RenderDumpLocationConfiguration RenderDumpLocationConfiguration { get; set; } = new RenderDumpLocationConfiguration();
        public RenderGeographicRegionConfiguration RenderGeographicRegionConfiguration { get; set; } = new RenderGeographicRegionConfiguration();
        public RenderPointRouteConfiguration RenderPointRouteConfiguration { get; set; } = new RenderPointRouteConfiguration();
        public RenderRoadNetworkConfiguration RenderRoadNetworkConfiguration { get; set; } = new RenderRoadNetworkConfiguration();
        public RenderTrackingConfiguration RenderTrackingConfiguration { get; set; } = new RenderTrackingConfiguration();
        public RenderVehicleConfiguration RenderVehicleConfiguration { get; set; } = new RenderVehicleConfiguration();

        /// <summary>
        /// One overlay per layer object; its keys decide which objects are redrawn on viewpoint
        /// changes and on re-enabling map updates.
        /// </summary>
        private readonly ConcurrentDictionary<LayerObject, GraphicsOverlay> overlays = new ConcurrentDictionary<LayerObject, GraphicsOverlay>();

        /// <summary>
        /// Fixed overlays, created once with the service and added to the MapView in Initialize
        /// after the collection there is replaced.
        /// </summary>
        private readonly GraphicsOverlay informationOverlay = new GraphicsOverlay();
        private readonly GraphicsOverlay measurementOverlay = new GraphicsOverlay();
        private readonly GraphicsOverlay textOverlay = new GraphicsOverlay();
        private readonly GraphicsOverlay highlightedOverlay = new GraphicsOverlay();

        private readonly ObjectDebounceDispatcher objectDebouncer = new ObjectDebounceDispatcher(200);

        /// <summary>
        /// Shared lock guarding changes to the Graphics collections of the pin, measurement and
        /// text overlays in the methods below.
        /// </summary>
        private readonly object lockObject = new object();

        private readonly ConcurrentDictionary<RoadNetwork, object> roadNetworkRenderLocks = new ConcurrentDictionary<RoadNetwork, object>();

        /// <summary>
        /// Property names whose change does not alter what is drawn. A change event for one of
        /// these names can skip the redraw. Add a name here only if no renderer reads that
        /// property. Only the names are compared, so names of cluster properties are given as
        /// text.
        /// </summary>
        private readonly HashSet<string> propertiesWithoutRedrawing = new HashSet<string>() {
            "AllowOverloadVehicle",
            "AutoOptimizationLocked",
            "AvgSpeedApproach",
            "AvgSpeedCollection",
            "AvgSpeedConnection",
            "AvgSpeedDump",
            "AvgSpeedDumpDriving",
            "AvgSpeedReturn",

            "Begin",

            "BinGroupFilter",
            "BreakDuration",
            "BreakTime1",

            nameof(Cluster.ClusterAddressInfo),
            "CollectionPointTypes",
            "CollectionsPerYear",
            "Comment",

            "ConnectionsOverhead",
            "Count",

            "DumpAtEnd",
            "DumpDuration",
            "DumpLocation",
            "DumpZone",

            "EffectiveMaxLoading",
            "End",

            "FirstFraction",
            "FirstFractionAlternativeDensityCompressed",
            "FirstFractionCollectionPointServiceTime",
            "FirstFractionLargeVatCollectionTime",
            "FirstFractionLargeVatCount",
            "FirstFractionLargeVatServiceTime",
            "FirstFractionLargeVatVolume",
            "FirstFractionLargeVatWheelCount",
            "FirstFractionSmallVatCollectionTime",
            "FirstFractionSmallVatCount",
            "FirstFractionSmallVatServiceTime",
            "FirstFractionSmallVatVolume",
            "FirstFractionSmallVatWheelCount",
            "FirstFractionStaticWeight",
            "FirstFractionVatCollectionTime",
            "FirstFractionVatCount",
            "FirstFractionVatServiceTime",
            "FirstFractionVatVolume",
            "FirstFractionVatWheelCount",
            "FirstFractionVolume",
            "FirstFractionWeight",
            "FirstFractionWeightCalculationType",
            nameof(Cluster.FollowUpCluster),

            "GroupName",

            "HardCategoryFilter",

            "Inhabitants",
            "IsLoadingPercentageExceeded",

            nameof(CollectionPoint.Latitude),
            "Loaders",
            "LoadingPercentage",
            nameof(CollectionPoint.Longitude),

            "MinimumConnectionLength",

            "OptimizationBegin",

            nameof(CollectionPoint.PickupPointLastChange),
            "PredictionResult",

            "RasterCenter",
            "RasterSize",
            nameof(Cluster.Route),
            "RouteIsActive",
            "RouteStatus",

            "SequenceNumber",
            "Set",

            nameof(Cluster.SimulationError),
            nameof(Cluster.SimulationResult),
            "StaffDropOffLocation",
            "StartTime",
            "StartWeight",

            "Tour",
            "TripsPerYear",

            "UseBagTypeKind",
            "UseBinCollectionTime",
            "UseBinServiceTime",
            "UseBinTypeKind",
            "UseCollectionPointServiceTime",
            "UseCustomSpeeds",

            "Vehicle",

            "Weekday",
        };

        /// <summary>
        /// Only stores the dispatcher; Initialize must follow before the map can show anything,
        /// since MapView is unset until then.
        /// </summary>
        public EsriRenderingService(Dispatcher dispatcher) {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Calling this again swaps in a new overlay collection and adds every event subscription
        /// again, so each layer and configuration event would then reach its handler twice.
        /// </summary>
        public void Initialize(ResourceManager resources, MapView mapView) {
            MapView = mapView;

            // The new collection replaces whatever overlays the view held before, including ones
            // added by earlier calls.
            MapView.GraphicsOverlays = new GraphicsOverlayCollection();
            // With no Map set on the view, no group layer is added and no error is raised.
            MapView.Map?.OperationalLayers.Add(new GroupLayer());

            // Every pan or zoom raises ViewpointChanged, so every layer overlay is redrawn on each
            // viewpoint change.
            MapView.ViewpointChanged += HandleViewpointChanged;
            // Added in this order; ArcGIS draws later overlays in the collection above earlier
            // ones, and BringToFront is called after each change to these overlays.
            MapView.GraphicsOverlays.Add(this.informationOverlay);
            MapView.GraphicsOverlays.Add(this.measurementOverlay);
            MapView.GraphicsOverlays.Add(this.textOverlay);
            MapView.GraphicsOverlays.Add(this.highlightedOverlay);

            // With null resources, only the fixed overlays and the viewpoint handler are set up;
            // no layer or configuration events are subscribed.
            if(resources != null) {
                // Twelve layer types share the same four handlers; a layer type missing from this
                // list never causes a redraw on add, remove, activation or property change.
                foreach(var layer in new List<ILayer>() {
                    resources.GetILayer<Cluster>(),
                    resources.GetILayer<ClusterSet>(),
                    resources.GetILayer<CollectionPoint>(),
                    resources.GetILayer<DumpLocation>(),
                    resources.GetILayer<GeographicRegion>(),
                    resources.GetILayer<Intersection>(),
                    resources.GetILayer<Note>(),
                    resources.GetILayer<PointRoute>(),
                    resources.GetILayer<RoadNetwork>(),
                    resources.GetILayer<TourLocation>(),
                    resources.GetILayer<Tracking>(),
                    resources.GetILayer<Vehicle>()
                }) {
                    layer.ItemsAdded += Layer_ItemsAdded;
                    layer.ItemPropertyChanged += Layer_ItemPropertyChanged;
                    layer.ItemsIsActiveChanged += Layer_ItemsIsActiveChanged;
                    layer.ItemsRemoved += Layer_ItemsRemoved;
                }

                // For arc routes, point routes, trackings and the vehicle fleet, the section
                // itself and each entry of PointBaseTypeConfigurations present at this moment are
                // subscribed; entries added to that list later are not.
                PrisatraLibraryConfiguration.Instance.ArcRoutes.PropertyChanged += HandleArcRouteConfigChanged;
                PrisatraLibraryConfiguration.Instance.ArcRoutes.PointBaseTypeConfigurations.ForEach(c => c.PropertyChanged += HandleArcRouteConfigChanged);

                PrisatraLibraryConfiguration.Instance.CollectionPoints.PropertyChanged += HandleCollectionPointConfigChanged;

                PrisatraLibraryConfiguration.Instance.Intersections.PropertyChanged += HandleIntersectionConfigChanged;

                PrisatraLibraryConfiguration.Instance.Notes.PropertyChanged += HandleNoteConfigChanged;

                PrisatraLibraryConfiguration.Instance.PointRoutes.PropertyChanged += HandlePointRouteConfigChanged;
                PrisatraLibraryConfiguration.Instance.PointRoutes.PointBaseTypeConfigurations.ForEach(x => x.PropertyChanged += HandlePointRouteConfigChanged);

                PrisatraLibraryConfiguration.Instance.Regions.PropertyChanged += HandleRegionConfigChanged;

                PrisatraLibraryConfiguration.Instance.RoadNetworks.PropertyChanged += HandleRoadNetworkConfigChanged;
                // Waypoint rendering settings of road networks, and of scenarios below, feed the
                // same handler as their parent section.
                PrisatraLibraryConfiguration.Instance.RoadNetworks.WaypointRendering.PropertyChanged += HandleRoadNetworkConfigChanged;

                PrisatraLibraryConfiguration.Instance.Scenarios.PropertyChanged += HandleScenarioConfigChanged;
                PrisatraLibraryConfiguration.Instance.Scenarios.WaypointRendering.PropertyChanged += HandleScenarioConfigChanged;

                PrisatraLibraryConfiguration.Instance.Trackings.PropertyChanged += HandleTrackingConfigChanged;
                PrisatraLibraryConfiguration.Instance.Trackings.PointBaseTypeConfigurations.ForEach(x => x.PropertyChanged += HandleTrackingConfigChanged);

                PrisatraLibraryConfiguration.Instance.VehicleFleet.PropertyChanged += HandleVehicleFleetConfigChanged;
                PrisatraLibraryConfiguration.Instance.VehicleFleet.PointBaseTypeConfigurations.ForEach(x => x.PropertyChanged += HandleVehicleFleetConfigChanged);

                // Collection point types get only a property-change handler, not the added,
                // removed or activation handlers used for the layers above.
                resources.GetILayer<CollectionPointType>().ItemPropertyChanged += HandleCollectionPointTypeChanged;
            }
        }

        /// <summary>
        /// Graphics drawn per collection point; a point can own several graphics, kept in one list.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<CollectionPoint, List<Esri.ArcGISRuntime.UI.Graphic>> CollectionPointGraphics = new System.Collections.Concurrent.ConcurrentDictionary<CollectionPoint, List<Esri.ArcGISRuntime.UI.Graphic>>();
        /// <summary>
        /// Two levels: first the road network, then each layer object inside it, each with its own
        /// list of graphics.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<RoadNetwork, System.Collections.Concurrent.ConcurrentDictionary<LayerObject, List<Esri.ArcGISRuntime.UI.Graphic>>> RoadNetworkGraphics = new System.Collections.Concurrent.ConcurrentDictionary<RoadNetwork, System.Collections.Concurrent.ConcurrentDictionary<LayerObject, List<Esri.ArcGISRuntime.UI.Graphic>>>();
        /// <summary>
        /// Intersections map to a single graphic each, unlike the list-valued dictionaries around
        /// it.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<LayerObject, Esri.ArcGISRuntime.UI.Graphic> IntersectionGraphics = new System.Collections.Concurrent.ConcurrentDictionary<LayerObject, Esri.ArcGISRuntime.UI.Graphic>();
        private readonly System.Collections.Concurrent.ConcurrentDictionary<LayerObject, List<Esri.ArcGISRuntime.UI.Graphic>> ClusterSetGraphics = new System.Collections.Concurrent.ConcurrentDictionary<LayerObject, List<Esri.ArcGISRuntime.UI.Graphic>>();
        private readonly System.Collections.Concurrent.ConcurrentDictionary<LayerObject, List<Esri.ArcGISRuntime.UI.Graphic>> ScenarioGraphics = new System.Collections.Concurrent.ConcurrentDictionary<LayerObject, List<Esri.ArcGISRuntime.UI.Graphic>>();

        /// <summary>
        /// Plain dictionaries, not concurrent ones: keyed by an owner object, then by highlight
        /// colour, then by the highlighted line or point object, giving its graphic.
        /// </summary>
        private readonly Dictionary<object, Dictionary<Color, Dictionary<LineObject, Graphic>>> highlightedLineObjects = new Dictionary<object, Dictionary<Color, Dictionary<LineObject, Graphic>>>();
        private readonly Dictionary<object, Dictionary<Color, Dictionary<PointObject, Graphic>>> highlightedPointObjects = new Dictionary<object, Dictionary<Color, Dictionary<PointObject, Graphic>>>();

        /// <summary>
        /// Each arc is stored as both key and value, so the dictionary works as a concurrent set of
        /// arcs already drawn.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<Arc, Arc> drawnArcs = new System.Collections.Concurrent.ConcurrentDictionary<Arc, Arc>();
        /// <summary>
        /// Tracking graphics are grouped first by tracking, then by layer object, the same layout
        /// as RoadNetworkGraphics.
        /// </summary>
        private readonly ConcurrentDictionary<Tracking, ConcurrentDictionary<LayerObject, List<Graphic>>> TrackingGraphics = new ConcurrentDictionary<Tracking, ConcurrentDictionary<LayerObject, List<Graphic>>>();

        /// <summary>
        /// A pin is three graphics at the same point, stacked by ZIndex: a 20-unit dark red circle
        /// at 997, an 8-unit red dot at 998 and the label at 999. Pins accumulate until
        /// RemovePinInformation clears them all.
        /// </summary>
        public void AddPinInformation(MapPoint mapPoint, string text = "") {

            // With empty or null text the label background is transparent, so no white box
            // appears; otherwise a white box is drawn 10 units to the right of the point.
            TextSymbol textSymbol = new TextSymbol(text, Color.Black, 12, Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Center, Esri.ArcGISRuntime.Symbology.VerticalAlignment.Middle)
            {
                OffsetX = 10,
                BackgroundColor = string.IsNullOrEmpty(text) ? Color.Transparent : Color.White
            };

            // Only the additions are locked; BringToFront runs after the lock is released.
            lock(this.lockObject) {
                informationOverlay.Graphics.Add(new Graphic()
                {
                    Symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, Color.DarkRed, 20),
                    Geometry = mapPoint,
                    ZIndex = 997
                });
                informationOverlay.Graphics.Add(new Graphic()
                {
                    Symbol = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, Color.Red, 8),
                    Geometry = mapPoint,
                    ZIndex = 998
                });
                informationOverlay.Graphics.Add(new Graphic()
                {
                    Symbol = textSymbol,
                    Geometry = mapPoint,
                    ZIndex = 999
                });
            }
            this.BringToFront(informationOverlay);
        }

        /// <summary>
        /// Clears every pin at once, because all pins share the one information overlay.
        /// </summary>
        public void RemovePinInformation() {

            lock(this.lockObject) {
                informationOverlay.Graphics.Clear();
            }
        }

        /// <summary>
        /// Draws a straight line between the two points plus a text label placed on the same
        /// polyline; the label's ZIndex 999 keeps it above the line at 998.
        /// </summary>
        public void AddMeasurementInformation(MapPoint mapPoint1, MapPoint mapPoint2, string text) {

            // Both graphics share this one polyline instance as their geometry.
            Polyline polyline = new Polyline(new List<MapPoint>() { mapPoint1, mapPoint2 });

            lock(this.lockObject) {

                measurementOverlay.Graphics.Add(new Graphic()
                {
                    Symbol = new TextSymbol(text, Color.Black, 12, Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Right, Esri.ArcGISRuntime.Symbology.VerticalAlignment.Bottom),
                    Geometry = polyline,
                    ZIndex = 999
                });

                measurementOverlay.Graphics.Add(new Esri.ArcGISRuntime.UI.Graphic()
                {
                    Symbol = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, Color.Black, 2),
                    Geometry = polyline,
                    ZIndex = 998
                });
            }
            this.BringToFront(measurementOverlay);
        }

        /// <summary>
        /// Removes all measurements together; single measurements cannot be removed one at a time.
        /// </summary>
        public void RemoveMeasurementInformation() {
            lock(lockObject) {
                measurementOverlay.Graphics.Clear();
            }
        }

        public void AddTextInformation(MapPoint p, string text) {

            // Null or empty text adds nothing and does not call BringToFront either.
            if(string.IsNullOrEmpty(text)) {
                return;
            }

            // Alpha 220 of 255 makes the background slightly see-through; the white halo of width
            // 2 keeps the 16-point text readable over other graphics.
            TextSymbol textSymbol = new TextSymbol(text, Color.Black, 16, Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Right, Esri.ArcGISRuntime.Symbology.VerticalAlignment.Bottom)
            {
                BackgroundColor = Color.FromArgb(220, Color.White),
                HaloColor = Color.White,
                HaloWidth = 2,
                FontWeight = Esri.ArcGISRuntime.Symbology.FontWeight.Normal
            };
            lock(lockObject) {
                textOverlay.Graphics.Add(new Graphic() {
                    Symbol = textSymbol,
                    Geometry = p,
                    ZIndex = 999
                });

            }
            this.BringToFront(textOverlay);
        }

        /// <summary>
        /// Clears every text label placed by AddTextInformation, since all of them share
        /// textOverlay.
        /// </summary>
        public void RemoveTextInformation() {
            lock(lockObject) {
                textOverlay.Graphics.Clear();
            }
        }

        /// <summary>
        /// The second argument false matches the call made when map updates are re-enabled; the key
        /// snapshot keeps the list fixed during the redraw.
        /// </summary>
        private void HandleViewpointChanged(object sender, EventArgs e) {
            this.UpdateLayerItems(overlays.Keys.ToList(), false);
        }
    }
}
