/*
 * Lets the user pick OSM relation regions, draw them on a map, and generate a road network from
 * them. Searching by text or redrawing the ID list both go through RenderRegion. RenderRegion
 * appends each new relation ID to the semicolon-separated textRegionIds box, then downloads and
 * converts the relation on a background thread, draws it through the rendering service and zooms
 * the map to it. The generate button later splits that same box into the relation IDs for the
 * generation settings. It runs RNRoadNetworkFactory off the UI thread, then names the result and
 * adds it to the resource manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI.Controls;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Syralor;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks.Creation;
using zalnetec.awm.Transport.RoadNetworks.Creation.RoadNetworkingMicroservice;
using zalnetec.awm.Visuals;
using zalnetec.Road_Network.Objects;
using zalnetec.Road_Network.Objects.Osm;
using OpenStreetMaps.Services;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Window for creating a new road network by querying an osm overpass api for way data.
    /// </summary>
    public partial class CreateRoadNetworkOverpassXUI : Window
    {
        /// <summary>
        /// Shared resource store: the intersection controller is built on it, and each generated
        /// network is added to it.
        /// </summary>
        private readonly ResourceManager _resourceManager;
        private readonly IntersectionController _intersectionController;
        private readonly EsriRenderingService _renderingService;
        /// <summary>
        /// Regions drawn so far, kept so that buttonDrawRegionIds can remove their layer items; the
        /// download threads in RenderRegion add to it.
        /// </summary>
        private List<GeographicRegion> _renderedRegions = new List<GeographicRegion>();
        public CreateRoadNetworkOverpassXUI()
        {
            InitializeComponent();
            _resourceManager = Impl.Instance.Resources;
            _intersectionController = new IntersectionController(_resourceManager);
            // init
            textRoadNetworkName.Text = "Streckennetz " + DateTime.Now.Minute;
            textRoadSize.Text = PrisatraLibraryConfiguration.Instance.RoadNetworks.RoadSize.ToString();
            MapView.Map = new Esri.ArcGISRuntime.Mapping.Map();
            // The OSM basemap is only assigned when this check passes; otherwise the map has no
            // basemap.
            if (Enum.IsDefined(typeof(Esri.ArcGISRuntime.Mapping.BasemapStyle), Esri.ArcGISRuntime.Mapping.BasemapStyle.OSMStandard))
                MapView.Map.Basemap = new Esri.ArcGISRuntime.Mapping.Basemap(Esri.ArcGISRuntime.Mapping.BasemapStyle.OSMStandard) { Name = MapXUI.MapStyle.OsmStandard.ToString() };
            // create rendering service
            _renderingService = new EsriRenderingService(Application.Current.Dispatcher);
            // Binds the rendering service to this window's map view; RenderRegion and
            // buttonDrawRegionIds add and remove region items through it.
            _renderingService.Initialize(null, MapView);
            // set initial view point
            if (new PointObject(new ArcGis.Objects.MapPoint(PrisatraLibraryConfiguration.Instance.Maps.InitialMapLongitude, PrisatraLibraryConfiguration.Instance.Maps.InitialMapLatitude)).Position.IsReallyValid())
            {
                // The viewpoint is set only for a valid configured start position. Invoking from a
                // separate thread queues the call on the dispatcher, so it runs on the UI thread
                // once the constructor's own dispatcher work has finished.
                new Thread(() =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        MapView.SetViewpointAsync(new Esri.ArcGISRuntime.Mapping.Viewpoint(new ArcGis.Objects.MapPoint(PrisatraLibraryConfiguration.Instance.Maps.InitialMapLongitude, PrisatraLibraryConfiguration.Instance.Maps.InitialMapLatitude), PrisatraLibraryConfiguration.Instance.Maps.InitialMapScale));
                    });
                }).Start();
            }
        }
        /// <summary>
        /// The <see cref="MapView"/>.
        /// </summary>
        public MapView MapView
        {
            get
            {
                return mapView;
            }
        }
        /// <summary>
        /// Collects all settings from the form, generates the network off the UI thread and
        /// registers it. Any exception, including one from reading the text boxes, ends in the
        /// error message box rather than escaping this async void handler.
        /// </summary>
        private async void buttonGenerate_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int roadSize = textRoadSize.Text.ToInt();
                int anchorNodeDistance = PrisatraLibraryConfiguration.Instance.RoadNetworks.AnchorNodeDistance;
                int intersectionDistance = PrisatraLibraryConfiguration.Instance.Intersections.IntersectionDistance;
                int nodeDistance = textMinNodeDistance.Text.ToInt();
                // The region IDs are trimmed as a whole and split on ';', so "123;456" gives
                // ["123","456"] and an empty box gives one empty string. Checkboxes in the null
                // (indeterminate) state count as false through GetValueOrDefault.
                OsmGenerateRoadNetworkDto generationSettings = new OsmGenerateRoadNetworkDto
                {
                    RoadSize = roadSize,
                    AnchorNodeDistance = anchorNodeDistance,
                    MinDistanceBetweenNodes = nodeDistance,                    
                    OsmRelationIds = textRegionIds.Text.Trim().Split(';').ToList(),
                    SplitLoops = cbSplitLoops.IsChecked.GetValueOrDefault(),
                    SplitMulticonnections = cbSplitMulticonnections.IsChecked.GetValueOrDefault(),
                    MergeArcs = cbMergeArcs.IsChecked.GetValueOrDefault(),
                    StreetTypesToInclude = new OsmStreetTypes
                    {
                        Motorway = cbIncludeMotorway.IsChecked.GetValueOrDefault(),
                        Trunk = cbIncludeTrunk.IsChecked.GetValueOrDefault(),
                        Primary = cbIncludePrimary.IsChecked.GetValueOrDefault(),
                        Secondary = cbIncludeSecondary.IsChecked.GetValueOrDefault(),
                        Tertiary = cbIncludeTertiary.IsChecked.GetValueOrDefault(),
                        Residential = cbIncludeResidential.IsChecked.GetValueOrDefault(),
                        Service = cbIncludeService.IsChecked.GetValueOrDefault(),
                        Pedestrian = cbIncludePedestrian.IsChecked.GetValueOrDefault()
                    },
                    IncludeAltitude = cbIncludeAltitude.IsChecked.GetValueOrDefault()
                };
                // create road network
                RoadNetwork newRoadNetwork;
                // Each click uses a new factory, and the status bar is pointed at it so it shows
                // that run's progress.
                RNRoadNetworkFactory roadNetworkFactory = new RNRoadNetworkFactory(_intersectionController);
                statusBar.VerboseImplementation = roadNetworkFactory;
                // Task.Run keeps generation off the UI thread; the await resumes on the UI thread,
                // so the name box and the resource manager are touched there.
                newRoadNetwork = await Task.Run(async () =>
                {
                    return await roadNetworkFactory.GenerateRoadNetwork(generationSettings, intersectionDistance);
                });                
                // The name is read only after generation, so edits made while generation runs are
                // used.
                newRoadNetwork.Name = textRoadNetworkName.Text.Trim();
                // add to resource
                _resourceManager.Add(newRoadNetwork);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler beim Generieren des Streckennetzes", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Resolves the search text to a relation ID on the UI thread; RenderRegion treats a
        /// non-positive result as not found.
        /// </summary>
        private void buttonSearch_MouseUp(object sender, MouseButtonEventArgs e)
        {
            RenderRegion(new OsmRequest(Impl.UserAgent).GetRelationId(txtSearch.Text.Trim()));
        }
        /// <summary>
        /// Clears the drawn regions and the ID box, then renders every entry that parses as a long.
        /// RenderRegion appends each one again, so "123;abc;456" rebuilds the box as "123;456" and
        /// non-numeric entries are dropped.
        /// </summary>
        private void buttonDrawRegionIds_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _renderingService.RemoveLayerItems(_renderedRegions);
            _renderedRegions = new List<GeographicRegion>();
            string[] openStreetMapIds = textRegionIds.Text.Split(';');
            textRegionIds.Text = "";
            foreach (string openStreetMapId in openStreetMapIds)
            {
                long relationId;
                if (long.TryParse(openStreetMapId, out relationId))
                {
                    RenderRegion(relationId);
                }   
            }
        }
        /// <summary>
        /// Safe to call from any thread, since it marshals to the UI thread; it is used both by the
        /// download threads and as the OsmRequest.Message handler. Each message ends with "\r".
        /// </summary>
        private void DisplayMessage(string message)
        {
            this.Dispatcher.Invoke(() =>
            {
                txtOutput.AppendText(message + "\r");
                txtOutput.ScrollToEnd();
            });
        }
        /// <summary>
        /// Adds a relation ID to the ID box and, if it is new there, downloads and draws its
        /// region. IDs of zero or below are reported as not found.
        /// </summary>
        private void RenderRegion(long relationId)
        {
            try
            {
                if (relationId > 0)
                {
                    // An ID is skipped when the box text already contains its digits, so it is
                    // neither appended nor downloaded again.
                    bool addId = true;
                    if (string.IsNullOrEmpty(textRegionIds.Text))
                    {
                        textRegionIds.Text = relationId.ToString();
                    }
                    else if (!textRegionIds.Text.Contains(relationId.ToString()))
                    {
                        textRegionIds.Text += ";" + relationId.ToString();
                    }
                    else
                    {
                        addId = false;
                    }
                    // The message shows the whole ID box text, not only the ID just handled.
                    DisplayMessage("Region mit Relation-Id " + textRegionIds.Text + " gefunden");
                    if (addId)
                    {
                        // The async lambda becomes an async void thread body, so the thread ends
                        // at the first await and the rest of the body continues on the thread
                        // pool. The try inside catches its errors, because the outer catch cannot
                        // see them.
                        new Thread(async () =>
                        {
                            try
                            {
                                OsmRequest osmRequest = new OsmRequest(Impl.UserAgent);
                                osmRequest.Message += DisplayMessage;
                                // Fetched synchronously on this background thread; its progress
                                // messages go through DisplayMessage.
                                OpenStreetMaps.Model.Relation relation = osmRequest.GetRelation(relationId);
                                GeographicRegion region = await new zalnetec.awm.Gis.OpenStreetMaps.OsmRelationToGeographicRegionConverter().Convert(relation.Id);
                                _renderedRegions.Add(region);
                                // The region is recorded for later removal, drawn and activated,
                                // all from this background thread.
                                _renderingService.UpdateLayerItem(region, true);
                                region.IsActive = true;
                                DisplayMessage("Region auf Karte dargestellt");
                                // Map view calls must run on the UI thread, so zooming to the
                                // region extent (padding 50) is dispatched.
                                this.Dispatcher.Invoke(() =>
                                {
                                    MapView.SetViewpointGeometryAsync(region.Extent, 50);
                                });
                            }
                            catch (Exception ex)
                            {
                                // Download or conversion failures are shown on the UI thread,
                                // since the dialog is a WPF window.
                                this.Dispatcher.Invoke(() =>
                                {
                                    ExceptionXUI.Show("Fehler beim Herunterladen der OSM-Daten", ex);
                                });
                            }
                        }).Start();
                    }
                }
                else
                {
                    DisplayMessage("Zu diesem Suchbegriff konnte leider keine Region gefunden werden");
                }
            }
            catch (Exception ex)
            {
                // Covers only the synchronous part, such as the ID box updates; thread failures
                // are handled inside the thread.
                ExceptionXUI.Show("Fehler beim Suchen der Region", ex);
            }
        }
    }
}
