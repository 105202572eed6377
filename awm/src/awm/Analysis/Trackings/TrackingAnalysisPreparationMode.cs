using System.ComponentModel;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Analysis.Trackings
{
    /// <summary>
    /// Einstellmodus für die Vorbereitung einer Tracking Analse
    /// </summary>
    public enum TrackingAnalysisPreparationMode
    {
        /// <summary>
        /// Den Benutzer fragen
        /// </summary>
        [Description("Den Benutzer fragen")]
        AskUser = 0,
        /// <summary>
        /// Keine automatische Aufbereitung
        /// </summary>
        [Description("Keine automatische Aufbereitung")]
        None = 1,
        /// <summary>
        /// Automatisch aufbereiten
        /// </summary>
        [Description("Automatisch aufbereiten")]
        AutoPrepare = 2
    }
}
