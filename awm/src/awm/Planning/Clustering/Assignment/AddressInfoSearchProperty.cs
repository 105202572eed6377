/*
 * Selects which objects an address-info search covers. Both is 0 and therefore the default, and
 * its Description names both kinds.
 */
using System.ComponentModel;

namespace zalnetec.awm.Planning.Clustering.Assignment
{
    public enum AddressInfoSearchProperty
    {
        [Description("Sammelstellen und Straßenabschnitten")]
        Both = 0,

        [Description("Sammelstellen")]
        CollectionPoints = 1,

        [Description("Straßenabschnitten")]
        Arcs = 2
    }
}
