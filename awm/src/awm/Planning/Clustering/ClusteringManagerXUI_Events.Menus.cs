using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalnetec.Library;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Configuration;
using zalnetec.awm.Planning.Clustering.Assignment;
using zalnetec.awm.Planning.Clustering.Coverage;
using zalnetec.awm.Planning.Clustering.Export;
using zalnetec.awm.Planning.Clustering.Export.ClusterDetailsExport;
using zalnetec.awm.Planning.Clustering.Export.ClusterExport;
using zalnetec.awm.Planning.Clustering.Generation.Reconstruction;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Waste;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste.Fractions;

namespace zalnetec.awm.Planning.Clustering
{
    /// <summary>
    /// Menu handlers of the clustering manager that open the existing dialogs and exporters for the
    /// selected clusters, the planning variant or the planning project.
    /// </summary>
    public partial class ClusteringManagerXUI
    {
        private void menuItemCoverage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (controller?.Clustering != null)
                {
                    new ClusteringCoverageXUI(mapHost, controller.Clustering).Show();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen der Vollständigkeitsprüfung", ex);
            }
        }

        private void cbRouteColumn_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The header box can only hide routes: unchecking hides the routes of all clusters.
                foreach (Cluster cluster in controller.Clustering.Clusters)
                {
                    cluster.RouteIsActive = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Ausblenden der Routen", ex);
            }
        }

        private void menuItemPasteAvgSpeedsFromOtherCluster_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var targets = listClusters.SelectedItems.Cast<Cluster>().ToList();
                var select = new SelectClusterXUI() { Items = controller.Clustering.Clusters };
                if (select.ShowDialog().GetValueOrDefault())
                {
                    PasteDataToClusters(select.SelectedItems.FirstOrDefault(), targets, nameof(Cluster.AvgSpeedApproach), nameof(Cluster.AvgSpeedCollection), nameof(Cluster.AvgSpeedConnection), nameof(Cluster.AvgSpeedDumpDriving), nameof(Cluster.AvgSpeedDump), nameof(Cluster.AvgSpeedReturn), nameof(Cluster.ConnectionsOverhead), nameof(Cluster.UseCustomSpeeds));
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Übertragen der Clustereigenschaften", ex);
            }
        }

        private void menuItemUseAvgSpeedsFromTour_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (Cluster cluster in listClusters.SelectedItems.Cast<Cluster>().Where(c => c.Tour != null))
                {
                    cluster.AvgSpeedApproach = cluster.Tour.AvgSpeedApproach;
                    cluster.AvgSpeedCollection = cluster.Tour.AvgSpeedCollection;
                    cluster.AvgSpeedConnection = cluster.Tour.AvgSpeedConnection;
                    cluster.AvgSpeedDumpDriving = cluster.Tour.AvgSpeedDumpDriving;
                    cluster.AvgSpeedDump = cluster.Tour.AvgSpeedDump;
                    cluster.AvgSpeedReturn = cluster.Tour.AvgSpeedReturn;
                    cluster.UseCustomSpeeds = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Übernehmen der Geschwindigkeiten der Tour", ex);
            }
        }

        private void menuItemClearCluster_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var window = new ClearClusterCollectionPointsXUI
                {
                    Items = listClusters.SelectedItems.Cast<Cluster>().ToDictionary(c => c, c => c.CollectionPoints)
                };
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Entfernen der Sammelstellen", ex);
            }
        }

        private void menuItemRemoveFullyChippedCollectionPoints_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listClusters.SelectedItem is Cluster cluster)
                {
                    new RemoveChippedCollectionPointsOptionsXUI(Impl.Instance.Resources.GetAll<Fraction>(), cluster).ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Entfernen der gechippten Sammelstellen", ex);
            }
        }

        private void menuItemSetParentCluster_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var children = listClusters.SelectedItems.Cast<Cluster>().ToList();
                var select = new SelectClusterXUI() { Items = controller.Clustering.Clusters.Except(children).ToList() };
                if (select.ShowDialog().GetValueOrDefault())
                {
                    var parent = select.SelectedItems.FirstOrDefault();
                    foreach (var child in children)
                    {
                        child.Parent = parent;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Festlegen des übergeordneten Clusters", ex);
            }
        }

        private void menuItemRouteReconstruction_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listClusters.SelectedItem is Cluster cluster)
                {
                    new RouteReconstructionXUI(cluster).ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Rekonstruieren der Route", ex);
            }
        }

        private void menuItemCompareRouteTourSequences_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listClusters.SelectedItem is Cluster cluster)
                {
                    new CompareRouteTourSequencesXUI(cluster).Show();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Vergleichen der Route mit den Tourfolgen", ex);
            }
        }

        private void menuItemSaveModel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (controller?.Scenario != null)
                {
                    // The scenario's row and its clusterings' rows, then each clustering with its clusters.
                    Impl.Instance.Resources.Save(controller.Scenario);
                    foreach (var clustering in controller.Scenario.Clusterings)
                    {
                        Impl.Instance.Resources.Save(clustering);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern des Planungsprojekts", ex);
            }
        }

        private void menuItemSaveClusterSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (controller?.Clustering != null)
                {
                    Impl.Instance.Resources.Save(controller.Clustering);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Planungsvariante", ex);
            }
        }

        private void menuItemSaveCurrentCluster_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (clusterUI.Cluster != null)
                {
                    Impl.Instance.Resources.Save(clusterUI.Cluster);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern des Clusters", ex);
            }
        }

        private void menuItemExportClusters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new ClusterExportXUI(GetSelectedClusters().ToList(), PrisatraLibraryConfiguration.Instance.Clustering.ClusterExportConfiguration).ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Cluster", ex);
            }
        }

        private void menuItemExportClusterDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new ClusterDetailsExportXUI(GetSelectedClusters().ToList(), PrisatraLibraryConfiguration.Instance.Clustering.ClusterDetailsExportConfiguration).ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Clusterdetails", ex);
            }
        }

        private void menuItemExportClusterOrRoute_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listClusters.SelectedItem is Cluster cluster)
                {
                    new ClusterOrRouteExportXUI(cluster).ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren des Clusters oder der Route", ex);
            }
        }

        /// <summary>
        /// Asks for a file name and writes the selected clusters with the given exporter.
        /// </summary>
        private void ExportSelectedClusters(string filter, string fileName, Action<string, List<Cluster>> write)
        {
            var saveDlg = new Microsoft.Win32.SaveFileDialog { Filter = filter, FileName = fileName };
            if (saveDlg.ShowDialog().GetValueOrDefault())
            {
                write(saveDlg.FileName, GetSelectedClusters().ToList());
            }
        }

        private void menuItemExportWasteCalenderListing_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ExportSelectedClusters("XLSX-Datei|*.xlsx", "Abfallkalender.xlsx", (file, clusters) => new WasteCalendarListingExporter().Write(file, clusters));
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Abfallkalenderauflistung", ex);
            }
        }

        private void menuItemExportDispositionPlan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ExportSelectedClusters("XLSX-Datei|*.xlsx", "Dispositionsplan.xlsx", (file, clusters) => new ClusterSetDispositionPlanExporter().Export(file, clusters));
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren des Dispositionsplans", ex);
            }
        }

        private void menuItemExportClusterRouteCollectionPointVatList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listClusters.SelectedItem is Cluster cluster)
                {
                    ExportSelectedClusters("XLSX-Datei|*.xlsx", cluster.Name + ".xlsx", (file, clusters) => new ClusterRouteCollectionPointAndVatExporter().Write(file, cluster));
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Sammelstellen und Behälter der Route", ex);
            }
        }

        private void menuItemClusterCityCountMatrix_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ExportSelectedClusters("XLSX-Datei|*.xlsx", "Orte.xlsx", (file, clusters) => new ClusterCityCountMatrixExporter().Write(file, clusters));
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Orte je Cluster", ex);
            }
        }

        private void menuItemAnalyseZoneSynchronisation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (controller?.Scenario != null)
                {
                    var analysis = new ClusteringZoneSynchronisationAnalysis { Clusterings = controller.Scenario.Clusterings.ToList() };
                    var saveDlg = new Microsoft.Win32.SaveFileDialog { Filter = "XLSX-Datei|*.xlsx", FileName = "Zonensynchronisation.xlsx" };
                    if (saveDlg.ShowDialog().GetValueOrDefault())
                    {
                        analysis.Write(saveDlg.FileName, analysis.Execute());
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Analysieren der Zonensynchronisation", ex);
            }
        }

        private void menuItemSetColorForClusters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var clusters = listClusters.SelectedItems.Cast<Cluster>().ToList();
                if (clusters.Count > 0)
                {
                    var cc = new Zalnetec.Library.Visuals.ColorChooser.ColorChooser { Color = clusters[0].Color };
                    if (WinFormsDialogHelper.ShowDialog(cc, this) == System.Windows.Forms.DialogResult.OK)
                    {
                        clusters.ForEach(c => c.Color = cc.Color);
                        Impl.Instance.RenderingService.UpdateLayerItem(controller.Clustering, true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Festlegen der Clusterfarbe", ex);
            }
        }

        private void menuItemResetEffectiveDate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (controller?.Clustering != null)
                {
                    controller.Clustering.EffectiveDate = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Zurücksetzen des Stichtags", ex);
            }
        }

        private void menuItemRenameScenario_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (controller?.Scenario != null)
                {
                    var dlg = new SimpleTextInputXUI("Planungsprojekt umbenennen") { Value = controller.Scenario.Name };
                    if (dlg.ShowDialog().GetValueOrDefault())
                    {
                        controller.Scenario.Name = dlg.Value;
                        cmbScenario.ItemsSource = Impl.Instance.Resources.GetAllNamesWithEmpty<Scenario>(true);
                        cmbScenario.Items.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Umbenennen des Planungsprojekts", ex);
            }
        }

        private void menuItemDeletePlanProj_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var scenario = controller?.Scenario;
                if (scenario != null && MessageBox.Show($"Soll das Planungsprojekt '{scenario.Name}' gelöscht werden?", "Löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    cmbScenario.SelectedItem = null;
                    // Its clusterings with their clusters and its rules first, then the scenario.
                    foreach (var clustering in scenario.Clusterings.ToList())
                    {
                        clustering.Clusters.ToList().ForEach(Impl.Instance.Resources.Delete);
                        Impl.Instance.Resources.Delete<ClusterSet>(clustering);
                    }
                    Impl.Instance.Resources.DeleteRules(scenario.Rules.ToList());
                    Impl.Instance.Resources.Delete(scenario);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen des Planungsprojekts", ex);
            }
        }

        private void menuItemDeletePlanVar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var clustering = controller?.Clustering;
                if (clustering != null && MessageBox.Show($"Soll die Planungsvariante '{clustering.Name}' gelöscht werden?", "Löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    cmbClusterSet.SelectedItem = null;
                    controller.Scenario.Clusterings.Remove(clustering);
                    cmbClusterSet.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen der Planungsvariante", ex);
            }
        }

        private void buttonSetDefaultFraction_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (controller?.Clustering != null)
                {
                    var select = new SelectFractionXUI(Impl.Instance.Resources.GetAll<Fraction>());
                    if (select.ShowDialog().GetValueOrDefault())
                    {
                        controller.Clustering.DefaultFraction = select.SelectedFraction;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Festlegen der Fraktion", ex);
            }
        }

        private void menuItemMoveCluster_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var clusters = listClusters.SelectedItems.Cast<Cluster>().ToList();
                var select = new SelectClusterSetXUI() { Items = controller.Scenario.Clusterings.Where(c => c != controller.Clustering).ToList() };
                if (clusters.Count > 0 && select.ShowDialog().GetValueOrDefault() && select.SelectedItem != null)
                {
                    foreach (var cluster in clusters)
                    {
                        controller.Clustering.Clusters.Remove(cluster);
                        select.SelectedItem.Clusters.Add(cluster);
                    }
                    UpdateClusterList();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Verschieben der Cluster", ex);
            }
        }

        private void menuItemAddCollectionPointsToClusterByExternalId_click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listClusters.SelectedItem is Cluster cluster)
                {
                    var input = new SimpleTextInputXUI("Externe IDs der Sammelstellen");
                    if (input.ShowDialog().GetValueOrDefault())
                    {
                        AddCollectionPointsByExternalIds(cluster, input.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Hinzufügen der Sammelstellen", ex);
            }
        }

        private void menuItemAddCpsByExternalIdsFromClipboard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listClusters.SelectedItem is Cluster cluster)
                {
                    AddCollectionPointsByExternalIds(cluster, Clipboard.GetText());
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Hinzufügen der Sammelstellen aus der Zwischenablage", ex);
            }
        }

        /// <summary>
        /// Adds the collection points of the planning project whose external id is listed in the
        /// text (separated by line breaks, ";", "," or blanks) and reports how many were found.
        /// </summary>
        private void AddCollectionPointsByExternalIds(Cluster cluster, string text)
        {
            var ids = new HashSet<string>((text ?? string.Empty).Split(new[] { '\r', '\n', ';', ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            var points = controller.Scenario.CollectionPoints.Where(cp => cp.ExternalId != null && ids.Contains(cp.ExternalId)).ToList();
            cluster.Add(points);
            MessageBox.Show($"Es wurden {points.Count} von {ids.Count} Sammelstellen hinzugefügt", "Sammelstellen hinzufügen");
        }
    }
}
