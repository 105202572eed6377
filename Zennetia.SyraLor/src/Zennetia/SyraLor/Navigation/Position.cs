using System;

namespace Zennetia.SyraLor.Navigation
{
    /// <summary>
    /// One fix of a GPS receiver: where it was, how fast and which way it moved, and how good the
    /// fix was. Held by value, so a copy can be changed (filtered, extrapolated) without touching
    /// the receiver's own state.
    /// </summary>
    public struct Position
    {
        /// <summary>Location of the fix.</summary>
        public LatLon location;
        /// <summary>Heading in degrees clockwise from north; negative or NaN when unknown.</summary>
        public double heading;
        /// <summary>Speed over ground, in <see cref="units"/>.</summary>
        public double speed;
        /// <summary>Unit of <see cref="speed"/>.</summary>
        public SpeedUnit units;
        /// <summary>Time of the fix.</summary>
        public DateTime time;
        /// <summary>Environment.TickCount when the fix was taken.</summary>
        public int TickCount;
        /// <summary>Quality of the fix.</summary>
        public GpsQuality quality;
        /// <summary>Running number of the fix, counted by the receiver.</summary>
        public int PositionNumber;

        public Position(int positionNumber)
            : this()
        {
            PositionNumber = positionNumber;
            location = LatLon.Empty;
        }

        /// <summary>
        /// True when the fix carries a heading (a receiver that does not know it reports a
        /// negative value or NaN).
        /// </summary>
        public bool HasValidHeading
        {
            get { return !double.IsNaN(heading) && heading >= 0 && heading <= 360; }
        }

        /// <summary>
        /// True when the receiver has a 2D or 3D fix and the location is valid.
        /// </summary>
        public bool IsGoodFix
        {
            get
            {
                // A receiver that does not report its mode is trusted while its location is valid.
                if ((quality.indicators & GpsQualityIndicators.Mode) != 0 && quality.Mode == GpsFixType.FixNone)
                    return false;
                return location.IsValid;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1:0.0}° {2:0.0} {3} {4:HH:mm:ss} ({5})", location, heading, speed, units, time, quality);
        }
    }
}
