using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using zalnetec.awm.Maps;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Visuals;
using System.Linq;

namespace zalnetec.awm.Planning.Clustering
{
    /// <summary>
    /// Interaction logic for CollectionPointClusterList.xaml
    /// </summary>
    public partial class CollectionPointClusterListXUI : Window
    {
        private IMapHost map;
        private CollectionPoint point;
        private ClusteringController controller;

        public CollectionPointClusterListXUI(ClusteringController controller, CollectionPoint point, IMapHost mapHost)
        {
            InitializeComponent();
            map = mapHost;
            this.controller = controller;
            this.point = point;
            Title = $"Tourzuordnungen von {point.Address}";
            UpdateList();
            // Every assigned cluster starts selected. Closing with OK without changes therefore
            // returns all assignments in SelectedClusters.
            SelectAllItems();

            // Without the change right, the remove column is hidden.
            ApplyUac();
        }

        /// <summary>
        /// Applies the user access control on the dialog.
        /// </summary>
        private void ApplyUac()
        {
            // Hide column if user edit is not allowed
            UacVisualHelper.SetVisibility(columnActions, Impl.Instance.IsUacAllowed("clustering.change"));
        }

        private void UpdateList()
        {
            // The list is rebuilt from the controller each time, so it reflects removals made
            // below.
            List<Cluster> result = controller.GetAssignedClusters(point);
            list.ItemsSource = result;
        }

        /// <summary>
        /// Selects all displayed clusters.
        /// </summary>
        private void SelectAllItems()
        {
            foreach(var item in list.ItemsSource)
                list.SelectedItems.Add(item);
        }

        #region public properties
        public List<Cluster> SelectedClusters
        {
            get
            {
                return list.SelectedItems.Cast<Cluster>().ToList();
            }
        }
        #endregion

        private void buttonOk_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void buttonDelete_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // This acts on the clicked row's cluster and does nothing when there is none.
                Cluster cluster = (sender as FrameworkElement)?.DataContext as Cluster;
                if(cluster != null)
                {
                    cluster.Remove(point);
                    // The list is reloaded first so the removed cluster disappears, and the
                    // remaining clusters are selected again. Then the
                    // cluster's map layer item is redrawn.
                    UpdateList();
                    SelectAllItems();
                    Impl.Instance.RenderingService.UpdateLayerItem(cluster, true);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }
    }
}
