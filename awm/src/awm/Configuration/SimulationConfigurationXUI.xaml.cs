/*
 * Code-behind that loads the simulation settings panel and sets its DataContext to the Simulations
 * section of the shared configuration instance.
 */
using System.Windows;
using System.Windows.Controls;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Interaction logic for SimulationConfigurationXUI.xaml
    /// </summary>
    public partial class SimulationConfigurationXUI : UserControl
    {
        public SimulationConfigurationXUI()
        {
            InitializeComponent();

            DataContext = PrisatraLibraryConfiguration.Instance.Simulations;
        }
    }
}
