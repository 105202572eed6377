/*
 * Event handlers for the clustering panel's menus and buttons: they act on the cluster or clusters
 * selected in listClusters, on the shared controller (its Clustering and Scenario) and on the map
 * in mapHost. Most handlers open a dialog or map tool, change cluster, route, tour or
 * collection-point data, and then ask Impl.Instance.RenderingService to redraw the affected layer
 * item. Several map tools are wired back to handlers here, which confirm deletions and redraw
 * after moves. Handlers wrap their work in try/catch and report failures through ExceptionXUI, so
 * a UserErrorException thrown inside a try reaches the user as a message.
 */
using zalnetec.awm.Data;
using zalnetec.awm.Database;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Tools;
using zalnetec.awm.Maps.Tools.Scenarios;
using zalnetec.awm.Maps.Tools.Waste.CollectionPoints;
using zalnetec.awm.Planning.Clustering.Analysis;
using zalnetec.awm.Planning.Clustering.Analysis.Parameters;
using zalnetec.awm.Planning.Clustering.Assignment;
using zalnetec.awm.Planning.Clustering.Export;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Visuals;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.ArcGis.MapTools.Planning.Scenarios;
using zalnetec.awm.ArcGis.MapTools.Waste.CollectionPoints;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using Zalnetec.Library.Visuals;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Esri.ArcGISRuntime.UI;
using zalnetec.awm.Transport.ArcRoutes.Serialization;

namespace zalnetec.awm.Planning.Clustering
{
    /// <summary>
    /// Interaction logic for ClusteringManagerXUI.xaml
    /// </summary>
#pragma warning disable CA1010
#pragma warning disable CS1591

    public partial class ClusteringManagerXUI : UserControl, IHotKeyHandler
    {
        /// <summary>
        /// Exports the selected cluster's route as a PNG. It temporarily switches the map to show
        /// only this cluster, then restores the previous render flags and active clusters. If
        /// nothing is selected, it does nothing. A missing or empty route raises a
        /// UserErrorException, which the catch block shows.
        /// </summary>
        private async void menuItemArcRouteExportScreenshot_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A non-Cluster selection also yields null and ends the handler silently.
                var cluster = listClusters.SelectedItem as Cluster;
                if (cluster != null)
                {
                    if (cluster.Route is ArcRoute route && route.Sections.Count > 0)
                    {
                        // The route name is passed through ToValidFilename so it can serve as the
                        // suggested file name.
                        var dialog = new SaveFileDialog { Filter = "PNG-Dateien|*.png", FileName = route.Name.ToValidFilename() };
                        if (dialog.ShowDialog() == true)
                        {
                            // Each render flag is saved before it is overwritten, so the same four
                            // flags can be restored in the same way after the export.
                            var previousRenderScenarioLinks = RenderScenarioLinks;
                            RenderScenarioLinks = false;

                            // The active set must be captured before the loop below deactivates
                            // every cluster, or the restore step would have nothing to go back to.
                            var previousActiveClusters = controller.GetActiveClusters();
                            foreach (var c in controller.Clustering.Clusters)
                                c.IsActive = false;

                            cluster.IsActive = true;

                            var previousRenderOnlyCollectionPointsWithMatchingArcCategory = RenderOnlyCollectionPointsWithMatchingArcCategory;
                            RenderOnlyCollectionPointsWithMatchingArcCategory = true;

                            var previousRenderAllAssignedColors = RenderAllAssignedClusterColors;
                            RenderAllAssignedClusterColors = true;

                            var previousRenderAllClustersInOneColor = RenderAllClustersInOneColor;
                            RenderAllClustersInOneColor = true;

                            // Redrawing here lets the map show the single-cluster view before the
                            // confirmation box appears, so the user can inspect it first.
                            Impl.Instance.RenderingService.UpdateLayerItem(cluster, true);


                            // Answering No skips the export but still falls through to the restore
                            // steps below.
                            if (MessageBox.Show("Screenshot speichern?", "Screenshot speichern?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                // ExportImageAsync captures the map view as currently drawn, and
                                // ToImageSourceAsync converts it to a WPF image source. The result
                                // is cast to BitmapSource for GetBitmap.
                                var img = await (await mapHost.MapView.ExportImageAsync()).ToImageSourceAsync();
                                var bitmap = mapHost.GetBitmap(img as BitmapSource);
                                var factory = new ScreenshotFactory();
                                // The factory draws the route overlay onto the same bitmap
                                // instance, and that instance is then saved.
                                factory.CreateArcRouteScreenshot(route, mapHost, bitmap);
                                bitmap.Save(dialog.FileName);
                            }

                            RenderScenarioLinks = previousRenderScenarioLinks;
                            RenderOnlyCollectionPointsWithMatchingArcCategory = previousRenderOnlyCollectionPointsWithMatchingArcCategory;
                            RenderAllAssignedClusterColors = previousRenderAllAssignedColors;
                            RenderAllClustersInOneColor = previousRenderAllClustersInOneColor;

                            // Only clusters that were active before are switched back on. The
                            // exported cluster keeps IsActive = true even if it was inactive
                            // before, because nothing sets it back to false.
                            foreach (var c in controller.Clustering.Clusters)
                                if (previousActiveClusters.Contains(c))
                                    c.IsActive = true;

                            // A second redraw brings the map back in line with the restored flags.
                            Impl.Instance.RenderingService.UpdateLayerItem(cluster, true);
                        }
                    }
                    else
                        throw new UserErrorException("Für diese Tour wurde noch keine Route berechnet!");
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Route als Screenshot", ex);
            }
        }

        /// <summary>
        /// Prints the map as it is currently shown, with the route overlay drawn on top. Unlike the
        /// file export, it changes no render flags or active clusters first, so the printout shows
        /// whatever clusters are visible.
        /// </summary>
        private async void menuItemArcRoutePrintScreenshot_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listClusters.SelectedItem is Cluster cluster)
                {
                    // The route must be an ArcRoute with at least one section. Otherwise the same
                    // user error as in the export is shown.
                    if (cluster.Route is ArcRoute route && route.Sections.Count > 0)
                    {
                        var img = await (await mapHost.MapView.ExportImageAsync()).ToImageSourceAsync();
                        var bitmap = mapHost.GetBitmap(img as BitmapSource);
                        var factory = new ScreenshotFactory();
                        factory.CreateArcRouteScreenshot(route, mapHost, bitmap);
                        factory.Print(bitmap);
                    }
                    else
                        throw new UserErrorException("Für diese Tour wurde noch keine Route berechnet!");
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Route als Screenshot", ex);
            }
        }

        /// <summary>
        /// Lets the user attach an existing stored route to the selected cluster.
        /// </summary>
        private void menuItemRouteAssign_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cluster = listClusters.SelectedItem as Cluster;
                if (cluster != null)
                {
                    var xui = new SelectRouteXUI(cluster.Tour.Name);
                    // Only route proxies without a cluster on the scenario's network are offered.
                    // The database object is cast to PrisatraDatabaseFacade, so a different
                    // database type throws, and the catch block reports it.
                    xui.Items = ((PrisatraDatabaseFacade)Impl.Instance.Resources.Database).GetRouteProxiesWithNoCluster(cluster.Set.Scenario.Network.Id);

                    // The full route is loaded from the chosen proxy only after the dialog is
                    // confirmed. Cancelling leaves the cluster's route unchanged.
                    if (xui.ShowDialog() == true)
                        cluster.Route = ((PrisatraDatabaseFacade)Impl.Instance.Resources.Database).GetRouteFromProxy(xui.SelectedItem);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Zuordnen der Route", ex);
            }
        }

        /// <summary>
        /// Starts manual route creation for the selected cluster in a modeless ArcRouteEditXUI.
        /// </summary>
        private void menuItemNewRoute_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cluster = listClusters.SelectedItem as Cluster;
                // Short-circuit evaluation shows the confirmation only when a route already
                // exists. A cluster without a route goes straight to the editor.
                if (cluster != null && (cluster.Route == null || MessageBox.Show("Diese Tour hat bereits eine Route. Wollen Sie die Route verwerfen und selbst eine neue Route erstellen?", "Route existiert bereits", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes))
                {
                    // The existing route is replaced by an empty ArcRoute before the editor opens.
                    // The editor then works on the cluster's new route, and the old one is gone
                    // even if the editor is closed without edits.
                    cluster.Route = new ArcRoute();
                    var xui = new ArcRouteEditXUI(cluster, mapHost);
                    xui.Show();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen einer neuen Route", ex);
            }
        }

        /// <summary>
        /// Writes the selected cluster's route to a KML file. The user picks which parts to
        /// include.
        /// </summary>
        private void menuItemArcRouteExportKml_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cluster = listClusters.SelectedItem as Cluster;
                // Clusters without a route are ignored without any message.
                if (cluster != null && cluster.Route != null)
                {
                    var dialog = new SaveFileDialog();
                    dialog.FileName = string.Format("{0}.kml", cluster.Name);
                    dialog.Filter = "KML-Datei|*.kml";

                    if (dialog.ShowDialog() == true)
                    {
                        var serializer = new KmlRouteSerializer();

                        // These labels are matched by exact string in the Contains calls below.
                        // Renaming one here without changing the matching check turns that export
                        // option off.
                        var optionsRouteExport = new List<string>();
                        optionsRouteExport.Add("Routenverlauf");
                        optionsRouteExport.Add("Sammelstellen");
                        optionsRouteExport.Add("Altitude");

                        var optionsForm = new CheckBoxOptionsXUI("Welche Objekte wollen Sie exportieren?", optionsRouteExport);
                        if (optionsForm.ShowDialog() == true)
                        {
                            // Each selected label becomes one bool argument. For example, ticking
                            // only "Sammelstellen" writes with false, true, false.
                            serializer.Write(cluster.Route, dialog.FileName, optionsForm.SelectedOptions.Contains("Routenverlauf"), optionsForm.SelectedOptions.Contains("Sammelstellen"), optionsForm.SelectedOptions.Contains("Altitude"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Route als KML-Datei", ex);
            }
        }

        /// <summary>
        /// Renames the tour of the selected cluster. Clusters without a tour are skipped.
        /// </summary>
        private void menuItemRenameTour_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cluster = listClusters.SelectedItem as Cluster;
                if (cluster != null && cluster.Tour != null)
                {
                    var xui = new SimpleTextInputXUI("Neuer Name eingeben", false);
                    xui.Value = cluster.Tour.Name;
                    if (xui.ShowDialog() == true)
                    {
                        // An empty name is ignored, so a tour can't be renamed to nothing.
                        // UpdateClusterList refreshes the list so it shows the new name.
                        if (!String.IsNullOrEmpty(xui.Value))
                        {
                            cluster.Tour.Name = xui.Value;
                            UpdateClusterList();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Umbennen der Tour", ex);
            }
        }

        /// <summary>
        /// Assigns a tour to the cluster currently shown in clusterUI, which may differ from the
        /// list selection used by the other handlers.
        /// </summary>
        private void menuItemSetTour_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cluster = clusterUI.Cluster;
                if (cluster != null)
                {
                    var xui = new SelectTourXUI();
                    // The tour dialog is preset with the cluster's first fraction.
                    xui.SelectedFraction = cluster.FirstFraction;
                    if (xui.ShowDialog() == true)
                    {
                        cluster.Tour = xui.SelectedTour;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen der Tour für das Abfuhrgebiet", ex);
            }
        }

        /// <summary>
        /// Copies the selected cluster through the controller, then refreshes the list. Route
        /// status is recalculated for the new copy only.
        /// </summary>
        private void menuItemCopyCluster_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cluster = listClusters.SelectedItem as Cluster;
                if (cluster != null)
                {
                    var copy = controller.CreateCluster(cluster, true, true);
                    UpdateClusterList();

                    UpdateRouteStatus(new List<Cluster>(new Cluster[] { copy }));
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Kopieren der Route", ex);
            }
        }

        /// <summary>
        /// Keeps two settings in step: this control's RenderedCollectionPointTypes and the
        /// rendering service's cluster-set configuration. Each gets its own result from
        /// GetCheckedItems. The redraw is skipped while no clustering is loaded.
        /// </summary>
        private void cmbRenderCollectionPointTypes_ItemIsCheckedChanged(object sender, EventArgs e)
        {
            RenderedCollectionPointTypes = cmbRenderCollectionPointTypes.GetCheckedItems<CollectionPointType>();
            Impl.Instance.RenderingService.RenderClusterSetConfiguration.RenderedCollectionPointTypes = cmbRenderCollectionPointTypes.GetCheckedItems<CollectionPointType>();
            if (controller.Clustering != null)
                Impl.Instance.RenderingService.UpdateLayerItem<ClusterSet>(controller.Clustering, true);
        }

        /// <summary>
        /// Imports a route from a file of section IDs, resolves it against the scenario's network,
        /// and replaces the selected cluster's route.
        /// </summary>
        private void menuItemArcRouteImportArcRouteSectionIds_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                if (dialog.ShowDialog() == true)
                {
                    // The file dialog runs before the selection is read, so the cluster used is
                    // whatever is selected when the dialog closes.
                    Cluster cluster = (Cluster)listClusters.SelectedItem;
                    ArcRouteSectionIdSerializer serializer = new ArcRouteSectionIdSerializer();
                    ArcRoute route = serializer.Read(controller.Scenario.Network, dialog.FileName);
                    cluster.Route = route;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Importieren der Route", ex);
            }
        }

        private void buttonSelectAll_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Because && binds tighter than ||, a null event argument (a call from code) always
            // selects. A real event selects only when the left button was the one released.
            if (e == null || e.LeftButton == MouseButtonState.Released && e.ChangedButton == MouseButton.Left)
                SetClustersSelected(controller.Clustering.Clusters, true);
        }

        private void buttonSelectNone_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Same button test as buttonSelectAll_MouseUp, but it deactivates every cluster.
            if (e == null || e.LeftButton == MouseButtonState.Released && e.ChangedButton == MouseButton.Left)
                SetClustersSelected(controller.Clustering.Clusters, false);
        }

        /// <summary>
        /// Sets IsActive on each given cluster and then redraws the whole cluster set once.
        /// </summary>
        private void SetClustersSelected(IEnumerable<Cluster> clusters, bool isActive)
        {
            try
            {
                // controller_Updated is detached while the flags change and reattached in finally.
                // This keeps the handler subscribed even when a setter throws, and a second
                // subscription can't build up.
                controller.Updated -= controller_Updated;
                foreach (var cluster in clusters)
                    cluster.IsActive = isActive;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Ein-/Ausblenden der Abfuhrgebiete", ex);
            }
            finally
            {
                controller.Updated += controller_Updated;
                // The redraw in finally runs even after an error, so the map shows whatever flags
                // were set before the failure.
                Impl.Instance.RenderingService.UpdateLayerItem<ClusterSet>(controller.Clustering, true);
            }
        }

        /// <summary>
        /// Switches the map to editing pickup links between collection points and the network. It
        /// turns on rendering of collection points and scenario links first, so the edits are
        /// visible.
        /// </summary>
        private void menuItemChangePickupPoints_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RenderCollectionPoints = true;
                RenderScenarioLinks = true;

                var scenarioController = new ScenarioController(Impl.Instance.Resources, controller.Scenario);
                // The filtered collection points must be refreshed before they are read as
                // candidates below.
                scenarioController.UpdateFilteredCollectionPoints();

                var tool = new ScenarioLinkTool(scenarioController, controller.Scenario.CreationParameters.SearchRadiusForExistingNodes, controller.Scenario.CreationParameters.SearchRadiusForArtificialNodes, controller.Scenario.CreationParameters.SearchRadiusForNeighboursOfArtificialNodes);
                tool.Candidates = scenarioController.FilteredCollectionPoints;

                // The map tool gets the configured click radius and the scenario's search radii
                // for artificial nodes and their neighbours, plus the current clustering.
                // Candidates are copied into a list at activation time.
                var mapTool = new EditScenarioLinkToolArcGis(Impl.Instance.RenderingService, Configuration.PrisatraLibraryConfiguration.Instance.Search.ClickRadius, scenarioController.Scenario.CreationParameters.SearchRadiusForArtificialNodes, scenarioController.Scenario.CreationParameters.SearchRadiusForNeighboursOfArtificialNodes, controller.Clustering);
                mapTool.IsSelectEnabled = true;
                mapTool.IsCreateEnabled = true;
                mapTool.IsMoveEnabled = true;
                mapTool.IsDeleteEnabled = true;
                mapTool.Candidates = scenarioController.FilteredCollectionPoints.ToList();
                mapHost.ActivateMapTool(mapTool, this);

                // The scenario, and its network if present, are activated so the links being
                // edited are drawn. Only the scenario gets an explicit redraw here.
                if (controller.Clustering != null && controller.Clustering.Scenario != null)
                {
                    controller.Clustering.Scenario.IsActive = true;
                    Impl.Instance.RenderingService.UpdateLayerItem(controller.Clustering.Scenario, true);

                    if (controller.Clustering.Scenario.Network != null)
                    {
                        controller.Clustering.Scenario.Network.IsActive = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs zum Bearbeiten der Abholpunkte", ex);
            }
        }

        /// <summary>
        /// Activates a map tool for selecting, moving (Ctrl+Click) and deleting (Alt+Click)
        /// collection points, as the startup hint tells the user.
        /// </summary>
        private void menuItemMoveCollectionPoints_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RenderCollectionPoints = true;

                var tool = new EditCollectionPointsTool();
                tool.Candidates = controller.Scenario.CollectionPoints;
                tool.IsSelectEnabled = true;
                // Move and delete rights on this tool come from the user's access checks. Its
                // DeleteRequested is routed through the older void handler.
                tool.IsMoveEnabled = Impl.Instance.IsUacAllowed("CollectionPoints.Change");
                tool.IsDeleteEnabled = Impl.Instance.IsUacAllowed("CollectionPoints.Delete");
                tool.IsCreateEnabled = false;
                tool.StartupHint = "Mit Klick eine Sammelstelle auswählen, mit Strg + Klick verschieben und mit Alt + Klick löschen";
                tool.DeleteRequested += OldHandleDeleteRequestedCollectionPoint;

                // This ArcGIS tool is the one handed to mapHost. Its move and delete results go to
                // HandleMovedCollectionPoint and HandleDeleteRequestedCollectionPoint.
                var mapTool = new EditCollectionPointToolArcGis("Sammelstelle verschieben oder löschen", Impl.Instance.RenderingService, Configuration.PrisatraLibraryConfiguration.Instance.Search.ClickRadius);
                mapTool.IsSelectEnabled = true;
                mapTool.IsMoveEnabled = true;
                mapTool.IsDeleteEnabled = true;
                mapTool.Candidates = controller.Scenario.CollectionPoints.ToList();
                mapTool.Moved += HandleMovedCollectionPoint;
                mapTool.DeleteRequested += HandleDeleteRequestedCollectionPoint;

                mapHost.ActivateMapTool(mapTool, this);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs zum Verschieben einer Sammelstelle", ex);
            }
        }

        /// <summary>
        /// Any move, whatever points it involves, triggers a redraw of the whole cluster set, so
        /// points drawn within clusters appear at their new positions.
        /// </summary>
        private void HandleMovedCollectionPoint(object sender, ICollection<CollectionPoint> collectionPoints)
        {
            Impl.Instance.RenderingService.UpdateLayerItem<ClusterSet>(controller.Clustering, true);
        }

        /// <summary>
        /// Asks before deleting. The message warns that all bins on the point are deleted with it.
        /// Returns true only when the user confirmed and the point was deleted and redrawn. Returns
        /// false when the user declines, and nothing changes.
        /// </summary>
        private bool HandleDeleteRequestedCollectionPoint(object sender, CollectionPoint collectionPoint)
        {
            if (MessageBox.Show($"Sind Sie sicher, dass Sie die Sammelstelle '{collectionPoint}' löschen wollen?\r\nAlle Behälter auf dieser Sammelstelle werden automatisch gelöscht.", "Sammelstelle löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                CollectionPointHelper.Delete(collectionPoint);
                Impl.Instance.RenderingService.UpdateLayerItem<ClusterSet>(controller.Clustering, true);
                return true;
            }

            return false;
        }

        // For backwards compatibility
        private void OldHandleDeleteRequestedCollectionPoint(object sender, CollectionPoint cp)
        {
            // The confirmation result is discarded, since this handler has no return value.
            HandleDeleteRequestedCollectionPoint(sender, cp);
        }

        /// <summary>
        /// Exports the selected clusters as an XLSX dispatch plan covering the current calendar
        /// year, from January 1 to December 31, taken from the local clock.
        /// </summary>
        private void menuItemExportDispatchPlan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new SaveFileDialog();
                dialog.Filter = "XLSX-Datei|*.xlsx";
                dialog.FileName = "Abfuhrplan.xlsx"; ;

                if (dialog.ShowDialog() == true)
                {
                    var start = new DateTime(DateTime.Now.Year, 1, 1);
                    var end = new DateTime(DateTime.Now.Year, 12, 31);
                    var serializer = new ClusteringDispatchPlanExporter();
                    // Every selected item is cast to Cluster, and the whole multi-selection is
                    // passed to the exporter.
                    serializer.WriteYearPlan(dialog.FileName, start, end, listClusters.SelectedItems.Cast<Cluster>());
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Tourenplanung als Abfuhrplan", ex);
            }
        }

        /// <summary>
        /// Classifies the selected clusters' tour parameters and writes the results to XLSX.
        /// </summary>
        private void menuItemClassify_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var classifier = new ClusterParameterDetection();
                // Classification runs before the save dialog, so the work is done even if the user
                // then cancels.
                var classificationResults = classifier.Classify(listClusters.SelectedItems.Cast<Cluster>());

                var serializer = new ClusterParameterSerializer();

                var dialog = new SaveFileDialog();
                dialog.Filter = "XLSX-Datei|*.xlsx";
                dialog.FileName = "Tourenparameteranalyse.xlsx";

                if (dialog.ShowDialog() == true)
                {
                    serializer.Write(dialog.FileName, classificationResults);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Klassifzieren der Touren", ex);
            }
        }

        /// <summary>
        /// Opens the synchronisation window modelessly and keeps it above other windows. This
        /// handler reacts to any mouse button.
        /// </summary>
        private void buttonSyncWithCollectionPointManagement_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var xui = new ClusteringBinManagementSynchronisationXUI();
                xui.Topmost = true;
                xui.Show();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Synchronisieren der Tourenplanung mit der Behälterverwaltung", ex);
            }
        }

        /// <summary>
        /// Creates one cluster per tour chosen in the dialog. The call passes no second argument
        /// (null) and fixed flags for each tour.
        /// </summary>
        private void menuItemGenerateClusterForEachTour_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var tourSelection = new SelectToursXUI();
                if (tourSelection.ShowDialog() == true)
                {
                    foreach (var tour in tourSelection.SelectedTours)
                        controller.CreateCluster(tour, null, false, true, false);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Generieren der Cluster", ex);
            }

        }


        /// <summary>
        /// Opens the button's context menu directly below the button. Without setting
        /// PlacementTarget, Bottom placement would have no element to align to.
        /// </summary>
        private void buttonCollectionPointActions_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                buttonCollectionPointActions.ContextMenu.Placement = PlacementMode.Bottom;
                buttonCollectionPointActions.ContextMenu.PlacementTarget = buttonCollectionPointActions;
                buttonCollectionPointActions.ContextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Kontextmenüs für Sammelstellen-Aktionen", ex);
            }
        }

        /// <summary>
        /// Activates a select-only collection point tool. Selections are handled by
        /// HandleSelectedCollectionPoints, which opens an editor.
        /// </summary>
        private void menuItemSelectAndEditCollectionPoints_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RenderCollectionPoints = true;
                var mapTool = new EditCollectionPointToolArcGis("Sammelstellen bearbeiten", Impl.Instance.RenderingService, Configuration.PrisatraLibraryConfiguration.Instance.Search.ClickRadius);
                mapTool.IsSelectEnabled = true;
                mapTool.Candidates = controller.Scenario.CollectionPoints.ToList();
                mapTool.Selected += HandleSelectedCollectionPoints;

                mapHost.ActivateMapTool(mapTool, this);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Sammelstelle auswählen und bearbeiten'", ex);
            }
        }

        /// <summary>
        /// Opens an editor for the first selected collection point only. An empty selection does
        /// nothing.
        /// </summary>
        private void HandleSelectedCollectionPoints(object sender, ICollection<CollectionPoint> collectionPoints)
        {
            if (collectionPoints.Any())
            {
                var cp = collectionPoints.First();

                var pointXUI = new CollectionPointXUI();
                // The editor's effective date is the clustering's date, or the current time when
                // there is no controller, clustering or date.
                pointXUI.EffectiveDate = controller?.Clustering?.EffectiveDate ?? DateTime.Now;
                // Initialize runs before SelectedObject is set, and the address tab is chosen
                // after the object is loaded.
                pointXUI.Initialize();
                pointXUI.SelectedObject = cp;
                pointXUI.SelectAddressTab();

                var xui = new ContentBoxXUI("Sammelstelle bearbeiten", pointXUI, true);
                // The save button is shown only when the user has the change right.
                xui.ShowSaveButton = Impl.Instance.AreUacsAllowed("collectionpoints.change");
                xui.CloseOnSave = true;
                xui.SaveButtonToolTip = "Sammelstelle speichern";
                xui.HelpPage = "Sammelstelle bearbeiten";
                xui.Width = 500;
                xui.Height = 660;
                // The delegate returns true when the save succeeds and false when it throws, after
                // showing the error.
                xui.ButtonSaveClicked += delegate
                {
                    try
                    {
                        Impl.Instance.Resources.Save(cp);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ExceptionXUI.Show("Fehler beim Speichern der Sammelstelle", ex);
                        return false;
                    }
                };
                // The embedded editor control is disposed only when the window closes, because it
                // stays in use for as long as the window is open.
                xui.Closed += delegate
                {
                    pointXUI.Dispose();
                };
                xui.Show();
            }
        }

        /// <summary>
        /// Writes one address-list XLSX per selected cluster that has a route. Each cluster gets
        /// its own save dialog, named after its tour.
        /// </summary>
        private void menuItemExportRouteAddressLists_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (Cluster cluster in listClusters.SelectedItems)
                {
                    if (cluster.Route != null)
                    {
                        var dialog = new SaveFileDialog();
                        dialog.FileName = cluster.Tour.ToString().ToValidFilename();
                        dialog.Filter = "xlsx-Datei|*.xlsx";
                        // Cancelling one dialog skips only that cluster. An exception ends the
                        // loop, so the remaining clusters are not exported.
                        if (dialog.ShowDialog() == true)
                        {
                            var serializer = new ArcRouteAddressListSerializer();
                            serializer.WriteXlsx(cluster, controller.Scenario, dialog.FileName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren", ex);
            }
        }

        /// <summary>
        /// Runs the copy-to dialog once for each selected cluster that has a route. A single
        /// success message appears if at least one dialog was confirmed.
        /// </summary>
        private void menuItemRouteCopyTo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var succeeded = false;
                var selectedClusters = listClusters.SelectedItems.Cast<Cluster>().ToList();
                if (selectedClusters != null && selectedClusters.Count > 0)
                {
                    foreach (var selectedCluster in selectedClusters)
                    {
                        if (selectedCluster.Route != null)
                        {
                            var routeCopyXui = new ClusterRouteCopyToXUI(controller, selectedCluster.Route);
                            if (routeCopyXui.ShowDialog() == true)
                            {
                                succeeded = true;
                            }
                        }
                    }
                }

                if (succeeded)
                    System.Windows.MessageBox.Show("Die Route(n) wurde(n) erfolgreich kopiert und zugeordnet!");
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Kopieren der Route", ex);
            }

        }

        /// <summary>
        /// Opens a modeless collection point search for the current scenario, using the
        /// clustering's effective date or the current time.
        /// </summary>
        private void menuItemSearchCollectionPoint_Click(object sender, RoutedEventArgs e)
        {
            // This selection check sits outside the try block.
            if (listClusters.SelectedItem == null)
            {
                throw new UserErrorException("Sie müssen mindestens ein Abfuhrgebiet auswählen!");
            }
            try
            {
                if (controller != null && controller.Scenario != null)
                {
                    var xui = new SearchCollectionpointXUI(this.mapHost, this.controller.Scenario, this.controller?.Clustering?.EffectiveDate ?? DateTime.Now);
                    xui.Show();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Laden des Dialogs um Sammelstellen zu suchen!", ex);
            }
        }
    }
}
#pragma warning restore CA1010 // Collections should implement generic interface
#pragma warning restore CS1591
