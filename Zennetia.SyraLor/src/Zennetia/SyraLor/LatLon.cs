using System;
using System.ComponentModel;
using System.Xml;
using System.Runtime.InteropServices;   //for functions with mapcontext
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Globalization;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Serialization;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Holds a single latitude-longitude coordinate.
    /// </summary>
    [ Serializable, SoapType( Namespace = "http://syralor.zennetia.com/" ) ]
    [TypeConverterAttribute( typeof( LatLonStringConverter ) )]
    [Unobfuscated]
    public struct LatLon
    {
        /// <summary>
        /// This accepts "lat,lon", optional surrounding parentheses and an optional "
        /// Z&lt;digits&gt;" suffix. The number groups are checked only by double.Parse.
        /// </summary>
        private static readonly Regex LatLonStringWithZRegex = new Regex(@"^\s*\(?\s*(?<lat>[^\s,]+)\s*,\s*(?<lon>[^\s,\)]+)(?:\s*Z(?<zlevel>[0-9]+))?\s*\)?\s*$");

        /// <summary>An empty location, used to indicate that a location has not been set.</summary>
        public static LatLon Empty = new LatLon(0UL);

        /// <summary>
        /// The low 4 bits of _x hold the Z level and the low 4 bits of _y hold the overlay.
        /// Coordinate values always have those bits cleared.
        /// </summary>
        internal const uint ZLevelMask   = 0x0f;
        internal const uint OverlayMask  = 0x0f;

        // Number of decimal places to serialise
        internal const int SerialisationDecimalPlaces = 6;

        [Unobfuscated]
        internal uint _x;

        [Unobfuscated]
        internal uint _y;

        /// <summary>
        /// This is the number of units per degree. 360 degrees times 11930464 comes to just under
        /// 2^32, so -180..180 fills the uint range.
        /// </summary>
        [Unobfuscated]
        internal const uint DEGREES_FACTOR = 11930464u;

        #region conversions

        /// <summary>
        /// The 4 flag bits are dropped before scaling, so Z and overlay never change the
        /// coordinate.
        /// </summary>
        internal static double to_real(uint x)
        {
            double dbl_x = (double)(x & 0xfffffff0);
            dbl_x /= DEGREES_FACTOR; // to get it back to -180 to 180
            return dbl_x - 180.0;
        }

        internal static uint from_real(double x)
        {
            // NaN and infinity become -180, which is stored as 0, so Lat 0/Lon 0 and Empty are not
            // the same.
            if (double.IsNaN(x) || double.IsInfinity(x))
            {
                x = -180.0;
            }
            else
            {
                // The value is folded into (-180, 180] first. 190 becomes -170.
                x %= 360.0;
                if (x > 180)
                    x -= 360;
                else if (x < -180)
                    x += 360;
            }
            uint ux = (uint)((x + 180.0) * DEGREES_FACTOR + 0.5);
            // rounding
            ux += 8;
            ux = ux & 0xfffffff0;
            return ux;
        }

        /// <summary>
        /// This is 2^32 over 2pi, so the full uint range spans -pi..pi.
        /// </summary>
        private static double RADIANS_FACTOR = 6.835652348327662e+08;

        internal static double uint_to_rad (uint x)
        {
            return x / RADIANS_FACTOR - Math.PI;
        }

        internal static uint uint_from_rad(double x)
        {
            return (uint)(((x + Math.PI) * RADIANS_FACTOR) + 0.5);
        }

        #endregion

        /// <summary>
        /// These clear the Z bits in the low word (_x) and the overlay bits in the high word (_y)
        /// of AsInt64.
        /// </summary>
        private const ulong WithNoZLevelMask = 0xFFFFFFFFFFFFFFF0;
        private const ulong WithNoOverlayMask = 0xFFFFFFF0FFFFFFFF;

        #region Constructors
        /// <summary>
        /// Creates a LatLon instance from an XmlNode.
        /// </summary>
        public LatLon( XmlNode doc )
        {
            if ( doc.Attributes["Location"] != null )
            {
                LatLon ll = new LatLon( doc.Attributes["Location"].Value );

                _y = ll._y;
                _x = ll._x;
            }
            else
            {
                _y = from_real( double.Parse( doc.Attributes[ "Lat" ].Value, CultureInfo.InvariantCulture.NumberFormat ) );
                _x = from_real( double.Parse( doc.Attributes[ "Lon" ].Value, CultureInfo.InvariantCulture.NumberFormat ) );
            }
        }

        /// <summary>
        /// Creates a new LatLon instance
        /// </summary>
        /// <param name="lat">The latitude</param>
        /// <param name="lon">The longitude</param>
        public LatLon( double lat, double lon )
        {
            _y = from_real( lat );
            _x = from_real( lon );
        }
        /// <summary>
        /// Creates a new LatLon instance from lan lon and z parameters
        /// </summary>
        /// <param name="lat">The latitude</param>
        /// <param name="lon">The longitude</param>
        /// <param name="z">The z level</param>
        public LatLon( double lat, double lon, uint z )
        {
            _y = from_real( lat );
            _x = from_real( lon );

            // z is unsigned, so only the upper bound can fail. Adding it is safe because from_real
            // always leaves the low 4 bits zero.
            if ( z < 0 || z > ZLevelMask )
            {
                throw new ArgumentException( string.Format( "Z level of '{0}' is not between 0 and 15 (inclusive).", z ) );
            }

            _x += z;
        }

        /// <summary>
        /// Creates a new LatLon instance from a 64 bit integer
        /// </summary>
        /// <param name="as64">The point as a 64 bit integer</param>
        public LatLon( ulong as64 )
        {
            _y = (uint)( ( as64 >> 32 ) & 0xffffffff );
            _x = (uint)( as64 & 0xffffffff );
        }

        /// <summary>
        /// Creates a new LatLon instance using a string in the form
        /// <c>&lt;<e>lat</e>&gt;,&lt;<e>lon</e>&gt;</c> or 
        /// <c>&lt;<e>lat</e>&gt;,&lt;<e>lon</e>&gt; Z&lt;<e>z</e>&gt;</c>
        /// eg. <c>"51.4,-0.108"</c> or <c>"51.4,-0.108 Z2"</c>. An exception is thrown if the string cannot be parsed.
        /// </summary>
        /// <param name="latlon">String in the form <c>&lt;lat&gt;,&lt;lon&gt;</c> or 
        /// <c>&lt;lat&gt;,&lt;lon&gt;space Zz</c> where z is the ZLevel</param>
        public LatLon( string latlon )
        {
            // Every failure, including a bad number or an overflowing Z, is rethrown as
            // FormatException, and the inner message is lost.
            try
            {
                Match m = LatLonStringWithZRegex.Match( latlon );
                if ( m.Success )
                {
                    string lat = m.Groups[ "lat" ].Value;
                    string lon = m.Groups[ "lon" ].Value;
                    string zlvl = m.Groups[ "zlevel" ].Value;
                    _y = from_real( double.Parse( lat, CultureInfo.InvariantCulture ) );
                    _x = from_real( double.Parse( lon, CultureInfo.InvariantCulture ) );
                    if ( zlvl.Length > 0 )
                    {
                        // Only the low 4 bits are kept, so "Z17" gives Z level 1 without an error.
                        ZLevel = UInt32.Parse( zlvl, NumberStyles.Any, CultureInfo.InvariantCulture );
                    }
                }
                else
                {
                    throw new FormatException( "LatLon should be in the form '<lat>,<lon>' or '<lat>,<lon> Z<zlevel>'." );
                }
            }
            catch ( Exception )
            {
                throw new FormatException( "LatLon should be in the form '<lat>,<lon>' or '<lat>,<lon> Z<zlevel>'." );
            }
        }

        /// <summary>
        /// Constructor that takes another LatLon instance
        /// </summary>
        public LatLon( LatLon other )
        {
            _x = other._x;
            _y = other._y;
        }

        #endregion

        #region Serialisation
        /// <summary>
        /// Writes out the LatLon as a "Location" attribute holding the location with its Z-Level.
        /// </summary>
        public void ToXmlString( XmlTextWriter doc )
        {
            doc.WriteAttributeString( "Location", ToStringWithZ() );
        }

        [Serialize( "Lat" )]
        internal double SerializeLat
        {
          // The value is rounded to 6 places to match ToString and SerialisationDecimalPlaces.
          get { return Math.Round( Lat, LatLon.SerialisationDecimalPlaces ); }
          private set { Lat = value; }
        }

        /// <summary>
        /// Gets or sets the latitude of this instance.
        /// </summary>
        public double Lat
        {
            get
            {
                return to_real( _y );
            }
            set
            {
                _y = from_real( value );
            }
        }

        [Serialize( "Lon" )]
        internal double SerializeLon
        {
          get { return Math.Round( Lon, LatLon.SerialisationDecimalPlaces ); }
          set { Lon = value; }
        }

        /// <summary>
        /// Returns this LatLon without any Z-Level.
        /// </summary>
        internal LatLon WithNoZLevel
        {
            get
            {
                LatLon ll = new LatLon( AsInt64 & WithNoZLevelMask );

                return ll;
            }
        }

        /// <summary>
        /// Returns this LatLon without any overlay.
        /// </summary>
        internal LatLon WithNoOverlay
        {
            get
            {
                LatLon ll = new LatLon( AsInt64 & WithNoOverlayMask );

                return ll;
            }
        }

        internal enum GridDensity
        {
            /// <summary>
            /// Finer grid spacing.
            /// </summary>
            Fine = 1,

            /// <summary>
            /// Coarser grid spacing.
            /// </summary>
            Coarse = 2
        }

        /// <summary>
        /// This returns the four grid corners around this point: the cell origin and the cells one
        /// step north, east and north-east. A Fine step is 0x4000 units, about 0.0014 degrees, and
        /// Coarse is 0x10000, about 0.0055 degrees. The Z and overlay bits become zero.
        /// </summary>
        internal LatLon[] GetNearbyPointsOnGrid( GridDensity density )
        {
            uint bitmask;
            uint diff;

            switch ( density )
            {
                case GridDensity.Fine:
                    bitmask = 0xffffc000;
                    diff = 0x4000;
                    break;
                case GridDensity.Coarse:
                default:
                    bitmask = 0xffff0000;
                    diff = 0x10000;
                    break;
            }

            uint x = _x & bitmask;
            uint y = _y & bitmask;
            // Adding the step can wrap past 2^32 at the +180 edge and give -180.
            uint x2 = x + diff;
            uint y2 = y + diff;

            LatLon[] points = new LatLon[]
                {
                    new LatLon() { _x = x, _y = y },
                    new LatLon() { _x = x, _y = y2 },
                    new LatLon() { _x = x2, _y = y },
                    new LatLon() { _x = x2, _y = y2 }
                };

            return points;
        }

        /// <summary>
        /// Gets or sets the longitude of this instance.
        /// </summary>
        public double Lon
        {
            get
            {
                return to_real( _x );
            }
            set
            {
                _x = from_real( value );
            }
        }

        [Unobfuscated]
        internal static LatLon FromXY( uint x, uint y )
        { return new LatLon() { _x = x, _y = y }; }

        /// <summary>
        /// Hash code based on the integer format of the location. Not precisely
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            // Equal values always give equal hashes. The shift by 4 drops the overlay bits of _y
            // but not the Z bits of _x.
            return (int)( _x ^ (_y >> 4) );
        }

        /// <summary>
        /// This is the original implementation of GetHashCode.
        /// For binary compatibility, the return value must not change.
        /// </summary>
        internal int GetHashCode2()
        {
            // Multiplication binds tighter than XOR here, so only the _y part is multiplied by 13.
            return (int)(_x) ^ (int)(_y >> 4) * 13;
        }

        internal bool HasZ
        {
            get { return ZLevel != 0; }
        }

        internal bool HasOverlay
        {
            get { return OverlayLevel != 0; }
        }

        /// <summary>
        /// The ZLevel of this instance. Z is uint of 0-15 depending on the level.
        /// </summary>
        public uint ZLevel
        {
            get
            {
                return _x & ZLevelMask;
            }
            set
            {
                // Only the low 4 bits of value are stored. Larger values wrap silently, and 16
                // gives 0.
                _x = ( _x & 0xfffffff0 ) | ( value & 0x0f );
            }
        }

        /// <summary>
        /// The overlay this point is on
        /// </summary>
        internal byte OverlayLevel
        {
            get
            {
                return ((byte)(_y & OverlayMask));
            }
        }

        internal bool EqualsNoZ( LatLon other )
        {
            return ( WithNoZLevel == other.WithNoZLevel );
        }

        internal bool EqualsNoOverlay( LatLon other )
        {
            return ( WithNoOverlay == other.WithNoOverlay );
        }

        /// <summary>
        /// Longitude of this instance
        /// 
        /// ***Useful For databinding purposes, so that this can be bound 
        /// to a control.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        public double x
        {
            get
            {
                return to_real( _x );
            }
            set
            {
                Lon = value;
            }
        }

        /// <summary>
        /// Latitude of this instance
        /// 
        /// ***Useful For databinding purposes, so that this can be bound 
        /// to a control.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        public double y
        {
            get
            {
                return to_real( _y );
            }
            set
            {
                Lat = value;
            }
        }

        private static double FromDegMinDec( int deg, int minute, int minute_dec, char nsew )
        {
          // minute_dec is ten-thousandths of a minute. 51, 30, 5000 gives 51 + 30.5/60 =
          // 51.508333.
          double res = deg;
          double min = minute;
          double dec = minute_dec;
          dec /= 10000;
          min += dec;
          res += (min / 60.0);
          switch (nsew)
          {
            case 'S':
            case 'W':
              res *= -1;
              break;
            case 'E':
            case 'N':
              break;
            default:
              throw new FormatException( "Must be one of N,S,E,W" );
          }
          return res;
        }

        /// <summary>
        /// N/S, E/W are specified in hemisphere form. (latNS  and or lonNS can be N,S,E or W)
        /// Minutes and decimal minutes are specified seperately so that decimal points
        /// are not lost in transition.
        /// </summary>
        public static LatLon FromParts( int latDeg, int latMin, int latDec, char latNS, 
                                        int lonDeg, int lonMin, int lonDec, char lonEW )
        {
          return new LatLon( FromDegMinDec( latDeg, latMin, latDec, latNS ),
                             FromDegMinDec(lonDeg, lonMin, lonDec, lonEW ) );
        }

        /// <summary>
        /// Calculates the distance from one LatLon location to another, using great circle arcs.
        /// </summary>
        /// <param name="other">The LatLon location to compare the distance to</param>
        /// <param name="units">The units used to return the distance</param>
        /// <returns>The distance between the current location and the other location</returns>
        public double DistanceTo( LatLon other, DistanceUnit units )
        {
            // This compares the packed values, so a different Z or overlay still goes on to the
            // great-circle calculation.
            if ( this == other )
            {
                return 0.0;
            }
            double dist;

            dist = MathUtil.GreatCircle( MathUtil.ToRadians( Lat ), MathUtil.ToRadians( Lon ),
                                         MathUtil.ToRadians( other.Lat ), MathUtil.ToRadians( other.Lon ) );

            return MathUtil.DistToUnits( dist, units );
        }

        /// <summary>
        /// Obsolete. Please use LatLon.QuickDistanceTo() instead
        /// </summary>
        [Obsolete( "LatLon.PythagoreanDistanceTo() is obsolete. Please use LatLon.QuickDistanceTo() instead." )]
        public double PythagoreanDistanceTo( LatLon other, DistanceUnit units )
        {
            return QuickDistanceTo( other, units );
        }

        /// <summary>
        /// <para>Computes an approximate distance between two lat-lon points using Pythagoras's theorem plus a correction to account
        /// for local meridian convergence</para>
        /// </summary>
        /// <param name="other"></param>
        /// <param name="units"></param>
        /// <returns>The distance between two locations in terms of the units parameter</returns>
        public double QuickDistanceTo( LatLon other, DistanceUnit units = DistanceUnit.METERS )
        {
            var deltaLat = Math.Abs( other.Lat - Lat );
            var deltaLon = Math.Abs( other.Lon - Lon );

            // The longitude difference takes the shorter way across the antimeridian: 350 degrees
            // becomes 10.
            if ( deltaLon > 180 )
            {
                deltaLon = 360 - deltaLon;
            }

            // The cosine correction uses the latitude nearer a pole, which gives the smaller
            // east-west scale.
            var latitude =
                    ( ( Math.Abs( other.Lat ) > Math.Abs( Lat ) ) ? other.Lat : Lat ) * Math.PI / 180;

            deltaLon *= Math.Cos( latitude );

            var distance = Math.Sqrt( deltaLon * deltaLon + deltaLat * deltaLat );

            return MathUtil.ConvertUnits( distance, DistanceUnit.DEGREES, units );
        }

        /// <summary>
        /// Compares this LatLon to another object.
        /// </summary>
        ///<returns>True if the current object is equal to the other object, false otherwise</returns>
        ///<param name="other">A LatLon to compare</param>
        public override bool Equals( object other )
        {
            if ( !( other is LatLon ) )
            {
                return false;
            }
            LatLon otherll = (LatLon)other;
            return ( _x == otherll._x && _y == otherll._y );
        }

        /// <summary>
        /// This is a plain box test. A box that crosses the antimeridian, with min.Lon greater than
        /// max.Lon, contains nothing.
        /// </summary>
        public bool IsWithin( LatLon min, LatLon max )
        {
            return ( Lat >= min.Lat && Lat <= max.Lat &&
                     Lon >= min.Lon && Lon <= max.Lon );
        }

        /// <summary>
        /// Returns the latitude and longitude in the form "&lt;<e>lat</e>&gt;,&lt;<e>lon</e>&gt;".
        /// The LatLon has a parsable string method - ToString and Parse are opposites.
        /// </summary>
        public override string ToString()
        {
            // Six fixed decimals in invariant culture make the output parse back through the
            // string constructor. It has no Z, so use ToStringWithZ to keep the Z level.
            return string.Format( CultureInfo.InvariantCulture, "{0:0.000000},{1:0.000000}", Lat, Lon );
        }

        public string ToStringWithZ()
        {
            if ( ZLevel == 0 )
                return ToString();
            else
                return string.Format( CultureInfo.InvariantCulture, "{0} Z{1}", ToString(), ZLevel );
        }

        /// <summary>
        /// </summary>
        /// <param name="a">A LatLon to compare</param>
        /// <param name="b">A LatLon to compare</param>
        /// <returns>True if their latitude and longitude are the same.</returns>
        public static bool operator ==( LatLon a, LatLon b )
        {
            return a._x == b._x && a._y == b._y;
        }

        /// <summary>
        /// </summary>
        /// <param name="a">A LatLon to compare</param>
        /// <param name="b">A LatLon to compare</param>
        /// <returns>True if either latitude and longitude values are different.</returns>
        public static bool operator !=( LatLon a, LatLon b )
        {
            return !( a == b );
        }

        private static int ToOtFmt( double deg )
        {
            // The result is degrees times 1e6 plus minutes times 1e4. For example, 51.5 gives
            // 51000000 + 300000.
            int ot = (int)deg;
            deg -= ot;
            ot *= 1000000;
            deg *= 600000;
            return ot + (int)Math.Round( deg, 0 );
        }


        /// <summary>
        /// Returns true if this instance has a valid latitude and longitude.
        /// </summary>
        public bool IsValid
        {
            get
            {
                double lat = Lat;
                double lon = Lon;

                // to_real only returns values in [-180, 180), so the longitude test never fails
                // and only latitudes beyond ±90 make this false.
                if ( lat > 90 || lat < -90 || lon > 180 || lon < -180 )
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns the point in Well Known Text format. This is (longitude, latitude)
        /// with up to 6 decimal places.
        /// </summary>
        public string WKT
        {
            get
            {
                return (
                    string.Format(
                        CultureInfo.InvariantCulture, "{0:0.00####} {1:0.00####}", Lon, Lat
                ) );
            }
        }

        /// <summary>
        /// Returns the point in well-known text format followed by its Z-Level
        /// </summary>
        public string WKTWithZ
        {
            get
            {
                return string.Format(
                    CultureInfo.InvariantCulture, "{0} {1}", WKT, ZLevel );
            }
        }

        /// <summary>
        /// Returns the latitude and longitude together as a single 64 bit integer.
        /// LatLon has a text format which is (float,float) which is much more useful 
        /// and readable textually, this is mostly useless - but is included for 
        /// completness sake.
        /// </summary>
        public ulong AsInt64
        {
            get
            {
                // _y (latitude) is the high word and _x (longitude) the low word. This matches the
                // ulong constructor.
                return ( ( (ulong)_y << 32 ) | ( (ulong)_x ) );
            }
        }
        #endregion
    }
}
