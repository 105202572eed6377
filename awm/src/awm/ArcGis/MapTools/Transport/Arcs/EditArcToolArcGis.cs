using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using ModifierKeys = System.Windows.Input.ModifierKeys;

namespace zalnetec.awm.ArcGis.MapTools.Transport.Arcs
{
    /// <summary>
    /// Streckenabschnitte suchen, zerteilen oder löschen: a click selects, Shift+click splits the
    /// selected arc at the nearest intersection, Alt+click deletes the nearest arc and
    /// Ctrl+Alt+click deletes its reverse too.
    /// </summary>
    public class EditArcToolArcGis : LineObjectToolArcGis<Arc>
    {
        /// <summary>
        /// <see cref="RoadNetwork"/>
        /// </summary>
        public RoadNetwork RoadNetwork { get; set; }

        public bool IsSplitEnabled { get; set; }

        public bool HasSplitUac { get; set; }

        public EditArcToolArcGis(EsriRenderingService renderingService, int clickRadius)
            : base("Streckenabschnitte suchen, zerteilen oder löschen", renderingService, clickRadius)
        {
            HasSelectUac = true;
            HasSplitUac = HasDeleteUac = Impl.Instance.IsUacAllowed("RoadNetworks.Change");
        }

        public override void MapClick(GeoViewTappedEventArgs e)
        {
            ShowHint();

            if (e.Modifiers == ModifierKeys.None && IsSelectEnabled)
            {
                Select(e.Location);
            }
            else if (e.Modifiers == ModifierKeys.Shift && IsSplitEnabled)
            {
                Split(e.Location);
            }
            else if (e.Modifiers == ModifierKeys.Alt && IsDeleteEnabled)
            {
                Delete(e.Location, false);
            }
            else if (e.Modifiers == (ModifierKeys.Control | ModifierKeys.Alt) && IsDeleteEnabled)
            {
                Delete(e.Location, true);
            }
        }

        private void Delete(MapPoint p, bool bothSides)
        {
            if (!HasDeleteUac)
            {
                OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Löschen'.");
                return;
            }

            var arc = p.GetNearestLine(Candidates, ClickRadius).Element;
            if (arc == null)
            {
                OnError($"Es wurde kein Abschnitt im Umkreis von {ClickRadius} Metern gefunden!");
                return;
            }

            // The reverse is read before the removal, because removing the arc may change its
            // links. It is only removed when removing the arc itself succeeded.
            var reverseArc = arc.Reverse;
            var helper = new ArcToolHelper();
            if (helper.RemoveArcFromGraph(Impl.Instance.Resources, RoadNetwork, arc, true))
            {
                OnMessage("Streckenabschnitt wurde gelöscht");
                if (bothSides && reverseArc != null)
                {
                    helper.RemoveArcFromGraph(Impl.Instance.Resources, RoadNetwork, reverseArc, true);
                    OnMessage("Streckenabschnitt wurde in beiden Richtungen gelöscht");
                }
            }

            SelectedObjects = null;
        }

        private void Split(MapPoint p)
        {
            if (!HasSplitUac)
            {
                OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Teilen'.");
                return;
            }

            var selected = SelectedObjects.FirstOrDefault();
            if (selected == null)
            {
                OnError("Wählen Sie zuerst mit einem Klick den zu teilenden Streckenabschnitt aus!");
                return;
            }

            var c = new PointObject(p).Position;
            // Splitting searches with its own configured radius rather than the click radius.
            double searchRadius = PrisatraLibraryConfiguration.Instance.RoadNetworks.SplitIntersectionSearchRadius;
            var resources = Impl.Instance.Resources;

            var intersection = Data.KDTreeController.Instance.GetNearestNeighbour<Intersection>(c, searchRadius, resources.GetAll<Intersection>());
            if (intersection == null)
            {
                if (MessageBox.Show(
                        $"Es wurde keine Kreuzung im Umkreis von {searchRadius} Metern gefunden.\r\nWollen Sie eine neue Kreuzung an der ausgewählten Koordinate erstellen?",
                        "Kreuzung",
                        MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    intersection = new IntersectionController(resources).AddIntersection(c, searchRadius, true, false);
                }
            }

            if (intersection == null)
                return;

            // An intersection at the arc's own begin or end would create a zero-length part.
            if (intersection.Equals(selected.Begin))
            {
                OnError("Die ausgewählte Kreuzung entspricht dem Beginn des ausgewählten Streckenabschnitts. Eine Teilung ist nicht möglich!");
                return;
            }
            if (intersection.Equals(selected.End))
            {
                OnError("Die ausgewählte Kreuzung entspricht dem Ende des ausgewählten Streckenabschnitts. Eine Teilung ist nicht möglich!");
                return;
            }

            new ArcSplitHelper().Split(resources, RoadNetwork, selected, intersection, searchRadius, PrisatraLibraryConfiguration.Instance.RoadNetworks.RoadSize);

            // The selected arc has been replaced by its parts.
            SelectedObjects = null;
            OnMessage("Der Streckenabschnitt wurde erfolgreich geteilt.");
        }

        protected override string GetHint()
        {
            if (!string.IsNullOrEmpty(startupHint)) return startupHint;

            var parts = new List<string>();
            if (IsSelectEnabled) parts.Add("mit einem Klick Streckenabschnitte auswählen");
            if (IsSplitEnabled) parts.Add("mit Shift + Klick zerteilen");
            if (IsDeleteEnabled) parts.Add("mit Alt + Klick löschen, mit Strg + Alt + Klick Gegenfahrbahn mit löschen");

            var hint = string.Join(", ", parts);
            return hint.Length > 0 ? char.ToUpper(hint[0]) + hint.Substring(1) : hint;
        }
    }
}
