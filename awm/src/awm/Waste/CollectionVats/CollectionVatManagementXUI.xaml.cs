/*
 * Shows the collection vats held in the vat resource layer as a filterable grid and runs actions
 * on the selected vats. Initialize hides buttons the user has no rights for, subscribes to change
 * events of the vat, fraction, region, point type, tour, bin type, tariff and service layers,
 * fills filter lists and columns, and ties column visibility to the list-view configuration. Each
 * layer handler wraps its work in Dispatcher.Invoke, so events raised on other threads can still
 * update the controls. Every filter control leads to UpdateList, which rebuilds the grid from the
 * whole layer by chaining Where clauses, with text filters passing through a debounce first.
 * Button and context-menu handlers pass the current selection to dialogs or helpers and report
 * failures through ExceptionXUI.
 */
using Zalnetec.Library;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using zalnetec.awm.ArcGis;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats.Serialization;
using zalnetec.awm.Waste.Management;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Waste.CollectionVats
{
    /// <summary>
    /// Interaction logic for CollectionVatManagementXUI.xaml
    /// </summary>
    public partial class CollectionVatManagementXUI : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Shared by every text filter, so typing calls UpdateList once after input pauses for the
        /// delay given by the second argument, not once per keystroke.
        /// </summary>
        private readonly DebounceDispatcher debounceDispatcher = new DebounceDispatcher("CollectionVatManagementXUI", 500);

        /// <summary>
        /// Builds only the XAML controls; layers are not bound and no events are subscribed until
        /// Initialize is called.
        /// </summary>
        public CollectionVatManagementXUI()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Must be called once after construction. Calling it again adds every layer and
        /// configuration handler a second time, so each change would then be processed twice.
        /// </summary>
        public void Initialize()
        {
            //Zugriff nur wenn der Nutzer die entsprechenden Rechte besitzt
            this.buttonSaveVats.SetVisibility(Impl.Instance.IsUacAllowed("bins.Change"));
            // Deleting needs its own right, separate from the change right that also controls
            // saving and bulk property editing.
            this.buttonDeleteVats.SetVisibility(Impl.Instance.IsUacAllowed("bins.Delete"));
            this.buttonSetProperty.SetVisibility(Impl.Instance.IsUacAllowed("bins.Change"));
            this.buttonExport.SetVisibility(Impl.Instance.IsUacAllowed("bins.Export"));

            // Subscriptions come before UpdateFilterLists, so a layer change during the first fill
            // is not missed. Bin types are watched for both set changes and property changes;
            // tariffs only for property changes, which just repaint rows.
            Impl.Instance.Resources.GetILayer<CollectionVat>().ItemsChanged += CollectionVatLayer_ItemsChanged;
            Impl.Instance.Resources.GetILayer<Fraction>().ItemsChanged += FractionLayer_ItemsChanged;
            Impl.Instance.Resources.GetILayer<GeographicRegion>().ItemsChanged += RegionLayer_ItemsChanged;
            Impl.Instance.Resources.GetILayer<CollectionPointType>().ItemsChanged += CollectionPointTypes_ItemsChanged;
            Impl.Instance.Resources.GetILayer<Tour>().ItemsChanged += TourLayer_ItemsChanged;
            Impl.Instance.Resources.GetILayer<BinType>().ItemsChanged += BinTypeLayer_ItemsChanged;
            Impl.Instance.Resources.GetILayer<BinType>().ItemPropertyChanged += BinType_ItemPropertyChanged;
            Impl.Instance.Resources.GetILayer<CollectionTariff>().ItemPropertyChanged += CollectionTariff_ItemPropertyChanged;
            Impl.Instance.Resources.GetILayer<CollectionService>().ItemsChanged += CollectionServiceLayer_ItemsChanged;
            // Fills every filter list and column source and builds the first grid contents by
            // calling the same handlers the layers raise.
            this.UpdateFilterLists();

            // The detail panel is filled later from listCollectionVats_SelectionChanged.
            this.collectionVatUI.Initialize();

            // Applies the current flags first, then subscribes so later configuration edits show
            // or hide columns at once.
            this.UpdateColumnVisibility();
            PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.PropertyChanged += this.CollectionVatListView_PropertyChanged;
        }

        /// <summary>
        /// Only tours that are neither archived nor deleted are offered. UpdateList filters only
        /// when the selected item casts to Tour, so any other entry leaves the tour filter off.
        /// </summary>
        private void TourLayer_ItemsChanged(ILayer sender)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.cmbTourFilter.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Tour>(t => t.IsArchived == false && !t.IsDeleted);
            });
        }

        /// <summary>
        /// Refreshes the choices offered in the service column whenever services are added or
        /// removed.
        /// </summary>
        private void CollectionServiceLayer_ItemsChanged(ILayer sender)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.columnService.ItemsSource = Impl.Instance.Resources.GetAll<CollectionService>();
            });
        }

        /// <summary>
        /// Any property change reapplies all column flags, not only the one that changed.
        /// </summary>
        private void CollectionVatListView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateColumnVisibility();
        }

        /// <summary>
        /// Wrapped in Dispatcher.Invoke because the configuration can raise PropertyChanged off the
        /// UI thread. columnType is not governed by any flag here and always stays visible.
        /// </summary>
        private void UpdateColumnVisibility()
        {
            this.Dispatcher.Invoke(() =>
            {
                this.columnId.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowId);
                this.columnNumber.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowNumber);
                this.columnRFIDHex.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowRFIDHex);
                this.columnRFIDDez.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowRFIDDez);
                this.columnVolume.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowVolume);
                this.columnFraction.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowFraction);
                this.columnGroup.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowGroup);
                this.columnLocation.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowLocation);
                this.columnStreet.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowStreet);
                this.columnHousenumber.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowHousenumber);
                this.columnZipcode.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowZipcode);
                this.columnCity.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowCity);
                this.columnWeight1.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowWeight1);
                this.columnWeight2.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowWeight2);
                this.columnServiceTime.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowServiceTime);
                this.columnAlternativeServiceTime.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowAlternativeServiceTime);
                this.columnCollectionTime.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowCollectionTime);
                this.columnCollectionsPerYear.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowCollectionsPerYear);
                this.columnLastMovement.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowLastMovement);
                this.columnDescription.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowDescription);
                this.columnService.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowService);
                this.columnTours.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowTournames);
                this.columnOwnername.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionVats.ListView.ShowOwnername);
            });
        }

        /// <summary>
        /// Raised with a vat's collection point so the host can move to it on the map.
        /// </summary>
        public event Zalnetec.Library.Controllers.DataEventHandler<CollectionPoint> JumpToPointRequested;

        protected void OnJumpToPointRequested(CollectionPoint point)
        {
            // The null-conditional call makes raising the event a no-op when nobody has
            // subscribed.
            JumpToPointRequested?.Invoke(this, point);
        }

        /// <summary>
        /// Any change to the vat set reruns all active filters against the fresh layer contents,
        /// rather than patching the grid.
        /// </summary>
        private void CollectionVatLayer_ItemsChanged(ILayer sender)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.UpdateList();
            });
        }

        private void FractionLayer_ItemsChanged(ILayer sender)
        {
            this.Dispatcher.Invoke(() =>
            {
                // The filter list uses GetAllWithNull, while the grid column offers only fractions
                // with no child fractions, so in the grid a vat can be given only a leaf of the
                // fraction tree.
                this.listFractionFilter.ItemsSource = Impl.Instance.Resources.GetAllWithNull<Fraction>();
                this.columnFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Fraction>(f => FractionHelper.GetChildFractions(f).Any() == false);
            });
        }

        private void RegionLayer_ItemsChanged(ILayer sender)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Uses the layer that raised the event, so the list always reflects that layer's
                // current contents.
                this.listRegionFilter.ItemsSource = sender.All();
            });
        }

        private void CollectionPointTypes_ItemsChanged(ILayer sender)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Point types are read straight from the sending layer, as regions are above.
                this.listCollectionPointTypeFilter.ItemsSource = sender.All();
            });
        }

        /// <summary>
        /// Also called from Initialize for the first fill. Volumes, the bin-type column and the
        /// tariff filter list are set only here, so they pick up new values only when this method
        /// runs again.
        /// </summary>
        public void UpdateFilterLists()
        {
            this.FractionLayer_ItemsChanged(Impl.Instance.Resources.GetILayer<Fraction>());
            this.CollectionVatLayer_ItemsChanged(Impl.Instance.Resources.GetILayer<CollectionVat>());
            this.RegionLayer_ItemsChanged(Impl.Instance.Resources.GetILayer<GeographicRegion>());
            this.CollectionPointTypes_ItemsChanged(Impl.Instance.Resources.GetILayer<CollectionPointType>());
            this.BinTypeLayer_ItemsChanged(Impl.Instance.Resources.GetILayer<BinType>());

            // Volumes come from the database, not a layer, as integers; UpdateList reads the
            // checked ones with GetCheckedItems<int>.
            this.listVolumeFilter.ItemsSource = Impl.Instance.Database.GetVatVolumes();
            this.columnType.ItemsSource = Impl.Instance.Resources.GetAll<BinType>();
            this.listBinTariffFilter.ItemsSource = Impl.Instance.Resources.GetAll<CollectionTariff>();
            this.CollectionServiceLayer_ItemsChanged(Impl.Instance.Resources.GetILayer<CollectionService>());
            this.TourLayer_ItemsChanged(Impl.Instance.Resources.GetILayer<Tour>());
        }

        /// <summary>
        /// With several rows selected, SelectedItem is the first selected row, so the detail panel
        /// shows that one vat. It receives null when the selection is empty.
        /// </summary>
        private void listCollectionVats_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.collectionVatUI.SelectedObject = this.listCollectionVats.SelectedItem as CollectionVat;
        }

        #region Buttons Tabelle

        /// <summary>
        /// The export actions live in the button's context menu, which opens on mouse down instead
        /// of right-click.
        /// </summary>
        private void buttonExport_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.buttonExport.ContextMenu.IsOpen = true;
        }

        private void buttonSaveVats_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Saves the whole vat layer, not just the selected rows.
                Impl.Instance.Resources.SaveAll<CollectionVat>();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Behälter", ex);
            }
        }

        private void buttonDeleteVats_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The selection is copied before the confirmation box opens, so the deleted set is
                // the one visible when the button was pressed.
                List<CollectionVat> vats = listCollectionVats.SelectedItems.Cast<CollectionVat>().ToList();

                // Yes is the default button, so pressing Enter confirms the deletion.
                if (MessageBox.Show("Sind Sie sicher, dass Sie alle ausgewählten Behälter aus der Datenbank löschen möchten?", "Behälter löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    CollectionVatHelper.Delete(vats);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen der Behälter", ex);
            }
        }
        #endregion Buttons Tabelle

        #region Buttons ContextMenu

        /// <summary>
        /// Öffnet den Dialog zum Verschieben des Behälters.
        /// </summary>
        private void menuItemMoveCollectionVat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listCollectionVats.SelectedItem != null)
                {
                    // The guard ensures at least one row, but the dialog receives every selected
                    // vat. ShowDialog blocks until the dialog closes.
                    CollectionVatMoveXUI collectionVatMoveXUI = new CollectionVatMoveXUI(listCollectionVats.SelectedItems.Cast<CollectionVat>().ToList());
                    collectionVatMoveXUI.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Verschieben des Behälters", ex);
            }
        }

        /// <summary>
        /// Springt zur aktuellen Sammelstelle des Behälters.
        /// </summary>
        private void menuItemGotoCollectionPoint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the first selected vat is used, even if several rows are selected.
                CollectionVat collectionVat = listCollectionVats.SelectedItem as CollectionVat;

                if (collectionVat != null)
                {
                    if (collectionVat.CollectionPoint == null)
                    {
                        MessageBox.Show("Der Behälter steht auf keiner Sammelstelle", "Keine Sammelstelle verfügbar", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    OnJumpToPointRequested(collectionVat.CollectionPoint);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Springen zur Sammelstelle", ex);
            }
        }

        /// <summary>
        /// Löscht den Behälter aus der Sammelstelle.
        /// </summary>
        private void menuItemDiscard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CollectionVat collectionVat = listCollectionVats.SelectedItem as CollectionVat;
                // Discarding applies only to a vat standing on a collection point; vats in a depot
                // or already decommissioned are left untouched.
                if (collectionVat != null && collectionVat.CollectionPoint != null)
                {
                    CollectionVatHelper.Delete(collectionVat);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Ausmustern des Behälters", ex);
            }
        }

        #endregion Buttons ContextMenu

        #region Filteraktionen

        private void buttonSearch_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.UpdateList();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Return starts a search here; other keys go through txtFilter_TextChanged or
                // searchBox_SearchStart where wired.
                if (e.Key == Key.Return)
                {
                    this.UpdateList();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Suchen eines Behälters", ex);
            }
        }

        /// <summary>
        /// Listet alle Behälter entsprechend sortiert auf.
        /// </summary>
        private Task UpdateList()
        {
            // The whole body runs synchronously on the UI thread through Dispatcher.Invoke, so the
            // rebuild has finished before the already-completed task is returned.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    Stopwatch stopwatch = Stopwatch.StartNew();

                    string searchTerm = this.searchBox.Text;
                    // The cast gives typed All() results. Every condition below narrows a lazy
                    // sequence and the conditions combine with AND; nothing is evaluated until
                    // ToList. With 240 checked as a volume and one fraction checked, only
                    // 240-litre vats of that fraction remain.
                    IEnumerable<CollectionVat> filteredCollectionVats = ((LayerBase<CollectionVat>)Impl.Instance.Resources.GetILayer<CollectionVat>()).All();

                    if (!string.IsNullOrEmpty(searchTerm))
                    {
                        // The free-text match is delegated to CollectionVat.Contains, so which
                        // fields are searched is decided there.
                        filteredCollectionVats = filteredCollectionVats.Where(v => v.Contains(searchTerm));
                    }

                    if (this.listVolumeFilter.HasCheckedItems == true)
                    {
                        List<int> filteredVolumes = this.listVolumeFilter.GetCheckedItems<int>();
                        // Volumes must match exactly; an unchecked list adds no condition at all
                        // rather than excluding everything.
                        filteredCollectionVats = filteredCollectionVats.Where(v => filteredVolumes.Contains(v.Volume));
                    }

                    if (this.listFractionFilter.HasCheckedItems == true)
                    {
                        List<Fraction> filteredFractions = this.listFractionFilter.GetCheckedItems<Fraction>();
                        filteredCollectionVats = filteredCollectionVats.Where(v => filteredFractions.Contains(v.Fraction));
                    }

                    if (this.listRegionFilter.HasCheckedItems == true)
                    {
                        List<GeographicRegion> filteredRegions = this.listRegionFilter.GetCheckedItems<GeographicRegion>();

                        // Vats without a collection point are dropped in both modes. Inverted, a
                        // vat on a point outside every checked region stays and one inside any
                        // checked region goes.
                        if (this.cbInvertRegionFilter.IsChecked != true)
                        {
                            filteredCollectionVats = filteredCollectionVats.Where(v => v.CollectionPoint != null && GeographicRegion.Contain(filteredRegions, v.CollectionPoint.Position));
                        }
                        else
                        {
                            filteredCollectionVats = filteredCollectionVats.Where(v => v.CollectionPoint != null && GeographicRegion.Contain(filteredRegions, v.CollectionPoint.Position) == false);
                        }
                    }

                    if (this.listCollectionPointTypeFilter.HasCheckedItems == true)
                    {
                        List<CollectionPointType> filteredCollectionPointTypes = this.listCollectionPointTypeFilter.GetCheckedItems<CollectionPointType>();
                        filteredCollectionVats = filteredCollectionVats.Where(v => v.CollectionPoint != null && filteredCollectionPointTypes.Contains(v.CollectionPoint.Type));
                    }

                    if (this.listTypeFilter.HasCheckedItems == true)
                    {
                        List<BinType> filteredBinTypes = this.listTypeFilter.GetCheckedItems<BinType>();
                        // Vats with no bin type are excluded once any type is checked.
                        filteredCollectionVats = filteredCollectionVats.Where(v => v.Type != null && filteredBinTypes.Contains(v.Type));
                    }

                    if (this.listBinTariffFilter.HasCheckedItems == true)
                    {
                        // Möglich wäre auch .All anstelle von .Any um nur Behälter zu finden die nur über die aktuell gechekten Tarife entsorgt werden
                        List<CollectionTariff> filteredBinTariffs = this.listBinTariffFilter.GetCheckedItems<CollectionTariff>();
                        // Tariffs are compared by Id, not by reference, and one matching tariff is
                        // enough. A vat with tariffs 3 and 7 stays when only tariff 7 is checked.
                        filteredCollectionVats = filteredCollectionVats.Where(v => v.Tariffs.Any(binTariff => filteredBinTariffs.Select(filteredTariff => filteredTariff.Id).Contains(binTariff.Id)));
                    }

                    if (!string.IsNullOrWhiteSpace(this.txtVatGroupFilter.Text))
                    {
                        // Both the filter and the group are lowercased, so the match ignores case;
                        // a vat whose Group is null would make this throw, which the catch below
                        // reports.
                        string vatGroupFilter = this.txtVatGroupFilter.Text.ToLower();
                        filteredCollectionVats = filteredCollectionVats.Where(v => v.Group.ToLower().Contains(vatGroupFilter));
                    }

                    if (!string.IsNullOrWhiteSpace(this.txtPointGroupFilter.Text))
                    {
                        string pointGroupFilter = this.txtPointGroupFilter.Text.ToLower();
                        // Both sides are lowercased and ß is replaced by ss, so the filter
                        // "strasse" matches a point group containing "Straße".
                        filteredCollectionVats = filteredCollectionVats.Where(v => v.CollectionPoint != null && v.CollectionPoint.Group.ToLower().Replace("ß", "ss").Contains(pointGroupFilter.Replace("ß", "ss")));
                    }

                    if (!string.IsNullOrWhiteSpace(this.txtPointOwnerFilter.Text))
                    {
                        string pointOwnerFilter = this.txtPointOwnerFilter.Text.ToLower();
                        // Owner names are normalized the same way as point groups, and vats
                        // without a point are excluded.
                        filteredCollectionVats = filteredCollectionVats.Where(v => v.CollectionPoint != null && v.CollectionPoint.OwnerName.ToLower().Replace("ß", "ss").Contains(pointOwnerFilter.Replace("ß", "ss")));
                    }

                    if (!string.IsNullOrWhiteSpace(this.txtCollectionsPerYearFilter.Text))
                    {
                        // The text is converted with ToInt and compared exactly; "26" keeps only
                        // vats with exactly 26 collections per year.
                        int collectionsPerYearFilter = Zalnetec.Library.Extensions.StringExtensions.ToInt(this.txtCollectionsPerYearFilter.Text);
                        filteredCollectionVats = filteredCollectionVats.Where(v => v.CollectionsPerYear == collectionsPerYearFilter);
                    }

                    if (this.cmbTourFilter.SelectedItem != null)
                    {
                        var tour = this.cmbTourFilter.SelectedItem as Tour;
                        if (tour != null)
                        {
                            // A vat matches only when its point is on the tour and its fraction
                            // equals the tour's first fraction or lies in its hierarchy, as
                            // decided by FractionHelper.IsEqualOrInHierarchy.
                            filteredCollectionVats = filteredCollectionVats.Where(x => x.CollectionPoint != null && x.CollectionPoint.TourList.Contains(tour) && FractionHelper.IsEqualOrInHierarchy(x.Fraction, tour.FirstFraction));
                        }
                    }

                    if (this.cbFilterIsDecomissioned.IsChecked == true)
                    {
                        // Decommissioned here means the vat stands neither on a collection point
                        // nor in a depot.
                        filteredCollectionVats = filteredCollectionVats.Where(v => v.CollectionPoint == null && v.CollectionVatDepot == null);
                    }

                    this.listCollectionVats.ItemsSource = null; // To prevent a crash when loading 10.000 Ob-Objects from the database
                    // ToList runs every chained filter once and hands the grid a fixed list that
                    // later filter changes will not alter.
                    this.listCollectionVats.ItemsSource = filteredCollectionVats.ToList();

                    stopwatch.Stop();
                    // Logs the time for the full rebuild, including materializing the list.
                    this.GetLogger().InfoFormat("CollectionVatManagementXUI.UpdateList took {0} ms", stopwatch.ElapsedMilliseconds);
                }
                catch (Exception ex)
                {
                    // Errors are caught inside the dispatcher call, so callers' own try blocks see
                    // almost nothing from filtering; the user gets this message instead.
                    ExceptionXUI.Show("Fehler beim Filtern der Behälterliste", ex);
                }
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Checkbox lists refilter immediately, without the debounce used for text boxes.
        /// </summary>
        private void listVolumeFilter_ItemIsCheckedChanged(object sender, EventArgs e)
        {
            this.UpdateList();
        }
        private void listFractionFilter_ItemIsCheckedChanged(object sender, EventArgs e)
        {
            this.UpdateList();
        }
        private void listRegionFilter_ItemIsCheckedChanged(object sender, EventArgs e)
        {
            this.UpdateList();
        }

        private void cbInvertRegionFilter_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateList();
        }

        private void listCollectionPointTypeFilter_ItemIsCheckedChanged(object sender, EventArgs e)
        {
            this.UpdateList();
        }

        #endregion

        #region Eigenschaften

        /// <summary>
        /// Copies the selection into a new list, so later selection changes do not alter it. The
        /// typed foreach throws if a selected item is not a CollectionVat.
        /// </summary>
        private IEnumerable<CollectionVat> GetSelectedVats()
        {
            List<CollectionVat> selectedVats = new List<CollectionVat>();

            foreach (CollectionVat vat in this.listCollectionVats.SelectedItems)
            {
                selectedVats.Add(vat);
            }

            return selectedVats;
        }

        #endregion

        private void buttonSetProperty_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                List<CollectionVat> vats = new List<CollectionVat>();

                // Copies the already-copied selection once more into the list type the dialog
                // takes.
                foreach (CollectionVat vat in this.GetSelectedVats())
                {
                    vats.Add(vat);
                }

                CollectionVatSetPropertyXUI setPropertyXUI = new CollectionVatSetPropertyXUI(vats, true);
                // Show is non-modal, so the grid stays usable while properties are being set.
                setPropertyXUI.Show();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Springt in der Behälterliste zu dem angegebenen Behälter.
        /// </summary>
        public void JumpToVat(CollectionVat vat)
        {
            // Only the free-text search is cleared before rebuilding; every other filter still
            // applies, so the vat can be found only if those filters keep it.
            this.searchBox.Text = string.Empty;
            this.UpdateList();

            this.listCollectionVats.SelectedItem = vat;
            if (vat != null)
            {
                // ScrollIntoView is skipped for null, which just clears the selection.
                this.listCollectionVats.ScrollIntoView(vat);
            }
        }

        /// <summary>
        /// Sums figures over the selected rows and shows them in a message box. Weights are divided
        /// by 1000 and rounded to two places, so 12000 and 8500 give 20.5. Each vat adds its volume
        /// times the summed CollectionsPerYear of its current services: a 240-litre vat with
        /// services of 26 and 52 adds 240 × 78 = 18720.
        /// </summary>
        private void labelVatList_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                double weight1Sum = 0, weight2Sum = 0;
                int volumeSum = 0;
                int count2Wheel = 0, count4Wheel = 0;
                int binServicesSum = 0;
                // Keyed by volume, so vats of equal volume share one total in the per-volume
                // lines.
                Dictionary<double, double> binServicesSumByVolume = new Dictionary<double, double>();
                foreach (CollectionVat vat in this.listCollectionVats.SelectedItems)
                {
                    weight1Sum += vat.Weight;
                    weight2Sum += vat.AlternativeWeight;
                    volumeSum += vat.Volume;
                    int binServices = vat.Volume * vat.CurrentBinServicesWithCollection.Sum(x => x.CollectionsPerYear);
                    binServicesSum += binServices;
                    if (!binServicesSumByVolume.ContainsKey(vat.Volume))
                        binServicesSumByVolume.Add(vat.Volume, 0);
                    binServicesSumByVolume[vat.Volume] += binServices;

                    // Volumes at or below the configured threshold count as two-wheel, all others
                    // as four-wheel; a vat exactly at the threshold is two-wheel.
                    if (vat.Volume <= PrisatraLibraryConfiguration.Instance.CollectionVats.SmallVatVolumeThreshold)
                    {
                        count2Wheel++;
                    }
                    else
                    {
                        count4Wheel++;
                    }
                }

                sb.AppendLine("Gesamtgewicht 1:\t\t" + Math.Round(weight1Sum / 1000, 2) + " to");
                sb.AppendLine("Gesamtgewicht 2:\t\t" + Math.Round(weight2Sum / 1000, 2) + " to");
                sb.AppendLine("Volumen (gesamt):\t\t" + volumeSum + " Liter");
                sb.AppendLine("BBV (gesamt)\t\t" + binServicesSum);
                // Per-volume totals are listed in ascending volume order.
                foreach (var volume in binServicesSumByVolume.Keys.ToList().OrderBy(x => x))
                {
                    sb.AppendLine($"BBV ({volume}L)\t\t{binServicesSumByVolume[volume]}");
                }
                sb.AppendLine("2-Rad Behälter:\t\t" + count2Wheel);
                sb.AppendLine("4-Rad Behälter:\t\t" + count4Wheel);

                MessageBox.Show(sb.ToString(), "Auswahlübersicht", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);

            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen der Auswahlübersicht", ex);
            }
        }

        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Several text boxes share this handler and the one debouncer, so typing in any of
            // them restarts the same wait.
            this.debounceDispatcher.Debounce(this.UpdateList);
        }

        private void cbFilter_CheckedChanged(object sender, RoutedEventArgs e)
        {
            this.UpdateList();
        }

        private void searchBox_SearchStart()
        {
            this.UpdateList();
        }

        private void menuItemExportVatChanges_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Throwing UserErrorException sends the message through the catch below, so the
                // empty-selection case is reported in the same way as other failures.
                if (this.listCollectionVats.SelectedItems.Count == 0)
                {
                    throw new UserErrorException("Sie müssen zumindest einen Behälter auswählen");
                }

                CollectionVatChangesExportXUI exportXUI = new CollectionVatChangesExportXUI();
                // Initialize must get the selection before ShowDialog; the dialog is modal.
                exportXUI.Initialize(this.listCollectionVats.SelectedItems.Cast<CollectionVat>().ToList());
                exportXUI.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Neuaufstellungen exportieren'", ex);
            }
        }

        private void CollectionTariff_ItemPropertyChanged(LayerObject o, string propertyName)
        {
            this.Dispatcher.Invoke(() =>
            {
                // A tariff property change does not change which vats match, so the rows are only
                // redrawn instead of filtered again.
                this.listCollectionVats.Items.Refresh();
            });
        }

        private void BinType_ItemPropertyChanged(LayerObject o, string propertyName)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.listCollectionVats.Items.Refresh();
                // The type filter list is redrawn too, so renamed bin types show there as well.
                this.listTypeFilter.Refresh();
            });
        }

        private void BinTypeLayer_ItemsChanged(ILayer sender)
        {
            this.Dispatcher.Invoke(() =>
            {
                // The column and the filter list each get the current bin types, and the rows are
                // redrawn so their type cells show the changes.
                this.columnType.ItemsSource = Impl.Instance.Resources.GetAll<BinType>();
                this.listTypeFilter.ItemsSource = Impl.Instance.Resources.GetAll<BinType>();
                this.listCollectionVats.Items.Refresh();
            });
        }

        private void listTypeFilter_ItemIsCheckedChanged(object sender, EventArgs e)
        {
            // UpdateList catches its own errors, so this outer catch only sees failures outside
            // the dispatcher call.
            try
            {
                this.UpdateList();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Filtern der Behälterliste", ex);
            }
        }

        private void menuItemExportBinInventory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Receives a copied list of the selection and opens non-modally.
                var inventoryExport = new BinInventoryExportXUI(this.listCollectionVats.SelectedItems.Cast<CollectionVat>().ToList());
                inventoryExport.Show();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen des Behälterinventarsexport", ex);
            }
        }

        private void listBinTariffFilter_ItemIsCheckedChanged(object sender, EventArgs e)
        {
            this.UpdateList();
        }

        /// <summary>
        /// Öffnet den Dialog mit der Zusammenfassung einiger Behälterstatistiken aller ausgewählten Behälter.
        /// </summary>
        private void menuItemCollectionVatSummary_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike the other dialogs it gets the lazy Cast sequence rather than a list, so
                // what it sees depends on when it enumerates SelectedItems.
                CollectionVatSummaryXUI collectionVatSummaryXUI = new CollectionVatSummaryXUI(this.listCollectionVats.SelectedItems.Cast<CollectionVat>());
                collectionVatSummaryXUI.Show();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen der Behälter-Zusammenfassung", ex);
            }
        }

        /// <summary>
        /// Changing the tour selection refilters at once.
        /// </summary>
        private void cmbFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateList();
        }

        private void menuItemExportVatCounts_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The second constructor argument is passed as true; the dialog is modal and gets
                // a copied list of the selection.
                CollectionVatCountExportXUI collectionVatCountExportXUI = new CollectionVatCountExportXUI(this.listCollectionVats.SelectedItems.Cast<CollectionVat>().ToList(), true);
                collectionVatCountExportXUI.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }
    }
}
