/*
 * Drives the trackings panel: a data grid of the trackings held by the resource manager, with
 * buttons, context menus and hot keys that open dialogs, import and export files, change states
 * and redraw trackings on the map. Initialize must run once after construction. It stores the map
 * host, creates the sort helper, subscribes to layer item and property changes, and hides or locks
 * controls according to UAC rights. Tracking layer changes rebuild the grid source through the
 * dispatcher, vehicle and tour layer changes rebuild the combo boxes, and property changes refresh
 * the existing rows through RefreshList. Most menu handlers act on the grid's selected item, some
 * on all active trackings, and most report exceptions through ExceptionXUI.
 */
#nullable disable
using zalnetec.awm;
using zalnetec.awm.Analysis.Benchmarks;
using zalnetec.awm.Analysis.Trackings;
using zalnetec.awm.ArcGis.MapTools.Transport.Trackings;
using zalnetec.awm.Configuration;
using zalnetec.awm.Database;
using zalnetec.awm.Maps;
using zalnetec.awm.Planning.Scenarios.Generation;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.Trackings.Export;
using zalnetec.awm.Transport.Trackings.Import;
using zalnetec.awm.Transport.Trackings.Serialization;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Visuals;
using Zalnetec.Library;
using Zalnetec.Library.Data.Collections;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zennetia.SyraLor;

#nullable enable
namespace zalnetec.awm.Transport.Trackings;

public partial class TrackingManagerXUI : UserControl, IHotKeyHandler, INotifyPropertyChanged
{
    /// <summary>
    /// Render flags read only when buttonRenderOptions_Click copies them into the rendering
    /// configuration; Initialize makes this control the data context of the render options menu.
    /// </summary>
    public bool RenderComments { get; set; }

    public bool RenderSpeeds { get; set; }

    public bool RenderMetaData { get; set; }

    /// <summary>
    /// Set at the end of Initialize; a second Initialize call throws while it is true.
    /// </summary>
    private bool isInitialized;

    /// <summary>
    /// Created in Initialize; UpdateTrackingList dereferences it, so Update and the tracking layer
    /// events must come after Initialize.
    /// </summary>
    private DataGridSortHelper? listSortHelper = null;

    /// <summary>
    /// Looked up in the control's resources by Initialize; the as cast leaves it null if the
    /// resource is not a ContextMenu, and list_MouseRightButtonDown expects it to be set.
    /// </summary>
    private ContextMenu? contextMenu = null;

    private ContextMenu? contextMenuEditState = null;

    private ContextMenu? contextMenuBenchmarkState = null;
    /// <summary>
    /// Set from the importMenu resource in Initialize and opened under buttonImport by
    /// buttonImport_Click.
    /// </summary>
    private ContextMenu? importMenu = null;
    private ContextMenu? exportMenu = null;

    /// <summary>
    /// When false, UpdateMap returns without redrawing the trackings.
    /// </summary>
    private bool isMapUpdateAllowed = true;

    /// <summary>
    /// True while a RefreshList call is inside its dispatcher step; further calls in that time
    /// return at once instead of queueing another refresh.
    /// </summary>
    private bool isRefreshing = false;

    /// <summary>
    /// Guards only the test and the setting of isRefreshing, never the dispatcher call itself.
    /// </summary>
    private readonly object isRefreshingLock = new object();

    /// <summary>
    /// Loads the XAML parts only; the control is not usable until Initialize has been given a map
    /// host.
    /// </summary>
    public TrackingManagerXUI()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Initialize and link the UI with an <see cref="IMapHost" />.
    /// </summary>
    /// <param name="mapHost">The new <see cref="IMapHost"/> to use.</param>
    /// <seealso cref="MapHost"/>
    /// <exception cref="Exception"> when called more then once.</exception>
    public void Initialize(IMapHost mapHost)
    {
        // Initialize subscribes to layer events, so a second run would attach every handler twice;
        // the flag turns that into an exception instead.
        if (isInitialized)
        {
            throw new Exception("TrackingManagerXUI may only be initialized once");
        }

        //Initialize List Sorting
        listSortHelper = new DataGridSortHelper(list);

        //link MapHost
        MapHost = mapHost;

        // The sort helper and MapHost are set before subscribing because the tracking layer
        // handler calls UpdateTrackingList, which dereferences listSortHelper. Item changes of the
        // tracking layer rebuild the grid; those of vehicles and tours rebuild the combo boxes.
        Impl.Instance.Resources.GetILayer<Tracking>().ItemsChanged += Resources_TrackingsLayerChanged;
        Impl.Instance.Resources.GetILayer<Vehicle>().ItemsChanged += Resources_VehicleLayerChanged;
        Impl.Instance.Resources.GetILayer<zalnetec.awm.Planning.Tours.Tour>().ItemsChanged += Resources_TourLayerChanged;

        // Property changes on single objects only refresh the existing rows through RefreshList;
        // the grid source is not rebuilt for them.
        Impl.Instance.Resources.GetILayer<Tracking>().ItemPropertyChanged += Resources_LayerObjectTrackingPropertyChanged;
        Impl.Instance.Resources.GetILayer<zalnetec.awm.Planning.Tours.Tour>().ItemPropertyChanged += Resources_LayerObjectTourPropertyChanged;
        Impl.Instance.Resources.GetILayer<Vehicle>().ItemPropertyChanged += Resources_LayerObjectVehiclePropertyChanged;

        //Visiblity

        UacVisualHelper.SetVisibility(buttonSearch, Impl.Instance.IsUacAllowed("Trackings.Change"));
        // Search, Save and the special functions button all depend on Trackings.Change, while
        // import, export and analysis each have their own right.
        UacVisualHelper.SetVisibility(buttonSave, Impl.Instance.IsUacAllowed("Trackings.Change"));
        UacVisualHelper.SetVisibility(buttonImport, Impl.Instance.IsUacAllowed("Trackings.Import"));
        UacVisualHelper.SetVisibility(buttonExport, Impl.Instance.IsUacAllowed("Trackings.Export"));
        UacVisualHelper.SetVisibility(buttonAnalysis, Impl.Instance.IsUacAllowed("Trackings.Analysis"));
        UacVisualHelper.SetVisibility(buttonSpecialFunctions, Impl.Instance.IsUacAllowed("Trackings.Change"));

        //Readonly parameter
        UacVisualHelper.SetReadOnly(cmbTour, !Impl.Instance.IsUacAllowed("Trackings.Change"));
        // Without Trackings.Change the tour and vehicle combo boxes stay visible but become
        // read-only.
        UacVisualHelper.SetReadOnly(cmbVehicle, !Impl.Instance.IsUacAllowed("Trackings.Change"));
        // The edit state column is hidden entirely unless the user holds
        // Trackings.ChangeEditState.
        UacVisualHelper.SetVisibility(columnEditState, Impl.Instance.IsUacAllowed("Trackings.ChangeEditState"));

        //Context Menu
        importMenu = Resources["importMenu"] as ContextMenu;
        // Each item is addressed by its name within the context menu, and its visibility follows
        // the listed right.
        contextMenu = Resources["contextMenu"] as ContextMenu;
        UacVisualHelper.SetVisibility(contextMenu, "menuItemSave", Impl.Instance.IsUacAllowed("Trackings.Change"));
        UacVisualHelper.SetVisibility(contextMenu, "menuItemEdit", Impl.Instance.IsUacAllowed("Trackings.Change"));
        UacVisualHelper.SetVisibility(contextMenu, "menuItemDelete", Impl.Instance.IsUacAllowed("Trackings.Delete"));
        UacVisualHelper.SetVisibility(contextMenu, "menuItemMarkers", Impl.Instance.IsUacAllowed("Trackings.Change"));
        UacVisualHelper.SetVisibility(contextMenu, "menuItemCalculateHeadings", Impl.Instance.IsUacAllowed("Trackings.Change"));
        UacVisualHelper.SetVisibility(contextMenu, "menuItemCalculateWaypointDurations", Impl.Instance.IsUacAllowed("Trackings.Change"));
        UacVisualHelper.SetVisibility(contextMenu, "menuItemSortWaypoints", Impl.Instance.IsUacAllowed("Trackings.SortWaypoints"));
        UacVisualHelper.SetVisibility(contextMenu, "menuItemAnalysisGroup", Impl.Instance.IsUacAllowed("Trackings.Analysis"));
        UacVisualHelper.SetVisibility(contextMenu, "menuItemConvertToPointRoute", Impl.Instance.IsUacAllowed("PointRoutes.Create"));
        // menuItemMarkers was already set from Trackings.Change above; this later call decides, so
        // its visibility follows Trackings.Analysis.
        UacVisualHelper.SetVisibility(contextMenu, "menuItemMarkers", Impl.Instance.IsUacAllowed("Trackings.Analysis"));
        UacVisualHelper.SetVisibility(contextMenu, "menuItemExport", Impl.Instance.IsUacAllowed("Trackings.Export"));
        UacVisualHelper.SetVisibility(contextMenu, "menuItemCopy", Impl.Instance.IsUacAllowed("Trackings.Create"));
        UacVisualHelper.SetVisibility(contextMenu, "menuItemCompress", Impl.Instance.IsUacAllowed("Trackings.Change"));
        UacVisualHelper.SetVisibility(contextMenu, "menuItemImportCollectionPoints", Impl.Instance.IsUacAllowed("Trackings.ImportCollectionPoints"));

        // Elevation calculation is offered to administrators only, regardless of any UAC right.
        UacVisualHelper.SetVisibility(contextMenu, "menuItemCalculateElevation", Impl.Instance.UserIsAdmin);

        //Context Menu Benchmark
        contextMenuBenchmarkState = Resources["contextMenuBenchmarkState"] as ContextMenu;

        // If the benchmark menu resource is missing or not a ContextMenu, these items are left as
        // they are.
        if (contextMenuBenchmarkState != null)
        {
            // Setting a benchmark successful needs only Trackings.Benchmark; the unknown, warning
            // and failed items additionally need Trackings.ChangeBenchmarkState.
            UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(contextMenuBenchmarkState, "menuItemBenchmarkStateSuccessful") as MenuItem, Impl.Instance.IsUacAllowed("Trackings.Benchmark"));
            UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(contextMenuBenchmarkState, "menuItemBenchmarkStateUnknown") as MenuItem, Impl.Instance.IsUacAllowed("Trackings.ChangeBenchmarkState") && Impl.Instance.IsUacAllowed("Trackings.Benchmark"));
            UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(contextMenuBenchmarkState, "menuItemBenchmarkStateWarning") as MenuItem, Impl.Instance.IsUacAllowed("Trackings.ChangeBenchmarkState") && Impl.Instance.IsUacAllowed("Trackings.Benchmark"));
            UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(contextMenuBenchmarkState, "menuItemBenchmarkStateFailed") as MenuItem, Impl.Instance.IsUacAllowed("Trackings.ChangeBenchmarkState") && Impl.Instance.IsUacAllowed("Trackings.Benchmark"));
        }

        //Context Menu Edit State
        contextMenuEditState = Resources["contextMenuEditState"] as ContextMenu;

        // A context menu kept in resources does not take its DataContext from this control, so it
        // is set here and bindings inside it resolve against RenderComments, RenderSpeeds and
        // RenderMetaData.
        if (Resources["renderOptionsMenu"] is ContextMenu renderOptions)
        {
            renderOptions.DataContext = this;
        }

        //Hauptmenü
        if (buttonSpecialFunctions.ContextMenu != null)
        {
            // Merge needs Trackings.Create; scenario generation needs both Scenarios.Create and
            // Clustering.Create.
            UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(buttonSpecialFunctions.ContextMenu, "menuItemMerge") as MenuItem, Impl.Instance.IsUacAllowed("Trackings.Create"));
            UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(buttonSpecialFunctions.ContextMenu, "menuItemGenerateScenarios") as MenuItem, Impl.Instance.IsUacAllowed("Scenarios.Create") && Impl.Instance.IsUacAllowed("Clustering.Create"));
        }

        // Set only after all setup steps succeeded; if one of them throws, the flag stays false.
        isInitialized = true;
    }

    /// <summary>
    /// Any property of any tracking refreshes the grid rows, whatever propertyName is.
    /// </summary>
    void Resources_LayerObjectTrackingPropertyChanged(LayerObject item, string propertyName)
    {
        RefreshList();
    }

    void Resources_LayerObjectVehiclePropertyChanged(LayerObject item, string propertyName)
    {
        // Only a change of a vehicle's Name refreshes the grid; other vehicle properties are
        // ignored.
        if (propertyName.Equals("Name"))
        {
            RefreshList();
        }
    }

    /// <summary>
    /// Tour changes refresh the rows for any property, as tracking changes do.
    /// </summary>
    void Resources_LayerObjectTourPropertyChanged(LayerObject item, string propertyName)
    {
        RefreshList();
    }

    /// <summary>
    /// Updates the tracking list with the tracking resources from the <see cref="ResourceManager"/>.
    /// </summary>
    private void UpdateTrackingList()
    {
        // Takes a snapshot of all trackings as a new array, so the grid shows the state at this
        // moment; trackings added later appear only on the next rebuild.
        this.Dispatcher.Invoke(() =>
        {
            List<Tracking> trackings = new(Impl.Instance.Resources.GetAll<Tracking>());
            // The sort helper is asked for the current sort description, with Name as argument,
            // before the source is swapped and reapplies it afterwards, since a new ItemsSource
            // brings a fresh collection view without the previous sorting.
            listSortHelper!.GetViewSortDescription("Name");
            list.ItemsSource = null;
            list.ItemsSource = trackings.ToArray();
            listSortHelper.SetViewSortDescription();
        });
    }

    /// <summary>
    /// The grid rebuild and the map redraw are marshaled to the UI thread because they touch the
    /// grid; the nested Invoke inside UpdateTrackingList then runs inline on that thread.
    /// </summary>
    private void Resources_TrackingsLayerChanged(ILayer sender)
    {
        this.Dispatcher.Invoke(() =>
        {
            UpdateTrackingList();

            UpdateMap();
        });
    }

    /// <summary>
    /// Rebuilds the vehicle combo box source the same way Update does, marshaled to the UI thread.
    /// </summary>
    private void Resources_VehicleLayerChanged(ILayer sender)
    {
        this.Dispatcher.Invoke(() =>
        {
            cmbVehicle.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Vehicle>();
        });
    }

    private void Resources_TourLayerChanged(ILayer sender)
    {
        this.Dispatcher.Invoke(() =>
        {
            // Archived tours are filtered out, so only tours with IsArchived false are offered, as
            // in Update.
            cmbTour.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<zalnetec.awm.Planning.Tours.Tour>(t => t.IsArchived == false);
        });
    }

    /// <summary>
    /// The <see cref="IMapHost" /> used for this tool UI.
    /// </summary>
    /// <seealso cref="Initialize(IMapHost)"/>
    public IMapHost MapHost { get; set; }

    /// <summary>
    /// Passes every tracking in the resource manager, not just the active ones, unless
    /// isMapUpdateAllowed is false.
    /// </summary>
    private void UpdateMap()
    {
        if (isMapUpdateAllowed)
        {
            Impl.Instance.RenderingService.UpdateLayerItems(Impl.Instance.Resources.GetAll<Tracking>(), true);
        }
    }

    /// <summary>
    /// Lädt die relevanten Daten in die UI-Elemente
    /// </summary>
    public void Update()
    {
        // Unlike the layer handlers, Update sets the combo boxes without the dispatcher, so it
        // must be called on the UI thread, and only after Initialize because UpdateTrackingList
        // needs the sort helper.
        UpdateTrackingList();

        //combo box tour
        cmbTour.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<zalnetec.awm.Planning.Tours.Tour>(t => t.IsArchived == false);

        //combo box vehicle
        cmbVehicle.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Vehicle>();
    }

    /// <summary>
    /// Commits any pending cell edit and redraws the existing rows without replacing the grid
    /// source. Property change events can arrive in bursts; while one refresh runs, further calls
    /// are dropped rather than queued.
    /// </summary>
    private void RefreshList()
    {
        try
        {
            lock (isRefreshingLock)
            {
                // Another refresh is already running; returning here is what collapses a burst
                // into one refresh.
                if (isRefreshing)
                {
                    return;
                }

                isRefreshing = true;
            }

            // Invoke is synchronous, so the flag stays set until the grid has committed and
            // refreshed. The lock is not held meanwhile; other callers see the flag and return.
            this.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        list.CommitEdit();
                        list.Items.Refresh();
                    }
                    catch (Exception exc)
                    {
                        this.GetLogger().Error(exc);
                    }
                });

            // Cleared after the dispatcher call returns; exceptions inside the grid step are
            // logged by the inner catch, so this line is still reached in that case.
            lock (isRefreshingLock)
            {
                isRefreshing = false;
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Aktualisieren der Liste", exc);
        }
    }

    private void buttonLoad_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The load dialog is opened modeless with the resource manager and map host; this
            // handler does not wait for it.
            TrackingLoadXUI loadUI = new TrackingLoadXUI(Impl.Instance.Resources, MapHost);
            loadUI.Show();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Laden des Dialogs 'Aufzeichnungen aus der Datenbank laden'.", exc);
        }
    }

    private void buttonSearch_MouseUp(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // The search tool only works on active trackings, so at least one must be active; the
            // UserErrorException is shown by the catch below.
            var activeTrackings = Impl.Instance.Resources.GetAllActive<Tracking>();

            if (activeTrackings.Count == 0)
            {
                throw new UserErrorException("Sie müssen mindestens eine Aufzeichnung auswählen!");
            }

            // The tool gets the active trackings and the click radius from the library search
            // configuration.
            var tool = new SelectTrackingToolArcGis(
                "Aufzeichnung suchen",
                Impl.Instance.RenderingService,
                PrisatraLibraryConfiguration.Instance.Search.ClickRadius,
                activeTrackings)
            {
                IsSelectEnabled = true
            };

            tool.Finished += (_, data) =>
            {
                // The tool reports a tracking and waypoint pair; other payloads are ignored. The
                // grid row is selected and the edit UI opens with that waypoint selected.
                if (data is ValuePair<Tracking, TrackingWaypoint> waypointData)
                {
                    // Clearing the selection first makes setting the same tracking again still
                    // count as a selection change.
                    list.SelectedItem = null;
                    list.SelectedItem = waypointData.First;

                    var editUi = TrackingEditUIFactory.GetTrackingEditUI(waypointData.First, MapHost);
                    editUi.SelectWaypoint(waypointData.Second);
                    editUi.Show();
                }
            };

            MapHost.ActivateMapTool(tool, this);
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Aufzeichnungen suchen'", exc);
        }
    }

    private void buttonSave_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Commits a cell edit still open in the grid, so it reaches the tracking object before
            // saving.
            list.CommitEdit();
            App.MainDesktop.waitXUI.DoWait("Aufzeichnungen werden gespeichert...", delegate
            {
                // Saves every tracking held by the resource manager, active or not, one by one
                // inside the wait dialog.
                foreach (var tracking in Impl.Instance.Resources.GetAll<Tracking>())
                {
                    Impl.Instance.Resources.Save(tracking);
                }
            });
        }
        catch (Exception ex)
        {
            ExceptionXUI.Show("Fehler beim Speichern der Aufzeichnungen", ex);
        }
    }

    private void buttonImport_Click(object sender, RoutedEventArgs e)
    {
        // importMenu is found in Initialize; it is placed under the import button before opening.
        importMenu!.PlacementTarget = buttonImport;
        importMenu.IsOpen = true;
    }

    private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
    {
        // The export menu is the button's own ContextMenu, opened on mouse up; without one nothing
        // happens.
        if (buttonExport.ContextMenu != null)
        {
            buttonExport.ContextMenu.IsOpen = true;
        }
    }

    private void buttonShowAll_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Activates the whole tracking layer at once; buttonHideAll_Click is the counterpart,
            // and the F5 and F6 hot keys call these two handlers.
            Impl.Instance.Resources.GetILayer<Tracking>().Activate();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Anzeigen aller Aufzeichnungen", exc);
        }
    }

    private void buttonHideAll_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Impl.Instance.Resources.GetILayer<Tracking>().Deactivate();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Ausblenden aller Aufzeichnungen", exc);
        }
    }

    private void buttonBenchmarkStateAccept_Click(object sender, RoutedEventArgs e)
    {
        if (list.SelectedItem != null)
        {
            // The database is updated only when it is an PrisatraDatabaseFacade. With any other
            // database the flag changes in memory only.
            if (list.SelectedItem is Tracking target)
            {
                target.BenchmarkAccepted = true;

                if (Impl.Instance.Resources.Database is PrisatraDatabaseFacade concreteDB)
                {
                    concreteDB.UpdateTrackingBenchmarkState(target);
                }
            }
        }
    }

    private void menuItemSetDumps_Click(object sender, RoutedEventArgs e)
    {
        new TrackingsSetDumpsXUI(MapHost).Show();
    }

    private void menuItemGenerateScenarios_Click(object sender, RoutedEventArgs e)
    {
        new ScenarioGenerationByTrackingsXUI().Show();
    }

    private void buttonRemoveSelected_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            List<Tracking> trackings = Impl.Instance.Resources.GetAllActive<Tracking>();

            // Acts on all active trackings, not the grid selection; with none active no question
            // is asked. RemoveMany gets the whole list in one call.
            if (trackings.Count > 0 && MessageBox.Show("Sind Sie sicher, dass Sie alle ausgewählten Aufzeichnungen entfernen wollen?", "Aufzeichnungen entfernen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Impl.Instance.Resources.RemoveMany(trackings);
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Entfernen der Aufzeichnungen", exc);
        }
    }

    private void menuItemMerge_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            TrackingMergeXUI merge = new TrackingMergeXUI(Impl.Instance.Resources);
            merge.Show();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Verbinden der Aufzeichnungen", exc);
        }
    }

    private void menuItemSave_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Saves only the selected tracking; a selection that is not a Tracking is ignored.
            if (list.SelectedItem is Tracking target)
            {
                App.MainDesktop.waitXUI.DoWait("Aufzeichnung wird gespeichert...", delegate
                {
                    Impl.Instance.Resources.Save(target);
                });
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Speichern der Aufzeichnung", exc);
        }
    }

    private void menuItemDelete_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                // Calls Delete, unlike menuItemRemove_Click, which calls Remove; the question
                // warns that this cannot be undone.
                if (MessageBox.Show("Sind Sie sicher dass Sie diese Aufzeichnung löschen wollen?\r\nDiese Aktion kann nicht rückgängig gemacht werden.", "Aufzeichnung löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Impl.Instance.Resources.Delete(list.SelectedItem as Tracking);
                }
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Löschen der Aufzeichnung", exc);
        }
    }

    private void menuItemAnalysis_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Analysis needs a tracking with a tour; a missing selection and a tracking without a
            // tour both end in the UserErrorException below.
            if (list.SelectedItem is Tracking { Tour: not null } tracking)
            {
                // From 10,000 waypoints on, the user is offered compression first: 12,000
                // waypoints prompt, while 9,999 go straight to the analysis. The analysis dialog
                // opens in either case, after Execute has returned.
                if (tracking.Count >= 10000 && MessageBox.Show("Die Aufzeichnung enthält sehr viele Wegpunkte, was zu langen Berechnungszeiten führt. Möchten Sie die Aufzeichnung jetzt komprimieren?", "Aufzeichnung komprimieren", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    new TrackingCompressionXUI(new List<Tracking>(1) { tracking }, MapHost).Execute();
                }

                new TrackingAnalysisXUI(Impl.Instance.Resources, tracking, MapHost).Show();
            }
            else
            {
                throw new UserErrorException("Bitte legen Sie zuerst eine Tour für diese Aufzeichnung fest, bevor Sie eine Auswertung starten!");
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Laden der Aufzeichnungs-Analyse", exc);
        }
    }

    private void menuItemEdit_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                var trackingUi = TrackingEditUIFactory.GetTrackingEditUI(list.SelectedItem as Tracking, MapHost);

                trackingUi.Show();
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Aufzeichnung bearbeiten'", exc);
        }
    }

    private void menuItemCompress_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                // Wraps the one selected tracking in a single-element list, since the compression
                // dialog takes a list.
                var compressionDialog = new TrackingCompressionXUI(new List<Tracking>(1) { (list.SelectedItem as Tracking)! }, MapHost);
                compressionDialog.Show();
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Laden des Komprimierungsdialogs", exc);
        }
    }

    private void menuItemSpecialCompress_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Works on the array given to the grid by UpdateTrackingList; if no source has been
            // set yet, nothing happens.
            if (list.ItemsSource is not IEnumerable<Tracking> trackings)
            {
                return;
            }

            // Only active trackings are compressed; if none is active, no dialog opens.
            var activeTrackings = trackings.Where(t => t.IsActive).ToList();

            if (activeTrackings.Any())
            {
                var compressionDialog = new TrackingCompressionXUI(activeTrackings, MapHost);
                compressionDialog.Show();
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Laden des Komprimierungsdialogs", exc);
        }
    }

    private void menuItemCalculateHeadings_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                if (list.SelectedItem is Tracking target)
                {
                    // Headings are computed on the tracking in place, then a log entry is added
                    // under the current account's text; Account is assumed to be set.
                    TrackingHelper.CalculateHeadings(target);
                    target.LogMessage(Impl.Instance.Account!.ToString(), "Winkel berechnet");
                }
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Berechnen der Wegpunktwinkel", exc);
        }
    }

    private void menuItemCalculateElevation_Click(object sender, RoutedEventArgs e)
    {
        // Only a Tracking selection starts the calculation, and there is no surrounding try here;
        // errors from the calculation are caught inside the thread.
        if (list.SelectedItem is Tracking t)
        {
            TrackingHelper helper = new TrackingHelper();
            // The calculation runs on a new thread so the UI stays responsive; the lambda is
            // async, so the thread itself runs it only up to its first incomplete await.
            new Thread(async () =>
            {
                try
                {
                    await helper.CalculateElevation(t);
                    t.LogMessage(Impl.Instance.Account!.ToString(), "Höhen berechnet");
                    // The elevation window is a WPF window and has to be created on the UI thread,
                    // hence Dispatcher.Invoke.
                    Dispatcher.Invoke(delegate
                    {
                        TrackingElevationsXUI elevationXui = new TrackingElevationsXUI(t);
                        elevationXui.Show();
                    });
                }
                catch (Exception exc)
                {
                    ExceptionXUI.Show("Fehler beim Berechnen des Höhenprofils", exc);
                }
            }).Start();
        }
    }

    private void menuItemShowElevations_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                // Opens the elevation view directly, without the calculation step of
                // menuItemCalculateElevation_Click.
                TrackingElevationsXUI elevationXui = new TrackingElevationsXUI(list.SelectedItem as Tracking);
                elevationXui.Show();
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Anzeigen des Höhenprofils", exc);
        }
    }

    private void menuItemCalculateSpeeds_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                if (list.SelectedItem is Tracking target)
                {
                    // Same pattern as headings: calculate in place, then log under the current
                    // account.
                    TrackingHelper.CalculateSpeeds(target);
                    target.LogMessage(Impl.Instance.Account!.ToString(), "Geschwindigkeiten berechnet");
                }
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Berechnen der Wegpunktgeschwindigkeiten", exc);
        }
    }

    private void menuItemCalculateWaypointDurations_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                // Opened with ShowDialog, so this handler blocks until the stop duration dialog
                // closes.
                TrackingStopDurationsXUI stopDurationsDialog = new TrackingStopDurationsXUI(list.SelectedItem as Tracking);
                stopDurationsDialog.ShowDialog();
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Berechnen der Stehzeiten", exc);
        }
    }

    private void menuItemSortWaypoints_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                if (list.SelectedItem is Tracking target)
                {
                    // Reorders the waypoints in place, then logs the action under the current
                    // account.
                    target.SortWaypoints();
                    target.LogMessage(Impl.Instance.Account!.ToString(), "Wegpunkte chronologisch sortieren!");
                }
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Berechnen der Stehzeiten", exc);
        }
    }

    private void menuItemMarkers_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                // Passes a one-element list with the selected tracking;
                // menuItemMultiAnalysisCalculateMarkers_Click uses the same dialog for all active
                // trackings.
                var markersDialog = new TrackingCalculateMarkersXUI(new List<Tracking>() { list.SelectedItem as Tracking }!, MapHost);
                markersDialog.Show();
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Laden des Dialogs zum Berechnen der Marker", exc);
        }
    }

    private void menuItemExportTrackingCsv_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem is Tracking tracking)
            {
                // The suggested file name is the tracking's name passed through ToValidFilename;
                // the file is written only if the user confirms.
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "CSV-Datei|*.csv",
                    FileName = tracking.Name.ToValidFilename()
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    TrackingSerializer serializer = new TrackingSerializer();
                    serializer.Write(tracking, saveFileDialog.FileName);
                }
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Exportieren der Aufzeichnung", exc);
        }
    }

    private void menuItemExportKml_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                var tracking = list.SelectedItem as Tracking;

                // Here the suggested file name is the tracking's name as it stands; the KML
                // serializer writes only after confirmation.
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "kml-Datei|*.kml",
                    FileName = tracking!.Name
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    var serializer = new Serialization.KmlSerializer();
                    serializer.Write(tracking, saveFileDialog.FileName);
                }
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Exportieren der Aufzeichnung als KML Datei", exc);
        }
    }

    private void menuItemConvertToPointRoute_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                PointRouteFromTrackingXUI xui = new PointRouteFromTrackingXUI(list.SelectedItem as Tracking);
                xui.Show();
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Konvertieren der Aufzeichnung in eine Route zum Nachfahren", exc);
        }
    }

    private void menuItemShowOptimal_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                if (list.SelectedItem is Tracking target)
                {
                    // Zooms only when the bounding box is valid; otherwise the map view is left
                    // unchanged.
                    BoundingBox area = target.GetBoundingBox();

                    if (area.IsValid)
                    {
                        MapHost.BestViewForBounds(area);
                    }
                }
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim optimalen Anzeigen eines Trackings", exc);
        }
    }

    private void menuItemAcceptBenchmark_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                if (list.SelectedItem is Tracking tracking)
                {
                    // A benchmark can be accepted only once its state is no longer Unknown;
                    // otherwise a message explains that no benchmark has run.
                    if (tracking.BenchmarkState != BenchmarkState.Unknown)
                    {
                        TrackingBenchmarker.AcceptBenchmark(Impl.Instance.Resources, tracking);
                    }
                    else
                    {
                        MessageBox.Show("Für dieses Tracking wurde noch kein Benchmark durchgeführt. Sie können den Benchmark erst akzeptieren wenn das Benchmarking durchgeführt wurde!", "Benchmark noch nicht durchgeführt", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Akzeptieren des Benchmarks", exc);
        }
    }

    private void menuItemImportCsv_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "CSV-Datei|*.csv",
                Multiselect = true
            };

            if (openFileDialog.ShowDialog() == true)
            {
                // The serializer is given the resource manager; the return value of Read is not
                // used here.
                var serializer = new TrackingSerializer
                {
                    Resources = Impl.Instance.Resources
                };

                // The file names are copied into a local before the thread starts, so the thread
                // does not reach into the dialog.
                var fileNames = openFileDialog.FileNames;
                new Thread(() =>
                {
                    try
                    {
                        // Files are read one after another; the catch is outside the loop, so the
                        // first failing file stops the rest.
                        foreach (var filename in fileNames)
                        {
                            serializer.Read(filename);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error dialog is shown through the dispatcher because this code runs
                        // on the worker thread.
                        Dispatcher.Invoke(() => ExceptionXUI.Show("Fehler beim Importieren der Aufzeichnung aus CSV-Datei", ex));
                    }
                }).Start();
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Laden des Dialogs 'Aufzeichnung aus CSV-Datei importieren'", exc);
        }
    }

    private void menuItemImportNmea_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            new TrackingImportNmeaXUI(MapHost).Show();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Laden des Importierungsdialogs für Aufzeichnungen", exc);
        }
    }

    private void menuItemImportRona_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            new TrackingImportRonaXUI().Show();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Laden des Dialogs 'Rona Aufzeichnung importieren'", exc);
        }
    }

    private void menuItemImportCware_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var openFileDialog = new OpenFileDialog { Filter = "Excel-Datei|*.xlsx" };

            if (openFileDialog.ShowDialog() == true)
            {
                // A C-WARE Excel file may yield several trackings; each one is added to the
                // resource manager on the UI thread.
                var serializer = new CWareSerializer(Impl.Instance.Resources);
                var trackings = serializer.Read(openFileDialog.FileName);
                foreach (var tracking in trackings)
                {
                    Impl.Instance.Resources.Add(tracking);
                }
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Importieren einer Aufzeichnung aus C-WARE", exc);
        }
    }

    private void menuItemCopy_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                // The copy is built before asking for a name; if the dialog is cancelled, it is
                // discarded and nothing is added.
                var copy = new Tracking(list.SelectedItem as Tracking);
                var inputDialog = new SimpleTextInputXUI("Name angeben", false);
                if (inputDialog.ShowDialog() == true)
                {
                    // The entered text becomes the name as it is.
                    copy.Name = inputDialog.Value!;
                    Impl.Instance.Resources.Add(copy);
                }
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Kopieren der Aufzeichnung", exc);
        }
    }

    private void menuItemRemove_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                Impl.Instance.Resources.Remove(list.SelectedItem as Tracking);
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Entfernen der Aufzeichnung", exc);
        }
    }

    private void menuItemImportCollectionPointList_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var formUi = new TrackingCollectionPointEquipmentXUI(Impl.Instance.Resources, list.SelectedItem as Tracking, MapHost);
            formUi.Show();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Importieren von Sammelstellen anhand von Sammelstellenlisten", exc);
        }
    }

    private void menuItemImportCollectionPointsFromFilter_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            TrackingCollectionPointEquipmentFromFilterXUI xui = new TrackingCollectionPointEquipmentFromFilterXUI(list.SelectedItem as Tracking, MapHost);
            xui.Show();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Importieren von Sammelstellen anhand von Sammelstellenlisten", exc);
        }
    }

    private void menuItemImportCollectionPointsByTimeline_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "CSV-Datei|*.csv"
            };
            if (dialog.ShowDialog() == true)
            {
                // Returns how many collection points could not be placed in the tracking; the
                // message appears only when that count is above zero, e.g. 3 gives "3
                // Sammelstellen ...".
                int unmatched = TrackingHelper.ImportCollectionPointsByTimeline(dialog.FileName, list.SelectedItem as Tracking);

                if (unmatched > 0)
                {
                    MessageBox.Show(unmatched + " Sammelstellen konnten nicht in der Aufzeichnung verortet werden.");
                }
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Importieren von Sammelstellen anhand einer Zeitstempelliste", exc);
        }
    }

    private void menuItemImportCollectionEvents_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem is Tracking tracking)
            {
                // Asks the web service for collection events between the first and last waypoint
                // time of the selected tracking, for its vehicle.
                var collectionEvents = new awm.WebService.AwmWebService().GetCollectionEvents(tracking.First()!.Time, tracking.Last()!.Time, tracking.Vehicle);
                foreach (var ce in collectionEvents)
                {
                    // Each event goes to the first waypoint, in list order, whose time is at or
                    // after the event time: for waypoints at 08:00:00 and 08:00:10, an event at
                    // 08:00:05 lands on the second. An event after the last waypoint marks
                    // nothing.
                    foreach (var point in tracking)
                    {
                        if (point.Time >= ce.Time)
                        {
                            point.Type = PointBaseType.BEIDSEITIG;
                            // Chip numbers are appended with a space as separator, so two events
                            // landing on the same waypoint leave a comment such as "A B".
                            if (!string.IsNullOrEmpty(point.Comment))
                            {
                                point.Comment += " ";
                            }

                            point.Comment += ce.Chipnumber;
                            break;
                        }
                    }
                }
                // Redraws only this tracking, once, after all events are applied.
                Impl.Instance.RenderingService.UpdateLayerItem(tracking, true);
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Importieren von Sammelstellen anhand einer Behälterliste", exc);
        }
    }

    private void menuItemBenchmarkStateUnknown_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                if (list.SelectedItem is Tracking target)
                {
                    // The state handlers below each set one property on the selected tracking and
                    // do nothing for other selections.
                    target.BenchmarkState = BenchmarkState.Unknown;
                }
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Setzen des Benchmarkstatus", exc);
        }
    }

    private void menuItemBenchmarkStateSuccessful_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem != null)
            {
                if (list.SelectedItem is Tracking target)
                {
                    target.BenchmarkState = BenchmarkState.Successful;
                }
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim setzen des Benchmarkstatus", exc);
        }
    }

    private void menuItemBenchmarkStateWarning_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem is Tracking target)
            {
                target.BenchmarkState = BenchmarkState.Warning;
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim setzen des Benchmarkstatus", exc);
        }
    }

    private void menuItemBenchmarkStateFailed_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem is Tracking target)
            {
                target.BenchmarkState = BenchmarkState.Failed;
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim setzen des Benchmarkstatus", exc);
        }
    }

    private void menuItemEditStateNew_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem is Tracking target)
            {
                // The edit state handlers follow the same pattern: set one EditState value on the
                // selected tracking.
                target.EditState = EditState.New;
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Ändern des Bearbeitungsstatus der Aufzeichnung", exc);
        }
    }

    private void menuItemEditStateAccepted_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem is Tracking target)
            {
                target.EditState = EditState.Accepted;
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Ändern des Bearbeitungsstatus der Aufzeichnung", exc);
        }
    }

    private void menuItemEditStateUncertain_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem is Tracking target)
            {
                target.EditState = EditState.Uncertain;
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Ändern des Bearbeitungsstatus der Aufzeichnung", exc);
        }
    }

    private void menuItemEditStateRejected_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem is Tracking target)
            {
                target.EditState = EditState.Rejected;
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Ändern des Bearbeitungsstatus der Aufzeichnung", exc);
        }
    }

    private void menuItemEditStateMasterRecord_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (list.SelectedItem is Tracking target)
            {
                target.EditState = EditState.MasterRecord;
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Ändern des Bearbeitungsstatus der Aufzeichnung", exc);
        }
    }

    private void menuItemBatchExportCsv_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // One serializer instance writes all files.
            var serializer = new TrackingSerializer();

            var folderDialog = new System.Windows.Forms.FolderBrowserDialog();

            // Uses the Windows Forms folder dialog; on cancel nothing is written.
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Exports only active trackings. Each one becomes "<name>.csv" in the chosen
                // folder, with the name passed through ToValidFilename. Two trackings whose names
                // map to the same file name get a number, e.g. "<name>_2.csv".
                var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Grid selection plays no part; only IsActive decides which trackings are written.
                foreach (var tracking in Impl.Instance.Resources.GetAllActive<Tracking>())
                {
                    string baseName = tracking.Name.ToValidFilename();
                    string uniqueName = baseName;
                    // Add fails for a name already taken, so the loop counts up: the first "Tour"
                    // keeps its name, the second becomes "Tour_2", and a third tries "Tour_2" and
                    // ends at "Tour_3". The comparer ignores case, so "tour" collides with "Tour".
                    for (int k = 2; !usedNames.Add(uniqueName); k++)
                        uniqueName = baseName + "_" + k;
                    var filePath = Path.Combine(folderDialog.SelectedPath, uniqueName + ".csv");
                    serializer.Write(tracking, filePath);
                }
            }

            MessageBox.Show("Die Aufzeichnungen wurden exportiert");
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Exportieren der ausgewählten Aufzeichnungen", exc);
        }
    }

    private void menuItemShowEditLog_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Opens the edit log view for the selected tracking.
            var logViewXui = new TrackingLogMessagesXUI(list.SelectedItem as Tracking);
            logViewXui.Show();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Anzeigen der Bearbeitungshistory für die ausgewählte Aufzeichnung", exc);
        }
    }

    public void HandleHotKey(Key key)
    {
        // F3, F4, F7 and F11 need a selected row; F5 and F6 below work without one.
        if (list.SelectedItem != null)
        {
            if (key == Key.F3)
            {
                if (list.SelectedItem is Tracking target)
                {
                    MapHost.BestViewForBounds(target.GetBoundingBox());
                }
            }
            else if (key == Key.F4)
            {
                if (list.SelectedItem is Tracking target)
                {
                    // F4 toggles IsActive of the selected tracking.
                    target.IsActive = !target.IsActive;
                }
            }
            else if (key == Key.F7)
            {
                // The click handlers are reused with null event args; they do not read them.
                menuItemEdit_Click(this, null);
            }
            else if (key == Key.F11)
            {
                menuItemAnalysis_Click(this, null);
            }
        }

        if (key == Key.F5)
        {
            buttonShowAll_Click(this, null);
        }
        else if (key == Key.F6)
        {
            buttonHideAll_Click(this, null);
        }
    }

    private void list_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        // A right click on the grid first closes any of the three context menus that is still
        // open. All three must have been loaded by Initialize.
        if (contextMenu!.IsOpen)
        {
            contextMenu.IsOpen = false;
        }

        if (contextMenuEditState!.IsOpen)
        {
            contextMenuEditState.IsOpen = false;
        }

        if (contextMenuBenchmarkState!.IsOpen)
        {
            contextMenuBenchmarkState.IsOpen = false;
        }
    }

    private void buttonSpecialFunctions_MouseUp(object sender, MouseButtonEventArgs e)
    {
        try
        {
            if (buttonSpecialFunctions.ContextMenu != null)
            {
                buttonSpecialFunctions.ContextMenu.IsOpen = true;
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Laden des Menüs 'Spezialfunktionen'", exc);
        }
    }

    private void buttonRenderOptions_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The three render flags are copied into the shared rendering configuration at click
            // time, then all trackings are redrawn so the new flags take effect.
            Impl.Instance.RenderingService.RenderTrackingConfiguration.RenderComments = RenderComments;
            Impl.Instance.RenderingService.RenderTrackingConfiguration.RenderSpeeds = RenderSpeeds;
            Impl.Instance.RenderingService.RenderTrackingConfiguration.RenderMetaData = RenderMetaData;
            Impl.Instance.RenderingService.UpdateLayerItems(Impl.Instance.Resources.GetAll<Tracking>(), true);
        }
        catch (Exception ex)
        {
            ExceptionXUI.Show("Fehler", ex);
        }
    }

    /// <summary>
    /// Part of INotifyPropertyChanged; it is raised through OnPropertyChanged.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void buttonRenderOptions_MouseUp(object sender, MouseButtonEventArgs e)
    {
        // The menu is placed below the render options button before it is opened.
        if (Resources["renderOptionsMenu"] is ContextMenu renderOptions)
        {
            renderOptions.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            renderOptions.PlacementTarget = buttonRenderOptions;
            renderOptions.IsOpen = true;
        }
    }

    private void menuItemMultipleTrackingAnalysis_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            new TrackingBatchAnalysisXUI().Show();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Laden des Dialogs 'Batch-Aufzeichnungsanalyse'", exc);
        }
    }

    private void menuItemTourReport_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var xui = new TourReportXUI();
            xui.Show();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Exportieren der Aufzeichnungsübersicht", exc);
        }
    }

    private void buttonAnalysis_MouseUp(object sender, MouseButtonEventArgs e)
    {
        if (buttonAnalysis.ContextMenu != null)
        {
            buttonAnalysis.ContextMenu.IsOpen = true;
        }
    }

    private void menuItemExportComments_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Passes no tracking, while menuItemExportCommentsFromOneTracking_Click passes the
            // selected one.
            var xui = new TrackingCommentsExportXUI(null);
            xui.ShowDialog();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Öffnen des Dialogs", exc);
        }
    }

    private void menuItemHighlightBackwardSequences_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The layer is cast to LayerBase<Tracking> because the dialog takes that type; Topmost
            // keeps the dialog above other windows.
            TrackingHighlightBackwardsXUI xui = new TrackingHighlightBackwardsXUI(MapHost, (LayerBase<Tracking>)Impl.Instance.Resources.GetILayer<Tracking>()) { Topmost = true };
            xui.Show();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Rückwärtsfahrten hervorheben'", exc);
        }
    }

    private void menuItemMultiAnalysisCalculateMarkers_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Calculates markers for all active trackings, in contrast to menuItemMarkers_Click.
            var xui = new TrackingCalculateMarkersXUI(Impl.Instance.Resources.GetAllActive<Tracking>(), MapHost);
            xui.Show();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Marker berechnen'", exc);
        }
    }

    private void menuItemExportCommentsFromOneTracking_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var xui = new TrackingCommentsExportXUI(list.SelectedItem as Tracking);
            xui.ShowDialog();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Laden des Dialogs", exc);
        }
    }

    private void menuItemImportGpx_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Several GPX files may be picked; each yields one tracking that is added to the
            // resource manager.
            var openFileDialog = new OpenFileDialog { Multiselect = true, Filter = "GPX-Datei|*.gpx" };
            if (openFileDialog.ShowDialog() == true)
            {
                foreach (var fileName in openFileDialog.FileNames)
                {
                    // A fresh serializer is created for each file.
                    TrackingGpxSerializer serializer = new TrackingGpxSerializer();
                    var tracking = serializer.Read(fileName);
                    Impl.Instance.Resources.Add(tracking);
                }
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Importieren der GPX-Datei", exc);
        }
    }

    private void menuItemImportCollectionPointsFromOtherTracking_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var xui = new TrackingImportCollectionPointsFromOtherTrackingXUI(list.SelectedItem as Tracking);
            xui.Show();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler", exc);
        }
    }

    private void menuItemExportAsJson_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var xui = new TrackingJsonExportXUI();
            xui.Show();
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler", exc);
        }
    }

    private void colorBox_MouseDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Each color rectangle carries its tracking in Tag; other senders or tags are
                // ignored.
                var target = (sender as System.Windows.Shapes.Rectangle)?.Tag as Tracking;
                if (target != null)
                {
                    // The row is selected first, so the edited tracking is the selected one.
                    list.SelectedItem = target;
                    var dlg = new Zalnetec.Library.Visuals.ColorChooser.ColorChooser();
                    Color currentColor = target.Color;
                    // Transparent stands for no color of its own, so the chooser starts with the
                    // configured default line color.
                    if (currentColor == Color.Transparent)
                    {
                        currentColor = PrisatraLibraryConfiguration.Instance.Trackings.LineColor;
                    }
                    dlg.Color = currentColor;

                    if (WinFormsDialogHelper.ShowDialog(dlg, this) == System.Windows.Forms.DialogResult.OK)
                    {
                        // The color is written only when the dialog ends with OK; cancelling
                        // leaves it unchanged.
                        target.Color = dlg.Color;
                    }
                }
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Ändern der Farbe einer Region", exc);
        }
    }

    private void menuItemResetColor_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Setting Transparent again is the state that colorBox_MouseDown treats as no color of
            // its own.
            if (list.SelectedItem != null)
            {
                ((Tracking)list.SelectedItem).Color = Color.Transparent;
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler", exc);
        }
    }

    /// <summary>
    /// Shapes for the JSON import: a list of features, each with a geometry whose coordinates are
    /// nested three levels of lists of numbers. Newtonsoft matches property names without regard to
    /// case, so lower-case keys such as "features" fill them.
    /// </summary>
    public class FeatureCollectionContainer
    {
        public List<Feature> Features { get; set; } = [];
    }

    /// <summary>
    /// Only the geometry of a feature is read; other members in the JSON are ignored.
    /// </summary>
    public class Feature
    {
        public Geometry Geometry { get; set; }
    }

    /// <summary>
    /// Coordinates is read as a list of lists of positions, each position a list of numbers in the
    /// order used by menuItemImportJson_Click.
    /// </summary>
    public class Geometry
    {
        public List<List<List<double>>> Coordinates { get; set; }
    }

    private void menuItemImportJson_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // No file filter is set, so any file can be chosen; its text is parsed as JSON.
            var openFileDialog = new OpenFileDialog();
            if (openFileDialog.ShowDialog() == true)
            {
                using (StreamReader reader = new StreamReader(openFileDialog.FileName))
                {
                    var tracking = new Tracking();
                    // The empty tracking is added to the resource manager before parsing and
                    // filled with waypoints afterwards.
                    Impl.Instance.Resources.Add(tracking);

                    FeatureCollectionContainer collection = JsonConvert.DeserializeObject<FeatureCollectionContainer>(reader.ReadToEnd());

                    foreach (var feature in collection.Features)
                    {
                        foreach (var positions in feature.Geometry.Coordinates)
                        {
                            foreach (var coordinates in positions)
                            {
                                var newPoint = new TrackingWaypoint();
                                // Index 0 is taken as longitude and index 1 as latitude, and
                                // further values in a position are ignored; for [7.1, 50.7] the
                                // waypoint gets longitude 7.1 and latitude 50.7.
                                newPoint.Longitude = coordinates[0];
                                newPoint.Latitude = coordinates[1];
                                // The file carries no times, so each waypoint gets the clock time
                                // at which it was imported.
                                newPoint.Time = DateTime.Now;
                                tracking.Add(newPoint);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler", exc);
        }
    }

    private void menuItemExportTortaTixAnalysis_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var saveFileDialog = new SaveFileDialog { Filter = "Excel-Datei|*.xlsx", FileName = "Tortatix Auswertung.xlsx" };

            if (saveFileDialog.ShowDialog() == true)
            {
                var tortatixAnalysis = new TortaTixAnalysisExport();
                // Exports the active trackings as they appear in the grid's current view, in its
                // sort order.
                tortatixAnalysis.Write(saveFileDialog.FileName, list.Items.Cast<Tracking>().Where(x => x.IsActive == true));
            }
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler", exc);
        }
    }

    private void menuItemTourValuesTakeover_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // LatestAnalysis decides whether values are copied; the message tells the user that an
            // analysis must exist first.
            MessageBox.Show("SOLL-Werte werden nur übernommen, wenn zuvor während dieser Sitzung eine Auswertung erstellt wurde.");
            int activeCount = 0;
            int takenOverCount = 0;
            foreach (var tracking in list.Items.Cast<Tracking>().Where(x => x.IsActive))
            {
                ++activeCount;
                // Active trackings without a LatestAnalysis are counted but skipped; 5 active with
                // 3 analysed ends in the message "3 von 5 ...".
                if (tracking.LatestAnalysis != null)
                {
                    TrackingHelper.CopyAnalysisResultsIntoTourData(tracking, tracking.LatestAnalysis);
                    ++takenOverCount;
                }
            }
            MessageBox.Show($"{takenOverCount} von {activeCount} SOLL-Werte wurden übernommen.");
        }
        catch (Exception exc)
        {
            ExceptionXUI.Show("Fehler beim Übernehmen der SOLL-Werte in die Touren-Stammdaten", exc);
        }
    }
}
