using zalnetec.awm.Algorithms.Routing;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.RoadNetworks.Turns;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Zennetia.SyraLor;
using TurnTypeCalculation = zalnetec.awm.Transport.RoadNetworks.Turns.TurnTypeCalculation;

namespace zalnetec.awm.ArcGis.MapTools.Transport.RoadNetworks
{
    /// <summary>
    /// Test search that uses the A* algorithm on the given network.
    /// </summary>
    public class AsteriskTestToolArcGis : TestToolArcGis
    {
        #region Constructors

        /// <summary>
        ///     Erstellt eine neue Instanz
        /// </summary>
        /// <param name="renderingService">Interface für die Einstellungen und Darstellung auf der Karte</param>
        /// <param name="clickRadius">Abstand in Metern, der maximal bei einem Klick angenommen wird</param>
        /// <param name="network">Straßenetz, auf dem der Kürzeste-Wege-Algorithmus angewendet werden soll</param>
        public AsteriskTestToolArcGis(EsriRenderingService renderingService, int clickRadius, RoadNetwork network) : base("A*", renderingService, clickRadius, network, Asterisk.NewInstance(network))
        { }

        #endregion
    }

    /// <summary>
    /// Test search that uses Dijkstra, created with false as its second argument.
    /// </summary>
    public class DijkstraTestToolArcGis : TestToolArcGis
    {
        #region Constructors

        /// <summary>
        ///     Erstellt eine neue Instanz
        /// </summary>
        /// <param name="renderingService">Interface für die Einstellungen und Darstellung auf der Karte</param>
        /// <param name="clickRadius">Abstand in Metern, der maximal bei einem Klick angenommen wird</param>
        /// <param name="network">Straßenetz, auf dem der Kürzeste-Wege-Algorithmus angewendet werden soll</param>
        public DijkstraTestToolArcGis(EsriRenderingService renderingService, int clickRadius, RoadNetwork network) : base("Dijkstra", renderingService, clickRadius, network, Dijkstra.NewInstance(network, false))
        { }

        #endregion
    }

    /// <summary>
    ///     Kartentool, um durchschnittliche Geschwindigkeiten zu setzen
    /// </summary>
    public class SetSpeedsToolArcGis : LineObjectToolArcGis<Arc>
    {
        #region Properties

        /// <summary>
        /// Speeds given to an arc on Shift + click. Delete sets all three back to 0.
        /// </summary>
        public double AvgCollectionSpeed { get; set; }

        public double AvgConnectionSpeed { get; set; }

        public double AvgTransferSpeed { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        ///     Erstellt eine neue Instanz
        /// </summary>
        /// <param name="renderingService">Interface für die Einstellungen und Darstellung auf der Karte</param>
        /// <param name="clickRadius">Abstand in Metern, der maximal bei einem Klick angenommen wird</param>
        public SetSpeedsToolArcGis(EsriRenderingService renderingService, int clickRadius) : base("Geschwindigkeiten setzen", renderingService, clickRadius)
        {
            // Create and delete are turned on here, but no UAC flags are set.
            IsCreateEnabled = true;
            IsDeleteEnabled = true;
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Führt das Erstellen im Kartentool aus
        /// </summary>
        /// <param name="p">Position, an der der Klick auf die Karte stattfand</param>
        protected override void CreateImplementation(MapPoint p)
        {
            Arc arc = ArcGisHelper.GetNearestLine(p, Candidates, ClickRadius).Item1;

            if (arc == null)
            {
                OnError("Es wurde kein Abschnitt im Umkreis von {0} Metern gefunden!", ClickRadius);
                return;
            }

            SetSpeeds(arc, AvgCollectionSpeed, AvgConnectionSpeed, AvgTransferSpeed);
            OnUpdateMap();
        }

        /// <summary>
        ///     Führt das Löschen im Kartentool aus
        /// </summary>
        /// <param name="p">Position, an der der Klick auf die Karte stattfand</param>
        protected override void DeleteImplementation(MapPoint p)
        {
            Arc arc = ArcGisHelper.GetNearestLine(p, Candidates, ClickRadius).Item1;

            if (arc == null)
            {
                OnError("Es wurde kein Abschnitt im Umkreis von {0} Metern gefunden!", ClickRadius);
                return;
            }

            SetSpeeds(arc, 0, 0, 0);
            OnUpdateMap();
        }

        private void SetSpeeds(Arc arc, double collectionSpeed, double connectionSpeed, double transferSpeed)
        {
            arc.AvgSpeedCollection = collectionSpeed;
            arc.AvgSpeedConnection = connectionSpeed;
            arc.AvgSpeedTransfer = transferSpeed;

            // The reverse arc of a two-way road gets the same speeds, so both directions stay
            // equal.
            if (arc.Reverse != null)
            {
                arc.Reverse.AvgSpeedCollection = collectionSpeed;
                arc.Reverse.AvgSpeedConnection = connectionSpeed;
                arc.Reverse.AvgSpeedTransfer = transferSpeed;
            }
        }

        /// <summary>
        ///     Gibt einen Hilfetext im jeweiligen Kontext zurück
        /// </summary>
        protected override string GetHint()
        {
            if (!string.IsNullOrEmpty(startupHint))
                return startupHint;

            return "Mit Shift + Klick einem Abschnitt die angegebenen Geschwindigkeiten zuweisen und mit Alt + Klick die Geschwindigkeiten zurücksetzen";
        }

        #endregion
    }

    /// <summary>
    ///     Kartentool, um mit einen Kürzeste-Wege-Algorithmus zu verwenden
    /// </summary>
    public abstract class TestToolArcGis : PointObjectToolArcGis<Intersection>
    {
        #region Members

        /// <summary>
        /// Base for test tools: a click picks the start junction, a Shift + click picks the end
        /// junction and saves the route between them.
        /// </summary>
        private readonly IShortestPath algorithm;
        private readonly RoadNetwork network;

        /// <summary>
        /// The start stays set between creates, so several ends can be tried from one start.
        /// </summary>
        private Intersection begin;
        private Intersection end;

        #endregion

        #region Constructors

        /// <summary>
        ///     Erstellt eine neue Instanz
        /// </summary>
        /// <param name="name">Anzeigename des Tools</param>
        /// <param name="renderingService">Interface für die Einstellungen und Darstellung auf der Karte</param>
        /// <param name="clickRadius">Abstand in Metern, der maximal bei einem Klick angenommen wird</param>
        /// <param name="network">Straßenetz, auf dem der Kürzeste-Wege-Algorithmus angewendet werden soll</param>
        /// <param name="algorithm">Kürzeste-Wege-Algorithmus, der angewendet werden soll</param>
        protected TestToolArcGis(string name, EsriRenderingService renderingService, int clickRadius, RoadNetwork network,
                                 IShortestPath algorithm) : base(name + "-Suche", renderingService, clickRadius)
        {
            HasSelectUac = true;
            HasCreateUac = true;
            IsSelectEnabled = true;
            IsCreateEnabled = true;
            HelpPage = name + "-Suche";

            this.algorithm = algorithm;
            this.network = network;
        }

        #endregion

        #region Methods

        public override void Deactivate()
        {
            // Removes the highlighted junctions of this owner before the base class deactivates
            // the tool.
            Impl.Instance.RenderingService.ClearHighlightedPoints(Owner);
            base.Deactivate();
        }

        /// <summary>
        ///     Führt das Selektieren im Kartentool aus
        /// </summary>
        /// <param name="p">Position, an der der Klick auf die Karte stattfand</param>
        /// <param name="candidates">Punkte, die zur Auswahl stehen</param>
        protected override void SelectImplementation(MapPoint p, IList<Intersection> candidates)
        {
            // The junction is taken from the network's KD tree, not from the candidates, so the
            // candidates list is ignored.
            begin = zalnetec.awm.Data.KDTreeController.Instance.GetNearestIntersectionNeighbour(new Gis.PointObject(p).Position, network, ClickRadius);

            if (begin == null)
            {
                OnError("Es wurde keine Kreuzung im Umkreis von {0} Metern gefunden!", ClickRadius);
                return;
            }

            OnSelected(new List<Intersection> { begin });
        }

        /// <summary>
        ///     Führt das Erstellen im Kartentool aus
        /// </summary>
        /// <param name="p">Position, an der der Klick auf die Karte stattfand</param>
        protected override void CreateImplementation(MapPoint p)
        {
            // An end can only be chosen after a start has been selected.
            if (begin == null)
            {
                OnError("Es wurde keine Startkreuzung ausgewählt");
                return;
            }

            end = zalnetec.awm.Data.KDTreeController.Instance.GetNearestIntersectionNeighbour(new Gis.PointObject(p).Position, network, ClickRadius);

            if (end == null)
            {
                OnError("Es wurde keine Kreuzung im Umkreis von " + ClickRadius + " Metern gefunden");
                return;
            }

            // Only the search is timed. The time is logged in milliseconds.
            Stopwatch stopwatch = Stopwatch.StartNew();
            IList<Arc> arcs = algorithm.Get(begin, end);
            stopwatch.Stop();
            this.GetLogger().Info(Name + " took: " + stopwatch.ElapsedMilliseconds);

            ArcRoute route = new ArcRoute
            {
                Sections = new BindingList<ArcRouteSection>(TransportConverter.ConvertToRouteSections(arcs)),
                IsActive = true
            };

            // Converts the arc route into a saved point route with no turn calculation and no
            // collection points. It uses a temporary cluster built from the default tour and the
            // network.
            PointRoute pRoute = new ArcRouteToPointRouteConverter
                    {
                        CalculateTurns = TurnTypeCalculation.None,
                        MinHeadingDifferenceForTurnDirection = 0,
                        Cluster = new Cluster { Tour = Impl.Instance.Resources.GetDefault<Tour>(), Route = route, Set = new ClusterSet { Scenario = new Scenario { Network = network } } },
                        TypesToInclude = new List<CollectionPointType>(),
                        UseImmediateTurnsInDeadEnds = false
                    }
                    .ConvertToPointRoute();
            pRoute.IsActive = true;
            ((Zalnetec.Library.Data.IdNameObject)pRoute).Name = $"{Name} {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            Impl.Instance.Resources.Add(pRoute);

            OnMessage("Route wurde erstellt (" + route.Sections.Count + " Abschnitte auf eine Länge von " + route.GetLength(DistanceUnit.Kilometers, false).ToInvariantString(2) + " km)");
            // Clears the selection after saving. The start junction itself is kept in begin.
            OnSelected(new List<Intersection>());
        }

        /// <summary>
        ///     Gibt einen Hilfetext im jeweiligen Kontext zurück
        /// </summary>
        protected override string GetHint()
        {
            if (!string.IsNullOrEmpty(startupHint))
                return startupHint;

            return "Mit Klick Startkreuzung und mit Shift + Klick Endkreuzung setzen";
        }

        #endregion
    }
}
