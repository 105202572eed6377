/*
 * Holds the collection type and costs that routing reads from each graph edge, with an optional
 * link to the road-network arc the edge came from.
 */
using zalnetec.awm.Transport.RoadNetworks;

namespace zalnetec.awm.Algorithms.ClusterOptimization.Structures
{
    public class ClusterOptimizationArcAttributes
    {
        public ClusterOptimizationArcAttributes(CollectionType collectionType, double collectionCosts, double deadheadingCosts, Arc originalArc = null)
        {
            this.CollectionType = collectionType;
            this.CollectionCosts = collectionCosts;
            // Deadheading costs are stored at a tenth of the given value, e.g. 250 becomes 25;
            // PositiveInfinity is kept unscaled so that it still equals that constant.
            if (deadheadingCosts != ClusterOptimizationConstants.PositiveInfinity)
            {
                this.DeadheadingCosts = deadheadingCosts / 10d;
            }
            else
            {
                this.DeadheadingCosts = deadheadingCosts;
            }
            this.OriginalArc = originalArc;
        }

        /// <summary>
        /// Cost that keeps gadget edges together (negated) or artificial moves out of a tour.
        /// </summary>
        public const double BigMCosts = ClusterOptimizationConstants.M;

        public Arc OriginalArc { get; set; }

        public CollectionType CollectionType { get; set; }

        public double CollectionCosts { get; set; }

        public double DeadheadingCosts { get; set; }
    }
}
