/*
 * Computes a double cost for a time and an index pair, and has a separate Finish call.
 */
using System;

namespace NativeInterop
{
    internal interface ITimeCostCalculator
    {
        double CalculateCost(DateTime time, int fromIndex, int toIndex, MatchMode mode, SortOrder order);
        void Finish();
    }
}
