/*
 * A window that collects GIP filter choices and then either creates a new road network or updates
 * the one passed in. On load it requests five lookup tables concurrently, wraps their entries for
 * display, preselects defaults and fills the combo boxes. Generate validates the name and the
 * functional class choice, builds a filter plus fixed post-processing settings, fetches the GIP
 * network through the shared static service and imports it on a background thread. The
 * arcTypeMappings list is shared by loading, the select-all/none buttons and generate, so generate
 * only sees classes once loading has filled it.
 */
using Zalnetec.Gip.Models;
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using zalnetec.awm.Transport.RoadNetworks.Creation.GIP2.Models;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.GIP2
{
    public partial class CreateRoadNetworkGipXUI : Window
    {
        /// <summary>
        /// Functional classes whose key parses below this are preselected, e.g. key "15" is
        /// selected and key "20" is not.
        /// </summary>
        private const int DefaultFunctionalClassKeyLimit = 20;

        /// <summary>
        /// Static, so every instance of this window uses one service, which generate also hands to
        /// the status bar.
        /// </summary>
        private readonly static GipRoadNetworkService GipRoadNetworkService = new GipRoadNetworkService();

        /// <summary>
        /// These defaults are matched against each entry's Value (its display text), not against
        /// its Key.
        /// </summary>
        private static readonly string[] DefaultConstructionStates = { "aktiv" };
        private static readonly string[] DefaultInterestBits = { "Radfahrer", "PKW", "Bus" };

        /// <summary>
        /// Filled once by the load handler and bound directly to CmbFunctionalClass; until loading
        /// finishes it is empty, so generate then reports that no functional class is selected.
        /// </summary>
        private readonly List<FunctionalClassToArcTypeMapping> arcTypeMappings = new List<FunctionalClassToArcTypeMapping>();
        /// <summary>
        /// Null means create mode; non-null means the window updates this existing network.
        /// </summary>
        private readonly RoadNetwork roadNetwork;

        public CreateRoadNetworkGipXUI(RoadNetwork roadNetwork = null)
        {
            InitializeComponent();

            this.roadNetwork = roadNetwork;
            // The proposed name uses only the current minute, e.g. at 14:07 it is "Streckennetz
            // 7", so windows opened in the same minute propose the same name, which generate's
            // name check then rejects.
            this.TextRoadNetworkName.Text = this.roadNetwork != null ? this.roadNetwork.Name : $"Streckennetz {DateTime.Now.Minute}";
            if (this.roadNetwork != null)
            {
                this.Title = $"Streckennetz '{this.roadNetwork.Name}' mittels GIP aktualisieren";
                // The name is locked in update mode because generate passes it to the import and
                // skips the duplicate-name check there.
                this.TextRoadNetworkName.IsEnabled = false;
            }

            this.Loaded += CreateRoadNetworkGipXUI_Loaded;
        }

        /// <summary>
        /// Any exception from fetching or wrapping is caught and shown; combo boxes filled before
        /// the failure keep their items, while the rest stay in their loading state.
        /// </summary>
        private async void CreateRoadNetworkGipXUI_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.CmbConstructionState.IsLoading = true;
                this.CmbInterestBit.IsLoading = true;
                lblFunctionalClassLoading.Visibility = Visibility.Visible;
                this.CmbSubnet.IsLoading = true;
                this.CmbRegionalCode.IsLoading = true;

                // All five requests start before any await, so they run concurrently and the
                // following WhenAll waits for the slowest.
                var constructionStateTask = GipRoadNetworkService.GetGipLookupTables(LookupTableName.CONSTRUCTION_STATE);
                var interestBitTask = GipRoadNetworkService.GetGipLookupTables(LookupTableName.INTREST_BIT);
                var functionalClassTask = GipRoadNetworkService.GetGipLookupTables(LookupTableName.FUNCTIONAL_CLASS);
                var subnetTask = GipRoadNetworkService.GetGipLookupTables(LookupTableName.SUBNET);
                var regionalCodeTask = GipRoadNetworkService.GetGipLookupTables(LookupTableName.REGIONAL_CODE);

                await Task.WhenAll(constructionStateTask, interestBitTask, functionalClassTask, subnetTask, regionalCodeTask);

                // Reading Result is non-blocking here because WhenAll has completed every task;
                // each Task.Run returns the Select query itself, so the wrapper objects are
                // created when that query is enumerated.
                var constructionStateEntries = Task.Run(() => constructionStateTask.Result.Select(entry => new LookupTableEntryWithCustomToString(entry, showKeyInToString: false, showValueInToString: true)));
                var interestBitEntries = Task.Run(() => interestBitTask.Result.Select(entry => new LookupTableEntryWithCustomToString(entry, showKeyInToString: false, showValueInToString: true)));
                var functionalClassEntries = Task.Run(() => functionalClassTask.Result.Select(entry => new FunctionalClassToArcTypeMapping(entry)));
                var subnetEntries = Task.Run(() => subnetTask.Result.Select(entry => new LookupTableEntryWithCustomToString(entry, showKeyInToString: false, showValueInToString: true)));
                // Regional codes alone are sorted by key and display both key and value, so the
                // search text can match either.
                var regionalCodeEntries = Task.Run(() => regionalCodeTask.Result.OrderBy(entry => entry.Key).Select(entry => new LookupTableEntryWithCustomToString(entry, showKeyInToString: true, showValueInToString: true)));

                await Task.WhenAll(constructionStateEntries, interestBitEntries, functionalClassEntries, subnetEntries, regionalCodeEntries);

                CmbConstructionState.ItemsSource = constructionStateEntries.Result;
                CmbConstructionState.SetItemsChecked(
                    CmbConstructionState.GetAllItems<LookupTableEntryWithCustomToString>().Where(entry => DefaultConstructionStates.Contains(entry.Value)),
                    true)
                ;
                CmbConstructionState.IsLoading = false;

                CmbInterestBit.ItemsSource = interestBitEntries.Result;
                CmbInterestBit.SetItemsChecked(
                    CmbInterestBit.GetAllItems<LookupTableEntryWithCustomToString>().Where(entry => DefaultInterestBits.Contains(entry.Value)),
                    true)
                ;
                CmbInterestBit.IsLoading = false;

                // AddRange enumerates the query once, so the mappings in the list are fixed
                // objects that later Selected changes persist on.
                arcTypeMappings.AddRange(functionalClassEntries.Result);

                // Keys are strings converted with ToInt before comparing against the limit.
                foreach (var defaultMapping in arcTypeMappings.Where(mapping => mapping.FunctionalClass.Key.ToInt() < DefaultFunctionalClassKeyLimit))
                {
                    defaultMapping.Selected = true;
                }

                this.CmbFunctionalClass.ItemsSource = arcTypeMappings;

                lblFunctionalClassLoading.Visibility = Visibility.Hidden;

                CmbSubnet.ItemsSource = subnetEntries.Result;
                CmbSubnet.IsLoading = false;
                
                CmbRegionalCode.ItemsSource = regionalCodeEntries.Result;
                CmbRegionalCode.IsLoading = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler beim Laden der GIP-Daten", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        /// <summary>
        /// The button stays disabled while generating; the finally block re-enables it on every
        /// path, including the early validation returns.
        /// </summary>
        private async void buttonGenerate_MouseUp(object sender, MouseButtonEventArgs e)
        {
            buttonGenerate.IsEnabled = false;
            try
            {
                if (string.IsNullOrEmpty(this.TextRoadNetworkName.Text))
                {
                    MessageBox.Show("Es muss ein Name für das Streckennetz angegeben werden!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Looks up an existing road network by the entered name.
                var existingRoadNetwork = Impl.Instance.Resources.GetRoadNetwork(this.TextRoadNetworkName.Text);

                // Only create mode rejects a taken name; in update mode the name is the existing
                // network's own.
                if (this.roadNetwork == null && existingRoadNetwork != null)
                {
                    MessageBox.Show("Der eingegebene Name ist bereits in Verwendung. Bitte geben Sie einen anderen Namen ein!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (!arcTypeMappings.Any(mapping => mapping.Selected))
                {
                    MessageBox.Show("Es muss mindestens eine funktionale Klasse ausgewählt werden!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Keys become integers for every list except regional codes, which are passed as
                // their key strings; a combo with nothing checked yields an empty list.
                var gipFilter = new Road_Network.Objects.Gip.GipFilter
                {
                    ConstructionStatusAllowList = CmbConstructionState.GetCheckedItems<LookupTableEntryWithCustomToString>().Select(entry => entry.Key.ToInt()).ToList(),
                    FunctionalRoadClassAllowList = arcTypeMappings.Where(mapping => mapping.Selected).Select(mapping => mapping.FunctionalClass.Key.ToInt()).ToList(),
                    InterestBitIndexAllowList = CmbInterestBit.GetCheckedItems<LookupTableEntryWithCustomToString>().Select(entry => entry.Key.ToInt()).ToList(),
                    RegionalCodeAllowList = CmbRegionalCode.GetCheckedItems<LookupTableEntryWithCustomToString>().Select(entry => entry.Key).ToList(),
                    SubnetIdAllowList = CmbSubnet.GetCheckedItems<LookupTableEntryWithCustomToString>().Select(entry => entry.Key.ToInt()).ToList()
                };

                // Post-processing values are fixed here and cannot be changed in this window.
                var postProcessingSettings = new Road_Network.Objects.PostProcessingSettings
                {
                    RoadSize = 3.0,
                    AnchorNodeDistance = 5.0,
                    MinDistanceBetweenNodes = 2.0,
                    SplitLoops = false,
                    SplitMulticonnections = false,
                    MergeArcs = false,
                    IncludeAltitude = false,
                    ShiftNodes = true
                };

                var model = new Road_Network.Objects.Gip.GenerateRoadNetworkViaGipModel
                {

                    Filter = gipFilter,
                    Settings = postProcessingSettings
                };


                statusBar.VerboseImplementation = GipRoadNetworkService;
                var gipRoadNetwork = await GipRoadNetworkService.GetGipRoadNetwork(model);

                // All mappings are passed, not just the selected ones; the selection has already
                // gone into the filter's FunctionalRoadClassAllowList.
                var importModel = new ImportFromGipModel
                {
                    Mappings = arcTypeMappings,
                    RoadNetworkName = this.TextRoadNetworkName.Text
                };

                // The import runs on the thread pool; passing a null roadNetwork in create mode
                // and the existing one in update mode.
                await Task.Run(() => GipRoadNetworkService.ImportRoadNetwork(gipRoadNetwork, this.roadNetwork, importModel));

                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler beim Generieren des Streckennetzes", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            finally
            {
                buttonGenerate.IsEnabled = true;
            }
        }

        private void SearchSubnet_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Null or blank text yields a query that shows every item.
            string query = SearchSubnet.Text?.Trim();
            CmbSubnet.Filter(item =>
            {
                if (string.IsNullOrWhiteSpace(query))
                    return true;
                if (item is LookupTableEntryWithCustomToString customEntry)
                    return customEntry.ToString().AsSpan().Contains(query.AsSpan(), StringComparison.OrdinalIgnoreCase);
                // Items that are not wrapper entries are never filtered out.
                return true;
            });
        }

        private void SearchRegionalCode_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Same filtering rule as the subnet search, applied to the regional code combo box.
            string query = SearchRegionalCode.Text?.Trim();
            CmbRegionalCode.Filter(item =>
            {
                if (string.IsNullOrWhiteSpace(query))
                    return true;
                if (item is LookupTableEntryWithCustomToString customEntry)
                    return customEntry.ToString().AsSpan().Contains(query.AsSpan(), StringComparison.OrdinalIgnoreCase);
                return true;
            });
        }

        /// <summary>
        /// Only changes the Selected flag on each loaded mapping; before loading finishes the list
        /// is empty and nothing changes.
        /// </summary>
        private void ButtonSelectAll_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (var mapping in arcTypeMappings)
            {
                mapping.Selected = true;
            }
        }

        /// <summary>
        /// Clears every mapping, after which generate refuses to run until at least one class is
        /// chosen again.
        /// </summary>
        private void ButtonSelectNone_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (var mapping in arcTypeMappings)
            {
                mapping.Selected = false;
            }
        }
    }
}
