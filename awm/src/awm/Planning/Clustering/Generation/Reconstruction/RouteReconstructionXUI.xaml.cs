/*
 * Window that lets the user rebuild a cluster's route from one of two sources: the tour sequences
 * of a chosen tour, or a selected tracking or point route. The constructor fills the combo boxes
 * from the shared resources and preselects the cluster's tour and the first tracking and point
 * route of that tour. It also subscribes to layer changes so the lists stay current. The execute
 * handler branches on the selected tab, writes the result into cluster.Route and closes the window
 * on success. Errors are shown in ExceptionXUI and leave the window open.
 */
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Clustering.Generation.Reconstruction
{
    /// <summary>
    /// Interaktionslogik für RouteReconstructionXUI.xaml
    /// </summary>
    public partial class RouteReconstructionXUI : Window
    {
        /// <summary>
        /// The cluster whose Route is replaced when a reconstruction succeeds.
        /// </summary>
        Cluster cluster;

        public RouteReconstructionXUI(Cluster cluster)
        {
            InitializeComponent();

            // Only tours that are neither archived nor deleted are offered, so an archived or
            // deleted cluster tour is not among the items to preselect.
            cmbTour.ItemsSource = Impl.Instance.Resources.GetAll<Tour>(t => !t.IsArchived && !t.IsDeleted);
            cmbTour.SelectedItem = cluster.Tour;

            cmbTracking.ItemsSource = Impl.Instance.Resources.GetAll<Tracking>();
            cmbRoute.ItemsSource = Impl.Instance.Resources.GetAll<PointRoute>();

            // FirstOrDefault picks the first tracking of the cluster's tour, or null when there is
            // none, which leaves the box unselected.
            cmbTracking.SelectedItem = Impl.Instance.Resources.GetAll<Tracking>().Where(x => x.Tour == cluster.Tour).FirstOrDefault();
            cmbRoute.SelectedItem = Impl.Instance.Resources.GetAll<PointRoute>().Where(x => x.Tour == cluster.Tour).FirstOrDefault();

            this.cluster = cluster;

            // Both handlers re-read the whole layer whenever its items change.
            Impl.Instance.Resources.GetILayer<Tracking>().ItemsChanged += new LayerDelegates.LayerItemsChangedEventHandler(TrackingLayer_ItemsChanged);
            Impl.Instance.Resources.GetILayer<PointRoute>().ItemsChanged += new LayerDelegates.LayerItemsChangedEventHandler(PointRouteLayer_ItemsChanged);
        }

        private void TrackingLayer_ItemsChanged(ILayer sender)
        {
            // Dispatcher.Invoke runs the update on the window's UI thread, whichever thread raised
            // the layer event.
            this.Dispatcher.Invoke(new Action(() => { cmbTracking.ItemsSource = Impl.Instance.Resources.GetAll<Tracking>(); }));
        }
        private void PointRouteLayer_ItemsChanged(ILayer sender)
        {
            this.Dispatcher.Invoke(new Action(() => { cmbRoute.ItemsSource = Impl.Instance.Resources.GetAll<PointRoute>(); }));
        }

        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                RouteReconstructionByTourSequences reconstruction;

                if (tabs.SelectedItem == tabTourSequences)
                {
                    Tour tour = cmbTour.SelectedItem as Tour;
                    // No sequences are passed here, unlike the collection-point path, which
                    // supplies them. An unchecked or indeterminate checkbox gives false.
                    reconstruction = new RouteReconstructionByTourSequences(Impl.Instance.Resources, cluster, tour, null);
                    reconstruction.CheckIfCollectionPointIsInCluster = cbCheckIfCollectionPointIsInCluster.IsChecked.GetValueOrDefault();

                    // Runs inside a wait dialog. Failures are caught inside the dialog action, so
                    // the window stays open and cluster.Route is left unchanged.
                    WaitXUI.Create("Route wird rekonstruiert", this).ShowDialog(() =>
                    {
                        try
                        {
                            Transport.ArcRoutes.ArcRoute route = reconstruction.Execute();
                            cluster.Route = route;
                            this.DoClose();
                        }
                        catch (Exception ex)
                        {
                            ExceptionXUI.Show("Fehler", ex);
                        }
                    });
                }

                else if (tabs.SelectedItem == tabRecordOrRoute)
                {
                    Tracking tracking = cmbTracking.SelectedItem as Tracking;
                    PointRoute route = cmbRoute.SelectedItem as PointRoute;

                    // At least one source is required; this exception is caught by the outer
                    // handler and shown.
                    if (tracking == null && route == null)
                        throw new Exception("Bitte wählen Sie eine Aufzeichnung oder eine Route aus!");

                    if (cbUseWaypoints.IsChecked.GetValueOrDefault())
                    { 
                        // A tracking takes precedence over a route when both are selected, the
                        // same rule RouteReconstructionByCollectionPoints applies.
                        RouteReconstructionByPointBaseSequence reconstructor = new RouteReconstructionByPointBaseSequence( tracking != null ? tracking.ToList() : route.ToList(), cluster);
                        // The same search-radius text feeds MaxDistanceBetweenTrackAndRoadNetwork
                        // in the other branch.
                        reconstructor.SearchRadius = txtSearchRadius.Text.ToDouble();

                        cluster.Route = reconstructor.Execute();
                    }
                    else
                    {
                        RouteReconstructionByCollectionPoints reconstructor = new RouteReconstructionByCollectionPoints(Impl.Instance.Resources, cluster, tracking, route);
                        reconstructor.MaxDistanceBetweenTrackAndRoadNetwork = txtSearchRadius.Text.ToDouble();
                        reconstructor.UpdateTourSequences = cbUpdateTourSequences.IsChecked.GetValueOrDefault();

                        cluster.Route = reconstructor.Execute();
                    }

                    // The route status is updated only in this tab's branch, not after a
                    // tour-sequence reconstruction.
                    cluster.UpdateRouteStatus(false);
                    this.DoClose();
                }
            }
            catch (Exception ex)
            {
                // Catches synchronous failures, including a missing selection or unparsable radius
                // text; the window remains open for correction.
                ExceptionXUI.Show("Fehler", ex);
            }
        }
    }
}
