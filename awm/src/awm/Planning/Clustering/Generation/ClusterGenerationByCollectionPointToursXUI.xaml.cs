/*
 * Dialog that lets the user pick a region and a waste fraction and hands both to ScenarioHelper to
 * generate clusters for collection points, then raises ClusterCreated so listeners can refresh.
 */
using Zalnetec.Library.Visuals;
using System;
using System.Windows;
using System.Windows.Input;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Waste;

namespace zalnetec.awm.Planning.Clustering.Generation
{
    /// <summary>
    /// Interaction logic for ClusterGenerationByCollectionPointToursXUI.xaml
    /// </summary>
    public partial class ClusterGenerationByCollectionPointToursXUI : Window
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

        public ClusterGenerationByCollectionPointToursXUI(ClusteringController controller)
        {
            InitializeComponent();
            // Both lists are filled from the shared resource store.
            cmbRegion.ItemsSource = Impl.Instance.Resources.GetAll<GeographicRegion>();
            cmbFraction.ItemsSource = Impl.Instance.Resources.GetAll<Fraction>();

            this.controller = controller;
        }

        #endregion CONSTRUCTOR

        #region PRIVATE METHODS

        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // An unselected combo box yields null through the as-cast and is passed on as null;
            // the fourth argument is always null and the weight model is fixed.
            ScenarioHelper.GenerateClustersForCollectionPoints(controller, cmbFraction.SelectedItem as Fraction, cmbRegion.SelectedItem as GeographicRegion, null, WeightCalculationType.Behältergewicht1);

            // Raised once per click after generation returns, however many clusters were made.
            OnClusterCreated();
        }

        #endregion PRIVATE METHODS
    }
}
