/*
 * Weight fields of a collection point. Each value is one less than the number in its label, and
 * Weight3 is 2 while WeightCalculationType.Abfallmenge3 is 5.
 */
using zalnetec.awm.Waste.Management;
using System.ComponentModel;

namespace zalnetec.awm.Waste
{
    /// <summary>
    /// Aufzählung der Abfallmengen der Sammelstelle
    /// </summary>
    public enum CollectionPointWeightProperties
    {
        [Description("Abfallmenge 1")]
        Weight1 = 0,

        [Description("Abfallmenge 2")]
        Weight2 = 1,

        [Description("Abfallmenge 3")]
        Weight3 = 2
    }
}
