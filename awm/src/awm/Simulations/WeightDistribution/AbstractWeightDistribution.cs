/*
 * Base for spreading a total weight over collection points. CalculateWeightPerUnit stores the
 * subclass formula's result in WeightPerUnit, which stays 0 until that call. Subclasses answer
 * GetWeight for each point.
 */
using System.Collections.Generic;

using zalnetec.awm.Waste.CollectionPoints;

namespace zalnetec.awm.Simulations.WeightDistribution
{
    public abstract class AbstractWeightDistribution
    {
        protected abstract double CalculateWeightPerUnitImpl(double totalWeight, IEnumerable<CollectionPoint> collectionPoints);

        public abstract double GetWeight(CollectionPoint point);

        public double WeightPerUnit { get; protected set; }

        public void CalculateWeightPerUnit(double totalWeight, IEnumerable<CollectionPoint> collectionPoints)
        {
            WeightPerUnit = CalculateWeightPerUnitImpl(totalWeight, collectionPoints);
        }
    }
}
