/*
 * Pairs a collection result with the simulated point it came from. The point is fixed at
 * construction; the point type is set separately and supplies the category used in the
 * Privat/Gewerbe split.
 */
using zalnetec.awm.Waste.CollectionPoints;

namespace zalnetec.awm.Simulations.CollectionPoints
{
    public class CollectionPointCollectionResult : CollectionResult
    {
        public CollectionPointCollectionResult(SimulationCollectionPoint point)
        {
            this.CollectionPoint = point;
        }

        public SimulationCollectionPoint CollectionPoint { get; private set; }

        public CollectionPointType CollectionPointType { get; set; }
    }
}
