/*
 * Modes for concurrent tariff usage, without explicit values, so they are 0, 1 and 2 by order.
 * Reordering the members changes their values.
 */
using System.ComponentModel;

namespace zalnetec.awm.Waste.Management
{
    public enum CollectionTariffConcurrentUsage
    {
        [Description("Keine gleichzeitige Verwendung")]
        TerminateSameServiceTypeBinServiceInfos,

        [Description("Gleichzeitige Verwendung mit anderen Tarifen")]
        TerminateSameTariffBinServiceInfos,

        [Description("Gleichzeitige Verwendung mit diesem und anderen Tarifen")]
        DoNotTerminateAnyOtherBinServiceInfo
    }
}
