/*
 * Dialog that configures a ClusterProposalGenerator from the chosen fraction, vehicle, weight
 * model, dump count and collection frequencies, then runs it on a background thread. Control
 * values are copied onto the generator through the dispatcher. The generator's message, cluster
 * and progress events are wired back to this window and the controller, and the input controls
 * stay disabled until the run ends. Success closes the window, and a failure is shown in an error
 * dialog.
 */
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Visuals;
using System;
using System.Windows;
using System.Windows.Input;
using zalnetec.awm.Planning.Clustering.Generation.Clusters;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionVats;
using System.Linq;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Planning.Clustering.Generation
{
    /// <summary>
    /// Interaction logic for ClusterGeneratorXUI.xaml
    /// </summary>
    public partial class ClusterGeneratorXUI : Window
    {
        #region EVENTS

        public event Action ClusterCreated;

        protected void OnClusterCreated()
        {
            ClusterCreated?.Invoke();
        }
        #endregion EVENTS

        #region FIELDS

        ClusteringController controller;

        #endregion FIELDS

        #region CONSTRUCTOR

        public ClusterGeneratorXUI(ClusteringController controller)
        {
            InitializeComponent();
            this.controller = controller;
            cmbFraction.ItemsSource = Impl.Instance.Resources.GetAll<Fraction>();
            cmbVehicle.ItemsSource = Impl.Instance.Resources.GetAll<Vehicle>();
            cmbWeightModel.ItemsSource = Enum.GetValues(typeof(WeightCalculationType));
            // Each default selection is made only when its list has entries.
            if (cmbFraction.Items.Count > 0)
                cmbFraction.SelectedItem = controller.GetMostLikelyFraction(controller.Scenario);
            if (cmbVehicle.Items.Count > 0)
                cmbVehicle.SelectedIndex = 0;
            if (cmbWeightModel.Items.Count > 0)
                cmbWeightModel.SelectedItem = WeightCalculationType.Abfallmenge1;
            // Default frequencies; the text is parsed with ToIntList when the generator runs.
            txtCollectionsPerYear.Text = "13,26,52";
            txtName.Text = controller.Clustering.Name;
        }
        #endregion CONSTRUCTOR

        #region PRIVATE METHODS

        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Controls are disabled before the thread starts so a second click cannot launch a
            // parallel run; the finally block re-enables them.
            SetEnabled(false);
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                try
                {
                    ClusterProposalGenerator generator = new ClusterProposalGenerator(controller, Impl.Instance.Resources);
                    // WPF controls may only be read on their UI thread, so the values are copied
                    // there; Invoke blocks until it finishes, so the generator is fully configured
                    // before Validate runs.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        generator.Fraction = cmbFraction.SelectedItem as Fraction;
                        generator.CollectionsPerYear = txtCollectionsPerYear.Text.ToIntList().ToList();
                        generator.NrOfDumps = txtDumps.Text.ToInt();
                        generator.Vehicle = cmbVehicle.SelectedItem as Vehicle;
                        generator.WeightCalculationType = (WeightCalculationType)cmbWeightModel.SelectedItem;
                    }));
                    statusbar.VerboseImplementation = generator;
                    generator.MessageAnnounced += generator_MessageAnnounced;
                    generator.ClusterCreated += generator_ClusterCreated;
                    generator.ProgressChanged += generator_ProgressChanged;

                    
                    // Validate runs before Execute, so an exception from it skips the run and goes
                    // straight to the catch.
                    generator.Validate();

                    generator.Execute();

                    // Reached only when Execute returns without throwing.
                    this.DoClose();
                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ExceptionXUI.Show("Fehler beim Generieren der Clustervorschläge", ex);
                    }));
                }
                finally
                {
                    // This runs on the worker thread, which is why SetEnabled makes its own
                    // dispatcher call.
                    SetEnabled(true);
                }
            });
            thread.Start();
        }

        private void generator_ProgressChanged(object sender, int data)
        {
            // The progress value is ignored; each report just asks the controller to refresh.
            controller.OnUpdated();
        }

        private void generator_ClusterCreated()
        {
            OnClusterCreated();
        }

        private void generator_MessageAnnounced(object sender, string data)
        {
            // Messages can arrive from the worker thread, so the append is marshalled to the UI
            // thread and the box scrolls to the newest line.
            this.Dispatcher.Invoke(new Action(() =>
                    {
                        txtOutput.AppendText(data + Environment.NewLine);
                        txtOutput.ScrollToEnd();
                    }));
        }
        private void SetEnabled(bool enabled)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                buttonExecute.IsEnabled = enabled;
                cmbVehicle.IsEnabled = enabled;
                cmbFraction.IsEnabled = enabled;
                cmbWeightModel.IsEnabled = enabled;
                txtDumps.IsEnabled = enabled;
            }));
        }
        #endregion PRIVATE METHODS
    }
}
