using Zalnetec.Library;
using zalnetec.awm.Configuration;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.RoadNetworks.Creation.Syralor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Zennetia.SyraLor;
using zalnetec.awm.Transport;
using zalnetec.awm.Syralor;
using zalnetec.awm.Gis;
using log4net;
using log4net.Repository.Hierarchy;

namespace zalnetec.awm.Maps.Tools.Transport.Arcs
{
  /// <summary>
  /// Erstellt einen Streckenabschnitt aus dem Kartenmaterial.
  /// Mit einem Klick wird der Streckenabschnitt aus dem Kartenmaterial gewählt und auf der Karte hervorgehoben.
  /// Mit Shift + Klick wird das Ende des Streckenabschnitts gewählt und der Abschnitt erstellt.
  /// </summary>
  public class CreateArcFromSyralorTool : EditArcsTool
  {
    private ResourceManager resources;
    private IntersectionController intersectionController;
    private Zennetia.SyraLor.StreetLink link;
    private RoadNetwork roadNetwork;
    private StreetLinkRenderer renderer = new StreetLinkRenderer();

    /// <summary>
    /// Erstellt das Tool zum hinzufügen von Streckenabschnitten mit Daten aus der syralor
    /// </summary>
    /// <param name="resources">Ressourcenmanager</param>
    /// <param name="roadNetwork">Straßennetz aus dem gesucht wird</param>
    public CreateArcFromSyralorTool(ResourceManager resources, RoadNetwork roadNetwork) : base(resources, roadNetwork)
    {
      this.Name = "Streckenabschnitt aus dem Kartenaterial hinzufügen";
      this.ClickRadius = PrisatraLibraryConfiguration.Instance.Search.ClickRadius;

      this.roadNetwork = roadNetwork;
      this.resources = resources;
      intersectionController = new IntersectionController(resources);

      StartupHint = "Lassen Sie sich mit einem Klick auf der Karte einen Streckenabschnitt vorschlagen. Mit Alt + Klick löschen Sie bestehende Abschnitte";

    }

    /// <summary>
    /// Linker Mausklick bestätigt die Wahl des 
    /// Streckenabschnitts aus der Syralor
    /// </summary>
    /// <param name="p"></param>
    /// <param name="c"></param>
    public override void LeftMouseClick(Point p, LatLon c)
    {
      // Each plain click replaces the proposed street link with the one under the click.
      var location = GeoCoder.ReverseGeoCodeFull(c);
      this.link = location.StreetLink;

      OnMessage("Wählen Sie mit Shift + Klick das Ende des Streckenabschnitts, halten Sie zusätzlich Strg gedrückt, wenn Sie die Gegenfahrbahn mit erstellen wollen.");
    }

    /// <summary>
    /// Befestigt den ausgesuchten Streckenabschnitt, wenn 
    /// dieser ausgewählt wurde und "Shift" gedrückt wird. (Shift+Linksklick)
    /// Bestehende Streckenabschnitte können gelöscht werden (Alt+Linksklick)
    /// </summary>
    /// <param name="p"></param>
    /// <param name="c"></param>
    /// <param name="k"></param>
    public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
    {
      try
      {
        // Shift has no effect until a link has been proposed with a plain click.
        if (IsKeyPressed(k, Keys.Shift) && link != null)
        {
          CreateArc(link, c, IsKeyPressed(k, Keys.Control));
          link = null;
        }
        // Wenn Alt gedrückt wird, dann lösche den Streckenabschnitt dort, wo der Mausklick war
        else if (IsKeyPressed(k, Keys.Alt))
        {
          RemoveArc(c, IsKeyPressed(k, Keys.Control));
        }
      }
      catch (Exception exception)
      {
        OnError(exception);
      }
    }

    private void CreateArc(Zennetia.SyraLor.StreetLink link, LatLon c, bool createReverse)
    {
      // When the map data does not allow cars or trucks on the link, a warning is shown, but only
      // if TruckAttributeWarnings is set.
      if (!link.Flags.AR_TRUCK || !link.Flags.AR_AUTO)
      {
        StringBuilder builder = new StringBuilder();

        if (!link.Flags.AR_AUTO)
          builder.Append(" für Autos ");
        if (!link.Flags.AR_TRUCK)
        {
          if (builder.Length > 0)
            builder.Append("und für LKWs ");
          else
            builder.Append(" für LKWs ");
        }

        if (PrisatraLibraryConfiguration.Instance.RoadNetworks.TruckAttributeWarnings && (MessageBox.Show("Der ausgewählte Streckenabschnitt ist laut Kartenmaterial" + builder.ToString() + "nicht zulässig.\r\nWollen Sie trotzdem fortfahren?", "Frage", MessageBoxButtons.YesNo) == DialogResult.No))
        {
          // Only the parameter is set to null here; the proposed link field is kept.
          link = null;
          return;
        }
      }

      ArcType direction = ArcType.RightSide; //Default rechtsseitige Strecke
      // Links with functional class above 4 are treated as two-sided roads; lower classes default
      // to right side.
      if (link.Flags.FUNC_CLASS > 4)
      {
        direction = ArcType.BothSides;
      }

      Arc edge = SyralorRoadNetworkFactory.CreateArc(link, c, direction, intersectionController, PrisatraLibraryConfiguration.Instance.Intersections.IntersectionDistance, PrisatraLibraryConfiguration.Instance.RoadNetworks.AnchorNodeDistance);
      // No second arc may be made between the same two intersections, in the same direction.
      if (roadNetwork.WithIntersections(edge.Begin, edge.End) == null) // Verhindert das Erstellen von zwei Streckenabschnitten zwischen den gleichen Kreuzungen
      {
        if (edge.IsLoop())
        {
          link = null;
          throw new ArcLoopException("Der ausgewählte Streckenabschnitt ist eine Schleife. Schleifen sind nicht erlaubt!");
        }

        // Ohne Wegpunkte wird ein künstlicher Wegpunkt
        // in der Mitte des Streckenabschnitts erstellt.
        if (edge.Nodes.Count <= 0)
        {
          OnMessage("Auf dem erstellten Streckenabschnitt gibt es keine Wegpunkte. Künstliche Wegpunkte werden interpoliert");
          // A single waypoint is placed at the midpoint between begin and end, interpolation 0.5.
          edge.Nodes.Add(new Node(MathUtil.Interpolate(edge.Begin.Position, edge.End.Position, 0.5), PointBaseType.WEGPUNKT));
        }

        SyralorHelper.UpdateAddressInformation(edge);
        roadNetwork.Add(edge);
        // The new arc is added and linked to its reverse before any opposite carriageway is made.
        roadNetwork.UpdateReverses(edge);

        OnMessage("Der Streckenabschnitt wurde zum Streckennetz hinzugefügt");

        if (createReverse)
        {
          // The forward arc is already added when this throws, so only the reverse is missing.
          if (edge.IsOneway)
            throw new UserErrorException("Die Gegenfahrbahn kann nicht erstellt werden, da der Streckenabschnitt eine Einbahn ist");

          if (edge.Reverse != null && roadNetwork.WithIntersections(edge.End, edge.Begin) != null)
            throw new UserErrorException("Die Gegenfahrbahn kann nicht erstellt werden, da sie bereits existiert");

          var toolHelper = new ArcToolHelper();
          // RoadSize / 2 is integer division if RoadSize is an integer, so an odd size loses half
          // a unit.
          Arc reverse = toolHelper.CreateReverse(edge, PrisatraLibraryConfiguration.Instance.RoadNetworks.RoadSize / 2);
          var nodes = new List<Node>(edge.Nodes);
          nodes.Insert(0, new Node(edge.Begin));

          GeographicHelper.Shift(nodes, PrisatraLibraryConfiguration.Instance.RoadNetworks.RoadSize / 2);

          // The reverse gets its own address data and reverse links, just as the forward arc did.
          SyralorHelper.UpdateAddressInformation(reverse);
          roadNetwork.Add(reverse);
          roadNetwork.UpdateReverses(reverse);

          OnMessage("Die Streckenabschnitte wurden zum Streckennetz hinzugefügt");
        }
        link = null;
      }
      else
      {
        // The link stays proposed after this error, so another Shift + click tries again.
        throw new UserErrorException("Ein Streckenabschnitt zwischen diesen beiden Kreuzungen existiert bereits");
      }
    }

    public override void Render(Graphics g,RenderContext rc)
    {
      if (link != null)
      {
        this.renderer.Render(link, g, rc);
      }
    }
  }
}
