/*
 * Services performed on a bin, labelled with German verbs. Collection is 0 and so the default.
 */
using System.ComponentModel;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Waste.CollectionVats
{
    /// <summary>
    /// Art der Dienstleistungen am Behälter
    /// </summary>
    public enum BinServiceType
    {
        [Description("Entleeren")] Collection = 0,

        [Description("Reinigen")] Cleaning = 1,

        [Description("Sonstige Leistung")] Miscellaneous = 2
    }
}
