/*
 * Event handlers for the clustering manager's cluster list: importing, duplicating, merging,
 * integrating, extracting and renaming clusters, the function-key shortcuts, and exports of the
 * selected clusters to files. Every handler works from the shared `controller` (its `Scenario` and
 * `Clustering`), the selection in `listClusters`, the combo boxes `cmbScenario` and
 * `cmbClusterSet`, or `clusterUI.Cluster`, the cluster currently shown in detail. Handlers that
 * change the set of clusters call `UpdateClusterList` afterwards, which rebuilds the list and
 * tries to keep the selection. Most handlers catch every exception and show it through
 * `ExceptionXUI`, so nothing escapes into the WPF event loop. Exports open one save dialog per
 * selected cluster, or one dialog for the whole selection.
 */
using zalnetec.awm.Maps;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste;
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Clustering
{
    /// <summary>
    /// Interaktionslogik für ClusteringManagerXUI.xaml.
    /// </summary>
    public partial class ClusteringManagerXUI : UserControl, IHotKeyHandler
    {
        #region Import/Export

        /// <summary>
        /// Sammelstellen aus Routen extrahieren.
        /// </summary>
        /// <param name="sender">Sender des Events</param>
        /// <param name="e">Event</param>
        private void menuItemImportCollectionPointsFromRoutes_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Importiert Cluster aus XML-Datei.
        /// </summary>
        /// <param name="sender">Sender des Events</param>
        /// <param name="e">Event</param>
        private void menuItemImportClusters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The import dialog is only offered when both a planning project and a clustering
                // are loaded; otherwise the click does nothing.
                if (controller.Scenario != null && controller.Clustering != null)
                {
                    // The dialog is modal, so the refresh below runs only after it closes, and it
                    // runs whether the user imported anything or cancelled.
                    ClusterImportXUI importUI = new ClusterImportXUI(controller);
                    importUI.ShowDialog();

                    //Clustering neu setzen, in allen anderen Fenstern Tourenliste aktualisieren.
                    controller.Clustering = controller.Clustering;
                    // Rebuilds the list so that imported clusters appear in SequenceNumber order.
                    UpdateClusterList();
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Importieren der Cluster", ex);
            }
        }

        #endregion Import/Export

        /// <summary>
        /// Behandelt das Event, dass der Button zum Zusammenführen von Clustern geklickt wurde.
        /// </summary>
        /// <param name="sender">Sender des Events</param>
        /// <param name="e">Event-Arguments</param>
        private void buttonMergeClusters_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the context menu attached to the button on mouse release, so its entries,
                // not the button itself, carry out the merge.
                buttonMergeClusters.ContextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Dupliziert das ausgewählte Cluster.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItemDuplicateCluster_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the primary selected item is duplicated, even when several clusters are
                // selected.
                Cluster cluster = listClusters.SelectedItem as Cluster;

                if (cluster != null)
                {
                    // The copy is created through the controller; what the two true flags control
                    // is decided there.
                    Cluster newCluster = controller.CreateCluster(cluster, true, true);

                    UpdateClusterList();

                    // Runs after UpdateClusterList, which first restores the old selection; this
                    // then moves the selection to the copy so it is the one shown.
                    listClusters.SelectedItem = newCluster;
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Duplizieren des Clusters", ex);
            }
        }

        /// <summary>
        /// Vereint einige Cluster in ein neues Cluster.
        /// </summary>
        /// <param name="sender">Sender des Events</param>
        /// <param name="e">Event-Arguments</param>
        private void menuItemMergeCluster_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing happens without a loaded project and clustering, but the finally block
                // below still refreshes the selected cluster's map layer.
                if (controller.Scenario != null && controller.Clustering != null)
                {
                    //Nachschauen, welche Cluster für das Vereinen ausgewählt wurden.
                    List<Cluster> clusters = listClusters.SelectedItems.Cast<Cluster>().ToList();

                    // The selection is copied into a list up front, so the clusters to merge are
                    // fixed before any dialog opens.
                    if (clusters.Count > 0)
                    {
                        //Fragen ob Tour neu angelegt werden soll oder ob eine existierende
                        //Tour geändert werden soll.
                        Tours.SelectTourXUI tourUI = new Tours.SelectTourXUI();

                        // If the tour selection dialog is not confirmed, nothing is merged.
                        bool? erg = tourUI.ShowDialog();

                        if (erg.Value)
                        {
                            Tours.Tour tour = null;
                            // Stays false when a new tour is created; the question about deleting
                            // the old clusters is only asked when merging into an existing tour.
                            bool deleteMergedClusters = false;
                            // SelectedTour set means the user picked an existing tour; null means
                            // a new tour must be named and created.
                            if (tourUI.SelectedTour != null)
                            {
                                //Cluster mit einer bereits existierenden Tour verschmelzen.
                                //Die alten Cluster löschen?
                                MessageBoxResult res = MessageBox.Show("Wollen Sie die alten Cluster löschen?", "Cluster löschen", MessageBoxButton.YesNo);
                                if (res == MessageBoxResult.Yes)
                                {
                                    deleteMergedClusters = true;
                                }
                                tour = tourUI.SelectedTour;
                            }
                            else
                            {
                                // Eine neue Tour anlegen.
                                Visuals.SimpleTextInputXUI dlg = new Visuals.SimpleTextInputXUI("Name der neuen Tour");
                                // Only an OK in the name dialog creates the tour; cancelling ends
                                // the whole merge.
                                if (dlg.ShowDialog() == true)
                                {
                                    tour = new Tours.Tour();
                                    tour.FirstFraction = tourUI.SelectedFraction;
                                    tour.Name = dlg.Value;
                                    // The new tour is registered in the resources before the merge
                                    // runs, so it stays registered even if Merge throws
                                    // afterwards.
                                    Impl.Instance.Resources.Add(tour);
                                }
                                else
                                {
                                    // Returning from inside try still runs the finally block, so
                                    // the layer of the selected cluster is redrawn anyway.
                                    return;
                                }
                            }
                            // DoWait shows a wait indicator with this message while the action
                            // runs.
                            App.MainDesktop.waitXUI.DoWait("Cluster werden übertragen...", () =>
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    // Whichever thread DoWait uses for the action,
                                    // Dispatcher.Invoke runs the merge, the list rebuild and the
                                    // selection change on this control's UI thread, because
                                    // listClusters may only be touched there.
                                    Cluster mergedCluster = controller.Merge(clusters, tour, deleteMergedClusters);
                                    UpdateClusterList();
                                    listClusters.SelectedItem = mergedCluster;
                                });
                            });
                        }
                    }
                    else
                    {
                        MessageBox.Show("Sie müssen mindestens zwei Cluster auswählen", "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Vereinen der Cluster", ex);
            }
            finally
            {
                // Runs on every path, including errors and cancelled dialogs, and redraws
                // whichever cluster is selected at that point, usually the merged one.
                Impl.Instance.RenderingService.UpdateLayerItem(listClusters.SelectedItem as Cluster);
            }
        }

        /// <summary>
        /// Integriert einzelne Cluster in andere Cluster.
        /// </summary>
        /// <param name="sender">Behält automatische Eventparameter bei</param>
        /// <param name="e">Behält automatische Eventparameter bei</param>
        private void menuItemIntegrateCluster_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The project combo box may hold an empty string as an entry, so an empty string
                // counts as no selection, just like null.
                if (cmbScenario.SelectedItem == null || string.Empty.Equals(cmbScenario.SelectedItem))
                    throw new Zalnetec.Library.UserErrorException("Sie müssen ein Planungsprojekt auswählen!");

                if (cmbClusterSet.SelectedItem == null)
                    throw new Zalnetec.Library.UserErrorException("Sie müssen eine Planungsvariante auswählen!");

                //Für dieses Cluster kann die Integration eingeleitet werden.
                ClusterIntegrationXUI integrationUI = new ClusterIntegrationXUI(
                    cmbClusterSet.SelectedItem as ClusterSet,
                    clusterUI.Cluster
                );

                // Show is non-modal, so the handler returns at once and the integration window
                // works on its own with the chosen cluster set and the cluster shown in clusterUI.
                integrationUI.Show();
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Integrieren eines Clusters", ex);
            }
        }

        /// <summary>
        /// Extrahiert die nicht reingefahrenen Adressen eines Clusters in ein neues Cluster
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItemExtractCluster_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same checks as for integration: a project that is neither null nor an empty
                // string, and a selected planning variant, otherwise a UserErrorException is
                // shown.
                if (cmbScenario.SelectedItem == null || string.Empty.Equals(cmbScenario.SelectedItem))
                    throw new Zalnetec.Library.UserErrorException("Sie müssen ein Planungsprojekt auswählen!");

                if (cmbClusterSet.SelectedItem == null)
                    throw new Zalnetec.Library.UserErrorException("Sie müssen eine Planungsvariante auswählen!");

                // Uses clusterUI.Cluster, the cluster currently displayed in detail, not the
                // selection in listClusters.
                var extractionUi = new ClusterExtractionXUI(
                    cmbClusterSet.SelectedItem as ClusterSet,
                    clusterUI.Cluster
                );

                // Non-modal: the extraction window stays open while the user goes on working in
                // the manager.
                extractionUi.Show();
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Extrahieren eines Clusters", ex);
            }
        }

        /// <summary>
        /// Aktualisiert die Anzeige der Tourliste.
        /// </summary>
        private void UpdateClusterList()
        {
            // Dispatcher.Invoke lets callers on any thread use this method; called on the UI
            // thread it runs synchronously. Exceptions are shown inside the lambda and never reach
            // the caller.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    //Sortierung speichern
                    System.Windows.Data.ListCollectionView collView = (System.Windows.Data.ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(listClusters.ItemsSource);
                    // Holds the SortDescriptions of the current default view, a reference to that
                    // view's collection rather than a copy. Only its first entry is re-applied at
                    // the end.
                    System.ComponentModel.SortDescriptionCollection sorting = null;
                    if (collView != null)
                        sorting = collView.SortDescriptions;

                    // The selection is saved before ItemsSource is cleared, because clearing it
                    // drops the selection.
                    Cluster selectedCluster = listClusters.SelectedItem as Cluster;
                    // Clearing ItemsSource first makes the list rebind to the new list below
                    // instead of keeping the old items.
                    listClusters.ItemsSource = null;

                    // Without a controller or clustering the list stays empty, and neither the
                    // selection nor the displayed cluster is reset.
                    if (controller != null && controller.Clustering != null)
                    {
                        // A fresh copy ordered by SequenceNumber; for example, clusters with
                        // numbers 3, 1, 2 are listed as 1, 2, 3. A List gives a ListCollectionView
                        // as default view, which the cast at the end depends on.
                        listClusters.ItemsSource = new List<Cluster>(controller.Clustering.Clusters.OrderBy(x => x.SequenceNumber));

                        // The old selection is only restored if that very cluster object is still
                        // part of the clustering, for example not after it was deleted by a merge.
                        if (selectedCluster != null && controller.Clustering.Clusters.Contains(selectedCluster))
                        {
                            listClusters.SelectedItem = selectedCluster;
                        }
                        else
                        {
                            // When the selected cluster has gone, the detail view is cleared as
                            // well, so it does not keep showing a removed cluster.
                            listClusters.SelectedItem = null;
                            SetDisplayedCluster(null);
                        }
                    }

                    //Sichtbarkeit der Tourlisten setzen.
                    UpdateShowHideClusterLists();

                    //Sortierung zurücksetzen
                    if (sorting != null && sorting.Count > 0)
                    {
                        // The default view of the new list is fetched again and the remembered
                        // first sort is added to it, so a column sort the user set survives the
                        // rebuild.
                        collView = (System.Windows.Data.ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(listClusters.ItemsSource);
                        collView.SortDescriptions.Add(sorting.First());
                    }
                }
                catch (Exception ex)
                {
                    Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Aktualisieren der Tourenliste", ex);
                }
            });
        }

        /// <summary>
        /// Benennt das Clustering um.
        /// </summary>
        /// <param name="sender">Sender des Events.</param>
        /// <param name="e">Event.</param>
        private void menuItemRenameClustering_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a selected planning variant the click does nothing.
                if (cmbClusterSet.SelectedItem != null)
                {
                    ClusterSet clustering = cmbClusterSet.SelectedItem as ClusterSet;
                    Visuals.SimpleTextInputXUI dlg = new Visuals.SimpleTextInputXUI("Planungsvariante umbennen");
                    // The dialog starts with the current name, so the user edits it rather than
                    // typing it anew.
                    dlg.Value = clustering.Name;

                    bool? dlgRes = dlg.ShowDialog();
                    // Only a confirmed dialog renames; cancelling leaves the name unchanged.
                    if (dlgRes.Value)
                    {
                        clustering.Name = dlg.Value;

                        //Clustering umbenennen
                        cmbClusterSet.Items.Refresh();

                        //Event aushängen
                        cmbClusterSet.SelectionChanged -= cmbClusterSet_SelectionChanged;
                        // Setting null and then the same object makes the combo box display the
                        // new name. With the handler detached, cmbClusterSet_SelectionChanged does
                        // not run for either assignment, so the clustering is not reloaded.
                        cmbClusterSet.SelectedItem = null;
                        cmbClusterSet.SelectedItem = clustering;

                        //Eventhandler wieder einhängen.
                        cmbClusterSet.SelectionChanged += cmbClusterSet_SelectionChanged;
                    }
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Umbenennen des Clusterings", ex);
            }
        }

        #region IHotKeyHandler Members

        /// <summary>
        /// Behandelt die F-Tasten
        /// </summary>
        /// <param name="key">Taste</param>
        public void HandleHotKey(Key key)
        {
            // Every key goes first to each sub-handler in subHotKeyHandlers, and then this control
            // handles it as well; no handler can stop the key from going further.
            foreach (var subHotKeyHandler in subHotKeyHandlers)
            {
                subHotKeyHandler.HandleHotKey(key);
            }

            // F3 zooms the map to the selected cluster's bounding box, or, with nothing selected,
            // to the whole road network of the project if there is one.
            if (key == Key.F3)
            {
                // With several clusters selected, only the primary SelectedItem decides the zoom.
                if (this.listClusters.SelectedItem != null)
                {
                    mapHost.BestViewForBounds((this.listClusters.SelectedItem as Cluster).GetBoundingBox());
                }
                else
                {
                    if (controller != null)
                    {
                        if (controller.Scenario != null)
                        {
                            // If the controller, the scenario or its network is missing, F3 does
                            // nothing.
                            zalnetec.awm.Transport.RoadNetworks.RoadNetwork network = controller.Scenario.Network;
                            if(network != null)
                            {
                                mapHost.BestViewForBounds(network.GetBoundingBox());
                            }
                        }
                    }
                }
            }
            else if (key == Key.F4)
            {
                // F4 and F5 reuse the select-all and select-none handlers, passing null as event
                // arguments, so those handlers must not read e.
                this.buttonSelectAll_MouseUp(this, null);
            }
            else if (key == Key.F5)
            {
                this.buttonSelectNone_MouseUp(this, null);
            }
            else if (key == Key.F6)
            {
                // F6 and F7 only run when the user has the permissions named here; without them
                // the key is ignored without a message.
                if(Impl.Instance.IsUacAllowed("collectionpoints.change"))
                {
                    this.menuItemMoveCollectionPoints_Click(this, null);
                }
            }
            else if (key == Key.F7)
            {
                if (Impl.Instance.IsUacAllowed("collectionpoints.change") && Impl.Instance.IsUacAllowed("scenarios.change"))
                {
                    this.menuItemChangePickupPoints_Click(this, null);
                }

            }
            else if (key == Key.F9)
            {
                if (this.listClusters.SelectedItem != null)
                {
                    this.menuItemRouteEdit_Click(this, null);
                }
            }
            else if (key == Key.F10)
            {
                if (Impl.Instance.IsUacAllowed("pointroutes.pointroutesfromarcroutes"))
                {
                    if (this.listClusters.SelectedItem != null)
                    {
                        this.menuItemCreatePointRoute_Click(this, null);
                    }
                }
            }
            else if (key == Key.F11)
            {
                // F11 starts the route simulation for the selected clusters, only with the
                // clustering.change permission and at least one selection.
                if ((Impl.Instance.IsUacAllowed("clustering.change")))
                {
                    if (this.listClusters.SelectedItems.Count > 0)
                    {
                        this.menuItemClusterSetRouteSimulation_Click(this, null);
                    }
                }
            }
            else if (key == Key.F12)
            {
                if ((Impl.Instance.IsUacAllowed("clustering.optimization")))
                {
                    if (this.listClusters.SelectedItems.Count > 0)
                    {
                        // Clusters with AutoOptimizationLocked set are left out; if every selected
                        // cluster is locked, F12 ends without asking anything.
                        var clusters = this.listClusters.SelectedItems.Cast<Cluster>().Where(x => x.AutoOptimizationLocked == false).ToList();
                        if (clusters.Any() == false)
                        {
                            return;
                        }

                        // The dialog's default button is Yes, so pressing Enter starts the
                        // calculation; only No cancels it.
                        if (MessageBox.Show("Wollen Sie die Routenberechnung für die ausgewählten und nicht gesperrten Abfuhrgebiete starten?", "Routenberechnung starten", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.No)
                        {
                            return;
                        }

                        // Recorded before the optimization runs, so the handler below reactivates
                        // and redraws the routes of exactly the clusters that had an active route
                        // at that moment, whatever the optimization does to the flag.
                        var clustersWithActiveRoutes = clusters.Where(c => c.RouteIsActive).ToList();

                        // Only the unlocked clusters from the list above go to the optimization,
                        // together with the current scenario and clustering.
                        var optimization = new Clustering.Optimization.ClusterHeuristicOptimizationXUI(
                            controller.Scenario,
                            controller.Clustering,
                            clusters
                        );

                        // Runs once the optimization reports that it has finished: simulate every
                        // optimized cluster, redraw the routes that were active, then update the
                        // route status of all optimized clusters.
                        optimization.OptimizationFinished += () =>
                        {
                            foreach (var cluster in clusters)
                            {
                                try
                                {
                                    // AnalyseWithSimulation returns null when the user cancels, so
                                    // a cancelled simulation leaves SimulationError as it was.
                                    this.AnalyseWithSimulation(cluster);
                                }
                                catch(Exception ex)
                                {
                                    // One failing cluster does not stop the loop; its error
                                    // message is stored on the cluster and the next cluster is
                                    // simulated.
                                    cluster.SimulationError = ex.Message;
                                }
                            }

                            // The map and layer updates are dispatched to the UI thread of this
                            // control.
                            this.Dispatcher.Invoke(() =>
                            {

                                // Map updates are switched off while the flags and layers change,
                                // so the map is not redrawn once for each route.
                                Impl.Instance.RenderingService.MapUpdateDisabled = true;

                                try
                                {
                                    // Sets RouteIsActive back to true on the clusters whose routes
                                    // were active before the optimization.
                                    clustersWithActiveRoutes.ForEach(c => c.RouteIsActive = true);

                                    Impl.Instance.RenderingService.UpdateLayerItems(
                                        clustersWithActiveRoutes.Select(c => c.Route).ToList(),
                                        true
                                    );
                                }
                                finally
                                {
                                    // In finally, so map updates are switched on again even if
                                    // changing a flag or updating the layers throws.
                                    Impl.Instance.RenderingService.MapUpdateDisabled = false;
                                }
                            });

                            // Runs for every optimized cluster, also those whose simulation failed
                            // or was cancelled.
                            this.UpdateRouteStatus(clusters);
                        };

                        // Starts the optimization; the handler above only runs when
                        // OptimizationFinished is raised.
                        optimization.Execute();
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Selektierte Cluster-Sammelstellen im Excel-Format exportieren.
        /// </summary>
        /// <param name="sender">Sender des Events</param>
        /// <param name="e">Event</param>
        private void menuItemExportCollectionPointList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks for one file per selected cluster; the default name combines a fixed prefix
                // with the cluster name.
                foreach (Cluster cc in this.listClusters.SelectedItems)
                {
                    Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();
                    saveDlg.Filter = "Excel-Datei|*.xlsx|CSV-Datei|*.csv";
                    saveDlg.FileName = string.Format("Sammelstellenliste-{0}", cc.Name);

                    Nullable<bool> saveResult = saveDlg.ShowDialog();

                    // GetValueOrDefault treats a null dialog result like a cancel.
                    if (saveResult.GetValueOrDefault())
                    {
                        zalnetec.awm.Waste.CollectionPoints.CollectionPointSerializer writer = new zalnetec.awm.Waste.CollectionPoints.CollectionPointSerializer(
                            Impl.Instance.Resources
                        );

                        writer.Write(
                            cc.CollectionPoints.ToList(),
                            saveDlg.FileName,
                            new List<zalnetec.awm.Waste.Fraction>() { cc.FirstFraction },
                            Configuration.PrisatraLibraryConfiguration.Instance.CollectionPoints.CpExportView);
                    }
                    else
                    {
                        // A cancelled save dialog asks whether to stop the whole export: Yes ends
                        // the loop, No skips only this cluster and goes on with the next one.
                        if (MessageBox.Show("Wollen Sie den gesamten Exportvorgang abbrechen?", "Vorgang abbrechen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            return;
                        }

                        //Zum nächsten Cluster wechseln
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Exportieren der Cluster als Sammelstellenliste", ex);
            }
        }

        /// <summary>
        /// Exportiert die Straßenliste für die Cluster
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItemExportStreetList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // One CSV file per selected cluster; cancelling a dialog skips that cluster and
                // opens the dialog for the next one without asking.
                foreach (Cluster cc in this.listClusters.SelectedItems)
                {
                    //Dialog zum Speichern der Datei aufpoppen lassen
                    Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();
                    saveDlg.FileName = cc.Name;
                    saveDlg.Filter = "CSV-Datei|*.csv";
                    saveDlg.DefaultExt = "csv";

                    Nullable<bool> saveResult = saveDlg.ShowDialog();

                    // Only a confirmed dialog writes this cluster's street list to the chosen
                    // file.
                    if (saveResult.GetValueOrDefault())
                    {
                        //Exportieren
                        zalnetec.awm.Planning.Clustering.Export.ClusterStreetListExporter clusterStreetListExporter = new Export.ClusterStreetListExporter();
                        clusterStreetListExporter.Write(saveDlg.FileName, cc);
                    }
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Exportieren der Straßenliste", ex);
            }
        }

        /// <summary>
        /// Exportiert die statische Auswertung für die Cluster.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItemExportAnalysis_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Unlike the per-cluster exports, all selected clusters go into one analysis file.
                List<Cluster> clusters = new List<Cluster>();
                foreach (Cluster cc in this.listClusters.SelectedItems)
                {
                    clusters.Add(cc);
                }

                //Dialog zum Speichern der Datei aufpoppen lassen
                Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();
                // The clustering name is passed through ToValidFilename before it becomes part of
                // the suggested file name.
                saveDlg.FileName = "Statische Auswertung Tourenplanung " + Zalnetec.Library.Extensions.FilenameExtensions.ToValidFilename(controller.Clustering.Name);
                saveDlg.Filter = "Excel-Datei (.xlsx)|*.xlsx|CSV-Datei (.csv)|*.csv";
                saveDlg.DefaultExt = "xlsx";
                saveDlg.AddExtension = true;

                Nullable<bool> saveResult = saveDlg.ShowDialog();

                if (saveResult.GetValueOrDefault())
                {
                    //Exportieren
                    var writer = new zalnetec.awm.Planning.Clustering.Analysis.Static.ClusterStaticAnalysisExporter();
                    // After writing, Process.Start opens the file with the application the shell
                    // has registered for its extension.
                    writer.Write(saveDlg.FileName, clusters);

                    //Datei anzeigen.
                    System.Diagnostics.Process.Start(saveDlg.FileName);
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Auswerten des Clusters", ex);
            }
        }

        /// <summary>
        /// Exportiert die Straßen/Hausnummernliste für die Cluster
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItemExportStreetHousenumberList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // One dialog per selected cluster for the street and house number list; a
                // cancelled dialog skips that cluster.
                foreach (Cluster cc in this.listClusters.SelectedItems)
                {
                    //Dialog zum Speichern der Datei aufpoppen lassen
                    Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();
                    saveDlg.FileName = cc.Name;
                    saveDlg.Filter = "CSV-Datei|*.csv|TXT-Datei|*.txt";
                    // FilterIndex is 1-based, so 2 preselects the TXT filter, which matches
                    // DefaultExt "txt".
                    saveDlg.FilterIndex = 2;
                    saveDlg.DefaultExt = "txt";

                    Nullable<bool> saveResult = saveDlg.ShowDialog();

                    if (saveResult.GetValueOrDefault())
                    {
                        //Exportieren
                        zalnetec.awm.Planning.Clustering.Export.ClusterAddressListExporter clusterAddressListExporter = new Export.ClusterAddressListExporter();
                        clusterAddressListExporter.WriteStreetAndHousenumbers(saveDlg.FileName, cc);
                    }
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Exportieren der Straßen/Hausnummernliste", ex);
            }
        }

        /// <summary>
        /// Exportiert die vollständige Straßenzuordnungstabelle.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItemExportClusterAssignment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // One file for the whole selection, named Straßenzuordnungstabelle by default.
                Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();
                saveDlg.Filter = "CSV-Datei|*.csv";
                saveDlg.FileName = "Straßenzuordnungstabelle";

                Nullable<bool> saveResult = saveDlg.ShowDialog();
                if (saveResult.GetValueOrDefault())
                {
                    //Exportieren
                    zalnetec.awm.Planning.Clustering.Export.ClusterAssignmentExporter writer = new Export.ClusterAssignmentExporter();
                    // GetSelectedClusters passes a copy of the selection, so the exporter works on
                    // a fixed list.
                    writer.WriteFullAssignmentTable(GetSelectedClusters(), saveDlg.FileName);
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Exportieren der vollständigen Straßenzuordnungstabelle", ex);
            }
        }

        private void menuItemExportClusterKmlFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a loaded clustering the handler does nothing, because the default file
                // name comes from the clustering's name.
                if (controller != null && controller.Clustering != null)
                {
                    Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();
                    saveDlg.Filter = "KML-Datei|*.kml";
                    saveDlg.FileName = controller.Clustering.Name;
                    if (saveDlg.ShowDialog().GetValueOrDefault())
                    {
                        //Exportieren
                        var exporter = new Export.KMLClusterExporter();
                        // All selected clusters are written into one KML file; what the two true
                        // flags switch on is decided by KMLClusterExporter.
                        exporter.Write(GetSelectedClusters(), saveDlg.FileName, true, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Exportieren der Cluster als KML-Datei", ex);
            }
        }

        /// <summary>
        /// Exportiert die Adresse mit den zugeordneten Clustern.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        private void menuItemExportAddressWithClusterMapping_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (controller != null && controller.Clustering != null)
                {
                    var exportXui = new Export.ClusterAddressTourMappingExportXUI(controller.Scenario);
                    exportXui.Show();
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Exportieren der Cluster als Adressliste mit Tourzuordnung", ex);
            }
        }

        /// <summary>
        /// Erstellt aus einer Statistik-Austria-Straßenliste und den Clustern die Sprengeldatei.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event.</param>
        private void menuItemExportSprengelBravetix_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Two dialogs in order: first the input street list is opened and read through the
                // exporter's constructor, then the output file is chosen.
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Title = "Statistik-Austria-Straßenliste";
                dlg.Filter = "CSV-Datei|*.csv";
                // Cancelling the open dialog skips the second dialog as well.
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    //Einlesen der Statistik Austria Straßenliste
                    var sprengelExporter = new Export.ClusterSprengelBravetixExporter(dlg.FileName);
                    //Exportieren
                    Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();
                    saveDlg.Filter = "CSV-Datei|*.csv";
                    // The suggested output name is the clustering name passed through
                    // ToValidFilename.
                    saveDlg.FileName = Zalnetec.Library.Extensions.FilenameExtensions.ToValidFilename(controller.Clustering.Name);
                    if (saveDlg.ShowDialog().GetValueOrDefault())
                    {
                        // Writes the file for all selected clusters and then confirms it with a
                        // message box.
                        sprengelExporter.Write(saveDlg.FileName, listClusters.SelectedItems.Cast<Cluster>());

                        MessageBox.Show("Sprengeldatei wurde erfolgreich exportiert!");
                    }
                }
            }
            catch (Exception e2)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Exportieren des Sprengeldatei", e2);
            }
        }

        /// <summary>
        /// Exportiert für jede Sammelstelle die Identifikation.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event.</param>
        private void menuItemExportCollectionPointIds_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // One file per selected cluster; the default name already ends in .csv because
                // this dialog sets no filter or DefaultExt.
                foreach (Cluster cc in this.listClusters.SelectedItems)
                {
                    Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();
                    saveDlg.FileName = string.Format("{0}-Sammelstellen-IDs.csv", cc.Name);

                    Nullable<bool> saveResult = saveDlg.ShowDialog();

                    if (saveResult.GetValueOrDefault())
                    {
                        zalnetec.awm.Planning.Clustering.Export.ClusterCollectionPointIdSerializer exporter = new Export.ClusterCollectionPointIdSerializer();
                        exporter.Write(cc, saveDlg.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Exportieren der Touren als ID-Liste der Sammelstellen", ex);
            }
        }

        /// <summary>
        /// Exportiert für jeden Streckenabschnitt der Route die Identifikation.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event.</param>
        private void menuItemExportArcRouteSectionIds_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (Cluster cc in this.listClusters.SelectedItems)
                {
                    // Clusters without a route are skipped without opening a dialog, so the user
                    // only sees dialogs for clusters that have one.
                    if (cc.Route != null)
                    {
                        Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();
                        saveDlg.FileName = string.Format("{0}-Streckenabschnitte-IDs.csv", cc.Name);

                        Nullable<bool> saveResult = saveDlg.ShowDialog();

                        if (saveResult.GetValueOrDefault())
                        {
                            zalnetec.awm.Transport.ArcRoutes.Serialization.ArcRouteSectionIdSerializer exporter = new Transport.ArcRoutes.Serialization.ArcRouteSectionIdSerializer();
                            exporter.Write(cc.Route, saveDlg.FileName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Exportieren der Touren als ID-Liste der Sammelstellen", ex);
            }
        }

        /// <summary>
        /// Copies the current selection into a new list, so later changes to the selection do not
        /// affect an export that is already running. An empty selection gives an empty list.
        /// </summary>
        private IEnumerable<Cluster> GetSelectedClusters()
        {
            var clusters = new List<Cluster>();
            foreach (Cluster cc in this.listClusters.SelectedItems)
            {
                clusters.Add(cc);
            }

            return clusters;
        }

        /// <summary>
        /// Behandelt das Event, dass ein Clusterroutensimulationsevent geklickt wurde 
        /// </summary>
        /// <param name="sender">Sender des Events.</param>
        /// <param name="e">Event.</param>
        private void menuItemClusterRouteSimulation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Simulates clusterUI.Cluster, the cluster shown in detail, not the list
                // selection.
                var result = this.AnalyseWithSimulation(clusterUI.Cluster);

                // A null result means the user cancelled the simulation, and then no result window
                // is opened.
                if (result != null)
                {
                    Planning.Clustering.Analysis.ClusterRouteSimulationResultsXUI window = new Analysis.ClusterRouteSimulationResultsXUI(
                        Impl.Instance.Resources,
                        new List<Analysis.RouteSimulation.ClusterRouteSimulationResult>()
                        {
                            result
                        }
                    );
                    window.Show();
                    window.BringIntoView();
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Auswerten des Clusters", ex);
            }
        }

        /// <summary>
        /// Exportiert die Tabelle mit der Planungsübersicht.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void menuItemExportClusteringOverview_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty selection is turned into a UserErrorException, which the catch below
                // shows as a message.
                if(this.listClusters.SelectedItems.Count == 0)
                {
                    throw new Zalnetec.Library.UserErrorException("Sie müssen zumindest eine Tour auswählen");
                }

                Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();
                saveDlg.Filter = "CSV-Datei|*.csv";
                if (saveDlg.ShowDialog().GetValueOrDefault())
                {
                    // The file is overwritten (append is false) and written in Encoding.Default,
                    // the platform's default encoding; the using block closes the writer even if a
                    // line throws.
                    using (System.IO.StreamWriter csv = new System.IO.StreamWriter(saveDlg.FileName, false, System.Text.Encoding.Default))
                    {
                        csv.WriteLine("Tour;Fahrzeug;Start;Ende;Entladestelle;Entladedauer;Sammelstellen;Einwohner;Behälter 2-Rad;Behälter 4-Rad;Behälter gesamt;Gewicht (t);Volumen (m³)");

                        foreach(Cluster c in this.listClusters.SelectedItems)
                        {
                            // Values are in the same order as the header columns; the weight and
                            // volume are divided by 1000, so for example 12500 becomes 12.5 in the
                            // (t) and (m³) columns.
                            var line = new object[]
                            {
                                c.Tour.ToStringIfNotNull(),
                                c.Vehicle.ToStringIfNotNull(),
                                c.Begin.ToStringIfNotNull(),
                                c.End.ToStringIfNotNull(),
                                c.DumpLocation.ToStringIfNotNull(),
                                c.DumpDuration.ToString(),
                                c.NrOfCollectionPoints.ToString(),
                                c.Inhabitants,
                                c.FirstFractionSmallVatCount,
                                c.FirstFractionLargeVatCount,
                                c.FirstFractionVatCount,
                                c.FirstFractionWeight / 1000d,
                                c.FirstFractionVolume / 1000d
                            };

                            // string.Join calls ToString on each value, which formats numbers by
                            // the current culture; under a German culture 12.5 is written as 12,5,
                            // which works with the semicolon separator.
                            csv.WriteLine(string.Join(";", line));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Exportieren der Planungsübersicht", ex);
            }
        }

        /// <summary>
        /// Wraps ScenarioHelper.AnalyseClusterWithSimulation and turns a cancellation by the user
        /// into a null result; any other exception goes on to the caller.
        /// </summary>
        private Planning.Clustering.Analysis.RouteSimulation.ClusterRouteSimulationResult AnalyseWithSimulation(Cluster cluster)
        {
            try
            {
                return Scenarios.ScenarioHelper.AnalyseClusterWithSimulation(cluster);
            }
            catch (Zalnetec.Library.UserCancelledException)
            {
                // Bei Abbruch
            }

            // Only reached after a UserCancelledException; callers treat null as nothing to show
            // or store.
            return null;
        }
    }
}
