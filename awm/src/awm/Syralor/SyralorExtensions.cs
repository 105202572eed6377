using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Gis;
using Zalnetec.Library.Extensions;
using Zennetia.SyraLor;

namespace zalnetec.awm.Syralor
{
    /// <summary>
    /// SyralorExtensions extensions that allows converting GPS position strings into the GPS position used by SyraLor.
    /// </summary>
    public static class SyralorExtensions
    {
        /// <summary>
        /// Converts the text with GPS coordinates into a position supported by SyraLor-LatLon type.
        /// </summary>
        /// <param name="text">The GPS position text.</param>
        /// <returns>A position as supported by SyraLor</returns>
        public static LatLon ToLatLon(this string text)
        {
            var result = ToLL(text);
            return new LatLon(result.Lat, result.Lon);
        }

        /// <summary>
        /// Converts the text with GPS coordinates into a position supported by SyraLor-LatLon type.
        /// </summary>
        /// <param name="text">The GPS position text.</param>
        /// <returns>A position as supported by World-Wind or Virtual Earth</returns>
        public static LL ToLL(this string text)
        {
            string textTrimmed = text.Trim();
            if (!string.IsNullOrEmpty(textTrimmed))
            {
                // Formats are told apart by separator counts; the first match wins, and a
                // semicolon form is checked before comma forms.
                if (textTrimmed.Count(c => c == ';') == 1)
                {
                    // 50.35996534;6.98340881 ==> WGS84-Decimal
                    string[] splits = textTrimmed.Split(new char[] { ';', ' ' }, StringSplitExtendedOptions.EmptyCheckTrim);
                    return new LL(splits[0].ToDouble(), splits[1].ToDouble());
                }
                // Google
                else if (textTrimmed.Count(c => c == ',') == 3)
                {
                    string[] splits = textTrimmed.Split(new char[] { ',' }, StringSplitExtendedOptions.EmptyCheckTrim);
                    return new LL((splits[0] + "." + splits[1]).ToDouble(),
                        (splits[2] + "." + splits[3]).ToDouble());
                }
                // Zalnetec || swissPOST: 50359965 6983408.8001 ==> WGS84-Decimal || 50.359965 6.9834088001 ==> WGS84-Decimal
                else if (textTrimmed.Count(c => c == ',') == 2 || textTrimmed.Count(c => c == ',') == 0)
                {
                    string[] splits = textTrimmed.Split(new char[] { ' ' }, StringSplitExtendedOptions.EmptyCheckTrim);
                    return new LL(splits[0].ToDouble(), splits[1].ToDouble());
                }
                // RONA
                else if (textTrimmed.Count(c => c == ',') == 1)
                {
                    string[] splits = textTrimmed.Split(new char[] { ',' }, StringSplitExtendedOptions.EmptyCheckTrim);
                    return new LL(splits[0].ToDouble(), splits[1].ToDouble());
                }

            }

            throw new FormatException("Der Text " + text + " konnte nicht in eine gültige GPS-Koordinate umgewandelt werden.");
        }


        /// <summary>
        /// Rona-Format: +Lat: 45260556 +Lon: 399528 -->
        /// L BBBBBBBB N GGGGGG E OOOOO W  
        /// N -Nord bzw.Nachsen 
        /// E -Ost bzw. Osten 
        /// W -West bzw.Westen 
        /// S - Süd bzw.Süden 
        /// Short Rona-Format: 150509 VSVWETYJ 46463 -> 46.2,6.15
        ///                    VSVWETYJ,462874,6149469 -> 46.2,6.15
        /// </summary>
        public static LatLon ToLatLonFromRona(string latString, string lonString)
        {
            // Each string needs at least five comma-separated parts; index 0 is ignored and parts
            // 3 and 4 form the decimal seconds.
            string[] positionLatStrings = latString.Split(',');
            string[] positionLonStrings = lonString.Split(',');
            // Beispiel GPS: 451630 : 45°16'30, 399528 : 3°59'52
            // 1.Breitengrad
            double breitengrad1 = StringExtensions.ToDouble(positionLatStrings[1], 0);
            double breitengrad2 = StringExtensions.ToDouble(positionLatStrings[2], 0);
            double breitengrad3 = StringExtensions.ToDouble(positionLatStrings[3] + "." + positionLatStrings[4], 0);

            // Degrees plus minutes/60 plus seconds/3600: 45, 16, 30.0 gives about 45.275.
            double bg = breitengrad1 + (breitengrad2 / 60) + ((breitengrad3 / 60) / 60);

            // 2. Längengrad
            double laengengrad1 = StringExtensions.ToDouble(positionLonStrings[1], 0);
            double laengengrad2 = StringExtensions.ToDouble(positionLonStrings[2], 0);
            double laengengrad3 = StringExtensions.ToDouble(positionLonStrings[3] + "." + positionLonStrings[4], 0);
            double lg = laengengrad1 + (laengengrad2 / 60) + ((laengengrad3 / 60) / 60);

            return new LatLon(bg, lg);
        }


        /// <summary>
        /// Determines whether this instance text is in the latitude longitude format.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>A value indicating whether the given string input is in a valid latlon format.</returns>
        public static bool IsLatLon(this string text)
        {
            // Any exception from parsing counts as not a position, including a missing second
            // value.
            try
            {
                text.ToLatLon();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Validates whether a position instance is valid.
        /// </summary>
        /// <param name="position">The position you want to validate.</param>
        /// <returns>A value indicating whether the given position is valid.</returns>
        public static bool IsReallyValid(this LatLon position)
        {
            if (position.IsValid)
            {
                // A position with latitude or longitude exactly zero is treated as unset.
                if (!position.Lat.Equals(0))
                {
                    if (!position.Lon.Equals(0))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a complete, invariant string from the given lat/lon coordinate.
        /// </summary>
        /// <param name="position">A lat/lon position.</param>
        /// <returns>A string that represents the given position.</returns>
        public static string ToInvariantString(this LatLon position)
        {
            // Five decimals are kept, about one metre of precision.
            return string.Format("{0};{1}", position.Lat.ToInvariantString(5), position.Lon.ToInvariantString(5));
        }

        /// <summary>
        /// Returns the bounding box of a map instance.
        /// </summary>
        public static BoundingBox GetBoundingBox(this IMap map)
        {
            return map.XYtoBoundingBox(0, 0, map.Size.Width, map.Size.Height);
        }

        /// <summary>
        /// Returns the bounding box of a list of points.
        /// </summary>
        /// <param name="points">A list of points</param>
        /// <returns>The boundingbox representing the points in the list.</returns>
        public static BoundingBox From<T>(IEnumerable<T> points) where T : PointObject
        {
            BoundingBox bounds = new BoundingBox();
            foreach (var point in points)
            {
                // Points without a real position are skipped; with none left the box stays empty.
                if (point.Position.IsReallyValid())
                {
                    bounds.Add(point.Position);
                }
            }

            return bounds;
        }

        /// <summary>
        /// Creates a boundingbox based on a position.
        /// </summary>
        /// <param name="position">The map center.</param>
        /// <param name="width">The width (25km, 50km).</param>
        /// <param name="height">The height (25km, 50km)</param>
        /// <returns>The boundingbox which encapsulates the input position with the desired height and width.</returns>
        public static BoundingBox CreateBoundingBox(this LatLon position, double width, double height)
        {
            BoundingBox viewbox = new BoundingBox();

            // Adding the four points at half width and height around the centre gives a box of the
            // requested size in metres.
            viewbox.Add(position);
            // NOrth of center point
            viewbox.Add(MathUtil.MoveAhead(position, 0, height / 2, DistanceUnit.Meters));
            // East of center point
            viewbox.Add(MathUtil.MoveAhead(position, 90, width / 2, DistanceUnit.Meters));
            // South of center point
            viewbox.Add(MathUtil.MoveAhead(position, 180, height / 2, DistanceUnit.Meters));
            // West of center point
            viewbox.Add(MathUtil.MoveAhead(position, 270, width / 2, DistanceUnit.Meters));

            return viewbox;
        }
    }
}
