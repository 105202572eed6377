/*
 * Bin materials. Unbekannt is 0 and so the default.
 */
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Waste.CollectionVats
{
    public enum BinConstructionMaterial
    {
        Unbekannt = 0,
        Kunststoff = 1,
        Metall = 2
    }
}
