/*
 * Hosts the map management panel: a tab control whose tabs are hidden according to user
 * permissions, with each tab holding a manager that shares the single map control. The constructor
 * applies permissions first, then initializes the map, and only then passes it to every manager,
 * some of which load their lists right away. Notes can ask to open a tracking, which is looked up
 * by id, marked active and opened in an edit window with the requested waypoint selected. Hot keys
 * and the fleet-monitoring or default view requests from outside are routed to whichever tab is
 * selected.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Geographic;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Configuration;

namespace zalnetec.awm.Maps
{
    /// <summary>
    /// Interaction logic for MapManagementXUI.xaml
    /// </summary>
    public partial class MapManagementXUI : UserControl, IHotKeyHandler
    {
        public MapManagementXUI()
        {
            InitializeComponent();
            // Visibility is set before any manager loads data, and PrepareDefaultView and
            // PrepareFleetMonitoringView later pick a tab based on these Visibility values.
            ApplyUac();

            // The map is initialized before it is handed to the managers below, since each
            // Initialize call receives this same instance.
            map.Initialize();
            
            trackingManager.Initialize(map);
            trackingManager.Update();

            pointRouteManager.Initialize(map);
            roadNetworkManager.Initialize(map);
            roadNetworkManager.Update();

            collectionPointManager.Initialize(map);
            collectionPointManager.UpdateCollectionPointList();

            vehicleLocationManager.Initialize(map);
            tourLocationManager.Initialize(map);
            dumpLocationManager.Initialize(map);

            notesManager.Initialize(map);
            // The handler opens the tracking editor for the tracking and waypoint that a note
            // refers to.
            notesManager.TrackingLoadRequested += notesManager_TrackingLoadRequested;

            geographicRegionManager.Initialize(map);
            geographicRegionManager.UpdateRegionList();

            vehicleManager.Initialize(map);

            clusteringManager.Initialize(map);
        }

        private void notesManager_TrackingLoadRequested(int trackingId, int waypointId)
        {
            try
            {
                TrackingEditXUI xui = null;
                var tracking = Impl.Instance.Resources.Get<Tracking>(trackingId);

                // An unknown tracking id ends the request silently, without an error dialog.
                if (tracking == null)
                    return;

                // The tracking is marked active before its edit window is built from it.
                tracking.IsActive = true;
                xui = TrackingEditUIFactory.GetTrackingEditUI(tracking, map);

                if (xui != null)
                {
                    // The waypoint is optional: if no waypoint of the tracking has this id, the
                    // editor still opens, just with nothing selected.
                    var waypoint = tracking.FirstOrDefault(x => x.Id == waypointId);

                    if (waypoint != null)
                    {
                        xui.SelectWaypoint(waypoint);
                    }

                    xui.Show();
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Laden der Aufzeichnung", ex);
            }
        }

        public void HandleHotKey(System.Windows.Input.Key key)
        {
            try
            {
                System.Windows.IInputElement focusedControl = System.Windows.Input.FocusManager.GetFocusedElement(Application.Current.MainWindow);

                // While a text box has focus the key belongs to the typing, so it is not forwarded
                // and the focused control is only written to the console.
                if (focusedControl is System.Windows.Controls.Primitives.TextBoxBase)
                {
                    Console.WriteLine(focusedControl.ToString());
                    return;
                }

                var tabItem = tabs.SelectedItem as TabItem;
                // Only tab contents that implement IHotKeyHandler receive keys; with no tab
                // selected, or other content, nothing happens.
                var item = tabItem != null ? tabItem.Content as IHotKeyHandler : null;

                if (item != null)
                    item.HandleHotKey(key);
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Verarbeiten einer Tastenkombination", ex);
            }
        }

        private void ApplyUac()
        {
            UacVisualHelper.SetVisibility(tabTrackings, Impl.Instance.IsUacAllowed("Trackings.Access"));
            UacVisualHelper.SetVisibility(tabRoadNetworks, Impl.Instance.IsUacAllowed("RoadNetworks.Access"));
            UacVisualHelper.SetVisibility(tabCollectionPoints, Impl.Instance.IsUacAllowed("CollectionPoints.Access"));
            // Permission keys are passed exactly as written, including their letter case.
            UacVisualHelper.SetVisibility(tabVehicleLocations, Impl.Instance.IsUacAllowed("vehicleLocations.Access"));
            UacVisualHelper.SetVisibility(tabTourLocations, Impl.Instance.IsUacAllowed("tourLocations.Access"));
            UacVisualHelper.SetVisibility(tabDumpLocations, Impl.Instance.IsUacAllowed("dumpLocations.Access"));
            UacVisualHelper.SetVisibility(tabRoutes, Impl.Instance.IsUacAllowed("PointRoutes.Access"));
            UacVisualHelper.SetVisibility(tabNotes, Impl.Instance.IsUacAllowed("Comments.Access"));
            UacVisualHelper.SetVisibility(tabRegions, Impl.Instance.IsUacAllowed("Regions.Access"));
            UacVisualHelper.SetVisibility(tabClustering, Impl.Instance.IsUacAllowed("Clustering.Access"));
            UacVisualHelper.SetVisibility(tabVehicles, Impl.Instance.IsUacAllowed("Vehicles.Access"));
        }

        public void PrepareFleetMonitoringView()
        {
            // The fleet view needs the vehicles tab; if the user may not see it, the selection is
            // cleared instead of another tab being shown.
            if (tabVehicles.Visibility == Visibility.Visible)
            {
                tabs.SelectedItem = tabVehicles;
                var content = tabVehicles.Content as VehicleManagerXUI;

                if (content != null)
                {
                    content.PrepareFleetMonitoringView();
                }
            }
            else
            {
                tabs.SelectedItem = null;
            }
        }

        public void PrepareDefaultView()
        {
            // Selects the first visible tab in item order, so if the first two tabs are hidden the
            // third visible one wins; if no tab is visible, the selection is left as it was.
            foreach(TabItem tabItem in tabs.Items)
            {
                if(tabItem.Visibility == Visibility.Visible)
                {
                    tabs.SelectedItem = tabItem;
                    break;
                }
            }
        }
    }
}
