/*
 * A user control whose label menu swaps one of three management panels into a content area. The
 * constructor creates the panels and maps each menu label to its panel. Initialize must run before
 * use: it initializes the tour panel, hides labels the user has no right for, loads the highlight
 * brushes and shows the first visible panel. Clicking a label calls SetContent, which shows that
 * panel and highlights only that label.
 */
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.Fractions;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace zalnetec.awm
{
    /// <summary>
    /// Interaction logic for ResourceManagementXUI.xaml
    /// </summary>
    public partial class ResourceManagementXUI : UserControl
    {
        #region private
        private FractionManagementXUI fractionManagement;
        private TourManagementXUI tourManagement;
        private VehicleManagementXUI vehicleManagement;

        private Brush isActiveBrush;
        private Brush isInactiveBrush;

        /// <summary>
        /// Keys are the menu labels; the values are the panels each label shows.
        /// </summary>
        private Dictionary<Label, UserControl> panels = new Dictionary<Label, UserControl>();
        #endregion

        #region ctor
        public ResourceManagementXUI()
        {
            InitializeComponent();
            fractionManagement = new FractionManagementXUI();
            tourManagement = new TourManagementXUI();
            vehicleManagement = new VehicleManagementXUI();
            panels.Add(buttonFractions, fractionManagement);
            panels.Add(buttonTours, tourManagement);
            panels.Add(buttonVehicles, vehicleManagement);
        }
        #endregion

        #region public
        public void Initialize()
        {
            tourManagement.Initialize();

            // Each label's visibility comes from the matching access right of the current user.
            buttonFractions.SetVisibility(Impl.Instance.IsUacAllowed("Fractions.Access"));
            buttonTours.SetVisibility(Impl.Instance.IsUacAllowed("Tours.Access"));
            buttonVehicles.SetVisibility(Impl.Instance.IsUacAllowed("Vehicles.Access"));

            // Loaded before the loop below because SetContent applies these brushes; until
            // Initialize runs they are null.
            isInactiveBrush = (Brush)this.Resources["InactiveBrush"];
            isActiveBrush = (Brush)this.Resources["ActiveBrush"];

            // Selects the first visible label in the order it was added (Fractions, Tours,
            // Vehicles); if none is visible, the content area stays empty.
            foreach (Label label in panels.Keys)
                if (label.Visibility == Visibility.Visible)
                {
                    SetContent(panels[label], label);
                    break;
                }
        }
        #endregion

        #region private
        private void SetContent(UserControl control, Label currentSelectedMenuItem)
        {
            content.Content = control;

            // Resets every Label in the menu to inactive, including any not in panels, before
            // marking the selected one.
            foreach(UIElement element in menu.Children)
                if (element is Label)
                    (element as Label).Foreground = isInactiveBrush;
            currentSelectedMenuItem.Foreground = isActiveBrush;
        }
        #endregion

        #region UI-EventHandler
        private void buttonFractions_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SetContent(fractionManagement, buttonFractions);
        }

        private void buttonTours_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SetContent(tourManagement, buttonTours);
        }

        private void buttonVehicles_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SetContent(vehicleManagement, buttonVehicles);
        }
        #endregion
    }
}
