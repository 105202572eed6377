/*
 * Hosts the editor window for one cluster's arc route. A grid bound to Route.Sections lists the
 * sections, and further tabs list covered, uncovered and multiply covered collection points and
 * sections with demand but no points. The constructor activates the route for the session and
 * subscribes to route and collection-point changes, which recompute route statistics and coverage
 * on the UI thread. Edits come from grid commands, hotkeys, a static clipboard shared through
 * ArcRouteClipboardService, and map tools activated on the map host with this window as owner;
 * after changing the route, many handlers redraw it through the rendering service. Closing drops
 * the route subscription, deactivates the route and removes the map tools this window owns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using Zennetia.SyraLor;
using zalnetec.awm.Algorithms.Routing;
using zalnetec.awm.ArcGis.MapTools;
using zalnetec.awm.ArcGis.MapTools.Planning.Clustering;
using zalnetec.awm.ArcGis.MapTools.Planning.Scenarios;
using zalnetec.awm.ArcGis.MapTools.Transport.ArcRoutes;
using zalnetec.awm.ArcGis.MapTools.Transport.Arcs;
using zalnetec.awm.ArcGis.MapTools.Transport.RoadNetworks;
using zalnetec.awm.ArcGis.MapTools.Waste.CollectionPoints;
using zalnetec.awm.Configuration;
using zalnetec.awm.Data;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Visuals;
using zalnetec.awm.Visuals.Converters;
using zalnetec.awm.Waste.CollectionPoints;

namespace zalnetec.awm.Transport.ArcRoutes
{
  /// <summary>
  /// Interaction logic for ArcRouteEditXUI.xaml
  /// </summary>
  public partial class ArcRouteEditXUI : IHotKeyHandler
  {
    /// <summary>
    /// Cluster whose Route is edited; its Coverage feeds the point and section tabs, and its
    /// Set.Scenario supplies linked arcs and collection points.
    /// </summary>
    private readonly Cluster cluster;
    /// <summary>
    /// Taken from the cluster's scenario in the constructor; it is the candidate set for the
    /// insert, connection and arc tools and the graph for shortest paths in Connect.
    /// </summary>
    private readonly RoadNetwork roadNetwork;
    /// <summary>
    /// Host on which tools are activated with this window as owner; Window_Closing deactivates the
    /// tools owned by this window.
    /// </summary>
    private readonly IMapHost mapHost;

    /// <summary>
    /// Reports the size of the shared clipboard in the status bar, with separate German texts for
    /// empty, singular and plural; for example 3 entries produce '3 Abschnitte in der
    /// Zwischenablage'. Called after each clipboard operation, including pastes that inserted
    /// nothing.
    /// </summary>
    private void DisplayClipboardStatus()
    {
      string message;
      switch (ArcRouteClipboardService.Clipboard.Count)
      {
        case 0:
          message = "Zwischenablage ist leer";
          break;
        case 1:
          message = "1 Abschnitt in der Zwischenablage";
          break;
        default:
          message = $"{ArcRouteClipboardService.Clipboard.Count} Abschnitte in der Zwischenablage";
          break;
      }
      statusBar.DisplayMessage(message);
    }

    /// <summary>
    /// Wires the window to one cluster. The route becomes active, route PropertyChanged and cluster
    /// CollectionPointsChanged trigger refreshes, and the grid and two converters in the window
    /// resources get the route. UAC, statistics and coverage are then applied once before the
    /// window is shown.
    /// </summary>
    public ArcRouteEditXUI(Cluster cluster, IMapHost mapHost)
    {
      // Must come first, because the controls referenced below are created here.
      InitializeComponent();

      // Routes keys to HandleHotKey at window level before the focused control handles them; the
      // event is not marked handled, so the focused control still receives the key afterwards.
      PreviewKeyDown += (o, a) => { HandleHotKey(a.Key); };
      this.cluster = cluster;
      this.cluster.CollectionPointsChanged += cluster_CollectionPointsChanged;
      // Marks the route active for the editing session; Window_Closing sets it back to false and
      // removes the route PropertyChanged subscription.
      this.cluster.Route.IsActive = true;
      // A change of any route property recalculates statistics and coverage through
      // route_PropertyChanged.
      this.cluster.Route.PropertyChanged += route_PropertyChanged;
      this.mapHost = mapHost;
      roadNetwork = cluster.Set.Scenario.Network;

      buttonFollowOnMap.IsChecked = PrisatraLibraryConfiguration.Instance.Maps.DefaultFollowOnMap;
      // The grid binds directly to the route's section list, so its rows follow the order of
      // Route.Sections; SetTurnType and SetMapView rely on that when they index
      // listSections.Items.
      listSections.ItemsSource = this.cluster.Route.Sections;
      Title = "Route für " + cluster.Tour.Name + " bearbeiten";

      ((TurnTypeIconConverter) Resources["turnTypeIconConverter"]).Route = this.cluster.Route;
      ((TurnTypeCostConverter) Resources["turnTypeCostConverter"]).Route = this.cluster.Route;
      // Redraws the route layer now that the route is active. RenderComments belongs to the shared
      // rendering service's configuration and is initialised from the toggle's current state.
      Impl.Instance.RenderingService.UpdateLayerItem(this.cluster.Route, true);
      Impl.Instance.RenderingService.RenderArcRouteConfiguration.RenderComments = buttonShowComments.IsChecked.GetValueOrDefault();

      // UAC visibility is applied before DataContext is set and before the first coverage refresh.
      ApplyUac();
      DataContext = cluster;

      // Initial fill of the statistics fields and the coverage tabs; afterwards both are refreshed
      // on route or collection-point changes.
      UpdateRouteStatistics();
      UpdateCoverage();
      // Starts with the statistics expander closed; when this changes its state,
      // buttonExpand_Collapsed sets the two statistics rows to zero height.
      buttonExpand.IsExpanded = false;
    }

    /// <summary>
    /// Recomputes coverage when the cluster's collection points change; errors are logged rather
    /// than shown.
    /// </summary>
    void cluster_CollectionPointsChanged(object sender, EventArgs e)
    {
      try
      {
        UpdateCoverage();
      }
      catch (Exception ex)
      {
        this.GetLogger().Error(ex);
      }
    }

    /// <summary>
    /// Maps UAC permissions onto controls: buttons and menu items that change the route are hidden,
    /// and grid columns for road network and collection point attributes become read-only. Some
    /// controls need several permissions together; for example, the comment tool needs
    /// ArcRoutes.Change, RoadNetworks.Change and RoadNetworks.ChangeNodes. In the shown code this
    /// is called only from the constructor, so permission changes while the window is open have no
    /// effect.
    /// </summary>
    private void ApplyUac()
    {
      UacVisualHelper.SetVisibility(buttonSave, Impl.Instance.IsUacAllowed("ArcRoutes.Change"));
      UacVisualHelper.SetVisibility(buttonInsertSection, Impl.Instance.IsUacAllowed("ArcRoutes.Change"));
      UacVisualHelper.SetVisibility(buttonClipboardFunctions, Impl.Instance.IsUacAllowed("ArcRoutes.Change"));
      UacVisualHelper.SetVisibility(buttonRemove, Impl.Instance.IsUacAllowed("ArcRoutes.Change"));
      UacVisualHelper.SetVisibility(buttonSetComment, Impl.Instance.IsUacAllowed("ArcRoutes.Change") && Impl.Instance.IsUacAllowed("RoadNetworks.Change") && Impl.Instance.IsUacAllowed("RoadNetworks.ChangeNodes"));
      UacVisualHelper.SetVisibility(buttonEditArcs, Impl.Instance.IsUacAllowed("ArcRoutes.Change") && Impl.Instance.IsUacAllowed("RoadNetworks.Change"));
      UacVisualHelper.SetVisibility(buttonSpecialFunctions, Impl.Instance.IsUacAllowed("ArcRoutes.Change"));
      // Context menus are looked up in the window resources by key; the as cast yields null when
      // the resource is not a ContextMenu.
      UacVisualHelper.SetVisibility(Resources["uncoveredCollectionPointsMenu"] as ContextMenu, Impl.Instance.IsUacAllowed("ArcRoutes.Change"));
      var multipleCollectionSectionContextMenu = Resources["multipleCoveredCollectionPointsMenu"] as ContextMenu;
      // For this menu only the two named items are toggled, not the whole menu, so the
      // jump-to-section entry stays available without change rights.
      UacVisualHelper.SetVisibility(multipleCollectionSectionContextMenu, "menuItemRemoveMultipleCoverage", Impl.Instance.IsUacAllowed("ArcRoutes.Change"));
      UacVisualHelper.SetVisibility(multipleCollectionSectionContextMenu, "menuItemRemoveMultipleDemands", Impl.Instance.IsUacAllowed("ArcRoutes.Change"));
      UacVisualHelper.SetVisibility(Resources["collectionSectionsWithNoCollectionPointsMenu"] as ContextMenu, Impl.Instance.IsUacAllowed("ArcRoutes.Change"));

      // The turn-type buttons write into the road network's arc connections, hence
      // RoadNetworks.Change rather than ArcRoutes.Change.
      UacVisualHelper.SetVisibility(buttonTurnLeft, Impl.Instance.IsUacAllowed("RoadNetworks.Change"));
      UacVisualHelper.SetVisibility(buttonStraight, Impl.Instance.IsUacAllowed("RoadNetworks.Change"));
      UacVisualHelper.SetVisibility(buttonTurnRight, Impl.Instance.IsUacAllowed("RoadNetworks.Change"));
      UacVisualHelper.SetVisibility(buttonUturn, Impl.Instance.IsUacAllowed("RoadNetworks.Change"));
      UacVisualHelper.SetVisibility(buttonForbidTurnLeft, Impl.Instance.IsUacAllowed("RoadNetworks.Change"));
      UacVisualHelper.SetVisibility(buttonForbidUturn, Impl.Instance.IsUacAllowed("RoadNetworks.Change"));
      UacVisualHelper.SetVisibility(buttonForbidTurnRight, Impl.Instance.IsUacAllowed("RoadNetworks.Change"));

      // The street, city, collection side, one-way and backwards columns edit properties of road
      // network arcs; only the demand column belongs to the route itself.
      UacVisualHelper.SetReadOnly(columnSectionStreet, !Impl.Instance.IsUacAllowed("RoadNetworks.Change"));
      UacVisualHelper.SetReadOnly(columnSectionCity, !Impl.Instance.IsUacAllowed("RoadNetworks.Change"));
      UacVisualHelper.SetReadOnly(columnSectionCollectionSide, !Impl.Instance.IsUacAllowed("RoadNetworks.Change"));
      UacVisualHelper.SetReadOnly(columnSectionOneway, !Impl.Instance.IsUacAllowed("RoadNetworks.Change"));
      UacVisualHelper.SetReadOnly(columnSectionBackwards, !Impl.Instance.IsUacAllowed("RoadNetworks.Change"));
      UacVisualHelper.SetReadOnly(columnSectionDemand, !Impl.Instance.IsUacAllowed("ArcRoutes.Change"));

      // Address columns in the three collection point tabs share the CollectionPoints.Change
      // permission.
      UacVisualHelper.SetReadOnly(columnPointStreet, !Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
      UacVisualHelper.SetReadOnly(columnPointHousenumber, !Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
      UacVisualHelper.SetReadOnly(columnPointZipcode, !Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
      UacVisualHelper.SetReadOnly(columnPointCity, !Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
      UacVisualHelper.SetReadOnly(columnUncoveredPointsStreet, !Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
      UacVisualHelper.SetReadOnly(columnUncoveredPointsHousenumber, !Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
      UacVisualHelper.SetReadOnly(columnUncoveredPointsZipcode, !Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
      UacVisualHelper.SetReadOnly(columnUncoveredPointsCity, !Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
      UacVisualHelper.SetReadOnly(columnMultiplyCoveredPointsStreet, !Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
      UacVisualHelper.SetReadOnly(columnMultiplyCoveredPointsHousenumber, !Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
      UacVisualHelper.SetReadOnly(columnMultiplyCoveredPointsZipcode, !Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
      UacVisualHelper.SetReadOnly(columnMultiplyCoveredPointsCity, !Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
      UacVisualHelper.SetReadOnly(columnCollectionSectionsWithNoCollectionPointsStreet, !Impl.Instance.IsUacAllowed("RoadNetworks.Change"));
      UacVisualHelper.SetReadOnly(columnCollectionSectionsWithNoCollectionPointsZipcode, !Impl.Instance.IsUacAllowed("RoadNetworks.Change"));
      UacVisualHelper.SetReadOnly(columnCollectionSectionsWithNoCollectionPointsCity, !Impl.Instance.IsUacAllowed("RoadNetworks.Change"));

      // The collection point actions menu creates, moves and relinks points across scenario and
      // clustering, so all five permissions must be granted.
      UacVisualHelper.SetVisibility(buttonCollectionPointActions, Impl.Instance.IsUacAllowed("ArcRoutes.Change") && Impl.Instance.IsUacAllowed("Scenarios.Change") && Impl.Instance.IsUacAllowed("Clustering.Change") && Impl.Instance.IsUacAllowed("CollectionPoints.Create") && Impl.Instance.IsUacAllowed("CollectionPoints.Change"));
    }

    /// <summary>
    /// Runs on every property change of the route, whichever property changed; both refreshes
    /// marshal themselves onto the UI thread.
    /// </summary>
    void route_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        UpdateRouteStatistics();
        UpdateCoverage();
      }
      catch (Exception ex)
      {
        this.GetLogger().Error("Fehler beim Verarbeiten der Routenänderung", ex);
      }
    }

    /// <summary>
    /// Recalculates the cluster's route status, then rebuilds the coverage display: bar value,
    /// colour, label and the sources of the four lists. Dispatcher.Invoke runs the body
    /// synchronously on the window's thread, whichever thread raised the triggering event.
    /// </summary>
    private void UpdateCoverage()
    {
      this.Dispatcher.Invoke(() =>
      {
        // Refreshes the cluster's route status before any Coverage value is read below.
        cluster.UpdateRouteStatus(false);

        //som percentage, dass Route zulässig ist nicht immer verfügbar z.B. wenn nur Abholpunkte 
        if (cluster.Coverage.Percentage.IsNumber())
        {
          coverageBar.Value = cluster.Coverage.Percentage;
        }
        else
        {
          // A non-numeric percentage leaves the bar empty; the label below still formats the raw
          // value.
          coverageBar.Value = 0;
        }
        coverageBarValue.Text = cluster.Coverage.Percentage.ToGermanString(1) + "%";

        // Colour precedence: uncovered points come first (red, the label keeps the one-decimal
        // percentage), then multiply covered points (orange, 'Mehr als' with a whole percent),
        // then sections with demand but no points (orange, 'Route prüfen'), otherwise green. For
        // example, 2 uncovered and 1 multiply covered point show red.
        if (cluster.Coverage.UncoveredCollectionPoints.Count > 0)
        {
          coverageBar.Foreground = Brushes.Red;
        }
        else if (cluster.Coverage.MultiplyCoveredCollectionPoints.Count > 0)
        {
          coverageBar.Foreground = Brushes.Orange;
          coverageBarValue.Text = "Mehr als " + cluster.Coverage.Percentage.ToGermanString(0) + "%";
        }
        else if (cluster.Coverage.NotRequiredCollectionSections.Count > 0)
        {
          coverageBar.Foreground = Brushes.Orange;
          coverageBarValue.Text = "Route prüfen";
        }
        else
        {
          coverageBar.Foreground = Brushes.Green;
        }

        // Item sources are reassigned on each run, so the lists show whichever collections
        // Coverage currently holds.
        listCollectionPoints.ItemsSource = cluster.Coverage.CoveredCollectionPoints;
        listUncoveredCollectionPoints.ItemsSource = cluster.Coverage.UncoveredCollectionPoints;
        listMultiplyCoveredCollectionPoints.ItemsSource = cluster.Coverage.MultiplyCoveredCollectionPoints;
        listCollectionSectionsWithNoCollectionPoints.ItemsSource = cluster.Coverage.NotRequiredCollectionSections;
      });
    }

    /// <summary>
    /// Fills the U-turn count, computed against roadNetwork, and the route length with two
    /// invariant decimals. Clears both fields when the cluster has no route. Like UpdateCoverage,
    /// it runs through the dispatcher.
    /// </summary>
    private void UpdateRouteStatistics()
    {
      this.Dispatcher.Invoke(() =>
      {
        if (cluster.Route != null)
        {
          txtUturns.Text = cluster.Route.GetUTurnCount(roadNetwork).ToString();
          txtCurrentLength.Text = cluster.Route.GetLength().ToInvariantString(2);
        }
        else
        {
          txtCurrentLength.Text = "";
          txtUturns.Text = "";
        }
      });
    }

    /// <summary>
    /// Undoes the session state from the constructor: it unsubscribes from route changes,
    /// deactivates the route, removes the map tool owned by this window and redraws the route as
    /// inactive. Failures are logged, and closing proceeds because e.Cancel is left untouched.
    /// </summary>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
      try
      {
        if (cluster.Route != null)
        {
          cluster.Route.PropertyChanged -= route_PropertyChanged;
          cluster.Route.IsActive = false;
        }
        mapHost.DeactivateMapTool(this);
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
      }
      catch (Exception exc)
      {
        this.GetLogger().Error(exc);
      }
    }

    /// <summary>
    /// Connectivity is evaluated before saving. The road network is saved before the cluster, and a
    /// disconnected route is still saved, with the warning shown only after both saves succeed. A
    /// failing save shows the error and skips the warning.
    /// </summary>
    private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        ArcRouteHelper arcRouteHelper = new ArcRouteHelper();
        bool fullyConnected = arcRouteHelper.IsFullyConnected(cluster.Route);
        Impl.Instance.Resources.Save(cluster.Set.Scenario.Network);
        Impl.Instance.Resources.Save(cluster);

        if (!fullyConnected)
        {
          MessageBox.Show("Die Route ist nicht vollständig verbunden, wurde aber trotzdem gespeichert!");
        }
      }

      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Speichern der Route", ex);
        return;
      }

    }

    /// <summary>
    /// Activates a map tool that picks route sections by click. Its candidates are ordered so that
    /// the search cycles forward from the current selection.
    /// </summary>
    private void buttonSelectSection_MouseUp(object sender, MouseButtonEventArgs e)
    {
      List<ArcRouteSection> candidates; 
      if (listSections.SelectedItem == null)
      {
        // Without a selection, every section is a candidate, in route order.
        candidates = new List<ArcRouteSection>(cluster.Route.Sections);
      }
      else
      {
        var selectedSection = listSections.SelectedItem as ArcRouteSection;
        // selectedIndex points one past the selected section. With 5 sections and row 2 selected
        // it is 3: GetRange(3, 2) yields rows 3 and 4 and GetRange(0, 2) yields rows 0 and 1, so
        // the candidates are 3, 4, 0, 1 and the selected row itself is excluded.
        var selectedIndex = cluster.Route.Sections.IndexOf(selectedSection) + 1;

        candidates = new List<ArcRouteSection>(cluster.Route.Sections.GetRange(selectedIndex,
          cluster.Route.Sections.Count - selectedIndex));
        candidates.AddRange(cluster.Route.Sections.GetRange(0, selectedIndex - 1));
      }

      var selectTool = new EditArcRouteSectionToolArcGis(
          "Routenabschnitt auswählen",
          Impl.Instance.RenderingService,
          PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
      {
        IsSelectEnabled = true,
        Candidates = candidates
      };
      // A single hit is selected directly; several hits go to a chooser window.
      selectTool.Selected += HandleSelectedSection;
      selectTool.FoundMultipleSections += HandleFoundMultipleSections;

      mapHost.ActivateMapTool(selectTool, this);
    }

    /// <summary>
    /// Selects the first section the tool reports and scrolls it into view; the selection change
    /// then drives the map view and statistics through listSections_SelectionChanged.
    /// </summary>
    private void HandleSelectedSection(object sender, IEnumerable<ArcRouteSection> arcRouteSections)
    {
      var foundSection = arcRouteSections.First();
      listSections.SelectedItem = foundSection;
      listSections.ScrollIntoView(foundSection);
    }

    /// <summary>
    /// Opens a non-modal chooser over the ambiguous hits; each choice made there selects and
    /// scrolls to that section in the grid while the chooser stays open.
    /// </summary>
    private void HandleFoundMultipleSections(object sender, IEnumerable<ArcRouteSection> foundSections)
    {
      var selectionWindow = new SelectArcRouteSectionXUI(foundSections, cluster.Route, true);
      selectionWindow.SelectedSectionChanged += (a, b) =>
      {
        listSections.SelectedItem = selectionWindow.SelectedSection;
        listSections.ScrollIntoView(selectionWindow.SelectedSection);
      };
      selectionWindow.Show();
    }

    /// <summary>
    /// Activates the insert tool in after mode. Each section it creates is placed relative to the
    /// grid selection at the moment of creation, not at activation.
    /// </summary>
    private void buttonInsertSectionAfter_Click(object sender, MouseButtonEventArgs e)
    {
      var insertTool = new InsertArcRouteSectionToolArcGis(Impl.Instance.RenderingService,
        PrisatraLibraryConfiguration.Instance.Search.ClickRadius, true) { Candidates = roadNetwork };
      insertTool.SectionCreated += ((toolSender, createdSection) =>
      {
        // An empty route takes the first section at index 0 without needing a selection.
        if (cluster.Route.Sections.Count == 0)
        {
          // Keine Abschnitte) -> Neuer Abschnitt an Position 0
          listSections.SelectedItem = cluster.Route.Insert(createdSection.Arc, createdSection.Demand, 0);
        }
        else
        {
          // Neuer Abschnitt an Position des ausgewählten Abschnitts
          var selectedSection = listSections.SelectedItem as ArcRouteSection;
          // IndexOf + 1 places the new section right after the selection; for example, selected
          // row 3 puts it at 4. Insert returns the new section, which becomes the selection, so
          // repeated clicks append a chain in click order.
          if (selectedSection != null)
          {
            listSections.SelectedItem = cluster.Route.Insert(createdSection.Arc, createdSection.Demand,
              cluster.Route.Sections.IndexOf(selectedSection) + 1);
          }
          else
          {
            // Without a selection nothing is inserted, and the early return also skips the commit,
            // scroll and redraw.
            MessageBox.Show("Es wurde kein Streckenabschnitt ausgewählt!");
            return;
          }
        }

        // Commits any pending cell edit before the list is scrolled and the map redrawn.
        listSections.CommitEdit();
        listSections.ScrollIntoView(listSections.SelectedItem);
        
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
      });
      // Seeds the tool with the current selection; listSections_SelectionChanged keeps it updated
      // while this window owns the active tool.
      insertTool.SelectedSection = listSections.SelectedItem as ArcRouteSection;
      mapHost.ActivateMapTool(insertTool, this);
    }

    /// <summary>
    /// Same flow as buttonInsertSectionAfter_Click, with the tool in before mode.
    /// </summary>
    private void menuItemInsertSectionBefore_Click(object sender, RoutedEventArgs e)
    {
      var insertTool = new InsertArcRouteSectionToolArcGis(Impl.Instance.RenderingService,
        PrisatraLibraryConfiguration.Instance.Search.ClickRadius, false) { Candidates = roadNetwork };
      insertTool.SectionCreated += ((toolSender, createdSection) =>
      {
        if (cluster.Route.Sections.Count == 0)
        {
          // Keine Abschnitte) -> Neuer Abschnitt an Position 0
          listSections.SelectedItem = cluster.Route.Insert(createdSection.Arc, createdSection.Demand, 0);
        }
        else
        {
          // Neuer Abschnitt an Position des ausgewählten Abschnitts
          var selectedSection = listSections.SelectedItem as ArcRouteSection;
          if (selectedSection != null)
          {
            // IndexOf without + 1 gives the new section the selected row's index and pushes the
            // selected section down; for example, selected row 3 puts the new section at 3 and
            // moves the old one to 4. Because the new section becomes selected, further clicks
            // insert ahead of it, so a chain ends up in reverse click order.
            listSections.SelectedItem = cluster.Route.Insert(createdSection.Arc, createdSection.Demand,
              cluster.Route.Sections.IndexOf(selectedSection));
          }
          else
          {
            MessageBox.Show("Es wurde kein Streckenabschnitt ausgewählt!");
            return;
          }
        }

        listSections.CommitEdit();
        listSections.ScrollIntoView(listSections.SelectedItem);
        
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
      });
      insertTool.SelectedSection = listSections.SelectedItem as ArcRouteSection;
      mapHost.ActivateMapTool(insertTool, this);
    }

    /// <summary>
    /// Moves the selected sections from the route to the shared clipboard, replacing its previous
    /// content, and keeps them in route order.
    /// </summary>
    private void menuItemCutToClipboard_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        ArcRouteClipboardService.Clipboard.Clear();
        // In der Liste befinden sich die ausgewählten Routenabschnitte und
        // die Indizes unter denen sie in route gefunden werden können
        List<Tuple<int, ArcRouteSection>> tupleList = new List<Tuple<int, ArcRouteSection>>();

        // Zunächst bauen wir die Hilfsliste auf. Das ist wegen Abbruch wegen Exception wichtig
        foreach (ArcRouteSection section in listSections.SelectedItems)
        {
          // IndexOf is taken before anything is removed, so the indices refer to the unmodified
          // route.
          tupleList.Add(new Tuple<int, ArcRouteSection>(cluster.Route.Sections.IndexOf(section), section));
        }

        // Nun sortieren wir die Routenabschnitte nach dem Index aufsteigend, damit sie
        // in der Reihenfolge der Route in die Zwischenablage gelangen
        tupleList.Sort((t1, t2) => t1.Item1.CompareTo(t2.Item1));

        // Nu rlöschen wir die einzelnen Routenabschnitte von der aktuellen Route.
        foreach (Tuple<int, ArcRouteSection> tuple in tupleList)
        {
          // For example, rows picked in the order 7, 2, 5 are sorted to 2, 5, 7 and reach the
          // clipboard in that order. Removal is by reference, so earlier removals do not
          // invalidate the later entries.
          cluster.Route.Sections.Remove(tuple.Item2);
          ArcRouteClipboardService.Clipboard.Add(tuple.Item2);
        }
        // The grid is refreshed and the route redrawn once, after all removals.
        DisplayClipboardStatus();
        listSections.CommitEdit();
        listSections.Items.Refresh();
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Ausschneiden von Routenabschnitten", ex);
        return;
      }
    }

    /// <summary>
    /// Replaces the clipboard with new section objects made by the ArcRouteSection copy constructor
    /// rather than the instances in the route. Entries follow the enumeration order of
    /// SelectedItems, without the sort that cutting uses.
    /// </summary>
    private void menuItemCopyToClipboard_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        ArcRouteClipboardService.Clipboard.Clear();

        foreach (var selectedItem in listSections.SelectedItems)
        {
          ArcRouteClipboardService.Clipboard.Add(new ArcRouteSection(selectedItem as ArcRouteSection));
        }
        DisplayClipboardStatus();
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Kopiren in die Zwischenablage", ex);
        return;
      }
    }

    /// <summary>
    /// Pastes the whole clipboard, in its stored order, ahead of the selected section, then empties
    /// the clipboard so each paste happens once. With no selection or an empty clipboard nothing is
    /// inserted, but the status, grid refresh and redraw still run.
    /// </summary>
    private void menuItemInsertFromClipboardBefore_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var sw = Stopwatch.StartNew();
        if (ArcRouteClipboardService.Clipboard.Count > 0 && listSections.SelectedItem != null)
        {
          // Nun fügen wir die Routenabschnitte ein.
          int insertIndex = cluster.Route.Sections.IndexOf(listSections.SelectedItem as ArcRouteSection);
          // insertIndex + i keeps the clipboard order: with row 4 selected, three entries go to 4,
          // 5 and 6, and the selected section moves to 7.
          for (int i = 0; i < ArcRouteClipboardService.Clipboard.Count; i++)
          {
            cluster.Route.Sections.Insert(insertIndex + i, ArcRouteClipboardService.Clipboard[i]);
          }
          //Die Zwischenablage wird gelöscht, da die Routenabschnitte wieder eingefügt wurden.
          ArcRouteClipboardService.Clipboard.Clear();
        }
        DisplayClipboardStatus();

        listSections.CommitEdit();
        listSections.Items.Refresh();
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
        sw.Stop();
        // Logs the seconds the paste and redraw took.
        this.GetLogger().InfoFormat(
            "ArcRouteEditXUI.menuItemInsertFromClipboardBefore_Click took {0} sec.", sw.Elapsed.TotalSeconds.ToInvariantString());

      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Einfügen aus der Zwischenablage", ex);
        return;
      }
    }

    /// <summary>
    /// Same as the before variant, except that the entries start one row after the selection.
    /// </summary>
    private void menuItemInsertFromClipboardAfter_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var sw = Stopwatch.StartNew();
        if (ArcRouteClipboardService.Clipboard.Count > 0 && listSections.SelectedItem != null)
        {
          // Nun fügen wir die Routenabschnitte ein.
          int insertIndex = cluster.Route.Sections.IndexOf(listSections.SelectedItem as ArcRouteSection);
          for (int i = 0; i < ArcRouteClipboardService.Clipboard.Count; i++)
          {
            // insertIndex + i + 1: with row 4 selected, three entries land at 5, 6 and 7, and the
            // selected section keeps its index.
            cluster.Route.Sections.Insert(insertIndex + i + 1, ArcRouteClipboardService.Clipboard[i]);
          }
          //Die Zwischenablage wird gelöscht, da die Routenabschnitte wieder eingefügt wurden.
          ArcRouteClipboardService.Clipboard.Clear();
        }
        DisplayClipboardStatus();

        listSections.CommitEdit();
        listSections.Items.Refresh();
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
        sw.Stop();
        this.GetLogger().InfoFormat(
            "ArcRouteEditXUI.menuItemInsertFromClipboardAfter_Click took {0} sec.", sw.Elapsed.TotalSeconds.ToInvariantString());

      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Einfügen aus der Zwischenablage", ex);
        return;
      }
    }

    /// <summary>
    /// Removes the selected sections and picks the new selection from the topmost removed row.
    /// </summary>
    private void buttonRemove_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // Existieren Anhaltepositionen in der Liste?
        if (listSections.SelectedIndex >= 0)
        {
          List<ArcRouteSection> selectedSections = new List<ArcRouteSection>();
          // Beim Löschen sollte man die Position der Zeile merken, bei der gelöscht wurde:
          int nOldRowPos = int.MaxValue;

          // Die markierten Streckenabschnitte werden herausgenommen:
          foreach (ArcRouteSection routeSection in listSections.SelectedItems)
          {
            selectedSections.Add(routeSection);
            // nOldRowPos ends as the smallest grid row in the selection; int.MaxValue is only its
            // starting value.
            int nCurrentRow = listSections.Items.IndexOf(routeSection);
            if (nCurrentRow < nOldRowPos)
              nOldRowPos = nCurrentRow;
          }

          // und nun löschen wir die Streckenabschnitte:
          cluster.Route.Sections.RaiseListChangedEvents = false;
          // Notifications are switched off around the bulk removal and one ResetBindings follows,
          // so the bound grid receives a single reset.
          cluster.Route.Sections.RemoveRange(selectedSections);
          cluster.Route.Sections.RaiseListChangedEvents = true;
          cluster.Route.Sections.ResetBindings();

          // mit gedrückter Ctrl-Taste bleibt die Zeilenposition, ansonsten wird die Aktuelle -1 gewählt:
          int nNewRowPos = ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) ? nOldRowPos : nOldRowPos - 1;

          // Wird die letzte Zeile gelöscht, so sollen die Controls disabled werden:
          if (cluster.Route.Sections.Count == 0)
          {
            // An emptied route gets no selection.
            listSections.SelectedIndex = -1;
          }
          else
          {
            // The new row is clamped to the range 0 to Count-1. Removing rows 5 and 6 of 10 gives
            // 4, or 5 with Ctrl held. Removing row 0 without Ctrl gives -1, which is clamped to 0,
            // and removing the final rows clamps to the new last row.
            listSections.SelectedIndex = Math.Max(0, Math.Min(nNewRowPos, cluster.Route.Sections.Count - 1));
          }
        }
        else
        {
          // Reached when the button is pressed with nothing selected; the refresh below still
          // runs.
          this.GetLogger().Error("ArcRouteEditXUI:buttonRemove_Click has encountered a negative index");
        }
        listSections.CommitEdit();
        listSections.Items.Refresh();
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Löschen der Streckenabschnitte", ex);
        return;
      }
    }

    /// <summary>
    /// Scans forward from the selected row for the next section with Demand set and makes it the
    /// sole selection. There is no wraparound; nothing changes when no such section follows or
    /// nothing is selected.
    /// </summary>
    private void menuItemGoToNextCollectionSection_Click(object sender, RoutedEventArgs e)
    {
      if (listSections.SelectedItem != null)
      {
        int selectedIndex = cluster.Route.Sections.IndexOf(listSections.SelectedItem as ArcRouteSection);
        for (int i = selectedIndex + 1; i < cluster.Route.Sections.Count; i++)
        {
          if (cluster.Route.Sections[i].Demand)
          {
            listSections.SelectedItems.Clear();
            listSections.SelectedItem = cluster.Route.Sections[i];
            break;
          }
        }
      }
    }

    /// <summary>
    /// Hands the route a shortest-path search over roadNetwork created by Dijkstra.Instance, then
    /// redraws the route and the highlighting so the result appears on the map.
    /// </summary>
    private void menuItemConnect_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        IShortestPath shortestPath = Dijkstra.Instance(roadNetwork, false);
        cluster.Route.Connect(shortestPath);
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
        UpdateHighlighting();
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim automatischen Verbinden der Route", ex);
      }
    }

    /// <summary>
    /// Stores the turn from the selected section's arc to the next row's arc as an arc connection
    /// in the road network, then advances the selection so a route can be annotated row by row.
    /// costs defaults to 0; the forbid callers pass int.MaxValue. It needs a selected section that
    /// is not the last row; otherwise only the commit, refresh and redraw happen.
    /// </summary>
    private void SetTurnType(TurnType type, int costs = 0)
    {
      if (listSections.SelectedItem != null)
      {
        // Commits a pending cell edit before the selection is read and moved.
        listSections.CommitEdit();

        var currentSection = listSections.SelectedItem as ArcRouteSection;
        var currentIndex = cluster.Route.Sections.IndexOf(currentSection);

        if (currentIndex != -1 && currentIndex < listSections.Items.Count - 1)
        {
          var currentArc = currentSection?.Arc;
          // Reads the follower from the grid rows, relying on the row order matching
          // Route.Sections.
          var nextArc = ((ArcRouteSection) listSections.Items[listSections.SelectedIndex + 1]).Arc;
          // The existing connection between the two arcs is removed first, so it is re-created
          // with the new type and costs.
          currentArc?.RemoveConnection(nextArc);
          currentArc?.AddConnection(nextArc, new ArcConnectionAttribute()
          {
            TurnType = type,
            Costs = costs
          });

          listSections.SelectedIndex++;
          // With the jump option on, the selection keeps moving while the route already has a
          // connection from that row to the next arc. It stops at the first unset turn or at the
          // second-to-last row. For example, setting row 3 moves to 4, and if rows 4 and 5 already
          // have connections it ends on 6.
          if (buttonJumpToNextUnSetTurn.IsChecked.GetValueOrDefault())
          {
            while (listSections.SelectedIndex < listSections.Items.Count - 1)
            {
              if (!cluster.Route.HasArcConnection(listSections.SelectedIndex, cluster.Route.Sections[listSections.SelectedIndex + 1].Arc))
              {
                break;
              }
              listSections.SelectedIndex++;
            }
          }

          // UpdateLayout realises the new row so that ScrollIntoView can reach it; focus then
          // returns to the grid.
          listSections.UpdateLayout();
          listSections.ScrollIntoView(listSections.SelectedItem);
          listSections.Focus();
        }

        listSections.CommitEdit();
        listSections.Items.Refresh();
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
      }
    }

    /// <summary>
    /// Each turn button sets one turn type at zero cost through SetTurnType and shows any error in
    /// a dialog.
    /// </summary>
    private void buttonTurnLeft_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        SetTurnType(TurnType.LEFT);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Setzen des Abbiegetyps", ex);
      }

    }

    private void buttonStraight_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        SetTurnType(TurnType.STRAIGHT_AHEAD);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Setzen des Abbiegetyps", ex);
      }
    }

    private void buttonUturn_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        SetTurnType(TurnType.UTURN);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Setzen des Abbiegetyps", ex);
      }
    }

    private void buttonTurnRight_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        SetTurnType(TurnType.RIGHT);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Setzen des Abbiegetyps", ex);
      }
    }

    /// <summary>
    /// Central reaction to a new grid selection: it positions the map, points an owned insert tool
    /// at the new section, scrolls, refreshes statistics when they are visible and reports progress
    /// in kilometres.
    /// </summary>
    private void listSections_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        //Set map to the selected arc's point inView

        Stopwatch sw = Stopwatch.StartNew();
        SetMapView();

        var selectedRouteSection = listSections.SelectedItem as ArcRouteSection;
        // Only an insert tool owned by this window is retargeted; for any other tool type the cast
        // yields null and nothing is changed.
        var arcRouteSelectTool = mapHost.CurrentMapToolArcGis as InsertArcRouteSectionToolArcGis;
        if (arcRouteSelectTool != null && arcRouteSelectTool.Owner.Equals(this))
        {
          arcRouteSelectTool.SelectedSection = selectedRouteSection;
        }

        if (selectedRouteSection != null)
        {
          listSections.ScrollIntoView(selectedRouteSection);
        }

        // Statistics are recomputed only while the expander shows them.
        if (buttonExpand.IsExpanded)
        {
          UpdateRouteStatistics();
        }

        // Sums the arc lengths of the rows before the selected one and divides by 1000; for
        // example, row 3 selected after arcs of 200, 300 and 500 gives 1.00. With no selection,
        // SelectedIndex is -1, Math.Max turns it into an empty range, and the result is 0.
        var soFarLength = cluster.Route.Sections.GetRange(0, Math.Max(0, listSections.SelectedIndex)).Sum(x => x.Arc.Length) / 1000;
        statusBar.DisplayMessage(soFarLength.ToInvariantString(2) + " von " + cluster.Route.GetLength().ToInvariantString(2) + " km");
        sw.Stop();
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim aktualisieren der Karte", ex);
      }
    }

    /// <summary>
    /// Moves or rotates the map to follow the selected section and its successor, according to the
    /// follow and rotate toggles; does nothing without a selection.
    /// </summary>
    private void SetMapView()
    {
      if (listSections.SelectedItem != null)
      {
        BoundingBox firstSectionBoundingBox = new BoundingBox();
        ArcRouteSection nextSection = null;
        BoundingBox nextSectionBoundingBox = new BoundingBox();
        var firstSection = listSections.SelectedItem as ArcRouteSection;
        if (firstSection != null)
        {
          firstSectionBoundingBox = firstSection.GetBoundingBox();
        }

        // A successor exists only when the selection is not the last row.
        if (listSections.SelectedIndex < listSections.Items.Count - 1)
        {
          nextSection = listSections.Items[listSections.SelectedIndex + 1] as ArcRouteSection;
          if (nextSection != null)
          {
            nextSectionBoundingBox = nextSection.GetBoundingBox();
          }
        }

        bool? rotateMap = buttonRotateMap.IsChecked;
        bool? followOnMap = buttonFollowOnMap.IsChecked;

        BoundingBox showBounds = new BoundingBox();
        if (firstSectionBoundingBox.IsValid) { showBounds.Add(firstSectionBoundingBox); }
        if (nextSectionBoundingBox.IsValid) { showBounds.Add(nextSectionBoundingBox); }

        // Follow mode jumps only when a begin or end point of the selected arc or its successor is
        // not in view by the configured threshold; if all of them are in view, the map stays
        // unchanged.
        if (followOnMap == true)
        {
          var endInView = mapHost.IsInView(firstSection.Arc.End.Position,
                               PrisatraLibraryConfiguration.Instance.Maps.FollowOnMapThreshold)
                             && mapHost.IsInView(firstSection.Arc.Begin.Position,
                               PrisatraLibraryConfiguration.Instance.Maps.FollowOnMapThreshold);

          var endOfFollowerInView = true;
          if (nextSection != null)
          {
            endOfFollowerInView = mapHost.IsInView(nextSection.Arc.End.Position,
                               PrisatraLibraryConfiguration.Instance.Maps.FollowOnMapThreshold)
                             && mapHost.IsInView(nextSection.Arc.Begin.Position,
                               PrisatraLibraryConfiguration.Instance.Maps.FollowOnMapThreshold);
          }

          if (!(endInView && endOfFollowerInView))
          {
            // JumpToPlace runs on a thread-pool task, so the selection handler returns without
            // waiting for the map. The target is the selected arc's end.
            Task.Run(() =>
            {
              mapHost.JumpToPlace(firstSection.Arc.End.Position);
            });
          }


        }
        // Rotation turns the map to the heading from the arc's begin to its end, then recentres on
        // the end point. It runs whenever rotation is on, independent of follow mode, so both
        // branches may issue a jump.
        if (rotateMap == true && firstSection != null)
        {
          mapHost.RotateMap(MathUtil.GetHeading(firstSection.Arc.Begin.Position, firstSection.Arc.End.Position));
          Task.Run(() =>
          {
            mapHost.JumpToPlace(firstSection.Arc.End.Position);
          });
        }
      }
    }

    /// <summary>
    /// Dispatches keyboard shortcuts by key and current tab. F6 and F7 work on any tab; other keys
    /// act only on the route tab, or on a collection point tab that has a selected point, and keys
    /// without a case are ignored.
    /// </summary>
    public void HandleHotKey(Key key)
    {
      try
      {
        if (key == Key.F6)
        {
          menuItemMoveCollectionPoints_Click(this, null);
        }
        else if (key == Key.F7)
        {
          menuItemChangePickupPoints_Click(this, null);
        }
        else if (tabs.SelectedIndex == 0)
        {
          if (key == Key.F3)
          {
            // F3 fits the whole route into the map.
            mapHost.BestViewForBounds(cluster.Route.GetBoundingBox());
          }
          else if (key == Key.A)
          {
            // A, D, S and W set left, right, U-turn and straight; Q, E and X below set the same
            // turns as forbidden through int.MaxValue costs.
            SetTurnType(TurnType.LEFT);
          }
          else if (key == Key.D)
          {
            SetTurnType(TurnType.RIGHT);
          }
          else if (key == Key.S)
          {
            SetTurnType(TurnType.UTURN);
          }
          else if (key == Key.W)
          {
            SetTurnType(TurnType.STRAIGHT_AHEAD);
          }
          else if (key == Key.X)
          {
            SetTurnType(TurnType.UTURN, int.MaxValue);
          }
          else if (key == Key.Q)
          {
            SetTurnType(TurnType.LEFT, int.MaxValue);
          }
          else if (key == Key.E)
          {
            SetTurnType(TurnType.RIGHT, int.MaxValue);
          }
          else if (key == Key.Delete)
          {
            // remove selected sections
            if (listSections.SelectedItems.Count > 0 && MessageBox.Show("Ausgewählte Abschnitte löschen?", "Sind Sie sicher", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
              // ToList takes a snapshot, because removing sections changes SelectedItems while it
              // is being enumerated.
              foreach (var selectedItem in listSections.SelectedItems.Cast<ArcRouteSection>().ToList())
              {
                cluster.Route.Sections.Remove(selectedItem);
              }
            }
          }
          else if (key == Key.F4)
          {
            if (listSections.SelectedItems.Count > 0)
            {
              foreach (var selectedItem in listSections.SelectedItems.Cast<ArcRouteSection>())
              {
                // F4 toggles demand on each selected section independently, so a mixed selection
                // is inverted row by row rather than unified.
                selectedItem.Demand = !selectedItem.Demand;  
              }
            }
          }
        }
        else if (tabCollectionPoints.IsSelected && listCollectionPoints.SelectedItem != null)
        {
          // On the point tabs, F3 centres the map on the selected point and F4 jumps to the first
          // route section linked to it.
          if (key == Key.F3)
          {
            CollectionPoint selectedPoint = listCollectionPoints.SelectedItem as CollectionPoint;
            mapHost.JumpToPlace(selectedPoint.Position);
          }
          else if (key == Key.F4)
          {
            var selectedPoint = listCollectionPoints.SelectedItem as CollectionPoint;
            JumpToArcRouteSectionWithCollectionPoint(selectedPoint);
          }
        }
        else if (tabUncoveredCollectionPoints.IsSelected && listUncoveredCollectionPoints.SelectedItem != null)
        {
          if (key == Key.F3)
          {
            var selectedPoint = listUncoveredCollectionPoints.SelectedItem as CollectionPoint;
            mapHost.JumpToPlace(selectedPoint.Position);
          }
          else if (key == Key.F4)
          {
            var selectedPoint = listUncoveredCollectionPoints.SelectedItem as CollectionPoint;
            JumpToArcRouteSectionWithCollectionPoint(selectedPoint);
          }
        }
        else if (tabMultipleCoveredCollectionPoints.IsSelected && listMultiplyCoveredCollectionPoints.SelectedItem != null)
        {
          if (key == Key.F3)
          {
            var selectedPoint = listMultiplyCoveredCollectionPoints.SelectedItem as CollectionPoint;
            mapHost.JumpToPlace(selectedPoint.Position);
          }
          else if (key == Key.F4)
          {
            var selectedPoint = listMultiplyCoveredCollectionPoints.SelectedItem as CollectionPoint;
            JumpToArcRouteSectionWithCollectionPoint(selectedPoint);
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Verarbeiten eines Hotkeys", ex);
      }


    }

    /// <summary>
    /// Finds the earliest section in route order whose arc the scenario links to the point,
    /// switches to the route tab and selects that section; without such a section nothing changes.
    /// </summary>
    private void JumpToArcRouteSectionWithCollectionPoint(CollectionPoint selectedPoint)
    {
      var referencedArcs = cluster.Set.Scenario.GetLinkedArcs(selectedPoint);
      var correspondingArcRouteSection =
          cluster.Route.Sections.FirstOrDefault(rs => referencedArcs.Contains(rs.Arc));

      if (correspondingArcRouteSection != null)
      {
        tabs.SelectedIndex = 0;
        listSections.ScrollIntoView(correspondingArcRouteSection);
        listSections.SelectedItem = correspondingArcRouteSection;
        listSections.ScrollIntoView(correspondingArcRouteSection);
      }
    }

    /// <summary>
    /// Offers to copy a section's backwards flag to its arc's 'backwards preferred' attribute; it
    /// acts only when the two values differ.
    /// </summary>
    private void cbIsBackwards_Click(object sender, RoutedEventArgs e)
    {
      // Maginalspalte in Streckenabschnitten "Bevorzugt Rückwärts"
      try
      {
        var selectedSection = listSections.SelectedItem as ArcRouteSection;

        if (selectedSection != null && selectedSection.Arc.IsBackwardsPreferred != selectedSection.IsBackwards)
        {
          var r = MessageBox.Show("Wollen Sie den ausgewählten Wert auch auf die Eigenschaft 'Bevorzugt Rückwärts' im " +
                               "Streckenabschnitt übertragen?", "Bevorzugt rückwärts",
              MessageBoxButton.YesNo, MessageBoxImage.Question);

          if (r == MessageBoxResult.Yes)
          {                       
            // Setting the flag while the reverse arc already carries it needs a second
            // confirmation. No unchecks the section again and leaves both arcs untouched. Yes
            // clears the reverse arc's flag and unchecks every route section on the reverse arc,
            // so this dialog does not leave an arc and its reverse both preferred.
            if (selectedSection.IsBackwards && selectedSection.Arc.Reverse != null && selectedSection.Arc.Reverse.IsBackwardsPreferred)
            {               
              r = MessageBox.Show("Die Gegenfahrbahn ist bereits als 'rückwärts bevorzugt' markiert. Soll die " +
                  "Gegenfahrbahn zurückgesetzt und die von Ihnen ausgewählte Fahrbahn bevorzugt werden?", "Gegenfahrbahn ist bereits rückärts bevorzugt",
               MessageBoxButton.YesNo);      

              if (r == MessageBoxResult.No)
              {
                selectedSection.IsBackwards = false;
                return;
              }             
              else
              {
                selectedSection.Arc.Reverse.IsBackwardsPreferred = false;
                foreach (ArcRouteSection item in listSections.ItemsSource)
                {
                  if (item.Arc == selectedSection.Arc.Reverse)
                  {
                    item.IsBackwards = false;
                  }
                }                                             
              }
            }                     
            // Reached after Yes in the first prompt, whether the flag is being set or cleared and
            // whether or not a conflict existed.
            selectedSection.Arc.IsBackwardsPreferred = selectedSection.IsBackwards;
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Weiterleiten der Eigenschaft 'Bevorzugt Rückwärts'.", ex);
      }
    }

    /// <summary>
    /// Delegates to Route.Trim and redraws the route layer.
    /// </summary>
    private void menuItemTrim_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        cluster.Route.Trim();
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Trimmen der Route", ex);
      }
    }

    /// <summary>
    /// Activates a tool for editing turn connections between road network arcs. Each picked pair
    /// opens ArcConnectionXUI through HandleSetArcConnection, and a delete request redraws the
    /// route and returns true.
    /// </summary>
    private void menuItemArcConnectionTool_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var tool = new SetArcConnectionToolArcGis(Impl.Instance.RenderingService,
            PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
        {
          Candidates = roadNetwork,
          RoadNetwork = roadNetwork
        };
        tool.CustomChanged += HandleSetArcConnection;
        tool.DeleteRequested += (toolSender, obj) =>
        {
          Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
          return true;
        };

        // Clears the grid selection before arcs are picked on the map.
        listSections.SelectedItem = null;
        mapHost.ActivateMapTool(tool, this);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Trimmen der Route", ex);
      }
    }

    /// <summary>
    /// Opens a topmost, non-modal editor for the connection between the two arcs. When it closes,
    /// it clears the tool's selection and redraws the route; sender must be a
    /// LineObjectToolArcGis&lt;Arc&gt; for the cast to succeed.
    /// </summary>
    public void HandleSetArcConnection(object sender, (Arc, Arc) arcs)
    {
      var ui = new ArcConnectionXUI(arcs.Item1, arcs.Item2) {Topmost = true};
      ui.Closed += (a, b) =>
      {
        ((LineObjectToolArcGis<Arc>) sender).SelectedObjects = null;
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
      };
      ui.Show();
    }

    /// <summary>
    /// Activates a node tool limited to the route's nodes for attaching driver notes; selecting a
    /// node and creating one both lead to the comment dialog.
    /// </summary>
    private void buttonSetComment_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        var tool =
            new CommentNodeToolArcGis(Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
            {
              IsSelectEnabled = true,
              IsCreateEnabled = true,
              IsDeleteEnabled = true,
              Candidates = cluster.Route.GetAllNodes(false)
            };
        tool.Selected += HandleNodesComment;
        tool.Created += HandleNodeComment;
        tool.DeleteRequested += (toolSender, obj) =>
        {
          Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
          return true;
        };
        mapHost.ActivateMapTool(tool, this);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Aktivieren des Kommentar-Werkzeugs", ex);
      }
    }

    /// <summary>
    /// Only the first selected node is edited; an empty selection passes null, which
    /// HandleNodeComment ignores.
    /// </summary>
    private void HandleNodesComment(object sender, ICollection<Node> selectedObjects)
    {
      HandleNodeComment(sender, selectedObjects.FirstOrDefault());
    }

    /// <summary>
    /// Shows a modal dialog prefilled with the node's comment. OK marks the node as KOMMENTAR and
    /// stores the text; cancel leaves the node unchanged. Either way the tool's selection is reset,
    /// which requires sender to be a PointObjectToolArcGis&lt;Node&gt;.
    /// </summary>
    private void HandleNodeComment(object sender, Node selectedObject)
    {
      if (selectedObject == null) { return; }

      var ui = new SimpleTextInputXUI("Hinweis für den Fahrer", false)
      {
        Value = selectedObject.Comment,
        Topmost = true
      };

      if (ui.ShowDialog() == true)
      {
        selectedObject.Type = PointBaseType.KOMMENTAR;
        selectedObject.Comment = ui.Value;
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
      }

      ((PointObjectToolArcGis<Node>)sender).SelectedObjects = null;
    }

    /// <summary>
    /// The map-display toggles reapply the view, and where the highlighting depends on them they
    /// rebuild it as well.
    /// </summary>
    private void buttonShowNextArc_Click(object sender, RoutedEventArgs e)
    {
      SetMapView();
      UpdateHighlighting();
    }

    private void buttonRotateMap_Click(object sender, RoutedEventArgs e)
    {
      SetMapView();
    }

    private void buttonRenderVisitedArcs_Click(object sender, RoutedEventArgs e)
    {
      SetMapView();
      UpdateHighlighting();
    }

    /// <summary>
    /// Shows the two statistics rows at 30 pixels each. IsLoaded guards the refresh, so an expand
    /// raised while the window is still being built computes no statistics.
    /// </summary>
    private void buttonExpand_Expanded(object sender, RoutedEventArgs e)
    {
      grid.RowDefinitions[1].Height = new GridLength(30);
      grid.RowDefinitions[2].Height = new GridLength(30);
      if (this.IsLoaded)
      {
        UpdateRouteStatistics();
      }
    }

    /// <summary>
    /// Hides the statistics rows by setting their height to zero.
    /// </summary>
    private void buttonExpand_Collapsed(object sender, RoutedEventArgs e)
    {
      grid.RowDefinitions[1].Height = new GridLength(0);
      grid.RowDefinitions[2].Height = new GridLength(0);
    }

    /// <summary>
    /// Changes the collection side of the selected section's arc after a confirmation, because
    /// ArcSideHelper also adjusts the assigned collection points. Only RightSide and BothSides have
    /// a case; other values do nothing after the prompt. On failure only arc.Type is restored
    /// before the exception is rethrown to the menu handler, which shows it.
    /// </summary>
    private void ChangeCollectionSide(ArcType newType)
    {
      var selectedSection = listSections.SelectedItem as ArcRouteSection;
      if (selectedSection != null)
      {
        Arc arc = selectedSection.Arc;

        //Es wird überprüft ob sich der Leerungstyp geändert hat (Sicherheitsabfrage)
        var arcTypeBefore = arc.Type;
        if (arcTypeBefore != newType)
        {
          //Benutzer auf Auswirkung (Pfeile auf Karte und Sammelstellen) hinweisen
          var result = MessageBox.Show("Die Veränderung der Sammelseite führt automatisch zu Anpassungen in den zugeordneten Sammelstellen " +
              "des Szenarios und der gesamten Tourenplanung. Sind Sie sicher, dass Sie diese Änderung ausführen wollen?", "Änderung ausführen", MessageBoxButton.YesNo);

          if (result == MessageBoxResult.Yes)
          {
            try
            {
              switch (newType)
              {
                case ArcType.RightSide:
                  ArcSideHelper.SetRightSide(roadNetwork, arc, Impl.Instance.Resources);
                  break;
                case ArcType.BothSides:
                  ArcSideHelper.SetBothSides(roadNetwork, arc, Impl.Instance.Resources);
                  break;
              }
            }
            catch (Exception)
            {
              arc.Type = arcTypeBefore;
              throw;
            }
          }
        }
      }
    }

    /// <summary>
    /// Errors from ChangeCollectionSide, including the rethrow after the type is restored, end in
    /// an error dialog.
    /// </summary>
    private void menuItemSetRightside_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        ChangeCollectionSide(ArcType.RightSide);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Ändern der Sammelseite", ex);
      }

    }

    private void menuItemSetBothsides_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        ChangeCollectionSide(ArcType.BothSides);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Ändern der Sammelseite", ex);
      }

    }

    /// <summary>
    /// Gives the grid keyboard focus when it is clicked.
    /// </summary>
    private void listSections_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // Wird auf einen Rundenpunkt geklickt, so soll er auch angezeigt werden
      try
      {
        listSections.Focus();
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler", ex);
      }
    }

    /// <summary>
    /// RenderComments is a setting of the shared rendering service, not of this window; the route
    /// is redrawn to apply it.
    /// </summary>
    private void buttonShowComments_Click(object sender, RoutedEventArgs e)
    {
      Impl.Instance.RenderingService.RenderArcRouteConfiguration.RenderComments =
          buttonShowComments.IsChecked.GetValueOrDefault();
      Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
    }

    /// <summary>
    /// A left click opens the button's context menu directly; without a menu nothing happens.
    /// </summary>
    private void buttonSpecialFunctions_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        if (buttonSpecialFunctions.ContextMenu != null)
        {
          buttonSpecialFunctions.ContextMenu.IsOpen = true;
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler", ex);
      }
    }

    private void buttonClipboardFunctions_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        if (buttonClipboardFunctions.ContextMenu != null)
        {
          buttonClipboardFunctions.ContextMenu.IsOpen = true;
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler", ex);
      }
    }

    /// <summary>
    /// With follow mode on, selecting a covered point centres the map on it; errors are only
    /// logged.
    /// </summary>
    private void listCollectionPoints_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        if (listCollectionPoints.SelectedItem != null)
        {
          if (buttonFollowOnMap.IsChecked.GetValueOrDefault())
          {
            mapHost.JumpToPlace((listCollectionPoints.SelectedItem as CollectionPoint).Position);
          }
        }
      }
      catch (Exception ex)
      {
        this.GetLogger().Error(ex);
      }
    }

    /// <summary>
    /// Same behaviour as the covered list, for uncovered points.
    /// </summary>
    private void listUncoveredCollectionPoints_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        if (listUncoveredCollectionPoints.SelectedItem != null)
        {
          if (buttonFollowOnMap.IsChecked.GetValueOrDefault())
          {
            mapHost.JumpToPlace((listUncoveredCollectionPoints.SelectedItem as CollectionPoint).Position);
          }
        }
      }
      catch (Exception ex)
      {
        this.GetLogger().Error(ex);
      }
    }

    private void listMultiplyCoveredCollectionPoints_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        if (listMultiplyCoveredCollectionPoints.SelectedItem != null)
        {
          if (buttonFollowOnMap.IsChecked.GetValueOrDefault())
          {
            mapHost.JumpToPlace((listMultiplyCoveredCollectionPoints.SelectedItem as CollectionPoint).Position);
          }
        }
      }
      catch (Exception ex)
      {
        this.GetLogger().Error(ex);
      }
    }

    //Menu opened by a context menu on multiple covered collection points
    private void menuItemRemoveMultipleDemands_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Cleans up multiple demands across the entire route, keeping the best occurrence in
        // collection order, regardless of which point is selected.
        ArcRouteDemandHelper arcRouteDemandHelper = new ArcRouteDemandHelper();
        arcRouteDemandHelper.RemoveMultipleDemands(
            cluster.Route, ArcRouteDemandHelper.CleanupMode.KeepBestOccurenceInCollectionSequence);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Entfernen von Mehrfachsammlungen",ex);
      }
    }

    //Menu opened by a context menu on multiple covered collection points
    private void menuItemRemoveMultipleCoverage_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (listMultiplyCoveredCollectionPoints.SelectedItem != null)
        {
          // Restricts the cleanup to route sections on arcs linked to the selected point, so other
          // multiple collections stay as they are.
          List<Arc> referencedArcs = cluster.Set.Scenario.GetLinkedArcs(listMultiplyCoveredCollectionPoints.SelectedItem as CollectionPoint);
          List<ArcRouteSection> referencedSections =
              cluster.Route.Sections.Where(rs => referencedArcs.Contains(rs.Arc)).ToList();

          // Zu den Abschnitten gleicher Distanz mit dem Mindestabstand den ersten behalten
          // und anderen Sammelmarkierungen entfernen.
          ArcRouteDemandHelper arcRouteDemandHelper = new ArcRouteDemandHelper();
          arcRouteDemandHelper.RemoveMultipleDemands(
              cluster.Route, ArcRouteDemandHelper.CleanupMode.KeepBestOccurenceInCollectionSequence, referencedSections);
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Entfernen der Mehrfachsammlung", ex);
      }

    }

    //Menu opened by a context menu on multiple covered collection points
    private void menuItemJumpToSectionFromMultipleCoveredCollectionPoint_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (listMultiplyCoveredCollectionPoints.SelectedItem != null)
        {
          // Same jump as the F4 hotkey on the multiply covered tab.
          JumpToArcRouteSectionWithCollectionPoint(listMultiplyCoveredCollectionPoints.SelectedItem as CollectionPoint);
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Springen zum Streckenabschnitt", ex);
      }
    }

    /// <summary>
    /// The highlighting depends on the active tab, so it is rebuilt on each tab switch.
    /// </summary>
    private void tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        UpdateHighlighting();
      }
      catch (Exception ex)
      {
        this.GetLogger().Error(ex);
      }

    }

    /// <summary>
    /// Rebuilds the map highlights owned by this window from scratch. The route tab shows the
    /// current, next and visited sections; the tab of sections without points shows the selected
    /// section; the point tabs show the selected point in black.
    /// </summary>
    private void UpdateHighlighting()
    {
      Impl.Instance.RenderingService.ClearHighlightedLines(this);
      Impl.Instance.RenderingService.ClearHighlightedPoints(this);

      // The route branch requires both the tab index and the tab item to match.
      if (tabs.SelectedIndex == 0 && tabs.SelectedItem.Equals(tabRoute))
      {
        // Abschnitt selected
        List<ArcRouteSection> selectedSections;
        List<ArcRouteSection> visitedSections = null;
        ArcRouteSection followSection = null;
        // With 'show next arc' on, only the primary selected row is highlighted, together with its
        // successor in the route; otherwise every selected row is highlighted and no successor is
        // computed.
        if (buttonShowNextArc.IsChecked.GetValueOrDefault())
        {
          selectedSections = new List<ArcRouteSection>() { listSections.SelectedItem as ArcRouteSection };
          var selectedSection = listSections.SelectedItem as ArcRouteSection;
          if (selectedSection != null)
          {
            var selectedIndex = cluster.Route.Sections.IndexOf(selectedSection);
            if (selectedIndex >= 0 && selectedIndex < cluster.Route.Sections.Count - 1)
            {
              followSection = cluster.Route.Sections[selectedIndex + 1];
            }
          }
        }
        else
        {
          selectedSections = listSections.SelectedItems.Cast<ArcRouteSection>().ToList();
        }

        if (buttonRenderVisitedArcs.IsChecked.GetValueOrDefault())
        {
          // Visited means the sections before the selection, minus any selected ones. For example,
          // with row 5 selected, rows 0 to 4 are taken.
          visitedSections = cluster.Route.Sections.GetRange(0, Math.Max(0, listSections.SelectedIndex)).Except(selectedSections).ToList();
        }

        // Highlights are layered as next, visited, then current section, each in its configured
        // colour and thickness; visitedSections stays null when that option is off.
        Impl.Instance.RenderingService.AddOrUpdateHighlightedLines(this, new List<LineObject>() { followSection },
            PrisatraLibraryConfiguration.Instance.ArcRoutes.LineColorNextSection,
            PrisatraLibraryConfiguration.Instance.ArcRoutes.LineThicknessNextSection);
        Impl.Instance.RenderingService.AddOrUpdateHighlightedLines(this, visitedSections,
            PrisatraLibraryConfiguration.Instance.ArcRoutes.LineColorVisitedSections,
            PrisatraLibraryConfiguration.Instance.ArcRoutes.LineThicknessVisitedSections, false);
        Impl.Instance.RenderingService.SetHighlightedLines(this, selectedSections,
            PrisatraLibraryConfiguration.Instance.ArcRoutes.LineColorCurrentSection,
            PrisatraLibraryConfiguration.Instance.ArcRoutes.LineThicknessCurrentSection, followSection == null);
      }
      else if (tabs.SelectedItem.Equals(tabCollectionSectionsWithNoCollectionPoints))
      {
        var selectedSection = listCollectionSectionsWithNoCollectionPoints.SelectedItem as ArcRouteSection;
        if (selectedSection != null)
        {
          Impl.Instance.RenderingService.AddOrUpdateHighlightedLines(this, new List<LineObject>() { selectedSection },
            PrisatraLibraryConfiguration.Instance.ArcRoutes.LineColorCurrentSection,
            PrisatraLibraryConfiguration.Instance.ArcRoutes.LineThicknessCurrentSection);
        }
      }
      else
      {
        // Kundenstelle selected
        var pointCandidate = GetSelectedCollectionPointFromUI();
        // A point tab without a selected point leaves the map without highlights, because they
        // were cleared above.
        if (pointCandidate != null)
        {
          Impl.Instance.RenderingService.AddOrUpdateHighlightedPoints(this, new[] { pointCandidate }, System.Drawing.Color.Black);
        }
      }
    }

    /// <summary>
    /// Returns the selected point of the active collection point tab, checking the covered,
    /// uncovered and multiply covered tabs in that order. Returns null when another tab is active
    /// or nothing is selected.
    /// </summary>
    private CollectionPoint GetSelectedCollectionPointFromUI()
    {
      if (tabCollectionPoints.IsSelected && listCollectionPoints.SelectedItem != null)
      {
        return listCollectionPoints.SelectedItem as CollectionPoint;
      }

      if (tabUncoveredCollectionPoints.IsSelected && listUncoveredCollectionPoints.SelectedItem != null)
      {
        return listUncoveredCollectionPoints.SelectedItem as CollectionPoint;
      }

      if (tabMultipleCoveredCollectionPoints.IsSelected && listMultiplyCoveredCollectionPoints.SelectedItem != null)
      {
        return listMultiplyCoveredCollectionPoints.SelectedItem as CollectionPoint;
      }
      return null;
    }

    /// <summary>
    /// Lets the helper set demand for the selected uncovered point on a route section, if one
    /// exists for it, then redraws; errors only go to the log.
    /// </summary>
    private void menuItemSetDemand_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (listUncoveredCollectionPoints.SelectedItem != null)
        {
          ArcRouteDemandHelper helper = new ArcRouteDemandHelper();
          helper.SetDemandIfSectionIsAvaible(cluster.Route, cluster.Set.Scenario, listUncoveredCollectionPoints.SelectedItem as CollectionPoint);
          Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
        }
      }
      catch (Exception ex)
      {
        this.GetLogger().Error(ex);
      }

    }

    /// <summary>
    /// Searches for the next gap in the route, starting one row after the selection, or at row 1
    /// when nothing is selected.
    /// </summary>
    private void buttonNextUnconnectedSection_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        int startIndex = 0;
        if (listSections.SelectedIndex >= 0)
        {
          startIndex = listSections.SelectedIndex;
        }
        ArcRouteHelper arcRouteHelper = new ArcRouteHelper();
        int nextUnconnectedSection = arcRouteHelper.GetNextUnconnectedSection(cluster.Route, startIndex + 1);
        // Only results below the last index count. With 10 sections, a result of 9 or -1 leads to
        // the 'no gaps found' message; with row 3 selected the search starts at 4, and a result of
        // 6 selects row 6.
        if (nextUnconnectedSection >= 0 && nextUnconnectedSection < cluster.Route.Sections.Count - 1)
        {
          listSections.SelectedIndex = nextUnconnectedSection;
          listSections.ScrollIntoView(listSections.SelectedItem);
        }
        else
        {
          MessageBox.Show("Nach dem aktuell ausgewählten Abschnitt wurde kein unverbundener "
              + "Streckenabschnitt mehr gefunden!", "Keine Lücken gefunden", MessageBoxButton.OK, MessageBoxImage.Information);
        }
      }
      catch (Exception ex)
      {
        this.GetLogger().Error(ex);
      }
    }

    /// <summary>
    /// The forbid buttons share SetTurnType with the plain turn buttons, so they also advance the
    /// selection.
    /// </summary>
    private void buttonForbidTurnLeft_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        SetTurnType(TurnType.LEFT, int.MaxValue);  //Set max Value for costs, that this turn will not be calculated in shortest path
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Setzen des Abbieggeverbots", ex);
      }
    }

    private void buttonForbidUturn_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        SetTurnType(TurnType.UTURN, int.MaxValue);  //Set max Value for costs, that this turn will not be calculated in shortest path
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Setzen des Umkehrverbots", ex);
      }
    }

    private void buttonForbidTurnRight_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        SetTurnType(TurnType.RIGHT, int.MaxValue);  //Set max Value for costs, that this turn will not be calculated in shortest path
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Setzen des Abbieggeverbots", ex);
      }
    }

    /// <summary>
    /// Clears demand on the section selected in the no-points tab; the redraw runs even with
    /// nothing selected.
    /// </summary>
    private void menuItemRemoveDemandFromSectionWithNoCollectionPoints_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var currentSection = listCollectionSectionsWithNoCollectionPoints.SelectedItem as ArcRouteSection;
        if (currentSection != null)
        {
          currentSection.Demand = false;
        }
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Entfernen der Sammelmarkierung", ex);
      }
    }

    /// <summary>
    /// Clears demand on every section the tab lists, then redraws once.
    /// </summary>
    private void menuItemClearDemandsFromSectionsWithNoCollectionPoints_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        foreach (object item in listCollectionSectionsWithNoCollectionPoints.ItemsSource)
        {
          ((ArcRouteSection)item).Demand = false;
        }
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Entfernen aller unnötigen Sammelmarkierungen", ex);
      }
    }

    /// <summary>
    /// With follow mode on, the map is fitted to the selected section's box only if the box centre
    /// is not in view by the threshold.
    /// </summary>
    private void listCollectionSectionsWithNoCollectionPoints_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        // Auf der Karte soll der selektierte Bereich sichtbar sein.
        var selectedSection = listCollectionSectionsWithNoCollectionPoints.SelectedItem as ArcRouteSection;
        if (selectedSection != null)
        {
          BoundingBox bounds = selectedSection.GetBoundingBox();
          if (buttonFollowOnMap.IsChecked.GetValueOrDefault())
            if (!mapHost.IsInView(bounds.Center, PrisatraLibraryConfiguration.Instance.Maps.FollowOnMapThreshold))
            {
              mapHost.BestViewForBounds(bounds);
            }

        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Auswählen eines Streckenabschnitts", ex);
      }
    }

    /// <summary>
    /// Opens a non-modal editor for one collection point, wrapped in a ContentBoxXUI. The save
    /// handler returns true after a successful save, which with CloseOnSave closes the box. It
    /// returns false after a failure, so the box stays open for another attempt.
    /// </summary>
    private void ShowCollectionPointXUI(CollectionPoint cp)
    {
      try
      {
        var pointXUI = new CollectionPointXUI();
        // Initialize runs before SelectedObject is assigned and the address tab is opened.
        pointXUI.Initialize();
        pointXUI.SelectedObject = cp;
        pointXUI.SelectAddressTab();

        var altUI = new ContentBoxXUI("Sammelstelle bearbeiten", pointXUI, true)
        {
          ShowSaveButton = Impl.Instance.AreUacsAllowed("CollectionPoints.Create", "Collectionpoints.Change"),
          CloseOnSave = true,
          SaveButtonToolTip = "Sammelstelle speichern",
          HelpPage = "Sammelstelle bearbeiten",
          Width = 500,
          Height = 660
        };
        altUI.ButtonSaveClicked += () =>
        {
          try
          {
            Impl.Instance.Resources.Save(cp);
            return true;
          }
          catch (Exception ex)
          {
            ExceptionXUI.Show("Fehler beim Speichern der Sammelstelle", ex);
            return false;
          }
        };
        // The inner editor is disposed when the box closes, whether or not anything was saved.
        altUI.Closed += (a, b) =>
        {
          pointXUI.Dispose();
        };
        altUI.Show();
      }
      catch (Exception ex)
      {
        this.GetLogger().Error(ex);
      }
    }

    /// <summary>
    /// Activates a select tool over a snapshot of the scenario's collection points taken at
    /// activation; the first hit opens in the editor.
    /// </summary>
    private void menuItemSelectAndEditCollectionPoints_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var selectTool =
            new EditCollectionPointToolArcGis("Sammelstellen bearbeiten",
                Impl.Instance.RenderingService,
                PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
            {
              IsSelectEnabled = true,
              Candidates = cluster.Set.Scenario.CollectionPoints.ToList()
            };
        selectTool.Selected += HandleSelectedCollectionPoints;
        mapHost.ActivateMapTool(selectTool, this);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Sammelstelle auswählen und bearbeiten'", ex);
      }
    }

    /// <summary>
    /// Ignores empty selections; with several hits only the first is edited.
    /// </summary>
    private void HandleSelectedCollectionPoints(object sender, ICollection<CollectionPoint> collectionPoints)
    {
      if (collectionPoints.Any())
      {
        CollectionPoint selectedCP = collectionPoints.First();
        ShowCollectionPointXUI(selectedCP);
      }
    }

    /// <summary>
    /// Activates a creation tool scoped to this cluster. A created point first gets a
    /// private-category type and then opens in the editor; an added point redraws the route.
    /// </summary>
    private void menuItemIntelligentCollectionPointTool_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var cpTool = new CreateCollectionPointToolArcGis(Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius, new List<Cluster> { cluster })
        {
          IsCreateEnabled = true,
          ShowRoadNetwork = false
        };
        cpTool.Created += HandleCreateCollectionPoint;
        cpTool.Added += (toolSender, obj) =>
        {
          Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
        };
        mapHost.ActivateMapTool(cpTool, this);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Sammelstelle zur Route hinzufügen'", ex);
      }
    }

    private void HandleCreateCollectionPoint(object sender, CollectionPoint cp)
    {
      // FirstOrDefault leaves Type null when no type of category Privat exists.
      cp.Type = Impl.Instance.Resources.GetAll<CollectionPointType>(t => t.Category == CollectionPointTypeCategory.Privat).FirstOrDefault();
      ShowCollectionPointXUI(cp);
    }

    /// <summary>
    /// Activates a tool to move or delete scenario collection points, also reachable through F6.
    /// Moves redraw the cluster set; deletions go through a confirmation.
    /// </summary>
    private void menuItemMoveCollectionPoints_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var moveTool =
            new EditCollectionPointToolArcGis("Sammelstelle verschieben oder löschen",
                Impl.Instance.RenderingService,
                PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
            {
              IsSelectEnabled = true,
              IsMoveEnabled = true,
              IsDeleteEnabled = true,
              Candidates = cluster.Set.Scenario.CollectionPoints.ToList()
            };
        moveTool.Moved += HandleMovedCollectionPoint;
        moveTool.DeleteRequested += HandleDeleteRequestedCollectionPoint;
        mapHost.ActivateMapTool(moveTool, this);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs zum Verschieben einer Sammelstelle", ex);
      }
    }

    private void HandleMovedCollectionPoint(object sender, ICollection<CollectionPoint> collectionPoints)
    {
      Impl.Instance.RenderingService.UpdateLayerItem(cluster.Set, true);
    }

    /// <summary>
    /// Returns true only when the user confirmed and the point was deleted, together with its
    /// containers as the prompt states; returns false otherwise.
    /// </summary>
    private bool HandleDeleteRequestedCollectionPoint(object sender, CollectionPoint collectionPoint)
    {
      var r = MessageBox.Show(
          $"Sind Sie sicher, dass Sie die Sammelstelle '{collectionPoint}' löschen wollen?\r\nAlle Behälter auf dieser Sammelstelle werden automatisch gelöscht.",
          "Sammelstelle löschen", MessageBoxButton.YesNo);
      if (r == MessageBoxResult.Yes)
      {
        CollectionPointHelper.Delete(collectionPoint);
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Set, true);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Opens the scenario link editor, also reachable through F7, over the scenario's filtered
    /// collection points, with search radii taken from the scenario's creation parameters. It then
    /// activates the scenario and its network for rendering.
    /// </summary>
    private void menuItemChangePickupPoints_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var scenarioController = new ScenarioController(Impl.Instance.Resources, cluster.Set.Scenario);
        // FilteredCollectionPoints is read below, so it must be refreshed first.
        scenarioController.UpdateFilteredCollectionPoints();

        var changeTool = new EditScenarioLinkToolArcGis(Impl.Instance.RenderingService,
            PrisatraLibraryConfiguration.Instance.Search.ClickRadius,
            scenarioController.Scenario.CreationParameters.SearchRadiusForArtificialNodes,
            scenarioController.Scenario.CreationParameters.SearchRadiusForNeighboursOfArtificialNodes,
            cluster.Set)
        {
          IsSelectEnabled = true,
          IsCreateEnabled = true,
          IsMoveEnabled = true,
          IsDeleteEnabled = true,
          Candidates = scenarioController.FilteredCollectionPoints.ToList()
        };
        mapHost.ActivateMapTool(changeTool, this);

        if (cluster.Set != null && cluster.Set.Scenario != null)
        {
          cluster.Set.Scenario.IsActive = true;
          Impl.Instance.RenderingService.UpdateLayerItem(cluster.Set.Scenario, true);

          if (cluster.Set.Scenario.Network != null)
          {
            cluster.Set.Scenario.Network.IsActive = true;
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs zum Bearbeiten der Abholpunkte",ex);
      }
    }

    /// <summary>
    /// Opens the actions menu anchored below the button.
    /// </summary>
    private void buttonCollectionPointActions_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        if (buttonCollectionPointActions.ContextMenu != null)
        {
          buttonCollectionPointActions.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
          buttonCollectionPointActions.ContextMenu.PlacementTarget = buttonCollectionPointActions;
          buttonCollectionPointActions.ContextMenu.IsOpen = true;
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Öffnen des Kontextmenüs für Sammelstellen-Aktionen", ex);
      }
    }

    /// <summary>
    /// Replaces a contiguous selected stretch with shortest paths that drive it in the opposite
    /// direction, inserted where the stretch began.
    /// </summary>
    private void menuItemReverseSelection_Click(object sender, RoutedEventArgs e)
    {
      var stopWatch = Stopwatch.StartNew();
      try
      {
        // Map updates are suspended during the rebuild and re-enabled in finally, also after
        // errors.
        Impl.Instance.RenderingService.MapUpdateDisabled = true;
        List<ArcRouteSection> selectedSections = listSections.SelectedItems.Cast<ArcRouteSection>().ToList();

        for (int i = 0; i < selectedSections.Count - 1; i++)
        {
          // Contiguity is checked in SelectedItems order: each arc must end where the next one
          // begins.
          if (selectedSections[i].Arc.End != selectedSections[i + 1].Arc.Begin)
          {
            throw new UserErrorException("Der ausgewählte Bereich ist nicht zusammenhängend und kann daher nicht umgedreht werden");
          }
        }

        var insertPosition = cluster.Route.Sections.IndexOf(selectedSections.First());

        var newSections = new List<ArcRouteSection>();
        var shortestPath = Dijkstra.Instance(cluster.Set.Scenario.Network, false);

        var currentEnd = selectedSections.Last().Arc.End;
        // Walks from the last section back to the first, adding the shortest path from the current
        // end to each section's begin. For arcs A→B and B→C, the paths are C to B, then B to A.
        // The new sections get only Arc set.
        for (int i = selectedSections.Count - 1; i >= 0; i--)
        {
          var section = selectedSections[i];
          var newBegin = section.Arc.Begin;
          foreach (var newArc in shortestPath.Get(currentEnd, newBegin))
          {
            newSections.Add(new ArcRouteSection()
            {
              Arc = newArc
            });
          }
          currentEnd = newBegin;
        }

        // Removal happens only after all paths are computed, so a failing search leaves the route
        // unchanged.
        cluster.Route.Sections.RemoveRange(selectedSections);

        foreach (var newSection in newSections)
        {
          cluster.Route.Sections.Insert(insertPosition++, newSection);
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Umdrehen der ausgewählten Streckenabschnitte", ex);
      }
      finally
      {
        Impl.Instance.RenderingService.MapUpdateDisabled = false;
        UpdateHighlighting();
        stopWatch.Stop();
      }
    }

    /// <summary>
    /// Activates the arc editing tool on the road network with select, split and delete enabled.
    /// </summary>
    private void buttonEditArcs_MouseDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        var tool = new EditArcToolArcGis(Impl.Instance.RenderingService,
            PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
        {
          IsSelectEnabled = true,
          IsSplitEnabled = true,
          IsDeleteEnabled = true,
          Candidates = roadNetwork,
          RoadNetwork = roadNetwork
        };

        mapHost.ActivateMapTool(tool, this);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Aktivieren des Suchen-Werkzeugs", ex);
      }
    }

    /// <summary>
    /// Fits the map to the selected arc's bounding box.
    /// </summary>
    private void menuItemShowOptimalSectionWithNoCollectionPoints_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var selectedSection = listCollectionSectionsWithNoCollectionPoints.SelectedItem as ArcRouteSection;
        if (selectedSection != null)
        {
          mapHost.BestViewForBounds(selectedSection.Arc.GetBoundingBox());
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler", ex);
      }
    }

    /// <summary>
    /// The text holds a 1-based row number, so '12' selects row index 11. Text that ToInt cannot
    /// parse becomes 0, which gives -1 and is ignored.
    /// </summary>
    private void menuItemGotoSection_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var newIndex = txtGoToSection.Text.ToInt(0) - 1;
        if (newIndex >= 0)
        {
          listSections.SelectedIndex = newIndex;
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler", ex);
      }
    }

    private void buttonGoto_MouseUp(object sender, MouseButtonEventArgs e)
    {
      if (buttonGoto.ContextMenu != null)
      {
        buttonGoto.ContextMenu.IsOpen = true;
      }
    }

    /// <summary>
    /// Redraws the route after the demand checkbox is toggled.
    /// </summary>
    private void cbDemand_Click(object sender, RoutedEventArgs e)
    {
      Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
    }

    /// <summary>
    /// When demand is switched on for the selected section, and the configuration allows it, other
    /// sections with demand on the same arc are switched off. If the arc is collected from both
    /// sides, sections on its reverse are switched off too, so one demand per road segment remains.
    /// For example, if a both-sides arc's reverse has demand at row 3, checking row 9 clears row 3.
    /// </summary>
    private void cbDemand_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        // Uses the grid's selected row as the checked section.
        var selectedSection = listSections.SelectedItem as ArcRouteSection;
        if (selectedSection != null)
        {
          var previousSectionsWithDemand = cluster.Route.Sections.Where(x =>
              x.Demand &&
              x != selectedSection &&                                                               //Section is not current checked section
              (x.Arc == selectedSection.Arc                                                         //Same way
               || (selectedSection.Arc.Type == ArcType.BothSides && selectedSection.Arc.Reverse == x.Arc)) //Same road as reverse
              ).ToList();

          if (previousSectionsWithDemand.Any() && PrisatraLibraryConfiguration.Instance.ArcRoutes.AutomaticallyResetOtherDemandsWhenChangingDemandManually)
          {
            foreach (var routeSection in previousSectionsWithDemand)
            {
              routeSection.Demand = false;
            }
          }

        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler", ex);
      }
    }

    /// <summary>
    /// Tries to set demand for each uncovered point, iterating a copy of the list taken first, then
    /// redraws once.
    /// </summary>
    private void menuItemSetDemandOnAll_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var uncoveredPoints = cluster.Coverage.UncoveredCollectionPoints.ToList();
        ArcRouteDemandHelper helper = new ArcRouteDemandHelper();
        foreach (CollectionPoint cp in uncoveredPoints)
        {
          helper.SetDemandIfSectionIsAvaible(cluster.Route, cluster.Set.Scenario, cp);
        }
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler", ex);
      }
    }

    /// <summary>
    /// Applies SetDemandOnFirstUsage to the whole route and redraws.
    /// </summary>
    private void menuItemSetDemandOnFirstUsage_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        ArcRouteHelper helper = new ArcRouteHelper();
        helper.SetDemandOnFirstUsage(cluster.Route);
        Impl.Instance.RenderingService.UpdateLayerItem(cluster.Route, true);
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler", ex);
      }
    }

    /// <summary>
    /// Relinks uncovered collection points to arcs the route already drives, within a distance in
    /// metres that the user enters.
    /// </summary>
    private void menuItemChangeScenarioLinksOnAlreadyInRouteSections_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var scenarioController = new ScenarioController(Impl.Instance.Resources, cluster.Set.Scenario);

        // Max Distance Value
        var dlgMaxDistance = new SimpleTextInputXUI("Maximale Veränderung des Abholpunktes (m)", false)
        {
          Topmost = true,
          Width = 300
        };
        if (dlgMaxDistance.ShowDialog() == true)
        {
          // Input that cannot be parsed falls back to 0.
          double maxDistanceChange = dlgMaxDistance.Value.ToDouble(0);

          foreach (CollectionPoint cp in cluster.Coverage.UncoveredCollectionPoints)
          {
            foreach (ScenarioLink link in cluster.Set.Scenario.GetLinks(cp))
            {
              // Die erste gefundene Link-Adresse wird zuerst geprüft. In der Regel gibt es nur einen Link
              if (link != null && link.Node != null)
              {
                LatLon fromPosition = link.Node.Position;
                // Sind eine der Arcs auf den Route-Abschnitten innerhalb der maximalen Entfernung?
                Arc startOfArtificalLinks = fromPosition.GetNearestArc(cluster.Route.Sections.Select(x => x.Arc).Distinct().ToList(), maxDistanceChange);
                if (startOfArtificalLinks != null)
                {
                  // Lösche die alten Ableitungen zur Adresse und baue neue auf der Basis der Route.
                  scenarioController.RemoveCollectionPoint(cp);

                  // A temporary network holding just that arc and its reverse confines the new
                  // artificial links to the route; the other two limits are unbounded through
                  // double.MaxValue.
                  RoadNetwork onlyTheArcs = new RoadNetwork() { startOfArtificalLinks };
                  if (startOfArtificalLinks.Reverse != null)
                  {
                    onlyTheArcs.Add(startOfArtificalLinks.Reverse);
                  }

                  scenarioController.CreateArtificialLinks(cp, fromPosition, onlyTheArcs, maxDistanceChange, double.MaxValue, double.MaxValue);
                  // After the first successful relink, the point's remaining links are skipped.
                  break;
                }
              }
            }
          }
          // The cluster set is redrawn once after all points are handled, and only when the dialog
          // was confirmed.
          Impl.Instance.RenderingService.UpdateLayerItem(cluster.Set, true);
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler", ex);
      }
    }

    /// <summary>
    /// Removes the selected uncovered point from this cluster and redraws the set.
    /// </summary>
    private void menuItemRemoveFromCluster_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var cp = listUncoveredCollectionPoints.SelectedItem as CollectionPoint;
        if (cp != null)
        {
          cluster.Remove(cp);
          Impl.Instance.RenderingService.UpdateLayerItem(cluster.Set, true);
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler", ex);
      }
    }

    /// <summary>
    /// Opens the selected uncovered point in the editor.
    /// </summary>
    private void menuItemEditCollectionPoint_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var cp = listUncoveredCollectionPoints.SelectedItem as CollectionPoint;
        if (cp != null)
        {
          ShowCollectionPointXUI(cp);
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler", ex);
      }
    }
  }
}
