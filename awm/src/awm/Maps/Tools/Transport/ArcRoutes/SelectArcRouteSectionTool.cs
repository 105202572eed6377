/*
 * Map tool that picks an arc route section by clicking near it. When several candidate sections
 * share the clicked arc, it raises FoundMultipleSections so the caller can choose, instead of
 * selecting one.
 */
using zalnetec.awm.Transport.ArcRoutes;
using Zalnetec.Library.Controllers;
using System.Collections.Generic;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Tools.Transport.ArcRoutes
{
    public class SelectArcRouteSectionTool : SelectLineObjectTool<ArcRouteSection>
    {
        public SelectArcRouteSectionTool(IList<ArcRouteSection> candidates) : base(candidates, "Routenabschnitt auswählen")
        {
            StartupHint = "Wählen Sie mit einem Klick auf der Karte den gewünschten Routenabschnitt";
        }

        public event DataEventHandler<IEnumerable<ArcRouteSection>> FoundMultipleSections;
        protected void RaiseFoundMultipleSections(IEnumerable<ArcRouteSection> sections)
        {
            if (FoundMultipleSections != null)
            {
                FoundMultipleSections(this, sections);
            }
        }

        protected override void Select(LatLon c)
        {
            // The nearest candidate decides which arc was hit; the search then widens to every
            // candidate on that arc.
            ArcRouteSection candidate = GetNearestLine(c);
            if (candidate != null)
            {
                List<ArcRouteSection> toSelect = new List<ArcRouteSection>();
                foreach (var obj in Candidates)
                {
                    // Arcs are compared by reference, so sections on the same arc object are
                    // grouped; the nearest candidate itself is always among them.
                    if (obj.Arc == candidate.Arc)
                    {
                        toSelect.Add(obj);
                    }
                }
                // With exactly one match the nearest candidate is selected; with two or more, only
                // the event is raised and nothing is selected.
                if (toSelect.Count > 1)
                    RaiseFoundMultipleSections(toSelect);
                else
                    OnSelected(candidate);
            }
        }
    }
}
