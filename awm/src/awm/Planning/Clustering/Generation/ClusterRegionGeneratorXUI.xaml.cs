/*
 * Dialog that creates one cluster per checked geographic region and fills it with the scenario's
 * collection points that lie inside that region. Fraction, weight model and frequencies are read
 * once and applied to every cluster. The work runs inside a wait dialog, reporting each region's
 * name and progress on the status bar, and the window closes when the loop ends or fails.
 */
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Planning.Tours;
using Zennetia.SyraLor;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;

namespace zalnetec.awm.Planning.Clustering.Generation
{
    /// <summary>
    /// Interaction logic for ClusterRegionGeneratorXUI.xaml
    /// </summary>
    public partial class ClusterRegionGeneratorXUI : Window
    {
        #region EVENTS

        public event Action ClusterCreated;

        protected void OnClusterCreated()
        {
            ClusterCreated?.Invoke();
        }
        #endregion

        #region FIELDS

        ClusteringController controller;

        #endregion FIELDS

        #region CONSTRUCTOR

        public ClusterRegionGeneratorXUI(ClusteringController controller)
        {
            InitializeComponent();
            this.controller = controller;

            cmbFraction.ItemsSource = Impl.Instance.Resources.GetAll<Fraction>();
            cmbWeightCalculationType.ItemsSource = EnumExtensions.GetValues<WeightCalculationType>();

            // Preselects the controller's guess for the scenario's fraction, and the first weight
            // model.
            cmbFraction.SelectedItem = controller.GetMostLikelyFraction(controller.Scenario);
            cmbWeightCalculationType.SelectedIndex = 0;

            listRegions.ItemsSource = Impl.Instance.Resources.GetAll<GeographicRegion>();
        }

        #endregion CONSTRUCTOR

        #region PRIVATE METHODS

        private void buttonGenerate_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var selectedFraction = cmbFraction.SelectedItem as Fraction;
                var collectionsPerYear = txtCollectionsPerYear.Text;
                // Casting an empty selection to the enum throws, and the outer catch reports it
                // without opening the wait dialog.
                var weightCalculationType = (WeightCalculationType)cmbWeightCalculationType.SelectedItem;
                Visuals.WaitXUI.Create("Cluster werden erstellt", this).ShowDialog(() =>
                    {
                        try
                        {
                            var selectedRegions = listRegions.GetCheckedItems<GeographicRegion>();

                            for (int i = 0; i < selectedRegions.Count; i++)
                            {
                                statusbar.DisplayMessage(selectedRegions[i].Name, false);
                                // An existing tour with the region's name is reused; otherwise a
                                // new one is built with that name and the chosen fraction.
                                var tour = Impl.Instance.Resources.Get<Tour>(selectedRegions[i].Name);
                                if (tour == null)
                                {
                                    tour = new Tour()
                                    {
                                        Name = selectedRegions[i].Name,
                                        FirstFraction = selectedFraction
                                    };
                                }

                                var cluster = controller.CreateCluster(tour, null, false);
                                cluster.FirstFraction = selectedFraction;
                                cluster.FirstFractionWeightCalculationType = weightCalculationType;
                                cluster.CollectionsPerYear = collectionsPerYear;
                                // Listeners are notified before any points are added, so they
                                // first see an empty cluster.
                                OnClusterCreated();
                                var bb = selectedRegions[i].GetBoundingBox();
                                // Works on a copy, so removing entries never touches the
                                // scenario's own collection; each point is taken from the front,
                                // tested once and dropped.
                                var collectionPoints = controller.Scenario.CollectionPoints.ToList();
                                while (collectionPoints.Count > 0)
                                {
                                    CollectionPoint cp = collectionPoints.First();
                                    // The bounding-box test runs first and short-circuits the full
                                    // region test for points outside the box.
                                    if (bb.Contains(cp.Position) && selectedRegions[i].Contains(cp.Position))
                                    {
                                        cluster.Add(cp);
                                    }
                                    collectionPoints.Remove(cp);
                                }
                                // Reports 1 of 3, then 2 of 3, then 3 of 3 for three checked
                                // regions.
                                statusbar.DisplayProgress(i + 1, selectedRegions.Count);

                            }
                        }
                        catch (Exception ex)
                        {
                            // An error stops the loop for all remaining regions, and clusters
                            // already made stay.
                            ExceptionXUI.Show("Fehler beim Generieren der Cluster", ex);
                        }
                        // Runs after success and after a reported error alike.
                        this.DoClose();
                    });

            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Generieren der Cluster", ex);
            }
        }

        #endregion PRIVATE METHODS
    }
}
