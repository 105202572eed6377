using System.ComponentModel;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Unterscheidung der Startumgebungen von agil
    /// </summary>
    public enum StartupEnvironment
    {
        /// <summary>
        /// Standardumgebung, alles sichtbar
        /// </summary>
        [Description("Standard")]
        Default,
        /// <summary>
        /// Fuhrparkmonitoring, Karte sichtbar
        /// </summary>
        [Description("Fuhrparkmonitoring")]
        FleetMonitoring,
        /// <summary>
        /// Aufzeichnungen und Auswertungen über Karte
        /// </summary>
        [Description("Aufzeichnungen und Auswertungen")]
        Trackings,
        /// <summary>
        /// Behälterverwaltung, keine Karte sichtbar
        /// </summary>
        [Description("Behälterverwaltung")]
        ContainerManagement
    }
}
