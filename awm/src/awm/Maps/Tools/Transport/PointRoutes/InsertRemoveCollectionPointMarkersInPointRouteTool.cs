/*
 * Changes the type of the point route point nearest a click. Shift marks it BEIDSEITIG, Shift +
 * Ctrl marks it RECHTSSEITIG, and Alt resets it to WEGPUNKT. Overwriting a type other than
 * WEGPUNKT asks for confirmation first.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Tools;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.PointRoutes;
using System.Drawing;
using Zennetia.SyraLor;
using System.Windows.Forms;

namespace zalnetec.awm.Maps.Tools.Transport.PointRoutes
{
    /// <summary>
    /// Werkzeug für das Hinzufügen und Entfernen
    /// von Sammelstellenmarkierungen
    /// Shift + Klick: Beidseitige Markierung setzen
    /// Shift + Ctrl + Klick: Rechtsseitige Markierung setzen
    /// Alt + Klick: Typ auf Wegpunkt setzen
    /// </summary>
    public class InsertRemoveCollectionPointMarkersInPointRouteTool : MapTool
    {
        private PointRoute route;

        public InsertRemoveCollectionPointMarkersInPointRouteTool(PointRoute route) : base("Sammelstellenmarkierungen einfügen/löschen")
        {
            this.route = route;
            StartupHint = "Mit Shift + Klick BEIDSEITIGE, mit Strg + Shift + Klick RECHTSSEITIGE Sammelstellenmarkierungen setzen, mit Alt + Klick den Typ auf WEGPUNKT zurücksetzen";
        }

        public override void KeyLeftMouseClick(Point p, LatLon c, Keys k)
        {
            // The search uses the configured ClickRadius; a null result means no point lies within
            // it.
            PointRoutePoint route_point = c.GetNearestPoint(this.route, PrisatraLibraryConfiguration.Instance.Search.ClickRadius);
            if (route_point != null)
            {
                // Shift + Ctrl is tested before Shift alone, so the combined keys get their own
                // branch.
                if (IsKeyPressed(k, Keys.Shift | Keys.Control))
                {
                    // WEGPUNKT points are overwritten without asking; any other type needs a Yes,
                    // and No leaves the point unchanged.
                    if (route_point.Type != PointBaseType.WEGPUNKT)
                    {
                        if (MessageBox.Show(string.Format("Sind Sie sicher, dass Sie den Typ {0} mit SYSTEMABFUHR_RECHTSSEITIG überschreiben wollen?", route_point.Type.ToString()), "Typ überschreiben", MessageBoxButtons.YesNo) == DialogResult.No)
                        {
                            return;
                        }
                    }
                    route_point.Type = PointBaseType.RECHTSSEITIG;
                }
                else if (IsKeyPressed(k, Keys.Shift))
                {
                    if (route_point.Type != PointBaseType.WEGPUNKT)
                    {
                        if (MessageBox.Show(string.Format("Sind Sie sicher, dass Sie den Typ {0} mit SYSTEMABFUHR_BEIDSEITIG überschreiben wollen?", route_point.Type.ToString()), "Typ überschreiben", MessageBoxButtons.YesNo) == DialogResult.No)
                        {
                            return;
                        }
                    }
                    route_point.Type = PointBaseType.BEIDSEITIG;
                }
                else if (IsKeyPressed(k, Keys.Alt))
                {
                    // Resetting to WEGPUNKT needs no confirmation.
                    route_point.Type = PointBaseType.WEGPUNKT;
                }
                else
                {
                    // Reached when the click has none of the handled modifiers, so the hint is
                    // shown as an error.
                    OnError(this.StartupHint);
                }
            }
            else
            {
                // The message reports this.ClickRadius, while the search above used the configured
                // search radius.
                OnError("Es wurde kein Punkt im Umkreis von {0} Metern gefunden!", this.ClickRadius);
            }
        }
    }
}
