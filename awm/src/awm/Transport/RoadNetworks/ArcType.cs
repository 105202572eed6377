/*
 * Collection sides of an arc. RightSide is 0, the default.
 */
using System.ComponentModel;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Transport.RoadNetworks
{
    public enum ArcType
    {
        [Description("Rechtsseitig")]
        RightSide = 0,

        [Description("Beidseitig")]
        BothSides = 1,
    }
}
