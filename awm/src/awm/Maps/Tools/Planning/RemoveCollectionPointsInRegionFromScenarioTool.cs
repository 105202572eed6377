/*
 * Lets the user close a drawn region with Alt+click, then removes from the scenario every
 * collection point that is linked to a node and lies inside that region. The points are gathered
 * from the scenario's links into a set and counted for a yes/no confirmation. They are then
 * removed through the scenario controller in one call while the scenario's link events are
 * suspended.
 */
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Maps.Tools.Geographic.Regions;
using zalnetec.awm.Planning.Scenarios;
using Zalnetec.Library.Extensions;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Planning
{
    public class RemoveCollectionPointsInRegionFromScenarioTool : DrawRegionTool
    {
        private ScenarioController controller;
        public RemoveCollectionPointsInRegionFromScenarioTool(ScenarioController controller)
        {
            Name = "Sammelstellen aus Region entfernen";
            CloseRegionKey = Keys.Alt;
            StartupHint = "Mit einzelnen Klicks die Eckpunkte der Region erstellen. Mit " + CloseRegionKey.ToString() + " Klick die Region abschließen";
            this.controller = controller;
        }
        public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
        {
            if (k == Keys.Alt)
            {
                CloseRegion(c);
                // A set, so a collection point reached through several links is counted and
                // removed once; for example, three links to the same point inside the region give
                // a count of 1.
                HashSet<zalnetec.awm.Waste.CollectionPoints.CollectionPoint> cps = new HashSet<zalnetec.awm.Waste.CollectionPoints.CollectionPoint>();
                // The cast to GeographicRegion only decides which GetLinks overload is called.
                foreach (ScenarioLink link in controller.Scenario.GetLinks((GeographicRegion)null))
                {
                    if (link.Node != null && link.CollectionPoint != null)
                    {
                        // Testing membership first skips the region containment test for points
                        // that are already collected.
                        if (!cps.Contains(link.CollectionPoint))
                        {
                            if (region.Contains(link.CollectionPoint.Position))
                                cps.Add(link.CollectionPoint);
                        }
                    }
                }
                // If no point qualifies, the click ends silently, with no dialog and no message.
                if (cps.Count > 0)
                {
                    var result = System.Windows.MessageBox.Show($"Sind Sie sicher, dass Sie die {cps.Count} Sammelstellen aus dem Planungsprojekt entfernen möchten?", "Sammelstellen aus Planungsprojekt entfernen", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                    if (result == System.Windows.MessageBoxResult.Yes)
                    {
                        // Link events are suspended for the batch removal and turned on again only
                        // after RemoveCollectionPoints has returned.
                        controller.Scenario.DisableLinkEvents();
                        controller.RemoveCollectionPoints(cps);
                        controller.Scenario.EnableLinkEvents(true);
                        OnFinished("Die Sammelstellen wurden aus dem Planungsprojekt entfernt");
                    }
                }
            }
            else
            {
                // Any modified click without Alt only shows this hint; the region is not closed.
                OnError("Verwenden Sie Alt + Klick um die Region abzuschließen!");
            }
        }
    }
}
