/*
 * Menu handlers that each open a cluster generation dialog without blocking. Each handler passes
 * the shared controller to the dialog and subscribes to its ClusterCreated event, so this
 * control's cluster list is refreshed whenever the dialog reports new clusters. The region and
 * proposal generators need a controller with a loaded scenario. The two collection-point
 * generators check only controller.Clustering. Errors while building or showing a dialog are shown
 * in an exception dialog.
 */
using Zalnetec.Library.Visuals;
using System;
using System.Windows;
using zalnetec.awm.Configuration;
using zalnetec.awm.Planning.Clustering.Generation;
using zalnetec.awm.Waste.CollectionPoints;

namespace zalnetec.awm.Planning.Clustering
{
    public partial class ClusteringManagerXUI
    {
        private void menuItemGenerateClustersFromRegions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a controller or a scenario, the click does nothing and shows no message.
                if (controller != null && controller.Scenario != null)
                {
                    var view = new ClusterRegionGeneratorXUI(controller);
                    // Subscribed before Show, so the list refreshes each time the dialog raises
                    // ClusterCreated, including events raised right after it opens.
                    view.ClusterCreated += delegate
                    {
                        this.UpdateClusterList();
                    };
                    view.Show();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        private void menuItemGenerateClusterProposal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (controller != null && controller.Scenario != null)
                {
                    var view = new ClusterGeneratorXUI(controller);
                    view.ClusterCreated += delegate
                    {
                        this.UpdateClusterList();
                    };
                    view.Show();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen eines Clustervorschlags", ex);
            }
        }

        private void menuItemGenerateClustersByCollectionPoints_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Requires a loaded clustering; the scenario is not checked for this generator.
                if (controller.Clustering != null)
                {
                    var view = new ClusterGenerationByCollectionPointsXUI(controller);
                    view.ClusterCreated += delegate
                    {
                        this.UpdateClusterList();
                    };
                    view.Show();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen des Dialogs", ex);
            }
        }

        private void menuItemGenerateClustersByCollectionPointTours_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same condition as the collection-point generator above: only the clustering has
                // to be present.
                if (controller.Clustering != null)
                {
                    var view = new ClusterGenerationByCollectionPointToursXUI(controller);
                    view.ClusterCreated += delegate
                    {
                        this.UpdateClusterList();
                    };
                    view.Show();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen des Dialogs", ex);
            }
        }
    }
}
