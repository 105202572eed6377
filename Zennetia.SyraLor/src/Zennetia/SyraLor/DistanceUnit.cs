namespace Zennetia.SyraLor
{
    /// <summary>
    ///The DistanceUnit class enumeration is used to calculate distance 
    ///between two points.
    ///</summary>
    public enum DistanceUnit
    {
        
        /// <summary>
        ///Distance measured in feet.
        ///</summary>
        FEET = 1,
        
        /// <summary>
        ///Distance measured in yards.
        ///</summary>
        YARDS = 2,
        
        /// <summary>
        ///Distance measured in miles.
        ///</summary>
        MILES = 4,
        
        /// <summary>
        ///Distance measured in meters.
        ///</summary>
        METERS = 8,
        
        /// <summary>
        ///Distance measured in kilometers.
        ///</summary>
        KILOMETERS = 16,
        
        /// <summary>
        ///Distance measured in nautical miles.
        ///</summary>
        NAUTICAL_MILES = 32,
        
        /// <summary>
        ///Angular distance measured in radians.
        ///</summary>
        RADIANS = 64,
        
        /// <summary>
        ///Angular distance measured in degrees.
        ///</summary>
        DEGREES = 128,
        
        /// <summary>
        ///Distance measured in centimeters.
        ///</summary>
        CENTIMETERS = 256,
        
        /// <summary>
        ///Distance measured in inches
        ///</summary>
        INCHES = 512,
        
        /// <summary>
        ///Distance measured in decameters
        ///</summary>
        DECAMETERS = 1024,

        /// <summary>
        ///The names awm uses for the same units.
        ///</summary>
        Feet = FEET,
        Mile = MILES,
        Meter = METERS,
        Meters = METERS,
        Kilometer = KILOMETERS,
        Kilometers = KILOMETERS,
        Kilometres = KILOMETERS,
        KM = KILOMETERS,
    }
}
