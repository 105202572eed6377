using zalnetec.awm.Waste.Management;
using System.ComponentModel;

namespace zalnetec.awm.Transport.Trackings
{
    /// <summary>
    /// Mögliche Herkunftswerte für die App
    /// </summary>
    /// <remarks>
    /// Die Zuweisung der Werte sollte möglichst stabil sein, damit
    /// in der DB gespeicherte Tracking-Herkünfte "mitgehen".
    /// </remarks>
    public enum TrackingOrigin
    {
        /// <summary>
        /// App: Aufzeichnen-Tour
        /// </summary>
        [Description("awm app - Aufzeichnen")]
        AWM_APP_RECORDING = 1,

        /// <summary>
        /// App: Navigation-Tour
        /// </summary>
        [Description("awm app - Nachfahren mit Pfeil")]
        AWM_APP_ROUTE_GUIDE_ARROW = 2,

        /// <summary>
        /// App: Navigation-Tour
        /// </summary>
        [Description("awm app - Nachfahren mit Liste")]
        AWM_APP_ROUTE_GUIDE_LIST = 3,

        /// <summary>
        /// App: Orders
        /// </summary>
        [Description("awm app - Aufträge")]
        AWM_APP_ORDERS = 4,

        /// <summary>
        /// App: Sonstige
        /// </summary>
        [Description("awm app - Sonstige")]
        AWM_APP_UNSPECIFIED = 5,
        
        /// <summary>
        /// Importiert aus Fremdsystem
        /// </summary>
        [Description("Importiert aus Fremdsystem")]
        EXTERNAL_SYSTEM = 100,
    }
}
