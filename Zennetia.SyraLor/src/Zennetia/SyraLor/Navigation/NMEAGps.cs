using System;
using System.Globalization;
using System.IO.Ports;
using System.Threading;

namespace Zennetia.SyraLor.Navigation
{
    /// <summary>
    /// A GPS receiver on a serial port that sends NMEA 0183 sentences. RMC gives position, speed
    /// (knots), heading and time; GGA gives the fix quality and the number of satellites; GSA the
    /// fix mode and dilutions. Each valid RMC makes a new position and raises Update.
    /// </summary>
    public class NMEAGps : IGps
    {
        private readonly SerialPort port;
        private readonly object syncRoot = new object();
        private Thread reader;
        private volatile bool poweredUp;
        private Position position = new Position(0);
        private GpsQuality quality;
        private int updateCount;

        public event EventHandler Update;
        public event Action<Exception> GPSException;

        public NMEAGps(SerialPort port)
        {
            this.port = port;
            PowerUp();
        }

        public bool PoweredUp
        {
            get { return poweredUp; }
        }

        public Position Position
        {
            get
            {
                lock (syncRoot)
                    return position;
            }
        }

        public void PowerUp()
        {
            if (poweredUp)
                return;
            poweredUp = true;
            if (!port.IsOpen)
                port.Open();
            reader = new Thread(ReadLoop) { IsBackground = true, Name = "NMEA GPS " + port.PortName };
            reader.Start();
        }

        public void PowerDown()
        {
            poweredUp = false;
            if (port.IsOpen)
                port.Close();
        }

        private void ReadLoop()
        {
            while (poweredUp)
            {
                try
                {
                    string line = port.ReadLine();
                    if (ParseSentence(line.Trim()))
                    {
                        EventHandler handler = Update;
                        if (handler != null)
                            handler(this, EventArgs.Empty);
                    }
                }
                catch (TimeoutException)
                {
                }
                catch (Exception e)
                {
                    if (!poweredUp)
                        return;
                    Action<Exception> handler = GPSException;
                    if (handler != null)
                        handler(e);
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>Reads one sentence; true when it gave a new position.</summary>
        internal bool ParseSentence(string sentence)
        {
            if (sentence.Length < 7 || sentence[0] != '$' || !ChecksumOk(sentence))
                return false;
            int star = sentence.IndexOf('*');
            string[] f = (star < 0 ? sentence.Substring(1) : sentence.Substring(1, star - 1)).Split(',');
            string type = f[0].Length >= 5 ? f[0].Substring(2) : f[0];
            lock (syncRoot)
            {
                switch (type)
                {
                    case "GGA":
                        if (f.Length > 8)
                        {
                            quality.indicators |= GpsQualityIndicators.NumSats | GpsQualityIndicators.hdop;
                            quality.NumSats = ParseInt(f[7]);
                            quality.hdop = ParseDouble(f[8]);
                            if (ParseInt(f[6]) == 0)
                            {
                                quality.indicators |= GpsQualityIndicators.Mode;
                                quality.Mode = GpsFixType.FixNone;
                            }
                        }
                        return false;
                    case "GSA":
                        if (f.Length > 17)
                        {
                            quality.indicators |= GpsQualityIndicators.Mode | GpsQualityIndicators.pdop | GpsQualityIndicators.hdop | GpsQualityIndicators.vdop;
                            int mode = ParseInt(f[2]);
                            quality.Mode = mode == 3 ? GpsFixType.FixType3d : mode == 2 ? GpsFixType.FixType2d : GpsFixType.FixNone;
                            quality.pdop = ParseDouble(f[15]);
                            quality.hdop = ParseDouble(f[16]);
                            quality.vdop = ParseDouble(f[17]);
                        }
                        return false;
                    case "RMC":
                        if (f.Length < 10)
                            return false;
                        var next = new Position(++updateCount)
                        {
                            time = ParseTime(f[1], f[9]),
                            speed = ParseDouble(f[7]),
                            units = SpeedUnit.Knots,
                            heading = f[8].Length == 0 ? -1 : ParseDouble(f[8]),
                            TickCount = Environment.TickCount,
                            quality = quality
                        };
                        if (f[2] == "A")
                        {
                            next.location = new LatLon(ParseCoordinate(f[3], f[4]), ParseCoordinate(f[5], f[6]));
                            if ((next.quality.indicators & GpsQualityIndicators.Mode) == 0 || next.quality.Mode == GpsFixType.FixNone)
                            {
                                next.quality.indicators |= GpsQualityIndicators.Mode;
                                next.quality.Mode = GpsFixType.FixType2d;
                            }
                        }
                        else
                        {
                            next.quality.indicators |= GpsQualityIndicators.Mode;
                            next.quality.Mode = GpsFixType.FixNone;
                        }
                        position = next;
                        return true;
                }
            }
            return false;
        }

        private static bool ChecksumOk(string sentence)
        {
            int star = sentence.IndexOf('*');
            if (star < 0)
                return true;
            int sum = 0;
            for (int i = 1; i < star; i++)
                sum ^= sentence[i];
            int given;
            return star + 3 <= sentence.Length
                   && int.TryParse(sentence.Substring(star + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out given)
                   && given == sum;
        }

        /// <summary>ddmm.mmmm (or dddmm.mmmm) with its hemisphere, in degrees.</summary>
        private static double ParseCoordinate(string value, string hemisphere)
        {
            double raw = ParseDouble(value);
            double degrees = Math.Floor(raw / 100);
            double result = degrees + (raw - degrees * 100) / 60;
            return hemisphere == "S" || hemisphere == "W" ? -result : result;
        }

        private static DateTime ParseTime(string hhmmss, string ddmmyy)
        {
            try
            {
                int hour = int.Parse(hhmmss.Substring(0, 2), CultureInfo.InvariantCulture);
                int minute = int.Parse(hhmmss.Substring(2, 2), CultureInfo.InvariantCulture);
                double seconds = double.Parse(hhmmss.Substring(4), CultureInfo.InvariantCulture);
                int day = int.Parse(ddmmyy.Substring(0, 2), CultureInfo.InvariantCulture);
                int month = int.Parse(ddmmyy.Substring(2, 2), CultureInfo.InvariantCulture);
                int year = 2000 + int.Parse(ddmmyy.Substring(4, 2), CultureInfo.InvariantCulture);
                return new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Utc).AddSeconds(seconds);
            }
            catch (Exception)
            {
                return DateTime.UtcNow;
            }
        }

        private static double ParseDouble(string value)
        {
            double result;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        private static int ParseInt(string value)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }
    }
}
