using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Analysis.Benchmarks
{
    /// <summary>
    /// Allgemeine Unterscheidung in verschiedenen Benchmarks
    /// </summary>
    public enum BenchmarkType
    {
        /// <summary>
        /// Benchmark für die ermittelten Distanzen und Fahrzeiten für Fahrzeuge
        /// </summary>
        DistancesAndDurations,
        /// <summary>
        /// Benchmark für die Gesamtperformance ( zukünftig)
        /// </summary>
        TotalPerformance
    }
}
