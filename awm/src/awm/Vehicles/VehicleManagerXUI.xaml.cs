/*
 * A WPF user control that lists the vehicles of the shared resource layer, switches vehicles
 * active by group, shows the history records of the selected vehicle and moves the map to vehicles
 * or records. Initialize must run once after construction; it hooks the vehicle layer events and
 * the watchdog timer, whose handlers rebuild the vehicle, group and history lists inside
 * Dispatcher.Invoke so that UI work runs on the UI thread. Selecting a vehicle stores it in
 * selectedVehicle, which UpdateVhrList reads to fill the history grid after filtering by access
 * rights and a configured delay. Other buttons turn the shown history into a new Tracking, open a
 * search window or start a map tool, and their results select entries in both lists and move the
 * map.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Zennetia.SyraLor;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.ArcGis.MapTools.Transport.Vehicles;
using zalnetec.awm.Configuration;
using zalnetec.awm.Syralor;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps;
using zalnetec.awm.Visuals;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Trackings;


namespace zalnetec.awm.Vehicles
{
    /// <summary>
    /// Interaction logic for VehicleManagerXUI.xaml
    /// </summary>
    public partial class VehicleManagerXUI : UserControl, IHotKeyHandler
    {
        /// <summary>
        /// Set only at the end of Initialize, so a second call throws.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Stays null until Initialize runs; every zoom, jump and map tool method here dereferences
        /// it.
        /// </summary>
        private IMapHost mapHost;
        /// <summary>
        /// Set only by list_SelectionChanged; when it is null, UpdateVhrList leaves the history
        /// grid empty.
        /// </summary>
        private Vehicle selectedVehicle = null;

        public VehicleManagerXUI()
        {
            InitializeComponent();

            // Fills the type combo box with every value of PointBaseType.
            cmbVHRType.ItemsSource = Enum.GetValues(typeof(PointBaseType));
        }

        public void Initialize(IMapHost mapHost)
        {
            if (isInitialized)
            {
                throw new Exception("The GeographicRegionManagerXUI may only be initialized once");
            }

            this.mapHost = mapHost;

            // Both layer handlers wrap their UI work in Dispatcher.Invoke, so they can be raised
            // from any thread.
            Impl.Instance.Resources.GetILayer<Vehicle>().ItemsChanged += VehicleLayer_ItemsChanged;
            Impl.Instance.Resources.GetILayer<Vehicle>().ItemPropertyChanged += VehicleLayer_ItemPropertyChanged;

            // The watchdog gets the same resources before its Elapsed event is hooked; each tick
            // refreshes the history grid.
            VehicleWatchdog.Instance.Initialize(Impl.Instance.Resources);
            VehicleWatchdog.Instance.Elapsed += Watchdog_Elapsed;

            // Each button is shown only when the access check for its named right passes.
            buttonConvertToTracking.SetVisibility(Impl.Instance.IsUacAllowed("Vehicles.MonitoringConvertVhrsToTracking"));
            buttonSearchCollectionEvents.SetVisibility(Impl.Instance.IsUacAllowed("Vehicles.MonitoringSearchCollectionEvents"));

            buttonFollow.IsChecked = Configuration.PrisatraLibraryConfiguration.Instance.Maps.DefaultFollowOnMap;
            UpdateGroupList();
            UpdateVehicleList();

            isInitialized = true;
        }

        private void VehicleLayer_ItemPropertyChanged(LayerObject o, string propertyName)
        {
            // Only a change of Group rebuilds the group list; other property changes leave both
            // lists as they are.
            if (propertyName.Equals(nameof(Vehicle.Group)))
            {
                UpdateGroupList();
            }
        }

        private void UpdateGroupList()
        {
            Dispatcher.Invoke(() =>
           {
               var groups = new List<String>();
               // The leading empty string is the "no group" entry, which
               // cmbGroupName_SelectionChanged treats as activating all vehicles. Union drops
               // duplicates, so a vehicle with an empty group adds no second empty entry, and the
               // query is deferred, so the vehicles are read when the combo box enumerates it.
               groups.Add(string.Empty);
               cmbGroupName.ItemsSource = groups.Union(Impl.Instance.Resources.GetAll<Vehicle>().Select((v) => v.Group).Distinct());
           });
        }


        /// <summary>
        /// Update the vehicle history
        /// </summary>
        private void Watchdog_Elapsed()
        {
            // A tick rebuilds the grid so that new records appear and the delay window in
            // UpdateVhrList moves forward.
            Dispatcher.Invoke(new Action(UpdateVhrList));
        }


        /// <summary>
        /// Any change of the layer's items rebuilds both the vehicle list and the group list.
        /// </summary>
        void VehicleLayer_ItemsChanged(ILayer layer)
        {
            UpdateVehicleList();
            UpdateGroupList();
        }

        public void UpdateVehicleList()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // Setting the source to null first forces a rebind even when GetAll returns the
                // same collection instance as before.
                list.ItemsSource = null;
                list.ItemsSource = Impl.Instance.Resources.GetAll<Vehicle>();
            }));
        }

        public void PrepareFleetMonitoringView()
        {
            // The handler ignores its arguments, so it is called directly with nulls to activate
            // every vehicle.
            buttonSelectAll_MouseUp(null, null);

            // Setting IsChecked from code does not raise Click, so buttonRenderHistory_Click does
            // not run here.
            this.buttonRenderHistory.IsChecked = true;

            ShowAllVehiclesOptimal();
        }


        private void buttonSelectNone_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // deactivate all vehicles
            Impl.Instance.Resources.GetILayer<Vehicle>().Deactivate();
        }

        private void buttonSelectAll_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // activate all vehicles
            Impl.Instance.Resources.GetILayer<Vehicle>().Activate();
        }

        private void buttonShowAllVehicles_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ShowAllVehiclesOptimal();
        }

        /// <summary>
        /// Uses every vehicle whose position passes IsReallyValid, active or not, whereas the F3
        /// hot key uses only active vehicles.
        /// </summary>
        private void ShowAllVehiclesOptimal()
        {
            BoundingBox bbox = new BoundingBox();
            foreach (var vehicle in Impl.Instance.Resources.GetAll<Vehicle>())
            {
                if (vehicle.Position.IsReallyValid())
                    bbox.Add(vehicle.Position);
            }

            mapHost.BestViewForBounds(bbox);
        }

        private void menuItemShowOptimal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reads the list's current selection, not selectedVehicle, and jumps only when the
                // position's IsValid holds.
                Vehicle vehicle = list.SelectedItem as Vehicle;
                if (vehicle != null)
                {
                    LatLon position = vehicle.Position;
                    if (position.IsValid)
                    {
                        mapHost.JumpToPlace(position);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen des Fahrzeugstandortes", ex);
            }
        }

        // IHotKeyHandler method
        public void HandleHotKey(Key key)
        {
            // F3, show all vehicles
            if (key == Key.F3)
            {
                // Nothing happens when no vehicle is active or when no active vehicle has a usable
                // position, since the box then stays invalid.
                List<Vehicle> vehicles = Impl.Instance.Resources.GetAllActive<Vehicle>();

                if (vehicles.Count > 0)
                {
                    // store the best view in bounding box
                    BoundingBox bbox = new BoundingBox();
                    foreach (Vehicle vehicle in vehicles)
                    {
                        if (vehicle.Position.IsReallyValid())
                            bbox.Add(vehicle.Position);
                    }

                    // if box valid, jump to place
                    if (bbox.IsValid)
                        this.mapHost.BestViewForBounds(bbox);
                }
            }
        }

        private void colorBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // The rectangle's Tag carries the vehicle; if the sender is not a Rectangle
                    // the null-conditional gives null and the click is ignored.
                    Vehicle vehicle = (sender as System.Windows.Shapes.Rectangle)?.Tag as Vehicle;
                    if (vehicle != null)
                    {
                        // Selecting the vehicle also raises list_SelectionChanged, so its history
                        // is shown while the dialog is open.
                        list.SelectedItem = vehicle;
                        Zalnetec.Library.Visuals.ColorChooser.ColorChooser colorChooser = new Zalnetec.Library.Visuals.ColorChooser.ColorChooser { Color = vehicle.Color };

                        // The color is written back only when the dialog closes with OK.
                        if (WinFormsDialogHelper.ShowDialog(colorChooser, this) == System.Windows.Forms.DialogResult.OK)
                        {
                            vehicle.Color = colorChooser.Color;
                        }
                    }
                }
            }
            catch (Exception el)
            {
                ExceptionXUI.Show("Fehler beim Ändern der Farbe einer Region", el);
            }
        }

        private void buttonRenderHistory_Click(object sender, RoutedEventArgs e)
        {
            // Stores the flag, then re-renders only the vehicles in the list that are active.
            Impl.Instance.RenderingService.RenderVehicleConfiguration.RenderHistory = buttonRenderHistory.IsChecked.GetValueOrDefault();
            Impl.Instance.RenderingService.UpdateLayerItems<Vehicle>(list.Items.Cast<Vehicle>().Where(v => v.IsActive).ToList(), true);
        }



        private void cmbGroupName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // All vehicles are deactivated first, then either all are activated again (empty
                // or missing selection) or only those in the chosen group. Example: with groups
                // "A" and "B", choosing "A" leaves just the vehicles of group A active.
                Impl.Instance.Resources.GetILayer<Vehicle>().Deactivate();
                if (cmbGroupName.SelectedItem == null || String.IsNullOrEmpty(cmbGroupName.SelectedItem.ToStringIfNotNull()))
                {
                    Impl.Instance.Resources.GetILayer<Vehicle>().Activate();
                }
                else
                {
                    foreach (Vehicle vehicle in Impl.Instance.Resources.GetAll<Vehicle>())
                    {
                        // The assignment sets IsActive to true or false, so each vehicle ends up
                        // matching the chosen group.
                        vehicle.IsActive = vehicle.Group.Equals(cmbGroupName.SelectedItem.ToStringIfNotNull());
                    }
                }

            }
            catch (Exception el)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren der Gruppe", el);
            }
        }

        private void listVhrs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listVhrs.SelectedItem != null)
            {
                if (buttonFollow.IsChecked.GetValueOrDefault())
                {
                    VehicleHistoryRecord vhr = listVhrs.SelectedItem as VehicleHistoryRecord;
                    if (vhr != null)
                    {
                        // With follow on, the map jumps only when the record lies outside the view
                        // by the configured threshold, so nearby records do not move the map.
                        bool vehiclePositionInMap = mapHost.IsInView(vhr.Position, Configuration.PrisatraLibraryConfiguration.Instance.Maps.FollowOnMapThreshold);
                        if (!vehiclePositionInMap)
                        {
                            mapHost.JumpToPlace(vhr.Position);
                        }
                    }
                }
            }

            // Replaces the highlight owned by this control with the selected record drawn in
            // black; this runs with or without follow.
            Impl.Instance.RenderingService.SetHighlightedPoints<VehicleHistoryRecord>(this, new[] { listVhrs.SelectedItem as VehicleHistoryRecord }, System.Drawing.Color.Black);
        }

        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Cached so that watchdog ticks can rebuild the history grid without reading the
                // list.
                selectedVehicle = list.SelectedItem as Vehicle;

                UpdateVhrList();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen des Fahrzeugs", ex);
            }
        }

        private void UpdateVhrList()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // Focus and selection are captured before the source is cleared, because clearing
                // drops the selection.
                bool listVhrsHasFocus = listVhrs.IsKeyboardFocusWithin;
                VehicleHistoryRecord lastVhr = listVhrs.SelectedItem as VehicleHistoryRecord;
                listVhrs.ItemsSource = null;

                if (selectedVehicle != null)
                {
                    // A copy, so the filters below never change the vehicle's own history.
                    var vhrs = new List<VehicleHistoryRecord>(selectedVehicle.History);

                    // Users who lack ShowAll but have ShowComments see only KOMMENTAR records; in
                    // every other case all record types stay.
                    if (!Impl.Instance.IsUacAllowed("Vehicles.MonitoringShowAll") && Impl.Instance.IsUacAllowed("Vehicles.MonitoringShowComments"))
                    {
                        vhrs = vhrs.Where(wp => wp.Type == PointBaseType.KOMMENTAR).ToList();
                    }

                    // The delay is in minutes and hides records newer than now minus the delay.
                    // Example: a delay of 15 at 10:00 keeps only records stamped 09:45 or earlier;
                    // zero turns the filter off.
                    if (Configuration.PrisatraLibraryConfiguration.Instance.VehicleFleet.VehicleHistoryDelay != 0)
                    {
                        var maxTime = DateTime.Now.Subtract(TimeSpan.FromMinutes(Configuration.PrisatraLibraryConfiguration.Instance.VehicleFleet.VehicleHistoryDelay));
                        vhrs = vhrs.Where(wp => wp.Time <= maxTime).ToList();
                    }
                    listVhrs.ItemsSource = vhrs;
                    // Restores the earlier selection; if that record is no longer in the filtered
                    // list, nothing ends up selected.
                    listVhrs.SelectedItem = lastVhr;

                    // Only when the grid had keyboard focus is the row scrolled into view and
                    // focused, so keyboard navigation goes on after a refresh; the row container
                    // can be null if it was not generated.
                    if (listVhrsHasFocus && listVhrs.SelectedItem != null)
                    {
                        listVhrs.ScrollIntoView(listVhrs.SelectedItem);

                        var row = listVhrs.ItemContainerGenerator.ContainerFromItem(listVhrs.SelectedItem) as Microsoft.Windows.Controls.DataGridRow;

                        if (row != null)
                        {
                            row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        }

                        Keyboard.Focus(row);
                    }
                }
            }));
        }

        private void buttonConvertToTracking_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (list.SelectedItem == null)
                {
                    throw new UserErrorException("Sie müssen ein Fahrzeug auswählen!");
                }

                // Uses the records shown in the grid, after the rights and delay filters, not the
                // vehicle's full history.
                if (listVhrs.Items.Count > 0)
                {
                    var vehicle = (Vehicle)list.SelectedItem;
                    // Recorded is today's date at midnight, while name and description carry the
                    // current time.
                    var newTracking = new Tracking
                    {
                        Recorded = DateTime.Today,
                        Name = $"{vehicle.Name} - {DateTime.Now:dd.MM.yyyy}",
                        Description = $"Aufzeichnung manuell konvertiert {DateTime.Now:dd.MM.yyyy HH:mm:ss}",
                        Tour = vehicle.Tour,
                        Vehicle = vehicle
                    };

                    // Waypoints are added in the reverse of the grid's order.
                    foreach (VehicleHistoryRecord vhr in listVhrs.Items.Cast<VehicleHistoryRecord>().ToList().Reverse<VehicleHistoryRecord>())
                    {
                        var twp = new TrackingWaypoint
                        {
                            Position = vhr.Position,
                            Type = vhr.Type,
                            Comment = vhr.Comment,
                            Time = vhr.Time,
                            MetaTag = vhr.MetaTag,
                            MetaValue = vhr.MetaValue
                        };

                        newTracking.Add(twp);
                    }

                    Impl.Instance.Resources.Add(newTracking);

                }
                else
                {
                    throw new UserErrorException("Sie müssen mindestens einen Wegpunkt auswählen um eine Aufzeichnung zu erstellen!");
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Umwandeln der Wegpunkte in eine Aufzeichnung", ex);
            }
        }

        private void buttonSearchCollectionEvents_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var searchWindow = new VehicleCollectionEventSearchXUI();
                // Setting list.SelectedItem raises list_SelectionChanged, whose UpdateVhrList runs
                // at once on the UI thread, so the history grid already holds the record when it
                // is selected.
                searchWindow.VehicleHistoryRecordSelected += (sender1, record) =>
                {
                    list.SelectedItem = record.Vehicle;
                    list.ScrollIntoView(record.Vehicle);
                    listVhrs.SelectedItem = record;
                    listVhrs.ScrollIntoView(record);

                    mapHost.JumpToPlace(record.Position);
                    AddCollectionEventBalloon(record.Position, record.Time, record.Vehicle);
                };
                searchWindow.TrackingWaypointSelected += (sender1, waypoint) =>
                {
                    // The tracking is fetched from resources by id and activated before its edit
                    // window opens on the chosen waypoint.
                    var tracking = Impl.Instance.Resources.Get<Tracking>(waypoint.Tracking.Id);
                    tracking.IsActive = true;

                    var trackingWindow = TrackingEditUIFactory.GetTrackingEditUI(tracking, mapHost);
                    trackingWindow.Show();
                    trackingWindow.SelectWaypoint(waypoint);

                    mapHost.JumpToPlace(waypoint.Position);
                    AddCollectionEventBalloon(waypoint.Position, waypoint.Time, waypoint.Tracking.Vehicle);
                };
                // Closing the search window removes the balloon left by the last selection.
                searchWindow.Closed += (a, b) =>
                {
                    Impl.Instance.RenderingService.RemovePinInformation();
                };

                searchWindow.Show();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Dialogs", ex);
            }
        }

        private void AddCollectionEventBalloon(LatLon position, DateTime time, Vehicle vehicle)
        {
            // Any existing pin is removed first, so only one balloon shows the vehicle name and
            // time, for example "Truck 7 14:05:30 Uhr".
            Impl.Instance.RenderingService.RemovePinInformation();
            Impl.Instance.RenderingService.AddPinInformation(
                new PointObject(position).Location,
                $"{vehicle.Name} {time:HH:mm:ss} Uhr");
        }

        private void buttonSearch_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A map tool that picks history records within the configured click radius.
                EditVehicleHistoryRecordToolArcGis tool = new EditVehicleHistoryRecordToolArcGis(
                    "Wegpunkt auswählen",
                    Impl.Instance.RenderingService,
                    PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
                {
                    IsSelectEnabled = true
                };

                tool.Selected += delegate (object toolSender, ICollection<VehicleHistoryRecord> vhrs)
                {
                    // Only the first record in the picked set is used; an empty set selects
                    // nothing.
                    VehicleHistoryRecord vhr = vhrs.FirstOrDefault();
                    if (vhr != null)
                    {
                        this.list.ScrollIntoView(vhr.Vehicle);
                        this.list.SelectedItem = vhr.Vehicle;
                        this.listVhrs.ScrollIntoView(vhr);
                        this.listVhrs.SelectedItem = vhr;
                    }
                };

                // The map host runs the tool on behalf of this control; clicks on the map then
                // raise Selected.
                mapHost.ActivateMapTool(tool, this);

            }
            catch (Exception el)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Fahrzeugposition suchen'", el);
            }
        }
    }
}
