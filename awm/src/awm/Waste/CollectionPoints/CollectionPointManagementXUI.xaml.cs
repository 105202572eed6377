/*
 * Drives the collection-point management screen: a filterable grid of all collection points beside
 * a detail editor, plus toolbars and menus for creating, saving, deleting, exporting, importing
 * and bulk-editing points. Initialize must run first; it fills the filter controls and the grid
 * from the resource layers, subscribes to their change events and applies permission and
 * column-visibility settings. Nearly every filter control funnels into UpdateCollectionPointList,
 * which turns the current control state into a list of CollectionPointFilter objects, runs them
 * through CollectionPointFilterController and rebinds the grid while keeping the selection. Layer
 * and settings handlers marshal through Dispatcher.Invoke, so they work whichever thread raises
 * the event. The remaining menu handlers apply one-off data corrections, mostly matching
 * spreadsheet rows against points by address, id or position and changing the matches in memory
 * without saving them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using zalnetec.awm.ArcGis;
using zalnetec.awm.Configuration;
using zalnetec.awm.Database;
using zalnetec.awm.Geographic;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Visuals;
using zalnetec.awm.Visuals.Converters;
using zalnetec.awm.Waste.CollectionPoints.Filter;
using zalnetec.awm.Waste.CollectionPoints.Hacks;
using zalnetec.awm.Waste.CollectionPoints.Serialization;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.CollectionVats.Serialization;
using zalnetec.awm.Waste.Management;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Serialization;
using Zalnetec.Library.Visuals;
using log4net;
using Microsoft.Win32;
using Zennetia.SyraLor;
using static zalnetec.awm.Geographic.Addresses.AddressHelper;


namespace zalnetec.awm.Waste.CollectionPoints
{
    public partial class CollectionPointManagementXUI : UserControl
    {
        /// <summary>
        /// Coalesces rapid typing in the special-filter text boxes: txtFilter_TextChanged hands
        /// each refresh to this dispatcher, which was created with the delay value 500, so typing a
        /// word triggers one list rebuild instead of one per keystroke.
        /// </summary>
        private readonly DebounceDispatcher debounceDispatcher = new DebounceDispatcher("CollectionPointManagementXUI", 500);

        public CollectionPointManagementXUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Map host handed in by Initialize; the geocoding and import windows receive it, so those
        /// buttons rely on Initialize having run.
        /// </summary>
        private IMapHost mapHost;

        /// <summary>
        /// Wires the control to the shared resources and must be called once before use.
        /// Editor-column and filter sources are set before the grid's own source, layer events are
        /// subscribed only after the initial lists exist, and UpdateColumnVisibility runs before
        /// its settings events are hooked so the first state is applied at once. A second call
        /// would subscribe every handler again, and each change would then be handled twice.
        /// </summary>
        public void Initialize(IMapHost mapHost)
        {
            this.mapHost = mapHost;

            // Feeds the editable grid columns: side values come from the CollectionSide enum,
            // types and services from their layers; the service column uses GetAllWithEmpty,
            // unlike the type column.
            columnSide.ItemsSource = EnumExtensions.GetValues<CollectionSide>();
            columnType.ItemsSource = Impl.Instance.Resources.GetAll<CollectionPointType>();
            columnService.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<CollectionService>();

            // Single-choice combo filters use GetAllWithEmpty while the multi-check lists use
            // GetAll; whether a combo filter applies is decided by its separate enabling checkbox,
            // not by the entry chosen.
            cmbServiceFilter.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<CollectionService>();
            cmbTariffFilter.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<zalnetec.awm.Waste.Management.CollectionTariff>();
            listFractionFilter.ItemsSource = Impl.Instance.Resources.GetAll<Fraction>();
            listTypeFilter.ItemsSource = Impl.Instance.Resources.GetAll<CollectionPointType>();
            listRegionFilter.ItemsSource = Impl.Instance.Resources.GetAll<GeographicRegion>();
            // Only tours that are neither archived nor deleted are offered as tour filters;
            // Tours_ItemsChanged reapplies the same predicate when tours change.
            cmbTourFilter.ItemsSource =
                Impl.Instance.Resources.GetAllWithEmpty<Tour>(t => !t.IsArchived && !t.IsDeleted);
            cmbBinTypeFilter.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<zalnetec.awm.Waste.Management.BinType>();

            // The embedded detail editor is initialized here and dated to the current moment;
            // buttonNew_MouseDown sets up its own separate editor in the same way.
            collectionPointUI.Initialize();
            collectionPointUI.EffectiveDate = DateTime.Now;

            // Starts with the unfiltered list; filters take effect only once a filter control
            // changes or the collection-point layer raises ItemsChanged.
            listCollectionPoints.ItemsSource = Impl.Instance.Resources.GetAll<CollectionPoint>();


            // Update bei Änderungen in der DB abonnieren
            Impl.Instance.Resources.GetILayer<Fraction>().ItemsChanged += FractionLayer_ItemsChanged;
            Impl.Instance.Resources.GetILayer<GeographicRegion>().ItemsChanged += GeographicRegionLayer_ItemsChanged;
            // A change in the collection-point layer rebuilds the filtered grid, so added or
            // deleted points appear without a manual refresh.
            Impl.Instance.Resources.GetILayer<CollectionPoint>().ItemsChanged += CollectionPointLayer_ItemsChanged;
            Impl.Instance.Resources.GetILayer<CollectionPointType>().ItemsChanged +=
                CollectionPointTypeLayer_ItemsChanged;
            Impl.Instance.Resources.GetILayer<zalnetec.awm.Waste.Management.CollectionTariff>().ItemsChanged +=
                CollectionTariff_ItemsChanged;
            Impl.Instance.Resources.GetILayer<CollectionService>().ItemsChanged += CollectionService_ItemsChanged;
            Impl.Instance.Resources.GetILayer<Tour>().ItemsChanged += Tours_ItemsChanged;
            Impl.Instance.Resources.GetILayer<zalnetec.awm.Waste.Management.BinType>().ItemsChanged += BinTypes_ItemsChanged;

            // Property edits in these lookup layers leave their item sets unchanged, so the
            // handlers only redraw the affected filter control and grid rows instead of replacing
            // sources.
            Impl.Instance.Resources.GetILayer<CollectionService>().ItemPropertyChanged +=
                CollectionService_ItemPropertyChanged;
            Impl.Instance.Resources.GetILayer<zalnetec.awm.Waste.Management.CollectionTariff>().ItemPropertyChanged +=
                CollectionTariff_ItemPropertyChanged;
            Impl.Instance.Resources.GetILayer<CollectionPointType>().ItemPropertyChanged +=
                CollectionPointType_ItemPropertyChanged;
            Impl.Instance.Resources.GetILayer<zalnetec.awm.Waste.Management.BinType>().ItemPropertyChanged += BinType_ItemPropertyChanged;

            var specialFunctionsMenu = this.Resources[("SpecialFunctionsMenu")];
            var importMenu = this.Resources[("CollectionPointImportMenu")];

            // Each toolbar button is shown only when the current user holds the matching right;
            // saving requires both the collection-point change right and the bins change right.
            UacVisualHelper.SetVisibility(buttonNew, Impl.Instance.IsUacAllowed("CollectionPoints.Create"));
            UacVisualHelper.SetVisibility(buttonSaveCollectionPoint,
                Impl.Instance.IsUacAllowed("CollectionPoints.Change") && Impl.Instance.IsUacAllowed("bins.Change"));
            UacVisualHelper.SetVisibility(buttonDeleteCollectionPoint,
                Impl.Instance.IsUacAllowed("CollectionPoints.Delete"));
            UacVisualHelper.SetVisibility(buttonGeocodingMenu, Impl.Instance.IsUacAllowed("CollectionPoints.Geocoding"));
            UacVisualHelper.SetVisibility(buttonSetProperty, Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
            UacVisualHelper.SetVisibility(buttonImport, Impl.Instance.IsUacAllowed("CollectionPoints.Import"));
            UacVisualHelper.SetVisibility(buttonExport, Impl.Instance.IsUacAllowed("CollectionPoints.Export"));
            UacVisualHelper.SetVisibility(buttonSpecialFunctions,
                Impl.Instance.IsUacAllowed("CollectionPoints.SpecialFunctions"));
            UacVisualHelper.SetVisibility(buttonTourSequences, Impl.Instance.IsUacAllowed("toursequences.access"));

            // Requests from the detail editor to jump to a bin are relayed outward through this
            // control's own JumpToVatRequested event.
            collectionPointUI.JumpToVatRequested += collectionPointUI_JumpToVatRequested;

            // Column visibility reads two settings objects, the list view and the sidebar view, so
            // a change on either one re-runs UpdateColumnVisibility.
            UpdateColumnVisibility();
            PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.PropertyChanged += ColumnVisibility_PropertyChanged;
            PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.PropertyChanged += ColumnVisibility_PropertyChanged;

            // ApplyUac comes last because it walks the grid columns and the detail editor, both of
            // which are set up above.
            ApplyUac();
        }


        /// <summary>
        /// Applies the change right to the parts that button visibility does not cover: without it
        /// the row context menu is hidden and every grid column becomes read-only, and the detail
        /// editor then applies its own rules.
        /// </summary>
        private void ApplyUac()
        {
            UacVisualHelper.SetVisibility(this.Resources["CollectionPointContextMenu"] as ContextMenu,
                Impl.Instance.IsUacAllowed("CollectionPoints.Change"));

            foreach (Microsoft.Windows.Controls.DataGridColumn column in listCollectionPoints.Columns)
                UacVisualHelper.SetReadOnly(column, !(Impl.Instance.IsUacAllowed("CollectionPoints.Change")));

            collectionPointUI.ApplyUac();
        }

        /// <summary>
        /// Set by UpdateCollectionPointList to whether at least one filter was built on the last
        /// rebuild; it is reset to false at the start of each rebuild.
        /// </summary>
        public Boolean AreAnyFiltersActive { get; set; }

        /// <summary>
        /// Type edits leave the set of types unchanged, so the type filter and grid rows are only
        /// redrawn; Dispatcher.Invoke moves the work onto the control's thread and blocks the
        /// raising thread until it is done.
        /// </summary>
        private void CollectionPointType_ItemPropertyChanged(Zalnetec.Library.Data.Layers.LayerObject o, string propertyName)
        {
            // Is called when any type-color changes
            this.Dispatcher.Invoke(() =>
            {
                listTypeFilter.Refresh();
                listCollectionPoints.Items.Refresh();
            });
        }

        /// <summary>
        /// Tariff property edits redraw the tariff filter and grid rows without rebuilding the list
        /// or touching the tariff selection.
        /// </summary>
        private void CollectionTariff_ItemPropertyChanged(Zalnetec.Library.Data.Layers.LayerObject o, string propertyName)
        {
            this.Dispatcher.Invoke(() =>
            {
                cmbTariffFilter.Refresh();
                listCollectionPoints.Items.Refresh();
            });
        }

        /// <summary>
        /// Mirrors the tariff handler for services: the service combo box and grid rows are redrawn
        /// in place.
        /// </summary>
        private void CollectionService_ItemPropertyChanged(Zalnetec.Library.Data.Layers.LayerObject o, string propertyName)
        {
            this.Dispatcher.Invoke(() =>
            {
                cmbServiceFilter.Refresh();
                listCollectionPoints.Items.Refresh();
            });
        }

        /// <summary>
        /// Bin-type edits only redraw the bin-type filter combo box; unlike the other property
        /// handlers, the grid rows are not refreshed.
        /// </summary>
        private void BinType_ItemPropertyChanged(Zalnetec.Library.Data.Layers.LayerObject o, string propertyName)
        {
            this.Dispatcher.Invoke(() =>
            {
                cmbBinTypeFilter.Refresh();
            });
        }

        /// <summary>
        /// A changed tour set rebuilds the tour filter source with the same non-archived,
        /// non-deleted predicate that Initialize uses.
        /// </summary>
        private void Tours_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
        {
            this.Dispatcher.Invoke(() =>
            {
                cmbTourFilter.ItemsSource =
                    Impl.Instance.Resources.GetAllWithEmpty<Tour>(t => !t.IsArchived && !t.IsDeleted);
            });
        }

        /// <summary>
        /// Replaces the tariff filter source with a fresh GetAllWithEmpty list whenever tariffs are
        /// added or removed.
        /// </summary>
        private void CollectionTariff_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
        {
            this.Dispatcher.Invoke(() => { cmbTariffFilter.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<zalnetec.awm.Waste.Management.CollectionTariff>(); });
        }

        private void BinTypes_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
        {
            this.Dispatcher.Invoke(() => { cmbBinTypeFilter.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<zalnetec.awm.Waste.Management.BinType>(); });
        }

        /// <summary>
        /// Services feed both the editable grid column and the filter combo box, so both sources
        /// are replaced together.
        /// </summary>
        private void CollectionService_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
        {
            this.Dispatcher.Invoke(() =>
            {
                columnService.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<CollectionService>();

                cmbServiceFilter.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<CollectionService>();
            });
        }

        /// <summary>
        /// Types likewise feed both the check-list filter and the grid column, and both are
        /// reloaded from the layer.
        /// </summary>
        private void CollectionPointTypeLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
        {
            this.Dispatcher.Invoke(() =>
            {
                listTypeFilter.ItemsSource = Impl.Instance.Resources.GetAll<CollectionPointType>();
                columnType.ItemsSource = Impl.Instance.Resources.GetAll<CollectionPointType>();
            });
        }


        /// <summary>
        /// Settings may change on any thread, so the column update is marshalled onto the control's
        /// thread.
        /// </summary>
        private void ColumnVisibility_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Dispatcher.Invoke(() => { UpdateColumnVisibility(); });
        }

        /// <summary>
        /// Maps each list-view setting onto one grid column; UacVisualHelper.SetVisibility serves
        /// here for user settings, not only for rights.
        /// </summary>
        private void UpdateColumnVisibility()
        {
            UacVisualHelper.SetVisibility(columnId, PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowId);
            UacVisualHelper.SetVisibility(columnName,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowName);
            UacVisualHelper.SetVisibility(columnStreet,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowStreet);
            UacVisualHelper.SetVisibility(columnHousenumber,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowHousenumber);
            UacVisualHelper.SetVisibility(columnZipcode,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowZipcode);
            UacVisualHelper.SetVisibility(columnCity,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowCity);
            UacVisualHelper.SetVisibility(columnDistrict,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowDistrict);
            UacVisualHelper.SetVisibility(columnVatCount,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowVatCount);
            UacVisualHelper.SetVisibility(columnType,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowType);
            UacVisualHelper.SetVisibility(columnSide,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowSide);
            UacVisualHelper.SetVisibility(columnIsBagCollection,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowIsBagCollection);
            UacVisualHelper.SetVisibility(columnGroup,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowGroup);
            UacVisualHelper.SetVisibility(columnOwner,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowOwner);
            UacVisualHelper.SetVisibility(columnInhabitants,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowInhabitants);
            // The three weight columns share the single ShowWasteAmounts switch.
            UacVisualHelper.SetVisibility(columnWeight1,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowWasteAmounts);
            UacVisualHelper.SetVisibility(columnWeight2,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowWasteAmounts);
            UacVisualHelper.SetVisibility(columnWeight3,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowWasteAmounts);
            // Latitude and longitude share ShowPositions, so they always appear or disappear
            // together.
            UacVisualHelper.SetVisibility(columnLat,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowPositions);
            UacVisualHelper.SetVisibility(columnLon,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowPositions);
            UacVisualHelper.SetVisibility(columnTours,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowTours);
            UacVisualHelper.SetVisibility(columnComment,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowComment);
            UacVisualHelper.SetVisibility(columnNextCollection,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowNextCollection);
            UacVisualHelper.SetVisibility(columnTariffs,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowTariffs);
            UacVisualHelper.SetVisibility(columnService,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowService);
            UacVisualHelper.SetVisibility(columnHouseholds,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowHouseholds);
            UacVisualHelper.SetVisibility(columnExternalId,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowExternalId);
            UacVisualHelper.SetVisibility(columnZone,
                PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowZone);
            // The pickup-point description column is the only column driven by the sidebar
            // settings rather than the list-view settings.
            UacVisualHelper.SetVisibility(columnPickupPointDescription, PrisatraLibraryConfiguration.Instance.CollectionPoints.SidebarView.ShowPickupPointDescription);
        }

        /// <summary>
        /// Forwards the detail editor's jump request unchanged through this control's public event.
        /// </summary>
        private void collectionPointUI_JumpToVatRequested(object sender, CollectionVat data)
        {
            OnJumpToVatRequested(data);
        }

        public event DataEventHandler<CollectionVat> JumpToVatRequested;

        /// <summary>
        /// Raises JumpToVatRequested with this control as sender; when nobody has subscribed, the
        /// request is dropped.
        /// </summary>
        protected void OnJumpToVatRequested(CollectionVat vat)
        {
            if (JumpToVatRequested != null)
            {
                JumpToVatRequested(this, vat);
            }
        }

        /// <summary>
        /// Brings a point into view from outside: the free-text search is cleared and the list
        /// rebuilt before selecting, while all other filters stay active. For a null point the
        /// selection is simply cleared and ScrollIntoView is skipped.
        /// </summary>
        public void JumpToPoint(CollectionPoint point)
        {
            searchText.Text = "";
            UpdateCollectionPointList();
            listCollectionPoints.SelectedItem = point;
            if (point != null)
                listCollectionPoints.ScrollIntoView(point);
        }

        /// <summary>
        /// Keeps the user's fraction choices across a layer reload: the checked fractions are
        /// captured, the source is replaced with sender.All(true), and the previously checked
        /// fractions are checked again.
        /// </summary>
        private void FractionLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
        {
            this.Dispatcher.Invoke(() =>
            {
                var selectedFractions = listFractionFilter.GetCheckedItems<Fraction>();
                listFractionFilter.ItemsSource = sender.All(true);
                listFractionFilter.SetItemsChecked(selectedFractions, true);
            });
        }

        /// <summary>
        /// Regions are reloaded without the capture-and-recheck step the fraction filter uses.
        /// </summary>
        private void GeographicRegionLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
        {
            this.Dispatcher.Invoke(() => { listRegionFilter.ItemsSource = Impl.Instance.Resources.GetAll<GeographicRegion>(); });
        }

        /// <summary>
        /// No Dispatcher call is needed here because UpdateCollectionPointList marshals onto the UI
        /// thread itself.
        /// </summary>
        private void CollectionPointLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
        {
            UpdateCollectionPointList();
        }

        /// <summary>
        /// Forces a reload of fractions, collection points and regions by calling the layer
        /// handlers directly, as if each layer had raised ItemsChanged.
        /// </summary>
        public void Update()
        {
            this.FractionLayer_ItemsChanged(Impl.Instance.Resources.GetILayer<Fraction>());
            this.CollectionPointLayer_ItemsChanged(Impl.Instance.Resources.GetILayer<CollectionPoint>());
            this.GeographicRegionLayer_ItemsChanged(Impl.Instance.Resources.GetILayer<GeographicRegion>());
        }

        /// <summary>
        /// Shows the grid's current item in the detail editor; with several rows selected only
        /// SelectedItem is shown, and an empty selection passes null.
        /// </summary>
        private void listCollectionPoints_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                collectionPointUI.SelectedObject = listCollectionPoints.SelectedItem as CollectionPoint;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Creates a point in a modal editor instead of inline: the grid selection is cleared, a
        /// fresh editor receives a helper-created point with a default name, and after the dialog
        /// closes the new point is selected in the grid. The point reaches the resources only
        /// through the box's save callback.
        /// </summary>
        private void buttonNew_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                listCollectionPoints.SelectedItem = null;
                CollectionPointXUI cpUI = new CollectionPointXUI();
                cpUI.EffectiveDate = DateTime.Now;
                cpUI.SelectedObject = CollectionPointHelper.Create();
                cpUI.SelectedObject.Name = "Neue Sammelstelle";
                cpUI.SelectAddressTab();
                cpUI.Initialize();

                // Try to use current filter
                CollectionPointType type = listTypeFilter.GetCheckedItems<CollectionPointType>().FirstOrDefault();
                string group = txtGroupFilter.Text;
                string owner = txtOwnerFilter.Text;
                var tour = cmbTourFilter.SelectedItem as Tour;
                // Only the first checked type is taken when several are checked. The question
                // appears if type, group text, owner text or tour is set; answering Yes copies
                // type, group and owner as they stand, so an unset one writes null or empty text,
                // while the tour is added only when one is chosen and the editor's tour sequences
                // are then updated.
                if (type != null || !String.IsNullOrEmpty(group) || !String.IsNullOrEmpty(owner) || tour != null)
                {
                    if (MessageBox.Show("Wollen Sie die aktuellen Filter (ggf. Typ, Gruppe, Besitzer, Tour) als Werte für die neue Sammelstelle übernehmen?", "Filter übernehmen", MessageBoxButton.YesNo) ==
                        MessageBoxResult.Yes)
                    {
                        cpUI.SelectedObject.Type = type;
                        cpUI.SelectedObject.Group = group;
                        cpUI.SelectedObject.OwnerName = owner;
                        if (tour != null)
                        {
                            cpUI.SelectedObject.AddTour(tour);
                            cpUI.UpdateToursequences();
                        }
                    }
                }
                // CloseOnSave is set on the box; the save callback returns true after
                // Resources.Save succeeds and false after showing the error, reporting the outcome
                // to the box.
                ContentBoxXUI box = new ContentBoxXUI("Neue Sammelstelle anlegen", cpUI, true)
                {
                    Width = 500,
                    Height = 660,
                    CloseOnSave = true
                };
                box.ButtonSaveClicked += () =>
                {
                    try
                    {
                        Impl.Instance.Resources.Save(cpUI.SelectedObject);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ExceptionXUI.Show("Fehler beim Speichern der neuen Sammelstelle", ex);
                        return false;
                    }
                };
                // The editor is disposed when the box closes, whatever the outcome of the dialog.
                box.Closed += (object sender1, EventArgs args1) => { cpUI.Dispose(); };
                box.ShowDialog();
                // Runs after ShowDialog returns; selecting the point has effect only if it is in
                // the grid's current list, which depends on the layer refresh and the active
                // filters.
                listCollectionPoints.SelectedItem = cpUI.SelectedObject;
                listCollectionPoints.ScrollIntoView(cpUI.SelectedObject);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen einer neuen Sammelstelle", ex);
            }
        }

        /// <summary>
        /// Persists every collection point in the resources, not only the selected or visible ones;
        /// failures go to the error dialog.
        /// </summary>
        private void buttonSaveCollectionPoint_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Impl.Instance.Resources.SaveAll<CollectionPoint>();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Sammelstellen", ex);
            }
        }


        private void buttonDeleteCollectionPoint_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The selection is copied before the confirmation so the list passed to
                // CollectionPointHelper.Delete is fixed at click time; the prompt warns that the
                // points' bins are deleted along with them.
                List<CollectionPoint> colPoints = listCollectionPoints.SelectedItems.Cast<CollectionPoint>().ToList();
                if (
                    MessageBox.Show(
                        "Sind Sie sicher, dass Sie die ausgewählten Sammelstellen löschen möchten?" + Environment.NewLine + "Alle Behälter auf dieser Sammelstelle werden automatisch gelöscht.",
                        "Sammelstellen löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                    MessageBoxResult.Yes)
                {
                    CollectionPointHelper.Delete(colPoints);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen der Sammelstellen", ex);
            }
        }

        /// <summary>
        /// Rebuilds the list from the current filters; errors are shown in a dialog rather than
        /// thrown because this runs from a UI event.
        /// </summary>
        private void searchBox_SearchStart()
        {
            try
            {
                UpdateCollectionPointList();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Suchen der Sammelstellen", ex);
            }
        }

        /// <summary>
        /// Opens the property-setting context menu attached to the button.
        /// </summary>
        private void buttonSetProperty_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Toggle
                buttonSetProperty.ContextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Copies the grid selection into a new list; each selected item is cast to
        /// CollectionPoint, so a row of any other type would throw here.
        /// </summary>
        private List<CollectionPoint> GetSelectedCollectionPoints()
        {
            List<CollectionPoint> points = new List<CollectionPoint>();
            foreach (CollectionPoint point in listCollectionPoints.SelectedItems)
            {
                points.Add(point);
            }
            return points;
        }

        /// <summary>
        /// Summarises the list in a message box: the point and bin counts come from the displayed
        /// Items, while the inhabitants sum is taken from ItemsSource. For example, 3 listed points
        /// with 2, 0 and 5 bins and 4, 0 and 10 inhabitants report 3, 7 and 14.
        /// </summary>
        private void labelCollectionPoints_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                StringBuilder text = new StringBuilder();
                text.AppendFormat("{0} Sammelstellen\r\n", listCollectionPoints.Items.Count);
                text.AppendFormat("{0} Behälter\r\n", listCollectionPoints.Items.Cast<CollectionPoint>().Sum((cp) => cp.Vats.Count));
                text.AppendFormat("{0} Einwohner", (listCollectionPoints.ItemsSource as IEnumerable<CollectionPoint>).Sum(p => p.Inhabitants));
                MessageBox.Show(text.ToString(), "Auswahlübersicht", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen der Auswahlübersicht", ex);
            }
        }

        /// <summary>
        /// Opens the geocoding window non-modally for the selected points, using the map host from
        /// Initialize.
        /// </summary>
        private void buttonGeocodingMenu_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CollectionPointGeocodingXUI geocodingUI = new CollectionPointGeocodingXUI(mapHost, listCollectionPoints.SelectedItems.Cast<CollectionPoint>().ToList());
            geocodingUI.Show();
        }

        /// <summary>
        /// Any general filter checkbox triggers an immediate rebuild.
        /// </summary>
        private void FilterCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            this.UpdateCollectionPointList();
        }

        /// <summary>
        /// Central refresh: reads every filter control, turns each active one into a
        /// CollectionPointFilter, runs them over all collection points and rebinds the grid. All
        /// work happens synchronously inside Dispatcher.Invoke, which lets layer and settings
        /// events call it from any thread; the returned task is already completed, so awaiting it
        /// adds nothing.
        /// </summary>
        private Task UpdateCollectionPointList()
        {
            this.Dispatcher.Invoke(() =>
            {
                AreAnyFiltersActive = false;
                // The previous selection is kept in a local before ItemsSource is detached, so it
                // can be restored after rebinding.
                CollectionPoint selectedPoint = listCollectionPoints.SelectedItem as CollectionPoint;
                listCollectionPoints.ItemsSource = null;
                List<CollectionPoint> filteredCollectionPoints = new List<CollectionPoint>();
                List<Fraction> fractionFilterList;
                bool filterByFraction;
                List<GeographicRegion> regionFilterList;
                bool filterByRegion;
                List<CollectionPointType> typeFilterList;
                bool filterByType;
                string searchString;
                bool filterBySearchString;
                string city;
                bool filterByCity;
                string district;
                bool filterByDistrict;
                string housenumber;
                bool filterByHousenmuber;
                string street;
                bool filterByStreet;
                string group;
                bool filterByGroup;
                bool isGroup;

                string owner;
                bool filterByOwner;
                bool isOwner;

                string zone;
                bool filterByZone;
                bool isZone;

                Tour tour;
                bool filterByTour;
                bool isTour;

                zalnetec.awm.Waste.Management.CollectionTariff selectedTariff;
                bool filterByTariff;
                bool isTariff;

                CollectionService selectedService = null;
                bool filterByService;
                bool isService;

                List<DayOfWeek> selectedWeekdays;
                bool filterByWeekday;
                bool isExact;

                // This filter has no extra flag: a checked box adds the not-geocoded filter, while
                // a null or unchecked box does not.
                bool filterByNotGeocoded = cbOnlyNotGeocoded.IsChecked ?? false;

                bool filterByBinGroup;
                bool isBinGroup;
                string binGroup;

                bool filterByBintype;
                bool isBintype;
                zalnetec.awm.Waste.Management.BinType binType;

                // ********************   ALLGEMEINE FILTER
                fractionFilterList = listFractionFilter.GetCheckedItems<Fraction>();
                // The check-list filters are active whenever at least one item is checked; an
                // empty check list means no restriction.
                filterByFraction = fractionFilterList.Count > 0;
                regionFilterList = listRegionFilter.GetCheckedItems<GeographicRegion>();
                filterByRegion = regionFilterList.Count > 0;
                typeFilterList = listTypeFilter.GetCheckedItems<CollectionPointType>();
                filterByType = typeFilterList.Count > 0;
                searchString = searchText.Text;
                // Free text, city and district count as set only when they contain non-whitespace
                // characters, whereas street and house number below are active for any non-empty
                // text, spaces included.
                filterBySearchString = !String.IsNullOrWhiteSpace(searchString);
                city = searchCity.Text;
                filterByCity = !String.IsNullOrWhiteSpace(city);
                district = searchDistrict.Text;
                filterByDistrict = !String.IsNullOrWhiteSpace(district);
                street = searchStreet.Text;
                filterByStreet = !String.IsNullOrEmpty(street);
                housenumber = searchHousenumber.Text;
                filterByHousenmuber = !String.IsNullOrEmpty(housenumber);

                // ********************   SPEZIAL FILTER
                group = txtGroupFilter.Text;
                filterByGroup = cbGroupFilter.IsChecked.GetValueOrDefault();
                // Each special filter pairs an enabling checkbox with a cbIs box. The flag passed
                // on is true only when the cbIs box is explicitly unchecked; an indeterminate
                // (null) cbIs box yields false just as a checked one does.
                isGroup = cbIsGroup.IsChecked == false;

                owner = txtOwnerFilter.Text;
                filterByOwner = cbOwnerFilter.IsChecked.GetValueOrDefault();
                isOwner = cbIsOwner.IsChecked == false;

                zone = txtZoneFilter.Text;
                filterByZone = cbZoneFilter.IsChecked.GetValueOrDefault();
                isZone = cbIsZone.IsChecked == false;

                tour = cmbTourFilter.SelectedItem as Tour;
                filterByTour = cbTourFilter.IsChecked.GetValueOrDefault();
                isTour = cbIsTour.IsChecked == false;

                selectedTariff = cmbTariffFilter.SelectedItem as zalnetec.awm.Waste.Management.CollectionTariff;
                filterByTariff = cbTariffFilter.IsChecked.GetValueOrDefault();
                isTariff = cbIsTariff.IsChecked == false;

                // selectedService stays null when no entry is selected or the entry is not a
                // CollectionService; the service filter is still added with null whenever its box
                // is checked.
                if (cmbServiceFilter.SelectedItem != null)
                    selectedService = cmbServiceFilter.SelectedItem as CollectionService;
                filterByService = cbServiceFilter.IsChecked.GetValueOrDefault();
                isService = cbIsService.IsChecked == false;

                // Only Monday to Saturday have checkboxes, so the weekday list never contains
                // Sunday; the filter becomes active once any day is ticked, and isExact is handed
                // to GetWeekdayFilter unchanged.
                selectedWeekdays = new List<DayOfWeek>();
                if (cbFilterMonday.IsChecked == true)
                    selectedWeekdays.Add(DayOfWeek.Monday);
                if (cbFilterTuesday.IsChecked == true)
                    selectedWeekdays.Add(DayOfWeek.Tuesday);
                if (cbFilterWednesday.IsChecked == true)
                    selectedWeekdays.Add(DayOfWeek.Wednesday);
                if (cbFilterThursday.IsChecked == true)
                    selectedWeekdays.Add(DayOfWeek.Thursday);
                if (cbFilterFriday.IsChecked == true)
                    selectedWeekdays.Add(DayOfWeek.Friday);
                if (cbFilterSaturday.IsChecked == true)
                    selectedWeekdays.Add(DayOfWeek.Saturday);

                filterByWeekday = selectedWeekdays.Count > 0;
                isExact = cbIsExactWeekdayFilter.IsChecked ?? false;

                filterByBinGroup = cbBinGroupFilter.IsChecked ?? false;
                // For bin group and bin type the flag is computed differently: it is true when the
                // cbIs box is unchecked or indeterminate, and false only when it is checked.
                isBinGroup = !(cbIsBinGroup.IsChecked ?? false);
                binGroup = txtBinGroupFilter.Text;

                filterByBintype = cbBinTypeFilter.IsChecked ?? false;
                isBintype = !(cbIsBinType.IsChecked ?? false);
                binType = cmbBinTypeFilter.SelectedItem as zalnetec.awm.Waste.Management.BinType;

                // ********************   FILTERING
                var cps = Impl.Instance.Resources.GetAll<CollectionPoint>();
                var w = Stopwatch.StartNew();
                var filter = new List<CollectionPointFilter>();
        
                if (filterByFraction)
                    filter.Add(CollectionPointFilter.GetFractionFilter(fractionFilterList));
                if (filterByType)
                    filter.Add(CollectionPointFilter.GetTypeFilter(typeFilterList));
                if (filterBySearchString)
                    filter.Add(CollectionPointFilter.GetTextFilter(searchString));

                if (filterByCity)
                    filter.Add(CollectionPointFilter.GetCityFilter(city));
                if (filterByDistrict)
                    filter.Add(CollectionPointFilter.GetDistrictFilter(district));
                if (filterByStreet)
                    filter.Add(CollectionPointFilter.GetStreetFilter(street));
                if (filterByHousenmuber)
                    filter.Add(CollectionPointFilter.GetHousenumberFilter(housenumber));
                // The region filter reads cbRegionFilterInverted directly instead of a precomputed
                // flag, with a null state read as false.
                if (filterByRegion)
                    filter.Add(CollectionPointFilter.GetRegionFilter(regionFilterList, cbRegionFilterInverted.IsChecked.GetValueOrDefault()));

                if (filterByGroup)
                    filter.Add(CollectionPointFilter.GetGroupFilter(@group, isGroup));
                if (filterByOwner)
                    filter.Add(CollectionPointFilter.GetOwnerFilter(owner, isOwner));
                if (filterByTour)
                    filter.Add(CollectionPointFilter.GetTourFilter(tour, isTour));
                if (filterByWeekday)
                    filter.Add(CollectionPointFilter.GetWeekdayFilter(selectedWeekdays, isExact));
                if (filterByService)
                    filter.Add(CollectionPointFilter.GetServiceFilter(selectedService, isService));
                if (filterByTariff)
                    filter.Add(CollectionPointFilter.GetTariffFilter(selectedTariff, isTariff));
                if (filterByZone)
                    filter.Add(CollectionPointFilter.GetZoneFilter(zone, isZone));

                if (filterByNotGeocoded)
                    filter.Add(CollectionPointFilter.GetNotGeocodedFilter());

                if (filterByBinGroup)
                    filter.Add(CollectionPointFilter.GetBinGroupFilter(binGroup, isBinGroup));

                if (filterByBintype)
                    filter.Add(CollectionPointFilter.GetBinTypeFilter(binType, isBintype));

                // The bin-count filter is added when either bin checkbox is ticked and receives
                // both states, so ticking both passes true twice.
                if (cbNoVats.IsChecked == true || cbHasVats.IsChecked == true)
                    filter.Add(CollectionPointFilter.GetVatCountFilter(cbNoVats.IsChecked.GetValueOrDefault(), cbHasVats.IsChecked.GetValueOrDefault()));

                // AreAnyFiltersActive reflects whether any filter was built, regardless of whether
                // the filters actually excluded a point.
                AreAnyFiltersActive = filter.Count > 0;
                // With no filters the list from GetAll is bound as it is; otherwise
                // CollectionPointFilterController evaluates the filter list and its result is
                // copied into a new list.
                if (filter.Count > 0)
                {
                    var oldPercentage = 0;
                    var filterInstance = new CollectionPointFilterController();
                    // Progress updates are thinned to multiples of ten above the last shown value:
                    // reports of 7, 10, 13, 20, 20 and 30 display 10, 20 and 30 only.
                    filterInstance.ProgressChanged += (object s, int percentage) =>
                    {
                        if (percentage > oldPercentage && percentage % 10 == 0)
                        {
                            oldPercentage = percentage;
                            statusbar.DisplayProgress(percentage);
                        }
                    };
                    filteredCollectionPoints = filterInstance.GetFilteredCollectionpoints(cps, filter).ToList();
                }
                else
                    filteredCollectionPoints = cps;
                w.Stop();

                w.Start();
                // Optional sort by city, then street, then house number, the last compared with
                // NaturalSortComparer rather than plain string order; without the toggle the order
                // is whatever the filter step produced.
                if (buttonSortNaturally.IsChecked ?? false)
                {
                    filteredCollectionPoints = filteredCollectionPoints.OrderBy(i => i.Address.City).ThenBy(i => i.Address.Street).ThenBy(i => i.Address.Housenumber, new zalnetec.awm.Data.NaturalSortComparer<string>()).ToList();
                }

                w.Stop();
                // After rebinding, the old selection is restored; if the previously selected point
                // is no longer listed the selection stays empty and the first row is selected
                // instead, otherwise the old point is scrolled into view.
                listCollectionPoints.ItemsSource = filteredCollectionPoints;
                listCollectionPoints.Items.Refresh();
                listCollectionPoints.SelectedItem = selectedPoint;

                if (listCollectionPoints.SelectedItem == null)
                {
                    if (listCollectionPoints.Items.Count > 0)
                        listCollectionPoints.SelectedIndex = 0;
                }
                else if (selectedPoint != null)
                    listCollectionPoints.ScrollIntoView(selectedPoint);
            });
            return Task.CompletedTask;
        }


        /// <summary>
        /// Unchecks the region, fraction and type lists and the group filter's enabling box; text
        /// fields, weekdays, tour, tariff, service and the other special filters are left as they
        /// are.
        /// </summary>
        private void buttonClearFilter_Click(object sender, RoutedEventArgs e)
        {
            listRegionFilter.SetAllItems(false);
            cbGroupFilter.IsChecked = false;
            listFractionFilter.SetAllItems(false);
            listTypeFilter.SetAllItems(false);
        }

        /// <summary>
        /// Copies one property from a template point to every point currently bound to the grid,
        /// not just the selected rows. More than one selected row raises a UserErrorException for
        /// the caller's error dialog; with no selection, or a name that is no public
        /// CollectionPoint property, nothing is copied. Example: a template with Inhabitants 4 sets
        /// Inhabitants to 4 on all listed points.
        /// </summary>
        private void SetPropertyToAll(string propertyName)
        {
            if (listCollectionPoints.SelectedItems.Count > 1)
                throw new UserErrorException("Bitte wählen Sie nur eine Sammelstelle als Vorlage aus!");
            // Pending cell edits are committed first so a value just typed into the template row
            // is the one that gets copied.
            listCollectionPoints.CommitEdit();
            var templatePoint = (listCollectionPoints.SelectedItem as CollectionPoint);
            PropertyInfo propertyInfo = typeof(CollectionPoint).GetProperty(propertyName);
            if (templatePoint != null && propertyInfo != null)
            {
                object data = propertyInfo.GetValue(templatePoint, null);
                // The same value object is assigned to every point, so for reference-typed
                // properties all points end up holding one shared instance.
                foreach (CollectionPoint point in listCollectionPoints.ItemsSource)
                {
                    propertyInfo.SetValue(point, data, null);
                }
            }
            listCollectionPoints.Items.Refresh();
        }

        /// <summary>
        /// Duplicates the selected point through CollectionPoint's copy constructor and adds it to
        /// the resources; the copy is then selected if the resulting refresh has put it into the
        /// grid.
        /// </summary>
        private void menuItemCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listCollectionPoints.SelectedItem != null)
                {
                    CollectionPoint copiedPoint = new CollectionPoint(listCollectionPoints.SelectedItem as CollectionPoint);
                    Impl.Instance.Resources.Add(copiedPoint);
                    listCollectionPoints.SelectedItem = copiedPoint;
                    listCollectionPoints.ScrollIntoView(copiedPoint);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Kopieren der Sammelstelle", ex);
            }
        }

        /// <summary>
        /// The Set-All menu items differ only in the property name handed to SetPropertyToAll;
        /// reflection looks the name up exactly, so it must match the CollectionPoint property
        /// name.
        /// </summary>
        private void menuItemSetAllType_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetPropertyToAll("Type");
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Setzen der Eigenschaft 'Typ'", ex);
            }
        }

        private void menuItemSetAllCollectionSide_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetPropertyToAll("Side");
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Setzen der Eigenschaft 'Sammlung'", ex);
            }
        }

        private void menuItemSetAllFraction_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetPropertyToAll("Fraction");
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Setzen der Eigenschaft 'Fraktion'", ex);
            }
        }

        private void menuItemSetAllServiceTime_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetPropertyToAll("ServiceTime");
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Setzen der Eigenschaft 'Servicezeit'", ex);
            }
        }

        private void menuItemSetAllInhabitants_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetPropertyToAll("Inhabitants");
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Setzen der Eigenschaft 'Einwohner'", ex);
            }
        }

        /// <summary>
        /// The export menu is a resource of this control, so it is anchored below the export button
        /// on each click before being opened.
        /// </summary>
        private void buttonExport_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ContextMenu menu = this.Resources["CollectionPointExportMenu"] as ContextMenu;
            menu.PlacementTarget = buttonExport;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Export needs at least one selected point; the currently checked fractions are passed to
        /// the export dialog along with the selection.
        /// </summary>
        private void menuItemExportCollectionPointList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listCollectionPoints.SelectedItems.Count == 0)
                {
                    throw new UserErrorException("Sie müssen zumindest eine Sammelstelle auswählen");
                }

                CollectionPointExportXUI exportUI = new CollectionPointExportXUI(listCollectionPoints.SelectedItems.Cast<CollectionPoint>(), listFractionFilter.GetCheckedItems<Fraction>());
                exportUI.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Sammelestellen exportieren'", ex);
            }
        }

        /// <summary>
        /// Unlike the export menu, the import menu is the button's own ContextMenu, positioned the
        /// same way.
        /// </summary>
        private void buttonImport_MouseDown(object sender, MouseButtonEventArgs e)
        {
            buttonImport.ContextMenu.PlacementTarget = buttonImport;
            buttonImport.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            buttonImport.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Opens the import window non-modally, handing it the map host from Initialize.
        /// </summary>
        private void menuItemImportCollectionPointList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CollectionPointImportXUI importUI = new CollectionPointImportXUI(mapHost);
                importUI.Show();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Importieren der Sammelstellenliste", ex);
            }
        }

        private void buttonSpecialFunctions_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                buttonSpecialFunctions.ContextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Kontextmenüs für Spezialfunktionen", ex);
            }
        }

        /// <summary>
        /// Bin generation works on the selected points, copied into a list before the modal dialog
        /// opens.
        /// </summary>
        private void menuItemGenerateVats_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BinGeneratorXUI binGeneratorUI = new BinGeneratorXUI(GetSelectedCollectionPoints());
                binGeneratorUI.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Behälter generieren'", ex);
            }
        }

        /// <summary>
        /// The cbIs boxes only matter while their filter is enabled, so toggling one triggers a
        /// rebuild only then; the handlers below follow the same rule.
        /// </summary>
        private void cbIsOwner_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (cbOwnerFilter.IsChecked ?? false)
                UpdateCollectionPointList();
        }

        private void cbIsService_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (cbServiceFilter.IsChecked ?? false)
                UpdateCollectionPointList();
        }

        private void cbIsTariff_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (cbTariffFilter.IsChecked ?? false)
                UpdateCollectionPointList();
        }

        /// <summary>
        /// Enabling or disabling any special filter always rebuilds, since switching a filter off
        /// must widen the list again.
        /// </summary>
        private void cbFilter_CheckedChanged(object sender, RoutedEventArgs e)
        {
            UpdateCollectionPointList();
        }

        /// <summary>
        /// Tour and bin-type choices rebuild even when their filter box is off, unlike service and
        /// tariff below, which rebuild only while enabled.
        /// </summary>
        private void cmbTourFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateCollectionPointList();
        }

        private void cmbBinTypeFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateCollectionPointList();
        }

        private void cmbServiceFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbServiceFilter.IsChecked ?? false)
                UpdateCollectionPointList();
        }

        private void cmbTariffFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTariffFilter.IsChecked ?? false)
                UpdateCollectionPointList();
        }

        /// <summary>
        /// Shared by the special-filter inputs: the sender's filter must be enabled before a
        /// debounced rebuild is queued. The tariff combo box is among the accepted senders as well.
        /// </summary>
        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((sender == txtGroupFilter && cbGroupFilter.IsChecked.GetValueOrDefault()) ||
                (sender == txtOwnerFilter && cbOwnerFilter.IsChecked.GetValueOrDefault()) ||
                (sender == txtZoneFilter && cbZoneFilter.IsChecked.GetValueOrDefault()) ||
                (sender == cmbTariffFilter && cbTariffFilter.IsChecked.GetValueOrDefault()) || (sender == txtBinGroupFilter && cbBinGroupFilter.IsChecked.GetValueOrDefault()))
            {
                // The debounced work runs UpdateCollectionPointList, which dispatches itself, and
                // hands back an already completed task.
                debounceDispatcher.Debounce(() =>
                {
                    UpdateCollectionPointList();
                    return Task.FromResult(0);
                });
            }
        }

        private void cbIsGroup_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (cbGroupFilter.IsChecked ?? false)
                UpdateCollectionPointList();
        }

        private void cbIsTour_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (cbTourFilter.IsChecked ?? false)
                UpdateCollectionPointList();
        }

        /// <summary>
        /// Overwrites each selected point's name with its address text as produced by
        /// Address.ToString.
        /// </summary>
        private void menuItemGenerateNameFromAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (CollectionPoint point in listCollectionPoints.SelectedItems)
                {
                    point.Name = point.Address.ToString();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktualisieren des Namens anhand der Adressdaten", ex);
            }
        }

        /// <summary>
        /// Uses the selected points as templates and copies each template's position to every other
        /// point in the whole database whose address equals the template's or whose name equals its
        /// name. The counter counts assignments, so a point matching two templates counts twice and
        /// keeps the later template's position. Nothing is saved; the closing message asks for a
        /// manual save and also appears, with 0, when the user declines.
        /// </summary>
        private void menuItemSetCoordinatesForEqualAddresses_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int counter = 0;
                if (
                    MessageBox.Show(
                        "Die ausgewählten Sammelstellen dienen als Vorgabe. In allen übrigen Sammelstellen in der gesamten Datenbank werden gleiche Adressen bzw. Namen von Sammelstellen gesucht. Bei Übereinstimmung wird die Koordinate übertragen. Wollen Sie fortfahren?",
                        "Koordinaten übertragen", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                    MessageBoxResult.Yes)
                {
                    var allCollectionPoints = Impl.Instance.Resources.GetAll<CollectionPoint>();
                    List<CollectionPoint> master = listCollectionPoints.SelectedItems.Cast<CollectionPoint>().ToList();
                    // Templates are removed from the candidate set so one template never
                    // overwrites another.
                    allCollectionPoints = allCollectionPoints.Except(master).ToList();

                    foreach (CollectionPoint templatePoint in master)
                    {
                        // Address.Equals decides address equality, while names are compared with
                        // string.Equals, which is case-sensitive.
                        foreach (var slave in allCollectionPoints.Where(x => x.Address.Equals(templatePoint.Address) || x.Name.Equals(templatePoint.Name)))
                        {
                            slave.Position = templatePoint.Position;
                            counter++;
                        }
                        // Progress is reported per template as its index out of the template
                        // count.
                        statusbar.DisplayProgress(master.IndexOf(templatePoint), master.Count);
                    }
                }
                MessageBox.Show($"{counter} Änderungen wurden durchgeführt. Speichern Sie die Sammelstellen bitte manuell.");
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Setzen der Koordinaten für alle gleichen Adressen", ex);
            }
        }

        /// <summary>
        /// Expands a house-number range into its members. When both ends parse as positive
        /// integers, equal parity steps by 2 (2 to 10 gives 2, 4, 6, 8, 10) and mixed parity by 1
        /// (3 to 6 gives 3, 4, 5, 6). Otherwise the last character of each end is treated as a
        /// letter and the text up to the last digit is kept as prefix: 12a to 12d gives 12a, 12b,
        /// 12c, 12d. Any exception, such as an empty end, is swallowed and the list collected so
        /// far is returned.
        /// </summary>
        private List<string> GetAllHousenumbers(string from, string to)
        {
            var result = new List<string>();
            int fromNumber = 0;
            int toNumber = 0;
            try
            {
                // TryParse leaves 0 for non-numeric input such as 12a, which routes that input to
                // the letter branch.
                int.TryParse(from, out fromNumber);
                int.TryParse(to, out toNumber);

                // A reversed numeric range such as 10 to 2 passes this check but its loop never
                // runs, giving an empty list.
                if (fromNumber > 0 && toNumber > 0)
                {
                    bool isFromEven = fromNumber % 2 == 0;
                    bool isUntilEven = toNumber % 2 == 0;

                    if ((isFromEven && isUntilEven) || (!isFromEven && !isUntilEven))
                    {
                        for (int i = fromNumber; i <= toNumber; i += 2)
                        {
                            result.Add(i.ToString());
                        }
                    }
                    else
                    {
                        for (int i = fromNumber; i <= toNumber; i += 1)
                        {
                            result.Add(i.ToString());
                        }
                    }
                }
                else
                {
                    // The prefix is everything up to and including the last digit of the start
                    // value; with no digit LastIndexOfAny returns -1 and the prefix is empty.
                    char[] letters = new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9', '0' };
                    int startLetter = from.LastIndexOfAny(letters);
                    var prefix = from.Substring(0, startLetter + 1);
                    char fromLetter = from.ToCharArray()[from.Length - 1];
                    char toltter = to.ToCharArray()[to.Length - 1];
                    // Iterates over character codes from the start letter to the end letter
                    // inclusive; if the end letter's code is lower, the loop is empty.
                    for (int i = fromLetter; i <= toltter; i++)
                    {
                        result.Add(prefix + Convert.ToChar(i));
                    }
                }
            }
            catch(Exception)
            { }
            return result;
        }

        /// <summary>
        /// The exact-weekday switch rebuilds unconditionally, even when no weekday is ticked.
        /// </summary>
        private void cbIsExactWeekdayFilter_CheckedChanged(object sender, RoutedEventArgs e)
        {
            UpdateCollectionPointList();
        }

        /// <summary>
        /// Checking or unchecking an item in any of the three check-list filters rebuilds at once.
        /// </summary>
        private void listFractionFilter_ItemIsCheckedChanged(object sender, EventArgs e)
        {
            UpdateCollectionPointList();
        }

        private void listTypeFilter_ItemIsCheckedChanged(object sender, EventArgs e)
        {
            UpdateCollectionPointList();
        }

        private void listRegionFilter_ItemIsCheckedChanged(object sender, EventArgs e)
        {
            UpdateCollectionPointList();
        }

        /// <summary>
        /// Builds a spreadsheet of the selected points' bins in the fraction named Kartonagen that
        /// have no external id yet, one row per bin, and saves it as xlsx. Schedule columns come
        /// from the earliest-starting tour of that fraction linked to the point. Errors here show
        /// the raw exception text in a message box instead of the usual error dialog.
        /// </summary>
        private void menuItemHackExportZalvitroAGBehälterForSAP_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                string COLUMN_MATERIAL = "Behältertyp/Material";
                string COLUMN_NUMBER_DEPOT = "STELL Anz. Beh.";
                string COLUMN_NUMBER_SCHEDULING = "SERV Anz. Beh.";
                string COLUMN_START_DATE = "SERV Ab Datum";
                string COLUMN_INTERVAL = "SERV wöchtentl. Intervall";
                string COLUMN_INTERVAL_EXTRA = "SERV Wocheninfo";
                string COLUMN_REGULAR_MONDAY = "SERV MO";
                string COLUMN_REGULAR_TUESDAY = "SERV DI";
                string COLUMN_REGULAR_WEDNESDAY = "SERV MI";
                string COLUMN_REGULAR_THURSDAT = "SERV DO";
                string COLUMN_REGULAR_FRIDAY = "SERV FR";
                string COLUMN_HOLIDAY_MONDAY = "SERV MOKOL";
                string COLUMN_HOLIDAY_TUESDAY = "SERV DIKOL";
                string COLUMN_HOLIDAY_WEDNESDAY = "SERV MIKOL";
                string COLUMN_HOLIDAY_THURSDAY = "SERV DOKOL";
                string COLUMN_HOLIDAY_FRIDAY = "SERV FRKOL";
                string COLUMN_STREET = "Straße";
                string COLUMN_HOUSENUMBER = "HNr.";
                string COLUMN_EXTERNAL_ID = "Standplatznr. bestehend";
                string COLUMN_TARIFF = "Tarif";
                string COLUMN_SERVICE = "Service";
                string COLUMN_OWNER = "Besitzer";

                var dataTable = new DataTable();
                dataTable.Columns.Add(COLUMN_MATERIAL);
                dataTable.Columns.Add(COLUMN_NUMBER_DEPOT);
                dataTable.Columns.Add(COLUMN_NUMBER_SCHEDULING);
                dataTable.Columns.Add(COLUMN_START_DATE);
                dataTable.Columns.Add(COLUMN_INTERVAL);
                dataTable.Columns.Add(COLUMN_INTERVAL_EXTRA);
                dataTable.Columns.Add(COLUMN_REGULAR_MONDAY);
                dataTable.Columns.Add(COLUMN_REGULAR_TUESDAY);
                dataTable.Columns.Add(COLUMN_REGULAR_WEDNESDAY);
                dataTable.Columns.Add(COLUMN_REGULAR_THURSDAT);
                dataTable.Columns.Add(COLUMN_REGULAR_FRIDAY);
                dataTable.Columns.Add(COLUMN_HOLIDAY_MONDAY);
                dataTable.Columns.Add(COLUMN_HOLIDAY_TUESDAY);
                dataTable.Columns.Add(COLUMN_HOLIDAY_WEDNESDAY);
                dataTable.Columns.Add(COLUMN_HOLIDAY_THURSDAY);
                dataTable.Columns.Add(COLUMN_HOLIDAY_FRIDAY);
                dataTable.Columns.Add(COLUMN_EXTERNAL_ID);
                dataTable.Columns.Add(COLUMN_STREET);
                dataTable.Columns.Add(COLUMN_HOUSENUMBER);
                dataTable.Columns.Add(COLUMN_TARIFF);
                dataTable.Columns.Add(COLUMN_SERVICE);
                dataTable.Columns.Add(COLUMN_OWNER);

                // Tours are matched against this looked-up fraction object, whereas bins are
                // matched by their fraction's name.
                var kartonageFraction = Impl.Instance.Resources.Get<Fraction>("Kartonagen");

                foreach (CollectionPoint cp in listCollectionPoints.SelectedItems.Cast<CollectionPoint>())
                {
                    // Tours are ordered by StartDate so the first, the earliest, supplies all
                    // schedule columns.
                    var tours = cp.TourList.Where(x => x.FirstFraction == kartonageFraction).OrderBy(x => x.StartDate).ToList();
                    foreach (var vat in cp.Vats.Where(x => x.Fraction.Name == "Kartonagen" && string.IsNullOrEmpty(x.ExternalId)))
                    {
                        var row = dataTable.NewRow();
                        // The row is attached to the table before it is filled; values written
                        // afterwards still land in the table because the row object is the same.
                        dataTable.Rows.Add(row);
                        // External ids are cleaned by removing # and the fixed trailing marker; a
                        // bin without type leaves the material cell empty.
                        row[COLUMN_MATERIAL] = vat.Type?.ExternalId.Replace("#", "").Replace("@sap;", "");
                        row[COLUMN_NUMBER_DEPOT] = 1;       // Default 1, da wir keine anderen Informationen darüber besitzen
                        row[COLUMN_NUMBER_SCHEDULING] = 1;   // Default 1, da wir keine andere Infomration darüber besitzen
                        row[COLUMN_TARIFF] = vat.TariffInfo;
                        row[COLUMN_SERVICE] = vat.Service?.Name;
                        row[COLUMN_OWNER] = vat.Ownername;
                        string intervaliInformation = "";
                        // Collections per year map to a week-interval code: 52 gives 01, 26 gives
                        // 02, 13 gives 04, and any other count leaves the column empty.
                        switch (vat.CollectionsPerYear)
                        {
                            case 26:
                                intervaliInformation = "02";
                                break;
                            case 13:
                                intervaliInformation = "04";
                                break;
                            case 52:
                                intervaliInformation = "01";
                                break;
                            default:
                                break;
                        }
                        row[COLUMN_INTERVAL] = intervaliInformation;
                        // Without a tour of the fraction, start date, weekday columns, street and
                        // house number stay empty; only material, counts, tariff, service, owner,
                        // interval and external id are filled.
                        if (tours.Any())
                        {
                            var tour = tours.FirstOrDefault();
                            var startDate = tour.StartDate;
                            // Advances the tour's start date in steps of Rhythms (via ToInt) weeks
                            // until it is today or later: a start 20 days ago with a rhythm of 2
                            // moves forward 14 days twice and lands 8 days ahead.
                            while(startDate < DateTime.Today)
                            {
                                startDate = startDate.AddDays(tour.Rhythms.ToInt() * 7);
                            }
                            row[COLUMN_START_DATE] = startDate.ToString("dd.MM.yyyy");
                            // The tour name is split at '-': its third part becomes the week info
                            // and its first part, with every K removed, goes into the holiday
                            // column of the tour's weekday, so a name like K5-x-y yields y and 5.
                            // A name with fewer than three parts throws and ends the export with
                            // the exception message.
                            row[COLUMN_INTERVAL_EXTRA] = tour.Name.Split('-')[2];
                            // Weekly bins (code 01) replace the week info with W.
                            if(intervaliInformation == "01")
                            {
                                row[COLUMN_INTERVAL_EXTRA] = "W";
                            }
                            row[COLUMN_STREET] = cp.Address.Street;
                            row[COLUMN_HOUSENUMBER] = cp.Address.Housenumber;
                            // At most one of the five regular-day columns gets an X, the one
                            // matching the tour's weekday; a weekend tour marks none.
                            row[COLUMN_REGULAR_MONDAY] = tour.Weekday == DayOfWeek.Monday ? "X" : "";
                            row[COLUMN_REGULAR_TUESDAY] = tour.Weekday == DayOfWeek.Tuesday ? "X" : "";
                            row[COLUMN_REGULAR_WEDNESDAY] = tour.Weekday == DayOfWeek.Wednesday ? "X" : "";
                            row[COLUMN_REGULAR_THURSDAT] = tour.Weekday == DayOfWeek.Thursday ? "X" : "";
                            row[COLUMN_REGULAR_FRIDAY] = tour.Weekday == DayOfWeek.Friday ? "X" : "";
                            row[COLUMN_HOLIDAY_MONDAY] = tour.Weekday == DayOfWeek.Monday ? tour.Name.Split('-')[0].Replace("K", "") : "";
                            row[COLUMN_HOLIDAY_TUESDAY] = tour.Weekday == DayOfWeek.Tuesday ? tour.Name.Split('-')[0].Replace("K", "") : "";
                            row[COLUMN_HOLIDAY_WEDNESDAY] = tour.Weekday == DayOfWeek.Wednesday ? tour.Name.Split('-')[0].Replace("K", "") : "";
                            row[COLUMN_HOLIDAY_THURSDAY] = tour.Weekday == DayOfWeek.Thursday ? tour.Name.Split('-')[0].Replace("K", "") : "";
                            row[COLUMN_HOLIDAY_FRIDAY] = tour.Weekday == DayOfWeek.Friday ? tour.Name.Split('-')[0].Replace("K", "") : "";
                        }
                        // The point's external id is cleaned the same way and written whether or
                        // not a tour exists.
                        row[COLUMN_EXTERNAL_ID] = cp.ExternalId.Replace("#", "").Replace("@sap;", "");
                    }
                }


                // The target file is requested only after all rows are built; cancelling the
                // dialog discards the table.
                var serializer = new DataTableExcelSerializer();

                Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                sfd.FileName = "Export.xlsx";
                sfd.Filter = "XLSX-Datei|*.xlsx";
                if (sfd.ShowDialog() == true)
                {
                    serializer.Write(dataTable, sfd.FileName, 0, "");
                }
            }
            catch (Exception ex)
            {
                // The message box shows the full exception text, stack trace included.
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Merges collection points that share an external id ending in the fixed marker, scanning
        /// the points bound to the grid and skipping deleted ones. In each group the survivor is
        /// the point with the most bins of the Leichtverpackungen fraction; ties go to the longer
        /// LocationInformation plus PickupPointDescription, then to the most recently created. The
        /// other members hand over their bins and scenario links and are tagged by group, not
        /// deleted.
        /// </summary>
        private void buttonMergeDuplicates_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var scenarios = Impl.Instance.Resources.GetAll<Scenario>();
                Fraction lvp = Impl.Instance.Resources.Get<Fraction>("Leichtverpackungen");

                var collectionPointsBySapExternalId = new Dictionary<string, List<CollectionPoint>>();
                foreach (CollectionPoint collectionPoint in listCollectionPoints.ItemsSource)
                {
                    if (!collectionPoint.IsDeleted && !string.IsNullOrEmpty(collectionPoint.ExternalId) && collectionPoint.ExternalId.EndsWith("@sap;"))
                    {
                        if (!collectionPointsBySapExternalId.ContainsKey(collectionPoint.ExternalId))
                        {
                            collectionPointsBySapExternalId.Add(collectionPoint.ExternalId, new List<CollectionPoint>());
                        }

                        collectionPointsBySapExternalId[collectionPoint.ExternalId].Add(collectionPoint);
                    }
                }

                foreach (string sapId in collectionPointsBySapExternalId.Keys)
                {
                    if (collectionPointsBySapExternalId[sapId].Count > 1)
                    {
                        // Example: three points with 2, 4 and 4 matching bins keep only the two
                        // with 4 as survivor candidates.
                        var maxBinCount = collectionPointsBySapExternalId[sapId].Max(x => x.Vats.Count(v => v.Fraction == lvp));

                        var collectionPointsToMerge = collectionPointsBySapExternalId[sapId].Where(x => x.Vats.Count(v => v.Fraction == lvp) == maxBinCount).ToList();
                        if (collectionPointsToMerge.Count > 1)
                        {
                            // Tie-break by combined text length, longest first, then by Created,
                            // newest first.
                            collectionPointsToMerge = collectionPointsToMerge.OrderByDescending(x => x.LocationInformation.Length + x.PickupPointDescription.Length).ThenByDescending(x => x.Created).ToList();
                        }

                        CollectionPoint remainingPoint = collectionPointsToMerge.FirstOrDefault();
                        List<CollectionPoint> pointsWithSameSapId = collectionPointsBySapExternalId[sapId].ToList();
                        List<CollectionPoint> cpToRemove = new List<CollectionPoint>();
                        cpToRemove.Add(remainingPoint);

                        // Every group member except the survivor is processed.
                        foreach (CollectionPoint p in pointsWithSameSapId.Except(cpToRemove))
                        {
                            foreach (var vat in p.Vats.ToList())
                            {
                                // Each bin is moved to the survivor and the returned movement is
                                // recorded on the bin; ToList takes a snapshot so the loop does
                                // not run over a collection the move may change.
                                var movement = CollectionVatHelper.Move(vat, null, remainingPoint);
                                vat.Movements.Add(movement);
                            }

                            // For each scenario, every link GetLinks returns for the merged point
                            // is switched to the survivor, subject to the check below.
                            foreach (Scenario sc in scenarios)
                            {
                                // dont update the collection point of linked vats in scenario that contains the new point, because then the scenario will contain 2 times the collection pointand 2 times the same vat
                                if (!sc.Contains(remainingPoint))
                                {
                                    foreach (ScenarioLink vl in sc.GetLinks(p))
                                        vl.CollectionPoint = remainingPoint;
                                }
                            }

                            // The merged point stays in the data, marked with this group name,
                            // which the group filter can select.
                            p.Group = "zusammengeführte-Sammelstellen-Duplikate";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Shows only selected points that share an address with another selected point. The key
        /// joins street and house number, a comma, then zip code and city: Main St, 5, 1010, Town
        /// give Main St5,1010Town. Comparison is exact, so differences in spelling or case keep
        /// points apart.
        /// </summary>
        private void menuItemFilterDuplicateAddressCollectionPoints_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<CollectionPoint> selectedCollectionPoints = listCollectionPoints.SelectedItems.Cast<CollectionPoint>().ToList();
                Dictionary<string, List<CollectionPoint>> collectionPointsByAddress = new Dictionary<string, List<CollectionPoint>>();
                foreach (CollectionPoint collectionPoint in selectedCollectionPoints)
                {
                    string key = string.Format("{0}{1},{2}{3}", collectionPoint.Address.Street, collectionPoint.Address.Housenumber, collectionPoint.Address.Zipcode, collectionPoint.Address.City);
                    if (!collectionPointsByAddress.ContainsKey(key))
                    {
                        collectionPointsByAddress.Add(key, new List<CollectionPoint>());
                    }

                    collectionPointsByAddress[key].Add(collectionPoint);
                }

                List<CollectionPoint> collectionPointsToShow = new List<CollectionPoint>();
                foreach (string keyAddress in collectionPointsByAddress.Keys)
                {
                    if (collectionPointsByAddress[keyAddress].Count >= 2)
                    {
                        collectionPointsToShow.AddRange(collectionPointsByAddress[keyAddress]);
                    }
                }

                // Binding ItemsSource directly bypasses the filter pipeline; the next
                // UpdateCollectionPointList restores the normal filtered list.
                listCollectionPoints.ItemsSource = collectionPointsToShow;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Filtern", ex);
            }
        }

        /// <summary>
        /// The bin-changes export needs at least one selected point; the selection is handed to the
        /// dialog as a list.
        /// </summary>
        private void menuItemExportCollectionVatChanges_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listCollectionPoints.SelectedItems.Count == 0)
                {
                    throw new UserErrorException("Sie müssen zumindest eine Sammelstelle auswählen");
                }
                CollectionVatChangesExportXUI ui = new CollectionVatChangesExportXUI();
                ui.Initialize(listCollectionPoints.SelectedItems.Cast<CollectionPoint>().ToList());
                ui.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Neuaufstellungen exportieren'", ex);
            }
        }

        /// <summary>
        /// Merges all selected points into the first one in selection order without any matching
        /// check; with fewer than two selected points nothing happens after the confirmation.
        /// </summary>
        private void menuItemMergeSelectedCollectionPoints_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show("Die Sammelstellen werden ohne weitere Überprüfung von Übereinstimmung vereint - Fortfahren?", "Fortfahren", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                var selectedPoints = listCollectionPoints.SelectedItems.Cast<CollectionPoint>().ToList();
                if (selectedPoints.Count >= 2)
                {
                    var dict = new Dictionary<CollectionPoint, List<CollectionPoint>>();
                    // Example: with A, B and C selected, the map sends B and C into A.
                    dict.Add(selectedPoints.First(), selectedPoints.GetRange(1, selectedPoints.Count - 1));

                    CollectionPointModelTransformation td = new CollectionPointModelTransformation(Impl.Instance.Resources);
                    // Merge returns the points that were merged away; they are deleted only if the
                    // user agrees, here through Resources.Delete.
                    var pointsToDelete = td.Merge(dict).ToList();

                    if (MessageBox.Show("Wollen Sie die Sammelstellen die vereint wurden löschen?","Sammelstellen löschen?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        Impl.Instance.Resources.Delete(pointsToDelete);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Zusammenführen der Sammelstellen", ex);
            }
        }

        /// <summary>
        /// Opens the tour-sequence window non-modally; it receives no selection.
        /// </summary>
        private void buttonTourSequences_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CollectionPointTourSequencesXUI tourSequenceDialog = new CollectionPointTourSequencesXUI();
                tourSequenceDialog.Show();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Toursequenzen anzeigen'", ex);
            }
        }

        /// <summary>
        /// Re-runs the rebuild so the sort toggle's new state takes effect.
        /// </summary>
        private void buttonSortNaturally_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateCollectionPointList();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Sortieren der Hausnummern", ex);
            }
        }

        /// <summary>
        /// Finds duplicate groups among the selected points with FindDuplicates, merges each group
        /// through the same transformation and offers to delete the merged-away points through
        /// CollectionPointHelper.Delete.
        /// </summary>
        private void menuItemMergeCollectionPointsWithSameAddressServiceAndTariff_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show($@"In den aktuell ausgewählten Sammelstellen werden alle Duplikate auf Basis von Straße, Hausnummer, PLZ und Ort, sowie Servicegrad ermittelt.
                                   Dann wird eine Master-Sammelstelle ausgewählt und die übrigen Sammelstellen werden in die Master-Sammelstelle integriert.
                                   Bei der Integration werden alle Behälter verschoben und jene Werte übernommen, die die Master-Sammelstelle NICHT hat. 
                                   Textwerte aus allen Sammelstellen werden konkateniert. Auswahlwerte werden übernommen, sofern dies konfliktfrei möglich ist.
                                   Um die Korrektheit der Integration zu gewährleisten, dürfen die ausgewählten Sammelstellen keine Tarif-Zuordnungen besitzen.
                                   Wenn es Konflikte gibt, wird die Vereinigung nicht ausgeführt. Sind Sie sicher, dass Sie den Vorgang fortsetzen wollen?", "Fortfahren?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    CollectionPointModelTransformation td = new CollectionPointModelTransformation(Impl.Instance.Resources);
                    var duplicates = td.FindDuplicates(listCollectionPoints.SelectedItems.Cast<CollectionPoint>());

                    var pointsToDelete = td.Merge(duplicates).ToList();
                    if (MessageBox.Show("Wollen Sie alle Sammelstellen, die vereint wurden löschen?",
                            "Sammelstellen löschen", MessageBoxButton.YesNo) ==
                        MessageBoxResult.Yes)
                    {
                        CollectionPointHelper.Delete(pointsToDelete);
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors here are logged and shown to the user in an error dialog.
                this.GetLogger().Error(ex);
                ExceptionXUI.Show("Fehler beim Zusammenführen der Sammelstellen", ex);
            }
        }

        /// <summary>
        /// Derives street and house number from each selected point's name by splitting at the
        /// first digit: Main Street 12a gives street Main Street and house number 12a. A name
        /// without any digit becomes the street and leaves the house number unchanged.
        /// </summary>
        private void menuItemHack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show("Diese Funktion versucht für alle ausgewählten Sammelstellen aus dem Namen der Sammelstelle eine Straße und Hausnummer zu ermitteln. Fortfahren?", "Hack-Funktion", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    foreach (CollectionPoint collectionPoint in listCollectionPoints.SelectedItems)
                    {
                        string address = collectionPoint.Name.ToStringIfNotNull();
                        bool found = false;
                        for (int i = 0; i < address.Length; i++)
                        {
                            if (Char.IsDigit(address[i]))
                            {
                                collectionPoint.Address.Street = address.Substring(0, i).Trim();
                                collectionPoint.Address.Housenumber = address.Substring(i).Trim();
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            collectionPoint.Address.Street = address;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("FEhler", ex);
            }
        }

        /// <summary>
        /// Groups the selected points by Position.AsInt64 and keeps groups with more than one
        /// point. The user may stamp a comment on all of them and may then spread each group around
        /// its shared spot; finally the grid shows only those grouped points.
        /// </summary>
        private void menuItemFilterAndGroupIdenticalPositions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<CollectionPoint> selectedCollectionPoints = listCollectionPoints.SelectedItems.Cast<CollectionPoint>().ToList();
                Dictionary<ulong, List<CollectionPoint>> collectionPointsByLatLon = new Dictionary<ulong, List<CollectionPoint>>();
                foreach (CollectionPoint collectionPoint in selectedCollectionPoints)
                {
                    if (!collectionPointsByLatLon.ContainsKey(collectionPoint.Position.AsInt64))
                    {
                        collectionPointsByLatLon.Add(collectionPoint.Position.AsInt64, new List<CollectionPoint>());
                    }

                    collectionPointsByLatLon[collectionPoint.Position.AsInt64].Add(collectionPoint);
                }

                List<CollectionPoint> collectionPointsToShow = new List<CollectionPoint>();
                foreach (ulong keyPosition in collectionPointsByLatLon.Keys)
                {
                    if (collectionPointsByLatLon[keyPosition].Count > 1)
                    {
                        collectionPointsToShow.AddRange(collectionPointsByLatLon[keyPosition]);
                    }
                }

                if (MessageBox.Show("Wollen Sie für die gefilterten Sammelstellen einen Kommentar hinterlegen?", "Sammelstellen markieren?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    SimpleTextInputXUI simpleTextInputXUI = new SimpleTextInputXUI("Bitte geben Sie den Kommentar ein");
                    if (simpleTextInputXUI.ShowDialog() == true)
                    {
                        foreach (CollectionPoint cp in collectionPointsToShow)
                        {
                            cp.Comment = simpleTextInputXUI.Value;
                        }
                    }
                }
                if (MessageBox.Show("Wollen sie die Koordinaten von gleichen Adressen geringfügig verschieben, damit die Punkte nicht übereinander liegen?", "Koordinaten verschieben", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    SimpleTextInputXUI simpleTextInputXUI = new SimpleTextInputXUI("Distanz zum Verschieben (m)");
                    if (simpleTextInputXUI.ShowDialog() == true)
                    {
                        double distance = simpleTextInputXUI.Value.ToDouble();
                        foreach (ulong keyPosition in collectionPointsByLatLon.Keys)
                        {
                            if (collectionPointsByLatLon[keyPosition].Count > 1)
                            {
                                // Each group is spread evenly on a circle: four points get angles
                                // 0, 90, 180 and 270 degrees, and each moves the given number of
                                // metres in its direction, the first one included.
                                double angle = 360d / collectionPointsByLatLon[keyPosition].Count;
                                double currentAngle = 0;
                                foreach (CollectionPoint cp in collectionPointsByLatLon[keyPosition])
                                {
                                    cp.Position = MathUtil.MoveAhead(cp.Position, currentAngle, distance, DistanceUnit.Meters);
                                    currentAngle = currentAngle + angle;
                                }
                            }
                        }
                    }
                }

                // The grid is bound to the grouped points directly, outside the filter pipeline.
                listCollectionPoints.ItemsSource = collectionPointsToShow;
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Reads a spreadsheet and matches each row to the first bin whose Name equals the ContNr
        /// cell, copying ContNr, ContID and ContIDalt into that bin's ExternalId, Chipnumber and
        /// Description. Rows without a match are listed by ContNr in the closing message.
        /// </summary>
        private void menuItemCopyExternalIDFromVContList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                ofd.Filter = "Excel-Datei|*.xlsx";
                if (ofd.ShowDialog() == true)
                {
                    var s = new DataTableExcelSerializer();
                    var linzagCollectionVats = s.Read(ofd.FileName, 0, false);
                    var vats = Impl.Instance.Resources.GetAll<CollectionVat>();

                    var matches = new List<CollectionVat>();
                    var notFoundContNumbers = new List<string>();

                    foreach(DataRow row in linzagCollectionVats.Rows)
                    {
                        string contNr = row["ContNr"].ToString();
                        string contId = row["ContID"].ToString();
                        string contIdOld = row["ContIDalt"].ToString();
                        var vat = vats.FirstOrDefault(x => x.Name == contNr);
                        if(vat != null)
                        {
                            vat.ExternalId = contNr;
                            vat.Chipnumber = contId;
                            vat.Description = contIdOld;
                            matches.Add(vat);
                        }
                        else
                        {
                            notFoundContNumbers.Add(contNr);
                        }
                    }

                    MessageBox.Show($"Fertig, {matches.Count} matches, folgende ContNr wurden nicht gefunden: {string.Join(",",notFoundContNumbers)}");

                }
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Writes one row per selected point that has tour sequences, listing the weekdays of its
        /// regular-week tours and of its holiday-week tours as DayOfWeek numbers joined by ';'.
        /// When both sets are non-empty the last column holds the first regular day minus the first
        /// holiday day: Thursday (4) against Friday (5) gives -1.
        /// </summary>
        private void menuItemZalvitroAGDistanceInDays_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Data.DataTable dataTable = new System.Data.DataTable();
                dataTable.Columns.Add("Straße");
                dataTable.Columns.Add("Hausnummer");
                dataTable.Columns.Add("Zalvitro ID");
                dataTable.Columns.Add("Reguläre Woche");
                dataTable.Columns.Add("Feiertagswoche");
                dataTable.Columns.Add("Abstand der Abholtage");

                foreach (var collectionPoint in listCollectionPoints.SelectedItems.Cast<CollectionPoint>())
                {
                    if(collectionPoint.TourSequences.Count > 0)
                    {
                        var regularWeekTours = new List<TourSequence>();
                        var holidayWeekTours = new List<TourSequence>();

                        foreach(var tourSequence in collectionPoint.TourSequences)
                        {
                            // Tours flagged UseInHolidayWeek count as holiday-week tours, all
                            // others as regular ones.
                            if (tourSequence.Tour.UseInHolidayWeek)
                            {
                                holidayWeekTours.Add(tourSequence);
                            }
                            else
                            {
                                regularWeekTours.Add(tourSequence);
                            }
                        }

                        var row = dataTable.NewRow();
                        dataTable.Rows.Add(row);

                        row["Straße"] = collectionPoint.Address.Street;
                        row["Hausnummer"] = collectionPoint.Address.Housenumber;
                        row["Zalvitro ID"] = collectionPoint.ExternalId;

                        // The hash sets drop repeated weekdays, so two Monday tours list 1 only
                        // once.
                        var regularWeekdays = new HashSet<int>();
                        foreach(var regularTourSequence in regularWeekTours)
                        {
                            regularWeekdays.Add((int)regularTourSequence.Tour.Weekday);
                        }
                        var holidayWeekdays = new HashSet<int>();
                        foreach (var holidayTourSequence in holidayWeekTours)
                        {
                            holidayWeekdays.Add((int)holidayTourSequence.Tour.Weekday);
                        }

                        row["Reguläre Woche"] = regularWeekdays.ToStringList(';');
                        row["Feiertagswoche"] = holidayWeekdays.ToStringList(';');

                        if(regularWeekdays.Count > 0 && holidayWeekdays.Count > 0)
                        {
                            row["Abstand der Abholtage"] = regularWeekdays.First() - holidayWeekdays.First();
                        }
                    }
                }

                var serializer = new DataTableExcelSerializer();

                Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                sfd.Filter = "XLSX-Datei|*.xlsx";
                sfd.FileName = "ZalvitroAG Wochentags-Abstände-Auswertung.xlsx";
                if (sfd.ShowDialog() == true)
                {
                    serializer.Write(dataTable, sfd.FileName, 0, "Verschiebungen");
                }

            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Runs a chain of optional address corrections over the selected points, each step behind
        /// its own yes/no question and each working on the result of the steps before. Only city
        /// renames are written to the notes shown at the end; nothing is saved.
        /// </summary>
        private void menuItemAutomaticAdressCorrection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var helper = new zalnetec.awm.Geographic.Addresses.AddressHelper();
                // GetStreets is called once, with an empty argument, and the returned list serves
                // as reference data for every step below.
                List<StreetCityCode> allstreetcitysearchentries =
                    (Impl.Instance.Resources.Database as PrisatraDatabaseFacade).GetStreets("");

                var collectionpoints = listCollectionPoints.SelectedItems.Cast<CollectionPoint>().ToList();
                StringBuilder changeNotes = new StringBuilder();

                if (MessageBox.Show("Ortsnamen angleichen?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Each distinct city spelling in the selection is compared against the
                    // distinct reference city names; only spellings that differ from the chosen
                    // match are changed.
                    var searchentries = allstreetcitysearchentries.Select(x => x.CityName).Distinct().ToList();
                    foreach (var CityWriting in collectionpoints.Select(x => x.Address.City).Distinct().ToList())
                    {
                        var similar = helper.GetTextSimilarities(CityWriting, searchentries);
                        if (similar.Count > 0)
                        {
                            // The list comes closest first, so its first entry is used, as for
                            // street names below. Changed city names are collected in the
                            // change notes, which are shown at the end.
                            var newCityWriting = similar.First().Text;
                            if (newCityWriting != CityWriting)
                            {
                                changeNotes.AppendFormat("Ortsname {0} geändert zu {1}\r\n", CityWriting, newCityWriting);
                                foreach (var p in collectionpoints.Where(x => x.Address.City == CityWriting))
                                    p.Address.City = newCityWriting;
                            }
                        }
                    }
                }

                if (MessageBox.Show("Straße aufsplitten in Straße und Hausnummer?", "", MessageBoxButton.YesNo) ==
                    MessageBoxResult.Yes)
                {
                    foreach (var p in listCollectionPoints.SelectedItems.Cast<CollectionPoint>())
                    {
                        // The original street text is saved into Comment before splitting,
                        // replacing any existing comment; SplitIntoStreetAndHousenumber must
                        // return at least two parts.
                        p.Comment = p.Address.Street;
                        var splitted = helper.SplitIntoStreetAndHousenumber(p.Address.Street);
                        p.Address.Street = splitted[0];
                        p.Address.Housenumber = splitted[1];
                    }
                }

                if (MessageBox.Show("Straßennamen angleichen?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    foreach (var cp in listCollectionPoints.SelectedItems.Cast<CollectionPoint>())
                    {
                        // Street candidates are limited to reference streets of the point's
                        // current city, so cities renamed in the first step are already in effect
                        // here.
                        var similarStreets = helper.GetTextSimilarities(cp.Address.Street,
                            allstreetcitysearchentries.Where(x => x.CityName == cp.Address.City).Select(x => x.StreetName).Distinct().ToList());
                        if (similarStreets.Count > 0)
                            cp.Address.Street = similarStreets.First().Text;
                    }
                }


                if (MessageBox.Show("Zipcode angleichen?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The zip code comes from the first reference entry with the same city name;
                    // with no such entry the existing zip code stays.
                    foreach (var cp in listCollectionPoints.SelectedItems.Cast<CollectionPoint>())
                        cp.Address.Zipcode = allstreetcitysearchentries.FirstOrDefault(x => x.CityName == cp.Address.City)?.Zipcode ?? cp.Address.Zipcode;
                }


                if (MessageBox.Show("Land hinterlegen?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Every selected point gets Austria as country, whatever it held before.
                    foreach (var p in listCollectionPoints.SelectedItems.Cast<CollectionPoint>())
                        p.Address.Country = Country.Austria;
                }

                if (MessageBox.Show("Leerstellen in Hausnummern entfernen?", "", MessageBoxButton.YesNo) ==
                    MessageBoxResult.Yes)
                {
                    foreach (var p in listCollectionPoints.SelectedItems.Cast<CollectionPoint>())
                    {
                        // Only house numbers of 1 to 6 digits without leading zero, followed by
                        // one space and a single letter, are joined: 12 a becomes 12a, while 012 a
                        // or 12 ab stay as they are.
                        if (Regex.Match(p.Address.Housenumber, @"^[1-9][0-9]{0,5} [a-z|A-Z]{1}$").Success)
                            p.Address.Housenumber = p.Address.Housenumber.Replace(" ", "");
                    }
                }

                // The notes list city renames only; an empty box means no city was renamed or that
                // step was skipped.
                MessageBox.Show(changeNotes.ToString());
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Shows each service's share of the total weekly bin volume among the selected points. A
        /// bin's weekly volume is Volume times CollectionsPerYear divided by 52, truncated to an
        /// integer: 240 with 26 collections gives 120. Points without service are counted under a
        /// placeholder name, and a service whose points have no bins still appears with 0.
        /// </summary>
        private void menuItemExportServiceLevelStatistics_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Dictionary<string, int> amountPerService = new Dictionary<string, int>();
                double totalWeeklyVolume = 0;
                foreach (var collectionPoint in listCollectionPoints.SelectedItems.Cast<CollectionPoint>())
                {
                    var service = collectionPoint.Service?.Name;
                    if (string.IsNullOrEmpty(service))
                        service = "<kein Service>";
                    if (!amountPerService.ContainsKey(service))
                    {
                        amountPerService.Add(service, 0);
                    }

                    foreach (var vat in collectionPoint.Vats)
                    {
                        var weeklyVolume = (int)(vat.Volume * vat.CollectionsPerYear / 52.0);
                        amountPerService[service] += weeklyVolume;
                        totalWeeklyVolume += weeklyVolume;
                    }
                }

                StringBuilder sb = new StringBuilder();
                foreach (var key in amountPerService.Keys)
                {
                    // The share is the service amount divided by the total, times 100, formatted
                    // with ToInvariantString(1); 120 out of 480 gives 25.
                    sb.AppendFormat("{0}: {1}%\r\n", key, (amountPerService[key] / totalWeeklyVolume * 100d).ToInvariantString(1));
                }

                MessageBox.Show(sb.ToString());
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Opens the bulk property window non-modally for the selected points.
        /// </summary>
        private void menuItemCollectionPointSetProperties_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedCollectionPoints = new List<CollectionPoint>();
                foreach (var selectedRow in listCollectionPoints.SelectedItems)
                {
                    selectedCollectionPoints.Add(selectedRow as CollectionPoint);
                }
                CollectionPointSetPropertyXUI xui = new CollectionPointSetPropertyXUI(selectedCollectionPoints);
                xui.Show();

            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Reads the chosen xlsx file with DataTableExcelSerializer and hands the table together
        /// with the selected points to the update window.
        /// </summary>
        private void menuItemCollectionPointUpdateProperties_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                ofd.Filter = "xlsx-Datei|*.xlsx";
                if (ofd.ShowDialog() == true)
                {
                    var dataTableExcelSerializer = new DataTableExcelSerializer();
                    var table = dataTableExcelSerializer.Read(ofd.FileName, 0, true);

                    CollectionPointUpdatePropertiesXUI xui = new CollectionPointUpdatePropertiesXUI(listCollectionPoints.SelectedItems.Cast<CollectionPoint>(), table);
                    xui.Show();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }

        }

        /// <summary>
        /// Matches spreadsheet rows of customers to selected points by geocoded distance. Each row
        /// is geocoded, the nearest still unmatched point within 50 metres takes over owner,
        /// external id and location information from the row, and the match details are written
        /// back into the row. The annotated table is offered for saving at the end.
        /// </summary>
        private void menuItemUpdateCommercialBinsWithCustomerInformation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double maxDistance = 50; // Unter 50m Distanz wird eine Sammelstelle als übereinstimmend angesehen
                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                ofd.Filter = "XLSX-Datei|*.xlsx";
                if (ofd.ShowDialog() == true)
                {
                    int matches = 0;
                    int counter = 0;
                    DataTableExcelSerializer serializer = new DataTableExcelSerializer();
                    var sourceTable = serializer.Read(ofd.FileName, 0, true);
                    var existingCollectionPoints = listCollectionPoints.SelectedItems.Cast<CollectionPoint>().ToList();
                    List<CollectionPoint> hitMatches = new List<CollectionPoint>();
                    ZalnetecGeoCodingService geocodingService = new ZalnetecGeoCodingService(100);
                    foreach (DataRow row in sourceTable.Rows)
                    {
                        counter++;

                        CollectionPoint fromExcel = new CollectionPoint();
                        fromExcel.Address.Street = row["Strasse"].ToString();
                        fromExcel.Address.Housenumber = row["Hausnummer"].ToString();
                        fromExcel.Address.Zipcode = row["PLZ"].ToString();
                        fromExcel.Address.City = row["Ort"].ToString();
                        fromExcel.Address.Country = Country.Austria;
                        StringBuilder ownerName = new StringBuilder();
                        ownerName.Append(row["Firma"].ToStringIfNotNull());
                        // The owner name is the company cell, followed by a space and the contact
                        // person only when the company is non-empty; a row with only a contact
                        // person yields an empty owner.
                        if (ownerName.Length > 0 && !string.IsNullOrEmpty(row["Kontaktperson"].ToStringIfNotNull()))
                        {
                            ownerName.Append(" ");
                            ownerName.Append(row["Kontaktperson"].ToStringIfNotNull());
                        }

                        fromExcel.OwnerName = ownerName.ToString();
                        fromExcel.ExternalId = row["Kundennummer"].ToStringIfNotNull();
                        fromExcel.LocationInformation = row["Branche"].ToStringIfNotNull();

                        var latLon = geocodingService.GeoCode(fromExcel.Address);
                        // Pauses one second after every geocoding call, so a sheet of 300 rows
                        // takes at least five minutes.
                        System.Threading.Thread.Sleep(1000);
                        var match = latLon.GetNearestPoint(existingCollectionPoints, maxDistance, out double distance);
                        if (match != null)
                        {
                            matches++;
                            // Removing the match from the candidates means each existing point can
                            // be matched by at most one row.
                            existingCollectionPoints.Remove(match);
                            // Writing these cells requires the sheet to have Match-Straße,
                            // Match-Hausnummer, Match-Ort and Distanz columns, since DataRow
                            // throws for an unknown column name.
                            row["Match-Straße"] = match.Address.Street;
                            row["Match-Hausnummer"] = match.Address.Housenumber;
                            row["Match-Ort"] = match.Address.City;
                            row["Distanz"] = distance;
                            match.OwnerName = fromExcel.OwnerName;
                            match.ExternalId = fromExcel.ExternalId;
                            match.LocationInformation = fromExcel.LocationInformation;
                            hitMatches.Add(fromExcel);
                        }
                        statusbar.DisplayProgress(counter, sourceTable.Rows.Count);
                        statusbar.DisplayMessage(counter.ToString(), false);
                    }

                    Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                    sfd.Filter = "XLSX-Datei|*.xlsx";
                    if (sfd.ShowDialog() == true)
                    {
                        serializer.Write(sourceTable, sfd.FileName, 0, "Export");
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }


        /// <summary>
        /// Adds bins from a spreadsheet to points found by exact street, house number, zip and city
        /// among all points. Each row asks for Anzahl bins with the given volume and yearly
        /// collections; existing bins with the same volume, fraction and collection count are
        /// deducted first, so only the shortfall is added. Example: a row for 3 bins where the
        /// point already has 1 such bin adds 2.
        /// </summary>
        private void menuItemMinezaHack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ofd = new Microsoft.Win32.OpenFileDialog();
                if (ofd.ShowDialog() == true)
                {
                    var collectionPoints = Impl.Instance.Resources.GetAll<CollectionPoint>();
                    var serializer = new DataTableExcelSerializer();
                    var importedBins = serializer.Read(ofd.FileName, 0, false);
                    foreach (DataRow row in importedBins.Rows)
                    {
                        string street = row["Straße"].ToString();
                        string housenumber = row["Hausnummer"].ToString();
                        string zipcode = row["PLZ"].ToString();
                        string city = row["Ort"].ToString();

                        var collectionPoint = collectionPoints.FirstOrDefault(x => x.Address.Street == street && x.Address.Housenumber == housenumber && x.Address.Zipcode == zipcode && x.Address.City == city);
                        if(collectionPoint != null)
                        {
                            int amount = row["Anzahl"].ToString().ToInt();
                            int volume = row["Volumen"].ToString().ToInt(0);
                            int collections = row["Leerungen"].ToString().ToInt();

                            List<CollectionVat> newCollectionVats = new List<CollectionVat>();

                            for (int i = 0; i < amount; i++)
                            {
                                var collectionVat = CollectionVatHelper.Create();
                                collectionVat.Volume = volume;
                                collectionVat.CollectionsPerYear = collections;
                                // The fraction is looked up per bin; when no fraction named PPK
                                // exists the new bin keeps whatever fraction
                                // CollectionVatHelper.Create gave it.
                                Fraction fraction = Impl.Instance.Resources.Get<Fraction>("PPK");
                                if (fraction != null)
                                {
                                    collectionVat.Fraction = fraction;
                                }

                                newCollectionVats.Add(collectionVat);
                            }

                            foreach (CollectionVat c in collectionPoint.Vats)
                            {
                                var matchingVat = newCollectionVats.FirstOrDefault(x => x.Volume == c.Volume && x.Fraction == c.Fraction && x.CollectionsPerYear == c.CollectionsPerYear);
                                if(matchingVat != null)
                                {
                                    newCollectionVats.Remove(matchingVat);
                                }
                            }

                            // New bins are attached by a move from nowhere (null) to the point,
                            // and the returned movement is recorded on the bin.
                            foreach (var v in newCollectionVats)
                            {
                                if (!collectionPoint.Vats.Contains(v))
                                {
                                    v.Movements.Add(CollectionVatHelper.Move(v, null, collectionPoint));
                                }
                            }

                            continue;
                        }
                        // Rows without a matching point are only written to the console.
                        Console.WriteLine("Sammelstelle nicht gefunden: {0} {1}, {2} {3}", street, housenumber, zipcode, city);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Assigns external ids from a spreadsheet: bins are matched by chip number and selected
        /// points by a normalized address key, and both get the sheet's id wrapped in # and a fixed
        /// suffix. The closing message counts rows whose address matched a selected point.
        /// </summary>
        private void buttonHackLanlafen_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var ofd = new Microsoft.Win32.OpenFileDialog();
                if (ofd.ShowDialog() == true)
                {
                    int matches = 0;
                    int notMatch = 0;

                    Dictionary<string, CollectionPoint> cpByKey = new Dictionary<string, CollectionPoint>();
                    foreach (CollectionPoint cp in listCollectionPoints.SelectedItems)
                    {
                        // Key: street and house number with spaces removed, an underscore, then
                        // trimmed zip and city, all lower case, so Main St, 5 a, 1010, Town give
                        // mainst5a_1010town. When two selected points share a key, the first one
                        // keeps it.
                        string key = (cp.Address.Street.Replace(" ", "") + cp.Address.Housenumber.Replace(" ", "") + "_" + cp.Address.Zipcode.Trim() + cp.Address.City.Trim()).ToLower();
                        if (!cpByKey.ContainsKey(key))
                        {
                            cpByKey.Add(key, cp);
                        }
                    }

                    var vats = Impl.Instance.Resources.GetAll<CollectionVat>();
                    zalnetec.awm.Visuals.Converters.DezToHexConverter converter = new DezToHexConverter();
                    var serializer = new DataTableExcelSerializer();
                    var muraueBins = serializer.Read(ofd.FileName, 0, true);
                    foreach (DataRow row in muraueBins.Rows)
                    {
                        string externalId = row["externalId"].ToStringIfNotNull();
                        string street = row["street"].ToStringIfNotNull();
                        // The sheet's house number and top number are concatenated before keying,
                        // so 5 and a match a point with house number 5a.
                        string housenumber = row["housenumber"].ToStringIfNotNull() + row["topnumber"].ToStringIfNotNull();
                        string zipcode = row["zipcode"].ToStringIfNotNull();
                        string city = row["city"].ToStringIfNotNull();
                        string key = (street.Replace(" ", "") + housenumber.Replace(" ", "") + "_" + zipcode.Trim() + city.Trim()).ToLower();

                        var binChipnumber = row["chipnumber"].ToStringIfNotNull();
                        var binId = row["bin-externalid"].ToStringIfNotNull();

                        // Each bin's stored chip number is passed through DezToHexConverter before
                        // comparison with the sheet value; every row scans all bins.
                        var vat = vats.FirstOrDefault(x => converter.Convert(x.Chipnumber, null, null, System.Globalization.CultureInfo.InvariantCulture).ToString() == binChipnumber);
                        var binSapId = "#" + binId.ToString() + "@weltelor_lanlafen;";
                        // The bin id is written only when it differs, and independently of whether
                        // the row's address matched.
                        if (vat != null && vat.ExternalId != binSapId)
                        {
                            vat.ExternalId = binSapId;
                        }

                        CollectionPoint cp = null;
                        if (cpByKey.TryGetValue(key, out cp))
                        {
                            matches++;
                            cp.ExternalId = "#" + externalId + "@weltelor_lanlafen;";
                        }
                        else
                        {
                            notMatch++;
                        }
                    }

                    MessageBox.Show($"{matches} Matches, {notMatch} not matches");
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Assigns tours from a spreadsheet to collection points matched by exact street, house
        /// number, zip and city across all points. Rows without a match create a new point at the
        /// sheet's Longitude and Latitude, with 0 for unreadable values, and the row's tour, looked
        /// up by exact name, is added to the matched or new point. New points are added to the
        /// resources at the end in one AddMany call.
        /// </summary>
        private void buttonRALROVOAdressabgleich_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var points = Impl.Instance.Resources.GetAll<CollectionPoint>();
                var tours = Impl.Instance.Resources.GetAll<Tour>();

                List<CollectionPoint> newPoints = new List<CollectionPoint>();

                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                int matchedCount = 0;
                if (ofd.ShowDialog() == true)
                {
                    var serializer = new DataTableExcelSerializer();
                    var ralrovoTableData = serializer.Read(ofd.FileName, 0, false);
                    foreach (DataRow row in ralrovoTableData.Rows)
                    {
                        string street = row["Straße"].ToStringIfNotNull();
                        string housenumber = row["Hausnummer"].ToStringIfNotNull();
                        string zipcode = row["PLZ"].ToStringIfNotNull();
                        string city = row["Ort"].ToStringIfNotNull();
                        string tourName = row["Tour"].ToStringIfNotNull();

                        var match = points.FirstOrDefault(x => x.Address.Street == street && x.Address.Housenumber == housenumber && x.Address.Zipcode == zipcode && x.Address.City == city);
                        var tour = tours.FirstOrDefault(x => x.Name == tourName);
                        if (match == null)
                        {
                            match = new CollectionPoint();
                            match.Address.Street = street;
                            match.Address.Housenumber = housenumber;
                            match.Address.Zipcode = zipcode;
                            match.Address.City = city;
                            match.Longitude = row["Longitude"].ToString().ToDouble(0);
                            match.Latitude = row["Latitude"].ToString().ToDouble(0);
                            newPoints.Add(match);
                        }
                        else
                        {
                            matchedCount++;
                        }

                        // AddTour receives null when no tour has the row's name.
                        match.AddTour(tour);
                    }
                }

                Impl.Instance.Resources.AddMany(newPoints);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Hands the selected points and the chosen file to WelvonorPririlorSynchronisation.Sync.
        /// </summary>
        private void buttonWelvonorSync_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                ofd.Filter = "Excel-Datei|*.xlsx";
                if (ofd.ShowDialog() == true)
                {
                    WelvonorPririlorSynchronisation welvonor = new WelvonorPririlorSynchronisation();
                    welvonor.Sync(listCollectionPoints.SelectedItems.Cast<CollectionPoint>().ToList(), ofd.FileName);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Runs LanronoTourZuordnungenHack on the chosen file; the grid selection is not involved.
        /// </summary>
        private void menuItemHackLanronoTourzuordnungen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                if (ofd.ShowDialog() == true)
                {
                    LanronoTourZuordnungenHack hack = new LanronoTourZuordnungenHack();
                    hack.Execute(ofd.FileName);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Adjusts bins of two fractions fetched by numeric key, held in lvp and altpapier, on each
        /// selected point. Without lvp bins, each altpapier bin gets service time 30 when its
        /// service is the one named Mit and 10 otherwise. With lvp bins, altpapier bins take over
        /// that service if any lvp bin has it, and all get the largest lvp service time: lvp times
        /// 12 and 20 set every altpapier bin to 20.
        /// </summary>
        private void menuItemHackZalvitroAGCopyProperties_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Fraction lvp = Impl.Instance.Resources.Get<Fraction>(3);
                Fraction altpapier = Impl.Instance.Resources.Get<Fraction>(9);
                var mit = Impl.Instance.Resources.Get<CollectionService>("Mit");

                foreach (CollectionPoint cp in listCollectionPoints.SelectedItems.Cast<CollectionPoint>())
                {
                    var lvpVats = cp.Vats.Where(x => x.Fraction == lvp).ToList();
                    var altpapierVats = cp.Vats.Where(x => x.Fraction == altpapier).ToList();
                    if (!lvpVats.Any())
                    {
                        foreach (var altpapierVat in altpapierVats)
                        {
                            if (altpapierVat.Service == mit)
                            {
                                altpapierVat.ServiceTime = 30;
                            }
                            else
                            {
                                altpapierVat.ServiceTime = 10;
                            }
                        }
                        continue;
                    }
                    else if (lvpVats.Any(x => x.Service == mit))
                    {
                        altpapierVats.ForEach(x => x.Service = mit);
                    }

                    double maxSerivceTime = lvpVats.Max(x => x.ServiceTime);
                    altpapierVats.ForEach(x => x.ServiceTime = maxSerivceTime);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Reads a sheet and, for rows with a fixed city and a fixed note value, looks for a point
        /// of that city with the same street and house number. Only a single unambiguous match is
        /// changed: each collecting bin service of its bins with 13 collections per year is raised
        /// to 26.
        /// </summary>
        private void menuItemHackSYTATOGalratec_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                if (ofd.ShowDialog() == true)
                {
                    var sytatoGalratec = new DataTableExcelSerializer();
                    var sytatoGalratecTable = sytatoGalratec.Read(ofd.FileName, 0, false);

                    var galratecCollectionPoints = Impl.Instance.Resources.GetAll<CollectionPoint>().Where(x => x.Address.City == "Galratec").ToList();
                    foreach (DataRow row in sytatoGalratecTable.Rows)
                    {
                        string city = row["Ort"].ToString();
                        string street = row["Straße"].ToString();
                        string housenumber = row["Nr"].ToString();
                        string comment = row["Anmerkung"].ToString();
                        if (city == "Galratec" && comment == "MPH")
                        {
                            var collectionPoint = galratecCollectionPoints.Where(x => x.Address.Street == street && x.Address.Housenumber == housenumber && x.Address.City == city).ToList();
                            // Zero or several matching points leave the row without effect.
                            if (collectionPoint.Count == 1)
                            {
                                foreach (var vat in collectionPoint.First().Vats)
                                {
                                    foreach (BinServiceInfo binService in vat.CurrentBinServicesWithCollection)
                                    {
                                        if(binService.CollectionsPerYear == 13)
                                        {
                                            binService.CollectionsPerYear = 26;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Hands the chosen file and the selected points to Sytato14tgUmschreibenHack.Execute.
        /// </summary>
        private void menuItemSytato14tgUmschreibenHack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                ofd.Filter = "Excel-Datei|*.xlsx";
                if (ofd.ShowDialog() == true)
                {
                    Sytato14tgUmschreibenHack ht = new Sytato14tgUmschreibenHack();
                    ht.Execute(ofd.FileName, listCollectionPoints.SelectedItems.Cast<CollectionPoint>().ToList());
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Empties the free-text and all four address search fields; it does not rebuild the list
        /// itself.
        /// </summary>
        private void ClearAddressFilter()
        {
            searchText.Text = "";
            searchCity.Text = "";
            searchDistrict.Text = "";
            searchHousenumber.Text = "";
            searchStreet.Text = "";
        }

        private void buttonClearAddressFilters_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.ClearAddressFilter();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Turns the selected point's street, house number and city into the address filters,
        /// clearing the free text first, and rebuilds. With nothing selected the fields become
        /// null, which the filter step treats as unset.
        /// </summary>
        private void menuItemUseAddressFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearAddressFilter();
                searchStreet.Text = (listCollectionPoints.SelectedItem as CollectionPoint)?.Address.Street;
                searchHousenumber.Text = (listCollectionPoints.SelectedItem as CollectionPoint)?.Address.Housenumber;
                searchCity.Text = (listCollectionPoints.SelectedItem as CollectionPoint)?.Address.City;
                this.searchBox_SearchStart();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Shows only points of the current grid list that share a Position.AsInt64 key with
        /// another point. The grid is bound to a deferred LINQ query over the dictionary rather
        /// than to a list.
        /// </summary>
        private void menuItemFilterDuplicateCoordinatesCollectionPoints_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Dictionary<ulong, List<CollectionPoint>> positionDictionary = new Dictionary<ulong, List<CollectionPoint>>();
                foreach (CollectionPoint cp in listCollectionPoints.ItemsSource.Cast<CollectionPoint>())
                {
                    if (!positionDictionary.ContainsKey(cp.Position.AsInt64))
                    {
                        positionDictionary.Add(cp.Position.AsInt64, new List<CollectionPoint>());
                    }

                    positionDictionary[cp.Position.AsInt64].Add(cp);
                }

                listCollectionPoints.ItemsSource = positionDictionary.Where(x => x.Value.Count > 1).SelectMany(y => y.Value);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Filtern der Sammelstellen nach gleicher Koordinate", ex);
            }
        }
    }
}
