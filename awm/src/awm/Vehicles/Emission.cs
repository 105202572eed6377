/*
 * Emission kinds without explicit values, so NO is 0 and CO2 is 3. Reordering the members changes
 * these values.
 */
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Vehicles
{
    public enum Emission
    {
        NO,
        PM,
        CO,
        CO2
    }
}
