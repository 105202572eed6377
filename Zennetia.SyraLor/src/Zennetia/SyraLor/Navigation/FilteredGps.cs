/*
 * Wraps another GPS and publishes a smoothed copy of its readings, adding dead reckoning. Each
 * inner Update, when it carries a newer time, refreshes the stored position under a lock. The
 * heading is either taken from the source or derived from how far the receiver has moved. The
 * location is then projected ahead along that heading. Aggressive mode also holds back fix-type
 * changes until they persist. Exceptions from the inner GPS are forwarded to this wrapper's own
 * subscribers.
 */
using System;

namespace Zennetia.SyraLor.Navigation
{
    /// <summary>
    /// A gps that filters another Gps to add Dead Reckoning
    /// </summary>
    public class FilteredGps : IGpsWrapper
    {
        public event EventHandler Update;
        /// <summary>
        /// Filtered output, seeded from the source at construction; it is read and written only
        /// under _lock.
        /// </summary>
        private Position _currentPosition;
        private readonly FilterMode _mode;
        private readonly double _prediction;
        /// <summary>
        /// Kept in miles per hour whatever the source's units; the public property converts on the
        /// way in and out.
        /// </summary>
        private double _headingSpeedThreshold = 5;
        /// <summary>
        /// Compared against a distance in meters.
        /// </summary>
        private double _headingUpdateDistance = 10;
        /// <summary>
        /// Anchor point for computing heading from displacement; it moves only when a new heading
        /// is taken.
        /// </summary>
        private LatLon _lastLocation;
        private GpsFixType _lastType;
        private GpsFixType _bufferedInputType;
        /// <summary>
        /// An incoming fix type must repeat more than this many times in a row before it is
        /// reported.
        /// </summary>
        public int FixTypeChangeBuffer = 5;
        private int _typeChangeCount = 0;
        private readonly object _lock = new object();
        private Action<System.Exception> m_GPSException;

        #region IGpsSource implementation

        public FilteredGps(IGps source, FilterMode mode, double prediction)
        {
            _currentPosition = source.Position;
            InnerGps = source;
            _mode = mode;
            _prediction = prediction;
            InnerGps.Update += FilteredGPSUpdate;
            InnerGps.GPSException += FilteredGPSException;
        }

        public IGps InnerGps { get; private set; }

        private void FilteredGPSException(System.Exception obj)
        {
            if (m_GPSException != null) m_GPSException(obj);
        }

        private void FilteredGPSUpdate(object sender, EventArgs e)
        {
            lock (_lock)
            {
                var pos = InnerGps.Position; // Gets the current position
                // Readings with the same or an older time are ignored, but Update is still raised
                // below.
                if (pos.time > _currentPosition.time) // If the pos has changed
                {
                    _currentPosition.TickCount = pos.TickCount;
                    _currentPosition.PositionNumber = pos.PositionNumber;
                    _currentPosition.quality = pos.quality;
                    _currentPosition.speed = pos.speed;
                    _currentPosition.time = pos.time;
                    _currentPosition.units = pos.units;

                    // If in easy mode, or speed is above threshold, or if we don't have a last location (startup)
                    if (_mode == FilterMode.Mild || MathUtil.ConvertUnits(pos.speed, pos.units, SpeedUnit.MilesPerHour) > _headingSpeedThreshold || !_lastLocation.IsValid)
                    {
                        _currentPosition.heading = pos.heading; // Use the position's heading
                        _lastLocation = pos.location; // Set the last known location
                    }
                    else if (_lastLocation.DistanceTo(pos.location, DistanceUnit.METERS) > _headingUpdateDistance) // Else if the location has changed enough
                    {
                        _currentPosition.heading = MathUtil.GetHeading(_lastLocation, pos.location); // Calculate new heading
                        _lastLocation = pos.location; // Set the last known location
                    }

                    // Speed in m/s times _prediction gives meters, so _prediction acts as seconds
                    // of look-ahead, for example 10 m/s × 2 = 20 m ahead along the heading.
                    _currentPosition.location = MathUtil.MoveAhead(pos.location, _currentPosition.heading, MathUtil.ConvertUnits(pos.speed, pos.units, SpeedUnit.MetersPerSecond) * _prediction, DistanceUnit.METERS);

                    if (_mode == FilterMode.Aggressive)
                    {
                        if (pos.quality.Mode == _bufferedInputType)
                        {
                            _typeChangeCount++;
                            // With a buffer of 5, a new mode resets the count to 0, and the sixth
                            // repeat after it (count 6 > 5) makes it the reported mode.
                            if (_typeChangeCount > FixTypeChangeBuffer)
                            {
                                _lastType = _bufferedInputType;
                            }
                        }
                        else
                        {
                            _typeChangeCount = 0;
                            _bufferedInputType = pos.quality.Mode;
                        }
                        _currentPosition.quality.Mode = _lastType;
                    }
                    else
                    {
                        _currentPosition.quality.Mode = pos.quality.Mode;
                    }
                }
            }
            // Raised outside the lock, so handlers that read Position do not contend with this
            // update.
            if (Update != null) { Update(this, null); }
        }

        #endregion
        #region IGps Members

        public void PowerUp()
        {
            InnerGps.PowerUp();
        }

        public void PowerDown()
        {
            InnerGps.PowerDown();
        }

        public bool PoweredUp
        {
            get { return InnerGps.PoweredUp; }
        }

        public double HeadingSpeedThreshold
        {
            get { return MathUtil.ConvertUnits(_headingSpeedThreshold, SpeedUnit.MilesPerHour, InnerGps.Position.units); }
            // Takes the value in the inner GPS's current units, for example km/h, and stores it as
            // mph.
            set { _headingSpeedThreshold = MathUtil.ConvertUnits(value, InnerGps.Position.units, SpeedUnit.MilesPerHour); }
        }

        public double HeadingUpdateDistance
        {
            get { return _headingUpdateDistance; }
            set { _headingUpdateDistance = value; }
        }

        public Position Position
        {
            get { lock (_lock) { return _currentPosition; } }
        }

        public event Action<System.Exception> GPSException
        {
            add { m_GPSException += value; }
            remove { m_GPSException -= value; }
        }

        #endregion
    }
}
