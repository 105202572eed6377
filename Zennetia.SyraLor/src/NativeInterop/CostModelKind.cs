/*
 * Nineteen route cost models numbered 0 through 18 with no gaps; Default is 0, so a
 * zero-initialized value selects it, and Experimental is 18.
 */
namespace NativeInterop
{
    internal enum CostModelKind
    {
        Default = 0,
        Fastest = 1,
        Shortest = 2,
        Economic = 3,
        Scenic = 4,
        Balanced = 5,
        AvoidTolls = 6,
        AvoidHighways = 7,
        AvoidFerries = 8,
        AvoidUnpaved = 9,
        AvoidSteep = 10,
        PreferMain = 11,
        PreferLocal = 12,
        Truck = 13,
        Bicycle = 14,
        Pedestrian = 15,
        Emergency = 16,
        Custom = 17,
        Experimental = 18,
    }
}
