/*
 * Reports each arc that has a category when its reverse arc has a different category or none, with
 * a German description naming both values.
 */
using zalnetec.awm.Transport.RoadNetworks.Validation.Problems;
using Zalnetec.Library.Controllers;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Transport.RoadNetworks.Validation
{
    /// <summary>
    /// Checks that arcs and their reverse arcs have the same category.
    /// </summary>
    public class ArcCategoryValidator : AbstractRoadNetworkValidator<ArcCategoryProblem>
    {

        /// <summary>
        /// This check always passes true for disabled arcs, and it has no parameter to change that.
        /// </summary>
        public ArcCategoryValidator(RoadNetwork network) : base(network, true, "Kategorievalidierung", "Alle Kategorien sind in Ordnung")
        {
        }

        protected override IEnumerable<ArcCategoryProblem> Implementation()
        {
            List<ArcCategoryProblem> problems = new List<ArcCategoryProblem>();
            // Arcs without a category are never the starting side, so a mismatch between an empty
            // and a set category is reported only from the side that has one. Arcs without a
            // reverse are never reported.
            foreach (var arc in Network.Where(a => !string.IsNullOrEmpty(a.Category)))
            {
                var reverse = arc.Reverse;
                // When both arcs have different categories and each names the other as Reverse,
                // the mismatch is reported once from each side.
                if(reverse != null && arc.Category != reverse.Category)
                {
                    string description = $"Der Streckenabschnitt hat die Kategorie '{arc.Category}'";
                    if (string.IsNullOrEmpty(reverse.Category))
                    {
                        description += $", die Gegenfahrbahn hat aber keine Kategorie";
                    }
                    else
                    {
                        description += $", die Gegenfahrbahn hat aber die Kategorie '{reverse.Category}'";
                    }
                    problems.Add(new ArcCategoryProblem()
                    {
                        Arc = arc,
                        Description = description,
                    });
                }
            }
            return problems;
        }
    }
}
