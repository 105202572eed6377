using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Zennetia.SyraLor;
using zalnetec.awm.Algorithms.Routing;
using zalnetec.awm.Data;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.RoadNetworks.Turns;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using System.Windows.Forms;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Collections;
using Zalnetec.Library.Extensions;
using System.Diagnostics;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Controllers;

namespace zalnetec.awm.Maps.Tools.Transport.RoadNetworks
{
	/// <summary>
	/// Sucht den Pfad mithilfe des A*-Algorithmus im übergebenen Graphen
	/// </summary>
	public class AsteriskTestTool : MapTool
	{
		#region MemberVariables
		private ResourceManager resources = null;

		private RoadNetwork graph = null;

		private Intersection begin = null;

		private Intersection end = null;
		#endregion

		#region Constructors
		/// <summary>
		/// Initialisiert ein neues Element
		/// </summary>
		public AsteriskTestTool(RoadNetwork graph, ResourceManager resources, int clickRadius) : base("AsteriskTest", clickRadius)
		{
			// The graph is needed up front because every click searches it, so the tool cannot be
			// built without one.
			if (graph == null)
			{
				throw new NullReferenceException("Es muss ein Graph ausgewählt werden");
			}

			HelpPage = "A*-Suche";
			this.graph = graph;
			this.resources = resources;
			StartupHint = "Klicken zum Startkreuzung wählen, Shift-Klick für die Endkreuzung";
		}
		#endregion

		#region MapTool Members
		public override void LeftMouseClick(Point p, LatLon c)
		{
			// The nearest intersection within ClickRadius metres of the click becomes the start. A
			// click with none in range leaves the start empty.
			begin = KDTreeController.Instance.GetNearestIntersectionNeighbour(c, graph, ClickRadius);

			if (begin == null)
			{
				OnMessage("Keine Beginnkreuzung gefunden");
				return;
			}
			OnMessage("Beginnkreuzung ausgewählt, wählen Sie mit Shift-Klick die Zielkreuzung");
		}

		public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
		{
			if (begin == null)
			{
				OnMessage("Keine Beginnkreuzung gewählt");
				return;
			}

			// The target uses the same search radius as the start. A miss returns before
			// searching, so the chosen start stays and another Shift-click can try again.
			end = KDTreeController.Instance.GetNearestIntersectionNeighbour(c, graph, ClickRadius);

			if (end == null)
			{
				OnMessage("Keine Endkreuzung gefunden");
				return;
			}

			// Only the search itself is timed. The route conversion below is not part of the
			// logged milliseconds.
			Stopwatch timer = new Stopwatch();
			timer.Start();
			IList<Arc> path = Asterisk.NewInstance(graph).Get(begin, end);
			timer.Stop();
			this.GetLogger().Info("Asterisk took: " + timer.ElapsedMilliseconds);

			// The name carries the current time so that repeated test runs give distinct routes.
			// "hh" is the 12-hour clock, so 3 pm shows as "03".
			ArcRoute route = new ArcRoute { Name = string.Format("Asterisk {0}", DateTime.Now.ToString("ddMMyyyy hh:mm:ss")), Sections = new System.ComponentModel.BindingList<ArcRouteSection>(TransportConverter.ConvertToRouteSections(path)), IsActive = true };
			// The converter reaches the network through a cluster, cluster set and scenario chain
			// built only for this call. No turns are computed and no collection point types are
			// included, so the result follows the found path only.
			ArcRouteToPointRouteConverter converter = new ArcRouteToPointRouteConverter { CalculateTurns = TurnTypeCalculation.None, MinHeadingDifferenceForTurnDirection = 0, Cluster = new Cluster { Set = new ClusterSet { Scenario = new Scenario { Network = this.graph } }, Route = route }, TypesToInclude = new List<CollectionPointType>(), UseImmediateTurnsInDeadEnds = false };
			PointRoute pointRoute = converter.ConvertToPointRoute();

			// The point route is registered as a resource, while the arc route is what the tool
			// reports as its result.
			resources.Add(pointRoute);
			OnMessage("Route wurde gefunden: " + route.Sections.Count + " Abschnitte " + route.GetLength(DistanceUnit.Kilometers, false).ToInvariantString() + " km");
			OnFinished(route);
		}
		#endregion
	}

	/// <summary>
	/// Testet den Dijkstra-Algorithmus
	/// </summary>
	public class DijkstraTestTool : MapTool
	{
		#region MemberVariables
		private RoadNetwork graph = null;

		private Intersection begin = null;

		private Intersection end = null;

		private ResourceManager resources = null;
		#endregion

		#region Constructors
		/// <summary>
		/// Initialisiert ein neues Element
		/// </summary>
		public DijkstraTestTool(RoadNetwork graph, ResourceManager resources, int clickRadius) : base("DijkstraTest", clickRadius)
		{
			if (graph == null)
			{
				throw new ArgumentNullException("Es muss ein Graph ausgewählt werden");
			}

			HelpPage = "Dijkstra-Suche";
			StartupHint = "Klicken zum Startkreuzung wählen, Shift-Klick für die Endkreuzung";
			this.graph = graph;
			this.resources = resources;
		}
		#endregion

		#region MapTool Members
		public override void LeftMouseClick(Point p, LatLon c)
		{
			begin = KDTreeController.Instance.GetNearestIntersectionNeighbour(c, graph, ClickRadius);

			if (begin == null)
			{
				OnError("Es wurde keine Kreuzung im Umkreis von " + ClickRadius + " Metern gefunden");
				return;
			}

			OnMessage("Beginnkreuzung ausgewählt, wählen Sie mit Shift-Klick die Zielkreuzung");
		}

		public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
		{
			// Only Shift-clicks run the search. Clicks with other modifier keys just repeat the
			// startup hint.
			if (IsKeyPressed(k, Keys.Shift))
			{
				if (begin == null)
				{
					OnError("Keine Beginnkreuzung gewählt");
					return;
				}

				end = KDTreeController.Instance.GetNearestIntersectionNeighbour(c, graph, ClickRadius);

				if (end == null)
				{
					OnError("Es wurde keine Kreuzung im Umkreis von " + ClickRadius + " Metern gefunden");
					return;
				}

				Stopwatch timer = new Stopwatch();
				timer.Start();
				IList<Arc> path = Dijkstra.NewInstance(graph, false).Get(begin, end);
				timer.Stop();
				this.GetLogger().Info("Dijkstra took: " + timer.ElapsedMilliseconds);

				ArcRoute route = new ArcRoute { Name = string.Format("Dijkstra {0}", DateTime.Now.ToString("ddMMyyyy hh:mm:ss")), Sections = new System.ComponentModel.BindingList<ArcRouteSection>(TransportConverter.ConvertToRouteSections(path)), IsActive = true };
				ArcRouteToPointRouteConverter converter = new ArcRouteToPointRouteConverter { CalculateTurns = TurnTypeCalculation.None, MinHeadingDifferenceForTurnDirection = 0, Cluster = new Cluster { Set = new ClusterSet { Scenario = new Scenario { Network = this.graph } }, Route = route }, TypesToInclude = new List<CollectionPointType>(), UseImmediateTurnsInDeadEnds = false };
				PointRoute pointRoute = converter.ConvertToPointRoute();

				resources.Add(pointRoute);
				OnMessage("Route wurde gefunden: " + route.Sections.Count + " Abschnitte " + route.GetLength(DistanceUnit.Kilometers, false).ToInvariantString() + " km");

				OnFinished(route);
			}
			else
			{
				OnError(StartupHint);
			}
		}
		#endregion
	}

	/// <summary>
	/// Testtool für Knoten. Mit diesem Tool können zu einem Streckennetz neue Knoten hinzugefügt werden und Knoten gelöscht oder eingefügt werden.
	/// </summary>
	public class EditNodesTool : EditPointObjectTool<Node>
	{
		#region MemberVariables
		/// <summary>
		/// Gibt das RoadNetwork an, bei welchem die Knoten bearbeitet werden sollen.
		/// </summary>
		private RoadNetwork network = null;

		/// <summary>
		/// Gibt eine Liste der Knoten, welche in diesem Tool bearbeitet werden können.
		/// </summary>
		private IList<Node> candidates = new List<Node>();
		#endregion

		/// <summary>
		/// Initialisiert ein neues Element mit der angegebenen Liste der Knoten, welche bearbeitet werden können.
		/// </summary>
		/// <param name="network">Streckennetz, auf welchem die Wegpunkte bearbeitet werden.</param>
		public EditNodesTool(RoadNetwork network) : base(network.GetAllNodes(true))
		{
			StartupHint = "Klick zum Wegpunkte auswählen, Strg zum Verschieben, Alt zum Löschen und Shift zum Einfügen";
			HelpPage = "Streckennetz#Wegpunkte_bearbeiten";
			Name = "Wegpunkte im Streckennetz bearbeiten";
			RenderSelected = true;
			this.network = network;
			// The base class receives its own node list. The candidates here are fetched again and
			// copied, so removals below affect only this tool's list.
			Candidates = network.GetAllNodes(true);
		}

		#region Eigenschaften
		/// <summary>
		/// Ruft die Liste der Knoten ab, welche in diesem Tool bearbeitet werden können.
		/// </summary>
		public override IEnumerable<Node> Candidates
		{
			get
			{
				return candidates;
			}
			set
			{
				// The incoming sequence is copied, so later edits to the candidates never change
				// the caller's collection and the other way round.
				candidates = new List<Node>(value);
			}
		}
		#endregion

		#region Methoden
		/// <summary>
		/// Löscht einen Knoten.
		/// </summary>
		/// <param name="c">Der angegebene Kartenpunkt, der maßgeblich für die Bestimmung des zu löschenden Punkts ist.</param>
		protected override void DeleteImplementation(LatLon c)
		{
			// Intersections are excluded, so only waypoints between them can be deleted. Of the
			// rest, the nearest within ClickRadius is taken.
			Node node = c.GetNearestPoint(candidates.Where(n => n.Type != PointBaseType.KREUZUNG), ClickRadius);
			if (node != null)
			{
				// The node is taken out of its arc and out of the candidates, so it can no longer
				// be picked. The selection is cleared so that no later move acts on a detached
				// node.
				node.Arc.Nodes.Remove(node);
				candidates.Remove(node);
				if (selectedObject == node)
				{
					selectedObject = null;
				}
				OnMessage("Wegpunkt wurde entfernt");
			}
		}

		/// <summary>
		/// Erstellt einen neuen Wegpunkt und fügt ihn in das angegebene Streckennetz ein.
		/// </summary>
		/// <param name="c">Der angegebene Ort, an welcher der Wegpunkt erstellt werden soll.</param>
		protected override void CreateImplementation(LatLon c)
		{
			Arc arc = null;
			// Besides the two segment end nodes, this returns the arc that owns the segment, which
			// is where the new node is inserted.
			ValuePair<Node, Node> clicked = RoadNetworkHelper.GetNearestSegment(c, network, ClickRadius, out arc);
			if (arc == null)
			{
				OnMessage("Kein Streckenabschnitt gefunden");
				return;
			}

			// Der neue Punkt wird als Schnittpunkt der beiden gefundenen Segmente zum angeklickten Punkt berechnet
			Node newNode = RoadNetworkHelper.ClosestPointTo(c, clicked);

			// Fügt den gefundenen Wegpunkt in das Arc-Objekt ein
			RoadNetworkHelper.AddNodeAfter(clicked.First, newNode, arc);
			// The new node becomes a candidate at once, so it can be selected, moved or deleted
			// without reopening the tool.
			candidates.Add(newNode);
			OnMessage("Wegpunkt wurde eingefügt");
		}
		#endregion
	}

	/// <summary>
	/// Tool zum manuellen Setzen der durchschnittlichen Geschwindigkeiten für das Einsammeln, Transfer und Anschlussfahrten.
	/// </summary>
	public class RoadNetworkSpeedsManualTool : SelectLineObjectTool<Arc>, IRoadNetworkSpeedTool
	{
		#region Constructors
		/// <summary>
		/// Initialisiert ein neues Element
		/// </summary>
		/// <param name="network">Das Streckennetz, in dem eine Strecke zur Bearbeitung ausgewählt werden soll</param>
		public RoadNetworkSpeedsManualTool(RoadNetwork network) : base(network)
		{
			// Plain clicks select a segment through the base tool. Only Shift-clicks write the
			// speeds.
			StartupHint = "Weisen Sie mit Shift+Klick einem Streckenabschnitt auf der Karte die angegebenen Geschwindigkeiten zu";
		}
		#endregion

		#region Eigenschaften
		/// <summary>
		/// Ruft die Durchschnittsgeschwindigkeit für das Sammeln ab bzw. legt sie fest
		/// </summary>
		public double AvgCollectionSpeed { get; set; }

		/// <summary>
		/// Ruft die Durchschnittsgeschwindigkeit für die Anschlussfahrten ab bzw. legt sie fest
		/// </summary>
		public double AvgConnectionSpeed { get; set; }

		/// <summary>
		/// Ruft die Durchschnittsgeschwindigkeit für die Transferfahrten ab bzw. legt sie fest
		/// </summary>
		public double AvgTransferSpeed { get; set; }
		#endregion

		#region MapTool Members
		public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
		{
			if (IsKeyPressed(k, Keys.Shift))
			{
				Arc line = GetNearestLine(c);
				if (line != null)
				{
					line.AvgSpeedCollection = AvgCollectionSpeed;
					line.AvgSpeedConnection = AvgConnectionSpeed;
					line.AvgSpeedTransfer = AvgTransferSpeed;
					// The opposite direction gets the same three speeds, so both directions of a
					// two-way road stay equal. Arcs without a reverse are changed on their own.
					if (line.Reverse != null)
					{
						line.Reverse.AvgSpeedCollection = AvgCollectionSpeed;
						line.Reverse.AvgSpeedConnection = AvgConnectionSpeed;
						line.Reverse.AvgSpeedTransfer = AvgTransferSpeed;
					}
				}
			}
			// The map is redrawn on every click, even when nothing was changed.
			OnUpdateMap();
		}
		#endregion
	}

	/// <summary>
	/// Tool zum manuellen Setzen der durchschnittlichen Geschwindigkeiten des Streckennetzes durch das Ziehen eines Rechtecks in der Karte
	/// </summary>
	public class RoadNetworkSpeedsRegionTool : Maps.Tools.Geographic.Regions.DrawRegionTool, IRoadNetworkSpeedTool
	{
		#region MemberVariables
		/// <summary>
		/// Das Streckennetz, für das durchschnittliche Geschwindigkeitsklassen festgesetzt werden sollen
		/// </summary>
		private RoadNetwork network;
		#endregion

		#region Constructors
		/// <summary>
		/// Initialisiert ein neues Element
		/// </summary>
		/// <param name="roadNetwork">Das Streckennetz, auf dem gearbeitet werden soll</param>
		public RoadNetworkSpeedsRegionTool(RoadNetwork roadNetwork) : base()
		{
			network = roadNetwork;
			// The speeds are applied once the base tool reports a finished region.
			this.Finished += RoadNetworkSpeedsRegionTool_Finished;
		}
		#endregion

		#region Event Handling
		/// <summary>
		/// Setzt durch Anwendung des Rechtecks die Durchschnittsgeschwindigkeit des Streckennetzes auf die festgelegten Werte
		/// </summary>
		/// <param name="sender">Gibt den Absender des Ereignisses an</param>
		/// <param name="data">Das betroffene Rechteck</param>
		private void RoadNetworkSpeedsRegionTool_Finished(object sender, object data)
		{
			// Data that is not a geographic region changes nothing, but the map is still redrawn.
			var region = data as zalnetec.awm.Geographic.Regions.GeographicRegion;
			if (region != null)
			{
				foreach (Arc arc in network)
				{
					// The cheap bounding box test first skips arcs far from the region, before the
					// point-in-region checks.
					if (arc.GetBoundingBox().Intersects(region.GetBoundingBox()))
					{
						// An arc counts when at least one of its end points lies inside. An arc
						// that only crosses the region with both ends outside keeps its speeds.
						if (region.Contains(arc.Begin.Position) || region.Contains(arc.End.Position))
						{
							arc.AvgSpeedCollection = AvgCollectionSpeed;
							arc.AvgSpeedConnection = AvgConnectionSpeed;
							arc.AvgSpeedTransfer = AvgTransferSpeed;
						}
					}
				}
			}
			OnUpdateMap();
		}
		#endregion

		#region Eigenschaften
		/// <summary>
		/// Ruft die Durchschnittsgeschwindigkeit für das Sammeln ab bzw. legt sie fest
		/// </summary>
		public double AvgCollectionSpeed { get; set; }

		/// <summary>
		/// Ruft die Durchschnittsgeschwindigkeit für die Anschlussfahrten ab bzw. legt sie fest
		/// </summary>
		public double AvgConnectionSpeed { get; set; }

		/// <summary>
		/// Ruft die Durchschnittsgeschwindigkeit für die Transferfahrten ab bzw. legt sie fest
		/// </summary>
		public double AvgTransferSpeed { get; set; }
		#endregion
	}
}
