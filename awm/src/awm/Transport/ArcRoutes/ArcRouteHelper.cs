/*
 * Stateless helpers over an ArcRoute. One group finds the first gap, where a section's End
 * intersection is not the next section's Begin. The other reduces duplicate demand flags so that
 * each arc keeps demand on only one traversal.
 */
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Transport.ArcRoutes
{
    /// <summary>
    /// Hilfsmethoden für Routen aus Streckenabschnitten
    /// </summary>
    public class ArcRouteHelper
    {
        /// <summary>
        /// Any result other than -1 from GetNextUnconnectedSection lies below Count-1, so this is
        /// true exactly when the route has no gap.
        /// </summary>
        public bool IsFullyConnected(ArcRoute route)
        {
            int index = GetNextUnconnectedSection(route);
            if (index >= 0 && index < route.Sections.Count - 1)
            {
                return false;
            }
                
            return true;
        }

        /// <summary>
        /// Returns the index of the section just before the first gap at or after
        /// startSectionIndex, or -1. A route with fewer than two sections always returns -1.
        /// </summary>
        public int GetNextUnconnectedSection(ArcRoute route, int startSectionIndex = 0)
        {
            for (int i = startSectionIndex; i < route.Sections.Count - 1; i++)
            {
                if (route.Sections[i].Arc.End != route.Sections[i+1].Arc.Begin)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Diese Methode setzt nur die Kanten auf Sammlung false die von der Strecke,
        /// genau auf Straßenebene (3 Ebene), befahren wird.
        /// </summary>
        public void SetDemandOnFirstUsage(ArcRoute route)
        {
            // Works through the demand sections in route order. For each one it keeps demand only
            // on the first matching traversal: for BothSides arcs, the first forward section on
            // the arc or its reverse; otherwise the first section on the same arc. Matched
            // sections leave the work list, so each group is handled once.
            List<ArcRouteSection> arcRouteSections = route.Sections.Where(x => x.Demand).ToList();
            
            while (arcRouteSections.Count > 0)
            {
                ArcRouteSection ars = arcRouteSections.First();
                List<ArcRouteSection> arcSections = new List<ArcRouteSection>();

                if(ars.Arc.Type == ArcType.BothSides)
                {
                    arcSections = route.Sections.Where(x => (x.Arc == ars.Arc || x.Arc.Reverse == ars.Arc) && !x.IsBackwards).ToList();
                }
                else
                {
                    arcSections = route.Sections.Where(x => (x.Arc == ars.Arc)).ToList();
                }
                

                if (arcSections.Count > 0)
                {
                    // A backward section on a BothSides arc is not among the candidates, so it
                    // ends up without demand.
                    ars.Demand = false;

                    arcSections.ForEach(rs => rs.Demand = false);
                    arcSections.First().Demand = true;

                    arcRouteSections.RemoveRange(arcSections);
                }
                arcRouteSections.Remove(ars);
            }
        }

        
    }
}
