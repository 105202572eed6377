/*
 * Backs a WPF panel that lists collection points, narrows them with many filter controls, and
 * starts map tools and dialogs to create, edit, move, delete, geocode and bulk-change them.
 * Initialize must run once after construction. It stores the map host, fills the lists and combo
 * boxes from the shared resource store, subscribes to each layer's ItemsChanged event and applies
 * permission-based visibility. Every filter control funnels into UpdateCollectionPointList, which
 * rebuilds the grid's ItemsSource from the cached collectionPoints list. Grid selection is pushed
 * to the active map tool and to highlight rendering, and tools push their selection back into the
 * grid. Refreshes go through the Dispatcher, so they run on the UI thread whatever thread raises
 * the event.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Maps;
using zalnetec.awm.Gis;
using zalnetec.awm.Syralor;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste.Management;
using zalnetec.awm.Waste.CollectionPoints.Filter;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Zennetia.SyraLor;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Data;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;
using zalnetec.awm.ArcGis.MapTools;
using zalnetec.awm.ArcGis.MapTools.Waste.CollectionPoints;
using zalnetec.awm.ArcGis.MapTools.Geographic.Regions;
using Zalnetec.Library.Data.Layers;
using System.Windows.Controls.Primitives;

namespace zalnetec.awm.Waste.CollectionPoints
{
    /// <summary>
    /// Interaktionslogik für CollectionPointManagerXUI.xaml
    /// </summary>
    public partial class CollectionPointManagerXUI : UserControl, IHotKeyHandler
    {
        /// <summary>
        /// Map host passed to Initialize. It stays null until then, so every handler that jumps,
        /// redraws or activates a tool requires Initialize to have run first.
        /// </summary>
        private IMapHost mapHost;
        /// <summary>
        /// Cached snapshot of every collection point in the resource store. Filtering starts from
        /// this list. It is reloaded only by Initialize and by the collection point layer's
        /// ItemsChanged handler; until then it is empty, so any filter pass yields an empty grid.
        /// </summary>
        private List<CollectionPoint> collectionPoints = new List<CollectionPoint>();

        /// <summary>
        /// Builds only the XAML-defined controls; Initialize must be called afterwards before the
        /// panel is usable.
        /// </summary>
        public CollectionPointManagerXUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wires the panel to a map host and to the resource store. Every call adds another
        /// subscription to each layer's ItemsChanged and, through ApplyUac, to the configuration
        /// change events. Calling it twice therefore makes every refresh run twice.
        /// </summary>
        public void Initialize(IMapHost mapHost)
        {
            this.mapHost = mapHost;

            // Both helpers rebuild their checklist and run one filter pass each. At this point
            // collectionPoints still holds the list it had before this call.
            UpdateFractionList();
            UpdateRegionList();

            // The type checklist and the grid's type column are both filled from
            // GetAll<CollectionPointType>. The checked types later serve as the type filter and
            // supply the default type for new points.
            listTypes.ItemsSource = zalnetec.awm.Impl.Instance.Resources.GetAll<CollectionPointType>();

            // Fills the cache that UpdateCollectionPointList filters; the layer handler below
            // replaces it whenever collection points change.
            collectionPoints = zalnetec.awm.Impl.Instance.Resources.GetAll<CollectionPoint>();

            columnType.ItemsSource = zalnetec.awm.Impl.Instance.Resources.GetAll<CollectionPointType>();
            // The side column offers every value of the CollectionSide enum as a choice.
            columnSide.ItemsSource = EnumExtensions.GetValues<CollectionSide>();

            // The tour combo lists only tours that are neither archived nor deleted.
            // UpdateCollectionPointList skips the tour filter when LayerObject.EmptyLayerObject is
            // selected.
            cmbFilterTour.ItemsSource = zalnetec.awm.Impl.Instance.Resources.GetAllWithEmpty<Tour>(t => !t.IsArchived && !t.IsDeleted);
            cmbBinFraction.ItemsSource = zalnetec.awm.Impl.Instance.Resources.GetAllWithEmpty<Fraction>();
            // The service combo only supplies the value; whether the service filter applies is
            // decided by the separate cbServiceFilter checkbox.
            cmbServiceFilter.ItemsSource = zalnetec.awm.Impl.Instance.Resources.GetAll<CollectionService>();

            // The WeekdayFilter is assigned before the handler is attached, so this first
            // assignment cannot reach weekdayFilter_SelectionChanged.
            weekdayFilter.SelectedObject = new WeekdayFilter();
            weekdayFilter.SelectionChanged += weekdayFilter_SelectionChanged;

            // Picking an entry that is not a BinType leaves the bin type filter off, because the
            // as-cast in UpdateCollectionPointList yields null.
            cmbBinType.ItemsSource = zalnetec.awm.Impl.Instance.Resources.GetAllWithEmpty<BinType>();

            // Reloading the cache on every collection point layer change keeps the grid in step
            // with creates, moves, deletes and imports done through tools and dialogs elsewhere.
            zalnetec.awm.Impl.Instance.Resources.GetILayer<CollectionPoint>().ItemsChanged += CollectionPointLayer_ItemsChanged;

            // Each handler below refreshes only the controls that depend on its layer. Fraction
            // and region changes also re-run the filter through their update helpers.
            zalnetec.awm.Impl.Instance.Resources.GetILayer<Fraction>().ItemsChanged += FractionLayer_ItemsChanged;
            zalnetec.awm.Impl.Instance.Resources.GetILayer<GeographicRegion>().ItemsChanged += RegionLayer_ItemsChanged;
            zalnetec.awm.Impl.Instance.Resources.GetILayer<CollectionPointType>().ItemsChanged += CollectionPointTypes_ItemsChanged;
            zalnetec.awm.Impl.Instance.Resources.GetILayer<Tour>().ItemsChanged += Tours_ItemsChanged;
            zalnetec.awm.Impl.Instance.Resources.GetILayer<CollectionService>().ItemsChanged += CollectionServiceLayer_ItemsChanged;
            zalnetec.awm.Impl.Instance.Resources.GetILayer<BinType>().ItemsChanged += BinTypeLayer_ItemsChanged;

            // Render options start from configuration defaults. They reach the rendering service
            // only when RenderOptions_Changed fires.
            RenderRadius = PrisatraLibraryConfiguration.Instance.CollectionPoints.DefaultRenderRadius;
            RenderRegions = PrisatraLibraryConfiguration.Instance.CollectionPoints.DefaultRenderRegions;
            // Gives the render options menu this control as its binding source, so its check items
            // can bind to the Render* properties below.
            buttonRenderOptions.ContextMenu.DataContext = this;

            this.ApplyUac();
        }

        /// <summary>
        /// Plain auto-properties without change notification, bound from the render options menu.
        /// RenderOptions_Changed forwards RenderRadius and RenderRegions to the rendering
        /// configuration.
        /// </summary>
        public bool RenderInhabitants { get; set; }
        public bool RenderInhabitants2 { get; set; }
        public bool RenderGroup { get; set; }
        public bool RenderCollectionVatCount { get; set; }
        public bool RenderHeadings { get; set; }
        public bool RenderSides { get; set; }
        public bool RenderPickupPoints { get; set; }
        public bool RenderRadius { get; set; }
        public bool RenderRegions { get; set; }

        /// <summary>
        /// Dispatcher.Invoke runs the refresh synchronously on the UI thread and blocks the thread
        /// that raised the layer event until it finishes.
        /// </summary>
        private void BinTypeLayer_ItemsChanged(ILayer sender)
        {
            this.Dispatcher.Invoke(() => cmbBinType.ItemsSource = zalnetec.awm.Impl.Instance.Resources.GetAllWithEmpty<BinType>());
        }

        private void CollectionServiceLayer_ItemsChanged(ILayer sender)
        {
            this.Dispatcher.Invoke(() => cmbServiceFilter.ItemsSource = zalnetec.awm.Impl.Instance.Resources.GetAllWithEmpty<CollectionService>());
        }

        /// <summary>
        /// Uses the same archived and deleted predicate as Initialize, so hidden tours stay hidden
        /// after a tour layer change.
        /// </summary>
        private void Tours_ItemsChanged(ILayer sender)
        {
            this.Dispatcher.Invoke(() => cmbFilterTour.ItemsSource = zalnetec.awm.Impl.Instance.Resources.GetAllWithEmpty<Tour>(t => !t.IsArchived && !t.IsDeleted));
        }

        /// <summary>
        /// Any change to the weekday selection re-runs the whole filter, including the exact-match
        /// checkbox state.
        /// </summary>
        private void weekdayFilter_SelectionChanged()
        {
            UpdateCollectionPointList();
        }

        /// <summary>
        /// Replaces both the grid column source and the type checklist. Unlike UpdateFractionList
        /// and UpdateRegionList, it does not capture and restore checked items and does not run the
        /// filter.
        /// </summary>
        private void CollectionPointTypes_ItemsChanged(ILayer sender)
        {
            this.Dispatcher.Invoke(() =>
            {
                columnType.ItemsSource = zalnetec.awm.Impl.Instance.Resources.GetAll<CollectionPointType>();

                listTypes.ItemsSource = zalnetec.awm.Impl.Instance.Resources.GetAll<CollectionPointType>();
            });
        }

        /// <summary>
        /// Shows or hides commands per permission key checked through IsUacAllowed: Create, Change,
        /// Import, Delete and SpecialFunctions. Every grid column becomes read-only when Change is
        /// not allowed. It also subscribes to configuration changes so column visibility follows
        /// the settings at runtime.
        /// </summary>
        private void ApplyUac()
        {
            UacVisualHelper.SetVisibility(buttonNew, Impl.Instance.IsUacAllowed("CollectionPoints.Create"));
            UacVisualHelper.SetVisibility(buttonSave, Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
            UacVisualHelper.SetVisibility(buttonImport, Impl.Instance.IsUacAllowed("CollectionPoints.Import"));
            UacVisualHelper.SetVisibility(buttonEdit, Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
            UacVisualHelper.SetVisibility(buttonMergeCollectionPoints, Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
            UacVisualHelper.SetVisibility(buttonSpecialFunctions, Impl.Instance.IsUacAllowed("CollectionPoints.SpecialFunctions"));

            // The row context menu is a XAML resource. Its items are reached both by index and by
            // name below, so reordering items in the XAML changes which entry the index-based
            // calls affect.
            ContextMenu contextMenu = this.Resources["contextMenu"] as ContextMenu;
            UacVisualHelper.SetVisibility(contextMenu.Items[1] as MenuItem, Impl.Instance.IsUacAllowed("CollectionPoints.Delete"));
            // The third item of the region functions menu is tied to the Delete permission; the
            // menu's opening button depends on Change.
            UacVisualHelper.SetVisibility((this.Resources["regionFunctionsMenu"] as ContextMenu).Items[2] as MenuItem, Impl.Instance.IsUacAllowed("CollectionPoints.Delete"));
            UacVisualHelper.SetVisibility(buttonRegionFunctions, Impl.Instance.IsUacAllowed("CollectionPoints.Change"));

            // These calls look menu items up by name inside the context menu rather than by
            // position.
            UacVisualHelper.SetVisibility(contextMenu, "menuItemEdit", Impl.Instance.IsUacAllowed("CollectionPoints.Delete"));
            UacVisualHelper.SetVisibility(contextMenu, "menuItemSetRegion", Impl.Instance.IsUacAllowed("CollectionPoints.Delete"));
            UacVisualHelper.SetVisibility(contextMenu, "menuItemDeleteRegion", Impl.Instance.IsUacAllowed("CollectionPoints.Delete"));
            UacVisualHelper.SetVisibility(contextMenu, "menuItemDelete", Impl.Instance.IsUacAllowed("CollectionPoints.Delete"));

            // Column visibility is applied from configuration first; the loop that follows only
            // changes read-only state, not visibility.
            this.UpdateColumnVisibility();
            // The as-cast requires list to be the toolkit DataGrid; any other type yields null and
            // the Columns access throws.
            foreach (var column in (list as Microsoft.Windows.Controls.DataGrid).Columns)
            {
                UacVisualHelper.SetReadOnly(column, !zalnetec.awm.Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
            }

            // Both views raise a refresh, but UpdateColumnVisibility reads only SidebarView flags,
            // so a ListView change re-applies the same values.
            PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.PropertyChanged += ColumnVisibility_PropertyChanged;
            PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.PropertyChanged += ColumnVisibility_PropertyChanged;
        }

        /// <summary>
        /// Configuration may change on any thread; Invoke marshals the column update onto the UI
        /// thread.
        /// </summary>
        private void ColumnVisibility_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Dispatcher.Invoke(this.UpdateColumnVisibility);
        }


        /// <summary>
        /// Maps each sidebar configuration flag to a grid column. ShowWasteAmounts drives all three
        /// weight columns together, and ShowPositions drives both latitude and longitude.
        /// </summary>
        private void UpdateColumnVisibility()
        {
            UacVisualHelper.SetVisibility(this.columnId, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowId);
            UacVisualHelper.SetVisibility(this.columnName, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowName);
            UacVisualHelper.SetVisibility(this.columnStreet, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowStreet);
            UacVisualHelper.SetVisibility(this.columnHousenumber, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowHousenumber);
            UacVisualHelper.SetVisibility(this.columnZipcode, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowZipcode);
            UacVisualHelper.SetVisibility(this.columnCity, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowCity);
            UacVisualHelper.SetVisibility(this.columnVatCount, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowVatCount);
            UacVisualHelper.SetVisibility(this.columnType, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowType);
            UacVisualHelper.SetVisibility(this.columnSide, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowSide);
            UacVisualHelper.SetVisibility(this.columnIsBagCollection, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowIsBagCollection);
            UacVisualHelper.SetVisibility(this.columnGroup, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowGroup);
            UacVisualHelper.SetVisibility(this.columnOwner, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowOwner);
            UacVisualHelper.SetVisibility(this.columnInhabitants, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowInhabitants);
            UacVisualHelper.SetVisibility(this.columnWeight1, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowWasteAmounts);
            UacVisualHelper.SetVisibility(this.columnWeight2, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowWasteAmounts);
            UacVisualHelper.SetVisibility(this.columnWeight3, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowWasteAmounts);
            UacVisualHelper.SetVisibility(this.columnLat, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowPositions);
            UacVisualHelper.SetVisibility(this.columnLon, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowPositions);
            UacVisualHelper.SetVisibility(this.columnTariffs, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowTariffs);
            UacVisualHelper.SetVisibility(this.columnTours, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowTours);
            UacVisualHelper.SetVisibility(this.columnComment, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowComment);
            UacVisualHelper.SetVisibility(this.columnNextCollection, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowNextCollection);
            UacVisualHelper.SetVisibility(this.columnHouseholds, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowHouseholds);
            UacVisualHelper.SetVisibility(this.columnExternalId, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowExternalId);
            UacVisualHelper.SetVisibility(this.columnZone, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowZone);
            UacVisualHelper.SetVisibility(this.columnPickupPointDescription, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowPickupPointDescription);
        }

        /// <summary>
        /// The field is replaced on whatever thread raised the event; only the grid rebuild inside
        /// UpdateCollectionPointList is marshalled to the UI thread.
        /// </summary>
        private void CollectionPointLayer_ItemsChanged(ILayer layer)
        {
            this.collectionPoints = zalnetec.awm.Impl.Instance.Resources.GetAll<CollectionPoint>();
            UpdateCollectionPointList();
        }


        /// <summary>
        /// Rebuilds the fraction checklist and bin fraction combo, then filters again.
        /// </summary>
        private void FractionLayer_ItemsChanged(ILayer layer)
        {
            UpdateFractionList();
        }

        /// <summary>
        /// Rebuilds the region checklist while keeping its checks, then filters again.
        /// </summary>
        private void RegionLayer_ItemsChanged(ILayer layer)
        {
            UpdateRegionList();
        }

        /// <summary>
        /// SelectionChanged is a routed event, so selection changes from selectors nested inside
        /// rows, such as the type combo column, arrive here too. The guard returns unless the first
        /// added or removed item is exactly of type CollectionPoint; a subclass is rejected as
        /// well.
        /// </summary>
        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((e.AddedItems.Count > 0 && e.AddedItems[0].GetType() != typeof(CollectionPoint)) ||
                  (e.RemovedItems.Count > 0 && e.RemovedItems[0].GetType() != typeof(CollectionPoint)))
            {
                return;
            }

            // With several rows selected, SelectedItem is the first one. Only that single point is
            // pushed to the map tool, while all selected rows are highlighted.
            var point = this.list.SelectedItem as CollectionPoint;

            if (point != null)
            {
                // The tool's selection is replaced only when its first selected object differs.
                // When the selection came from the tool's own Selected callback, the tool already
                // holds the point and nothing is pushed back.
                var activeTool = this.mapHost.CurrentMapToolArcGis as PointObjectToolArcGis<CollectionPoint>;
                if (activeTool != null && activeTool.SelectedObjects.FirstOrDefault() != point)
                {
                    activeTool.SelectedObjects = new LinkedList<CollectionPoint>(new[] { point });
                }
                else
                {
                    // Reached both when no CollectionPoint tool is active and when it already
                    // holds the point. Generic classes are invariant, so a tool typed for
                    // CollectionPoint never passes this PointObject cast.
                    var activeCpTool = this.mapHost.CurrentMapToolArcGis as PointObjectToolArcGis<PointObject>;
                    if (activeCpTool != null && activeCpTool.SelectedObjects.FirstOrDefault() != point)
                    {
                        activeCpTool.SelectedObjects = new LinkedList<PointObject>(new[] { point });
                    }
                }
            }


            // Highlights are registered with this panel as owner and replaced by all selected
            // rows. An empty selection passes an empty list.
            zalnetec.awm.Impl.Instance.RenderingService.SetHighlightedPoints(this, this.list.SelectedItems.Cast<CollectionPoint>().ToList(), System.Drawing.Color.Black);

            if (point != null)
            {
                // IsChecked is a nullable bool, so only an explicit true moves the map to the
                // point.
                if (buttonFollowOnMap.IsChecked == true)
                {
                    this.mapHost.JumpToPlace(point.Position);
                }
            }
        }

        /// <summary>
        /// Swaps the fraction list source without losing checks. The checked-changed handler is
        /// detached while the source is replaced and the checks are restored, so re-checking items
        /// does not start one filter pass per item. A single pass runs at the end.
        /// </summary>
        private void UpdateFractionList()
        {
            this.Dispatcher.Invoke(() =>
            {
                this.listFractions.ItemIsCheckedChanged -= listFilterCriteria_ItemIsCheckedChanged;
                // Captured before the source changes and re-applied afterwards through
                // SetItemChecked, so the user's choices carry over to the new list.
                var checkedItems = listFractions.GetCheckedItems<Fraction>();
                this.listFractions.ItemsSource = zalnetec.awm.Impl.Instance.Resources.GetAll<Fraction>();
                foreach (var item in checkedItems)
                {
                    listFractions.SetItemChecked(item, true);
                }
                this.listFractions.ItemIsCheckedChanged += listFilterCriteria_ItemIsCheckedChanged;

                // The bin fraction combo is rebuilt from the same layer so it stays in step with
                // the checklist.
                this.cmbBinFraction.ItemsSource = zalnetec.awm.Impl.Instance.Resources.GetAllWithEmpty<Fraction>();

                // This runs inside the UI-thread delegate, and Dispatcher.Invoke on the
                // dispatcher's own thread executes the nested delegate directly.
                this.UpdateCollectionPointList();
            });
        }

        /// <summary>
        /// Same detach, capture, restore and reattach sequence as UpdateFractionList, applied to
        /// the region checklist and with no combo to rebuild.
        /// </summary>
        private void UpdateRegionList()
        {
            this.Dispatcher.Invoke(() =>
            {
                this.listRegions.ItemIsCheckedChanged -= listFilterCriteria_ItemIsCheckedChanged;
                var checkedItems = this.listRegions.GetCheckedItems<GeographicRegion>();
                this.listRegions.ItemsSource = zalnetec.awm.Impl.Instance.Resources.GetAll<GeographicRegion>();
                foreach (var item in checkedItems)
                {
                    this.listRegions.SetItemChecked(item, true);
                }
                this.listRegions.ItemIsCheckedChanged += listFilterCriteria_ItemIsCheckedChanged;
                this.UpdateCollectionPointList();
            });
        }

        /// <summary>
        /// Adds one filter per active control and hands the cached list to
        /// CollectionPointFilterController. Empty text boxes, unchecked boxes and empty combo
        /// entries add nothing. With no filter the grid shows a copy of the cache in store order.
        /// With any filter the result is sorted by city, then street, then house number.
        /// </summary>
        public void UpdateCollectionPointList()
        {
            this.Dispatcher.Invoke(() =>
             {
                 var filterController = new CollectionPointFilterController();
                 var filters = new List<CollectionPointFilter>();

                 // IsNullOrEmpty does not trim, so a text box holding only a space already adds a
                 // filter.
                 if (!String.IsNullOrEmpty(txtFilter.Text))
                 {
                     filters.Add(CollectionPointFilter.GetTextFilter(txtFilter.Text));
                 }

                 if (!String.IsNullOrEmpty(streetFilter.Text))
                 {
                     filters.Add(CollectionPointFilter.GetStreetFilter(streetFilter.Text));
                 }

                 if (!String.IsNullOrEmpty(hnrFilter.Text))
                 {
                     filters.Add(CollectionPointFilter.GetHousenumberFilter(hnrFilter.Text));
                 }

                 if (!String.IsNullOrEmpty(zipCodeFilter.Text))
                 {
                     filters.Add(CollectionPointFilter.GetZipcodeFilter(zipCodeFilter.Text));
                 }

                 if (!String.IsNullOrEmpty(cityFilter.Text))
                 {
                     filters.Add(CollectionPointFilter.GetCityFilter(cityFilter.Text));
                 }

                 // The weekday filter applies only when at least one weekday is selected. The
                 // exact checkbox selects the matching mode passed to GetWeekdayFilter.
                 if (weekdayFilter.SelectedObject != null && weekdayFilter.SelectedObject.Weekdays.Any())
                 {
                     filters.Add(CollectionPointFilter.GetWeekdayFilter(weekdayFilter.SelectedObject.Weekdays.ToList(), cbIsExactWeekdayFilter.IsChecked == true));
                 }

                 // Each checklist contributes a single filter built from all of its checked items.
                 if (this.listFractions.HasCheckedItems)
                 {
                     filters.Add(CollectionPointFilter.GetFractionFilter(this.listFractions.GetCheckedItems<Fraction>()));
                 }

                 if (this.listTypes.HasCheckedItems)
                 {
                     filters.Add(CollectionPointFilter.GetTypeFilter(this.listTypes.GetCheckedItems<CollectionPointType>()));
                 }

                 if (this.listRegions.HasCheckedItems)
                 {
                     filters.Add(CollectionPointFilter.GetRegionFilter(this.listRegions.GetCheckedItems<GeographicRegion>()));
                 }

                 if (!String.IsNullOrEmpty(txtFilterGroup.Text))
                 {
                     filters.Add(CollectionPointFilter.GetGroupFilter(txtFilterGroup.Text));
                 }

                 if (!String.IsNullOrEmpty(txtFilterZone.Text))
                 {
                     filters.Add(CollectionPointFilter.GetZoneFilter(txtFilterZone.Text));
                 }

                 if (!String.IsNullOrEmpty(txtFilterOwner.Text))
                 {
                     filters.Add(CollectionPointFilter.GetOwnerFilter(txtFilterOwner.Text));
                 }

                 // Both null and the empty entry mean no tour filter; any other selection is cast
                 // to Tour.
                 if (cmbFilterTour.SelectedItem != null && cmbFilterTour.SelectedItem != LayerObject.EmptyLayerObject)
                 {
                     filters.Add(CollectionPointFilter.GetTourFilter(cmbFilterTour.SelectedItem as Tour));
                 }

                 // The comment text narrows the result only while the has-comment box is checked.
                 // Text typed with the box unchecked is ignored.
                 if (this.cbFilterHasComment.IsChecked == true)
                 {
                     filters.Add(CollectionPointFilter.GetHasCommentFilter());
                     if (!String.IsNullOrEmpty(txtComment.Text))
                     {
                         filters.Add(CollectionPointFilter.GetCommentFilter(txtComment.Text));
                     }
                 }

                 // The checkbox alone enables this filter. If it is checked while no service is
                 // selected, GetServiceFilter receives null.
                 if (cbServiceFilter.IsChecked == true)
                 {
                     filters.Add(CollectionPointFilter.GetServiceFilter(cmbServiceFilter.SelectedItem as CollectionService));
                 }

                 // Both vat flags go into one filter, which is added when either box is checked.
                 // For example, checking only the no-vats box passes (true, false).
                 if (cbNoVats.IsChecked == true || cbHasVats.IsChecked == true)
                 {
                     filters.Add(CollectionPointFilter.GetVatCountFilter(cbNoVats.IsChecked.GetValueOrDefault(false), cbHasVats.IsChecked.GetValueOrDefault(false)));
                 }

                 // Collections per year come from ToIntList on the text and apply only together
                 // with a selected fraction. Text combined with the empty fraction entry adds no
                 // filter.
                 if (!String.IsNullOrEmpty(txtBinCollectionsPerYear.Text))
                 {
                     var selectedFraction = cmbBinFraction.SelectedItem as Fraction;
                     if (selectedFraction != null)
                     {
                         filters.Add(CollectionPointFilter.GetBinFractionAndCollectionsPerYearFilter(txtBinCollectionsPerYear.Text.ToIntList(), selectedFraction));
                     }
                 }

                 var binType = cmbBinType.SelectedItem as BinType;
                 if (binType != null)
                 {
                     filters.Add(CollectionPointFilter.GetBinTypeFilter(binType));
                 }

                 if (cbNoCoordinatesFilter.IsChecked == true)
                 {
                     filters.Add(CollectionPointFilter.GetNotGeocodedFilter());
                 }

                 // ToList copies the cache, so the grid never shares the field's list. The grid
                 // source is therefore always a List<CollectionPoint>, which buttonSave_MouseUp
                 // relies on when it casts ItemsSource back.
                 var filtered = this.collectionPoints.ToList();
                 if (filters.Count > 0)
                 {
                     filtered = filterController.GetFilteredCollectionpoints(filtered, filters).ToList();

                     // Sorting happens only on the filtered path. House numbers are compared with
                     // NaturalSortComparer, while city and street use default string ordering.
                     filtered = filtered.OrderBy(i => i.Address.City).ThenBy(p => p.Address.Street).ThenBy(p => p.Address.Housenumber, new zalnetec.awm.Data.NaturalSortComparer<string>()).ToList();
                 }

                 this.list.ItemsSource = filtered;
             });



        }

        /// <summary>
        /// Starts a map tool limited to creation, with an empty selection and this panel as owner.
        /// The editor dialog opens later, when the tool raises Created.
        /// </summary>
        private void buttonNew_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var editTool = new EditCollectionPointToolArcGis("Sammelstelle erstellen", zalnetec.awm.Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
            {
                IsCreateEnabled = true,
                HelpPage = "Neue_Sammelstelle_erstellen",
                SelectedObjects = new LinkedList<CollectionPoint>()
            };

            editTool.Created += HandleNewCollectionPointCreated;

            this.mapHost.ActivateMapTool(editTool, this);
        }

        /// <summary>
        /// Handles Created from both the create tool and the full edit tool. It can copy the
        /// current filter values onto the new point and then opens an editor dialog. The point is
        /// saved only from that dialog's save button.
        /// </summary>
        private void HandleNewCollectionPointCreated(object sender, CollectionPoint p)
        {
            try
            {
                if (p == null)
                {
                    return;
                }

                // Only the first checked type is used. With two types checked, the new point gets
                // whichever one the checklist returns first.
                var checkedType = this.listTypes.GetCheckedItems<CollectionPointType>().FirstOrDefault();
                var group = this.txtFilterGroup.Text;
                var owner = this.txtFilterOwner.Text;
                // The empty tour entry is not a Tour, so the as-cast gives null and no tour is
                // copied.
                var tour = this.cmbFilterTour.SelectedItem as Tour;

                // The user is asked only when at least one value is present. On yes, type, group
                // and owner are all overwritten, including empty ones. For example, a checked type
                // with an empty group box gives the point that type and an empty Group.
                if ((checkedType != null || !string.IsNullOrEmpty(group) || !string.IsNullOrEmpty(owner) || tour != null) && MessageBox.Show("Wollen Sie die aktuellen Filter (ggf. Typ, Gruppe, Besitzer, Tour) als Werte für die neue Sammelstelle übernehmen?", "Filter übernehmen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    p.Type = checkedType;
                    p.Group = group;
                    p.OwnerName = owner;
                    if (tour != null)
                    {
                        p.AddTour(tour);
                    }
                }

                // EffectiveDate is set before Initialize and the point is assigned after it; the
                // address tab is then opened first.
                var pointXUI = new CollectionPointXUI();
                pointXUI.EffectiveDate = DateTime.Now;
                pointXUI.Initialize();
                pointXUI.SelectedObject = p;
                pointXUI.SelectAddressTab();

                var xui = new ContentBoxXUI("Neue Sammelstelle erstellen", pointXUI, true)
                {
                    CloseOnSave = true,
                    SaveButtonToolTip = "Sammelstelle speichern",
                    HelpPage = "Neue Sammelstelle erstellen",
                    Width = 500,
                    Height = 660
                };

                // Saves the point, then marks it active and redraws the map. Returns true on
                // success; on failure it shows the error dialog and returns false.
                xui.ButtonSaveClicked += () =>
                {
                    try
                    {
                        zalnetec.awm.Impl.Instance.Resources.Save(p);
                        p.IsActive = true;
                        this.mapHost.UpdateMap();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ExceptionXUI.Show("Fehler beim Speichern der Sammelstelle", ex);
                        return false;
                    }
                };

                // Runs on every close, whether saved or not. It redraws the map and disposes the
                // editor view.
                xui.Closed += (se, args) =>
                {
                    this.mapHost.UpdateMap();
                    pointXUI.Dispose();
                };

                xui.Show();

                this.mapHost.UpdateMap();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Sammelstelle", ex);
            }
        }

        /// <summary>
        /// Saves only the rows currently in the grid, which is the filtered list rather than the
        /// whole cache.
        /// </summary>
        private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                zalnetec.awm.Impl.Instance.Resources.SaveMany(this.list.ItemsSource as List<CollectionPoint>);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Sammelstellen", ex);
            }
        }

        /// <summary>
        /// Opens the render options menu that Initialize bound to this control.
        /// </summary>
        private void buttonRenderOptions_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.buttonRenderOptions.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// The region functions menu is a XAML resource anchored below its button; opening errors
        /// are shown in the error dialog.
        /// </summary>
        private void buttonRegionFunctions_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var contextMenu = this.Resources["regionFunctionsMenu"] as ContextMenu;
                contextMenu.Placement = PlacementMode.Bottom;
                contextMenu.PlacementTarget = buttonRegionFunctions;
                contextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Kontextmenüs für Regionsfunktionen", ex);
            }
        }

        /// <summary>
        /// Opens the merge menu below its button in the same way as the region functions menu.
        /// </summary>
        private void buttonMergeCollectionPoints_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var contextMenu = this.Resources["mergeFunctionsMenu"] as ContextMenu;
                contextMenu.Placement = PlacementMode.Bottom;
                contextMenu.PlacementTarget = buttonMergeCollectionPoints;
                contextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen des Auswahlmenüs 'Zusammenführen'", ex);
            }
        }

        /// <summary>
        /// Starts the full edit tool, which can select, create, move and delete among the active
        /// points only. The initial selection wraps the grid's SelectedItem, so with no selected
        /// row the tool gets a one-element list holding null.
        /// </summary>
        private void buttonEdit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tool = new EditCollectionPointToolArcGis("Sammelstellen bearbeiten", zalnetec.awm.Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
                {
                    IsSelectEnabled = true,
                    IsCreateEnabled = true,
                    IsMoveEnabled = true,
                    IsDeleteEnabled = true,
                    Candidates = zalnetec.awm.Impl.Instance.Resources.GetAllActive<CollectionPoint>(),
                    ListenOnLayer = true,
                    SelectedObjects = new LinkedList<CollectionPoint>(new[] { this.list.SelectedItem as CollectionPoint })
                };

                // Tool selections flow back into the grid: the first point is scrolled into view
                // and selected, and an empty selection clears the grid. Setting SelectedItem
                // raises list_SelectionChanged, which finds the tool already holding that point
                // and does not reassign it.
                tool.Selected += (toolSender, cps) =>
                {
                    var p = cps.FirstOrDefault();
                    if (p != null)
                    {
                        this.list.ScrollIntoView(p);
                    }

                    this.list.SelectedItem = p;
                };

                // Asks for confirmation, warning that the point's bins are deleted with it.
                // Returns true only after CollectionPointHelper.Delete ran.
                tool.DeleteRequested += (toolSender, cp) =>
                {
                    if (MessageBox.Show($"Sind Sie sicher, dass Sie die Sammelstelle '{cp.ToString()}' löschen wollen?\r\nAlle Behälter auf dieser Sammelstelle werden automatisch gelöscht.", "Sammelstelle löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        CollectionPointHelper.Delete(cp);
                        return true;
                    }
                    return false;
                };

                // New points made with this tool go through the same dialog as those from the
                // create button.
                tool.Created += HandleNewCollectionPointCreated;

                this.mapHost.ActivateMapTool(tool, this);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Sammelstellen verschieben'", ex);
            }
        }

        /// <summary>
        /// Passes the filtered grid contents to the collection point layer's Activate.
        /// </summary>
        private void buttonShow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            zalnetec.awm.Impl.Instance.Resources.GetILayer<CollectionPoint>().Activate(this.list.ItemsSource);
        }

        private void buttonHide_MouseUp(object sender, MouseButtonEventArgs e)
        {
            zalnetec.awm.Impl.Instance.Resources.GetILayer<CollectionPoint>().Deactivate();
        }

        /// <summary>
        /// The import menu is a XAML resource placed below the import button.
        /// </summary>
        private void buttonImport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var importMenu = this.Resources["CollectionPointImportMenu"] as ContextMenu;
            importMenu.PlacementTarget = this.buttonImport;
            importMenu.Placement = PlacementMode.Bottom;
            importMenu.IsOpen = true;
        }

        /// <summary>
        /// Only positions that pass IsReallyValid enter the bounding box, so points without
        /// coordinates do not affect the view. With an empty grid, the empty box is passed on
        /// unchanged.
        /// </summary>
        private void buttonShowOptimal_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var bounding = new BoundingBox();
                foreach (CollectionPoint p in list.ItemsSource)
                {
                    if (p.Position.IsReallyValid())
                    {
                        bounding.Add(p.Position);
                    }
                }

                mapHost.BestViewForBounds(bounding);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Optimal anzeigen der Sammelstellen", ex);
            }
        }

        /// <summary>
        /// Opens the generation dialog with the map host; the dialog does its own work.
        /// </summary>
        private void menuItemGenerateCollectionPointsFromRegion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var generateCollectionPoints = new GenerateCollectionPointsFromRegionXUI(this.mapHost);

                generateCollectionPoints.Show();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Sammelstellen aus Region generieren'", ex);
            }
        }

        /// <summary>
        /// Lets the user draw a region, then scans every collection point in the store, not only
        /// the filtered grid. After confirmation it deletes all points inside. The prompt shows the
        /// count found, so a region containing no points still asks about deleting 0.
        /// </summary>
        private void menuItemDeleteCollectionPointsFromRegion_Click(object sender, RoutedEventArgs e)
        {
            var tool = new EditRegionToolArcGis("Sammelstellen innerhalb Region löschen", zalnetec.awm.Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
            {
                IsDrawEnabled = true
            };

            tool.Finished += (toolSender, obj) =>
            {
                var region = obj as GeographicRegion;
                if (region != null)
                {
                    var points = new List<CollectionPoint>();
                    foreach (var point in zalnetec.awm.Impl.Instance.Resources.GetAll<CollectionPoint>())
                    {
                        if (region.Contains(point.Position))
                        {
                            points.Add(point);
                        }
                    }

                    if (MessageBox.Show($"Sind Sie sicher, dass Sie {points.Count} Sammelstellen löschen möchten?\r\nAlle Behälter auf dieser Sammelstelle werden automatisch gelöscht.", "Sammelstellen löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        CollectionPointHelper.Delete(points);
                    }
                }
            };

            this.mapHost.ActivateMapTool(tool, this);
        }

        /// <summary>
        /// Edits the selected point in a dialog. Saving first calls CommitChanges on the editor and
        /// then stores the point. Every close calls CancelEdit and Dispose, after a save as well.
        /// </summary>
        private void menuItemEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.list.SelectedItem != null)
                {
                    var cp = this.list.SelectedItem as CollectionPoint;

                    var ui = new CollectionPointXUI();
                    ui.EffectiveDate = DateTime.Now;
                    // Requires the application's main window to be a Desktop, which opens vat
                    // management for the chosen vat.
                    ui.JumpToVatRequested += (sender1, vat) =>
                    {
                        (Application.Current.MainWindow as Desktop).ShowVatManagement(vat);
                    };
                    ui.Initialize();
                    ui.SelectedObject = cp;

                    var xui = new ContentBoxXUI("Sammelstelle bearbeiten", ui, true)
                    {
                        Width = 600,
                        Height = 660,
                        CloseOnSave = true
                    };

                    xui.ButtonSaveClicked += () =>
                    {
                        ui.CommitChanges();
                        zalnetec.awm.Impl.Instance.Resources.Save(cp);
                        return true;
                    };

                    xui.Closed += (sender1, args1) =>
                    {
                        ui.CancelEdit();
                        ui.Dispose();
                    };

                    xui.Show();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Laden des Dialogs 'Sammelstelle bearbeiten'", ex);
            }
        }

        /// <summary>
        /// Starts a tool that can only select and move active points, starting from the selected
        /// row. Its selection feeds back into the grid in the same way as the full edit tool.
        /// </summary>
        private void menuItemMove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.list.SelectedItem != null)
                {
                    var tool = new EditCollectionPointToolArcGis("Sammelstellen verschieben", zalnetec.awm.Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
                    {
                        IsSelectEnabled = true,
                        IsMoveEnabled = true,
                        Candidates = zalnetec.awm.Impl.Instance.Resources.GetAllActive<CollectionPoint>(),
                        ListenOnLayer = true,
                        SelectedObjects = new LinkedList<CollectionPoint>(new[] { this.list.SelectedItem as CollectionPoint })
                    };

                    tool.Selected += (toolSender, cps) =>
                    {
                        var p = cps.FirstOrDefault();
                        if (p != null)
                        {
                            this.list.ScrollIntoView(p);
                        }

                        this.list.SelectedItem = p;
                    };

                    this.mapHost.ActivateMapTool(tool, this);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Sammelstelle verschieben'", ex);
            }
        }

        /// <summary>
        /// Deletes only after confirmation; the prompt states that scenario links and bins are
        /// removed and that the step cannot be undone.
        /// </summary>
        private void menuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cp = this.list.SelectedItem as CollectionPoint;
                if (cp != null)
                {
                    if (MessageBox.Show("Sind Sie sicher, dass Sie diese Sammelstelle löschen wollen?\r\nDie Verbindungen zu allen Szenarien werden automatisch gelöscht.\r\nAlle Behälter auf dieser Sammelstelle werden automatisch gelöscht." + "\r\nDiese Aktion kann nicht rückgängig gemacht werden!", "Sammelstelle löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        CollectionPointHelper.Delete(cp);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Laden des Dialogs 'Sammelstelle bearbeiten'", ex);
            }
        }

        /// <summary>
        /// Jumps to the stored position without checking that it is valid.
        /// </summary>
        private void menuItemShowOptimal_Click(object sender, RoutedEventArgs e)
        {
            if (this.list.SelectedItem != null)
            {
                mapHost.JumpToPlace((this.list.SelectedItem as CollectionPoint).Position);
            }
        }

        /// <summary>
        /// F3 jumps to the stored position of the selected point; with no selection, F3 matches no
        /// branch and does nothing. F4 geocodes the address and only moves the map. F6 geocodes and
        /// also writes a valid result into the point's position.
        /// </summary>
        public void HandleHotKey(Key key)
        {
            if (this.list.SelectedItem != null && key == Key.F3)
            {
                var selectedCollectionPoint = this.list.SelectedItem as CollectionPoint;
                if (selectedCollectionPoint != null)
                {
                    mapHost.JumpToPlace(selectedCollectionPoint.Position);
                }
            }
            else if (key == Key.F4) //Auswahl auf Karte zeigen
            {
                // F4 reuses the menu handler, so its error handling applies here too.
                this.menuItemShowOnMap_Click(this, new RoutedEventArgs());
            }
            else if (key == Key.F6) //Sammelstelle fortlaufend geocoden
            {
                //Retrieve Selected Collectionpoint from list - check if valid
                var selectedCollectionPoint = this.list.SelectedItem as CollectionPoint;

                if (selectedCollectionPoint != null)
                {
                    this.DynamicGeocode(selectedCollectionPoint, true);
                }
            }
        }

        /// <summary>
        /// Opens the import dialog with the map host.
        /// </summary>
        private void menuItemImportCollectionPointList_Click(object sender, RoutedEventArgs e)
        {
            var import = new CollectionPointImportXUI(this.mapHost);

            import.Show();
        }

        private void menuItemImportCollectionPointVatEventList_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Raised by every filter checklist; it runs a full filter pass. The helpers detach it
        /// while they rebuild a checklist.
        /// </summary>
        private void listFilterCriteria_ItemIsCheckedChanged(object sender, EventArgs e)
        {
            this.UpdateCollectionPointList();
        }

        /// <summary>
        /// Forwards the two render flags to the shared rendering configuration and re-renders the
        /// rows. list.Items is the grid's own view of its rows, which can differ in order from
        /// ItemsSource.
        /// </summary>
        private void RenderOptions_Changed(object sender, RoutedEventArgs e)
        {
            zalnetec.awm.Impl.Instance.RenderingService.RenderCollectionPointConfiguration.RenderRadius = this.RenderRadius;
            zalnetec.awm.Impl.Instance.RenderingService.RenderCollectionPointConfiguration.RenderRegions = this.RenderRegions;

            zalnetec.awm.Impl.Instance.RenderingService.UpdateLayerItems(this.list.Items.Cast<CollectionPoint>().ToList(), true);
        }

        /// <summary>
        /// The special functions menu is placed below its button; its visibility depends on the
        /// SpecialFunctions permission.
        /// </summary>
        private void buttonSpecialFunctions_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var specialFunctionsMenu = this.Resources["specialFunctionsMenu"] as ContextMenu;
                specialFunctionsMenu.Placement = PlacementMode.Bottom;
                specialFunctionsMenu.PlacementTarget = buttonSpecialFunctions;
                specialFunctionsMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Menüs für Spezialfunktionen", ex);
            }
        }

        /// <summary>
        /// Works in two modes. If the selected point has a non-empty catchment region, the tool
        /// edits it: the region is shown, highlights are cleared, and on deactivation it is hidden
        /// again, the point marked dirty and highlights restored. Otherwise the tool draws, and the
        /// finished shape becomes the point's region.
        /// </summary>
        private void menuItemDrawRegion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var p = this.list.SelectedItem as CollectionPoint;
                if (p != null)
                {
                    // A region counts only when it is non-null and holds at least one entry.
                    var hasRegion = p.Region != null && p.Region.Any();
                    var tool = new EditRegionToolArcGis("Einzugsgebiet bearbeiten", zalnetec.awm.Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius, hasRegion ? p.Region : null)
                    {
                        IsSelectEnabled = hasRegion,
                        IsCreateEnabled = hasRegion,
                        IsMoveEnabled = hasRegion,
                        IsDeleteEnabled = hasRegion,
                        IsDrawEnabled = !hasRegion
                    };

                    if (!hasRegion)
                    {
                        tool.Finished += (toolSender, data) =>
                        {
                            var region = data as GeographicRegion;

                            if (region != null)
                            {
                                // This handler is attached only when hasRegion was false. So
                                // p.Region is either null and replaced without asking, or an empty
                                // region, which triggers the overwrite question.
                                if (p.Region == null || (p.Region != null && MessageBox.Show("Die Sammelstelle verfügt bereits über eine Region, wollen Sie die Region überschreiben?", "Region überschreiben", MessageBoxButton.YesNo) == MessageBoxResult.Yes))
                                {
                                    p.Region = region;
                                }
                            }
                            // Restores the selection highlights after drawing, whether or not a
                            // region was assigned.
                            zalnetec.awm.Impl.Instance.RenderingService.SetHighlightedPoints(this, this.list.SelectedItems.Cast<CollectionPoint>().ToList(), System.Drawing.Color.Black);
                        };
                    }
                    else
                    {
                        // The existing region is made visible for the edit; the Deactivated
                        // handler hides it again afterwards.
                        p.Region.IsActive = true;
                        zalnetec.awm.Impl.Instance.RenderingService.UpdateLayerItem(p.Region);
                        zalnetec.awm.Impl.Instance.RenderingService.ClearHighlightedPoints(this);

                        tool.Deactivated += (obj, args) =>
                        {
                            p.Region.IsActive = false;
                            p.SetDirty();
                            zalnetec.awm.Impl.Instance.RenderingService.UpdateLayerItem(p.Region);
                            zalnetec.awm.Impl.Instance.RenderingService.SetHighlightedPoints(this, this.list.SelectedItems.Cast<CollectionPoint>().ToList(), System.Drawing.Color.Black);
                        };
                    }

                    this.mapHost.ActivateMapTool(tool, this);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Einzugsbereich festlegen'", ex);
            }
        }

        /// <summary>
        /// Builds a catchment region from typed coordinates. On success the region replaces the old
        /// one and the radius is set to 0. If ToLatLon throws, the point keeps its old region and
        /// radius, because both are assigned only after the loop.
        /// </summary>
        private void menuItemSetRegion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var p = this.list.SelectedItem as CollectionPoint;
                if (p != null)
                {
                    var inputForm = new SimpleTextInputXUI("Koordinaten für Einzugsgebiet festlegen", false);
                    inputForm.ToolTip = "Längen- und Breitengrad mittel Leerzeichen trennen - Koordinatenpaare mittels Semikolon trennen";
                    if (inputForm.ShowDialog() == true)
                    {
                        // Trailing semicolons and spaces are trimmed, then the text is split on
                        // semicolons. For example, "1 2;3 4; " becomes "1 2;3 4" and then the two
                        // pairs "1 2" and "3 4".
                        var coordinateStrings = inputForm.Value.TrimEnd(new[] { ';', ' ' }).Split(new[] { ';' });
                        var region = new GeographicRegion();
                        foreach (var latLonString in coordinateStrings)
                        {
                            var latLon = latLonString.ToLatLon();

                            region.Add(latLon);
                        }
                        p.Region = region;
                        p.Radius = 0;
                    }
                }
                // The map is redrawn even when no point is selected or the input was cancelled.
                this.mapHost.UpdateMap();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Asks only when the selected point has a region, then clears it and redraws the map.
        /// </summary>
        private void menuItemDeleteRegion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var p = this.list.SelectedItem as CollectionPoint;
                if (p != null && p.Region != null && MessageBox.Show("Sind Sie sicher, dass Sie die Region aus der Sammelstelle löschen möchten?", "Einzugsbereich löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    p.Region = null;
                    this.mapHost.UpdateMap();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen des Einzugsbereichs", ex);
            }
        }

        /// <summary>
        /// Every keystroke in a text filter runs a full filter pass.
        /// </summary>
        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateCollectionPointList();
        }

        private void streetFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateCollectionPointList();
        }

        private void hnrFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateCollectionPointList();
        }

        /// <summary>
        /// Shared by the filter checkboxes; each toggle runs a full filter pass.
        /// </summary>
        private void cbFilter_CheckedChanged(object sender, RoutedEventArgs e)
        {
            this.UpdateCollectionPointList();
        }

        private void cmbFilter_SelectionChanged(object sender, RoutedEventArgs e)
        {
            this.UpdateCollectionPointList();
        }

        /// <summary>
        /// Jumps to the stored position if it is valid, then builds a query and geocodes it. House
        /// number and city are appended only when a street exists: street "Main", number "5", city
        /// "X" gives "Main 5, X", while a missing street gives no query and no geocoding. The map
        /// always jumps to the result; the point takes it only when applyPosition is set and the
        /// result is valid.
        /// </summary>
        private void DynamicGeocode(CollectionPoint cp, Boolean applyPosition)
        {
            //Jump to User coordinate, if valid
            if (cp.Position.IsReallyValid())
            {
                mapHost.JumpToPlace(cp.Position);
            }

            //Build the geocodeString
            var geocodePrompt = new StringBuilder();
            if (!String.IsNullOrEmpty(cp.Address.Street))
            {
                geocodePrompt.Append(cp.Address.Street);
                if (!String.IsNullOrEmpty(cp.Address.Housenumber))
                {
                    geocodePrompt.Append(" ");
                    geocodePrompt.Append(cp.Address.Housenumber);
                }

                if (!String.IsNullOrEmpty(cp.Address.City))
                {
                    geocodePrompt.Append(", ");
                    geocodePrompt.Append(cp.Address.City);
                }
            }

            //If a valid string for geocod could be build - geocode it!
            if (geocodePrompt.Length > 0)
            {
                // A new geocoding service is created on every call.
                var geocoding = new ZalnetecGeoCodingService(100);
                var result = geocoding.GeoCode(geocodePrompt.ToString());

                mapHost.JumpToPlace(result);
                if (applyPosition && result.IsReallyValid())
                {
                    cp.Position = result;
                }
            }
        }

        /// <summary>
        /// Geocodes the selected point's address only to move the map; the point's position is left
        /// unchanged.
        /// </summary>
        private void menuItemShowOnMap_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Retrieve Selected Collectionpoint from list
                var selectedCollectionPoint = this.list.SelectedItem as CollectionPoint;

                this.DynamicGeocode(selectedCollectionPoint, false);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Opens the bulk property editor for every row in the filtered grid.
        /// </summary>
        private void buttonCollectionPointsSetProperties_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var setProperties = new CollectionPointSetPropertyXUI(this.list.ItemsSource.Cast<CollectionPoint>().ToList());
                setProperties.Show();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Bearbeiten von Sammelstellen mit den ausgewählten Filtern", ex);
            }
        }

        /// <summary>
        /// Lets the user draw a region, then filters points by it in parallel and opens the bulk
        /// property editor on the result. Closing that editor deactivates the drawing tool.
        /// </summary>
        private void menuItemCollectionPointsSetPropertiesByRegion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var tool = new EditRegionToolArcGis("Region zum Filtern erstellen", zalnetec.awm.Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
                {
                    IsDrawEnabled = true
                };

                tool.Finished += (toolSender, data) =>
                {
                    var filter = CollectionPointFilter.GetRegionFilter(data as GeographicRegion);
                    var collectionpoints = zalnetec.awm.Impl.Instance.Resources.GetAll<CollectionPoint>();

                    // On yes the filtered grid rows replace the full store list, so the region
                    // narrows the current filter result instead.
                    if (MessageBox.Show("Wollen Sie die bereits ausgewählten Filter mit übernehmen?", "Bestehende Filter übernehmen?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        collectionpoints = this.list.ItemsSource.Cast<CollectionPoint>().ToList();
                    }

                    var controller = new CollectionPointFilterController();
                    collectionpoints = controller.GetFilteredCollectionpointsParallel(collectionpoints, new List<CollectionPointFilter> { filter }).ToList();

                    var setProperties = new CollectionPointSetPropertyXUI(collectionpoints);
                    setProperties.Closed += (tSender, e1) =>
                    {
                        this.mapHost.DeactivateMapTool(tool);
                    };

                    setProperties.Show();
                };

                this.mapHost.ActivateMapTool(tool, this.mapHost);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Bearbeiten von Sammelstellen über einen Regionsfilter", ex);
            }
        }
    }
}
