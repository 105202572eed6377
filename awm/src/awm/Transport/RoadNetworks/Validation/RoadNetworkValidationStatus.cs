/*
 * Values are implicit, 0, 1 and 2 by order. NotYetValidated is the default.
 */
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Transport.RoadNetworks.Validation
{
    public enum RoadNetworkValidationStatus
    {
        NotYetValidated,

        Validated,

        Problems
    }
}
