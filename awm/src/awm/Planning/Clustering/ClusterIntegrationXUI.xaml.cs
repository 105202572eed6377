/*
 * Merges clusters: the user picks one target cluster and checks one or more source clusters, and
 * each source collection point the target lacks is added to it. The number of added points is
 * reported before the window closes, and any error, including a missing selection, is shown
 * through ExceptionXUI.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Zalnetec.Library;
using Zalnetec.Library.Visuals;
using System.Linq;

namespace zalnetec.awm.Planning.Clustering
{
    /// <summary>
    /// Interaction logic for ClusterIntegrationXUI.xaml
    /// </summary>
    public partial class ClusterIntegrationXUI : Window
    {
        /// <summary>
        /// Both controls get separate snapshots of set.Clusters, so the target can also be checked
        /// as a source; it then adds nothing, as its points are already contained.
        /// </summary>
        public ClusterIntegrationXUI(ClusterSet set, Cluster cluster)
        {
            InitializeComponent();
            cmbCluster.ItemsSource = set.Clusters.ToList();
            cmbCluster.SelectedItem = cluster;
            listClusters.ItemsSource = set.Clusters.ToList();
        }

        private void buttonPlay_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // These throws land in the catch below, which keeps the window open for
                // correction.
                if (cmbCluster.SelectedItem == null)
                {
                    throw new UserErrorException("Sie müssen einen Cluster auswählen, in den integriert werden soll!");
                }

                if (!listClusters.HasCheckedItems)
                {
                    throw new UserErrorException("Sie müssen mindestens einen Cluster auswählen, der integriert werden soll!");
                }

                int numberOfCollectionPoints=0;
                Cluster clusterTo = cmbCluster.SelectedItem as Cluster;
                foreach(Cluster clusterFrom in listClusters.GetCheckedItems<Cluster>()){
                    foreach(var sp in clusterFrom.CollectionPoints){
                        // Skipping contained points keeps duplicates out and the count accurate:
                        // two checked clusters sharing one point add it once.
                        if (!clusterTo.Contains(sp)){
                            clusterTo.Add(sp,null);
                            numberOfCollectionPoints++;
                        }
                    }
                }

                MessageBox.Show(string.Format("Es wurden insgesamt {0} Sammelstellen hinzugefügt!",numberOfCollectionPoints),"Fertig");

                // Reached only without an exception; points added before a failure stay added.
                Close();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Integrieren des Clusters", ex);
            }
        }
    }
}
