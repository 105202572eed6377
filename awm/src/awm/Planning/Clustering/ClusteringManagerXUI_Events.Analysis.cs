/*
 * Runs route simulations for clusters and shows the results in a result window. There are two
 * paths. The first simulates each cluster independently and in parallel. Failures are collected
 * per cluster, logged, grouped by exception type and message, and reported together in one modal
 * dialog. The second is a dependent path that simulates the clusters of each group one after
 * another, passing each result's remaining weight on as the next cluster's start weight. The menu
 * handlers run the parallel path on a background thread and hand the result window back to the UI
 * thread through Dispatcher; the dependent path runs directly on the UI thread.
 */
using Zalnetec.Library.Visuals;
using zalnetec.awm.Planning.Clustering.Analysis.RouteSimulation;
using zalnetec.awm.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalnetec.Library.Logging;
using System.Collections;
using Zalnetec.Library;

namespace zalnetec.awm.Planning.Clustering
{
    public partial class ClusteringManagerXUI : UserControl, IHotKeyHandler
    {
        /// <summary>
        /// Simulates every cluster with the single-cluster AnalyseWithSimulation overload. A
        /// failing cluster does not stop the others. The returned list holds the successful results
        /// in input order.
        /// </summary>
        private List<ClusterRouteSimulationResult> AnalyseWithSimulation(IEnumerable<Cluster> clusters)
        {
            List<Cluster> clusterList = clusters.ToList();
            // Both arrays are indexed by cluster position, so each parallel iteration writes only
            // its own slot and no locking is needed. Slot i of either array always refers to
            // clusterList[i].
            var results = new ClusterRouteSimulationResult[clusterList.Count];
            var errors = new Exception[clusterList.Count];
            _ = Parallel.For(0, clusterList.Count, index =>
            {
                try
                {
                    results[index] = AnalyseWithSimulation(clusterList[index]);
                }
                catch (Exception ex)
                {
                    errors[index] = ex;
                }
            });
            // Pairs each error with its cluster by index and drops the successes. It then groups
            // by exception type plus message, so identical failures on many clusters become one
            // entry with a count.
            var errorGroups = errors.Select((error, index) => new { Error = error, Cluster = clusterList[index] })
                                    .Where(item => item.Error != null)
                                    .GroupBy(item => new { Type = item.Error.GetType(), item.Error.Message }).ToList();
            if (errorGroups.Count > 0)
            {
                // Every single exception is logged, even those that were merged into a group for
                // the dialog.
                foreach (Exception error in errors.Where(error => error != null))
                {
                    this.GetLogger().Error(error);
                }
                var groupMsgs = errorGroups.Select(errorGroup =>
                {
                    List<string> affectedClusterNames = errorGroup.Select(item => item.Cluster.Name).ToList();
                    // At most three cluster names are listed. With five affected clusters A to E
                    // the text becomes "A, B, C und 2 weitere"; with four it becomes "A, B, C und
                    // 1 weiteres".
                    string affectedClusterString = String.Join(", ", affectedClusterNames.Take(3));
                    if (affectedClusterNames.Count > 3)
                    {
                        int count = affectedClusterNames.Count - 3;
                        affectedClusterString += count == 1 ? " und 1 weiteres" : $" und {count} weitere";
                    }
                    return $"{errorGroup.Key.Type.Name} ({errorGroup.Count()}x): {errorGroup.Key.Message}{Environment.NewLine}Betroffene Abfuhrgebiete: {affectedClusterString}";
                });
                var text = String.Join(Environment.NewLine + Environment.NewLine, groupMsgs);
                // The background thread started by the menu handler calls this method, so the
                // dialog must be created on the UI thread. Because ShowDialog is modal, Invoke
                // returns only after the user closes the dialog, and only then are the results
                // returned.
                Dispatcher.Invoke(() =>
                {
                    new TextOutputXUI("Fehler bei der Simulation", text, MessageBoxImage.Hand)
                    {
                        Owner = Window.GetWindow(this),
                        Width = 800,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    }.ShowDialog();
                });
            }
            // Failed clusters leave null slots, and null results from the simulation are dropped
            // too. The list can therefore be shorter than the input, or empty.
            return results.Where(result => result != null).ToList();
        }

        /// <summary>
        /// Groups clusters by GroupName, keeping input order within each group, then simulates each
        /// group in sequence. It overwrites StartWeight on every cluster it processes. Exceptions
        /// are not caught here, so one failure ends the whole run and reaches the caller.
        /// </summary>
        private List<ClusterRouteSimulationResult> AnalyseWithDependentSimulation(IEnumerable<Cluster> clusters)
        {
            List<ClusterRouteSimulationResult> results = new List<ClusterRouteSimulationResult>();
            Dictionary<string, List<Cluster>> clusterGroups = new Dictionary<string, List<Cluster>>();
            foreach (Cluster cluster in clusters)
            {
                if (!clusterGroups.ContainsKey(cluster.GroupName))
                {
                    clusterGroups.Add(cluster.GroupName, new List<Cluster>());
                }
                clusterGroups[cluster.GroupName].Add(cluster);
            }
            foreach (string groupName in clusterGroups.Keys)
            {
                // Each group starts again from zero weight.
                double nextStartWeight = 0;
                foreach (var cluster in clusterGroups[groupName])
                {
                    cluster.StartWeight = nextStartWeight;
                    ClusterRouteSimulationResult result = AnalyseWithSimulation(cluster);
                    if (result != null)
                    {
                        results.Add(result);
                        // If a cluster ends with a remaining weight of 1.5, the next cluster in
                        // the group starts with StartWeight 1.5. A null result leaves
                        // nextStartWeight unchanged, so the following cluster inherits the weight
                        // of the last successful one.
                        nextStartWeight = result.Result.RemainingWeight;
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Opens the analysis menu from the control's resources just below the button. If the
        /// resource is missing, the cast yields null and the resulting exception is shown by the
        /// catch block.
        /// </summary>
        private void buttonAnalyse_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var menu = Resources["clusterAnalysisMenu"] as ContextMenu;
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                menu.PlacementTarget = buttonAnalyse;
                menu.IsOpen = true;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswerten des Clusters", ex);
            }
        }

        private void menuItemClusterSetRouteSimulation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selection is copied on the UI thread before the thread starts, so the
                // background work uses a fixed list that later selection changes do not affect.
                var selectedClusters = listClusters.SelectedItems.Cast<Cluster>().ToList();
                // A separate thread keeps the UI responsive while the parallel simulations run.
                new System.Threading.Thread(() =>
                {
                    try
                    {
                        var results = AnalyseWithSimulation(selectedClusters);
                        // Opens no window when nothing succeeded; any errors have already been
                        // reported inside AnalyseWithSimulation.
                        if (results.Count == 0)
                        {
                            return;
                        }
                        // The result window has to be created and shown on the UI thread.
                        Dispatcher.Invoke(() =>
                        {
                            var view = new Planning.Clustering.Analysis.ClusterRouteSimulationResultsXUI(Impl.Instance.Resources, results);
                            view.Show();
                            view.BringIntoView();
                        });
                    }
                    catch (Exception ex)
                    {
                        // Catches failures raised inside the background thread, which the outer
                        // catch cannot see because it only covers creating and starting the
                        // thread.
                        ExceptionXUI.Show("Fehler beim Auswerten der Planungsvariante", ex);
                    }
                }).Start();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswerten der Planungsvariante", ex);
            }
        }

        private void menuItemClusterSetDependentRouteSimulation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs synchronously on the UI thread. The result window opens even when the list
                // is empty.
                var results = AnalyseWithDependentSimulation(listClusters.SelectedItems.Cast<Cluster>());
                var view = new Planning.Clustering.Analysis.ClusterRouteSimulationResultsXUI(Impl.Instance.Resources, results);
                view.Show();
                view.BringIntoView();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswerten der Planungsvariante", ex);
            }
        }
    }
}
