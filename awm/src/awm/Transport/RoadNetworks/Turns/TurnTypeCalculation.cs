/*
 * Controls how turn hints are exported: not at all, computed from angles, or taken from the
 * planned route. None is 0 and therefore the default.
 */
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.Management;
using System.ComponentModel;

namespace zalnetec.awm.Transport.RoadNetworks.Turns
{
    public enum TurnTypeCalculation
    {
        [Description("Abbiegehinweise nicht exportieren")]
        None = 0,

        [Description("Abbiegehinweise anhand von Winkeln berechnen")]
        Angle = 1,

        [Description("Abbiegehinweise aus der geplanten Route übernehmen")]
        ArcConnections = 2
    }
}
