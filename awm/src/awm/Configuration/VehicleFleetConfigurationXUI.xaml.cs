using System.Windows.Controls;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Interaction logic for VehicleFleetConfigurationXUI.xaml: the vehicle fleet settings and the
    /// rendering of its track points
    /// </summary>
    public partial class VehicleFleetConfigurationXUI : UserControl
    {
        public VehicleFleetConfigurationXUI()
        {
            InitializeComponent();

            this.DataContext = PrisatraLibraryConfiguration.Instance.VehicleFleet;
            listRendering.ItemsSource = PrisatraLibraryConfiguration.Instance.VehicleFleet.PointBaseTypeConfigurations;
        }

        /// <summary>
        /// Must be called before the settings are saved, otherwise an edit still open in the grid
        /// is not committed.
        /// </summary>
        internal void CommitChanges()
        {
            this.listRendering.CommitEdit();
        }
    }
}
