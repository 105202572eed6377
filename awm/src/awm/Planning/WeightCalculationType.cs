/*
 * Methods for computing the waste weight of addresses. The values are explicit and do not follow
 * declaration order, so sorting by value gives a different order than the source.
 */
using System.ComponentModel;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Planning
{
    /// <summary>
    /// Verschiedene Methoden zur Berechnung des Abfallgewichtes der Adressen
    /// </summary>
    public enum WeightCalculationType
    {
        [Description("Abfallmenge 1 aus den Sammelstellen")]
        Abfallmenge1 = 0,

        [Description("Abfallmenge 2 aus den Sammelstellen")]
        Abfallmenge2 = 1,

        /// <summary>
        /// Abfallmenge3 is 5, not 2, because 2 belongs to Statisch.
        /// </summary>
        [Description("Abfallmenge 3 aus den Sammelstellen")]
        Abfallmenge3 = 5,

        [Description("Statisch auf alle Adressen gleichverteilt")]
        Statisch = 2,

        /// <summary>
        /// Behältergewicht1 and Behältergewicht2 have no Description attribute, so a Description
        /// lookup finds nothing for them.
        /// </summary>
        Behältergewicht1 = 3,

        Behältergewicht2 = 4,

        [Description("Statisch auf das Behältervolumen verteilt")]
        BinVolumeDistributed = 6,

        [Description("Abfallmenge 1 oder Behältergewicht 2")]
        Abfallmenge1oderBehältergewicht2 = 11,

        [Description("Abfallmenge 1 oder Behältergewicht 1")]
        Abfallmenge1oderBehältergewicht1 = 12,
    }
}
