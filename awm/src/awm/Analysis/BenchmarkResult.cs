namespace zalnetec.awm.Analysis
{
    /// <summary>
    ///     Die Ergebnisklasse für die Durchführung eines <see cref="VehicleBenchmarkAnalysisUseCase"/>.
    /// </summary>
    public class BenchmarkResult
    {
    }
}
