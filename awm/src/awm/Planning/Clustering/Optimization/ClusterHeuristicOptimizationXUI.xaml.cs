/*
 * Lets the user configure and start a heuristic route optimization for a set of waste collection
 * areas, and writes the resulting routes back to those areas. The constructor builds one
 * ClusterOptimization from configuration defaults, adds one task per given cluster and binds the
 * window to it, so the controls edit that object directly. Clicking execute (or calling Execute)
 * checks that the network is strongly connected and validates the tasks. It then runs
 * HeuristicClusterSolver inside the wait control and assigns each returned route to the task at
 * the same index. The solver's events drive the status bar and re-enable the window, and
 * OptimizationFinished fires once the waited work ends, whether it succeeded or failed.
 */
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Algorithms.ClusterOptimization;
using zalnetec.awm.Optimizations;
using zalnetec.awm.Optimizations.Clustering;
using zalnetec.awm.Optimizations.Solutions;
using zalnetec.awm.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Threading;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Algorithms.Networks.Components.Search;
using zalnetec.awm.Planning.Scenarios;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using zalnetec.awm.Configuration;
using static zalnetec.awm.Algorithms.ClusterOptimization.HeuristicClusterSolver;
using Zalnetec.Library.Logging;

namespace zalnetec.awm.Planning.Clustering.Optimization
{
    /// <summary>
    /// Interaction logic for ClusterHeuristicOptimizationXUI.xaml
    /// </summary>
    public partial class ClusterHeuristicOptimizationXUI : Window
    {
        /// <summary>
        /// The single optimization being edited; it is the DataContext, so bound controls read and
        /// write its settings and task list.
        /// </summary>
        ClusterOptimization optimization;
        /// <summary>
        /// The full cluster set; it feeds the cluster combo box and is the source when the task
        /// list is rebuilt from all clusters.
        /// </summary>
        ClusterSet clustering;

        /// <summary>
        /// Diese Ereignis tritt nach dem Ausführen der Optimierung ein
        /// </summary>
        public event Action OptimizationFinished;

        #region Constructors
        /// <summary>
        /// Erzeugt ein neues XUI zur Optimierung eines Abfuhrgebiets
        /// </summary>
        /// <param name="scenario">Das Ausführungsszenario</param>
        /// <param name="clustering">Die Gesamtzuordnung der Abfuhrgebiete</param>
        /// <param name="clusters">Die Abfuhrgebiete</param>
        public ClusterHeuristicOptimizationXUI(Planning.Scenarios.Scenario scenario, ClusterSet clustering, IEnumerable<Cluster> clusters)
        {
            // XAML controls must exist before the combo boxes and labels below are filled.
            InitializeComponent();
            this.clustering = clustering;

            lblScenario.Content = scenario.Name;
            lblClusterset.Content = clustering.Name;

            // Only the clusters passed in become tasks; the full set here lets the user pick other
            // clusters in the task rows.
            cmbCluster.ItemsSource = clustering.Clusters;
            cmbNetworkRegion.ItemsSource = Impl.Instance.Resources.GetAll<Geographic.Regions.GeographicRegion>();
            cmbStart.ItemsSource = Impl.Instance.Resources.GetAll<Vehicles.VehicleLocation>();
            cmbEnd.ItemsSource = Impl.Instance.Resources.GetAll<Waste.DumpLocations.DumpLocation>();
            // The method combo shows enum descriptions, not values;
            // cmbOptimizationMethod_SelectionChanged maps the chosen text back to the enum.
            cmbOptimizationMethod.ItemsSource = typeof(HeuristicClusterSolverMethod).GetDescriptions();

            optimization = new ClusterOptimization();
            optimization.Scenario = scenario;
            optimization.SolverName = SolverName.Christofides;
            // The configured defaults are cast to int because the optimization stores whole-number
            // radius and turn costs; any fractional part is truncated.
            optimization.MaxDistanceLocationToReference = (int)PrisatraLibraryConfiguration.Instance.Clustering.DefaultSearchRadiusStartEnd;
            optimization.OptimizationMethod = PrisatraLibraryConfiguration.Instance.Clustering.DefaultOptimizationMethod;
            optimization.OverwriteResults = PrisatraLibraryConfiguration.Instance.Clustering.DefaultOverwriteRoutesInOptimization;
            optimization.TrimRoutes = PrisatraLibraryConfiguration.Instance.Clustering.DefaultTrimRoutesInOptimization;
            optimization.UTurnCosts = (int)PrisatraLibraryConfiguration.Instance.Clustering.DefaultUTurnCosts;
            optimization.LeftTurnCosts = (int)PrisatraLibraryConfiguration.Instance.Clustering.DefaultLeftTurnCosts;
            optimization.RightTurnCosts = (int)PrisatraLibraryConfiguration.Instance.Clustering.DefaultRightTurnCosts;

            // One task per cluster, in the caller's order; this order later pairs tasks with
            // solver routes by index.
            foreach (Cluster cluster in clusters)
            {
                optimization.Tasks.Add(new ClusterOptimizationTask(cluster));
            }

            this.DataContext = optimization;

            // Keeps the end-location combo current when dump locations are added or removed while
            // the window is open.
            Impl.Instance.Resources.GetILayer<Waste.DumpLocations.DumpLocation>().ItemsChanged += new LayerDelegates.LayerItemsChangedEventHandler(DumpLocationLayer_ItemsChanged);
            // A new delegate instance still removes the subscription, because delegates compare
            // equal when target and method match; this stops the layer from keeping a closed
            // window alive.
            this.Closed += (s, e) => Impl.Instance.Resources.GetILayer<Waste.DumpLocations.DumpLocation>().ItemsChanged -= new LayerDelegates.LayerItemsChangedEventHandler(DumpLocationLayer_ItemsChanged);
        }
        #endregion

        /// <summary>
        /// Runs on whichever thread executes the finally block of the waited work; the null check
        /// skips the call when nobody subscribed.
        /// </summary>
        protected void RaiseOptimizationFinished()
        {
            if (OptimizationFinished != null)
            {
                OptimizationFinished();
            }
        }
        #region Events
        private void cmbOptimizationMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast relies on the selected item being one of the description strings supplied
            // in the constructor.
            optimization.OptimizationMethod = (HeuristicClusterSolverMethod)typeof(HeuristicClusterSolverMethod).GetEnumValueForDescription((string)cmbOptimizationMethod.SelectedItem);
        }
        #endregion

        /// <summary>
        /// Führt die Optimierung aus
        /// </summary>
        public void Execute()
        {
            // The handler never reads its event arguments, so passing null is enough to start the
            // same run as a button click.
            buttonExecute_MouseUp(this, null);
        }



        /// <summary>
        /// The layer may raise this event off the UI thread, so the combo box is updated through
        /// the dispatcher.
        /// </summary>
        void DumpLocationLayer_ItemsChanged(ILayer sender)
        {
            this.Dispatcher.Invoke(() =>
            {
                cmbEnd.ItemsSource = sender.All(true);
            });
        }

        #region EventHandler
        private void buttonAllClusters_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Cancelling the prefix dialog leaves the current task list untouched.
            var optimizationTaskPrefixView = new SimpleTextInputXUI("Präfix für die Route", false);
            if (optimizationTaskPrefixView.ShowDialog() == true)
            {
                // Replaces the tasks instead of appending, so no cluster appears twice; with
                // prefix "R-" and a cluster named "12" the route name becomes "R-12".
                optimization.Tasks.Clear();
                foreach (var item in clustering.Clusters)
                {
                    var task = new ClusterOptimizationTask(item);
                    task.RouteName = string.Format("{0}{1}", optimizationTaskPrefixView.Value, item.Name);
                    optimization.Tasks.Add(task);
                }
            }
        }

        /// <summary>
        /// Toggles the input controls together, marshalled to the UI thread so a background caller
        /// can use it.
        /// </summary>
        private void SetEnabled(bool enabled)
        {
            this.Dispatcher.Invoke(() =>
            {
                buttonAllClusters.IsEnabled = enabled;
                buttonExecute.IsEnabled = enabled;
                list.IsEnabled = enabled;
                txtSearchRadius.IsEnabled = enabled;
                cmbOptimizationMethod.IsEnabled = enabled;
            });
        }

        private void buttonExecute_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // pre checks
                bool trim = cbTrim.IsChecked.GetValueOrDefault();
                // Checkbox states are read here on the UI thread, because the waited work below
                // runs separately and reads only the captured values.
                bool overwrite = cbOverwrite.IsChecked.GetValueOrDefault();

                // Tarjan preCheck
                var components = new Tarjan(optimization.Scenario.Network, false).GetStronglyConnectedComponents();
                // More than one strongly connected component means some intersection cannot reach,
                // or cannot be reached from, another, so a closed route may not exist.
                if (components.Count > 1)
                {
                    throw new UserErrorException("Das für die Optimierung zu verwendende Streckennetz ist nicht vollständig verbunden.\nDas heißt, es gibt Kreuzungen die entweder nicht erreicht werden können, oder Kreuzungen von denen aus keine weitere Verbindung möglich ist.\n\nValidieren Sie das Streckennetz um solche Kreuzungen zu identifizieren.");
                }

                // create solver
                var solver = new HeuristicClusterSolver();
                // Handlers are attached before anything runs so no progress, message, finish or
                // abort event is missed; if validation then throws, this solver is simply dropped.
                solver.Aborted += solver_Aborted;
                solver.MessageAnnounced += solver_MessageAnnounced;
                solver.Finished += solver_Finished;
                solver.ProgressChanged += solver_ProgressChanged;

                // validate
                ValidateTasks();

                // status of arcRoutes in optimization to optimizing
                foreach (var task in optimization.Tasks)
                {
                    // Status is set only after validation passes, so a rejected configuration
                    // leaves every cluster's status unchanged.
                    task.Cluster.RouteStatus = ClusterRouteStatus.Optimizing;
                }

                // start wait screen
                IsEnabled = false;
                // The window stays disabled until solver_Finished or solver_Aborted sets IsEnabled
                // back to true.
                waitXUI.DoWait(
                    "Routen werden berechnet...",
                    () =>
                    {
                        try
                        {
                            // deactivate the routes of the optimization tasks
                            this.Dispatcher.Invoke(() =>
                            {
                                // Map redrawing is paused while every task's route is deactivated,
                                // and the finally block resumes it even if one deactivation
                                // throws.
                                Impl.Instance.RenderingService.MapUpdateDisabled = true;
                                try
                                {
                                    optimization.Tasks.ToList().ForEach(task => task.Cluster.RouteIsActive = false);
                                }
                                finally
                                {
                                    Impl.Instance.RenderingService.MapUpdateDisabled = false;
                                }
                            });

                            // execute optimization
                            var solution = solver.SolveNew(optimization, Impl.Instance.Resources, Path.GetTempPath());

                            // Routes are matched to tasks by position, so the solver's route order
                            // must follow the task order.
                            for (int i = 0; i < solution.Routes.Count; i++)
                            {
                                var arcRoute = solution.Routes[i];

                                if (trim)
                                {
                                    Transport.ArcRoutes.ArcRouteTrimmer trimmer = new Transport.ArcRoutes.ArcRouteTrimmer();
                                    trimmer.Execute(arcRoute);
                                }
                                // The route is trimmed first when requested, so the cluster only
                                // ever receives the final route.
                                optimization.Tasks[i].Cluster.Route = arcRoute;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors in the waited work are shown here through the dispatcher; the
                            // outer catch only sees errors from the checks made before the wait
                            // starts.
                            this.Dispatcher.Invoke(() =>
                            {
                                ExceptionXUI.Show("Fehler beim Berechnen der Routen", ex);
                            });
                        }
                        finally
                        {
                            // Runs after success or failure, moving each cluster out of the
                            // Optimizing status set before the wait.
                            optimization.Tasks.ToList().ForEach(t => t.Cluster.UpdateRouteStatus(true));
                            RaiseOptimizationFinished();
                        }
                    });
            }
            catch (Exception ex)
            {
                // Catches pre-check and validation errors, including the UserErrorException
                // messages built below.
                ExceptionXUI.Show("Fehler bei der Optimierung", ex);
            }
        }

        /// <summary>
        /// Checks run in order and the first failing task stops the loop, so earlier tasks may
        /// already have their start and end intersections set.
        /// </summary>
        private void ValidateTasks()
        {
            foreach (var task in optimization.Tasks)
            {
                if (task.Cluster == null)
                {
                    throw new UserErrorException("Es liegt ein Problem mit der Konfiguration der Optimierung vor: Bei einer Optimierungsaufgabe wurde kein Abfuhrgebiet festgelegt.");
                }
                if (task.Start == null || task.End == null)
                {
                    throw new UserErrorException(string.Format("Für das Abfuhrgebiet {0} {1} wurde kein Start bzw. Ende ausgewählt", task.Cluster.SequenceNumber, task.Cluster.Tour.ToStringIfNotNull()));
                }
                // A cluster with zero or one street segment is rejected, so at least two are
                // needed.
                if (task.Cluster.Count <= 1)
                {
                    throw new UserErrorException(string.Format("Das Abfuhrgebiet {0} {1} ist zu klein für eine Optimierung: Es besteht aus zu wenigen Straßenabschnitten", task.Cluster.SequenceNumber, task.Cluster.Tour.ToStringIfNotNull()));
                }
                if (task.Cluster.Vehicle == null)
                {
                    throw new UserErrorException(string.Format("Für das Abfuhrgebiet {0} {1} wurde kein Fahrzeug ausgewählt", task.Cluster.SequenceNumber, task.Cluster.Tour.ToStringIfNotNull()));
                }

                // Done only after all checks for this task pass, because it needs the task's start
                // and end locations and the optimization's settings.
                task.SetStartAndEndIntersection(optimization);
            }
        }

        void solver_ProgressChanged(object sender, int data)
        {
            // Passes the solver's progress value straight to the status bar; the finish and abort
            // handlers use 100 and 0 as the full and empty ends.
            statusbar.DisplayProgress(data);
        }

        void solver_Finished(object sender, string data)
        {
            // The solver may report completion off the UI thread, so the window is re-enabled
            // through the dispatcher.
            Dispatcher.Invoke(() =>
            {
                IsEnabled = true;
            });
            statusbar.DisplayMessage(data, false);
            statusbar.DisplayProgress(100);
        }

        void solver_Aborted(object sender, Exception data)
        {
            Dispatcher.Invoke(() =>
            {
                IsEnabled = true;
                // The error dialog is shown inside the dispatcher call because it creates UI.
                ExceptionXUI.Show("Fehler beim Ausführen der Optimierung", data);
            });
            // Resetting progress to zero marks the aborted run as incomplete.
            statusbar.DisplayProgress(0);
        }

        void solver_MessageAnnounced(object sender, string data)
        {
            statusbar.DisplayMessage(data, false);
        }

        private void menuItemSetStartForAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (list.SelectedItem != null)
                {
                    // If the selected item is not a task, the as-cast yields null and the property
                    // access throws, which the catch below reports.
                    var location = (list.SelectedItem as ClusterOptimizationTask).Start;
                    foreach (ClusterOptimizationTask task in list.ItemsSource)
                    {
                        task.Start = location;
                    }
                    // Items.Refresh redraws the rows so the grid shows the copied values.
                    list.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Setzen des Startpunktes", ex);
            }
        }

        /// <summary>
        /// Copies the selected task's End to every task, in the same way as the start handler
        /// above.
        /// </summary>
        private void menuItemSetEndForAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (list.SelectedItem != null)
                {
                    var location = (list.SelectedItem as ClusterOptimizationTask).End;
                    foreach (ClusterOptimizationTask task in list.ItemsSource)
                    {
                        task.End = location;
                    }
                    list.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Setzen des Endpunktes", ex);
            }
        }

        /// <summary>
        /// Copies the selected task's NetworkRegion to every listed task; a null region is copied
        /// as well.
        /// </summary>
        private void menuItemSetRegionForAll_Click(object sender, RoutedEventArgs e)
        {
            try 
            { 
                if (list.SelectedItem != null)
                {
                    var region = (list.SelectedItem as ClusterOptimizationTask).NetworkRegion;
                    foreach (ClusterOptimizationTask task in list.ItemsSource)
                    {
                        task.NetworkRegion = region;
                    }
                    list.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Setzen er Region für alle Einträge", ex);
            }
        }
        #endregion
    }
}
