/*
 * Marker symbol shapes for map display, each with a German Description label; implicit values 0 to
 * 4 follow declaration order, so reordering changes them.
 */
using System.ComponentModel;

namespace zalnetec.awm.ArcGis.Objects
{
    public enum SimpleMarkerSymbolStyle
    {
        /// <summary>
        /// Kreis
        /// </summary>
        [Description("Kreis")]
        Circle,
        /// Kreuz
        [Description("Kreuz")]
        Cross,
        /// Diamant
        [Description("Diamant")]
        Diamond,
        /// Quadrat
        [Description("Quadrat")]
        Square,
        /// Dreieck
        [Description("Dreieck")]
        Triangle,
    }
}
