/*
 * Euro classes. Euro0 to Euro6 equal their own number, the further kinds continue up to 10, and
 * EEV is 51.
 */
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Vehicles
{
    public enum EuroclassName
    {
        Euro0 = 0,
        Euro1 = 1,
        Euro2 = 2,
        Euro3 = 3,
        Euro4 = 4,
        Euro5 = 5,
        Euro6 = 6,
        Gas = 7,
        Hybrid = 8,
        Elektrisch = 9,
        Wasserstoff = 10,
        EEV = 51
    }
}
