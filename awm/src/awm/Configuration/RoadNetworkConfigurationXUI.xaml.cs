/*
 * Edits the road-network line colors held in the shared PrisatraLibraryConfiguration singleton,
 * whose road-network section is the DataContext for the XAML bindings. Each of the three handlers
 * runs the same sequence: create a ColorChooser, seed it with the current right-side, both-sides
 * or disabled line color, show it modally through WinFormsDialogHelper, and on OK store the chosen
 * color's Name in the matching Name property.
 */
using ColorChooser = Zalnetec.Library.Visuals.ColorChooser;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Visuals;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Interaction logic for RoadNetworkConfigurationXUI.xaml
    /// </summary>
    public partial class RoadNetworkConfigurationXUI : UserControl
    {
        public RoadNetworkConfigurationXUI()
        {
            InitializeComponent();

            this.DataContext = PrisatraLibraryConfiguration.Instance.RoadNetworks;
        }

        private void labelRightSideColor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ColorChooser.ColorChooser cc = new ColorChooser.ColorChooser();
            // Seeding with the current value means pressing OK without a change writes back the
            // same color name.
            cc.Color = PrisatraLibraryConfiguration.Instance.RoadNetworks.LineColorRightSide;

            if (WinFormsDialogHelper.ShowDialog(cc, this) == System.Windows.Forms.DialogResult.OK)
            {
                // Only the name is stored; Cancel or any other dialog result leaves the setting
                // untouched.
                PrisatraLibraryConfiguration.Instance.RoadNetworks.LineColorRightSideName = cc.Color.Name;
            }
        }

        private void labelBothSidesColor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ColorChooser.ColorChooser cc = new ColorChooser.ColorChooser();
            cc.Color = PrisatraLibraryConfiguration.Instance.RoadNetworks.LineColorBothSides;

            if (WinFormsDialogHelper.ShowDialog(cc, this) == System.Windows.Forms.DialogResult.OK)
            {
                PrisatraLibraryConfiguration.Instance.RoadNetworks.LineColorBothSidesName = cc.Color.Name;
            }
        }

        private void labelDisabledColor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ColorChooser.ColorChooser cc = new ColorChooser.ColorChooser();
            cc.Color = PrisatraLibraryConfiguration.Instance.RoadNetworks.LineColorDisabled;

            if (WinFormsDialogHelper.ShowDialog(cc, this) == System.Windows.Forms.DialogResult.OK)
            {
                // Written through the Name property, as for the two side colors above.
                PrisatraLibraryConfiguration.Instance.RoadNetworks.LineColorDisabledName = cc.Color.Name;
            }
        }
    }
}
