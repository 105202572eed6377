/*
 * Smooths the fixes of a wrapped GPS with three scalar Kalman filters, one each for latitude,
 * longitude and speed, and offers the result through the same GPS interface. Each inner Update is
 * read and gated by time and satellite count. It may reset the filters, then goes through
 * updateHeading, which turns speed and heading into per-axis velocity inputs and holds or
 * recomputes heading at low speed. Position readers get the last accepted point with filter values
 * extrapolated to the current wall-clock time, and UpdateLock keeps the update path and those
 * reads apart.
 */
using System;
using NativeInterop;

namespace Zennetia.SyraLor.Navigation
{
    public class KalmanFilteredGps: IGpsWrapper
    {
        /// <summary>
        /// Guards the filters, lastPoint and lastTime between the inner GPS's update callback and
        /// Position readers.
        /// </summary>
        private readonly Object UpdateLock = new Object();

        /// <summary>
        /// Kept squared so the jump test can compare with MathUtil.DistanceSquared without a square
        /// root; setting ResetMetersThreshold to 100 stores 10000.
        /// </summary>
        private double resetMetersThresholdSquared;

        private readonly ScalarKalmanFilter filterLat;
        private readonly ScalarKalmanFilter filterLon;
        private readonly ScalarKalmanFilter filterSpeed;

        private Position lastPoint;
        private DateTime lastTime;
        private bool initialised;
        
        /// <summary>
        /// Starts with an empty handler so InnerGps_Update can raise it without a null check.
        /// </summary>
        public event EventHandler Update = delegate{};
        public event Action<Exception> GPSException;
        
        public IGps InnerGps { get; private set; }

        public double ResetMetersThreshold
        {
            get { return Math.Sqrt(resetMetersThresholdSquared); }
            set { resetMetersThresholdSquared = value*value; }
        }

        /// <summary>
        /// Below this speed in miles per hour, updateHeading stops using the reported heading and
        /// derives it from displacement instead.
        /// </summary>
        public double HeadingMphThreshold { get; set; }

        /// <summary>
        /// Displacement in meters from stoppedPoint needed at low speed before a new heading is
        /// computed.
        /// </summary>
        public double HeadingUpdateMeters { get; set; }
        
        /// <summary>
        /// Fixes closer in time than this to the last accepted one are skipped unless they report
        /// more satellites.
        /// </summary>
        public TimeSpan MinimumUpdatePeriod { get; set; }

        private const double INTEGRATOR_ERROR = 1e-4;

        private const double GPS_LOCATION_ERROR = 0.4;

        /// <summary>
        /// Used by checkAccelerationLessThan1sPerSec as the bound on speed change in meters per
        /// second per second.
        /// </summary>
        private const double MINIMUM_HEADING_SPEED = 11.11;

        static readonly TimeSpan defaultMinimumUpdatePeriod = TimeSpan.FromSeconds(0.5);

        #region Constructor and setup

        /// <summary>
        /// Sets defaults, subscribes to the source and builds the filters before PowerUp, because
        /// PowerUp at once sends the source's current position through those filters.
        /// </summary>
        public KalmanFilteredGps(IGps source)
        {
            HeadingMphThreshold = 5;
            HeadingUpdateMeters = 10;
            ResetMetersThreshold = 100;
            MinimumUpdatePeriod = defaultMinimumUpdatePeriod;
            
            InnerGps = source;
            InnerGps.Update += InnerGps_Update;
            InnerGps.GPSException += InnerGps_GPSException;

            filterLat = new ScalarKalmanFilter();
            filterLon = new ScalarKalmanFilter();
            filterSpeed = new ScalarKalmanFilter();

            PowerUp();
        }

        /// <summary>
        /// Forwards inner errors only when a handler is attached.
        /// </summary>
        void InnerGps_GPSException(Exception error)
        {
            if (GPSException != null)
                GPSException(error);
        }

        /// <summary>
        /// The optional parameters let PowerUp call this directly. Update is raised after every
        /// call, even when the fix was invalid or skipped, so listeners may see an unchanged
        /// Position.
        /// </summary>
        void InnerGps_Update(object sender = null, EventArgs e = null)
        {
            var newPoint = InnerGps.Position;

            lock (UpdateLock)
            {
                // Before any point is accepted, lastPoint.time holds its default, so the gap is
                // large and the first valid fix passes.
                var enoughTimePassed = newPoint.time - lastPoint.time > MinimumUpdatePeriod;
                var moreSats = newPoint.quality.NumSats > lastPoint.quality.NumSats;
                
                if (newPoint.location.IsValid && (enoughTimePassed || moreSats))
                {
                    // Reseeds all filters at the new values when nothing has been accepted yet,
                    // when the fix jumps farther than ResetMetersThreshold, or when it arrives
                    // early only because it has more satellites.
                    if (initialised == false || (MathUtil.DistanceSquared(newPoint.location, lastPoint.location) > resetMetersThresholdSquared) || (enoughTimePassed == false && moreSats))
                    {
                        filterLat.ResetState(INTEGRATOR_ERROR, INTEGRATOR_ERROR, 1e-5, 1e-5, GPS_LOCATION_ERROR, newPoint.location.Lat);

                        filterLon.ResetState(INTEGRATOR_ERROR, INTEGRATOR_ERROR, 1e-5, 1e-5, GPS_LOCATION_ERROR, newPoint.location.Lon);

                        filterSpeed.ResetState(INTEGRATOR_ERROR, INTEGRATOR_ERROR, 1e-5, 1e-5, 1.0, newPoint.speed);
                    }

                    pushPointThroughKalman(newPoint);
                }
            }
            
            Update(this, null);
        }

        /// <summary>
        /// The first point is accepted unconditionally. Speed change is divided by the time since
        /// lastHeadingUpdateTime, which advances only when a check passes. While that is still
        /// MinValue, the interval is huge and the ratio near zero, so the check passes.
        /// </summary>
        bool checkAccelerationLessThan1sPerSec(Position newPoint)
        {
            if(initialised == false)
                return true;

            // Speed change in meters per second per second
            var changeInSpeedInMeters = (newPoint.speed - lastPoint.speed)/(newPoint.time - lastHeadingUpdateTime).TotalSeconds;

            changeInSpeedInMeters = MathUtil.ConvertUnits(changeInSpeedInMeters, lastPoint.units,
                                                          SpeedUnit.MetersPerSecond);

            bool acceptable = Math.Abs(changeInSpeedInMeters) < MINIMUM_HEADING_SPEED;

            if (acceptable)
                lastHeadingUpdateTime = newPoint.time;
            
            return acceptable;
        }

        // The stopped point is the point at the last time in which the GPS was travelling faster than
        // the required speed for acceptable heading changes.
        LatLon stoppedPoint = LatLon.Empty;
        double lastHeading;
        DateTime lastHeadingUpdateTime = DateTime.MinValue;

        void updateHeading(ref Position newPoint)
        {
            // Measured between GPS timestamps. Gaps of 0.01 s or less skip the filter step but
            // still run heading determination below.
            double timeSinceLast = (newPoint.time - lastPoint.time).TotalSeconds;
            bool slowerThanMinimumSpeed = MathUtil.ConvertUnits(newPoint.speed, newPoint.units, SpeedUnit.MilesPerHour) < HeadingMphThreshold;

            if (timeSinceLast > 0.01)
            {
                // A slow fix without a valid heading passes with speedLng and speedLat left at
                // zero.
                if (checkAccelerationLessThan1sPerSec(newPoint) && (newPoint.HasValidHeading || slowerThanMinimumSpeed))
                {
                    double speedLng = 0, speedLat = 0;
                    
                    if (newPoint.HasValidHeading)
                    {
                        double headingRadians = (Math.PI*newPoint.heading)/180;
                        // Ground speed becomes angular speed in degrees per second and is split by
                        // heading into north and east parts. The east part is divided by
                        // cos(latitude) because a degree of longitude narrows toward the poles. At
                        // heading 90 almost all of it goes to longitude.
                        double speedDegrees = MathUtil.ToDegrees(MathUtil.ConvertUnits(newPoint.speed,
                                                                                       newPoint.units,
                                                                                       SpeedUnit.
                                                                                           RadiansPerSecond));

                        speedLng = (speedDegrees*Math.Sin(headingRadians))/
                                   Math.Cos(MathUtil.ConvertUnits(newPoint.location.Lat, DistanceUnit.DEGREES,
                                                                  DistanceUnit.RADIANS));
                        speedLat = speedDegrees*Math.Cos(headingRadians);
                    }

                    filterLon.RecieveMeasurement(newPoint.location.Lon, timeSinceLast, speedLng/timeSinceLast);

                    filterLat.RecieveMeasurement(newPoint.location.Lat, timeSinceLast, speedLat/timeSinceLast);

                    filterSpeed.RecieveMeasurement(newPoint.speed, timeSinceLast, double.MaxValue);
                }
                else
                {
                    // Rejected fixes keep the previous speed, and the speed filter gets no
                    // measurement. Position still goes in, with double.MaxValue as the third
                    // argument.
                    newPoint.speed = (lastPoint.speed);

                    filterLon.RecieveMeasurement(newPoint.location.Lon, timeSinceLast, double.MaxValue);

                    filterLat.RecieveMeasurement(newPoint.location.Lat, timeSinceLast, double.MaxValue);
                }
            }

            // Heading determination
            if (slowerThanMinimumSpeed == false || !stoppedPoint.IsValid)
            {
                // The fix is fast enough or there is no anchor yet, so the reported heading is
                // used and the anchor moves here.
                stoppedPoint = newPoint.location;
                lastHeading = newPoint.heading;
            }
            else if (stoppedPoint.DistanceTo(newPoint.location, DistanceUnit.METERS) > HeadingUpdateMeters)
            {
                // At low speed, heading is the bearing from the anchor once the fix is more than
                // HeadingUpdateMeters away. With the defaults, a slow walk gets a fresh heading
                // every 10 m and keeps the last one in between.
                lastHeading = MathUtil.GetHeading(stoppedPoint, newPoint.location);
                stoppedPoint = newPoint.location;
                newPoint.heading = lastHeading;
            }
            else
            {
                newPoint.heading = lastHeading;
            }
        }

        void pushPointThroughKalman(Position newPoint)
        {
            // newPoint is passed by reference so the held speed and derived heading are what
            // lastPoint stores.
            updateHeading(ref newPoint);
            initialised = true;
            lastPoint = newPoint;
            // Wall-clock time, which Position uses to extrapolate the filters, unlike the GPS
            // timestamps used for gating.
            lastTime = DateTime.Now;
        }

        #endregion

        #region IGps Members
        
        public bool PoweredUp
        {
            get { return InnerGps.PoweredUp; }
        }

        public Position Position
        {
            get
            {
                lock (UpdateLock)
                {
                    // ReSharper disable once InconsistentlySynchronizedField
                    var position = lastPoint;

                    // Only good fixes get filtered values; other fixes are returned as stored.
                    if (position.IsGoodFix)
                    {
                        double timeSinceLastUpdate = (DateTime.Now.Subtract(lastTime)).TotalSeconds;

                        position.location.Lat = filterLat.CurrentValue(timeSinceLastUpdate);
                        position.location.Lon = filterLon.CurrentValue(timeSinceLastUpdate);
                        position.speed = filterSpeed.CurrentValue(timeSinceLastUpdate);
                    }

                    return position;
                }
            }
        }

        /// <summary>
        /// Powers the inner GPS, then pulls its current position once without waiting for an Update
        /// event.
        /// </summary>
        public void PowerUp()
        {
            InnerGps.PowerUp();
            InnerGps_Update();
        }

        public void PowerDown()
        {
            InnerGps.PowerDown();
        }

        #endregion
    }
}
