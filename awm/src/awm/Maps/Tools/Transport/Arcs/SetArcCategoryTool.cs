/*
 * Assigns a fixed category string to arcs by keyed click. Every keyed click first runs Select on
 * the coordinate. Shift then writes the tool's category to the selected arc, and Alt writes an
 * empty string to clear it. Ctrl extends either change to the opposite arc.
 */
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport.RoadNetworks;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Transport.Arcs
{
    /// <summary>
    /// Streckenabschnitte kategorisieren
    /// </summary>
    public class SetArcCategoryTool : SelectLineObjectTool<Arc>
    {
        /// <summary>
        /// Kategorie, die gesetzt werden soll
        /// </summary>
        private string category;

        /// <summary>
        /// Konstruktor 
        /// </summary>
        public SetArcCategoryTool(IList<Arc> candidates, string category) : base(candidates, "Kategorien setzen")
        {
            this.category = category;
            StartupHint = "Mit Shift+Klick den Streckenabschnitt kategorisieren, Alt+Klick zum löschen, zusätzlich Strg für die Gegenfahrbahn";
        }

        /// <summary>
        /// Linksklick mit gedrückter Taste
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        /// <param name="k"></param>
        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            // Selection happens before the key check, so even a click with neither Shift nor Alt
            // changes SelectedObject.
            Select(c);
            if (IsKeyPressed(k, Keys.Shift))
            {
                this.DoSetCategory(SelectedObject, this.category, IsKeyPressed(k, Keys.Control));
                if (SelectedObject != null)
                {
                    // The message names the street from the arc's address.
                    OnMessage("{0} wurde kategorisiert", SelectedObject.Address.Street);
                }
            }
            else if (IsKeyPressed(k, Keys.Alt))
            {
                this.DoSetCategory(SelectedObject, string.Empty, IsKeyPressed(k, Keys.Control));
                OnMessage("Kategorie wurde entfernt");
            }
        }

        private void DoSetCategory(Arc selectedArc, string category, bool reverse)
        {
            // With nothing selected nothing is changed, although the Alt branch still reports the
            // removal.
            if (SelectedObject != null)
            {
                SelectedObject.Category = category;
                if (reverse && SelectedObject.Reverse != null)
                {
                    SelectedObject.Reverse.Category = category;
                }
            }
        }
    }
}
