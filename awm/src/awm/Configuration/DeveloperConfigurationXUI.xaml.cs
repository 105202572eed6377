using System.Windows;
using System.Windows.Controls;
using Zalnetec.Library.Visuals.Extensions;
using Zalnetec.Library.Visuals;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Interaktionslogik für DeveloperConfigurationXUI.xaml
    /// </summary>
    public partial class DeveloperConfigurationXUI : UserControl
    {
        /// <summary>
        /// Creates a new instance of the <see cref="DeveloperConfigurationXUI"/> control.
        /// </summary>
        public DeveloperConfigurationXUI()
        {
            InitializeComponent();
            // Binds the whole control to the shared Developer settings instance, so edits take
            // effect immediately with no copy and no cancel.
            DataContext = PrisatraLibraryConfiguration.Instance.Developer;
        }
    }
}
