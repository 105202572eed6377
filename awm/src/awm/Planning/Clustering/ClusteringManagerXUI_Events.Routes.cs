/*
 * Handlers for the clustering view's context menu that act on the arc route of the selected
 * cluster: they open a dialog that derives a point route, open a route editor on the map, and
 * export the route as a street list or an address list. Each handler reads
 * listClusters.SelectedItem and goes on only when that cluster has a calculated Route. Each
 * handler has its own try block and passes any exception to ExceptionXUI.Show, including a
 * UserErrorException thrown for a missing precondition. The handlers share no state apart from the
 * selection, mapHost and controller.Scenario.
 */
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Configuration;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.PointRoutes;
using Microsoft.Win32;
using System;
using System.Windows;
using zalnetec.awm.Transport.ArcRoutes.Serialization;

namespace zalnetec.awm.Planning.Clustering
{
    public partial class ClusteringManagerXUI
    {
        private void menuItemCreatePointRoute_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedItem gives a single cluster even when the list allows several to be
                // selected. The as-cast yields null when nothing is selected, and that case is
                // handled by the else branch below.
                Cluster selectedCluster = listClusters.SelectedItem as Cluster;
                if (selectedCluster != null)
                {
                    var arcRoute = selectedCluster.Route;
                    // A point route can only be derived once an arc route has been calculated for
                    // the cluster.
                    if (arcRoute != null)
			        {
                        // The release configuration is read from the global library configuration
                        // instance, not from the cluster, so every derived point route uses the
                        // same settings.
                        PointRouteFromArcRouteXUI pointRouteView = new PointRouteFromArcRouteXUI(selectedCluster, arcRoute, PrisatraLibraryConfiguration.Instance.PointRoutes.PointRouteReleaseConfiguration);
                        pointRouteView.Show();
			        } else
			        {
                        // This is thrown inside the try, so the user sees it in the same
                        // ExceptionXUI dialog as unexpected errors, under this handler's title.
                        throw new UserErrorException("Für diese Tour wurde noch keine Route berechnet!");
			        }
                } else
                {
                    // Unlike the editing and export commands, this command tells the user when no
                    // area is selected.
                    throw new UserErrorException("Bitte wählen Sie zuerst ein Abfuhrgebiet aus");
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Laden des Dialogs 'Route aus Planungsroute und Planungsprojekt erstellen'.", ex);
            }
        }

        private void menuItemRouteEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cluster selectedCluster = listClusters.SelectedItem as Cluster;
                // When nothing is selected, nothing happens at all. Compare this with the point
                // route command, which tells the user to select an area first.
                if (selectedCluster != null)
                {
                    var arcRoute = selectedCluster.Route;
                    if (arcRoute != null)
                    {
                        // The editor is given the cluster and the map host, not the arc route
                        // checked just above.
                        ArcRouteEditXUI arcRoutEditView = new ArcRouteEditXUI(selectedCluster, mapHost);
                        arcRoutEditView.Show();
                    } else
                    {
                        throw new UserErrorException("Für diese Tour wurde noch keine Route berechnet!");
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Initialisieren der Routennachbearbeitung", ex);
            }
        }

        private void menuItemArcRouteExportStreetList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cluster selectedCluster = listClusters.SelectedItem as Cluster;
                if (selectedCluster != null)
                {
                    var arcRoute = selectedCluster.Route;
                    if (arcRoute != null)
                    {
                        SaveFileDialog saveDialog = new SaveFileDialog();
                        // This filter lists xlsx first and csv second. Unlike the address export,
                        // this handler does not read FilterIndex.
                        saveDialog.Filter = "XLSX-Dateien|*.xlsx|CSV-Dateien|*.csv";
                        saveDialog.FileName = arcRoute.Name.ToValidFilename();
                        // ShowDialog returns a nullable bool, and Value is false when the dialog
                        // is cancelled. The serializer receives only the file name, so whichever
                        // format it writes depends on that name.
                        if (saveDialog.ShowDialog().Value) {
                            var serializer = new ArcRouteStreetListSerializer();
                            serializer.Write(arcRoute, saveDialog.FileName);
                        }
                    } else
                    {
                        throw new UserErrorException("Für diese Tour wurde noch keine Route berechnet!");
                    }
                }
            } catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Route als Straßenliste", ex);
            }
        }

        private void menuItemArcRouteExportAddressList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cluster selectedCluster = listClusters.SelectedItem as Cluster;
                if (selectedCluster != null)
                {
                    var arcRoute = selectedCluster.Route;
                    // For this export, a missing route ends silently without a message, while the
                    // other three handlers raise a UserErrorException.
                    if (arcRoute != null)
                    {
                        SaveFileDialog saveDialog = new SaveFileDialog();
                        saveDialog.Filter = "Excel-Datei|*.xlsx|CSV-Datei|*.csv";
                        saveDialog.FileName = arcRoute.Name.ToValidFilename();
                        if (saveDialog.ShowDialog().Value) {
                            // This serializer has separate methods for each format, so the format
                            // is chosen from the selected filter rather than from the file name.
                            var serializer = new ArcRouteAddressListSerializer();
                            // FilterIndex is 1-based and follows the order in the Filter string: 1
                            // selects xlsx and 2 selects csv. Reordering the filter means this
                            // mapping has to change as well.
                            if (saveDialog.FilterIndex == 1)
                            {
                                // The address export needs the controller's current scenario as
                                // well as the cluster. The street list export needs only the arc
                                // route.
                                serializer.WriteXlsx(selectedCluster, controller.Scenario, saveDialog.FileName);
                            } else if(saveDialog.FilterIndex == 2)
                            {
                                // A FilterIndex other than 1 or 2 matches neither branch, and then
                                // no file is written.
                                serializer.WriteCsv(selectedCluster, controller.Scenario, saveDialog.FileName);
                            }
                        }
                    }
                }
            } catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Route als Straßenliste", ex);
            }
        }
    }
}
