/*
 * Joins a chain of consecutive arcs into one arc. Clicks build selectedEdges in order: first the
 * arc nearest the click, then each arc that begins where the previous one ends and is not that
 * arc's reverse. Shift + click picks the last arc, concatenates the chain and builds a matching
 * opposite arc: for RightSide, by concatenating the reverses in reverse order, otherwise by
 * creating a shifted reverse. The originals and their reverses are then replaced in the graph. Any
 * exception clears the selection.
 */
using zalnetec.awm.Syralor;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.RoadNetworks;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;
using System.Windows.Forms;

namespace zalnetec.awm.Maps.Tools.Transport.Arcs
{
  /// <summary>
  /// Werkzeug zum Verbinden von Streckenabschnitten.
  /// </summary>
  public class ConcatenateArcsTool : MapTool
  {
    private ResourceManager resources;
    /// <summary>
    /// The order is the driving order of the chain; Concat consumes it as stored.
    /// </summary>
    private IList<Arc> selectedEdges = new List<Arc>();
    private RoadNetwork graph;
    /// <summary>
    /// The default is replaced by the constructor argument; half of it is used as the lateral
    /// offset of a created reverse.
    /// </summary>
    private int reverseEdgeShift = 2;

    /// <summary>
    ///  initialisiert das "ConcatenateArcsTool"
    /// </summary>
    /// <param name="resources">Ressourcenmanager</param>
    /// <param name="graph">Streckennetz aus dem ausgwählt werden kann</param>
    /// <param name="reverseEdgeShift">Versatz der Gegenfahrbahn</param>
    /// <param name="clickRadius">Radius für die Suche der Streckenabschnitte</param>
    public ConcatenateArcsTool(ResourceManager resources, RoadNetwork graph, int reverseEdgeShift, int clickRadius) : base("Streckenabschnitte verbinden", clickRadius)
    {
      this.graph = graph;
      this.resources = resources;
      this.reverseEdgeShift = reverseEdgeShift;

      StartupHint = "Wählen Sie mit mehreren Klicks aufeinanderfolgende Streckenabschnitte zum Verbinden aus";
    }

    public override void LeftMouseClick(Point p, LatLon c)
    {
      if (selectedEdges.Count == 0)
      {
        // The first pick searches only unselected arcs for the nearest one within ClickRadius.
        var edge = c.GetNearestArc(graph.Except(selectedEdges).ToList(), ClickRadius);
        if (edge != null)
        {
          selectedEdges.Add(edge);
        }
        else
          OnError("Es wurde kein Streckenabschnitt im Umkreis der gewählten Koordinate gefunden");
      }
      else
      {
        // Later picks take the first neighbour within ClickRadius that continues the chain.
        var edges = c.GetLineNeighbours(graph.Except(selectedEdges), ClickRadius);
        var found = false;
        foreach (var edge in edges)
        {
          // Rejecting the previous arc's Reverse stops the chain from turning back along the same
          // road.
          if (edge.Begin == selectedEdges.Last().End && edge != selectedEdges.Last().Reverse)
          {
            selectedEdges.Add(edge);
            found = true;
            break;
          }
        }

        if (!found)
          OnError("Es wurde kein Streckenabschnitt gefunden, der zu den zuvor gewählten Streckenabschnitten passt");
        else
          OnMessage("Weitere Streckenabschnitte wählen oder mit Shift+Klick den letzten Abschnitt wählen und verbinden");
      }
    }

    public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
    {
      try
      {
        if (IsKeyPressed(k, Keys.Shift))
        {
          // The closing click first runs the normal selection, so the clicked arc becomes the
          // chain's last element if it fits.
          LeftMouseClick(p, c);
          var roadSegment = RoadNetworkHelper.Concat(selectedEdges, graph);

          IList<Arc> reverseEdges = new List<Arc>();
          Arc edge = null;

          // Inserting at index 0 reverses the order: selecting A, B, C yields C.Reverse,
          // B.Reverse, A.Reverse, the same road in the opposite direction.
          if (roadSegment.Type == ArcType.RightSide)
          {
            foreach (Arc arc in selectedEdges)
            {
              reverseEdges.Insert(0, arc.Reverse);
            }
            
            edge = RoadNetworkHelper.Concat(reverseEdges, graph);
          }
          else
          {
            foreach (Arc arc in selectedEdges)
            {
              reverseEdges.Insert(0, arc.Reverse);
            }
            var toolHelper = new ArcToolHelper();
            // The reverse is offset by half of reverseEdgeShift; the default of 2 gives 1.0.
            edge = toolHelper.CreateReverse(roadSegment, reverseEdgeShift / 2d);
          }
          
          // The originals and their reverses are removed before the merged arcs are added.
          foreach (var arc in selectedEdges)
            graph.Remove(arc);

          foreach (var reverse in reverseEdges)
            graph.Remove(reverse);

          graph.Add(roadSegment);
          if (edge != null)
            graph.Add(edge);

          // Relinks the merged arc with its opposite in the graph.
          graph.UpdateReverses(roadSegment);

          OnFinished("Die Streckenabschnitte wurde erfolgreich zusammengefügt");
        }
        else
          OnError("Verwenden Sie Shift + Klick für den letzten Abschnitt");
      }
      catch (Exception ex)
      {
        // Any failure drops the whole selection, so the user starts the chain again.
        selectedEdges.Clear();
        OnError(ex.Message);
      }
    }

    public override void Render(Graphics graphics, RenderContext rc)
    {
      // The pen is built on every render; only arcs with more than two screen points are drawn.
      Pen pen = new Pen(new SolidBrush(Color.FromArgb(128, Color.Red)), 10.0f);
      pen.StartCap = LineCap.Round;
      pen.EndCap = LineCap.ArrowAnchor;
      foreach (var edge in selectedEdges)
      {
        var points = SyralorHelper.Convert(rc.Map, edge.GetCoordinates());
        if (points.Length > 2)
          graphics.DrawLines(pen, points);
      }
    }
  }
}
