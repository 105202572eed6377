/*
 * Edits one collection point in a WPF user control, across its address data, additional addresses,
 * bins and tour sequences. Initialize fills the combo boxes and grid columns from the shared
 * resource layers and subscribes to their change events and to the bin detail-view configuration,
 * and Dispose detaches those handlers again. Assigning SelectedObject swaps the DataContext and
 * moves the bin-list and bin-volume handlers from the old point to the new one, so the bin grid is
 * rebuilt as a sorted copy whenever the point's bin list changes. EffectiveDate feeds the
 * collections-per-year column converter, and the buttons open dialogs or save through
 * Impl.Instance.Resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Windows.Controls;
using zalnetec.awm.Data;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Gis.Geocoding;
using Zalnetec.Library.Data.Layers;
using zalnetec.awm.Waste;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Gis;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Validators;
using zalnetec.awm.Syralor;
using Zennetia.SyraLor;
using Zalnetec.Library.Logging;
using zalnetec.awm.Database;
using zalnetec.awm.Visuals;
using zalnetec.awm.Visuals.Converters;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Configuration;

namespace zalnetec.awm.Waste.CollectionPoints
{
    public partial class CollectionPointXUI : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Chooses between the point's full TourSequences and its ValidTourSequences in
        /// UpdateToursequences; it starts false and cbShowArchivedTourSequences_Click flips it on
        /// every click.
        /// </summary>
        private bool showArchivedTourSequences = false;
        /// <summary>
        /// Holds only the date part; it starts as today's date when the control is created and is
        /// truncated again by the EffectiveDate setter.
        /// </summary>
        private DateTime _effectiveDate = DateTime.Now.Date;
        /// <summary>
        /// Is created once and shared by every instance, because the converter takes the effective
        /// date through the binding's ConverterParameter and keeps no per-control state.
        /// </summary>
        private static readonly IValueConverter BinCollectionsPerYearConverter = new BinCollectionsPerYearConverter();

        public CollectionPointXUI()
        {
            // The binding and hint calls below reference named XAML elements, so they must run
            // after InitializeComponent has created them.
            InitializeComponent();
            UpdateCollectionsPerYearColumnBinding();
            UpdateEffectiveDateHint();
        }

        /// <summary>
        /// Stichtag für die Behälterliste.
        /// </summary>
        public DateTime EffectiveDate
        {
            get { return _effectiveDate; }
            set
            {
                // The time of day is dropped so that comparisons with DateTime.Now.Date in
                // UpdateEffectiveDateHint only look at the day.
                _effectiveDate = value.Date;
                // The binding has to be built anew because a Binding's ConverterParameter is fixed
                // once the binding exists, so a new date only reaches the converter through a
                // fresh binding.
                UpdateCollectionsPerYearColumnBinding();
                UpdateEffectiveDateHint();
            }
        }

        /// <summary>
        /// Returns the date part of the stored value; the setter already truncates it, so this
        /// matches _effectiveDate.
        /// </summary>
        private DateTime EffectiveDateForDisplay
        {
            get { return _effectiveDate.Date; }
        }

        /// <summary>
        /// Must run once before the control is used: it fills every lookup list and registers
        /// handlers on the shared layers, which stay attached until Dispose is called.
        /// </summary>
        public void Initialize()
        {
            cmbCountry.ItemsSource = CountryNames.GetAllCountries();
            cmbSide.ItemsSource = EnumExtensions.GetDescriptions(typeof(CollectionSide));
            cmbType.ItemsSource = Impl.Instance.Resources.GetAll<CollectionPointType>();
            cmbWeekParity.ItemsSource = EnumExtensions.GetDescriptions(typeof(WeekParity));
            cmbService.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<CollectionService>();
            columnTourSequenceTour.ItemsSource = Impl.Instance.Resources.GetAll<Tour>();
            columnVatFraction.ItemsSource = Impl.Instance.Resources.GetAll<Fraction>();
            columnVatType.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<zalnetec.awm.Waste.Management.BinType>();
            cmbIndustryBranch.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<zalnetec.awm.Waste.Management.IndustryBranch>();
            columnService.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<CollectionService>();

            // These subscriptions keep the combo boxes and grid columns up to date when the shared
            // resource layers change. The Dispose method below unsubscribes them.
            Impl.Instance.Resources.GetILayer<Fraction>().ItemsChanged += new LayerDelegates.LayerItemsChangedEventHandler(FractionLayer_ItemsChanged);
            // Each handler is added as a new delegate instance; Dispose can remove it with another
            // new instance because delegates that share a target and method compare equal.
            Impl.Instance.Resources.GetILayer<zalnetec.awm.Waste.Management.BinType>().ItemsChanged += new LayerDelegates.LayerItemsChangedEventHandler(BinTypeLayer_ItemsChanged);
            Impl.Instance.Resources.GetILayer<CollectionPointType>().ItemsChanged += new LayerDelegates.LayerItemsChangedEventHandler(CollectionPointTypes_ItemsChanged);
            Impl.Instance.Resources.GetILayer<CollectionService>().ItemsChanged += new LayerDelegates.LayerItemsChangedEventHandler(CollectionService_ItemsChanged);
            Impl.Instance.Resources.GetILayer<Tour>().ItemsChanged += new LayerDelegates.LayerItemsChangedEventHandler(Tours_ItemsChanged);
            Impl.Instance.Resources.GetILayer<CollectionService>().ItemPropertyChanged += new LayerDelegates.LayerItemPropertyChangedEventHandler(CollectionService_ItemPropertyChanged);
            Impl.Instance.Resources.GetILayer<CollectionPointType>().ItemPropertyChanged += new LayerDelegates.LayerItemPropertyChangedEventHandler(CollectionPointType_ItemPropertyChanged);
            // Applies the current detail-view configuration once here; later changes arrive
            // through the PropertyChanged subscription on the next line.
            UpdateColumnVisibility();
            PrisatraLibraryConfiguration.Instance.CollectionVats.DetailsView.PropertyChanged += DetailsViewColumnVisibility_PropertyChanged;
            // Runs after the item sources are set, so the permission-based read-only and enabled
            // states are applied to controls that already exist.
            ApplyUac();
        }

        /// <summary>
        /// Mirrors Initialize and the SelectedObject setter; calling it without a prior Initialize
        /// is harmless, because removing a handler that was never added has no effect on a .NET
        /// event.
        /// </summary>
        public void Dispose()
        {
            // The layer and configuration handlers and the current point's bin handlers are detached here.
            Impl.Instance.Resources.GetILayer<Fraction>().ItemsChanged -= new LayerDelegates.LayerItemsChangedEventHandler(FractionLayer_ItemsChanged);
            Impl.Instance.Resources.GetILayer<zalnetec.awm.Waste.Management.BinType>().ItemsChanged -= new LayerDelegates.LayerItemsChangedEventHandler(BinTypeLayer_ItemsChanged);
            Impl.Instance.Resources.GetILayer<CollectionPointType>().ItemsChanged -= new LayerDelegates.LayerItemsChangedEventHandler(CollectionPointTypes_ItemsChanged);
            Impl.Instance.Resources.GetILayer<CollectionService>().ItemsChanged -= new LayerDelegates.LayerItemsChangedEventHandler(CollectionService_ItemsChanged);
            Impl.Instance.Resources.GetILayer<Tour>().ItemsChanged -= new LayerDelegates.LayerItemsChangedEventHandler(Tours_ItemsChanged);
            Impl.Instance.Resources.GetILayer<CollectionService>().ItemPropertyChanged -= new LayerDelegates.LayerItemPropertyChangedEventHandler(CollectionService_ItemPropertyChanged);
            Impl.Instance.Resources.GetILayer<CollectionPointType>().ItemPropertyChanged -= new LayerDelegates.LayerItemPropertyChangedEventHandler(CollectionPointType_ItemPropertyChanged);
            PrisatraLibraryConfiguration.Instance.CollectionVats.DetailsView.PropertyChanged -= DetailsViewColumnVisibility_PropertyChanged;
            // Only the bin handlers of the point currently in the DataContext are detached;
            // handlers of earlier points were already removed by the SelectedObject setter when it
            // switched points.
            if (SelectedObject != null)
            {
                SelectedObject.Vats.ListChanged -= new ListChangedEventHandler(vatListChanged);
                SelectedObject.Vats.BeforeRemove -= new EventHandler<ListChangedEventArgs>(vatListBeforeRemoveItem);
                foreach (CollectionVat v in SelectedObject.Vats)
                {
                    v.VolumeChanged -= CollectionVat_VolumeChanged;
                }
            }
        }

        /// <summary>
        /// Layer events may be raised on a thread other than the UI thread, so this and the other
        /// layer handlers use Dispatcher.Invoke, which runs the update on the UI thread and waits
        /// for it.
        /// </summary>
        private void Tours_ItemsChanged(ILayer sender)
        {
            Dispatcher.Invoke(() => columnTourSequenceTour.ItemsSource = sender.All(true));
        }

        /// <summary>
        /// Refreshes the type combo box when a property of an existing type changes, so renamed
        /// items show their new text without the list being replaced.
        /// </summary>
        private void CollectionPointType_ItemPropertyChanged(LayerObject o, string propertyName)
        {
            this.Dispatcher.Invoke(() => cmbType.Refresh());
        }

        private void CollectionService_ItemPropertyChanged(LayerObject o, string propertyName)
        {
            this.Dispatcher.Invoke(() => cmbService.Refresh());
        }

        /// <summary>
        /// Any property change on the detail-view configuration re-applies all ten column
        /// visibilities, not only the one that changed.
        /// </summary>
        private void DetailsViewColumnVisibility_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateColumnVisibility();
        }

        private void UpdateColumnVisibility()
        {
            // Goes through the dispatcher because the configuration's PropertyChanged may be
            // raised off the UI thread; from Initialize it runs synchronously on the UI thread.
            this.Dispatcher.Invoke(() =>
            {
                UacVisualHelper.SetVisibility(columnVatId, PrisatraLibraryConfiguration.Instance.CollectionVats.DetailsView.ShowId);
                UacVisualHelper.SetVisibility(columnVatNumber, PrisatraLibraryConfiguration.Instance.CollectionVats.DetailsView.ShowNumber);
                UacVisualHelper.SetVisibility(columnVatRFID, PrisatraLibraryConfiguration.Instance.CollectionVats.DetailsView.ShowRFIDHex);
                UacVisualHelper.SetVisibility(columnVatFraction, PrisatraLibraryConfiguration.Instance.CollectionVats.DetailsView.ShowFraction);
                UacVisualHelper.SetVisibility(columnVatWeight1, PrisatraLibraryConfiguration.Instance.CollectionVats.DetailsView.ShowWeight1);
                UacVisualHelper.SetVisibility(columnVatWeight2, PrisatraLibraryConfiguration.Instance.CollectionVats.DetailsView.ShowWeight2);
                UacVisualHelper.SetVisibility(columnVatVolume, PrisatraLibraryConfiguration.Instance.CollectionVats.DetailsView.ShowVolume);
                UacVisualHelper.SetVisibility(columnVatType, PrisatraLibraryConfiguration.Instance.CollectionVats.DetailsView.ShowBinType);
                UacVisualHelper.SetVisibility(columnService, PrisatraLibraryConfiguration.Instance.CollectionVats.DetailsView.ShowService);
                UacVisualHelper.SetVisibility(columnVatOwnername, PrisatraLibraryConfiguration.Instance.CollectionVats.DetailsView.ShowOwnername);
            });
        }

        /// <summary>
        /// Both the service combo box and the service grid column receive a fresh list that
        /// includes the empty entry, so a point or bin can still be left without a service.
        /// </summary>
        private void CollectionService_ItemsChanged(ILayer sender)
        {
            Dispatcher.Invoke(() =>
            {
                cmbService.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<CollectionService>();
                columnService.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<CollectionService>();
            }
            );
        }

        private void CollectionPointTypes_ItemsChanged(ILayer sender)
        {
            Dispatcher.Invoke(() =>
                cmbType.ItemsSource = Impl.Instance.Resources.GetAll<CollectionPointType>()
            );
        }

        /// <summary>
        /// Maps permission checks onto visibility, read-only and enabled states; it runs at the end
        /// of Initialize and can be called again to re-apply the rules.
        /// </summary>
        public void ApplyUac()
        {
            UacVisualHelper.SetVisibility(buttonNewVat, Impl.Instance.IsUacAllowed("bins.Create") && Impl.Instance.IsUacAllowed("CollectionPoints.ChangeBins"));
            UacVisualHelper.SetVisibility(buttonRemoveVat, Impl.Instance.IsUacAllowed("CollectionPoints.ChangeBins"));
            UacVisualHelper.SetVisibility(buttonNewAddAdr, Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
            UacVisualHelper.SetVisibility(buttonDeleteAddAdr, Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
            UacVisualHelper.SetVisibility(buttonAddTour, Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
            UacVisualHelper.SetVisibility(buttonRemoveTour, Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
            // buttonNewVat and buttonRemoveVat are set a second time here and below, and these
            // later calls decide their final visibility: both need CollectionPoints.Change
            // together with the matching bins permission.
            UacVisualHelper.SetVisibility(buttonNewVat, Impl.Instance.IsUacAllowed("CollectionPoints.Change") && Impl.Instance.IsUacAllowed("bins.Create"));
            UacVisualHelper.SetVisibility(buttonGenerateVats, Impl.Instance.IsUacAllowed("CollectionPoints.Change") && Impl.Instance.IsUacAllowed("bins.Create"));
            UacVisualHelper.SetVisibility(buttonChangeVats, Impl.Instance.IsUacAllowed("CollectionPoints.Change") && Impl.Instance.IsUacAllowed("bins.Change"));
            UacVisualHelper.SetVisibility(buttonRemoveVat, Impl.Instance.IsUacAllowed("CollectionPoints.Change") && Impl.Instance.IsUacAllowed("bins.Change"));
            UacVisualHelper.SetVisibility(cbIsBagCollectionPoint, Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
            UacVisualHelper.SetVisibility(buttonResolveStreetName, Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
            UacVisualHelper.SetVisibility(buttonGeocode, Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
            UacVisualHelper.SetVisibility(buttonReverseGeocode, Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
            UacVisualHelper.SetVisibility(buttonUpdateRemoteGeocoding, Impl.Instance.IsUacAllowed("CollectionPoints.Change"));

            // Every bin grid column becomes read-only when the bins change permission is missing,
            // whatever the collection-point permissions are.
            foreach (Microsoft.Windows.Controls.DataGridColumn c in listVats.Columns)
            {
                UacVisualHelper.SetReadOnly(c, !Impl.Instance.IsUacAllowed("bins.change"));
            }

            // Tour columns stay editable when either permission is granted and become read-only
            // only when both are missing.
            foreach (Microsoft.Windows.Controls.DataGridColumn c in listTours.Columns)
            {
                UacVisualHelper.SetReadOnly(c, !Impl.Instance.IsUacAllowed("tours.change")
                    && !Impl.Instance.IsUacAllowed("collectionpoints.change"));
            }


            // Walks all UI elements inside every tab, so text boxes, combo boxes and check boxes
            // that are added to a tab later are covered without further code here.
            foreach (TabItem t in tabs.Items)
            {
                foreach (DependencyObject o in WPFVisualHelper.GetUIElements(t))
                {
                    if (o is TextBox)
                    {
                        UacVisualHelper.SetReadOnly((o as TextBox), !Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
                    }
                    else if (o is ComboBox)
                    {
                        UacVisualHelper.SetEnabled((o as ComboBox), Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
                    }
                    else if (o is CheckBox)
                    {
                        UacVisualHelper.SetReadOnly((o as CheckBox), !Impl.Instance.IsUacAllowed("CollectionPoints.change"));
                    }
                }
            }

            // The country combo box is handled again through SetReadOnly; it was already disabled
            // by the tab walk above when it lies inside one of the tabs.
            UacVisualHelper.SetReadOnly(cmbCountry, !Impl.Instance.IsUacAllowed("collectionpoints.change"));
        }

        private void FractionLayer_ItemsChanged(ILayer sender)
        {
            Dispatcher.Invoke(() => columnVatFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Fraction>());
        }

        private void BinTypeLayer_ItemsChanged(ILayer sender)
        {
            Dispatcher.Invoke(() => columnVatType.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<zalnetec.awm.Waste.Management.BinType>());
        }

        /// <summary>
        /// Pending cell edits in the three grids are written to their items; the SelectedObject
        /// setter calls this before switching points so that edits land in the old point.
        /// </summary>
        public void CommitChanges()
        {
            listAdditionalAddress.CommitEdit();
            listVats.CommitEdit();
            listTours.CommitEdit();
        }

        /// <summary>
        /// Drops pending cell edits in the three grids without writing them to their items.
        /// </summary>
        public void CancelEdit()
        {
            listAdditionalAddress.CancelEdit();
            listVats.CancelEdit();
            listTours.CancelEdit();
        }

        //CollectionPoint DataContext
        public CollectionPoint SelectedObject
        {
            // The DataContext is the only storage for the point; if anything other than a
            // CollectionPoint is set as DataContext, this returns null.
            get
            {
                return DataContext as CollectionPoint;
            }
            set
            {
                // The old point's handlers are removed first, so a point that is shown again later
                // does not end up with its handlers attached twice.
                CollectionPoint a = DataContext as CollectionPoint;
                if (a != null)
                {
                    a.Vats.ListChanged -= new ListChangedEventHandler(vatListChanged);
                    a.Vats.BeforeRemove -= new EventHandler<ListChangedEventArgs>(vatListBeforeRemoveItem);
                    foreach (CollectionVat v in a.Vats)
                    {
                        v.VolumeChanged -= CollectionVat_VolumeChanged;
                    }
                }

                // Commits before DataContext changes, because the grids still edit the old point's
                // items at this moment.
                CommitChanges();
                DataContext = value;
                // With no point the whole control is disabled, so the button handlers that
                // dereference SelectedObject cannot be reached through the UI.
                IsEnabled = DataContext != null;
                if (value != null)
                {
                    value.Vats.ListChanged += new ListChangedEventHandler(vatListChanged);

                    value.Vats.BeforeRemove += new EventHandler<ListChangedEventArgs>(vatListBeforeRemoveItem);
                    foreach (CollectionVat v in value.Vats)
                    {
                        v.VolumeChanged += CollectionVat_VolumeChanged;
                    }
                    // A null event argument means no ItemAdded case, so this call only fills the
                    // bin grid for the new point and attaches no extra volume handler.
                    vatListChanged(this, null);
                    listAdditionalAddress.ItemsSource = value.AdditionalAddresses;
                }

                // Clears the additional-address grid so it does not keep showing the previous
                // point's addresses.
                if (value == null)
                {
                    listAdditionalAddress.ItemsSource = null;
                }

                // Rebuilds the tour grid for the new point, or clears it when the value is null.
                UpdateToursequences();
            }
        }

        /// <summary>
        /// A new handler object is created for every volume change, so no state is carried from one
        /// change to the next.
        /// </summary>
        private void CollectionVat_VolumeChanged(CollectionVat vat)
        {
            new CollectionVatVolumeChangedHandler().HandleVatVolumeChanged(vat);
        }

        /// <summary>
        /// Runs before the removal while the item is still at e.NewIndex, which is the only moment
        /// its volume handler can still be reached by index.
        /// </summary>
        private void vatListBeforeRemoveItem(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                SelectedObject.Vats[e.NewIndex].VolumeChanged -= CollectionVat_VolumeChanged;
            }
        }

        /// <summary>
        /// Rebuilds the bin grid as a new list sorted by Fraction rather than binding to the live
        /// Vats list, so each add, remove or change replaces the grid's whole item source.
        /// </summary>
        private void vatListChanged(object sender, ListChangedEventArgs e)
        {
            try
            {
                // BeginInvoke queues the work on the UI thread and returns at once, so the rebuild
                // happens after the list change has finished; exceptions inside it are caught and
                // logged by the inner handler.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        if (SelectedObject != null)
                        {
                            listVats.ItemsSource = SelectedObject.Vats.OrderBy(v => v.Fraction).ToList();
                        }
                        else
                        {
                            listVats.ItemsSource = null;
                        }

                        // The null-conditional check covers the call from the SelectedObject
                        // setter, which passes null; only additions attach a volume handler,
                        // because removals are handled in vatListBeforeRemoveItem.
                        if (e?.ListChangedType == ListChangedType.ItemAdded)
                        {
                            var point = SelectedObject;
                            if (point != null)
                            {
                                point.Vats[e.NewIndex].VolumeChanged += CollectionVat_VolumeChanged;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.GetLogger().Error(ex);
                    }

                }));
            }
            catch (Exception ex)
            {
                // Only catches failures while queuing the work; errors in the queued code itself
                // are logged by the inner catch.
                this.GetLogger().Error(ex);
            }
        }

        /// <summary>
        /// Aktualisiert die Anzeige der Ansprechhäufigkeit in der Behälterliste abhängig vom eingestellten Stichtag.
        /// </summary>
        private void UpdateCollectionsPerYearColumnBinding()
        {
            // Binds the whole ServiceInfos collection and lets the converter compute the
            // collections per year for the date passed as ConverterParameter; OneWay means the
            // grid never writes back through this column.
            columnVatCollectionsPerYear.Binding = new Binding("ServiceInfos")
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = BinCollectionsPerYearConverter,
                ConverterParameter = EffectiveDateForDisplay
            };
        }

        /// <summary>
        /// Aktualisieren des Hinweistextes nach dem Führenden Stichtag.
        /// </summary>
        private void UpdateEffectiveDateHint()
        {
            // Guards against a call before the label exists; after InitializeComponent in the
            // constructor the label is normally present.
            if (lblVatEffectiveDateHint == null) return;
            // The hint is shown only when the effective date differs from today and is written as
            // day.month.year; for today the label is cleared.
            lblVatEffectiveDateHint.Content = (EffectiveDateForDisplay != DateTime.Now.Date) ? $"Behälterbestand zum Stichtag {EffectiveDateForDisplay:dd.MM.yyyy}": "";
        }

        /// <summary>
        /// The new address copies country, city and zip code from the point's main address and is
        /// then selected and scrolled into view so it can be edited right away.
        /// </summary>
        private void buttonNewAddAdr_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                AddressInformation a = new AddressInformation();
                a.Country = SelectedObject.Address.Country;
                a.City = SelectedObject.Address.City;
                a.Zipcode = SelectedObject.Address.Zipcode;
                this.SelectedObject.AdditionalAddresses.Add(a);
                this.listAdditionalAddress.SelectedItem = a;
                this.listAdditionalAddress.ScrollIntoView(a);
            }
            catch (Exception x)
            {
                ExceptionXUI.Show("Fehler", x);
            }
        }

        private void buttonDeleteAddAdr_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Nothing happens without a selection; the confirmation dialog is shown once for
                // all selected addresses together.
                if (this.listAdditionalAddress.SelectedItems != null && this.listAdditionalAddress.SelectedItems.Count > 0)
                {
                    if (MessageBox.Show("Sind Sie sicher dass Sie die ausgewählten Zusatzadressen löschen möchten?", "Zusatzadressen löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // The selection is copied with ToList first, because removing items while
                        // enumerating the live SelectedItems collection would change it during the
                        // loop.
                        foreach (AddressInformation a in listAdditionalAddress.SelectedItems.Cast<AddressInformation>().ToList())
                        {
                            if (a != null)
                            {
                                SelectedObject.AdditionalAddresses.Remove(a);
                                // The grid is refreshed after every single removal so its view
                                // matches AdditionalAddresses.
                                this.listAdditionalAddress.Items.Refresh();
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                ExceptionXUI.Show("Fehler beim Löschen einer Zusatzadresse", x);
            }
        }

        /// <summary>
        /// Creates a bin preset with the point's most common volume, edits it in a modal dialog,
        /// and on save possibly applies a standard weight, adds a default service, validates,
        /// records the move into this point and saves.
        /// </summary>
        private void buttonNewVat_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // häufigstes Volumen der vorhandenen Behälter ermitteln
                var mostCommonVolume = SelectedObject.Vats.GroupBy(v => v.Volume)
                                    .OrderByDescending(g => g.Count())
                                    .Select(g => g.Key)
                                    .FirstOrDefault();


                // mostCommonVolume from above: volumes 240, 240 and 120 give 240; on a tie such as
                // 120 and 240 the group met first wins, because GroupBy keeps first-appearance
                // order and OrderByDescending is stable; with no bins it is the type's default
                // value.
                var newVat = CollectionVatHelper.Create();
                newVat.Volume = mostCommonVolume;
                var vatUI = new CollectionVatXUI();
                vatUI.Initialize();
                vatUI.SelectedObject = newVat;
                ContentBoxXUI ContentBox = new ContentBoxXUI("Neuer Behälter", vatUI, true)
                {
                    CloseOnSave = true,
                    Width = 500,
                    Height = 650
                };
                // The handler's result reports success: true after a successful save, false when
                // any step throws, with the error shown through ExceptionXUI.
                ContentBox.ButtonSaveClicked += new BooleanEventHandler(() =>
                {
                    try
                    {
                        // CalculateWeight returns the entered weight unchanged when it is
                        // positive, so the question below only comes up for bins without a
                        // positive weight that have a matching BinValues entry.
                        double newStandardWeight = CalculateWeight(vatUI.SelectedObject.Fraction, vatUI.SelectedObject.Volume, vatUI.SelectedObject.Weight);
                        if (newStandardWeight != vatUI.SelectedObject.Weight)
                        {
                            if (MessageBox.Show($"Für diesen Behälter können Sie das Standardgewicht {newStandardWeight} kg aus der Liste 'Behältereigenschaften' verwenden. Wollen Sie dieses Gewicht übernehmen?", "Standardgewicht übernehmen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                vatUI.SelectedObject.Weight = newStandardWeight;
                            }
                        }

                        //legt direkt einen Service an
                        if (!vatUI.SelectedObject.ServiceInfos.Any())
                        {
                            // A bin without service entries receives one empty BinServiceInfo
                            // before validation.
                            vatUI.SelectedObject.ServiceInfos.Add(new BinServiceInfo());
                        }

                        // Validation runs after the defaults above have been filled; when it
                        // throws, the catch below shows the error and nothing is saved.
                        new CollectionVatValidator().Validate(vatUI.SelectedObject);

                        // The movement is recorded only when the bin is not yet in this point's
                        // list, so a bin that is already there gets no second movement.
                        if (!SelectedObject.Vats.Contains(vatUI.SelectedObject))
                        {
                            vatUI.SelectedObject.Movements.Add(
                            CollectionVatHelper.Move(vatUI.SelectedObject, null, SelectedObject));
                        }


                        // Saves whichever collection point the bin refers to after the movement
                        // step, not SelectedObject directly.
                        Impl.Instance.Resources.Save(vatUI.SelectedObject.CollectionPoint);

                        return true;
                    }
                    catch (Exception x)
                    {
                        ExceptionXUI.Show("Fehler beim Speichern des Behälters", x);
                    }
                    return false;
                });

                ContentBox.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen des neuen Behälters", ex);
            }
        }

        /// <summary>
        /// Rules: a positive weight is kept; without a fraction the given weight is kept; otherwise
        /// the first BinValues entry with the same fraction and volume is used, either
        /// city-independent (empty City) or matching this point's city, where an entry for the
        /// point's city wins over a city-independent one. If no entry matches, the
        /// given weight is returned. Example: weight 0, fraction with a 240 volume entry of 12 kg
        /// gives 12.
        /// </summary>
        private double CalculateWeight(Fraction fraction, double volume, double weight)
        {
            // Only a positive weight counts as entered; zero and negative weights go on to the
            // lookup.
            if (weight > 0) return weight;

            if (fraction == null) return weight;

            // Sorting by IsNullOrEmpty puts city entries (false) ahead of city-independent ones
            // (true); with a city entry of 14 kg and a general entry of 12 kg for the same
            // fraction and volume, the result is 14.
            var weightInfo = Impl.Instance.Resources.GetAll<BinValues>().Where(v => v.Fraction.Id == fraction.Id && v.Volume == volume && (String.IsNullOrEmpty(v.City) || v.City == this.SelectedObject.Address.City)).OrderBy(v => String.IsNullOrEmpty(v.City)).FirstOrDefault();

            // With no matching entry the original weight comes back, which can be zero or
            // negative.
            return weightInfo?.Weight ?? weight;
        }

        /// <summary>
        /// Hands all selected bins to CollectionVatHelper.Delete in one call after a single
        /// confirmation and then saves the point.
        /// </summary>
        private void buttonDeleteVat_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (listVats.SelectedItems.Count > 0)
                {
                    if (MessageBox.Show("Sind Sie sicher dass Sie die ausgewählten Behälter vollständig löschen möchten?", "Behälter löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // GetSelectedItems collects the selected rows as CollectionVat items for
                        // the delete call.
                        CollectionVatHelper.Delete(listVats.GetSelectedItems<CollectionVat>());
                        Impl.Instance.Resources.Save(SelectedObject);
                    }
                }
            }
            catch (Exception x)
            {
                ExceptionXUI.Show("Fehler beim Löschen der Behälters", x);
            }
        }

        /// <summary>
        /// Lets a host react to a request to show one bin; this control only raises the event and
        /// does not navigate itself.
        /// </summary>
        public event DataEventHandler<CollectionVat> JumpToVatRequested;

        /// <summary>
        /// The event is raised with this control as sender only when at least one handler is
        /// attached.
        /// </summary>
        protected void OnJumpToVatRequested(CollectionVat vat)
        {
            if (JumpToVatRequested != null) JumpToVatRequested(this, vat);
        }

        /// <summary>
        /// Selecting the whole text on focus lets typing replace the old value instead of adding to
        /// it.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// Raises the jump request for the current row only; with several rows selected only
        /// SelectedItem is passed on.
        /// </summary>
        private void menuItemJumpToVat_Click(object sender, RoutedEventArgs e)
        {
            if (listVats.SelectedItem != null)
            {
                OnJumpToVatRequested(listVats.SelectedItem as CollectionVat);
            }
        }

        /// <summary>
        /// The check on SelectedItem only makes sure that something is selected; all selected bins
        /// are passed to the move dialog.
        /// </summary>
        private void menuItemMoveVat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listVats.SelectedItem != null)
                {
                    var vats = listVats.SelectedItems.Cast<CollectionVat>().ToList();
                    CollectionVatMoveXUI moveUI = new CollectionVatMoveXUI(vats);
                    moveUI.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Verschieben des Behälters", ex);
            }
        }

        /// <summary>
        /// Opens the selected bin in a modal dialog and saves only the bin itself when the user
        /// clicks save.
        /// </summary>
        private void menuItemEditVat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listVats.SelectedItem != null)
                {
                    CollectionVatXUI vatUI = new CollectionVatXUI();
                    vatUI.Initialize();
                    vatUI.SelectedObject = listVats.SelectedItem as CollectionVat;
                    ContentBoxXUI ContentBox = new ContentBoxXUI("Behälter bearbeiten", vatUI, true)
                    {
                        Width = 500,
                        Height = 650
                    };
                    // Returns true after a successful save and false after an error has been
                    // shown.
                    ContentBox.ButtonSaveClicked += new BooleanEventHandler(() =>
                    {
                        try
                        {
                            Impl.Instance.Resources.Save(vatUI.SelectedObject);
                            return true;
                        }
                        catch (Exception x)
                        {
                            ExceptionXUI.Show("Fehler", x);
                            return false;
                        }
                    });
                    ContentBox.CloseOnSave = true;
                    ContentBox.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Laden des Dialogs 'Behälter bearbeiten'", ex);
            }
        }

        /// <summary>
        /// Copies the selected bin through CollectionVatHelper.Create with it as the template and
        /// records a movement into this point; nothing is saved here.
        /// </summary>
        private void menuItemDuplicateVat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listVats.SelectedItem != null)
                {
                    var newVat = CollectionVatHelper.Create(null, listVats.SelectedItem as CollectionVat);
                    newVat.Movements.Add(
                    CollectionVatHelper.Move(newVat, null, SelectedObject));
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Duplizieren des Behälters", ex);
            }
        }

        /// <summary>
        /// Opens the bin generator for this single point; Show is not modal, so this method returns
        /// while the generator window stays open.
        /// </summary>
        private void buttonGenerateVats_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (SelectedObject != null)
                {
                    var gen = new BinGeneratorXUI(new List<CollectionPoint>() { SelectedObject });
                    gen.Show();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Behälter generieren'", ex);
            }
        }

        /// <summary>
        /// Works on the selected bins, or on all of the point's bins when none are selected; both
        /// are copied into lists before the modal dialog opens.
        /// </summary>
        private void buttonChangeVats_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (SelectedObject != null)
                {
                    IEnumerable<CollectionVat> vatsToChange = SelectedObject.Vats.ToList();
                    if (listVats.SelectedItems.Count > 0)
                    {
                        vatsToChange = listVats.SelectedItems.Cast<CollectionVat>().ToList();
                    }

                    var gen = new CollectionVatExchangeXUI(SelectedObject, vatsToChange);
                    gen.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Behälter generieren'", ex);
            }
        }

        /// <summary>
        /// Computes the position from the address: the point is passed as the only AddressLocation
        /// item, and the geocoder writes its result to the point.
        /// </summary>
        private void buttonGeocode_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                AddressGeoCoder geocoder = new AddressGeoCoder();
                geocoder.Direction = GeoCodingDirection.Positionsberechnung;
                geocoder.Items = new List<AddressLocation>();
                geocoder.Items.Add(this.SelectedObject);
                geocoder.Execute();
            }
            catch (Exception x)
            {
                ExceptionXUI.Show("Fehler beim Ermitteln der Position anhand der Adresse", x);
            }
        }

        /// <summary>
        /// Computes the address from the position and offers to rename the point after its new
        /// address only when no item is left unresolved.
        /// </summary>
        private void buttonReverseGeocode_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                AddressGeoCoder geocoder = new AddressGeoCoder();
                geocoder.Direction = GeoCodingDirection.Adressberechnung;
                geocoder.Items = new List<AddressLocation>();
                geocoder.Items.Add(this.SelectedObject);
                geocoder.Execute();
                // With a single item, an empty Unresolved collection means the point's address was
                // resolved.
                if (geocoder.Unresolved.Count() == 0)
                {
                    if (MessageBox.Show("Wollen Sie den Namen der Sammelstelle anhand der neuen Adressinformation aktualisieren?", "Name aktualisieren", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        this.SelectedObject.Name = this.SelectedObject.Address.ToString();
                    }
                }
            }
            catch (Exception x)
            {
                ExceptionXUI.Show("Fehler beim Ermitteln der Adresse anhand der Position", x);
            }
        }

        /// <summary>
        /// A cancelled dialog changes nothing; text that IsLatLon rejects raises a
        /// UserErrorException, which the catch below shows, so the position keeps its old value.
        /// </summary>
        private void txtPosition_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SimpleTextInputXUI input = new SimpleTextInputXUI("Koordinate eingeben", false);

                if (input.ShowDialog() == true)
                {
                    if (!input.Value.IsLatLon())
                    {
                        throw new UserErrorException("Der Text enthält kein gültiges Format für eine GPS-Koordinate!");
                    }
                    this.SelectedObject.Position = input.Value.ToLatLon();
                }
            }
            catch (Exception x)
            {
                ExceptionXUI.Show("Fehler beim Aktualisieren der Koordinate", x);
            }
        }

        /// <summary>
        /// Works like txtPosition_MouseDoubleClick but writes the parsed coordinate to PickupPoint.
        /// </summary>
        private void txtPickupPoint_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SimpleTextInputXUI input = new SimpleTextInputXUI("Koordinate eingeben", false);

                if (input.ShowDialog() == true)
                {
                    if (!input.Value.IsLatLon())
                    {
                        throw new UserErrorException("Der Text enthält kein gültiges Format für eine GPS-Koordinate!");
                    }
                    this.SelectedObject.PickupPoint = input.Value.ToLatLon();
                }
            }
            catch (Exception x)
            {
                ExceptionXUI.Show("Fehler beim Aktualisieren der Koordinate", x);
            }
        }

        /// <summary>
        /// After confirmation the pickup point is set to LatLon.Empty instead of being removed.
        /// </summary>
        private void buttonResetPickupPoint_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (MessageBox.Show("Sind Sie sicher, dass Sie den Abholpunkt zurücksetzen/löschen wollen?", "Abholpunkt zurücksetzen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    this.SelectedObject.PickupPoint = LatLon.Empty;
                }
            }
            catch (Exception x)
            {
                ExceptionXUI.Show("Fehler beim Zurücksetzen des Abholpunktes", x);
            }
        }

        /// <summary>
        /// Switches the tab control to the address tab.
        /// </summary>
        public void SelectAddressTab()
        {
            this.tabs.SelectedItem = tabAddress;
        }

        /// <summary>
        /// Switches the tab control to the bins tab.
        /// </summary>
        public void SelectVatsTab()
        {
            this.tabs.SelectedItem = tabVats;
        }

        /// <summary>
        /// Unlike buttonDeleteVat_MouseDown, this hands the selected bins to
        /// CollectionVatHelper.Delete one at a time and saves the point once after the loop.
        /// </summary>
        private void buttonRemoveVat_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var msg = "Sind Sie sicher dass Sie die ausgewählten Behälter löschen möchten?";
                var vats = listVats.GetSelectedItems<CollectionVat>();

                // The selection is read before the confirmation dialog, so the bins taken are
                // those selected when the button was released.
                if (vats.Count > 0)
                {
                    if (MessageBox.Show(msg, "Behälter löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        foreach (var vat in vats)
                        {
                            CollectionVatHelper.Delete(vat);
                        }
                        
                        Impl.Instance.Resources.Save(SelectedObject);
                    }
                }
            }
            catch (Exception x)
            {
                ExceptionXUI.Show("Fehler beim Entfernen der Behälters", x);
            }
        }

        /// <summary>
        /// Sends the point's current address and position to the geocoding service; success or
        /// failure is reported in a message box, and exceptions are shown separately.
        /// </summary>
        private void buttonUpdateRemoteGeocoding_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var service = new ZalnetecGeoCodingService(100);
                if (service.SaveGeocodedAddress(SelectedObject.Address, SelectedObject.Position))
                {
                    MessageBox.Show("Aktualisierung erfolgreich - vielen Dank!");
                }
                else
                {
                    MessageBox.Show("Bei der Aktualisierung ist ein Fehler aufgetreten.  Beachten Sie, dass Adressen mit ungültigen Positionen nicht verarbeitet werden können!");
                }
            }
            catch (Exception x)
            {
                ExceptionXUI.Show("Fehler beim Aktualisieren der Koordinate auf dem Server!", x);
            }
        }

        /// <summary>
        /// Automatisch den vollständigen Straßennamen der Sammelstelle anhand der übergebenen Adresse finden.
        /// </summary>
        private void buttonResolveStreetName_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Picks the street name of the point's city that is most similar to the current street
            // spelling and offers it to the user; the current value stays the fallback.
            try
            {
                var streetCitycodes = ((PrisatraDatabaseFacade)Impl.Instance.Resources.Database).GetStreets("");

                // Starts at zero, so only a candidate with a positive similarity can replace the
                // current street; on equal similarity the first candidate found is kept.
                double bestMatchDistance = 0;
                string bestMatch = SelectedObject.Address.Street;

                foreach (var street in streetCitycodes.Where(x => x.CityName == this.SelectedObject.Address.City).Select(x => x.StreetName))
                {
                    // Higher values mean closer spellings: with similarities of 0.8 for one street
                    // and 0.3 for another, the 0.8 street is chosen.
                    double distance = street.DamerauLevenshteinSimilarity(SelectedObject.Address.Street);
                    if (distance > bestMatchDistance)
                    {
                        bestMatch = street;
                        bestMatchDistance = distance;
                    }
                }

                // No question is asked when no better spelling was found or the best match is
                // already the current name.
                if (bestMatch != SelectedObject.Address.Street)
                {
                    if(MessageBox.Show("Es wurde folgende Schreibweise für den Straßennamen gefunden:\r\n" + bestMatch +  "\r\nWollen Sie diese Schreibweise verwenden?", "Straßenname gefunden", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        SelectedObject.Address.Street = bestMatch;
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auflösen des Straßennamens", ex);
            }
        }


        /// <summary>
        /// Adds the tour chosen in the dialog to the point, with the point's pickup point and its
        /// description and the current time, then rebuilds the tour grid.
        /// </summary>
        private void buttonAddTour_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SelectTourXUI xui = new SelectTourXUI();
                if (xui.ShowDialog() == true)
                {
                    SelectedObject.AddTour(xui.SelectedTour,0,false, SelectedObject.PickupPoint, SelectedObject.PickupPointDescription, string.Empty, string.Empty, DateTime.Now, null);
                    UpdateToursequences();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Laden des Dialogs 'Touren auswählen'", ex);
            }
        }

        /// <summary>
        /// Ends the selected tour sequences by setting ValidUntil to now instead of removing them;
        /// the tour grid is not rebuilt in this method.
        /// </summary>
        private void buttonRemoveTour_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                foreach (TourSequence ts in listTours.SelectedItems.Cast<TourSequence>().ToList())
                {
                    // The selection is copied with ToList before the loop, so a change to
                    // SelectedItems while ValidUntil is set does not disturb the iteration.
                    ts.ValidUntil = DateTime.Now;
                }

            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Entfernen der ausgewählten Touren von der Sammelstelle", ex);
            }
        }

        /// <summary>
        /// Has an empty body, so a change of the selected tab does nothing here.
        /// </summary>
        private void tab_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Flips the flag instead of reading the check box, so the flag follows the box only as
        /// long as both start in the same state.
        /// </summary>
        private void cbShowArchivedTourSequences_Click(object sender, RoutedEventArgs e)
        {
            showArchivedTourSequences = !showArchivedTourSequences;
            UpdateToursequences();
        }

        /// <summary>
        /// Chooses all tour sequences or only the valid ones, depending on the flag, and clears the
        /// grid when no point is selected.
        /// </summary>
        public void UpdateToursequences()
        {
            // Clearing first makes the grid rebind even when the same collection is assigned
            // again, because assigning an unchanged reference to ItemsSource would not refresh the
            // view.
            listTours.ItemsSource = null;
            if(SelectedObject != null) { 
                if(showArchivedTourSequences)
                {
                    listTours.ItemsSource = SelectedObject.TourSequences;
                } else
                {
                    listTours.ItemsSource = SelectedObject.ValidTourSequences;
                }
            }                
        }
    }
}
