namespace Zennetia.SyraLor.Traffic
{
    /// <summary>
    /// The estimated traffic information for a link.
    /// </summary>
    public class TrafficInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrafficInfo" /> class.
        /// </summary>
        /// <param name="speed">The estimated speed for a link in Miles per Hour.</param>
        public TrafficInfo(int speed)
        {
            // Kept in whole miles per hour and converted on each GetSpeed call.
            this.speed = speed;
        }

        int speed;

        /// <summary>
        /// Gets the estimated speed for the link in <paramref name="units"/>.
        /// </summary>
        public double GetSpeed(SpeedUnit units)
        {
            // For example, a stored 60 read back in kilometres per hour is about 96.6.
            return MathUtil.ConvertUnits(speed, SpeedUnit.MilesPerHour, units);
        }
    }
}
