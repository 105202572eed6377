/*
 * Encodes route stops for a request. The stops are reverse geocoded in one bulk call and checked.
 * They are then written as a two-character country code followed by a fixed-size record per stop.
 * The bytes become Base64 text inside a Stops element appended to the given element. Each record
 * holds the stop, its intersection and the link's end points, followed by times and distances
 * derived from the street link. The country comes from the caller or, if none is given, from the
 * first geocoded stop.
 */
using System;
using System.IO;
using System.Xml;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geometry;

namespace NativeInterop
{
    /// <summary>
    /// Binary protocol specific helper methods.
    /// </summary>
    static class RouteStopsEncoder
    {
        /// <summary>
        /// Adds the location element to the specified doc.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="loc">The location.</param>
        internal static void WriteStops(XmlElement doc, LatLon[] loc)
        {
            // Passing a null country lets EncodeStops take the country from the first geocoded
            // stop.
            WriteStops(doc, loc, null);
        }

        /// <summary>
        /// Adds an empty location element to the specified doc, in the specified country.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="country">The country.</param>
        internal static void WriteStopsInCountry(XmlElement doc, Country country)
        {
            // With no stops, nothing is checked and the payload is only the two country
            // characters.
            WriteStops(doc, new LatLon[0], country);
        }

        /// <summary>
        /// Adds the location element to the specified doc, reverse geocoded in the specified country if
        /// possible.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="loc">The loc.</param>
        /// <param name="country">The country, if known.</param>
        internal static void WriteStops(XmlElement doc, LatLon[] loc, Country? country)
        {
            var d = doc.OwnerDocument;
            var r = d.CreateElement("Stops");
            r.SetAttribute("encoding", "triadis");
            r.SetAttribute("version", "1.1");
            doc.AppendChild(r);

            var data = EncodeStops(loc, country);
            r.InnerText = Convert.ToBase64String(data, 0, data.Length);
        }

        #region Loc Binary Encoding

        /// <summary>
        /// Convert location input to a byte array response.
        /// </summary>
        private static byte[] EncodeStops(LatLon[] loc, Country? c)
        {
            // All stops go to the geocoder in a single bulk call. The results line up with loc by
            // index, and both loops rely on that.
            var rev = ArrayUtils.ConvertAll(loc, l => new ReverseGeoCodeArgs(l) { Mode = ReverseGeoCodeMode.VehiclesAllowedOnly });
            var gcs = GeoCoder.BulkReverseGeoCodeFull(rev);

            using (var ms = new MemoryStream())
            using (var b = new BinaryWriter(ms))
            {
                if (!c.HasValue)
                {
                    c = Country.Unknown;
                }

                // Every stop is validated before anything is written, so one bad stop throws
                // NotSupportedException and no partial payload is produced. The first stop with a
                // known country fixes c when none was passed, and later stops do not change it.
                for (var i = 0; i < loc.Length; i++)
                {
                    if (loc[i] == LatLon.Empty)
                    {
                        throw new NotSupportedException("Stops cannot be empty.");
                    }

                    if (gcs[i] == null)
                    {
                        throw new NotSupportedException("Unable to reverse geocode stop at " + loc[i]);
                    }

                    if (gcs[i].Address.Country == Country.Unknown)
                    {
                        throw new NotSupportedException("Country unknown for stop at " + loc[i]);
                    }

                    if (c == Country.Unknown)
                    {
                        c = gcs[i].Address.Country;
                    }
                }

                // Only the first two characters of the country string are written, using the
                // writer's default UTF-8 encoding.
                b.Write(CountryToIso3166.ToString(c.Value).ToCharArray(), 0, 2);

                for (var i = 0; i < loc.Length; i++)
                {
                    var inter = loc[i];
                    var first = loc[i];
                    var last = loc[i];
                    double distToStart = 0;
                    double distToEnd = 0;
                    double distToStop = 0;
                    double timeToStart = 0;
                    double timeToEnd = 0;
                    double timeToStop = 0;
                    double scaledStart = 0;
                    double scaledEnd = 0;
                    double scaledStop = 0;

                    if (gcs[i] != null)
                    {
                        var sl = gcs[i].StreetLink;
                        inter = gcs[i].Intersection;
                        first = sl.FirstPoint;
                        last = sl.LastPoint;

                        getNavigationData(gcs[i], DistanceUnit.METERS, out distToStart, out distToEnd);
                        distToStop = inter.DistanceTo(loc[i], DistanceUnit.METERS);
                        // The link speed is converted to metres per second, so distance divided by
                        // speed gives seconds. A zero speed makes the times infinite or NaN, and
                        // Convert.ToUInt64 then throws OverflowException.
                        var speed = MathUtil.ConvertUnits((double)sl.Flags.ImpliedSpeedLimit, sl.Flags.SPEED_UNITS, SpeedUnit.MetersPerSecond);
                        timeToStart = distToStart / speed;
                        timeToEnd = distToEnd / speed;
                        timeToStop = distToStop / speed;
                    }

                    // Seconds are scaled to hundredths: 150 m at 15 m/s is 10 s, written as 1000.
                    // The scaled values below equal the times, so each triple carries the same
                    // time twice.
                    timeToStart = timeToStart * 100;
                    timeToEnd = timeToEnd * 100;
                    timeToStop = timeToStop * 100;

                    scaledStart = timeToStart;
                    scaledEnd = timeToEnd;
                    scaledStop = timeToStop;

                    // The record layout is four Int64 positions then nine UInt64 values, 104 bytes
                    // per stop. Three stops plus the country give 314 bytes before Base64
                    // encoding. Convert.ToUInt64 rounds fractional values to the nearest integer.
                    b.Write(loc[i].AsInt64);
                    b.Write(inter.AsInt64);
                    b.Write(first.AsInt64);
                    b.Write(last.AsInt64);

                    b.Write(Convert.ToUInt64(scaledStart));
                    b.Write(Convert.ToUInt64(timeToStart));
                    b.Write(Convert.ToUInt64(distToStart));
                    b.Write(Convert.ToUInt64(scaledEnd));
                    b.Write(Convert.ToUInt64(timeToEnd));
                    b.Write(Convert.ToUInt64(distToEnd));
                    b.Write(Convert.ToUInt64(scaledStop));
                    b.Write(Convert.ToUInt64(timeToStop));
                    b.Write(Convert.ToUInt64(distToStop));
                }

                b.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Convert a reverse geo code result to the format required for sending over binary.
        /// </summary>
        /// <param name="g">The reverse geocode result.</param>
        /// <param name="u">The distance unit.</param>
        /// <param name="intersection_to_start">The length of the street link.</param>
        /// <param name="intersection_to_end">The distance along the street link to the intersection.</param>
        private static void getNavigationData(GeoCodeFull g, DistanceUnit u, out double intersection_to_start,
                                                      out double intersection_to_end)
        {
            if (g == null)
            {
                throw new ArgumentException("Missing RGC info.");
            }

            var intersection = g.Intersection;
            var sl = g.StreetLink;
            var first = sl.FirstPoint;

            // intersection_to_start is the whole link length in the given unit, wherever the
            // intersection lies on the link.
            intersection_to_start = sl.MeasureLength(u);
            intersection_to_end = 0;
            // When the intersection is the link's first point, the second distance stays 0.
            // Otherwise it is the link length multiplied by the value PercentAlong returns for the
            // intersection on the link's points.
            if (intersection != first)
            {
                bool exact;
                var f = new LineString(sl.Points).PercentAlong(intersection, out exact);
                intersection_to_end = intersection_to_start * f;
            }
        }

        #endregion
    }
}
