using System;

namespace Zennetia.SyraLor.Navigation
{
    /// <summary>
    /// A GPS that stays at one place: its position is a good 2D fix at the given location,
    /// standing still.
    /// </summary>
    public class StaticGps : IGps
    {
        private Position position;
        private bool poweredUp;

        public event EventHandler Update;
        public event Action<Exception> GPSException;

        public StaticGps(double lat, double lon)
        {
            position = new Position(0)
            {
                location = new LatLon(lat, lon),
                heading = 0,
                speed = 0,
                units = SpeedUnit.MilesPerHour,
                time = DateTime.UtcNow,
                TickCount = Environment.TickCount,
                quality = new GpsQuality { indicators = GpsQualityIndicators.Mode, Mode = GpsFixType.FixType2d }
            };
        }

        public void PowerUp()
        {
            poweredUp = true;
            EventHandler handler = Update;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public void PowerDown()
        {
            poweredUp = false;
        }

        public bool PoweredUp
        {
            get { return poweredUp; }
        }

        public Position Position
        {
            get
            {
                Position current = position;
                current.time = DateTime.UtcNow;
                current.TickCount = Environment.TickCount;
                return current;
            }
        }
    }
}
