using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// A route through stops: a start, intermediate stops and an end. The route is calculated on
    /// this machine's road data, or by the GeoStream server when the thread's repository is a
    /// GeoStream repository; every call is handed on to that implementation.
    /// </summary>
    public class Route : IRoute, IDisposable
    {
        /// <summary>Called by the router each time it finishes a link.</summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void RouteCallback(IntPtr link);

        /// <summary>Numbers given to access key names that are not numbers themselves.</summary>
        private static readonly Dictionary<string, uint> s_accessKeysByName = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<uint, string> s_accessKeyNames = new Dictionary<uint, string>();
        /// <summary>Named access keys are numbered from here on, above any numeric key in use.</summary>
        private const uint FirstNamedAccessKey = 0x80000000;

        internal readonly RouteBase m_route;

        /// <summary>Constructs an empty route.</summary>
        public Route()
        {
            m_route = Repository.CurrentThreadRepository is GeoStreamRepository
                ? (RouteBase)new RemoteRoute()
                : new LocalRoute();
        }

        /// <summary>Constructs a route from <paramref name="start"/> to <paramref name="end"/>.</summary>
        public Route(RouteStop start, RouteStop end)
            : this()
        {
            Start = start;
            End = end;
        }

        #region access keys

        /// <summary>
        /// Converts access key names to the numbers the router uses: a numeric name is its number,
        /// any other name gets a number of its own (the same one each time).
        /// </summary>
        internal static uint[] ConvertCustomRoutingAccessKeysFromStrings(string[] keys)
        {
            if (keys == null)
                return new uint[0];
            var result = new uint[keys.Length];
            lock (s_accessKeysByName)
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    string key = (keys[i] ?? string.Empty).Trim();
                    uint number;
                    if (uint.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    {
                        result[i] = number;
                        continue;
                    }
                    if (!s_accessKeysByName.TryGetValue(key, out number))
                    {
                        number = FirstNamedAccessKey + (uint)s_accessKeysByName.Count;
                        s_accessKeysByName.Add(key, number);
                        s_accessKeyNames.Add(number, key);
                    }
                    result[i] = number;
                }
            }
            return result;
        }

        /// <summary>The names of access key numbers (a number without a name as its digits).</summary>
        internal static string[] ConvertCustomRoutingAccessKeysToStrings(uint[] keys)
        {
            if (keys == null)
                return new string[0];
            var result = new string[keys.Length];
            lock (s_accessKeysByName)
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    string name;
                    result[i] = s_accessKeyNames.TryGetValue(keys[i], out name)
                        ? name
                        : keys[i].ToString(CultureInfo.InvariantCulture);
                }
            }
            return result;
        }

        /// <summary>Custom routing access keys the route may use.</summary>
        internal string[] CustomRoutingAccessKeys
        {
            get { return m_route.CustomRoutingAccessKeys; }
            set { m_route.CustomRoutingAccessKeys = value; }
        }

        #endregion

        #region stops

        public RouteStop Start
        {
            get { return m_route.Start; }
            set { m_route.Start = value; }
        }

        public RouteStop End
        {
            get { return m_route.End; }
            set { m_route.End = value; }
        }

        /// <summary>
        /// The intermediate stops (start and end excluded). Setting replaces them all.
        /// </summary>
        public RouteStop[] Stops
        {
            get { return m_route.Stops; }
            set
            {
                m_route.ClearStops();
                if (value != null && value.Length > 0)
                    m_route.AddStops(value);
            }
        }

        public int StopCount
        {
            get { return m_route.StopCount; }
        }

        public RouteStop GetStop(int number)
        {
            return m_route.GetStop(number);
        }

        public void AddStop(RouteStop stop)
        {
            m_route.AddStop(stop);
        }

        public void AddStop(RouteStop stop, int at)
        {
            m_route.AddStop(stop, at);
        }

        public void AddStops(params RouteStop[] stops)
        {
            m_route.AddStops(stops);
        }

        /// <summary>
        /// Makes <paramref name="stop"/> the last stop of the route: the start when the route has
        /// none, else the end; a former end becomes the last intermediate stop.
        /// </summary>
        public void AddStopAtEnd(RouteStop stop)
        {
            if (Start == null)
            {
                Start = stop;
                return;
            }
            RouteStop oldEnd = End;
            if (oldEnd != null)
            {
                End = null;
                m_route.AddStop(oldEnd);
            }
            End = stop;
        }

        public void DeleteStop(RouteStop aStop)
        {
            m_route.DeleteStop(aStop);
        }

        public void ClearStops()
        {
            m_route.ClearStops();
        }

        public void Clear()
        {
            m_route.Clear();
        }

        #endregion

        #region settings

        public RoutingStrategy Strategy
        {
            get { return m_route.Strategy; }
            set { m_route.Strategy = value; }
        }

        public VehicleSpec VehicleSpec
        {
            get { return m_route.VehicleSpec; }
            set { m_route.VehicleSpec = value; }
        }

        public DateTime CurrentTime
        {
            get { return m_route.CurrentTime; }
            set { m_route.CurrentTime = value; }
        }

        /// <summary>Name of the traffic source the server uses for the route; empty for none.</summary>
        public string TrafficSource { get; set; }

        public bool PersistNetwork
        {
            get { return m_route.PersistNetwork; }
            set { m_route.PersistNetwork = value; }
        }

        internal DirectionsCompletionRequest DirectionsCompletion
        {
            get { return m_route.DirectionsCompletion; }
            set { m_route.DirectionsCompletion = value; }
        }

        public string ContractionHierarchyServerHostName
        {
            get { return m_route.ContractionHierarchyServerHostName; }
            set { m_route.ContractionHierarchyServerHostName = value; }
        }

        public int ContractionHierarchyServerPort
        {
            get { return m_route.ContractionHierarchyServerPort; }
            set { m_route.ContractionHierarchyServerPort = value; }
        }

        public bool UseContractionHierarchies
        {
            get { return m_route.UseContractionHierarchies; }
            set { m_route.UseContractionHierarchies = value; }
        }

        public TimeSpan ContractionHierarchiesTimeout
        {
            get { return m_route.ContractionHierarchiesTimeout; }
            set { m_route.ContractionHierarchiesTimeout = value; }
        }

        internal bool ContractionHierarchyAllowFallback
        {
            get { return m_route.ContractionHierarchyAllowFallback; }
            set { m_route.ContractionHierarchyAllowFallback = value; }
        }

        internal bool ContractionHierarchyAllowDetour
        {
            get { return m_route.ContractionHierarchyAllowDetour; }
            set { m_route.ContractionHierarchyAllowDetour = value; }
        }

        internal Dictionary<string, object> ContractionHierarchiesClientProperties
        {
            get { return m_route.ContractionHierarchiesClientProperties; }
            set { m_route.ContractionHierarchiesClientProperties = value; }
        }

        /// <summary>Progress reporting of a local route; null for a route calculated by the server.</summary>
        public RouteProgress Progress
        {
            get
            {
                var local = m_route as LocalRoute;
                return local == null ? null : local.RouteProgress;
            }
        }

        #endregion

        #region calculation

        public bool Calculated
        {
            get { return m_route.Calculated; }
        }

        public void ForceRecalculate()
        {
            m_route.ForceRecalculate();
        }

        public void Calculate()
        {
            m_route.Calculate();
        }

        public void Calculate(CancellationToken cancelToken)
        {
            m_route.Calculate(cancelToken);
        }

        public void Calculate(UnitSystem units)
        {
            m_route.Calculate(units);
        }

        public void Calculate(UnitSystem units, CancellationToken cancelToken)
        {
            m_route.Calculate(units, cancelToken);
        }

        public void Calculate(UnitSystem units, IAsyncDirectionsHandler handler)
        {
            m_route.Calculate(units, handler);
        }

        public void Calculate(UnitSystem units, IAsyncDirectionsHandler handler, CancellationToken cancelToken)
        {
            m_route.Calculate(units, handler, cancelToken);
        }

        public double[][] CalculateCostMatrix()
        {
            return m_route.CalculateCostMatrix();
        }

        public double[][] CalculateCostMatrix(CancellationToken cancelToken)
        {
            return m_route.CalculateCostMatrix(cancelToken);
        }

        public void OptimizeStops()
        {
            m_route.OptimizeStops();
        }

        public OptimizeResult OptimizeStops(DateTime startTime)
        {
            return m_route.OptimizeStops(startTime);
        }

        public void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost)
        {
            m_route.GetTimeAndDistance(units, out distance, out time, maxCost);
        }

        public void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost, CancellationToken cancelToken)
        {
            m_route.GetTimeAndDistance(units, out distance, out time, maxCost, cancelToken);
        }

        public void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time)
        {
            m_route.GetTimeAndDistance(units, out distance, out time);
        }

        public void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, CancellationToken cancelToken)
        {
            m_route.GetTimeAndDistance(units, out distance, out time, cancelToken);
        }

        public void CreateConstraint(ulong fromLink, ulong[] linkids, int length, LatLon startLoc, LatLon firstInterLoc, LatLon endLoc)
        {
            m_route.CreateConstraint(fromLink, linkids, length, startLoc, firstInterLoc, endLoc);
        }

        #endregion

        #region directions

        public Directions GetDirections()
        {
            return m_route.GetDirections();
        }

        public Directions GetDirections(CancellationToken cancelToken)
        {
            return m_route.GetDirections(cancelToken);
        }

        public Directions GetDirections(UnitSystem units)
        {
            return m_route.GetDirections(units);
        }

        public Directions GetDirections(UnitSystem units, CancellationToken cancelToken)
        {
            return m_route.GetDirections(units, cancelToken);
        }

        public Directions GetDirections(UnitSystem units, string culture)
        {
            return m_route.GetDirections(units, culture);
        }

        public Directions GetDirections(UnitSystem units, string culture, CancellationToken cancelToken)
        {
            return m_route.GetDirections(units, culture, cancelToken);
        }

        public Directions GetDirections(string culture)
        {
            return m_route.GetDirections(culture);
        }

        public Directions GetDirections(string culture, CancellationToken cancelToken)
        {
            return m_route.GetDirections(culture, cancelToken);
        }

        public Directions GetDirections(UnitSystem units, string culture, IAsyncDirectionsHandler handler)
        {
            return m_route.GetDirections(units, culture, handler);
        }

        public Directions GetDirections(UnitSystem units, string culture, IAsyncDirectionsHandler handler, CancellationToken cancelToken)
        {
            return m_route.GetDirections(units, culture, handler, cancelToken);
        }

        /// <summary>
        /// Directions for navigation: from the server with the data navigation needs, locally the
        /// ordinary directions.
        /// </summary>
        public Directions GetDirectionsNavigation()
        {
            var remote = m_route as RemoteRoute;
            return remote != null ? remote.GetDirectionsNavigation() : m_route.GetDirections();
        }

        public Directions GetDirectionsNavigation(CancellationToken cancelToken)
        {
            var remote = m_route as RemoteRoute;
            return remote != null ? remote.GetDirectionsNavigation(cancelToken) : m_route.GetDirections(cancelToken);
        }

        public Directions GetQuickDirections()
        {
            return m_route.GetQuickDirections();
        }

        public Directions GetQuickDirections(CancellationToken cancelToken)
        {
            return m_route.GetQuickDirections(cancelToken);
        }

        public Directions GetPath()
        {
            return m_route.GetPath();
        }

        public Directions GetPath(CancellationToken cancelToken)
        {
            return m_route.GetPath(cancelToken);
        }

        public LogicalStreetLink[] GetPathLogicalStreetLinks()
        {
            return m_route.GetPathLogicalStreetLinks();
        }

        public LogicalStreetLink[] GetPathLogicalStreetLinks(CancellationToken cancelToken)
        {
            return m_route.GetPathLogicalStreetLinks(cancelToken);
        }

        public Directions GetRouteHighlight()
        {
            return m_route.GetRouteHighlight();
        }

        public Directions GetRouteHighlight(CancellationToken cancelToken)
        {
            return m_route.GetRouteHighlight(cancelToken);
        }

        public Directions GetRouteHighlight(string dataUrl)
        {
            return m_route.GetRouteHighlight(dataUrl);
        }

        public Directions GetRouteHighlight(string dataUrl, CancellationToken cancelToken)
        {
            return m_route.GetRouteHighlight(dataUrl, cancelToken);
        }

        #endregion

        #region xml

        /// <summary>
        /// The route as XML: a Route element holding its Start, Stop and End elements and the
        /// vehicle spec.
        /// </summary>
        public string ToXmlString()
        {
            var doc = new XmlDocument();
            ToXmlString(doc);
            return doc.OuterXml;
        }

        /// <summary>Writes the route as the root element of <paramref name="doc"/>.</summary>
        internal void ToXmlString(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement("Route");
            doc.AppendChild(root);
            if (Start != null)
                root.AppendChild(Start.GetXml(doc, "Start"));
            foreach (RouteStop stop in Stops)
                root.AppendChild(stop.GetXml(doc, "Stop"));
            if (End != null)
                root.AppendChild(End.GetXml(doc, "End"));
            NativeInterop.VehicleSpecXml.ToXml(VehicleSpec, root);
        }

        #endregion

        #region map

        public void Render(Graphics graphics, RenderContext rc)
        {
            m_route.Render(graphics, rc);
        }

        public RenderMode RequiredRendermodes
        {
            get { return m_route.RequiredRendermodes; }
        }

        public IMapMouseHandler HitTest(int x, int y, IMap aMap)
        {
            return m_route.HitTest(x, y, aMap);
        }

        public MapMouseEventsHandler MapMouseEventsHandler
        {
            get { return m_route.MapMouseEventsHandler; }
        }

        #endregion

        public void Dispose()
        {
            m_route.Dispose();
        }

        public override string ToString()
        {
            return string.Format("Route {0} -> {1} ({2} stops)", Start, End, StopCount);
        }
    }
}
