/*
 * Sets or lifts the IsDisabled flag on arcs. Shift+click disables the nearest candidate arc, and
 * Alt+click re-enables the nearest arc that is currently disabled. Ctrl applies the same value to
 * the opposite arc as well. The candidates are a copy of the network taken with ToList at
 * construction, so arcs added later cannot be picked.
 */
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.RoadNetworks;
using System.Linq;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Transport.Arcs
{
    /// <summary>
    /// Streckenabschnitt als gesperrt setzen
    /// </summary>
    public class SetDisabledArcTool : SelectLineObjectTool<Arc>
    {
        
        private IMapHost mapHost;

        /// <summary>
        /// Streckennetz
        /// </summary>
        private RoadNetwork network;

        /// <summary>
        /// Konstruktor 
        /// </summary>
        /// <param name="network">Streckennetz</param>
        public SetDisabledArcTool(RoadNetwork network, IMapHost mapHost) 
            : base(network.ToList(), "Streckenabschnitt als GESPERRT markieren")
        {
            this.network = network;
            this.mapHost = mapHost;
            StartupHint = "Verwenden Sie Shift + Klick um Streckenabschnitte als GESPERRT zu markieren, Alt+Klick um die Sperre aufzuheben, zusätzlich Strg+Klick für die Gegenfahrbahn";
        }

        /// <summary>
        /// Linksklick
        /// </summary>
        /// <param name="p">Bildschirmkoordinaten</param>
        /// <param name="c">Koordinate</param>
        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            OnError(StartupHint);
        }

        /// <summary>
        /// Linksklick mit gedrückter Taste
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        /// <param name="k"></param>
        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            // Ctrl is read once and only passed on, so it combines with either Shift or Alt.
            bool reverse = IsKeyPressed(k, Keys.Control);
            if (IsKeyPressed(k, Keys.Shift))
            {
                Arc arc = GisExtensions.GetNearestLine(c, this.Candidates, ClickRadius);
                SetDisabledFlag(arc, true, reverse);
            }
            else if (IsKeyPressed(k, Keys.Alt))
            {
                // Only disabled arcs are searched, so an enabled arc lying closer to the click
                // does not hide a disabled one further away within ClickRadius.
                Arc arc = GisExtensions.GetNearestLine(c, this.Candidates.Where(x => x.IsDisabled), ClickRadius);
                SetDisabledFlag(arc, false, reverse);
            }
            else
            {
                OnError(StartupHint);
                return;
            }            
        }

        private void SetDisabledFlag(Arc arc, bool isDisabled, bool reverse)
        {
            if (arc != null)
            {
                arc.IsDisabled = isDisabled;

                // The opposite arc is changed only when it exists and Ctrl was held.
                if (arc.Reverse != null & reverse)
                {
                    arc.Reverse.IsDisabled = isDisabled;
                }

                if (isDisabled)
                {
                    OnMessage("Der Streckenabschnitt wurde als GESPERRT markiert");
                }
                else
                {
                    OnMessage("Die Sperre des Streckenabschnitts wurde aufgehoben");
                }
            }
            else
            {
                // The same error covers both branches when no matching arc lay within ClickRadius.
                OnError("Es wurde kein Streckenabschnitt im Umkreis von {0} Metern gefunden!", ClickRadius);
            }
        }

    }
}
