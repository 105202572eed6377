/*
 * Copies chosen settings from the cluster selected in listClusters onto other clusters, and opens
 * the special-functions menu and the rules dialog. Each paste handler targets either all clusters
 * of the clustering or only those whose GroupName equals the selected cluster's. It then calls
 * PasteDataToClusters with a fixed list of Cluster property names. The sets are speeds, vehicle,
 * locations, markers, and a wider simulation-data set that includes the vehicle, location and
 * marker properties plus the speed properties other than UseCustomSpeeds, together with further
 * dump and weight settings. All errors, including the user errors raised for empty input, are
 * shown through ExceptionXUI.
 */
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Planning.Clustering.Generation;
using zalnetec.awm.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using zalnetec.awm.Configuration;
using zalnetec.awm.RuleEngine;

namespace zalnetec.awm.Planning.Clustering
{
    public partial class ClusteringManagerXUI : UserControl, IHotKeyHandler
    {
        /// <summary>
        /// Uses reflection to read each named property once from the source and assign that value
        /// to every target except the source itself. Throws UserErrorException when there is no
        /// source or the target collection is empty. Callers pass nameof expressions, so every name
        /// matches a property on Cluster.
        /// </summary>
        private void PasteDataToClusters(Cluster source, IReadOnlyCollection<Cluster> targets, params string[] properties)
        {
            if (source == null)
            {
                throw new UserErrorException("Es wurde kein Cluster ausgewählt");
            }
            else if (targets.Count == 0)
            {
                throw new UserErrorException("Es wurden keine Cluster ausgewählt");
            }
            // Properties are written one after another with no rollback. If a setter throws
            // partway through, the properties already written stay changed on the targets.
            foreach (string prop in properties)
            {
                PropertyInfo propInfo = typeof(Cluster).GetProperty(prop);
                // The value is read once per property and the same value is assigned to all
                // targets.
                object data = propInfo.GetValue(source);
                foreach (var cluster in targets)
                {
                    // Both target sets include the selected cluster, so it is skipped by reference
                    // rather than assigned its own values.
                    if (cluster != source)
                    {
                        propInfo.SetValue(cluster, data);
                    }
                }
            }
        }

        private void menuItemPasteAvgSpeedsToAllClusters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cast yields null when nothing is selected, and the click then does nothing.
                // These handlers therefore never reach the "kein Cluster" exception in
                // PasteDataToClusters.
                Cluster source = listClusters.SelectedItem as Cluster;
                if (source != null)
                {
                    // Includes UseCustomSpeeds, so the targets also take over whether custom
                    // speeds are in use, not just the speed values.
                    PasteDataToClusters(source, controller.Clustering.Clusters, nameof(Cluster.AvgSpeedApproach), nameof(Cluster.AvgSpeedCollection), nameof(Cluster.AvgSpeedConnection), nameof(Cluster.AvgSpeedDumpDriving), nameof(Cluster.AvgSpeedDump), nameof(Cluster.AvgSpeedReturn), nameof(Cluster.ConnectionsOverhead), nameof(Cluster.UseCustomSpeeds));
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Übertragen der Clustereigenschaften", ex);
            }
        }

        private void menuItemPasteAvgSpeedsToGroupClusters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cluster selectedCluster = listClusters.SelectedItem as Cluster;
                if (selectedCluster != null)
                {
                    // The group is every cluster whose GroupName matches the selection with
                    // string.Equals, which is ordinal and case-sensitive. It includes the selected
                    // cluster itself, which the paste skips.
                    var clustersOfGroup = controller.Clustering.Clusters.Where(c => c.GroupName.Equals(selectedCluster.GroupName)).ToList();
                    PasteDataToClusters(selectedCluster, clustersOfGroup, nameof(Cluster.AvgSpeedApproach), nameof(Cluster.AvgSpeedCollection), nameof(Cluster.AvgSpeedConnection), nameof(Cluster.AvgSpeedDumpDriving), nameof(Cluster.AvgSpeedDump), nameof(Cluster.AvgSpeedReturn), nameof(Cluster.ConnectionsOverhead), nameof(Cluster.UseCustomSpeeds));
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Übertragen der Clustereigenschaften", ex);
            }
        }

        private void menuItemPasteVehicleToAllClusters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cluster source = listClusters.SelectedItem as Cluster;
                if (source != null)
                {
                    // Copies only the Vehicle property onto every other cluster.
                    PasteDataToClusters(source, controller.Clustering.Clusters, nameof(Cluster.Vehicle));
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Übertragen der Clustereigenschaften", ex);
            }
        }

        private void menuItemPasteVehicleToGroupClusters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cluster selectedCluster = listClusters.SelectedItem as Cluster;
                if (selectedCluster != null)
                {
                    // Same group selection as for the speeds; only Vehicle is copied within the
                    // group.
                    var clustersOfGroup = controller.Clustering.Clusters.Where(c => c.GroupName.Equals(selectedCluster.GroupName)).ToList();
                    PasteDataToClusters(selectedCluster, clustersOfGroup, nameof(Cluster.Vehicle));
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Übertragen der Clustereigenschaften", ex);
            }
        }

        private void menuItemPasteLocationsToAllClusters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cluster source = listClusters.SelectedItem as Cluster;
                if (source != null)
                {
                    // Copies the begin, end and dump locations together, so all three stay
                    // consistent with the source.
                    PasteDataToClusters(source, controller.Clustering.Clusters,
                                        nameof(Cluster.Begin), nameof(Cluster.End), nameof(Cluster.DumpLocation));
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Übertragen der Clustereigenschaften", ex);
            }
        }

        private void menuItemPasteLocationsToGroupClusters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cluster selectedCluster = listClusters.SelectedItem as Cluster;
                if (selectedCluster != null)
                {
                    // Group-limited variant of the location copy, with the same three properties.
                    var clustersOfGroup = controller.Clustering.Clusters.Where(c => c.GroupName.Equals(selectedCluster.GroupName)).ToList();
                    PasteDataToClusters(selectedCluster, clustersOfGroup, nameof(Cluster.Begin), nameof(Cluster.End), nameof(Cluster.DumpLocation));
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Übertragen der Clustereigenschaften", ex);
            }
        }

        private void menuItemPasteSimulationDataToAllClusters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cluster source = listClusters.SelectedItem as Cluster;
                if (source != null)
                {
                    // The broadest set: speeds, vehicle and overload setting, dump duration, zone,
                    // location and end-of-route dumping, connection length, start weight, begin
                    // and end, and the first-fraction weight calculation type. UseCustomSpeeds is
                    // not part of this set.
                    PasteDataToClusters(source, controller.Clustering.Clusters, nameof(Cluster.AvgSpeedApproach), nameof(Cluster.AvgSpeedCollection), nameof(Cluster.AvgSpeedConnection), nameof(Cluster.AvgSpeedDumpDriving), nameof(Cluster.AvgSpeedDump), nameof(Cluster.AvgSpeedReturn), nameof(Cluster.ConnectionsOverhead), nameof(Cluster.Vehicle), nameof(Cluster.AllowOverloadVehicle), nameof(Cluster.DumpDuration), nameof(Cluster.MinimumConnectionLength), nameof(Cluster.DumpZone), nameof(Cluster.StartWeight), nameof(Cluster.DumpAtEnd), nameof(Cluster.Begin), nameof(Cluster.End), nameof(Cluster.DumpLocation), nameof(Cluster.FirstFractionWeightCalculationType));
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Übertragen der Clustereigenschaften", ex);
            }
        }

        private void menuItemPasteSimulationDataToGroupClusters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cluster selectedCluster = listClusters.SelectedItem as Cluster;
                if (selectedCluster != null)
                {
                    var clustersOfGroup = controller.Clustering.Clusters.Where(c => c.GroupName.Equals(selectedCluster.GroupName)).ToList();
                    // Same property list as the copy to all clusters, limited to the selected
                    // cluster's group.
                    PasteDataToClusters(selectedCluster, clustersOfGroup, nameof(Cluster.AvgSpeedApproach), nameof(Cluster.AvgSpeedCollection), nameof(Cluster.AvgSpeedConnection), nameof(Cluster.AvgSpeedDumpDriving), nameof(Cluster.AvgSpeedDump), nameof(Cluster.AvgSpeedReturn), nameof(Cluster.ConnectionsOverhead), nameof(Cluster.Vehicle), nameof(Cluster.AllowOverloadVehicle), nameof(Cluster.DumpDuration), nameof(Cluster.MinimumConnectionLength), nameof(Cluster.DumpZone), nameof(Cluster.StartWeight), nameof(Cluster.DumpAtEnd), nameof(Cluster.Begin), nameof(Cluster.End), nameof(Cluster.DumpLocation), nameof(Cluster.FirstFractionWeightCalculationType));
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Übertragen der Clustereigenschaften", ex);
            }
        }

        private void menuItemPasteMarkersToAllClusters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cluster source = listClusters.SelectedItem as Cluster;
                if (source != null)
                {
                    // The marker set consists of MinimumConnectionLength and DumpZone.
                    PasteDataToClusters(source, controller.Clustering.Clusters,
                                        nameof(Cluster.MinimumConnectionLength), nameof(Cluster.DumpZone));
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Übertragen der Clustereigenschaften", ex);
            }
        }

        private void menuItemPasteMarkersToGroupClusters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cluster selectedCluster = listClusters.SelectedItem as Cluster;
                if (selectedCluster != null)
                {
                    // Group-limited variant of the marker copy.
                    var clustersOfGroup = controller.Clustering.Clusters.Where(c => c.GroupName.Equals(selectedCluster.GroupName)).ToList();
                    PasteDataToClusters(selectedCluster, clustersOfGroup,
                                        nameof(Cluster.MinimumConnectionLength), nameof(Cluster.DumpZone));
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Übertragen der Clustereigenschaften", ex);
            }
        }

        private void buttonSpecialFunctions_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Uses the button's own ContextMenu rather than a resource and opens it below the
                // button on a left-button release.
                var menu = buttonSpecialFunctions.ContextMenu;
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                menu.PlacementTarget = buttonSpecialFunctions;
                menu.IsOpen = true;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Menüs 'Spezialfunktionen'", ex);
            }
        }

        private void buttonRulesFunctions_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the rules dialog without blocking, and only when a controller with a
                // loaded scenario exists; otherwise the click does nothing.
                if (controller != null && controller.Scenario != null)
                {
                    var view = new RuleEngine.RulesFunctionsXUI(controller);
                    view.Show();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Laden des Dialogs für die Szenarioabdeckung", ex);
            }
        }
    }
}
