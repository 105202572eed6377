/*
 * Builds a planning scenario and one cluster set from recorded vehicle trackings in a WPF dialog.
 * At construction the dialog loads trackings and combo box sources on a background task and builds
 * one input row per meta tag, whose edits are stored in per-tag dictionaries. The OK handler
 * validates the inputs, turns each selected tracking's waypoints into collection points, links
 * them to the tracking's tour and calculates pickup points. It then generates clusters, simulates
 * each cluster's route and compares it with the tracking analysis, and finally stores the scenario
 * and clustering. The weighing slip checkbox switches bin weights from the per-tag inputs to each
 * tracking's first fraction weight and limits which trackings can be selected.
 */
using zalnetec.awm.Analysis.Trackings;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Clustering.Analysis.RouteSimulation;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.Management;
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace zalnetec.awm.Planning.Scenarios.Generation
{
    /// <summary>
    /// Interaction logic for ScenarioGenerationByTrackingsXUI.xaml
    /// </summary>
    public partial class ScenarioGenerationByTrackingsXUI : Window
    {
        /// <summary>
        /// The dataTable that contains the tourRhythm to collectionPerYear mappings (all other values are calculated based on collectionPerYear)
        /// </summary>
        private DataTable TourRhythmCollectionPerYearMappings { get; } = CreateTourRhythmCollectionPerYearMappingsTable();
        /// <summary>
        /// The list of tracking rows shown in the dialog, filled asynchronously when the form values are loaded
        /// </summary>
        private List<ScenarioGenerationTrackingRow> _trackingRows = new List<ScenarioGenerationTrackingRow>();
        /// <summary>
        /// The list of trackings that is selected by the user in the dialog
        /// </summary>
        private List<Tracking> _selectedTrackings = new List<Tracking>();

        /// <summary>
        /// Per-tag state edited through the bin property rows; keys always come from
        /// MetaTagsForBinProperties, so every dictionary has exactly those four tags. Validate and
        /// GenerateBinModelForTracking read only the tags whose selection state is true.
        /// </summary>
        private Dictionary<MetaTag, bool> MetaTagSelectionStates { get; } = MetaTagsForBinProperties.ToDictionary(metaTag => metaTag, _ => false);
        /// <summary>
        /// Volume per meta tag; the text box handler stores 0 for unparsable text, which Validate
        /// rejects for selected tags.
        /// </summary>
        private Dictionary<MetaTag, int> MetaTagVolumes { get; } = MetaTagsForBinProperties.ToDictionary(metaTag => metaTag, _ => 0);
        /// <summary>
        /// Bin type per meta tag; it stays null until a combo box selection is made, and a
        /// selection that is not a BinType also stores null.
        /// </summary>
        private Dictionary<MetaTag, BinType> MetaTagBinTypes { get; } = MetaTagsForBinProperties.ToDictionary(metaTag => metaTag, _ => (BinType)null);
        /// <summary>
        /// Collections per year per meta tag, passed unchanged into the bin properties of the
        /// generated model.
        /// </summary>
        private Dictionary<MetaTag, int> MetaTagCollectionsPerYear { get; } = MetaTagsForBinProperties.ToDictionary(metaTag => metaTag, _ => 0);
        /// <summary>
        /// Fixed weight per meta tag, used only when weighing slips are not used for the weight
        /// calculation.
        /// </summary>
        private Dictionary<MetaTag, double> MetaTagWeight { get; } = MetaTagsForBinProperties.ToDictionary(metaTag => metaTag, _ => 0d);

        /// <summary>
        /// The list of bin properties widgets, items are ordered by meta tag
        /// </summary>
        public List<(TextBox weightTextBox, TextBox volumeTextBox, TextBox collectionEventsTextBox, Button refreshWeightButton, CheckBox selectionCheckBox)> BinProperties = new List<(TextBox weightTextBox, TextBox volumeTextBox, TextBox collectionEventsTextBox, Button refreshWeightButton, CheckBox selectionCheckBox)>();


        //defaults - values for properties that are loaded asynchronously are already set by the initializers or already have values

        //searchRadius collection points
        /// <summary>
        /// The distance between two or more waypoints at which those will be viewed as one collectionpoint
        /// When the waypoint is closer to an old collectionpoint (the distance between both must be smaller than half this value) they will be assigned to the old collectionpoint
        /// </summary>
        private double _maxDistanceBetweenWaypointsForCollectionPoint = 20;

        //searchRadii for node creation
        /// <summary>
        /// The distance to search for an existing node
        /// </summary>
        private double _searchRadiusForExistingNodes = 10;
        /// <summary>
        /// The distance to search for an artificial node
        /// </summary>
        private double _searchRadiusForArtificialNodes = 50;
        /// <summary>
        /// The distance to search for existing nodes when an artificial node was used
        /// </summary>
        private double _searchRadiusForNeighboursOfArtificialNodes = 5;


        /// <summary>
        /// default constructor
        /// </summary>
        public ScenarioGenerationByTrackingsXUI()
        {
            // The order matters: InitializeDefaultValues must set the volumes before
            // InitializeBinPropertiesPanels copies the dictionaries into the new text boxes.
            // InitializeFormValues only starts a background task, so the tracking list and combo
            // boxes are filled later.
            InitializeComponent();
            InitializeFormValues();
            InitializeDefaultValues();
            InitializeBinPropertiesPanels();

            // Set the data source for the DataGrid
            dgTourRhythmCollectionPerYears.ItemsSource = TourRhythmCollectionPerYearMappings.DefaultView;
            
            // A change of the weighing slip option updates the weight inputs and the selectable trackings
            cbUseWeighingSlipsForWeightCalculation.Checked += (_, _) => UpdateWeightInputsEnabledState();
            // Each change of the weighing slip option runs both updates: weight inputs are locked
            // or unlocked and tracking selectability is recalculated.
            cbUseWeighingSlipsForWeightCalculation.Checked += (_, _) => ApplyTrackingSelectionRules();
            cbUseWeighingSlipsForWeightCalculation.Unchecked += (_, _) => UpdateWeightInputsEnabledState();
            cbUseWeighingSlipsForWeightCalculation.Unchecked += (_, _) => ApplyTrackingSelectionRules();
            // Applies the initial weighing slip state to the bin rows created above.
            UpdateWeightInputsEnabledState();

            //update view when tracking change
            Impl.Instance.Resources.GetILayer<Tracking>().ItemsChanged += (_) =>
            {
                // Rebuilds all tracking rows, so any selection the user made is replaced by each
                // tracking's IsActive flag.
                InitializeFormValues();
            };
        }

        /// <summary>
        /// Relative deviation of the simulated value from the real one in percent, rounded to two
        /// decimals; for example simulation 90 and real 120 give (90 - 120) / 120 * 100 = -25, so
        /// negative values mean the simulation is shorter.
        /// </summary>
        private double GetPotentialPercent(double simulation, double real)
        {
            return Math.Round((simulation - real) / real * 100, 2);
        }

        /// <summary>
        /// OK button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonOk_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // load required resources
            _selectedTrackings = GetSelectedTrackings();
            // Loaded once before the run and passed to every TrackingAnalysis in the simulation
            // loop.
            List<TourLocation> tourLocations = Impl.Instance.Resources.GetAll<TourLocation>();

            // report errors
            if (!ValidateAndReportToUser())
            {
                // Nothing has been created yet at this point, so returning leaves no partial
                // scenario.
                return;
            }

            // Validate has already ensured a fraction is selected.
            var selectedFraction = cmbFraction.SelectedItem as Fraction;

            //user interface
            statusBar.DisplayMessage("Fraktionen werden geprüft…");

            // Check Fractions of selected Trackings (show tours that differ)
            var trackingsWithDeviatingFractions = _selectedTrackings.Where(x => x.Tour?.FirstFraction != null && !FractionHelper.IsEqualOrInHierarchy(selectedFraction, x.Tour.FirstFraction)).ToList();
            // Trackings without a tour or without a first fraction count as matching and stay in
            // the run.
            if (trackingsWithDeviatingFractions.Any())
            {
                // Each affected tour name is listed once; answering yes continues without those
                // trackings.
                var messageBoxResult = MessageBox.Show("Folgende Touren haben abweichende Fraktionen:\r\n\r\n" + string.Join("\r\n", trackingsWithDeviatingFractions.Select(x => x.Tour).Distinct().Select(x => x.Name)) + "\r\n\r\nDie zugehörigen Aufzeichnungen werden bei der Erstellung der Abfuhrgebiete ignoriert.\r\n\r\nWollen Sie fortfahren?", "Fortfahren", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (messageBoxResult == MessageBoxResult.No)
                {
                    statusBar.Clear(0);
                    // Clears the status bar so no stale message remains after cancelling.
                    return;
                }
            }

            //user interface
            statusBar.DisplayMessage("Daten werden geladen…");

            //initialize scenario and cluster set
            Scenario scenario;
            // The road network is looked up by the name string selected in the combo box, because
            // that combo box holds names rather than network objects.
            scenario = new Scenario()
            {
                Name = textBoxScenarioName.Text,
                Network = Impl.Instance.Resources.GetRoadNetwork(cmbRoadNetwork.SelectedItem.ToStringIfNotNull())
            };
            // The cluster set references the scenario and is added to its Clusterings right below,
            // so both objects refer to each other.
            ClusterSet clusterSet;
            clusterSet = new ClusterSet()
            {
                Name = textBoxClusterSetName.Text,
                Scenario = scenario
            };

            //set parameters related to generation (node search/creation/neighbours/collectionPoint)
            scenario.Clusterings.Add(clusterSet);
            // Node search radii are read from the text boxes here; Validate has already checked
            // that all three parse as invariant-culture numbers.
            scenario.CreationParameters.SearchRadiusForExistingNodes = txtNodeSearchRadius.Text.ToDouble();
            scenario.CreationParameters.SearchRadiusForArtificialNodes = txtNodeCreationRadius.Text.ToDouble();
            scenario.CreationParameters.SearchRadiusForNeighboursOfArtificialNodes = txtNodeUsageRadius.Text.ToDouble();
            scenario.CreationParameters.UseDisabledArcs = cbUseDisabledArcs.IsChecked.GetValueOrDefault();
            scenario.CreationParameters.UseWeighingSlipsForWeightCalculation = cbUseWeighingSlipsForWeightCalculation.IsChecked.GetValueOrDefault();
            // Exactly one fraction and one collection point type are recorded as creation
            // parameters.
            scenario.CreationParameters.Fractions.Add(selectedFraction);
            scenario.CreationParameters.CollectionPointTypes.Add(cmbCollectionPointType.SelectedItem as CollectionPointType);

            //controller with the scenario
            var scenarioController = new ScenarioController(Impl.Instance.Resources, scenario);

            // Only the selected trackings without deviating fractions are processed
            var remainingSelectedTrackings = _selectedTrackings.Except(trackingsWithDeviatingFractions).ToList();
            // Trackings are processed one at a time; an error in one tracking is shown and the
            // loop continues with the next.
            for (int trackingIndex = 0; trackingIndex < remainingSelectedTrackings.Count; trackingIndex++)
            {
                var selectedTracking = remainingSelectedTrackings[trackingIndex];
                // Exceptions from model generation, including the ValidationException for an
                // unusable weighing slip weight, are caught per tracking so the remaining
                // trackings still run.
                try
                {
                    //user interface - update progress
                    List<CollectionPoint> neueSammelstellen = GenerateBinModelForTracking(selectedTracking);
                    statusBar.DisplayMessageAndProgress($"Aufzeichnung „{selectedTracking.Name}“: Tourzuordnungen hinterlegen…", trackingIndex, remainingSelectedTrackings.Count);
                    // Every collection point generated from this tracking is linked to the
                    // tracking's tour.
                    foreach (CollectionPoint sammelstelle in neueSammelstellen)
                    {
                        //implicit set adds the tour to the tour list of the collectionpoint
                        sammelstelle.AddTour(selectedTracking.Tour);
                    }

                    //user interface - update progress
                    statusBar.DisplayMessageAndProgress($"Aufzeichnung „{selectedTracking.Name}“: Abholpunkte berechnen…", trackingIndex, remainingSelectedTrackings.Count);

                    //calculate suitable nodes
                    ScenarioHelper.CalculatePickupPoints(scenarioController, neueSammelstellen, cbSearchNodes.IsChecked.GetValueOrDefault(), cbCreateNodes.IsChecked.GetValueOrDefault());
                }
                catch (Exception ex)
                {
                    // Validate rejected trackings without a tour, so Tour is not null here.
                    MessageBox.Show(ex.Message, "Fehler für Aufzeichnungen der Tour „" + selectedTracking.Tour.Name + "“");
                }
            }

            //user interface - update progress
            statusBar.DisplayMessageAndProgress($"Berechnung der Abholpunkte abgeschlossen…", 100);

            // Creates a dictionary containing tours and there associated vehicles
            // This dictionary will be needed when creating cluster models
            var clusterVehiclesTours = remainingSelectedTrackings.ToDictionary(tracking => tracking.Tour, tracking => tracking.Vehicle);

            //generate clusters
            //controller with the cluster set
            var clusteringController = new ClusteringController(Impl.Instance.Resources, Dispatcher) { Scenario = scenario, Clustering = clusterSet };
            // A failure while creating clusters is shown, and the method still continues with
            // whatever clusters exist and saves the scenario.
            try
            {
                statusBar.DisplayMessage("Abfuhrgebiete erstellen…");
                // Clusters are built from the collection points of the scenario for the selected
                // fraction, using each tour's vehicle from the dictionary above.
                ScenarioHelper.GenerateClustersForCollectionPoints(clusteringController, selectedFraction, null, clusterVehiclesTours, WeightCalculationType.Behältergewicht1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler beim Erstellen der Abfuhrgebiete");
            }

            //execute simulation for all clusters
            for (int clusterIndex = 0; clusterIndex < clusteringController.Clustering.Clusters.Count; clusterIndex++)
            {
                // Each cluster is simulated separately; a failure is shown and its message is
                // written into that cluster's comment instead of the result.
                var cluster = clusteringController.Clustering.Clusters[clusterIndex];
                try
                {
                    //user interface - update progress
                    statusBar.DisplayMessageAndProgress($"Abfuhrgebiet „{cluster.Name}“: Simulation durchführen…", clusterIndex, clusteringController.Clustering.Clusters.Count);

                    // Matches the cluster to its tracking by tour name; First throws when no
                    // selected tracking has that tour name, which ends up in the catch below.
                    var tracking = _selectedTrackings.First(t => t.Tour.Name == cluster.Tour.Name);

                    //tracking analysis
                    var trackingAnalysis = new TrackingAnalysis(tracking, tourLocations, new List<EnergyConsumption>());
                    // The recorded tracking is analysed to get the real distance and duration the
                    // simulation is compared against.
                    trackingAnalysis.Execute(false);

                    //cluster analysis with simulation
                    ClusterRouteSimulationResult clusterResult = ScenarioHelper.AnalyseClusterWithSimulation(cluster);

                    //user interface - update progress
                    double potentialStrecke = GetPotentialPercent(clusterResult.Result.Distances.Total, trackingAnalysis.Result.Distances.Total);
                    // Both potentials compare totals of the simulated cluster route with the
                    // recorded tracking, so negative values mean the simulation is shorter or
                    // faster.
                    double potentialZeit = GetPotentialPercent(clusterResult.Result.Durations.Total, trackingAnalysis.Result.Durations.Total);
                    // The comment holds tracking name, distance and duration potential in percent
                    // and the number of simulated collection events.
                    cluster.Comment = new StringBuilder($"{tracking.Name} | Strecke: {potentialStrecke}% | Dauer: {potentialZeit}% | Behälter: {clusterResult.Result.NrOfCollectionEvents}").ToString();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Fehler beim Durchführen der Simulation für das Abfuhrgebiet " + cluster.Name);
                    // The error message replaces the comment so the failed cluster can be
                    // identified later.
                    cluster.Comment = ex.Message;
                }
            }

            //user interface - update progress
            statusBar.DisplayMessageAndProgress($"Simulation der Abfuhrgebiete abgeschlossen…", 100);

            // resources
            Impl.Instance.Resources.Add(clusteringController.Clustering.Scenario);
            // Scenario and clustering are added only at the end; the collection points were
            // already added to the resources during generation.
            Impl.Instance.Resources.Add(clusteringController.Clustering);

            //user interface
            statusBar.DisplayMessage("Generierung abgeschlossen…");

            // successfully done
            MessageBox.Show($"Das Planungsprojekt „{textBoxScenarioName.Text} / {textBoxClusterSetName.Text}“ wurde erfolgreich generiert.", "Generierung abgeschlossen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Selects only rows that are currently selectable, so trackings excluded by the weighing
        /// slip rule stay unselected.
        /// </summary>
        private void buttonSelectAllTrackings_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            foreach (var trackingRow in _trackingRows.Where(r => r.IsSelectable))
            {
                trackingRow.IsSelected = true;
            }
            // Refreshes the list so the changed selection flags appear.
            listTrackings.Items.Refresh();
        }

        /// <summary>
        /// Clears the selection of all rows, including those that are not selectable.
        /// </summary>
        private void buttonSelectNoTrackings_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            foreach (var trackingRow in _trackingRows)
            {
                trackingRow.IsSelected = false;
            }
            listTrackings.Items.Refresh();
        }

        /// <summary>
        /// A row counts only when it is both selected and selectable.
        /// </summary>
        private List<Tracking> GetSelectedTrackings() => _trackingRows
            .Where(r => r.IsSelected && r.IsSelectable)
            .Select(r => r.Tracking)
            .ToList();

        /// <summary>
        /// Sorts the tracking list ascending by tracking name in its default collection view.
        /// </summary>
        private void ApplyDefaultTrackingSort()
        {
            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(listTrackings.ItemsSource);
            // No items source has been set yet, so there is nothing to sort.
            if (view == null)
                return;
            // Deferring the refresh makes the clear and add of the sort description cause a single
            // refresh.
            using (view.DeferRefresh())
            {
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new SortDescription(
                    nameof(ScenarioGenerationTrackingRow.TrackingName),
                    ListSortDirection.Ascending));
            }
        }

        /// <summary>
        /// Loads all trackings on a worker thread and then switches back to the dispatcher thread,
        /// because the list and combo boxes may only be changed there.
        /// </summary>
        private void InitializeFormValues()
        {
            Task.Run(() =>
            {
                List<Tracking> trackings = Impl.Instance.Resources.GetAll<Tracking>().ToList();
                List<ScenarioGenerationTrackingRow> rows = trackings
                    .Select(t => new ScenarioGenerationTrackingRow(t) { IsSelected = t.IsActive })
                    .ToList();
                // Dispatcher.Invoke blocks the worker until the UI update has run; the new row
                // list replaces the old one completely.
                this.Dispatcher.Invoke(() =>
                {
                    _trackingRows = rows;
                    listTrackings.ItemsSource = _trackingRows;
                    ApplyDefaultTrackingSort();
                    // Selection rules are applied after the sort so rows without a first fraction
                    // weight are deselected when weighing slips are already on.
                    ApplyTrackingSelectionRules();
                    cmbRoadNetwork.ItemsSource = Impl.Instance.Resources.GetAllNames<RoadNetwork>();
                    cmbCollectionPointType.ItemsSource = Impl.Instance.Resources.GetAll<CollectionPointType>();
                    // Only fractions without child fractions can be selected.
                    cmbFraction.ItemsSource = Impl.Instance.Resources
                        .GetAll<Fraction>()
                        .Where(fraction => !FractionHelper.GetChildFractions(fraction).Any());
                });
            });
        }

        /// <summary>
        /// Writes the default radii with invariant culture so Validate, which parses with invariant
        /// culture, reads them back.
        /// </summary>
        private void InitializeDefaultValues()
        {
            txtNodeSearchRadius.Text = _searchRadiusForExistingNodes.ToString(CultureInfo.InvariantCulture);
            txtNodeCreationRadius.Text = _searchRadiusForArtificialNodes.ToString(CultureInfo.InvariantCulture);
            txtNodeUsageRadius.Text = _searchRadiusForNeighboursOfArtificialNodes.ToString(CultureInfo.InvariantCulture);

            textBoxSearchRadiusCollectionPoints.Text = _maxDistanceBetweenWaypointsForCollectionPoint.ToString(CultureInfo.InvariantCulture);

            // Default volumes per meta tag
            MetaTagVolumes[MetaTag.BAG_COUNT] = 110;
            // These volumes reach the bin rows because InitializeBinPropertiesPanels runs after
            // this method in the constructor.
            MetaTagVolumes[MetaTag.TWO_WHEEL_COUNT] = 240;
            MetaTagVolumes[MetaTag.FOUR_WHEEL_COUNT] = 1100;
            MetaTagVolumes[MetaTag.BIG_CONTAINER_COUNT] = 5000;
        }

        /// <summary>
        /// Event handler for when the selected fraction in the combo box changes.
        /// Uses the volume and fraction of the BinProperties to set the weight of their respective empty weight inputs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbFraction_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Fills the weight of each row whose checkbox is not unchecked, but only while its
            // weight box is empty; the boxes start with the text of weight 0, so this happens only
            // after the user has cleared a box.
            foreach (var binProperty in BinProperties)
            {
                var weightTextBox = binProperty.weightTextBox;
                var volumeTextBox = binProperty.volumeTextBox;
                // Only change the text of the weightTextBox if it is not overwritten by the user
                if (binProperty.selectionCheckBox.IsChecked != false && string.IsNullOrEmpty(weightTextBox.Text))
                {
                    weightTextBox.Text = GetStaticalWeightForFractionAndVolume(volumeTextBox.Text)?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                }
            }
        }

        // Fills the static BinProperties Grid with its contents and updates the "BinProperties" object
        private void InitializeBinPropertiesPanels()
        {
            // Clearing the grid rows, children and the widget list first lets the rows be rebuilt
            // without duplicates.
            binPropertiesGrid.Children.Clear();
            binPropertiesGrid.RowDefinitions.Clear();
            BinProperties.Clear();

            foreach (var metaTag in MetaTagsForBinProperties)
            {
                // Create a new row definition for each parameter
                binPropertiesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(27) });
                // The row index is the index of the row definition just added, so each meta tag
                // gets its own grid row in array order.
                int rowIndex = binPropertiesGrid.RowDefinitions.Count - 1;

                // Create and configure the checkbox
                var checkBox = new CheckBox()
                {
                    Content = metaTag.GetDescription() ?? "",
                    IsChecked = MetaTagSelectionStates[metaTag],
                };

                // Set the row and column for the checkbox
                Grid.SetRow(checkBox, rowIndex);
                Grid.SetColumn(checkBox, 0);
                // The checkbox starts from the stored selection state, which is false for every
                // tag, so all inputs of a new row start disabled.
                binPropertiesGrid.Children.Add(checkBox);

                // Create and configure the textbox
                var volumeTextBox = new TextBox
                {
                    Text = MetaTagVolumes.TryGetValue(metaTag, out var intValue) ? intValue.ToString() : string.Empty,
                    IsEnabled = (bool)checkBox.IsChecked
                };

                // Set the row and column for the textbox
                Grid.SetRow(volumeTextBox, rowIndex);
                Grid.SetColumn(volumeTextBox, 1);
                binPropertiesGrid.Children.Add(volumeTextBox);

                // Create and configure the combobox
                var binTypeList = Impl.Instance.Resources.GetAllWithEmpty<BinType>();
                // The bin type list is fetched separately for each row and bound as that combo
                // box's item source.
                var binTypeComboBox = new ComboBox
                {
                    ItemsSource = binTypeList,
                    IsEnabled = (bool)checkBox.IsChecked,
                };

                // Set the row and column for the combobox
                Grid.SetRow(binTypeComboBox, rowIndex);
                Grid.SetColumn(binTypeComboBox, 2);
                binPropertiesGrid.Children.Add(binTypeComboBox);

                // Collections per year start from the dictionary value, which is 0 at
                // construction.
                var collectionEventTextBox = new TextBox
                {
                    Text = (MetaTagCollectionsPerYear[metaTag]).ToString(),
                    IsEnabled = (bool)checkBox.IsChecked
                };

                // Set the row and column for the textbox
                Grid.SetRow(collectionEventTextBox, rowIndex);
                Grid.SetColumn(collectionEventTextBox, 3);
                binPropertiesGrid.Children.Add(collectionEventTextBox);

                // Weight text is written with invariant culture to match the parsing in the
                // TextChanged handler.
                var weightTextBox = new TextBox
                {
                    Text = MetaTagWeight[metaTag].ToString(CultureInfo.InvariantCulture),
                    IsEnabled = (bool)checkBox.IsChecked
                };
                // Set the row and column for the textbox
                Grid.SetRow(weightTextBox, rowIndex);
                Grid.SetColumn(weightTextBox, 4);
                binPropertiesGrid.Children.Add(weightTextBox);

                // The refresh button sits in its own column and copies the fraction and volume
                // based weight into its row's weight box.
                var refreshWeightButton = new Button
                {
                    Content = new Image { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/awm;component/icons/streamline-icon-button-refresh-arrow@20x20.png")), Width = 15, Height = 15 },
                    IsEnabled = (bool)checkBox.IsChecked,
                    Width = 20,
                    Height = 20,
                    Margin = new Thickness(-20, 6, 0, 0),
                    ToolTip = "Gewicht aus Behältereigenschaften übernehmen"
                };
                // Set the row and column for the refreshWeight button
                Grid.SetRow(refreshWeightButton, rowIndex);
                Grid.SetColumn(refreshWeightButton, 5);
                binPropertiesGrid.Children.Add(refreshWeightButton);

                // Register event handlers
                checkBox.Checked += (_, _) =>
                {
                    // Checking a tag marks it selected and enables all inputs of its row.
                    MetaTagSelectionStates[metaTag] = true;
                    volumeTextBox.IsEnabled = true;
                    binTypeComboBox.IsEnabled = true;
                    collectionEventTextBox.IsEnabled = true;
                    weightTextBox.IsEnabled = true;
                    // An empty weight box is filled from the bin values of the selected fraction
                    // and volume; when none match, it stays empty.
                    if (string.IsNullOrEmpty(weightTextBox.Text))
                    {
                        weightTextBox.Text = GetStaticalWeightForFractionAndVolume(volumeTextBox.Text)?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                    }
                    refreshWeightButton.IsEnabled = true;
                    // Runs last so weight box and refresh button are disabled again when weighing
                    // slips are on.
                    UpdateWeightInputsEnabledState();
                };

                checkBox.Unchecked += (_, _) =>
                {
                    // Unchecking keeps the entered values but excludes the tag from validation and
                    // generation.
                    MetaTagSelectionStates[metaTag] = false;
                    volumeTextBox.IsEnabled = false;
                    binTypeComboBox.IsEnabled = false;
                    collectionEventTextBox.IsEnabled = false;
                    weightTextBox.IsEnabled = false;
                    refreshWeightButton.IsEnabled = false;
                    UpdateWeightInputsEnabledState();
                };

                // Every edit is mirrored into MetaTagVolumes; text that is not an integer stores
                // 0.
                volumeTextBox.TextChanged += (_, _) =>
                {
                    if (int.TryParse(volumeTextBox.Text, out var volume))
                    {
                        MetaTagVolumes[metaTag] = volume;
                    }
                    else
                    {
                        MetaTagVolumes[metaTag] = 0;
                    }
                };

                // Selecting the empty entry or any item that is not a BinType stores null.
                binTypeComboBox.SelectionChanged += (_, _) => MetaTagBinTypes[metaTag] = (binTypeComboBox.SelectedItem as BinType);

                // An empty box stores 0, while text that does not parse as an integer leaves the
                // previous value unchanged.
                collectionEventTextBox.TextChanged += (_, _) =>
                {
                    if (collectionEventTextBox.Text.Length == 0)
                    {
                        MetaTagCollectionsPerYear[metaTag] = 0;
                    }
                    else if (int.TryParse(collectionEventTextBox.Text, out var newValue))
                    {
                        MetaTagCollectionsPerYear[metaTag] = newValue;
                    }
                };

                weightTextBox.TextChanged += (_, _) =>
                {
                    if (weightTextBox.Text.Length == 0)
                        MetaTagWeight[metaTag] = 0;
                    else
                        MetaTagWeight[metaTag] = weightTextBox.Text.ToDouble(-1);
                };

                // Without a selected fraction the button does nothing.
                refreshWeightButton.Click += (_, _) =>
                {
                    try
                    {
                        if (cmbFraction.SelectedItem == null)
                            return;

                        // Find the corresponding weightTextBox and update its content                        
                        foreach (var tuple in BinProperties)
                        {
                            var rowWeightTextBox = tuple.weightTextBox;
                            var rowVolumeTextBox = tuple.volumeTextBox;
                            var rowRefreshWeightButton = tuple.refreshWeightButton;
                            // The clicked button is matched by reference to find its own row among
                            // all bin property rows.
                            if (refreshWeightButton == rowRefreshWeightButton)
                            {
                                rowWeightTextBox.Text = GetStaticalWeightForFractionAndVolume(rowVolumeTextBox.Text)?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors while refreshing are shown in an exception dialog instead of
                        // leaving the handler.
                        ExceptionXUI.Show("Fehler beim Aktualisieren des Behältergewichtes", ex);
                    }
                };

                // The tuple order must match the field declaration: weight, volume, collection
                // events, refresh button, selection checkbox.
                BinProperties.Add(new(weightTextBox, volumeTextBox, collectionEventTextBox, refreshWeightButton, checkBox));

                // Runs once per created row so rows added so far follow the weighing slip option.
                UpdateWeightInputsEnabledState();
            }
        }

        /// <summary>
        /// Returns the weight of a bin based on its fraction and volume.
        /// The weight is defined per Fraction by BinValues with no city.
        /// </summary>
        /// <param name="volumeText"></param>
        /// <returns></returns>
        private double? GetStaticalWeightForFractionAndVolume(string volumeText)
        {
            // Looks for bin values with the parsed volume, the selected fraction (compared by
            // reference) and no city; the first match supplies the weight, otherwise null is
            // returned.
            return Impl.Instance.Resources.GetAll<BinValues>(bv =>
                {
                    // Volume text is parsed with the current culture for every candidate; text
                    // that does not parse gives volume 0.
                    double.TryParse(volumeText, out var volume);
                    return bv.Volume == volume && (object)bv.Fraction == cmbFraction.SelectedItem && string.IsNullOrEmpty(bv.City);
                })
                .FirstOrDefault()?.Weight;
        }

        /// <summary>
        /// Enables or disables the weight input (inderectly the refreshWeight button) fields based on the checkbox state.
        /// </summary>
        private void UpdateWeightInputsEnabledState()
        {
            // A weight box is editable only when its tag is selected and weighing slips are off,
            // because with weighing slips on the weight is derived from the tracking.
            var weighingSlipsEnabled = cbUseWeighingSlipsForWeightCalculation.IsChecked.GetValueOrDefault();
            foreach (var binProperty in BinProperties)
            {
                var weightTextBox = binProperty.weightTextBox;
                var refreshWeightButton = binProperty.refreshWeightButton;
                var selectionCheckBox = binProperty.selectionCheckBox;
                var isWeightInputEnabled = selectionCheckBox.IsChecked.GetValueOrDefault() && !weighingSlipsEnabled;
                weightTextBox.IsEnabled = isWeightInputEnabled;
                // Read-only is set together with disabled so a locked box cannot be edited either
                // way.
                weightTextBox.IsReadOnly = !isWeightInputEnabled;
                refreshWeightButton.IsEnabled = isWeightInputEnabled;
            }
        }

        /// <summary>
        /// With weighing slips on, only trackings that have a first fraction weight can be selected
        /// and all others are deselected; switching weighing slips off makes every row selectable
        /// again without restoring earlier selections.
        /// </summary>
        private void ApplyTrackingSelectionRules()
        {
            var weighingSlipsEnabled = cbUseWeighingSlipsForWeightCalculation.IsChecked.GetValueOrDefault();
            foreach (var row in _trackingRows)
            {
                row.IsSelectable = !weighingSlipsEnabled || row.HasFirstFractionWeight;
                if (!row.IsSelectable)
                {
                    row.IsSelected = false;
                }
            }
            listTrackings.Items.Refresh();
        }

        /// <summary>
        /// Collects every input error instead of stopping at the first. As a side effect the
        /// successful TryParse calls overwrite the radius fields, which GenerateBinModelForTracking
        /// later reads.
        /// </summary>
        private List<string> Validate()
        {
            List<string> errors = new List<string>();

            // Basic Parameters - Name
            if (string.IsNullOrWhiteSpace(textBoxScenarioName.Text))
            {
                errors.Add("Name des Planungsprojektes ungültig");
            }

            // Name is unique
            if (Impl.Instance.Resources.GetAllNames<Scenario>(true).Any(scenarioName => scenarioName == textBoxScenarioName.Text))
            {
                // Compares the entered name exactly against the names of all existing scenarios.
                errors.Add("Es existiert bereits ein Planungsprojekt mit diesem Namen");
            }

            // Basic parameters - ClusterSet name
            if (string.IsNullOrWhiteSpace(textBoxClusterSetName.Text))
            {
                errors.Add("Name der Planungsvariante ungültig");
            }

            // Basic parameters - Network
            if (cmbRoadNetwork.SelectedItem == null)
            {
                errors.Add("Streckennetz erforderlich");
            }

            // Basic parameters - Fraction
            if (cmbFraction.SelectedItem == null)
            {
                errors.Add("Fraktion erforderlich");
            }

            // Basic parameters - CollectionPointType
            if (cmbCollectionPointType.SelectedItem == null)
            {
                errors.Add("Sammelstellentyp erforderlich");
            }

            // Tracking parameters - Volume
            foreach (var item in MetaTagVolumes)
            {
                // Volumes are checked only for selected tags; zero and negative values are errors.
                if (MetaTagSelectionStates[item.Key])
                {
                    if (item.Value <= 0)
                    {
                        errors.Add($"Volumen für den Meta-Tag „{item.Key.GetDescription()}“ ungültig");
                    }
                }
            }

            // Tracking parameters - Weight
            foreach (var item in MetaTagWeight)
            {
                if (MetaTagSelectionStates[item.Key])
                {
                    // A weight of 0 passes, only negative weights are errors.
                    if (item.Value < 0)
                    {
                        errors.Add($"Gewicht für den Meta-Tag „{item.Key.GetDescription()}“ ungültig");
                    }
                }
            }

            // Tracking parameters - Enabled Meta-Tag
            if (MetaTagSelectionStates.All(x => x.Value == false))
            {
                // At least one meta tag must be selected, or no waypoint would turn into a bin.
                errors.Add("Es muss mindestens ein Meta-Tag für die Umwandlung in Behälter ausgewählt werden");
            }

            // CollectionPoint search radius
            if (!double.TryParse(textBoxSearchRadiusCollectionPoints.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out _maxDistanceBetweenWaypointsForCollectionPoint))
            {
                // The parsed value is written straight into the collection point radius field.
                errors.Add("Suchradius für Sammelstellen erforderlich");
            }

            // Node search parameters
            if (
                !double.TryParse(txtNodeSearchRadius.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out _searchRadiusForExistingNodes) ||
                !double.TryParse(txtNodeCreationRadius.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out _searchRadiusForArtificialNodes) ||
                !double.TryParse(txtNodeUsageRadius.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out _searchRadiusForNeighboursOfArtificialNodes))
            {
                // The three parses are chained with ||, so after the first failure the remaining
                // fields keep their earlier values.
                errors.Add("Parameter für die Abholpunktberechnung unvollständig");
            }

            // Recordings - Tours set?                       
            var selectedTrackings = GetSelectedTrackings();
            // Trackings without a tour are reported because they cannot be assigned to clusters.
            var trackingsWithoutTours = selectedTrackings.Where(t => t.Tour == null).ToList();
            if (trackingsWithoutTours.Any())
            {
                errors.Add("\r\nBei folgenden Aufzeichnungen ist keine Tour hinterlegt:\r\n" + string.Join("\r\n", trackingsWithoutTours.Select(t => t.Name)) + "\r\nDiese können für die Generierung der Abfuhrgebiete nicht verwendet werden.");
            }

            // Recordings - Tour collision?           
            var toursWithMoreThanOneTracking = selectedTrackings
                .Except(trackingsWithoutTours)
                .Where(t1 => (selectedTrackings.Any(t2 => t1 != t2 && t1.Tour == t2.Tour)))
                .Select(t => t.Tour)
                .ToList();
            // Each tracking sharing its tour with another selected tracking contributes that tour,
            // so tour names are made distinct before listing.
            if (toursWithMoreThanOneTracking.Any())
            {
                errors.Add("\r\nEs ist nur eine Aufzeichnung pro Tour zulässig.\r\n" +
                    "Für folgende Touren wurden mehrere Aufzeichnungen ausgewählt: \r\n" + string.Join("\r\n", toursWithMoreThanOneTracking.Select(t => t.Name).Distinct()));
            }

            // An empty list means the inputs are valid.
            return errors;
        }

        /// <summary>
        /// Both columns are strings so the grid accepts free text; parsing happens in
        /// GetTourRhythmCollectionPerYearsMapping.
        /// </summary>
        private static DataTable CreateTourRhythmCollectionPerYearMappingsTable() => new DataTable()
        {
            Columns = {
                {"Rhythms", typeof(string)},
                {"CollectionsPerYear", typeof(string)}
            }
        };

        /// <summary>
        /// Calculates the CollectionsPerYear based on the content of the List "TourRhythmCollectionPerYearMappings".
        /// </summary>
        /// <returns></returns>
        private Dictionary<int, int> GetTourRhythmCollectionPerYearsMapping()
        {
            // Turns the grid into a rhythm to collections-per-year map; for example a row with
            // rhythms "1, 2" and collections "26" gives 1 to 26 and 2 to 26.
            var rhythmToCollectionsPerYear = new Dictionary<int, int>();
            foreach (DataRow row in TourRhythmCollectionPerYearMappings.Rows)
            {
                string rhythms = row["Rhythms"]?.ToString();
                string collectionsPerYearStr = row["CollectionsPerYear"]?.ToString();

                // A row is skipped when either cell is empty or the collections value is not a
                // positive integer.
                if (!string.IsNullOrWhiteSpace(rhythms) &&
                    !string.IsNullOrWhiteSpace(collectionsPerYearStr) &&
                    int.TryParse(collectionsPerYearStr.Trim(), out int collectionsPerYear) &&
                    collectionsPerYear > 0)
                {
                    // Rhythms are comma separated; entries that are not integers are skipped one
                    // by one.
                    var rhythmList = rhythms.Split(',');
                    foreach (var rhythmStr in rhythmList)
                    {
                        if (int.TryParse(rhythmStr.Trim(), out int rhythmValue))
                        {
                            // A rhythm listed in several rows keeps the value of the last row.
                            rhythmToCollectionsPerYear[rhythmValue] = collectionsPerYear;
                        }
                    }
                }
            }
            return rhythmToCollectionsPerYear;
        }

        /// <summary>
        /// Checks the user-entered values for plausibility.
        /// </summary>
        /// <returns>False, if a value could not be successfully validated</returns>
        private bool ValidateAndReportToUser()
        {
            // validation
            var errors = Validate();
            // All errors are shown together in one message box, one per line.
            if (errors.Count > 0)
            {
                MessageBox.Show("Bitte korrigieren Sie die folgenden Eingaben:\n\n" + string.Join("\n", errors), "Planungsprojekt kann nicht generiert werden", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fixed order of the meta tags that can become bins; it defines the dictionary keys and
        /// the row order in the bin properties grid.
        /// </summary>
        private static readonly MetaTag[] MetaTagsForBinProperties = new[]
        {
            MetaTag.BAG_COUNT,
            MetaTag.TWO_WHEEL_COUNT,
            MetaTag.FOUR_WHEEL_COUNT,
            MetaTag.BIG_CONTAINER_COUNT,
        };

        /// <summary>
        /// Erstellt die ein Behältermodell für ein TourTracking anhand der aktuellen Einstellungen des Dialogs
        /// </summary>
        /// <param name="tracking"></param>
        private List<CollectionPoint> GenerateBinModelForTracking(Tracking tracking)
        {
            // The tour must be set; Validate guarantees that for every selected tracking.
            var tour = tracking.Tour;
            var rhythmCollectionsPerYear = GetTourRhythmCollectionPerYearsMapping();
            // Takes the first rhythm of the tour that appears in the grid mapping; for example
            // rhythms "3, 5" with mapping 5 to 52 give 52. With no match the result is 0 and the
            // tour's own TripsPerYear is used instead.
            var collectionsPerYear = (tour.Rhythms ?? String.Empty)
                .Split(',')
                .Select(x => x.Trim())
                .Where(x => int.TryParse(x, out var _))
                .Select(int.Parse)
                .Where(rhythmCollectionsPerYear.ContainsKey)
                .Select(r => rhythmCollectionsPerYear[r])
                .FirstOrDefault();

            //user interface
            statusBar.DisplayMessage($"Aufzeichnung „{tracking.Name}“: Wegpunkte filtern…");
            //filter waypoints to create the right bin models
            var selectedMetaTags = MetaTagSelectionStates
                .Where(metaTagSelectionState => metaTagSelectionState.Value)
                .Select(metaTagSelectionState => metaTagSelectionState.Key)
                .ToList();
            // Only waypoints whose meta tag is selected become bin input, each reduced to
            // position, meta tag and meta value.
            var waypointsForBins = tracking
                .Where(waypoint => selectedMetaTags.Contains(waypoint.MetaTag))
                .Select(waypoint => (waypoint.Position, waypoint.MetaTag, waypoint.MetaValue))
                .ToList();

            // Stays 0 unless weighing slips are used.
            double averageWeightPerLiter = 0;
            if (cbUseWeighingSlipsForWeightCalculation.IsChecked.GetValueOrDefault())
            {
                // Calculate the total volume using the bin values of the filtered waypoints
                var totalVolume = waypointsForBins.Sum(point => BinModelGenerator.GetBinCount(point.MetaValue) * MetaTagVolumes[point.MetaTag]);
                if (totalVolume > 0)
                {
                    // Spreads the tracking's first fraction weight over the total volume; for
                    // example two waypoints with a bin count of 2 and 240 volume give 960, and a
                    // weight of 480 gives 0.5 per volume unit.
                    averageWeightPerLiter = tracking.FirstFractionWeight / totalVolume;
                }
                if (averageWeightPerLiter <= 0)
                {
                    // Without a positive weight per volume no bin weight can be derived; the
                    // exception ends this tracking before any collection point is added.
                    throw new ValidationException("Für die Gewichtsberechnung über Wiegescheine konnte kein gültiges Gewicht pro Volumen ermittelt werden.");
                }
            }

            //bin model for tracking
            var binProperties = selectedMetaTags.ToDictionary(
                metaTag => metaTag,
                metaTag => (
                    MetaTagVolumes[metaTag],
                    MetaTagBinTypes[metaTag],
                    MetaTagCollectionsPerYear[metaTag],
                    new Func<double>(() =>
                    {
                        // The weight is a delegate that reads the checkbox when the generator
                        // calls it; with weighing slips a 240 volume bin at 0.5 per unit gets 120,
                        // rounded to three decimals.
                        if (cbUseWeighingSlipsForWeightCalculation.IsChecked.GetValueOrDefault())
                        {
                            return Math.Round((averageWeightPerLiter * MetaTagVolumes[metaTag]), 3);
                        }
                        return MetaTagWeight[metaTag];
                    }))
            );
            //parameters
            var parameters = new BinModelGenerationParameters
            {
                BinProperties = binProperties,
                Fraction = (Fraction)cmbFraction.SelectedItem,
                CollectionsPerYear = (collectionsPerYear > 0) ? collectionsPerYear : tour.TripsPerYear,
                CollectionPointType = cmbCollectionPointType.SelectedItem as CollectionPointType,
                ScenarioName = textBoxScenarioName.Text,
            };

            //generator
            statusBar.DisplayMessage($"Aufzeichnung „{tracking.Name}“: Behältermodell erzeugen…");
            // Groups the waypoints into collection points using the collection point radius set by
            // Validate.
            var neueSammelstellen = new BinModelGenerator().Generate(waypointsForBins, parameters, _maxDistanceBetweenWaypointsForCollectionPoint);
            // The new collection points are added to the resources right away, before pickup
            // points and clusters are calculated.
            Impl.Instance.Resources.AddMany(neueSammelstellen);

            //user interface
            statusBar.DisplayMessage($"Aufzeichnung „{tracking.Name}“: {neueSammelstellen.Count} Sammelstellen erzeugt.");

            return neueSammelstellen;
        }
    }
}
