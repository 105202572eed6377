using System;

namespace zalnetec.awm.Optimus.Model
{
    /// <summary>
    /// Stores a coordinate as two 32-bit fixed-point words, y for latitude and x for longitude.
    /// </summary>
    public class Position
    {
        private UInt32 x;
        private UInt32 y;


        public Position()
        {
            x = 0;
            y = 0;
        }

        public Position(double lat, double lon)
        {
            Lat = lat;
            Lon = lon;
        }

        public Position(UInt64 posAsInt64)
        {
            // y is taken from the high 32 bits and x from the low 32 bits, the reverse of AsInt64.
            y = (UInt32)((posAsInt64 >> 32) & 0xFFFFFFFF);
            x = (UInt32)(posAsInt64 & 0xFFFFFFFF);
        }


        internal static double ConvertToReal(UInt32 x)
        {
            // The low four bits are cleared before converting, matching the encoding.
            return (x & ~15) / (double)11930464L - 180;
        }

        /// <summary>
        /// Converts a doulbe to an EvoPosition format.
        /// </summary>
        /// <param position="x"></param>
        /// <returns></returns>
        internal static UInt32 ConvertFromReal(double x)
        {
            // Latitude passes through the same wrapping to ±180 as longitude. NaN and infinity
            // become -180.
            if (!double.IsNaN(x) && !double.IsInfinity(x))
            {
                //Make sure the longitude is between -180 and 180.
                x %= 360.0;

                //Adjust to the correct range
                if (x > 180.0)
                    x -= 360.0;
                else if (x < -180.0)
                    x += 360.0;
            }
            else
            {
                //No clever way to handle NaN or Infinity, just set it to some default value.
                x = -180.0;
            }

            //Set the longitude (may round UP to 180, so now we have a range - 179.99999999999998:180)
            return (((uint)((x + 180) * 11930464.0 + 0.5)) + 8) & ~15u;
        }

        /// <summary>
        /// Gets the latitude.
        /// </summary>
        public double Lat
        {
            get { return ConvertToReal(y); }
            set { y = ConvertFromReal(value); }
        }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        public double Lon
        {
            get { return ConvertToReal(x); }
            set { x = ConvertFromReal(value); }
        }

        public UInt64 AsInt64
        {
            get
            {
                // With y = 1 and x = 2 this gives 0x0000000100000002.
                return ((UInt64)y << 32) | x;
            }
        }

        public override int GetHashCode()
        {
            // The cast keeps only the low 32 bits, so the hash depends on x alone.
            return (int)AsInt64;
        }
    }
}
