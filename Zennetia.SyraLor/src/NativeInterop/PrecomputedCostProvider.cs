using System;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
    /// <summary>
    /// Serves costs from full cost and time matrices computed once, without traffic, at
    /// construction; the departure time and cost-function arguments are ignored.
    /// </summary>
    internal class PrecomputedCostProvider : ITimeCostCalculator
    {
        private double[][] costMatrix;
        private double[][] timeMatrix;

        internal PrecomputedCostProvider(LocalRoute route)
        {
            route.CalculateCostAndTimeMatrixWithoutTraffic(out costMatrix, out timeMatrix);
        }

        double ITimeCostCalculator.CalculateCost(DateTime atTime, int fromIndex, int toIndex, MatchMode mode, SortOrder varyingCostFunction)
        {
            if (mode == MatchMode.Time)
            {
                return costMatrix[fromIndex][toIndex];
            }
            return timeMatrix[fromIndex][toIndex];
        }

        /// <summary>
        /// Nothing to release, since no threads or handles are owned.
        /// </summary>
        void ITimeCostCalculator.Finish()
        {

        }
    }
}
