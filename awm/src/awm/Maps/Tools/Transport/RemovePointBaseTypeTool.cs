using zalnetec.awm.Data;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.Trackings;
using System.Collections.Generic;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Transport
{
    /// <summary>
    /// A tool which allows users to reset the <see cref="PointBaseType"/> of a <see cref="PointBase"/> in a <see cref="IList{T}"/> to <see cref="PointBaseType.WEGPUNKT"/>.
    /// </summary>
    public class RemovePointBaseTypeTool<T> : MapTool where T : PointBase
    {
        /// <summary>
        /// The list is held, not copied, so type changes show up in the caller's points.
        /// </summary>
        private IList<T> candidates;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemovePointBaseTypeTool{T}"/> class with the candidates <paramref name="candidates"/> and the search radius <paramref name="searchRadius"/>.
        /// </summary>
        /// <param name="candidates"></param>
        /// <param name="searchRadius"></param>
        public RemovePointBaseTypeTool(IList<T> candidates, int searchRadius) : base("Typ eines Wegpunktes zurücksetzen", searchRadius)
        {
            this.candidates = candidates;
            StartupHint = "Verwenden Sie Strg + Alt + Klick um den Typ eines Wegpunktes zurückzusetzen";
            if (typeof(T) == typeof(TrackingWaypoint))
                HelpPage = "Aufzeichnung_bearbeiten#Wegpunkttyp_zurücksetzen";
            else if (typeof(T) == typeof(PointRoutePoint))
                HelpPage = "Route_zum_Nachfahren_bearbeiten#Wegpunkttyp_zurücksetzen";
        }

        /// <summary>
        /// Sets <see cref="Tool.StartupHint"/> as status message on left mouse click.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            OnError(StartupHint);
        }

        /// <summary>
        /// Uses Strg + Alt + Click to reset the <see cref="PointBaseType"/> of a point which is neighbour to the clicked location to <see cref="PointBaseType.WEGPUNKT"/>.
        /// Sets <see cref="Tool.StartupHint"/> as status message in all other cases.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        /// <param name="k"></param>
        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            if (IsKeyPressed(k, Keys.Control | Keys.Alt))
            {
                // Points that are already WEGPUNKT are excluded, so a click reaches the nearest
                // point that still has a type even when a plain waypoint is closer.
                T point = KDTreeController.Instance.GetNearestNeighbour(c, ClickRadius, candidates.NotWithPointBaseType(PointBaseType.WEGPUNKT));
                if (point != null)
                {
                    point.Type = PointBaseType.WEGPUNKT;
                    OnMessage("Der Typ des Punktes wurde entfernt/zurückgesetzt");
                }
            }
            else
                OnError(StartupHint);
        }
    }
}
