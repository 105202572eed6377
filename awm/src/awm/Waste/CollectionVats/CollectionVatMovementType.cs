/*
 * Kinds of bin movement. Neuaufstellung is 0, the default.
 */
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Waste.CollectionVats
{
    public enum CollectionVatMovementType
    {
        Neuaufstellung = 0,
        Umstellung = 1
    }
}
