/*
 * Checks a tour plan (a cluster set) against its scenario and lets the user repair both the tours
 * and the scenario's links between collection points and network pickup nodes. The constructor
 * builds a scenario controller and a clustering controller on the cluster set's scenario.
 * Window_Loaded filters collection points on a worker thread, and the controller's
 * FilteredCollectionPointsChanged event then leads to UpdateAll. UpdateAll snapshots the filtered
 * points into filteredCollectionPoints and computes why the scenario is incomplete, then on the UI
 * thread rebuilds the link list and starts UpdateCoverage, which fills the coverage grids from a
 * second worker thread. Selecting a row fills the assignments grid and detail panel and updates
 * map highlights, while toolbar and menu handlers edit tours, links or points and open map tools
 * owned by this window; the snapshot and FilterRegion are the state most methods share.
 */
using Esri.ArcGISRuntime.Geometry;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using zalnetec.awm.ArcGis;
using zalnetec.awm.ArcGis.MapTools.Geographic.Regions;
using zalnetec.awm.ArcGis.MapTools.Planning.Scenarios;
using zalnetec.awm.ArcGis.MapTools.Waste.CollectionPoints;
using zalnetec.awm.Configuration;
using zalnetec.awm.Data;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps;
using zalnetec.awm.Planning.Clustering.Coverage;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.RuleEngine;
using zalnetec.awm.RuleEngine.Container;
using zalnetec.awm.RuleEngine.Models;
using zalnetec.awm.RuleEngine.Prioritization;
using zalnetec.awm.Transport;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionPoints.Filter;
using zalnetec.awm.Waste.CollectionVats;
using log4net;
using Microsoft.Windows.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using MessageBox = System.Windows.MessageBox;

namespace zalnetec.awm.Planning.Clustering
{
    /// <summary>
    ///     Interaktionslogik für ClusteringCoverageXUI.xaml
    /// </summary>
    public partial class ClusteringCoverageXUI : Window
    {
        /// <summary>
        /// Works on the scenario of the cluster set passed to the constructor. Its
        /// FilteredCollectionPoints feed every refresh, and its FilteredCollectionPointsChanged
        /// event is detached and re-attached around the calculation and creation-parameter dialogs,
        /// so changes made there do not cause one refresh per change.
        /// </summary>
        private readonly ScenarioController scenarioController;

        /// <summary>
        /// Shares the same Scenario object as scenarioController, assigned in the constructor. In
        /// this window it is read for that scenario in buttonRemoveLinks_MouseUp and for its
        /// Clustering's tours in menuItemRemoveFromAllTours_Click.
        /// </summary>
        private readonly ClusteringController clusteringController;

        /// <summary>
        /// Snapshot of the controller's filtered points, replaced by each UpdateAll on a worker
        /// thread. It stays null until the first UpdateAll has run. Until then
        /// UpdateScenarioLinkList shows an empty grid, and the map tools and dialogs that take it
        /// as candidates receive null.
        /// </summary>
        private List<CollectionPoint> filteredCollectionPoints;

        /// <summary>
        /// The tours being checked. Every assignment lookup scans all of its Clusters, and its
        /// layer is redrawn after edits that change points or links.
        /// </summary>
        private readonly ClusterSet clusterSet;

        /// <summary>
        /// Hosts the map tools this window activates with itself as owner. Window_Closed
        /// deactivates them through the same owner, and the map jumps to a selected point through
        /// it when follow-on-map is checked.
        /// </summary>
        private readonly IMapHost mapHost;

        /// <summary>
        /// Holds the result of the last coverage check. UpdateCoverage recalculates it for
        /// clusterSet and FilterRegion, and its Get methods feed the five coverage grids plus the
        /// not-required grid. The status bar also gets it as its VerboseImplementation. Selected
        /// BinCoverage rows are edited in place when tours are added or removed.
        /// </summary>
        private readonly ClusterSetCoverage coverage;

        /// <summary>
        /// Copied from the coverage at the end of each coverage update. It is a plain field without
        /// change notification, unlike the dependency property IsScenarioComplete.
        /// </summary>
        public bool IsCoverageCompleted;

        /// <summary>
        /// Registered as a dependency property so the window's XAML can bind to it. It stays false
        /// until the first UpdateAll has computed the reasons.
        /// </summary>
        public static readonly DependencyProperty IsScenarioCompleteProperty = DependencyProperty.Register("IsScenarioComplete",
            typeof(bool), typeof(ClusteringCoverageXUI), new PropertyMetadata(false));

        /// <summary>
        /// Holds the reasons from the last completeness check. UpdateAll and the link-tool handlers
        /// assign a new list each time, so a binding sees a changed value; an empty list means the
        /// scenario is complete.
        /// </summary>
        public static readonly DependencyProperty ReasonsForUncompleteScenariosProperty = DependencyProperty.Register("ReasonsForUncompleteScenarios",
            typeof(List<ScenarioLinkListDisplayMode>), typeof(ClusteringCoverageXUI), new PropertyMetadata(null));

        /// <summary>
        /// Display modes of the link list. The combo box shows the Description texts, and handlers
        /// map the selected text back to the value with GetEnumValueForDescription. Every
        /// description must therefore stay unique, and changing a text changes both the entry shown
        /// and the lookup.
        /// </summary>
        public enum ScenarioLinkListDisplayMode
        {
            [System.ComponentModel.Description("Verknüpfte Sammelstellen")]
            LinkedCollectionPoints, 

            [System.ComponentModel.Description("Abholpunkte auf anderen Straßen")]
            LinksOnDifferentStreetNames,

            [System.ComponentModel.Description("Abholpunkte in anderen Gemeinden")]
            LinksOnDifferentCityNames,

            [System.ComponentModel.Description("Sammelstellen mit alternativem Abholpunkt")]
            CollectionPointsWithPickupInformation,

            [System.ComponentModel.Description("Nicht benötigte Sammelstellen")]
            NotRequiredCollectionPoints,

            [System.ComponentModel.Description("Nicht verknüpfte Sammelstellen")]
            UnlinkedCollectionPoints,

            [System.ComponentModel.Description("Defekte Verbindungen")]
            BrokenLinks
        }

        /// <summary>
        /// CLR wrapper over IsScenarioCompleteProperty. It is true exactly when the last reason
        /// list was empty.
        /// </summary>
        public bool IsScenarioComplete
        {
            get => (bool)GetValue(IsScenarioCompleteProperty);
            set => SetValue(IsScenarioCompleteProperty, value);
        }

        /// <summary>
        /// CLR wrapper over ReasonsForUncompleteScenariosProperty, always set together with
        /// IsScenarioComplete.
        /// </summary>
        public List<ScenarioLinkListDisplayMode> ReasonsForUncompleteScenarios
        {
            get => (List<ScenarioLinkListDisplayMode>)GetValue(ReasonsForUncompleteScenariosProperty);
            set => SetValue(ReasonsForUncompleteScenariosProperty, value);
        }

        /// <summary>
        /// Backing field of FilterRegion. It is written only through the property, whose setter
        /// also switches each region's IsActive flag and redraws it.
        /// </summary>
        private GeographicRegion filterRegion;
        private GeographicRegion FilterRegion
        {
            get => filterRegion;
            set
            {
                // The previous region is deactivated and re-rendered before the field is replaced.
                // Setting null therefore only clears the map highlight, as on window close.
                if (filterRegion != null)
                {
                    filterRegion.IsActive = false;
                    Impl.Instance.RenderingService.UpdateLayerItem(filterRegion, true);
                }

                filterRegion = value;

                if (filterRegion != null)
                {
                    filterRegion.IsActive = true;
                    Impl.Instance.RenderingService.UpdateLayerItem(filterRegion, true);
                }
            }
        }

        /// <summary>
        /// InitializeComponent must run first, because the following lines fill named controls. No
        /// filtering happens here; the first data load starts in Window_Loaded.
        /// </summary>
        public ClusteringCoverageXUI(IMapHost maphost, ClusterSet clusterSet)
        {
            InitializeComponent();

            mapHost = maphost;
            this.clusterSet = clusterSet;
            coverage = new ClusterSetCoverage(Impl.Instance.Resources);
            statusbar.VerboseImplementation = coverage;

            // The region combo box lists every region plus an empty entry.
            // cmbRegion_SelectionChanged casts the selection with 'as', so any entry that is not a
            // GeographicRegion yields null and removes the region filter.
            cmbRegion.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<GeographicRegion>();

            // collectionPointUI is initialized before its EffectiveDate is set. The panel later
            // shows the collection point of the selected row.
            collectionPointUI.Initialize();
            collectionPointUI.EffectiveDate = clusterSet?.EffectiveDate ?? DateTime.Now;

            // clusterSet is dereferenced here without a null check, unlike on the effective-date
            // line above, so a cluster set is required.
            scenarioController = new ScenarioController(Impl.Instance.Resources, this.clusterSet.Scenario);
            // Both handlers are detached in Window_Closed. LinksChanged comes from the scenario
            // itself, FilteredCollectionPointsChanged from the controller after filtering.
            scenarioController.FilteredCollectionPointsChanged += FilteredCollectionPointsChanged;
            scenarioController.Scenario.LinksChanged += Scenario_LinksChanged;
            // The clustering controller gets the window's Dispatcher and the same scenario
            // instance, so edits made through either controller act on one scenario.
            clusteringController = new ClusteringController(Impl.Instance.Resources, Dispatcher)
            {
                Scenario = scenarioController.Scenario
            };

            // The display-mode items are plain description strings, not enum values, so
            // SelectedItem is a string here and in every lookup. The default selection is the
            // unlinked collection points, which UpdateScenarioLinkList shows first.
            cmbDisplayMode.ItemsSource = typeof(ScenarioLinkListDisplayMode)
                .GetDescriptions();
            cmbDisplayMode.SelectedItem = ScenarioLinkListDisplayMode.UnlinkedCollectionPoints
                .GetDescription();

            DataContext = this;

            // Runs after InitializeComponent, because it looks up named items in the context menu
            // of buttonCollectionPoints.
            ApplyUacs();
        }

        private void Scenario_LinksChanged()
        {
            // Link changes may come from other threads. Only the pickup-information list depends
            // on them, so only that mode is rebuilt.
            Dispatcher.Invoke(() =>
            {
                // The selected description string is converted back to the enum value before the
                // comparison. With any other mode selected, link changes leave the grid as it is.
                if ((ScenarioLinkListDisplayMode)EnumExtensions.GetEnumValueForDescription(typeof(ScenarioLinkListDisplayMode), cmbDisplayMode.SelectedItem.ToString()) == ScenarioLinkListDisplayMode.CollectionPointsWithPickupInformation)
                {
                    UpdateScenarioLinkList();
                }
            });
        }

        /// <summary>
        /// Shows the three named context-menu items only to admin users. All other entries of that
        /// menu keep their XAML visibility.
        /// </summary>
        private void ApplyUacs()
        {
            var menu = buttonCollectionPoints.ContextMenu;

            UacVisualHelper.SetVisibility(menu, "menuItemSetCollectionSideFromScenario",
                Impl.Instance.UserIsAdmin);
            UacVisualHelper.SetVisibility(menu, "menuItemCollectionPointDistances",
                Impl.Instance.UserIsAdmin);
            UacVisualHelper.SetVisibility(menu, "menuItemCollectionPointSetPickupPositions",
                Impl.Instance.UserIsAdmin);
        }

        /// <summary>
        /// Entry point for the controller event and for the explicit refreshes after dialogs and
        /// link removal. UpdateAll only starts a thread, so this catch sees just failures in
        /// starting it; errors during the refresh are shown from inside that thread.
        /// </summary>
        private void FilteredCollectionPointsChanged()
        {
            try
            {
                UpdateAll();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Runs when the window has loaded. The outer catch only logs failures in creating or
        /// starting the thread; failures during filtering are shown by the inner catch instead.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The initial filtering runs on a worker thread. It ends by raising
                // FilteredCollectionPointsChanged, which calls UpdateAll.
                new System.Threading.Thread(() =>
                {
                    try
                    {
                        scenarioController.UpdateFilteredCollectionPoints();

                        // Setting IsChecked in code does not raise Click, so
                        // buttonRenderHighlight_Click is not run by these lines. Highlights depend
                        // on later UpdateHighlight calls, which read the button state.
                        Dispatcher.Invoke(() =>
                        {
                            buttonFollowOnMap.IsChecked = PrisatraLibraryConfiguration.Instance.Maps.DefaultFollowOnMap;
                            buttonRenderHighlight.IsChecked = true;
                        });
                    }
                    catch (Exception ex)
                    {
                        ExceptionXUI.Show("Fehler", ex);
                    }
                }).Start();
            }
            catch (Exception ex)
            {
                this.GetLogger<ClusteringCoverageXUI>().Error(ex);
            }
        }

        /// <summary>
        /// Cleans up in order: the region highlight on the map, the active map tool, the event
        /// subscriptions, then the detail panel.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Setting null through the property deactivates the region on the map. Assigning the
            // field directly would leave the region highlighted after the window closes.
            FilterRegion = null;

            // Deactivates the map tool registered with this window as owner, so a region, point or
            // link tool stops when the window closes.
            mapHost.DeactivateMapTool(this);

            // Detach from controller and scenario events, which outlive this window. Otherwise
            // they keep it alive and call into a closed window.
            scenarioController.FilteredCollectionPointsChanged -= FilteredCollectionPointsChanged;
            scenarioController.Scenario.LinksChanged -= Scenario_LinksChanged;
            // The detail panel is disposed last, after the event handlers have been detached.
            collectionPointUI.Dispose();
        }

        /// <summary>
        /// Collects the kinds of open issues for the optional region. An empty list means complete.
        /// Each check reads filteredCollectionPoints, which must already be set.
        /// </summary>
        public List<ScenarioLinkListDisplayMode> GetReasonsForUncompleteScenarios(GeographicRegion filteredRegion = null)
        {
            var reasonsForUncompleteScenarios = new List<ScenarioLinkListDisplayMode>();

            // GetListForBrokenLinks returns a lazy Distinct sequence, so Any here stops at the
            // first broken link. The three other checks build complete lists first and then test
            // them.
            if (GetListForBrokenLinks(filteredRegion).Any())
            {
                reasonsForUncompleteScenarios.Add(ScenarioLinkListDisplayMode.BrokenLinks);
            }

            if (GetListForNotRequiredCollectionPoints(filteredRegion).Any())
            {
                reasonsForUncompleteScenarios.Add(ScenarioLinkListDisplayMode.NotRequiredCollectionPoints);
            }

            if (GetListForUnlinkedCollectionPoints(filteredRegion).Any())
            {
                reasonsForUncompleteScenarios.Add(ScenarioLinkListDisplayMode.UnlinkedCollectionPoints);
            }

            // A point with pickup information counts as a reason here unless it was marked as
            // checked more than a minute earlier, following the rule in
            // GetScenarioLinksWithPickupPointInformation.
            if(GetScenarioLinksWithPickupPointInformation(filteredRegion).Any())
            {
                reasonsForUncompleteScenarios.Add(ScenarioLinkListDisplayMode.CollectionPointsWithPickupInformation);
            }

            return reasonsForUncompleteScenarios;
        }

        /// <summary>
        /// Refreshes from the controller's current filtered points without running the filtering
        /// again. UpdateAll takes a new snapshot and recomputes everything that depends on it.
        /// </summary>
        private void buttonRefresh_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                UpdateAll();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so a worker calling this waits until tabs and toolbar
        /// have been switched.
        /// </summary>
        private void SetEnabled(bool enabled)
        {
            Dispatcher.Invoke(() =>
            {
                tabs.IsEnabled = enabled;
                toolbar.IsEnabled = enabled;
            });
        }

        /// <summary>
        /// Runs when the search box starts a search. It rebuilds the whole link list, which applies
        /// the three text boxes together with the region and the display mode.
        /// </summary>
        private void searchBox_SearchStart()
        {
            try
            {
                UpdateScenarioLinkList();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Suchen der Sammelstellen", ex);
            }
        }

        /// <summary>
        /// Narrows the current grid contents by the search boxes only. It does nothing when no
        /// search text is set or the grid has no source.
        /// </summary>
        public void UpdateScenarioLinkListWithCollectionPointFilter()
        {
            // Unlike UpdateScenarioLinkList, this applies no region filter and does not rebuild
            // the list from the scenario; it only removes rows from what the grid shows now.
            // Example: grid rows for points A, B and C, with street text matching only B, leave a
            // grid with B alone, and clearing the text does not bring A and C back until
            // UpdateScenarioLinkList runs.
            Dispatcher.Invoke(() =>
            {
                var filterController = new CollectionPointFilterController();
                var filters = new List<CollectionPointFilter>();

                if (!string.IsNullOrEmpty(searchTextFilter.Text))
                {
                    filters.Add(CollectionPointFilter.GetTextFilter(searchTextFilter.Text));
                }
                if (!string.IsNullOrEmpty(searchStreetFilter.Text))
                {
                    filters.Add(CollectionPointFilter.GetStreetFilter(searchStreetFilter.Text));
                }
                if (!string.IsNullOrEmpty(searchHousenumberFilter.Text))
                {
                    filters.Add(CollectionPointFilter.GetHousenumberFilter(searchHousenumberFilter.Text));
                }

                // The 'as' cast yields null when the grid has no source or a source of another
                // element type; the grid then stays as it is.
                var list = (listScenarioLinks.ItemsSource as IEnumerable<ScenarioLink>)?.ToList();

                if (filters.Count > 0 && list != null)
                {
                    var filteredPoints = filterController.GetFilteredCollectionpoints(
                        list.Select(l => l.CollectionPoint).ToList(), filters).ToList();
                    // Sorting only orders filteredPoints. The grid keeps the order of the current
                    // list, because the next step only tests membership.
                    filteredPoints = filteredPoints
                        .OrderBy(i => i.Address.City)
                        .ThenBy(i => i.Address.Street)
                        .ThenBy(i => i.Address.Housenumber, new zalnetec.awm.Data.NaturalSortComparer<string>()).ToList();

                    // The grid receives the lazy Where sequence. Contains on a list compares each
                    // link's point against every filtered point.
                    listScenarioLinks.ItemsSource = list.Where(l => filteredPoints.Contains(l.CollectionPoint));
                }
            });
        }

        /// <summary>
        /// Returns immediately; the refresh runs on a new thread started here, so a caller cannot
        /// wait for its result.
        /// </summary>
        private void UpdateAll()
        {
            // Filtering and completeness checks run off the UI thread. Only assigning bindings and
            // list updates is marshalled back through the Dispatcher.
            new Thread(() =>
            {
                try
                {
                    // A snapshot of the filtered points. The Get* list helpers read this field, so
                    // it must be set before the completeness reasons are computed.
                    filteredCollectionPoints = scenarioController.FilteredCollectionPoints.ToList();

                    // The order of the checks inside sets the order of the reasons: broken links,
                    // not required, unlinked, pickup information. An empty result means the
                    // scenario counts as complete.
                    var reasonsForUncompleteScenarios = GetReasonsForUncompleteScenarios(FilterRegion);

                    Dispatcher.Invoke(() =>
                    {
                        // The scenario counts as complete only when none of the four checks found
                        // anything.
                        IsScenarioComplete = reasonsForUncompleteScenarios.Count == 0;
                        ReasonsForUncompleteScenarios = reasonsForUncompleteScenarios;

                        // The link list is rebuilt first from the new snapshot. UpdateCoverage
                        // then opens the wait window and starts its own thread, so the coverage
                        // grids fill after this Invoke has returned.
                        UpdateScenarioLinkList();
                        UpdateCoverage();
                    });
                }
                catch (Exception ex)
                {
                    ExceptionXUI.Show("Fehler beim Aktualisieren der Listen", ex);
                }
            }).Start();
        }

        /// <summary>
        /// Assigning FilterRegion deactivates the previous region and activates the chosen one on
        /// the map before the lists are rebuilt for it.
        /// </summary>
        private void cmbRegion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                FilterRegion = cmbRegion.SelectedItem as GeographicRegion;
                UpdateAll();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Each coverage grid handler runs the same steps for its selection: fill the assignments
        /// grid and detail panel, fill the add-tour combo box, and highlight the selected points on
        /// the map. The complete-coverage handler leaves out the combo box, matching the disabled
        /// add-tour controls on that tab.
        /// </summary>
        private void listUnplanned_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                HandleSelectedBinCoverageChanged(listUnplanned.SelectedItem as ClusterSetCoverage.BinCoverage);
                FillAddTourCmb(listUnplanned.SelectedItem as ClusterSetCoverage.BinCoverage);
                // The highlight uses the whole selection of the active tab, read through
                // GetSelectedCollectionPoints, not only the row passed above.
                Impl.Instance.RenderingService.SetHighlightedPoints(this, GetSelectedCollectionPoints());
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Only acts on a non-null selection, so clearing the selection leaves the assignments grid
        /// and the map highlight as they were. A row is a tuple of tour, point and a text, and only
        /// the point is used here.
        /// </summary>
        private void listNotRequired_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (listNotRequired.SelectedItem != null)
                {
                    HandleSelectedCollectionPoint((listNotRequired.SelectedItem as Tuple<Cluster, CollectionPoint, string>)?.Item2);
                    Impl.Instance.RenderingService.SetHighlightedPoints(this, GetSelectedCollectionPoints());
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        private void listIncomplete_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                HandleSelectedBinCoverageChanged(listIncomplete.SelectedItem as ClusterSetCoverage.BinCoverage);
                FillAddTourCmb(listIncomplete.SelectedItem as ClusterSetCoverage.BinCoverage);
                Impl.Instance.RenderingService.SetHighlightedPoints(this, GetSelectedCollectionPoints());
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        private void listComplete_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                HandleSelectedBinCoverageChanged(listComplete.SelectedItem as ClusterSetCoverage.BinCoverage);
                Impl.Instance.RenderingService.SetHighlightedPoints(this, GetSelectedCollectionPoints());
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        private void listMixedRhythms_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                HandleSelectedBinCoverageChanged(listMixedRhythms.SelectedItem as ClusterSetCoverage.BinCoverage);
                FillAddTourCmb(listMixedRhythms.SelectedItem as ClusterSetCoverage.BinCoverage);
                Impl.Instance.RenderingService.SetHighlightedPoints(this, GetSelectedCollectionPoints());
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        private void listOverplanned_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                HandleSelectedBinCoverageChanged(listOverplanned.SelectedItem as ClusterSetCoverage.BinCoverage);
                FillAddTourCmb(listOverplanned.SelectedItem as ClusterSetCoverage.BinCoverage);
                Impl.Instance.RenderingService.SetHighlightedPoints(this, GetSelectedCollectionPoints());
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// A row can be an arc-less link from the unlinked list; its point is still shown and
        /// searched in the tours.
        /// </summary>
        private void listScenarioLinks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                HandleSelectedScenarioLink(listScenarioLinks.SelectedItem as ScenarioLink);
                Impl.Instance.RenderingService.SetHighlightedPoints(this, GetSelectedCollectionPoints());
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Example: the bin's point is in tours T1, T2 and T3, and the coverage's Assignments hold
        /// only the T2 entry, so T2 is flagged and listed first, then T1 and T3 by name. The flag
        /// is written on the tours' own assignment objects, so it stays until another selection
        /// overwrites it.
        /// </summary>
        private void HandleSelectedBinCoverageChanged(ClusterSetCoverage.BinCoverage binCoverage)
        {
            // Both are cleared first, so a null selection leaves an empty assignments grid and
            // detail panel.
            listAssignments.ItemsSource = null;
            collectionPointUI.SelectedObject = null;

            if (binCoverage != null)
            {
                // Every assignment of this bin's point across all tours is collected. Only those
                // the coverage itself counts are flagged as perfect matches, and those are sorted
                // first.
                var assignments = clusterSet.Clusters.SelectMany(x => x.CollectionPointAssignments.Where(y => y.Point == binCoverage.Bin.CollectionPoint)).ToList();

                foreach (var assignment in assignments)
                {
                    assignment.IsPerfectMatch = binCoverage.Assignments.Contains(assignment);
                }

                listAssignments.ItemsSource = assignments
                    .OrderByDescending(x => x.IsPerfectMatch).ThenBy(x => x.Cluster.Name)
                    .ToList();

                collectionPointUI.SelectedObject = binCoverage.Bin.CollectionPoint;
                // GetValueOrDefault treats an unset checked state as false, so the map only jumps
                // when the button is checked.
                if (buttonFollowOnMap.IsChecked.GetValueOrDefault())
                {
                    mapHost.JumpToPlace(binCoverage.Bin.CollectionPoint.Position);
                }
            }
        }

        /// <summary>
        /// Clears the grid and panel and then passes the link's point on. A null link clears the
        /// details and the selection of an active point or link tool.
        /// </summary>
        private void HandleSelectedScenarioLink(ScenarioLink link)
        {
            listAssignments.ItemsSource = null;
            collectionPointUI.SelectedObject = null;

            HandleSelectedCollectionPoint(link?.CollectionPoint);
        }

        /// <summary>
        /// Used when switching to the not-required tab; the tuple's point is handled like any
        /// selected collection point.
        /// </summary>
        private void HandleSelectedTuple(Tuple<Cluster, CollectionPoint, string> tuple)
        {
            listAssignments.ItemsSource = null;
            collectionPointUI.SelectedObject = null;

            HandleSelectedCollectionPoint(tuple?.Item2);
        }

        /// <summary>
        /// Lists the point's assignments in the order of the tours and their entries, without
        /// sorting. It also updates the detail panel, the map position and the selection of an
        /// active point or link tool.
        /// </summary>
        private void HandleSelectedCollectionPoint(CollectionPoint cp)
        {
            listAssignments.ItemsSource = null;
            collectionPointUI.SelectedObject = null;

            if (cp != null)
            {
                var assignments = clusterSet.Clusters.SelectMany(x => x.CollectionPointAssignments.Where(y => y.Point == cp)).ToList();
                foreach (var assignment in assignments)
                {
                    // Outside a bin coverage there is no reference set, so every assignment of the
                    // point is flagged as a perfect match.
                    assignment.IsPerfectMatch = true;
                }
                listAssignments.ItemsSource = assignments;

                collectionPointUI.SelectedObject = cp;
                if (buttonFollowOnMap.IsChecked.GetValueOrDefault())
                {
                    mapHost.JumpToPlace(cp.Position);
                }
            }

            // The map tool selection is kept in sync with the list. When the tool already has this
            // point first, the selection is cleared instead, so re-selecting on the map does not
            // loop back.
            if (mapHost.CurrentMapToolArcGis is EditCollectionPointToolArcGis collectionPointTool)
            {

                var selectedObjects = new LinkedList<CollectionPoint>();
                if (cp != null && collectionPointTool.SelectedObjects.FirstOrDefault() != cp)
                {
                    selectedObjects.AddLast(cp);
                }
                collectionPointTool.SelectedObjects = selectedObjects;
            }
            if (mapHost.CurrentMapToolArcGis is EditScenarioLinkToolArcGis scenarioLinkTool)
            {

                var selectedObjects = new LinkedList<CollectionPoint>();
                if (cp != null && scenarioLinkTool.SelectedObjects.FirstOrDefault() != cp)
                {
                    selectedObjects.AddLast(cp);
                }
                scenarioLinkTool.SelectedObjects = selectedObjects;
            }
        }

        /// <summary>
        /// Fills the add-tour combo box with the tours into which the selected bin may be added,
        /// best first by the scenario's prioritizations. A null selection leaves the combo box
        /// empty.
        /// </summary>
        private void FillAddTourCmb(ClusterSetCoverage.BinCoverage selectedBinCoverageItem)
        {
            cmbAddTour.ItemsSource = null;

            if (selectedBinCoverageItem == null) { return; }

            // One rule container is built per tour for the selected bin. The scenario rules pick
            // the candidate tours. These are then narrowed to tours that can take the point and
            // ordered by the scenario's two prioritizations.
            var ruleFieldNameContainers = CreateRuleFieldNameContainer(clusterSet.Clusters, selectedBinCoverageItem);
            var rules = scenarioController.Scenario.Rules.ToList();
            // The rule engine returns the containers that pass the scenario rules, and the tour of
            // each is taken. Example: five tours give five containers; if the rules keep three and
            // CanAdd accepts two of them, the combo box lists those two.
            var candidateClusters = RuleEngineExecutor.Execute(ruleFieldNameContainers, rules).Select(c => c.Cluster);
            // This Where is lazy, so CanAdd runs only when the sequence is enumerated.
            var clusters = candidateClusters.Where(c => ClusterHelper.CanAdd(selectedBinCoverageItem.Bin.CollectionPoint, c));

            cmbAddTour.ItemsSource = PrioritizationFunctions.OrderClusters(
                scenarioController.Scenario.CreationParameters.FirstPrioritization, scenarioController.Scenario.CreationParameters.SecondPrioritization,
                selectedBinCoverageItem, clusters);
        }

        /// <summary>
        /// Must be called on the UI thread, because it creates and shows the wait window directly.
        /// UpdateAll calls it inside its Dispatcher.Invoke.
        /// </summary>
        private void UpdateCoverage()
        {
            try
            {
                var wait = WaitXUI.Create("Vollständigkeit wird überprüft", this);
                wait.Show();

                // The coverage update runs on a background thread with tabs and toolbar disabled.
                // The finally block re-enables them and closes the wait window even when the
                // update throws.
                new Thread(() =>
                {
                    try
                    {
                        // SetEnabled marshals to the UI thread itself, so it can be called from
                        // this worker thread.
                        SetEnabled(false);
                        // Reads FilterRegion from the worker thread, so the coverage is computed
                        // for the region current at that moment.
                        coverage.Update(clusterSet, FilterRegion);

                        Dispatcher.Invoke(() =>
                        {
                            // Each grid receives the matching result list while tabs and toolbar
                            // are still disabled.
                            listComplete.ItemsSource = coverage.GetCompleted();
                            listIncomplete.ItemsSource = coverage.GetIncomplete();
                            listUnplanned.ItemsSource = coverage.GetUnplanned();
                            listOverplanned.ItemsSource = coverage.GetOverplanned();
                            listMixedRhythms.ItemsSource = coverage.GetMixedRhythms();
                            listNotRequired.ItemsSource = coverage.GetIncorrectCollectionPoints();
                            // Refresh forces the grid to rebuild its rows even if the coverage
                            // hands back the same collection instance.
                            listNotRequired.Items.Refresh();
                            statusbar.DisplayMessage("Überprüfung abgeschlossen", false);

                            IsCoverageCompleted = coverage.IsCoverageCompleted;

                            // Highlighting runs after the grids are filled, because
                            // UpdateHighlight reads the items of the active tab's grid.
                            UpdateHighlight();
                        });
                    }
                    catch (Exception ex)
                    {
                        ExceptionXUI.Show("Fehler", ex);
                    }
                    finally
                    {
                        // Runs after the Invoke above has returned or after a failure. DoClose is
                        // called from this worker thread.
                        SetEnabled(true);
                        wait.DoClose();
                    }
                }).Start();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktualisieren", ex);
            }
        }

        /// <summary>
        /// Removes each selected not-required row's point from that row's tour. Example: three
        /// rows, two for tour A and one for tour B, put A and B into clustersToRaise, and each of
        /// the two raises its change events once. If a removal throws, the loop stops there and
        /// earlier removals stay; the list and coverage are refreshed afterward in either case.
        /// </summary>
        private void buttonClearNotRequiredCollectionPoints_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var clustersToRaise = new HashSet<Cluster>();
            try
            {
                // Change notifications are held back per tour while removing, so each tour raises
                // its events once in finally rather than per removed point.
                foreach (Tuple<Cluster, CollectionPoint, string> tuple in listNotRequired.SelectedItems)
                {
                    clustersToRaise.Add(tuple.Item1);
                    tuple.Item1.IsPropertyChangedNotificationEnabled = false;
                    tuple.Item1.Remove(tuple.Item2);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Bereinigen der Toureplanung", ex);
            }
            finally
            {
                // Runs even after a failure, so no tour is left with notifications switched off.
                foreach (var cluster in clustersToRaise)
                {
                    cluster.IsPropertyChangedNotificationEnabled = true;
                    cluster.RaisePropertyChangedEvents();
                }
            }

            UpdateScenarioLinkList();
            UpdateCoverage();
        }

        /// <summary>
        /// Starts a map tool in which the user draws a region. The region becomes the filter only
        /// when the tool reports Finished.
        /// </summary>
        private void buttonDrawRegion_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tool = new EditRegionToolArcGis("Region erstellen",
                        Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
                {
                    IsDrawEnabled = true
                };
                tool.ShowHint();
                tool.Finished += HandleFilterFromRegion;

                // The current region is cleared through the property, so its map highlight goes
                // away while the new one is drawn. The lists keep their old contents until
                // HandleFilterFromRegion runs.
                FilterRegion = null;
                mapHost.ActivateMapTool(tool, this);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen des Werkzeugs", ex);
            }
        }
        /// <summary>
        /// Receives the tool's result. If data is not a GeographicRegion, the 'as' cast gives null
        /// and the lists are rebuilt without a region filter.
        /// </summary>
        private void HandleFilterFromRegion(object sender, object data)
        {
            // The handler is detached while the combo box is cleared. Otherwise clearing it would
            // fire cmbRegion_SelectionChanged, reset FilterRegion to null and start a second
            // UpdateAll.
            cmbRegion.SelectionChanged -= cmbRegion_SelectionChanged;
            cmbRegion.SelectedItem = null;
            cmbRegion.SelectionChanged += cmbRegion_SelectionChanged;
            
            FilterRegion = data as GeographicRegion;

            UpdateAll();
        }

        /// <summary>
        /// Returns the link grid's selection only while the link tab is active, otherwise null. It
        /// dereferences tabs.SelectedItem, so a tab must be selected.
        /// </summary>
        private ScenarioLink GetSelectedScenarioLink()
        {
            ScenarioLink link = null;
            if (tabs.SelectedItem.Equals(tabCollectionPoints))
            {
                link = listScenarioLinks.SelectedItem as ScenarioLink;
            }

            return link;
        }

        /// <summary>
        /// First row of the not-required selection, or null when that tab is not active or nothing
        /// is selected.
        /// </summary>
        private Tuple<Cluster, CollectionPoint, string> GetSelectedTuple()
        {
            return GetSelectedTuples().FirstOrDefault();
        }

        /// <summary>
        /// Starts from an empty list, so every tab other than the not-required tab yields no
        /// tuples.
        /// </summary>
        private IEnumerable<Tuple<Cluster, CollectionPoint, string>> GetSelectedTuples()
        {
            var result = new List<Tuple<Cluster, CollectionPoint, string>>();

            if (tabs.SelectedItem.Equals(tabNotRequired))
            {
                result = listNotRequired.SelectedItems.Cast<Tuple<Cluster, CollectionPoint, string>>().ToList();
            }

            return result;
        }

        /// <summary>
        /// First selected coverage row of the active coverage tab, or null.
        /// </summary>
        private ClusterSetCoverage.BinCoverage GetSelectedBinCoverage()
        {
            return GetSelectedBinCoverages().FirstOrDefault();
        }

        /// <summary>
        /// Checks the five coverage tabs in turn; the link tab, the not-required tab and any other
        /// tab give an empty list. Like the other getters, it needs a selected tab.
        /// </summary>
        private IEnumerable<ClusterSetCoverage.BinCoverage> GetSelectedBinCoverages()
        {
            var result = new List<ClusterSetCoverage.BinCoverage>();

            if (tabs.SelectedItem.Equals(tabUnplanned))
            {
                result = listUnplanned.SelectedItems.Cast<ClusterSetCoverage.BinCoverage>().ToList();
            }
            else if (tabs.SelectedItem.Equals(tabIncomplete))
            {
                result = listIncomplete.SelectedItems.Cast<ClusterSetCoverage.BinCoverage>().ToList();
            }
            else if (tabs.SelectedItem.Equals(tabComplete))
            {
                result = listComplete.SelectedItems.Cast<ClusterSetCoverage.BinCoverage>().ToList();
            }
            else if (tabs.SelectedItem.Equals(tabOverplanned))
            {
                result = listOverplanned.SelectedItems.Cast<ClusterSetCoverage.BinCoverage>().ToList();
            }
            else if (tabs.SelectedItem.Equals(tabMixedRhythms))
            {
                result = listMixedRhythms.SelectedItems.Cast<ClusterSetCoverage.BinCoverage>().ToList();
            }

            return result;
        }


        /// <summary>
        /// Returns an empty list when no tab is selected. For the other tabs it uses the selection
        /// of that tab's grid.
        /// </summary>
        private ICollection<CollectionPoint> GetSelectedCollectionPoints()
        {
            if (tabs.SelectedItem == null)
            {
                return new List<CollectionPoint>();
            }

            List<CollectionPoint> collectionPoints;
            if (tabs.SelectedItem.Equals(tabCollectionPoints))
            {
                collectionPoints = listScenarioLinks.SelectedItems.Cast<ScenarioLink>()
                    .Where(sl => sl.CollectionPoint != null).Select(sl => sl.CollectionPoint).ToList();
            }
            else if (tabs.SelectedItem.Equals(tabNotRequired))
            {
                collectionPoints = GetSelectedTuples()
                    .Where(t => t.Item2 != null).Select(t => t.Item2).ToList();
            }
            else
            {
                // This branch covers the five coverage tabs and any further tab, for which
                // GetSelectedBinCoverages returns an empty list.
                collectionPoints = GetSelectedBinCoverages()
                    .Where(bc => bc.Bin.CollectionPoint != null).Select(bc => bc.Bin.CollectionPoint).ToList();
            }

            return collectionPoints;
        }

        /// <summary>
        /// Unlike GetSelectedCollectionPoints, this returns every row of the active tab's grid, not
        /// just the selection. The not-required tab and any unlisted tab give an empty list, so
        /// UpdateHighlight clears the highlight there. It expects tabs.SelectedItem to be set.
        /// </summary>
        private ICollection<CollectionPoint> GetItemsOfCurrentList()
        {
            var collectionPoints = new List<CollectionPoint>();

            if (tabs.SelectedItem.Equals(tabCollectionPoints))
            {
                collectionPoints = listScenarioLinks.Items.Cast<ScenarioLink>()
                    .Where(sl => sl.CollectionPoint != null).Select(sl => sl.CollectionPoint).ToList();
            }
            else if (tabs.SelectedItem.Equals(tabUnplanned))
            {
                collectionPoints = listUnplanned.Items.Cast<ClusterSetCoverage.BinCoverage>()
                    .Where(bc => bc.Bin.CollectionPoint != null).Select(bc => bc.Bin.CollectionPoint).ToList();
            }
            else if (tabs.SelectedItem.Equals(tabIncomplete))
            {
                collectionPoints = listIncomplete.Items.Cast<ClusterSetCoverage.BinCoverage>()
                    .Where(bc => bc.Bin.CollectionPoint != null).Select(bc => bc.Bin.CollectionPoint).ToList();
            }
            else if (tabs.SelectedItem.Equals(tabComplete))
            {
                collectionPoints = listComplete.Items.Cast<ClusterSetCoverage.BinCoverage>()
                    .Where(bc => bc.Bin.CollectionPoint != null).Select(bc => bc.Bin.CollectionPoint).ToList();
            }
            else if (tabs.SelectedItem.Equals(tabOverplanned))
            {
                collectionPoints = listOverplanned.Items.Cast<ClusterSetCoverage.BinCoverage>()
                    .Where(bc => bc.Bin.CollectionPoint != null).Select(bc => bc.Bin.CollectionPoint).ToList();
            }
            else if (tabs.SelectedItem.Equals(tabMixedRhythms))
            {
                collectionPoints = listMixedRhythms.Items.Cast<ClusterSetCoverage.BinCoverage>()
                    .Where(bc => bc.Bin.CollectionPoint != null).Select(bc => bc.Bin.CollectionPoint).ToList();
            }

            return collectionPoints;
        }

        /// <summary>
        /// Removes the point of each selected assignment from that assignment's tour. Nothing
        /// happens without a selected assignment.
        /// </summary>
        private void menuItemRemoveCollectionPointFromCluster_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedAssignments = listAssignments.SelectedItems.Cast<ClusterCollectionPointAssignment>().ToList();
                if (selectedAssignments.Any())
                {
                    // On the not-required tab, removal is limited to assignments whose tour
                    // matches the selected row's tour. Other tours holding the same point are left
                    // unchanged.
                    if (tabs.SelectedItem.Equals(tabNotRequired))
                    {
                        var tuple = listNotRequired.SelectedItem as Tuple<Cluster, CollectionPoint, string>;
                        if (tuple != null)
                        {
                            foreach(var assignment in selectedAssignments)
                            {
                                if(assignment.Cluster == tuple.Item1)
                                {
                                    assignment.Cluster.Remove(tuple.Item2);
                                }
                            }
                        }
                    }
                    else
                    {
                        var selectedCoverage = GetSelectedBinCoverage();
                        if (selectedCoverage != null)
                        {
                            // The point is removed from the tour and the tour from the selected
                            // coverage. The assignments grid then shows the coverage's updated
                            // list.
                            foreach (var assignment in selectedAssignments)
                            {
                                assignment.Cluster.Remove(selectedCoverage.Bin.CollectionPoint);
                                selectedCoverage.RemoveCluster(assignment.Cluster);
                            }

                            listAssignments.ItemsSource = null;
                            listAssignments.ItemsSource = selectedCoverage.Assignments;
                        }
                    }

                    // Rebuilds the assignments grid from every tour that still holds the point,
                    // replacing the source set above, flags each entry as a perfect match and
                    // syncs an active map tool. The coverage grids are not recalculated here.
                    HandleSelectedCollectionPoint(selectedAssignments.FirstOrDefault()?.Point);
                }
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Unlike the add-tour combo box, the scenario rules and prioritizations are not applied to
        /// the dialog's candidates. Nothing happens when no coverage row of the active tab is
        /// selected.
        /// </summary>
        private void menuItemAddCollectionPointToCluster_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedCoverage = GetSelectedBinCoverage();
                List<Cluster> clusterForList = new List<Cluster>();

                if (selectedCoverage != null)
                {
                    foreach(Cluster c in clusterSet.Clusters)
                    {
                        if (ClusterHelper.CanAdd(selectedCoverage.Bin.CollectionPoint, c))
                        {
                            clusterForList.Add(c);
                        }
                    }
                    // Candidates are all tours that can take the point. The full coverage is
                    // recalculated only when the dialog is confirmed.
                    var selectClusterXUI = new SelectClusterXUI(true)
                    {
                        Topmost = true,
                        Items = clusterForList
                    };
                    if (selectClusterXUI.ShowDialog().GetValueOrDefault())
                    {
                        foreach(Cluster c in selectClusterXUI.SelectedItems)
                        {
                            // Each tour chosen in the dialog receives the point; CanAdd was
                            // checked when the candidate list was built.
                            c.Add(selectedCoverage.Bin.CollectionPoint);
                        }
                        UpdateCoverage();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Re-applies the selection of the tab just shown to the details, the map and the
        /// highlights. Errors here are logged, not shown to the user.
        /// </summary>
        private void tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectionChanged bubbles up from the grids and combo boxes inside the tabs. Only
                // a tab switch of this TabControl is handled here.
                if (e.OriginalSource.Equals(tabs))
                {
                    var binCoverage = GetSelectedBinCoverage();
                    var link = GetSelectedScenarioLink();
                    var tuple = GetSelectedTuple();

                    // At most one of the three getters returns a value, since each checks for its
                    // own tab. When none does, the assignments grid keeps its previous content.
                    if (binCoverage != null)
                    {
                        HandleSelectedBinCoverageChanged(binCoverage);
                    }
                    else if (link != null)
                    {
                        HandleSelectedScenarioLink(link);
                    }
                    else if (tuple != null)
                    {
                        HandleSelectedTuple(tuple);
                    }

                    // UpdateHighlight marks every row of the new tab, and the following call marks
                    // the selected rows.
                    UpdateHighlight();
                    Impl.Instance.RenderingService.SetHighlightedPoints(this, GetSelectedCollectionPoints());


                    // Tours cannot be added from the link list, the not-required list or the
                    // complete list, so the add-tour controls are disabled on those tabs.
                    if (tabs.SelectedItem.Equals(tabCollectionPoints) || tabs.SelectedItem.Equals(tabNotRequired) || tabs.SelectedItem.Equals(tabComplete))
                    {
                        cmbAddTour.IsHitTestVisible = false;
                        cmbAddTour.Focusable = false;
                        tabTours.IsEnabled = false;
                    }
                    else
                    {
                        cmbAddTour.IsHitTestVisible = true;
                        cmbAddTour.Focusable = true;
                        tabTours.IsEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                this.GetLogger<ClusteringCoverageXUI>().Error(ex);
            }
        }

        /// <summary>
        /// Redraws or clears the list highlight after the toggle changes; errors are logged only.
        /// </summary>
        private void buttonRenderHighlight_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateHighlight();
            }
            catch (Exception ex)
            {
                this.GetLogger<ClusteringCoverageXUI>().Error(ex);
            }
        }

        /// <summary>
        /// Highlights every collection point of the active tab's grid while the toggle is checked.
        /// </summary>
        private void UpdateHighlight()
        {
            // With highlighting off, an empty list is passed, which clears earlier highlights
            // instead of leaving them.
            var collectionPoints = buttonRenderHighlight.IsChecked.GetValueOrDefault() ?
                GetItemsOfCurrentList() : new List<CollectionPoint>();
            // Highlights are drawn shifted by the configured render offset at bearing 270 from
            // each point's location, so they do not cover the point symbol.
            var values = new List<PointObject>(collectionPoints.Select(cp => new PointObject(ArcGisHelper.MoveGeodetic(cp.Location,
                    PrisatraLibraryConfiguration.Instance.CollectionPoints.CoordinateRenderShift, 270))));

            // All list highlights are drawn in red with this window as owner.
            Impl.Instance.RenderingService.SetHighlightedPoints(this, values, Color.Red, 28, 1);
        }

        private void menuItemSetCollectionsPerYear_Click(object sender, RoutedEventArgs e)
        {
            var wasTopMost = false;
            try
            {
                // The bins come from the selection in the detail panel's bin list, so they belong
                // to the collection point that panel shows.
                var selectedVats = collectionPointUI.listVats.SelectedItems.Cast<CollectionVat>().ToList();

                if (!selectedVats.Any())
                {
                    MessageBox.Show("Es wurden keine Behälter ausgewählt. Bitte wähle zuerst einen oder mehrere Behälter aus.", "Keine Behälter ausgewählt", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // This window drops topmost so the input dialog can appear above it. The Closed
                // handler restores the prior state.
                wasTopMost = Topmost;
                Topmost = false;

                var wnd = new SimpleTextInputXUI("Anzahl Leerungen pro Jahr", false) { Topmost = true };
                wnd.Closed += (a, b) => { Topmost = wasTopMost; };
                if (wnd.ShowDialog().GetValueOrDefault())
                {
                    // ToInt converts the text entered in the dialog. The helper reports how many
                    // bins actually changed, which may be fewer than were selected.
                    var collectionsPerYear = wnd.Value.ToInt();

                    var changedVats = CollectionVatHelper.SetCollectionsPerYear(
                           selectedVats,
                           collectionsPerYear);

                    // Example: with changedVats 1 the message reads "Es wurde 1 Behälter
                    // geändert.", with 3 it reads "Es wurden 3 Behälter geändert."
                    statusbar.DisplayMessage("Es " + ((changedVats == 1) ? "wurde 1 Behälter" : $"wurden {changedVats} Behälter") +
                        " geändert.");
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Opens the synchronization window without blocking, so this method returns at once. The
        /// window gets the current snapshot, which is still null before the first UpdateAll.
        /// Topmost is set again in Closed only if it was set before.
        /// </summary>
        private void menuItemCopyLinksFromOtherScenario_Click(object sender, RoutedEventArgs e)
        {
            var wasTopMost = false;
            try
            {
                wasTopMost = Topmost;
                Topmost = false;

                var wnd = new ScenarioSynchronizationXUI(scenarioController, filteredCollectionPoints)
                {
                    Topmost = true
                };

                wnd.Closed += (o, e1) =>
                {
                    if (wasTopMost)
                    {
                        Topmost = true;
                    }
                };

                wnd.Show();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Synchronisieren der Szenarien", ex);
            }
        }

        /// <summary>
        /// Opens the special-functions context menu on mouse-up; a button without a menu does
        /// nothing.
        /// </summary>
        private void buttonSpecialFunctions_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (buttonSpecialFunctions.ContextMenu != null)
                {
                    buttonSpecialFunctions.ContextMenu.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Menüs 'Spezialfunktionen'", ex);
            }
        }

        /// <summary>
        /// Adds the bin of the selected coverage row to the tour chosen in the combo box. Without a
        /// coverage row or a chosen tour nothing happens. A tour that fails CanAdd raises a
        /// UserErrorException, which the catch shows with the listed possible reasons.
        /// </summary>
        private void buttonAddTour_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var selectedCoverage = GetSelectedBinCoverage();
                if (selectedCoverage != null)
                {
                    if (cmbAddTour.SelectedItem is Cluster cluster)
                    {
                        if (ClusterHelper.CanAdd(selectedCoverage.Bin.CollectionPoint, cluster))
                        {
                            // Tour and coverage are updated together, so the assignment grid
                            // matches without a full coverage recalculation.
                            cluster.Add(selectedCoverage.Bin.CollectionPoint);
                            selectedCoverage.AddCluster(cluster);
                            // The source is reset to null first, so the grid rebuilds even when
                            // Assignments is the same collection instance.
                            listAssignments.ItemsSource = null;
                            listAssignments.ItemsSource = selectedCoverage.Assignments;
                        }
                        else
                        {
                            var message = new StringBuilder();
                            message.AppendLine("Die ausgewählte Sammelstelle kann nicht in die ausgewählte Tour eingefügt werden. " +
                                "Das kann verschiedene Gründe haben:");
                            message.AppendLine("* Die Anzahl der Leerungen stimmt nicht mit dem Filter in der Tour überein");
                            message.AppendLine("* Die Tour hat kein Fahrzeug");
                            message.AppendLine("* Die Straße kann vom zugeordneten Fahrzeug nicht angefahren werden");
                            message.AppendLine("* Die Sammelstelle ist bereits in der Tour enthalten");
                            throw new UserErrorException(message.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Runs without try/catch and rebuilds the link list for the new mode, then the highlight
        /// of the active tab.
        /// </summary>
        private void cmbDisplayMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateScenarioLinkList();
            UpdateHighlight();
        }

        /// <summary>
        /// Opens the pickup-point calculation as a modal dialog. A scenario without a road network
        /// is rejected with a UserErrorException before any window is created.
        /// </summary>
        private void buttonAssign_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Unsubscribed while the calculation dialog runs, so changes made there do not trigger
            // a refresh per change. The Closed handler refreshes once and resubscribes. The catch
            // also resubscribes, so the handler is restored on every path that fails before the
            // dialog opens.
            scenarioController.FilteredCollectionPointsChanged -= FilteredCollectionPointsChanged;

            try
            {
                if (scenarioController.Scenario.Network == null)
                {
                    throw new UserErrorException("Das Planungsprojekt benötigt ein Streckenetz!");
                }
                var wasTopMost = Topmost;
                var wnd = new ScenarioCalculationXUI(scenarioController, filteredCollectionPoints)
                {
                    Topmost = true
                };
                wnd.Closed += (a, b) =>
                {
                    try
                    {
                        Topmost = wasTopMost;
                        FilteredCollectionPointsChanged();
                    }
                    finally
                    {
                        // Resubscribing sits in finally so a failing refresh cannot leave the
                        // window deaf to later filter changes.
                        scenarioController.FilteredCollectionPointsChanged += FilteredCollectionPointsChanged;
                    }
                };

                Topmost = false;
                // ShowDialog returns only after the dialog has closed, by which time its Closed
                // handler has restored Topmost and run one refresh.
                wnd.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Berechnen der Abholpunkte", ex);
                scenarioController.FilteredCollectionPointsChanged += FilteredCollectionPointsChanged;
            }
        }

        /// <summary>
        /// Lets the user draw a region and, after confirmation, removes every linked collection
        /// point inside it from the scenario. Nothing happens without a scenario.
        /// </summary>
        private void buttonRegionClear_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (scenarioController.Scenario != null)
                {
                    var tool = new EditRegionToolArcGis("Sammelstellen aus Region entfernen",
                        Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
                    {
                        IsDrawEnabled = true
                    };
                    tool.Finished += (toolSender, obj) =>
                    {
                        if (obj is GeographicRegion region)
                        {
                            var collectionPoints = new HashSet<CollectionPoint>();
                            // All links regardless of region are scanned. The drawn region decides
                            // membership, and the set keeps each point once for the confirmation
                            // count.
                            foreach (var link in scenarioController.Scenario.GetLinks((GeographicRegion)null))
                            {
                                // A point counts only if its link has a node and its position lies
                                // inside the drawn region. The Contains test on the set skips
                                // points already taken.
                                if (link.Node != null &&
                                    link.CollectionPoint != null &&
                                    !collectionPoints.Contains(link.CollectionPoint) &&
                                    (region.Contains(link.CollectionPoint.Position)))
                                {
                                    collectionPoints.Add(link.CollectionPoint);
                                }
                            }

                            // Nothing is asked or removed when the region holds no linked point.
                            if (collectionPoints.Count > 0)
                            {
                                if (MessageBox.Show(
                                        $"Sind Sie sicher, dass Sie die {collectionPoints.Count} Sammelstellen aus dem Planungsprojekt entfernen möchten?",
                                        "Sammelstellen aus Planungsprojekt entfernen", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                                    MessageBoxResult.Yes)
                                {
                                    // Link events are switched off during bulk removal, so
                                    // LinksChanged does not refresh the list once per point.
                                    scenarioController.Scenario.DisableLinkEvents();
                                    scenarioController.RemoveCollectionPoints(collectionPoints);
                                    scenarioController.Scenario.EnableLinkEvents();
                                    UpdateScenarioLinkList();
                                    UpdateHighlight();
                                    // This handler refreshes only the link list, the highlight and
                                    // the cluster set's layer. It does not rebuild the
                                    // completeness reasons or the coverage grids.
                                    Impl.Instance.RenderingService.UpdateLayerItem(clusterSet, true);
                                }
                            }
                        }
                    };

                    // Removal happens only in the Finished callback, after the user has drawn the
                    // region and confirmed.
                    mapHost.ActivateMapTool(tool, this);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Entfernen der Sammelstellen aus der Region", ex);
            }
        }

        /// <summary>
        /// Each text change rebuilds the whole list. Text that is not a number turns the distance
        /// filter off.
        /// </summary>
        private void txtMaxLinkDistance_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateScenarioLinkList();
        }

        /// <summary>
        /// Rebuilds the link grid from the scenario for the selected display mode, then applies the
        /// search boxes and the region, and restores the previous selection. The body runs through
        /// Dispatcher.Invoke, so worker threads can call it; on the UI thread Invoke runs the
        /// delegate directly.
        /// </summary>
        public void UpdateScenarioLinkList()
        {
            Dispatcher.Invoke(() =>
            {
                // When the text is not a number, the value is -1, and the linked list then falls
                // back to all valid links with no distance filter.
                var maxDistance = txtMaxLinkDistance.Text.ToInt(-1);
                // The selection is captured before the source is replaced. Items are reselected
                // afterward by matching collection points, because the link objects may be new
                // instances.
                var selectedItems = listScenarioLinks.GetSelectedItems<ScenarioLink>();

                listScenarioLinks.ItemsSource = null;
                ICollection<ScenarioLink> links = new List<ScenarioLink>();

                // Before the first UpdateAll the snapshot is null. The links then stay empty, the
                // column visibilities keep their previous state and the grid shows nothing.
                if (scenarioController != null && filteredCollectionPoints != null)
                {
                    // All optional columns are hidden first. Each mode then shows only the columns
                    // it needs.
                    columnPickupAddressStreet.Visibility = Visibility.Hidden;
                    columnPickupAddressHousenumber.Visibility = Visibility.Hidden;
                    columnScenarioLinkArcStreetName.Visibility = Visibility.Hidden;
                    columnPickupPointLastChange.Visibility = Visibility.Hidden;
                    columnPickupPointDescription.Visibility = Visibility.Hidden;
                    columnScenarioLinkArcCityName.Visibility = Visibility.Hidden;

                    switch ((ScenarioLinkListDisplayMode)EnumExtensions.GetEnumValueForDescription(typeof(ScenarioLinkListDisplayMode), cmbDisplayMode.SelectedItem.ToString()))
                    {
                        // Liste der verknüpften Sammelstellen
                        case ScenarioLinkListDisplayMode.LinkedCollectionPoints:
                            // Example: text "50" gives 50, so only links whose node lies more than
                            // 50 away from the point are listed; "0" or "abc" give 0 or -1 and
                            // fall to the else branch. In both branches the comparer keeps one
                            // link per collection point. With a distance, GetLinks with a node
                            // check is used instead of GetValidLinks.
                            if (maxDistance > 0)
                            {
                                // Only links whose pickup node lies more than the entered distance
                                // from the collection point are listed. The distance uses
                                // QuickDistanceTo.
                                links = scenarioController.Scenario.GetLinks(FilterRegion)
                                    .Where(sl => sl.Node != null)
                                    .Where(sl => sl.CollectionPoint.Position.QuickDistanceTo(sl.Node.Position) >
                                               maxDistance)
                                    .Distinct(new ScenarioCreationParametersXUI.ScenarioLinkCollectionPointEqualityComparer())
                                    .ToList();
                            }
                            else
                            {
                                links = scenarioController.Scenario.GetValidLinks(FilterRegion)
                                    .Distinct(new ScenarioCreationParametersXUI.ScenarioLinkCollectionPointEqualityComparer())
                                    .ToList();
                            }
                            columnPickupPointLastChange.Visibility = Visibility.Visible;
                            columnPickupPointDescription.Visibility = Visibility.Hidden;
                            break;

                        // Liste der defekten Verbindungen
                        case ScenarioLinkListDisplayMode.BrokenLinks:
                            // Broken links are already one per collection point; ToList
                            // materializes the lazy sequence.
                            links = GetListForBrokenLinks(FilterRegion).ToList();
                            columnPickupPointLastChange.Visibility = Visibility.Visible;
                            break;

                        // Liste der nicht verknüpften Sammelstellen
                        case ScenarioLinkListDisplayMode.UnlinkedCollectionPoints:
                            // Rows in this mode are links without an arc, so the arc columns stay
                            // hidden.
                            links = GetListForUnlinkedCollectionPoints(FilterRegion);
                            columnPickupPointLastChange.Visibility = Visibility.Hidden;
                            break;

                        case ScenarioLinkListDisplayMode.LinksOnDifferentStreetNames:
                            // The comparison ignores case and treats ß and ss as the same, so
                            // "Straße" and "STRASSE" count as equal.
                            links = scenarioController.Scenario.GetValidLinks(FilterRegion)
                                .Where(l => l.CollectionPoint.Address.Street.Replace("ß","ss").ToLower() != l.Arc.Address.Street.Replace("ß", "ss").ToLower())
                                .Distinct(new ScenarioCreationParametersXUI.ScenarioLinkCollectionPointEqualityComparer())
                                .ToList();
                            columnPickupPointLastChange.Visibility = Visibility.Visible;
                            columnScenarioLinkArcStreetName.Visibility = Visibility.Visible;
                            break;

                        case ScenarioLinkListDisplayMode.LinksOnDifferentCityNames:
                            // Only case is ignored here. Unlike the street comparison, ß is not
                            // replaced, so a city spelled with ß on one side and ss on the other
                            // counts as different.
                            links = scenarioController.Scenario.GetValidLinks(FilterRegion)
                                .Where(l => l.CollectionPoint.Address.City.ToLower() != l.Arc.Address.City.ToLower())
                                .Distinct(new ScenarioCreationParametersXUI.ScenarioLinkCollectionPointEqualityComparer())
                                .ToList();
                            columnPickupPointLastChange.Visibility = Visibility.Visible;
                            columnScenarioLinkArcCityName.Visibility = Visibility.Visible;
                            break;

                        case ScenarioLinkListDisplayMode.CollectionPointsWithPickupInformation:
                            // Not made distinct, so a point with several links appears once per
                            // link.
                            links = GetScenarioLinksWithPickupPointInformation(FilterRegion);
                            columnPickupAddressStreet.Visibility = Visibility.Visible;
                            columnPickupAddressHousenumber.Visibility = Visibility.Visible;
                            columnScenarioLinkArcStreetName.Visibility = Visibility.Hidden;
                            columnPickupPointLastChange.Visibility = Visibility.Visible;
                            columnPickupPointDescription.Visibility = Visibility.Visible;
                            break;

                        // Liste der Sammelstellen die nicht gefahren werden müssen
                        case ScenarioLinkListDisplayMode.NotRequiredCollectionPoints:
                            // The order comes from the parallel loop in
                            // GetListForNotRequiredCollectionPoints and can change between
                            // refreshes.
                            links = GetListForNotRequiredCollectionPoints(FilterRegion);
                            columnPickupPointLastChange.Visibility = Visibility.Hidden;
                            break;
                    }
                }

                var filterController = new CollectionPointFilterController();
                var filters = new List<CollectionPointFilter>();

                if (!string.IsNullOrEmpty(searchTextFilter.Text))
                {
                    filters.Add(CollectionPointFilter.GetTextFilter(searchTextFilter.Text));
                }
                if (!string.IsNullOrEmpty(searchStreetFilter.Text))
                {
                    filters.Add(CollectionPointFilter.GetStreetFilter(searchStreetFilter.Text));
                }
                if (!string.IsNullOrEmpty(searchHousenumberFilter.Text))
                {
                    filters.Add(CollectionPointFilter.GetHousenumberFilter(searchHousenumberFilter.Text));
                }
                // The region filter is applied again, although the mode lists were already built
                // for FilterRegion. Any non-null region makes the filter list non-empty, so this
                // step then always runs.
                if (FilterRegion != null)
                {
                    filters.Add(CollectionPointFilter.GetRegionFilter(FilterRegion));
                }

                // The search boxes and the region filter are applied on top of the mode's list.
                // Link order follows the mode, because only membership in the sorted point list is
                // checked.
                if (filters.Count > 0)
                {
                    var filteredPoints = filterController.GetFilteredCollectionpoints(
                        links.Select(l => l.CollectionPoint).ToList(), filters).ToList();
                    filteredPoints = filteredPoints
                        .OrderBy(i => i.Address.City)
                        .ThenBy(i => i.Address.Street)
                        .ThenBy(i => i.Address.Housenumber, new zalnetec.awm.Data.NaturalSortComparer<string>()).ToList();

                    // Contains on the sorted list compares each link's point against every
                    // filtered point.
                    links = links.Where(l => filteredPoints.Contains(l.CollectionPoint)).ToList();
                }


                // The grid gets a new list copy, so later changes to links do not reach it.
                listScenarioLinks.ItemsSource = links.ToList();
                // Selected rows whose point no longer appears in the new list drop out of the
                // selection.
                foreach(var item in selectedItems)
                {
                    // The match uses the collection point, because the link objects were rebuilt.
                    var containedItem = links.FirstOrDefault(l => l.CollectionPoint.Equals(item.CollectionPoint));
                    if (containedItem != null)
                    {
                        listScenarioLinks.SelectedItems.Add(containedItem);
                    }
                }
            });
        }

        /// <summary>
        /// Lists valid links whose collection point is outside the current filter, one per point.
        /// Example: filtered points A and B with valid links for A, C and C again give the distinct
        /// links A and C, and only the link for C is returned. With a region, both the filtered
        /// points and the links are limited to it.
        /// </summary>
        private List<ScenarioLink> GetListForNotRequiredCollectionPoints(GeographicRegion filteredRegion = null)
        {
            ConcurrentBag<ScenarioLink> linksToAdd = new ConcurrentBag<ScenarioLink>();
            // Points of the current filter. A valid link whose collection point is not in this set
            // counts as not required.
            var points = new HashSet<CollectionPoint>(filteredCollectionPoints);

            if (filteredRegion != null)
            {
                points = new HashSet<CollectionPoint>(filteredCollectionPoints.Where(x => filteredRegion.Contains(x.Position)));
            }


            // Links are taken as distinct per collection point before the parallel loop, so each
            // point is added at most once. The parallel body only reads the set and writes to a
            // ConcurrentBag, so the order of the result is not defined.
            Parallel.ForEach(scenarioController.Scenario.GetValidLinks(filteredRegion)
                    .Distinct(new ScenarioCreationParametersXUI.ScenarioLinkCollectionPointEqualityComparer()),
                    sl =>
                    {
                        if (!points.Contains(sl.CollectionPoint))
                        {
                            linksToAdd.Add(sl);
                        }
                    }
                );

            return linksToAdd.ToList();
        }

        /// <summary>
        /// The Distinct step is lazy, so duplicates are removed each time the result is enumerated;
        /// one link per collection point is kept.
        /// </summary>
        private IEnumerable<ScenarioLink> GetListForBrokenLinks(GeographicRegion filteredRegion)
        {
            return scenarioController.Scenario.GetBrokenLinks(filteredRegion)
                .Distinct(new ScenarioCreationParametersXUI.ScenarioLinkCollectionPointEqualityComparer());
        }

        /// <summary>
        /// Lists points of the filter that have no valid link, as links without an arc. Example:
        /// filtered points A, B and C with valid links only for A give entries for B and C. Except
        /// returns distinct elements, so each point appears at most once, and with a region both
        /// sides are limited to it.
        /// </summary>
        private List<ScenarioLink> GetListForUnlinkedCollectionPoints(GeographicRegion filteredRegion)
        {
            var nonScenarioLinks = new List<ScenarioLink>();
            var points = filteredCollectionPoints.ToList();

            if (filteredRegion != null)
            {
                points = points.Where(x => filteredRegion.Contains(x.Position)).ToList();
            }

            // A collection point that appears in the filtered set but has no valid link in the
            // region becomes an unlinked entry. The placeholder link has no arc, so columns bound
            // to Arc stay empty for these rows.
            foreach (var collectionPoint in points.Except(scenarioController.Scenario.GetValidLinks(filteredRegion)
                .Select(l => l.CollectionPoint)
                .Distinct()).ToList())
            {
                // The placeholder link belongs to a fresh, detached scenario. It exists only to
                // show the point in the same grid as real links.
                nonScenarioLinks.Add(new ScenarioLink(new Scenario())
                {
                    CollectionPoint = collectionPoint,
                    Arc = null
                });
            }

            return nonScenarioLinks;
        }

        /// <summary>
        /// Builds one rule container per tour, all sharing the same bin coverage. Example: four
        /// tours give four containers, each pairing one tour with the selected bin.
        /// </summary>
        private List<RuleFieldNameContainer> CreateRuleFieldNameContainer(
            BindingList<Cluster> clusters, ClusterSetCoverage.BinCoverage binCoverage)
        {
            var ruleFieldNameContainers = new List<RuleFieldNameContainer>();
            foreach (var cluster in clusters)
            {
                ruleFieldNameContainers.Add(new RuleFieldNameContainer()
                {
                    Cluster = cluster,
                    BinCoverage = binCoverage
                });
            }
            return ruleFieldNameContainers;
        }

        /// <summary>
        /// Takes the controller's current filtered points, not the snapshot field, so it can run
        /// before UpdateAll has set the snapshot.
        /// </summary>
        private List<ScenarioLink> GetScenarioLinksWithPickupPointInformation(GeographicRegion filteredRegion = null)
        {
            var links = new List<ScenarioLink>();
            var collectionPoints = scenarioController.FilteredCollectionPoints.ToList();
            if (filteredRegion != null)
            {
                collectionPoints = collectionPoints.Where(x => filteredRegion.Contains(x.Position)).ToList();
            }

            foreach (var cp in collectionPoints)
            {
                if (cp.HasAnyPickupInformation)
                {
                    if (cp.PickupPointLastChange != null)
                    {
                        // A point whose pickup data was marked as checked more than one minute ago
                        // is skipped. Only points with no check timestamp, or one set within the
                        // last minute, are listed. A point marked via "als geprüft markieren"
                        // therefore stays visible for about a minute and then drops out on the
                        // next refresh.
                        if (!(cp.PickupPointLastChange >= DateTime.Now.Subtract(TimeSpan.FromMinutes(1))))
                        {
                            continue;
                        }
                    }
                    // Every link of the point is added, so a point with two links gives two rows.
                    links.AddRange(scenarioController.Scenario.GetLinks(cp));
                }
            }

            return links;
        }

        /// <summary>
        /// Activates a map tool for selecting and moving points among the current snapshot. The
        /// tool starts with the point of the selected link, and its Selected and Moved events
        /// update the link grid and the map.
        /// </summary>
        private void buttonMoveCollectionPoint_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Moving requires the "Scenarios.Change" permission. The initial selection is the
                // selected link's point, or a single null when nothing is selected.
                var tool = new EditCollectionPointToolArcGis("Sammelstelle verschieben", Impl.Instance.RenderingService,
                    PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
                {
                    HasMoveUac = Impl.Instance.IsUacAllowed("Scenarios.Change"),
                    IsSelectEnabled = true,
                    IsMoveEnabled = true,
                    Candidates = filteredCollectionPoints,
                    SelectedObjects = new LinkedList<CollectionPoint>(new[] {
                            (listScenarioLinks.SelectedItem as ScenarioLink)?.CollectionPoint
                        }),
                    Owner = this
                };
                tool.Selected += HandleCollectionPointSelected;
                tool.Moved += HandleCollectionPointMoved;

                mapHost.ActivateMapTool(tool, this);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs zum Verschieben einer Sammelstelle", ex);
            }
        }

        /// <summary>
        /// Selects the first link of the first point the tool reports and scrolls it into view. A
        /// point without links, or an empty report, sets the selection to null.
        /// </summary>
        private void HandleCollectionPointSelected(object sender, IEnumerable<CollectionPoint> collectionPoints)
        {
            ScenarioLink link = null;
            var item = collectionPoints.FirstOrDefault();
            if (item != null)
            {
                link = scenarioController.Scenario
                    .GetLinks(item)
                    .FirstOrDefault();

                if (link != null)
                {
                    listScenarioLinks.ScrollIntoView(link);
                }
            }

            listScenarioLinks.SelectedItem = link;
        }
        /// <summary>
        /// A move changes the point's position, so the highlight offsets and the cluster set's
        /// layer are redrawn.
        /// </summary>
        private void HandleCollectionPointMoved(object sender, object data)
        {
            UpdateHighlight();
            Impl.Instance.RenderingService.UpdateLayerItem(clusterSet, false);
        }

        /// <summary>
        /// Activates the link editor for selecting, creating, moving and deleting pickup links of
        /// the snapshot's points. The two search radii come from the scenario's creation
        /// parameters.
        /// </summary>
        private void buttonScenarioLinkTool_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tool = new EditScenarioLinkToolArcGis(Impl.Instance.RenderingService,
                    PrisatraLibraryConfiguration.Instance.Search.ClickRadius,
                    scenarioController.Scenario.CreationParameters.SearchRadiusForArtificialNodes,
                    scenarioController.Scenario.CreationParameters.SearchRadiusForNeighboursOfArtificialNodes,
                    clusterSet)
                {
                    IsSelectEnabled = true,
                    IsCreateEnabled = true,
                    IsMoveEnabled = true,
                    IsDeleteEnabled = true,
                    Candidates = filteredCollectionPoints,
                    Owner = this
                };

                tool.Selected += HandleCollectionPointsSelected;
                tool.Moved += HandleMovedScenarioLink;
                tool.DeleteRequested += HandleRemovedScenarioLink;

                mapHost.ActivateMapTool(tool, this);

                // The scenario and its network are switched on so link editing shows the pickup
                // nodes on the map.
                if (clusterSet != null && clusterSet.Scenario != null)
                {
                    clusterSet.Scenario.IsActive = true;
                    Impl.Instance.RenderingService.UpdateLayerItem(clusterSet.Scenario, true);

                    if (clusterSet.Scenario.Network != null)
                    {
                        clusterSet.Scenario.Network.IsActive = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs zum Bearbeiten der Abholpunkte", ex);
            }
        }

        /// <summary>
        /// Selects every link of every reported point and scrolls to each point's first link in
        /// turn, so the last point's link ends up in view. An empty report clears the selection.
        /// </summary>
        private void HandleCollectionPointsSelected(object sender, IEnumerable<CollectionPoint> collectionPoints)
        {
            var links = new List<ScenarioLink>();
            foreach (var item in collectionPoints)
            {
                var itemLinks = scenarioController.Scenario.GetLinks(item).ToList();
                links.AddRange(itemLinks);
                if (itemLinks.FirstOrDefault() != null)
                {
                    listScenarioLinks.ScrollIntoView(itemLinks.FirstOrDefault());
                }
            }

            listScenarioLinks.SelectedItems.Clear();
            foreach (var link in links)
            {
                listScenarioLinks.SelectedItems.Add(link);
            }
        }
        /// <summary>
        /// Runs on the caller's thread and recomputes the reasons from the current snapshot without
        /// rebuilding the link list. Example with follow-on-map checked and five rows: index 2
        /// moves to 3, index 4 wraps to 0, and no selection (-1) becomes 0.
        /// </summary>
        private void HandleMovedScenarioLink(object sender, ICollection<CollectionPoint> items)
        {
            var reasonsForUncompleteScenarios = GetReasonsForUncompleteScenarios(FilterRegion);
            IsScenarioComplete = reasonsForUncompleteScenarios.Count == 0;
            ReasonsForUncompleteScenarios = reasonsForUncompleteScenarios;
            if (buttonFollowOnMap.IsChecked.GetValueOrDefault())
            {
                // With "follow on map" on, the selection moves to the next link after a move and
                // wraps to the first, so links can be checked one after another.
                if (listScenarioLinks.SelectedIndex + 1 < listScenarioLinks.Items.Count)
                {
                    listScenarioLinks.SelectedIndex++;
                }
                else
                {
                    if (listScenarioLinks.Items.Count > 0)
                    {
                        listScenarioLinks.SelectedIndex = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Called when the tool asks to delete a point's link. It updates IsScenarioComplete and
        /// the reasons from the current snapshot before returning.
        /// </summary>
        private bool HandleRemovedScenarioLink(object sender, CollectionPoint item)
        {
            var reasonsForUncompleteScenarios = GetReasonsForUncompleteScenarios(FilterRegion);
            IsScenarioComplete = reasonsForUncompleteScenarios.Count == 0;
            ReasonsForUncompleteScenarios = reasonsForUncompleteScenarios;
            // Returning true lets the tool go ahead with the deletion. This handler only
            // recomputes completeness.
            return true;
        }

        /// <summary>
        /// Removes the selected rows' collection points from the scenario after confirmation. The
        /// list, highlight and layer are refreshed even when nothing was selected or the user
        /// answered no.
        /// </summary>
        private void buttonDeleteCp_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (listScenarioLinks.SelectedItems.Count > 0)
                {
                    if (MessageBox.Show("Sind Sie sicher dass Sie die Abholpunkte der ausgewählten Sammelstellen aus dem Planungsprojekt entfernen möchten?",
                            "Abholpunkte aus dem Planungsprojekt entfernen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // Iterates over a copy, because removal can change the selection while the
                        // loop runs.
                        foreach (var link in listScenarioLinks.SelectedItems.Cast<ScenarioLink>().ToList())
                        {
                            scenarioController.RemoveCollectionPoint(link.CollectionPoint);
                        }
                    }
                }

                UpdateScenarioLinkList();
                UpdateHighlight();
                Impl.Instance.RenderingService.UpdateLayerItem(clusterSet, true);

            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen der Behälters", ex);
            }
        }

        /// <summary>
        /// Copies address parts from each selected point onto the arc its link uses. A row without
        /// an arc throws inside the loop, and rows handled before it keep the copied values.
        /// </summary>
        private void menuItemCopySelectedCollectionPointsAddressToArcAddressName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (var link in listScenarioLinks.SelectedItems.Cast<ScenarioLink>())
                {
                    // Street, city and zip code are copied onto the linked arc's address.
                    link.Arc.Address.Street = link.CollectionPoint.Address.Street;
                    link.Arc.Address.City = link.CollectionPoint.Address.City;
                    link.Arc.Address.Zipcode = link.CollectionPoint.Address.Zipcode;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Kopieren des Straßennamens von der Sammelstelle auf die " +
                    "zugeordnete Straße des Abholpunktes", ex);
            }
        }

        /// <summary>
        /// Opens the context menu whose admin-only items ApplyUacs has set; a button without a menu
        /// does nothing.
        /// </summary>
        private void buttonCollectionPoints_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (buttonCollectionPoints.ContextMenu != null)
                {
                    buttonCollectionPoints.ContextMenu.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Menüs für Sammelstellen-Aktionen", ex);
            }
        }

        /// <summary>
        /// Collects every scenario point with no bins and removes their links in one call, without
        /// asking. The lists are not rebuilt here.
        /// </summary>
        private void menuItemRemoveCollectionPointsWithNoVats_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (scenarioController != null && scenarioController.Scenario != null)
                {
                    var pointsToRemove = new List<CollectionPoint>();

                    foreach (var collectionPoint in scenarioController.Scenario.CollectionPoints.ToList())
                    {
                        if (collectionPoint.Vats.Count == 0)
                        {
                            pointsToRemove.Add(collectionPoint);
                        }
                    }

                    scenarioController.Scenario.RemoveLinks(pointsToRemove);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Entfernen aller Sammelstellen ohne Behälter", ex);
            }
        }

        private void menuItemRemoveCollectionPointsWithFilterMismatch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Collection points of the scenario that are not in the current filtered set are
                // removed after confirmation.
                var toRemove = scenarioController.Scenario.CollectionPoints.Except(filteredCollectionPoints).ToList();

                // The count is shown even when it is zero. Example: 120 scenario points of which
                // 100 are in the filter give 20 to remove.
                if (MessageBox.Show($"Es werden {toRemove.Count} Sammelstellen aus dem Planungsprojekt entfernt. Wollen Sie fortfahren?",
                        "Sammelstellen entfernen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    scenarioController.RemoveCollectionPoints(toRemove);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Entfernen der Sammstellen die nicht den Filterkriterien entsprechen", ex);
            }
        }

        /// <summary>
        /// Sets each point's collection side from the arc type of its first linked node: BothSides
        /// gives Beidseitig, any other type Rechtsseitig.
        /// </summary>
        private void menuItemSetCollectionSidesFromScenario_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (scenarioController == null || scenarioController.Scenario == null)
                {
                    throw new UserErrorException("Wählen Sie zuerst ein Planungsprojekt aus!");
                }

                foreach (var point in scenarioController.Scenario.CollectionPoints)
                {
                    foreach (var node in scenarioController.Scenario.GetLinkedNodes(point))
                    {
                        // Only the first linked node is used. The break stops after it, and points
                        // without links keep their side.
                        point.Side = node.Arc.Type == zalnetec.awm.Transport.RoadNetworks.ArcType.BothSides ? CollectionSide.Beidseitig : CollectionSide.Rechtsseitig;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Korrigieren der Sammelseite der verknüpften Sammelstellen", ex);
            }
        }

        /// <summary>
        /// Opens the distances window without blocking; nothing happens without a scenario.
        /// </summary>
        private void menuItemCollectionPointDistances_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (scenarioController != null && scenarioController.Scenario != null)
                {
                    var window = new ScenarioCollectionPointDistancesXUI(scenarioController.Scenario);
                    window.Show();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Mittlere Sammelstellenabstände berechnen'", ex);
            }
        }

        /// <summary>
        /// Copies the position of each point's first link node into its PickupPoint.
        /// </summary>
        private void menuItemCollectionPointSetPickupPositions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (scenarioController != null && scenarioController.Scenario != null)
                {
                    foreach (var point in scenarioController.Scenario.CollectionPoints)
                    {
                        // First() throws for a point without link nodes. The catch below then
                        // aborts the remaining points.
                        point.PickupPoint = scenarioController.Scenario.GetLinkNodes(point).First().Position;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Übernehmen der Abholpunkte aus dem Planungsprojekt", ex);
            }
        }

        /// <summary>
        /// The parameters window is non-modal, so the handler stays detached while it is open.
        /// Controller changes raised meanwhile do not reach this window until it closes and one
        /// refresh runs.
        /// </summary>
        private void editScenarioCreationParameters_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the calculation dialog. Refreshes are suppressed while the
            // parameters window is open, then one refresh runs on close and the handler is
            // re-attached in finally.
            scenarioController.FilteredCollectionPointsChanged -= FilteredCollectionPointsChanged;

            try
            {
                if (scenarioController != null && scenarioController.Scenario != null)
                {
                    var wasTopMost = Topmost;
                    Topmost = false;

                    var wnd = new ScenarioCreationParametersXUI(scenarioController.Scenario, mapHost);
                    wnd.Closed += (a, b) =>
                    {
                        try
                        {
                            Topmost = wasTopMost;
                            FilteredCollectionPointsChanged();
                        }
                        finally
                        {
                            scenarioController.FilteredCollectionPointsChanged += FilteredCollectionPointsChanged;
                        }
                    };

                    wnd.Topmost = true;
                    wnd.Show();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Dialogs Abholpunkte bearbeiten", ex);
                scenarioController.FilteredCollectionPointsChanged += FilteredCollectionPointsChanged;
            }
        }

        /// <summary>
        /// Removes the selected bin's point from every tour of the clustering controller. With no
        /// coverage row selected nothing happens.
        /// </summary>
        private void menuItemRemoveFromAllTours_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedCoverage = GetSelectedBinCoverage();
                if (selectedCoverage != null)
                {
                    // The tours come from the clustering controller, not from clusterSet. The
                    // coverage lists are not refreshed here.
                    foreach (var cluster in clusteringController.Clustering.Clusters)
                    {
                        cluster.Remove(selectedCoverage.Bin.CollectionPoint);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Stamps the current time on the first selected row's point; the pickup-information list
        /// reads this timestamp. The list is not rebuilt here.
        /// </summary>
        private void menuItemSetPickupPointLastChanged_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listScenarioLinks.SelectedItem != null)
                {
                    if (listScenarioLinks.SelectedItem is ScenarioLink link)
                    {
                        link.CollectionPoint.PickupPointLastChange = DateTime.Now;
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Same tool setup as buttonMoveCollectionPoint_MouseUp, started from the context menu.
        /// </summary>
        private void menuItemMoveSelectedCollectionPoint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var tool = new EditCollectionPointToolArcGis("Sammelstelle verschieben", Impl.Instance.RenderingService,
                    PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
                {
                    HasMoveUac = Impl.Instance.IsUacAllowed("Scenarios.Change"),
                    IsSelectEnabled = true,
                    IsMoveEnabled = true,
                    Candidates = filteredCollectionPoints,
                    SelectedObjects = new LinkedList<CollectionPoint>(new[] {
                            (listScenarioLinks.SelectedItem as ScenarioLink)?.CollectionPoint
                        }),
                    Owner = this
                };
                tool.Selected += HandleCollectionPointSelected;
                tool.Moved += HandleCollectionPointMoved;

                mapHost.ActivateMapTool(tool, this);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        private void buttonRemoveLinks_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Links are removed by collection point, so all links of each selected point go,
                // not just the selected row.
                clusteringController.Scenario.RemoveLinks(listScenarioLinks.SelectedItems.Cast<ScenarioLink>().Select(l => l.CollectionPoint));
                // A full refresh follows, because removing links changes the unlinked, broken and
                // not-required lists and the completeness reasons.
                FilteredCollectionPointsChanged();
                Impl.Instance.RenderingService.UpdateLayerItem(clusterSet, true);
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Opens a modal dialog for the selected rows' points. The lists are not refreshed
        /// afterward.
        /// </summary>
        private void buttonSetProperties_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var window = new CollectionPointSetPropertyXUI(listScenarioLinks.SelectedItems.Cast<ScenarioLink>().Select(x => x.CollectionPoint).ToList());
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Uses only the first selected row and copies just the city name.
        /// </summary>
        private void menuItemCopyCollectionPointCityNameToArcCityName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listScenarioLinks.SelectedItem is ScenarioLink scenarioLink)
                {
                    // Links from the unlinked list have no arc, so copying is refused for them.
                    if (scenarioLink.Arc == null)
                    {
                        throw new UserErrorException("Die ausgewählte Sammelstelle ist nicht an das Streckennetz angebunden.");
                    }

                    scenarioLink.Arc.Address.City = scenarioLink.CollectionPoint.Address.City;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }
    }
}
