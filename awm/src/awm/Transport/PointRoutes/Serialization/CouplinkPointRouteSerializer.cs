/*
 * Turns a point route into an XML point list for the Couplink application. Write can first trim
 * the route to its collecting part. It then walks the points once, carrying a work type and a
 * working state forward. A begin marker switches to collecting with its side, a collection-end
 * marker switches back to transit, and every other point inherits the last values set. Each point
 * becomes an OsmTourPoint whose coordinates are digit strings without a decimal point, and the
 * filled GPDUMP is passed to XmlService.Write.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Xml;

namespace zalnetec.awm.Transport.PointRoutes.Serialization
{
    /// <summary>
    /// Erstellt Exportdateien für die Appliaktion Couplink (OSM). 
    /// </summary>
    public class CouplinkPointRouteSerializer
    {
        /// <summary>
        /// WorkingState values; transit applies before the first begin marker and after each
        /// collection end.
        /// </summary>
        private static readonly string WorkingStateCollecting = "Collecting";
        private static readonly string WorkingStateTransit = "Transit";

        /// <summary>
        /// WorkType values; the right-side begin marker maps to "SingleSide".
        /// </summary>
        private static readonly string WorkTypeBothSides = "BothSides";
        private static readonly string WorkTypeRightSide = "SingleSide";
        private static readonly string BothSidesColor = "rgb(161, 255, 162)";
        private static readonly string RightSideColor = "rgb(200, 200, 200)";
        private static readonly string ConnectionColor = "rgb(255, 165, 0)";

        public void Write(string filename, PointRoute route, bool trim)
        {
            GPDUMP dump = new GPDUMP();

            var points = route.ToList();

            if (trim)
            {
                // Drops leading points up to the first begin marker or plain collecting point,
                // e.g. types [WENDEN, VORWÄRTS, BEIDSEITIG_BEGINN, …] keep everything from
                // BEIDSEITIG_BEGINN on. A route with none of these four types becomes empty, and
                // the dump then has no points.
                points = points.SkipWhile(x => x.Type != PointBaseType.BEIDSEITIG_BEGINN && 
                                               x.Type != PointBaseType.RECHTSSEITIG_BEGINN &&
                                               x.Type != PointBaseType.BEIDSEITIG &&
                                               x.Type != PointBaseType.RECHTSSEITIG).ToList();
                // Same from the end, with SAMMLUNG_ENDE also accepted, so the list ends at the
                // last collecting point or collection end; reversing twice restores route order.
                points = points.Reverse<PointRoutePoint>().SkipWhile(x => x.Type != PointBaseType.BEIDSEITIG_BEGINN && 
                                               x.Type != PointBaseType.RECHTSSEITIG_BEGINN &&
                                               x.Type != PointBaseType.BEIDSEITIG &&
                                               x.Type != PointBaseType.RECHTSSEITIG &&
                                               x.Type != PointBaseType.SAMMLUNG_ENDE).Reverse().ToList();
            }

            // Start state is transit with no work type, which holds for every point before the
            // first begin marker.
            string worktype = "";
            string workingstate = WorkingStateTransit;
            string color = ConnectionColor;

            foreach (var point in points)
            {
                string comment = point.Comment;

                // The state is updated before the point is built, so a begin or end marker itself
                // already carries the new state.
                if (point.Type == PointBaseType.BEIDSEITIG_BEGINN)
                {
                    worktype = WorkTypeBothSides;
                    workingstate = WorkingStateCollecting;
                }
                else if (point.Type == PointBaseType.RECHTSSEITIG_BEGINN)
                {
                    worktype = WorkTypeRightSide;
                    workingstate = WorkingStateCollecting;
                }
                else if (point.Type == PointBaseType.SAMMLUNG_ENDE)
                {
                    workingstate = WorkingStateTransit;
                    worktype = "";
                }
                // Appends the text after any existing comment, separated by a space; an empty
                // comment becomes just "Rueckwaerts".
                if (point.Type == PointBaseType.RÜCKWÄRTS)
                {
                    if (comment.Length > 0)
                        comment += " ";

                    comment += "Rueckwaerts";
                }

                OsmTourPoint otp = new OsmTourPoint();

                int latLength = 8;
                // Fixed-point text with six implied decimals: the dot is removed and the text is
                // padded with zeros to 8 characters, e.g. 48.1 gives "48100000".
                otp.Latitude = point.Position.Lat.ToInvariantString(6).Replace(".","").PadRight(latLength, '0');

                int lonLength = 7;
                // Longitudes below 10 have one integer digit, so 7 characters hold the six
                // decimals: 9.5 gives "9500000", while 11.5 gives "11500000".
                if (point.Position.Lon >= 10)
                    lonLength = 8;

                otp.Longitude = point.Position.Lon.ToInvariantString(6).Replace(".", "").PadRight(lonLength, '0');
                otp.WorkType = worktype;
                otp.WorkingState = workingstate;
                otp.Color = color;
                otp.EventText = FixUnsupportedCharacters(comment);

                dump.Points.Add(otp);
            }

            XmlService.Write(dump, filename);
        }

        /// <summary>
        /// Replaces lowercase umlauts and ß with two-letter forms and carriage returns with spaces;
        /// uppercase umlauts and line feeds pass through, so "\r\n" becomes " \n".
        /// </summary>
        private static string FixUnsupportedCharacters(string text)
        {
            return text.Replace("ä", "ae")
                       .Replace("ö", "oe")
                       .Replace("ü", "ue")
                       .Replace("ß", "ss")
                       .Replace("\r", " ");
        }

        public class GPDUMP
        {
            /// <summary>
            /// Under XmlSerializer each list item becomes an OsmTourPoint element directly under
            /// the root, without a wrapping list element.
            /// </summary>
            [XmlElement("OsmTourPoint")]
            public List<OsmTourPoint> Points { get; set; } = new List<OsmTourPoint>();
        }

        /// <summary>
        /// All fields are strings, so the number format is fixed by Write and not by the
        /// serializer.
        /// </summary>
        public class OsmTourPoint
        {
            public string Latitude { get; set; }
            public string Longitude { get; set; }
            public string WorkType { get; set; }
            public string Color { get; set; }
            public string WorkingState { get; set; }
            public string EventText { get; set; }
        }
    }
}
