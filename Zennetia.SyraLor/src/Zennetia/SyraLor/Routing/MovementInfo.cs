/*
 * Holds the exit street, place, headings and speed limit for one movement, storing the limit in a
 * single unit and converting it to the unit each caller asks for.
 */
using System;

namespace Zennetia.SyraLor.Routing
{
    public class MovementInfo
    {
        public Country Country;

        public string ExitStreet = string.Empty;
        public string City = string.Empty;
        public string Region = string.Empty;

        public float EntryHeading = -1;
        public float ExitHeading = -1;

        /// <summary>
        /// Reads as 35 miles per hour until SetSpeedLimit succeeds.
        /// </summary>
        private int speedLimit = 35; //Default to 35 mph
        internal SpeedUnit SpeedLimitUnit = SpeedUnit.MilesPerHour; 

        public void SetSpeedLimit(int speedLimit, SpeedUnit unit)
        {
            // A zero or negative limit throws before the unit is checked.
            if(speedLimit > 0)
            {
                this.speedLimit = speedLimit;
            } else throw new System.ArgumentOutOfRangeException("Speed limit must be set to a positive non-zero value");

            if(unit != SpeedUnit.Unknown)
            {
                SpeedLimitUnit = unit;
            } else throw new System.ArgumentOutOfRangeException("Speed unit must be set to a sensible unit");
        }

        public int GetSpeedLimit(SpeedUnit unit)
        {
            // The int cast drops any fraction of the converted value.
            return (int)MathUtil.ConvertUnits(speedLimit, SpeedLimitUnit, unit);
        }
    }
}
