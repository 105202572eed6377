using System;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor;
namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// Table containing speed limits for 8 levels of speed categories.
    /// </summary>
    public class SpeedLimitTable
    {
        private SpeedUnit defaultUnit;
        private double[] speedLimits;

        /// <summary>
        /// Creates a speed limit table holding the default speeds in the given unit.
        /// </summary>
        public SpeedLimitTable(SpeedUnit unit)
        {
            defaultUnit = unit;
            // Category 1 is the fastest; entries run from fastest to slowest.
            if (unit == SpeedUnit.KilometersPerHour)
            {
                // Speed: kmph, 140,120,100,80,60,50,30,10
                speedLimits = new double[] { 140, 120, 100, 80, 60, 50, 30, 10 };
            }
            else
            {
                // Speed: miles per hour 85,65,55,50,35,25,15,5
                speedLimits = new double[] { 85, 65, 55, 50, 35, 25, 15, 5 };
            }
        }

        /// <summary>
        /// Maps the digit characters '1' to '8' onto array indices 0 to 7; int.Parse throws on any
        /// other non-digit.
        /// </summary>
        private int GetCategoryIndex(char speedCat)
        {
            int speedCatInt;

            speedCatInt = int.Parse(speedCat.ToString());

            if (speedCatInt < 1 || speedCatInt > 8)
            {
                throw new IndexOutOfRangeException("speedCat should be in the range 1-8");
            }

            return speedCatInt - 1;
        }

        public SpeedUnit DefaultUnit
        {
            get
            {
                return defaultUnit;
            }
        }

        [Unobfuscated]
        internal double GetSpeed(char speedCat)
        {
            return this[speedCat];            
        }


        /// <summary>
        /// Sets or gets the speed limit of a given category (in the default unit)
        /// </summary>
        internal double this[char speedCat]
        {
            get
            {
                return speedLimits[GetCategoryIndex(speedCat)];

            }
            set
            {
                // A new limit must map back to the same category, so the table and GetSpeedCat
                // cannot drift apart.
                if (GetSpeedCat(value, DefaultUnit) != speedCat)
                {
                    throw new ArgumentOutOfRangeException(String.Format("Cannot set SpeedCat {0} to {1}. The assigned value must be consistent with GetSpeedCat", speedCat, value));
                }
                speedLimits[GetCategoryIndex(speedCat)] = value;
            }
        }

        /// <summary>
        /// Gets the speed limit of a given category (in speedUnit)
        /// </summary>
        public double GetSpeedLimit(char speedCat, SpeedUnit speedUnit)
        {
            return MathUtil.ConvertUnits(this[speedCat], defaultUnit, speedUnit);
        }

        /// <summary>
        /// Gets the speed limit of a given category (in default speedUnit)
        /// </summary>
        public double GetSpeedLimit(char speedCat)
        {
            return this[speedCat];
        }

        /// <summary>
        /// Return the speed category given the speed value and the unit of the speed
        /// </summary>
        public static char GetSpeedCat(double speed, SpeedUnit unit)
        {
            if (unit == SpeedUnit.KilometersPerHour)
            {
                // Rounds up before classifying, so 130.2 kph becomes 131 and falls into category
                // 1.
                return SpeedLimitTable.GetSpeedCatKph((uint)Math.Ceiling(speed));
            }

            // Non-kph speeds are converted to mph first, then rounded up; a negative speed gives
            // an undefined uint cast.
            return SpeedLimitTable.GetSpeedCatMph((uint)Math.Ceiling(MathUtil.ConvertUnits(speed, unit, SpeedUnit.MilesPerHour)));
        }



        /// <summary>
        /// Return road category given speed (equivilant to saying there is a max speed of this speed)
        /// </summary>
        internal static char GetSpeedCatMph(uint speed)
        {
            //Speed: miles per hour 85,65,55,50,35,25,15,5
            if (speed >= 6)
            {
                if (speed >= 21)
                {
                    if (speed >= 31)
                    {
                        if (speed >= 41)
                        {
                            if (speed >= 55)
                            {
                                if (speed >= 65)
                                {
                                    if (speed >= 81)
                                    {
                                        return '1';
                                    }
                                    return '2';
                                }
                                return '3';
                            }
                            return '4';
                        }
                        return '5';

                    }
                    return '6';
                }
                return '7';
            }
            return '8';
        }


        internal static char GetSpeedCatKph(uint speed)
        {
            // Speed: kmph, 140,120,100,80,60,50,30,10
            if (speed >= 11)
            {
                if (speed >= 31)
                {
                    if (speed >= 51)
                    {
                        if (speed >= 71)
                        {
                            if (speed >= 91)
                            {
                                if (speed >= 101)
                                {
                                    if (speed >= 131)
                                    {
                                        return '1';
                                    }
                                    return '2';
                                }
                                return '3';
                            }
                            return '4';

                        }
                        return '5';
                    }
                    return '6';
                }
                return '7';
            }
            return '8';
        }
    }
}
