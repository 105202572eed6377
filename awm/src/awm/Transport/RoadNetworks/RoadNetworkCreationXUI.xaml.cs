/*
 * Gathers road network generation settings, checks them, and runs a SyralorRoadNetworkFactory on a
 * background task while the dialog's inputs are locked. A button press fills the factory from the
 * controls and awaits Execute. The Finished handler stores the network, registers it with the
 * shared resources and closes the dialog. After the await, the button handler opens a validation
 * dialog when both a map host and a result exist. Closing the window during a run asks whether to
 * cancel it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading.Tasks;
using zalnetec.awm.Configuration;
using zalnetec.awm.Maps;
using zalnetec.awm.Transport.RoadNetworks.Creation.Syralor;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Geographic.Regions;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Interaction logic for RoadNetworkCreationXUI.xaml
    /// </summary>
    public partial class RoadNetworkCreationXUI : Window
    {
        /// <summary>
        /// Optional host for the validation dialog; it stays null with the parameterless
        /// constructor, and then no validation is offered after a run.
        /// </summary>
        private IMapHost MapHost = null;
        /// <summary>
        /// Set only by factory_Finished and read after the await in the button handler to decide
        /// whether validation follows.
        /// </summary>
        private RoadNetwork generatedNetwork;
        /// <summary>
        /// Non-null from the start of a run until it finishes; Window_Closing reads this to detect
        /// a run in progress.
        /// </summary>
        private SyralorRoadNetworkFactory factory;

        public RoadNetworkCreationXUI()
        {
            InitializeComponent();

            // Materialized with ToArray so the combo box gets a fixed list of the regions
            // available when the dialog opens.
            cmbRegions.ItemsSource = Impl.Instance.Resources.GetAll<GeographicRegion>().ToArray();
            cmbArcType.ItemsSource = Enum.GetValues(typeof(ArcTypeDetermination));
            cmbArcType.SelectedItem = ArcTypeDetermination.UseSyraLorStreetLinkInformation;
            txtRasterSize.Text = "2000";
            txtMinIntersectionDistance.Text = PrisatraLibraryConfiguration.Instance.Intersections.IntersectionDistance.ToString();
            txtRoadSize.Text = PrisatraLibraryConfiguration.Instance.RoadNetworks.RoadSize.ToString();
            // Default name is "Streckennetz" plus the minute of the current hour (0 to 59), so it
            // can repeat between dialogs.
            txtName.Text = $"Streckennetz {System.DateTime.Now.Minute}";
        }

        public RoadNetworkCreationXUI(IMapHost mapHost):this()
        {
            this.MapHost = mapHost;            
        }

        /// <summary>
        /// Nothing happens when ValidateInput fails; its errors are shown through ErrorService
        /// instead.
        /// </summary>
        private async void buttonCreate_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (ValidateInput())
                {
                    // Locks the inputs so the settings can't change while the factory runs.
                    this.SetEnabled(false);

                    factory = new SyralorRoadNetworkFactory(Impl.Instance.Resources);
                    // Hooks the status bar to the factory before Execute so progress from the run
                    // can be shown.
                    statusbar.VerboseImplementation = factory;
                    foreach (GeographicRegion region  in cmbRegions.GetCheckedItems<GeographicRegion>())
                    {
                        factory.Regions.Add(region);
                    }

                    factory.Name = txtName.Text;
                    factory.IntersectionSearchRadius = txtMinIntersectionDistance.Text.ToInt();
                    factory.AnchorNodeDistance = PrisatraLibraryConfiguration.Instance.RoadNetworks.AnchorNodeDistance;
                    factory.ArcTypeDetermination = (ArcTypeDetermination)cmbArcType.SelectedItem;
                    factory.RoadWidth = txtRoadSize.Text.ToInt();
                    factory.RasterSize = txtRasterSize.Text.ToDouble();
                    factory.DeadEndsBackwardsPreferred = cbSetDeadEndsBackwardsPreferred.IsChecked.GetValueOrDefault();
                    factory.IgnoreTollways = cbIgnoreTollways.IsChecked.GetValueOrDefault();
                    factory.IgnoreHighways = cbIgnoreHighways.IsChecked.GetValueOrDefault();
                    factory.RespectTruckAttributes = cbRespectTruckAttributes.IsChecked.GetValueOrDefault();
                    factory.ForbidUturnsOnRightSideArcs = cbForbidUturnsOnRightSideArcs.IsChecked.GetValueOrDefault();

                    // Handlers are attached before Execute so that events raised during the run
                    // are caught.
                    factory.Finished += factory_Finished;
                    factory.Aborted += factory_Aborted;
                    // Cleared before each run so a result from an earlier run can't trigger
                    // validation.
                    generatedNetwork = null;
                    // Execute runs on a thread-pool thread, so the UI stays responsive while the
                    // network is built.
                    await Task.Run(() => factory.Execute());                    
                                                                                
                    // Reached after the factory returns, so generatedNetwork is whatever
                    // factory_Finished stored; after an abort or cancel it stays null and the
                    // validation is skipped.
                    if (MapHost != null && generatedNetwork != null)
                    {
                        try
                        {
                            RoadNetworkValidationXUI ui = new RoadNetworkValidationXUI(generatedNetwork, Impl.Instance.Resources, MapHost);
                            ui.ShowDialog();
                        }
                        catch (Exception ex)
                        {
                            ExceptionXUI.Show("Fehler beim Initialisieren der Validierung für das generierte Streckennetz", ex);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Re-enables the inputs because the failure may come after they were locked at the
                // start of the run.
                this.SetEnabled(true);
                ExceptionXUI.Show("Fehler beim Vorbereiten der SyralorRoadNetworkFactory.", ex);
            }
        }

        /// <summary>
        /// Only unlocks the inputs; generatedNetwork stays null, so no validation follows.
        /// </summary>
        private void factory_Aborted(object sender, Exception data)
        {
            this.SetEnabled(true);
        }

        private void factory_Finished(object sender, string data)
        {
            this.SetEnabled(true);
            // Stores the result in the field that the button handler checks after its await.
            generatedNetwork = factory.Network;
            // The raster center is set to the network's own Center.
            factory.Network.RasterCenter = this.generatedNetwork.Center;
            Impl.Instance.Resources.Add(generatedNetwork);

            // Cleared before DoClose so Window_Closing treats the run as ended and doesn't prompt.
            factory = null;

            this.DoClose();            
        }

        private void SetEnabled(bool enabled)
        {
            // Dispatcher.Invoke runs the changes on the UI thread, so this method works whichever
            // thread calls it.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.toolbar.IsEnabled = enabled;
                this.txtMinIntersectionDistance.IsEnabled = enabled;
                this.txtName.IsEnabled = enabled;
                this.txtRoadSize.IsEnabled = enabled;
                this.cmbArcType.IsEnabled = enabled;
                this.cmbRegions.IsEnabled = enabled;
                this.cbRespectTruckAttributes.IsEnabled = enabled;
                this.cbSetDeadEndsBackwardsPreferred.IsEnabled = enabled;
            }));

            
        }

        /// <summary>
        /// Runs every check, so all input errors are recorded at once; returns true only if
        /// ErrorService holds no errors for this window.
        /// </summary>
        private bool ValidateInput()
        {
            // Clears errors from the previous attempt so fixed fields aren't still flagged.
            ErrorService.Clear(this);

            if (string.IsNullOrEmpty(this.txtName.Text))
                ErrorService.Add(this, this.txtName, "Sie müssen einen Namen für den Graphen angeben");

            if (!this.cmbRegions.HasCheckedItems)
                ErrorService.Add(this, this.cmbRegions, "Sie müssen mindestens eine Region auswählen");

            int minIntersectionDistance= 0;
            // An empty or non-integer text is an error, e.g. "12.5" fails int.TryParse.
            if (string.IsNullOrEmpty(this.txtMinIntersectionDistance.Text) || !int.TryParse(txtMinIntersectionDistance.Text, out minIntersectionDistance))
                ErrorService.Add(this, this.txtMinIntersectionDistance, "Sie müssen eine positive Zahl für den Kreuzungsabstand angeben");

            double roadWidth = 0;
            // Parsed as double, so decimals like "3.5" pass here.
            if (string.IsNullOrEmpty(this.txtRoadSize.Text) || !double.TryParse(txtRoadSize.Text, out roadWidth))
                ErrorService.Add(this, this.txtRoadSize, "Sie müssen eine positive Zahl für die Verschiebung angeben");

            if (this.cmbArcType.SelectedItem == null)
                ErrorService.Add(this, this.cmbArcType, "Sie müssen einen Standard-Befahrungstyp für die Streckenabschnitte auswählen");


            return !ErrorService.HasErrors(this);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A non-null factory means a run is still in progress.
            if (factory != null)
            {
                if (MessageBox.Show("Wollen Sie den Vorgang abbrechen?", "Abbrechen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Yes cancels the run and lets the window close.
                    factory.Cancel(false);
                }
                else
                {
                    // No keeps the window open and the run going.
                    e.Cancel = true;
                }
            }
        }
    }
}
