/*
 * Removes from one chosen cluster the collection points of every cluster checked in the list below
 * it, then reports how many were removed. The window stays open afterwards, so several extractions
 * can be run in a row.
 */
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library;
using Zalnetec.Library.Visuals;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Clustering {
    /// <summary>
    /// Interaktionslogik für ClusterExtractionXUI.xaml
    /// </summary>
    public partial class ClusterExtractionXUI : Window {
        public ClusterExtractionXUI(ClusterSet set, Cluster cluster) {
            InitializeComponent();
            // The combo box and the checklist share the same set.Clusters, so the target cluster
            // can itself be checked.
            cmbCluster.ItemsSource = set.Clusters;
            cmbCluster.SelectedItem = cluster;
            listClusters.ItemsSource = set.Clusters;
        }

        private void buttonPlay_MouseUp(object sender, MouseButtonEventArgs e) {
            try {
                if (cmbCluster.SelectedItem == null)
                    throw new UserErrorException("Sie müssen einen Cluster der extrahiert wird auswählen!");
                if(!listClusters.HasCheckedItems)
                    throw new UserErrorException("Sie müssen mindestens einen Cluster zum Extrahieren auswählen!");

                var cl = cmbCluster.SelectedItem as Cluster;
                // SelectMany merges the points of all checked clusters and keeps duplicates.
                // ToList takes this snapshot before RemoveCounted runs.
                var collectionPoints = listClusters.GetCheckedItems<Cluster>().SelectMany(c => c.CollectionPoints).ToList();

                // If the selected item is not a Cluster, the cast gives null and nothing happens,
                // with no message.
                if(cl != null) {
                    // The count shown comes from RemoveCounted's return value.
                    var removedElements = cl.RemoveCounted(collectionPoints);
                    MessageBox.Show($"Es wurden {removedElements} Sammelstellen entfernt!", "Fertig");
                }                

            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Extrahieren des Clusters", ex);
            }
        }
    }
}
