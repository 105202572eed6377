/*
 * Intersection editing built on EditPointObjectTool, whose base drives selection, creation, moving
 * and deletion through the overridden implementations. Creation and moving go to the
 * IntersectionController with intersectionDistance. Deletion considers only unused intersections
 * and only raises a delete request. A move uses the object picked earlier by SelectImplementation
 * and then resets that selection.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport.Intersections;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Transport.Intersections
{
  /// <summary>
  /// Werkzeug - EditIntersectionsTool
  /// </summary>
  public class EditIntersectionsTool : EditPointObjectTool<Intersection>
  {
    /// <summary>
    /// Abstand zum Erstellen einer neuen Kreuzung
    /// </summary>
    private readonly int intersectionDistance;

    /// <summary>
    /// Controller für die Kreuzungen
    /// </summary>
    private readonly IntersectionController controller;

    /// <summary>
    /// Erstelle ein neues EditIntersectionsTool
    /// </summary>
    /// <param name="controller">Kreuzungscontroller</param>
    /// <param name="intersectionDistance">Radius für das Zusammenfassen der Abknickungspunkte</param>
    public EditIntersectionsTool(IntersectionController controller, int intersectionDistance) : base("Kreuzungen bearbeiten")
    {
      this.controller = controller;
      this.intersectionDistance = intersectionDistance;
      StartupHint = "Verwende Shift + Klick zum Kreuzungen erstellen, Strg + Klick zum Verschieben, Alt + Klick zum Löschen";
    }

    protected override void CreateImplementation(LatLon c)
    {
      bool exists;
      // exists reports whether an intersection was already within the distance; the returned
      // intersection is set active in both cases.
      var intersection = controller.AddIntersection(c, intersectionDistance, true, out exists, false);
      intersection.IsActive = true; // Neue Kreuzungen werden auf aktiv gesetzt
      if (exists)
        OnError("Es existiert bereits eine Kreuzung im Umkreis von {0} Metern", PrisatraLibraryConfiguration.Instance.Intersections.IntersectionDistance);
      else
        OnMessage("Kreuzung #{0} wurde erstellt", intersection.Id);
    }

    protected override void DeleteImplementation(LatLon c)
    {
      // Only unused intersections are candidates, so an intersection still in use near the click
      // produces the error instead.
      var intersection = c.GetNearestPoint(controller.GetUnusedIntersections(), ClickRadius);
      if (intersection != null)
      {
        // Deletion is only requested through the event; this tool does not remove the intersection
        // itself.
        OnDeleteRequested(intersection);
      }
      else
      {
        OnError("Es konnte keine Kreuzung gefunden werden, oder die nächstgelegene Kreuzung wird noch verwendet!");
      }
    }

    /// <summary>
    /// Kreuzung verschieben unter Berücksichtigung des Abstands (intersectionDistance).
    /// </summary>
    /// <param name="c"></param>
    protected override void MoveImplementation(LatLon c)
    {
      // Moving depends on a prior selection via SelectImplementation.
      if (selectedObject == null)
        OnError("Es wurde keine Kreuzung zum Verschieben ausgewählt");
      else
      {
        controller.MoveIntersection(selectedObject, c, intersectionDistance);
        OnMessage("Kreuzung wurde verschoben");
      }
      // The selection is cleared after every attempt, so each move needs a fresh selection.
      selectedObject = null;
    }

    protected override void SelectImplementation(LatLon c)
    {
      // Selection searches all intersections, including used ones; it becomes null when none lies
      // within ClickRadius.
      selectedObject = c.GetNearestPoint(controller.GetAllIntersections(), ClickRadius);
    }
  }
}
