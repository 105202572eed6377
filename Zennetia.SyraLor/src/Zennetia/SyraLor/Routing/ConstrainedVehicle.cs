/*
 * Vehicle kinds stored as bit flags, so one constraint can name several. Truck combines the seven
 * values from StraightTruck through OtherLCV (512 to 32768). Trailer (65536) is not part of it.
 */
using System;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// The vehicle types a constraint applies to.
    /// </summary>
    [Flags]
    public enum ConstrainedVehicle
    {
        None = 0,
        Auto = 1,
        Bus = 2,
        Taxi = 4,
        CarPool = 8,
        Pedestrian = 16,
        ThruTraff = 64,
        Emergency = 256,
        StraightTruck = 512,
        TractorSemiTrailer = 1024,
        StandardDouble = 2048,
        IntermediateDouble = 4096,
        LongDouble = 8192,
        Triple = 16384,
        OtherLCV = 32768,
        Trailer = 65536,
        Truck = StraightTruck | TractorSemiTrailer | StandardDouble | IntermediateDouble | LongDouble | Triple | OtherLCV
    }
}
