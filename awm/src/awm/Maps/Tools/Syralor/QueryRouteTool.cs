/*
 * Map tool that builds a route from clicks and calculates it. The first plain click sets the
 * start, and further plain clicks append stops and refresh the directions. A Shift+click appends
 * the last stop, calculates the route in metric units and reports it through OnFinished.
 */
using System.Drawing;
using Zalnetec.Library.Controllers;
using System.Windows.Forms;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Navigation;

namespace zalnetec.awm.Maps.Tools.Syralor
{
    public class QueryRouteTool : MapTool
    {
        protected Route route;
        private Directions directions;
        private IMapHost mapHost;

        public QueryRouteTool(IMapHost mapHost) : base("Route berechnen")
        {
            this.mapHost = mapHost;
            // One route object is kept for the tool's lifetime, so stops keep accumulating across
            // clicks, even after a calculation.
            route = new Route();
            HelpPage = "Route_berechnen";
            StartupHint = "Mit einzelnen Klicks die Wepunkte der Route festlegen, mit Shift + Klick den letzten Wegpunkt auswählen und die Routenberechnung starten.";
        }

        public override void LeftMouseClick(Point p, LatLon c)
        {
            if(route.Start == null)
            {
                route.Start = new RouteStop(c);
            }
            else
            {
                route.AddStopAtEnd(new RouteStop(c));
                // The directions are recomputed from the whole route each time a stop is added.
                directions = route.GetDirections();
            }
        }

        public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
        {
            if (IsKeyPressed(k, Keys.Shift))
            {
                // A route needs its start from a plain click before Shift+click can end it.
                if (route.Start == null)
                {
                    OnError("Sie müssen mit einem Klick zuerst die Startposition der Route wählen!");
                    return;
                }
                // The click becomes the end; an end set by an earlier plain click stays as a stop.
                route.AddStopAtEnd(new RouteStop(c));
                route.Calculate(UnitSystem.Metric);
                OnFinished(route);
            }
            else
            {
                OnError("Drücken Sie die Shift Taste um den letzten Punkt der Route zu setzen und die Routenberechnung zu starten!");
            }
        }

        /// <summary>
        /// Dispose is overridden with an empty body, so nothing is released here.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
