using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zalnetec.Library.Controllers;
using Zennetia.SyraLor;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Maps.Tools.Syralor;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Data;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.RoadNetworks.Turns;
using zalnetec.awm.Algorithms.Routing;
using zalnetec.awm.Transport;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Clustering;
using log4net;

namespace zalnetec.awm.Maps.Tools.Transport.PointRoutes
{
	/// <summary>
	/// Mit diesem Tool können Sammelstellen zu einer Route hinzugefügt bzw. entfernt werden.
	/// </summary>
	public class AddRemoveCollectionPointToPointRouteTool : SelectPointObjectTool<CollectionPoint>
	{
		#region MemberVariables
		/// <summary>
		/// Die Route, der die Sammelstellen zugeordnet werden sollen
		/// </summary>
		private PointRoute route;

		/// <summary>
		/// Der Renderer für Sammelstellen
		/// </summary>
		private CollectionPointRenderer renderer = new CollectionPointRenderer();

		/// <summary>
		/// Der Stift für die Visualisierung der Zuordnung
		/// </summary>
		private Pen pen = new Pen(Brushes.Black, 3);

		/// <summary>
		/// Der Stift für die Visualisierung der nicht zugeordneten Punkte
		/// </summary>
		private Pen unassignedPen = new Pen(Brushes.Red, 3);

		#endregion

		/// <summary>
		/// Initialisiert ein neues Element
		/// </summary>
		/// <param name="collectionPoints">Die verfügbaren Sammelstellen, die zugeordnet werden sollen</param>
		/// <param name="route">Die Route, der die Sammelstellen zugeordnet werden sollen</param>
		public AddRemoveCollectionPointToPointRouteTool(IEnumerable<CollectionPoint> collectionPoints, PointRoute route) : base("Sammelstellen zuweisen", collectionPoints)
		{
			this.route = route;
			HelpPage = "Route_zum_Nachfahren_bearbeiten#Sammelstellen_hinzufügen/entfernen";
			StartupHint = "Klicken zum Auswählen einer Sammelstelle, mit Strg + Klick zur Route hinzufügen, mit Alt + Klick aus der Route entfernen";
		}

		#region MapTool Members
		/// <summary>
		/// Ctrl adds the selected collection point, Alt removes one. Plain clicks are left to the
		/// base tool for selecting.
		/// </summary>
		public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
		{
			if (IsKeyPressed(k, Keys.Control))
			{
				AddCollectionPoint(c);
			}
			else if (IsKeyPressed(k, Keys.Alt))
			{
				RemoveCollectionPoint(c);
			}
			else
			{
				OnError("Halten Sie die Strg-Taste gedrückt um einen Punkt in der Route auszuwählen");
			}
		}

		/// <summary>
		/// Fügt der Route eine Sammelstelle hinzu
		/// </summary>
		/// <param name="c">Der Ort, an dem geklickt wurde</param>
		private void AddCollectionPoint(LatLon c)
		{
			if (selectedObject == null)
			{
				OnError("Wählen Sie zuerst eine Sammelstelle aus!");
				return;
			}

			// Holt alle für das Finden des Wegpunktes relevanten Routenpunkte
			IReadOnlyCollection<PointRoutePoint> neighbours = c.GetPointNeighbours(route.ToList(), ClickRadius);
			List<PointRoutePoint> routeCollectionPoints = neighbours.Where(prp => PointBaseTypes.Collection.Contains(prp.Type)).ToList();
			PointRoutePoint nearestCollectionPoint = null;
			PointRoutePoint nearest = null;
			double collectionDistance = 0;

			// Wenn schon Wegpunkte vorhanden sind, verwendet man den bestehenden Punkt
			if (routeCollectionPoints.Count > 0)
			{
				// The nearest point already marked for collection is tracked separately, so it can
				// be offered instead of a closer plain waypoint.
				nearestCollectionPoint = c.GetNearestPoint(routeCollectionPoints, ClickRadius, out collectionDistance);
			}

			// Findet den am nächsten liegenden Punkt
			double distance = 0;
			nearest = c.GetNearestPoint(neighbours, ClickRadius, out distance);

			// die Entfernung runden
			distance = Math.Round(distance, 1);
			// Both distances are rounded to one decimal for the dialog, so 12.345 m shows as 12.3.
			collectionDistance = Math.Round(collectionDistance, 1);

			// The question is asked only when the nearest collection-marked point differs from the
			// nearest point overall. No keeps the nearest point, Yes switches to the marked one,
			// and Cancel leaves everything unchanged.
			if (nearestCollectionPoint != null && nearestCollectionPoint != nearest)
			{
				var result = System.Windows.MessageBox.Show($"Im Umkreis von {collectionDistance} Metern wurde ein Wegpunkt mit Sammelmarkierung gefunden.\r\nDer nächste normale Wegpunkt ist {distance} Meter entfernt.\r\nWollen Sie statt dem normalen Wepgunkt den bestehenden Sammelpunkt verwenden?", "Frage", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question);
				switch (result)
				{
					case System.Windows.MessageBoxResult.No:
						break;

					case System.Windows.MessageBoxResult.Yes:
						nearest = nearestCollectionPoint;
						break;

					case System.Windows.MessageBoxResult.Cancel:
						return;
				}
			}

			// This is checked after the dialog because nothing may lie within the radius at all.
			if (nearest == null)
			{
				OnError("Es wurde kein Punkt in der Route im Umkreis von {0} m gefunden", ClickRadius);
				return;
			}
			// The same collection point is never added twice to one waypoint.
			if (nearest.CollectionPoints.Contains(selectedObject))
			{
				OnError("Die Sammelstelle ist diesem Wegpunkt bereits zugeordnet!");
				return;
			}
			// A collection point sits at only one place in the route. Reassigning removes the old
			// link first. Declining aborts and clears the selection.
			if (route.GetCollectionPoints().Contains(selectedObject))
			{
				if (System.Windows.MessageBox.Show("Diese Sammelstelle ist der Route bereits an einem anderen Punkt zugeordnet.\r\nWollen Sie diese Zuordnung löschen und die neue Zuordnung verwenden?", "Zuordnung aktualisieren", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
				{
					route.Remove(selectedObject, true);
				}
				else
				{
					OnError("Zuordnung abgebrochen");
					selectedObject = null;
					return;
				}
			}
			// A waypoint not marked for collection may get a type derived from the collection
			// point's side. No keeps its type but still assigns, and Cancel aborts.
			if (!PointBaseTypes.Collection.Contains(nearest.Type))
			{
				PointBaseType newType = CollectionSideHelper.ConvertToPointBaseType(selectedObject.Side);
				switch (System.Windows.MessageBox.Show("Dieser Wegpunkt ist kein Sammelpunkt.\r\nMöchten Sie den Typ des Wegpunktes auf " + newType.ToString() + " ändern?", "Wegpunkttyp ändern", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question))
				{
					case System.Windows.MessageBoxResult.Cancel:
						OnError("Zuordnung abgebrochen");
						return;
					case System.Windows.MessageBoxResult.Yes:
						nearest.Type = newType;
						break;
				}
			}
			nearest.CollectionPoints.Add(selectedObject);
			OnMessage("Die Sammelstelle {0} wurde der Route zugeordnet", selectedObject);
			// The selection is cleared, so the next Ctrl-click needs a fresh selection.
			selectedObject = null;
		}

		/// <summary>
		/// Entfernt eine Sammelstelle aus der Route
		/// </summary>
		/// <param name="c">Der Ort, an dem geklickt wurde</param>
		private void RemoveCollectionPoint(LatLon c)
		{
			// Only collection points already assigned to the route can be hit for removal.
			CollectionPoint nearest = KDTreeController.Instance.GetNearestNeighbour(c, ClickRadius, route.GetCollectionPoints());
			if (nearest != null)
			{
				if (MessageBox.Show(string.Format("Sind Sie sicher, dass Sie die Sammelstelle '{0}' aus der Route entfernen möchten?", nearest), "Sammelstelle entfernen", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					route.Remove(nearest, true);
					OnMessage("Die Sammelstelle wurde aus der Route entfernt");
				}
			}
		}

		public override void Render(Graphics graphics, RenderContext rc)
		{
			int x = 0;
			int y = 0;

			// Aktuell ausgewählter Punkt
			if (selectedObject != null)
			{
				rc.Map.LatLontoXY(out x, out y, selectedObject.Position);
				graphics.DrawEllipse(pen, x - 10, y - 10, 20, 20);
				graphics.FillEllipse(Brushes.Black, x - 2, y - 2, 4, 4);
			}

			// Nicht zugeordnete Punkte
			int sizeBoth = (int)(PrisatraLibraryConfiguration.Instance.PointRoutes[PointBaseType.BEIDSEITIG].Size + unassignedPen.Width);
			int diameterBoth = sizeBoth * 2;
			int sizeRight = (int)(PrisatraLibraryConfiguration.Instance.PointRoutes[PointBaseType.RECHTSSEITIG].Size + unassignedPen.Width);
			int diameterRight = sizeRight * 2;

			// This marks collection-type route points that have no collection point assigned.
			foreach (PointRoutePoint point in route.Where(p => PointBaseTypes.Collection.Contains(p.Type) && p.CollectionPoints.Count == 0))
			{
				rc.Map.LatLontoXY(out x, out y, point.Position);

				if (point.CollectionPoints.Count > 0 && point.CollectionPoints.First().Side == CollectionSide.Beidseitig)
				{
					graphics.DrawEllipse(unassignedPen, x - sizeBoth, y - sizeBoth, diameterBoth, diameterBoth);
				}
				else
				{
					graphics.DrawEllipse(unassignedPen, x - sizeRight, y - sizeRight, diameterRight, diameterRight);
				}
			}

			// Sammelstellen
			foreach (CollectionPoint point in Candidates)
			{
				renderer.Render(point, graphics, rc);
			}
		}
		#endregion
	}

	/// <summary>
	/// Tool zum Zeichnen einer Route
	/// </summary>
	public class DrawPointRouteTool : MapTool
	{
		#region Constructors
		/// <summary>
		/// Initialisiert ein neues Element
		/// </summary>
		public DrawPointRouteTool() : base("Route zum Nachfahren zeichnen")
		{
			HelpPage = "Route zum Nachfahren zeichnen";
			StartupHint = "Mit einzelnen Klicks die Wegpunkte der Route einzeichnen. Mit Shift + Klick die Route abschließen";
		}
		#endregion

		#region MemberVariables
		/// <summary>
		/// Die gezeichnete Route
		/// </summary>
		PointRoute route = null;
		#endregion

		#region Eigenschaften
		public event DataEventHandler<PointRoute> PointRouteCreated;

		protected void OnPointRouteCreated(PointRoute route)
		{
			if (PointRouteCreated != null)
			{
				PointRouteCreated(this, route);
			}
		}
		#endregion

		#region Methoden
		/// <summary>
		/// Fügt an der angegebenen Stelle einen Wegpunkt in die Route ein
		/// </summary>
		private void AddWaypoint(LatLon c)
		{
			// route anlegen
			if (route == null)
			{
				route = new PointRoute();
				route.IsActive = true;
				route.Name = "Route zum Nachfahren " + DateTime.Now.ToString("HH:mm:ss");
				// The event is raised once, when the first click creates the route, before the
				// route holds any point.
				OnPointRouteCreated(route);
			}

			// punkt zur Route hinzufügen
			PointRoutePoint point = new PointRoutePoint();
			point.Position = c;
			point.Type = PointBaseType.WEGPUNKT;
			route.Add(point);
		}
		#endregion

		#region MapTool Members
		public override void LeftMouseClick(Point p, LatLon c)
		{
			AddWaypoint(c);
		}

		public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
		{
			if (IsKeyPressed(k, Keys.Shift))
			{
				// The Shift-click itself adds the last point, so at least one earlier point is
				// needed to reach the two-point minimum.
				if (route == null || route.Count == 0)
				{
					OnError("Die Route muss aus mindestens zwei Wegpunkten bestehen!");
					return;
				}
				AddWaypoint(c);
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
	/// Mit diesem Tool kann eine Verbindungsstrecke in eine Route zum nachfahren eingefügt werden.
	/// </summary>
	public class InsertPointRouteConnectionTool : QueryRouteTool
	{
		/// <summary>
		/// Gibt die Route an, zu der eine Verbindungsstrecke hinzugefügt wird.
		/// </summary>
		private PointRoute pointRoute;

		/// <summary>
		/// Gibt den Index an, an welchem die Verbindungsstrecke eingefügt werden soll.
		/// </summary>
		private int index = -1;

		/// <summary>
		/// Initialisiert ein neues Element mit der angegebenen Karte, der angegebenen Route und dem angegebenen Index an welchem die Verbindung eingefügt werden soll.
		/// </summary>
		/// <param name="mapHost">Die momentan angezeigte Karte.</param>
		/// <param name="pointRoute">Die Route, zu welcher eine Verbindungsstrecke hinzugefügt wird.</param>
		/// <param name="index">Der Index, an welchem die Verbindung eingefügt werden soll.</param>
		public InsertPointRouteConnectionTool(IMapHost mapHost, PointRoute pointRoute, int index) : base(mapHost)
		{
			Name = "Verbindungsstrecke in Route einfügen";
			StartupHint = "Mit einzelnen Klicks die Wegpunkte der Verbindungsstrecke einfügen. Mit Shift + Klick die Verbindungsstrecke abschließen und einfügen";
			HelpPage = "Route_zum_Nachfahren_bearbeiten#Verbindungsstrecke_einfügen";
			this.pointRoute = pointRoute;
			this.index = index;
			// The index must refer to an existing route point, because the connection is inserted
			// right after it.
			if (index == -1 || index >= pointRoute.Count)
			{
				throw new Exception("Sie müssen einen gültigen Punkt in der Route auswählen, an den die Verbindung angeschlossen werden soll");
			}
		}

		public override void LeftMouseClick(Point p, LatLon c)
		{
			if (index == -1 || index >= pointRoute.Count)
			{
				OnError("Sie müssen einen gültigen Punkt auswählen, an den die Verbindung angeschlossen werden soll");
				return;
			}
			base.LeftMouseClick(p, c);
		}

		public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
		{
			if (index == -1 || index >= pointRoute.Count)
			{
				OnError("Sie müssen einen gültigen Punkt auswählen, an den die Verbindung angeschlossen werden soll");
				return;
			}
			if (IsKeyPressed(k, Keys.Shift))
			{
				// QueryRouteTool die Arbeit machen lassen
				base.KeyLeftMouseClick(p, c, k);

				// Punkte von der Route erstellen und der Liste hinzufügen
				List<zalnetec.awm.Transport.PointRoutes.PointRoutePoint> points = new List<zalnetec.awm.Transport.PointRoutes.PointRoutePoint>();
				LatLon[] path = route.GetDirections().Points;

				// The first and last points of the computed path are skipped. Only the inner
				// points are inserted.
				for (int i = 1; i < path.Length - 1; i++)
				{
					// Den ersten Punkt sofort hinzufügen
					if (points.Count > 0)
					{
						// Punkte mindestens 10 Meter entfernt vom letzten Punkt einfügen.
						LatLon last = points.Last().Position;
						// A point within 10 m of the last kept point is dropped. With 4 m spacing,
						// points at 0, 4, 8 and 12 m keep 0 and 12.
						if (last.DistanceTo(path[i], DistanceUnit.Meters) <= 10)
						{
							continue;
						}
					}

					zalnetec.awm.Transport.PointRoutes.PointRoutePoint point = new zalnetec.awm.Transport.PointRoutes.PointRoutePoint();
					point.Position = path[i];
					point.Type = PointBaseType.WEGPUNKT;
					points.Add(point);
				}

				// The new points go in as one block directly after the chosen point, shifting the
				// later points back.
				pointRoute.Insert(index + 1, points);
			}
			else
			{
				OnError(StartupHint);
			}
		}
	}
}
