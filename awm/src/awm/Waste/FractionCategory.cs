/*
 * Fraction categories with German labels. GLOBAL is 0 and so the default.
 */
using zalnetec.awm.Waste.Management;
using System.ComponentModel;
namespace zalnetec.awm.Waste
{
    /// <summary>
    /// Kategorisierung der Fraktionen
    /// </summary>
    public enum FractionCategory
    {
        [Description("Global")]
        GLOBAL = 0,

        [Description("Kommunal")]
        MUNICIPAL = 1,

        [Description("Sperrmüll")]
        BULKYWASTE = 2
    }
}
