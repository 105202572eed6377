/*
 * Lets the user build a road network from the Munich lane model, or refresh the one passed in,
 * filtered by lane model categories and an optional geographic region. When the window loads it
 * fetches the categories into _arcTypeMappings. The list box binds to these mappings, and the
 * generate handler reads them twice: as the category filter and as the import mappings. Generating
 * checks the name, the categories and the region, downloads the lane model network through the
 * shared service, and imports it on a worker thread. It then appends the change counts to the
 * output box. Choosing a region also draws it on the map through _renderedRegion and the rendering
 * service.
 */
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Syralor;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport.RoadNetworks.Creation.MunichLaneModel.Models;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Esri.ArcGISRuntime.Mapping;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.Road_Network.Objects;
using zalnetec.Road_Network.Objects.MunichLaneModel;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.MunichLaneModel
{
    /// <summary>
    /// Interaktionslogik für CreateRoadNetworkMunichLaneModelXUI.xaml
    /// </summary>
    public partial class CreateRoadNetworkMunichLaneModelXUI
    {
        /// <summary>
        /// The number is cast to BasemapStyle only after Enum.IsDefined confirms it; if the enum
        /// lacks it, the map gets no basemap.
        /// </summary>
        private const int OsmStandardBasemapStyle = 101;

        /// <summary>
        /// Bound to MapView in the constructor; the region selection handler uses it to draw
        /// _renderedRegion.
        /// </summary>
        private readonly EsriRenderingService _renderingService;
        /// <summary>
        /// Null means a new network is created; non-null switches the window to update mode and
        /// locks the name box.
        /// </summary>
        private readonly RoadNetwork _roadNetwork;
        /// <summary>
        /// The same instance loads categories, downloads the network, imports it and feeds the
        /// status bar, so all progress comes from one object.
        /// </summary>
        private readonly MunichLaneModelRoadNetworkService _munichLaneModelRoadNetworkService = new MunichLaneModelRoadNetworkService();

        /// <summary>
        /// Filled once in the Loaded handler with one mapping per category. The list box edits the
        /// Selected flags on these same objects, and the whole list is later handed to the import.
        /// </summary>
        private readonly System.Collections.Generic.List<LaneModelCategoryToArcTypeMapping> _arcTypeMappings = 
            new System.Collections.Generic.List<LaneModelCategoryToArcTypeMapping>();

        // Visualization
        private readonly GeographicRegion _renderedRegion = new GeographicRegion();

        /// <summary>
        /// Optional parameter: omitting it opens the window in create mode.
        /// </summary>
        public CreateRoadNetworkMunichLaneModelXUI(RoadNetwork roadNetwork = null)
        {
            InitializeComponent();

            // Without a network the default name ends with the current minute, e.g. at minute 7 it
            // is "Streckennetz 7".
            _roadNetwork = roadNetwork;

            // Initialize UI
            textRoadNetworkName.Text = _roadNetwork != null
                ? _roadNetwork.Name
                : "Streckennetz " + DateTime.Now.Minute;

            // In update mode the name cannot be edited, so the generate handler's duplicate-name
            // check, which only runs when no network was passed, is never needed.
            if (_roadNetwork != null)
            {
                Title = $"Streckennetz '{_roadNetwork.Name}' mittels Münchner Lane-Model aktualisieren";
                textRoadNetworkName.IsEnabled = false;
            }

            // Prefilled from configuration; the generate handler parses the text back with ToInt.
            textRoadSize.Text = PrisatraLibraryConfiguration.Instance.RoadNetworks.RoadSize.ToString();

            // The generate handler treats a selection that is not a GeographicRegion as no
            // geographic filter.
            cmbRegion.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<GeographicRegion>();

            // Initialize map
            MapView.Map = new Map();

            // Guards the cast below so an undefined enum value is never assigned.
            if (Enum.IsDefined(typeof(BasemapStyle), OsmStandardBasemapStyle))
            {
                MapView.Map.Basemap = new Basemap((BasemapStyle)OsmStandardBasemapStyle)
                {
                    Name = MapXUI.MapStyle.OsmStandard.ToString()
                };
            }

            // Draws through the application dispatcher; Initialize must run before UpdateLayerItem
            // is used in the region handler.
            _renderingService = new EsriRenderingService(Application.Current.Dispatcher);
            _renderingService.Initialize(null, MapView);

            // The configured start position is wrapped in a PointObject only to check that it is
            // valid; if it is not, the map keeps its default view.
            if (new PointObject(new MapPoint(
                    PrisatraLibraryConfiguration.Instance.Maps.InitialMapLongitude,
                    PrisatraLibraryConfiguration.Instance.Maps.InitialMapLatitude)).Position
                .IsReallyValid())
            {
                // The thread only hands the call back to the UI thread through Dispatcher.Invoke;
                // the returned task of SetViewpointAsync is not awaited.
                new Thread(() =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        MapView.SetViewpointAsync(
                            new Viewpoint(
                                new MapPoint(
                                    PrisatraLibraryConfiguration.Instance.Maps.InitialMapLongitude,
                                    PrisatraLibraryConfiguration.Instance.Maps.InitialMapLatitude), PrisatraLibraryConfiguration.Instance.Maps.InitialMapScale)
                        );

                    });
                }).Start();
            }

            // Categories are loaded here rather than in the constructor because the load is
            // asynchronous and the list box must exist.
            Loaded += CreateRoadNetworkMunichLaneModelXUI_Loaded;
        }

        /// <summary>
        /// Exposes the XAML control mapView for the rendering service and viewpoint calls.
        /// </summary>
        public Esri.ArcGISRuntime.UI.Controls.MapView MapView
        {
            get { return mapView; }
        }

        /// <summary>
        /// async void: any failure while loading is caught and shown in a message box. On failure
        /// the list stays empty, so generating later stops at the "at least one category" check.
        /// </summary>
        private async void CreateRoadNetworkMunichLaneModelXUI_Loaded(object sender, RoutedEventArgs e)
        {
            // Load lane model categories and their ArcType mappings
            try
            {
                lblCategoriesLoading.Visibility = Visibility.Visible;

                // Awaited on the UI thread, so the lines after it may touch controls directly.
                var categories = await _munichLaneModelRoadNetworkService.GetMunichLaneModelCategories();
                _arcTypeMappings.AddRange(categories.Select(category => new LaneModelCategoryToArcTypeMapping(category)));

                // The list box gets a view sorted by Type, but its items are the same objects held
                // in _arcTypeMappings, so a ticked box changes the list that the generate handler
                // filters.
                listCategories.ItemsSource = _arcTypeMappings.OrderBy(x => x.Type);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Fehler beim Laden der Lane-Model-Kategorien", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on both success and failure, so the loading label never stays visible.
                lblCategoriesLoading.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The early returns below still pass through finally, so the button is enabled again after
        /// any validation message.
        /// </summary>
        private async void buttonGenerate_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Disable to prevent double-clicks
            buttonGenerate.IsEnabled = false;

            try
            {
                // Check name of future road network
                string roadNetworkName = textRoadNetworkName.Text.Trim();
                // The name is trimmed first, so a name made only of spaces is rejected.
                if (string.IsNullOrEmpty(roadNetworkName))
                {
                    MessageBox.Show("Es muss ein Name für das Streckennetz angegeben werden!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // In update mode a matching name is accepted, since it is normally the network
                // being updated.
                var existingRoadNetwork = Impl.Instance.Resources.GetRoadNetwork(roadNetworkName, true);
                if (_roadNetwork == null && existingRoadNetwork != null)
                {
                    MessageBox.Show("Der eingegebene Name ist bereits in Verwendung. Bitte geben Sie einen anderen Namen ein!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                
                // Check ArcTypes to filter by
                System.Collections.Generic.List<string> filterCategories = _arcTypeMappings
                        .Where(mapping => mapping.Selected)
                        .Select(mapping => mapping.Category)
                        .ToList();
                // At least one category must be ticked; ButtonSelectAll_OnClick ticks them all.
                if (filterCategories.Count == 0)
                {
                    MessageBox.Show("Es muss mindestens eine Kategorie ausgewählt werden!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // A polygon filter needs at least three coordinates, so a region with two points
                // is rejected. No selection gives a null polygon, which means no geographic
                // filter.
                GeographicRegion filterRegion = cmbRegion.SelectedItem as GeographicRegion;
                if (filterRegion != null && filterRegion.Count < 3)
                {
                    MessageBox.Show($"Die Region '{filterRegion.Name}' kann nicht als geografischer Filter verwendet werden, da sie aus weniger als drei Koordinaten besteht!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                
                // Download lane model road network
                var generationModel = new GenerateRoadNetworkViaMunichLaneModel
                {
                    FilterCategories = filterCategories,
                    FilterPolygon = filterRegion?.ToWktPolygon(),
                    Settings = new PostProcessingSettings
                    {
                        RoadSize = textRoadSize.Text.ToInt(),
                        AnchorNodeDistance = PrisatraLibraryConfiguration.Instance.RoadNetworks.AnchorNodeDistance,
                        MinDistanceBetweenNodes = textMinNodeDistance.Text.ToInt(),
                        SplitLoops = cbSplitLoops.IsChecked.GetValueOrDefault(),
                        SplitMulticonnections = cbSplitMulticonnections.IsChecked.GetValueOrDefault(),
                        MergeArcs = cbMergeArcs.IsChecked.GetValueOrDefault(),
                        IncludeAltitude = cbIncludeAltitude.IsChecked.GetValueOrDefault(),
                        ShiftNodes = true
                    },
                    CompressIntersectionToSinglePoint = cbCompressIntersectionToSinglePoint.IsChecked.GetValueOrDefault()
                };
                // Set before the download so the status bar shows messages from the service while
                // it runs.
                statusBar.VerboseImplementation = _munichLaneModelRoadNetworkService;
                // Sends the categories, the optional WKT polygon and the post-processing options
                // read from the controls. ShiftNodes is always on.
                var laneModelRoadNetwork = await _munichLaneModelRoadNetworkService.GetMunichLaneModelRoadNetwork(generationModel);

                // Update or create road network
                var importModel = new ImportFromMunichLaneModelModel
                {
                    Mappings = _arcTypeMappings,
                    RoadNetworkName = roadNetworkName
                };
                // The import runs on the thread pool to keep the window responsive. A null
                // _roadNetwork makes the service work from RoadNetworkName in the import model.
                var importChanges = await Task.Run(() => _munichLaneModelRoadNetworkService.ImportRoadNetwork(laneModelRoadNetwork, _roadNetwork, importModel));
                DisplayChanges(importChanges);
            }
            catch (Exception exc)
            {
                // Covers download, import and text parsing failures, e.g. a non-numeric road size
                // passed to ToInt.
                MessageBox.Show(exc.Message, "Fehler beim Generieren des Streckennetzes", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Re-enable button after new road network was generated
                buttonGenerate.IsEnabled = true;
            }
        }

        /// <summary>
        /// _renderedRegion is one reused object: a valid selection replaces its name, colour and
        /// coordinates. An invalid selection keeps the old coordinates but marks it inactive.
        /// </summary>
        private void cmbRegion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var selection = cmbRegion.SelectedItem as GeographicRegion;
                // Valid means the region has at least one coordinate; this is looser than the
                // three the generate handler requires.
                var selectionValid = selection != null && selection.Count > 0;
                if (selectionValid)
                {
                    _renderedRegion.Name = selection.Name;
                    _renderedRegion.Color = selection.Color;
                    _renderedRegion.Clear();
                    _renderedRegion.Add(selection.GetCoordinates());
                }
                _renderedRegion.IsActive = selectionValid;

                // Stops when nothing has ever been drawn, so the rendering service never receives
                // an empty region.
                if (_renderedRegion.Count == 0)
                {
                    return;
                }

                // Also runs after an invalid selection, pushing the now inactive region so that
                // the map updates it.
                _renderingService.UpdateLayerItem(_renderedRegion, true);

                if (selectionValid)
                {
                    // Zooms to the region's extent only for a valid choice; 50 is the padding
                    // passed to SetViewpointGeometryAsync.
                    MapView.SetViewpointGeometryAsync(_renderedRegion.Extent, 50);
                }
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Darstellen der Region", exc);
            }
        }

        #region Filter
        

        /// <summary>
        /// Sets Selected on every mapping; the list box shows them ticked only if the mapping
        /// reports the change.
        /// </summary>
        private void ButtonSelectAll_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (var mapping in _arcTypeMappings)
            {
                mapping.Selected = true;
            }
        }

        /// <summary>
        /// Clears every selection, which makes the next generate attempt stop at the category
        /// check.
        /// </summary>
        private void ButtonSelectNone_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (var mapping in _arcTypeMappings)
            {
                mapping.Selected = false;
            }
        }

        #endregion Filter

        #region Output

        /// <summary>
        /// Prints one line when the import found nothing; otherwise it prints three counts: saved
        /// arcs, removed arcs and new intersections.
        /// </summary>
        private void DisplayChanges(RoadNetworkImportChanges changes)
        {
            if (!changes.Any())
            {
                DisplayMessage("Keine Änderungen am Streckennetz gefunden");
                return;
            }

            DisplayMessage($"Neue oder geänderte Streckenabschnitte: {changes.ArcsToSave.Count}");
            DisplayMessage($"Entfernte Streckenabschnitte: {changes.RemovedArcs.Count}");
            DisplayMessage($"Neue Kreuzungen: {changes.CreatedIntersections.Count}");
        }

        /// <summary>
        /// Uses Dispatcher.Invoke, so it can be called from any thread; each message ends with a
        /// carriage return and the box scrolls to the newest line.
        /// </summary>
        private void DisplayMessage(string message)
        {
            Dispatcher.Invoke(() => 
            {
                txtOutput.AppendText(message + "\r");
                txtOutput.ScrollToEnd();
            });
        }

        #endregion Output
    }
}
