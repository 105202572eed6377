/*
 * Provides a window for viewing and editing one GPS tracking: a waypoint list, a distance-scaled
 * block strip, detail fields, map tools and a timed replay. The list is bound directly to the
 * tracking. The tracking's PropertyChanged and WaypointsChanged events rebuild the list, the block
 * strip and the length and duration fields, unless ignoreWaypointsChanged is set while a batch of
 * changes is made. A list selection is pushed out to the map, the active edit tool, the block
 * strip marker, the render highlights and the status bar. Map tools send their selections back
 * into the list. The replay runs on a separate thread and moves the selection through the
 * dispatcher.
 */
using Zalnetec.Library;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using zalnetec.awm.Maps;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Analysis.Trackings.Blocks.Drawing;
using Gef = zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Waste.CollectionEvents;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using zalnetec.awm.Configuration;
using System.Windows.Threading;
using zalnetec.awm.Analysis.Trackings.Blocks;
using System.Globalization;
using zalnetec.awm.ArcGis.MapTools.Transport;
using zalnetec.awm.ArcGis.MapTools.Transport.Trackings;
using zalnetec.awm.Gis;
using zalnetec.awm.ArcGis.MapTools.Geographic.Regions;
using zalnetec.awm.Visuals;

namespace zalnetec.awm.Transport.Trackings {
    /// <summary>
    /// Interaction logic for TrackingEditXUI.xaml
    /// </summary>

    public partial class TrackingEditXUI : Window, IHotKeyHandler {

        /// <summary>
        /// The tracking being edited. It serves as the list's ItemsSource, the DataContext and the
        /// event source, and it is unsubscribed from on closing.
        /// </summary>
        readonly Tracking tracking;
        public Tracking Tracking { get { return tracking; } }

        /// <summary>
        /// Map window used for follow-on-map jumps, best-fit views and activating or deactivating
        /// map tools owned by this window.
        /// </summary>
        readonly IMapHost mapHost;
        readonly DrawableTrackingBlockFactory drawableTrackBlockFactory = new DrawableTrackingBlockFactory();

        /// <summary>
        /// Set during batch edits, such as multi-point deletes and the replace-types dialog, so
        /// tracking_WaypointsChanged skips its full list rebuild; the caller refreshes the list
        /// itself afterwards.
        /// </summary>
        bool ignoreWaypointsChanged;
        readonly ResourceManager resources;

        /// <summary>
        /// Takes the tracking to edit, the resource manager used to fill the tour and vehicle
        /// combos, and the map host. The window subscribes to the tracking and to the tour and
        /// vehicle layers. The Closing handler removes only the tracking subscriptions.
        /// </summary>
        public TrackingEditXUI(Tracking tracking, ResourceManager resources, IMapHost mapHost) {
            this.InitializeComponent();

            PreviewKeyDown += (o, a) => this.HandleHotKey(a.Key);

            // The list is bound before the field is assigned; later handlers rebind it to the same
            // tracking when waypoints change.
            this.listWaypoints.ItemsSource = tracking;
            this.mapHost = mapHost;
            this.tracking = tracking;
            this.resources = resources;
            // Both type combos list descriptions rather than enum values, so consumers convert
            // back with GetEnumValueForDescription.
            var trackingWaypointBaseTypes = new List<string>{
                  PointBaseType.WEGPUNKT.GetDescription()
                , PointBaseType.BEIDSEITIG.GetDescription()
                , PointBaseType.RECHTSSEITIG.GetDescription()
                , PointBaseType.ENTLADESTELLE.GetDescription()
                , PointBaseType.RÜCKWÄRTS.GetDescription()
                , PointBaseType.KOMMENTAR.GetDescription()
                , PointBaseType.BEIFAHRER_AUSSTIEG.GetDescription()
                , PointBaseType.PAUSE_BEGINN.GetDescription()
                , PointBaseType.PAUSE_ENDE.GetDescription()
                , PointBaseType.GEFAHRENSTELLE.GetDescription()
            };
            this.buttonFollowOnMap.IsChecked = PrisatraLibraryConfiguration.Instance.Maps.DefaultFollowOnMap;
            this.cmbWaypointDetailType.ItemsSource = trackingWaypointBaseTypes;
            this.cmbGotoWaypointType.ItemsSource = trackingWaypointBaseTypes;
            // Index 1 preselects the second entry, the BEIDSEITIG description, as the default jump
            // target type.
            this.cmbGotoWaypointType.SelectedIndex = 1;
            // GetAllWithEmpty adds an empty choice so a tracking can be left without a vehicle or
            // tour; archived tours are filtered out.
            this.cmbVehicle.ItemsSource = resources.GetAllWithEmpty<Vehicles.Vehicle>();
            this.cmbTour.ItemsSource = resources.GetAllWithEmpty<Planning.Tours.Tour>(t => !t.IsArchived);
            this.cmbMetaTag.ItemsSource = EnumExtensions.GetDescriptions(typeof(MetaTag)); ;
            this.cmbTrackingOrigin.ItemsSource = EnumExtensions.GetDescriptions(typeof(TrackingOrigin));

            // Layer changes can arrive from other code paths, so the handlers below re-query the
            // lists through the dispatcher.
            resources.GetILayer<Planning.Tours.Tour>().ItemsChanged += TourLayer_ItemsChanged;
            resources.GetILayer<Vehicles.Vehicle>().ItemsChanged += VehicleLayer_ItemsChanged;

            this.txtLength.Text = tracking.GetLength().ToInvariantString(2);
            this.txtDuration.Text = tracking.GetDuration().ToGermanHourString();

            this.trackBlockUI.SizeChanged += trackBlockUI_SizeChanged;
            this.trackBlockUI.MouseLeftButtonUp += trackBlockUI_MouseLeftButtonUp;
            // Must run after this.tracking is assigned, because the block set is built from that
            // field.
            this.UpdateTrackingBlockUI();
 
            this.tracking.PropertyChanged += tracking_PropertyChanged;
            this.tracking.WaypointsChanged += tracking_WaypointsChanged;

            this.DataContext = tracking;

            ApplyUac();

            // Setting this fires txtPlayerInterval_TextChanged, which returns early because no
            // player exists yet; the value is read when Play is pressed.
            this.txtPlayerInterval.Text = "1";
        }

        /// <summary>
        /// Raised by the review player from its worker thread, so the selection is changed through
        /// Dispatcher.Invoke at Render priority. The isPlayerRunning check drops points delivered
        /// after Pause or Close, so a late tick cannot move the selection.
        /// </summary>
        void reviewPlayer_NextPointSelected(TrackingWaypoint obj) {
            try {
                DispatcherPriority priority = DispatcherPriority.Render;
                this.Dispatcher.Invoke(new Action(() => {
                    if (obj != null && this.isPlayerRunning) {
                        // Setting the selection here fires listWaypoints_SelectionChanged, which
                        // then writes the same index back to reviewPlayer.Index while playing.
                        this.listWaypoints.ScrollIntoView(obj);
                        this.listWaypoints.SelectedItem = obj;
                    }
                }), priority);
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Abspielen der Aufzeichnung", ex);
            }
        }

        void VehicleLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender) {
            // Replaces the ItemsSource with a fresh list instead of updating it, so the combo
            // always reflects the current layer contents.
            this.Dispatcher.Invoke(new Action(() => this.cmbVehicle.ItemsSource = this.resources.GetAllWithEmpty<Vehicles.Vehicle>()));
        }

        void TourLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender) {
            // Uses the same non-archived filter as the constructor, so a tour archived elsewhere
            // disappears from the choices.
            this.Dispatcher.Invoke(new Action(() => cmbTour.ItemsSource = this.resources.GetAllWithEmpty<Planning.Tours.Tour>(t => !t.IsArchived)));
        }

        void trackBlockUI_SizeChanged(object sender, SizeChangedEventArgs e) {
            UpdateTrackingBlockUI();
        }

        /// <summary>
        /// Rebuilds the drawable blocks from scratch on every call. Distances must be calculated
        /// before the factory scales the blocks to the control's current pixel size, which is why a
        /// resize also triggers this.
        /// </summary>
        void UpdateTrackingBlockUI() {
            var blockSet = TrackingBlockSet.From(this.tracking);
            blockSet.CalculateDistances();           
            this.trackBlockUI.Blocks = this.drawableTrackBlockFactory.Create(blockSet, this.trackBlockUI.ActualWidth, this.trackBlockUI.ActualHeight);
        }

        /// <summary>
        /// Rebinds the list to force it to reread the tracking while keeping the selected position.
        /// Example: with index 10 selected and 8 items left, the index is clamped to 7. With an
        /// empty list the index becomes -1 and no selection is set.
        /// </summary>
        void tracking_WaypointsChanged(object sender, EventArgs e) {
            this.Dispatcher.Invoke(new Action(() => {
                if (!ignoreWaypointsChanged) {
                    var index = listWaypoints.SelectedIndex;
                    // Setting ItemsSource to null and back forces the list to rebuild its items
                    // from the tracking.
                    listWaypoints.ItemsSource = null;
                    listWaypoints.ItemsSource = tracking;
                    listWaypoints.Items.Refresh();
                    if (index >= listWaypoints.Items.Count) index = listWaypoints.Items.Count - 1;
                    if (index >= 0) listWaypoints.SelectedIndex = index;
                    if (listWaypoints.SelectedItem != null) listWaypoints.ScrollIntoView(listWaypoints.SelectedItem);
                    UpdateTrackingDetails();
                }
            }));
        }

        /// <summary>
        /// Wrapped in Dispatcher.Invoke because PropertyChanged can be raised off the UI thread; it
        /// refreshes the block strip plus the length, shown with two decimals, and the duration
        /// text.
        /// </summary>
        void UpdateTrackingDetails() {
            this.Dispatcher.Invoke(new Action(() => {
                UpdateTrackingBlockUI();
                this.txtLength.Text = tracking.GetLength().ToInvariantString(2);
                this.txtDuration.Text = tracking.GetDuration().ToGermanHourString();
            }));
        }

        /// <summary>
        /// Every editing control depends on the single "Trackings.Change" permission. Buttons and
        /// context menu items are hidden when it is missing, and the three combos are disabled
        /// instead, so their values stay readable.
        /// </summary>
        void ApplyUac() {
            buttonSave.SetVisibility(Impl.Instance.IsUacAllowed("Trackings.Change"));
            this.buttonDeleteFromList.SetVisibility(Impl.Instance.IsUacAllowed("Trackings.Change"));
            this.buttonSpecialFunctions.SetVisibility(Impl.Instance.IsUacAllowed("Trackings.Change"));
            var contextMenu = this.buttonSpecialFunctions.ContextMenu;
            contextMenu.SetVisibility("menuItemInsertBefore", Impl.Instance.IsUacAllowed("Trackings.Change"));
            contextMenu.SetVisibility("menuItemInsertAfter", Impl.Instance.IsUacAllowed("Trackings.Change"));
            contextMenu.SetVisibility("menuItemDeleteOutsideRegion", Impl.Instance.IsUacAllowed("Trackings.Change"));
            contextMenu.SetVisibility("menuItemDeleteInsideRegion", Impl.Instance.IsUacAllowed("Trackings.Change"));
            contextMenu.SetVisibility("menuItemReplaceWaypointTypes", Impl.Instance.IsUacAllowed("Trackings.Change"));

            UacVisualHelper.SetEnabled(cmbTour, Impl.Instance.IsUacAllowed("Trackings.Change"));
            UacVisualHelper.SetEnabled(cmbVehicle, Impl.Instance.IsUacAllowed("Trackings.Change"));
            UacVisualHelper.SetEnabled(cmbWaypointDetailType, Impl.Instance.IsUacAllowed("Trackings.Change"));
        }

        void tracking_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            UpdateTrackingDetails();
        }

        /// <summary>
        /// Coalesces bursts of SelectionChanged events: only the first event of a burst queues the
        /// Background-priority update, and the queued work clears the flag when it finishes. The
        /// map highlight below is also set only when a new update is queued.
        /// </summary>
        bool currentTrackingWayPointUpdateRequested = false;
        private void listWaypoints_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (!this.currentTrackingWayPointUpdateRequested) {
                this.currentTrackingWayPointUpdateRequested = true;
                this.Dispatcher.BeginInvoke(new Action(() => {
                    // Read when the queued work runs, not when the event fired, so it uses the
                    // latest selection after the burst.
                    var currentTrackingWaypoint = this.listWaypoints.SelectedItem as TrackingWaypoint;
                    if (currentTrackingWaypoint != null) {
                        // While replaying, a manual selection moves the player to that index so
                        // playback continues from there.
                        if (this.isPlayerRunning) reviewPlayer.Index = this.listWaypoints.SelectedIndex;
                        this.trackBlockUI.MarkerPosition = this.listWaypoints.SelectedIndex;

                        this.txtTime.Text = currentTrackingWaypoint.Time.ToString(@"dd.MM.yyyy HH:mm:ss");
                        this.txtWaypointDuration.Text = currentTrackingWaypoint.Duration.TotalSeconds.ToInvariantString(2);
                        this.txtSpeed.Text = currentTrackingWaypoint.Speed.ToInvariantString(2);

                        this.listCollectionEvents.Items.Clear();
                        foreach (CollectionEvent collectionEvent in currentTrackingWaypoint.CollectionEvents) {
                            this.listCollectionEvents.Items.Add(collectionEvent);
                        }
                        // Only jumps the map when the point is outside the view by the configured
                        // threshold, so the map does not recenter on every step through nearby
                        // points.
                        if (this.buttonFollowOnMap.IsChecked.GetValueOrDefault() && !this.mapHost.IsInView(currentTrackingWaypoint.Position, PrisatraLibraryConfiguration.Instance.Maps.FollowOnMapThreshold)) {
                            mapHost.JumpToPlace(currentTrackingWaypoint.Position);
                        }

                        var tool = mapHost.CurrentMapToolArcGis as EditTrackingWaypointsToolArcGis;
                        // Pushes the list selection into the edit tool unless the tool already has
                        // this point first. Without that check, the tool's Selected event and this
                        // handler would keep feeding each other.
                        if (tool != null && tool.SelectedObjects.FirstOrDefault() != currentTrackingWaypoint) {
                            tool.SelectedObjects = new LinkedList<TrackingWaypoint>(new[] { currentTrackingWaypoint });
                        }
                    }
                    else {
                        // A marker position of -1 clears the marker in the block strip when
                        // nothing is selected.
                        this.trackBlockUI.MarkerPosition = -1;
                        this.txtTime.Text = "";
                        this.txtSpeed.Text = "";
                        this.txtWaypointDuration.Text = "";
                    }

                    //determine index among relevant points only
                    int relevantPointsBeforeSelected = 0;
                    for (int i = 0; i < this.tracking.Count && i < this.listWaypoints.SelectedIndex; i++) {
                        if(PointBaseTypes.Collection.Contains(this.tracking[i].Type)) {
                            relevantPointsBeforeSelected++;
                        }                      
                    }

                    StringBuilder statusText = new StringBuilder();
                    // The selection is sorted by time before the range and distance are computed,
                    // because SelectedItems keeps the order in which items were clicked.
                    var selectedItems = this.listWaypoints.SelectedItems.Cast<TrackingWaypoint>().OrderBy(x => x.Time).ToList();
                    if (selectedItems.Count > 1) {
                        // The selection counts as contiguous when the tracking from the first to
                        // the last selected index matches the sorted selection one by one.
                        // Example: indices 4, 5, 6 match; indices 4 and 6 fail at tracking[5].
                        // Only a contiguous selection gets the distance and time summary.
                        var firstSelectedIndex = tracking.IndexOf(selectedItems.First());
                        var lastSelectedIndex = tracking.IndexOf(selectedItems.Last());
                        bool onlyContinousSelectionMade = true;
                        for (int i = firstSelectedIndex; i <= lastSelectedIndex; i++) {
                            if (tracking[i] != selectedItems[i - firstSelectedIndex]) {
                                onlyContinousSelectionMade = false;
                                break;
                            }
                        }
                        if (onlyContinousSelectionMade) {
                            // The distance is given in kilometers and the time span runs from
                            // first to last selected point in hours, each rounded to one decimal.
                            statusText.AppendFormat("Auswahl {0} km, {1} h, ", Math.Round(selectedItems.Distance(Zennetia.SyraLor.DistanceUnit.Kilometers),1), Math.Round((selectedItems.Last().Time - selectedItems.First().Time).TotalHours ,1));
                        }
                    }
                    // The total counts every waypoint whose type is in PointBaseTypes.Collection,
                    // giving a status text such as "Auswahl 1.2 km, 0.3 h, 5 von 40
                    // Sammelstellen".
                    statusText.AppendFormat("{0} von {1} Sammelstellen", relevantPointsBeforeSelected, this.tracking.Count(p => PointBaseTypes.Collection.Contains(p.Type)));
                    this.statusbar.DisplayMessage(statusText.ToString());
                    this.currentTrackingWayPointUpdateRequested = false;
                }), DispatcherPriority.Background);
                // Highlights the primary selected point in black, keyed by this window, so each
                // update replaces this window's earlier highlight.
                Impl.Instance.RenderingService.SetHighlightedPoints(this, new List<PointObject> { this.listWaypoints.SelectedItem as TrackingWaypoint }, System.Drawing.Color.Black);

                var trackingColor = this.tracking.Color;
                // A Transparent tracking color means none is set, so the configured default line
                // color is used for the selection highlight.
                if (trackingColor == System.Drawing.Color.Transparent) {
                    trackingColor = Configuration.PrisatraLibraryConfiguration.Instance.Trackings.LineColor;
                }
                Impl.Instance.RenderingService.ClearHighlightedLines(this);
                // Draws the selected waypoints as a thick line over the map. The previous
                // highlight line is cleared first, so only the current selection remains.
                Impl.Instance.RenderingService.SetHighlightedLines(this, new[] { Tracking.CreateWaypointCopy(this.listWaypoints.SelectedItems.Cast<TrackingWaypoint>()) }, trackingColor, thickness: 8);
            }
        }

        /// <summary>
        /// Searches forward for the next waypoint whose type matches the combo. The search starts
        /// after the selected point, or at index 0 with no selection. Nothing happens if no later
        /// point has that type.
        /// </summary>
        void buttonScrollTo_MouseUp(object sender, MouseButtonEventArgs e) {
            int index = 0;
            if (cmbGotoWaypointType.SelectedItem != null) {
                if (this.listWaypoints.SelectedItem != null) {
                    index = this.listWaypoints.SelectedIndex + 1;
                }
                // The combo holds descriptions, so the enum value is recovered from the selected
                // text.
                PointBaseType type = (PointBaseType)EnumExtensions.GetEnumValueForDescription(typeof(PointBaseType), cmbGotoWaypointType.SelectedItem.ToString());
                for (; index < this.tracking.Count; index++) {
                    if (this.tracking[index].Type == type) {
                        // The selection is cleared first and then set to the found point.
                        listWaypoints.SelectedItem = null;
                        listWaypoints.SelectedItem = this.tracking[index];
                        listWaypoints.ScrollIntoView(this.tracking[index]);

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Shared between the UI thread and the replay thread; Pause and Close set it to false, and
        /// the replay loop ends when it next checks the flag.
        /// </summary>
        bool isPlayerRunning = false;
        ReviewPlayer<TrackingWaypoint> reviewPlayer;
        /// <summary>
        /// Stops the replay and detaches the player callback before the window goes away, commits
        /// any pending list edit, unsubscribes from the tracking and deactivates any map tool this
        /// window owns.
        /// </summary>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            try {
                this.isPlayerRunning = false;
                if (this.reviewPlayer != null) this.reviewPlayer.NextPointSelected -= reviewPlayer_NextPointSelected;

                this.listWaypoints.CommitEdit();
                if (tracking != null) {
                    tracking.PropertyChanged -= tracking_PropertyChanged;
                    tracking.WaypointsChanged -= tracking_WaypointsChanged;
                }
                mapHost.DeactivateMapTool(this);
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Schließen des Dialogs 'Aufzeichnung bearbeiten'", ex);
            }
        }

        /// <summary>
        /// Commits a pending cell edit first so the value being typed is part of what gets saved.
        /// </summary>
        void buttonSave_MouseDown(object sender, MouseButtonEventArgs e) {
            try {
                listWaypoints.CommitEdit();

                Impl.Instance.Resources.Save(tracking);
                this.statusbar.DisplayMessage("Aufzeichnung wurde gespeichert");
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Speichern der Aufzeichnung", ex);
            }
        }

        /// <summary>
        /// Activates a map tool that can select, create, move, delete and change this tracking's
        /// waypoints, starting with the list's current selection. Its Selected event drives the
        /// list, and the list drives it back in listWaypoints_SelectionChanged.
        /// </summary>
        void buttonEdit_MouseUp(object sender, MouseButtonEventArgs e) {
            try {
                var tool = new EditTrackingWaypointsToolArcGis(Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius, this.Tracking) {
                    IsSelectEnabled = true,
                    IsCreateEnabled = true,
                    IsMoveEnabled = true,
                    IsDeleteEnabled = true,
                    IsChangeEnabled = true,
                    Candidates = this.Tracking,
                    Owner = this,
                    SelectedObjects = new LinkedList<TrackingWaypoint>(new TrackingWaypoint[] { this.listWaypoints.SelectedItem as TrackingWaypoint })
                };
                tool.Selected += ToolArcGis_Selected;

                mapHost.ActivateMapTool(tool, this);
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs", ex);
            }
        }

        /// <summary>
        /// Selects only the first of the waypoints picked on the map. An empty pick selects null,
        /// which clears the list selection.
        /// </summary>
        void ToolArcGis_Selected(object sender, ICollection<TrackingWaypoint> waypoints) {
            try {
                TrackingWaypoint firstTrackingWaypoint = waypoints.FirstOrDefault();
                this.listWaypoints.SelectedItem = firstTrackingWaypoint;
                if (firstTrackingWaypoint != null) {
                    this.listWaypoints.ScrollIntoView(firstTrackingWaypoint);
                }
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Selektieren des Wegpunktes", ex);
            }
        }

        /// <summary>
        /// Inserts a waypoint halfway in position and time between the selected point and its
        /// predecessor. Example: with neighbours at 10:00:00 and 10:00:10, the new point gets
        /// 10:00:05. At index 0 there is no predecessor, so both ends are the first point and the
        /// new point is inserted before it at the same place and time.
        /// </summary>
        void menuItemInsertBefore_Click(object sender, RoutedEventArgs e) {
            try {
                listWaypoints.CommitEdit();
                if (this.listWaypoints.SelectedItem != null) {
                    var selectedWaypoint = this.listWaypoints.SelectedItem as TrackingWaypoint;
                    int selectedIndex = tracking.IndexOf(selectedWaypoint);
                    int previousIndex = selectedIndex;
                    if (selectedIndex > 0) {
                        previousIndex--;
                    }
                    var newTrackingWaypoint = PointObjectHelper.Interpolate<TrackingWaypoint, TrackingWaypoint>(this.tracking[previousIndex], this.tracking[selectedIndex], 0.5, new TrackingWaypoint());
                    newTrackingWaypoint.Time = DateTimeExtensions.Interpolate(this.tracking[previousIndex].Time, this.tracking[selectedIndex].Time, 0.5);
                    // Items.Refresh is needed after Insert because the list is bound to the
                    // tracking itself, then the new point is selected and the map layer redrawn.
                    tracking.Insert(selectedIndex, newTrackingWaypoint);
                    this.listWaypoints.Items.Refresh();
                    this.listWaypoints.SelectedItem = newTrackingWaypoint;
                    Impl.Instance.RenderingService.UpdateLayerItem(tracking, true);
                }
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Einfügen des Wegpunktes", ex);
            }
        }

        /// <summary>
        /// Mirror of insert-before, using the selected point and its successor. On the last point
        /// both ends are the same point, and because followingIndex then equals selectedIndex, the
        /// new point is inserted before the last one.
        /// </summary>
        void menuItemInsertAfter_Click(object sender, RoutedEventArgs e) {
            try {
                listWaypoints.CommitEdit();
                if (this.listWaypoints.SelectedItem != null) {
                    var selectedWaypoint = this.listWaypoints.SelectedItem as TrackingWaypoint;
                    int selectedIndex = tracking.IndexOf(selectedWaypoint);
                    int followingIndex = selectedIndex;
                    if (selectedIndex < tracking.Count - 1) {
                        followingIndex++;
                    }
                    var newTrackingWaypoint = PointObjectHelper.Interpolate<TrackingWaypoint, TrackingWaypoint>(this.tracking[selectedIndex], this.tracking[followingIndex], 0.5, new TrackingWaypoint());
                    newTrackingWaypoint.Time = DateTimeExtensions.Interpolate(this.tracking[selectedIndex].Time, this.tracking[followingIndex].Time, 0.5);
                    tracking.Insert(followingIndex, newTrackingWaypoint);
                    this.listWaypoints.Items.Refresh();
                    this.listWaypoints.SelectedItem = newTrackingWaypoint;
                    Impl.Instance.RenderingService.UpdateLayerItem(tracking, true);
                }
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Einfügen des Wegpunktes", ex);
            }
        }

        /// <summary>
        /// Splits the selection into plain waypoints (type WEGPUNKT with no comment) and all
        /// others. Plain points are removed at once; the others are removed only if the user
        /// confirms in the message box.
        /// </summary>
        void buttonDeleteFromList_MouseUp(object sender, MouseButtonEventArgs e) {
            try {
                listWaypoints.CommitEdit();
                if (listWaypoints.SelectedItems.Count > 0) {
                    List<TrackingWaypoint> plainTrackingWaypoints = new List<TrackingWaypoint>();
                    List<TrackingWaypoint> commentedTrackingWaypoints = new List<TrackingWaypoint>();
                    foreach (var waypoint in this.listWaypoints.SelectedItems.Cast<TrackingWaypoint>()) {
                        if (waypoint.Type == PointBaseType.WEGPUNKT && string.IsNullOrEmpty(waypoint.Comment)) {
                            plainTrackingWaypoints.Add(waypoint);
                        }
                        else {
                            commentedTrackingWaypoints.Add(waypoint);
                        }
                    }
                    // Keeps each Remove call from triggering a full list rebuild; the list and
                    // details are refreshed once after both removals.
                    this.ignoreWaypointsChanged = true; //prevent handling of event waypoints changed
                    this.tracking.Remove(plainTrackingWaypoints);

                    if (commentedTrackingWaypoints.Count > 0) {
                        // The count in the message covers only the points that are not plain.
                        // Answering No keeps them, while the plain points stay deleted.
                        if (MessageBox.Show("Die Punkte die Sie löschen möchten enthalten auch " + commentedTrackingWaypoints.Count.ToString() + " Punkte die nicht als Wegpunkte markiert sind oder ein Kommentar enthalten! Möchten Sie diese Punkte ebenfalls löschen?",
                        "Punkte löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                            this.tracking.Remove(commentedTrackingWaypoints);
                        }
                    }
                    this.ignoreWaypointsChanged = false;
                    this.listWaypoints.Items.Refresh();
                    UpdateTrackingDetails();
                    Impl.Instance.RenderingService.UpdateLayerItem(tracking, true);
                }
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Löschen der Wegpunkte", ex);
            }           
        }

        /// <summary>
        /// Shows the replace-types dialog modally over this window. Topmost is turned off while it
        /// is open so the dialog can appear above this window, then restored in finally.
        /// </summary>
        void menuItemReplaceWaypointTypes_Click(object sender, RoutedEventArgs e) {
            bool originalTopmost = this.Topmost;
            try {
                listWaypoints.CommitEdit();
                // Waypoint change events are suppressed for the whole dialog, and the flag is
                // cleared again in finally even if opening fails.
                this.ignoreWaypointsChanged = true;//prevent handling of event waypoints changed
                this.Topmost = false;
                zalnetec.awm.Transport.Trackings.TrackingReplaceWaypointTypesXUI dlg = new TrackingReplaceWaypointTypesXUI(this.tracking);

                dlg.ShowDialog();
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Wegpunkte ersetzen'", ex);
            }
            finally {
                this.Topmost = originalTopmost;
                this.ignoreWaypointsChanged = false;
            }  
        }

        /// <summary>
        /// Selects the next waypoint after the current one whose type is in
        /// PointBaseTypes.Collection. SelectWaypoint matches by Id and also scrolls the list.
        /// </summary>
        void buttonJumpToNextCollectionPoint_MouseUp(object sender, MouseButtonEventArgs e) {
            try {
                listWaypoints.CommitEdit();
                var currentWaypointIndex = this.listWaypoints.SelectedIndex;
                if (currentWaypointIndex < 0) currentWaypointIndex = 0;
                for (int i = currentWaypointIndex + 1; i < tracking.Count; i++) {
                    if (PointBaseTypes.Collection.Contains(tracking[i].Type)) {
                        this.SelectWaypoint(tracking[i]);
                        break;
                    }
                }
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Springen zur nächsten Sammelstelle", ex);
            }
        }

        /// <summary>
        /// Splits the tracking into two new trackings at the selected point. The first and last
        /// points are rejected because one part would be left without points.
        /// </summary>
        void menuItemSplit_Click(object sender, RoutedEventArgs e) {
            try {
                if (this.listWaypoints.SelectedItem != null) {
                    int selectedIndex = this.listWaypoints.SelectedIndex;
                    if (selectedIndex <= 0 || selectedIndex >= tracking.Count - 1)
                    {
                        throw new UserErrorException("Der Teilungspunkt darf nicht am Anfang oder am Ende der Aufzeichnung liegen!");
                    }

                    bool saveOriginal;
                    // Yes keeps the original, No deletes it and closes this window after both
                    // parts are added, and Cancel or closing the box aborts without creating
                    // anything.
                    var result = MessageBox.Show("Wollen Sie das Original behalten?", "Aufzeichnung zerteilen", MessageBoxButton.YesNoCancel);
                    switch (result) {
                        case MessageBoxResult.Yes: saveOriginal = true; break;
                        case MessageBoxResult.No: saveOriginal = false; break;
                        default: return;
                    }
                    // Each part is constructed from this tracking, gets a name suffix, and is then
                    // trimmed with RemoveRange around the selected index.
                    var part1 = new Tracking(this.tracking);
                    part1.Name += " Teil 1";
                    part1.RemoveRange(selectedIndex, this.tracking.Count - 1);

                    var part2 = new Tracking(this.tracking);
                    part2.Name += " Teil 2";
                    part2.RemoveRange(0, selectedIndex - 1);

                    Impl.Instance.Resources.Add(part1);
                    Impl.Instance.Resources.Add(part2);

                    if (saveOriginal == false) {
                        Impl.Instance.Resources.Delete(tracking);
                        this.Close();
                    }
                }
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Zerteilen der Aufzeichnung", ex);
            }
        }

        /// <summary>
        /// Updates the fraction weight labels to match the newly chosen tour, or to "Keine
        /// Information" when the empty entry is chosen.
        /// </summary>
        void cmbTour_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            DisplayTourInfo(cmbTour.SelectedItem as Planning.Tours.Tour);
        }

        /// <summary>
        /// Tab or Return validates the typed time. Unlike TextChanged, it shows an error on the
        /// text box when no format matches and clears earlier errors first.
        /// </summary>
        void txtJumpToTime_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Tab || e.Key == Key.Return) {
                ErrorService.Clear(this);
                DateTime time;
                if (txtJumpToTime.Text.ToDateTime(out time, "HH:mm:ss", "HH:mm", "HHmm", "HHmmss")) {
                    JumpToTime(time);
                }
                else {
                    ErrorService.Add(this, txtJumpToTime, "Sie müssen eine gültige Uhrzeit angeben");
                }
            }
        }

        /// <summary>
        /// Jumps as soon as the text parses with one of the formats, so typing moves the selection
        /// along. Text that does not parse is ignored here without an error.
        /// </summary>
        void txtJumpToTime_TextChanged(object sender, TextChangedEventArgs e) {
            DateTime time;
            if (txtJumpToTime.Text.ToDateTime(out time, "HH:mm:ss", "HH:mm", "HHmm", "HHmmss")) {
                JumpToTime(time);
            }
        }

        /// <summary>
        /// Selects the waypoint nearest in time, as chosen by TrackingHelper, and scrolls to it
        /// when one is found.
        /// </summary>
        private void JumpToTime(DateTime time) {
            this.listWaypoints.SelectedItem = TrackingHelper.GetNearestWaypoint(this.tracking, time);
            if (this.listWaypoints.SelectedItem != null) {
                this.listWaypoints.ScrollIntoView(this.listWaypoints.SelectedItem);
            }
        }

        /// <summary>
        /// Labels show the tour's first and second fraction names with a "(kg)" suffix, or a
        /// fallback text for a missing fraction or a missing tour.
        /// </summary>
        void DisplayTourInfo(Planning.Tours.Tour tour) {
            if (tour != null) {
                if (tour.FirstFraction != null) {
                    this.lblFirstFractionWeight.Content = tour.FirstFraction.Name + " (kg)";
                }
                else {
                    this.lblFirstFractionWeight.Content = "Keine erste Fraktion";
                }
                if (tour.SecondFraction != null) {
                    this.lblSecondFractionWeight.Content = tour.SecondFraction.Name + " (kg)";
                }
                else {
                    this.lblSecondFractionWeight.Content = "Keine zweite Fraktion";
                }
            }
            else {
                this.lblFirstFractionWeight.Content = "Keine Information";
                this.lblSecondFractionWeight.Content = "Keine Information";
            }           
        }

        /// <summary>
        /// Maps the vertical click position in the block strip to a distance along the tracking,
        /// then walks the segments until their summed length reaches it. Example: length 10, height
        /// 200, click at y = 50 gives target 2.5. The index after the loop is the end point of the
        /// segment that crossed it.
        /// </summary>
        void trackBlockUI_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            try {
                var clickPosition = e.GetPosition(this.trackBlockUI);
                var targetDistance = this.tracking.GetLength(Zennetia.SyraLor.DistanceUnit.MILES) * (clickPosition.Y / this.trackBlockUI.ActualHeight);//HACK: Miles as kilometers!
                double currentWaypointDistance = 0;
                int nextTrackingWaypointIndex;
                // The loop stops at Count - 1 because each step reads the next point. Both totals
                // use the same unit, so only their ratio matters.
                for (nextTrackingWaypointIndex = 0; currentWaypointDistance < targetDistance && nextTrackingWaypointIndex < this.tracking.Count - 1; nextTrackingWaypointIndex++) {
                    currentWaypointDistance += this.tracking[nextTrackingWaypointIndex].Position.QuickDistanceTo(
                        this.tracking[nextTrackingWaypointIndex + 1].Position, Zennetia.SyraLor.DistanceUnit.MILES);//HACK: Miles as kilometers!
                }
                // Index 0 means the click was at the very top (target 0), in which case the
                // selection is left unchanged.
                if (nextTrackingWaypointIndex > 0 && nextTrackingWaypointIndex < this.tracking.Count) {
                    this.listWaypoints.SelectedIndex = nextTrackingWaypointIndex;
                    this.listWaypoints.ScrollIntoView(this.tracking[nextTrackingWaypointIndex]);
                }
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Löschen der Wegpunkte", ex);
            }
        }

        /// <summary>
        /// F3 fits the map to the tracking's bounding box; all other keys are ignored. The
        /// constructor routes PreviewKeyDown here.
        /// </summary>
        public void HandleHotKey(Key key) {
            switch (key) {
                case Key.F3:
                    this.mapHost.BestViewForBounds(this.tracking.GetBoundingBox());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Matches by Id rather than by reference, so a waypoint object from elsewhere with the
        /// same Id selects the list's own instance. Nothing is selected if no Id matches.
        /// </summary>
        public void SelectWaypoint(TrackingWaypoint trackingWaypoint) {
            foreach (TrackingWaypoint aTrackingWaypoint in this.listWaypoints.Items) {
                if (trackingWaypoint.Id == aTrackingWaypoint.Id) {
                    this.listWaypoints.SelectedItem = aTrackingWaypoint;
                    this.listWaypoints.ScrollIntoView(aTrackingWaypoint);
                    break;
                }
            }
        }

        /// <summary>
        /// Selects the whole text when a text box gets focus, so typing replaces it. Failures are
        /// only logged and not shown to the user.
        /// </summary>
        void TextBox_GotFocus(object sender, RoutedEventArgs e) {
            try {
                ((TextBox)sender).SelectAll();
            }
            catch (Exception ex) {
                this.GetLogger().Error(ex);
            }
        }

        void menuItemDeleteOutsideRegion_Click(object sender, RoutedEventArgs e) {
            try {
                var tool = GetRegionEditToolForDeletion(true);
                mapHost.ActivateMapTool(tool, this);
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Löschen von Wegpunkten außerhalb der Region", ex);
            }
        }

        void menuItemDeleteInsideRegion_Click(object sender, RoutedEventArgs e) {
            try {
                var tool = GetRegionEditToolForDeletion(false);
                mapHost.ActivateMapTool(tool, this);
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Löschen von Wegpunkten innerhalb der Region", ex);
            }
        }

        /// <summary>
        /// Builds a drawing tool whose Finished callback receives the drawn region. Waypoints are
        /// first collected into a list by region containment, outside or inside depending on the
        /// flag, then removed in one call so the tracking is not changed while being enumerated.
        /// </summary>
        EditRegionToolArcGis GetRegionEditToolForDeletion(bool deleteOutsideRegion) {
            var tool = new EditRegionToolArcGis("Wegpunkte " + (deleteOutsideRegion ? "außerhalb" : "innerhalb") + " Region löschen", Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius, null) { IsDrawEnabled = true };
            tool.Finished += delegate(object toolSender, object obj) {
                Gef.GeographicRegion region = obj as Gef.GeographicRegion;
                if (region != null) {
                    List<TrackingWaypoint> deletionList = new List<TrackingWaypoint>();
                    foreach (TrackingWaypoint trackingWaypoint in this.Tracking) {
                        if (deleteOutsideRegion && !region.Contains(trackingWaypoint.Position)) {
                            deletionList.Add(trackingWaypoint);
                        }
                        if (!deleteOutsideRegion && region.Contains(trackingWaypoint.Position)) {
                            deletionList.Add(trackingWaypoint);
                        }
                    }
                    // After the removal the map layer is redrawn. A result that is not a
                    // GeographicRegion deletes nothing.
                    this.Tracking.Remove(deletionList);
                    Impl.Instance.RenderingService.UpdateLayerItem(this.Tracking, true);
                }
            };
            return tool;
        }

        /// <summary>
        /// Lets the user correct the selected waypoint's timestamp. The text must match "dd.MM.yyyy
        /// HH:mm:ss" exactly under the invariant culture; anything else is ignored without a
        /// message.
        /// </summary>
        void txtTime_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            var waypoint = this.listWaypoints.SelectedItem as TrackingWaypoint;
            if (waypoint != null) {
                var dlg = new SimpleTextInputXUI("Zeitstempel korrigieren", false) { Value = waypoint.Time.ToString("dd.MM.yyyy HH:mm:ss") };
                if(dlg.ShowDialog().GetValueOrDefault()) {
                    DateTime value;
                    if (DateTime.TryParseExact(dlg.Value, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out value)) {//if date is changed invalid
                        waypoint.Time = value;
                    }
                }
            }
        }

        /// <summary>
        /// Widens the window to 700 and shows the info and waypoint boxes in column 2. The null
        /// check covers the event firing before the named elements are assigned, as can happen
        /// while the XAML is loading.
        /// </summary>
        private void expander_Expanded(object sender, RoutedEventArgs e) {
            try{
                if (this.boxInfo != null) {
                    this.boxInfo.Visibility = Visibility.Visible;
                    this.boxWaypoint.Visibility = Visibility.Visible;
                    this.grid.ColumnDefinitions[2].Width = new GridLength(100, GridUnitType.Star);
                    this.grid.ColumnDefinitions[1].Width = new GridLength(300);
                    this.Width = 700;
                }
            }
            catch(Exception ex) {
                ExceptionXUI.Show("Fehler beim Öffnen der Detailansicht der Aufzeichnung", ex);
            }
        }

        /// <summary>
        /// Reverses the expanded layout: the detail column gets zero width, the list column takes
        /// the rest and the window shrinks to 450.
        /// </summary>
        private void expander_Collapsed(object sender, RoutedEventArgs e) {
            try {
                this.boxInfo.Visibility = Visibility.Collapsed;
                this.boxWaypoint.Visibility = Visibility.Collapsed;
                this.grid.ColumnDefinitions[2].Width = new GridLength(0);
                this.grid.ColumnDefinitions[1].Width = new GridLength(100, GridUnitType.Star);
                this.Width = 450;
            }
            catch(Exception ex) {
                ExceptionXUI.Show("Fehler beim Schließen der Detailansicht der Aufzeichnung", ex);                
            }
        }

        /// <summary>
        /// Searches forward from the point after the selection for the first comment containing the
        /// search text, using a case-sensitive match. It does nothing without a selection or when
        /// no later comment matches.
        /// </summary>
        private void SearchBox_SearchStart() {//Startet die Suche in den Kommentaren an der Cursorposition
            try {
                var currentWaypointIndex = this.listWaypoints.SelectedIndex;
                if (currentWaypointIndex >= 0) {
                    for (int i = currentWaypointIndex + 1; i < tracking.Count; i++) {
                        if (tracking[i].Comment != null && tracking[i].Comment.Contains(txtSearchBox.Text)) {
                            this.listWaypoints.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Suchen eines Kommentars in der Aufzeichnung", ex);
            }
        }

        /// <summary>
        /// Edits the tracking's recorded date using the same exact-format rule as the waypoint
        /// time; text that does not parse leaves the value unchanged.
        /// </summary>
        private void txtRecorded_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            try {
                var dlg = new SimpleTextInputXUI("Aufzeichnungsdatum korrigieren", false) { Value = tracking.Recorded.ToString("dd.MM.yyyy HH:mm:ss") };
                if (dlg.ShowDialog().GetValueOrDefault()) {
                    DateTime value;
                    if (DateTime.TryParseExact(dlg.Value, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out value)) {//if date is changed invalid
                        tracking.Recorded = value;
                    }
                }
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Ändern des Aufzeichnungsdatums", ex);
            }
        }

        /// <summary>
        /// Opens the context menu on a plain mouse-up, so the menu items hidden in ApplyUac are
        /// never shown.
        /// </summary>
        private void buttonSpecialFunctions_MouseUp(object sender, MouseButtonEventArgs e) {
            try {
                this.buttonSpecialFunctions.ContextMenu.IsOpen = true;
            }
            catch(Exception ex) {
                ExceptionXUI.Show("Fehler beim Öffnen des Kontextmenüs", ex);
            }
        }

        /// <summary>
        /// Converts seconds to milliseconds for the running player, for example "0.5" becomes 500
        /// ms. Before the first Play there is no player, so the text is read at Play time instead.
        /// </summary>
        private void txtPlayerInterval_TextChanged(object sender, TextChangedEventArgs e) {
            if (this.reviewPlayer == null) return;
            if (!string.IsNullOrEmpty(this.txtPlayerInterval.Text)) {
                double seconds;
                if (double.TryParse(this.txtPlayerInterval.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out seconds)) {
                    this.reviewPlayer.Interval = (int)(seconds * 1000);
                }
            }
        }

        /// <summary>
        /// Starts the replay on a new thread from the selected index. The loop advances one point
        /// per interval and sleeps between steps. It ends when MoveNext reports no further point or
        /// when Pause or Close clears isPlayerRunning.
        /// </summary>
        private void buttonPlay_MouseUp(object sender, MouseButtonEventArgs e) {
            try {
                if (isPlayerRunning) return;

                // Interval and start index are read on the UI thread before the thread starts,
                // because the worker must not touch controls.
                var playerIntervalSeconds = this.txtPlayerInterval.Text.ToDouble();
                var trackingWaypointIndex = this.listWaypoints.SelectedIndex;

                new Thread(() => {
                    reviewPlayer = new ReviewPlayer<TrackingWaypoint>();
                    reviewPlayer.Load(this.tracking);
                    reviewPlayer.Interval = (int)(playerIntervalSeconds * 1000);
                    reviewPlayer.Index = trackingWaypointIndex;
                    // Each Play creates a new player and subscribes its event; Window_Closing
                    // detaches the handler from the latest player only.
                    reviewPlayer.NextPointSelected += reviewPlayer_NextPointSelected;
                    isPlayerRunning = true;
                    while (this.isPlayerRunning) {
                        if (reviewPlayer.MoveNext()) {
                            Thread.Sleep(reviewPlayer.Interval);
                        }
                        else {
                            this.isPlayerRunning = false;
                        }
                    }
                }).Start();
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Abspielen der Aufzeichnung", ex);
            }
        }

        /// <summary>
        /// Only clears the flag; the worker leaves its loop after its current sleep, and
        /// reviewPlayer_NextPointSelected ignores late points.
        /// </summary>
        private void buttonPause_MouseUp(object sender, MouseButtonEventArgs e) {
            this.isPlayerRunning = false;
        }

        /// <summary>
        /// Activates a map tool that can switch the collection side, offering only points typed
        /// BEIDSEITIG or RECHTSSEITIG as candidates.
        /// </summary>
        private void menuItemSwitchCollectionSide_Click(object sender, RoutedEventArgs e) {
            try {
                var tool = new SetPointBaseTypeToolArcGis(Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius) {
                    IsSetCollectionSideEnabled = true,
                    Candidates = this.tracking.Where(w => w.Type == PointBaseType.BEIDSEITIG || w.Type == PointBaseType.RECHTSSEITIG).Cast<PointBase>().ToList()
                };
                mapHost.ActivateMapTool(tool, this);
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Like the collection-point jump, but stops at the first later point whose type is
        /// anything other than WEGPUNKT.
        /// </summary>
        void buttonJumpToNextPointWithType_MouseUp(object sender, MouseButtonEventArgs e) {
            try {
                listWaypoints.CommitEdit();
                var currentWaypointIndex = this.listWaypoints.SelectedIndex;
                if (currentWaypointIndex < 0) currentWaypointIndex = 0;
                for (int i = currentWaypointIndex + 1; i < tracking.Count; i++) {
                    if (tracking[i].Type != PointBaseType.WEGPUNKT) {
                        this.SelectWaypoint(tracking[i]);
                        break;
                    }
                }
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Springen zum nächsten Wegpunkt mit Bedeutung", ex);
            }
        }

        /// <summary>
        /// Shifts every waypoint by the gap between the entered start time and the first waypoint's
        /// time. Example: first point at 06:00 and input 07:30 shift all points by +1:30, keeping
        /// their spacing. An empty tracking is rejected before the dialog opens.
        /// </summary>
        void menuItemChangeTimestamps_Click(object sender, RoutedEventArgs e) {
            try {
                if (!tracking.Any()) {
                    throw new UserErrorException("Die Aufzeichnung enthält keine Wegpunkte!");
                }
                var dlg = new SimpleTextInputXUI("Neue Startzeit eingeben (dd.MM.yyyy HH:mm:ss)", false) { Topmost = true, Value = tracking.First().Time.ToString("dd.MM.yyyy HH:mm:ss") };
                if (dlg.ShowDialog().GetValueOrDefault()) {
                    TimeSpan difference = dlg.Value.ToDateTime("dd.MM.yyyy HH:mm:ss") - tracking.First().Time;
                    // Notifications are off during the loop so each time change does not trigger a
                    // refresh; finally turns them back on and raises one "Waypoints" change, even
                    // when the dialog was cancelled or parsing threw.
                    tracking.IsPropertyChangedNotificationEnabled = false;
                    foreach(var trackingWaypoint in tracking) {
                        trackingWaypoint.Time = trackingWaypoint.Time + difference;
                    }
                } 
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Verändern der Zeitstempel", ex);
            } finally {
                tracking.IsPropertyChangedNotificationEnabled = true;
                tracking.OnPropertyChanged("Waypoints");
            }
        }
    }
}
