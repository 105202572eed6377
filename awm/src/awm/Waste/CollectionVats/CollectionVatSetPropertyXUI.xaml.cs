/*
 * A WPF dialog that applies bulk changes to the collection vats handed to its constructor. The
 * constructor fills the combo boxes and grid columns from the shared resource layers and binds an
 * editable list of weight-model rows. The click handler runs only the operation of the selected
 * tab: setting checked properties directly, copying weights from a table of bin values, or
 * computing weights from volume per fraction and, optionally, region. Each branch adds up a change
 * count; a positive count shows a message and closes the window, otherwise a status message is
 * shown and the window stays open.
 */
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.Management;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Waste.CollectionVats
{
    /// <summary>
    /// Interaction logic for CollectionVatSetPropertyXUI.xaml
    /// </summary>
    public partial class CollectionVatSetPropertyXUI : Window
    {
        /// <summary>
        /// Set once in the constructor and enumerated many times in the click handler, so a lazily
        /// evaluated sequence is re-evaluated on each pass.
        /// </summary>
        IEnumerable<CollectionVat> collectionVats;
        /// <summary>
        /// Rows of the weight-model grid; bound as its ItemsSource in the constructor and read back
        /// when the weight-model tab is applied.
        /// </summary>
        BindingList<BinWeightModelValues> weightModelValues = new BindingList<BinWeightModelValues>();

        /// <summary>
        /// When false, the region column is hidden and each row's region is ignored, so only the
        /// fraction selects vats.
        /// </summary>
        bool includeRegionFilter = false;

        /// <summary>
        /// regionFilter decides whether the weight-model rows can also restrict vats by region.
        /// </summary>
        public CollectionVatSetPropertyXUI(IEnumerable<CollectionVat> vats, bool regionFilter = false)
        {
            InitializeComponent();
            
            // Only fractions without child fractions are offered, so vats can only be assigned
            // leaf fractions.
            cmbSetFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Waste.Fraction>((f) => (!FractionHelper.GetChildFractions(f).Any()));

            cmbBinType.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<zalnetec.awm.Waste.Management.BinType>();
            listBinValues.ItemsSource = Impl.Instance.Resources.GetAll<Waste.CollectionVats.BinValues>();

            cmbSetConstruction.ItemsSource = EnumExtensions.GetDescriptions(typeof(BinConstructionType));            
            cmbTariff.ItemsSource = Impl.Instance.Resources.GetAll<zalnetec.awm.Waste.Management.CollectionTariff>();
            cmbSetService.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Waste.CollectionService>();

            this.columnWeightModelFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Waste.Fraction>((f)=>(!FractionHelper.GetChildFractions(f).Any()));
            this.columnWeightModelRegion.ItemsSource = Impl.Instance.Resources.GetAll<zalnetec.awm.Geographic.Regions.GeographicRegion>();

            // Keeps the fraction combo in step with the fraction layer; the handler replaces its
            // item list whenever the layer's items change.
            Impl.Instance.Resources.GetILayer<Waste.Fraction>().ItemsChanged += FractionLayer_ItemsChanged;
            collectionVats = vats;

            this.listBinWeightModel.ItemsSource = weightModelValues;
            this.includeRegionFilter = regionFilter;
            this.columnWeightModelRegion.Visibility = (includeRegionFilter) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void FractionLayer_ItemsChanged(ILayer sender)
        {
            // Dispatcher.Invoke runs the assignment on the window's UI thread, which WPF requires
            // for touching controls if the event is raised on another thread.
            Dispatcher.Invoke(
                () => { cmbSetFraction.ItemsSource = sender.All(true); });
        }

        private void buttonApplySetOperation_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int countChanges = 0;
                CollectionVatMassOperations vatMassOperations = new CollectionVatMassOperations();
                // Commits a row still being edited, so the last value typed in the weight-model
                // grid is already in weightModelValues when it is read below.
                this.listBinWeightModel.CommitEdit(Microsoft.Windows.Controls.DataGridEditingUnit.Row, true);

                if (tabs.SelectedItem == tabProperties)
                {
                    if (cbSetVolume.IsChecked == true)
                        countChanges += vatMassOperations.SetProperty(collectionVats, "Volume", txtSetVolume.Text.ToInt());
                    if (cbSetWeight.IsChecked == true)
                        countChanges += vatMassOperations.SetProperty(collectionVats, "Weight", txtSetWeight.Text.ToDouble());
                    if (cbSetAlternativeWeight.IsChecked == true)
                        countChanges += vatMassOperations.SetProperty(collectionVats, "AlternativeWeight", txtSetAlternativeWeight.Text.ToDouble());
                    if (cbSetServiceTime.IsChecked == true)
                        countChanges += vatMassOperations.SetProperty(collectionVats, "ServiceTime", txtSetServicetime.Text.ToDouble());
                    if (cbSetAlternativeServiceTime.IsChecked == true)
                        countChanges += vatMassOperations.SetProperty(collectionVats, "AlternativeServiceTime", txtSetAlternativeServicetime.Text.ToDouble());
                    if (cbSetCollectionTime.IsChecked == true)
                        countChanges += vatMassOperations.SetProperty(collectionVats, "CollectionTime", txtSetCollectiontime.Text.ToInt());
                    
                    if (cbSetFraction.IsChecked == true)            
                        countChanges += vatMassOperations.SetProperty(collectionVats, "Fraction", this.cmbSetFraction.SelectedItem as zalnetec.awm.Waste.Fraction);                    
                    if (cbSetMaterial.IsChecked == true)
                        countChanges += vatMassOperations.SetProperty(collectionVats, "Material", (BinConstructionMaterial)cmbSetMaterial.SelectedItem);                    
                    if (cbSetConstruction.IsChecked == true)
                        countChanges += vatMassOperations.SetProperty(collectionVats, "ConstructionType", (BinConstructionType)EnumExtensions.GetEnumValueForDescription(typeof(BinConstructionType), cmbSetConstruction.SelectedItem.ToStringIfNotNull()));

                    if (cbSetBinType.IsChecked == true)
                        countChanges += vatMassOperations.SetProperty(collectionVats, "Type", this.cmbBinType.SelectedItem as zalnetec.awm.Waste.Management.BinType);                        

                    if (cbSetGroup.IsChecked == true)
                        countChanges += vatMassOperations.SetProperty(collectionVats, "Group", txtGroupname.Text);

                   
                    CollectionTariff tariff = this.cmbTariff.SelectedItem as CollectionTariff;

                    bool changeCollectionsPerYear = (cbSetCollectionsPerYear.IsChecked == true);
                    bool changeTariff = (cbSetTariff.IsChecked == true);
                    // If any vat has a current service whose tariff has nonzero ConcurrentUsage,
                    // changing the tariff or collections per year is refused. The exception goes
                    // to the catch block, but properties set by the checkboxes above have already
                    // been applied by then.
                    if (collectionVats.SelectMany((bin)=>bin.CurrentBinServicesWithCollection).Where((bsi)=>(bsi.Tariff!= null)).Where((bsi)=>(bsi.Tariff.ConcurrentUsage != 0)).Any() && (changeCollectionsPerYear || changeTariff))
                        throw new Exception("Diese Funktion ist bei Behältern mit Tarifen, welche mehrere aktive Behälter-Service-Infos erlauben nicht zulässig.");

                    // When both options are checked, a single combined call sets count and tariff
                    // together instead of two separate calls.
                    if (changeCollectionsPerYear && changeTariff)
                    {
                        int countPerYear = txtCollectionsPerYear.Text.ToInt();
                        countChanges += CollectionVatHelper.SetCollectionProperties(collectionVats, countPerYear, tariff);                        
                    }
                    else if (changeTariff)
                    {
                        countChanges += CollectionVatHelper.SetCollectionTariff(collectionVats, tariff);                        
                    }
                    else if (changeCollectionsPerYear)
                    {
                        int countPerYear = txtCollectionsPerYear.Text.ToInt();
                        countChanges += CollectionVatHelper.SetCollectionsPerYear(collectionVats, countPerYear);
                    }

                    if (cbSetService.IsChecked == true)
                        countChanges += vatMassOperations.SetProperty(collectionVats, "Service", this.cmbSetService.SelectedItem as CollectionService);

                  

                }
                else if (tabs.SelectedItem == tabBinValues)
                {
                    List<BinValues> beVals = listBinValues.SelectedItems.Cast<BinValues>().ToList();
                    string prop = "";
                    // prop selects which weight property receives the looked-up value.
                    if (cbWeight1.IsChecked == true)
                        prop = "Weight";
                    else if (cbWeight2.IsChecked == true)
                        prop = "AlternativeWeight";

                    foreach (var bin in collectionVats)
                    {
                        string binCity = (bin.CollectionPoint != null) ? bin.CollectionPoint.Address.City : "";
                        // A table entry with an empty city matches any city; fraction and volume
                        // must match exactly, and the first match in selection order wins.
                        // Example: an entry with no city, fraction F and volume 240 matches every
                        // vat with F and 240; a vat without a collection point gets city "" and
                        // can only match such entries.
                        BinValues beVal = beVals.FirstOrDefault((bv) => (((string.IsNullOrEmpty(bv.City)) || bv.City == binCity) && bv.Fraction == bin.Fraction && bv.Volume == bin.Volume));
                        if (beVal != null)
                        {
                            vatMassOperations.SetProperty(new List<CollectionVat>() { bin }, prop, beVal.Weight);
                            // Counts one change per matched vat, independent of what SetProperty
                            // returns.
                            countChanges++;
                        }
                    }
                }
                else if (tabs.SelectedItem == tabBinWeightModel)
                {
                    string prop = "";
                    if (cbWeightModel1.IsChecked == true)
                        prop = "Weight";
                    else if (cbWeightModel2.IsChecked == true)
                        prop = "AlternativeWeight";

                    // Each grid row sets the weights of all vats with its fraction; a vat matched
                    // by several rows is written by each in turn, so the last matching row wins.
                    foreach (var wm in ((IEnumerable<BinWeightModelValues>)listBinWeightModel.ItemsSource).Cast<BinWeightModelValues>())
                    {
                        //Filtere Fraktion
                        List<CollectionVat> vats = collectionVats.Where(x =>  x.Fraction == wm.Fraction).ToList();

                        //Filter nach Region des Items (zwingend diese prüfen)
                        //Wenn Region eingestellt, hiernach auch Fraktion und Region filtern
                        if (includeRegionFilter && wm.Region != null)
                            vats = vats.Where((x) => (x.CollectionPoint?.Position != null && wm.Region.Contains(x.CollectionPoint.Position))).ToList();

                        foreach (var vat in vats)
                        {
                            // Weight is volume times weight per litre, for example 240 × 0.1 = 24.
                            vatMassOperations.SetProperty(new List<CollectionVat>() { vat }, prop, vat.Volume * wm.WeightPerLiter);
                            countChanges++;
                        }
                    }
                }

                // With no changes the window stays open so the filters can be adjusted.
                if (countChanges > 0)
                {
                    MessageBox.Show(string.Format("{0} Änderungen wurden durchgeführt!", countChanges));
                    this.Close();
                }
                else
                {
                    Statusbar.DisplayMessage("Es wurden keine Änderungen durchgeführt - keine Behälter für die gewählten Filter gefunden.", false);
                }

            }
            catch (Exception ex)
            {
                // Every failure, including the tariff check above, is shown here and the window
                // stays open.
                ExceptionXUI.Show("Fehler beim Ausführen der Operation", ex);
            }
        }
    }
}
