/*
 * Provides a map tool that picks a road-network arc near a click and wraps it in a new
 * ArcRouteSection. The section is only raised through SectionCreated and is not inserted into any
 * route here. The click's modifier keys decide whether only arcs adjacent to SelectedSection are
 * eligible and whether the section carries demand. When inserting after the selected section, a
 * candidate is adjacent if it begins where the selected arc ends. When inserting before, it must
 * end where the selected arc begins.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using zalnetec.awm;
using zalnetec.awm.ArcGis;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.RoadNetworks;

namespace zalnetec.awm.ArcGis.MapTools.Transport.ArcRoutes
{
    public class InsertArcRouteSectionToolArcGis : LineObjectToolArcGis<Arc>
    {
        public ArcRouteSection SelectedSection { get; set; }
        /// <summary>
        /// True ties candidates to the end of SelectedSection's arc, false to its beginning.
        /// </summary>
        private readonly bool doInsertAfterSelected;

        public event Zalnetec.Library.Controllers.DataEventHandler<ArcRouteSection> SectionCreated;

        public InsertArcRouteSectionToolArcGis(EsriRenderingService renderingService, int clickRadius, bool doInsertAfterSelected = true)
            : base("Routenabschnitt einfügen", renderingService, clickRadius)
        {
            HasChangeUac = Impl.Instance.IsUacAllowed("ArcRoutes.Change");

            IsChangeEnabled = true;
            this.doInsertAfterSelected = doInsertAfterSelected;
        }

        public override void MapClick(GeoViewTappedEventArgs e)
        {
            ShowHint();
            // Without Control only adjacent arcs are eligible, and with Shift the section is
            // marked as demand. Any other key combination only shows the hint.
            if (e.Modifiers == System.Windows.Input.ModifierKeys.None && IsChangeEnabled)
                Change(e.Location, true, false);
            else if (e.Modifiers == System.Windows.Input.ModifierKeys.Shift && IsChangeEnabled)
                Change(e.Location, true, true);
            else if (e.Modifiers == System.Windows.Input.ModifierKeys.Control && IsChangeEnabled)
                Change(e.Location, false, false);
            else if (e.Modifiers == (System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift) && IsChangeEnabled)
                Change(e.Location, false, true);
        }

        #region Event invokers
        protected void OnSectionCreated(ArcRouteSection item)
        {
            SectionCreated?.Invoke(this, item);
        }
        #endregion

        #region Change

        protected void Change(MapPoint p, bool filterCandidates, bool demand)
        {
            if (!HasChangeUac)
            {
                OnError("Sie verfügen nicht über ausreichende Berechtigungen zum Ausführen der Aktion 'Ändern'.");
                return;
            }
            ChangeImplementation(p, filterCandidates, demand);
        }

        private void ChangeImplementation(MapPoint p, bool filterCandidates, bool demand)
        {
            CreateSection(p, filterCandidates, demand);
        }

        private void CreateSection(MapPoint p, bool filterCandidates, bool demand)
        {
            var candidates = Candidates;
            // If filtering is requested but no section is selected, every candidate stays
            // eligible.
            if (filterCandidates && SelectedSection != null)
            {
                var neighbours = p.GetNeighbourhoodLines(Candidates, ClickRadius);
                if (!neighbours.Any())
                {
                    OnError("Es wurde kein Streckenabschnitt im Umkreis von {0} Metern gefunden!", ClickRadius);
                    return;
                }

                candidates = new List<Arc>();
                foreach (var candidate in neighbours)
                {
                    var line = candidate.Item1;
                    var candidateIntersection = doInsertAfterSelected ? line.Begin : line.End;
                    var selectedIntersection = doInsertAfterSelected ? SelectedSection.Arc.End : SelectedSection.Arc.Begin;
                    // When no nearby arc is adjacent, the filtered list stays empty and the
                    // nearest-line search below has nothing to choose from.
                    if (candidateIntersection == selectedIntersection)
                        candidates.Add(line);
                }
            }

            var lineCandidate = p.GetNearestLine(candidates, ClickRadius).Item1;
            if (lineCandidate == null)
            {
                OnError("Es wurde kein Streckenabschnitt im Umkreis von {0} Metern gefunden!", ClickRadius);
                return;
            }

            // Demand true adds the arc as a collection section and false as a pure connection,
            // matching the hint text.
            var newSection = new ArcRouteSection()
            {
                Arc = lineCandidate,
                Demand = demand
            };
            OnSectionCreated(newSection);
        }
        #endregion

        #region Interface methods

        protected override string GetHint()
        {
            return "Mit Klick angrenzenden und mit Strg + Klick beliebigen Abschnitt als Verbindung hinzufügen bzw. mit Shift + Klick angrenzenden und mit Strg + Shift + Klick beliebigen Abschnitt als Sammlung hinzufügen";
        }

        #endregion
    }
}
