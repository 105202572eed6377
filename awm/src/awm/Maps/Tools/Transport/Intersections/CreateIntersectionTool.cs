/*
 * An intersection tool limited to creation: only Shift + click creates an intersection through the
 * inherited Create path, and any other modified click shows the startup hint as an error.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Transport.Intersections;
using System.Drawing;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Transport.Intersections
{
  public class CreateIntersectionTool : EditIntersectionsTool
  {
    public CreateIntersectionTool(IntersectionController controller, int intersectionDistance) : base(controller, intersectionDistance)
    {
      Name = "Kreuzung erstellen";
      StartupHint = "Verwenden Sie Shift + Klick zum Erstellen von Kreuzungen";
      // Only creation is enabled; deleting and moving are turned off for this tool.
      IsCreateEnabled = true;
      IsDeleteEnabled = false;
      IsMoveEnabled = false;
    }

    /// <summary>
    /// Shift + Klick erstellt eine Kreuzung an der gewählten Koordinate
    /// </summary>
    /// <param name="p"></param>
    /// <param name="c"></param>
    /// <param name="k"></param>
    public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
    {
      // Shift is required; other modifiers fall through to the hint.
      if (IsKeyPressed(k, Keys.Shift))
      {
        Create(c);
      }
      else
      {
        OnError(this.StartupHint);
      }
    }
  }
}
