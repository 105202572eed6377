using System.Windows.Controls;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Interaction logic for LocationConfigurationXUI.xaml: the settings of the locations
    /// </summary>
    public partial class LocationConfigurationXUI : UserControl
    {
        public LocationConfigurationXUI()
        {
            InitializeComponent();

            this.DataContext = PrisatraLibraryConfiguration.Instance.Locations;
        }
    }
}
