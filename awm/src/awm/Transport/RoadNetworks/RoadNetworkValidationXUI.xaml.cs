/*
 * Shows a window that checks a road network with a series of validators and lists the results in
 * two lists: connected components in listComponents and every other kind of problem in
 * listProblems. It also highlights those results on the map and offers menu actions that repair or
 * delete arcs. A full run starts in the constructor and in buttonValidate_MouseUp. The run asks
 * once whether disabled arcs take part and checks components first. It stops there if any
 * component problem exists; otherwise the remaining validators add their results to the shared
 * problems list. Changes to the network's arc list trigger a debounced re-check of components
 * only. Work that touches controls is wrapped in Dispatcher.Invoke, so the validation itself can
 * run inside the waitXUI callback or the debouncer callback.
 */
using Zalnetec.Library.Logging;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks.Validation;
using zalnetec.awm.Transport.RoadNetworks.Validation.Problems;
using System;
using System.Diagnostics;
using zalnetec.awm.Visuals;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Maps.Tools.Transport.Arcs;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Geographic;
using System.Text;
using zalnetec.awm.Planning.Clustering;
using Zalnetec.Library.Extensions;
using System.Collections.Generic;
using zalnetec.awm.Configuration;
using System.Linq;
using zalnetec.awm.Maps;
using zalnetec.awm.ArcGis;
using PrisatraLibraryConfiguration = zalnetec.awm.Configuration.PrisatraLibraryConfiguration;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Interaktionslogik für RoadNetworkValidationXUI.xaml
    /// </summary>
    public partial class RoadNetworkValidationXUI : Window, IHotKeyHandler
    {
        /// <summary>
        /// Map view used to jump to a single component or to fit the bounds of selected problems.
        /// </summary>
        private readonly IMapHost mapHost;
        private readonly RoadNetwork roadNetwork;
        /// <summary>
        /// Stays null until AskForUsingDisabledArcs sets it. Nothing resets it, so the question is
        /// asked at most once per window. GetValueOrDefault turns null into false.
        /// </summary>
        private bool? useDisabledArcs;
        /// <summary>
        /// Non-component problems gathered by Validate during one run. The list is cleared at the
        /// start of each full run and by the clear button, and is bound to listProblems only when
        /// the run ends.
        /// </summary>
        private readonly List<AbstractRoadNetworkValidationProblem> problems = new List<AbstractRoadNetworkValidationProblem>();
        private readonly ResourceManager resources;
        /// <summary>
        /// Holds the component problems and their colours. UpdateHighlight draws each of them
        /// except the largest.
        /// </summary>
        private readonly NetworkComponentProblemRender networkComponentRenderer = new NetworkComponentProblemRender();
        /// <summary>
        /// Set by Window_Closing and read by RevalidateComponents, so a debounced call that fires
        /// after closing leaves the network alone.
        /// </summary>
        private bool isClosed = false;
        /// <summary>
        /// Merges a burst of ArcListChanged events into a single RevalidateComponents call after
        /// RevalidationInterval milliseconds.
        /// </summary>
        private readonly DebounceDispatcher _revalidationDebouncer = new DebounceDispatcher(nameof(RoadNetworkValidationXUI), RevalidationInterval);

        public RoadNetworkValidationXUI(RoadNetwork roadNetwork, ResourceManager resources, IMapHost mapHost)
        {
            InitializeComponent();

            this.mapHost = mapHost;

            this.roadNetwork = roadNetwork;
            this.resources = resources;

            // The follow-on-map toggle starts from the configured default. Both selection handlers
            // only move the map while it is checked.
            buttonFollowOnMap.IsChecked = PrisatraLibraryConfiguration.Instance.Maps.DefaultFollowOnMap;
            // Every key press that reaches the window is passed to the IHotKeyHandler entry point.
            this.PreviewKeyDown += (o, a) =>
            {
                HandleHotKey(a.Key);
            };
            // Refills the region combo whenever the region layer changes. The selected region is
            // passed to UnlinkedArcValidator.
            Impl.Instance.Resources.GetILayer<GeographicRegion>().ItemsChanged += GeographicRegionLayer_ItemsChanged;
            UpdateRegions();

            // The renderer receives the network before any problems are assigned to it.
            networkComponentRenderer.Network = this.roadNetwork;

            // Deleting arcs, for example through menuItemDeleteComponent_Click, raises this event
            // and causes a component re-check. Window_Closing removes the handler again.
            this.roadNetwork.ArcListChanged += roadNetwork_ArcListChanged;

            // Asked before the first run so that the first validator already sees the answer. The
            // button handler then starts a full run straight away; it does not read its event
            // args, so null is accepted.
            AskForUsingDisabledArcs();
            buttonValidate_MouseUp(this, null);
        }

        private void GeographicRegionLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
        {
            UpdateRegions();
        }

        private void UpdateRegions()
        {
            // Invoke keeps the ItemsSource assignment on the window's thread, whichever thread
            // raises ItemsChanged.
            Dispatcher.Invoke(() =>
            {
                cmbRegion.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<GeographicRegion>(null);
            });
        }

        private void roadNetwork_ArcListChanged(object sender, EventArgs e)
        {
            //Wir revalidieren unser Netzwerk wenn man das Netzwerk einschränkt.
            _revalidationDebouncer.Debounce(RevalidateComponents);
        }

        private const int RevalidationInterval = 1000;
        /// <summary>
        /// Called by the debouncer, which expects a Task, so it always returns a completed task. It
        /// repeats only the component check and the map highlight, not the other validators. Errors
        /// are logged rather than shown because no user action started this call.
        /// </summary>
        private System.Threading.Tasks.Task RevalidateComponents()
        {
            //when the window has been closed, we do not want to use the roadnetwork anymore
            if (isClosed)
            {
                return System.Threading.Tasks.Task.CompletedTask;
            }

            try
            {
                // The elapsed milliseconds are written to the info log after the highlight has
                // been redrawn.
                var watch = Stopwatch.StartNew();
                ValidateComponents();

                UpdateHighlight();
                watch.Stop();

                Log4NetExtensions.GetLogger(this).InfoFormat("Das Streckennetz wurde in {0} ms neu validiert", watch.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                Log4NetExtensions.GetLogger(this).Error(ex);
            }

            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Runs ComponentValidator on the calling thread and returns true when it found no
        /// component problems; buttonValidate_MouseUp uses that result to decide whether to
        /// continue. The list is emptied first so that stale components are not shown while the
        /// validator runs.
        /// </summary>
        private bool ValidateComponents()
        {
            Dispatcher.Invoke(() =>
            {
                listComponents.ItemsSource = null;
            });

            var validator = new ComponentValidator(roadNetwork, useDisabledArcs.GetValueOrDefault());
            validator.Validate();

            // The results are copied once into a list. The renderer then receives a second copy,
            // so that later clearing networkComponentRenderer.Problems does not also empty the
            // list bound to listComponents.
            var componentProblems = validator.Problems.ToList();

            Dispatcher.Invoke(() =>
            {
                listComponents.ItemsSource = componentProblems;
                networkComponentRenderer.Problems = componentProblems.ToList();
            });
            return !componentProblems.Any();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The flag is set before the handler is removed, so a revalidation that is already
            // queued returns at its first check.
            isClosed = true;

            //clean up
            roadNetwork.ArcListChanged -= roadNetwork_ArcListChanged;
            // Highlights are registered with this window as owner, so only the window's own points
            // and lines are removed.
            Impl.Instance.RenderingService.ClearHighlightedPoints(this);
            Impl.Instance.RenderingService.ClearHighlightedLines(this);
        }

        /// <summary>
        /// Asks for a search radius and runs UnlinkedArcValidator with the region chosen in
        /// cmbRegion. Failures are caught and shown here, so a full run continues with the category
        /// check afterwards.
        /// </summary>
        private void ValidateUnlinkedArcs()
        {
            UnlinkedArcValidator unlinkedArcValidator;

            try
            {
                unlinkedArcValidator = null;

                Dispatcher.Invoke(() =>
                {
                    // Topmost is switched off while the modal dialog is open, presumably so the
                    // dialog is not hidden behind the window, and is restored afterwards. The
                    // prompt is prefilled from configuration using the invariant culture.
                    var topmost = Topmost;
                    if (topmost)
                    {
                        Topmost = false;
                    }

                    double searchRadius;
                    var radiusDialog = new SimpleTextInputXUI("Suchradius für unverbundene Streckenabschnitte", false)
                    {
                        Value = PrisatraLibraryConfiguration.Instance.RoadNetworks.UnlinkedArcsSearchRadius.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    };

                    if (radiusDialog.ShowDialog() == true)
                    {
                        // Cancelling sets the radius to -1, and a negative entry is treated the
                        // same way. In both cases no validator is created. For example, entering 0
                        // still creates a validator with radius 0, while entering -5 skips the
                        // check.
                        searchRadius = radiusDialog.Value.ToDouble();
                    }
                    else
                    {
                        searchRadius = -1;
                    }

                    Topmost = topmost;
                    if (searchRadius >= 0)
                    {
                        // The validator is built inside Invoke because it reads
                        // cmbRegion.SelectedItem. A selected entry that is not a GeographicRegion
                        // is passed on as null.
                        unlinkedArcValidator = new UnlinkedArcValidator(roadNetwork, searchRadius, cmbRegion.SelectedItem as GeographicRegion, useDisabledArcs.GetValueOrDefault());
                    }
                });

                if (unlinkedArcValidator != null)
                {
                    Validate(unlinkedArcValidator);
                }
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() =>
                {
                    ExceptionXUI.Show("Fehler beim Suchen von möglichen unverbundenen Streckenabschnitten", ex);
                });
            }
        }

        /// <summary>
        /// Hands the validator to the status bar, runs it on the calling thread, and then appends
        /// its problems to the shared list on the window's thread. The list is not reset here, so
        /// results build up across all validators of one run.
        /// </summary>
        private void Validate<T>(AbstractRoadNetworkValidator<T> validator) where T : AbstractRoadNetworkValidationProblem
        {
            Dispatcher.Invoke(() =>
            {
                statusbar.VerboseImplementation = validator;
            });

            validator.Validate();

            Dispatcher.Invoke(() =>
            {

                if (validator.Problems.Any())
                {
                    problems.AddRange(validator.Problems);
                }
            });
        }

        /// <summary>
        /// Clears both lists, the shared problems, the renderer's component problems in place, and
        /// the highlighted lines.
        /// </summary>
        private void buttonClear_MouseDown(object sender, MouseButtonEventArgs e)
        {
            listProblems.ItemsSource = null;
            listComponents.ItemsSource = null;

            problems.Clear();
            networkComponentRenderer.Problems.Clear();
            Impl.Instance.RenderingService.ClearHighlightedLines(this);
        }

        /// <summary>
        /// The null check is repeated inside Invoke so that a concurrent call cannot prompt twice.
        /// If the network has no disabled arcs, the &amp;&amp; short-circuits to false and no
        /// message box appears.
        /// </summary>
        private void AskForUsingDisabledArcs()
        {
            if (useDisabledArcs == null)
            {
                Dispatcher.Invoke(() =>
                {
                    if (useDisabledArcs == null)
                    {
                        useDisabledArcs = roadNetwork.HasDisabledArcs && MessageBox.Show(@"Das Streckennetz enthält gesperrte Streckenabschnitte. Wollen Sie die gesperrten Abschnitte bei der Validierung mit verwenden?", "Gesperrte Streckenabschnitte", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                    }
                });
            }
        }

        /// <summary>
        /// Runs the full validation in a fixed order. The component check acts as a gate; the other
        /// validators follow and all append to problems. listProblems is unbound first and bound
        /// again only at the end, so the list shows the finished collection.
        /// </summary>
        private void buttonValidate_MouseUp(object sender, MouseButtonEventArgs e)
        {
            listProblems.ItemsSource = null;

            problems.Clear();
            networkComponentRenderer.Problems.Clear();

            waitXUI.DoWait("Streckennetz wird validiert...", () =>
            {
                try
                {
                    statusbar.DisplayMessage("Überprüfe Komponenten", false);

                    AskForUsingDisabledArcs();
                    // Only continue if there are no component errors
                    if (!ValidateComponents())
                    {
                        // Draws the component problems so the failing components are visible, even
                        // though the run stops here.
                        UpdateHighlight();
                        return;
                    }

                    statusbar.DisplayMessage("Überprüfe Mehrfachverbindungen", false);
                    Validate(new MultiConnectivityValidator(roadNetwork, useDisabledArcs.GetValueOrDefault()));

                    statusbar.DisplayMessage("Überprüfe Schleifen", false);
                    Validate(new LoopsValidator(roadNetwork, useDisabledArcs.GetValueOrDefault()));

                    statusbar.DisplayMessage("Überprüfen Einbahnen", false);
                    Validate(new OnewayValidator(roadNetwork, useDisabledArcs.GetValueOrDefault()));

                    statusbar.DisplayMessage("Überprüfe Gegenfahrbahnen", false);
                    Validate(new ReverseProblemValidator(roadNetwork, useDisabledArcs.GetValueOrDefault()));

                    statusbar.DisplayMessage("Überprüfe mögliche unverbundene Streckenabschnitte", false);
                    // This step can open the radius dialog in the middle of the run.
                    ValidateUnlinkedArcs(); ;

                    statusbar.DisplayMessage("Überprüfe Kategorien", false);
                    // This validator is the only one that does not receive the disabled-arcs
                    // choice.
                    Validate(new ArcCategoryValidator(roadNetwork));

                    Dispatcher.Invoke(() =>
                    {
                        listProblems.ItemsSource = problems;

                        // Highlights are redrawn only when problems exist. If the list is empty,
                        // only the success message box is shown.
                        if (problems.Count == 0)
                        {
                            System.Windows.MessageBox.Show("Das Streckennetz ist vollständig validiert.\r\nEs liegen keine Fehler vor!", "Streckennetz validiert", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Es gibt einige Fehler im Streckennetz die manuell korrigiert werden müssen.", "Streckennetz ist fehlerhaft", MessageBoxButton.OK, MessageBoxImage.Hand);
                            UpdateHighlight();
                        }
                    });
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() =>
                    {
                        ExceptionXUI.Show("Fehler beim Validieren des Streckennetzes", ex);
                    });
                }
            });
        }

        /// <summary>
        /// While follow-on-map is checked, centres the map on the centre of the selected
        /// component's bounding box.
        /// </summary>
        private void listComponents_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var selectedComponent = listComponents.SelectedItem as ComponentProblem;

                if (selectedComponent != null)
                {
                    if (buttonFollowOnMap.IsChecked == true)
                    {
                        mapHost.JumpToPlace(selectedComponent.GetBoundingBox().Center);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Beim Auswählen eines Validierungsproblems ist ein Fehler aufgetreten!", ex);
            }
        }

        private void buttonSelectAll_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Marks every problem as selected. UpdateHighlight draws only selected problems, so
            // this draws all of them; selecting none clears their drawings, because
            // UpdateHighlight always clears first.
            problems.ForEach(p => p.IsSelected = true);
            UpdateHighlight();
        }

        private void buttonSelectNone_MouseUp(object sender, MouseButtonEventArgs e)
        {
            problems.ForEach(p => p.IsSelected = false);
            UpdateHighlight();
        }

        /// <summary>
        /// Combines the bounding boxes of all selected problems into one box and asks the map to
        /// fit it.
        /// </summary>
        private void buttonShowOptimal_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var bb = new Zennetia.SyraLor.BoundingBox();
                foreach (var problem in problems.Where(x => x.IsSelected))
                {
                    bb.Add(problem.GetBoundingBox());
                }

                mapHost.BestViewForBounds(bb);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim optimal anzeigen der Validierungsprobleme", ex);
            }
        }

        /// <summary>
        /// Receives every key from PreviewKeyDown; no key has an action here.
        /// </summary>
        public void HandleHotKey(Key key)
        {
        }

        /// <summary>
        /// Gives each component a new random colour and redraws, so that neighbouring components
        /// can be told apart.
        /// </summary>
        private void buttonRefreshColors_MouseUp(object sender, MouseButtonEventArgs e)
        {
            foreach (var problem in networkComponentRenderer.Problems)
            {
                problem.Color = RandomColors.GetRandomColor();
            }
            UpdateHighlight();
        }

        /// <summary>
        /// Clears the window's highlights and redraws every component except the one with the
        /// largest Count, each in its own colour. It then lets each selected problem draw itself
        /// with this window as Owner, so the clear calls here and in Window_Closing remove those
        /// drawings as well. For example, components with counts 500, 12 and 3 highlight only the
        /// 12 and the 3; with a single component, no component is drawn.
        /// </summary>
        private void UpdateHighlight()
        {
            Dispatcher.Invoke(() =>
            {
                Impl.Instance.RenderingService.ClearHighlightedPoints(this);
                Impl.Instance.RenderingService.ClearHighlightedLines(this);

                // OrderByDescending is stable, so when counts tie, the first of the tied
                // components is the one left out.
                var largest = networkComponentRenderer.Problems.OrderByDescending(p => p.Count).FirstOrDefault();

                foreach (var problem in networkComponentRenderer.Problems.Where(p => p != largest))
                {
                    Impl.Instance.RenderingService.AddOrUpdateHighlightedLines(this, problem.Arcs, problem.Color);
                }

                foreach (var problem in problems.Where(p => p.IsSelected))
                {
                    problem.Owner = this;
                    problem.UpdateHighlight();
                }
            });
        }

        /// <summary>
        /// Ticking a problem's checkbox changes its IsSelected, so the map is redrawn.
        /// </summary>
        private void cbIsSelected_Click(object sender, RoutedEventArgs e)
        {
            UpdateHighlight();
        }

        private void listProblems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (buttonFollowOnMap.IsChecked == true && listProblems.SelectedItem != null)
            {
                // Fits the map to the bounding box of only the selected problem.
                mapHost.BestViewForBounds((listProblems.SelectedItem as AbstractRoadNetworkValidationProblem).GetBoundingBox());
            }
        }

        /// <summary>
        /// Collects every arc of the selected components and counts, per scenario that uses this
        /// network, the ScenarioLinks on those arcs. Confirmation is requested only when at least
        /// one link exists; otherwise the arcs are removed without asking. Removal raises
        /// ArcListChanged, which schedules a component re-check.
        /// </summary>
        private void menuItemDeleteComponent_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedComponents = listComponents.SelectedItems.Cast<ComponentProblem>().ToList();

                var message = new System.Text.StringBuilder("Sind Sie sicher, dass Sie die ausgewählte(n) Komponente(n) löschen wollen?\r\n");
                var linksByScenario = new Dictionary<Scenario, List<ScenarioLink>>();

                var scenarioNames = resources.GetScenarioNamesForRoadNetwork(roadNetwork);
                var scenarios = new List<Scenario>();
                scenarioNames.ForEach(x => scenarios.Add(resources.GetScenario(x)));

                foreach (var arc in selectedComponents.SelectMany(x => x.Arcs))
                {
                    foreach (var scenario in scenarios)
                    {
                        if (!linksByScenario.ContainsKey(scenario))
                        {
                            linksByScenario.Add(scenario, new List<ScenarioLink>());
                        }
                        var links = scenario.GetLinks(arc);
                        linksByScenario[scenario].AddRange(links);
                    }
                }

                foreach (var key in linksByScenario.Keys)
                {
                    if (linksByScenario[key].Count > 0)
                    {
                        // Only scenarios with links are listed. For example, if scenario X has 3
                        // links and scenario Y has 0, the message contains a line for X only.
                        message.AppendLine($"Im Projekt {key.Name} sind {linksByScenario[key].Count} Abholpunkte in diesen Komponenten enthalten.");
                    }
                }

                if (linksByScenario.Values.Sum(x => x.Count) == 0 || MessageBox.Show(message.ToString(), "Komponenten löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    roadNetwork.Remove(selectedComponents.SelectMany(x => x.Arcs).ToList());
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen der Komponente aus dem Streckennetz", ex);
            }
        }

        /// <summary>
        /// For each MultiConnectionProblem in listProblems, deletes the first arc if no route uses
        /// it, otherwise the duplicate arc if no route uses that one. If both arcs are in use, both
        /// are kept. listProblems is not refreshed afterwards.
        /// </summary>
        private void menuItemDeleteMultipleConnections_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show("Es wurden nur Streckenabschnitte aus Mehrfachverbindungen gelöscht, die in keiner Route vorkommen. Wollen Sie fortfahren?", "Mehrfachverbindungen löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    var editArcsTool = new EditArcsTool(resources, roadNetwork);

                    int count = 0;
                    foreach (var item in listProblems.Items)
                    {
                        // count also advances for items that are not MultiConnectionProblems, so
                        // the progress value follows the item's position among all items, against
                        // the total item count.
                        count++;
                        var problem = item as MultiConnectionProblem;
                        if (problem != null)
                        {
                            var firstArc = problem.FirstArc;
                            var secondArc = problem.DuplicateArc;

                            Arc arcToDelete = null;

                            if (!IsArcInUse(firstArc))
                            {
                                arcToDelete = firstArc;
                            }
                            else if (!IsArcInUse(secondArc))
                            {
                                arcToDelete = secondArc;
                            }

                            if (arcToDelete != null)
                            {
                                // The second argument is true exactly when the arc's Type is
                                // ArcType.BothSides.
                                editArcsTool.RemoveArc(arcToDelete, arcToDelete.Type == ArcType.BothSides, false);
                            }

                            statusbar.DisplayProgress(count, listProblems.Items.Count);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen der Mehrfachverbindungen", ex);
            }
        }

        /// <summary>
        /// For each ReverseProblem whose arc still has no Reverse, looks for the first arc in the
        /// network that runs from the problem arc's End to its Begin and has no Reverse either, and
        /// links the two in both directions. Each search scans the whole network.
        /// </summary>
        private void menuItemResolveDanglingReverses_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (var item in listProblems.Items)
                {
                    var problem = item as ReverseProblem;
                    if (problem != null)
                    {
                        Arc arcWithNoReverse = problem.Arc;
                        if (arcWithNoReverse.Reverse == null)
                        {
                            var possibleReverse = roadNetwork.FirstOrDefault(a => a.Begin == arcWithNoReverse.End && a.End == arcWithNoReverse.Begin);
                            if (possibleReverse != null && possibleReverse.Reverse == null)
                            {
                                arcWithNoReverse.Reverse = possibleReverse;
                                possibleReverse.Reverse = arcWithNoReverse;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auflösen von Streckenabschnitten ohne Gegenfahrbahn", ex);
            }
        }

        /// <summary>
        /// Returns true as soon as any route of any cluster, in any clustering of any scenario,
        /// contains the arc. The cost grows with scenarios times clusterings times clusters for
        /// every call.
        /// </summary>
        private bool IsArcInUse(Arc a)
        {
            var scenarios = Impl.Instance.Resources.GetAll<Scenario>(null);
            foreach (var scenario in scenarios)
            {
                foreach (var clustering in scenario.Clusterings)
                {
                    foreach (var cluster in clustering.Clusters)
                    {
                        if (cluster.Route != null && cluster.Route.Contains(a))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;

        }

        private void buttonSpecialFunctions_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The menu is defined in the window's resources and opens below its button.
                ContextMenu contextMenu = this.Resources["specialFunctionsMenu"] as ContextMenu;
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                contextMenu.PlacementTarget = buttonSpecialFunctions;
                contextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Menüs für Spezialfunktionen", ex);
            }
        }

        /// <summary>
        /// Aligns the categories of arc pairs. If the reverse arc has no category, it receives the
        /// arc's category and counts as 1. If both have different categories, both receive the
        /// concatenation of the two and count as 2. For example, "A" with reverse "B" makes both
        /// "AB"; when the loop later reaches the reverse, the categories already match and it is
        /// skipped.
        /// </summary>
        private void menuItemFixArcCategories_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var count = 0;
                // Arcs without a category are skipped here; they are handled when their reverse
                // arc is visited.
                foreach (var arc in roadNetwork.Where(a => !string.IsNullOrEmpty(a.Category)))
                {
                    if (arc.Reverse != null && arc.Reverse.Category != arc.Category)
                    {
                        if (string.IsNullOrEmpty(arc.Reverse.Category))
                        {
                            //Gegenrichtung hat keine Kategorie, Hinrichtung hat mindestens eine Kategorie
                            arc.Reverse.Category = arc.Category;
                            count++;
                        }
                        else
                        {
                            //Gegenrichtung hat eine andere Kategorie wie die Hinrichtung
                            arc.Category += arc.Reverse.Category;
                            arc.Reverse.Category = arc.Category;
                            count += 2;
                        }
                    }
                }

                MessageBox.Show($"{count} Streckenabschnitte wurden korrigiert");
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Korrigieren der Straßenkategorien", ex);
            }
        }

        private void listComponents_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The components context menu opens at the mouse position, only on a right button
                // press while a component is selected.
                if (listComponents.SelectedItem != null && e.RightButton == MouseButtonState.Pressed)
                {
                    ContextMenu componentsContextMenu = this.Resources["componentsContextMenu"] as ContextMenu;
                    componentsContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
                    componentsContextMenu.PlacementTarget = listComponents;
                    componentsContextMenu.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// For each arc with a missing Begin or End, searches for an intersection within the
        /// configured radius: around the first non-intersection node position for Begin, and around
        /// the last for End. Arcs whose nodes are all intersections cannot be repaired and are
        /// reported. Every outcome adds a line to the report, and an empty report becomes a
        /// no-problems message.
        /// </summary>
        private void menuItemRepairDefectArcs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var maxSearchRadius = PrisatraLibraryConfiguration.Instance.Search.IntersectionSearchRadius;
                if (MessageBox.Show($"Wir versuchen defekte Streckenabschnitte die keine Beginn- oder Endkreuzung haben zu reparieren, in dem wir Kreuzungen in der Nähe im Umkreis von {maxSearchRadius}m suchen und als Ersatz für die verloren gegangene Kreuzung zu verwenden. Fortfahren?", "Streckenabschnitte reparieren?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
                var controller = new IntersectionController(Impl.Instance.Resources);
                var sb = new StringBuilder();
                foreach (var arc in roadNetwork)
                {
                    // The positions are computed for every arc, but they are used only when Begin
                    // or End is null. First and Last are reached only after the empty case has
                    // been skipped.
                    var nonIntersections = arc.GetAllNodes(includeIntersections: false).Select(x => x.Position).ToList();
                    if (arc.Begin == null || arc.End == null)
                    {
                        if (nonIntersections.Count == 0)
                        {
                            sb.AppendLine($"Wir können den Streckenabschnitt {arc.Id} nicht reparieren, weil er nur aus Kreuzungen besteht.");
                            continue;
                        }
                    }
                    if (arc.Begin == null)
                    {
                        arc.Begin = controller.GetIntersection(nonIntersections.First(), maxSearchRadius);
                        if (arc.Begin != null)
                        {
                            sb.AppendLine($"Streckenabschnitt {arc.Id} wurde repariert mit Beginn-Kreuzung {arc.Begin?.Id}");
                        }
                        else
                        {
                            sb.AppendLine($"Streckenabschnitt {arc.Id} konnte nicht repariert werden, weil keine Kreuzung in der Nähe gefunden wurde.");
                        }
                    }
                    if (arc.End == null)
                    {
                        arc.End = controller.GetIntersection(nonIntersections.Last(), maxSearchRadius);
                        if (arc.End != null)
                        {
                            sb.AppendLine($"Streckenabschnitt {arc.Id} wurde repariert mit End-Kreuzung {arc.End?.Id}");
                        }
                        else
                        {
                            sb.AppendLine($"Streckenabschnitt {arc.Id} konnte nicht repariert werden, weil keine Kreuzung in der Nähe gefunden wurde.");
                        }
                    }
                }

                if (sb.Length == 0)
                {
                    sb.AppendLine("Keine Probleme festgestellt!");
                }
                MessageBox.Show(sb.ToString());
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Reparieren der Streckenabschnitte", ex);
            }
        }
    }
}
