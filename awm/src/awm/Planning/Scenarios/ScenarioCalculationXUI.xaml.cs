/*
 * Window for working on one scenario's collection-point assignments: it runs the pickup-point
 * calculation over a list of collection points, saves three node search radii into the scenario,
 * and removes all collection-point assignments. The constructor binds the window to the
 * controller's scenario. All three button handlers then act on that same controller and on the
 * list captured at construction.
 */
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Waste.CollectionPoints;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace zalnetec.awm.Planning.Scenarios
{
    /// <summary>
    /// Interaction logic for ScenarioCalculationXUI.xaml
    /// </summary>
    public partial class ScenarioCalculationXUI : Window
    {
        ScenarioController controller;
        /// <summary>
        /// Holds the caller's list reference and passes it to CalculatePickupPoints on every run.
        /// </summary>
        List<CollectionPoint> filteredCollectionPoints;



        public ScenarioCalculationXUI(ScenarioController controller, List<CollectionPoint> filteredCollectionPoints)
        {
            InitializeComponent();
            this.controller = controller;
            this.filteredCollectionPoints = filteredCollectionPoints;

            // XAML bindings resolve against the scenario, not the controller.
            this.DataContext = controller.Scenario;
        }

        public void buttonExecute_MouseUp(object sender, MouseButtonEventArgs args)
        {
            // The work runs inside a wait display but is marshalled back onto the window's
            // dispatcher, because it reads the checkboxes and sets IsEnabled, which belong to the
            // UI thread.
            App.MainDesktop.waitXUI.DoWait("Verbleibende Sammelstellen werden zugeordnet...", () =>
            {
                this.Dispatcher.Invoke(()=> {
                    statusbar.VerboseImplementation = controller;

                    // The window stays disabled during the calculation; the finally block
                    // re-enables it even after an error.
                    this.IsEnabled = false;
                    try
                    {
                        // A checkbox that is unchecked or null counts as false through
                        // GetValueOrDefault.
                        ScenarioHelper.CalculatePickupPoints(controller, filteredCollectionPoints, cbSearchNodes.IsChecked.GetValueOrDefault(), cbCreateNodes.IsChecked.GetValueOrDefault());
                    }
                    catch (Exception ex)
                    {
                        ExceptionXUI.Show("Fehler beim Berechnen des Szenarios", ex);
                    }
                    finally { IsEnabled = true; }
                });
            });
        }

        private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // If any assignment or the save throws, the remaining steps are skipped, but radii
                // already assigned stay in the parameters.
                controller.Scenario.CreationParameters.SearchRadiusForExistingNodes = txtNodeSearchRadius.Text.ToDouble();
                controller.Scenario.CreationParameters.SearchRadiusForArtificialNodes = txtNodeCreationRadius.Text.ToDouble();
                controller.Scenario.CreationParameters.SearchRadiusForNeighboursOfArtificialNodes = txtNodeUsageRadius.Text.ToDouble();

                Impl.Instance.Resources.Save(controller.Scenario);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern des Szenarios", ex);
            }
        }

        private void buttonClear_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only Yes proceeds; No leaves the scenario unchanged.
            if (MessageBox.Show("Sind Sie sicher, dass Sie alle Sammelstellen aus dem Szenario entfernen wollen?", "Sammelstellen entfernen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                try
                {
                    controller.UnmapCollectionPoints();
                }
                catch (Exception ex)
                {
                    ExceptionXUI.Show("Fehler beim Löschen der Szenarioverbindungen", ex);
                }
            }
        }
    }
}
