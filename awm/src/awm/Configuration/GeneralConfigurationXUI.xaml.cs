/*
 * Code-behind for the general settings panel. After the XAML loads, it fills the startup
 * environment combo box with every StartupEnvironment value and the country combo box with three
 * codes. It then sets the panel's DataContext to the shared configuration instance.
 */
using Zalnetec.Library.Extensions;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Interaction logic for GeneralConfigurationXUI.xaml
    /// </summary>
    public partial class GeneralConfigurationXUI : UserControl
    {
        public GeneralConfigurationXUI()
        {
            InitializeComponent();

            cmbStartupEnvironment.ItemsSource = EnumExtensions.GetValues<StartupEnvironment>();
            List<string> availableCountries = new List<string>();
            availableCountries.Add("DE");
            availableCountries.Add("AT");
            availableCountries.Add("CH");
            cmbCountryCode.ItemsSource = availableCountries;

            DataContext = PrisatraLibraryConfiguration.Instance;
        }
    }
}
