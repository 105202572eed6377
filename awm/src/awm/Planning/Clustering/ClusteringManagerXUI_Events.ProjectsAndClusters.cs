/*
 * Handles the UI events of the clustering manager: picking a planning project, picking one of its
 * planning variants (cluster sets), selecting clusters, creating and deleting items, and starting
 * optimization dialogs and map edit tools. Choosing a project loads it inside a wait dialog and
 * fills the variant combo. Choosing a variant activates its map layer, fills the cluster list and
 * selects the first cluster, and that selection in turn updates the detail view and the map. The
 * handlers share controller.Scenario, controller.Clustering, clusterUI.Cluster and the
 * RenderingService.MapUpdateDisabled flag. That flag is raised before layers are switched and
 * lowered once a cluster selection has been handled. PropertyChanged subscriptions on the road
 * network and the displayed cluster are added and removed as the selection moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Symbology;
using Zalnetec.Library.Visuals;
using zalnetec.awm;
using zalnetec.awm.ArcGis.MapTools.Planning.Clustering;
using zalnetec.awm.Configuration;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Planning.Clustering.Assignment;
using zalnetec.awm.Planning.Clustering.Optimization;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using log4net;

namespace zalnetec.awm.Planning.Clustering
{
    public partial class ClusteringManagerXUI : UserControl, IHotKeyHandler
    {
        #region EVENTHANDLERS
        /// <summary>
        /// The old project is torn down before the new one is loaded: the map tool is closed,
        /// handlers are detached, layers are deactivated and controller.Scenario is cleared. Only
        /// then is the selected name resolved.
        /// </summary>
        private void cmbScenario_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // close my tool
                mapHost.DeactivateMapTool(this);

                // remove event handlers
                if (controller.Scenario != null && controller.Clustering != null)
                {
                    // Detaching here keeps RoadNetwork_PropertyChanged from reacting to a network
                    // that is no longer the current one. That handler reads
                    // controller.Scenario.Network, which would then point to another object or be
                    // null.
                    if (controller.Scenario.Network != null)
                    {
                        // remove property change handler
                        controller.Scenario.Network.PropertyChanged -= RoadNetwork_PropertyChanged;
                        controller.Scenario.Network.IsActive = false;
                    }

                    // Every cluster of the old clustering is unhooked, not only the displayed one.
                    // This covers whichever cluster SetDisplayedCluster last subscribed.
                    foreach (Cluster cl in controller.Clustering.Clusters)
                    {
                        cl.PropertyChanged -= Cluster_PropertyChanged;
                    }
                }

                // disable layer, i can not remove it
                if (controller.Clustering != null)
                {
                    // Map updates are paused before the layer is deactivated. The shown code
                    // lowers the flag again in listClusters_SelectionChanged, in
                    // cmbClusterSet_SelectionChanged when the new variant has no clusters, and
                    // after heuristic optimization.
                    Impl.Instance.RenderingService.MapUpdateDisabled = true;
                    controller.Clustering.IsActive = false;
                }

                // Clearing the scenario first means a failed or empty lookup below leaves no
                // project selected rather than the previous one.
                controller.Scenario = null;

                // Both a null selection and an empty-string entry count as "no project" and only
                // clear the variant list.
                if (cmbScenario.SelectedItem != null && !String.Empty.Equals(cmbScenario.SelectedItem))
                {
                    // Inside the wait callback, every control access goes through
                    // Dispatcher.Invoke, while the resource lookup runs outside those calls. The
                    // callback is therefore written so that it can run off the UI thread.
                    App.MainDesktop.waitXUI.DoWait("Planungsprojekt wird geladen...", () =>
                    {
                        string scenarioName = null;
                        Dispatcher.Invoke(() =>
                        {
                            scenarioName = cmbScenario.SelectedItem.ToString();
                        });

                        if (!string.IsNullOrEmpty(scenarioName))
                        {
                            // The combo entry's text is used as the resource key, so the combo
                            // items must be project names.
                            controller.Scenario = Impl.Instance.Resources.Get<Scenario>(scenarioName);
                        }

                        Dispatcher.Invoke(() =>
                        {
                            // The source is reset to null before it is reassigned, so the combo is
                            // cleared even when no scenario was found.
                            cmbClusterSet.ItemsSource = null;

                            if (controller.Scenario != null)
                            {
                                cmbClusterSet.ItemsSource = controller.Scenario.Clusterings;

                                // Network visibility starts from the road network render option.
                                // The subscription keeps the checkbox in step when IsActive is
                                // changed elsewhere.
                                if (controller.Scenario.Network != null)
                                {
                                    // show my road network
                                    controller.Scenario.Network.IsActive = RenderRoadNetwork;

                                    // watch for change of visibility
                                    controller.Scenario.Network.PropertyChanged += RoadNetwork_PropertyChanged;
                                }

                                // The first synchronized variant is preselected, otherwise the
                                // first one. For example, variants [A, B(sync), C(sync)] select B,
                                // and [A, B] select A. Setting SelectedItem runs
                                // cmbClusterSet_SelectionChanged, which loads the variant.
                                if (controller.Scenario.Clusterings.Count > 0)
                                {
                                    if (controller.Scenario.Clusterings.Any(x => x.IsSynchronized))
                                    {
                                        cmbClusterSet.SelectedItem = controller.Scenario.Clusterings.First(x => x.IsSynchronized);
                                    }
                                    else
                                    {
                                        cmbClusterSet.SelectedItem = controller.Scenario.Clusterings.First();
                                    }
                                }
                            }
                        });
                    });
                }
                else
                {
                    // With no project chosen, nothing is loaded and only the variant list is
                    // emptied.
                    cmbClusterSet.ItemsSource = null;
                }
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Laden des Planungsprojekts", exc);
            }
        }

        /// <summary>
        /// Switches the active clustering: the old layer is deactivated, the new one activated, and
        /// the cluster list, DataContext, tours, vehicles and route status are rebuilt for it.
        /// </summary>
        private void cmbClusterSet_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // close my tool
                mapHost.DeactivateMapTool(this);

                // unselect
                if (controller.Clustering != null)
                {
                    Impl.Instance.RenderingService.MapUpdateDisabled = true;
                    controller.Clustering.IsActive = false;
                }

                controller.Clustering = null;
                // The variant is assigned null first and then the selected item. An item that is
                // not a ClusterSet becomes null through the as cast.
                controller.Clustering = cmbClusterSet.SelectedItem as ClusterSet;

                if (controller.Clustering != null)
                {
                    // Updates stay paused while the new layer is activated, so drawing waits until
                    // a cluster selection has been handled.
                    Impl.Instance.RenderingService.MapUpdateDisabled = true;
                    controller.Clustering.IsActive = true;
                }

                // Clearing the displayed cluster also removes its PropertyChanged handler. List
                // and DataContext are reset before they are refilled below.
                SetDisplayedCluster(null);
                listClusters.ItemsSource = null;
                DataContext = null;

                if (controller.Clustering != null)
                {
                    UpdateClusterList();
                    // Selecting the first cluster raises listClusters_SelectionChanged, which
                    // lowers MapUpdateDisabled. With zero clusters no selection event follows, so
                    // the flag is lowered here instead.
                    if (controller.Clustering.Clusters.Count > 0)
                    {
                        listClusters.SelectedItem = controller.Clustering.Clusters[0];
                    }
                    else
                    {
                        Impl.Instance.RenderingService.MapUpdateDisabled = false;
                    }

                    // DataContext is set only after the list has been refilled, so the bindings
                    // see the new clustering.
                    DataContext = controller.Clustering;

                    LoadTours();
                    LoadVehicles();
                    
                }
                if (controller.Clustering != null)
                {
                    // Route status of every cluster of the variant is refreshed on a separate
                    // thread (see UpdateRouteStatus).
                    UpdateRouteStatus(controller.Clustering.Clusters);
                }
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Auswählen der Planungsvariante", exc);
            }
        }

        
        /// <summary>
        /// Opens the button's context menu (new project, variant or cluster) on mouse down.
        /// </summary>
        private void buttonNew_MouseDown(object sender, MouseButtonEventArgs e)
        {
            buttonNew.ContextMenu.IsOpen = true;
        }

        private void menuItemNewScenario_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SimpleTextInputXUI nameInput;
                bool? nameDialogResult;
                SelectRoadNetworkXUI roadNetworkUi;
                // The loop runs until a free name and a road network have both been chosen.
                // Cancelling the name dialog leaves without creating anything. A name that already
                // exists shows an error and asks again, and so does cancelling the network dialog.
                do
                {
                    nameInput = new SimpleTextInputXUI("Name des neuen Projektes");
                    nameDialogResult = nameInput.ShowDialog();
                    if (!nameDialogResult.Value) return;
                    // The name is checked with ExistsAnywhere, so a clash anywhere in the
                    // resources counts, not only among loaded projects.
                    if (Impl.Instance.Resources.ExistsAnywhere<Scenario>(nameInput.Value))
                    {
                        MessageBox.Show("Ein Projekt mit diesem Namen existiert bereits!\r\nBitte geben Sie einen anderen Namen ein.", "Name bereits vergeben", MessageBoxButton.OK, MessageBoxImage.Error);
                        continue;
                    }

                    roadNetworkUi = new SelectRoadNetworkXUI();
                    if (roadNetworkUi.ShowDialog() == true) break;

                } while (true);
                Scenario scenario = new Scenario();
                scenario.Name = nameInput.Value;
                scenario.Network = roadNetworkUi.SelectedObject;
                // The project is registered before it is selected by name. If the combo's items
                // contain that name, cmbScenario_SelectionChanged then loads it back through
                // Resources.Get.
                Impl.Instance.Resources.Add(scenario);
                cmbScenario.SelectedItem = scenario.Name;                
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Erstellen des neuen Planungsprojekts", exc);
            }
        }

        /// <summary>
        /// Creates an empty variant bound to the current project, adds it to Clusterings (the
        /// variant combo's source) and selects it, which loads it through
        /// cmbClusterSet_SelectionChanged. Nothing happens without a project or when the name
        /// dialog is cancelled.
        /// </summary>
        private void menuItemNewClusterSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (controller.Scenario != null)
                {
                    SimpleTextInputXUI nameInput = new SimpleTextInputXUI("Name der Planungsvariante");
                    if (nameInput.ShowDialog().Value)
                    {
                        ClusterSet clusterSet = new ClusterSet();
                        clusterSet.Name = nameInput.Value;
                        clusterSet.Scenario = controller.Scenario;
                        controller.Scenario.Clusterings.Add(clusterSet);
                        cmbClusterSet.SelectedItem = clusterSet;
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Erstellen des Clusterings", exc);
            }
        }

        /// <summary>
        /// A cluster is built from the chosen tour by the controller. The list is refreshed before
        /// the new cluster is selected, so the item is already present when the selection is set.
        /// </summary>
        private void menuItemNewCluster_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (controller.Scenario != null && controller.Clustering != null)
                {
                    // show tour selection
                    SelectTourXUI tourSelection = new SelectTourXUI();
                    if (tourSelection.ShowDialog() == true)
                    {
                        Tour tour = tourSelection.SelectedTour;
                        if (tour != null)
                        {
                            Cluster cluster = controller.CreateCluster(tour);
                            UpdateClusterList();
                            listClusters.SelectedItem = cluster;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Erstellen einer neuen Tour", exc);
            }
        }

        /// <summary>
        /// Only opens the export context menu; the export actions live in its items.
        /// </summary>
        private void buttonExport_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                buttonExport.ContextMenu.IsOpen = true;
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Menüs zum Exportieren von Clustern", exc);
            }
        }

        /// <summary>
        /// Opens the render options menu that holds the checkboxes handled by
        /// cbRenderingOption_Clicked.
        /// </summary>
        private void buttonRenderOptions_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                buttonRenderOptions.ContextMenu.IsOpen = true;
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Öffnen der Darstellungsoptionen", exc);
            }
        }

        /// <summary>
        /// The coverage button reuses the menu item handler, passing the control itself as sender.
        /// </summary>
        private void buttonCoverage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.menuItemCoverage_Click(this, e);
        }

        /// <summary>
        /// The clicked checkbox is told apart by name. The road network box toggles the network
        /// layer, the street names box redraws active routes, and any other box copies every
        /// clustering render flag at once.
        /// </summary>
        private void cbRenderingOption_Clicked(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).Name.Equals(cbRoadNetwork.Name))
            {
                // Without a project or network this box changes nothing.
                if (controller.Scenario?.Network != null)
                {
                    controller.Scenario.Network.IsActive = this.RenderRoadNetwork;
                }
            }
            else if (((CheckBox)sender).Name.Equals(cbStreetNames.Name))
            {
                // Street names are drawn on routes, so only routes of listed clusters whose route
                // layer is active are redrawn.
                Impl.Instance.RenderingService.RenderClusterSetConfiguration.RenderStreetNames = RenderStreetNames;
                // update all routes
                foreach (Cluster c in listClusters.Items)
                {
                    if (c.Route != null && c.Route.IsActive)
                    {
                        Impl.Instance.RenderingService.UpdateLayerItem(c.Route, true);
                    }
                }
            }
            else
            {
                // All flags are copied together whichever box fired, so the configuration always
                // matches every checkbox. The clustering layer is then redrawn once.
                Impl.Instance.RenderingService.RenderClusterSetConfiguration.RenderClustering = this.RenderClustering;
                Impl.Instance.RenderingService.RenderClusterSetConfiguration.RenderCollectionPoints = this.RenderCollectionPoints;
                Impl.Instance.RenderingService.RenderClusterSetConfiguration.RenderScenarioLinks = this.RenderScenarioLinks;
                Impl.Instance.RenderingService.RenderClusterSetConfiguration.RenderCollectionsPerYear = this.RenderCollectionsPerYear;
                Impl.Instance.RenderingService.RenderClusterSetConfiguration.RenderBins = this.RenderBins;
                Impl.Instance.RenderingService.RenderClusterSetConfiguration.RenderClusterNames = this.RenderClusterNames;
                Impl.Instance.RenderingService.RenderClusterSetConfiguration.RenderAllAssignedClusterColors = this.RenderAllAssignedClusterColors;
                Impl.Instance.RenderingService.RenderClusterSetConfiguration.RenderAllClustersInOneColor = this.RenderAllClustersInOneColor;
                Impl.Instance.RenderingService.RenderClusterSetConfiguration.RenderCollectionPointTypeIcons = this.RenderCollectionPointTypeIcons;
                Impl.Instance.RenderingService.RenderClusterSetConfiguration.RenderAssignedCollectionPointsOnly = this.RenderAssignedCollectionPointsOnly;
                Impl.Instance.RenderingService.RenderClusterSetConfiguration.RenderOnlyCollectionPointsWithMatchingArcCategory = this.RenderOnlyCollectionPointsWithMatchingArcCategory;

                Impl.Instance.RenderingService.UpdateLayerItem(controller.Clustering, true);
            }
        }

        /// <summary>
        /// Opens the save context menu.
        /// </summary>
        private void buttonSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                buttonSave.ContextMenu.IsOpen = true;
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler", exc);
            }
        }

        /// <summary>
        /// The import menu is a separate menu opened below the import button.
        /// </summary>
        private void buttonImport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // show import options
            importMenu.Placement = PlacementMode.Bottom;
            importMenu.PlacementTarget = buttonImport;
            importMenu.IsOpen = true;
        }

        /// <summary>
        /// The clicked color swatch carries its Cluster in Tag. The row is selected first, then a
        /// WinForms color dialog opens with the current color. The new color is applied only on OK.
        /// </summary>
        private void Rectangle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Cluster c = (sender as System.Windows.Shapes.Rectangle).Tag as Cluster;
                if (c != null)
                {
                    listClusters.SelectedItem = c;

                    Zalnetec.Library.Visuals.ColorChooser.ColorChooser cc = new Zalnetec.Library.Visuals.ColorChooser.ColorChooser();
                    // set current color
                    cc.Color = c.Color;

                    if (WinFormsDialogHelper.ShowDialog(cc, this) == System.Windows.Forms.DialogResult.OK)
                    {
                        // apply new color
                        c.Color = cc.Color;
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Ändern der Farbe des Abfuhrgebietes", exc);
            }
        }
        
        /// <summary>
        /// Runs the route status refresh on a new thread so the UI keeps going. The sequence is
        /// copied into a list at the start of the loop, and each cluster is then updated in turn.
        /// </summary>
        private void UpdateRouteStatus(IEnumerable<Cluster> clusters)
        {
            new Thread(() =>
            {
                Stopwatch sw = Stopwatch.StartNew();

                foreach (Cluster cluster in clusters.ToList())
                {
                    cluster.UpdateRouteStatus(false);
                }
                sw.Stop();
            }).Start();
        }

        /// <summary>
        /// Syncs the detail view, the rendering selection and the active edit tool with the list
        /// selection, then lets the map redraw.
        /// </summary>
        private void listClusters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Zalnetec.Library.Visuals.WPFDataGrid list = sender as Zalnetec.Library.Visuals.WPFDataGrid;
                // SelectionChanged bubbles up from selectors nested inside the grid. Requiring the
                // grid as OriginalSource ignores those events.
                if (list == null || e.OriginalSource != list) return; // no child should trigger this event

                if (listClusters.SelectedItem != null)
                {
                    
                    // The detail view changes only when exactly one row is selected. For example,
                    // with three rows selected it keeps showing the cluster it showed before.
                    if (listClusters.SelectedItems.Count == 1)
                    {
                        SetDisplayedCluster(listClusters.SelectedItem as Cluster);                    
                    }

                    if (clusterUI.Cluster != null)
                    {
                        // The rendering configuration's selected cluster follows the detail view,
                        // not the full list selection.
                        Impl.Instance.RenderingService.RenderClusterSetConfiguration.SelectedCluster = clusterUI.Cluster;
                    }

                    // An edit tool that is already active receives the whole multi-selection.
                    EditClusterToolArcGis tool = mapHost.CurrentMapToolArcGis as EditClusterToolArcGis;
                    if (tool != null) tool.SelectedClusters = listClusters.SelectedItems.Cast<Cluster>().ToList();

                    Impl.Instance.RenderingService.UpdateLayerItem(controller.Clustering, false);


                }
                // The flag is lowered even when the selection is empty, which ends the pause
                // started by a project or variant switch.
                Impl.Instance.RenderingService.MapUpdateDisabled = false;
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Auswählen eines Clusters", exc);
            }
        }

        /// <summary>
        /// Moves the single PropertyChanged subscription from the previously displayed cluster to
        /// the new one, so at most the displayed cluster is watched through this path. Passing null
        /// just unhooks.
        /// </summary>
        private void SetDisplayedCluster(Cluster cluster)
        {
            if (clusterUI.Cluster != null)
            {
                clusterUI.Cluster.PropertyChanged -= Cluster_PropertyChanged;
            }

            clusterUI.Cluster = cluster;

            if (cluster != null)
            {
                cluster.PropertyChanged += Cluster_PropertyChanged;
            }
        }

        /// <summary>
        /// Reacts to changes of the watched cluster. A route activity change updates the route
        /// column checkbox and redraws that cluster's route. A group name change rebuilds the show
        /// and hide menus.
        /// </summary>
        private void Cluster_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(Cluster.RouteIsActive)))
            {
                try
                {
                    // Unchecked is detached while IsChecked is set in code, so
                    // cbRouteColumn_Unchecked does not run for this update. The finally block
                    // reattaches it even if an exception is thrown.
                    cbRouteColumn.Unchecked -= cbRouteColumn_Unchecked;
                    // Wenn auch nur 1x im tatsächlichen Status angezeigt wir die Checkbox gesetzt.
                    cbRouteColumn.IsChecked = controller.Clustering.Clusters.Any(c => c.RouteIsActive);
                    // The box is enabled only while it is checked. If no cluster has an active
                    // route, it is unchecked and disabled.
                    cbRouteColumn.IsEnabled = cbRouteColumn.IsChecked.GetValueOrDefault();
                }
                finally
                {
                    cbRouteColumn.Unchecked += cbRouteColumn_Unchecked;
                }

                Cluster cluster = sender as Cluster;
                if (cluster != null)
                {
                    // Only the route of the cluster that raised the event is redrawn.
                    Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
                }
            }
            else if (e.PropertyName.Equals(nameof(Cluster.GroupName)))
            {
                // The menu rebuild is queued on the dispatcher instead of running inside the
                // property change notification.
                this.Dispatcher.BeginInvoke(new Action(UpdateShowHideClusterLists));
            }
        }

        /// <summary>
        /// Mirrors the network's IsActive into RenderRoadNetwork and the checkbox, so a change made
        /// outside this control shows up in the render options. The checkbox update is queued on
        /// the dispatcher.
        /// </summary>
        private void RoadNetwork_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsActive"))
            {
                // initiate render option change event
                this.RenderRoadNetwork = controller.Scenario.Network.IsActive;
                this.Dispatcher.BeginInvoke(new Action(() => { cbRoadNetwork.IsChecked = this.RenderRoadNetwork; }));
            }
        }

        /// <summary>
        /// The first two items of each menu are kept and everything after them is removed. Then one
        /// show item and one hide item are added per distinct group name, sorted. For example,
        /// groups B, A, B give items for A and B.
        /// </summary>
        private void UpdateShowHideClusterLists()
        {
            this.Dispatcher.Invoke(() =>
            {
                while (buttonSelectAll.ContextMenu.Items.Count > 2)
                {
                    buttonSelectAll.ContextMenu.Items.RemoveAt(buttonSelectAll.ContextMenu.Items.Count - 1);
                }
                while (buttonSelectNone.ContextMenu.Items.Count > 2)
                {
                    buttonSelectNone.ContextMenu.Items.RemoveAt(buttonSelectNone.ContextMenu.Items.Count - 1);
                }

                foreach (string groupName in controller.Clustering.Clusters.Select(x => x.GroupName).Distinct().OrderBy(x => x))
                {
                    MenuItem showItem = new MenuItem();
                    showItem.Header = groupName + " einblenden";
                    // The click handler captures groupName and reads controller.Clustering only
                    // when clicked, so it acts on the clustering current at that moment.
                    showItem.Click += (object s, RoutedEventArgs e1) =>
                    {
                        SetClustersSelected(controller.Clustering.Clusters.Where(x => x.GroupName == groupName), true);
                    };
                    buttonSelectAll.ContextMenu.Items.Add(showItem);
                    
                    MenuItem hideItem = new MenuItem();
                    hideItem.Header = groupName + " ausblenden";
                    hideItem.Click += (object s, RoutedEventArgs e1) =>
                    {
                        SetClustersSelected(controller.Clustering.Clusters.Where(x => x.GroupName == groupName), false);
                    };
                    buttonSelectNone.ContextMenu.Items.Add(hideItem);
                }
            });
        }

        /// <summary>
        /// The route calculation button runs the heuristic optimization with a null event argument.
        /// </summary>
        private void buttonCalculateRoutes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            menuItemHeuristicOptimization_Click(sender, null);
        }

        /// <summary>
        /// Opens the heuristic optimization window for the selected clusters. It needs a project, a
        /// variant and a displayed cluster, and does nothing when no row is selected.
        /// </summary>
        private void menuItemHeuristicOptimization_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (controller.Scenario != null && controller.Clustering != null && clusterUI.Cluster != null)
                {
                    List<Cluster> selectedClusters = listClusters.SelectedItems.Cast<Cluster>().ToList();
                    if(!selectedClusters.Any())
                    {
                        return;
                    }

                    // Clusters whose route was active before the run are recorded now. After the
                    // run only those get their route reactivated and redrawn.
                    List<Cluster> clustersWithActiveRoutes = selectedClusters.Where(c => c.RouteIsActive).ToList();

                    ClusterHeuristicOptimizationXUI optimizationUI = new ClusterHeuristicOptimizationXUI(controller.Scenario, 
                        controller.Clustering, listClusters.SelectedItems.Cast<Cluster>());

                    // The completion handler marshals onto the UI thread. Map updates are paused
                    // for the batch and resumed in finally, even if the redraw throws.
                    optimizationUI.OptimizationFinished += () =>
                    {
                        // Aktiviere genuzte Routen und rendere sie neu in der Karte
                        this.Dispatcher.Invoke(() =>
                        {
                            Impl.Instance.RenderingService.MapUpdateDisabled = true;
                            try
                            {
                                clustersWithActiveRoutes.ForEach(c => c.RouteIsActive = true);
                                Impl.Instance.RenderingService.UpdateLayerItems(clustersWithActiveRoutes.Select(c => c.Route).ToList(), true);
                            }
                            finally
                            {
                                Impl.Instance.RenderingService.MapUpdateDisabled = false;
                            }
                        });
                    };

                    // The window is shown modelessly, so this handler returns before the
                    // optimization finishes.
                    optimizationUI.Show();
                }
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Erstellen des Dialogs für Clusteroptimierung", exc);
            }
        }

        /// <summary>
        /// Same guards as the heuristic variant, but it passes a copied list of the selected
        /// clusters and reactivates no routes afterwards.
        /// </summary>
        private void menuItemCplexOptimization_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (controller.Scenario != null && controller.Clustering != null && clusterUI.Cluster != null)
                {
                    List<Cluster> selectedClusters = new List<Cluster>();
                    foreach (Cluster cluster in listClusters.SelectedItems)
                    {
                        selectedClusters.Add(cluster);
                    }
                    ClusterCplexOptimizationXUI optimizationUI = new ClusterCplexOptimizationXUI(controller.Scenario, controller.Clustering, selectedClusters);
                    optimizationUI.Show();
                }
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Erstellen des Dialogs für Clusteroptimierung", exc);
            }
        }
        
        /// <summary>
        /// Activates a map tool for selecting, creating and deleting clusters. Its candidates are
        /// all collection points of the project, and its clusters come from the chosen variant, or
        /// null if none is chosen. The fourth argument is the inverse of the matching-arc-category
        /// render option.
        /// </summary>
        private void buttonEditCluster_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (controller.Scenario == null) return;
            EsriRenderingService renderingService = Impl.Instance.RenderingService;
            int clickRadius = PrisatraLibraryConfiguration.Instance.Search.ClickRadius;
            List<Cluster> clusters = (cmbClusterSet.SelectedItem as ClusterSet)?.Clusters.ToList();
            EditClusterToolArcGis clusterTool = new EditClusterToolArcGis(renderingService, clickRadius, clusters, !RenderOnlyCollectionPointsWithMatchingArcCategory, ClusterAssignmentModeHandler)
            {
                IsSelectEnabled = true, IsCreateEnabled = true, IsDeleteEnabled = true,
                Candidates = controller.Scenario.CollectionPoints.ToList(),
                SelectedClusters = listClusters.SelectedItems.Cast<Cluster>().ToList()
            };
            // Clusters found by the tool on the map are handled by HandleClustersFound.
            clusterTool.OnClustersFound += HandleClustersFound;
            mapHost.ActivateMapTool(clusterTool, this);
        }

        /// <summary>
        /// A single found cluster is used directly. Otherwise, if a collection point was hit, a
        /// dialog lets the user pick clusters. If neither applies, or the dialog is cancelled,
        /// nothing changes.
        /// </summary>
        private void HandleClustersFound(EditClusterToolArcGis sender, ICollection<Cluster> foundClusters, CollectionPoint selectedCollectionPoint)
        {
            // use one directly if there is only one
            ICollection<Cluster> clusters = null;

            if (foundClusters.Count == 1)
            {
                clusters = new List<Cluster> { foundClusters.First() };
            }
            else if (selectedCollectionPoint != null)
            {
                CollectionPointClusterListXUI ui = new CollectionPointClusterListXUI(this.controller, selectedCollectionPoint, this.mapHost);
                if (ui.ShowDialog() == true && ui.SelectedClusters != null)
                {
                    clusters = ui.SelectedClusters;
                }
            }

            if (clusters != null)
            {
                // scroll to the cluster
                listClusters.SelectedItems.Clear();
                // The list selection is replaced by the chosen clusters and each is scrolled into
                // view, so the last one ends up visible. The tool's own selection is then set to
                // match.
                foreach (Cluster cluster in clusters)
                {
                    listClusters.SelectedItems.Add(cluster);
                    listClusters.ScrollIntoView(cluster);
                }
                sender.SelectedClusters = clusters;
            }
        }

        /// <summary>
        /// Deletes the selected clusters after a confirmation that lists their names. The selection
        /// is copied first, so the loops do not run over the live selection.
        /// </summary>
        private void buttonDeleteClusters_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                List<Cluster> selectedClusters = new List<Cluster>();
                foreach(Cluster cluster in listClusters.SelectedItems)
                {
                    selectedClusters.Add(cluster);
                }
                if (selectedClusters.Count > 0)
                {
                    StringBuilder msg = new StringBuilder("Wollen Sie die ausgewählten Abfuhrgebiete:\r\n");
                    foreach (Cluster c in selectedClusters)
                    {
                        msg.AppendLine("- " + c.Name);
                    }
                    // The message states that tours remain in the master data; only the clusters
                    // are deleted.
                    msg.AppendLine("wirklich löschen?\r\nDie Touren bleiben in den Stammdaten erhalten.");

                    if (MessageBox.Show(msg.ToString(), "Abfuhrgebiete löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        foreach (Cluster c in selectedClusters)
                        {
                            controller.Delete(c);
                        }
                    }

                    // The list is refreshed even when the user answered No.
                    UpdateClusterList();
                }
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Löschen der Abfuhrgebiete", exc);
            }
        }


        /// <summary>
        /// Starts a drawing tool for a region of exactly one selected cluster. Any other count
        /// shows a message and stops.
        /// </summary>
        private void buttonRegionTool_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (listClusters.SelectedItems.Count != 1)
            {
                MessageBox.Show("Es muss genau ein Abfuhrgebiet ausgewählt sein!");
                return;
            }
            if (controller.Scenario != null && controller.Clustering != null)
            {
                EsriRenderingService renderingService = Impl.Instance.RenderingService;
                int clickRadius = PrisatraLibraryConfiguration.Instance.Search.ClickRadius;
                List<Cluster> clusters = (cmbClusterSet.SelectedItem as ClusterSet)?.Clusters.ToList();

                EditClusterToolArcGis tool = new EditClusterToolArcGis(renderingService, clickRadius, clusters, !RenderOnlyCollectionPointsWithMatchingArcCategory, ClusterAssignmentModeHandler)
                {
                    IsDrawEnabled = true,
                    ClusteringController = controller,
                    SelectedClusters = new List<Cluster>() { (Cluster)listClusters.SelectedItem }
                };
                // The tool asks for a tour through HandleClusterExtracting and reports new
                // clusters through HandleClusterCreated.
                tool.ClusterExtracting += HandleClusterExtracting;
                tool.ClusterCreated += HandleClusterCreated;
                mapHost.ActivateMapTool(tool, this);
            }
        }

        /// <summary>
        /// Returns the tour chosen in the dialog, or null if the dialog is cancelled.
        /// </summary>
        private Tour HandleClusterExtracting()
        {
            SelectTourXUI ui = new SelectTourXUI();
            if (ui.ShowDialog() == true)
            {
                return ui.SelectedTour;
            }
            return null;
        }

        /// <summary>
        /// Refreshes the list so a cluster created by the drawing tool shows up.
        /// </summary>
        private void HandleClusterCreated()
        {
            UpdateClusterList();
        }

        /// <summary>
        /// Opens a non-modal dialog that assigns collection points to the selected cluster. It
        /// requires a project and a selected row.
        /// </summary>
        private void menuItemImportCollectionPointsFromFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (controller.Scenario != null && listClusters.SelectedItem != null)
                {
                    ClusterAssignmentByCollectionPointsXUI ui = new ClusterAssignmentByCollectionPointsXUI(controller.Clustering, listClusters.SelectedItem as Cluster, this.mapHost);
                    ui.Show();
                }
            }
            catch(Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen des Dialogs", exc);
            }
        }

        #endregion

    }
}
