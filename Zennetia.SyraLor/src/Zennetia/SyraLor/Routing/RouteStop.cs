using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.InternalAPI.Routing.AccessPath;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// A stop on a route: a location with the optional data the router and the optimiser read
    /// (time window, time spent at the stop, penalties, heading and speed of arrival, access
    /// paths). A stop draws itself on the map as a numbered circle.
    /// </summary>
    [JSONSerializable]
    public class RouteStop : IMapRenderer, IMapMouseHandler
    {
        /// <summary>Heading value meaning "no heading given".</summary>
        internal const float NoHeading = 1001.0f;

        private LatLon m_location = LatLon.Empty;
        private float m_heading = NoHeading;
        private DateTime m_windowStart = DateTime.MinValue;
        private DateTime m_windowEnd = DateTime.MinValue;
        private TimeSpan m_averageTime = TimeSpan.Zero;
        private TimeSpan m_timeSpentAtStop = TimeSpan.Zero;
        private double m_penalty = -1;
        private double m_idlePenalty = -1;

        /// <summary>Size of the symbol drawn for the stop, in pixels.</summary>
        protected Size m_size = new Size(18, 18);
        /// <summary>Font of the stop number.</summary>
        protected static readonly Font fnt = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold);
        /// <summary>Centres the stop number on the symbol.</summary>
        protected static readonly StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

        // screen position found in the last render, used by HitTest
        private int px = int.MinValue, py = int.MinValue;

        protected RouteStop()
        {
        }

        /// <summary>Constructs a stop at a location.</summary>
        public RouteStop(LatLon loc)
        {
            m_location = loc;
        }

        /// <summary>Constructs a stop at a latitude and longitude.</summary>
        public RouteStop(double lat, double lon)
            : this(new LatLon(lat, lon))
        {
        }

        /// <summary>
        /// Reads a stop written by <see cref="GetXml"/>: Lat and Lon attributes, and the optional
        /// ones only when present.
        /// </summary>
        internal RouteStop(XmlNode node)
        {
            m_location = new LatLon(double.Parse(node.Attributes["Lat"].Value, CultureInfo.InvariantCulture),
                                    double.Parse(node.Attributes["Lon"].Value, CultureInfo.InvariantCulture));
            if (node.Attributes["Description"] != null)
                Description = node.Attributes["Description"].Value;
            if (node.Attributes["Heading"] != null)
                m_heading = float.Parse(node.Attributes["Heading"].Value, CultureInfo.InvariantCulture);
            if (node.Attributes["WindowStart"] != null)
                m_windowStart = DateTime.Parse(node.Attributes["WindowStart"].Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (node.Attributes["WindowEnd"] != null)
                m_windowEnd = DateTime.Parse(node.Attributes["WindowEnd"].Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            m_averageTime = GetTimeSpanFromAttribute(node, "AverageTime");
            m_timeSpentAtStop = m_averageTime;
        }

        #region properties

        /// <summary>Location of the stop.</summary>
        [Serialize]
        public LatLon Location
        {
            get { return m_location; }
            set { m_location = value; }
        }

        /// <summary>The location of the stop (same as <see cref="Location"/>).</summary>
        public LatLon Point
        {
            get { return m_location; }
        }

        /// <summary>Text describing the stop; used in the directions instead of the street name.</summary>
        [Serialize, OptionalMember]
        public string Description { get; set; }

        /// <summary>
        /// Address used for this stop when directions are generated, instead of the address of
        /// the road it lies on; null for none.
        /// </summary>
        public Address DirectionsGenerationAddress { get; set; }

        /// <summary>Heading of arrival in degrees; 1001 means none.</summary>
        [Serialize, OptionalMember]
        public float Heading
        {
            get { return m_heading; }
            set { m_heading = value; }
        }

        /// <summary>Speed at the stop (tracking points).</summary>
        [Serialize, OptionalMember]
        public float Speed { get; set; }

        /// <summary>Seconds since the previous stop (tracking points).</summary>
        [Serialize, OptionalMember]
        public int TimeSincePreviousStop { get; set; }

        /// <summary>Set by the router when the route goes straight on to the next stop.</summary>
        public bool DirectToNext { get; set; }

        /// <summary>Ways of reaching the stop; null for none.</summary>
        [Serialize, OptionalMember]
        public List<AccessPath> Approaches { get; set; }

        /// <summary>Ways of leaving the stop; null for none.</summary>
        [Serialize, OptionalMember]
        public List<AccessPath> Departures { get; set; }

        /// <summary>Earliest arrival time; DateTime.MinValue for none.</summary>
        [Serialize, OptionalMember]
        public DateTime WindowStart
        {
            get { return m_windowStart; }
            set { m_windowStart = value; }
        }

        /// <summary>Latest arrival time; DateTime.MinValue for none.</summary>
        [Serialize, OptionalMember]
        public DateTime WindowEnd
        {
            get { return m_windowEnd; }
            set { m_windowEnd = value; }
        }

        /// <summary>
        /// Average time spent at the stop. Setting it sets <see cref="TimeSpentAtStop"/> too.
        /// </summary>
        [Serialize, OptionalMember]
        public TimeSpan AverageTime
        {
            get { return m_averageTime; }
            set
            {
                m_averageTime = value;
                m_timeSpentAtStop = value;
            }
        }

        /// <summary>Time spent at the stop as scheduled by the optimiser.</summary>
        [Serialize, OptionalMember]
        public TimeSpan TimeSpentAtStop
        {
            get { return m_timeSpentAtStop; }
            set { m_timeSpentAtStop = value; }
        }

        /// <summary>Factor on the time of a window violation; negative for none.</summary>
        [Serialize, OptionalMember]
        public double Penalty
        {
            get { return m_penalty; }
            set { m_penalty = value; }
        }

        /// <summary>Factor on the time waited before the window opens; negative for none.</summary>
        [Serialize, OptionalMember]
        public double IdlePenalty
        {
            get { return m_idlePenalty; }
            set { m_idlePenalty = value; }
        }

        /// <summary>Number of the stop on its route, numbered from the start.</summary>
        public int StopNumber { get; set; }

        /// <summary>Index of the stop among all stops handed to the router; -1 when left out.</summary>
        internal int FullStopIndex { get; set; }

        /// <summary>Set when the stop is the start of its route.</summary>
        internal bool Start { get; set; }

        /// <summary>Set when the stop is the end of its route.</summary>
        internal bool End { get; set; }

        #endregion

        /// <summary>
        /// True when the stop lies close enough to a road that vehicles may use.
        /// </summary>
        public bool IsRoutable()
        {
            return ReverseGeoCode() != null;
        }

        /// <summary>The nearest point on a road vehicles may use, or null.</summary>
        internal GeoCodeFull ReverseGeoCode()
        {
            return GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(Location) { Mode = ReverseGeoCodeMode.VehiclesAllowedOnly });
        }

        /// <summary>A copy of the stop (access path lists are copied, the paths shared).</summary>
        public RouteStop Clone()
        {
            var copy = (RouteStop)MemberwiseClone();
            if (Approaches != null)
                copy.Approaches = new List<AccessPath>(Approaches);
            if (Departures != null)
                copy.Departures = new List<AccessPath>(Departures);
            return copy;
        }

        /// <summary>
        /// True when the other stop is of the same kind and has the same location, description,
        /// window and times; the stop number is not compared.
        /// </summary>
        internal bool EqualsIgnoreStopNumber(RouteStop other)
        {
            if (other == null || other.GetType() != GetType())
                return false;
            return Location == other.Location
                   && Description == other.Description
                   && WindowStart == other.WindowStart
                   && WindowEnd == other.WindowEnd
                   && AverageTime == other.AverageTime;
        }

        #region rendering

        public virtual RenderMode RequiredRendermodes
        {
            get { return RenderMode.PostLabelling; }
        }

        public virtual void Render(Graphics graphics, RenderContext rc)
        {
            if (rc.Mode != RenderMode.PostLabelling || !rc.Map.Contains(Location))
                return;
            rc.Map.LatLontoXY(out px, out py, Location);
            Draw(graphics, px, py);
        }

        /// <summary>
        /// Draws the stop centred on x, y: green for the start, red for the end, yellow otherwise,
        /// with its stop number.
        /// </summary>
        protected virtual void Draw(Graphics graphics, int x, int y)
        {
            Brush fill = Start ? Brushes.LimeGreen : End ? Brushes.Red : Brushes.Yellow;
            graphics.FillEllipse(fill, x - m_size.Width / 2f, y - m_size.Height / 2f, m_size.Width, m_size.Height);
            graphics.DrawEllipse(Pens.Black, x - m_size.Width / 2f, y - m_size.Height / 2f, m_size.Width, m_size.Height);
            graphics.DrawString(StopNumber.ToString(), fnt, Brushes.Black, x, y, sf);
        }

        public virtual IMapMouseHandler HitTest(int x, int y, IMap aMap)
        {
            if (!aMap.Contains(Location))
                return null;
            int sx, sy;
            aMap.LatLontoXY(out sx, out sy, Location);
            if (Math.Abs(x - sx) <= m_size.Width / 2 && Math.Abs(y - sy) <= m_size.Height / 2)
                return this;
            return null;
        }

        public virtual MapMouseEventsHandler MapMouseEventsHandler
        {
            get { return null; }
        }

        #endregion

        #region xml

        /// <summary>
        /// Writes the stop as an element: Lat and Lon, and the optional values only when set.
        /// </summary>
        internal virtual XmlElement GetXml(XmlDocument doc, string name)
        {
            XmlElement elem = doc.CreateElement(name);
            elem.SetAttribute("Lat", Location.Lat.ToString("R", CultureInfo.InvariantCulture));
            elem.SetAttribute("Lon", Location.Lon.ToString("R", CultureInfo.InvariantCulture));
            if (!string.IsNullOrEmpty(Description))
                elem.SetAttribute("Description", Description);
            if (Heading != NoHeading)
                elem.SetAttribute("Heading", Heading.ToString("R", CultureInfo.InvariantCulture));
            if (WindowStart != DateTime.MinValue)
                elem.SetAttribute("WindowStart", WindowStart.ToString("o", CultureInfo.InvariantCulture));
            if (WindowEnd != DateTime.MinValue)
                elem.SetAttribute("WindowEnd", WindowEnd.ToString("o", CultureInfo.InvariantCulture));
            if (AverageTime != TimeSpan.Zero)
                elem.SetAttribute("AverageTime", AverageTime.ToString());
            return elem;
        }

        /// <summary>Reads a TimeSpan attribute; zero when it is missing.</summary>
        protected static TimeSpan GetTimeSpanFromAttribute(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];
            return attribute == null ? TimeSpan.Zero : TimeSpan.Parse(attribute.Value, CultureInfo.InvariantCulture);
        }

        #endregion

        public override string ToString()
        {
            return string.IsNullOrEmpty(Description) ? Location.ToString() : Description + " " + Location;
        }
    }
}
