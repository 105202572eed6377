using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Analysis.Benchmarks
{
    /// <summary>
    /// Beschreibung des Zustands, in dem sich ein Benchmark befindet.
    /// </summary>
    public enum BenchmarkState
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// Successful
        /// </summary>
        Successful,
        /// <summary>
        /// Failed
        /// </summary>
        Failed,
        /// <summary>
        /// Warning
        /// </summary>
        Warning
    }
}
