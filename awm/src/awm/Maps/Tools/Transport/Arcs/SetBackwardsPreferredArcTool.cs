/*
 * Sets or clears the IsBackwardsPreferred flag on the candidate arc nearest to a Shift+click or
 * Alt+click. Setting the flag clears it on the opposite arc. When the arc is already flagged, the
 * user may move the flag to the opposite arc instead, so the set paths leave at most one direction
 * flagged. Clearing removes the flag from the arc itself, or from its opposite arc when only that
 * one carries it.
 */
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.RoadNetworks;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Transport.Arcs
{
    /// <summary>
    /// Streckenabschnitte als 'rückwärts' markieren
    /// </summary>
    public class SetBackwardsPreferredArcTool : SelectLineObjectTool<Arc>
    {
        /// <summary>
        /// Konstruktor 
        /// </summary>
        public SetBackwardsPreferredArcTool(RoadNetwork network, double searchRadius)
        : base(network, "Streckenabschnitte als 'rückwärts' markieren")
        {
            StartupHint = "Mit Shift+Klick Streckenabschnitt als 'rückwärts' markieren, mit Alt+Klick Markierung entfernen";
            // The cast truncates the radius, e.g. 12.7 becomes 12.
            ClickRadius = (int)searchRadius;
        }

        /// <summary>
        /// Linksklick
        /// </summary>
        /// <param name="p">Bildschirmkoordinaten</param>
        /// <param name="c">Koordinate</param>
        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            // Plain clicks do nothing but repeat the hint as an error.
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
            bool setOn = false;
            // Shift is tested first, so Shift+Alt sets the flag.
            if (IsKeyPressed(k, Keys.Shift))
            {
                setOn = true;
            }
            else if (IsKeyPressed(k, Keys.Alt))
            {
                setOn = false;
            }
            else
            {
                OnError("Verwenden Sie bitte Shift zum Setzen oder Alt zum Entfernen der 'Rükwärts'-Markierung");
                return;
            }

            // Streckenabschnitt mit Markierung suchen
            Arc arc = GisExtensions.GetNearestLine(c, this.Candidates, ClickRadius);

            // A null result means no candidate lay within ClickRadius of the click.
            if (arc != null)
            {
                if (setOn)
                {
                    SetBackwardsPreferred(arc);
                }
                else
                {
                    SetNotBackwardsPreferred(arc);
                }
            }
            else
            {
                OnError("Es wurde kein Streckenabschnitt im Umkreis von {0} Metern gefunden!", ClickRadius);
            }            
        }

        /// <summary>
        /// Streckenabschnitt 'rückwärts' markieren
        /// </summary>
        /// <param name="arc">Streckenabschnitt</param>
        private void SetBackwardsPreferred(Arc arc)
        {
            // When the user declines moving the flag to the opposite arc, nothing changes and no
            // message appears.
            if (arc.IsBackwardsPreferred)
            {
                if (arc.Reverse != null)
                {
                    if (MessageBox.Show(
                            "Dieser Streckenabschnitt ist bereits als 'rückwärts' markiert.\r\nWollen Sie statt dessen die Gegenfahrbahn als 'rückwärts' markieren?",
                            "Streckenabschnitt als rückwärts markieren",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        arc.Reverse.IsBackwardsPreferred = true;
                        // Both flags change together, so afterwards only the opposite arc is
                        // marked.
                        arc.IsBackwardsPreferred = false;
                        OnMessage("Die Gegenfahrbahn wird jetzt rückwärts gefahren");
                        return;
                    }
                }
                else
                {
                    OnError("Dieser Streckenabschnitt ist bereits als 'rückwärts' markiert!");
                    return;
                }
            }
            else
            {
                arc.IsBackwardsPreferred = true;

                if (arc.Reverse != null)
                {
                    // The opposite arc loses the flag so that only one direction stays marked.
                    arc.Reverse.IsBackwardsPreferred = false;
                }

                OnMessage("Streckenabschnitt wurde als 'rückwärts' markiert");
            }
        }

        /// <summary>
        /// 'rückwärts' Markierung entfernen
        /// </summary>
        /// <param name="arc">Streckenabschnitt</param>
        private void SetNotBackwardsPreferred(Arc arc)
        {
            if (arc.IsBackwardsPreferred)
            {
                arc.IsBackwardsPreferred = false;
                OnMessage("Streckenabschnitt ist nicht mehr 'rückwärts' markiert");
                return;
            }

            // An unflagged arc whose opposite arc carries the flag is taken as a request to clear
            // the opposite arc; if neither is flagged, nothing happens and no message appears.
            if (arc.Reverse != null && arc.Reverse.IsBackwardsPreferred)
            {
                arc.Reverse.IsBackwardsPreferred = false;
                OnMessage("Gegenfahrbahn ist nicht mehr 'rückwärts' markiert");
            }
        }

    }
}
