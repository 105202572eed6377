/*
 * Lets the user delete or split existing arcs of the road network. KeyLeftMouseClick routes keyed
 * clicks. Alt+click removes the arc nearest the click, and with Ctrl also its opposite arc.
 * Shift+click splits the currently selected arc at an intersection found or created near the
 * click. Both paths clear SelectedObject afterwards, and Render highlights whatever arc is still
 * selected.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Data;
using zalnetec.awm.Gis;
using zalnetec.awm.Syralor;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Transport.Arcs
{
    /// <summary>
    /// Streckenabschnitte löschen/teilen
    /// </summary>
    public class EditArcsTool : SelectLineObjectTool<Arc>
    {
        private readonly ResourceManager resources;
        /// <summary>
        /// zugrunde liegendes Streckennetz
        /// </summary>
        private readonly RoadNetwork network;

        /// <summary>
        /// Renderer für ausgewählte Strecken
        /// </summary>
        private readonly SelectedLineRenderer renderer = new SelectedLineRenderer();

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="resources">Resourcen des Streckennetzes</param>
        /// <param name="network">Streckennetz</param>
        public EditArcsTool(ResourceManager resources, RoadNetwork network)
            : base(network, "Streckenabschnitte suchen, zerteilen oder löschen")
        {
            this.network = network;
            this.resources = resources;
            StartupHint = "Mit einem Klick Streckenabschnitte auswählen, mit Shift + Klick zerteilen, mit Alt + Klick löschen, mit Strg + Alt + Klick Gegenfahrbahn mit löschen";
            RenderSelected = true;
        }

        /// <summary>
        /// Linksklick mit gedrückter Taste
        /// </summary>
        /// <param name="p"></param>
        /// <param name="c"></param>
        /// <param name="k"></param>
        public override void KeyLeftMouseClick(System.Drawing.Point p, LatLon c, Keys k)
        {
            // Alt is checked before Shift, so Alt+Shift deletes instead of splitting.
            if (IsKeyPressed(k, Keys.Alt))
            {
                // Streckenabschnitt löschen
                bool bothSides = IsKeyPressed(k, Keys.Control);
                RemoveArc(c, bothSides);
            }
            else if (IsKeyPressed(k, Keys.Shift))
            {
                // Streckenabschnitt teilen
                if (SelectedObject == null)
                {
                    // Splitting needs an arc chosen beforehand; the click coordinate only marks
                    // where the split happens.
                    OnError("Wählen Sie zuerst mit einem Klick den zu teilenden Streckenabschnitt aus!");
                    return;
                }
                SplitArc(c);
            }
        }

        /// <summary>
        /// Streckenabschnitt löschen
        /// </summary>
        /// <param name="c">Klick-Koordinate</param>
        /// <param name="bothSides">Gegenfahrbahn</param>
        protected void RemoveArc(LatLon c, bool bothSides)
        {
            // Looks at every arc in the network within ClickRadius; with none found RemoveArc
            // receives null and does nothing, yet the selection is still cleared.
            Arc arc = ArcExtensions.GetNearestArc(c, network.ToList(), ClickRadius);

            RemoveArc(arc, bothSides, true);
            SelectedObject = null;
        }

        /// <summary>
        /// Streckenabschnitt löschen
        /// </summary>
        /// <param name="arc">Streckenabschnitt</param>
        /// <param name="bothSides">Gegenfahrbahn</param>
        /// <param name="askForRemoval">Löschen bestätigen</param>
        public void RemoveArc(Arc arc, bool bothSides, bool askForRemoval)
        {
            if (arc != null)
            {
                // The opposite arc is read before the first removal so it is still at hand for the
                // second one.
                Arc reverseArc = arc.Reverse;

                var helper = new ArcToolHelper();
                // The opposite arc is only removed after the first removal reports success, so a
                // declined or failed first removal leaves both arcs in place.
                if (helper.RemoveArcFromGraph(resources, network, arc, askForRemoval))
                {
                    OnMessage("Streckenabschnitt wurde gelöscht");
                    if (bothSides)
                    {
                        if (reverseArc != null)
                        {
                            helper.RemoveArcFromGraph(resources, network, reverseArc, askForRemoval);
                            OnMessage("Streckenabschnitt wurde in beiden Richtungen gelöscht");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Streckenabschnitt aufteilen
        /// </summary>
        /// <param name="c"></param>
        private void SplitArc(LatLon c)
        {
            // Splitting uses its own configured search radius rather than ClickRadius.
            double searchRadius = PrisatraLibraryConfiguration.Instance.RoadNetworks.SplitIntersectionSearchRadius;

            // neue Kreuzung erstellen
            Intersection intersection = Data.KDTreeController.Instance.GetNearestNeighbour<Intersection>(
                                                c,
                                                searchRadius,
                                                resources.GetAll<Intersection>());
            if (intersection == null)
            {
                // Benutzer fragen, ob eine neue Kreuzung erstellt werden soll?
                if (System.Windows.Forms.MessageBox.Show(
                        $"Es wurde keine Kreuzung im Umkreis von {searchRadius} Metern gefunden.\r\nWollen Sie eine neue Kreuzung an der ausgewählten Koordinate erstellen?",
                        "Kreuzung",
                        MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    // Declining the dialog leaves intersection null, and the method ends without a
                    // message.
                    intersection = new IntersectionController(resources).AddIntersection(c, searchRadius, true, false);
                }
            }

            if (intersection != null)
            {
                // An endpoint of the selected arc cannot serve as the split point, so both ends
                // are refused with an error and nothing changes.
                if (intersection.Equals(SelectedObject.Begin))
                {
                    OnError("Die ausgewählte Kreuzung entspricht dem Beginn des ausgewählten Streckenabschnitts. Eine Teilung ist nicht möglich!");
                    return;
                }
                else if (intersection.Equals(SelectedObject.End))
                {
                    OnError("Die ausgewählte Kreuzung entspricht dem Ende des ausgewählten Streckenabschnitts. Eine Teilung ist nicht möglich!");
                    return;
                }

                // The helper receives the split search radius and the full configured road size;
                // the selection is cleared once the split returns.
                new ArcSplitHelper().Split(resources, network, SelectedObject, intersection, searchRadius, Configuration.PrisatraLibraryConfiguration.Instance.RoadNetworks.RoadSize);

                SelectedObject = null;
                OnMessage("Der Streckenabschnitt wurde erfolgreich geteilt.");
            }
        }

        /// <summary>
        /// Entsprechenden Change zeichnen
        /// </summary>
        /// <param name="graphics">Zeichenbereich</param>
        /// <param name="rc"></param>
        public override void Render(Graphics graphics, RenderContext rc)
        {
            // Only a selected arc is highlighted, using the renderer's own pen settings.
            if (SelectedObject != null)
            {
                renderer.Render(graphics, rc, SelectedObject);
            }
        }
    }
}
