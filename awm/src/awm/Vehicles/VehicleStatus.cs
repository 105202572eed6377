/*
 * Vehicle status. Unknown is 0 and so the default.
 */
namespace zalnetec.awm.Vehicles
{
    public enum VehicleStatus
    {
        Unknown = 0,
        Active = 1,
        Inactive = 2
    }
}
