using System;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
    /// <summary>
    /// Serves costs from full time and distance matrices computed once, without traffic, at
    /// construction; the departure time and cost-function arguments are ignored.
    /// </summary>
    internal class PrecomputedCostProvider : ITimeCostCalculator
    {
        private double[][] timeMatrix;
        private double[][] distanceMatrix;

        internal PrecomputedCostProvider(LocalRoute route)
        {
            route.CalculateCostAndTimeMatrixWithoutTraffic(out timeMatrix, out distanceMatrix);
        }

        double ITimeCostCalculator.CalculateCost(DateTime atTime, int fromIndex, int toIndex, MatchMode mode, SortOrder varyingCostFunction)
        {
            if (mode == MatchMode.Time)
            {
                return timeMatrix[fromIndex][toIndex];
            }
            return distanceMatrix[fromIndex][toIndex];
        }

        /// <summary>
        /// Nothing to release, since no threads or handles are owned.
        /// </summary>
        void ITimeCostCalculator.Finish()
        {

        }
    }
}
