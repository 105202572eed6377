/*
 * Code-behind for a WPF window whose content comes entirely from its XAML; the constructor only
 * loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Interaktionslogik für RenderOverpassQueryResultXUI.xaml
    /// </summary>
    public partial class RenderOverpassQueryResultXUI : Window
    {
        public RenderOverpassQueryResultXUI()
        {
            InitializeComponent();
        }
    }
}
