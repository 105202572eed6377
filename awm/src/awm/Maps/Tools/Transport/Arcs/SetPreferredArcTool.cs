/*
 * Marks or unmarks arcs as preferred through the IsPreferred flag, picking the candidate nearest
 * to a Shift+click (set) or Alt+click (clear) within ClickRadius. Setting clears the flag on the
 * opposite arc. An arc that is already preferred can hand the flag to its opposite arc after a
 * confirmation, so the set paths leave at most one direction preferred. Clearing acts on the arc
 * itself first and otherwise on its opposite arc.
 */
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.RoadNetworks;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Transport.Arcs
{
    /// <summary>
    /// Bevorzugte Streckenabschnitte setzen
    /// </summary>
    public class SetPreferredArcTool : SelectLineObjectTool<Arc>
    {
        /// <summary>
        /// Konstruktor 
        /// </summary>
        public SetPreferredArcTool(RoadNetwork network, double searchRadius)
        : base(network, "Streckenabschnitte bevorzugen")
        {
            StartupHint = "Mit Shift+Klick Streckenabschnitt bevorzugen, mit Alt+Klick Bevorzugung löschen";
            // The cast drops the fraction, e.g. 25.9 becomes 25.
            ClickRadius = (int)searchRadius;
        }

        /// <summary>
        /// Linksklick
        /// </summary>
        /// <param name="p">Bildschirmkoordinaten</param>
        /// <param name="c">Koordinate</param>
        public override void LeftMouseClick(System.Drawing.Point p, LatLon c)
        {
            // A plain click only repeats the hint as an error.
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
            // Shift wins over Alt when both are held.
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
                OnError("Verwenden Sie bitte Shift zum Setzen oder Alt zum Entfernen der 'Bevorzugt'-Markierung");
                return;
            }

            // Streckenabschnitt mit Markierung suchen
            Arc arc = GisExtensions.GetNearestLine(c, this.Candidates, ClickRadius);

            // A null result means no candidate lay within ClickRadius of the click.
            if (arc != null)
            {
                if (setOn)
                {
                    SetPreferred(arc);
                }
                else
                {
                    SetNotPreferred(arc);
                }
            }
            else
            {
                OnError("Es wurde kein Streckenabschnitt im Umkreis von {0} Metern gefunden!", ClickRadius);
            }            
        }

        /// <summary>
        /// Streckenabschnitt bevorzugt setzen
        /// </summary>
        /// <param name="arc">Streckenabschnitt</param>
        private void SetPreferred(Arc arc)
        {
            // If the user declines the dialog, the flags stay as they are and no message appears.
            if (arc.IsPreferred)
            {
                if (arc.Reverse != null)
                {
                    if (MessageBox.Show(
                            "Dieser Streckenabschnitt ist bereits bevorzugt.\r\nWollen Sie statt dessen die Gegenfahrbahn bevorzugen?",
                            "Streckenabschnitt bevorzugen",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        // Setting the opposite arc and clearing this one together moves the
                        // preference to the other direction.
                        arc.Reverse.IsPreferred = true;
                        arc.IsPreferred = false;
                        OnMessage("Die Gegenfahrbahn wird jetzt bevorzugt");
                        return;
                    }
                }
                else
                {
                    OnError("Dieser Streckenabschnitt ist bereits bevorzugt!");
                    return;
                }
            }
            else
            {
                arc.IsPreferred = true;

                if (arc.Reverse != null)
                {
                    // Clearing the opposite arc keeps the preference on one direction only.
                    arc.Reverse.IsPreferred = false;
                }

                OnMessage("Streckenabschnitt wird bevorzugt");
            }
        }

        /// <summary>
        /// Bevorzugung entfernen
        /// </summary>
        /// <param name="arc">Streckenabschnitt</param>
        private void SetNotPreferred(Arc arc)
        {
            if (arc.IsPreferred)
            {
                arc.IsPreferred = false;
                OnMessage("Streckenabschnitt wird nicht mehr bevorzugt");
                return;
            }

            // When the clicked arc is not preferred but its opposite arc is, the opposite arc is
            // cleared instead; with neither preferred the click has no effect.
            if (arc.Reverse != null && arc.Reverse.IsPreferred)
            {
                arc.Reverse.IsPreferred = false;
                OnMessage("Gegenfahrbahn wird nicht mehr bevorzugt");
            }
        }

    }
}
