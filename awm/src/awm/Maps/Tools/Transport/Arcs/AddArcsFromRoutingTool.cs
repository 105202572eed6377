/*
 * Builds road-network arcs from a route that the user clicks point by point. The first click must
 * land on an intersection: an existing one near the click, or a new one the user agrees to create.
 * Every later click adds a stop snapped to the nearest street. Shift + click adds the last stop,
 * computes the route's directions and turns their points into an arc through
 * SyralorRoadNetworkFactory. With Ctrl held, it also builds the opposite-direction arc and links
 * the two. The shared route field carries the stops between clicks and is also what Render draws.
 */
using Zalnetec.Library;
using Zalnetec.Library.Data.Collections;
using zalnetec.awm.Configuration;
using zalnetec.awm.Syralor;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.RoadNetworks.Creation.Syralor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Routing;
using Intersection = zalnetec.awm.Transport.Intersections.Intersection;

namespace zalnetec.awm.Maps.Tools.Transport.Arcs
{
  /// <summary>
  /// Werkzeug zum Erstellen von Streckenabschnitten aus der Routing-API
  /// </summary>
  public class AddArcsFromRoutingTool : MapTool
  {
    IMapHost map;
    IntersectionController intersectionController;
    /// <summary>
    /// Radius used to find or create the start and end intersections; it is also passed to the arc
    /// factory.
    /// </summary>
    int intersectionSearchRadius;
    /// <summary>
    /// Only passed through to SyralorRoadNetworkFactory.CreateArc for both directions.
    /// </summary>
    int anchorNodeDistance;
    ResourceManager resources;
    /// <summary>
    /// Collects the stops across clicks; StopCount decides whether a click starts a route or
    /// extends it, and a successful Shift + click clears it.
    /// </summary>
    Route route = new Route();
    Pen pen;

    /// <summary>
    /// Stores the settings and builds the drawing pen before checking the map source, so the
    /// UserErrorException for a GeoStreamRepository default is thrown only after the whole setup
    /// has run.
    /// </summary>
    public AddArcsFromRoutingTool(
      ResourceManager resources,
      IMapHost mapHost, 
      ArcType arcType,
      int intersectionSearchRadius, 
      int anchorNodeDistance) : base("Streckenabschnitte aus Syralor-Route hinzufügen", PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
    {
      this.map = mapHost;

      // ArcType values other than RightSide and BothSides keep the generic title passed to the
      // base constructor.
      switch (arcType)
      {
        case ArcType.RightSide: Name = "Rechtsseitige Streckenabschnitte aus Syralor-Route hinzufügen"; break;
        case ArcType.BothSides: Name = "Beidseitige Streckenabschnitte aus Syralor-Route hinzufügen"; break;
      }

      this.resources = resources;
      intersectionController = new IntersectionController(resources);

      this.intersectionSearchRadius = intersectionSearchRadius;
      this.anchorNodeDistance = anchorNodeDistance;
      ArcType = arcType;
      StartupHint = "Wählen Sie mit einzelnen Klicks die Zwischenpunkte ihrer Route";

      // Semi-transparent red (alpha 100 of 255), 10 wide, with a round start and an arrow at the
      // end, so the drawn route shows its direction of travel.
      pen = new Pen(new SolidBrush(Color.FromArgb(100, Color.Red)), 10.0f);
      pen.LineJoin = LineJoin.Round;
      pen.EndCap = LineCap.ArrowAnchor;
      pen.StartCap = LineCap.Round;

      // Die Routenführung funktioniert nur mit installiertem Kartenmaterial
      if (Repository.Default is GeoStreamRepository)
        throw new UserErrorException("Sie können dieses Werkzeug nur mit lokal installiertem Kartenmaterial verwenden!");
    }

    /// <summary>
    /// Typ des Streckenabschnittes
    /// </summary>
    public ArcType ArcType { get; set; }

    /// <summary>
    /// Linker Mausklick streckt die Route von Kreuzung zu Kreuzung
    /// </summary>
    /// <param name="p"></param>
    /// <param name="c"></param>
    public override void LeftMouseClick(Point p, LatLon c)
    {
      Intersection intersection = null;
      // The first stop is forced onto an intersection so the arc starts at a network node; the
      // stop uses the intersection's position, not the raw click.
      if (route.StopCount == 0)
      {
        intersection = intersectionController.GetIntersection(c, intersectionSearchRadius);
        if (intersection == null)
        {
          if (MessageBox.Show(string.Format("Es wurde kein Kreuzung im Umkreis von {0} Metern gefunden.\r\nWollen Sie eine neue Kreuzung erstellen?", intersectionSearchRadius), "Kreuzung erstellen", MessageBoxButtons.YesNo) == DialogResult.Yes)
          {
            // A new intersection is placed on the nearest street point rather than at the raw
            // click.
            var intersectionCoordinate = GetBestPoint(c, ClickRadius);
            intersection = intersectionController.AddIntersection(intersectionCoordinate, intersectionSearchRadius, false, false);
          }
          else
          {
            OnMessage("Es wurde kein Punkt hinzugefügt");
            return;
          }
        }

        route.AddStopAtEnd(new RouteStop(intersection.Position));
      }
      else
      {
        // Later stops are snapped to the nearest street; if the snapped coordinate fails
        // IsReallyValid, the raw click is used instead.
        var coordinate = GetBestPoint(c, ClickRadius);
        if (coordinate.IsReallyValid())
          route.AddStopAtEnd(new RouteStop(coordinate));
        else
          route.AddStopAtEnd(new RouteStop(c));
      }

      OnMessage("Wählen Sie weitere Punkte mit Klick oder schließen Sie die Route mit Shift + Klick ab. Drücken Sie zusätzlich Strg um die Gegenfahrbahn zu erstellen!");
    }

    /// <summary>
    /// Den Punkt der die kleinste Distanz zur gewünschten Koordinate hat
    /// </summary>
    /// <param name="position"></param>
    /// <param name="radius"></param>
    /// <returns></returns>
    private LatLon GetBestPoint(LatLon position, double radius)
    {
      // Finds the nearest segment over all street links within the radius; because of <=, a later
      // link at equal distance replaces an earlier one. If no link is found, minimalSegment keeps
      // its default value, and unless both of its endpoints pass IsReallyValid the unsnapped
      // position is returned.
      var segmentsCollection = SyralorHelper.GetStreetLinks(position, radius);
      double minimalDistance = double.MaxValue;
      ValuePair<LatLon, LatLon> minimalSegment = new ValuePair<LatLon, LatLon>();
      double distance = 0d;
      foreach (var street in segmentsCollection)
      {
        ValuePair<LatLon, LatLon> segment = SyralorHelper.GetNearestSegment(position, street.Points, out distance);
        if (distance <= minimalDistance)
        {
          minimalDistance = distance;
          minimalSegment = segment;
        }
      }

      if (minimalSegment.First.IsReallyValid() && minimalSegment.Second.IsReallyValid())
        return MathUtil.ClosestPoint(position, minimalSegment.First, minimalSegment.Second);
      return position;
    }

    /// <summary>
    /// Shift + Klick schließt die Route ab, mit zusätzlich Strg wird die Gegenfahrbahn erstellt
    /// </summary>
    /// <param name="p"></param>
    /// <param name="c"></param>
    /// <param name="k"></param>
    public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
    {
      // A route needs a start stop from a plain click before it can be closed.
      if (route.StopCount > 0)
      {
        if (IsKeyPressed(k, Keys.Shift))
        {
          // Only offers to create an end intersection; whatever the answer, the final stop is the
          // raw click c.
          if (intersectionController.GetIntersection(c, intersectionSearchRadius) == null)
          {
            if (MessageBox.Show("Es wurde keine Kreuzung im Umkreis von " + intersectionSearchRadius + " Metern gefunden.\r\nWollen Sie an der ausgewählten Stelle eine neue Kreuzung erstellen?", "Kreuzung", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
              intersectionController.AddIntersection(c, intersectionSearchRadius, false, false);
            }
          }

          route.AddStopAtEnd(new RouteStop(c));
          OnUpdateMap();
          OnMessage("Route wird erstellt");

          // The arc follows the computed directions through all stops, not the straight lines
          // between the clicks.
          var edge = SyralorRoadNetworkFactory.CreateArc(new List<LatLon>(route.GetDirections().Points), false, ArcType, intersectionController, intersectionSearchRadius, anchorNodeDistance);
          if (edge != null)
          {
            // The exception leaves the method before route.Clear, so the collected stops stay in
            // place.
            if (edge.IsLoop())
              throw new ArcLoopException("Schleifen sind nicht erlaubt");
            // Puts the begin node in front of the arc's nodes and shifts the list sideways by half
            // of RoadSize; for example, a RoadSize of 6 gives an offset of 3.
            var nodes = new List<Node>(edge.Nodes);
            nodes.Insert(0, new Node(edge.Begin));
            GeographicHelper.Shift(nodes, PrisatraLibraryConfiguration.Instance.RoadNetworks.RoadSize / 2d);

            // Ctrl builds the opposite arc from the reversed route with the same parameters; if it
            // succeeds, each arc's Reverse points to the other.
            if (IsKeyPressed(k, Keys.Control))
            {
              var reversePath = new List<LatLon>(route.GetReverse().GetDirections().Points);
              var reverseEdge = SyralorRoadNetworkFactory.CreateArc(reversePath, false, ArcType, intersectionController, intersectionSearchRadius, anchorNodeDistance);
              if (reverseEdge != null)
              {
                var reverseNodes = new List<Node>(reverseEdge.Nodes);
                reverseNodes.Insert(0, new Node(reverseEdge.Begin));
                GeographicHelper.Shift(reverseNodes, PrisatraLibraryConfiguration.Instance.RoadNetworks.RoadSize / 2d);

                edge.Reverse = reverseEdge;
                reverseEdge.Reverse = edge;
              }
            }
          }

          // Reports the result even when the factory returned null, then empties the route for the
          // next one.
          OnFinished(edge);
          route.Clear();
        }
        else
          OnError("Sie müssen mit einem Klick zuerst die Startposition der Route wählen!");
      }
      else
        OnError("Sie müssen mit einem Klick zuerst die Startposition der Route wählen!");
    }

    public override void Render(Graphics graphics, RenderContext rc)
    {
      // Fewer than two stops give no route to draw.
      if (route.StopCount >= 2)
      {
        var point = SyralorHelper.Convert(rc.Map, route.GetDirections().Points);
        // DrawLines needs at least two screen points.
        if (point.Length > 1)
          graphics.DrawLines(pen, point);
      }
    }
  }
}
