/*
 * Builds a histogram of the distances between neighbouring collection-point links along each
 * linked arc of a scenario. On load it sets fixed distance classes in metres. It then orders each
 * arc's links by their node's position on the arc, measures the node stretch between each adjacent
 * pair, and shows the filled histogram.
 */
using zalnetec.awm.Analysis.Statistics;
using zalnetec.awm.Gis;
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace zalnetec.awm.Planning.Scenarios
{
    /// <summary>
    /// Interaction logic for ScenarioCollectionPointDistancesXUI.xaml
    /// </summary>
    public partial class ScenarioCollectionPointDistancesXUI : Window
    {
        Scenario scenario;

        public ScenarioCollectionPointDistancesXUI(Scenario scenario)
        {
            InitializeComponent();
            this.scenario = scenario;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
               var histo = new Histogram();
                histo.Unit = "m";
                // The last class has double.MaxValue as its upper bound, so every long gap is
                // counted; an 85 m gap falls into the 70–100 class.
                histo.AddClass(0, 10);
                histo.AddClass(10, 20);
                histo.AddClass(20, 30);
                histo.AddClass(30, 40);
                histo.AddClass(40, 50);
                histo.AddClass(50, 70);
                histo.AddClass(70, 100);
                histo.AddClass(100, double.MaxValue);

                var sammelstellenabstände = new List<double>();

                foreach (var arc in scenario.LinkedArcs)
                {
                    var scenariolinks = scenario.GetLinks(arc).ToList();
                    // The links are sorted by the index of their node in the arc's node list, so
                    // adjacent entries are neighbours along the arc.
                    scenariolinks.Sort((sl1, sl2) => sl1.Arc.Nodes.IndexOf(sl1.Node).CompareTo(sl2.Arc.Nodes.IndexOf(sl2.Node)));

                    // n links give n−1 gaps, and an arc with a single link gives none. Links at
                    // node indices 2, 5 and 9 give two gaps, spanning nodes 2–5 and 5–9.
                    for (int i=0; i<scenariolinks.Count-1; i++)
                    {
                        var current = scenariolinks[i];
                        var next = scenariolinks[i+1];

                        // The node run between the two linked nodes; its Distance is the gap
                        // length recorded.
                        var nodes = arc.Nodes.GetRange(current.Node, next.Node).ToList();

                        sammelstellenabstände.Add(nodes.Distance());
                    }
                }

                histo.Fill(sammelstellenabstände);

                histogram.SelectedObject = histo;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Berechnen der Sammelstellenabstände", ex);
            }
        }
    }
}
