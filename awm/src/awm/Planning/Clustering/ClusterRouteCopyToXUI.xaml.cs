/*
 * Lets the user copy an arc route onto a cluster of some clustering. The constructor lists only
 * the scenarios whose road network is the same object as the controller's, then preselects the
 * current scenario and then its clustering. Changing the scenario combo reloads the clustering
 * combo, and changing the clustering reloads the cluster list. The OK handler assigns a new route
 * built from the source to the selected cluster and reports the change through the controller.
 */
using zalnetec.awm.Planning.Scenarios;
using Zalnetec.Library.Visuals;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using zalnetec.awm.Transport.RoadNetworks;

namespace zalnetec.awm.Planning.Clustering
{
    /// <summary>
    /// Interaction logic for ClusterRouteCopyToXUI.xaml
    /// </summary>
    public partial class ClusterRouteCopyToXUI : Window
    {
        ClusteringController controller;
        Transport.ArcRoutes.ArcRoute route;

        public ClusterRouteCopyToXUI(ClusteringController controller, Transport.ArcRoutes.ArcRoute route)
        {
            InitializeComponent();
            this.controller = controller;
            this.route = route;
            this.lblRoute.Content = route.Name;

            RoadNetwork network = controller.Scenario.Network;
            // Scenarios are matched by reference equality of their Network, so a scenario on a
            // separately loaded copy of the same network is not offered.
            this.cmbScenario.ItemsSource = Impl.Instance.Resources.GetAll<Scenario>().Where(s => s.Network == network).ToList();
            // The scenario is selected first so that its selection handler fills the clustering
            // combo; only then can the current clustering be selected in it.
            this.cmbScenario.SelectedItem = controller.Clustering.Scenario;
            this.cmbClustering.SelectedItem = controller.Clustering;
        }

        private void buttonOk_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Cluster cluster = list.SelectedItem as Cluster;
                // With no cluster selected, nothing is changed and the dialog stays open.
                if (cluster != null)
                {
                    // The cluster gets a separate ArcRoute object built from the source route
                    // rather than the source route itself.
                    Transport.ArcRoutes.ArcRoute newRoute = new Transport.ArcRoutes.ArcRoute(this.route);
                    cluster.Route = newRoute;
                    // The route's cluster id is set after the assignment, so it names the target
                    // cluster.
                    cluster.Route.IdCluster = cluster.Id;

                    controller.OnUpdated(cluster);

                    DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex) { ExceptionXUI.Show("Fehler beim Kopieren der Route", ex); }
        }

        private void cmbClustering_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                ClusterSet clustering = cmbClustering.SelectedItem as ClusterSet;
                // The list is cleared first so that it stays empty when the clustering selection
                // is null.
                list.ItemsSource = null;
                if (clustering != null)
                {
                    list.ItemsSource = clustering.Clusters.OrderBy(x => x.SequenceNumber).ToList();
                }
            }
            catch (Exception ex) { ExceptionXUI.Show("Fehler beim Wechseln der Planungsvariante", ex); }
        }

        private void cmbScenario_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                Scenario scenario = cmbScenario.SelectedItem as Scenario;
                // The clustering combo is cleared first, so a null scenario leaves it empty.
                cmbClustering.ItemsSource = null;
                if (scenario != null)
                {
                    cmbClustering.ItemsSource = scenario.Clusterings;
                }
            }
            catch (Exception ex) { ExceptionXUI.Show("Fehler beim Wechseln des Planungsprojekts", ex); }
        }
    }
}
