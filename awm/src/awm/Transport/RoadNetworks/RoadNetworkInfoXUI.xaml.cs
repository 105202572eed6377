/*
 * Computes statistics for one road network and highlights parts of it on the map. The constructor
 * fills the region and scenario pickers and switches region filling off in the renderer. Loading,
 * a change of the network's arc list, the refresh button and either picker all run UpdateContents.
 * It filters arcs by region, finds dead-end subtrees and backwards-preferred arcs, fills the text
 * fields and then calls UpdateHighlight. The computed arc lists are kept in fields so the
 * highlight toggles can redraw without recomputing, and closing undoes the constructor's side
 * effects on the renderer, the region and the network subscription.
 */
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Algorithms.Networks;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Maps;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Visuals;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Zennetia.SyraLor;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Interaktionslogik für RoadNetworkInfoXUI.xaml
    /// </summary>
    public partial class RoadNetworkInfoXUI
    {
        /// <summary>
        /// Network whose arcs are analysed; its ArcListChanged event is subscribed in the
        /// constructor and must be unsubscribed in Window_Closed, otherwise the network keeps
        /// calling UpdateContents on this window after it has closed.
        /// </summary>
        private readonly RoadNetwork network;
        /// <summary>
        /// Result of the last UpdateContents: one list of arcs per dead-end subtree as returned by
        /// DeadEndLocator; kept so UpdateHighlight can redraw it, and empty until the first update.
        /// </summary>
        private List<List<Arc>> deadEndSubTrees = new List<List<Arc>>();
        /// <summary>
        /// Backwards-preferred arcs from the last UpdateContents; the two directions of a street
        /// appear separately when both are flagged.
        /// </summary>
        private List<Arc> backwardsPreferredArcs = new List<Arc>();
        /// <summary>
        /// Semi-transparent highlight colours (alpha 150 of 255); each colour, together with this
        /// window, is also the key passed to RemoveHighlightedLines, so removing one colour would
        /// remove the other as well if both were equal.
        /// </summary>
        private readonly Color deadEndColor = Color.FromArgb(150, Color.Red);
        private readonly Color backwardsPreferredColor = Color.FromArgb(150, Color.Yellow);
        /// <summary>
        /// Region chosen in the region picker, or null for the whole network; its IsActive flag is
        /// set while it is selected here and cleared when it is replaced or the window closes.
        /// </summary>
        private GeographicRegion regionFilter;

        /// <summary>
        /// Erzeugt eine neue Instanz von RoadNetworkInfoXUI.
        /// </summary>
        /// <param name="network">Streckennetzwerk.</param>
        /// <param name="mapHost">Ein Informationsobjekt zur Karte.</param>
        public RoadNetworkInfoXUI(RoadNetwork network, IMapHost mapHost)
        {
            InitializeComponent();

            this.network = network;
            // The statistics are recomputed whenever the network raises ArcListChanged.
            this.network.ArcListChanged += this.network_ArcListChanged;
            // The list includes an empty entry so that no region can be chosen;
            // cmbRegionFilter_SelectionChanged turns any non-region selection into a null filter.
            this.cmbRegionFilter.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<GeographicRegion>();
            // Only names are listed; UpdateContents looks the scenario up by name on every run.
            this.cmbScenario.ItemsSource = Impl.Instance.Resources.GetAllNames<Scenario>();
            this.Title = "Informationen zum Streckennetz '" + network.Name + "'";
            // Region fill stays off while this window is open; Window_Closed sets it back to true,
            // whatever its value was before.
            Impl.Instance.RenderingService.RenderGeographicRegionConfiguration.FillRegions = false;
        }

        /// <summary>
        /// Processes the Window_Loaded event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // An error in the first computation is shown in a dialog instead of propagating out of
            // the Loaded handler.
            try
            {
                UpdateContents();
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler", exc);
            }
        }

        /// <summary>
        /// Processes the Window_Closed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                if (this.regionFilter != null)
                {
                    this.regionFilter.IsActive = false;
                }

                // Removal is keyed by this window and the colour, so lines highlighted by other
                // owners remain.
                Impl.Instance.RenderingService.RemoveHighlightedLines(this, this.deadEndColor);
                Impl.Instance.RenderingService.RemoveHighlightedLines(this, this.backwardsPreferredColor);
                Impl.Instance.RenderingService.RenderGeographicRegionConfiguration.FillRegions = true;
                this.network.ArcListChanged -= this.network_ArcListChanged;
            }
            catch (Exception ex)
            {
                // Errors while closing are only logged; no dialog is shown.
                this.GetLogger()
                    .Error(ex);
            }
        }

        /// <summary>
        /// Handles the ArcListChanged event of the network control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void network_ArcListChanged(object sender, EventArgs e)
        {
            try
            {
                UpdateContents();
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler", exc);
            }
        }

        /// <summary>
        /// Aktualisiert die angezeigten Informationen.
        /// </summary>
        private void UpdateContents()
        {
            // The wait window is closed in the finally block, so it disappears even when the
            // computation throws.
            var waitXui = WaitXUI.Create("Daten werden aktualisiert", this);
            try
            {
                waitXui.Show();

                // Dispatcher.Invoke runs the whole computation synchronously on the window's UI
                // thread, which it needs because it reads the pickers and writes the text boxes;
                // when already on that thread it runs inline.
                this.Dispatcher.Invoke(() =>
                {
                    // filter list of arcs
                    var arcs = new List<Arc>();
                    // With a region filter an arc is kept as soon as any of its nodes from
                    // GetAllNodes(true) lies inside the region; the break stops the node loop so
                    // each arc is added at most once.
                    if (this.regionFilter != null)
                    {
                        var allArcs = this.network.ToList();
                        foreach(var arc in allArcs)
                        {
                            var nodes = arc.GetAllNodes(true);
                            foreach(var node in nodes)
                            {
                                if (this.regionFilter.Contains(node.Position))
                                {
                                    arcs.Add(arc);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        arcs = this.network.ToList();
                    }

                    // eval dead ends
                    var deadEndLocator = new DeadEndLocator();
                    // Dead ends are searched only among the filtered arcs.
                    this.deadEndSubTrees = deadEndLocator.GetDeadEndSubTrees(arcs);

                    // eval backwards preferred arcs
                    this.backwardsPreferredArcs = new List<Arc>();
                    // A street is an arc together with its reverse, counted once. Example: arcs A,
                    // A.Reverse and B without a reverse give three arcs but streetCount 2, because
                    // A marks A.Reverse as counted before the loop reaches it.
                    var streetCount = 0;
                    var streetLengthBackwardsPreferred = 0.0;
                    var countedArcs = new HashSet<Arc>();
                    foreach (var arc in arcs)
                    {
                        if (!countedArcs.Contains(arc))
                        {
                            streetCount++;

                            countedArcs.Add(arc);
                            if (arc.Reverse != null)
                            {
                                countedArcs.Add(arc.Reverse);
                            }
                        }
                        // Unlike the street count this runs for every arc, so a street flagged in
                        // both directions adds two arcs and twice its length; the length is summed
                        // in meters and divided by 1000 for display.
                        if (arc.IsBackwardsPreferred)
                        {
                            this.backwardsPreferredArcs.Add(arc);
                            streetLengthBackwardsPreferred += arc.GetLength(DistanceUnit.METERS);
                        }
                    }

                    // eval dead end mileage
                    var deadEndMileage = 0.0;
                    // A fresh set, so dead-end mileage removes reverse pairs on its own; a street
                    // whose two directions lie in different subtrees is still counted once.
                    countedArcs = new HashSet<Arc>();
                    foreach (var subTree in this.deadEndSubTrees)
                    {
                        foreach (var arc in subTree)
                        {
                            if (!countedArcs.Contains(arc))
                            {
                                deadEndMileage += arc.GetLength(DistanceUnit.KILOMETERS);

                                countedArcs.Add(arc);
                                if (arc.Reverse != null)
                                {
                                    countedArcs.Add(arc.Reverse);
                                }
                            }
                        }
                    }

                    this.txtStreetsCount.Text = streetCount.ToString();
                    // Street and arc lengths use the same GetLength extension, with true for the
                    // street figures and false for the arc figures.
                    this.txtLengthStreets.Text = arcs.GetLength(Zennetia.SyraLor.DistanceUnit.KILOMETERS, true).ToGermanString(2);

                    // The dead-end street figure is the number of subtrees, not a count of
                    // distinct streets.
                    this.txtDeadendStreets.Text = deadEndSubTrees.Count.ToString();
                    this.txtDeadendLengthStreets.Text = deadEndMileage.ToGermanString(2);

                    this.txtArcsCount.Text = arcs.Count.ToString();
                    this.txtLengthArcs.Text = arcs.GetLength(Zennetia.SyraLor.DistanceUnit.KILOMETERS, false).ToGermanString(2);

                    // The dead-end arc figures sum every arc of every subtree without removing
                    // duplicates, with Length scaled by 1/1000.
                    this.txtDeadendArcs.Text = deadEndSubTrees.Sum(l => l.Count).ToString();
                    this.txtDeadendLengthArcs.Text = deadEndSubTrees
                        .Sum(l => l.Sum(a => a.Length / 1000))
                        .ToGermanString(2);

                    this.txtBackwardsPreferredArcs.Text = this.backwardsPreferredArcs.Count.ToString();
                    this.txtBackwardsPreferredLengthArcs.Text = (streetLengthBackwardsPreferred/1000).ToGermanString(2);

                    // No selection gives a null or empty name; then no scenario is loaded and the
                    // two collection-point fields keep their previous text.
                    var scenarioName = this.cmbScenario.SelectedItem.ToStringIfNotNull();
                    Scenario scenario = null;
                    if (!string.IsNullOrEmpty(scenarioName))
                    {
                        scenario = Impl.Instance.Resources.Get<Scenario>(scenarioName);
                    }
                    if (scenario != null)
                    {
                        // A HashSet counts each collection point once, even when
                        // GetCollectionPoints returns it for several arcs.
                        var deadEndCollectionPoints = new HashSet<CollectionPoint>();
                        foreach (var subTree in this.deadEndSubTrees)
                        {
                            foreach (var arc in subTree)
                            {
                                var arcCollectionPoints = scenario.GetCollectionPoints(arc);
                                foreach (var collectionPoint in arcCollectionPoints)
                                {
                                    deadEndCollectionPoints.Add(collectionPoint);
                                }
                            }
                        }
                        this.txtDeadEndCollectionPoints.Text = deadEndCollectionPoints.Count.ToString();

                        var backwardsPreferredCollectionPoints = new HashSet<CollectionPoint>();
                        foreach (var arc in this.backwardsPreferredArcs)
                        {
                            var arcCollectionPoints = scenario.GetCollectionPoints(arc);
                            foreach (var collectionPoint in arcCollectionPoints)
                            {
                                backwardsPreferredCollectionPoints.Add(collectionPoint);
                            }
                        }
                        this.txtBackwardsPreferredCollectionPoints.Text = backwardsPreferredCollectionPoints.Count.ToString();
                    }

                    // Highlights are redrawn from the newly computed lists within the same
                    // dispatcher call.
                    this.UpdateHighlight();
                });
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler", exc);
            }
            finally
            {
                waitXui.DoClose();
            }
        }

        /// <summary>
        /// Redraws both highlight sets from the stored lists according to the two toggle buttons.
        /// Both colours are removed first, so a button switched off leaves nothing behind. Dead-end
        /// subtrees are flattened into one list and drawn without a thickness argument;
        /// backwards-preferred arcs use the thickness from the road network configuration.
        /// </summary>
        private void UpdateHighlight()
        {
            Impl.Instance.RenderingService.RemoveHighlightedLines(this, this.deadEndColor);
            Impl.Instance.RenderingService.RemoveHighlightedLines(this, this.backwardsPreferredColor);
            var backwardsPreferredThickness = PrisatraLibraryConfiguration
                .Instance
                .RoadNetworks
                .BackwardsPreferredHighlightTrackThickness;
            // IsChecked is nullable; an indeterminate state counts as off.
            if (this.buttonHighlightDeadends.IsChecked.GetValueOrDefault())
            {
                Impl.Instance.RenderingService.SetHighlightedLines(
                    this,
                    this.deadEndSubTrees.SelectMany(arcs => arcs).ToList(),
                    this.deadEndColor);
            }
            if (this.buttonHighlightBackwardsPreferred.IsChecked.GetValueOrDefault())
            {
                Impl.Instance.RenderingService.SetHighlightedLines(
                    this,
                    this.backwardsPreferredArcs,
                    this.backwardsPreferredColor,
                    backwardsPreferredThickness);
            }
        }

        /// <summary>
        /// Processes the MouseDown event of the buttonUpdate control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void buttonUpdate_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                UpdateContents();
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler", exc);
            }
        }

        /// <summary>
        /// Processes the Click event of the highlight toggle buttons.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonChangeRendering_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // A toggle only redraws the stored lists; the statistics are not recomputed.
                this.UpdateHighlight();
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler", exc);
            }
        }

        /// <summary>
        /// Processes the SelectionChanged event of the cmbRegionFilter control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void cmbRegionFilter_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // The previous region is deactivated before the new one is activated, so at most
                // one region chosen here is active at a time.
                if (this.regionFilter != null)
                {
                    this.regionFilter.IsActive = false;
                }
                // `as` yields null for any item that isn't a GeographicRegion, which removes the
                // filter.
                this.regionFilter = this.cmbRegionFilter.SelectedItem as GeographicRegion;
                if (this.regionFilter != null)
                {
                    this.regionFilter.IsActive = true;
                }
                // A new region refilters the arcs and recomputes every figure.
                this.UpdateContents();
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler", exc);
            }
        }

        /// <summary>
        /// Processes the SelectionChanged event of the cmbScenario control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void cmbScenarioFilter_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Only the collection-point counts depend on the scenario, but the whole
                // computation runs again.
                this.UpdateContents();
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler", exc);
            }
        }
    }
}
