/*
 * Stores a location, an optional heading in degrees and a speed kept internally in nautical miles,
 * converting to and from any distance unit on access.
 */
using System;

namespace Zennetia.SyraLor
{
    [Obsolete]
    public class Vector
    {
        public LatLon Location;
        private double heading;
        private double speedNauticalMiles;

        public Vector(LatLon location)
        {
            Location = new LatLon(location);
            // -1 marks no heading, which HasHeading reports as false.
            Heading = -1.0;
        }

        public Vector(LatLon location, double heading)
        {
            Location = new LatLon(location);
            Heading = heading;
        }

        public double GetSpeed(DistanceUnit units)
        {
            return MathUtil.ConvertUnits(speedNauticalMiles, DistanceUnit.NAUTICAL_MILES, units);
        }

        public void SetSpeed(double speed, DistanceUnit units)
        {
            speedNauticalMiles = MathUtil.ConvertUnits(speed, units, DistanceUnit.NAUTICAL_MILES);
        }

        public bool HasHeading
        {
            get { return heading >= 0.0; }
        }

        public double Heading
        {
            get { return heading; }
            set
            {
                // Any negative value clears the heading; others wrap modulo 360, e.g. 370 becomes
                // 10 and 720 becomes 0.
                if (value < 0)
                    heading = -1.0;
                else
                    heading = value % 360;
            }
        }
    }
}
