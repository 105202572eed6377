using System;
using System.Linq;
using System.Windows.Controls;
using zalnetec.awm.Simulations.Crews;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.DumpLocations;

namespace zalnetec.awm.Planning.Clustering
{
    /// <summary>
    /// Zeigt und bearbeitet die Einstellungen des in der Clusterliste gewählten Clusters.
    /// </summary>
    public partial class ClusterXUI : UserControl
    {
        private Cluster cluster;

        public ClusterXUI()
        {
            InitializeComponent();
        }

        public ClusteringController Controller { get; set; }

        /// <summary>
        /// Der angezeigte Cluster; null leert die Ansicht.
        /// </summary>
        public Cluster Cluster
        {
            get { return cluster; }
            set
            {
                cluster = value;
                Refresh();
            }
        }

        /// <summary>
        /// Füllt die Auswahllisten mit den Standorten und Aufzählungswerten.
        /// </summary>
        public void Initialize()
        {
            var vehicleLocations = Impl.Instance.Resources.GetAll<VehicleLocation>().ToList();
            cmbBegin.ItemsSource = vehicleLocations;
            cmbEnd.ItemsSource = vehicleLocations;
            cmbStaffDropOffLocation.ItemsSource = vehicleLocations;
            cmbDumpLocation.ItemsSource = Impl.Instance.Resources.GetAll<DumpLocation>().ToList();
            cmbLoaders.ItemsSource = Enum.GetValues(typeof(Loaders));
            cmbWeightCalculationType.ItemsSource = Enum.GetValues(typeof(WeightCalculationType));
        }

        /// <summary>
        /// Bindet die Ansicht neu an den Cluster, damit berechnete Werte aktuell angezeigt werden.
        /// </summary>
        public void Refresh()
        {
            DataContext = null;
            DataContext = cluster;
            form.IsEnabled = cluster != null;
        }

        /// <summary>
        /// Ohne das Recht, Cluster zu ändern, ist die Ansicht schreibgeschützt.
        /// </summary>
        public void ApplyUac()
        {
            IsEnabled = Impl.Instance.IsUacAllowed("Clustering.Change");
        }
    }
}
