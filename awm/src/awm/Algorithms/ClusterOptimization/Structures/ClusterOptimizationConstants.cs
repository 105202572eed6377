/*
 * Integer sentinels shared for very large and negative costs; the private constructor keeps the
 * class from being instantiated.
 */
namespace zalnetec.awm.Algorithms.ClusterOptimization.Structures
{
    public class ClusterOptimizationConstants
    {
        public const int PositiveInfinity = 1000000000;
        public const int M = 1000000;
        public const int NegativeInfinity = -1000000;

        private ClusterOptimizationConstants()
        { }
    }
}
