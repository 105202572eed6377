/*
 * Defines TollCosts, a pair of toll cost and tolled distance, and an abstract TollCalculator whose
 * Calculate takes an arc route and a vehicle and returns a new TollCosts after walking the route's
 * sections.
 */
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Vehicles;

namespace zalnetec.awm.Planning.Clustering.Analysis.Toll
{
    public class TollCosts
    {
        /// <summary>
        /// Mautkosten
        /// </summary>
        public double Costs { get; set; }

        /// <summary>
        /// Länge der mautpflichtigen Strecke
        /// </summary>
        public double Distance { get; set; }
    }


    public abstract class TollCalculator
    {
        public TollCosts Calculate(ArcRoute route, Vehicle vehicle)
        {
            var costs = new TollCosts();

            foreach (var section in route.Sections)
            { 
            }

            return costs;
        }
    }
}
