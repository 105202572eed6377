/*
 * Bin kinds, either a bin or a sack. Behälter is 0.
 */
using System.ComponentModel;

namespace zalnetec.awm.Waste.Management
{
    public enum BinTypeKind
    {
        [Description("Behälter")]
        Behälter = 0,

        [Description("Sack")]
        Sack = 1
    }
}
