using zalnetec.awm.Waste.Management;
using System.ComponentModel;

namespace zalnetec.awm.Transport
{
    /// <summary>
    /// Bearbeitungszustand einer Sammelstelle
    /// </summary>
    public enum EditState
    {
        /// <summary>
        /// Neu aufgenommen
        /// </summary>
        [Description("Neu")]
        New = 0,

        /// <summary>
        /// Angenommen, in Ordnung
        /// </summary>
        [Description("In Ordnung")]
        Accepted = 1,

        /// <summary>
        /// Aus irgendeinem Grund noch eine Frage offen (bspw. "Wer hat die Sammelstelle angelegt?" oder "Wie viele Behälter stehen da, 2 oder 3"?)
        /// </summary>
        [Description("Unklarheiten")]
        Uncertain = 2,

        /// <summary>
        /// Aus irgendeinem Grund abgelehnt (bspw. "Handelt es sich nicht um eine Sammelstelle" oder "Hausmüll gibt es hier nicht")
        /// </summary>
        [Description("Unbrauchbar")]
        Rejected = 3,

        /// <summary>
        /// Eignet sich zum Vorgabe an die Touren
        /// </summary>
        [Description("Als Vorgabe geeignet")]
        MasterRecord = 4
    }
}
