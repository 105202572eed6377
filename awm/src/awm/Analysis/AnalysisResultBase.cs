using Zalnetec.Library.Data;

namespace zalnetec.awm.Analysis
{
    /// <summary>
    ///     Dies ist die Basisklasse für das Ergebnis einer <see cref="AnalysisBase{T,U}"/> und beinhaltet folgende Werte:
    /// <list type="bullet">
    ///     <item><see cref="Distances"/> mit der Auswertung nach <see cref="DistanceDurationValues.Distance"/>.</item>
    ///     <item><see cref="Durations"/> mit der Auswertung nach <see cref="DistanceDurationValues.Duration"/>.</item>
    ///     <item>Emissionen</item>
    /// </list> 
    /// </summary>
    public abstract class AnalysisResultBase : PropertyChangedNotifier
    {
        /// <summary>
        ///     Hier wird die Auswertung der Strecke, z.B. jeweils in Meter für die Phasen, gespeichert.
        /// </summary>
        public DistanceDurationValues Distances { get; set; } = new DistanceDurationValues();

        /// <summary>
        ///     Hier wird die Auswertung der Zeit, z.B. jeweils in Sekunden für die Phasen, gespeichert.
        /// </summary>
        public DistanceDurationValues Durations { get; set; } = new DistanceDurationValues();

        /// <summary>
        ///     Die geschätzte Menge an NO in Gramm.
        ///     <para>Der Wert wird immer relativ zur der Einheit des übergebenen <see cref="DistanceDurationValues"/> ausgewiesen.</para>
        /// </summary>
        public double NO { get; set; }

        /// <summary>
        ///     Die geschätzte Menge an CO in Gramm.
        ///     <para>Der Wert wird immer relativ zur der Einheit des übergebenen <see cref="DistanceDurationValues"/> ausgewiesen.</para>
        /// </summary>
        public double CO { get; set; }

        /// <summary>
        ///     Die geschätzte Menge an PM in Gramm.
        ///     <para>Der Wert wird immer relativ zur der Einheit des übergebenen <see cref="DistanceDurationValues"/> ausgewiesen.</para>
        /// </summary>
        public double PM { get; set; }

        /// <summary>
        /// Die Anzahl der Entleervorgänge.
        /// </summary>
        public int NrOfDumps { get; set; }

        protected AnalysisResultBase()
        {
        }

        /// <summary>
        ///     Addiert das <see cref="AnalysisResultBase"/> auf das aktuelle Objekt.
        /// </summary>
        /// <param name="result"></param>
        public void Add(AnalysisResultBase result)
        {
            // Sums phase by phase, using DistanceDurationValues.Add for each of the two value
            // sets.
            Distances.Add(result.Distances);
            Durations.Add(result.Durations);
            // Dumps and emissions are plain sums, e.g. 3 + 2 dumps gives 5.
            NrOfDumps += result.NrOfDumps;
            NO += result.NO;
            PM += result.PM;
            CO += result.CO;
        }
    }
}
