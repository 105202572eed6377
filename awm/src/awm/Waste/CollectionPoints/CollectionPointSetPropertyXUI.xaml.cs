/*
 * A WPF window that applies one batch of edits to a fixed set of collection points, to their vats
 * and to their addresses. The constructor fills the combo boxes and the tour checklist from the
 * shared resources, and it subscribes to dump location changes so both dump location lists stay
 * current. Clicking apply runs SetProperties, SetBinProperties and SetAddressProperties in that
 * order. Each of them acts only on the options whose check box is ticked and returns a count, and
 * the three counts are added into one total. The tour search handler and SetProperties share
 * hiddenCheckedTours, so checked tours that the search hides are still applied.
 */
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Syralor;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.DumpLocations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zennetia.SyraLor;
using CollectionPointPropertyEnum = zalnetec.awm.Waste.CollectionPoints.CollectionPointMassOperations.Properties;

namespace zalnetec.awm.Waste.CollectionPoints {
    /// <summary>
    /// Interaktionslogik für CollectionPointSetPropertyXUI.xaml
    /// </summary>
    public partial class CollectionPointSetPropertyXUI : Window {

        /// <summary>
        /// The points every operation acts on, fixed at construction; the vat and address edits
        /// reach their targets through these points.
        /// </summary>
        private readonly IReadOnlyCollection<CollectionPoint> collectionPoints;

        /// <summary>
        /// Checked tours that the current tour search hides from the list.
        /// </summary>
        private List<Tour> hiddenCheckedTours = new List<Tour>();

        /// <summary>
        /// The type list gets an empty entry, while the fraction and dump location lists get a null
        /// entry; SetProperties turns the empty type entry into null. Tours exclude archived and
        /// deleted ones, the same filter the tour search uses.
        /// </summary>
        public CollectionPointSetPropertyXUI(IReadOnlyCollection<CollectionPoint> collectionPoints) : base() {
            InitializeComponent();
            this.cmbSetType.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<CollectionPointType>();
            this.cmbSetCountry.ItemsSource = Enum.GetValues(typeof(Country));
            this.cmbSetCollectionService.ItemsSource = Impl.Instance.Resources.GetAll<CollectionService>();
            this.cbTours.ItemsSource = Impl.Instance.Resources.GetAll<Tour>(t => !t.IsArchived && !t.IsDeleted);
            // The combo holds description strings rather than enum values; SetProperties maps the
            // selected text back to a WeekParity through GetEnumValueForDescription.
            this.cmbWeekParity.ItemsSource = typeof(WeekParity).GetDescriptions();

            // SetName receives the selected entry as its plain text, so these strings must match
            // what SetName expects.
            this.cmbSetName.ItemsSource = new List<string>() { "Adresse", "Kommentar" };

            this.cmbBinFractionFilter.ItemsSource = Impl.Instance.Resources.GetAllWithNull<Fraction>();
            this.cmbAddDumpLocation.ItemsSource = Impl.Instance.Resources.GetAllWithNull<DumpLocation>();
            this.cmbRemoveDumpLocation.ItemsSource = Impl.Instance.Resources.GetAllWithNull<DumpLocation>();

            // ItemsChanged may be raised off the UI thread, which is why the handler marshals
            // through the Dispatcher.
            Impl.Instance.Resources.GetILayer<DumpLocation>().ItemsChanged += DumpLocationLayer_ItemsChanged;

            this.collectionPoints = collectionPoints;
            // For example, one point gives "1 ausgewählte Sammelstelle", while three give "3
            // ausgewählte Sammelstellen".
            this.lblSelectedPoints.Content = $"{collectionPoints.Count} ausgewählte {(collectionPoints.Count == 1 ? "Sammelstelle" : "Sammelstellen")}";
        }


        #region Event Handlers
        /// <summary>
        /// Both lists get freshly built sources so that added or removed dump locations appear;
        /// Invoke blocks the raising thread until the UI thread has finished.
        /// </summary>
        private void DumpLocationLayer_ItemsChanged(ILayer sender) {
            this.Dispatcher.Invoke(() => {
                this.cmbAddDumpLocation.ItemsSource = Impl.Instance.Resources.GetAllWithNull<DumpLocation>();
                this.cmbRemoveDumpLocation.ItemsSource = Impl.Instance.Resources.GetAllWithNull<DumpLocation>();
            });
        }

        /// <summary>
        /// Any exception from the three steps is caught and shown here. Changes that were already
        /// applied before the exception stay, because this handler undoes nothing.
        /// </summary>
        private void buttonApplySetOperation_Click(object sender, MouseButtonEventArgs e) {
            try {
                int cpAffected = 0;
                // Point properties come first, with map redraws paused, then the vat properties,
                // then the address properties. If a step throws, the later steps do not run.
                cpAffected = SetProperties();
                cpAffected += SetBinProperties();
                cpAffected += SetAddressProperties();

                // When no option is ticked, or every operation reports zero, the window stays open
                // and shows no message.
                if (cpAffected > 0) {
                    MessageBox.Show($"{cpAffected} Änderungen wurden durchgeführt!");
                    Close();
                }
            } catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Ausführen der Operation", ex);
            }
        }
        #endregion Event Handlers


        #region Private Methods
        /// <summary>
        /// The count adds the vat list length once for each ticked direct assignment, so two ticked
        /// fields on 5 vats return 10. It counts changes, not distinct vats.
        /// </summary>
        private int SetBinProperties() {
            int binsAffected = 0;
            CollectionVatMassOperations vatMassOperations = new CollectionVatMassOperations();
            // Collects the vats of all selected points; this list is used when the fraction filter
            // is off.
            List<CollectionVat> vats = collectionPoints.SelectMany(cp => cp.Vats).ToList();

            // With the filter ticked, only vats whose Fraction equals the selected item are kept.
            if (this.cbBinFractionFilter.IsChecked.GetValueOrDefault()) { // filter the vats, whether the user want to change there properties
                // If the null entry is chosen or nothing is selected, the filter value is null,
                // and only vats whose fraction compares equal to null are edited.
                Fraction binFilterFraction = this.cmbBinFractionFilter.SelectedItem as Fraction;
                vats = collectionPoints.SelectMany(cp => cp.Vats)
                    .Where(v => v.Fraction == binFilterFraction)
                    .ToList();
            }

            if (this.cbSetBinCollectionsPerYear.IsChecked.GetValueOrDefault()) {
                int collectionsPerYear = txtSetBinCollectionsPerYear.Text.ToInt();
                // The helper decides how many vats it counts as changed; its result is added as it
                // is.
                binsAffected += CollectionVatHelper.SetCollectionsPerYear(vats, collectionsPerYear);
            }

            if (this.cbSetBinGroup.IsChecked.GetValueOrDefault()) {
                // An empty text box writes an empty group onto every vat in the list.
                vats.ForEach(v => v.Group = this.txtSetBinGroup.Text);
                binsAffected += vats.Count;
            }

            if (this.cbAddDumpLocation.IsChecked.GetValueOrDefault()) {
                // The selected item can be the null entry; the helper gets that null unchanged.
                binsAffected += CollectionVatHelper.AddDumpLocation(vats, this.cmbAddDumpLocation.SelectedItem as DumpLocation);
            }

            if (this.cbRemoveDumpLocation.IsChecked.GetValueOrDefault()) {
                binsAffected += CollectionVatHelper.RemoveDumpLocation(vats, this.cmbRemoveDumpLocation.SelectedItem as DumpLocation);
            }

            if (this.cbSetBinServiceTime.IsChecked.GetValueOrDefault()) {
                // The text is parsed inside the lambda, so it is converted once for each vat.
                vats.ForEach(v => v.ServiceTime = this.txtSetBinServicetime.Text.ToDouble());
                binsAffected += vats.Count;
            }

            if (this.cbSetAlternativeBinServiceTime.IsChecked.GetValueOrDefault()) {
                vats.ForEach(v => v.AlternativeServiceTime = this.txtSetAlternativeBinServicetime.Text.ToDouble());
                binsAffected += vats.Count;
            }

            if (this.cbSetBinCollectionTime.IsChecked.GetValueOrDefault()) {
                vats.ForEach(v => v.CollectionTime = this.txtSetBinCollectiontime.Text.ToDouble());
                binsAffected += vats.Count;
            }

            if (this.cbSetBinWeight.IsChecked.GetValueOrDefault()) {
                vats.ForEach(v => v.Weight = this.txtSetBinWeight.Text.ToDouble());
                binsAffected += vats.Count;
            }

            if (this.cbSetBinAlternativeWeight.IsChecked.GetValueOrDefault()) {
                vats.ForEach(v => v.AlternativeWeight = this.txtSetBinAlternativeWeight.Text.ToDouble());
                binsAffected += vats.Count;
            }
            // The total covers only vat changes; it is added to the point and address counts by
            // the click handler.
            return binsAffected;
        }

        /// <summary>
        /// Map redraws are switched off while the points change and switched back on at the end,
        /// also when an exception occurs on the way.
        /// </summary>
        private int SetProperties() {
            // Each ticked option passes the whole point collection to the mass operation and adds
            // the count it returns.
            CollectionPointMassOperations cpMassOperations = new CollectionPointMassOperations();
            // This is set before the try so the finally block always turns redraws back on,
            // including after an early exception.
            Impl.Instance.RenderingService.MapUpdateDisabled = true;
            int cpAffected = 0;
            try {

            if (this.cbSetInhabitants.IsChecked.GetValueOrDefault()) {
                cpAffected += cpMassOperations.SetProperty(this.collectionPoints, CollectionPointPropertyEnum.Inhabitants, this.txtSetInhabitants.Text.ToDouble());
            }

            if (this.cbSetInhabitants2.IsChecked.GetValueOrDefault()) {
                cpAffected += cpMassOperations.SetProperty(this.collectionPoints, CollectionPointPropertyEnum.Inhabitants2, this.txtSetInhabitants2.Text.ToDouble());
            }

            if (this.cbScaleInhabitants.IsChecked.GetValueOrDefault()) {
                cpAffected += cpMassOperations.Scale(this.collectionPoints, CollectionPointPropertyEnum.Inhabitants, this.txtScaleInhabitants.Text.ToDouble());
            }

            if (this.cbSetWeight1.IsChecked.GetValueOrDefault()) {
                cpAffected += cpMassOperations.SetProperty(this.collectionPoints, CollectionPointPropertyEnum.Weight1, this.txtWeight1.Text.ToDouble());
            }

            if (this.cbSetWeight2.IsChecked.GetValueOrDefault()) {
                cpAffected += cpMassOperations.SetProperty(this.collectionPoints, CollectionPointPropertyEnum.Weight2, this.txtWeight2.Text.ToDouble());
            }

            if (this.cbSetWeight3.IsChecked.GetValueOrDefault()) {
                cpAffected += cpMassOperations.SetProperty(this.collectionPoints, CollectionPointPropertyEnum.Weight3, this.txtWeight3.Text.ToDouble());
            }

            if (this.cbSetServiceTime.IsChecked.GetValueOrDefault()) {
                cpAffected += cpMassOperations.SetProperty(this.collectionPoints, CollectionPointPropertyEnum.ServiceTime, this.txtSetServicetime.Text.ToDouble());
            }

            if (this.cbSetWeekParity.IsChecked.GetValueOrDefault()) {
                // The shown description text is converted back to its enum value before it is
                // passed to SetProperty.
                cpAffected += cpMassOperations.SetProperty(this.collectionPoints, CollectionPointPropertyEnum.WeekParity, (WeekParity)typeof(WeekParity).GetEnumValueForDescription(this.cmbWeekParity.SelectedItem.ToString()));
            }

            if (this.cbSetType.IsChecked.GetValueOrDefault()) {
                // The empty entry stands for no type, so it is passed as a null
                // CollectionPointType, which clears the type.
                if (this.cmbSetType.SelectedItem == LayerObject.EmptyLayerObject) {
                    cpAffected += cpMassOperations.SetProperty(this.collectionPoints, CollectionPointPropertyEnum.Type, (CollectionPointType)null);
                } else {
                    cpAffected += cpMassOperations.SetProperty(this.collectionPoints, CollectionPointPropertyEnum.Type, (CollectionPointType)this.cmbSetType.SelectedItem);
                }
            }

            // Without a selected entry the option is skipped even when it is ticked.
            if (this.cbSetName.IsChecked.GetValueOrDefault() && this.cmbSetName.SelectedItem != null) {
                cpAffected += cpMassOperations.SetName(this.collectionPoints, this.cmbSetName.SelectedItem.ToString());
            }

            if (this.cbSetGroup.IsChecked.GetValueOrDefault()) {
                // Group and zone accept empty text, which writes an empty value; position and
                // radius below skip empty text instead.
                cpAffected += cpMassOperations.SetProperty(this.collectionPoints, CollectionPointPropertyEnum.Group, this.txtSetGroup.Text);
            }

            if (this.cbSetZone.IsChecked.GetValueOrDefault()) {
                cpAffected += cpMassOperations.SetProperty(this.collectionPoints, CollectionPointPropertyEnum.Zone, this.txtSetZone.Text);
            }

            if (this.cbSetPosition.IsChecked.GetValueOrDefault() && !string.IsNullOrEmpty(this.txtSetPosition.Text)) {
                // ToLatLon parses the text into a position that is applied to all points alike.
                cpAffected += cpMassOperations.SetProperty(this.collectionPoints, CollectionPointPropertyEnum.Position, this.txtSetPosition.Text.ToLatLon());
            }

            if (this.cbSetRadius.IsChecked.GetValueOrDefault() && !string.IsNullOrEmpty(this.txtSetRadius.Text)) {
                cpAffected += cpMassOperations.SetProperty(this.collectionPoints, CollectionPointPropertyEnum.Radius, this.txtSetRadius.Text.ToDouble());
            }

            if (this.cbSetTours.IsChecked.GetValueOrDefault()) {
                // Union merges the visible checked tours with the checked tours hidden by the
                // search and drops duplicates, so a search never loses a tour from the assignment.
                cpAffected += cpMassOperations.SetTours(collectionPoints, this.cbTours.GetCheckedItems<Tour>().Union(this.hiddenCheckedTours).ToList());
            }

            if (this.cbSetOwnerName.IsChecked.GetValueOrDefault()) {
                cpAffected += cpMassOperations.SetProperty(this.collectionPoints, CollectionPointPropertyEnum.OwnerName, this.txtSetOwnerName.Text);
            }

            if (this.cbSetCollectionService.IsChecked.GetValueOrDefault() && this.cmbSetCollectionService.SelectedItem != null) {
                cpAffected += cpMassOperations.SetProperty(this.collectionPoints, CollectionPointPropertyEnum.Service, (CollectionService)this.cmbSetCollectionService.SelectedItem);
            }

            // This runs after SetTours, so when both options are ticked the reset comes last.
            if (this.cbResetTours.IsChecked.GetValueOrDefault()) {
                cpAffected += cpMassOperations.ResetTours(collectionPoints);
            }

            } finally {
                // Restores map redraws whether the operations finished or threw.
                Impl.Instance.RenderingService.MapUpdateDisabled = false;
            }
            return cpAffected;
        }

        /// <summary>
        /// Each point contributes its Address to the batch; the count is what
        /// AddressBatchOperations reports for each ticked field.
        /// </summary>
        private int SetAddressProperties() {
            AddressBatchOperations addressMassOperations = new AddressBatchOperations();
            List<AddressInformation> addresses = collectionPoints.Select(cp => cp.Address).ToList();
            int addressesAffected = 0;
            if (this.cbSetStreet.IsChecked.GetValueOrDefault()) {
                addressesAffected += addressMassOperations.SetProperty<string>(addresses, AddressBatchOperations.AddressProperties.Street, this.txtSetStreet.Text);
            }

            if (this.cbSetHouseNb.IsChecked.GetValueOrDefault()) {
                addressesAffected += addressMassOperations.SetProperty<string>(addresses, AddressBatchOperations.AddressProperties.Housenumber, this.txtSetHouseNb.Text);
            }

            if (this.cbSetTopNb.IsChecked.GetValueOrDefault()) {
                addressesAffected += addressMassOperations.SetProperty<string>(addresses, AddressBatchOperations.AddressProperties.Topnumber, this.txtSetTopNb.Text);
            }

            if (this.cbSetZipCode.IsChecked.GetValueOrDefault()) {
                addressesAffected += addressMassOperations.SetProperty<string>(addresses, AddressBatchOperations.AddressProperties.Zipcode, this.txtSetZipCode.Text);
            }

            if (this.cbSetDistrict.IsChecked.GetValueOrDefault()) {
                addressesAffected += addressMassOperations.SetProperty<string>(addresses, AddressBatchOperations.AddressProperties.District, this.txtSetDistrict.Text);
            }

            if (this.cbSetCity.IsChecked.GetValueOrDefault()) {
                addressesAffected += addressMassOperations.SetProperty<string>(addresses, AddressBatchOperations.AddressProperties.City, this.txtSetCity.Text);
            }

            // Country is applied only when a value is selected, because the cast from a null
            // selection would fail.
            if (this.cbSetCountry.IsChecked.GetValueOrDefault() && cmbSetCountry.SelectedItem != null) {
                addressesAffected += addressMassOperations.SetProperty<Country>(addresses, AddressBatchOperations.AddressProperties.Country, (Country)this.cmbSetCountry.SelectedItem);
            }
            return addressesAffected;
        }

        /// <summary>
        /// Rebuilding the list drops the check marks, so the checked tours are saved first and
        /// checked again afterwards. Tours hidden by the filter are kept in that saved set.
        /// </summary>
        private void txtSearchTour_TextChanged(object sender, TextChangedEventArgs e) {
            try {
                // Trimming and lower-casing make the match case-insensitive; an empty term matches
                // every tour because Contains("") is true.
                string searchTerm = this.txtSearchTour.Text.Trim().ToLower();
                // Captures every checked tour, visible and hidden, before the new source clears
                // the check marks.
                List<Tour> selectedItems = this.cbTours.GetCheckedItems<Tour>().Union(this.hiddenCheckedTours).ToList();
                // Uses the same deleted and archived filter as the constructor; for example,
                // "nord" matches a tour named "Tour Nord 2".
                List<Tour> tours = Impl.Instance.Resources.GetAll<Tour>(t => !t.IsDeleted && !t.IsArchived).Where(t => t.Name.ToLower().Trim().Contains(searchTerm)).ToList();
                this.cbTours.ItemsSource = tours;
                // Re-checks the saved tours; those not in the new list cannot be checked here.
                cbTours.SetItemsChecked(selectedItems, true);
                // If tours A and B are checked and the search shows only A, this stores [B].
                // Clearing the search shows B again, re-checks it and empties this list.
                this.hiddenCheckedTours = selectedItems.Where(t => !tours.Contains(t)).ToList();
            } catch (Exception ex) {
                // Shows the error in a dialog; the tour list is not rebuilt again after the
                // failure.
                ExceptionXUI.Show("Fehler beim Setzen Suchen durch die Tourenliste", ex);
            }   
        }



        #endregion Private Methods
    }
}
