using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Syralor
{
    /// <summary>
    /// Zielgrößen für die Routenberechnung
    /// </summary>
    public enum RouteCalculationTargetFunction
    {
        /// <summary>
        /// Die Route wird nach der Fahrzeit minimiert.
        /// </summary>
        Fahrzeit,
        /// <summary>
        /// Die Route wird nach der Distanz minimiert.
        /// </summary>
        Distanz
    }
}
