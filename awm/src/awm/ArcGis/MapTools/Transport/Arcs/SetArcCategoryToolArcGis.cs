/*
 * Sets or clears a category string on a single road arc and, optionally, on its opposite-direction
 * arc. Every click first selects the arc under the pointer; the exact modifier combination then
 * decides the action. Shift sets the category given to the constructor, Ctrl+Shift also sets it on
 * the reverse arc, Alt clears it, and Alt+Ctrl clears both. The selection is reported at the end
 * of every click. Setting and clearing both need the "RoadNetworks.Change" permission.
 */
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport.RoadNetworks;
using System.Linq;
using System.Windows.Input;

namespace zalnetec.awm.ArcGis.MapTools.Transport.Arcs
{
    /// <summary>
    /// Tool zum Setzen der Kategorie zu einem Abschnitt
    /// </summary>
	public class SetArcCategoryToolArcGis : LineObjectToolArcGis<Arc>
    {
        /// <summary>
        /// The category that Shift clicks write; it stays fixed for the life of the tool.
        /// </summary>
        private readonly string category;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="renderingService">RenderingSevice</param>
        /// <param name="clickRadius">Radius für das Erkennen einer Kante in Metern</param>
        /// <param name="category">Kategorie-Name</param>
        public SetArcCategoryToolArcGis(EsriRenderingService renderingService, int clickRadius, string category) :
            base("Streckenabschnitt-Kategorie setzen", renderingService, clickRadius)
        {
            HasSelectUac = true;
            HasCreateUac = Impl.Instance.IsUacAllowed("RoadNetworks.Change");
            HasDeleteUac = Impl.Instance.IsUacAllowed("RoadNetworks.Change");
            this.category = category;
        }

        /// <summary>
        /// Karte wurde angeklickt
        /// </summary>
        /// <param name="e"><see cref="GeoViewTappedEventArgs"/></param>
        public override void MapClick(GeoViewTappedEventArgs e)
        {
            ShowHint();
            // Selection runs before any modifier check, so Create and Delete act on the arc under
            // this click, and a plain click only selects.
            Select(e.Location);
            // Exact comparison: Ctrl alone or any other combination only selects.
            if (e.Modifiers == ModifierKeys.Shift && IsCreateEnabled)
            {
                Create(false);
            }
            else if (e.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && IsCreateEnabled)
            {
                Create(true);
            }
            else if (e.Modifiers == ModifierKeys.Alt && IsDeleteEnabled)
            {
                Delete(false);
            }
            else if (e.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control) && IsDeleteEnabled)
            {
                Delete(true);
            }
            // Raised after every click, including one where setting or clearing failed with an
            // error.
            OnSelected(SelectedObjects);
        }

        /// <summary>
        /// Kategorie hinzufügen
        /// </summary>
        /// <param name="bothSides">soll die Gegenseite auch kategorisiert werden</param>
        private void Create(bool bothSides)
        {
            if (!HasCreateUac)
            {
                OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Setzen'.");
                return;
            }
            DoSetCategory(category, bothSides);
        }

        /// <summary>
        /// Kategorie entfernen
        /// </summary>
        /// <param name="bothSides">soll die Gegenseite auch kategorisiert werden</param>
        private void Delete(bool bothSides)
        {
            if (!HasDeleteUac)
            {
                OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Entfernen'.");
                return;
            }
            // Removing a category means writing an empty string, which also makes the message
            // below say "entfernt".
            DoSetCategory(string.Empty, bothSides);
        }

        /// <summary>
        /// Kategorie als Attribut setzen
        /// </summary>
        /// <param name="categoryToSet">Name der zu setzenden Kategorie</param>
        /// <param name="bothSides">soll die Gegenseite auch kategorisiert werden</param>
        private void DoSetCategory(string categoryToSet, bool bothSides)
        {
            // Setting needs exactly one selected arc; none or several abort with an error and
            // change nothing.
            if (SelectedObjects.Count != 1)
            {
                OnError("Wählen Sie zuerst einen Abschnitt zum Zerteilen aus!");
                return;
            }
            var arc = SelectedObjects.First();
            arc.Category = categoryToSet;
            // The reverse arc is changed only when the Ctrl variant was used and the arc has a
            // reverse.
            if (bothSides)
            {
                if (arc.Reverse != null)
                {
                    arc.Reverse.Category = categoryToSet;
                }
            }
            // Builds the confirmation from the arc's street name, adds the opposite-side phrase
            // when bothSides is set, and chooses "hinzugefügt" or "entfernt" by whether the
            // category written is empty.
            OnMessage("Kategorie für " + arc.Address.Street + (bothSides ? " inkl. Gegenfahrbahn" : "") + " wurde " + (!string.IsNullOrEmpty(categoryToSet) ? "hinzugefügt" : "entfernt"));
        }

        /// <summary>
        /// Gibt einen Hinweis für den User zurück
        /// </summary>
        /// <returns>Hint</returns>
        protected override string GetHint()
        {
            if (!string.IsNullOrEmpty(startupHint)) return startupHint;

            // Builds the sentence piece by piece: the first enabled action starts it with "Mit",
            // and each later one adds " und mit".
            string hint = string.Empty;

            if (IsSelectEnabled)
            {
                hint += hint == string.Empty ? "Mit" : " und mit";
                hint += " Klick selektieren";
            }
            if (IsCreateEnabled)
            {
                hint += hint == string.Empty ? "Mit" : " und mit";
                hint += " Shift + Klick kategorisieren";
            }
            if (IsDeleteEnabled)
            {
                hint += hint == string.Empty ? "Mit" : " und mit";
                hint += " Alt + Klick löschen";
            }

            // The Ctrl note applies to both setting and removing, so it is appended when either is
            // enabled.
            if (IsCreateEnabled || IsDeleteEnabled)
            {
                hint += hint == string.Empty ? "" : " und ";
                hint += "Strg zusätzlich für die Gegenfahrbahn";
            }

            if (!string.IsNullOrEmpty(hint))
            {
                int i;
                // Keeps only the last "und" and turns every earlier " und" into a comma. For
                // example, with everything enabled, "Mit Klick selektieren und mit Shift + Klick
                // kategorisieren und mit Alt + Klick löschen und Strg …" becomes "Mit Klick
                // selektieren, mit Shift + Klick kategorisieren, mit Alt + Klick löschen und Strg
                // …". A single action has no "und" and is left as it is.
                if ((i = hint.LastIndexOf("und", System.StringComparison.Ordinal)) >= 0)
                {
                    hint = hint.Substring(0, i).Replace(" und", ",") + hint.Substring(i);
                }
            }

            return hint;
        }
    }
}
