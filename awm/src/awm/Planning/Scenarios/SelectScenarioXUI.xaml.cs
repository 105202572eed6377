/*
 * Dialog listing scenario names. On OK with a selected name, it loads that scenario inside a wait
 * display, exposes it through SelectedObject, sets DialogResult to true and closes. Without a
 * selection the click does nothing.
 */
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Scenarios
{
    /// <summary>
    /// Interaction logic for SelectScenarioXUI.xaml
    /// </summary>
    public partial class SelectScenarioXUI : Window
    {
        private Scenario selectedObject;

        public SelectScenarioXUI()
        {
            InitializeComponent();
            listScenarios.ItemsSource = Impl.Instance.Resources.GetAllNames<Scenario>(false);
        }

        /// <summary>
        /// Stays null until OK has loaded a scenario.
        /// </summary>
        public Scenario SelectedObject
        {
            get { return this.selectedObject; }
        }

        private void buttonOk_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (listScenarios.SelectedItem != null)
                {
                    waitXUI.DoWait("Szenario wird geladen...", () =>
                    {
                        // The selected name is read on the dispatcher because it comes from a UI
                        // control.
                        this.Dispatcher.Invoke(() => { this.selectedObject = Impl.Instance.Resources.Get<Scenario>(listScenarios.SelectedItem.ToString()); });
                    });

                    this.DialogResult = true;
                    this.DoClose();

                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen des Szenarios", ex);
            }
        }
    }
}
