/*
 * Map tool for picking one vehicle history record. On each left click it rebuilds the candidate
 * set from the History of every active Vehicle in the ResourceManager, then selects near the
 * clicked coordinate.
 */
using System.Drawing;
using System.Linq;
using zalnetec.awm.Maps.Tools;
using Zennetia.SyraLor;

namespace zalnetec.awm.Vehicles
{
    public class SelectVHRTool : SelectPointObjectTool<VehicleHistoryRecord>
    {
        private ResourceManager resources;

        public SelectVHRTool(ResourceManager resources)
            : base("Wegpunkt eines Fahrzeugs auf der Karte auswählen")
        {
            this.resources = resources;
            StartupHint = "Wählen Sie mit einem Klick auf der Karte einen Wegpunkt aus";
        }

        public override void LeftMouseClick(Point p, LatLon c)
        {
            // Candidates are gathered at click time rather than once, so vehicles that became
            // active after the tool was created are included.
            Candidates = resources.GetAllActive<Vehicle>().SelectMany(v => v.History);
            Select(c);
        }
    }
}
