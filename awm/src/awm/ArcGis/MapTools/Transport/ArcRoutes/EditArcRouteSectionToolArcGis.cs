using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport.ArcRoutes;
using Zalnetec.Library.Controllers;

namespace zalnetec.awm.ArcGis.MapTools.Transport.ArcRoutes
{
    /// <summary>
    /// Selects one section of an arc route by clicking. When several candidates lie on the clicked
    /// arc (an arc driven more than once), FoundMultipleSections hands them to the caller to choose.
    /// </summary>
    public class EditArcRouteSectionToolArcGis : LineObjectToolArcGis<ArcRouteSection>
    {
        public event DataEventHandler<IEnumerable<ArcRouteSection>> FoundMultipleSections;

        public EditArcRouteSectionToolArcGis(string name, EsriRenderingService renderingService, int clickRadius)
            : base(name, renderingService, clickRadius)
        {
            HasSelectUac = true;
            StartupHint = "Wählen Sie mit einem Klick auf der Karte den gewünschten Routenabschnitt";
        }

        protected void OnFoundMultipleSections(IEnumerable<ArcRouteSection> sections)
        {
            FoundMultipleSections?.Invoke(this, sections);
        }

        protected override void SelectImplementation(MapPoint p)
        {
            var candidate = p.GetNearestLine(Candidates, ClickRadius).Element;
            if (candidate == null)
            {
                OnError($"Es wurde kein Abschnitt im Umkreis von {ClickRadius} Metern gefunden!");
                return;
            }

            // Every candidate on the same arc is collected, in candidate order.
            var toSelect = Candidates.Where(section => section.Arc == candidate.Arc).ToList();
            if (toSelect.Count > 1)
                OnFoundMultipleSections(toSelect);
            else
                OnSelected(new List<ArcRouteSection> { candidate });
        }
    }
}
