namespace zalnetec.Road_Network.Objects.Geo
{
    /// <summary>
    /// Units of distances supported by utility functions.
    /// </summary>
    public enum DistanceUnit
    {
        /// <summary>
        /// Values are distinct powers of two. New units need a case in both UnitsToRadians and
        /// DistToUnits, or those methods throw "Unknown unit".
        /// </summary>
        FEET = 1,
        YARDS = 2,
        MILES = 4,
        METERS = 8,
        KILOMETERS = 16,
        NAUTICAL_MILES = 32,
        RADIANS = 64,
        DEGREES = 128,
        CENTIMETERS = 256,
        INCHES = 512,
        DECAMETERS = 1024
    };
}
