/*
 * An intersection tool limited to moving: a plain click selects through the base tool, and Ctrl +
 * click moves the selected intersection to the clicked coordinate while respecting
 * intersectionDistance.
 */
using zalnetec.awm.Transport.Intersections;
using System.Drawing;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Transport.Intersections
{
  public class MoveIntersectionTool : EditIntersectionsTool
  {
    public MoveIntersectionTool(IntersectionController controller, int intersectionDistance) : base(controller, intersectionDistance)
    {
      IsCreateEnabled = false;
      IsDeleteEnabled = false;
      IsMoveEnabled = true;

      Name = "Kreuzung verschieben";
      StartupHint = "Mit einem Klick wählen Sie die Kreuzung aus, mit Strg + Klick verschieben Sie die Kreuzung";
    }

    /// <summary>
    /// Strg + Klick verschiebt die Kreuzung
    /// </summary>
    /// <param name="p"></param>
    /// <param name="c"></param>
    /// <param name="k"></param>
    public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
    {
      // Only Ctrl triggers a move; any other modified click shows the hint as an error.
      if (IsKeyPressed(k, Keys.Control))
      {
        Move(c);
      }
      else
      {
        OnError(this.StartupHint);
      }
    }
  }
}
