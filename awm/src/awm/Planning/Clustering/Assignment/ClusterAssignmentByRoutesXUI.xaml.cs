/*
 * Dialog that assigns the checked arc routes to a chosen cluster by running a controller on a
 * background thread. One controller lives as long as the window. Each click clears its previous
 * routes, scenario and cluster, fills them from the current selection and validates. It then
 * disables the inputs and starts the thread. The Finished and Aborted events re-enable the inputs
 * through the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Clustering.Assignment
{
    /// <summary>
    /// Interaktionslogik für "ClusterAssignmentByRoutesXUI.xaml"
    /// </summary>
    public partial class ClusterAssignmentByRoutesXUI : Window
    {
        private ClusterSet                          clustering;
        private ClusterAssignmentByRoutes           controller;      

        public ClusterAssignmentByRoutesXUI(ClusterSet clustering, Cluster cluster)
        {
            InitializeComponent();

            this.clustering                     = clustering;
            cmbCluster.ItemsSource              = this.clustering.Clusters;
            cmbCluster.SelectedItem             = cluster;

            // Created once and reused, so buttonPlay_MouseUp must clear its state before each run.
            controller = new ClusterAssignmentByRoutes();
            controller.Finished += new Zalnetec.Library.Controllers.DataEventHandler<string>(controller_Finished);
            controller.Aborted += new Zalnetec.Library.Controllers.DataEventHandler<Exception>(controller_Aborted);
        }

        private void buttonPlay_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Routes are added one by one below, so clearing here keeps earlier runs' routes
                // out.
                controller.Routes.Clear();
                controller.Scenario = null;
                controller.Cluster = null;


                Cluster cluster = (cmbCluster.SelectedItem as Cluster);

                if (cluster == null)
                {
                    throw new Zalnetec.Library.UserErrorException("Sie müssen einen Cluster auswählen!");
                }

                controller.Cluster = cluster;
                controller.Scenario = clustering.Scenario;
                // Every checked list item is passed on with an "as" cast.
                foreach (object routeItem in listRoutes.CheckedItems)
                {
                    controller.Routes.Add((routeItem as awm.Transport.ArcRoutes.ArcRoute));

                }

                // A validation failure is thrown before the inputs are disabled, and the catch
                // blocks re-enable them.
                controller.Validate();

                SetEnabled(false);

                // Starts the work and returns; the inputs stay disabled until Finished or Aborted
                // fires.
                controller.ExecuteAsThread();
            }
            catch (Zalnetec.Library.UserErrorException userException)
            {
                SetEnabled(true);
                MessageBox.Show(userException.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception exception)
            {
                SetEnabled(true);
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Ausführen der Zuweisung", exception);
            }
        }

        /// <summary>
        /// Re-enables the controls and shows the exception to the user.
        /// </summary>
        private void controller_Aborted(object sender, Exception data)
        {
            SetEnabled(true);
            this.Dispatcher.Invoke(() =>
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Ausführen der Zuweisung", data);
            });
        }

        private void controller_Finished(object sender, string data)
        {
            SetEnabled(true);
        }

        private void SetEnabled(Boolean enabled)
        {
            // Dispatcher.Invoke lets the controller's events call this from another thread.
            this.Dispatcher.Invoke(() =>
            {
                buttonPlay.IsEnabled = enabled;
                listRoutes.IsEnabled = enabled;
                cmbCluster.IsEnabled = enabled;
            });
        }
    }
}
