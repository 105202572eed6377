/*
 * Hosts a set of waste-management views behind a side menu of labels and swaps one view at a time
 * into a content area. The constructor builds every view once and wires the point and vat views to
 * jump to each other. Initialize then initializes each view, sets each menu label's visibility
 * from a permission check, loads the highlight brushes and opens the collection point view. Every
 * switch, whether from a label click, a jump or ShowVat, goes through SetContent, which also
 * recolors the menu. Initialize must run before any switch, because the brushes stay null until
 * then and the labels would be given a null Foreground.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace zalnetec.awm.Waste
{
	/// <summary>
	/// Interaction logic for CollectionManagementXUI.xaml
	/// </summary>
	public partial class CollectionManagementXUI : UserControl
	{
		/// <summary>
		/// Each view is created once and kept in a field, so its state survives while other views
		/// are shown.
		/// </summary>
		private zalnetec.awm.Waste.CollectionPoints.CollectionPointManagementXUI collectionPointManagement;
        private zalnetec.awm.Waste.CollectionVats.CollectionVatManagementXUI collectionVatManagement;
        private zalnetec.awm.Waste.CollectionVatDepots.CollectionVatDepotManagementXUI collectionVatDepotManagement;
        private zalnetec.awm.Waste.CollectionPoints.CollectionPointTypesManagementXUI collectionPointTypeManagement;
		private zalnetec.awm.Waste.Management.CollectionTariffManagementXUI collectionTariffManagement;
		private zalnetec.awm.Waste.CollectionPoints.CollectionServiceManagementXUI collectionServiceManagement;
		private zalnetec.awm.Waste.CollectionVatDepots.BinTypeManagementXUI binTypes;
		private zalnetec.awm.Waste.CollectionVats.BinValuesManagementXUI binValues;
		/// <summary>
		/// Both brushes are null until Initialize reads them from the control's resources.
		/// </summary>
		private Brush isActiveBrush;
		private Brush isInactiveBrush;

		public CollectionManagementXUI()
		{
            
            InitializeComponent();
			collectionPointManagement = new CollectionPoints.CollectionPointManagementXUI();
			// Only the point and vat views get jump events; each handler switches to the other
			// view and passes along the requested item.
			collectionPointManagement.JumpToVatRequested += collectionPointManagement_JumpToVatRequested;
			collectionVatManagement = new CollectionVats.CollectionVatManagementXUI();
			collectionVatManagement.JumpToPointRequested += collectionVatManagement_JumpToPointRequested;
			collectionVatDepotManagement = new CollectionVatDepots.CollectionVatDepotManagementXUI();
			collectionTariffManagement = new Management.CollectionTariffManagementXUI();
			collectionServiceManagement = new CollectionPoints.CollectionServiceManagementXUI();
            collectionPointTypeManagement = new CollectionPoints.CollectionPointTypesManagementXUI();
            binTypes = new CollectionVatDepots.BinTypeManagementXUI();
            binValues = new CollectionVats.BinValuesManagementXUI();
        }

		/// <summary>
		/// Shows the point view before jumping, so the jump acts on the view that is now on screen.
		/// </summary>
		private void collectionVatManagement_JumpToPointRequested(object sender, CollectionPoints.CollectionPoint data)
		{
			SetContent(collectionPointManagement, buttonCollectionPoints);
			collectionPointManagement.JumpToPoint(data);
		}

		private void collectionPointManagement_JumpToVatRequested(object sender, CollectionVats.CollectionVat data)
		{
			SetContent(collectionVatManagement, buttonCollectionVats);
			collectionVatManagement.JumpToVat(data);
		}

        /// <summary>
        /// The map host goes only to the collection point view; the other views take no arguments.
        /// Views are initialized before the final SetContent so the first view shown is ready.
        /// </summary>
        public void Initialize(awm.Maps.IMapHost mapHost)
        {
            collectionVatManagement.Initialize();
            collectionVatDepotManagement.Initialize();
            collectionPointManagement.Initialize(mapHost);
			collectionPointTypeManagement.Initialize();
            collectionTariffManagement.Initialize();
            collectionServiceManagement.Initialize();
            binTypes.Initialize();
            binValues.Initialize();

            // Set visibility (UAC)

            Zalnetec.Library.Visuals.UacVisualHelper.SetVisibility(buttonCollectionPoints, Impl.Instance.IsUacAllowed("CollectionPoints.Access"));
			Zalnetec.Library.Visuals.UacVisualHelper.SetVisibility(buttonCollectionPointTypes, Impl.Instance.IsUacAllowed("collectionpointtypes.Access"));
            Zalnetec.Library.Visuals.UacVisualHelper.SetVisibility(buttonCollectionTariffs, Impl.Instance.IsUacAllowed("CollectionTariffs.Access"));
            Zalnetec.Library.Visuals.UacVisualHelper.SetVisibility(buttonCollectionVats, Impl.Instance.IsUacAllowed("Bins.Access"));
            Zalnetec.Library.Visuals.UacVisualHelper.SetVisibility(buttonCollectionServices, Impl.Instance.IsUacAllowed("CollectionServices.Access"));
            Zalnetec.Library.Visuals.UacVisualHelper.SetVisibility(buttonCollectionVatDepots, Impl.Instance.IsUacAllowed("BinDepots.Access"));
            Zalnetec.Library.Visuals.UacVisualHelper.SetVisibility(buttonBinTypes, Impl.Instance.IsUacAllowed("BinTypes.Access"));
            Zalnetec.Library.Visuals.UacVisualHelper.SetVisibility(buttonBinValues, Impl.Instance.IsUacAllowed("defaultbinvalues.Access"));

            // The brushes are loaded before the opening SetContent, which needs them to color the
            // menu.
            isInactiveBrush = (Brush)Resources["InactiveBrush"];
			isActiveBrush = (Brush)Resources["ActiveBrush"];
			SetContent(collectionPointManagement, buttonCollectionPoints);
        }

        /// <summary>
        /// Sets and shows a control as the main content.
        /// </summary>
        /// <param name="control"></param>
        private void SetContent(UserControl control, Label currentSelectedMenuItem)
        {
            // The view shown before is only detached from the content area, not discarded, so it
            // can be shown again as it was.
            content.Content = control;
            // Resets every Label in the menu to the inactive brush, then marks the chosen one
            // active. The order matters: the other way round, the chosen label would end up
            // inactive too. Menu children that are not labels keep their color.
            foreach (UIElement element in menu.Children)
            {
                if (element is Label)
                    (element as Label).Foreground = isInactiveBrush;
            }
            currentSelectedMenuItem.Foreground = isActiveBrush;
		}

        /// <summary>
        /// Each menu label's mouse-down handler pairs one stored view with its own label.
        /// </summary>
        private void buttonCollectionPoints_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetContent(collectionPointManagement, buttonCollectionPoints);
        }

        private void buttonCollectionVats_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetContent(collectionVatManagement, buttonCollectionVats);
        }

        private void buttonCollectionVatDepots_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetContent(collectionVatDepotManagement, buttonCollectionVatDepots);
        }

        private void buttonCollectionPointTypes_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetContent(collectionPointTypeManagement, buttonCollectionPointTypes);
        }

        private void buttonCollectionTariffs_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetContent(collectionTariffManagement, buttonCollectionTariffs);
        }

        private void buttonCollectionServices_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetContent(collectionServiceManagement, buttonCollectionServices);
        }

		/// <summary>
		/// Shows the vat in the GUI.
		/// </summary>
		/// <param name="vat">The vat.</param>
		public void ShowVat(CollectionVats.CollectionVat vat)
		{
			// Reuses the click handler to switch views; passing null event args works because the
			// handler ignores them. Selecting and scrolling come after the switch, so they act on
			// the vat list of the view now being shown.
			buttonCollectionVats_MouseDown(this, null);
			// Select the vat in the ui
			collectionVatManagement.listCollectionVats.SelectedItem = vat;
			collectionVatManagement.listCollectionVats.ScrollIntoView(vat);
		}

        private void buttonBinTypes_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetContent(binTypes, buttonBinTypes);
        }


        private void buttonBinValues_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetContent(binValues, buttonBinValues);
        }
    }
}
