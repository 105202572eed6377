/*
 * Week parity. Unknown is 0, Odd is 1 and Even is 2, so the value is not the week number modulo 2.
 */
using System;
using System.ComponentModel;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Waste
{
    /// <summary>
    /// Enum für die verschiedenen Wochenparitäten
    /// </summary>
    public enum WeekParity
    {
        [Description("Unbekannt")]
        Unknown = 0,
        [Description("Ungerade")]
        Odd = 1,
        [Description("Gerade")]
        Even = 2
    }
}
