/*
 * Lets the user build a list of cluster optimization tasks, check them and send them together as
 * one CPlex optimization to a chosen optimization server. While the run is active, the window
 * shows the server's messages, progress, CPU and RAM figures. The constructor fills the task list
 * and the choice lists. The execute handler validates everything on the UI thread, then sends on a
 * background thread and locks the inputs through SetEnabled. Server events arrive through handlers
 * that move their work onto the UI thread with Dispatcher.Invoke, and Finished or Aborted unlock
 * the inputs again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Zalnetec.Library;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Gis;
using zalnetec.awm.Optimizations;
using zalnetec.awm.Optimizations.Clustering;
using zalnetec.awm.Optimizations.Messages;
using zalnetec.awm.Optimizations.Solutions;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Visuals;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Waste.DumpLocations;

namespace zalnetec.awm.Planning.Clustering.Optimization
{
    /// <summary>
    /// Interaktionslogik für ClusterCplexOptimizationXUI.xaml
    /// </summary>
    public partial class ClusterCplexOptimizationXUI : Window
    {
        /// <summary>
        /// Bound to the list control, so adding or clearing tasks updates the displayed rows. The
        /// same task objects are later added to the ClusterOptimization that is sent.
        /// </summary>
        private BindingList<ClusterOptimizationTask> tasks = new BindingList<ClusterOptimizationTask>();
        /// <summary>
        /// Null until the first execute; each execute replaces it with a new connection to the
        /// selected server.
        /// </summary>
        private OptimizationServerAPI server;

        /// <summary>
        /// The initial tasks come from the clusters passed in, one per cluster, independent of the
        /// cluster set shown in the cluster combo box.
        /// </summary>
        public ClusterCplexOptimizationXUI(Scenario scenario, ClusterSet clustering, IEnumerable<Cluster> clusters)
        {
            InitializeComponent();

            foreach (Cluster cluster in clusters)
            {
                tasks.Add(new ClusterOptimizationTask(cluster));
            }

            cmbScenario.ItemsSource = Impl.Instance.Resources.GetAllNames<Scenario>();
            cmbClustering.ItemsSource = scenario.Clusterings;
            cmbCluster.ItemsSource = clustering.Clusters;
            cmbScenario.SelectedItem = scenario.Name;
            cmbClustering.SelectedItem = clustering;
            list.ItemsSource = tasks;
            cmbServers.ItemsSource = PrisatraLibraryConfiguration.Instance.Optimizations.Servers;
            // The first configured server is preselected; First throws if no server is configured.
            cmbServers.SelectedItem = PrisatraLibraryConfiguration.Instance.Optimizations.Servers.First();        
            txtSearchRadius.Text = PrisatraLibraryConfiguration.Instance.Search.MaxDistanceReferenceToLocation.ToString();
            
            cmbStart.ItemsSource = Impl.Instance.Resources.GetAll<DumpLocation>();
            cmbEnd.ItemsSource = Impl.Instance.Resources.GetAll<DumpLocation>();

            // Subscribing here keeps both dump-location choice lists current while the window is
            // open.
            Impl.Instance.Resources.GetILayer<DumpLocation>().ItemsChanged += DumpLocationLayer_ItemsChanged;
        }

        private void DumpLocationLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
        {
                // Dispatcher.Invoke runs the update on the window's thread, since WPF controls may
                // only be changed from the thread that owns them.
                this.Dispatcher.Invoke(() =>
                {
                    cmbStart.ItemsSource = sender.All(true);
                    cmbEnd.ItemsSource = sender.All(true);
                });
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Null when nothing was executed. Handlers are detached before Abort, so events raised
            // during or after the abort no longer reach this closing window.
            if (server != null)
            {
                server.MessageAnnounced -= HandleMessageAnnounced;
                server.Aborted -= HandleAborted;
                server.Finished -= HandleFinished;
                server.OptimizationResultReceived -= HandleOptimizationResultReceived;
                server.Abort();
            }
        }

        private void buttonAllClusters_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Ends any cell edit in progress before the rows are replaced.
                list.CommitEdit();

                if (cmbScenario.SelectedItem != null && cmbClustering.SelectedItem != null)
                {
                    SimpleTextInputXUI inputPrefixDlg = new SimpleTextInputXUI("Präfix für die Route");
                    if (inputPrefixDlg.ShowDialog() == true)
                    {
                        // Replaces all tasks, dropping any start points, end points and route
                        // names set earlier; cancelling the prefix dialog leaves the list
                        // untouched. Example: prefix "A-" and cluster "North" give the route name
                        // "A-North".
                        tasks.Clear();
                        foreach (var cluster in (cmbClustering.SelectedItem as ClusterSet).Clusters)
                        {
                            var task = new ClusterOptimizationTask(cluster);
                            task.RouteName = $"{inputPrefixDlg.Value}{cluster.Name}";

                            tasks.Add(task);
                        }
                    }
                }

            }
            catch (Exception exp)
            {
                ExceptionXUI.Show("Fehler beim Laden aller Cluster in die Optimierungsliste", exp);
            }
        }

        /// <summary>
        /// Locks or unlocks the inputs while a run is active. It goes through Dispatcher.Invoke
        /// because it is called both from the UI thread and from the send thread. The server,
        /// start, end, trim and overwrite controls are not part of this set.
        /// </summary>
        private void SetEnabled(bool enabled)
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    buttonAllClusters.IsEnabled = enabled;
                    buttonExecute.IsEnabled = enabled;
                    cmbClustering.IsEnabled = enabled;
                    cmbScenario.IsEnabled = enabled;
                    list.IsEnabled = enabled;
                    txtSearchRadius.IsEnabled = enabled;
                }
                catch (Exception e)
                {
                    ExceptionXUI.Show("Fehler beim Sperren/Entsperren der Oberfläche", e);
                }
            });

        }

        private void buttonExecute_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Commits the edit in progress so the latest cell values reach the tasks before
            // validation, then clears the output of the previous run.
            list.CommitEdit();
            txtMessages.Document.Blocks.Clear();

            ClusterOptimization clusterOptimization = null;
            // The validator receives the configured maximum number of components allowed for an
            // optimization.
            ClusterOptimizationValidator clusterOptimizationValidator =
                new ClusterOptimizationValidator(PrisatraLibraryConfiguration.Instance.Clustering.MaxNumberOfComponentsForOptimization);
         
            try
            {
               bool trimRoutes = cbTrim.IsChecked ?? false;

                if (cmbServers.SelectedItem == null)
                {
                    throw new UserErrorException("Sie müssen einen Optimierungsserver auswählen!");
                }
                // Creates a new server connection for each run. The handlers are attached before
                // anything is sent.
                server = new OptimizationServerAPI(cmbServers.SelectedItem as OptimizationServerAccess);
                server.MessageAnnounced += HandleMessageAnnounced;
                server.Aborted += HandleAborted;
                server.Finished += HandleFinished;
                server.OptimizationServerStatusMessageReceived += HandleOptimizationServerStatusMessage;
                server.OptimizationServerProgressMessageReceived += HandleOptimizationServerProgressMessage;
                server.OptimizationResultReceived += HandleOptimizationResultReceived;

                clusterOptimization = new ClusterOptimization();
                clusterOptimization.DatabaseAccess = Impl.Instance.Database.AccessInformation;
                clusterOptimization.SolverName = SolverName.CPlex;
                // The search radius text is read as an integer here and as a double for the
                // network check below.
                clusterOptimization.MaxDistanceLocationToReference = txtSearchRadius.Text.ToInt();
                clusterOptimization.TrimRoutes = trimRoutes;
                clusterOptimization.Scenario = Impl.Instance.Resources.Get<Scenario>(cmbScenario.SelectedItem.ToString());
                clusterOptimization.OverwriteResults = cbOverwrite.IsChecked ?? false;
                
                List<Cluster> dirtyClusters = new List<Cluster>();

                // Each task is validated before it is added. A failing validation throws and ends
                // preparation in the catch below, with the inputs still enabled.
                foreach (ClusterOptimizationTask task in tasks)
                {
                    if (task.Cluster.IsDirty || task.Cluster.HasDirtyComponents)
                    {
                        dirtyClusters.Add(task.Cluster);
                    }
                    clusterOptimizationValidator.Validate(task);

                    clusterOptimization.Tasks.Add(task);
                }

                // Yes saves the unsaved clusters, No continues with them unsaved, and Cancel stops
                // without sending. Either way, the server connection has already been created at
                // this point.
                if (dirtyClusters.Count > 0)
                {
                    MessageBoxResult result = MessageBox.Show("Einige Cluster die Sie optimieren möchten wurden noch nicht gespeichert. Wollen Sie das jetzt tun?", "Cluster speichern", MessageBoxButton.YesNoCancel);
                    switch (result)
                    {
                        case MessageBoxResult.Cancel:
                            return;
                        case MessageBoxResult.Yes:
                            foreach (Cluster cluster in dirtyClusters)
                            {
                                Impl.Instance.Resources.Save(cluster);
                            }
                            break;
                    }
                }
                                
                //überprüfung auf Netzpunkte
                IReadOnlyCollection<Intersection> interSections;
                // Every task's start and end must have a network intersection within the search
                // radius. The first task that lacks one throws with its route name, so the user
                // can widen the radius or pick another point.
                interSections = Impl.Instance.Resources.Get<Scenario>(cmbScenario.SelectedItem.ToString()).Network.GetIntersections(false);
                foreach (var t in clusterOptimization.Tasks)                    
                {
                    Intersection start = t.Start.Position.GetNearestPoint(interSections, txtSearchRadius.Text.ToDouble());
                    Node end = t.End.Position.GetNearestPoint(interSections, txtSearchRadius.Text.ToDouble());

                    if (start == null)
                    {
                        throw new ValidationException($"Für den Startpunkt der Route {t.RouteName} wurde kein Referenzpunkt im Streckennetz gefunden.\r\n Erhöhen Sie den Suchradius oder wählen Sie einen anderen Startpunkt.");
                    }
                    if (end == null)
                    {
                        throw new ValidationException($"Für den Endpunkt der Route {t.RouteName} wurde kein Referenzpunkt im Streckennetz gefunden.\r\n Erhöhen Sie den Suchradius oder wählen Sie einen anderen Endpunkt.");

                    }

                }

                // The whole optimization is checked once all tasks have been added to it.
                clusterOptimizationValidator.Validate(clusterOptimization);

                // Reached only when every check passed, so a failed preparation leaves the button
                // usable.
                buttonExecute.IsEnabled = false;
            }
            catch (Exception exp)
            {
                ExceptionXUI.Show("Fehler beim Vorbereiten der Optimierung", exp);
                return;
            }

            // Sending runs off the UI thread so the window stays responsive. On failure, the
            // inputs are unlocked and the error is shown; the end of a successful run is reported
            // later through HandleFinished.
            Thread thread = new Thread(() =>
            {
                try
                {
                    if (server != null && clusterOptimization != null)
                    {
                        server.Send(clusterOptimization);
                    }
                }
                catch (Exception exp)
                {
                    SetEnabled(true);
                    ExceptionXUI.Show("Fehler beim Senden des Optimierungsproblems", exp);
                }
            });

            // Set to STA before Start, so that UI shown from the catch block can be created on
            // this thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            SetEnabled(false);
        }

        private void HandleOptimizationServerStatusMessage(object sender, OptimizationServerStatusMessage message)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Example: a CPU value of 37 gives the label "37 %" and a bar value of 37.
                lblCPU.Content = $"{message.CPU.ToString()} %";
                barCPU.Value = message.CPU;

                // Label and bar both show TotalRamAvailable minus RAM, measured against
                // TotalRamAvailable. With 16000 and 4000, the label reads "12000 MB" and the bar
                // stands at three quarters.
                lblRam.Content = $"{(message.TotalRamAvailable - message.RAM).ToString()} MB";
                barRam.Maximum = message.TotalRamAvailable;
                barRam.Value = message.TotalRamAvailable - message.RAM;
            });
        }

        private void HandleOptimizationServerProgressMessage(object sender, OptimizationServerProgressMessage message)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Progress is always shown; text is added only when the message carries some.
                statusbar.DisplayProgress(message.Progress);
                if (!string.IsNullOrEmpty(message.Message))
                {
                    statusbar.DisplayMessage(message.Message);
                    txtMessages.AppendText(message.Message);
                }
                txtMessages.ScrollToEnd();                
            });
        }

        private void HandleOptimizationResultReceived(Solution result)
        {
            this.Dispatcher.Invoke(() =>
            {
                throw new NotImplementedException("Diese Funktion ist nicht mehr verfügbar");
            });
        }

        /// <summary>
        /// Called when the server ends the run: the end text is appended, the CPU and RAM displays
        /// are reset and the inputs are unlocked.
        /// </summary>
        private void HandleFinished(object sender, string args)
        {
            this.Dispatcher.Invoke(() =>
            {
                txtMessages.AppendText(args + "\r");
                txtMessages.ScrollToEnd();
                
                barRam.Value = 0;
                barCPU.Value = 0;
                lblCPU.Content = "";
                lblRam.Content = "";
                
                SetEnabled(true);
            });
        }

        /// <summary>
        /// Works like HandleFinished, but first shows the exception that ended the communication.
        /// </summary>
        private void HandleAborted(object sender, Exception args)
        {
            this.Dispatcher.Invoke(() =>
            {
                ExceptionXUI.Show("Fehler beim Kommunizieren mit CPLEX", args);

                barRam.Value = 0;
                barCPU.Value = 0;
                lblCPU.Content = "";
                lblRam.Content = "";
                
                SetEnabled(true);
            });
        }

        private void HandleMessageAnnounced(object sender, string args)
        {
            this.Dispatcher.Invoke(() =>
            {
                txtMessages.AppendText(args + "\r");
                txtMessages.ScrollToEnd();

                // Each announced message is also written to the log.
                this.GetLogger().Info(args);
            });
        }

        /// <summary>
        /// Copies the selected task's start location to every task; without a selection, nothing
        /// happens. Items.Refresh redraws the rows so the new values appear.
        /// </summary>
        private void menuItemSetStartForAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (list.SelectedItem != null)
                {
                    Location start = (list.SelectedItem as ClusterOptimizationTask).Start;
                    foreach (ClusterOptimizationTask optTask in list.ItemsSource)
                    {
                        optTask.Start = start;
                    }
                    list.Items.Refresh();
                }

            }
            catch (Exception exp)
            {
                ExceptionXUI.Show("Fehler beim Setzen des Startpunktes", exp);
            }
        }

        /// <summary>
        /// Same as setting the start for all tasks, but for the end location.
        /// </summary>
        private void menuItemSetEndForAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (list.SelectedItem != null)
                {
                    Location end = (list.SelectedItem as ClusterOptimizationTask).End;
                    foreach (ClusterOptimizationTask optTask in list.ItemsSource)
                    {
                        optTask.End = end;
                    }
                    list.Items.Refresh();
                }
            }
            catch (Exception exp)
            {
                ExceptionXUI.Show("Fehler beim Setzen des Endpunktes", exp);
            }
        }
    }
}
