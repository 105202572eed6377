/*
 * Copies collection-point links from another scenario on the same road network into the
 * controller's scenario. The constructor offers every other scenario that uses the same Network.
 * On sync, each source link becomes a new link with the same arc and node, and its collection
 * point is looked up by Id in the filtered points captured at construction. Points that are
 * missing, ambiguous or already linked are skipped. Link events are suspended during the bulk add,
 * and the skip counts are reported at the end.
 */
using zalnetec.awm.Analysis.Statistics;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Scenarios
{
    /// <summary>
    /// Interaction logic for ScenarioSynchronizationXUI.xaml
    /// </summary>
    public partial class ScenarioSynchronizationXUI : Window
    {

        private ScenarioController controller;
        /// <summary>
        /// Only points in this sequence can receive copied links. It is enumerated once per source
        /// link.
        /// </summary>
        private IEnumerable<CollectionPoint> filteredCollectionPoints;

        public ScenarioSynchronizationXUI(ScenarioController controller, IEnumerable<CollectionPoint> filteredCollectionPoints)
        {
            InitializeComponent();
            txtSource.Content = controller.Scenario.ToStringIfNotNull();
            this.controller = controller;

            var network = controller.Scenario.Network;
            // Where is lazy, so GetAll is queried when the combo box enumerates the items.
            cmbSourceScenario.ItemsSource = Impl.Instance.Resources.GetAll<Scenario>().Where(s => s.Network == network && s != controller.Scenario);

            this.filteredCollectionPoints = filteredCollectionPoints;
        }

        private void buttonSync_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The finally block re-enables the window on every exit, including the early
                // return after Cancel.
                IsEnabled = false;
                int countNotFound = 0;
                int countNotUniqueFound = 0;

                Scenario source = (Scenario)cmbSourceScenario.SelectedItem;

                if (source == null)
                {
                    throw new UserErrorException("Sie müssen ein Szenario als Quelle auswählen");
                }

                // Network equality is checked again at click time against the current scenario.
                if (source.Network != controller.Scenario.Network)
                {
                    throw new UserErrorException("Die Szenarien müssen das selbe Streckennetz verwenden");
                }

                List<CollectionPoint> existing = new List<CollectionPoint>();
                // With existing links, Yes clears the scenario first, No keeps the links, and
                // Cancel aborts.
                if (controller.Scenario.GetLinks().Count > 0)
                {
                    MessageBoxResult messageBoxResult = MessageBox.Show("Das Szenario enthält bereits Abholpunkte. Sie können diese jetzt löschen oder bestehen lassen, dann werden nur Ergänzungen durchgeführt. Wollen Sie die bestehenden Abholpunkte zuerst löschen?", "Abholpunkte löschen", MessageBoxButton.YesNoCancel);
                    if (messageBoxResult == MessageBoxResult.Cancel)
                    {
                        MessageBox.Show("Der Vorgang wurde abgebrochen");
                        return;
                    }

                    if (messageBoxResult == MessageBoxResult.Yes)
                    {
                        controller.Scenario.Clear();
                    }
                    
                    // Built after the user's choice, so it holds the points still linked; Distinct
                    // removes repeats from points that have several links.
                    existing = controller.Scenario.GetLinks().Select(x => x.CollectionPoint).Distinct().ToList();
                }

                // Events are off for the whole loop and are turned back on once, after the last
                // link is added.
                controller.Scenario.DisableLinkEvents();

                var sourceLinks = source.GetLinks().ToList();
                for (int i = 0; i < sourceLinks.Count; i++)
                {
                    var sourceLink = sourceLinks[i];

                    ScenarioLink newLink = new ScenarioLink(controller.Scenario);
                    newLink.Arc = sourceLink.Arc;
                    newLink.Node = sourceLink.Node;

                    // Zero matches count as not found, one match is assigned, and more than one
                    // counts as not unique. Only the single-match case sets CollectionPoint, which
                    // the null check below relies on.
                    var finds = filteredCollectionPoints.Where(cp => cp.Id == sourceLink.CollectionPoint.Id).ToList();

                    if (finds.Count() == 0)
                    {
                        countNotFound++;
                    }
                    else if (finds.Count() == 1)
                    {
                        newLink.CollectionPoint = finds.First();
                    }
                    else
                    {
                        countNotUniqueFound++;                        
                    }

                    // existing is not updated inside the loop, so several source links to the same
                    // point are all added.
                    if (newLink.CollectionPoint != null && !existing.Contains(newLink.CollectionPoint))
                    {
                        controller.Scenario.AddLink(newLink);
                    }    
                    
                    // Progress reports i of Count, so the last call reports Count−1.
                    statusbar.DisplayProgress(i, sourceLinks.Count);
                }

                controller.Scenario.EnableLinkEvents(true);

                StringBuilder result = new StringBuilder("Das Szenario wurde synchroninisert! ");
                // Each count line is appended only when that count is non-zero.
                if (countNotUniqueFound > 0)
                {
                    result.AppendLine(countNotUniqueFound + " Sammelstellen konnten aufgrund von Nicht-Eindeutigkeit beim Namen nicht übertragen werden.");
                }
                if (countNotFound > 0)
                {
                    result.AppendLine(countNotFound + " Sammelstellen konnten nicht zugeordnet werden, weil in diesem Projekt die Sammelstelle offenbar nicht ausgewählt und gefiltert wurde.");
                }
                MessageBox.Show(result.ToString());

            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Synchronisieren der Szenarien", ex);
            }
            finally { IsEnabled = true; }
           
        }
    }
}
