/*
 * Shows the vehicle locations from the shared resource store in a list, keeps that list and the
 * map in step with the vehicle location layer, and offers tools and context-menu actions to
 * create, move, edit, delete, release, save and attach regions to locations. Initialize must run
 * once with the map host before any handler that uses mapHost. It subscribes to the layer events,
 * hides the controls the user's UAC rights forbid, creates the renderer and fills the list. Layer
 * events reload the list or redraw the map, and Render draws each active location with that same
 * renderer. Most handlers catch exceptions and report them through ExceptionXUI, so failures don't
 * leave the UI event.
 */
#region Namespaces

using zalnetec.awm.Gis;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Maps.Tools.Geographic.Locations;
using zalnetec.awm.Maps.Tools.Geographic.Regions;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Visuals;
using zalnetec.awm.Geographic.Regions;
using Zennetia.SyraLor;

using Zalnetec.Library.Visuals;
using System.Windows.Input;

using System.Windows.Controls;

using System.Collections.Generic;
using System;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Visuals;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Logging;
using zalnetec.awm.Maps.Rendering;

using zalnetec.awm.Syralor;
using Zennetia.SyraLor;

using zalnetec.awm.Maps.Tools.Geographic.Locations;
using Zalnetec.Library;
using zalnetec.awm.Maps.Tools.Geographic.Locations;


using SF = System.Windows.Forms;
using SD = System.Drawing;
using zalnetec.awm.Geographic.Locations;

#endregion

namespace zalnetec.awm.Geographic
{
    /// <summary>
    /// Interaction logic for VehicleLocationManagerXUI.xaml
    /// </summary>
    public partial class VehicleLocationManagerXUI : UserControl, IMapRenderer, IHotKeyHandler
    {

        #region Members

        /// <summary>
        /// Set only as the last step of Initialize, so it stays false if any setup step throws.
        /// </summary>
        bool isInitialized;
        /// <summary>
        /// Null until Initialize runs; every handler that calls UpdateMap, JumpToPlace or
        /// BestViewForBounds depends on it.
        /// </summary>
        IMapHost mapHost;
        /// <summary>
        /// One instance serves as the DataContext of the render options menu and draws in Render,
        /// so options bound in that menu take effect on the next redraw.
        /// </summary>
        LocationRenderer locationRenderer;

        #endregion

        #region Constructors

        public VehicleLocationManagerXUI()
        {
            InitializeComponent();
        }

        #endregion
        /// <summary>
        /// Wires this panel to the vehicle location layer and the map host; a second call throws
        /// instead of subscribing the handlers twice.
        /// </summary>
        public void Initialize(IMapHost mapHost) {
            if (isInitialized)
                throw new Exception("Initialize may only be called once");
            this.mapHost = mapHost;
            // Content changes need both a list reload and a redraw, while active-flag changes only
            // need a redraw, so the two events get separate handlers.
            Impl.Instance.Resources.GetILayer<VehicleLocation>().ItemsChanged += VehicleLocationLayer_ItemsChanged;
            Impl.Instance.Resources.GetILayer<VehicleLocation>().ItemsIsActiveChanged += VehicleLocationLayer_ItemsIsActiveChanged;
            // Each button is shown only when its permission key is allowed; Save All uses the same
            // "Change" right as Move.
            UacVisualHelper.SetVisibility(buttonNew, Impl.Instance.IsUacAllowed("VehicleLocations.Create"));
            UacVisualHelper.SetVisibility(buttonMove, Impl.Instance.IsUacAllowed("VehicleLocations.Change"));
            UacVisualHelper.SetVisibility(buttonSaveAll, Impl.Instance.IsUacAllowed("VehicleLocations.Change"));
            // The delete item lives inside the ItemContextMenu resource, not in the control's own
            // tree, so it is looked up by name within that menu.
            UacVisualHelper.SetVisibility((MenuItem)LogicalTreeHelper.FindLogicalNode((this.Resources["ItemContextMenu"]) as ContextMenu, "menuItemDelete"), Impl.Instance.IsUacAllowed("VehicleLocations.Delete"));
            // The renderer must exist before it is set as the menu's DataContext on the next line.
            locationRenderer = new LocationRenderer();
            (this.Resources["RenderOptionsContextMenu"] as ContextMenu).DataContext = locationRenderer;
            UpdateVehicleLocations();
            isInitialized = true;
        }

        /// <summary>
        /// Only visibility on the map changed, so the list stays as it is.
        /// </summary>
        void VehicleLocationLayer_ItemsIsActiveChanged(IEnumerable<LayerObject> objects) {
            mapHost.UpdateMap();
        }

        /// <summary>
        /// Items were added, removed or changed, so the list is rebuilt before the map is redrawn.
        /// </summary>
        void VehicleLocationLayer_ItemsChanged(ILayer layer) {
            UpdateVehicleLocations();
            mapHost.UpdateMap();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the rebuild synchronously on the control's UI thread, so callers
        /// on any thread can use this method.
        /// </summary>
        public void UpdateVehicleLocations() {
            Dispatcher.Invoke(new Action(() =>
            {
                // Clearing ItemsSource first makes the list rebind even if GetAll returns the same
                // collection instance as before.
                listVehicleLocations.ItemsSource = null;
                listVehicleLocations.ItemsSource = Impl.Instance.Resources.GetAll<VehicleLocation>();
                listVehicleLocations.Items.Refresh();
            }));
        }

        /// <summary>
        /// Creates the tool for placing a new location; a finished creation opens the detail window
        /// through HandleCreated.
        /// </summary>
        void buttonNew_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tool = new CreateVehicleLocationTool();
                tool.IsCreateEnabled = Impl.Instance.IsUacAllowed("VehicleLocations.Create");
                tool.Created += HandleCreated;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen des Werkzeugs 'Neuen Fahrzeugstandort erstellen'.", ex);
            }
        }

        void buttonMove_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The move tool gets the resource store; after a move, tool_Moved may warn about
                // the location's region.
                var tool = new MoveVehicleLocationTool(Impl.Instance.Resources);
                tool.Moved += tool_Moved;
                tool.IsMoveEnabled = Impl.Instance.IsUacAllowed("VehicleLocations.Change");
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen des Werkzeugs 'Fahrzeugstandort verschieben'", ex);
            }
        }

        /// <summary>
        /// A warning appears only when the moved location has a region, asking the user to check
        /// that region against the new position.
        /// </summary>
        void tool_Moved(object sender, VehicleLocation data)
        {
            try
            {
                if (data.Region != null)
                {
                    MessageBox.Show("Der Fahrzeugstandort verfügt über eine Region, bitte prüfen Sie ob die Region noch gültig ist und passen Sie die Region ggf. an!");
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen einer Meldung nach dem Verschieben eines Fahrzeugstandortes!", ex);
            }
        }

        /// <summary>
        /// One tool for select, create, move and delete. Each ability is gated by the same UAC key
        /// as its single-purpose button, and a selection on the map is mirrored into the list
        /// through HandleSelected.
        /// </summary>
        void buttonEdit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tool = new EditVehicleLocationTool(Impl.Instance.Resources);
                tool.IsSelectEnabled = true;
                tool.IsCreateEnabled = Impl.Instance.IsUacAllowed("VehicleLocations.Create");
                tool.IsMoveEnabled = Impl.Instance.IsUacAllowed("VehicleLocations.Change");
                tool.IsDeleteEnabled = Impl.Instance.IsUacAllowed("VehicleLocations.Delete");
                tool.DeleteRequested += HandleDeleteRequested;
                tool.Created += HandleCreated;
                tool.Selected += HandleSelected;
                tool.Moved += tool_Moved;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen des Werkzeugs 'Fahrzeugstandort verschieben'", ex);
            }
        }

        /// <summary>
        /// Deletion goes through HandleDeleteRequested, so the user must confirm each one.
        /// </summary>
        void buttonDelete_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tool = new DeleteVehicleLocationTool(Impl.Instance.Resources);
                tool.IsDeleteEnabled = Impl.Instance.IsUacAllowed("VehicleLocations.Delete");
                tool.DeleteRequested += HandleDeleteRequested;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen des Werkzeugs 'Fahrzeugstandort verschieben'", ex);
            }
        }

        /// <summary>
        /// Opens the button's context menu on a left click.
        /// </summary>
        void buttonRenderOptions_MouseUp(object sender, MouseButtonEventArgs e) {
            buttonRenderOptions.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Redraws the map so that changed renderer settings become visible.
        /// </summary>
        void RenderOptions_Changed(object sender, RoutedEventArgs e) {
            mapHost.UpdateMap();
        }

        /// <summary>
        /// A null location clears the list selection and skips scrolling.
        /// </summary>
        void HandleSelected(object sender, VehicleLocation location) {
            try
            {
                listVehicleLocations.SelectedItem = location;
                if (location != null)
                    listVehicleLocations.ScrollIntoView(location);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen des Fahrzeugstandortes", ex);
            }
        }

        /// <summary>
        /// Opens the detail window without blocking (Show, not ShowDialog), bound to the newly
        /// created location.
        /// </summary>
        void HandleCreated(object sender, VehicleLocation location) {
            try
            {
                var wnd = new VehicleLocationXUI();
                wnd.Location = location;
                wnd.Show();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Fahrzeugstandort'", ex);
            }
        }

        /// <summary>
        /// The location's text appears on its own line in the question; it is deleted only when the
        /// user answers Yes.
        /// </summary>
        void HandleDeleteRequested(object sender, VehicleLocation location) {
            try
            {
                if (MessageBox.Show(string.Format("Sind Sie sicher, dass Sie den Fahrzeugstandort\r\n{0}\r\nlöschen möchten?", location.ToString()), "Fahrzeugstandort löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    Impl.Instance.Resources.Delete<VehicleLocation>(location);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show(string.Format("Fehler beim Löschen des Fahrzeugstandortes '{0}'", location.ToString()), ex);
            }
        }

        /// <summary>
        /// Saves every location in the layer at once, passing the resource store to the layer.
        /// </summary>
        void buttonSaveAll_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Impl.Instance.Resources.GetILayer<VehicleLocation>().SaveAll(Impl.Instance.Resources);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern aller Fahrzeugstandorte", ex);
            }
        }

        /// <summary>
        /// Activating the layer makes every location pass the IsActive check in Render; the redraw
        /// shows them.
        /// </summary>
        void buttonShowAll_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Impl.Instance.Resources.GetILayer<VehicleLocation>().Activate();
            mapHost.UpdateMap();
        }

        /// <summary>
        /// Deactivating hides every location from Render until it is activated again.
        /// </summary>
        void buttonShowNone_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Impl.Instance.Resources.GetILayer<VehicleLocation>().Deactivate();
            mapHost.UpdateMap();
        }

        /// <summary>
        /// The flag change is saved at once; nothing happens if no location is selected.
        /// </summary>
        void menuItemSetNotReleased_Click(object sender, RoutedEventArgs e) {
            try {
                VehicleLocation item = listVehicleLocations.SelectedItem as VehicleLocation;
                if (item != null) {
                    item.IsReleased = false;
                    Impl.Instance.Resources.Save(item);
                }
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Sperren der Tour", ex);
            }
        }

        /// <summary>
        /// Same steps as the menu item above, with the flag set to true.
        /// </summary>
        void menuItemSetReleased_Click(object sender, RoutedEventArgs e) {
            try {
                VehicleLocation item = listVehicleLocations.SelectedItem as VehicleLocation;
                if (item != null) {
                    item.IsReleased = true;
                    Impl.Instance.Resources.Save(item);
                }
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Freigeben der Tour", ex);
            }
        }

        #region IMapRenderer Members

        /// <summary>
        /// Called by the map host when it draws; it walks every location and draws only those
        /// marked active.
        /// </summary>
        public void Render(SD.Graphics graphics, RenderContext rc) {
            // Draw all active locations
            foreach (Location l in Impl.Instance.Resources.GetAll<VehicleLocation>())
                if (l.IsActive)
                    locationRenderer.Render(l, graphics, rc);
        }

        /// <summary>
        /// This renderer asks for the default render mode from SyralorHelper.
        /// </summary>
        public RenderMode RequiredRendermodes {
            get { return SyralorHelper.DefaultRenderMode; }
        }

        #endregion

        /// <summary>
        /// Deletes the selected location after a plain Yes/No question; without a selection no
        /// question is shown.
        /// </summary>
        void menuItemDelete_Click(object sender, RoutedEventArgs e) {
            try {
                if (listVehicleLocations.SelectedItem != null && MessageBox.Show("Sind Sie sicher, dass Sie diesen Fahrzeugstandort löschen möchten?", "Fahrzeugstandort löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    Impl.Instance.Resources.Delete<VehicleLocation>((VehicleLocation)listVehicleLocations.SelectedItem);
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Löschen des Fahrzeugstandortes", ex);
            }
        }

        /// <summary>
        /// Opens the detail window modally, unlike HandleCreated, so this handler waits until the
        /// window closes.
        /// </summary>
        void menuItemEdit_Click(object sender, RoutedEventArgs e) {
            try {
                if (listVehicleLocations.SelectedItem != null) {
                    VehicleLocationXUI xui = new VehicleLocationXUI();
                    xui.Location = (VehicleLocation)listVehicleLocations.SelectedItem;
                    xui.ShowDialog();
                }
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Bearbeiten des Fahrzeugstandortes", ex);
            }
        }

        /// <summary>
        /// Centers the map on the position of the selected location.
        /// </summary>
        void menuItemShowOptimal_Click(object sender, RoutedEventArgs e) {
            try {
                if (listVehicleLocations.SelectedItem != null)
                    mapHost.JumpToPlace(((VehicleLocation)listVehicleLocations.SelectedItem).Position);
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Springen zum Fahrzeugstandort", ex);
            }
        }

        /// <summary>
        /// Saves only the selected location; the others stay unsaved.
        /// </summary>
        void menuItemSave_Click(object sender, RoutedEventArgs e) {
            try {
                if (listVehicleLocations.SelectedItem != null) {
                    Impl.Instance.Resources.Save<VehicleLocation>((VehicleLocation)listVehicleLocations.SelectedItem);
                }
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Speichern des Fahrzeugstandortes", ex);
            }
        }

        /// <summary>
        /// Without a region, a DrawRegionTool is started. When it finishes, the drawn region gets
        /// the location's name and is assigned to the location; if the result isn't a
        /// GeographicRegion, Region becomes null. An existing region is opened in an EditRegionTool
        /// instead.
        /// </summary>
        void menuItemEditRegion_Click(object sender, RoutedEventArgs e) {
            try {
                if (listVehicleLocations.SelectedItem != null) {
                    VehicleLocation item = (VehicleLocation)listVehicleLocations.SelectedItem;
                    if (item.Region == null) {
                        DrawRegionTool tool = new DrawRegionTool();
                        tool.Finished += delegate(object sender1, object data) {
                            GeographicRegion region = data as GeographicRegion;
                            if (region != null)
                                region.Name = item.Name;
                            item.Region = region;
                        };
                    }
                    else {
                        EditRegionTool tool = new EditRegionTool(item.Region);
                    }
                }
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Bearbeiten der hinterlegten Region für den Fahrzeugstandort", ex);
            }
        }

        /// <summary>
        /// Detaches the region from the selected location and redraws the map; the change isn't
        /// saved here.
        /// </summary>
        void menuItemDeleteRegion_Click(object sender, RoutedEventArgs e) {
            try {
                if (listVehicleLocations.SelectedItem != null) {
                    ((VehicleLocation)listVehicleLocations.SelectedItem).Region = null;
                    mapHost.UpdateMap();
                }
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Löschen der Region eines Fahrzeugstandortes", ex);
            }
        }

        #region IHotKeyHandler Members

        /// <summary>
        /// F3 fits the map to the selected location's bounding box; other keys, or no selection, do
        /// nothing.
        /// </summary>
        public void HandleHotKey(Key key)
        {
            if (listVehicleLocations.SelectedItem != null && key == Key.F3)
                mapHost.BestViewForBounds(((VehicleLocation)listVehicleLocations.SelectedItem).GetBoundingBox());
        }

        #endregion
    }
}
