/*
 * Handles searching for clusters on the map and switching background optimization on and off. The
 * search builds a map tool over the current clusters and the scenario's collection points,
 * activates it on the map host, and routes found clusters to HandleClustersFound. Background
 * optimization is driven by a Timer that calls CheckForOptimizations every 60 seconds. The timer
 * is created when the menu item is checked and disposed when it is unchecked.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Clustering
{
    public partial class ClusteringManagerXUI
    {
        private void buttonSearchCluster_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clusters and collection points are passed as ToList snapshots, so clusters added
                // while the tool is active are not included. The render flag passed to the tool is
                // the negation of RenderOnlyCollectionPointsWithMatchingArcCategory.
                var tool = new ArcGis.MapTools.Planning.Clustering.EditClusterToolArcGis(Impl.Instance.RenderingService, Configuration.PrisatraLibraryConfiguration.Instance.Search.ClickRadius, controller.Clustering.Clusters.ToList(), !RenderOnlyCollectionPointsWithMatchingArcCategory, ClusterAssignmentModeHandler)
                {
                    IsSelectEnabled = true,
                    Candidates = controller.Scenario.CollectionPoints.ToList()
                };
                tool.OnClustersFound += HandleClustersFound;
                mapHost.ActivateMapTool(tool, this);
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Auswählen des Clusters", ex);
            }
        }

        private void menuItemOptimizeClustersInBackground_Checked(object sender, RoutedEventArgs e)
        {
            if (optimizationWatchdog == null)
            {
                // The first callback comes after 60000 ms, then one every 60000 ms, on a
                // thread-pool thread with this control as state. The null check stops a repeated
                // Checked event from starting a second timer.
                optimizationWatchdog = new Timer(CheckForOptimizations, this, 60000, 60000);
            }
        }

        private void menuItemOptimizeClustersInBackground_Unchecked(object sender, RoutedEventArgs e)
        {
            if (optimizationWatchdog != null)
            {
                // Disposing stops further callbacks. Resetting the field to null lets the next
                // Checked event create a fresh timer.
                optimizationWatchdog.Dispose();
                optimizationWatchdog = null;
            }
        }
    }
}
