/*
 * Ways of distributing weight. Einwohner is 0 and thus the default, and Gleichverteilt is 4.
 */
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Simulations.WeightDistribution
{
    public enum WeightDistributionType
    {
        Einwohner = 0,
        Behältervolumen = 1,
        Behältergewicht1 = 2,
        Behältergewicht2 = 3,
        Gleichverteilt = 4
    }
}
