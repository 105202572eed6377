/*
 * Accepted dump amounts. UNKNOWN is 0 and the default, while NO_RESTRICTION jumps to 99 after
 * NOT_ACCEPTED at 3.
 */
using zalnetec.awm.Waste.Management;
using System.ComponentModel;

namespace zalnetec.awm.Waste.DumpLocations
{
    public enum DumpAmount
    {
        [Description("Unbekannt")]
        UNKNOWN = 0,

        [Description("Haushaltsübliche Mengen")]
        HOUSEHOLD = 1,

        [Description("Gewerbliche Mengen")]
        COMMERCIAL = 2,

        [Description("Wird nicht akzeptiert")]
        NOT_ACCEPTED = 3,

        [Description("Keine Einschränkung")]
        NO_RESTRICTION = 99
    }
}
