/*
 * Vehicle body and tipping types, explicitly numbered 0 to 11 in declaration order. Seitenlader is
 * 0 and so the default.
 */
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Vehicles
{
    /// <summary>
    /// Fahrzeugaufbauart / Abschüttung
    /// </summary>
    public enum CollectorType
    {
        Seitenlader = 0,

        Hecklader = 1,

        Frontlader = 2,

        Absetzkipper = 3,

        Hakenlift = 4,

        Hubsystem = 5,

        Kamm = 6,

        KettenSeilzug = 7,

        Seilwinde = 8,

        Zapfen = 9,

        ZapfenKamm = 10,

        Ladebordwand = 11
    }
}
