using System.ComponentModel;

namespace Zalnetec.Library.Data.Layers
{
    /// <summary>
    /// Values are set explicitly. New = 0 is also the default of an unset field. Numeric order is
    /// not workflow order: Processed (1) comes before Pending (2). Description holds the display
    /// text.
    /// </summary>
    public enum LayerObjectEditState
    {
        /// <summary>
        /// Vom geräteadministrator neu eingestellt (Standard)
        /// </summary>
        [Description("Neu")]
        New = 0,

        /// <summary>
        /// Daten sind vollständig, Gerätekonfiguration ist bearbeitet
        /// </summary>
        [Description("Bearbeitet")]
        Processed = 1,

        /// <summary>
        /// Daten sind komplett, Konfiguration in Bearbeitung
        /// </summary>
        [Description("In Bearbeitung")]
        Pending = 2,

        /// <summary>
        /// Bei Neueingabe kann die Datenlage nicht als vollständig eingestuft werden. Zum Beispiel verweist 
        /// der Eintrag auf den Service VPN Zugang, 
        /// der aber in der Datenbank nicht existiert. In diesem Fall, weil vorher 
        /// der Service-Eintrag fehlt.
        /// </summary>
        [Description("Abgelehnt")]
        Rejected = 3
    }
}
