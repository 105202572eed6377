using zalnetec.awm.Transport.Intersections;
using System.Drawing;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Transport.Intersections
{
  public class DeleteIntersectionTool : EditIntersectionsTool
  {
    /// <summary>
    /// Distance 0 is passed because this tool never creates or moves an intersection, which is
    /// where the distance is used.
    /// </summary>
    public DeleteIntersectionTool(IntersectionController controller) : base(controller, 0)
    {
      IsSelectEnabled = false;
      IsMoveEnabled = false;
      IsCreateEnabled = false;
      IsDeleteEnabled = true;

      Name = "Kreuzung löschen";
      StartupHint = "Verwenden Sie Alt + Klick zum Kreuzungen löschen";
    }

    /// <summary>
    /// Mit linken Maus-Klick auf die Karte können Kreuzungen nur noch mit der Tastenkombination Alt + linker Maus-Klick gelöscht werden
    /// </summary>
    /// <param name="p"></param>
    /// <param name="c"></param>
    public override void LeftMouseClick(Point p, LatLon c)
    {
      // A plain click is rejected so that deleting always needs Alt.
      OnError(this.StartupHint);
    }
        
    /// <summary>
    /// Löschen mit Alt + Klick ohne Bestätigung, da nur ungenutzte Kreuzungen gelöscht werden dürfen
    /// </summary>
    /// <param name="p"></param>
    /// <param name="c"></param>
    /// <param name="k"></param>
    public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
    {
      if (IsKeyPressed(k, Keys.Alt))
      {
        // Only intersections that are not in use can be found here, so no confirmation is asked
        // before deleting.
        Delete(c);
      }
      else
      {
        OnError(this.StartupHint);
      }
    }
  }
}
