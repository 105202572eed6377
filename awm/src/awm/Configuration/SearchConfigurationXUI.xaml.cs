/*
 * Shows the search section of the shared PrisatraLibraryConfiguration singleton; the constructor
 * only sets that section as DataContext, so all editing happens through XAML bindings.
 */
using Zalnetec.Library.Visuals;
using zalnetec.awm.Visuals;
using System.Windows;
using System.Windows.Controls;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Interaction logic for SearchConfigurationXUI.xaml
    /// </summary>
    public partial class SearchConfigurationXUI : UserControl
    {
        public SearchConfigurationXUI()
        {
            InitializeComponent();

            this.DataContext = PrisatraLibraryConfiguration.Instance.Search;
        }

    }
}
