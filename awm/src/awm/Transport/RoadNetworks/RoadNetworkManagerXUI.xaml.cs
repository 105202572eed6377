/*
 * Hosts the road network panel: a list of the loaded RoadNetwork objects kept in step with the
 * RoadNetwork layer, plus buttons, context menus and hotkeys that open creation, update, import,
 * export, edit, info, validation and speed dialogs for the selected network. Initialize must run
 * once after construction. It stores the map host, subscribes to the layer's ItemsChanged and
 * ItemPropertyChanged events so that each change calls Update, and hides menu entries the user's
 * permissions deny. Update rebuilds the sorted list on the dispatcher and keeps the selection. The
 * static CurrentStateOfShowUnusedIntersections flag drives ShowUnusedIntersections; editing forces
 * that flag on and combines it back when the edit window closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Zalnetec.Library;
using zalnetec.awm.ArcGis.MapTools.Transport.RoadNetworks;
using zalnetec.awm.Configuration;
using zalnetec.awm.Maps;
using zalnetec.awm.Transport.Intersections;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using Zalnetec.Library.Visuals.Extensions;
using zalnetec.awm.Visuals;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Interaction logic for RoadNetworkManagerXUI.xaml
    /// </summary>
    public partial class RoadNetworkManagerXUI : UserControl, IHotKeyHandler
    {
        /// <summary>
        /// Guards Initialize against a second call, which would subscribe the layer handlers a
        /// second time and make each layer change run Update twice.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// Set by Initialize. The edit, info, validation, speeds and test-tool actions pass it on,
        /// so those actions rely on Initialize having run.
        /// </summary>
        public IMapHost MapHost { get; set; }
        /// <summary>
        /// Snapshot of all RoadNetwork resources, sorted by name, that Update replaces on every
        /// refresh and binds as the list's ItemsSource.
        /// </summary>
        private List<RoadNetwork> roadNetworks;

        /// <summary>
        /// Only builds the XAML tree; Initialize wires the control to the layer and the
        /// permissions, and Update fills the list.
        /// </summary>
        public RoadNetworkManagerXUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copy of the shared flag taken when an edit starts, so the edit window's Closed handler
        /// can combine it with the current value.
        /// </summary>
        public bool oldStateOfShowUnusedIntersections { get; set; }
        /// <summary>
        /// Static, so every instance of this control shares one value; true means
        /// ShowUnusedIntersections activates the unused intersections, false deactivates them.
        /// </summary>
        public static bool CurrentStateOfShowUnusedIntersections { get; set; }

        /// <summary>
        /// Throws when called a second time. The permission checks run once here, so later
        /// permission changes are not reflected in the menus.
        /// </summary>
        public void Initialize(IMapHost mapHost)
        {
            if (isInitialized)
            {
                throw new Exception("The RoadNetworkManagerXUI may only be initialized once");
            }

            this.MapHost = mapHost;

            // Adding or removing road networks in the layer refreshes the list through Update.
            Impl.Instance.Resources.GetILayer<RoadNetwork>().ItemsChanged += RoadNetworkLayerChanged;

            // A property change on any single network also rebuilds the whole list, so for example
            // a renamed network is re-sorted.
            Impl.Instance.Resources.GetILayer<RoadNetwork>().ItemPropertyChanged += RoadNetworkChanged;

            // Authorization - Hide unavailable actions
            UacVisualHelper.SetVisibility(buttonRoadNetworkImport, Impl.Instance.IsUacAllowed("RoadNetworks.Create") && Impl.Instance.IsUacAllowed("Intersections.Create"));
            // The per-item context menu is a resource rather than part of the visual tree, so its
            // entries are looked up by name with LogicalTreeHelper; if the resource is missing,
            // all the menu permission checks are skipped.
            ContextMenu roadNetworkContextMenu = this.Resources["RoadNetworkItemContextMenu"] as ContextMenu;
            if (roadNetworkContextMenu != null)
            {
                UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(roadNetworkContextMenu, "menuItemRoadNetworkDelete") as MenuItem, Impl.Instance.IsUacAllowed("RoadNetworks.Delete"));
                UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(roadNetworkContextMenu, "menuItemRoadNetworkSave") as MenuItem, Impl.Instance.IsUacAllowed("RoadNetworks.Change"));
                // Updating from an external source needs the same two create rights as the import
                // button, for networks and for intersections.
                UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(roadNetworkContextMenu, "menuItemRoadNetworkUpdateWithGip") as MenuItem,
                                              Impl.Instance.IsUacAllowed("RoadNetworks.Create") && Impl.Instance.IsUacAllowed("Intersections.Create"));
                UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(roadNetworkContextMenu, "menuItemRoadNetworkUpdateWithOsm") as MenuItem,
                                              Impl.Instance.IsUacAllowed("RoadNetworks.Create") && Impl.Instance.IsUacAllowed("Intersections.Create"));
                UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(roadNetworkContextMenu, "menuItemRoadNetworkUpdateWithMunichLaneModel") as MenuItem,
                                              Impl.Instance.IsUacAllowed("RoadNetworks.Create") && Impl.Instance.IsUacAllowed("Intersections.Create"));
            }

            // Set last, so an exception in any step above leaves the flag false.
            isInitialized = true;
        }

        /// <summary>
        /// Ignores which layer changed; any change leads to a full rebuild.
        /// </summary>
        private void RoadNetworkLayerChanged(ILayer layer)
        {
            Update();
        }

        /// <summary>
        /// Ignores the item and the property name; every property change leads to a full rebuild.
        /// </summary>
        private void RoadNetworkChanged(LayerObject item, string property)
        {
            Update();
        }

        /// <summary>
        /// Rebuilds the list from all RoadNetwork resources sorted with NameSorter and restores the
        /// prior selection. The work goes through Dispatcher.Invoke so it runs on the UI thread
        /// when a layer event arrives on another thread; Invoke blocks the caller until the rebuild
        /// ends.
        /// </summary>
        public void Update()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                RoadNetwork selected = null;

                // The selection is captured before the ItemsSource swap, because rebinding the
                // list drops it.
                if (listRoadNetworks.SelectedItem != null)
                {
                    selected = listRoadNetworks.SelectedItem as RoadNetwork;
                }

                roadNetworks = Impl.Instance.Resources.GetAll<RoadNetwork>().ToList();
                roadNetworks.Sort(new NameSorter<RoadNetwork>());

                // The list is detached and its selection cleared before the new snapshot is bound;
                // the selection is then restored explicitly below.
                this.listRoadNetworks.ItemsSource = null;
                this.listRoadNetworks.SelectedItem = null;

                this.listRoadNetworks.ItemsSource = roadNetworks;
                // If the previously selected network is no longer among the new items, for example
                // after a delete, the list ends up with no selection.
                this.listRoadNetworks.SelectedItem = selected;
                // Re-renders the previously selected network on the map once the list has been
                // refreshed.
                Impl.Instance.RenderingService.UpdateLayerItem(selected, true);
            }));
        }

        #region Controls Event-Handling

        /// <summary>
        /// Opens the creation menu attached to the button on a mouse press; if no menu is attached,
        /// nothing happens.
        /// </summary>
        private void buttonRoadNetworkCreation_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (buttonRoadNetworkCreation.ContextMenu != null)
            {
                this.buttonRoadNetworkCreation.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Opens the Syralor creation window non-modally with the map host; an error while
        /// constructing it is shown in an error dialog.
        /// </summary>
        private void menuItemRoadNetworkCreationSyraLor_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                RoadNetworkCreationXUI creation = new RoadNetworkCreationXUI(MapHost);
                creation.Show();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Laden des Dialogs 'Streckennetz mit Syralor erstellen'", ex);
            }
        }

        private void menuItemRoadNetworkCreationOsm_MouseDown(object sender, RoutedEventArgs e)
        {
            // Constructed with null here, while the matching update handler passes the selected
            // network to the same window type.
            CreateRoadNetworkOsmXUI creation = new CreateRoadNetworkOsmXUI(null);
            creation.Show();
        }

        private void menuItemRoadNetworkCreationGip_MouseDown(object sender, RoutedEventArgs e)
        {
            // Same pattern as the OSM entry: null here, the selected network in the GIP update
            // handler.
            zalnetec.awm.Transport.RoadNetworks.Creation.GIP2.CreateRoadNetworkGipXUI creation = new Creation.GIP2.CreateRoadNetworkGipXUI(null);
            creation.Show();
        }

        private void menuItemRoadNetworkUpdateWithGip_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing without a selection; otherwise the selected item is cast with as and
            // handed to the GIP window.
            if (this.listRoadNetworks.SelectedItem != null)
            {
                zalnetec.awm.Transport.RoadNetworks.Creation.GIP2.CreateRoadNetworkGipXUI creation = new Creation.GIP2.CreateRoadNetworkGipXUI(this.listRoadNetworks.SelectedItem as RoadNetwork);
                creation.Show();
            }
        }

        /// <summary>
        /// Same as the GIP update, but opens the OSM window with the selected network.
        /// </summary>
        private void menuItemRoadNetworkUpdateWithOsm_Click(object sender, RoutedEventArgs e)
        {
            if (this.listRoadNetworks.SelectedItem != null)
            {
                CreateRoadNetworkOsmXUI creation = new CreateRoadNetworkOsmXUI(this.listRoadNetworks.SelectedItem as RoadNetwork);
                creation.Show();
            }
        }

        /// <summary>
        /// Create variant of the Munich lane model window, constructed with null.
        /// </summary>
        private void menuItemRoadNetworkCreationMunichLaneModel_MouseDown(object sender, RoutedEventArgs e)
        {
            zalnetec.awm.Transport.RoadNetworks.Creation.MunichLaneModel.CreateRoadNetworkMunichLaneModelXUI creation = new Creation.MunichLaneModel.CreateRoadNetworkMunichLaneModelXUI(null);
            creation.Show();
        }

        /// <summary>
        /// Update variant: passes the selected network to the Munich lane model window and does
        /// nothing when the list has no selection.
        /// </summary>
        private void menuItemRoadNetworkUpdateWithMunichLaneModel_Click(object sender, RoutedEventArgs e)
        {
            if (this.listRoadNetworks.SelectedItem != null)
            {
                zalnetec.awm.Transport.RoadNetworks.Creation.MunichLaneModel.CreateRoadNetworkMunichLaneModelXUI creation = new Creation.MunichLaneModel.CreateRoadNetworkMunichLaneModelXUI(this.listRoadNetworks.SelectedItem as RoadNetwork);
                creation.Show();
            }
        }

        /// <summary>
        /// Opens the import menu attached to the button; this button is hidden by Initialize unless
        /// both create rights are granted.
        /// </summary>
        private void buttonRoadNetworkImport_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (buttonRoadNetworkImport.ContextMenu != null)
            {
                this.buttonRoadNetworkImport.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Shows the XML import window; an error while constructing it is reported in a dialog
        /// instead of propagating.
        /// </summary>
        private void menuItemRoadNetworkImportFromXml_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RoadNetworkImportXUI import = new RoadNetworkImportXUI();
                import.Show();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Importieren des Streckennetzes", ex);
            }
        }

        private void buttonSearchStreetLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Opens the merge window without passing a selection, so it works even when the list has
        /// none.
        /// </summary>
        private void menuItemRoadNetworkMerge_Click(object sender, RoutedEventArgs e)
        {
            RoadNetworkMergeXUI merge = new RoadNetworkMergeXUI();
            merge.Show();
        }

        /// <summary>
        /// Activates every network in the layer at once, regardless of the list's selection.
        /// </summary>
        private void buttonRoadNetworksSelectAll_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Impl.Instance.Resources.GetILayer<RoadNetwork>().Activate();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren aller Streckennetze", ex);
            }
        }

        /// <summary>
        /// Counterpart of select-all: deactivates every network in the layer.
        /// </summary>
        private void buttonRoadNetworksSelectNone_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Impl.Instance.Resources.GetILayer<RoadNetwork>().Deactivate();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Deaktivieren der Streckennetze", ex);
            }
        }


        /// <summary>
        /// Copies the comments checkbox into the global road network render configuration and
        /// re-renders every listed network, so the change shows at once. Errors here are only
        /// logged.
        /// </summary>
        private void cbRenderingOption_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                Impl.Instance.RenderingService.RenderRoadNetworkConfiguration.RenderComments = cbRenderComments.IsChecked.GetValueOrDefault();
                // Items is cast to RoadNetwork, which matches the list that Update binds.
                Impl.Instance.RenderingService.UpdateLayerItems(this.listRoadNetworks.Items.Cast<RoadNetwork>().ToList(), true);
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
            }
        }

        /// <summary>
        /// Saves the selected network through Resources.Save inside the main desktop's wait dialog;
        /// with no selection nothing is saved.
        /// </summary>
        private void menuItemRoadNetworkSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RoadNetwork roadnetworkToSave = this.listRoadNetworks.SelectedItem as RoadNetwork;
                if (roadnetworkToSave != null)
                {
                    App.MainDesktop.waitXUI.DoWait("Streckennetz wird gespeichert...", () => { Impl.Instance.Resources.Save(roadnetworkToSave); });
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern des Streckennetzes", ex);
            }
        }

        /// <summary>
        /// Creates a Dijkstra test map tool for the selected network, using the rendering service
        /// and the configured click radius, and activates it on the map host, passing this control
        /// along.
        /// </summary>
        private void menuItemRoadNetworkDijkstraTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The is check stops both an empty selection and a non-network item from reaching
                // the tool.
                if (this.listRoadNetworks.SelectedItem is RoadNetwork)
                {
                    RoadNetwork selected = this.listRoadNetworks.SelectedItem as RoadNetwork;
                    DijkstraTestToolArcGis dijkTest = new DijkstraTestToolArcGis(Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius, selected);
                    MapHost.ActivateMapTool(dijkTest, this);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs zum Testen des Streckennetzes", ex);
            }
        }

        /// <summary>
        /// Same flow as the Dijkstra test, but with the Asterisk test tool.
        /// </summary>
        private void menuItemRoadNetworkAsteriskTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.listRoadNetworks.SelectedItem is RoadNetwork)
                {
                    RoadNetwork selected = this.listRoadNetworks.SelectedItem as RoadNetwork;
                    var asteriskTest = new AsteriskTestToolArcGis(Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius, selected);
                    MapHost.ActivateMapTool(asteriskTest, this);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs zum Testen des Streckennetzes", ex);
            }
        }

        /// <summary>
        /// Refuses to edit when the database holds a later change time for the network than the
        /// loaded copy does; the message tells the user to restart and warns that only one user may
        /// edit a network. Otherwise it turns on the showing of unused intersections, opens the
        /// edit window, and on close combines the flag with the saved value.
        /// </summary>
        private void menuItemRoadNetworkEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RoadNetwork roadNetworkToEdit = this.listRoadNetworks.SelectedItem as RoadNetwork;
                // With no selection the staleness check is skipped.
                if (roadNetworkToEdit != null && Impl.Instance.Database.GetLastChangeOfRoadNetwork(roadNetworkToEdit) > roadNetworkToEdit.LastChange)
                {
                    throw new UserErrorException("Das Streckennetz das Sie geladen haben wurde bereits im Hintergrund von einem anderen Benutzer verändert und gespeichert. Sie müssen awm zuerst neustarten um das Streckennetz wieder bearbeiten zu können. Beachten Sie bitte, dass nicht mehr als ein Benutzer das Streckennetz bearbeiten kann!");
                }

                // The saved value is read back in the Closed handler below.
                oldStateOfShowUnusedIntersections = CurrentStateOfShowUnusedIntersections;
                CurrentStateOfShowUnusedIntersections = true;
                this.buttonShowUnusedIntersections.IsChecked = CurrentStateOfShowUnusedIntersections;
                ShowUnusedIntersections();

                var editWindow = new RoadNetworkEditXUI(roadNetworkToEdit, MapHost);
                editWindow.Show();
                // Subscribed after Show; the handler runs once, when this edit window closes.
                editWindow.Closed += (object o, EventArgs args) =>
                    {
                        // Example: flag false before the edit, so saved is false, it is set to
                        // true, and on close true AND false gives false, hiding them again. Flag
                        // true before stays true. If the user turned it off during the edit, it
                        // stays off.
                        CurrentStateOfShowUnusedIntersections = CurrentStateOfShowUnusedIntersections && oldStateOfShowUnusedIntersections;
                        this.buttonShowUnusedIntersections.IsChecked = CurrentStateOfShowUnusedIntersections;
                        ShowUnusedIntersections();
                    };
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Bearbeitendialogs für dieses Streckennetz!", ex);
            }
        }

        /// <summary>
        /// Activates or deactivates every intersection the IntersectionController reports as
        /// unused, following the shared flag. Map updates are suspended while the flags change and
        /// re-enabled in finally, so an exception cannot leave them disabled. The affected
        /// intersections are then rendered in one batch.
        /// </summary>
        private void ShowUnusedIntersections()
        {
            // Declared outside the try so the finally block can render it; if the query throws, an
            // empty list is rendered.
            List<Intersection> unusedIntersections = new List<Intersection>();
            try
            {
                Impl.Instance.RenderingService.MapUpdateDisabled = true;
                IntersectionController ic = new IntersectionController(Impl.Instance.Resources);
                unusedIntersections = ic.GetUnusedIntersections().ToList();
                unusedIntersections.ForEach(i => i.IsActive = CurrentStateOfShowUnusedIntersections);
            }
            finally
            {
                Impl.Instance.RenderingService.MapUpdateDisabled = false;
                Impl.Instance.RenderingService.UpdateLayerItems(unusedIntersections, true);
            }
        }

        /// <summary>
        /// Opens the info window for the selected network with the map host; nothing opens without
        /// a selection.
        /// </summary>
        private void menuItemRoadNetworkInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.listRoadNetworks.SelectedItem != null)
                {
                    RoadNetworkInfoXUI info = new RoadNetworkInfoXUI(this.listRoadNetworks.SelectedItem as RoadNetwork, MapHost);
                    info.Show();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Streckennetz Info'", ex);
            }
        }

        /// <summary>
        /// Suggests the network's name plus .xml as the file name and writes with
        /// RoadNetworkSerializer only when the user confirms; cancelling writes nothing.
        /// </summary>
        private void menuItemRoadNetworkExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RoadNetwork roadNetwork = this.listRoadNetworks.SelectedItem as RoadNetwork;
                if (roadNetwork != null)
                {
                    Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                    dialog.FileName = roadNetwork.Name + ".xml";
                    dialog.Filter = "*.xml|*.xml";


                    // ShowDialog returns bool?, so comparing with true treats both false and null
                    // as cancel.
                    if (dialog.ShowDialog() == true)
                    {
                        RoadNetworkSerializer ser = new RoadNetworkSerializer();
                        ser.Write(dialog.FileName, roadNetwork);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren des Streckennetzes", ex);
            }
        }

        /// <summary>
        /// Asks first, because the prompt warns that all data linked to the network is lost too. It
        /// then deletes the network through Resources and closes every open application window
        /// whose Tag equals it.
        /// </summary>
        private void menuItemRoadNetworkDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.listRoadNetworks.SelectedItem != null && MessageBox.Show("Sind Sie sicher, dass Sie das ausgewählte Streckennetz löschen möchten?\r\nAlle damit verbundenen Daten gehen damit ebenfalls verloren!", "Streckennetz löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                try
                {
                    RoadNetwork roadnetwork = this.listRoadNetworks.SelectedItem as RoadNetwork;

                    if (roadnetwork != null)
                    {
                        Impl.Instance.Resources.Delete(roadnetwork);

                        //close all windows which use this roadnetwork
                        foreach (var item in Application.Current.Windows)
                        {
                            // Equals is called on the network, so a window with a null Tag
                            // compares false and stays open.
                            if (roadnetwork.Equals(((Window)item).Tag))
                            {
                                ((Window)item).Close();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionXUI.Show("Fehler beim Löschen des Streckennetzes", ex);
                }
            }
        }

        /// <summary>
        /// With no selection the null-conditional operator yields null bounds, which are passed on
        /// to BestViewForBounds as they are.
        /// </summary>
        private void menuItemRoadNetworkShowOptimal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Zennetia.SyraLor.BoundingBox bounds = (listRoadNetworks.SelectedItem as RoadNetwork)?.GetBoundingBox();
                MapHost.BestViewForBounds(bounds);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim optimalen anzeigen des Streckennetzes!", ex);
            }
        }

        /// <summary>
        /// The selection, cast with as, is passed straight to the validation window together with
        /// the resources and the map host.
        /// </summary>
        private void menuItemRoadNetworkValidate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var validationWindow = new RoadNetworkValidationXUI(listRoadNetworks.SelectedItem as RoadNetwork, Impl.Instance.Resources, this.MapHost);
                validationWindow.Show();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Initialisieren der Validierung", ex);
            }
        }
        #endregion                

        /// <summary>
        /// F3 zooms the map to the selected network's bounding box, and F7 runs the edit flow as if
        /// its menu entry had been clicked; other keys, or an empty selection, do nothing.
        /// </summary>
        public void HandleHotKey(Key key)
        {
            RoadNetwork rn = listRoadNetworks.SelectedItem as RoadNetwork;

            switch (key)
            {
                case Key.F3:
                    if (rn != null)
                    {
                        MapHost.BestViewForBounds(rn.GetBoundingBox());
                    }
                    break;
                case Key.F7:
                    if (rn != null)
                    {
                        // Null event args are passed because the edit handler reads only the
                        // list's selection.
                        menuItemRoadNetworkEdit_Click(this, null);
                    }
                    break;
            }
        }

        /// <summary>
        /// After confirmation, removes all intersections the IntersectionController counts as
        /// unused and reports how many were deleted, but only when at least one was; the prompt
        /// states that this cannot be undone.
        /// </summary>
        private void menuItemDeleteUnusedIntersections_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (MessageBox.Show("Sind Sie sicher, dass Sie alle nicht verwendeten Kreuzungen löschen möchten?\r\nDieser Vorgang kann nicht rückgängig gemacht werden!", "Unbenutzte Kreuzungen löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    IntersectionController ic = new IntersectionController(Impl.Instance.Resources);
                    int count = ic.RemoveUnusedIntersections();
                    if (count > 0)
                    {
                        MessageBox.Show(string.Format("{0} Kreuzungen wurden gelöscht!", count));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen aller unbenutzten Kreuzungen", ex);
            }
        }

        /// <summary>
        /// The menu comes from the resources, so its placement target and position are set to the
        /// button before it opens.
        /// </summary>
        private void buttonSpecialFunctions_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ContextMenu contextMenu = this.Resources["specialFunctionsMenu"] as ContextMenu;
                if (contextMenu != null)
                {
                    contextMenu.Placement = PlacementMode.Bottom;
                    contextMenu.PlacementTarget = buttonSpecialFunctions;
                    contextMenu.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Menüs für Spezialfunktionen", ex);
            }
        }

        /// <summary>
        /// Writes the toggle state into the shared static flag and applies it to the map straight
        /// away.
        /// </summary>
        private void buttonShowUnusedIntersections_Click(object sender, RoutedEventArgs e)
        {
            CurrentStateOfShowUnusedIntersections = this.buttonShowUnusedIntersections.IsChecked.GetValueOrDefault();
            ShowUnusedIntersections();
        }

        /// <summary>
        /// Refills the combo box from GetAllNamesWithEmpty each time it drops down, so networks
        /// added since it was last opened appear.
        /// </summary>
        private void cmbRoadNetwork_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                cmbRoadNetwork.ItemsSource = Impl.Instance.Resources.GetAllNamesWithEmpty<RoadNetwork>(true);
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
            }
        }

        /// <summary>
        /// Loads the chosen network by name under the wait dialog, then clears the selection so
        /// that the same name can be picked again.
        /// </summary>
        private void cmbRoadNetwork_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string selectedName = this.cmbRoadNetwork.SelectedItem.ToStringIfNotNull();
                if (!string.IsNullOrEmpty(selectedName))
                {
                    App.MainDesktop.waitXUI.DoWait("Streckennetz wird geladen...", () => { Impl.Instance.Resources.GetRoadNetwork(selectedName, false); });
                    // Clearing the selection re-enters this handler with SelectedItem null, which
                    // the empty-name check above turns into a no-op.
                    this.cmbRoadNetwork.SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Laden des Streckennetzes", ex);
            }
        }

        /// <summary>
        /// Opens the render options menu attached to the button; errors are only logged.
        /// </summary>
        private void buttonRenderOptions_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (buttonRenderOptions.ContextMenu != null)
                {
                    this.buttonRenderOptions.ContextMenu.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
            }
        }

        /// <summary>
        /// Opens the speeds editor for the selected network, cast with as, together with the map
        /// host.
        /// </summary>
        private void menuItemRoadNetworkSpeeds_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var speedsEditor = new RoadNetworkSpeedsXUI(listRoadNetworks.SelectedItem as RoadNetwork, MapHost);
                speedsEditor.Show();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Geschwindigkeiten im Streckennetz bearbeiten", ex);
            }
        }

        private void menuItemRoadNetworkImportFromGML_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }


        /// <summary>
        /// Builds a network from the chosen file with OSMRoadNetworkFactory, using the fixed name
        /// "Test" passed to Create, and adds it to Resources; cancelling the dialog does nothing.
        /// </summary>
        private void menuItemRoadNetworkImportFromOSM_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                if (dialog.ShowDialog() == true)
                {
                    zalnetec.awm.Transport.RoadNetworks.Creation.OpenStreetMaps.OSMRoadNetworkFactory fac = new Creation.OpenStreetMaps.OSMRoadNetworkFactory();
                    RoadNetwork rn = fac.Create(dialog.FileName, "Test");
                    Impl.Instance.Resources.Add(rn);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }
    }
}
