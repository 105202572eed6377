/*
 * Numbers the kinds of constraint condition block from 0 to 63. Unlike ConstrainedVehicle, these
 * are plain sequential values and not flags, so each ConditionBlock carries exactly one type
 * alongside its int blockValue.
 */
namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// The type of a constraint condition block.
    /// </summary>
    public enum ConstraintBlockType
    {
        None = 0,
        DateMod = 1,
        Restricted = 2,
        MultiLink = 3,
        KeyAccess = 4,
        VehicleType = 5,
        DayMask = 6,
        /// <summary>
        /// Members that end in _kg or _cm carry a unit in that suffix, and blockValue is read in
        /// that unit.
        /// </summary>
        GrossWeight_kg = 7,
        WeightPerAxle_kg = 8,
        TandemAxleWeight_kg = 9,
        TridemAxleWeight_kg = 10,
        UnladenWeight_kg = 11,
        Length_cm = 12,
        ExtremeAxleLength_cm = 13,
        TrailerLength_cm = 14,
        TractorLength_cm = 15,
        KingpinToLastAxle_cm = 16,
        KingpinToMiddleOfLastTandem_cm = 17,
        KingpinToEnd_cm = 18,
        Width_cm = 19,
        Height_cm = 20,
        NumberOfAxles = 21,
        NumberOfAxlesOnTrailers = 22,
        NumberOfWheels = 23,
        NumberOfTrailers = 24,
        ATrainConverter = 25,
        BTrainConverter = 26,
        CTrainConverter = 27,
        /// <summary>
        /// Hazmat_1_kg through Hazmat_9_kg take values 28 to 36. Hazmat_I_kg (37) and Hazmat_kg
        /// (38) follow them.
        /// </summary>
        Hazmat_1_kg = 28,
        Hazmat_2_kg = 29,
        Hazmat_3_kg = 30,
        Hazmat_4_kg = 31,
        Hazmat_5_kg = 32,
        Hazmat_6_kg = 33,
        Hazmat_7_kg = 34,
        Hazmat_8_kg = 35,
        Hazmat_9_kg = 36,
        Hazmat_I_kg = 37,
        Hazmat_kg = 38,
        GoodsHarmfulToWater_kg = 39,
        Agriculture_kg = 40,
        Coal_kg = 41,
        BuildingMaterial_kg = 42,
        SanitaryWaste_kg = 43,
        SandOrGravel_kg = 44,
        Commodity_kg = 45,
        NaturalResource_kg = 46,
        NumberOfAxlesUpTo = 47,
        PreferredRoute = 48,
        NumberOfAxlesOnTrailersGTE = 49,
        TrailerLengthLTE_cm = 50,
        CustomRoutingAccessKey = 51,
        NumberOfTrailersMax = 52,
        KeepOutArea = 53,
        DayOfMonth = 54,
        DayOfWeekOfMonth = 55,
        MonthOfYear = 56,
        DayOfWeekOfYear = 57,
        /// <summary>
        /// Several date kinds have an End twin, such as DayOfWeekOfYear with DayOfWeekOfYearEnd,
        /// and DateRange with DateRangeEnd.
        /// </summary>
        DayOfWeekOfYearEnd = 58,
        WeekOfMonth = 59,
        DayOfMonthOfYear = 60,
        DayOfMonthOfYearEnd = 61,
        DateRange = 62,
        DateRangeEnd = 63
    }
}
